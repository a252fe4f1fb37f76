using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

// The course map as Unity's scene and asset files would hold it: the game scene and its data (Meadow, Forest with a secret
// hole, and a hidden course), the game UI (canvas, popup), the menu camera with its blur, a small terrain with a
// SceneSelection for each course (or, with HoleMapOf set, for each hole of that course), the two secret hunts, an
// EventSystem and the MapSelectorView with its fields given objects (SceneFill) and its languages.
public class MenuScene
{
    public GameScene Scene;
    public GameData Data;
    public GameUI UI;
    public MenuCamera Camera;
    public MapSelectorView View;
    public CourseData HoleMapOf;

    public static MenuScene Load(Action<MenuScene> configure = null)
    {
        Project.Setup();
        MenuScene menu = new MenuScene();
        menu.Data = CreateData();
        if (configure != null)
        {
            configure(menu);
        }
        menu.Build();
        Engine.Step(Project.FrameTime);
        return menu;
    }

    // Meadow (three holes, open), Forest (two holes and a secret one, 6 stars) and a hidden course.
    private static GameData CreateData()
    {
        GameData data = ScriptableObject.CreateInstance<GameData>();
        data.BuildNumber = "1.0.0";
        data.CourseSelectorScene = "CourseSelector";
        data.CheatUnlockScene = "CheatUnlock";
        data.Courses = new[] { Course("Meadow", 0, 0, 3, 3, 4), Course("Forest", 1, 6, 3, 4, 2), Course("Hidden", 2, 0, 3) };
        data.Courses[1].Holes[2].IsSecret = true;
        data.Courses[1].Holes[2].IsVisibleWhenHidden = false; // shown once found
        data.Courses[2].Hidden = true;
        return data;
    }

    private static CourseData Course(string name, int position, int starsRequired, params int[] pars)
    {
        CourseData course = ScriptableObject.CreateInstance<CourseData>();
        course.name = name;
        course.Name = "LOC_Course_" + name;
        course.Scene = name;
        course.DefaultPosition = position;
        course.StarsRequired = starsRequired;
        course.TargetTimeGold = 60f * pars.Length;
        course.TargetTimeSilver = 90f * pars.Length;
        course.TargetTimeBronze = 120f * pars.Length;
        course.Holes = new HoleData[pars.Length];
        for (int i = 0; i < pars.Length; i++)
        {
            course.Holes[i] = ScriptableObject.CreateInstance<HoleData>();
            course.Holes[i].name = course.Holes[i].Scene = name + "_" + (i + 1);
            course.Holes[i].Par = pars[i];
            course.Holes[i].IsVisibleWhenHidden = true;
        }
        return course;
    }

    private void Build()
    {
        GameObject sceneObject = new GameObject("GameScene");
        sceneObject.SetActive(false);
        Scene = sceneObject.AddComponent<GameScene>();
        Scene.GameData = Data;
        sceneObject.SetActive(true);

        TerrainConfig config = HoleScene.CreateConfig();
        for (int i = 0; i < (HoleMapOf != null ? HoleMapOf.Holes.Length : Data.Courses.Length); i++)
        {
            GameObject go = new GameObject(HoleMapOf != null ? HoleMapOf.Holes[i].name : Data.Courses[i].name);
            go.SetActive(false);
            go.transform.position = new Vector3(i * SceneSelection.X_OFFSET_PER_COURSE, 0f, 0f);
            Terrain terrain = go.AddComponent<Terrain>();
            terrain.TerrainConfig = config;
            terrain.TileWidth = terrain.TileHeight = 4;
            terrain.SeedNumber = i + 1;
            SceneSelection selection = go.AddComponent<SceneSelection>();
            selection.Course = HoleMapOf != null ? null : Data.Courses[i];
            selection.Hole = HoleMapOf != null ? HoleMapOf.Holes[i] : null;
            go.SetActive(true);
        }

        foreach (SecretObject.EType hunt in Enum.GetValues(typeof(SecretObject.EType)))
        {
            SecretObjectController controller = new GameObject(hunt + "Hunt").AddComponent<SecretObjectController>();
            controller.SecretType = hunt;
            controller.NumNeededToFind = 5;
        }

        GameObject cameraObject = new GameObject("MenuCamera");
        cameraObject.SetActive(false);
        cameraObject.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
        Camera = cameraObject.AddComponent<MenuCamera>();
        Camera.Camera = cameraObject.AddComponent<Camera>();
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
        SceneFill.Fill(View);
        foreach (GameObject hidden in new[] { View.InfoPanel, View.StatsPageContents, View.MPGamesSpinner, View.HideTouchesButton.gameObject })
        {
            hidden.SetActive(false);
        }
        screen.SetActive(true);
    }

    private static MapSelectorView.LanguageSprite Language(string code)
    {
        return new MapSelectorView.LanguageSprite { Language = code, LanguageIconSource = new Sprite { name = code } };
    }
}
