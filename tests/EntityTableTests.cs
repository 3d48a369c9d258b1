/*
 * Tests the managed wrappers over native drawing objects. Every entity kind built by the engine
 * wraps as the matching class and keeps values set through it. Layers take entities and hold
 * visibility and lock flags, tables enumerate afresh each time, and deleting a record needs its
 * own table. DrawingFactory and Control keep one wrapper per native drawing. Native objects get
 * their memory from Module.@new and are built by Module's Construct functions.
 */
using System;
using Welvavio;
using Welvavio.Entities;
using Welvavio.Tables;
using Xunit;

public unsafe class EntityTableTests
{
	/// <summary>
	/// Only allocates T's size in native memory, and the caller passes the result to a Construct
	/// function before use.
	/// </summary>
	static T* New<T>() where T : unmanaged { return (T*)Module.@new((uint)sizeof(T)); }

	static Layer CurrentLayer(Drawing drawing) { return new Layer(Module.GetCurrentLayer(drawing.Native)); }

	static int Count(Table table)
	{
		int n = 0;
		foreach (TableRecord rec in table)
			n++;
		return n;
	}

	// The host makes entities of every kind through the engine and puts them in the drawing.
	static Selection MakeEveryKind(Drawing drawing)
	{
		// The vertices have x values 1 to 4 and zero y and z, so the later delete and reverse can
		// be checked by x alone.
		AbPolyline* poly = Module.ConstructPolyline(New<AbPolyline>());
		for (int n = 1; n <= 4; n++)
		{
			AbPoint3D pt = new AbPoint3D { x = n };
			Module.AddPolylineVertex(poly, &pt);
		}
		// Only the hatch needs the drawing's native object when it is constructed.
		void*[] made = { Module.ConstructPointEnt(New<AbPointEnt>()), Module.ConstructCircle(New<AbCircle>()), Module.ConstructArc(New<AbArc>()), poly,
			Module.ConstructPolygon(New<AbPolygon>()), Module.ConstructHatch(New<AbHatch>(), drawing.Native), Module.ConstructArrow(New<AbArrow>()), Module.ConstructText(New<AbText>()) };
		for (int n = 0; n < made.Length; n++)
			drawing.InsertNew(EntityWrapperFactory.MakeWrapper((AbEntity*)made[n]));
		return drawing.SelectAll();
	}

	[Fact]
	public void EntitiesOfEveryKindKeepTheValuesSetThroughTheEngine()
	{
		Drawing drawing = TestHost.NewDrawing();
		Selection all = MakeEveryKind(drawing);
		string kinds = "";
		foreach (Entity ent in all)
			kinds += ent.GetType().Name + " ";
		// SelectAll gives the entities in insertion order, and each is wrapped by its native kind;
		// the point entity wraps as Point.
		Assert.Equal("Point Circle Arc Polyline Polygon Hatch Arrow Text ", kinds);

		Circle circle = (Circle)all.get_Item(1);
		circle.Radius = 2.5;
		LineType byLayer = new LineType();
		byLayer.SetByLayer();
		circle.LineType = byLayer;
		circle.LineWidth = LineWidth.FromPoints(12);
		Arc arc = (Arc)all.get_Item(2);
		arc.Radius = 3;
		arc.StartAngle = 0.5f;
		arc.EndAngle = 2;
		Polyline poly = (Polyline)all.get_Item(3);
		poly.Closed = true;
		// The delete removes the points with x 2 and 3, leaving x 1 and 4. Reverse then turns that
		// into 4 followed by 1, as checked below.
		poly.DeletePoints(1, 2);
		poly.Reverse();
		Text text = (Text)all.get_Item(7);
		text.Height = 4;
		text.Angle = 1.5f;
		text.MultiLine = true;

		// The values are read through fresh wrappers from a new SelectAll, which shows they
		// reached the native entities and are not just held in the old wrappers.
		all = drawing.SelectAll();
		circle = (Circle)all.get_Item(1);
		Assert.Equal(2.5, circle.Radius);
		Assert.True(circle.LineType.IsByLayer());
		// Line width is compared to three decimal places, not exactly.
		Assert.Equal(12, circle.LineWidth.GetPoints(), 3);
		arc = (Arc)all.get_Item(2);
		Assert.Equal(new double[] { 3, 0.5, 2 }, new double[] { arc.Radius, arc.StartAngle, arc.EndAngle });
		poly = (Polyline)all.get_Item(3);
		Assert.True(poly.Closed);
		// The vertex count is read straight from the native polyline after the delete.
		Assert.Equal(2, poly.Native->Count);
		Assert.Equal(new double[] { 4, 1 }, new double[] { poly.Native->Points[0].x, poly.Native->Points[1].x });
		text = (Text)all.get_Item(7);
		Assert.Equal(new double[] { 4, 1.5 }, new double[] { text.Height, text.Angle });
		Assert.True(text.MultiLine);
	}

