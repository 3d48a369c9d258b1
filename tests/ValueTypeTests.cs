using Welvavio;
using Xunit;

public class ValueTypeTests
{
	[Fact]
	public void RgbColourPacksItsChannels()
	{
		Color c = new Color(1, 2, 3);
		Assert.Equal(1, c.R);
	}
}
