/*
 * Drives the AbScript Engine end to end. It compiles JScript and VB scripts against a Drawing
 * global and checks the errors a bad compile reports. It also builds a ScriptBase subclass,
 * refuses C#, and opens the QuickScript dialog through the Welvavio.Script.Test command. Scripts
 * go through Compile, then SetGlobal, then Execute, and GetScriptBase after Compile alone throws.
 */
using System;
using System.Windows.Forms;
using AbScript;
using Welvavio;
using Xunit;

public unsafe class AbScriptTests
{
	/// <summary>
	/// Set by CloseDialog to the QuickScript form it found and closed, so the test can check which
	/// dialog appeared.
	/// </summary>
	private static Form Shown;

	// Runs the script with the global Drawing, as QuickScript does; gives the entities added.
	private static int RunOnDrawing(Language lang, string script)
	{
		Drawing d = TestHost.NewDrawing();
		Engine e = new Engine();
		e.SetDrawing(d);
		e.Script = script;
		// The global's name is given at compile time, and its value is only supplied after a
		// successful compile, before Execute.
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
		// The class ends up in the Welvavio namespace although the script declares none.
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
		Shown = null;
		// CloseDialog runs when the message loop idles, finds the QuickScript form and closes it,
		// letting RunCommand return.
		Application.Idle += CloseDialog;
		TestHost.RunCommand(TestHost.NewDrawing(), "Welvavio.Script.Test");
		Application.Idle -= CloseDialog;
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
