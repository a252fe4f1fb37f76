/*
 * Tests PlayerCamera and the tutorials on a loaded hole by scripting Input and stepping the
 * engine. Mouse presses and drags, touches, axes and the PadA button all go through the same
 * static Input. The tests then check the camera pivot's angles and distance, the prediction arc,
 * the impact projector, the launched ball's velocity and the hole statistics. Returning marks
 * every tutorial as passed so that gestures act at once, while the tutorial test loads without it.
 * Time advances through Engine.Run and Engine.Step, or through Project.RunUntil with a timeout in
 * seconds.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The player camera on the example's hole, driven through the stand-in Input as a player drives it (example/Player.cs).
public class PlayerCameraTests : GameTest
{
    public PlayerCameraTests()
    {
        // Input and the prompt callback are static, so a held button, touches or a listener left
        // by an earlier test are cleared here.
        Input.SetMouseButton(0, false);
        Input.SetTouches();
        PlayerCamera.OnShowCancelShotPromptChanged = null;
    }

    // A returning player (tutorials passed); the camera has settled on the ball.
    static HoleScene Returning(Action<HoleScene> configure = null)
    {
        // With all three flags set, a press on the ball aims straight away. The tutorial test
        // shows that an unset flag turns the first shot into a tutorial step instead.
        GameData.ShownAimTutorial = GameData.ShownRiskyTutorial = GameData.PassedCancelTutorial = true;
        HoleScene hole = HoleScene.Load(configure);
        Engine.Run(1f);
        return hole;
    }

    static Vector3 Velocity(HoleScene hole)
    {
        // The velocity right after a release shows whether a shot was fired, since it is zero when
        // none was.
        return hole.Ball.GetComponent<Rigidbody>().velocity;
    }

    /// <summary>
    /// The button is held for one frame and released on the next, so the camera sees a press and
    /// then a release.
    /// </summary>
    static void PressPadA()
    {
        Input.SetButton("PadA", true);
        Engine.Step(Project.FrameTime);
        Input.SetButton("PadA", false);
        Engine.Step(Project.FrameTime);
    }

    [Fact]
    public void IntroFollowsTheSplineWithTimeFrozenForHalfASecond()
    {
        // A plain load has no intro spline, so the intro counts as finished at once.
        HoleScene.Load();
        Assert.True(PlayerCamera.IntroCameraFinished);

        float start = 0f;
        // The configure action runs during loading, so start marks the moment the intro begins.
        HoleScene hole = HoleScene.Load(h => { h.WithIntroSpline = true; start = Time.realtimeSinceStartup; });
        Transform cam = hole.Camera.CameraObj.transform;
        Assert.False(PlayerCamera.IntroCameraFinished);
        Assert.True((cam.position - hole.Intro.Nodes[0].position).magnitude < 1f);
        // Real time is measured because Time.timeScale is held at zero while the intro freezes the
        // game.
        Project.RunUntil(() => Time.timeScale == 1f, 1f);
        Assert.InRange(Time.realtimeSinceStartup - start, 0.5f, 0.6f);
        Project.RunUntil(() => PlayerCamera.IntroCameraFinished, 3f);
        // The whole intro, freeze included, ends about two seconds after loading, at the spline's
        // final node.
        Assert.InRange(Time.realtimeSinceStartup - start, 2f, 2.1f);
        Assert.True((cam.position - hole.Intro.GetFinalNode().position).magnitude < 0.01f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DraggingAwayFromTheBallOrTheSticksTurnTheViewThatFollowsTheBall()
    {
        HoleScene hole = Returning();
        Transform pivot = hole.Camera.transform;
        // A 100-pixel pull back sends the ball along +x, past x = 4 within half a second, while
        // the look target follows it.
        Player.Shoot(hole, new Vector3(0f, -100f, 0f));
        Engine.Run(0.5f);
        Assert.True(hole.Ball.transform.position.x > 4f);
        Assert.True((hole.Camera.LookTarget.position - hole.Ball.transform.position).magnitude < 0.01f);
        Project.RunUntil(() => hole.Ball.CanAim(), 10f);
        Engine.Run(1f);
        // Once the ball rests and a second passes, the pivot sits on the ball again.
        Assert.True((pivot.position - hole.Ball.transform.position).magnitude < 0.01f);

        // The press lands 300 pixels right of the ball, away from it, so the drags orbit the view
        // instead of aiming.
        Player.Press(Player.BallOnScreen(hole) + new Vector3(300f, 0f, 0f));
        Player.Drag(new Vector3(-200f, 0f, 0f), 0.2f);
        Player.Drag(new Vector3(0f, -600f, 0f), 0.5f);
        Player.Release();
        // The yaw starts at 90 degrees and each dragged pixel turns it by 10000 / Screen.width ×
        // FrameTime degrees, so the 200-pixel drag to the left gives the expected angle. The
        // 600-pixel downward drag hits the MaxPitch clamp.
        Assert.Equal(90f - 200f * 10000f / Screen.width * Project.FrameTime, pivot.eulerAngles.y, 2);
        Assert.Equal(hole.Camera.MaxPitch, pivot.eulerAngles.x, 2);

        // The mouse goes to the corner so it does not steer, then both axes are held for half a
        // second.
        Input.mousePosition = Vector3.zero;
        Input.SetAxis("Horizontal", 1f);
        Input.SetAxis("Vertical", 1f);
        Engine.Run(0.5f);
        Input.SetAxis("Horizontal", 0f);
        Input.SetAxis("Vertical", 0f);
        Assert.InRange(pivot.eulerAngles.y, 70f, 180f);
        Assert.InRange(pivot.eulerAngles.x, hole.Camera.MinPitch, 70f);

        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PullingBackAimsTheArcAndReleasingShootsUnlessInTheCancelZone()
    {
        HoleScene hole = Returning();
        PlayerCamera cam = hole.Camera;
        List<bool> prompts = new List<bool>();
        PlayerCamera.OnShowCancelShotPromptChanged = show => prompts.Add(show);
        Player.Press(Player.BallOnScreen(hole));
        Player.Drag(new Vector3(0f, -100f, 0f), 0.5f);
        // Point 23 of the arc is taken as the landing point.
        Vector3 landing = cam.PredictionArc.GetPosition(23);
        Assert.True(cam.PredictionArc.gameObject.activeSelf);
        // A 100-pixel pull lands 6 to 10 units ahead on the ball's lane at z 2.5, with the impact
        // projector under that point.
        Assert.InRange(landing.x, 6f, 10f);
        Assert.Equal(2.5f, landing.z, 1);
        Assert.Equal(landing.x, cam.ImpactProjector.transform.position.x, 0);

        // Another 250 pixels reaches the cancel zone. The arc hides, the prompt shows, and
        // releasing there fires nothing.
        Player.Drag(new Vector3(0f, -250f, 0f), 0.5f);
        Assert.False(cam.PredictionArc.gameObject.activeSelf);
        Player.Release();
        // The prompt is set false when aiming starts, true on entering the cancel zone, and false
        // after the release.
        Assert.Equal(new[] { false, true, false }, prompts);
        Assert.Equal(Vector3.zero, Velocity(hole));

        // Wind and rain, and the gamepad: A to aim, the stick to pull, A to shoot.
        Engine.Run(1.5f);
        // Wind toward +z pushes the landing point beyond z 3.5.
        new GameObject("Wind", typeof(WindObject)).GetComponent<WindObject>().Direction = Vector3.forward;
        // Rain widens the impact circle to PredictionFXScaleMin × (MaxInaccuracy + 0.5) × 1.5.
        RainObject rain = new GameObject("Rain", typeof(RainObject)).GetComponent<RainObject>();
        Input.mousePosition = Vector3.zero;
        PressPadA();
        // Holding the stick at -0.6 for half a second pulls the aim back as a downward drag does.
        Input.SetAxis("Vertical", -0.6f);
        Engine.Run(0.5f);
        Input.SetAxis("Vertical", 0f);
        Assert.True(cam.PredictionArc.GetPosition(23).z > 3.5f);
        Assert.Equal(cam.PredictionFXScaleMin * (rain.MaxInaccuracy + 0.5f) * 1.5f, cam.ImpactProjector.orthographicSize, 3);
        // A second PadA press shoots, which counts one stroke and one shot.
        PressPadA();
        Assert.True(Velocity(hole).x > 5f);
        Assert.Equal(1, GameScene.CurrentScore);
        Assert.Equal(1, hole.Data.Stats.NumShots);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PullingIntoTheBottomMarginMakesARiskyShotWhosePerfectMomentCycles()
    {
        HoleScene hole = Returning();
        PlayerCamera cam = hole.Camera;
        Player.Press(Player.BallOnScreen(hole));
        // A 290-pixel pull reaches the bottom margin, and the arc takes the power-shot colour.
        Player.Drag(new Vector3(0f, -290f, 0f), 0.3f);
        Assert.Equal(cam.PredictionArcPowerShotColor, cam.PredictionArc.startColor);
        // The circle's starting size is kept to measure how far the cycling narrows it.
        float circle = cam.ImpactProjector.orthographicSize;
        // The circle narrows and turns yellow as the risk cycles down.
        for (int i = 0; i < 100 && cam.ImpactProjector.material.GetColor("_Color").b > 0.1f; i++)
        {
            // Tenth-of-a-second steps, at most 100 of them, give the cycle up to ten seconds to
            // turn the circle's blue channel below 0.1.
            Engine.Step(0.1f);
        }
        Assert.True(cam.ImpactProjector.orthographicSize < circle * 0.6f);
        Player.Release();
        // Releasing at the narrowed, perfect moment launches faster than MaxStrength and counts as
        // both a power shot and a perfect shot.
        Assert.True(Velocity(hole).magnitude > hole.Ball.MaxStrength);
        Assert.Equal(1, hole.Data.Stats.NumPowerShots);
        Assert.Equal(1, hole.Data.Stats.NumPerfectShots);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OnTheGreenAPuttLineHugsTheGroundAndTheBallRollsIn()
    {
        // Moving the tee to (8.5, 0, 2.5) starts the ball on the green, so the pull below becomes
        // a putt.
        HoleScene hole = Returning(h => h.TeePosition = new Vector3(8.5f, 0f, 2.5f));
        bool holed = false;
        GameScene.OnHoleWon = (cup, secret) => holed = true;
        LineRenderer line = hole.Camera.PredictionArc;
        Player.Press(Player.BallOnScreen(hole));
        Player.Drag(new Vector3(0f, -35f, 0f), 0.3f);
        Assert.True(line.gameObject.activeSelf);
        // The putt line has 20 points and ends on the ball's lane within -0.1 to 0.3 of the ball's
        // height. No impact projector is shown.
        Assert.Equal(20, line.positionCount);
        Assert.Equal(2.5f, line.GetPosition(19).z, 1);
        Assert.InRange(line.GetPosition(19).y - hole.Ball.transform.position.y, -0.1f, 0.3f);
        Assert.False(hole.Camera.ImpactProjector.gameObject.activeSelf);

        // Pulling 330 pixels further hides the line in the cancel zone, and dragging back the same
        // distance restores the putt before the release.
        Player.Drag(new Vector3(0f, -330f, 0f), 0.3f);
        Assert.False(line.gameObject.activeSelf);
        Player.Drag(new Vector3(0f, 330f, 0f), 0.3f);
        Player.Release();
        // A putt leaves with no vertical velocity and rolls until it drops into the cup.
        Assert.Equal(0f, Velocity(hole).y);
        Assert.Equal(1, hole.Data.Stats.NumPutts);
        Assert.True(Project.RunUntil(() => holed, 10f));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ThePinchAndTheScrollWheelZoomAndAPinchPanComesBackToTheBall()
    {
        HoleScene hole = Returning();
        Transform cam = hole.Camera.CameraObj.transform;
        // Two units of scroll bring the camera 6 closer than IdleHeight.
        Input.mouseScrollDelta = new Vector2(0f, 2f);
        Engine.Run(0.5f);
        Assert.Equal(hole.Camera.IdleHeight - 6f, cam.localPosition.magnitude, 2);

        // Two fingers spread from 200 to 400 px apart and move up together.
        for (int i = 0; i <= 20; i++)
        {
            // The fingers start 200 pixels apart and grow 10 pixels per frame up to 400, while
            // their midpoint rises 5 pixels per frame. Doubling the spread halves the camera
            // distance.
            Vector2 mid = new Vector2(640f, 360f + 5f * i), half = new Vector2(100f + 5f * i, 0f);
            // The second touch uses fingerId 1, so the two touches count as separate fingers.
            Input.SetTouches(new Touch { position = mid - half }, new Touch { fingerId = 1, position = mid + half });
            Engine.Step(Project.FrameTime);
        }
        Input.SetTouches();
        Engine.Run(1f);
        Assert.Equal((hole.Camera.IdleHeight - 6f) * 0.5f, cam.localPosition.magnitude, 2);
        // The two-finger pan moves the look target off the ball, and it drifts back within two
        // more seconds.
        Assert.True((hole.Camera.LookTarget.position - hole.Ball.transform.position).magnitude > 1f);
        Engine.Run(2f);
        Assert.True((hole.Camera.LookTarget.position - hole.Ball.transform.position).magnitude < 0.01f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WatchingAReplayPlaysTheOpponentsShotsAndScoresThem()
    {
        // The replay record is built by hand: player 0's first turn has a score of 3 and a single
        // shot.
        MatchData match = new MatchData();
        match.PlayerData[0] = new MatchData.MatchPlayerData { Player = new PlayerInfo() };
        MatchData.TurnData turn = match.PlayerData[0].Turns[0];
        turn.Score = 3;
        turn.Shots.Add(new MatchData.ShotData());
        turn.Shots[0].MakeShot(new Vector3(1.5f, 1.62f, 2.5f), new Vector3(6.5f, 4.8f, 0f), 0.6f, false, false, HoleScene.Fairway);
        // The match is set before the hole loads, so the replay reads its shots from this record.
        Multiplayer.CurrentMatch = match;
        int launches = 0;
        GolfBall.OnLaunched = () => launches++;
        GolfHole won = null;
        GameScene.OnHoleWon = (cup, secret) => won = cup;
        // Both flags are set inside configure, so they already hold while the hole loads.
        HoleScene hole = Returning(h => GameScene.InOnlineGame = GameScene.WatchingReplay = true);
        // Sounds are cleared after loading, so only the replay's sounds are counted.
        MasterAudio.PlayedSounds.Clear();

        Assert.True(Project.RunUntil(() => won != null, 10f));
        Assert.Contains("SFX_Shoot_Fairway", MasterAudio.PlayedSounds); // launched from the recorded block
        Assert.Equal(hole.Cup, won);
        Assert.Equal(1, launches);
        Assert.True(hole.Ball.transform.position.x > 6f);
        // One shot was launched, yet the hole scores 3: the replay takes the turn's recorded score
        // and writes it into the player's first championship score.
        Assert.Equal(3, GameScene.CurrentScore);
        Assert.Equal(3, match.PlayerData[0].Player.ChampionshipScores[0]);
        Assert.False(hole.Camera.ReplayActive);
        Assert.Empty(Engine.Errors);
    }

    static string Shown(TutorialUI panel)
    {
        // A hidden panel counts as the empty string, which is how the expected list marks it.
        return panel.gameObject.activeSelf ? panel.Text.text : "";
    }

    [Fact]
    public void ANewPlayerIsTaughtToLookAimShootThenRiskyAndCancelShots()
    {
        // Without Returning, the first text shown after 3.2 seconds is the look-around hint.
        HoleScene hole = HoleScene.Load();
        List<string> shown = new List<string>();
        Engine.Run(3.2f);
        shown.Add(Shown(hole.Tutorial));
        // During this tutorial step a pull from the ball fires nothing.
        Player.Shoot(hole, new Vector3(0f, -100f, 0f));
        Assert.Equal(Vector3.zero, Velocity(hole));
        Player.Press(new Vector3(1000f, 100f, 0f));
        Player.Drag(new Vector3(0f, 400f, 0f), 0.3f);
        shown.Add(Shown(hole.Tutorial));
        Player.Drag(new Vector3(200f, 0f, 0f), 0.3f);
        shown.Add(Shown(hole.Tutorial));
        // Turn a pixel at a time until the camera faces the flag.
        for (int i = 0; i < 400 && hole.Tutorial.Text.text.Contains("flag"); i++)
        {
            Transform cam = hole.Camera.CameraObj.transform;
            // Each frame the mouse moves one pixel toward the side where the flag lies, until the
            // text no longer mentions the flag or 400 frames pass.
            Input.mousePosition += new Vector3(Mathf.Sign(MathHelper.AngleFromSourceToTargetPos(cam, cam.eulerAngles.y, hole.Cup.transform.position)), 0f, 0f);
            Engine.Step(Project.FrameTime);
        }
        Player.Release();
        shown.Add(Shown(hole.Tutorial));
        Engine.Run(1f);
        Player.Press(Player.BallOnScreen(hole));
        shown.Add(Shown(hole.Tutorial));
        Player.Drag(new Vector3(0f, -100f, 0f), 0.3f);
        Player.Release();
        shown.Add(Shown(hole.Tutorial));
        Assert.True(Velocity(hole).magnitude > 1f);
        Assert.True(GameData.ShownAimTutorial);

        // The next hole: the risky shot, which a normal shot (into the pond) leaves on screen.
        hole = HoleScene.Load();
        Engine.Run(3.2f);
        shown.Add(Shown(hole.Tutorial));
        // A 70-pixel pull makes a normal shot into the pond, after which the power-shot hint is
        // still shown.
        Player.Shoot(hole, new Vector3(0f, -70f, 0f));
        Project.RunUntil(() => hole.Ball.CanAim(), 20f);
        Engine.Run(1f);
        shown.Add(Shown(hole.Tutorial));
        Player.Press(Player.BallOnScreen(hole));
        Player.Drag(new Vector3(0f, -290f, 0f), 0.3f);
        shown.Add(Shown(hole.Tutorial));
        Player.Release();
        Assert.True(GameData.ShownRiskyTutorial);

        // The next: the cancel hint on the second panel (the in-game screen listens for the cancel prompt).
        hole = HoleScene.Load();
        PlayerCamera.OnShowCancelShotPromptChanged = show => { };
        Engine.Run(1f);
        Player.Press(Player.BallOnScreen(hole));
        // The cancel hint shows on the second panel as soon as the ball is pressed, and it hides
        // once a release in the cancel zone passes the tutorial.
        shown.Add(Shown(hole.SecondaryTutorial));
        Player.Drag(new Vector3(0f, -100f, 0f), 0.3f);
        Player.Drag(new Vector3(0f, -250f, 0f), 0.3f);
        Player.Release();
        shown.Add(Shown(hole.SecondaryTutorial));
        Assert.True(GameData.PassedCancelTutorial);

        // The power-shot hint appears twice, once before and once after the normal shot into the
        // pond.
        Assert.Equal(new[]
        {
            "Drag up or down to look around", "Drag left or right to turn", "Turn to face the flag", "Touch the ball to aim",
            "Pull back and release to shoot", "", "Pull to the bottom for a power shot", "Pull to the bottom for a power shot", "",
            "Release at the bottom to cancel", ""
        }, shown);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ResettingTheMapPutsTheCameraBackAndDropsTheAim()
    {
        HoleScene hole = Returning();
        PlayerCamera cam = hole.Camera;
        // Dragging from a point away from the ball turns the view off its starting yaw of 90
        // degrees.
        Player.Press(new Vector3(1000f, 100f, 0f));
        Player.Drag(new Vector3(200f, 100f, 0f), 0.3f);
        Player.Release();
        Engine.Run(1f);
        Player.Press(Player.BallOnScreen(hole));
        Player.Drag(new Vector3(0f, -100f, 0f), 0.3f);
        Assert.NotEqual(90f, cam.transform.eulerAngles.y, 1);
        Assert.True(cam.PredictionArc.gameObject.activeSelf);

        // The reset snaps the pivot back to (45, 90, 0) and hides the arc and the projector even
        // though the press is still held.
        GameScene.OnResetMap();
        Assert.True((cam.transform.eulerAngles - new Vector3(45f, 90f, 0f)).magnitude < 0.01f);
        Assert.False(cam.PredictionArc.gameObject.activeSelf);
        Assert.False(cam.ImpactProjector.gameObject.activeSelf);
        // Releasing after the reset fires no shot and leaves the score at 0.
        Player.Release();
        Engine.Run(0.2f);
        Assert.Equal(Vector3.zero, Velocity(hole));
        Assert.Equal(0, GameScene.CurrentScore);
        Assert.Empty(Engine.Errors);
    }
}
