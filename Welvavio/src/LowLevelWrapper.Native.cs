/*
 * Converts between managed value wrappers and engine forms for colours, line types, line widths,
 * tables and layers. Line widths convert by arithmetic alone, and tables are walked by the cursor
 * EnumCurrent, which Current and MoveNext share.
 */
using System.Runtime.InteropServices;

using Welvavio.Entities;

namespace Welvavio
{
	public partial struct Color
	{
		/// <summary>
		/// The engine answers the packed value for RGB and RGBA colours and its palette entry for
		/// indexed ones.
		/// </summary>
		internal unsafe uint NatGetRGBA() { AbColor nat; return Module.GetColorRgba(Module.ToNative(&nat, this)); }
	}

	public partial struct LineType
	{
		internal LineType(AbLineType nat) { Value = nat.Value; }
	}

	public partial struct LineWidth
	{
		internal LineWidth(AbLineWidth nat) { Value = nat.Value; }

		/// <summary>
		/// Maps MinLineWidthPoints..MaxLineWidthPoints linearly onto -9..-MaxLineWidthPoints.
		/// </summary>
		internal static float NatPointsToMagic(float pts) { return -9.0f - (pts - Drawing.MinLineWidthPoints) * PointsScale; }
		/// <summary>
		/// Inverse of NatPointsToMagic: with PointsScale 0.875, 8 points gives -9 - 7 = -16, and
		/// -16 gives (-9 + 16) / 0.875 = 8.
		/// </summary>
		internal static float NatMagicToPoints(float magic) { return Drawing.MinLineWidthPoints + (-9.0f - magic) / PointsScale; }
		/// <summary>
		/// (72 - 9) / (72 - 0) = 0.875, so the 72-point range spans 63 magic units, from -9 down to
		/// -72.
		/// </summary>
		private const float PointsScale = (Drawing.MaxLineWidthPoints - 9.0f) / (Drawing.MaxLineWidthPoints - Drawing.MinLineWidthPoints);
	}
}

namespace Welvavio.Tables
{
	public abstract partial class Table
	{
		public unsafe object Current { get { return NewRecordWrapper(Module.GetTableRecord(NativeBase, EnumCurrent)); } }
		/// <summary>
		/// Advances before comparing, so EnumCurrent must start one before the first record; with 3
		/// records the calls answer true at 0, 1 and 2 and false at 3.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool MoveNext() { EnumCurrent++; return EnumCurrent < Module.GetTableRecordCount(NativeBase); }

		internal static unsafe bool NatDeleteRecord(AbTable* table, AbTableRecord* rec) { return Module.DeleteTableRecord(table, rec); }
	}

	public partial class Layer
	{
		internal static unsafe bool NatGetVisible(AbLayer* layer) { return Module.IsLayerVisible(layer); }
		internal static unsafe void NatSetVisible(AbLayer* layer, bool visible) { Module.SetLayerVisible(layer, visible); }
		internal static unsafe bool NatGetLock(AbLayer* layer) { return Module.IsLayerLocked(layer); }
		internal static unsafe void NatSetLock(AbLayer* layer, bool locked) { Module.SetLayerLocked(layer, locked); }
		internal static unsafe void NatLayerInsert(AbLayer* layer, AbEntity* ent, bool isNew) { Module.AddEntityToLayer(layer, ent, isNew); }
	}
}
