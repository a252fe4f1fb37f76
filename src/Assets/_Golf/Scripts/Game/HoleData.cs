using UnityEngine;

// A hole asset: its scene and whether it is secret, found and made.
public class HoleData : ScriptableObject
{
    public string Scene;
    public bool IsSecret;
    public bool SecretFound;
    public bool Exists = true;
    public bool IsVisibleWhenHidden;
    public float PitchScalar = 1f; // on launch pitch
    public float InacurracyScalar = 1f; // on shot inaccuracy
}
