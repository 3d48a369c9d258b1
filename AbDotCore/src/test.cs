/*
 * Registers four named commands with the application globals when a loader object is constructed.
 * The loader fetches the globals and builds a dispatcher, whose constructor binds each command
 * name to one of its own methods through CadFunction delegates. The four commands print a
 * greeting, draw a line from two picked points, recolor the selection, and render a bitmap to a
 * file.
 */
using Welvavio;
using VecLib;
using Welvavio.Commands;
using System.Windows.Forms;
using Welvavio.Entities;


namespace AbDotCore
{
	public class CommandDispatcher
	{
		public CommandDispatcher(Welvavio.Globals glob)
		{
            glob.AddCommand("Welvavio.HelloWorld", new CadFunction(this.HelloWorld));
            glob.AddCommand("Welvavio.TestCommand", new CadFunction(this.TestCommand));
            glob.AddCommand("Welvavio.TestSelection", new CadFunction(this.TestSelection));
            glob.AddCommand("Welvavio.TestBitmap", new CadFunction(this.TestBitmap));
        }
        public void HelloWorld(CommandContext c)
        {
            c.Drawing.Prompt(PromptType.Normal, "Hello from C#\n");
        }
        public void TestCommand(CommandContext c)
        {
            TestCommand cmd = new TestCommand();
            // The command object is handed to the drawing's processor rather than having Do called
            // here.
            c.Drawing.Processor.DoCommand(cmd);
        }
        public void TestSelection(CommandContext c)
        {
            foreach(Entity e in c.Drawing.Selection)
            {
                e.Color = new Color(5);
            }
        }
        public void TestBitmap(CommandContext c)
        {
            // Only a false return is reported to the user.
            if(!c.Drawing.RenderBitmap(new Vec3(0, 0, 0), 100, 0, 512, 512, "c:\\test.png"))
            {
                MessageBox.Show("Bitmap render failed");
            }
        }
	}

	public class UniquePluginLoader
	{
		public UniquePluginLoader()
		{
			// Get app globals
			Globals glob = Globals.GetGlobals();

			// Create plug-in
			CommandDispatcher dispatcher = new CommandDispatcher(glob);
		}
	}

	public class Tester
	{
		public Tester()
		{

		}
	}

    public class TestCommand : Command
    {
        public TestCommand()
        {

        }
        public override void Do()
        {
            GetPoint pt1 = new GetPoint("Enter First Point: ");
            // Returning when either point request does not succeed ends the command before any
            // line exists, leaving the drawing unchanged.
            if (!DoSubCommand(pt1))
            {
                return;
            }
            GetPoint pt2 = new GetPoint("Enter Second Point: ");
            if (!DoSubCommand(pt2))
            {
                return;
            }
            Line newLine = new Line();
            newLine.P1 = pt1.PtWorld;
            newLine.P2 = pt2.PtWorld;
            newLine.Color = new Color(5);
            Drawing.InsertNew(newLine);
            // Only the new line's bounds are invalidated, not the whole drawing.
            Drawing.Invalidate(newLine.Bounds3D);
        }
        public override string Name()
        { 
            // This is the same string the dispatcher registers for its TestCommand method.
            return "Welvavio.TestCommand";
        }
    }
}
