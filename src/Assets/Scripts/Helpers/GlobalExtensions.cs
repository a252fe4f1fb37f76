using ExtensionMethods;
using UnityEngine;

// Extension methods in the global namespace, for scripts without `using ExtensionMethods;`.
public static class GlobalExtensions
{
    public static float SquareDistance(this Vector2 a, Vector2 b)
    {
        return (a - b).sqrMagnitude;
    }

    public static float DistanceXZ(this Vector3 a, Vector3 b)
    {
        return MyExtensions.DistanceXZ(a, b);
    }
}
