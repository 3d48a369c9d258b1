using System;
using System.Runtime.InteropServices;
using Welvavio.Commands;

internal partial class Module
{
    /// <summary>
    /// Copies the source string into a target that CopyString zeroed; the copy gets its own
    /// buffer from the engine, so ReleaseString on either leaves the other intact.
    /// </summary>
    public static unsafe void CopyStringData(aa* target, aa* source)
    {
        int* to = (int*)target;
        int* from = (int*)source;
        if (from[0] == 0)
        {
            return;
        }
        int length = from[1];
        ushort* buffer = (ushort*)AllocateMemory((uint)(length + 1) * 2u);
        ushort* text = (ushort*)from[0];
        for (int n = 0; n < length; n++)
        {
            buffer[n] = text[n];
        }
        buffer[length] = 0;
        to[0] = (int)buffer;
        to[1] = length;
        to[2] = length + 1;
    }

    /// <summary>
    /// Makes a native string from engine memory; ReleaseString frees it.
    /// </summary>
    public static unsafe XStringA* ToNative(XStringA* target, string s)
    {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
        sbyte* buffer = (sbyte*)AllocateMemory((uint)bytes.Length + 1u);
        Marshal.Copy(bytes, 0, new IntPtr(buffer), bytes.Length);
        buffer[bytes.Length] = 0;
        target->Buffer = (int)buffer;
        target->Length = bytes.Length;
        target->Capacity = bytes.Length + 1;
        return target;
    }

    public static unsafe XStringW* ToNative(XStringW* target, string s)
    {
        ushort* buffer = (ushort*)AllocateMemory((uint)(s.Length + 1) * 2u);
        for (int n = 0; n < s.Length; n++)
        {
            buffer[n] = s[n];
        }
        buffer[s.Length] = 0;
        target->Buffer = (int)buffer;
        target->Length = s.Length;
        target->Capacity = s.Length + 1;
        return target;
    }

    /// <summary>
    /// The managed side of the command target that Globals.AddCommand files: the engine calls it
    /// with its command context, the words after the command name becoming the Parameters.
    /// </summary>
    public static unsafe void FunctionTargetDo(FunctionTargetWrapper* wrapper, AbCmdContext* context)
    {
        GCHandle handle = GCHandle.FromIntPtr(new System.IntPtr(*(int*)((byte*)wrapper + 4)));
        CommandContext c = new CommandContext();
        c.Drawing = Welvavio.Globals.GetGlobals().mDrawingFactory.GetDrawing(context->Drawing);
        string[] words = new string(context->CommandLine).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        c.Parameters = new string[Math.Max(words.Length - 1, 0)];
        Array.Copy(words, 1, c.Parameters, 0, c.Parameters.Length);
        ((CadFunctionDelegateHolder)handle.Target).Function(c);
    }
}
