/*
 * Wraps native drawing entities in managed classes. Each wrapper keeps one native pointer in
 * NativeBase, and each subclass's Native property or accessor reinterprets that same pointer as
 * its own native type. Properties either read native fields directly or go through native helper
 * calls. Dangling marks a wrapper that owns a native entity not yet inserted, and only such a
 * wrapper's finalizer deletes its entity. EntityWrapperFactory.MakeWrapper chooses the wrapper
 * class from the native kind code.
 */
using System.Runtime.InteropServices;

using VecLib;

namespace Welvavio.Entities
{
	public partial class Entity
	{
		internal unsafe AbEntity* NativeBase;
		/// <summary>
		/// True only while the wrapper owns its native entity. Layer.Insert and InsertNew clear it.
		/// Wrappers built from existing native pointers start with it false, so collecting them
		/// leaves the native entity alone.
		/// </summary>
		internal bool Dangling;
		internal unsafe Entity() { Dangling = false; NativeBase = null; }
		internal unsafe Entity(AbEntity* nativeBase) { Dangling = false; NativeBase = nativeBase; }
		unsafe ~Entity() { if (Dangling) AbEntityDelete(NativeBase); }

	}

	public class LineEntity : Entity
	{
		internal unsafe AbLineEntity* EntityLT() { return (AbLineEntity*)NativeBase; }
		internal unsafe LineEntity(AbLineEntity* ent) : base((AbEntity*)ent) { }
		internal LineEntity() { }

		public unsafe LineType LineType { get { return new LineType(EntityLT()->LineType); } set { Module.ToNative(&EntityLT()->LineType, value); } }
		public unsafe LineWidth LineWidth { get { return new LineWidth(EntityLT()->LineWidth); } set { Module.ToNative(&EntityLT()->LineWidth, value); } }
	}
	public class FilledEntity : LineEntity
	{
		internal unsafe AbFilledEntity* Filled() { return (AbFilledEntity*)NativeBase; }
		internal unsafe FilledEntity(AbFilledEntity* ent) : base((AbLineEntity*)ent) { }
		internal FilledEntity() { }
	}
	public class Point : Entity
	{
		internal unsafe AbPointEnt* Native { get { return (AbPointEnt*)NativeBase; } }
		internal unsafe Point(AbPointEnt* native) : base((AbEntity*)native) { }
	}
	public partial class Circle : FilledEntity
	{
		internal unsafe AbCircle* Native { get { return (AbCircle*)NativeBase; } }
		internal unsafe Circle(AbCircle* native) : base((AbFilledEntity*)native) { }

		/// <summary>
		/// Reads the native radius field directly but sets it through NatSetRadius.
		/// </summary>
		public unsafe double Radius { get { return Native->Radius; } set { NatSetRadius(Native, value); } }
	}

	public partial class Arc : LineEntity
	{
		internal unsafe AbArc* Native { get { return (AbArc*)NativeBase; } }
		internal unsafe Arc(AbArc* native) : base((AbLineEntity*)native) { }

		public unsafe double Radius { get { return NatGetRadius(Native); } set { NatSetRadius(Native, value); } }
		public unsafe float StartAngle { get { return NatGetStartAngle(Native); } set { NatSetStartAngle(Native, value); } }
		public unsafe float EndAngle { get { return NatGetEndAngle(Native); } set { NatSetEndAngle(Native, value); } }
	}
	public class Line : LineEntity
	{
		internal unsafe AbLine* Native { get { return (AbLine*)NativeBase; } }
		internal unsafe Line(AbLine* native) : base((AbLineEntity*)native) { }
		/// <summary>
		/// A new line belongs to this wrapper until it is inserted.
		/// </summary>
		public unsafe Line() : base((AbLineEntity*)Module.ConstructLine((AbLine*)Module.@new((uint)sizeof(AbLine)))) { Dangling = true; }

