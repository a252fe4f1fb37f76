/*
 * Tests GolfBall in a small hole that HoleScene.Load builds. Each test launches the ball with a
 * velocity, a strength and putt, risky and replay flags, runs the engine until a condition holds
 * or a time limit passes, and then checks the ball's position, its current block, the names in
 * MasterAudio.PlayedSounds, the hole's stats, the score and the static callbacks. Shoot,
 * PuttToCup, VelocityBefore and Ground are helpers that several tests share. PlayedSounds is
 * cleared just before the launch whose sounds are asserted, because earlier launches also add
 * names to it. The online tests record their shots into Multiplayer.CurrentMatch and replay each
 * one from its recorded position and velocity with the replay flag set.
 */
using System;
using System.IO;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

// The ball in the example's hole: tee at x 1.5, a pond at x 5..7, the green at x 8..11 round the cup at x 9.5 (all at z 2.5).
public class GolfBallTests : GameTest
{
    /// <summary>
    /// These are launch velocities along x and up, in metres per second. ToPond comes down in the
    /// pond and ToGreen on the green, as the water and putt tests rely on.
    /// </summary>
    private static readonly Vector3 ToPond = new Vector3(5f, 4f, 0f), ToGreen = new Vector3(7f, 5f, 0f);

    /// <summary>
    /// Launches a normal shot that is not a replay, then steps one frame before waiting, so the
    /// wait starts from the ball in flight. The assert fails if the ball neither holes out nor can
    /// aim again within the 10 seconds passed to RunUntil.
    /// </summary>
    private static void Shoot(GolfBall ball, Vector3 velocity, float strength = 0.9f, bool putt = false)
    {
        ball.Launch(velocity, strength, putt, false, false);
        Engine.Step(Project.FrameTime);
        Assert.True(Project.RunUntil(() => ball.GotHole || ball.CanAim(), 10f));
    }

    /// <summary>
    /// Removes the height difference and sets the speed to distance × 2.5 + 0.4. For example, a cup
    /// 1 m away gives 2.9 m/s straight at it. A ball already above the cup gets a zero velocity,
    /// because normalized returns zero for a length below 1e-5.
    /// </summary>
    private static Vector3 PuttToCup(HoleScene hole)
    {
        Vector3 toCup = hole.Cup.transform.position - hole.Ball.transform.position;
        toCup.y = 0f;
        return toCup.normalized * (toCup.magnitude * 2.5f + 0.4f);
    }

    // Steps frames until the condition holds; returns the ball's velocity of the frame before.
    private static Vector3 VelocityBefore(GolfBall ball, Func<bool> condition)
    {
        Vector3 before = ball.RigidBody.velocity;
        Assert.True(Project.RunUntil(() =>
        {
            if (condition())
            {
                return true;
            }
            // Each check that still fails overwrites before, so the value returned comes from the
            // last frame before the condition held. If nothing holds within 3 s, the assert fails.
            before = ball.RigidBody.velocity;
            return false;
        }, 3f));
        return before;
    }

    private static float Ground(Vector3 pos)
    {
        RaycastHit hit;
        // Casts 10 m straight down from 5 m above pos. The mask 1 << EditorOnly turns the layer
        // number into a single bit, which is the layer that the terrain and the moving platform
        // below sit on.
        Physics.Raycast(pos + Vector3.up * 5f, Vector3.down, out hit, 10f, 1 << Project.EditorOnly);
        return hit.point.y;
    }

