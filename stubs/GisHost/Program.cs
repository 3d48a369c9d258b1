// Stand-in for the GIS application that loads GisNet and GisScript; the application itself is
// not part of this project. It does the application's part only: makes GisNet's script engine,
// loads the feature script file named on its command line, runs it and prints the answer or the
// compile errors, then starts GisScript's app, asks it twice for the shared engine and exits.
// With --test it runs the engine's script test instead.
extern alias GisScriptPart;
using System;
using System.IO;
using System.Text;
using GisNet;
using GisScriptPart::GisScript;
using GisModule = GisScriptPart::Module;
using CGisScriptApp = GisScriptPart::CGisScriptApp;

namespace GisHost
{
	internal static class Program
	{
		// GisHost [--bool] script.vb, or GisHost --test
		private static unsafe int Main(string[] args)
		{
			bool asBool = args.Length == 2 && args[0] == "--bool";
			ScriptEngine* engine = (ScriptEngine*)Module.CreateEngine(null);
			if (args[0] == "--test")
			{
				Module.Test(engine);
				return 0;
			}
			byte[] source = Encoding.UTF8.GetBytes(File.ReadAllText(args[args.Length - 1]) + "\0");
			bool loaded;
			fixed (byte* p = source)
				loaded = Module.LoadScript(engine, (sbyte*)p);

			ErrorList* errors = (ErrorList*)Module.@new((uint)sizeof(ErrorList));
			Module.GetErrors(engine, errors);
			for (int n = 0; n < errors->Count; n++)
			{
				AbGis.Script.CompileError* e = (AbGis.Script.CompileError*)((int*)errors->Buffer)[n];
				Console.WriteLine("{0} at line {1}, column {2}: {3}", (AbScript.ErrorType)e->Severity, e->Line,
					e->ColumnStart, new string((sbyte*)e->Description.Buffer));
			}
			Module.DestroyErrorList(errors);
			Module.delete(errors);

			if (loaded && asBool)
			{
				bool answer = false;
				Module.Run(engine, &answer);
				Console.WriteLine(answer);
			}
			else if (loaded)
				Module.Run(engine);

			// GisScript's app: start, the shared engine twice, exit.
			GisModule.DllEnsureInit();
			CGisScriptApp* app = (CGisScriptApp*)GisModule.@new((uint)sizeof(CGisScriptApp));
			GisModule.ConstructWinApp((GisScriptPart::CWinApp*)app, null);
			GisModule.InitInstance(app);
			ScriptGlobals* globals = (ScriptGlobals*)GisModule.@new((uint)sizeof(ScriptGlobals));
			GisModule.EnsureEngine(globals);
			int first = globals->Engine;
			GisModule.EnsureEngine(globals);
			Console.WriteLine("Shared engine 0x{0:x}, asked again 0x{1:x}: {2}", first, globals->Engine,
				first == globals->Engine ? "the same engine" : "another engine");
			GisModule.ExitInstance(app);
			GisModule.DestroyApp(app);
			GisModule.delete(app);
			GisModule.delete(globals);
			GisModule.DllForceTerm();
			return loaded ? 0 : 1;
		}
	}
}
