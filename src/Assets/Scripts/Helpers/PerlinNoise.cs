/*
 * Returns smooth, repeatable noise in 0..1 for a point and a seed. GetNoise finds the unit cell
 * that holds the point and hashes the cell's four corners through the seed's permutation table. It
 * takes each corner gradient's dot product with the point's offset from that corner, then blends
 * the four results with smoothed weights. Tables are built on a seed's first use and cached in a
 * static dictionary that every call shares, so a seed gives the same noise on every call.
 */
using System.Collections.Generic;
using UnityEngine;

// Seeded 2D gradient (Perlin) noise in 0..1.
public static class PerlinNoise
{
    /// <summary>
    /// Nothing in this class removes entries, so each distinct seed keeps its own 512-entry table
    /// for the life of the program.
    /// </summary>
    private static readonly Dictionary<int, int[]> _permutations = new Dictionary<int, int[]>();

    public static float GetNoise(float x, float y, int seed)
    {
        int[] perm = GetPermutation(seed);

        int xi = Mathf.FloorToInt(x);
        int yi = Mathf.FloorToInt(y);
        // The offset inside the cell is always in 0..1, also for negative input: x = -0.25 floors
        // to xi = -1, which gives xf = 0.75.
        float xf = x - xi;
        float yf = y - yi;
        // The mask wraps the lattice every 256 units, and negative cells wrap too (xi = -1 gives
        // px = 255). The largest index is then perm[px] + py + 1 = 255 + 255 + 1 = 511, which fits
        // the doubled table.
        int px = xi & 255;
        int py = yi & 255;

        float g00 = Gradient(perm[perm[px] + py], xf, yf);
        float g10 = Gradient(perm[perm[px + 1] + py], xf - 1f, yf);
        float g01 = Gradient(perm[perm[px] + py + 1], xf, yf - 1f);
        float g11 = Gradient(perm[perm[px + 1] + py + 1], xf - 1f, yf - 1f);

        // Fade is 6t^5 - 15t^4 + 10t^3. It maps 0 to 0, 1 to 1 and 0.5 to 0.5, and its slope and
        // curvature are zero at both ends, so neighbouring cells meet without visible seams.
        float u = Fade(xf);
        float v = Fade(yf);
        float noise = Mathf.Lerp(Mathf.Lerp(g00, g10, u), Mathf.Lerp(g01, g11, u), v);
        // Maps the blended -1..1 range to 0..1. The clamp catches float rounding at the ends.
        return Mathf.Clamp01((noise + 1f) * 0.5f);
    }

    // 0..255 shuffled by the seed, repeated so lookups can run past 255.
    private static int[] GetPermutation(int seed)
    {
        int[] perm;
        if (!_permutations.TryGetValue(seed, out perm))
        {
            System.Random random = new System.Random(seed);
            perm = new int[512];
            for (int i = 0; i < 256; i++)
            {
                perm[i] = i;
            }
            for (int i = 255; i > 0; i--)
            {
                // This is a Fisher-Yates shuffle: j is drawn from 0..i inclusive, so every
                // ordering the seed's generator can produce is reachable.
                int j = random.Next(i + 1);
                int swap = perm[i];
                perm[i] = perm[j];
                perm[j] = swap;
            }
            for (int i = 0; i < 256; i++)
            {
                perm[i + 256] = perm[i];
            }
            _permutations[seed] = perm;
        }
        return perm;
    }

    // Dot with one of 8 gradients of length sqrt(2), which keeps the sum within -1..1.
    private static float Gradient(int hash, float x, float y)
    {
        // The low three bits of the hash choose one of the eight gradient directions.
        switch (hash & 7)
        {
            case 0: return x + y;
            case 1: return x - y;
            case 2: return -x + y;
            case 3: return -x - y;
            case 4: return 1.41421356f * x;
            case 5: return -1.41421356f * x;
            case 6: return 1.41421356f * y;
            default: return -1.41421356f * y;
        }
    }

    private static float Fade(float t)
    {
        return t * t * t * (t * (t * 6f - 15f) + 10f);
    }
}
