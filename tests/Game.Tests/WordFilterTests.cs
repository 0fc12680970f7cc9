using Xunit;

public class WordFilterTests
{
	[Fact]
	public void FiltersATypedNameWithTheScenesWordList()
	{
		TestScene.Start();
		Assert.Equal("Greatmaster", WordFilter.instance.FilterText("GreatCRAPmaster!", true));
		Assert.Equal("", WordFilter.instance.FilterText(null, true));
	}
}
