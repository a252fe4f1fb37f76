using ExtensionMethods;
using UnityEngine;

// Extension methods in the global namespace, for scripts without `using ExtensionMethods;`.
public static class GlobalExtensions
{
    public static float SquareDistance(this Vector2 a, Vector2 b)
    {
        return (a - b).sqrMagnitude;
    }

    // The y of a UI element's anchored position.
    public static void SetY(this RectTransform t, float y)
    {
        ObjectHelper.TransformSetY(t, y);
    }

    public static float DistanceXZ(this Vector3 a, Vector3 b)
    {
        return MyExtensions.DistanceXZ(a, b);
    }
}
