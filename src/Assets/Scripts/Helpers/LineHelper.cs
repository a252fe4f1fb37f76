using UnityEngine;

public static class LineHelper
{
    // Where the line meets the plane; false (and zero) when the line runs parallel to it.
    public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineDir, Vector3 planeNormal, Vector3 planePoint)
    {
        float denominator = Vector3.Dot(lineDir, planeNormal);
        if (denominator == 0f)
        {
            intersection = Vector3.zero;
            return false;
        }
        float t = Vector3.Dot(planePoint - linePoint, planeNormal) / denominator;
        intersection = linePoint + lineDir * t;
        return true;
    }
}
