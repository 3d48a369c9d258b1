using System;
using System.Runtime.InteropServices;
using GisNet;

internal partial class Module
{
    /// <summary>
    /// ScriptEngine's constructor: the engine base, then handles with no target yet for the
    /// compiled script, the FeatureScript and its state, and an empty error vector.
    /// </summary>
    public static unsafe ScriptEngine* EngineConstruct(ScriptEngine* engine)
    {
        ScriptEngineConstruct((AbGis.Script.IScriptEngine*)engine);
        engine->Script = (int)GCHandle.ToIntPtr(GCHandle.Alloc(null));
        engine->Feature = (int)GCHandle.ToIntPtr(GCHandle.Alloc(null));
        engine->State = (int)GCHandle.ToIntPtr(GCHandle.Alloc(null));
        engine->Errors.Buffer = 0;
        engine->Errors.Count = 0;
        engine->Errors.Capacity = 0;
        return engine;
    }

    /// <summary>
    /// Assigns the error vector from to target; the errors themselves stay the engine's, the
    /// target gets its own buffer of pointers to them.
    /// </summary>
    public static unsafe void AssignErrors(pvoidvect* target, pvoidvect* from)
    {
        if (target->Buffer != 0)
        {
            FreeBuffer((void*)target->Buffer);
        }
        int* items = (int*)@new((uint)from->Count * 4u);
        for (int n = 0; n < from->Count; n++)
        {
            items[n] = ((int*)from->Buffer)[n];
        }
        target->Buffer = (int)items;
        target->Count = from->Count;
        target->Capacity = from->Count;
    }

    /// <summary>
    /// Copies the source string into a target that the caller zeroed; the copy gets its own
    /// buffer, so DestroyString on either leaves the other intact.
    /// </summary>
    public static unsafe void CopyString(NativeString* target, NativeString* source)
    {
        if (source->Buffer == 0)
        {
            return;
        }
        sbyte* buffer = (sbyte*)@new((uint)source->Length + 1u);
        for (int n = 0; n <= source->Length; n++)
        {
            buffer[n] = ((sbyte*)source->Buffer)[n];
        }
        target->Buffer = (int)buffer;
        target->Length = source->Length;
        target->Capacity = source->Length + 1;
    }

    /// <summary>
    /// Assigns a NUL-terminated string: the old buffer goes, the text gets a new one.
    /// </summary>
    public static unsafe void AssignChars(NativeString* str, sbyte* s)
    {
        int length = 0;
        while (s[length] != 0)
        {
            length++;
        }
        if (str->Buffer != 0)
        {
            FreeBuffer((void*)str->Buffer);
        }
        sbyte* buffer = (sbyte*)@new((uint)length + 1u);
        for (int n = 0; n <= length; n++)
        {
            buffer[n] = s[n];
        }
        str->Buffer = (int)buffer;
        str->Length = length;
        str->Capacity = length + 1;
    }

    /// <summary>
    /// What the engine calls to load a feature script: compiles the VB source with AbScript and
    /// keeps that engine at +12, an instance of the FeatureScript class it exports at +24 and a
    /// new FeatureScriptState at +28. Every error and warning goes into the vector at +36 that
    /// GetErrors copies. Returns false, and loads nothing, when the script does not compile.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static unsafe bool LoadScript(ScriptEngine* scriptEngine, sbyte* source)
    {
        AbScript.Engine engine = new AbScript.Engine();
        engine.Script = new string(source);
        engine.AddAssemblyReference(typeof(FeatureScript).Assembly.Location);
        bool compiled = engine.Compile(AbScript.Language.VBScript, new string[0]);

        if (scriptEngine->Errors.Buffer != 0)
        {
            FreeBuffer((void*)scriptEngine->Errors.Buffer);
        }
        int* items = (int*)@new((uint)engine.Errors.Count * 4u);
        for (int n = 0; n < engine.Errors.Count; n++)
        {
            AbScript.CompileError error = (AbScript.CompileError)engine.Errors[n];
            AbGis.Script.CompileError* e = CompileErrorConstruct((AbGis.Script.CompileError*)@new((uint)sizeof(AbGis.Script.CompileError)));
            e->Severity = (int)error.Severity;
            e->Line = error.Line;
            e->ColumnStart = error.ColumnStart;
            e->ColumnEnd = error.ColumnEnd;
            byte[] text = System.Text.Encoding.UTF8.GetBytes(error.Description + "\0");
            fixed (byte* p = text)
            {
                AssignChars(&e->Description, (sbyte*)p);
            }
            items[n] = (int)e;
        }
        scriptEngine->Errors.Buffer = (int)items;
        scriptEngine->Errors.Count = engine.Errors.Count;
        scriptEngine->Errors.Capacity = engine.Errors.Count;
        if (!compiled)
        {
            return false;
        }

        // Running without reset keeps the compiled assembly for GetTypeDerivedFrom.
        engine.Execute(false);
        Type type = engine.GetTypeDerivedFrom(typeof(FeatureScript));
        if (type == null)
        {
            throw new Exception("Script does not export a class derived from " + typeof(FeatureScript).FullName);
        }
        GCHandle feature = GCHandle.FromIntPtr(new IntPtr(scriptEngine->Feature));
        feature.Target = Activator.CreateInstance(type);
        GCHandle state = GCHandle.FromIntPtr(new IntPtr(scriptEngine->State));
        state.Target = new FeatureScriptState();
        GCHandle script = GCHandle.FromIntPtr(new IntPtr(scriptEngine->Script));
        script.Target = engine;
        return true;
    }
}
