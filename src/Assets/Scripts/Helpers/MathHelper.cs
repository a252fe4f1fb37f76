using UnityEngine;

public static class MathHelper
{
    // Copies x and z from source, keeps target's y.
    public static void TakeXZ(ref Vector3 target, Vector3 source)
    {
        target.x = source.x;
        target.z = source.z;
    }

    // Where v lies between from (0) and to (1); not clamped.
    public static float GetFraction(float v, float from, float to)
    {
        return (v - from) / (to - from);
    }

    public static float MapValueOntoRange(float v, float inMin, float inMax, float outMin, float outMax)
    {
        return Mathf.Lerp(outMin, outMax, GetFraction(v, inMin, inMax));
    }

    public static float MapValueOntoRangeSmooth(float v, float inMin, float inMax, float outMin, float outMax)
    {
        return SmoothLerp(outMin, outMax, GetFraction(v, inMin, inMax));
    }

    public static float Square(float x)
    {
        return x * x;
    }

    // Clamped to 0..1.
    public static float InverseLerp(float a, float b, float v)
    {
        return Mathf.InverseLerp(a, b, v);
    }

    // Reflects v off a surface with this normal; speed is kept.
    public static Vector3 Vector3Deflect(Vector3 v, Vector3 normal)
    {
        Vector3 n = normal.normalized;
        return v - 2f * Vector3.Dot(v, n) * n;
    }

    // Lerp eased in and out (smoothstep), t clamped to 0..1.
    public static float SmoothLerp(float a, float b, float t)
    {
        return Mathf.SmoothStep(a, b, t);
    }

    // Signed yaw in degrees (-180..180) to turn from srcYaw to face targetPos, in the XZ plane.
    public static float AngleFromSourceToTargetPos(Transform src, float srcYaw, Vector3 targetPos)
    {
        Vector3 dir = targetPos - src.position;
        float targetYaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        return Mathf.DeltaAngle(srcYaw, targetYaw);
    }
}