		/// <summary>
		/// Each read builds a new Vec3 from the native coordinates, so change a point by assigning
		/// a whole Vec3 rather than one component.
		/// </summary>
		public unsafe Vec3 P1 { get { return new Vec3(Native->P1.x, Native->P1.y, Native->P1.z); } set { Module.ToNative(&Native->P1, value); } }
		public unsafe Vec3 P2 { get { return new Vec3(Native->P2.x, Native->P2.y, Native->P2.z); } set { Module.ToNative(&Native->P2, value); } }
	}
	public partial class Polyline : LineEntity
	{
		internal unsafe AbPolyline* Native { get { return (AbPolyline*)NativeBase; } }
		internal unsafe Polyline(AbPolyline* native) : base((AbLineEntity*)native) { }

		public unsafe bool Closed { [return: MarshalAs(UnmanagedType.U1)] get { return NatGetClosed(Native); } [param: MarshalAs(UnmanagedType.U1)] set { NatSetClosed(Native, value); } }
		public unsafe void DeletePoints(int start, int end) { NatDeletePoints(Native, start, end); }
		public unsafe void Reverse() { NatReverse(Native); }
	}
	public class Polygon : FilledEntity
	{
		internal unsafe AbPolygon* Native { get { return (AbPolygon*)NativeBase; } }
		internal unsafe Polygon(AbPolygon* native) : base((AbFilledEntity*)native) { }
	}
	public class Hatch : FilledEntity
	{
		internal unsafe AbHatch* Native { get { return (AbHatch*)NativeBase; } }
		internal unsafe Hatch(AbHatch* native) : base((AbFilledEntity*)native) { }
	}
	public class Arrow : Polyline
	{
		/// <summary>
		/// Hides Polyline's Native behind the same pointer seen as an arrow. Polyline members still
		/// reach the entity through their own cast.
		/// </summary>
		internal unsafe AbArrow* Native { get { return (AbArrow*)NativeBase; } }
		internal unsafe Arrow(AbArrow* native) : base((AbPolyline*)native) { }
	}

	public partial class Text : Entity
	{
		internal unsafe AbText* Native;

		public unsafe double Height { get { return Native->Height; } set { NatSetHeight(Native, value); } }
		public unsafe float Angle { get { return NatGetAngle(Native); } set { NatSetAngle(Native, value); } }
		public unsafe bool MultiLine { [return: MarshalAs(UnmanagedType.U1)] get { return NatGetMultiLine(Native); } [param: MarshalAs(UnmanagedType.U1)] set { NatSetMultiLine(Native, value); } }
	}
}

namespace Welvavio
{
	public class EntityWrapperFactory
	{
		public EntityWrapperFactory() { }

		/// <summary>
		/// Wraps a native entity in the class that matches its kind; null for none.
		/// </summary>
		public static unsafe Entities.Entity MakeWrapper(AbEntity* ent)
		{
			// A null input gives null rather than an empty wrapper.
			if (ent == null) return null;
			// Kind codes 1 to 9 map to their own classes; for example, kind 8 gives an Arrow,
			// which can also be used as a Polyline and a LineEntity.
			switch (ent->Kind)
			{
				case 1: return new Entities.Point((AbPointEnt*)ent);
				case 2: return new Entities.Line((AbLine*)ent);
				case 3: return new Entities.Circle((AbCircle*)ent);
				case 4: return new Entities.Arc((AbArc*)ent);
				case 5: return new Entities.Polyline((AbPolyline*)ent);
				case 6: return new Entities.Polygon((AbPolygon*)ent);
				case 7: return new Entities.Hatch((AbHatch*)ent);
				case 8: return new Entities.Arrow((AbArrow*)ent);
				case 9: return new Entities.Text((AbText*)ent);
			}
			// Any other kind code falls back to a plain Entity. No wrapper made here owns its
			// entity, so dropping it leaves the native entity in place.
			return new Entities.Entity(ent);
		}
	}
}
