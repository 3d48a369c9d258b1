/*
 * Declares bindings to native functions and wraps a few of them for the script module. The
 * application lifetime calls cast a CGisScriptApp pointer to CWinApp and forward it to the CWinApp
 * routines. DllEnsureInit and DllForceTerm expose the CRT initialize and terminate calls.
 * EnsureEngine creates the engine lazily by reading and writing a ScriptGlobals block directly: an
 * engine pointer at its start and a byte flag at offset 4. It sets the flag once construction
 * completes or the allocation yields null.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module
{
    /// <summary>
    /// Entries without DllImport carry no library name here. PreserveSig passes each native return
    /// value back as declared, so every signature must match the native side exactly.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    [SpecialName]
    public static extern unsafe ZalvoTia.IScript* ConstructScript(ZalvoTia.IScript* script);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyScript(ZalvoTia.IScript* script);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* block);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ReleaseObject(void* block);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe AFX_MSGMAP* GetBaseMessageMap();

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    [SpecialName]
    public static extern unsafe CWinApp* ConstructWinApp(CWinApp* app, sbyte* appName);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyWinApp(CWinApp* app);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WinAppExitInstance(CWinApp* app);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WinAppInitInstance(CWinApp* app);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void NativeEntry();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _DllMainCRTStartup(void* module, uint reason, void* reserved);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint milliseconds);

    /// <summary>
    /// Uses Win32 semantics: atomically writes value to target and returns the value it held
    /// before.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InterlockedExchange(int* target, int value);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentThreadId();

    /// <summary>
    /// Allocates raw, unconstructed memory of the given byte count; EnsureEngine passes
    /// sizeof(Engine) and then constructs the engine in place.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint size);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void NativeInit();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* block);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void nj(GisScript.ScriptGlobals* globals);

    /// <summary>
    /// Constructs an Engine inside the block the caller supplies and returns the pointer that
    /// EnsureEngine stores.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    [SpecialName]
    public static extern unsafe GisScript.Engine* ConstructEngine(GisScript.Engine* engine);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void __crt_dll_initialize();

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void __crt_dll_terminate();

    public static unsafe void ReleaseEngine(GisScript.Engine* engine)
    {
    }

    /// <summary>
    /// The cast assumes a CGisScriptApp begins with the CWinApp layout; ExitInstance and
    /// InitInstance rely on the same assumption.
    /// </summary>
    public static unsafe void DestroyApp(CGisScriptApp* app)
    {
        DestroyWinApp((CWinApp*)app);
    }

    public static unsafe int ExitInstance(CGisScriptApp* app)
    {
        // The base result is discarded, so callers of ExitInstance always receive 1.
        WinAppExitInstance((CWinApp*)app);
        return 1;
    }

    public static unsafe int InitInstance(CGisScriptApp* app)
    {
        // Passes the base result straight through, so a zero from the base call reaches the caller
        // unchanged.
        return WinAppInitInstance((CWinApp*)app);
    }

    public static unsafe void Dump(CObject* obj, CDumpContext* dc)
    {
    }

    public static unsafe void AssertValid(CObject* obj)
    {
    }

    public static unsafe void Serialize(CObject* obj, CArchive* ar)
    {
    }

    public static void DllEnsureInit()
    {
        __crt_dll_initialize();
    }

    public static void DllForceTerm()
    {
        __crt_dll_terminate();
    }

    public static unsafe void EnsureEngine(GisScript.ScriptGlobals* globals)
    {
        // The byte at offset 4 is the created flag: zero means no engine yet, and any nonzero
        // value skips all the work below.
        if (*((byte*)globals + 4) == 0)
        {
            // Runs before allocation on every attempt, including a retry after a constructor has
            // thrown.
            nj(globals);
            GisScript.Engine* block = (GisScript.Engine*)@new((uint)sizeof(GisScript.Engine));
            bool constructed = false;
            GisScript.Engine* engine;
            try
            {
                if (block != null)
                {
                    engine = ConstructEngine(block);
                }
                else
                {
                    // A null allocation yields a null engine. It is still stored below with the
                    // flag set, so later calls do not retry.
                    engine = null;
                }

                // Reached only if ConstructEngine returns normally, so the finally block can tell a
                // completed construction from one that threw.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    // Frees the raw block only when ConstructEngine threw. The exception keeps
                    // propagating, the pointer and flag stay unset, and the next call tries again.
                    delete(block);
                }
            }

            *((GisScript.Engine**)globals) = engine;
            *((sbyte*)globals + 4) = 1;
        }
    }
}
