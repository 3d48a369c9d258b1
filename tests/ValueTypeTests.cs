/*
 * These tests check the value types of the engine and its database layer. They cover how colours
 * expose channels and kinds, how line widths clamp and scale, how brush and bounds state changes,
 * and how attributes compare, hash and convert.
 */
using System;
using VecLib;
using Welvavio;
using Welvavio.Database;
using Xunit;
using Attribute = Welvavio.Database.Attribute;

public class ValueTypeTests
{
	[Fact]
	public void ColoursGiveTheirChannelsAndKind()
	{
		Color rgb = Color.FromRGB(1, 2, 3);
		// FromRGB fills alpha with 255.
		Assert.Equal(new byte[] { 1, 2, 3, 255 }, new byte[] { rgb.R, rgb.G, rgb.B, rgb.A });
		Assert.True(rgb.IsRGB);
		Color rgba = Color.FromARGB(0x80, 1, 2, 3);
		// FromARGB puts alpha in the top byte: 0x80, 1, 2 and 3 pack into 0x80010203.
		Assert.Equal(unchecked((int)0x80010203), rgba.ToARGB());
		Assert.True(rgba.IsRGBA);
		// An indexed colour keeps no value of its own: its channels come from the palette.
		Color blue = Color.Blue;
		Assert.Equal(new byte[] { 0, 0, 255, 255 }, new byte[] { blue.R, blue.G, blue.B, blue.A });
		Assert.True(blue.IsIndexed);
		Assert.True(Color.ByLayer.IsByLayer && !Color.ByLayer.IsIndexed);
		Assert.True(Color.ByBlock.IsByBlock && new Color(-5).IsNull);
	}

	[Fact]
	public void LineWidthsKeepTheirKinds()
	{
		// A negative world width clamps to 0, which also counts as thin.
		LineWidth world = LineWidth.FromWorld(-3.0f);
		Assert.Equal(0.0f, world.GetWorld());
		Assert.True(world.IsThin() && world.IsWorld());
		world.SetWorld(2.0f);
		world.Scale(1.5f);
		// World widths scale: 2.0 times 1.5 gives 3.0.
		Assert.Equal(3.0f, world.GetWorld());

		LineWidth points = LineWidth.FromPoints(12.0f);
		Assert.True(points.IsPoints());
		Assert.Equal(12.0f, points.GetPoints(), 4);
		points.Scale(2.0f);
		// Point widths ignore Scale.
		Assert.Equal(12.0f, points.GetPoints(), 4);
		LineWidth widest = LineWidth.FromPoints(1000.0f);
		Assert.True(widest.IsPoints());
		// Out-of-range point widths clamp: 1000 becomes MaxLineWidthPoints, and NaN becomes
		// MinLineWidthPoints.
		Assert.Equal(Drawing.MaxLineWidthPoints, widest.GetPoints(), 4);
		LineWidth thinnest = LineWidth.FromPoints(float.NaN);
		Assert.True(thinnest.IsPoints());
		Assert.Equal(Drawing.MinLineWidthPoints, thinnest.GetPoints(), 4);

		LineWidth code = new LineWidth();
		code.SetNull();
		Assert.True(code.IsNull() && !code.IsPoints() && !code.IsWorld());
		code.SetByBlock();
		code.Scale(2.0f);
		// Scale leaves a ByBlock code unchanged.
		Assert.True(code.IsByBlock());
		Assert.True(new LineType().IsContinuous());
	}

	[Fact]
	public void BrushCodesStayApartFromTextures()
	{
		Brush brush = new Brush();
		brush.SetTexture(4);
		Assert.True(brush.IsTexture());
		brush.SetSolid();
		// SetSolid clears the texture state.
		Assert.True(brush.IsSolid() && !brush.IsTexture());
	}

	[Fact]
	public void BoundsGrowFromInverted()
	{
		Bounds2D flat = Bounds2D.Inverted();
		flat.ExpandToFit(new Vec2 { x = 2, y = 5 });
		flat.ExpandToFit(new Vec2 { x = -1, y = 3 });
		// The first point sets the inverted bounds outright, and the second widens them to x -1..2
		// and y 3..5, so the centre x is (-1 + 2) / 2 = 0.5.
		Assert.Equal(new double[] { -1, 3, 2, 5 }, new double[] { flat.x1, flat.y1, flat.x2, flat.y2 });
		Assert.Equal(0.5, flat.Center.x);
		flat.Width = 10;
		// Setting Width keeps x1 and moves x2: -1 + 10 = 9.
		Assert.Equal(9, flat.x2);

		Bounds3D box = Bounds3D.Inverted();
		box.ExpandToFit(new Vec3(1, 2, 3));
		box.ExpandToFit(new Vec3(3, -2, 5));
		// The box spans x 1..3, y -2..2 and z 3..5, so its centre is (2, 0, 4); setting Height to
		// 1 then moves y2 to -2 + 1 = -1.
		Assert.Equal(new Vec3(2, 0, 4), box.Center);
		box.Height = 1;
		Assert.Equal(-1, box.y2);
	}

	[Fact]
	public void AttributesCompareByTagAndValue()
	{
		Attribute a = new Attribute(7);
		Attribute b = new Attribute(7);
		// The operators return 1 or 0 rather than bool, and changing the Type alone makes the two
		// attributes unequal.
		Assert.Equal(1, a == b);
		b.Type = FieldType.Int64;
		Assert.Equal(0, a == b);
		Assert.Equal(1, a != b);

		Attribute big = new Attribute();
		big.Type = FieldType.Int64;
		big.vInt64 = 0x0000000100000002L;
		// The hash combines the 32-bit halves 1 and 2 into 3, while the long cast returns the full
		// stored value.
		Assert.Equal(3, big.GetHashCode());
		Assert.Equal(0x0000000100000002L, (long)big);

		Attribute text = new Attribute();
		text.Type = FieldType.String;
		text.vString = "layer";
		Attribute same = new Attribute();
		same.Type = FieldType.String;
		// string.Copy makes a separate instance, so equality compares the text, not the reference.
		same.vString = string.Copy("layer");
		Assert.Equal(1, text == same);
		Assert.Equal("layer", text.NaturalType());
	}

	[Fact]
	public void DatesComeFromTheEngine()
	{
		Attribute date = new Attribute();
		date.Type = FieldType.Date;
		date.vInt64 = 86400L;
		// A value of 86400 seconds is one day after the Unix epoch in UTC, and the Time type
		// yields the same DateTime through NaturalType.
		Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), (DateTime)date);
		date.Type = FieldType.Time;
		Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), date.NaturalType());
	}

	[Fact]
	public void NewNameIsNull()
	{
		Assert.True(new Name().IsNull());
		// Only the default Name is null; a Name built from 0 is not.
		Assert.False(new Name(0).IsNull());
	}
}