    [Fact]
    public void ResetPutsTheBallOnTheGroundAndShowsTheFlagOffTheGreen()
    {
        HoleScene hole = HoleScene.Load();
        GolfBall ball = hole.Ball;
        // The ball rests 0.05 above the ground under it, and the check compares to 3 decimal
        // places.
        Assert.Equal(Ground(ball.transform.position) + 0.05f, ball.transform.position.y, 3);
        Assert.True(hole.Scene.Flag.activeSelf);

        // The point (9, 4, 2.5) lies above the green, so Reset drops the ball onto it, and the
        // flag is then expected to be hidden.
        ball.transform.position = new Vector3(9f, 4f, 2.5f);
        ball.Reset();

        Assert.Equal(Ground(ball.transform.position) + 0.05f, ball.transform.position.y, 3);
        Assert.Equal(HoleScene.Green, ball.CurrentBlock.TileIndex);
        Assert.False(hole.Scene.Flag.activeSelf);
        Assert.True(ball.CanAim());
    }

    [Fact]
    public void LaunchWakesTheBallPlaysTheSurfaceAndTheRainAndTellsListeners()
    {
        HoleScene hole = HoleScene.Load();
        // Having a RainObject anywhere in the scene is enough: the launch then also plays the
        // WaterShootFX clone that is checked below.
        new GameObject("Rain", typeof(RainObject));
        int launched = 0;
        GolfBall.OnLaunched = () => launched++;
        MasterAudio.PlayedSounds.Clear();

        hole.Ball.Launch(ToGreen, 0.9f, false, false, false);

        // The tee is on the fairway, so the fairway shoot sound comes first. The hit sound
        // follows, and strength .9 with no risk and no putt picks SFX_Hit, as in the theory below.
        Assert.Equal(new[] { "SFX_Shoot_Fairway", "SFX_Hit" }, MasterAudio.PlayedSounds);
        Assert.True(hole.Terrain.GetShootFxForSurface(HoleScene.Fairway).isPlaying);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "WaterShootFX(Clone)" && p.isPlaying);
        Assert.Equal(1, launched);
        Assert.False(hole.Ball.RigidBody.IsSleeping() || hole.Ball.RigidBody.isKinematic);
        // Assert.Equal uses Vector3.Equals, which compares components exactly, so the launch must
        // pass the velocity through unchanged by strength.
        Assert.Equal(ToGreen, hole.Ball.RigidBody.velocity);
    }

    [Theory]
    [InlineData(0.9f, false, false, false, "SFX_Hit")]
    [InlineData(0.3f, false, false, false, "SFX_Hit_Weak")]
    [InlineData(0.9f, true, false, false, "SFX_Hit_Strong")]
    [InlineData(0.3f, false, true, false, "SFX_Putt_Weak")]
    [InlineData(0.9f, false, true, false, "SFX_Putt")]
    [InlineData(0.9f, false, false, true, "Fairway_Hit")]
    [InlineData(0.3f, false, false, true, "Fairway_Weak")]
    [InlineData(0.3f, true, false, true, "Fairway_Strong")]
    public void LaunchPicksTheHitSoundByStrengthRiskAndSurface(float strength, bool risky, bool putt, bool overrides, string sound)
    {
        // The rows show how the sound is chosen. Strength .9 gives the normal sound and .3 the
        // weak one. A risky shot gives the strong one and wins over weak strength, so 0.3 with
        // risky gives Fairway_Strong. Putting picks the putt sounds. When the fairway's overrides
        // are set, their names replace the defaults.
        HoleScene hole = HoleScene.Load();
        if (overrides)
        {
            // The ball starts on the fairway, so the fairway's surface data is the one whose
            // override names play.
            SurfaceData fairway = hole.Config.GetSurfaceDataFromIndex(HoleScene.Fairway);
            fairway.HitBallSoundOverride = "Fairway_Hit";
            fairway.HitBallWeakSoundOverride = "Fairway_Weak";
            fairway.HitBallStrongSoundOverride = "Fairway_Strong";
        }
        MasterAudio.PlayedSounds.Clear();

        hole.Ball.Launch(ToGreen, strength, putt, risky, false);

        Assert.Equal(new[] { "SFX_Shoot_Fairway", sound }, MasterAudio.PlayedSounds);
    }

    [Fact]
    public void WindPushesTheBallInFlightOnly()
    {
        HoleScene hole = HoleScene.Load();
        // The wind points along +z, which is across the shot's x direction.
        new GameObject("Wind").AddComponent<WindObject>().Direction = Vector3.forward;

        Shoot(hole.Ball, ToGreen);
        // rest is taken once the ball can aim again. Because the later check uses Vector3's exact
        // Equals, one more second of wind must not move the resting ball at all.
        Vector3 rest = hole.Ball.transform.position;
        Engine.Run(1f);

        Assert.InRange(rest.z, 2.8f, 3.5f); // 2.45 without wind
        Assert.Equal(rest, hole.Ball.transform.position);
    }

    [Theory]
    [InlineData(false, 1f)]
    [InlineData(true, 0.8f)]
    public void LandingBouncesBySurfaceBouncinessAndRain(bool rain, float scalar)
    {
        HoleScene hole = HoleScene.Load();
        if (rain)
        {
            new GameObject("Rain", typeof(RainObject));
        }
        GolfBall ball = hole.Ball;
        ball.Launch(ToGreen, 0.9f, false, false, false);
        MasterAudio.PlayedSounds.Clear();

        // DoneFirstBounce becomes true on the landing frame, so before is the incoming velocity
        // and the velocity read next is the rebound.
        Vector3 before = VelocityBefore(ball, () => ball.DoneFirstBounce);

        // The green: bounciness .2, a third of the upward part lost; the ground there is almost flat.
        Vector3 after = ball.RigidBody.velocity;
        // As an example, an incoming velocity of (5, -4) in rain should rebound to about (0.2 ×
        // 0.8 × 5, 0.2 × 0.8 × 0.7 × 4), which is (0.8, 0.448), within ±0.15.
        Assert.Equal(0.2f * scalar * before.x, after.x, 0.15f);
        Assert.Equal(-0.2f * scalar * 0.7f * before.y, after.y, 0.15f);
        // The green's impact sound plays first, then the bounce sound.
        Assert.Equal(new[] { "SFX_Impact_Green", "SFX_Bounce" }, MasterAudio.PlayedSounds);
        Assert.True(hole.Terrain.GetImpactFxForSurface(HoleScene.Green).isPlaying);
    }

    [Fact]
    public void PuttRollsAlongTheGreenAndRests()
    {
        HoleScene hole = HoleScene.Load();
        GolfBall ball = hole.Ball;
        Shoot(ball, ToGreen);
        Vector3 start = ball.transform.position;
        MasterAudio.PlayedSounds.Clear();

        // A putt of 1.5 m/s along +z at strength .5, taken from where the ball rested on the
        // green.
        ball.Launch(new Vector3(0f, 0f, 1.5f), 0.5f, true, false, false);
        Engine.Run(0.2f);
        // 0.2 s into the putt, the body is kinematic and the ball is held 0.05 above the ground
        // (checked to 2 decimal places) instead of flying.
        Assert.True(ball.RigidBody.isKinematic);
        Assert.Equal(Ground(ball.transform.position) + 0.05f, ball.transform.position.y, 2);
        Assert.True(Project.RunUntil(ball.CanAim, 10f));

        // The ball should roll between 0.3 m and 1 m along z and stay on the green.
        Assert.InRange(ball.transform.position.z - start.z, 0.3f, 1f);
        Assert.Equal(HoleScene.Green, ball.CurrentBlock.TileIndex);
        Assert.Contains("SFX_Ball_Roll", MasterAudio.PlayedSounds);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void RestPicksTheBlockByPriorityAndRecordsTheLanding()
    {
        HoleScene hole = HoleScene.Load();
        GolfBall ball = hole.Ball;
        ball.MovePosition(new Vector3(7.97f, 1.5f, 2.5f)); // over the rough, touching the green

        // A zero velocity at strength .1 only lets the ball drop and settle where it is.
        Shoot(ball, Vector3.zero, 0.1f);

        Assert.Equal(HoleScene.Green, ball.CurrentBlock.TileIndex);
        // Landings are tallied by tile type, and this rest is expected under CutGrass.
        Assert.Equal(1, hole.Data.Stats.Landings[(int)TerrainTile.ETileType.CutGrass]);
        Assert.False(hole.Scene.Flag.activeSelf);
    }

    [Fact]
    public void BallRestingOnAMovingBlockRidesIt()
    {
        HoleScene hole = HoleScene.Load();
        GameObject platform = new GameObject("Platform");
        // The platform stays inactive while its collider, block and mover are added and set up. It
        // is then activated once, so TerrainBlock already has its Config and TileIndex when its
        // components start.
        platform.SetActive(false);
        platform.layer = Project.EditorOnly;
        platform.transform.SetParent(hole.Terrain.transform, false);
        platform.transform.position = new Vector3(3.5f, 5f, 2.5f);
        platform.AddComponent<BoxCollider>().size = new Vector3(1f, 0.1f, 1f);
        TerrainBlock block = platform.AddComponent<TerrainBlock>();
        block.Config = hole.Config;
        block.TileIndex = HoleScene.Fairway;
        platform.AddComponent<MovingBlock>().Offset = new Vector3(0f, 0f, 1f);
        platform.SetActive(true);
        GolfBall ball = hole.Ball;
        // The ball is placed half a metre above the platform's top, so it settles onto the block.
        ball.MovePosition(new Vector3(3.5f, 5.5f, 2.5f));

        Shoot(ball, Vector3.zero, 0.1f);
        Vector3 local = ball.transform.localPosition, pos = ball.transform.position;
        Engine.Run(1f);

        // Riding works by parenting: the local position stays exactly the same while the world
        // position changes over the second.
        Assert.Same(block, ball.CurrentBlock);
        Assert.Same(platform.transform, ball.transform.parent);
        Assert.Equal(local, ball.transform.localPosition);
        Assert.NotEqual(pos, ball.transform.position);
    }

    [Theory]
    [InlineData("off the course")]
    [InlineData("tile")]
    [InlineData("region")]
    [InlineData("water")]
    public void OutOfBoundsAndWaterCostAStrokeAndReturnTheBall(string where)
    {
        // The HoleScene.Load callback adds the out-of-bounds tile only in the "tile" case.
        HoleScene hole = HoleScene.Load(h => h.WithOutOfBounds = where == "tile");
        GolfBall ball = hole.Ball;
        Vector3 tee = ball.transform.position, shot = ToGreen;
        if (where == "off the course")
        {
            shot = new Vector3(0f, 4f, -5f); // falls past the terrain's edge into the scene's out-of-bounds volume
        }
        else if (where == "tile")
        {
            // This short shot goes towards -z, where the out-of-bounds tile lies in the tile case.
            shot = new Vector3(0f, 2f, -3.5f);
        }
        else if (where == "region")
        {
            GameObject region = new GameObject("Region");
            region.transform.SetParent(hole.Terrain.transform, false);
            // The region covers x 7.5..10 and z 1..4, which takes in the green and the cup, so
            // ToGreen lands inside it.
            region.AddComponent<TerrainRegion>().Points = new[] { new Vector3(7.5f, 0f, 1f), new Vector3(10f, 0f, 1f), new Vector3(10f, 0f, 4f), new Vector3(7.5f, 0f, 4f) };
        }
        else
        {
            shot = ToPond;
        }
        int calls = 0;
        GolfBall.OnOutOfBounds = () => calls++;
        // lowest starts at the tee height and keeps the minimum height seen on every frame of the
        // wait.
        float lowest = tee.y;

        ball.Launch(shot, 0.9f, false, false, false);
        Engine.Step(Project.FrameTime);
        Assert.True(Project.RunUntil(() =>
        {
            lowest = Mathf.Min(lowest, ball.transform.position.y);
            return ball.CanAim();
        }, 10f));

        bool water = where == "water";
        // Water costs a stroke but is counted as water: it does not call OnOutOfBounds.
        // CurrentScore is 1 here, against 0 after the hole-out below.
        Assert.Equal(water ? 0 : 1, calls);
        Assert.Equal(water ? 0 : 1, hole.Data.Stats.NumOutOfBounds);
        Assert.Equal(water ? 1 : 0, hole.Data.Stats.NumWater);
        Assert.Equal(1, GameScene.CurrentScore);
        Assert.Equal(water || where == "off the course", lowest < 0.2f); // sank a metre into the pond, or fell past the edge
        // The ball must be back exactly on the tee and no longer out of bounds.
        Assert.Equal(tee, ball.transform.position);
        Assert.False(ball.IsOutOfBounds());
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PuttOrFastShotIntoTheCupHolesOut(bool fast)
    {
        HoleScene hole = HoleScene.Load();
        GolfBall ball = hole.Ball;
        GolfHole won = null, postWon = null;
        GameScene.OnHoleWon = (cup, secret) => won = cup;
        GameScene.OnHolePostWon = cup => postWon = cup;
        MasterAudio.PlayedSounds.Clear();
        if (fast)
        {
            ball.Launch(new Vector3(8.1f, 4.77f, 0f), 0.9f, false, false, false); // from the tee, straight in at 8 m/s
        }
        else
        {
            // The ball lands on the green first, then putts at the cup. The sounds are cleared in
            // between, so only the putt's own sounds are checked.
            Shoot(ball, ToGreen);
            MasterAudio.PlayedSounds.Clear();
            ball.Launch(PuttToCup(hole), 0.5f, true, false, false);
        }
        Assert.True(Project.RunUntil(() => ball.GotHole, 5f));

        Assert.Same(hole.Cup, won);
        Assert.Same(hole.Cup, postWon);
        Assert.True(ball.InHole());
        Assert.False(ball.CanAim());
        // Once holed, the ball is hidden and cannot aim.
        Assert.False(ball.Renderer.enabled);
        Engine.Run(3f);
        Vector3 cup = hole.Cup.transform.position, p = ball.transform.position;
        Assert.Equal(cup.y - 0.3f, p.y, 2); // resting on the cup's bottom, not fallen through it out of bounds
        // It must lie within 3 cm of the cup's centre, measured horizontally.
        Assert.InRange(p.DistanceXZ(cup), 0f, 0.03f);
        Assert.Equal(0, GameScene.CurrentScore); // no penalty after holing out
        // The fast shot and the putt expect different entry sounds.
        Assert.Contains(fast ? "SFX_Ball_Enter_Hole_Fast" : "EnterHole", MasterAudio.PlayedSounds);
    }

    [Fact]
    public void ATreeSlowsTheBallPassingThroughAndDeflectsItAtTheTrunk()
    {
        HoleScene hole = HoleScene.Load(h => h.WithTree = true); // at x 3.5
        GolfBall ball = hole.Ball;
        // The ball starts 0.7 m short of the tree, so a shot along +x passes through its leaves.
        ball.MovePosition(new Vector3(2.8f, 1.7f, 2.5f));
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // The analytics event is read from console output, so Console.Out is redirected to a
        // StringWriter for the duration of the test.
        Console.SetOut(log);
        try
        {
            ball.Launch(new Vector3(1.5f, 1f, 0f), 0.5f, false, false, false);
            Vector3 before = VelocityBefore(ball, () => MasterAudio.PlayedSounds.Contains("SFX_Tree_Pass"));
            // The expected ratio of x speeds across the pass is 1 − 0.3 × 0.5 = 0.85, checked to 2
            // decimal places.
            Assert.Equal(1f - 0.3f * 0.5f, ball.RigidBody.velocity.x / before.x, 2);
            Assert.Contains("SFX_Tree_Leaves", MasterAudio.PlayedSounds);
            Assert.Contains("GA ClippedTree", log.ToString());

            Assert.True(Project.RunUntil(() => MasterAudio.PlayedSounds.Contains("SFX_Tree_Bounce"), 1f));
            // A negative x velocity means the trunk sent the ball back.
            Assert.True(ball.RigidBody.velocity.x < 0f);
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            // Console.Out is shared by the whole process, so it is restored even when an assert
            // throws.
            Console.SetOut(console);
        }
    }

    [Fact]
    public void OnlineShotsAreRecordedAndReplayEndingInTheirEvent()
    {
        // No in-game screen: it would end the turn and stop time on holing, and the replay here plays on in the same scene.
        HoleScene hole = HoleScene.Load(h => { h.WithOutOfBounds = true; h.WithView = false; });
        GolfBall ball = hole.Ball;
        GameScene.InOnlineGame = true;
        Multiplayer.CurrentMatch = MatchData.Load(UM_TurnBasedMultiplayerManager.Instance.CreateMatch(new UM_TBM_Participant("player-2", "Player 2")));
        // These four shots end, in order, in the out-of-bounds tile, the pond, the green and the
        // cup, matching the events array below.
        Shoot(ball, new Vector3(0f, 2f, -3.5f));
        Shoot(ball, ToPond);
        Shoot(ball, ToGreen);
        Shoot(ball, PuttToCup(hole), 0.5f, true);

        var shots = Multiplayer.CurrentMatch.PlayerData[0].Turns[0].Shots;
        Assert.Equal(4, shots.Count);
        Assert.Same(shots[3], GolfBall.LastShot);
        Assert.Equal(HoleScene.Green, shots[3].TileIndex);
        Assert.True(shots[2].TimeData.Count >= 3); // one every .4 s of its flight and roll
        GolfBall.EventType[] events = { GolfBall.EventType.OUT_OF_BOUNDS, GolfBall.EventType.WATER, GolfBall.EventType.NONE, GolfBall.EventType.HAS_HOLE };
        // For each shot, this is the condition that marks its recorded event happening again in
        // the replay.
        Func<bool>[] ended = { ball.IsOutOfBounds, ball.IsOutOfBounds, ball.CanAim, () => ball.GotHole };

        // The opponent watches: each shot is replayed from its recorded start (as PlayerCamera.ShowReplay does).
        GameScene.WatchingReplay = true;
        bool won = false;
        GameScene.OnHoleWon = (cup, secret) => won = true;
        // Reset puts the ball back on the tee before the replays start.
        ball.Reset();
        for (int i = 0; i < shots.Count; i++)
        {
            Assert.Equal((int)events[i], shots[i].Event);
            ball.MovePosition(shots[i].BallPos.ToVector3() + new Vector3(0f, 0.015f, 0f));
            ball.SetReplayShotData(shots[i]);
            // Each replay places the ball, hands over the shot data and then launches with the
            // replay flag, the same order the next test uses.
            ball.Launch(shots[i].Velocity.ToVector3(), shots[i].ActualStrength(), shots[i].IsPutting(), shots[i].IsRisky(), true);
            Assert.True(Project.RunUntil(ended[i], 5f));
            // This wait is not asserted: it only lets the ball settle or hole out, for up to 3 s,
            // before the next replay.
            Project.RunUntil(() => ball.CanAim() || ball.GotHole, 3f);
        }

        Assert.True(ball.GotHole);
        // Holing out during a replay must not call OnHoleWon.
        Assert.False(won);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AReplayedRestEndsOnTheRecordedSpotAndBlock()
    {
        HoleScene hole = HoleScene.Load();
        GolfBall ball = hole.Ball;
        GameScene.InOnlineGame = true;
        Multiplayer.CurrentMatch = MatchData.Load(UM_TurnBasedMultiplayerManager.Instance.CreateMatch());
        Shoot(ball, ToGreen);
        MatchData.ShotData shot = GolfBall.LastShot;
        // end is the last recorded sample of the shot.
        Vector3 end = shot.TimeData[shot.TimeData.Count - 1].Pos.ToVector3();
        GameScene.WatchingReplay = true;
        ball.Reset();

        ball.MovePosition(shot.BallPos.ToVector3());
        ball.SetReplayShotData(shot);
        ball.Launch(shot.Velocity.ToVector3(), shot.ActualStrength(), shot.IsPutting(), shot.IsRisky(), true);
        // The run covers one sample every 0.4 s plus 0.1 s. For example, 5 samples give 2.1 s.
        Engine.Run(shot.TimeData.Count * 0.4f + 0.1f);

        Assert.True(ball.CanAim());
        // The replay must end exactly on the recorded spot, because Vector3's Equals compares
        // components exactly.
        Assert.Equal(end, ball.transform.position);
        Assert.Equal(HoleScene.Green, ball.CurrentBlock.TileIndex);
    }

    [Fact]
    public void RetakeLastShotPlaysItAgainFromItsBlock()
    {
        HoleScene hole = HoleScene.Load();
        GolfBall ball = hole.Ball;
        GameScene.InOnlineGame = true;
        Multiplayer.CurrentMatch = MatchData.Load(UM_TurnBasedMultiplayerManager.Instance.CreateMatch());
        Shoot(ball, ToGreen);
        Shoot(ball, PuttToCup(hole), 0.5f, true);
        ball.Reset(); // back on the tee, LastShot is the putt
        MasterAudio.PlayedSounds.Clear();

        // The retake replays the putt from the green's block, even though the ball sits on the
        // tee.
        ball.RetakeLastShot();

        Assert.Equal(HoleScene.Green, ball.CurrentBlock.TileIndex);
        // The sounds are the green's shoot sound followed by the putt sound.
        Assert.Equal(new[] { "SFX_Shoot_Green", "SFX_Putt" }, MasterAudio.PlayedSounds);
        Assert.True(Project.RunUntil(() => ball.GotHole, 5f));
    }

    [Fact]
    public void StateQueriesFollowTheBallAndItCanBePutBack()
    {
        HoleScene hole = HoleScene.Load();
        GolfBall ball = hole.Ball;
        Vector3 tee = ball.transform.position;
        TerrainBlock fairway = ball.CurrentBlock;
        Assert.True(ball.CanAim() && ball.IsResting() && !ball.IsOutOfBounds() && !ball.InHole());

        ball.Launch(ToPond, 0.9f, false, false, false);
        Engine.Step(Project.FrameTime);
        // After one frame of flight, the ball can neither aim nor rest.
        Assert.False(ball.CanAim() || ball.IsResting());
        // A ball in the pond also reports IsOutOfBounds, and afterwards it can aim again.
        Assert.True(Project.RunUntil(ball.IsOutOfBounds, 3f));
        Assert.False(ball.CanAim());
        Assert.True(Project.RunUntil(ball.CanAim, 3f));

        Shoot(ball, ToGreen);
        TerrainBlock green = ball.CurrentBlock;
        ball.ResetBallToLaunchPos(); // a mulligan
        Assert.Equal(tee, ball.transform.position);
        Assert.Same(fairway, ball.CurrentBlock);
        Assert.True(ball.CanAim());

        ball.MovePosition(new Vector3(9f, 1.3f, 2.5f));
        // OverrideCurrentBlock sets the block without moving the ball, so it stays at the point
        // just placed.
        ball.OverrideCurrentBlock(green);
        Assert.Equal(new Vector3(9f, 1.3f, 2.5f), ball.transform.position);
        Assert.Same(green, ball.CurrentBlock);
        Assert.True(ball.CanAim() && !ball.InHole());
        Shoot(ball, PuttToCup(hole), 0.5f, true);
        Assert.True(ball.InHole());
    }
}
