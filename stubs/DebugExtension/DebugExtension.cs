// Stand-in for DebugExtension (Arkham Interactive's Debug Drawing Extension plugin): gizmos are not drawn here.
using UnityEngine;

public static class DebugExtension
{
    public static void DrawArrow(Vector3 position, Vector3 direction, Color color)
    {
    }
}
