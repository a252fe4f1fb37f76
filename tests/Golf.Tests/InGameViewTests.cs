/*
 * Drives the hole scene's in-game screen end to end: each test loads a hole through the test host,
 * plays it with simulated pulls and engine steps, and presses the screen's buttons. The
 * constructor resets the shared turn-based service and the game-service scores, signs in a local
 * player and sets the tutorial flags, so each test starts from the same state. Load and FromMenu
 * produce a HoleScene, Shoot and HoleOut advance play, and Press and PressKey inject input and
 * then run the engine so the UI can react. Each test ends by checking that the engine recorded no
 * errors.
 */
using System;
using DarkTonic.MasterAudio;
using PaperPlaneTools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The in-game screen in the example's holes (Meadow's three: pars 3 3 4): a returning player holes out in two strokes through
// the camera, and presses the screen's buttons as the scene wires them (HoleScene.WireView).
public class InGameViewTests : GameTest
{
    /// <summary>
    /// Both are shared singletons that outlive a test instance, which is why the constructor clears
    /// them before every test.
    /// </summary>
    readonly UM_TurnBasedMultiplayerManager _service = UM_TurnBasedMultiplayerManager.Instance;
    readonly UM_GameServiceManager _games = UM_GameServiceManager.Instance;

    public InGameViewTests()
    {
        // Clearing first drops matches left by an earlier test, so PlayMatch creates a fresh
        // match.
        _service.Clear();
        _games.Connect();
        _games.Scores.Clear();
        SignIn("player-1", "Ann");
        // The chained assignment sets all three tutorial flags to true.
        GameData.ShownAimTutorial = GameData.ShownRiskyTutorial = GameData.PassedCancelTutorial = true;
    }

    /// <summary>
    /// Only the local identity changes. The service's matches stay, which lets the online test
    /// switch to the opponent's side of the same match.
    /// </summary>
    void SignIn(string id, string name)
    {
        _service.LocalPlayerId = id;
        _service.LocalPlayerName = name;
    }

    // The hole scene of that name; beforeView sets what the menu left (a match, the players).
    static HoleScene Load(Action<HoleScene> beforeView, string scene = "Meadow_1")
    {
        // The configurator runs inside the host's load, so whatever beforeView sets is in place
        // before the view reads it.
        return HoleScene.Load(h => { h.BeforeView = beforeView; h.SceneName = scene; });
    }

    // From the course map of a player who has made Meadow's holes: a tap opens Meadow's panel and Championship loads the
    // first hole, which the host builds, as it builds each scene asked for after it.
    static HoleScene FromMenu()
    {
        // Later scene requests, such as Championship's next hole, are routed to the project so the
        // requested scene is really built, and Project.Hole follows it.
        SceneManager.SceneLoadRequested = Project.LoadScene;
        // A best equal to par is stored for every hole of the first course, so the map treats
        // Meadow as made and offers Championship.
        foreach (HoleData made in Project.Data.Courses[0].Holes)
        {
            PlayerPrefs.SetInt(made.name + "_Best", made.Par);
        }
        MenuScene menu = MenuScene.Load();
        Engine.Run(1f);
        // A single tap: the button is down for exactly one frame, and then the engine runs a
        // second so the course panel can open.
        Input.SetMouseButton(0, true);
        Engine.Step(Project.FrameTime);
        Input.SetMouseButton(0, false);
        Engine.Run(1f);
        Press(menu.View.ChampionshipButton);
        // The hole scene built from the Championship request, not the menu scene.
        return Project.Hole;
    }

    static void Shoot(HoleScene hole, Vector3 pull)
    {
        Player.Shoot(hole, pull);
        // Play runs until the ball drops or is ready to aim again, for at most 20 seconds, and
        // then one more second so the UI settles.
        Project.RunUntil(() => hole.Ball.GotHole || hole.Ball.CanAim(), 20f);
        Engine.Run(1f);
    }

