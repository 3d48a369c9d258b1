using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AbScript;
using Welvavio;
using Welvavio.Commands;
using Xunit;

public unsafe class AbScriptTests
{
	[DllImport("Albion")]
	private static extern IAbCommandTarget* FindCommandTarget(AbFuncMap* map, sbyte* name);

	private static Form Shown;

	private static Drawing NewDrawing()
	{
		AbDrawing* p = Module.ConstructDrawing((AbDrawing*)Module.@new((uint)sizeof(AbDrawing)));
		return Globals.GetGlobals().mDrawingFactory.GetDrawing(p);
	}

	// Runs the script with the global Drawing, as QuickScript does; gives the entities added.
	private static int RunOnDrawing(Language lang, string script)
	{
		Drawing d = NewDrawing();
		Engine e = new Engine();
		e.SetDrawing(d);
		e.Script = script;
		Assert.True(e.Compile(lang, new string[] {"Drawing"}));
		e.SetGlobal("Drawing", d);
		Assert.True(e.Execute(true));
		return d.SelectAll().Count;
	}

	[Fact]
	public void JScriptRunsAgainstTheDrawing()
	{
		Assert.Equal(1, RunOnDrawing(Language.JScript, "Drawing.InsertNew(new Line());"));
	}

	[Fact]
	public void VbRunsAgainstTheDrawing()
	{
		Assert.Equal(1, RunOnDrawing(Language.VBScript,
			"Module Script\nSub Main()\nDrawing.InsertNew(New Entities.Line())\nEnd Sub\nEnd Module"));
	}

	[Fact]
	public void CompileErrorKeepsItsLineAndSeverity()
	{
		Engine e = new Engine();
		e.Script = "var a = 1;\nvar = ;";
		Assert.False(e.Compile(Language.JScript, new string[0]));
		CompileError err = (CompileError)e.Errors[0];
		Assert.Equal(2, err.Line);
		Assert.Equal(ErrorType.Error, err.Severity);
	}

	[Fact]
	public void GetScriptBaseMakesTheVbClass()
	{
		Engine e = new Engine();
		e.Script = "Public Class MyScript\nInherits AbScript.ScriptBase\nPublic Sub New(s As AbScript.ScriptState)\nEnd Sub\nEnd Class";
		Assert.True(e.Compile(Language.VBScript, new string[0]));
		Assert.True(e.Execute(false));
		Assert.Equal("Welvavio.MyScript", e.GetScriptBase(new ScriptState()).GetType().FullName);
	}

	[Fact]
	public void CSharpIsRefused()
	{
		Assert.Throws<Exception>(() => new Engine().Compile(Language.CSharp, new string[0]));
	}

	[Fact]
	public void GetScriptBaseNeedsExecuteFalse()
	{
		Engine e = new Engine();
		e.Script = "";
		Assert.True(e.Compile(Language.JScript, new string[0]));
		Exception x = Assert.Throws<Exception>(() => e.GetScriptBase(new ScriptState()));
		Assert.Equal("Assembly is not running. Did you forget to Execute(false)?", x.Message);
	}

	[Fact]
	public void TestCommandOpensTheDialog()
	{
		new AbScript.UniquePluginLoader();
		Drawing d = NewDrawing();
		AbCmdContext* context = (AbCmdContext*)Module.@new((uint)sizeof(AbCmdContext));
		context->Drawing = d.Native;
		XStringA text;
		context->CommandLine = (sbyte*)Module.ToNative(&text, "Welvavio.Script.Test")->Buffer;
		IAbCommandTarget* target = FindCommandTarget(Module.GetCommandMap(), context->CommandLine);

		Shown = null;
		Application.Idle += CloseDialog;
		Module.FunctionTargetDo((FunctionTargetWrapper*)target, context);
		Application.Idle -= CloseDialog;
		Module.ReleaseString(&text);
		Assert.IsType<QuickScript>(Shown);
	}

	private static void CloseDialog(object sender, EventArgs e)
	{
		foreach (Form f in Application.OpenForms)
		{
			if (f is QuickScript)
			{
				Shown = f;
				f.Close();
				return;
			}
		}
	}
}
