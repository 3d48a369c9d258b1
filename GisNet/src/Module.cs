using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using GisNet;

internal partial class Module
{
    /// <summary>
    /// Declarations from here down are native entry points bound through
    /// MethodImplOptions.Unmanaged; their signatures must match the native side exactly, because no
    /// marshalling layer adjusts them.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _DllMainCRTStartup(void* p0, uint p1, void* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);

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

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe Albion.Database.AbDB* GetJoinedDatabase(Albion.Database.AbJoinedDB* p0);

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
    /// Allocates 48 bytes of native memory and runs tj on it. If tj throws, flag1 stays false and
    /// the finally block frees the block, so a failed construction does not leak. A failed
    /// allocation returns a null engine.
    /// </summary>
    public static unsafe AbGis.Script.IScriptEngine* CreateEngine(ScriptProvider* a)
    {
        ScriptEngine* engine = (ScriptEngine*)Module.@new(48U);
        global::System.Boolean flag1 = false;
        ScriptEngine* ptr;
        try {
            if (engine != null)
            {
                ptr = tj(engine);
                flag1 = true;
            }
            else
            {
                ptr = (ScriptEngine*)0;
                flag1 = true;
            }
        }
        finally {
            if (!flag1) {
                Module.delete((void*)engine);
            }
        }
        return (AbGis.Script.IScriptEngine*)ptr;
    }

    public static unsafe void DestroyString(l* a)
    {
        // The first 4-byte field of the string holds its buffer pointer, and that buffer is what
        // gets released.
        Module.FreeBuffer((void*)(*((int*)a)));
    }

    public static unsafe void DestroyXString(XStringA* a)
    {
        Module.FreeBuffer((void*)(*((int*)a)));
    }

    /// <summary>
    /// The three 4-byte fields are zeroed before sx runs, so sx starts from an empty 12-byte string
    /// and not from leftover memory.
    /// </summary>
    [SpecialName]
    public static unsafe XStringA* CopyXString(XStringA* ret, XStringA* s)
    {
        *((int*)ret) = 0;
        *((int*)((byte*)ret + 4)) = 0;
        *((int*)((byte*)ret + 8)) = 0;
        sx((l*)ret, (l*)s);
        return ret;
    }

    public static unsafe void DestroyApp(CGisNetApp* a)
    {
        Module.WinAppDestruct((CWinApp*)a);
    }

    public static unsafe int InitInstance(CGisNetApp* a)
    {
        // The result of the base InitInstance is ignored, and 1 is always returned, so startup is
        // always reported as successful.
        Module.WinAppInitInstance((CWinApp*)a);
        return 1;
    }

    public static unsafe void Dump(CObject* a, CDumpContext* dc) {}

    public static unsafe void AssertValid(CObject* a)
    {
    }

    public static unsafe void Serialize(CObject* a, CArchive* ar) {}

    public static unsafe void DestroyErrorList(ck* a)
    {
        // A null buffer pointer means the list never allocated, so there is nothing to free.
        uint thisPtr = (uint)(*((int*)a));
        if (thisPtr != 0U)
        {
            Module.FreeBuffer((void*)thisPtr);
        }
    }

    public static unsafe void GetErrors(ScriptEngine* a, ck* errors)
    {
        // The engine keeps its error vector at offset 36, and ut copies it into the caller's list.
        ut((pvoidvect*)errors, (pvoidvect*)((byte*)a + 36));
    }

    /// <summary>
    /// The engine stores GCHandle values at offsets 12, 24 and 28. Offset 12 is only checked for a
    /// live target. Offset 24 holds the FeatureScript and offset 28 holds the FeatureScriptState
    /// passed to it. Returns false without running anything when the offset 12 target is gone.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool Run(ScriptEngine* a)
    {
        IntPtr js;
        System.Runtime.InteropServices.GCHandle gCHandle1 = (System.Runtime.InteropServices.GCHandle)(js = new IntPtr(*((int*)((byte*)a + 12))));
        // A handle whose target is null means no compiled script is loaded.
        if (gCHandle1.Target == null) {
            return false;
        }
        IntPtr ksPtr;
        System.Runtime.InteropServices.GCHandle gCHandle2 = (System.Runtime.InteropServices.GCHandle)(ksPtr = new IntPtr(*((int*)((byte*)a + 28))));
        IntPtr valuePtr;
        System.Runtime.InteropServices.GCHandle gCHandle3 = (System.Runtime.InteropServices.GCHandle)(valuePtr = new IntPtr(*((int*)((byte*)a + 24))));
        ((FeatureScript)gCHandle3.Target).Main((FeatureScriptState)gCHandle2.Target);
        return true;
    }