    // Onto the green, then turned to the cup and putted in; the win screen comes up.
    static void HoleOut(HoleScene hole, float seconds = 7f)
    {
        // A straight pull down along the camera's view, which reaches the green in these holes.
        Shoot(hole, new Vector3(0f, -100f, 0f));
        Vector3 toCup = hole.Cup.transform.position - hole.Ball.transform.position;
        // The camera's yaw and the cup's bearing are compared: Atan2(x, z) gives the bearing in
        // degrees from +z, and DeltaAngle wraps the difference into -180..180. For example, a
        // camera yaw of 350 and a bearing of 10 give a turn of 20.
        float turn = Mathf.DeltaAngle(hole.Camera.transform.eulerAngles.y, Mathf.Atan2(toCup.x, toCup.z) * Mathf.Rad2Deg);
        // The turn becomes a sideways drag: with a turn of 20 and a 1000-pixel screen, x = -20/179
        // × 0.5 × 1000 ≈ -55.9. The -75 vertical pull is shorter than the first shot's.
        Shoot(hole, new Vector3(-turn / 179f * 0.5f * Screen.width, -75f, 0f));
        // Two strokes are always expected, and the tests' score texts rely on that.
        Assert.True(hole.Ball.GotHole);
        // The seconds let the win screen's animations finish. Callers pass 3 when they only need
        // the screen up.
        Engine.Run(seconds);
    }

    // A click on a button the player can see.
    static void Press(Button button, float seconds = 1f)
    {
        // onClick.Invoke bypasses raycasts and visibility, so visibility is asserted here, with
        // the button's name as the failure message.
        Assert.True(Shown(button), button.name);
        button.onClick.Invoke();
        Engine.Run(seconds);
    }

    static void PressKey(Action<bool> hold)
    {
        // The key is held for one frame, so an input read that fires on the frame it goes down
        // sees exactly one edge.
        hold(true);
        Engine.Step(Project.FrameTime);
        hold(false);
        Engine.Run(1f);
    }

    static void Escape(bool down)
    {
        Input.SetKey(KeyCode.Escape, down);
    }

    static bool Shown(object o)
    {
        // A GameObject is taken as is and anything else is cast to Component, so other types
        // throw. activeInHierarchy is false when any parent is inactive.
        return (o as GameObject ?? ((Component)o).gameObject).activeInHierarchy;
    }

