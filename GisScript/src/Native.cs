using System.Runtime.InteropServices;

// Native engine, MFC and runtime types that GisScript names. A type has fields only where C#
// reads, writes or allocates it; those fields follow stubs/Albion/albion.c in order and type.

public struct AFX_MSGMAP { }
public struct CObject { }
public struct CArchive { }
public struct CDumpContext { }
public struct CWinApp { }

// The app object starts with its CWinApp part, which takes at most 164 bytes.
[StructLayout(LayoutKind.Sequential, Size = 164)]
public struct CGisScriptApp { }

namespace ZalvoTia
{
	public struct IScript { }
}

namespace GisScript
{
	// The shared script engine: its IScript base is all there is of it.
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	public struct Engine { }

	// The engine pointer at +0 and the "already created" flag at +4.
	[StructLayout(LayoutKind.Explicit, Size = 8)]
	public struct ScriptGlobals
	{
		[FieldOffset(0)] public int Engine;
		[FieldOffset(4)] public byte Created;
	}
}
