/*
 * Declares native routines for allocation, strings, MFC application setup and script engine and
 * error construction, and adds managed helpers that work on native structures by fixed byte
 * offsets. Every pointer stored inside those structures is read as a 4-byte int. A string keeps
 * its buffer pointer at offset 0 and its length at offset 4. CreateEngine builds an engine. The
 * Run overloads then read GCHandles stored in the engine to reach the managed FeatureScript and
 * its FeatureScriptState. FreeHandle releases such handles and zeroes the slot that held them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using GisNet;

internal partial class Module
{
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _DllMainCRTStartup(void* p0, uint p1, void* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);

    /// <summary>
    /// Atomically stores p1 at p0 and returns the value that was there before.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int InterlockedExchange(int* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint GetCurrentThreadId();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbGis.Script.IScriptProvider* ScriptProviderConstruct(AbGis.Script.IScriptProvider* p0);

    /// <summary>
    /// The @ prefix lets the keyword new serve as the name of this allocator, which takes a size in
    /// bytes.
    /// </summary>
    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FreeBuffer(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ScriptProviderDestruct(AbGis.Script.IScriptProvider* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void AbGisNetDllInitialize();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void AbGisNetDllTerminate();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbGis.Script.IScriptProvider* GetScriptProvider();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* AllocateObject(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe AFX_MSGMAP* GetBaseMessageMap();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe CWinApp* WinAppConstruct(CWinApp* p0, sbyte* p1);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void WinAppDestruct(CWinApp* p0);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WinAppInitInstance(CWinApp* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void MfcEntry();

    /// <summary>
    /// Copies p2 bytes from p1 to p0, and the two ranges may overlap.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe Albion.Database.AbDB* GetJoinedDatabase(Albion.Database.AbJoinedDB* p0);

    /// <summary>
    /// Counts 16-bit characters up to the terminating zero, with ushort standing in for a wide
    /// char.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint wcslen(ushort* p0);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbGis.Script.IScriptEngine* ScriptEngineConstruct(AbGis.Script.IScriptEngine* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ScriptEngineDestruct(AbGis.Script.IScriptEngine* p0);

    [DllImport("Albion")]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe AbGis.Script.CompileError* CompileErrorConstruct(AbGis.Script.CompileError* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void CompileErrorDestruct(AbGis.Script.CompileError* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);

    /// <summary>
    /// Allocates a ScriptEngine in native memory and runs EngineConstruct on it. If that throws,
    /// constructed stays false and the finally block frees the block, so a failed construction
    /// does not leak. A failed allocation returns a null engine.
    /// </summary>
    public static unsafe AbGis.Script.IScriptEngine* CreateEngine(ScriptProvider* provider)
    {
        ScriptEngine* block = (ScriptEngine*)@new((uint)sizeof(ScriptEngine));
        bool constructed = false;
        ScriptEngine* engine;
        try {
            if (block != null)
            {
                engine = EngineConstruct(block);
                constructed = true;
            }
            else
            {
                // Setting constructed here as well keeps the finally block from calling delete
                // when the allocation already returned null.
                engine = null;
                constructed = true;
            }
        }
        finally {
            if (!constructed) {
                delete(block);
            }
        }
        // The ScriptEngine pointer is handed out as its interface pointer, so callers see only
        // IScriptEngine.
        return (AbGis.Script.IScriptEngine*)engine;
    }

    /// <summary>
    /// The first 4 bytes hold the character buffer pointer, and only that buffer is released; the
    /// string struct itself and its length field are not changed.
    /// </summary>
    public static unsafe void DestroyString(NativeString* str)
    {
        FreeBuffer((void*)*(int*)str);
    }

    /// <summary>
    /// Uses the same layout as DestroyString and releases the buffer held in the first field.
    /// </summary>
    public static unsafe void DestroyXString(XStringA* str)
    {
        FreeBuffer((void*)*(int*)str);
    }

    /// <summary>
    /// The three 4-byte fields are zeroed before CopyString runs, so it starts from an empty
    /// 12-byte string and not from leftover memory.
    /// </summary>
    [SpecialName]
    public static unsafe XStringA* CopyXString(XStringA* ret, XStringA* s)
    {
        *((int*)ret) = 0;
        *((int*)((byte*)ret + 4)) = 0;
        *((int*)((byte*)ret + 8)) = 0;
        CopyString((NativeString*)ret, (NativeString*)s);
        return ret;
    }

    /// <summary>
    /// The CGisNetApp pointer is cast to CWinApp, so the native app destructor runs on it.
    /// </summary>
    public static unsafe void DestroyApp(CGisNetApp* app)
    {
        WinAppDestruct((CWinApp*)app);
    }

    /// <summary>
    /// The result of the native InitInstance is discarded, and this method returns 1 in every case.
    /// </summary>
    public static unsafe int InitInstance(CGisNetApp* app)
    {
        WinAppInitInstance((CWinApp*)app);
        return 1;
    }

    /// <summary>
    /// Dump, AssertValid and Serialize have empty bodies, so calling them has no effect.
    /// </summary>
    public static unsafe void Dump(CObject* obj, CDumpContext* dc) {}

    public static unsafe void AssertValid(CObject* obj)
    {
    }

    public static unsafe void Serialize(CObject* obj, CArchive* ar) {}

    /// <summary>
    /// The buffer pointer sits in the first field and is released only when it is non-zero, so an
    /// empty list is left as it is.
    /// </summary>
    public static unsafe void DestroyErrorList(ErrorList* errors)
    {
        uint buffer = (uint)*(int*)errors;
        if (buffer != 0U)
        {
            FreeBuffer((void*)buffer);
        }
    }

    public static unsafe void GetErrors(ScriptEngine* engine, ErrorList* errors)
    {
        // The engine keeps its error vector at offset 36, and AssignErrors copies it into the
        // caller's list.
        AssignErrors((pvoidvect*)errors, (pvoidvect*)((byte*)engine + 36));
    }

    /// <summary>
    /// Reads three GCHandles from the engine. The one at offset 12 decides whether anything runs,
    /// offset 24 holds the FeatureScript and offset 28 its state. If the offset-12 target is null,
    /// the result is false and Main is not called. Otherwise Main runs and the result is true, and
    /// any exception from Main goes on to the caller.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool Run(ScriptEngine* engine)
    {
        GCHandle script = (GCHandle)new IntPtr(*((int*)((byte*)engine + 12)));
        if (script.Target == null) {
            return false;
        }
        GCHandle state = (GCHandle)new IntPtr(*((int*)((byte*)engine + 28)));
        GCHandle feature = (GCHandle)new IntPtr(*((int*)((byte*)engine + 24)));
        ((FeatureScript)feature.Target).Main((FeatureScriptState)state.Target);
        return true;
    }

    /// <summary>
    /// Works like the other Run, but stores MainBool's result through boolResult. When the
    /// offset-12 target is null, the result is false and *boolResult is left unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool Run(ScriptEngine* engine, bool* boolResult)
    {
        GCHandle script = (GCHandle)new IntPtr(*((int*)((byte*)engine + 12)));
        if (script.Target == null) {
            return false;
        }
        GCHandle state = (GCHandle)new IntPtr(*((int*)((byte*)engine + 28)));
        GCHandle feature = (GCHandle)new IntPtr(*((int*)((byte*)engine + 24)));
        *boolResult = ((FeatureScript)feature.Target).MainBool((FeatureScriptState)state.Target);
        return true;
    }

    /// <summary>
    /// Compiles a fixed JScript snippet with no extra references and executes it. The snippet shows
    /// a message box with 2 to the power 14, which is 16384.
    /// </summary>
    public static unsafe void Test(ScriptEngine* scriptEngine)
    {
        AbScript.Engine engine = new AbScript.Engine();
        engine.Script = "MessageBox.Show( \"2 ^ 14 = \" + Math.pow( 2, 14 ) );";
        engine.Compile(AbScript.Language.JScript, new string[0]);
        engine.Execute(true);
    }

    /// <summary>
    /// The slot holds a GCHandle as a 4-byte int. The handle is freed and the slot then zeroed so
    /// no stale handle value remains. The df, dg and dh overloads below do the same.
    /// </summary>
    public static unsafe void FreeHandle(de* root)
    {
        GCHandle handle = (GCHandle)new IntPtr(*((int*)root));
        handle.Free();
        *((int*)root) = 0;
    }

    public static unsafe void FreeHandle(df* root)
    {
        GCHandle handle = (GCHandle)new IntPtr(*((int*)root));
        handle.Free();
        *((int*)root) = 0;
    }

    public static unsafe void FreeHandle(dg* root)
    {
        GCHandle handle = (GCHandle)new IntPtr(*((int*)root));
        handle.Free();
        *((int*)root) = 0;
    }

    public static unsafe void FreeHandle(dh* root)
    {
        GCHandle handle = (GCHandle)new IntPtr(*((int*)root));
        handle.Free();
        *((int*)root) = 0;
    }

    /// <summary>
    /// Returns the first position at or after start where strSearch occurs in str, or -1. The
    /// result is -1 for an empty search string, a null buffer, or a start with no room left. For
    /// example, with str "abcabc", search "ca" and start 0, end is 5. Positions 0 and 1 fail and 2
    /// matches, so the result is 2.
    /// </summary>
    public static unsafe int Find(NativeString* str, NativeString* strSearch, int start)
    {
        int pos;
        int searchLength = *((int*)((byte*)strSearch + 4));
        if (searchLength != 0)
        {
            sbyte* chars = (sbyte*)(*((int*)str));
            if (chars != null)
            {
                pos = start;
                // end is one past the last position where searchLength characters still fit. For a
                // length of 6 and a search length of 2, it is 5.
                int end = *((int*)((byte*)str + 4)) - searchLength + 1;
                if (start < end)
                {
                    sbyte* searchChars = (sbyte*)(*((int*)strSearch));
                    do
                    {
                        if (CompareChars(searchChars, chars + pos, searchLength))
                        {
                            return pos;
                        }
                        pos++;
                    }
                    while (pos < end);
                }
                return -1;
            }
        }
        return -1;
    }

    /// <summary>
    /// Compares s1 and s2 for up to maxchars bytes, stopping early at a zero byte. A maxchars of 0
    /// always matches, and -1 means no limit. The two strings must also end at the same point if a
    /// zero byte comes before the limit. With "ab" and "abc" and no limit, the result is false.
    /// With a limit of 2, the result is true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool CompareChars(sbyte* s1, sbyte* s2, int maxchars)
    {
        if (maxchars == 0)
        {
            return true;
        }
        if (maxchars == -1)
        {
            maxchars = int.MaxValue;
        }
        int i = 0;
        sbyte* str = s1;
        if (*str != 0)
        {
            // ptr holds the byte distance from s1 to s2, so ptr + str reaches the same index in s2
            // that str points to in s1.
            sbyte* ptr = (sbyte*)((int)s2 - (int)s1);
            while (true)
            {
                sbyte ch2 = *((sbyte*)((int)ptr + (int)str));
                if (ch2 == 0)
                {
                    break;
                }
                if (*str != ch2)
                {
                    return false;
                }
                i++;
                str++;
                if (i >= maxchars)
                {
                    return true;
                }
                if (*str == 0)
                {
                    break;
                }
            }
        }
        // i is now the index where one of the strings ended, or 0 if s1 was empty. A match needs
        // both strings to end there.
        sbyte ch = *((sbyte*)(i + s1));
        if ((ch == 0) && (*((sbyte*)(i + s2)) != 0))
        {
            return false;
        }
        // A non-zero ch means s2 ended before s1, so the strings differ.
        if (ch != 0) {
            if (*((sbyte*)(i + s2)) == 0) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Does the same as the XStringA overload, but takes its source as a NativeString.
    /// </summary>
    [SpecialName]
    public static unsafe XStringA* CopyXString(XStringA* ret, NativeString* s)
    {
        *((int*)ret) = 0;
        *((int*)((byte*)ret + 4)) = 0;
        *((int*)((byte*)ret + 8)) = 0;
        CopyString((NativeString*)ret, s);
        return ret;
    }

    /// <summary>
    /// Delegates to AssignChars and returns str so calls can be chained.
    /// </summary>
    [SpecialName]
    public static unsafe NativeString* AssignString(NativeString* str, sbyte* s)
    {
        AssignChars(str, s);
        return str;
    }
}