    [Theory]
    [InlineData("en", "", 3, "Meadow - Hole 1")]
    [InlineData("fr", "", 3, "Prairie - Trou 1")]
    [InlineData("fr", "LOC_Hole_Windmill", 4, "La colline du moulin")]
    public void HoleStartShowsTheTitleOnABannerThatFadesAndThePar(string language, string name, int par, string title)
    {
        GameData.Language = language;
        HoleScene hole = Load(s => { s.Hole.Name = name; s.Hole.Par = par; });
        InGameView view = hole.View;

        // The banner title and the hole name get the same string, but only the banner is visible
        // at the start.
        Assert.Equal(new[] { title, title, "Par " + par }, new[] { view.TitleText.text, view.HoleName.text, view.ParText.text });
        Assert.True(Shown(view.TitleTextBG) && Shown(view.TitleText) && !Shown(view.HoleName) && MasterAudio.PlayedSounds.Contains("UI_HoleStart_Screen"));
        Engine.Run(1.6f);
        // After 1.6 seconds the banner has been widened to the full screen width and its text has
        // faded to clear.
        Assert.False(Shown(view.TitleTextBG)); // widened to the screen and faded out
        Assert.Equal(new object[] { Color.clear, (float)Screen.width }, new object[] { view.TitleText.color, view.TitleTextBG.rectTransform.sizeDelta.x });
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ScoreFollowsTheStrokesAndTheClockRunsInTimedMode()
    {
        // The static field is set directly, before Load, because the view reads the mode when it
        // starts.
        GameScene._inTimedMode = true; // as the menu left it
        // 58.5 seconds from earlier holes floors to "0:" and "58".
        HoleScene hole = Load(s => GameScene.Players[0].TotalCourseTime = 58.5f); // the earlier holes' time
        InGameView view = hole.View;
        Assert.Equal(new[] { "0", "0:", "58" }, new[] { view.ScoreText.text, view.MinutesText.text, view.SecondsText.text });
        Assert.True(Shown(view.TotalTimeBlock));

        Shoot(hole, new Vector3(0f, -70f, 0f)); // into the pond: a stroke and a penalty

        // The pond shot pushes the total past a minute, so a total of 67.3, for example, reads
        // "1:" and "07". The score reads 2: one stroke plus one penalty.
        int seconds = Mathf.FloorToInt(GameScene.Players[0].TotalCourseTime) - 60;
        Assert.Equal(new[] { "2", "1:", seconds.ToString("00") }, new[] { view.ScoreText.text, view.MinutesText.text, view.SecondsText.text });
        Assert.InRange(seconds, 2, 20);
        Press(view.PauseButton);
        Press(hole.Quit); // no confirm outside a match
        // The popup must be closed and timed mode switched off once the scene is left.
        Assert.False(Shown(hole.UI.PopupUI) || hole.Scene.InTimedMode);
        Assert.Equal("CourseSelector", SceneManager.RequestedScene);
        Assert.Empty(Engine.Errors);
    }

    [Theory]
    [InlineData(3, "Birdie!", "-1", 3, true)]
    [InlineData(2, "Par", "+0", 2, false)]
    [InlineData(1, "Bogey", "+1", 1, false)]
    public void FreePlayWinShowsStarsAgainstParTheNewBestAndWhatItUnlocked(int par, string term, string diff, int stars, bool forestOpens)
    {
        // Two strokes against par give the cases: par 3 gives Birdie and three stars, par 2 gives
        // Par and two, par 1 gives Bogey and one. Only three stars reach Forest's requirement of
        // 3.
        HoleScene hole = Load(s => // Meadow of this one hole; Forest opens at three stars
        {
            s.Hole.Par = par;
            s.Course.Holes = new[] { s.Hole };
            s.Data.Courses[1].StarsRequired = 3;
        });
        InGameView view = hole.View;
        // The counter is read before the win, so the test can check that the win adds exactly one.
        int rated = RateBox.Instance.CustomCounter;
        // The sound log is cleared so the star sounds counted below come only from the win screen.
        MasterAudio.PlayedSounds.Clear();
        HoleOut(hole);

        Assert.True(Shown(view.WinUI) && Shown(view.NewBestBlock) && Shown(view.ChampionshipUnlockedGroup) && Shown(view.StarsGroup));
        Assert.Equal(new[] { "Hole 1", term, diff, stars.ToString() }, new[] { view.WinUIHeaderText.text, view.ScoreHeaderText.text, view.ScoreDiffText.text, view.TotalStars.text });
        Assert.Equal(stars, Array.FindAll(view.Stars, s => s.sprite == view.CompleteStarSource).Length);
        Assert.Equal(forestOpens ? "Forest" : null, Shown(view.CourseUnlockedGroup) ? view.CourseUnlockedNameText.text : null);
        // The new best of two strokes is stored under the scene name's key.
        Assert.Equal(2, PlayerPrefs.GetInt("Meadow_1_Best"));
        Assert.Equal(new[] { rated + 1 + "", "Enjoying the game?" }, new[] { RateBox.Instance.CustomCounter + "", RateBox.Instance.LastTitle });
        Assert.Equal(stars, MasterAudio.PlayedSounds.FindAll(x => x == "UI_Star").Count);
        // The win screen leaves time stopped.
        Assert.True(MasterAudio.PlayedSounds.Contains("UI_NewBest") && Time.timeScale == 0f);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ChampionshipRoundGoesHoleByHoleToItsFinalScoreAndLeaderboard()
    {
        bool completed = false;
        GameScene.OnCompletedCourse = () => completed = true;
        HoleScene hole = FromMenu();
        InGameView view = hole.View;
        // The first two holes are pars 3 and 3, each holed in two: the running text reads "(2)-1"
        // and then "(4)-2", and the par board fills cell i with 2 while the next cell still shows
        // "-".
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(new object[] { "Meadow - Hole " + (i + 1), i, 0, true }, new object[] { view.TitleText.text, GameScene.HoleIndex, GameScene.CurrentScore, hole.Scene.InChampionshipMode });
            Assert.False(Shown(view.RestartButton));
            HoleOut(hole, 3f);
            Assert.True(Shown(view.ChampionshipWinUI) && !Shown(view.StarsGroup) && !Shown(view.WinUI));
            Assert.Equal(new[] { "Hole " + (i + 1), "Under par so far", string.Format("({0})-{1}", 2 * i + 2, i + 1), "2", "-" }, new[] { view.WinUIHeaderText.text,
                view.ScoreHeaderText.text, view.ScoreDiffText.text, view.ChampionshipParBoard.ScoreTexts[i].text, view.ChampionshipParBoard.ScoreTexts[i + 1].text });
            // ChampionshipNext requests Meadow_2 and then Meadow_3. The scene and view are
            // reloaded from the project because the old objects belong to the previous scene.
            Press(view.ChampionshipNextButton);
            Assert.Equal("Meadow_" + (i + 2), SceneManager.RequestedScene);
            hole = Project.Hole;
            view = hole.View;
        }
        Assert.Equal("Par 4", view.ParText.text);
        HoleOut(hole);
        // Six strokes against a total par of 10 give "(6)-4".
        Assert.Equal(new[] { "Course completed!", "Finished under par", "(6)-4" }, new[] { view.WinUIHeaderText.text, view.ScoreHeaderText.text, view.ScoreDiffText.text });
        Assert.Equal(3, Array.FindAll(view.Stars, s => s.sprite == view.CompleteStarSource).Length);
        // The course total of 6 becomes the best score and is posted as a long to the course's
        // score leaderboard.
        Assert.Equal(new object[] { true, true, 6, 6L }, new object[] { completed, Shown(view.NewBestBlock), hole.Course.BestScore, _games.Scores["Meadow_Scores"] });
        Press(hole.Leaderboard);
        Assert.Equal("leaderboard:Meadow_Scores", _games.LastShownUI);
        Press(hole.CourseMenu);
        Assert.Equal("CourseSelector", SceneManager.GetActiveScene().name);
        Assert.False(hole.Scene.InChampionshipMode);
        // Leaving for the map does not replace the current hole, so it still points to the last
        // one played.
        Assert.Same(hole.Hole, GameScene.CurrentHole); // the map is no hole
        Assert.Empty(Engine.Errors);
    }

    // The course's targets: gold 3:00, silver 4:30, bronze 6:00; its last hole itself takes some seconds.
    [Theory]
    [InlineData(160f, "Gold 03:00", 3)]
    [InlineData(250f, "Silver 04:30", 2)]
    [InlineData(340f, "Bronze 06:00", 1)]
    [InlineData(370f, "Bronze 06:00", 0)]
    public void TimedModeWinRatesTheTimeAgainstTheTargets(float earlierHoles, string target, int stars)
    {
        GameScene._inTimedMode = true; // as the menu left it
        // Only the last hole is played; earlier holes' time is added through TotalCourseTime.
        HoleScene hole = Load(s => GameScene.Players[0].TotalCourseTime = earlierHoles, "Meadow_3");
        InGameView view = hole.View;
        HoleOut(hole);

        int time = Mathf.FloorToInt(GameScene.Players[0].TotalCourseTime);
        // The last hole takes 3 to 15 seconds, so 160 stays within gold's 180, 250 within silver's
        // 270, and 340 within bronze's 360, while 370 misses every target and still shows the
        // bronze line.
        Assert.InRange(time - earlierHoles, 3, 15);
        // Minutes and seconds come from the floored total, so 167 seconds reads "02:47".
        Assert.Equal(new[] { "Course completed!", string.Format("{0:00}:{1:00}", time / 60, time % 60), target },
            new[] { view.WinUIHeaderText.text, view.TimedCurrentTimeText.text, view.TimedTargetTimeText.text });
        Assert.True(Shown(view.TimedWinUI) && !Shown(view.ScoreHeaderText));
        Assert.Equal(stars, Array.FindAll(view.Stars, s => s.sprite == view.CompleteStarSource).Length);
        // The best time is stored as a float and posted as a long to the times leaderboard.
        Assert.Equal(new object[] { (float)time, (long)time }, new object[] { hole.Course.BestTime, _games.Scores["Meadow_Times"] });
        Assert.Empty(Engine.Errors);
    }

    // Three players pass the device on the course's last hole, each holing out in two; their totals from the earlier holes decide.
    [Theory]
    [InlineData(3, 3, 1, "Player 3 wins!", 2)]
    [InlineData(2, 3, 2, "It's a tie!", 0)]
    public void PassAndPlayPassesTheDeviceThenNamesTheWinnerOrATie(int first, int second, int third, string result, int winner)
    {
        int[] earlier = { first, second, third };
        GameScene._inChampionshipMode = true; // as the menu left it
        HoleScene hole = Load(s =>
        {
            GameScene.InPassAndPlay = true;
            GameScene.NumPlayers = 3;
            for (int i = 0; i < 3; i++)
            {
                // Each player's earlier total is written to both TotalScore and the first
                // championship score, so the final board adds this hole's two strokes on top.
                GameScene.Players[i].TotalScore = GameScene.Players[i].ChampionshipScores[0] = earlier[i];
            }
        }, "Meadow_3");
        InGameView view = hole.View;
        // The first two players each hole out and pass the device. The third player finishes the
        // round.
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal("Player " + (i + 1), view.PlayerTurnText.text);
            HoleOut(hole, 3f);
            Assert.True(Shown(view.FinishMPGroup) && !Shown(view.PlayerTurnText) && !Shown(view.WinPlayerTurnText));
            Assert.Equal("Pass the device to Player " + (i + 2), view.PassDeviceText.text);
            Press(view.MPNextButton);
            // After Next, the turn label returns, the win content hides, the score is reset to 0
            // and the ball is back at the tee's x position.
            Assert.True(Shown(view.PlayerTurnText) && !Shown(view.WinUIContent) && view.ScoreText.text == "0" && hole.Ball.transform.position.x == hole.TeePosition.x);
        }
        Assert.Equal("Player 3", view.PlayerTurnText.text);
        HoleOut(hole, 3f);

        // Totals 5, 5, 3 name Player 3. Totals 4, 5, 4 tie, and then board 0 carries the winner
        // colour.
        Assert.Equal(new object[] { result, false }, new object[] { Shown(view.WinPlayerTurnText) ? view.WinPlayerTurnText.text : null, Shown(view.PassDeviceGroup) });
        ParBoard[] boards = view.WinMultiplayerScoresHolder.GetComponentsInChildren<ParBoard>();
        Assert.Equal(new[] { first + 2 + "", second + 2 + "", third + 2 + "" }, Array.ConvertAll(boards, b => b.TotalText.text));
        Assert.Equal(view.WinnerColor, boards[winner].Background.color);
        Assert.Empty(Engine.Errors);
    }

