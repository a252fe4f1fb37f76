using UnityEngine;

// The game's input over the project's Input Manager axes (sticks; the keyboard arrows feed the same axes).
public static class InputHelper
{
    // Set at start-up on platforms played with a gamepad (TV).
    public static bool IsUsingGamepad;

    public static float GetHorizAxis()
    {
        return Input.GetAxis("Horizontal");
    }

    public static float GetVertAxis()
    {
        return Input.GetAxis("Vertical");
    }

    // The right stick's vertical axis.
    public static float GetAltVertLookAxis()
    {
        return Input.GetAxis("LookVertical");
    }
}
