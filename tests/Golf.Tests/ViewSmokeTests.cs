using UnityEngine;
using Xunit;

// The two screens in their scenes, their fields given objects as the scene would: they start and run without throwing.
public class ViewSmokeTests : GameTest
{
    [Fact]
    public void InGameViewRunsInTheHoleScene()
    {
        HoleScene hole = HoleScene.Load();
        // The engine runs before the check so the view has filled in its par text.
        Engine.Run(2f);

        Assert.Equal("Par 3", hole.View.ParText.text);
        // Any error logged during the run fails the test.
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MapSelectorViewRunsInTheMenuScene()
    {
        MenuScene.Load();
        Engine.Run(1f);

        Assert.Equal(2, Object.FindObjectsOfType<CourseUI3D>().Length); // the hidden course has none
        Assert.Empty(Engine.Errors);
    }
}
