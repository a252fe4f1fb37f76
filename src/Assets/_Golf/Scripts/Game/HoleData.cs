using UnityEngine;

// A hole asset: its scene, par and name, whether it is secret, found and made, and the player's best.
public class HoleData : ScriptableObject
{
    public string Scene;
    public string Name; // localization key; empty: "course, hole N"
    public int Par = 3;
    public bool IsSecret;
    public bool SecretFound;
    public bool Exists = true;
    public bool IsVisibleWhenHidden;
    public float PitchScalar = 1f; // on launch pitch
    public float InacurracyScalar = 1f; // on shot inaccuracy
    public int BestScore; // 0 = never holed; kept by PlayerData
    public int ScoreThisRound;

    // As the hole's end screen gives them: under par 3, par 2, up to two over 1.
    public int GetNumStars()
    {
        return BestScore == 0 ? 0 : BestScore < Par ? 3 : BestScore == Par ? 2 : BestScore <= Par + 2 ? 1 : 0;
    }
}
