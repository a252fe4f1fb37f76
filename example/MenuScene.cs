/*
 * Builds the course map, or with HoleMapOf set a single course's hole map, in code and steps one
 * frame. Load runs Project.Setup and takes Project.Data before the configure callback, so a caller
 * can replace Data or set HoleMapOf before Build reads them. Build makes the GameScene, a 4 by 4
 * terrain with a SceneSelection per course or hole, one SecretObjectController per hunt type, the
 * menu camera, the UI and the MapSelectorView. The view's buttons are reparented and wired before
 * it activates. CreateData builds a standalone GameData, and Press taps a button only when a
 * player could.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

// The course map as Unity's scene and asset files would hold it: the game scene and the game's data (Meadow, Forest with a
// secret hole, and a hidden course; one asset for every scene, Project.Data), the game UI (canvas, popup), the menu camera
// with its blur, a small terrain with a SceneSelection for each course (or, with HoleMapOf set, for each hole of that course),
// the two secret hunts, an EventSystem and the MapSelectorView with its fields given objects (SceneFill), its languages and
// its buttons placed and wired.
public class MenuScene
{
    public GameScene Scene;
    public GameData Data;
    public GameUI UI;
    public MenuCamera Camera;
    public MapSelectorView View;
    /// <summary>
    /// When set, Build lays out this course's holes rather than the courses and names the active
    /// scene after its Scene.
    /// </summary>
    public CourseData HoleMapOf;
    public Button InfoButton; // on the options panel
    public Button[] PlayerButtons; // pass and play: 1 to 4 players

    public static MenuScene Load(Action<MenuScene> configure = null)
    {
        Project.Setup();
        MenuScene menu = new MenuScene();
        menu.Data = Project.Data;
        if (configure != null)
        {
            // Runs after Data is taken from Project, so it can replace it.
            configure(menu);
        }
        menu.Build();
        Engine.Step(Project.FrameTime);
        return menu;
    }

    // The game's data: Meadow (three holes, open), Forest (two holes and a secret one, 6 stars) and a hidden course, the score
    // terms against par and the tutorials.
    public static GameData CreateData()
    {
        GameData data = ScriptableObject.CreateInstance<GameData>();
        data.BuildNumber = "1.0.0";
        data.CourseSelectorScene = "CourseSelector";
        data.CheatUnlockScene = "CheatUnlock";
        data.ScoreText = new GameData.ScoreTerms[5];
        string[] terms = { "Eagle", "Birdie", "Par", "Bogey", "DoubleBogey" };
        for (int i = 0; i < terms.Length; i++)
        {
            // DiffFromPar is i - 2, so the terms run from Eagle at -2 through Par at 0 to
            // DoubleBogey at +2.
            data.ScoreText[i] = new GameData.ScoreTerms { DiffFromPar = i - 2, Text = "LOC_Score_" + terms[i] };
        }
        data.Tutorials = new TutorialData[8];
        for (int i = 0; i < 8; i++)
        {
            TutorialData.TutorialType type = (TutorialData.TutorialType)i;
            // TextKey appends the enum value's name to "LOC_Tutorial_".
            data.Tutorials[i] = new TutorialData { Type = type, TextKey = "LOC_Tutorial_" + type };
        }
        // Meadow: position 0, no stars, pars 3, 3, 4. Forest: position 1, 6 stars, pars 3, 4, 2.
        // Hidden: position 2, one hole of par 3.
        data.Courses = new[] { Course("Meadow", 0, 0, 3, 3, 4), Course("Forest", 1, 6, 3, 4, 2), Course("Hidden", 2, 0, 3) };
        // Holes[2] is Forest's third hole, "Forest_3", the par-2 one.
        data.Courses[1].Holes[2].IsSecret = true;
        data.Courses[1].Holes[2].IsVisibleWhenHidden = false; // shown once found
        data.Courses[2].Hidden = true;
        return data;
    }

    private static CourseData Course(string name, int position, int starsRequired, params int[] pars)
    {
        CourseData course = ScriptableObject.CreateInstance<CourseData>();
        // The plain name feeds the scene and leaderboard IDs, while Name holds the localisation
        // key.
        course.name = name;
        course.Name = "LOC_Course_" + name;
        course.Scene = name;
        course.ScoresLeaderboardID = name + "_Scores";
        course.TimesLeaderboardID = name + "_Times";
        course.DefaultPosition = position;
        course.StarsRequired = starsRequired;
        // Target times scale with hole count: three holes give 180, 270 and 360 for gold, silver
        // and bronze, and one hole gives 60, 90 and 120.
        course.TargetTimeGold = 60f * pars.Length;
        course.TargetTimeSilver = 90f * pars.Length;
        course.TargetTimeBronze = 120f * pars.Length;
        course.Holes = new HoleData[pars.Length];
        for (int i = 0; i < pars.Length; i++)
        {
            course.Holes[i] = ScriptableObject.CreateInstance<HoleData>();
            // Names and scenes come from the course name and a 1-based number, e.g. "Meadow_1",
            // which matches HoleScene's default SceneName.
            course.Holes[i].name = course.Holes[i].Scene = name + "_" + (i + 1);
            course.Holes[i].Par = pars[i];
            // Visible by default; CreateData turns this off for the secret hole.
            course.Holes[i].IsVisibleWhenHidden = true;
        }
        return course;
    }

    private void Build()
    {
        // With CreateData's data this is "CourseSelector", or for a hole map the course's scene
        // name, such as "Meadow".
        SceneManager.ActiveScene = HoleMapOf != null ? HoleMapOf.Scene : Data.CourseSelectorScene;
        GameObject sceneObject = new GameObject("GameScene");
        // Activated only after GameData is set, so the GameScene starts with it.
        sceneObject.SetActive(false);
        Scene = sceneObject.AddComponent<GameScene>();
        Scene.GameData = Data;
        sceneObject.SetActive(true);

        TerrainConfig config = HoleScene.CreateConfig();
        // One terrain per course, or per hole of HoleMapOf, all sharing the single config made
        // above.
        for (int i = 0; i < (HoleMapOf != null ? HoleMapOf.Holes.Length : Data.Courses.Length); i++)
        {
            GameObject go = new GameObject(HoleMapOf != null ? HoleMapOf.Holes[i].name : Data.Courses[i].name);
            go.SetActive(false);
            // Entries are laid out along x, SceneSelection.X_OFFSET_PER_COURSE apart.
            go.transform.position = new Vector3(i * SceneSelection.X_OFFSET_PER_COURSE, 0f, 0f);
            Terrain terrain = go.AddComponent<Terrain>();
            terrain.TerrainConfig = config;
            terrain.TileWidth = terrain.TileHeight = 4;
            // Seeds start at 1, giving each terrain its own seed.
            terrain.SeedNumber = i + 1;
            SceneSelection selection = go.AddComponent<SceneSelection>();
            // Only one of Course and Hole is set, depending on HoleMapOf.
            selection.Course = HoleMapOf != null ? null : Data.Courses[i];
            selection.Hole = HoleMapOf != null ? HoleMapOf.Holes[i] : null;
            go.SetActive(true);
        }

        foreach (SecretObject.EType hunt in Enum.GetValues(typeof(SecretObject.EType)))
        {
            // One controller per SecretObject.EType value, named after it, each needing 5 finds.
            SecretObjectController controller = new GameObject(hunt + "Hunt").AddComponent<SecretObjectController>();
            controller.SecretType = hunt;
            controller.NumNeededToFind = 5;
        }

        GameObject cameraObject = new GameObject("MenuCamera");
        cameraObject.SetActive(false);
        cameraObject.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
        Camera = cameraObject.AddComponent<MenuCamera>();
        Camera.Camera = cameraObject.AddComponent<Camera>();
        // The blur starts at size 0.
        cameraObject.AddComponent<BlurOptimized>().blurSize = 0f;
        cameraObject.SetActive(true);

        new GameObject("EventSystem", typeof(EventSystem));
        UI = new GameObject("GameUI", typeof(GameUI)).GetComponent<GameUI>();
        SceneFill.Fill(UI);
        UI.PopupUI.SetActive(false);
        ((RectTransform)UI.Canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);

        GameObject screen = new GameObject("MapSelectorView", typeof(RectTransform));
        screen.SetActive(false);
        screen.transform.SetParent(UI.Canvas.transform, false);
        // The view is also registered as the GameUI's MapSelectorUI.
        View = UI.MapSelectorUI = screen.AddComponent<MapSelectorView>();
        // The fields whose objects the view finds through their parents, and the languages.
        View.PumpkinButton = SceneFill.Child<Button>(View, "PumpkinButton");
        View.PumpkinHuntInactiveImage = SceneFill.Child<Image>(View.PumpkinButton, "PumpkinHuntInactive");
        View.GiftsButton = SceneFill.Child<Button>(View, "GiftsButton");
        View.GiftHuntInactiveImage = SceneFill.Child<Image>(View.GiftsButton, "GiftHuntInactive");
        View.CreditsText = SceneFill.Child<Text>(SceneFill.Child<ScrollRect>(View, "CreditsScroll"), "CreditsText");
        View.LanguageSprites = new[] { Language("en"), Language("fr") };
        View.OtherLanguageButtonIcons = new[] { SceneFill.Child<Image>(SceneFill.Child<Button>(View, "OtherLanguage1"), "Icon") };
        View.DotMenu = SceneFill.Child<DotMenuUI>(View, "DotMenu", 5);
        // Fill runs after these explicit children and before WireButtons, which reparents and
        // wires fields that Build does not set itself.
        SceneFill.Fill(View);
        WireButtons();
        foreach (GameObject hidden in new[] { View.InfoPanel, View.StatsPageContents, View.MPGamesSpinner, View.HideTouchesButton.gameObject })
        {
            // HideTouchesButton is hidden, leaving ShowTouchesButton as the active one of the
            // pair.
            hidden.SetActive(false);
        }
        screen.SetActive(true);
    }

    // A tap (or the gamepad's confirm) on a button: only a shown, interactable one answers.
    public static void Press(Selectable button)
    {
        // activeInHierarchy means a button under a hidden parent such as InfoPanel fails as well.
        // The cast below throws for a Selectable that is not a Button.
        if (!button.gameObject.activeInHierarchy || !button.interactable)
        {
            throw new InvalidOperationException(button.name + " is not shown or not interactable");
        }
        ((Button)button).onClick.Invoke();
    }

    // Where the buttons sit and what their onClick calls, as the scene file holds them.
    private void WireButtons()
    {
        MapSelectorView v = View;
        // InfoButton and the four player buttons have no view fields, so they are created under
        // their parents and kept here.
        InfoButton = SceneFill.Child<Button>(v.SubOptions, "InfoButton");
        PlayerButtons = new Button[4];
        for (int i = 0; i < 4; i++)
        {
            PlayerButtons[i] = SceneFill.Child<Button>(v, "Players" + (i + 1));
        }
        // Parenting decides what Press accepts: StatsButton sits in InfoPageContents inside
        // InfoPanel, which Build hides, so it cannot be pressed while InfoPanel is hidden.
        Under(v.SubOptions, v.QualityButton, v.AudioButton, v.LanguageButton, v.LanguagePanel.transform, v.LeaderboardButton,
            v.LeaderboardSubButton1, v.LeaderboardSubButton2);
        // The first other-language button is the parent of its icon.
        Under(v.LanguagePanel, v.OtherLanguageButtonIcons[0].transform.parent);
        Under(v.CourseCanvasGroup, v.FreePlayGroup.transform, v.ChampionshipGroup.transform, v.ChampionshipButton, v.TimedModeGroup.transform,
            v.CancelCourseInfoButton);
        Under(v.FreePlayGroup, v.FreePlayButton);
        Under(v.TimedModeGroup, v.TimedModeButton);
        Under(v.InfoPanel, v.InfoPageContents.transform, v.StatsPageContents.transform, v.InfoBackButton, v.PumpkinButton, v.GiftsButton);
        Under(v.InfoPageContents, v.StatsButton, v.CheatUnlockButton, v.PrivacyButton, v.SupportButton, v.ShowTouchesButton,
            v.HideTouchesButton, v.ResetAchievementsButton, v.CreditsText.transform.parent);
        Under(v.StatsPageContents, v.ResetStatsButton, v.StatsGrid);
        Under(v.MPScreen, v.MPChooseModeGroup.transform, v.MPChooseNumPlayersGroup.transform, v.MPGamesListGroup.transform, v.MPGameInfoGroup.transform);
        Under(v.MPChooseModeGroup, v.PlayOfflineButton, v.PlayOnlineButtonGroup);
        Under(v.PlayOnlineButtonGroup, v.PlayOnlineButton);
        Under(v.MPChooseNumPlayersGroup, PlayerButtons);
        Under(v.MPGamesListGroup, v.MPGamesHolder, v.MPGamesSpinner.transform, v.RefreshMatchesButton, v.AwaitingConnectionText);
        Under(v.MPGameInfoGroup, v.MPGameInfoContentsGroup.transform, v.GetMatchInfoPrompt);
        Under(v.MPGameInfoContentsGroup, v.YourMPGameParBoard, v.TheirMPGameParBoard, v.MPMatchNameText, v.PlayMatchButton,
            v.WaitForMatchButton, v.QuitMatchButton);

        On(v.FreePlayButton, v.OnFreePlay);
        On(v.ChampionshipButton, v.OnChampionship);
        On(v.TimedModeButton, v.OnTimedMode);
        On(v.CancelCourseInfoButton, v.OnCancelMapUI);
        On(v.BackButton, v.OnBack);
        On(v.OptionsButton, v.OnToggleOptions);
        On(v.QualityButton, v.OnToggleQuality);
        On(v.AudioButton, v.OnToggleAudio);
        On(v.LanguageButton, v.OnToggleLanguage);
        // The handler goes on the Button of the icon's parent object.
        On(v.OtherLanguageButtonIcons[0].transform.parent, v.OnOtherLanguage1);
        On(v.LeaderboardButton, v.OnLeaderboardButton);
        On(v.LeaderboardSubButton1, v.OnLeaderboardSubButton1);
        On(v.LeaderboardSubButton2, v.OnLeaderboardSubButton2);
        On(InfoButton, v.OnShowInfo);
        On(v.InfoBackButton, v.OnCloseInfo);
        On(v.StatsButton, v.OnShowStats);
        On(v.ResetStatsButton, v.ResetStats);
        On(v.ResetAchievementsButton, v.ResetAchievements);
        On(v.CheatUnlockButton, v.CheatUnlockCourses);
        On(v.PrivacyButton, v.OnPrivacyPolicy);
        On(v.SupportButton, v.OnSupport);
        On(v.ShowTouchesButton, v.OnShowTouches);
        On(v.HideTouchesButton, v.OnHideTouches);
        On(v.PumpkinButton, v.OnActivatePumpkinHunt);
        On(v.GiftsButton, v.OnActivateWinterGiftHunt);
        On(v.MPButton, v.OnMultiplayerPressed);
        On(v.DismissMPButton, v.OnDismissMultiplayer);
        On(v.PlayOfflineButton, v.OnOfflinePlayPressed);
        On(v.PlayOnlineButton, v.OnOnlinePlayPressed);
        // PlayerButtons[i] chooses i + 1 players.
        On(PlayerButtons[0], v.On1PlayersChosen);
        On(PlayerButtons[1], v.On2PlayersChosen);
        On(PlayerButtons[2], v.On3PlayersChosen);
        On(PlayerButtons[3], v.On4PlayersChosen);
        On(v.RefreshMatchesButton, v.RefreshMatches);
        On(v.PlayMatchButton, v.OnPlayMatch);
        On(v.QuitMatchButton, v.OnQuitMatch);
        // The course panel's explicit gamepad navigation: free play, championship, timed mode from top to bottom.
        Nav(v.FreePlayButton, null, v.ChampionshipButton);
        Nav(v.ChampionshipButton, v.FreePlayButton, v.TimedModeButton);
        Nav(v.TimedModeButton, v.ChampionshipButton, null);
    }

    private static void Under(Component parent, params Component[] children)
    {
        foreach (Component child in children)
        {
            // worldPositionStays false keeps each child's local layout under its new parent.
            child.transform.SetParent(parent.transform, false);
        }
    }

    private static void Under(GameObject parent, params Component[] children)
    {
        // Forwards through the GameObject's transform, which is itself a Component.
        Under(parent.transform, children);
    }

    // A Button's onClick, or that of the Button on an icon's object.
    private static void On(Component button, Action call)
    {
        // Uses the object's Button if it has one and adds one otherwise; listeners add up, so
        // wiring a button twice calls its handler twice.
        Button b = button.GetComponent<Button>() ?? button.gameObject.AddComponent<Button>();
        b.onClick.AddListener(call);
    }

    private static void Nav(Selectable button, Selectable up, Selectable down)
    {
        // Replaces the whole navigation, so left and right stay unset and a null up or down leaves
        // no target that way.
        button.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = up, selectOnDown = down };
    }

    private static MapSelectorView.LanguageSprite Language(string code)
    {
        // The sprite carries only the language code, as its name.
        return new MapSelectorView.LanguageSprite { Language = code, LanguageIconSource = new Sprite { name = code } };
    }
}
