using UnityEngine;

// What Unity's project holds for this game: the layers and the frame rate the scenes are stepped at (its settings), the game's
// data asset, and the scenes built by name.
public static class Project
{
    public const int EditorOnly = 8;
    public const int Tree = 9;
    public const int OutOfBounds = 10;
    public const int Floor = 11;
    public const int LookTest = 12;
    public const int ReflectOnly = 13;
    public const int Water = 4;

    public const float FrameTime = 0.02f;

    // The game's data asset (MenuScene.CreateData): one for every scene of a run, as Unity's project holds it.
    private static GameData _data;
    public static GameData Data
    {
        get { return _data ?? (_data = MenuScene.CreateData()); }
        set { _data = value; }
    }

    // The hole scene the host built last on a request.
    public static HoleScene Hole;

    // The host's answer to SceneManager.LoadScene: builds the scene of that name, the course map, a course's hole map or a hole.
    public static void LoadScene(string scene)
    {
        CourseData course = System.Array.Find(Data.Courses, c => c.Scene == scene);
        if (scene == Data.CourseSelectorScene || course != null)
        {
            MenuScene.Load(m => m.HoleMapOf = course);
        }
        else
        {
            Hole = HoleScene.Load(h => h.SceneName = scene);
        }
    }

    public static void Setup(int seed = 1)
    {
        Engine.SetLayerName(EditorOnly, "EditorOnly");
        Engine.SetLayerName(Tree, "Tree");
        Engine.SetLayerName(OutOfBounds, "OutOfBounds");
        Engine.SetLayerName(Floor, "Floor");
        Engine.SetLayerName(LookTest, "LookTest");
        Engine.SetLayerName(ReflectOnly, "ReflectOnly");
        Engine.Clear(false);
        Time.timeScale = 1f;
        Random.InitState(seed);
    }

    // Steps frames until the condition holds or the time runs out; returns whether it held.
    public static bool RunUntil(System.Func<bool> condition, float maxSeconds)
    {
        for (float t = 0f; t < maxSeconds; t += FrameTime)
        {
            if (condition())
            {
                return true;
            }
            Engine.Step(FrameTime);
        }
        return condition();
    }
}
