using UnityEngine;

// What Unity's project settings hold for this game: the layers and the frame rate the scenes are stepped at.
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
