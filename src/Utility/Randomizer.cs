/*
 * Reorders an array in place into a random permutation, creating a new Random on every call.
 */
namespace Shared.Utility;

public static class Randomizer
{
    /// <summary>
    /// Fisher–Yates shuffle: https://stackoverflow.com/a/1262619
    /// </summary>
    public static void Randomize<T>(T[] items)
    {
        var rand = new Random();
        var n = items.Length;
        while (n > 1)
        {
            n--;
            // Picks i from 0 to n inclusive and swaps that element into slot n; arrays of length 0
            // or 1 are left unchanged.
            var i = rand.Next(n + 1);
            var temp = items[i];
            items[i] = items[n];
            items[n] = temp;
        }
    }
}
