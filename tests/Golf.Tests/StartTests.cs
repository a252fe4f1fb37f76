/*
 * Checks that loading a hole builds the terrain and leaves the ball aimable at rest on a fairway
 * block.
 */
using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void HoleSceneStartsWithTheBallRestingOnTheTee()
    {
        HoleScene hole = HoleScene.Load();

        Assert.True(hole.TerrainCreated);
        Assert.True(hole.Ball.CanAim());
        Assert.Equal(HoleScene.Fairway, hole.Ball.CurrentBlock.TileIndex);
        Assert.Empty(Engine.Errors);
    }
}