    // The menu's part: the match against Bob on course 0 (Meadow of its first hole only), played from its first hole.
    MatchData PlayMatch(HoleScene s)
    {
        s.Course.Holes = new[] { s.Hole };
        // When the service already holds a match, that match is reused, so the opponent's later
        // load joins the same one. Otherwise a new match is created against player-2.
        MatchData data = MatchData.Load(_service.Matches.Count > 0 ? _service.Matches[0] : _service.CreateMatch(new UM_TBM_Participant("player-2", "Bob")));
        data.Course = 0;
        Multiplayer.PlayMatch(data);
        return data;
    }

    [Fact]
    public void OnlineTurnGoesToTheOpponentWhoWatchesItOrSkipsItThenPlays()
    {
        MatchData match = null;
        HoleScene hole = Load(s => match = PlayMatch(s));
        InGameView view = hole.View;
        Assert.Equal("You", view.PlayerTurnText.text);
        // The pond shot counts two, and the two-stroke hole-out after it brings the local player's
        // score to 4.
        Shoot(hole, new Vector3(0f, -70f, 0f));
        HoleOut(hole, 3f); // Ann: 4
        // After the turn is sent, the turn belongs to player-2, and the score of 4 is stored in
        // the local player's first turn.
        Assert.Equal(new object[] { false, "player-2", 4 }, new object[] { match.IsLocalPlayerTurn, match.Match.CurrentParticipant.Playerid, match.PlayerData[0].Turns[0].Score });
        Assert.True(Shown(view.PassDeviceGroup) && !Shown(view.WinPlayerTurnText));
        Assert.Equal("Turn sent to your opponent", view.PassDeviceText.text);
        Press(view.MPNextButton);
        Assert.Equal("CourseSelector", SceneManager.RequestedScene);

        SignIn("player-2", "Bob");
        hole = Load(s => // as the menu opens Bob's turn: Ann's hole replayed first
        {
            // The current player becomes the opponent's index, and WatchingReplay makes the scene
            // replay the first player's hole before play.
            GameScene.CurrentPlayerIdx = PlayMatch(s).OpponentPlayerIdx;
            GameScene.WatchingReplay = true;
        });
        view = hole.View;
        Engine.Run(1f);
        Assert.True(hole.Camera.ReplayActive && Shown(view.ReplayControls));
        Assert.Equal("Ann", view.PlayerTurnText.text);

        // Skipping jumps straight to that hole's result, showing the first player's 4 without the
        // pass-device group.
        Press(hole.SkipReplay, 3f);
        Assert.True(Shown(view.WinUIContent) && !Shown(view.ReplayControls) && !Shown(view.PassDeviceGroup));
        Assert.Equal("4", view.ScoreText.text);
        Press(view.MPNextButton);
        Assert.False(GameScene.WatchingReplay || Shown(view.PlayerTurnText) || Shown(view.WinUIContent));
        // Next ends the replay: the current player becomes index 1 with a score of 0, and the
        // opponent's two strokes beat 4.
        Assert.Equal(new object[] { 1, "0" }, new object[] { GameScene.CurrentPlayerIdx, view.ScoreText.text });
        HoleOut(hole, 3f); // Bob: 2

        Assert.Equal("Bob wins!", view.WinPlayerTurnText.text);
        Assert.Empty(Engine.Errors);
    }

