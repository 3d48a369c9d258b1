using System.Runtime.InteropServices;

// Native engine, MFC and runtime types that AlbionNet names. A type has fields only where C#
// reads, writes or allocates it; those fields follow stubs/Albion/albion.c in order and type.

public struct AFX_MSGMAP { }
public struct CObject { }
public struct CArchive { }
public struct CDumpContext { }
public struct CWinApp { }
public struct HWND__ { }
public struct _GUID { public uint Data1; public ushort Data2, Data3; public ulong Data4; }
public struct _FILETIME { public uint dwLowDateTime, dwHighDateTime; }
public struct CRect { public int left, top, right, bottom; }
public struct Rect2I { public int x1, y1, x2, y2; }

// Strings: an arena buffer pointer, the length and the capacity, each 32 bits.
public struct XStringA { public int Buffer, Length, Capacity; }
public struct XStringW { public int Buffer, Length, Capacity; }

// Buffers and GCHandle slots the code reads through int pointers only.
public struct aa { }
public struct ak { }
public struct bq { }
public struct CommandRoot { }
public struct GlobalsRoot { }
public struct dt { }
public struct i { }
public struct u { }

public struct AbPoint3D { public double x, y, z; }
public struct AbColor { public short Index; public uint RgbaValue; }
public struct AbLineType { public short Value; }
public struct AbLineWidth { public float Value; }
public struct AbBounds2D { public double x1, y1, x2, y2; }
public struct AbBounds3D { public double x1, y1, z1, x2, y2, z2; }
public struct AbBrush { }
public struct AbName { }
public struct AbTextStyle { }
public struct AbServer { }
public struct AbPlugin { }

// Entities start with their kind (EntityWrapperFactory switches on it) and colour.
public struct AbEntity { public int Kind; public AbColor Color; }
public struct AbLineEntity { public AbEntity Entity; public AbLineType LineType; public AbLineWidth LineWidth; }
public struct AbFilledEntity { public AbLineEntity Line; }
public struct AbPointEnt { public AbEntity Entity; public AbPoint3D Location; }
public struct AbLine { public AbLineEntity Line; public AbPoint3D P1, P2; }
public struct AbCircle { public AbFilledEntity Filled; public AbPoint3D Center; public double Radius; }
public struct AbArc { public AbLineEntity Line; public AbPoint3D Center; public double Radius; public float StartAngle, EndAngle; }
public unsafe struct AbPolyline { public AbLineEntity Line; public int Closed, Count; public AbPoint3D* Points; }
public unsafe struct AbPolygon { public AbFilledEntity Filled; public int Count; public AbPoint3D* Points; }
public unsafe struct AbHatch { public AbFilledEntity Filled; public AbDrawing* Drawing; }
public struct AbArrow { public AbPolyline Polyline; }
public struct AbText { public AbEntity Entity; public AbPoint3D Origin; public double Height; public float Angle, Scale; public int MultiLine, GeometryValid; }

public struct AbTableRecord { public int TableIndex; }
public struct AbLayer { public AbTableRecord Record; }
public struct AbTextStyleRecord { public AbTableRecord Record; }
public struct AbTable { }
public struct AbLayerTable { }
public struct AbTextStyleTable { }

// The drawing embeds its selection at +208, name cache at +352, command processor at +424 and
// its id at +1992; the host allocates it whole.
[StructLayout(LayoutKind.Sequential, Size = 2000)]
public struct AbDrawing { }
public struct AbSelection { }
public struct AbEntityNameCache { }
public struct AbCommandProcessor { }

public unsafe struct AbCommand { public AbDrawing* PredecessorDrawing; public int FinishRequested, ExplicitInputRequired; public void* PredecessorCommand; public int Cancelled, Kind; }
public unsafe struct AbComGetPoint { public AbCommand Command; public AbPoint3D PtWorld; public sbyte* Prompt; }
public unsafe struct AbCmdContext { public AbDrawing* Drawing; public sbyte* CommandLine; }
public struct IAbCommandTarget { public int VTable; }
public unsafe struct AbComDesc { public IAbCommandTarget* Target; public XStringA Name; public uint Flags, Mode; }
public struct AbFuncMap { }

// The app object: its CWinApp part, the once-only flag at +164 and the Globals handle at +168.
[StructLayout(LayoutKind.Explicit, Size = 172)]
public struct CAbNetApp
{
	[FieldOffset(0)] public CWinApp App;
	[FieldOffset(164)] public byte GlobalsMade;
	[FieldOffset(168)] public int GlobalsHandle;
}

namespace Welvavio
{
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	public struct AnNativeGlobals { }
	public struct AbNetPlugin { public AbPlugin Plugin; }
}

namespace Welvavio.Commands
{
	// A native command that runs a managed Command through the GCHandle at +108.
	[StructLayout(LayoutKind.Explicit, Size = 112)]
	public struct CommandWrapper
	{
		[FieldOffset(0)] public AbCommand Command;
		[FieldOffset(108)] public int Handle;
	}

	// A native command target that calls a CadFunction through the GCHandle at +4.
	public struct FunctionTargetWrapper { public IAbCommandTarget Target; public int Handle; }
}

namespace Albion
{
	// A drawing view: its drawing, whether it made that drawing, its window and its place there.
	public unsafe struct AbControl { public AbDrawing* Drawing; public int OwnsDrawing; public HWND__* Window; public CRect Rect; }
	public struct IAbControlManager { }
	// What a render looks at: the model point at the centre, the model size across the shorter
	// side, and the view's rotation in radians.
	public struct AbViewDescription { public AbPoint3D Center; public double Size, Angle; }
}

namespace Albion.Render
{
	public unsafe struct AbSpecialRender { public AbDrawing* Drawing; }
}

namespace Albion.Database
{
	public struct AbDB { }
	public struct AbDBAttribute { }
}

namespace AbCore
{
	public unsafe struct DiskFile { public void* Stream; }
	public struct IFile { }
}

namespace Gdiplus
{
	public struct Bitmap { }
}

namespace Panacea.Sys
{
	public struct Date { public long Value; }
}

namespace ATL
{
	public struct ea { }
}
