/*
 * Defines small value types that mirror native drawing records field by field with sequential
 * layout: colours, line types, line widths, brushes and entity names. Special meanings are stored
 * as reserved codes in the same field as ordinary values. Bounds2D and Bounds3D are axis-aligned
 * boxes that grow one point at a time. Tables and their records wrap native pointers, and each
 * table creates its record wrappers through NewRecordWrapper and serves as its own enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using VecLib;

using Welvavio.Entities;

namespace Welvavio
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Bounds2D
	{
		public double x1, y1, x2, y2;
		internal unsafe Bounds2D(AbBounds2D* b) { x1 = b->x1; y1 = b->y1; x2 = b->x2; y2 = b->y2; }
		/// <summary>
		/// Starts with min above max so the first ExpandToFit collapses the box onto that point:
		/// Inverted followed by (3, 4) gives x1 = x2 = 3 and y1 = y2 = 4. Until then Width and
		/// Height are negative.
		/// </summary>
		public static Bounds2D Inverted() { Bounds2D b; b.x1 = float.MaxValue; b.y1 = float.MaxValue; b.x2 = -float.MaxValue; b.y2 = -float.MaxValue; return b; }
		public void ExpandToFit(Vec2 pt) { x1 = Math.Min(x1, pt.x); y1 = Math.Min(y1, pt.y); x2 = Math.Max(x2, pt.x); y2 = Math.Max(y2, pt.y); }
		public Vec2 Center { get { Vec2 v; v.x = (x2 + x1) * 0.5; v.y = (y2 + y1) * 0.5; return v; } }
		/// <summary>
		/// Setting Origin moves only the minimum corner, so the far corner stays put and Width and
		/// Height change.
		/// </summary>
		public Vec2 Origin { get { Vec2 v; v.x = x1; v.y = y1; return v; } set { x1 = value.x; y1 = value.y; } }
		/// <summary>
		/// Setting Width keeps x1 and moves x2. Height does the same on y.
		/// </summary>
		public double Width { get { return x2 - x1; } set { x2 = x1 + value; } }
		public double Height { get { return y2 - y1; } set { y2 = y1 + value; } }
	}
	[StructLayout(LayoutKind.Sequential)]
	public struct Bounds3D
	{
		public double x1, y1, z1, x2, y2, z2;
		internal unsafe Bounds3D(AbBounds3D* b) { x1 = b->x1; y1 = b->y1; z1 = b->z1; x2 = b->x2; y2 = b->y2; z2 = b->z2; }
		/// <summary>
		/// Starts empty in the same way as Bounds2D.Inverted, with z included.
		/// </summary>
		public static Bounds3D Inverted() { Bounds3D b; b.x1 = float.MaxValue; b.y1 = float.MaxValue; b.z1 = float.MaxValue; b.x2 = -float.MaxValue; b.y2 = -float.MaxValue; b.z2 = -float.MaxValue; return b; }
		public void ExpandToFit(Vec3 pt) { x1 = Math.Min(x1, pt.x); y1 = Math.Min(y1, pt.y); z1 = Math.Min(z1, pt.z); x2 = Math.Max(x2, pt.x); y2 = Math.Max(y2, pt.y); z2 = Math.Max(z2, pt.z); }
		public Vec3 Center { get { Vec3 v; v.x = (x2 + x1) * 0.5; v.y = (y2 + y1) * 0.5; v.z = (z2 + z1) * 0.5; return v; } }
		public Vec3 Origin { get { Vec3 v; v.x = x1; v.y = y1; v.z = z1; return v; } set { x1 = value.x; y1 = value.y; z1 = value.z; } }
		public double Width { get { return x2 - x1; } set { x2 = x1 + value; } }
		public double Height { get { return y2 - y1; } set { y2 = y1 + value; } }
		public double Depth { get { return z2 - z1; } set { z2 = z1 + value; } }
	}

	[StructLayout(LayoutKind.Sequential)]
	public partial struct Color
	{
		internal short Index;
		internal uint RgbaValue;

		/// <summary>
		/// Packs r into the low byte, then g, b and a. For example, a=0x44, r=0x11, g=0x22, b=0x33
		/// gives 0x44332211. Index -2 marks the value as RGBA.
		/// </summary>
		public Color(byte a, byte r, byte g, byte b) { Index = -2; RgbaValue = (((uint)a << 8 | b) << 8 | g) << 8 | r; }
		/// <summary>
		/// Uses the same byte order with alpha forced to 0xFF. The set upper bits of b|0xFFFFFF00
		/// shift off the top of the uint, leaving 0xFFbbggrr. Index -1 marks plain RGB.
		/// </summary>
		public Color(byte r, byte g, byte b) { Index = -1; RgbaValue = ((b | 0xFFFFFF00u) << 8 | g) << 8 | r; }
		/// <summary>
		/// Any index is stored unchanged, so -3 or -4 gives the by-layer or by-block codes tested
		/// below. RgbaValue is cleared.
		/// </summary>
		public Color(int index) { Index = (short)index; RgbaValue = 0; }
		internal unsafe Color(AbColor* nat) { Index = nat->Index; RgbaValue = nat->RgbaValue; }

		internal void SetIndex(int index) { Index = (short)index; RgbaValue = 0; }
		internal void SetRGB(byte r, byte g, byte b) { RgbaValue = ((b | 0xFFFFFF00u) << 8 | g) << 8 | r; Index = -1; }
		internal void SetRGBA(byte r, byte g, byte b, byte a) { RgbaValue = (((uint)a << 8 | b) << 8 | g) << 8 | r; Index = -2; }

		public bool IsRGB { [return: MarshalAs(UnmanagedType.U1)] get { return Index == -1; } }
		public bool IsRGBA { [return: MarshalAs(UnmanagedType.U1)] get { return Index == -2; } }
		/// <summary>
		/// Index codes: 0 and above are palette indices, -1 is RGB, -2 is RGBA, -3 is by layer, -4
		/// is by block, and -5 is null.
		/// </summary>
		public bool IsIndexed { [return: MarshalAs(UnmanagedType.U1)] get { return Index >= 0; } }
		public bool IsByBlock { [return: MarshalAs(UnmanagedType.U1)] get { return Index == -4; } }
		public bool IsByLayer { [return: MarshalAs(UnmanagedType.U1)] get { return Index == -3; } }
		public bool IsNull { [return: MarshalAs(UnmanagedType.U1)] get { return Index == -5; } }
		public int IndexOrType { get { return Index; } }

		/// <summary>
		/// The byte getters read NatGetRGBA's value with red in the low byte and alpha in the high
		/// byte, the same order the constructors pack.
		/// </summary>
		public byte R { get { return unchecked((byte)NatGetRGBA()); } }
		public byte G { get { return unchecked((byte)(NatGetRGBA() >> 8)); } }
		public byte B { get { return unchecked((byte)(NatGetRGBA() >> 16)); } }
		public byte A { get { return unchecked((byte)(NatGetRGBA() >> 24)); } }

		static public Color FromRGB(byte r, byte g, byte b) { return new Color(r, g, b); }
		static public Color FromARGB(byte a, byte r, byte g, byte b) { return new Color(a, r, g, b); }

		/// <summary>
		/// Reorders those bytes into alpha, red, green, blue from high to low, so 0x44332211
		/// becomes 0x44112233. An alpha of 0x80 or more makes the returned int negative.
		/// </summary>
		public int ToARGB() { uint rgba = NatGetRGBA(); return unchecked((((byte)(rgba >> 24) << 8 | (byte)(rgba >> 0)) << 8 | (byte)(rgba >> 8)) << 8 | (byte)(rgba >> 16)); }

		// predefined values
		static public Color ByLayer { get { return new Color(-3); } }
		static public Color ByBlock { get { return new Color(-4); } }

		static public Color ExplicitBlack { get { return new Color(0); } }
		static public Color BlackOrWhite { get { return new Color(7); } }
		static public Color ExplicitWhite { get { return new Color(255); } }

		// greyscale
		static public Color Grey20 { get { return new Color(250); } }
		static public Color Grey40 { get { return new Color(251); } }
		static public Color Grey60 { get { return new Color(252); } }
		static public Color Grey80 { get { return new Color(253); } }
		static public Color Grey90 { get { return new Color(254); } }

		// primary and secondary
		static public Color Red { get { return new Color(1); } }
		static public Color Yellow { get { return new Color(2); } }
		static public Color Green { get { return new Color(3); } }
		static public Color Cyan { get { return new Color(4); } }
		static public Color Blue { get { return new Color(5); } }
		static public Color Pink { get { return new Color(6); } }

		static public Color Purple { get { return new Color(200); } }
		static public Color Orange { get { return new Color(30); } }

		// shades
		static public Color DarkBlue { get { return new Color(174); } }
		static public Color DarkGreen { get { return new Color(94); } }
		static public Color DarkRed { get { return new Color(14); } }
		static public Color DarkYellow { get { return new Color(54); } }
		static public Color DarkOrange { get { return new Color(34); } }
		static public Color DarkPurple { get { return new Color(204); } }
		static public Color DarkCyan { get { return new Color(134); } }
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Name
	{
		public long Value;

		public Name(long v) { Value = v; }
		/// <summary>
		/// Only an explicit new Name() runs this constructor. default(Name) and new array elements
		/// hold 0, which IsNull does not count as null.
		/// </summary>
		public Name() { Value = -1; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsNull() { return Value == -1; }
		public void SetNull() { Value = -1; }

		public override int GetHashCode()
		{
			// ORs the high and low 32-bit halves: 0x100000002 hashes to 3, and the null value -1
			// hashes to -1.
			return unchecked((int)(Value >> 32)) | unchecked((int)Value);
		}
	}

	[StructLayout(LayoutKind.Sequential)]
	public partial struct LineType
	{
		/// <summary>
		/// Codes: -1 is continuous, -2 is by layer and -3 is by block. The parameterless
		/// constructor gives continuous.
		/// </summary>
		public short Value;

		public LineType() { Value = -1; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsContinuous() { return Value == -1; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsByLayer() { return Value == -2; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsByBlock() { return Value == -3; }
		public void SetContinuous() { Value = -1; }
		public void SetByLayer() { Value = -2; }
		public void SetByBlock() { Value = -3; }
	}

	[StructLayout(LayoutKind.Sequential)]
	public partial struct LineWidth
	{
		/// <summary>
		/// One float holds every kind of width: 0 is thin, a positive value is a world width, -1 is
		/// by layer, -2 is by block and -7 is null. Values from -9 down to
		/// -Drawing.MaxLineWidthPoints count as point widths.
		/// </summary>
		internal float Value;

		public LineWidth() { Value = 0.0f; }

		static public LineWidth FromWorld(float width) { LineWidth l = new LineWidth(); l.SetWorld(width); return l; }
		static public LineWidth FromPoints(float width) { LineWidth l = new LineWidth(); l.SetPoints(width); return l; }

		[return: MarshalAs(UnmanagedType.U1)] public bool IsThin() { return Value == 0.0f; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsByLayer() { return Value == -1.0f; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsByBlock() { return Value == -2.0f; }
		/// <summary>
		/// Also true for thin (0), which counts as a world width of zero.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public bool IsWorld() { return Value >= 0.0f; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsPoints() { return Value <= -9.0f && Value >= -Drawing.MaxLineWidthPoints; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsNull() { return Value == -7.0f; }
		public void SetThin() { Value = 0.0f; }
		public void SetByLayer() { Value = -1.0f; }
		public void SetByBlock() { Value = -2.0f; }
		public void SetNull() { Value = -7.0f; }
		/// <summary>
		/// Negative or NaN widths become 0 (thin), so SetWorld can never store one of the negative
		/// codes.
		/// </summary>
		public void SetWorld(float w) { Value = w > 0.0f ? w : 0.0f; }
		/// <summary>
		/// Returns the raw value, so for a width that is not a world width it returns the negative
		/// code.
		/// </summary>
		public float GetWorld() { return Value; }
		public void SetPoints(float pts)
		{
			// The negated comparisons also catch NaN, which becomes MinLineWidthPoints. Other
			// values are clamped into the Min..Max range before NatPointsToMagic stores them.
			if (!(pts > Drawing.MinLineWidthPoints)) pts = Drawing.MinLineWidthPoints;
			if (!(pts < Drawing.MaxLineWidthPoints)) pts = Drawing.MaxLineWidthPoints;
			Value = NatPointsToMagic(pts);
		}
		public float GetPoints() { return NatMagicToPoints(Value); }

		/// <summary>
		/// Only positive world widths are scaled; thin, the codes and point widths stay unchanged.
		/// For example, 0.5 scaled by 2 becomes 1, while -1 (by layer) stays -1.
		/// </summary>
		public void Scale(float scale) { if (Value > 0.0f) Value *= scale; }
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Brush
	{
		/// <summary>
		/// Codes: 0 and above are texture indices, -1 is empty, -2 is by block, -3 is by layer, -4
		/// is solid and -100 is null. The tests below check only Index and never Color.
		/// </summary>
		internal int Index;
		public Color Color;

		[return: MarshalAs(UnmanagedType.U1)] public bool IsEmpty() { return Index == -1; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsSolid() { return Index == -4; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsByBlock() { return Index == -2; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsByLayer() { return Index == -3; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsTexture() { return Index >= 0; }
		[return: MarshalAs(UnmanagedType.U1)] public bool IsNull() { return Index == -100; }

		public int GetTexture() { return Index; }
		/// <summary>
		/// Accepts any int, so a negative argument sets one of the codes above instead of a
		/// texture.
		/// </summary>
		public void SetTexture(int tex) { Index = tex; }

		public void SetEmpty() { Index = -1; }
		public void SetByBlock() { Index = -2; }
		public void SetByLayer() { Index = -3; }
		public void SetSolid() { Index = -4; }
		public void SetNull() { Index = -100; }
	}

	public class EntityNameTable
	{
		internal unsafe AbEntityNameCache* Native;
		internal unsafe EntityNameTable(AbEntityNameCache* native) { Native = native; }
	}
}


namespace Welvavio.Tables
{
	public class TableRecord
	{
		/// <summary>
		/// Untyped record pointer. Subclasses keep a typed copy of the same pointer in their own
		/// Native field.
		/// </summary>
		protected internal unsafe AbTableRecord* NativeBase;
		public unsafe TableRecord(AbTableRecord* nativeBase) { NativeBase = nativeBase; }
		public unsafe int TableIndex { get { return NativeBase->TableIndex; } }
	}

	public abstract partial class Table : IEnumerator
	{
		protected unsafe AbTable* NativeBase;
		public unsafe Table(AbTable* nativeBase) { NativeBase = nativeBase; }

		protected abstract unsafe TableRecord NewRecordWrapper(AbTableRecord* native);

		/// <summary>
		/// Passes the record's native pointer to the native delete and returns its result. The
		/// record wrapper itself is not changed.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)] public unsafe bool DeleteRecord(TableRecord rec) { return NatDeleteRecord(NativeBase, rec.NativeBase); }

		/// <summary>
		/// The table is its own enumerator, so this rewinds a single shared position. Two loops
		/// over one table at the same time move the same cursor.
		/// </summary>
		public IEnumerator GetEnumerator() { Reset(); return this; }

		/// <summary>
		/// Reset sets this to -1, before the first record.
		/// </summary>
		protected int EnumCurrent;
		public virtual void Reset() { EnumCurrent = -1; }
	}
}


namespace Welvavio.Tables
{
	public partial class Layer : TableRecord
	{
		protected unsafe AbLayer* Native;
		public unsafe Layer(AbLayer* native) : base((AbTableRecord*)native) { Native = native; }

		public unsafe bool Visible { [return: MarshalAs(UnmanagedType.U1)] get { return NatGetVisible(Native); } [param: MarshalAs(UnmanagedType.U1)] set { NatSetVisible(Native, value); } }
		public unsafe bool Locked { [return: MarshalAs(UnmanagedType.U1)] get { return NatGetLock(Native); } [param: MarshalAs(UnmanagedType.U1)] set { NatSetLock(Native, value); } }

		/// <summary>
		/// Clears Dangling before giving the native entity to the layer, so the wrapper's finalizer
		/// will not delete it afterwards. InsertNew differs only by passing true to NatLayerInsert.
		/// </summary>
		public unsafe void Insert(Entity ent) { ent.Dangling = false; NatLayerInsert(Native, ent.NativeBase, false); }
		public unsafe void InsertNew(Entity ent) { ent.Dangling = false; NatLayerInsert(Native, ent.NativeBase, true); }
	}
	public class TextStyleRecord : TableRecord
	{
		protected unsafe AbTextStyleRecord* Native;
		public unsafe TextStyleRecord(AbTextStyleRecord* native) : base((AbTableRecord*)native) { Native = native; }
	}
	public class LayerTable : Table
	{
		protected unsafe AbLayerTable* Native;
		public unsafe LayerTable(AbLayerTable* native) : base((AbTable*)native) { Native = native; }
		/// <summary>
		/// Lets the base Table wrap each native record as a Layer. TextStyleTable does the same
		/// with TextStyleRecord.
		/// </summary>
		protected override unsafe TableRecord NewRecordWrapper(AbTableRecord* native) { return new Layer((AbLayer*)native); }
	}
	public class TextStyleTable : Table
	{
		protected unsafe AbTextStyleTable* Native;
		public unsafe TextStyleTable(AbTextStyleTable* native) : base((AbTable*)native) { Native = native; }
		protected override unsafe TableRecord NewRecordWrapper(AbTableRecord* native) { return new TextStyleRecord((AbTextStyleRecord*)native); }
	}
}
