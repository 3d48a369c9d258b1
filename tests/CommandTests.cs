/*
 * Tests the command layer. Commands are driven through the host by text input, Globals is kept as
 * a single instance behind a native handle, and parameters are passed to a CommandContext. It also
 * checks how a parent Command hands work, events and endings to a managed or native sub-command.
 * The unsafe tests allocate native structs with Module.@new and drive them through Module's
 * functions.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using VecLib;
using Welvavio;
using Welvavio.Commands;
using Xunit;

public class CommandTests
{
	[Fact]
	public void HelloWorldPromptsThroughTheHost()
	{
		// Each newline-separated line is one input: list prints the registered command names, an
		// unknown name gets an error, and quit ends the session.
		string output = TestHost.RunHost(Path.GetTempPath(), "list\nWelvavio.HelloWorld\nnosuch\nquit\n", "AbDotCore.dll");
		Assert.Contains("Welvavio.TestBitmap\n", output);
		Assert.Contains("Hello from C#\n", output);
		Assert.Contains("Unknown command: nosuch", output);
	}

	[Fact]
	public void TestCommandDrawsABlueLineBetweenTwoPoints()
	{
		// The answer abc is not a point, so the prompt repeats. The endpoints 1,2 and 10,20 then
		// become points with z 0, drawn in colour 5, and entities lists what was drawn.
		string output = TestHost.RunHost(Path.GetTempPath(), "Welvavio.TestCommand\nabc\n1,2\n10,20\nentities\n", "AbDotCore.dll");
		Assert.Contains("Enter First Point: Invalid point", output);
		Assert.Contains("Line colour 5 from (1,2,0) to (10,20,0)", output);
	}

	[Fact]
	public void CancellingEitherPointDrawsNothing()
	{
		// An empty answer cancels the first run at its first prompt. The second run takes 3,4 and
		// is cancelled at the second prompt, so no line is drawn.
		string output = TestHost.RunHost(Path.GetTempPath(), "Welvavio.TestCommand\n\nWelvavio.TestCommand\n3,4\ncancel\nentities\n", "AbDotCore.dll");
		Assert.Contains("Enter Second Point: ", output);
		Assert.DoesNotContain("Line", output);
	}

	[Fact]
	public unsafe void GlobalsAreMadeOnce()
	{
		Assert.Same(Globals.GetGlobals(), Globals.GetGlobals());
		CAbNetApp* app = (CAbNetApp*)Module.@new((uint)sizeof(CAbNetApp));
		// A GC handle to null stands for an app with no Globals yet, and two EnsureGlobals calls
		// must leave one and the same object.
		app->GlobalsHandle = GCHandle.ToIntPtr(GCHandle.Alloc(null)).ToInt32();
		Module.EnsureGlobals(app);
		Globals first = Module.GetGlobals((GlobalsRoot*)&app->GlobalsHandle);
		Module.EnsureGlobals(app);
		Assert.Same(first, Module.GetGlobals((GlobalsRoot*)&app->GlobalsHandle));
		Module.FreeGlobalsHandle((GlobalsRoot*)&app->GlobalsHandle);
		// Freeing zeroes the stored handle, and reading through a zero handle throws
		// InvalidOperationException.
		Assert.Equal(0, app->GlobalsHandle);
		Assert.Throws<InvalidOperationException>(() => Module.GetGlobals((GlobalsRoot*)&app->GlobalsHandle));
	}

	[Fact]
	public void ParametersReachTheCommandContext()
	{
		CommandContext seen = null;
		Globals.GetGlobals().AddCommand("Test.Parameters", delegate (CommandContext c) { seen = c; });
		Drawing drawing = TestHost.NewDrawing();
		// The two spaces before one give no empty entry: the words after the command name arrive
		// as one and two.
		TestHost.RunCommand(drawing, "Test.Parameters  one two");
		Assert.Same(drawing, seen.Drawing);
		Assert.Equal(new string[] { "one", "two" }, seen.Parameters);
	}

	class Probe : Command
	{
		public string Log = "";
		public bool Result = true;
		public override string Name() { return "Probe"; }
		/// <summary>
		/// Setting Cancelled in Do stands for a command that ends cancelled, which Parent reads as
		/// a false sub-command result.
		/// </summary>
		public override void Do() { Log += "do;"; if (!Result) Cancelled = true; }
		public override void Cancel() { Log += "cancel;"; base.Cancel(); }
		public override void Finish() { Log += "finish;"; base.Finish(); }
		public override void OnMouseEnter() { Log += "enter;"; }
	}

	class Parent : Command
	{
		public Command Child;
		public bool Result;
		public override string Name() { return "Parent"; }
		public override void Do() { Child.OnMouseEnter(); Result = DoSubCommand(Child); }
	}

	[Fact]
	public unsafe void SubCommandResultFollowsItsEnd()
	{
		Parent parent = new Parent();
		parent.Drawing = TestHost.NewDrawing();
		parent.Child = new Probe();
		parent.Do();
		Assert.True(parent.Result);
		parent.Child = new Probe { Result = false };
		parent.Do();
		Assert.False(parent.Result);
		Probe aborted = new Probe();
		aborted.Aborted = true;
		parent.Child = aborted;
		parent.Do();
		// The sub-command result is true when the child ends normally, and false when it is
		// cancelled or marked Aborted beforehand.
		Assert.False(parent.Result);
		NativeCommandWrapper native = new NativeCommandWrapper((AbCommand*)Module.@new((uint)sizeof(AbCommand)));
		native.Cancelled = true;
		parent.Child = native;
		parent.Do();
		// For a native command, DoSubCommand makes the drawing's native processor the command's
		// predecessor.
		Assert.True(native.Native->PredecessorCommand == parent.Drawing.Processor.Native);
	}

	[Fact]
	public void EventsAndEndsPassDownToTheSubCommandFirst()
	{
		Parent parent = new Parent();
		Probe child = new Probe();
		// With SubCommand set, OnMouseEnter, Finish and Cancel each reach the child. The parent
		// still ends with both FinishRequested and Cancelled set.
		parent.SubCommand = child;
		parent.OnMouseEnter();
		parent.Finish();
		parent.Cancel();
		Assert.Equal("enter;finish;cancel;", child.Log);
		Assert.True(parent.FinishRequested && parent.Cancelled && child.Cancelled);
	}

	[Fact]
	public unsafe void CommandCallbacksReachTheCommandThroughItsHandle()
	{
		Probe probe = new Probe();
		CommandWrapper* wrapper = (CommandWrapper*)Module.@new((uint)sizeof(CommandWrapper));
		// The native wrapper reaches the managed command only through the GC handle stored in its
		// Handle field.
		wrapper->Handle = GCHandle.ToIntPtr(GCHandle.Alloc(probe)).ToInt32();
		Module.CommandDo(wrapper);
		Module.CommandMouseEnter(wrapper);
		Module.CommandFinish(wrapper, true);
		Module.CommandCancel(wrapper);
		Assert.Equal("do;enter;finish;cancel;", probe.Log);
		// Once the handle is freed, the wrapper no longer reaches the Probe, and CommandDo throws
		// InvalidOperationException.
		Module.FreeCommandHandle((CommandRoot*)((byte*)wrapper + 108));
		Assert.Throws<InvalidOperationException>(() => Module.CommandDo(wrapper));
	}
}
