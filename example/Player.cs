using UnityEngine;

// Drives the stand-in Input the way a player does, a frame at a time: the mouse pressed, dragged and released.
public static class Player
{
    // Where the ball shows on the screen.
    public static Vector3 BallOnScreen(HoleScene hole)
    {
        Vector3 p = hole.Camera.CameraObj.WorldToScreenPoint(hole.Ball.transform.position);
        p.z = 0f;
        return p;
    }

    public static void Press(Vector3 position)
    {
        Input.mousePosition = position;
        Input.SetMouseButton(0, true);
        Engine.Step(Project.FrameTime);
    }

    // Moves the held mouse by offset over the given seconds, then holds it there as long.
    public static void Drag(Vector3 offset, float seconds)
    {
        Vector3 from = Input.mousePosition;
        int frames = Mathf.Max(1, (int)(seconds / Project.FrameTime));
        for (int i = 1; i <= 2 * frames; i++)
        {
            Input.mousePosition = from + offset * Mathf.Min(1f, (float)i / frames);
            Engine.Step(Project.FrameTime);
        }
    }

    public static void Release()
    {
        Input.SetMouseButton(0, false);
        Engine.Step(Project.FrameTime);
    }

    // Presses on the ball, pulls by the offset (down for strength, sideways to aim) and lets go.
    public static void Shoot(HoleScene hole, Vector3 pull)
    {
        Press(BallOnScreen(hole));
        Drag(pull, 0.5f);
        Release();
    }
}
