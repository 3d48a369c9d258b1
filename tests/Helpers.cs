using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Welvavio;

/// <summary>
/// Runs things as the host does: commands through their native command target, the host program
/// itself with its input piped through the engine's reader.
/// </summary>
internal static class TestHost
{
	public static readonly string Bin = Path.GetDirectoryName(typeof(TestHost).Assembly.Location);

	[DllImport("Albion")]
	private static extern unsafe IAbCommandTarget* FindCommandTarget(AbFuncMap* map, sbyte* name);

	public static unsafe Drawing NewDrawing()
	{
		AbDrawing* native = Module.ConstructDrawing((AbDrawing*)Module.@new((uint)sizeof(AbDrawing)));
		return Globals.GetGlobals().mDrawingFactory.GetDrawing(native);
	}

	/// <summary>
	/// Runs a registered command as the engine calls its target: with the drawing and the line.
	/// </summary>
	public static unsafe void RunCommand(Drawing drawing, string line)
	{
		XStringA name, text;
		IAbCommandTarget* target = FindCommandTarget(Module.GetCommandMap(), (sbyte*)Module.ToNative(&name, line.Split(' ')[0])->Buffer);
		AbCmdContext* context = (AbCmdContext*)Module.@new((uint)sizeof(AbCmdContext));
		context->Drawing = drawing.Native;
		context->CommandLine = (sbyte*)Module.ToNative(&text, line)->Buffer;
		Module.FunctionTargetDo((Welvavio.Commands.FunctionTargetWrapper*)target, context);
		Module.ReleaseString(&name);
		Module.ReleaseString(&text);
		Module.delete(context);
	}

	/// <summary>
	/// Runs bin/Albion.exe in the working folder with the plug-ins and input given; returns its
	/// output.
	/// </summary>
	public static string RunHost(string workFolder, string input, params string[] plugins)
	{
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "Albion.exe") + "\"");
		foreach (string plugin in plugins)
			start.Arguments += " \"" + Path.Combine(Bin, plugin) + "\"";
		start.WorkingDirectory = workFolder;
		start.UseShellExecute = false;
		start.RedirectStandardInput = true;
		start.RedirectStandardOutput = true;
		using (Process host = Process.Start(start))
		{
			host.StandardInput.Write(input);
			host.StandardInput.Close();
			string output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();
			return output;
		}
	}
}
