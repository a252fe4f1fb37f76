using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

// The course map as the player uses it: buttons pressed through their onClick, taps on the map, the gamepad through Input.
// Meadow (pars 3 3 4) is open, Forest (pars 3 4, secret 2) needs 6 stars, a third course is hidden.
public class MapSelectorViewTests : GameTest
{
    readonly UM_TurnBasedMultiplayerManager _service = UM_TurnBasedMultiplayerManager.Instance;

    /// <summary>
    /// Every test starts from a cleared match service, Ann signed in, game services disconnected
    /// and touch input, because the singletons keep their state between tests.
    /// </summary>
    public MapSelectorViewTests()
    {
        _service.Clear();
        _service.LocalPlayerId = "player-1";
        _service.LocalPlayerName = "Ann";
        UM_GameServiceManager.Instance.Disconnect();
        InputHelper.IsUsingGamepad = false;
        SceneManager.LoadScene("");
    }

    // A returning player: Meadow's holes made with these strokes over par, its best round and time; then the map.
    static MenuScene Map(int overPar = -1, int bestScore = 9, float bestTime = 150.5f)
    {
        MenuScene menu = MenuScene.Load();
        CourseData meadow = menu.Data.Courses[0];
        foreach (HoleData hole in meadow.Holes)
        {
            hole.BestScore = hole.Par + overPar;
        }
        meadow.BestScore = bestScore;
        meadow.BestTime = bestTime;
        PlayerData.Save();
        menu = MenuScene.Load();
        // One second of play lets the map finish its first updates before a test acts on it.
        Engine.Run(1f);
        return menu;
    }

    /// <summary>
    /// The button is held for exactly one frame, then released, so the map sees one tap and not a
    /// drag. The run afterwards lets any panel it opens finish appearing.
    /// </summary>
    static void Tap()
    {
        Input.SetMouseButton(0, true);
        Engine.Step(Project.FrameTime);
        Input.SetMouseButton(0, false);
        Engine.Run(1f);
    }

    static void Pad(string button)
    {
        Input.SetButton(button, true);
        Engine.Step(Project.FrameTime);
        Input.SetButton(button, false);
        Engine.Run(1f);
    }

    /// <summary>
    /// The stick is held for one frame and returned to rest for one frame, so each call moves the
    /// selection by at most one step. There is no longer run afterwards, so calls can follow one
    /// another.
    /// </summary>
    static void Stick(float vertical)
    {
        Input.SetAxis("Vertical", vertical);
        Engine.Step(Project.FrameTime);
        Input.SetAxis("Vertical", 0f);
        Engine.Step(Project.FrameTime);
    }

    static void Press(Component button)
    {
        MenuScene.Press(button.GetComponent<Button>());
        Engine.Run(1f);
    }

    static string[] Texts(params Text[] texts)
    {
        return texts.Select(t => t.text).ToArray();
    }

    // A turn as the game plays it: the match on a course, the holes' scores, end of turn.
    static void PlayTurn(UM_TBM_Match match, int course, params int[] scores)
    {
        MatchData data = MatchData.Load(match);
        data.Course = course;
        Multiplayer.PlayMatch(data);
        scores.CopyTo(GameScene.Players[GameScene.CurrentPlayerIdx].ChampionshipScores, 0);
        data.EndTurn();
    }

