// Stand-in for UnityEngine.Random (Unity's engine API): seedable, deterministic random numbers over System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random _rng = new System.Random();

        public static void InitState(int seed) => _rng = new System.Random(seed);

        // In [0, 1], both ends included (as Unity's).
        public static float value => (_rng.Next() & 0x7FFFFF) / 8388607f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Max is exclusive; with min > max the result is in (max, min], as in Unity.
        public static int Range(int minInclusive, int maxExclusive) =>
            minInclusive <= maxExclusive ? _rng.Next(minInclusive, maxExclusive) : minInclusive - _rng.Next(minInclusive - maxExclusive);
    }
}