    /// <summary>
    /// Same handle layout as Run above, but it calls MainBool and writes the answer through
    /// boolResult. boolResult is left untouched when false is returned.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool Run(ScriptEngine* a, System.Boolean* boolResult)
    {
        IntPtr js;
        System.Runtime.InteropServices.GCHandle target = (System.Runtime.InteropServices.GCHandle)(js = new IntPtr(*((int*)((byte*)a + 12))));
        if (target.Target == null) {
            return false;
        }
        IntPtr ksPtr;
        System.Runtime.InteropServices.GCHandle gCHandle1 = (System.Runtime.InteropServices.GCHandle)(ksPtr = new IntPtr(*((int*)((byte*)a + 28))));
        IntPtr valuePtr;
        System.Runtime.InteropServices.GCHandle gCHandle2 = (System.Runtime.InteropServices.GCHandle)(valuePtr = new IntPtr(*((int*)((byte*)a + 24))));
        global::System.Object obj = gCHandle2.Target;
        *boolResult = ((FeatureScript)obj).MainBool((FeatureScriptState)gCHandle1.Target);
        return true;
    }

    public static unsafe void Test(ScriptEngine* a)
    {
        AbScript.Engine engine = new AbScript.Engine();
        engine.Script = "MessageBox.Show( \"2 ^ 14 = \" + Math.pow( 2, 14 ) );";
        engine.Compile(AbScript.Language.JScript, new string[0]);
        engine.Execute(true);
    }

    /// <summary>
    /// Frees the GCHandle stored in the first field and zeroes that field, so a second free sees a
    /// zero handle and not a stale one.
    /// </summary>
    public static unsafe void FreeHandle(de* a)
    {
        IntPtr gCHandlePtr;
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)(gCHandlePtr = new IntPtr(*((int*)a)));
        gCHandle.Free();
        *((int*)a) = 0;
    }

    public static unsafe void FreeHandle(df* a)
    {
        IntPtr gCHandlePtr;
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)(gCHandlePtr = new IntPtr(*((int*)a)));
        gCHandle.Free();
        *((int*)a) = 0;
    }

    public static unsafe void FreeHandle(dg* a)
    {
        IntPtr gCHandlePtr;
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)(gCHandlePtr = new IntPtr(*((int*)a)));
        gCHandle.Free();
        *((int*)a) = 0;
    }

    public static unsafe void FreeHandle(dh* a)
    {
        IntPtr gCHandlePtr;
        System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)(gCHandlePtr = new IntPtr(*((int*)a)));
        gCHandle.Free();
        *((int*)a) = 0;
    }

    /// <summary>
    /// Searches for strSearch in str, starting at index start, using the length at offset 4 and the
    /// buffer at offset 0. Returns -1 for an empty search string, a null buffer, or no match. The
    /// last start position checked is len(str) - len(search). For example, with lengths 10 and 3,
    /// the positions tried are start through 7.
    /// </summary>
    public static unsafe global::System.Int32 Find(l* str, l* strSearch, global::System.Int32 start)
    {
        global::System.Int32 num2;
        global::System.Int32 num = *((int*)((byte*)strSearch + 4));
        if (num != 0)
        {
            sbyte* thisPtr = (sbyte*)(*((int*)str));
            if (thisPtr != null)
            {
                num2 = start;
                global::System.Int32 num3 = *((int*)((byte*)str + 4)) - num + 1;
                if (start < num3)
                {
                    sbyte* searchChars = (sbyte*)(*((int*)strSearch));
                    do
                    {
                        if (CompareChars(searchChars, thisPtr + num2, num))
                        {
                            return num2;
                        }
                        num2++;
                    }
                    while (num2 < num3);
                }
                return (global::System.Int32)(-1);
            }
        }
        return (global::System.Int32)(-1);
    }

    /// <summary>
    /// Compares at most maxchars bytes of two NUL-terminated strings. A maxchars of 0 always
    /// matches, and -1 means no limit. Reaching maxchars equal bytes counts as a match even if both
    /// strings go on.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe System.Boolean CompareChars(sbyte* s1, sbyte* s2, System.Int32 maxchars)
    {
        if (maxchars == 0)
        {
            return true;
        }
        if (maxchars == -1)
        {
            maxchars = global::System.Int32.MaxValue;
        }
        global::System.Int32 i;
        i = 0;
        sbyte* str = s1;
        if (*str != 0)
        {
            // ptr holds the offset from s1 to s2, so adding it to str reads s2 at the same index.
            sbyte* ptr = (sbyte*)((System.Int32)s2 - (System.Int32)s1);
            while (true)
            {
                sbyte thisPtr = *((sbyte*)((System.Int32)ptr + (System.Int32)str));
                if (thisPtr == 0)
                {
                    break;
                }
                if (*str != thisPtr)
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
        // The scan stopped early, so the strings match only if both end at index i. If exactly one
        // of them has a terminator there, they differ.
        sbyte ch = *((sbyte*)(i + s1));
        if ((ch == 0) && (*((sbyte*)(i + s2)) != 0))
        {
            return false;
        }
        if (ch != 0) {
            if (*((sbyte*)(i + s2)) == 0) {
                return false;
            }
        }
        return true;
    }

    [SpecialName]
    public static unsafe XStringA* CopyXString(XStringA* ret, l* s)
    {
        *((int*)ret) = 0;
        *((int*)((byte*)ret + 4)) = 0;
        *((int*)((byte*)ret + 8)) = 0;
        sx((l*)ret, s);
        return ret;
    }

    [SpecialName]
    public static unsafe l* AssignString(l* a, sbyte* s)
    {
        ul(a, s);
        return a;
    }
}
