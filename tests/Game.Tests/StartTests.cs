/*
 * Checks that Main with a data folder returns 0 and loads level 1.
 */
using UnityEngine;
using Xunit;

public class StartTests : TestBase
{
    [Fact]
    public void ExampleLoadsTheNextLevel()
    {
        Assert.Equal(0, Program.Main(new[] { folder }));
        Assert.Equal(1, Application.loadedLevel);
    }
}