    // The pause button, the gamepad's menu button and Escape (Android's back) each open and close the pause options.
    [Fact]
    public void PauseOpensTheOptionsAndStopsTimeUntilClosedOrTheHoleReset()
    {
        HoleScene hole = Load(null);
        InGameView view = hole.View;
        Shoot(hole, new Vector3(0f, -70f, 0f));
        // All four conditions are checked together, so open requires every one of them, while
        // closed only requires at least one of them to fail.
        Action<bool> isOpen = open =>
        {
            Assert.Equal(open, Shown(view.PauseOptions) && Shown(view.HoleName) && Shown(view.SecretsGroup) && TimeHelper.Paused);
            Assert.Equal(open ? view.PauseOptionsOpenY : view.PauseOptionsClosedY, view.PauseOptions.anchoredPosition.y);
            Assert.Equal(open ? 0f : 1f, Time.timeScale);
        };
        Press(view.PauseButton);
        isOpen(true);
        // The hole clock must not move while paused and must advance again once closed.
        float holeTime = GameScene.CurrentHoleTime;
        Engine.Run(1f);
        Assert.Equal(holeTime, GameScene.CurrentHoleTime);
        PressKey(Escape);
        isOpen(false);
        Assert.True(GameScene.CurrentHoleTime > holeTime);
        PressKey(down => Input.SetButton("PadMenu", down));
        isOpen(true);
        // A mulligan is offered only in a match.
        Assert.False(Shown(view.MulliganButton));
        Press(view.RestartButton);
        isOpen(false);
        // Restart closes the options, resets the score to 0 and puts the ball back on the tee's x
        // position.
        Assert.Equal(new object[] { "0", hole.TeePosition.x }, new object[] { view.ScoreText.text, hole.Ball.transform.position.x });

        HoleOut(hole, 3f);
        // On the win screen Escape does not open the pause options, and time stays stopped at 0.
        PressKey(Escape); // on the win screen
        Assert.False(Shown(view.PauseOptions));
        PressKey(Escape);
        Assert.Equal(0f, Time.timeScale);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void MatchPauseMenuOffersOneMulliganAndRetiringAfterAConfirm()
    {
        MatchData match = null;
        HoleScene hole = Load(s => match = PlayMatch(s));
        InGameView view = hole.View;
        GameUI ui = hole.UI;
        Press(view.PauseButton);
        Press(hole.Quit);
        // In a match, Quit asks for confirmation, and No dismisses the popup.
        Assert.Equal("Quit this match?", ui.PopupText.text);
        Press(ui.PopupNoButton);
        Press(view.PauseButton);

        Shoot(hole, new Vector3(0f, -100f, 0f));
        Press(view.PauseButton);
        Press(view.MulliganButton);
        // After the mulligan the score reads 1, the ball is back at the tee's x position, and time
        // runs again.
        Assert.Equal(new object[] { "1", hole.TeePosition.x, 1f }, new object[] { view.ScoreText.text, hole.Ball.transform.position.x, Time.timeScale });
        Press(view.PauseButton);
        // The mulligan is gone for the rest of the hole, so only one is offered.
        Assert.False(Shown(view.MulliganButton));

        Press(hole.Quit);
        Assert.Equal(new[] { "Retire from this match?", "Yes", "No" }, new[] { ui.PopupText.text, ui.PopupYesText.text, ui.PopupNoText.text });
        Press(ui.PopupYesButton);
        // Confirming ends the match with the local participant marked Disconnected, passes the
        // turn to player-2, and removes the match from the service.
        Assert.Equal(new object[] { UM_TBM_MatchStatus.Ended, UM_TBM_Outcome.Disconnected, "player-2", 0 },
            new object[] { match.Match.Status, match.Match.Participants[0].Outcome, match.Match.CurrentParticipant.Playerid, _service.Matches.Count });
        Assert.Equal("CourseSelector", SceneManager.RequestedScene);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void SecretCupFindsItsHoleAndTheCheatCupUnlocksAll()
    {
        HoleScene hole = Load(s =>
        {
            // The secret hole exists only in memory. Its name and scene share the key that the
            // found flag and the next request use.
            s.Cup.SecretHole = ScriptableObject.CreateInstance<HoleData>();
            s.Cup.SecretHole.name = s.Cup.SecretHole.Scene = "Meadow_Secret";
            s.Cup.SecretHole.IsSecret = true;
            s.Course.Holes = new[] { s.Hole, s.Cup.SecretHole };
        });
        InGameView view = hole.View;
        HoleOut(hole, 3f);
        Assert.True(Shown(view.SecretFoundUI) && !Shown(view.StarsGroup) && !Shown(view.WinUI) && !Shown(view.ScoreHeaderText));
        // Finding the secret sets its flag to 1 but records no best score for the hole played.
        Assert.Equal(new[] { 1, 0 }, new[] { PlayerPrefs.GetInt("Meadow_Secret_Found"), hole.Hole.BestScore });
        Press(view.SecretNextButton);
        Assert.Equal("Meadow_Secret", SceneManager.RequestedScene);

        // The second load reuses Meadow_1 with a cup flagged to unlock every hole.
        hole = Load(s => s.Cup.UnlocksAllHolesCheat = true);
        view = hole.View;
        HoleOut(hole, 3f);
        Assert.True(Shown(view.CheatUnlockedUI) && !Shown(view.StarsGroup) && !Shown(view.WinUI) && hole.Data.HasUnlockedAllByCheat);
        Press(view.CheatUnlockedNextButton);
        Assert.Equal("CourseSelector", SceneManager.RequestedScene);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OutOfBoundsBannerShowsASecondThenFades()
    {
        HoleScene hole = HoleScene.Load(h => h.WithOutOfBounds = true); // the row at z 0..1
        CanvasGroup banner = hole.View.OOBGroup;
        Assert.False(Shown(banner));
        hole.Ball.Launch(new Vector3(0f, 2f, -3.5f), 0.5f, false, false, false);
        // The banner must appear within five seconds of the launch, at full alpha and with its
        // sound.
        Assert.True(Project.RunUntil(() => Shown(banner), 5f));
        Assert.True(banner.alpha == 1f && MasterAudio.PlayedSounds.Contains("UI_BallOOB"));
        // At 1.2 seconds it is part faded, and by 1.7 seconds it is hidden.
        Engine.Run(1.2f);
        Assert.InRange(banner.alpha, 0.1f, 0.9f);
        Engine.Run(0.5f);
        Assert.False(Shown(banner));
        Assert.Empty(Engine.Errors);
    }

    // Halloween's hunt is the active one (the default); two of its ten pumpkins were found before. One sits on the way to the green.
    [Fact]
    public void SecretObjectPickedUpBumpsTheCountShownForAWhile()
    {
        PlayerPrefs.SetInt("SecretsFound_Halloween2017", 2);
        SecretObjectController hunt = null;
        HoleScene hole = Load(s =>
        {
            // The hunt controller and one trigger box are built in the scene before the view reads
            // them, so the counter starts at the stored 2 of 10.
            hunt = new GameObject("Halloween", typeof(SecretObjectController)).GetComponent<SecretObjectController>();
            hunt.NumNeededToFind = 10;
            hunt.InGameIcon = new Sprite { name = "Pumpkin" };
            GameObject pumpkin = new GameObject("Pumpkin_1", typeof(SecretObject));
            pumpkin.transform.position = new Vector3(3f, 2f, 2.5f);
            BoxCollider box = pumpkin.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(0.5f, 4f, 2f);
        });
        InGameView view = hole.View;
        Assert.Equal(new object[] { "2/10", hunt.InGameIcon, false }, new object[] { view.SecretsFoundText.text, view.SecretImage.sprite, Shown(view.SecretsGroup) });

        Player.Shoot(hole, new Vector3(0f, -100f, 0f));
        // The group shows first with the old count, and the count rises about half a second later.
        Assert.True(Project.RunUntil(() => Shown(view.SecretsGroup), 3f));
        Assert.Equal("2/10", view.SecretsFoundText.text);
        Engine.Run(0.6f);
        Assert.Equal("3/10", view.SecretsFoundText.text);
        // Two more seconds later the group hides again.
        Engine.Run(2f);
        Assert.False(Shown(view.SecretsGroup));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WatchingAVideoTakesAStrokeOffOnlyWhenTheAdRewards()
    {
        HoleScene hole = Load(null);
        InGameView view = hole.View;
        Shoot(hole, new Vector3(0f, -70f, 0f));
        Press(hole.VideoOffer);
        // Without a reward the score stays at 2: the pond shot plus its penalty.
        Press(hole.WatchVideo); // the ad service answers that no video was watched
        Assert.Equal("2", view.ScoreText.text);
        // The ad service's test hook makes the next video reward, so the following press removes
        // one stroke.
        CytarenSdk.TestRewardNextVideo();
        Press(hole.WatchVideo);
        Assert.Equal(new object[] { "1", 1 }, new object[] { view.ScoreText.text, GameScene.CurrentScore });

        HoleOut(hole, 3f);
        // The remaining score of 1 plus the two-stroke hole-out gives 3, which is Par on Meadow_1.
        Assert.Equal("Par", view.ScoreHeaderText.text); // two in the pond, one off, two more
        Press(hole.VideoOffer);
        // After the hole is won, the offer no longer opens the watch-video screen.
        Assert.False(Shown(view.WatchvideoUI));
        Assert.Empty(Engine.Errors);
    }
}
