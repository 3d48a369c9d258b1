/*
 * Ties entity wrapper classes to native engine calls: each static Nat method passes a native
 * entity pointer, and any value, to one Module function and returns what that function returns.
 * Color and Bounds3D go through NativeBase, the AbEntity part, so they work the same for each
 * entity kind.
 */
using VecLib;

namespace Welvavio.Entities
{
	public partial class Entity
	{
		internal static unsafe void AbEntityDelete(AbEntity* ent) { Module.AbEntityDelete(ent); }

		public unsafe Color Color
		{
			get { return new Color(&NativeBase->Color); }
			// The managed colour is first written into a stack AbColor, and AssignColor then sets
			// the entity's own colour field from it.
			set { AbColor nat; Module.AssignColor(&NativeBase->Color, Module.ToNative(&nat, value)); }
		}

		/// <summary>
		/// GetEntityBounds fills the stack AbBounds3D, and its result goes to the Bounds3D
		/// constructor while nat is still in scope.
		/// </summary>
		public unsafe Bounds3D Bounds3D { get { AbBounds3D nat; return new Bounds3D(Module.GetEntityBounds(NativeBase, &nat)); } }
	}

	public partial class Circle
	{
		internal static unsafe void NatSetRadius(AbCircle* circle, double radius) { Module.SetCircleRadius(circle, radius); }
	}

	public partial class Arc
	{
		internal static unsafe double NatGetRadius(AbArc* arc) { return Module.GetArcRadius(arc); }
		internal static unsafe void NatSetRadius(AbArc* arc, double radius) { Module.SetArcRadius(arc, radius); }
		/// <summary>
		/// Angles are float and the radius double, matching the StartAngle, EndAngle and Radius
		/// fields of AbArc.
		/// </summary>
		internal static unsafe float NatGetStartAngle(AbArc* arc) { return Module.GetArcStartAngle(arc); }
		internal static unsafe void NatSetStartAngle(AbArc* arc, float angle) { Module.SetArcStartAngle(arc, angle); }
		internal static unsafe float NatGetEndAngle(AbArc* arc) { return Module.GetArcEndAngle(arc); }
		internal static unsafe void NatSetEndAngle(AbArc* arc, float angle) { Module.SetArcEndAngle(arc, angle); }
	}

	public partial class Polyline
	{
		internal static unsafe bool NatGetClosed(AbPolyline* poly) { return Module.IsPolylineClosed(poly); }
		internal static unsafe void NatSetClosed(AbPolyline* poly, bool closed) { Module.SetPolylineClosed(poly, closed); }
		internal static unsafe void NatDeletePoints(AbPolyline* poly, int start, int end) { Module.DeletePolylinePoints(poly, start, end); }
		internal static unsafe void NatReverse(AbPolyline* poly) { Module.ReversePolyline(poly); }
	}

	public partial class Text
	{
		/// <summary>
		/// An AbText begins with its AbEntity, so the same address serves as the base's entity
		/// pointer and as Native.
		/// </summary>
		internal unsafe Text(AbText* native) : base((AbEntity*)native) { Native = native; }

		internal static unsafe void NatSetHeight(AbText* text, double height) { Module.SetTextHeight(text, height); }
		internal static unsafe float NatGetAngle(AbText* text) { return Module.GetTextAngle(text); }
		internal static unsafe void NatSetAngle(AbText* text, float angle) { Module.SetTextAngle(text, angle); }
		internal static unsafe bool NatGetMultiLine(AbText* text) { return Module.IsTextMultiLine(text); }
		internal static unsafe void NatSetMultiLine(AbText* text, bool multiLine) { Module.SetTextMultiLine(text, multiLine); }
	}
}
