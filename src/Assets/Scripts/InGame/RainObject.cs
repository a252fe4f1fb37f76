using UnityEngine;

// While enabled in the scene it is raining: slipperier ground, weaker bounces, wilder shots.
public class RainObject : MonoBehaviour
{
    public static RainObject RainInstance;

    public float FrictionScalar = 1.2f;
    public float PuttingFrictionScalar = 1.1f;
    public float BounceScalar = 0.8f;
    public float MaxInaccuracy = 2f;
    public float InaccuracyScalar = 1.5f;
    public float PuttingStrengthScalar = 0.9f;

    void OnEnable()
    {
        RainInstance = this;
    }

    void OnDisable()
    {
        if (RainInstance == this)
        {
            RainInstance = null;
        }
    }
}
