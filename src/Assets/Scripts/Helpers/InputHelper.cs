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

    // The gamepad's A, or Return.
    public static bool PressedConfirmButton()
    {
        return Input.GetButtonDown("PadA") || Input.GetKeyDown(KeyCode.Return);
    }

    // The gamepad's B, or Escape (Android's back key arrives as Escape).
    public static bool PressedBackButton()
    {
        return Input.GetButtonDown("PadB") || Input.GetKeyDown(KeyCode.Escape);
    }

    // The gamepad's menu (start) button.
    public static bool PressedMenuButton()
    {
        return Input.GetButtonDown("PadMenu");
    }

    // The right stick's vertical axis.
    public static float GetAltVertLookAxis()
    {
        return Input.GetAxis("LookVertical");
    }
}
