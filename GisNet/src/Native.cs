using System.Runtime.InteropServices;

// Native engine types that GisNet names beyond AlbionNet's public ones (XStringA, CWinApp,
// AFX_MSGMAP, CObject, CArchive, CDumpContext, Albion.Database.AbDB). A type has fields only where
// C# reads, writes or allocates it; those fields follow stubs/Albion/albion.c in order and type.

// A native string: an arena buffer pointer, the length and the capacity, each 32 bits.
public struct NativeString { public int Buffer, Length, Capacity; }

// Vectors of pointers (the engine's compile errors): an arena buffer, the count and the capacity.
public struct pvoidvect { public int Buffer, Count, Capacity; }
public struct ErrorList { public int Buffer, Count, Capacity; }

// GCHandle slots the code reads through int pointers only.
public struct de { }
public struct df { }
public struct dg { }
public struct dh { }

public struct CGisNetApp { }

namespace AbGis.Script
{
	public struct IScriptProvider { }
	public struct IScriptEngine { }

	// One compile error as the engine reports it, after AbScript.CompileError.
	public struct CompileError { public int Severity, Line, ColumnStart, ColumnEnd; public NativeString Description; }
}

namespace Albion.Database
{
	public struct AbJoinedDB { }
}

namespace GisNet
{
	// The native engine: its IScriptEngine base at +0, GCHandles of the compiled script at +12, the
	// FeatureScript at +24 and its FeatureScriptState at +28, and the compile errors at +36.
	[StructLayout(LayoutKind.Explicit, Size = 48)]
	public struct ScriptEngine
	{
		[FieldOffset(12)] public int Script;
		[FieldOffset(24)] public int Feature;
		[FieldOffset(28)] public int State;
		[FieldOffset(36)] public pvoidvect Errors;
	}

	public struct ScriptProvider { }
}
