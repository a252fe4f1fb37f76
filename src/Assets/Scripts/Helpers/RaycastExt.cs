using UnityEngine;

public static class RaycastExt
{
    // Physics.Raycast that misses instead of failing on a zero direction.
    public static bool SafeRaycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
    {
        if (direction == Vector3.zero)
        {
            hit = default(RaycastHit);
            return false;
        }
        return Physics.Raycast(origin, direction, out hit, maxDistance, layerMask);
    }
}
