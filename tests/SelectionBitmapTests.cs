/*
 * Each test here builds a native drawing through TestHost, inserts lines through DrawLine and
 * checks an effect: a registered command run as the engine runs it, the selection's enumerator,
 * the wrapper chosen for each native entity kind, or bitmap rendering. The tests that run commands
 * construct a UniquePluginLoader first.
 */
using System;
using System.Collections;
using System.IO;
using VecLib;
using Welvavio;
using Welvavio.Entities;
using Xunit;

public class SelectionBitmapTests
{
	static Line DrawLine(Drawing drawing, double x1, double y1, double x2, double y2)
	{
		Line line = new Line();
		line.P1 = new Vec3(x1, y1, 0);
		line.P2 = new Vec3(x2, y2, 0);
		drawing.InsertNew(line);
		return line;
	}

	[Fact]
	public void TestSelectionTurnsTheSelectedEntitiesBlue()
	{
		new AbDotCore.UniquePluginLoader();
		Drawing drawing = TestHost.NewDrawing();
		Line chosen = DrawLine(drawing, 0, 0, 5, 5);
		Line other = DrawLine(drawing, 1, 1, 2, 3);
		// With nothing selected, the command leaves the line's colour at ByLayer.
		TestHost.RunCommand(drawing, "Welvavio.TestSelection");
		Assert.True(chosen.Color.IsByLayer);
		drawing.Selection.Insert(chosen);
		// Only the selected line takes colour index 5; the unselected one keeps ByLayer.
		TestHost.RunCommand(drawing, "Welvavio.TestSelection");
		Assert.Equal(5, chosen.Color.IndexOrType);
		Assert.True(other.Color.IsByLayer);
	}

	[Fact]
	public void SelectionEnumerationFollowsTheLiveCount()
	{
		Drawing drawing = TestHost.NewDrawing();
		Line first = DrawLine(drawing, 0, 0, 1, 1);
		// SelectAll finds exactly one entity, the line just drawn.
		Assert.Equal(1, drawing.SelectAll().Count);
		// The count is read at each step, not when the walk starts.
		IEnumerator walk = drawing.Selection.GetEnumerator();
		drawing.Selection.Insert(first);
		Assert.True(walk.MoveNext());
		// A P2.x of 1.0 shows that the entry returned is the first line.
		Assert.Equal(1.0, ((Line)walk.Current).P2.x);
		Assert.False(walk.MoveNext());
		// Past the end the index keeps growing, so a later insert is not reached.
		drawing.Selection.Insert(DrawLine(drawing, 2, 2, 3, 3));
		Assert.False(walk.MoveNext());
		// Reset restarts the walk, so both selected lines are now reached.
		walk.Reset();
		Assert.True(walk.MoveNext() && walk.MoveNext());
	}

	[Fact]
	public unsafe void WrappersMatchTheNativeKind()
	{
		Type[] classes = { typeof(Point), typeof(Line), typeof(Circle), typeof(Arc), typeof(Polyline), typeof(Polygon), typeof(Hatch), typeof(Arrow), typeof(Text) };
		// Kinds run from 1 to the array length and map to classes[kind - 1], so kind 3 must give a
		// Circle.
		for (int kind = 1; kind <= classes.Length; kind++)
		{
			// Each pass allocates a fresh 256-byte native block and sets only its Kind before
			// wrapping it.
			AbEntity* native = (AbEntity*)Module.@new(256);
			native->Kind = kind;
			Assert.IsType(classes[kind - 1], EntityWrapperFactory.MakeWrapper(native));
		}
		Assert.Null(EntityWrapperFactory.MakeWrapper(null));
	}

	[Fact]
	public void TestBitmapRendersTheDrawing()
	{
		new AbDotCore.UniquePluginLoader();
		Drawing drawing = TestHost.NewDrawing();
		DrawLine(drawing, -40, -40, 40, 40).Color = new Color(5);
		// The command writes its file relative to the current directory, so a new random temp
		// folder is made current and is restored in finally even if the command throws.
		string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		string before = Environment.CurrentDirectory;
		Environment.CurrentDirectory = folder;
		try
		{
			TestHost.RunCommand(drawing, "Welvavio.TestBitmap");
		}
		finally
		{
			Environment.CurrentDirectory = before;
		}
		using (System.Drawing.Bitmap png = new System.Drawing.Bitmap(Path.Combine(folder, "c:\\test.png")))
		{
			Assert.Equal(512, png.Width);
			Assert.Equal(512, png.Height);
			// The diagonal from (-40,-40) to (40,40) crosses the image centre, so pixel (256,256)
			// takes the line's colour, while (256,100) lies off the line and shows the black
			// background.
			Assert.Equal(unchecked((int)0xFF0000FF), png.GetPixel(256, 256).ToArgb());
			Assert.Equal(unchecked((int)0xFF000000), png.GetPixel(256, 100).ToArgb());
		}
		// Rendering into a folder that does not exist returns false.
		Assert.False(drawing.RenderBitmap(new Vec3(0, 0, 0), 100, 0, 8, 8, "/no/such/folder/x.png"));
	}
}
