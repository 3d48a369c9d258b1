// Stand-in for the CAD application that loads the plug-ins; the application itself is not part
// of this project. It does the host's part only: starts the engine, makes one drawing, loads the
// plug-ins named on its command line and runs the command lines it reads through the engine.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VecLib;
using Welvavio;
using Welvavio.Commands;
using Welvavio.Entities;

namespace AlbionHost
{
	internal static class Program
	{
		[DllImport("Albion")]
		private static extern unsafe int ReadCommandLine(sbyte* buffer, int size);
		[DllImport("Albion")]
		private static extern unsafe IAbCommandTarget* FindCommandTarget(AbFuncMap* map, sbyte* name);
		[DllImport("Albion")]
		private static extern unsafe sbyte* GetCommandName(AbFuncMap* map, int index);

		private static unsafe int Main(string[] args)
		{
			Module.AlbionInitialize(true);
			Globals globals = Globals.GetGlobals();
			AbDrawing* native = Module.ConstructDrawing((AbDrawing*)Module.@new((uint)sizeof(AbDrawing)));
			globals.mDrawingFactory.DrawingCreated(native);
			Drawing drawing = globals.mDrawingFactory.GetDrawing(native);

			foreach (string plugin in args)
				LoadPlugin(plugin);

			const int size = 1024;
			AbCmdContext* context = (AbCmdContext*)Module.@new((uint)sizeof(AbCmdContext));
			context->Drawing = native;
			context->CommandLine = (sbyte*)Module.@new(size);
			while (true)
			{
				Console.Write("Command: ");
				if (ReadCommandLine(context->CommandLine, size) == 0)
					break;
				string line = new string(context->CommandLine).Trim();
				string name = line.Split(' ')[0];
				if (name == "quit")
					break;
				try
				{
					RunCommand(drawing, context, name, line);
				}
				catch (Exception e)
				{
					Console.WriteLine("Command failed: " + e.Message);
				}
			}

			Module.ExitInstance(Globals.App);
			return DLL.Terminate();
		}

		/// <summary>
		/// Constructing a plug-in's UniquePluginLoader is what registers its commands.
		/// </summary>
		private static void LoadPlugin(string path)
		{
			Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(path));
			foreach (Type type in assembly.GetExportedTypes())
			{
				if (type.Name == "UniquePluginLoader")
					Activator.CreateInstance(type);
			}
		}

		private static unsafe void RunCommand(Drawing drawing, AbCmdContext* context, string name, string line)
		{
			string[] words = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			AbFuncMap* map = Module.GetCommandMap();
			switch (name)
			{
				case "":
					return;
				case "list":
					for (int n = 0; GetCommandName(map, n) != null; n++)
						Console.WriteLine(new string(GetCommandName(map, n)));
					return;
				case "entities":
					foreach (Entity ent in drawing.SelectAll())
					{
						Console.Write(ent.GetType().Name + " colour " + ent.Color.IndexOrType);
						Line l = ent as Line;
						if (l != null)
							Console.Write(" from " + Format(l.P1) + " to " + Format(l.P2));
						Console.WriteLine();
					}
					return;
				case "line":
					if (words.Length != 3)
						throw new ArgumentException("use: line x1,y1 x2,y2");
					Line drawn = new Line();
					drawn.P1 = ParsePoint(words[1]);
					drawn.P2 = ParsePoint(words[2]);
					drawing.InsertNew(drawn);
					drawing.Invalidate(drawn.Bounds3D);
					return;
				case "select":
					foreach (Entity ent in drawing.SelectAll())
						drawing.Selection.Insert(ent);
					return;
				case "view":
					// The control's short example: a form with a drawing view, which makes its own drawing.
					using (Form form = new Form())
					{
						Welvavio.Control control = new Welvavio.Control();
						control.Dock = DockStyle.Fill;
						form.Text = "view";
						form.Controls.Add(control);
						form.Shown += delegate { Console.WriteLine("Drawing " + control.Drawing.DrawingId); };
						form.ShowDialog();
					}
					return;
			}
			// The engine calls the registered command's target with its command context.
			XStringA text;
			IAbCommandTarget* target = FindCommandTarget(map, (sbyte*)Module.ToNative(&text, name)->Buffer);
			Module.ReleaseString(&text);
			if (target == null)
			{
				Console.WriteLine("Unknown command: " + name);
				return;
			}
			Module.FunctionTargetDo((FunctionTargetWrapper*)target, context);
		}

		private static Vec3 ParsePoint(string text)
		{
			string[] parts = text.Split(',');
			return new Vec3(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture),
				parts.Length > 2 ? double.Parse(parts[2], CultureInfo.InvariantCulture) : 0);
		}

		private static string Format(Vec3 v)
		{
			return "(" + v.x + "," + v.y + "," + v.z + ")";
		}
	}
}
