using System.Runtime.InteropServices;
using Welvavio.Commands;

namespace Welvavio
{
	public partial class Globals
	{
		/// <summary>
		/// AlbionNet's own app object, made on first use; its Globals handle is allocated before
		/// EnsureGlobals fills it.
		/// </summary>
		internal static unsafe CAbNetApp* App;
		
		public static unsafe Globals GetGlobals()
		{
			if (App == null)
			{
				CAbNetApp* app = (CAbNetApp*)Module.@new((uint)sizeof(CAbNetApp));
				XStringA name;
				Module.ConstructWinApp((CWinApp*)app, (sbyte*)Module.ToNative(&name, "AlbionNet")->Buffer);
				Module.ReleaseString(&name);
				app->GlobalsMade = 0;
				app->GlobalsHandle = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt32();
				Module.InitInstance(app);
				App = app;
			}
			Module.EnsureGlobals(App);
			return Module.GetGlobals((GlobalsRoot*)((byte*)App + 168));
		}
		
		/// <summary>
		/// Files the command with the engine: a native command target holding the function, and a
		/// description naming it.
		/// </summary>
		public unsafe void AddCommand(string name, CadFunction func)
		{
			FunctionTargetWrapper* target = (FunctionTargetWrapper*)Module.@new((uint)sizeof(FunctionTargetWrapper));
			Module.ConstructCommandTarget((IAbCommandTarget*)target);
			*(int*)((byte*)target + 4) = GCHandle.ToIntPtr(GCHandle.Alloc(new CadFunctionDelegateHolder(func))).ToInt32();
			XStringA text;
			AbComDesc* desc = Module.ConstructCommandDescription((AbComDesc*)Module.@new((uint)sizeof(AbComDesc)), (IAbCommandTarget*)target, Module.ToNative(&text, name), 0u, 0u);
			Module.ReleaseString(&text);
			Module.AddCommandDescription(Module.GetCommandMap(), desc);
		}
	}
}
