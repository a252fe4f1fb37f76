/*
 * DistanceXZ is built on SquareDistanceXZ, which skips the square root and so suits comparing
 * distances.
 */
using UnityEngine;

namespace ExtensionMethods
{
    // Vector helpers that ignore height (y).
    public static class MyExtensions
    {
        public static float SquareDistanceXZ(this Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x;
            float dz = a.z - b.z;
            return dx * dx + dz * dz;
        }

        public static float DistanceXZ(this Vector3 a, Vector3 b)
        {
            // For (0,5,0) and (3,0,4): dx is -3 and dz is -4, their squares sum to 25, and the
            // root is 5; the y of 5 plays no part.
            return Mathf.Sqrt(a.SquareDistanceXZ(b));
        }

        public static float magnitudeXZ(this Vector3 v)
        {
            return Mathf.Sqrt(v.x * v.x + v.z * v.z);
        }
    }
}