	[Fact]
	public void LayersHideLockAndTakeEntities()
	{
		Drawing drawing = TestHost.NewDrawing();
		Layer layer = CurrentLayer(drawing);
		Circle circle = (Circle)EntityWrapperFactory.MakeWrapper((AbEntity*)Module.ConstructCircle(New<AbCircle>()));
		// Insert takes an entity built natively, while InsertNew takes a newly made managed Line.
		layer.Insert(circle);
		Line line = new Line();
		layer.InsertNew(line);
		// Inserted, the entity is the drawing's: the wrapper's finaliser must not delete it.
		Assert.False(line.Dangling);
		Assert.Equal(2, drawing.SelectAll().Count);
		// Hide and lock are read back through a fresh Layer wrapper on the current layer, so the
		// flags are stored natively.
		layer.Visible = false;
		layer.Locked = true;
		Assert.False(CurrentLayer(drawing).Visible);
		Assert.True(CurrentLayer(drawing).Locked);
	}

	[Fact]
	public void TablesEnumerateEveryRecordFromTheFirstEachTime()
	{
		Drawing drawing = TestHost.NewDrawing();
		// The second pass shows that enumeration restarts at record index 0 each time.
		for (int pass = 0; pass < 2; pass++)
		{
			int layers = 0, styles = 0;
			foreach (Layer layer in drawing.LayerTable)
				Assert.Equal(layers++, layer.TableIndex);
			foreach (TextStyleRecord style in drawing.TextStyleTable)
				Assert.Equal(styles++, style.TableIndex);
			// A new drawing has exactly one layer and one text style.
			Assert.Equal(1, layers);
			Assert.Equal(1, styles);
		}
	}

	[Fact]
	public void DeletingARecordOfAnotherTableLeavesTheTable()
	{
		Drawing drawing = TestHost.NewDrawing(), other = TestHost.NewDrawing();
		Layer layer = CurrentLayer(other);
		// A layer of the other drawing is refused with false, and this table keeps its one record.
		Assert.False(drawing.LayerTable.DeleteRecord(layer));
		Assert.Equal(1, Count(drawing.LayerTable));
		Assert.True(other.LayerTable.DeleteRecord(layer));
		Assert.Equal(0, Count(other.LayerTable));
	}

	[Fact]
	public void FactoryKeepsOneWrapperPerDrawingUntilItIsDestroyed()
	{
		DrawingFactory factory = new DrawingFactory();
		AbDrawing* native = Module.ConstructDrawing(New<AbDrawing>());
		// GetDrawing returns the same wrapper for the same native drawing until DrawingDestroyed
		// is called.
		Drawing drawing = factory.GetDrawing(native);
		Assert.Same(drawing, factory.GetDrawing(native));
		Assert.Equal(1, Count(drawing.LayerTable));
		Assert.Same(drawing, drawing.Processor.get_Drawing());
		// The array taken before destruction still holds the drawing afterwards, while the
		// factory's own list is empty.
		Drawing[] before = factory.GetDrawings();
		factory.DrawingDestroyed(native);
		Assert.Empty(factory.GetDrawings());
		Assert.Same(drawing, Assert.Single(before));
		// After destruction, the same native pointer gets a new wrapper.
		Assert.NotSame(drawing, factory.GetDrawing(native));
		drawing.Dispose();
		// Dispose sets the wrapper's LayerTable and Selection to null.
		Assert.Null(drawing.LayerTable);
		Assert.Null(drawing.Selection);
	}

	[Fact]
	public void ControlShowsADrawingOfItsOwnOnceItsWindowExists()
	{
		Drawing drawing;
		using (Welvavio.Control control = new Welvavio.Control())
		{
			// Once the window exists, the control has a drawing with a positive id that is listed
			// in Globals until the control is disposed.
			control.CreateControl();
			drawing = control.Drawing;
			Assert.True(drawing.DrawingId > 0);
			Assert.Same(drawing, control.Drawing);
			Assert.Contains(drawing, Globals.GetGlobals().GetDrawings());
		}
		Assert.DoesNotContain(drawing, Globals.GetGlobals().GetDrawings());
	}
}
