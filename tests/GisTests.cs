/*
 * Tests the GIS parts, whose two assemblies are reached through extern aliases because each has a
 * global Module type. VB feature scripts are loaded into a ScriptEngine and run with and without a
 * bool answer. It also checks the native string helpers Find and CompareChars, the message box
 * shown by Test, and that EnsureEngine keeps its first engine.
 */
extern alias GisNetPart;
extern alias GisScriptPart;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Xunit;
using GisNetPart::GisNet;
using GisModule = GisNetPart::Module;
using ScriptModule = GisScriptPart::Module;
using NativeString = GisNetPart::NativeString;

public unsafe class GisTests
{
	// A feature script whose Main marks its state and whose MainBool answers from it.
	const string Script = "Public Class Marker\n\tInherits GisNet.FeatureScript\n" +
		"\tPublic Overrides Sub Main(ByVal state As GisNet.FeatureScriptState)\n\t\tstate.MainRecord = 7\n\tEnd Sub\n" +
		"\tPublic Overrides Function MainBool(ByVal state As GisNet.FeatureScriptState) As Boolean\n" +
		"\t\tReturn state.MainRecord = 7\n\tEnd Function\nEnd Class\n";

	/// <summary>
	/// Copies s as UTF-8 with a trailing NUL into a new native string, while the byte array is
	/// pinned for the call.
	/// </summary>
	static NativeString* Str(string s)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(s + "\0");
		fixed (byte* p = bytes)
			return GisModule.AssignString((NativeString*)GisModule.@new(12), (sbyte*)p);
	}

	static ScriptEngine* NewEngine()
	{
		return (ScriptEngine*)GisModule.CreateEngine(null);
	}

	[Fact]
	public void RunCallsTheLoadedScriptWithItsState()
	{
		ScriptEngine* engine = NewEngine();
		// LoadScript takes the VB source as a NUL-terminated byte string.
		Assert.True(GisModule.LoadScript(engine, (sbyte*)Str(Script)->Buffer));
		bool answer = false;
		// Run with an answer pointer calls MainBool. Main has not run yet, so MainRecord is not 7
		// and the answer is false.
		Assert.True(GisModule.Run(engine, &answer));
		Assert.False(answer);
		// Run without a pointer calls Main, which sets MainRecord to 7. The next MainBool call
		// then answers true from the same state.
		Assert.True(GisModule.Run(engine));
		Assert.True(GisModule.Run(engine, &answer));
		Assert.True(answer);
		// The engine keeps its FeatureScriptState behind a GC handle in State, so the test can
		// read the value Main set.
		FeatureScriptState state = (FeatureScriptState)GCHandle.FromIntPtr(new System.IntPtr(engine->State)).Target;
		Assert.Equal(7, state.MainRecord);
	}

	[Fact]
	public void RunWithNoScriptRunsNothing()
	{
		ScriptEngine* engine = NewEngine();
		bool answer = true;
		// With no script loaded, both forms of Run return false and leave the answer as it was.
		Assert.False(GisModule.Run(engine));
		Assert.False(GisModule.Run(engine, &answer));
		Assert.True(answer);
	}

	[Fact]
	public void FindTriesEveryStartUpToTheLastFit()
	{
		NativeString* str = Str("abcdefghij");
		// In abcdefghij, the substring hij starts at 7, and a start of 7 still finds it. A start
		// of 8 leaves too few characters, and an empty needle or a start past the end gives -1.
		Assert.Equal(-1, GisModule.Find(str, Str(""), 0));
		Assert.Equal(7, GisModule.Find(str, Str("hij"), 0));
		Assert.Equal(7, GisModule.Find(str, Str("hij"), 7));
		Assert.Equal(-1, GisModule.Find(str, Str("hik"), 0));
		Assert.Equal(-1, GisModule.Find(str, Str("hij"), 8));
		Assert.Equal(-1, GisModule.Find(str, Str("a"), 11));
	}

	[Fact]
	public void CompareCharsStopsAtItsLimitOrAnEnd()
	{
		sbyte* abc = (sbyte*)Str("abc")->Buffer, abd = (sbyte*)Str("abd")->Buffer, ab = (sbyte*)Str("ab")->Buffer;
		// A limit of 0 or 2 passes, since the first two characters match. A limit of -1 compares
		// to the end and fails on c against d. A shorter string fails both with no limit and with
		// a limit past its end.
		Assert.True(GisModule.CompareChars(abc, abd, 0));
		Assert.True(GisModule.CompareChars(abc, abd, 2));
		Assert.False(GisModule.CompareChars(abc, abd, -1));
		Assert.True(GisModule.CompareChars(abc, (sbyte*)Str("abc")->Buffer, -1));
		Assert.False(GisModule.CompareChars(ab, abc, -1));
		Assert.False(GisModule.CompareChars(abc, ab, 5));
	}

	[Fact]
	public void TestShowsTwoToTheFourteenth()
	{
		// The box is modal: a timer on this thread reads its message and closes it.
		string message = null;
		Timer timer = new Timer();
		timer.Interval = 200;
		timer.Tick += delegate
		{
			foreach (Form form in Application.OpenForms)
			{
				// Mono's message box is a form that keeps its message in msgbox_text.
				FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
				if (text == null)
					continue;
				message = (string)text.GetValue(form);
				form.Close();
				return;
			}
		};
		timer.Start();
		GisModule.Test(null);
		timer.Stop();
		Assert.Equal("2 ^ 14 = 16384", message);
	}

	[Fact]
	public void EnsureEngineKeepsTheFirstEngine()
	{
		GisScriptPart::GisScript.ScriptGlobals* globals = (GisScriptPart::GisScript.ScriptGlobals*)ScriptModule.@new(8);
		// The first call stores a nonzero engine in Engine, and the second call leaves that value
		// unchanged.
		ScriptModule.EnsureEngine(globals);
		int first = globals->Engine;
		ScriptModule.EnsureEngine(globals);
		Assert.NotEqual(0, first);
		Assert.Equal(first, globals->Engine);
	}
}
