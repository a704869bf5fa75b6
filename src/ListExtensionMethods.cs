/*
 * Adds an in-place Fisher–Yates shuffle to any IList, drawing from one System.Random shared by
 * every call.
 */
using System;
using System.Collections.Generic;

public static class ListExtensionMethods
{
    private static System.Random rng = new System.Random();

    public static void Shuffle<T>(this IList<T> list)
    {
        int n = list.Count;
        while (n > 1)
        {
            n--;
            // k is in 0..n inclusive, so an element may keep its place.
            int k = rng.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
