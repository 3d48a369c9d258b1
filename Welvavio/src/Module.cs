/*
 * Declares native drawing, entity, table, selection, render, command and plugin functions as
 * static externs, plus managed helpers that carry values and objects across that boundary. The
 * ToNative overloads fill caller-supplied native storage, either by writing doubles directly or by
 * calling a Construct* function, and return that same pointer so the call can be nested. Managed
 * objects are reached from native structs through GCHandle values stored as 32-bit words at fixed
 * offsets. EnsureGlobals attaches Globals once, GetGlobals and GetCommand read handle targets, and
 * the Free* handle helpers free a handle and zero its word. Command* methods forward native events
 * to the Command at wrapper offset 108.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Guid = System.Guid;

internal partial class Module
{
    /// <summary>
    /// Every extern below uses these flags. Unmanaged marks the body as native code. PreserveSig
    /// keeps the signature as declared, so pointer, int and bool results come back exactly as the
    /// native function returns them instead of being treated as an HRESULT that could be turned
    /// into an exception.
    /// </summary>
    private const MethodImplOptions Native = MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig;

    /// <summary>
    /// SuppressUnmanagedCodeSecurity, present on each extern here, drops the runtime's per-call
    /// stack walk for unmanaged-code permission where code access security is enforced, leaving
    /// only the check made when the call is linked.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AFX_MSGMAP* GetThisMessageMap();
    /// <summary>
    /// Construct* functions take the storage to initialise as their first argument and return a
    /// pointer of the same type. The ToNative helpers below ignore that returned pointer and return
    /// their own target instead.
    /// </summary>
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe Guid* ConstructGuid(Guid* p0, _GUID* p1);
    /// <summary>
    /// Declarations with DllImport("Albion") are bound by name to the library called Albion on
    /// first call. If the library or the entry point cannot be found, that call throws
    /// DllNotFoundException or EntryPointNotFoundException.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbBounds3D* ConstructBounds3D(AbBounds3D* p0, double p1, double p2, double p3, double p4, double p5, double p6);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetColorRgba(AbColor* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe short GetColorIndex(AbColor* p0);
    /// <summary>
    /// ToNative(AbColor*) fills the int from Color.Index, cast to int, and the uint from
    /// Color.RgbaValue.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbColor* ConstructColor(AbColor* p0, int p1, uint p2);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbLineType* ConstructLineType(AbLineType* p0, short p1);
    /// <summary>
    /// These scale functions deal only in float: GetCurrentScale, GetTotalModelScale and
    /// GetStrokeScale take no arguments, while ScaleToModel and ScaleStroke map one float to
    /// another.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern float GetCurrentScale();
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern float ScaleToModel(float p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern float GetTotalModelScale();
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern float GetStrokeScale();
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern float ScaleStroke(float p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbLineWidth* ConstructLineWidth(AbLineWidth* p0, float p1);
    /// <summary>
    /// This overload takes another AbColor* in place of an index and RGBA value. ConstructBrush has
    /// the same pointer-to-pointer form further down.
    /// </summary>
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbColor* ConstructColor(AbColor* p0, AbColor* p1);
    /// <summary>
    /// Builds a brush from a short and a colour pointer, so a colour made with ToNative(AbColor*)
    /// can be passed straight in as p2.
    /// </summary>
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbBrush* ConstructBrush(AbBrush* p0, short p1, AbColor* p2);
    /// <summary>
    /// Takes a Guid* alongside the record and returns a Guid*. ToManagedGuid turns such a pointer
    /// into a System.Guid value.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe Guid* GetRecordId(AbTableRecord* p0, Guid* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetRecordIndex(AbTableRecord* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbTableRecord* FindRecordById(AbTable* p0, Guid* p1);
    /// <summary>
    /// MarshalAs(U1) makes the native result a single byte, zero for false and nonzero for true,
    /// instead of the default four-byte Win32 BOOL. Every bool-returning extern and helper in this
    /// class carries the same attribute.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool ContainsRecord(AbTable* p0, AbTableRecord* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbName* GetEntityName(AbEntity* p0, AbName* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbColor* AssignColor(AbColor* p0, AbColor* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void LockEntity(AbEntity* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbLineType* AssignLineType(AbLineType* p0, AbLineType* p1);
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbBrush* ConstructBrush(AbBrush* p0, AbBrush* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbBrush* AssignBrush(AbBrush* p0, AbBrush* p1);
    /// <summary>
    /// Each entity type from AbPointEnt through AbText has two functions: a Construct* that takes
    /// the storage to initialise and a Destroy* that takes the same pointer type. AbHatch is the
    /// only one that also needs the drawing at construction.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbPointEnt* ConstructPointEnt(AbPointEnt* p0);
    /// <summary>
    /// AllocateMemory, ReleaseMemory and FreeMemory are separate entry points. FreeMemory is the
    /// one that every ReleaseBuffer and ReleaseString helper in this class calls.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* AllocateMemory(uint p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ReleaseMemory(void* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyPointEnt(AbPointEnt* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FreeMemory(void* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbCircle* ConstructCircle(AbCircle* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetCircleRadius(AbCircle* p0, double p1);
    /// <summary>
    /// Centre and vertex getters such as this one, GetArcCenter and GetPolylineVertex take an
    /// AbPoint3D* besides the entity and return an AbPoint3D*. The three doubles sit at offsets 0,
    /// 8 and 16, the same layout that ToNative(AbPoint3D*) writes.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbPoint3D* GetCircleCenter(AbCircle* p0, AbPoint3D* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyCircle(AbCircle* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbArc* ConstructArc(AbArc* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe double GetArcRadius(AbArc* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetArcRadius(AbArc* p0, double p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbPoint3D* GetArcCenter(AbArc* p0, AbPoint3D* p1);
    /// <summary>
    /// Radius and centre coordinates are double, but the start and end angles are float. An angle
    /// passed through these accessors therefore keeps only about seven significant digits.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe float GetArcStartAngle(AbArc* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetArcStartAngle(AbArc* p0, float p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe float GetArcEndAngle(AbArc* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetArcEndAngle(AbArc* p0, float p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyArc(AbArc* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbLine* ConstructLine(AbLine* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyLine(AbLine* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbPolyline* ConstructPolyline(AbPolyline* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsPolylineClosed(AbPolyline* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetPolylineClosed(AbPolyline* p0, bool p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbPoint3D* GetPolylineVertex(AbPolyline* p0, AbPoint3D* p1, int p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetPolylineSize(AbPolyline* p0, int p1, int p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void RegenPolyline(AbPolyline* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyPolyline(AbPolyline* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbPolygon* ConstructPolygon(AbPolygon* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbPoint3D* GetPolygonVertex(AbPolygon* p0, AbPoint3D* p1, int p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyPolygon(AbPolygon* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbHatch* ConstructHatch(AbHatch* p0, AbDrawing* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyHatch(AbHatch* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbArrow* ConstructArrow(AbArrow* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyArrow(AbArrow* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbText* ConstructText(AbText* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbTextStyle* GetTextStyle(AbText* p0, AbTextStyle* p1);
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbTextStyle* ConstructTextStyle(AbTextStyle* p0, int p1);
    /// <summary>
    /// The style is passed by value, so the whole AbTextStyle struct is copied into the call rather
    /// than referenced.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetTextStyle(AbText* p0, AbTextStyle p1);
    /// <summary>
    /// Text height is set as a double, while the text scale and angle accessors use float.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetTextHeight(AbText* p0, double p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe float GetTextScale(AbText* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetTextScale(AbText* p0, float p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsTextGeometryValid(AbText* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetTextGeometryValid(AbText* p0, bool p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyText(AbText* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsLayerLoadedFrozen(AbLayer* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetLayerFrozen(AbLayer* p0, bool p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsLayerFrozen(AbLayer* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetLayerLoadedFrozen(AbLayer* p0, bool p1);
    /// <summary>
    /// The entity goes in as the base AbEntity* type, so a specific entity pointer such as an
    /// AbCircle* must be cast explicitly before it is passed.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void AddEntityToLayer(AbLayer* p0, AbEntity* p1, bool p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbBounds3D* CalcLayerExtents(AbLayerTable* p0, AbBounds3D* p1, bool p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbEntity* FindEntity(AbEntityNameCache* p0, AbName* p1);
    /// <summary>
    /// p1 is a C# long, so a full 64-bit value reaches the native side.
    /// </summary>
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbName* ConstructName(AbName* p0, long p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbEntity* LookupEntity(AbEntityNameCache* p0, AbName* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern void AbSystemYieldControl();
    /// <summary>
    /// The string argument is an sbyte*, a pointer to 8-bit characters. An overload further down
    /// also takes a point and a bool before the string.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbComGetPoint* ConstructGetPointCommand(AbComGetPoint* p0, sbyte* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyGetPointCommand(AbComGetPoint* p0);
    /// <summary>
    /// Selection members are reached by int position. GetSelectionCount gives the count, and
    /// GetSelectedEntity and GetSelectedName each take a position.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetSelectionCount(AbSelection* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbEntity* GetSelectedEntity(AbSelection* p0, int p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbName* GetSelectedName(AbSelection* p0, AbName* p1, int p2);
    /// <summary>
    /// AddToSelection has two overloads. The AbName* form returns a one-byte bool, and the
    /// AbEntity* form returns nothing.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool AddToSelection(AbSelection* p0, AbName* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void AddToSelection(AbSelection* p0, AbEntity* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe HWND__* GetViewportWindow(AbCommandProcessor* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbTextStyleTable* GetTextStyleTable(AbDrawing* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbLayerTable* GetLayerTable(AbDrawing* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetDrawingSelection(AbDrawing* p0, AbSelection* p1, int p2);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetDrawingBounds(AbDrawing* p0, AbBounds3D* p1, int p2);
    /// <summary>
    /// InitInstance and ExitInstance below call these with the app pointer reinterpreted as
    /// CWinApp*. Only ExitInstance passes the result on.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int BaseInitInstance(CWinApp* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int BaseExitInstance(CWinApp* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* AllocateArray(uint p0);
    /// <summary>
    /// Each extern from here through SetTextOrigin takes at least one AbPoint3D*.
    /// ToNative(AbPoint3D*, Vec3) fills one from a VecLib.Vec3 and returns it, so a call such as
    /// SetCircleCenter(c, ToNative(&amp;p, v)) needs no separate pointer variable.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetPointLocation(AbPointEnt* p0, AbPoint3D* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetCircleCenter(AbCircle* p0, AbPoint3D* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetArcCenter(AbArc* p0, AbPoint3D* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetPolylineVertex(AbPolyline* p0, int p1, AbPoint3D* p2);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void AddPolylineVertex(AbPolyline* p0, AbPoint3D* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void InsertPolylineVertex(AbPolyline* p0, int p1, AbPoint3D* p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void MovePolylineVertex(AbPolyline* p0, int p1, AbPoint3D* p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetPolylineSegment(AbPolyline* p0, int p1, AbPoint3D* p2, AbPoint3D* p3);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetClosestPoint(AbPolyline* p0, AbPoint3D* p1, double* p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int FindPolylineVertex(AbPolyline* p0, AbPoint3D* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetPolygonVertex(AbPolygon* p0, int p1, AbPoint3D* p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetTextOrigin(AbText* p0, AbPoint3D* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe XStringA* GetTextStyleName(AbTextStyleRecord* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe XStringA* GetTextStyleFontName(AbTextStyleRecord* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbDrawing* ConstructDrawing(AbDrawing* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyDrawing(AbDrawing* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe CWinApp* ConstructWinApp(CWinApp* p0, sbyte* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyWinApp(CWinApp* p0);
    /// <summary>
    /// Counts 16-bit units up to the first zero unit, not counting that zero. For the units 'A',
    /// 'B', 0 it returns 2.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint wcslen(ushort* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetLayerThreeD(AbLayer* p0, i* p1, bool p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe ak* GetServerCore(AbServer* p0);
    /// <summary>
    /// Name lookup takes the name as an XStringA*, as the ContainsRecord overload after it does.
    /// The earlier ContainsRecord overload takes a record pointer instead.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbTableRecord* FindRecordByName(AbTable* p0, XStringA* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool ContainsRecord(AbTable* p0, XStringA* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbTextStyleRecord* FindTextStyle(AbTextStyleTable* p0, XStringA* p1, uint p2, bool p3);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbTextStyleRecord* FindTextStyleRecord(AbTextStyleTable* p0, XStringA* p1, uint p2, bool p3);
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbComGetPoint* ConstructGetPointCommand(AbComGetPoint* p0, AbPoint3D* p1, bool p2, sbyte* p3);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbName* GetNextNameAfter(AbDrawing* p0, AbName* p1, AbEntity* p2, XStringA* p3);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetErrorFormat(AbDrawing* p0, XStringA* p1, int p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int FormatReal(AbDrawing* p0, sbyte* p1, int p2, XStringA* p3);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroySpecialRender(Albion.Render.AbSpecialRender* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyViewDescription(Albion.AbViewDescription* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CloseDiskFile(AbCore.DiskFile* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyDiskFile(AbCore.DiskFile* p0);
    /// <summary>
    /// RenderToBitmap returns the Gdiplus.Bitmap* type that SaveBitmap takes as its first argument.
    /// GetEncoderClsid and SaveBitmap both take a _GUID*.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SaveBitmap(Gdiplus.Bitmap* p0, _GUID* p1, AbCore.IFile* p2, float p3);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetEncoderClsid(XStringW* p0, _GUID* p1);
    /// <summary>
    /// The two ushort* arguments are pointers to 16-bit characters, the kind wcslen measures. The
    /// result comes back as a one-byte bool.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool OpenDiskFile(AbCore.DiskFile* p0, ushort* p1, ushort* p2);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbCore.DiskFile* ConstructDiskFile(AbCore.DiskFile* p0);
    /// <summary>
    /// Rect2I is passed by value and copied into the call. ConstructRect builds one from four ints.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe Gdiplus.Bitmap* RenderToBitmap(Albion.Render.AbSpecialRender* p0, Albion.AbViewDescription* p1, int p2, int p3, Rect2I p4, AbSelection* p5);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe Rect2I* ConstructRect(Rect2I* p0, int p1, int p2, int p3, int p4);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void PixelToModel(Albion.AbViewDescription* p0, AbPoint3D* p1, double p2, double p3);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe Albion.AbViewDescription* ConstructViewDescription(Albion.AbViewDescription* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe Albion.Render.AbSpecialRender* ConstructSpecialRender(Albion.Render.AbSpecialRender* p0, AbDrawing* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxDetectRethrow(void* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern void InitializeControlContainer();
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyControl(Albion.AbControl* p0);
    /// <summary>
    /// CRect goes by value here and in SetControlRect, while the window, drawing and control
    /// manager go as pointers.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool CreateControl(Albion.AbControl* p0, CRect p1, HWND__* p2, AbDrawing* p3, Albion.IAbControlManager* p4);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe Albion.AbControl* ConstructControl(Albion.AbControl* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetControlRect(Albion.AbControl* p0, CRect p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void InvalidateControl(Albion.AbControl* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbDrawing* GetControlDrawing(Albion.AbControl* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe IAbCommandTarget* ConstructCommandTarget(IAbCommandTarget* p0);
    /// <summary>
    /// The types chain together. ConstructCommandDescription builds an AbComDesc for an
    /// IAbCommandTarget with an XStringA* and two uints, and AddCommandDescription takes that
    /// description with an AbFuncMap, such as the one GetCommandMap returns.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool AddCommandDescription(AbFuncMap* p0, AbComDesc* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbComDesc* ConstructCommandDescription(AbComDesc* p0, IAbCommandTarget* p1, XStringA* p2, uint p3, uint p4);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe XStringW* lfTTF_to_Face(XStringW* p0, ushort* p1, bool p2);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _DllMainCRTStartup(void* p0, uint p1, void* p2);
    /// <summary>
    /// The uint is a count of milliseconds, and 0 gives up the rest of the current time slice.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);
    /// <summary>
    /// Sets *p0 to p1 as one atomic step and returns the value it held before. With *p0 equal to 0,
    /// InterlockedExchange(p0, 1) returns 0 and leaves 1, so a second caller doing the same sees 1.
    /// </summary>
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InterlockedExchange(int* p0, int p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentThreadId();
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern int AlbionInitialize(bool p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern void AlbionShutdown();
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern void AbPluginDllInitialize();
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern void AbPluginDllTerminate();
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbPlugin* ConstructPlugin(AbPlugin* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyPlugin(AbPlugin* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* GetStringBuffer(ATL.ea* p0);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbCommand* ConstructCommand(AbCommand* p0, AbDrawing* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyCommand(AbCommand* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int AddCancelingCommand(AbCommandProcessor* p0, AbCommand* p1);
    /// <summary>
    /// DateToFileTime takes a _FILETIME* and returns a pointer of that type. ConstructDate takes a
    /// 64-bit long.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe _FILETIME* DateToFileTime(Panacea.Sys.Date* p0, _FILETIME* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe Panacea.Sys.Date* ConstructDate(Panacea.Sys.Date* p0, long p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyAttribute(Albion.Database.AbDBAttribute* p0);
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe Guid* ConstructGuid(Guid* p0, Guid* p1);
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe Albion.Database.AbDBAttribute* ConstructAttribute(Albion.Database.AbDBAttribute* p0, Albion.Database.AbDBAttribute* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe Albion.Database.AbDBAttribute* ReadAttribute(Albion.Database.AbDB* p0, Albion.Database.AbDBAttribute* p1, int p2, int p3);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe Guid* AssignGuid(Guid* p0, Guid* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe Albion.Database.AbDBAttribute* GetChildAttribute(Albion.Database.AbDBAttribute* p0, int p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SpecialName, SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbSelection* ConstructSelection(AbSelection* p0, AbDrawing* p1);
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroySelection(AbSelection* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern void __crt_dll_terminate();
    /// <summary>
    /// The message is a ushort* to 16-bit characters, the same form wcslen measures.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ShowPrompt(AbDrawing* p0, int p1, ushort* p2);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbFuncMap* GetCommandMap();
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbLayer* GetCurrentLayer(AbDrawing* p0);
    /// <summary>
    /// Takes an AbBounds3D* and returns one. This is the same type that ToNative(AbBounds3D*) fills
    /// from a managed Bounds3D.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbBounds3D* GetEntityBounds(AbEntity* p0, AbBounds3D* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void AbEntityDelete(AbEntity* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void AbCommandDelete(AbCommand* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetTableRecordCount(AbTable* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbTableRecord* GetTableRecord(AbTable* p0, int p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool DeleteTableRecord(AbTable* p0, AbTableRecord* p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsLayerVisible(AbLayer* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetLayerVisible(AbLayer* p0, bool p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsLayerLocked(AbLayer* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetLayerLocked(AbLayer* p0, bool p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DeletePolylinePoints(AbPolyline* p0, int p1, int p2);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ReversePolyline(AbPolyline* p0);
    /// <summary>
    /// The text angle is float in both directions, like the arc angles.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe float GetTextAngle(AbText* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetTextAngle(AbText* p0, float p1);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsTextMultiLine(AbText* p0);
    [DllImport("Albion")]
    [MethodImpl(Native), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetTextMultiLine(AbText* p0, bool p1);

    /// <summary>
    /// This writes the three components as consecutive doubles at offsets 0, 8 and 16, so the
    /// native AbPoint3D must have that 24-byte layout. For example, (1, 2, 3) is stored as 1.0 at +0, 2.0
    /// at +8 and 3.0 at +16.
    /// </summary>
    public static unsafe AbPoint3D* ToNative(AbPoint3D* target, VecLib.Vec3 v)
    {
        *(double*)target = v.x;
        *(double*)((byte*)target + 8) = v.y;
        *(double*)((byte*)target + 16) = v.z;
        // Returning target lets the call sit inside an argument list. For example,
        // SetPolylineVertex(pl, 0, ToNative(&pt, v)) works with pt as a 24-byte local.
        return target;
    }

    /// <summary>
    /// Builds a System.Guid from 16 raw bytes: a uint at offset 0, ushorts at offsets 4 and 6, then
    /// single bytes 8 to 15, each read in host byte order. On a little-endian host, bytes 78 56 34
    /// 12 at offset 0 give 0x12345678 as the first field.
    /// </summary>
    public static unsafe System.Guid ToManagedGuid(Guid* v)
    {
        byte* bytes = (byte*)v;
        return new System.Guid(*(uint*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6),
            bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
    }

    /// <summary>
    /// Hands the fields to ConstructBounds3D in the order x1, y1, z1, x2, y2, z2. A box from (0, 0,
    /// 0) to (10, 5, 2) becomes ConstructBounds3D(target, 0, 0, 0, 10, 5, 2). b is taken by ref but
    /// only read.
    /// </summary>
    public static unsafe AbBounds3D* ToNative(AbBounds3D* target, ref Welvavio.Bounds3D b)
    {
        ConstructBounds3D(target, b.x1, b.y1, b.z1, b.x2, b.y2, b.z2);
        return target;
    }

    /// <summary>
    /// Converts Index to int and passes it with RgbaValue. For example, a colour with index 7 and
    /// RGBA 0xFF0000FF becomes ConstructColor(target, 7, 0xFF0000FF).
    /// </summary>
    public static unsafe AbColor* ToNative(AbColor* target, Welvavio.Color col)
    {
        ConstructColor(target, (int)col.Index, col.RgbaValue);
        return target;
    }

    /// <summary>
    /// The parameter of ConstructLineType is short, so LineType.Value must convert to short without
    /// a cast for this to compile.
    /// </summary>
    public static unsafe AbLineType* ToNative(AbLineType* target, Welvavio.LineType lt)
    {
        ConstructLineType(target, lt.Value);
        return target;
    }

    /// <summary>
    /// As with the other ToNative overloads, target must already point at writable storage of the
    /// native type's size. A null target is passed on without a check.
    /// </summary>
    public static unsafe AbLineWidth* ToNative(AbLineWidth* target, Welvavio.LineWidth lw)
    {
        ConstructLineWidth(target, lw.Value);
        return target;
    }

    /// <summary>
    /// Uses two fields of the app object read at raw byte offsets, 164 and 168, so those offsets
    /// are part of the native layout this method relies on.
    /// </summary>
    public static unsafe void EnsureGlobals(CAbNetApp* app)
    {
        byte* raw = (byte*)app;
        // Byte 164 stays 0 until a Globals object has been attached. Any other value skips the
        // whole block, so repeated calls neither allocate nor replace the object.
        if (raw[164] == 0)
        {
            Welvavio.Globals globals = new Welvavio.Globals();
            // The word at offset 168 must already hold a GCHandle's IntPtr value, and a 0 there
            // makes FromIntPtr throw InvalidOperationException. Setting Target reuses that
            // existing handle rather than allocating a new one.
            GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(int*)(raw + 168)));
            handle.Target = globals;
            // The flag is set only after the target is assigned. If the Globals constructor or the
            // assignment throws, the flag stays 0 and the next call tries again.
            raw[164] = 1;
        }
    }

    /// <summary>
    /// Calls the base initialisation but reports 1 whatever BaseInitInstance returns.
    /// </summary>
    public static unsafe int InitInstance(CAbNetApp* app)
    {
        BaseInitInstance((CWinApp*)app);
        return 1;
    }

    /// <summary>
    /// Unlike InitInstance, this passes the base result back unchanged.
    /// </summary>
    public static unsafe int ExitInstance(CAbNetApp* app)
    {
        return BaseExitInstance((CWinApp*)app);
    }

    /// <summary>
    /// Frees the GCHandle whose IntPtr value is in root's first 32-bit word, then zeroes that word.
    /// A second call on the same root reads 0 and FromIntPtr throws InvalidOperationException, so a
    /// handle is freed at most once through this path.
    /// </summary>
    public static unsafe void FreeGlobalsHandle(GlobalsRoot* root)
    {
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(int*)root));
        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// Dump, AssertValid and Serialize have empty bodies: they return at once and read neither
    /// argument.
    /// </summary>
    public static unsafe void Dump(CObject* obj, CDumpContext* dc)
    {
    }

    public static unsafe void AssertValid(CObject* obj)
    {
    }

    public static unsafe void Serialize(CObject* obj, CArchive* ar)
    {
    }

    /// <summary>
    /// Passes the first 32-bit word of buffer to FreeMemory as a pointer. Unlike the i* and dt*
    /// overloads, there is no zero test here, and the word keeps its value afterwards.
    /// </summary>
    public static unsafe void ReleaseBuffer(aa* buffer)
    {
        FreeMemory((void*)*(int*)buffer);
    }

    /// <summary>
    /// Follows the same steps as the aa* overload: the first word goes to FreeMemory untested and
    /// is left as it was.
    /// </summary>
    public static unsafe void ReleaseBuffer(u* buffer)
    {
        FreeMemory((void*)*(int*)buffer);
    }

    /// <summary>
    /// Clears the target, has CopyStringData copy from source with both pointers cast to aa*, and
    /// returns target so the call can be nested.
    /// </summary>
    [SpecialName]
    public static unsafe XStringW* CopyString(XStringW* target, XStringW* source)
    {
        // The three words of the target are zeroed before copying, so CopyStringData starts from
        // an empty string and never frees whatever happened to be in uninitialised memory.
        int* fields = (int*)target;
        fields[0] = 0;
        fields[1] = 0;
        fields[2] = 0;
        CopyStringData((aa*)target, (aa*)source);
        return target;
    }

    /// <summary>
    /// Frees the pointer in the first word only when it is nonzero. A word of 0 makes this a no-op,
    /// while a word of 0x00A01000 is passed to FreeMemory. The word itself is not reset.
    /// </summary>
    public static unsafe void ReleaseBuffer(i* buffer)
    {
        uint data = (uint)(*(int*)buffer);
        if (data != 0u)
        {
            FreeMemory((void*)data);
        }
    }

    /// <summary>
    /// Passes the string's first word to FreeMemory without a zero test and leaves the string's
    /// words as they were. The XStringA overload below does the same.
    /// </summary>
    public static unsafe void ReleaseString(XStringW* text)
    {
        FreeMemory((void*)*(int*)text);
    }

    public static unsafe void ReleaseString(XStringA* text)
    {
        FreeMemory((void*)*(int*)text);
    }

    /// <summary>
    /// Zeroes the 32-bit words at offsets 4, 8 and 0. The order has no effect because none of them
    /// is read in between. The result is 12 zero bytes at the start of globals, the same starting
    /// state CopyString gives its target.
    /// </summary>
    [SpecialName]
    public static unsafe Welvavio.AnNativeGlobals* ConstructNativeGlobals(Welvavio.AnNativeGlobals* globals)
    {
        int* fields = (int*)globals;
        fields[1] = 0;
        fields[2] = 0;
        fields[0] = 0;
        return globals;
    }

    /// <summary>
    /// Performs the same zero-tested release as the i* overload: a first word of 0 is skipped, and
    /// any other value goes to FreeMemory.
    /// </summary>
    public static unsafe void ReleaseBuffer(dt* buffer)
    {
        uint data = (uint)(*(int*)buffer);
        if (data != 0u)
        {
            FreeMemory((void*)data);
        }
    }

    /// <summary>
    /// Uses the same free-then-zero steps as FreeGlobalsHandle for a handle kept in the first word
    /// of root. A repeat call reads 0 and throws InvalidOperationException.
    /// </summary>
    public static unsafe void FreeHandle(bq* root)
    {
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(int*)root));
        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// Here the handle word is at byte offset 4 of the wrapper rather than offset 0. With the
    /// wrapper at 0x2000, the word read and zeroed is at 0x2004, and the first four bytes are left
    /// untouched.
    /// </summary>
    public static unsafe void FreeFunctionTarget(Welvavio.Commands.FunctionTargetWrapper* wrapper)
    {
        int* root = (int*)((byte*)wrapper + 4);
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*root));
        handle.Free();
        *root = 0;
    }

    /// <summary>
    /// Ignores plugin and forces a blocking collection of every generation. It does not wait for
    /// pending finalizers, so objects that still need finalizing are not yet reclaimed when it
    /// returns.
    /// </summary>
    public static unsafe void CleanupPlugin(Welvavio.AbNetPlugin* plugin)
    {
        System.GC.Collect();
    }

    /// <summary>
    /// Empty body: the plugin pointer is not read and nothing is done.
    /// </summary>
    public static unsafe void OnPluginIdle(Welvavio.AbNetPlugin* plugin)
    {
    }

    /// <summary>
    /// Reports false for every plugin. The U1 attribute sends it to native code as the single byte
    /// 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsPluginHidden(Welvavio.AbNetPlugin* plugin)
    {
        return false;
    }

    /// <summary>
    /// Also fixed at false, sent as one byte, whatever plugin is passed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsPluginModal(Welvavio.AbNetPlugin* plugin)
    {
        return false;
    }

    /// <summary>
    /// Fixed at true, sent as the single byte 1 because of U1, whatever plugin is passed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool IsPluginEnabled(Welvavio.AbNetPlugin* plugin)
    {
        return true;
    }

    /// <summary>
    /// Passes the same address to DestroyPlugin, reinterpreted as AbPlugin* with no offset
    /// adjustment. The AbPlugin part must therefore start at offset 0 of AbNetPlugin.
    /// </summary>
    public static unsafe void DestroyNetPlugin(Welvavio.AbNetPlugin* plugin)
    {
        DestroyPlugin((AbPlugin*)plugin);
    }

    /// <summary>
    /// Returns null on every call.
    /// </summary>
    public static unsafe AbPlugin* AbGetNextPlugin()
    {
        return null;
    }

    public static unsafe Welvavio.Globals GetGlobals(GlobalsRoot* root)
    {
        // This throws if the slot was zeroed by FreeGlobalsHandle, or was never filled. The cast
        // throws InvalidCastException if the target is not an Welvavio.Globals. The result is null
        // while EnsureGlobals has not yet assigned the target.
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(int*)root));
        return (Welvavio.Globals)handle.Target;
    }

    /// <summary>
    /// Empty body: receives the command context and does nothing with it.
    /// </summary>
    public static unsafe void fTest(AbCmdContext* c)
    {
    }

    /// <summary>
    /// Each Command* forwarder reads the handle word at byte offset 108 of the wrapper, gets the
    /// managed Command through GetCommand and calls one method on it. With the wrapper at 0x3000,
    /// the root is read at 0x306C.
    /// </summary>
    public static unsafe void CommandDo(Welvavio.Commands.CommandWrapper* wrapper)
    {
        GetCommand((CommandRoot*)((byte*)wrapper + 108)).Do();
    }

    public static unsafe void CommandMouseEnter(Welvavio.Commands.CommandWrapper* wrapper)
    {
        GetCommand((CommandRoot*)((byte*)wrapper + 108)).OnMouseEnter();
    }

    public static unsafe void CommandMouseLeave(Welvavio.Commands.CommandWrapper* wrapper)
    {
        GetCommand((CommandRoot*)((byte*)wrapper + 108)).OnMouseLeave();
    }

    public static unsafe void CommandLoseFocus(Welvavio.Commands.CommandWrapper* wrapper)
    {
        GetCommand((CommandRoot*)((byte*)wrapper + 108)).OnLoseFocus();
    }

    public static unsafe void CommandGetFocus(Welvavio.Commands.CommandWrapper* wrapper)
    {
        GetCommand((CommandRoot*)((byte*)wrapper + 108)).OnGetFocus();
    }

    /// <summary>
    /// isdefaulted arrives as a one-byte bool but is not read, so Finish is called the same way
    /// whichever value is passed.
    /// </summary>
    public static unsafe void CommandFinish(Welvavio.Commands.CommandWrapper* wrapper, [MarshalAs(UnmanagedType.U1)] bool isdefaulted)
    {
        GetCommand((CommandRoot*)((byte*)wrapper + 108)).Finish();
    }

    public static unsafe void CommandCancel(Welvavio.Commands.CommandWrapper* wrapper)
    {
        GetCommand((CommandRoot*)((byte*)wrapper + 108)).Cancel();
    }

    /// <summary>
    /// Frees the command's handle and zeroes its word. After this, any Command* forwarder on the
    /// same wrapper throws, because FromIntPtr rejects 0, so no event may be forwarded once this
    /// has run.
    /// </summary>
    public static unsafe void FreeCommandHandle(CommandRoot* root)
    {
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(int*)root));
        handle.Free();
        *(int*)root = 0;
    }

    /// <summary>
    /// The cast throws InvalidCastException if the handle target is not an Welvavio.Commands.Command. A
    /// null target makes the callers above throw NullReferenceException when they invoke the event
    /// method.
    /// </summary>
    public static unsafe Welvavio.Commands.Command GetCommand(CommandRoot* root)
    {
        // A root word of 0, as left by FreeCommandHandle, makes FromIntPtr throw
        // InvalidOperationException before the cast is reached.
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(int*)root));
        return (Welvavio.Commands.Command)handle.Target;
    }
}
