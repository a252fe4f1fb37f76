using System;

// One tutorial prompt: which step it is and the key of its localized text.
[Serializable]
public class TutorialData
{
    public enum TutorialType
    {
        CameraLookVert,
        CameraLookHoriz,
        CameraLookFlag,
        AimBall,
        AimBall2,
        ShootBall,
        RiskyShot,
        CancelShot
    }

    public TutorialType Type;
    public string TextKey;
}
