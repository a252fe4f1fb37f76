using UnityEngine;

// While enabled in the scene the wind pushes the ball in flight, more the higher it is.
public class WindObject : MonoBehaviour
{
    public static WindObject WindInstance;

    public Vector3 Direction = new Vector3(1f, 0f, 0f); // XZ
    public float Strength = 1f;
    public float HeightScalar = 0.1f;

    void OnEnable()
    {
        WindInstance = this;
    }

    void OnDisable()
    {
        if (WindInstance == this)
        {
            WindInstance = null;
        }
    }

    public Vector3 GetWindStrength(bool showArc)
    {
        return Direction.normalized * Strength;
    }

    // Velocity change for a step of dt at the given height above the launch point.
    public Vector3 GetResolvedWind(Vector3 wind, float heightAboveLaunch, float dt)
    {
        return wind * (dt * (1f + heightAboveLaunch * HeightScalar));
    }
}