    [Fact]
    public void LabelsForTheVisibleCoursesAndHolesFollowTheCamera()
    {
        MenuScene menu = Map();
        CourseUI3D[] labels = Object.FindObjectsOfType<CourseUI3D>();
        // Forest's label position is read before the camera moves, so the shift can be measured
        // afterwards.
        float forestX = labels[1].RectTransform.anchoredPosition.x;
        Press(menu.View.DotMenu.Dots[1]);

        Assert.Equal(new[] { "Meadow", "9/9", "Forest", "0/6" }, Texts(labels[0].NameText, labels[0].LocationText, labels[1].NameText, labels[1].LocationText));
        // The hidden third course leaves its dot null, so only two of them count.
        Assert.Equal(2, menu.View.DotMenu.Dots.Count(d => d != null));
        Assert.Equal("Forest", MenuCamera.Instance.CurrentSelector.name);
        Assert.InRange(labels[1].RectTransform.anchoredPosition.x, forestX - 900f, forestX - 700f); // the camera moved on to Forest

        // Forest is loaded as a hole map. Nothing has been played there, so each hole shows 0 of
        // its 3 stars.
        menu = MenuScene.Load(m => m.HoleMapOf = m.Data.Courses[1]);
        HoleUI3D[] holes = Object.FindObjectsOfType<HoleUI3D>();
        Assert.Equal(new[] { "Par 3", "0/3", "Par 4", "0/3" }, Texts(holes[0].ParText, holes[0].StarsText, holes[1].ParText, holes[1].StarsText));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void CoursePanelShowsTheBestsOrTheStarsStillNeeded()
    {
        // Each hole is one over par: 4 4 5 against pars 3 3 4, which is 10 for the course. A best
        // time of 200 s shows as 3:20. That beats silver at 4:30 but not gold at 3:00, so it earns
        // 2 timed stars. Together with 3 free-play stars that makes 5, one short of Forest's 6.
        MenuScene menu = Map(1, 0, 200f); // 3 free-play stars and 2 timed ones
        MapSelectorView view = menu.View;
        // The camera starts on Meadow, so a tap opens Meadow's panel.
        Tap();
        string[] panel = Texts(view.ChampionshipParText, view.CourseInfoNumHolesText, view.FreePlayStarsText, view.ChampionshipScoreText,
            view.ChampionshipStarsText, view.BestTimeText, view.TargetTimeGoldText, view.TargetTimeSilverText, view.TargetTimeBronzeText, view.TimedModeStarsText);
        Press(view.CancelCourseInfoButton);
        // Whether the panel closed is captured here, before the later presses change the same
        // objects.
        bool closed = !view.CourseCanvasGroup.gameObject.activeSelf && view.OptionsButton.gameObject.activeSelf;
        Press(view.DotMenu.Dots[1]);
        // The tap on locked Forest is released without running on, so the prompt is checked before
        // its timer hides it.
        Input.SetMouseButton(0, true);
        Engine.Step(Project.FrameTime);
        Input.SetMouseButton(0, false);

        Assert.Equal(new[] { "10", "3", "3/9", "Best: 0", "0/3", "Best time 3:20", "3:00", "4:30", "6:00", "2/3" }, panel);
        Assert.True(closed);
        Assert.Equal("1 more stars needed", view.CourseLockedText.text);
        Assert.True(view.CourseLockedPrompt.gameObject.activeSelf);
        Assert.False(view.CourseCanvasGroup.gameObject.activeSelf);
        // The locked prompt hides itself within two seconds.
        Engine.Run(2f);
        Assert.False(view.CourseLockedPrompt.gameObject.activeSelf);
    }

    [Theory]
    [InlineData("free", "Meadow", false, false)]
    [InlineData("championship", "Meadow_1", true, false)]
    [InlineData("timed", "Meadow_1", false, true)]
    public void PlayButtonsSetTheModeAndLoadTheCourse(string mode, string scene, bool championship, bool timed)
    {
        MapSelectorView view = Map().View;
        Tap();
        // Free play loads the course scene itself. Championship and timed mode load the first
        // hole, "Meadow_1".
        Press(mode == "free" ? view.FreePlayButton : mode == "championship" ? view.ChampionshipButton : view.TimedModeButton);

        Assert.Equal(scene, SceneManager.RequestedScene);
        Assert.Equal(new[] { championship, timed, false }, new[] { GameScene.Instance.InChampionshipMode, GameScene.Instance.InTimedMode, GameScene.InMultiplayerGame });
    }

    [Fact]
    public void OptionsCycleQualityToggleAudioAndChangeTheLanguage()
    {
        MapSelectorView view = Map().View;
        Press(view.OptionsButton);
        Assert.True(view.SubOptions.gameObject.activeSelf);
        // The options panel hides the course labels by fading their parent to zero.
        Assert.Equal(0f, view.CourseUIParent.alpha);

        Press(view.QualityButton);
        Assert.Equal(new object[] { QualitySettingData.Setting.Low, "Low", view.LowQualityIconSource },
            new object[] { GameData.QualityType, view.QualityText.text, view.QualityButton.sprite });
        Press(view.AudioButton);
        Assert.Equal(new object[] { false, 0f, view.AudioOffIconSource }, new object[] { GameData.AudioOn, AudioListener.volume, view.AudioButton.sprite });
        Press(view.LanguageButton);
        // The icon's parent is the button. Choosing French swaps the icons, so that slot then
        // offers English.
        Press(view.OtherLanguageButtonIcons[0].transform.parent);
        Assert.Equal(new[] { "fr", "fr", "en" }, new[] { GameData.Language, view.LanguageButton.sprite.name, view.OtherLanguageButtonIcons[0].sprite.name });
        Press(view.OptionsButton);

        Assert.False(view.SubOptions.gameObject.activeSelf);
        // Closing the options shows the labels again, now translated.
        Assert.Equal(new[] { "Basse", "Tout débloquer", "Prairie", "Forêt" },
            new[] { view.QualityText.text, view.CheatUnlockText.text }.Concat(Object.FindObjectsOfType<CourseUI3D>().Select(l => l.NameText.text)));
        Assert.Equal(1f, view.CourseUIParent.alpha);
    }

    [Fact]
    public void InfoAndStatsPagesAndTheResetOfStatsAndProgress()
    {
        MenuScene menu = Map();
        MapSelectorView view = menu.View;
        GameData.StatsData stats = menu.Data.Stats;
        stats.NumShots = 40;
        stats.NumPowerShots = 8;
        stats.NumPerfectShots = 3;
        stats.NumPutts = 12;
        stats.HolesWon = 10;
        stats.TotalScoreDiff = 20;
        // Perfect shots are 3 of 8 power shots, 37.5%. Putts per hole and average score divide by
        // the 10 holes: 12 / 10 = 1.2 and 20 / 10 = +2. The time is 86400 + 3600 + 60 + 1 s, shown
        // as 25h 1m 1s, so hours are not rolled into days.
        stats.TimePlayed = 90061f; // a day, an hour, a minute and a second
        Press(view.OptionsButton);
        Press(menu.InfoButton);
        Assert.Equal("A mini golf game. Thanks for playing!", view.CreditsText.text);
        // While the info page is open, no course labels exist.
        Assert.Empty(Object.FindObjectsOfType<CourseUI3D>());

        Press(view.StatsButton);
        Assert.Equal(new[] { "Shots: 40", "Power shots: 8", "Perfect power shots: 37.5%", "Putts per hole: 1.2", "Average score: +2", "Time played: 25h 1m 1s" },
            view.StatsGrid.GetComponentsInChildren<StatsEntryUI>().Select(e => e.LabelText.text + ": " + e.ValueText.text));
        Press(view.ResetStatsButton);
        Assert.Equal(new[] { "Erase all progress and stats?", "Yes", "Cancel" }, Texts(menu.UI.PopupText, menu.UI.PopupYesText, menu.UI.PopupNoText));
        Press(menu.UI.PopupYesButton);

        Assert.Equal("0", view.StatsGrid.GetComponentsInChildren<StatsEntryUI>()[0].ValueText.text);
        Assert.Equal(new object[] { "0", 0, 0 }, new object[] { view.StarsText.text, menu.Data.Courses[0].Holes[0].BestScore, PlayerPrefs.GetInt("Meadow_1_Best") });
        // One back press leaves the stats page and the second one leaves the info panel.
        Press(view.InfoBackButton);
        Press(view.InfoBackButton);
        Assert.False(view.InfoPanel.activeSelf);
        // With progress erased, Meadow shows no stars and Forest is locked again.
        Assert.Equal(new[] { "0/9", "6 stars to unlock" }, Object.FindObjectsOfType<CourseUI3D>().Select(l => l.LocationText.text));
    }

    [Fact]
    public void GameServicesSignInShowLeaderboardsAndAchievementsAndSignOut()
    {
        MenuScene menu = Map();
        MapSelectorView view = menu.View;
        UM_GameServiceManager service = UM_GameServiceManager.Instance;
        Press(view.OptionsButton);
        // The constructor disconnected the services, so the sub-buttons start hidden.
        Assert.False(view.LeaderboardSubButton1.gameObject.activeSelf);

        // The first press signs in and shows the connected icon. The press at the end, with the
        // services connected, signs out.
        Press(view.LeaderboardButton);
        Assert.Same(view.GooglePlayConnectedIconSource, view.LeaderboardButtonImage.sprite);
        Press(view.LeaderboardSubButton1);
        Assert.Equal("leaderboards", service.LastShownUI);
        Press(view.LeaderboardSubButton2);
        Assert.Equal("achievements", service.LastShownUI);
        SocialConfig.UnlockAchievement("ACH_Championship_Meadow");
        Press(menu.InfoButton);
        Press(view.ResetAchievementsButton);
        Assert.Empty(service.Achievements);
        Press(view.InfoBackButton);
        Press(view.LeaderboardButton);

        Assert.False(service.IsConnected);
        Assert.Same(view.GooglePlayDisconnectIconSource, view.LeaderboardButtonImage.sprite);
        Assert.False(view.LeaderboardSubButton1.gameObject.activeSelf);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public void PassAndPlayForOneToFourPlayersPlaysTheChampionship(int players)
    {
        MenuScene menu = Map();
        MapSelectorView view = menu.View;
        // The multiplayer screen blurs the map and hides the course labels.
        Press(view.MPButton);
        Assert.Equal(new object[] { true, 2f, 0f }, new object[] { view.MPScreen.activeSelf, Object.FindObjectOfType<BlurOptimized>().blurSize, view.CourseUIParent.alpha });
        Press(view.PlayOfflineButton);
        Press(menu.PlayerButtons[players - 1]);
        Assert.Equal(new object[] { false, true, 1f, "Pass and play" }, new object[] { view.MPScreen.activeSelf, view.MPChooseCourse.activeSelf, view.CourseUIParent.alpha, view.MPGameTypeText.text });
        Tap();
        // Pass and play offers only the championship, so the free-play and timed groups stay
        // hidden.
        Assert.False(view.FreePlayGroup.activeSelf || view.TimedModeGroup.activeSelf);
        Press(view.ChampionshipButton);

        Assert.Equal("Meadow_1", SceneManager.RequestedScene);
        Assert.Equal(new object[] { players, true, false, true }, new object[] { GameScene.NumPlayers, GameScene.InPassAndPlay, GameScene.InOnlineGame, GameScene.Instance.InChampionshipMode });
    }

    [Fact]
    public void OnlineMatchesListedWithTheirInfoPlayedQuitAndANewOneStarted()
    {
        Map();
        _service.LocalPlayerId = "player-2";
        _service.LocalPlayerName = "Bob";
        UM_TBM_Match withBob = _service.CreateMatch(new UM_TBM_Participant("player-1", "Ann"));
        // Bob's match with Ann ends his turn, so it lists as Ann's turn.
        PlayTurn(withBob, 0, 4); // Bob played Meadow's hole 1
        _service.LocalPlayerId = "player-1";
        _service.LocalPlayerName = "Ann";
        UM_TBM_Match unreadable = _service.CreateMatch(new UM_TBM_Participant("player-4", "Dan"));
        // The unreadable record gives no row, so the list holds only Bob's and Cid's matches.
        unreadable.TakeTrun(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, unreadable.LocalParticipant); // a record the game can't read
        UM_TBM_Match withCid = _service.CreateMatch(new UM_TBM_Participant("player-3", "Cid"));
        PlayTurn(withCid, 1, 3); // Ann played Forest's hole 1
        MenuScene menu = MenuScene.Load();
        MapSelectorView view = menu.View;
        // Until the game services connect, online play stays disabled.
        Assert.True(view.AwaitingConnectionText.gameObject.activeSelf);
        Assert.False(view.PlayOnlineButton.interactable);
        UM_GameServiceManager.Instance.Connect();
        Press(view.MPButton);

        MPGameButton[] rows = view.MPGamesHolder.GetComponentsInChildren<MPGameButton>();
        Assert.Equal(new[] { "Bob", "Your turn", "Cid", "Their turn" }, Texts(rows[0].NameText, rows[0].StatusText, rows[1].NameText, rows[1].StatusText));
        Press(rows[0].Button);
        // Holes the local player has not played show "-".
        Assert.Equal(new[] { "Meadow", "You", "-", "Bob", "4" }, Texts(view.MPMatchNameText, view.YourMPGameParBoard.PlayerNameText,
            view.YourMPGameParBoard.ScoreTexts[0], view.TheirMPGameParBoard.PlayerNameText, view.TheirMPGameParBoard.ScoreTexts[0]));
        Press(rows[1].Button);
        // Forest has two holes, so the third par slot is blank.
        Assert.Equal(new[] { "Forest", "3", "4", "", "3" }, Texts(view.MPMatchNameText, view.YourMPGameParBoard.ParTexts[0],
            view.YourMPGameParBoard.ParTexts[1], view.YourMPGameParBoard.ParTexts[2], view.YourMPGameParBoard.ScoreTexts[0]));
        Assert.True(view.WaitForMatchButton.gameObject.activeSelf && !view.PlayMatchButton.gameObject.activeSelf);
        Press(view.QuitMatchButton);
        Assert.Equal("Quit this match?", menu.UI.PopupText.text);
        Press(menu.UI.PopupYesButton);
        Assert.Equal(UM_TBM_MatchStatus.Ended, withCid.Status);
        rows = view.MPGamesHolder.GetComponentsInChildren<MPGameButton>();
        Assert.Single(rows);

        Press(rows[0].Button);
        Press(view.PlayMatchButton);
        // The replay of the opponent's turn comes before the local player's turn.
        Assert.Equal(new object[] { "Meadow_1", true, 0 }, new object[] { SceneManager.RequestedScene, GameScene.WatchingReplay, GameScene.CurrentPlayerIdx }); // Bob's hole first

        // The scene is reset, so the next menu starts as it would on launch.
        SceneManager.LoadScene("");
        Multiplayer.MatchIdToAutoPlay = withBob.Id; // from a turn notification: the list plays it once loaded
        Press(MenuScene.Load().View.MPButton);
        Assert.Equal(new object[] { "Meadow_1", withBob }, new object[] { SceneManager.RequestedScene, Multiplayer.CurrentMatch.Match });

        view = MenuScene.Load().View;
        Press(view.MPButton);
        Press(view.PlayOnlineButton);
        Assert.Equal(new object[] { true, "Online match" }, new object[] { view.MPChooseCourse.activeSelf, view.MPGameTypeText.text });
        Tap();
        Press(view.ChampionshipButton);
        // A new online match starts on Meadow and waits for an opponent.
        Assert.Equal(new object[] { "Meadow_1", 0, UM_TBM_MatchStatus.Matching }, new object[] { SceneManager.RequestedScene, Multiplayer.CurrentMatch.Course, Multiplayer.CurrentMatch.Match.Status });
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void PlayOnlineJoiningAWaitingMatchPlaysItsOpponentsTurnFirst()
    {
        Map();
        _service.LocalPlayerId = "player-2";
        PlayTurn(_service.CreateMatch(), 0, 4); // Bob's match waits for an opponent
        _service.LocalPlayerId = "player-1";
        MapSelectorView view = MenuScene.Load().View;
        UM_GameServiceManager.Instance.Connect();
        Press(view.MPButton);
        Press(view.PlayOnlineButton);

        // Play online joins the waiting match rather than making a new one, and starts with the
        // replay of Bob's turn.
        Assert.Equal(new object[] { "Meadow_1", true, true }, new object[] { SceneManager.RequestedScene, GameScene.InOnlineGame, GameScene.WatchingReplay });
    }

    [Fact]
    public void HuntButtonsSwitchTheActiveHuntAndShowTheCounts()
    {
        PlayerPrefs.SetInt("SecretsFound_Halloween2017", 2);
        PlayerPrefs.SetInt("SecretsFound_Winter2017", 4);
        MenuScene menu = Map();
        MapSelectorView view = menu.View;
        Press(view.OptionsButton);
        Press(menu.InfoButton);
        Press(view.GiftsButton);

        // The gifts button makes the winter hunt the active one, and each hunt counts out of 5.
        Assert.Equal(SecretObject.EType.Winter2017, SecretObjectController.ActiveSecretHunt);
        Assert.Equal(new[] { "2/5", "4/5" }, Texts(view.PumpkinCount, view.GiftsCount));
        Assert.Equal(new[] { true, false }, new[] { view.PumpkinHuntInactiveImage.gameObject.activeSelf, view.GiftHuntInactiveImage.gameObject.activeSelf });
        Press(view.PumpkinButton);
        Assert.Equal(SecretObject.EType.Halloween2017, SecretObjectController.ActiveSecretHunt);
        Assert.Equal(new[] { false, true }, new[] { view.PumpkinHuntInactiveImage.gameObject.activeSelf, view.GiftHuntInactiveImage.gameObject.activeSelf });
    }

    [Fact]
    public void CheatUnlockOpensEveryCourseAndRemoveLocksThemAgain()
    {
        MenuScene menu = Map(1, 0, 0f);
        Press(menu.View.OptionsButton);
        Press(menu.InfoButton);
        Press(menu.View.CheatUnlockButton);
        Assert.Equal("CheatUnlock", SceneManager.RequestedScene);
        menu.Data.HasUnlockedAllByCheat = true; // what the cheat scene does

        menu = MenuScene.Load();
        MapSelectorView view = menu.View;
        // Forest's panel offers timed mode only because of the cheat flag, since Meadow's stars
        // alone are short of 6.
        Press(view.DotMenu.Dots[1]);
        Tap();
        Assert.True(view.CourseCanvasGroup.gameObject.activeSelf && view.TimedModeButton.gameObject.activeInHierarchy);
        Press(view.CancelCourseInfoButton);
        Press(view.OptionsButton);
        Press(menu.InfoButton);
        Assert.Equal("Lock again", view.CheatUnlockText.text);
        Press(view.CheatUnlockButton);

        Assert.False(menu.Data.HasUnlockedAllByCheat);
        Assert.Equal("CourseSelector", SceneManager.RequestedScene);
    }

    [Fact]
    public void GamepadOpensTheCourseMovesDownItsButtonsAndPlays()
    {
        MapSelectorView view = Map().View;
        InputHelper.IsUsingGamepad = true;
        // Without championship stars on Forest, its championship button stays hidden. PadB closes
        // the panel again.
        Press(view.DotMenu.Dots[1]); // Forest: championship still locked
        Pad("PadA");
        Assert.False(view.ChampionshipButton.gameObject.activeSelf);
        Pad("PadB");
        Press(view.DotMenu.Dots[0]);
        Pad("PadA");

        // The buttons run free play, championship, timed from top to bottom. Two moves down reach
        // timed, and one move up returns to the championship that PadA plays.
        Assert.Same(view.FreePlayButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Stick(-1f);
        Stick(-1f);
        Assert.Same(view.TimedModeButton.gameObject, EventSystem.current.currentSelectedGameObject);
        Stick(1f);
        Pad("PadA");
        Assert.Equal("Meadow_1", SceneManager.RequestedScene);
        Assert.True(GameScene.Instance.InChampionshipMode);
    }
}
