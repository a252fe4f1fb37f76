/*
 * Walks the array from the start with EqualityComparer<T>.Default and stops at the first match; an
 * empty array gives false.
 */
using System.Collections.Generic;

public static class ArrayExt
{
    public static bool Contains<T>(T[] array, T value)
    {
        EqualityComparer<T> comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < array.Length; i++)
        {
            if (comparer.Equals(array[i], value))
            {
                return true;
            }
        }
        return false;
    }
}
