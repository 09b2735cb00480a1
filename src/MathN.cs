/*
 * Static helpers with no shared state: an in-place list shuffle, a linear range remap, an
 * angle-to-unit-vector conversion, capitalization, and English spelling of integers, where the
 * public int entry hands off to a recursive long version.
 */
using System.Collections.Generic;
using UnityEngine;

public static class MathN
{
    static readonly string[] Ones = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten",
        "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
    static readonly string[] Tens = { "", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };

    // Fisher-Yates, in place
    public static void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Unity's int Range excludes its max, so j runs from 0 to i and an element may stay
            // where it is.
            int j = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    public static float Map(float value, float fromLow, float fromHigh, float toLow, float toHigh)
    {
        // Not clamped, so Map(15, 0, 10, 0, 100) gives 150; equal fromLow and fromHigh divide by
        // zero.
        return toLow + (value - fromLow) * (toHigh - toLow) / (fromHigh - fromLow);
    }

    public static Vector2 RadianToVector2(float radian)
    {
        return new Vector2(Mathf.Cos(radian), Mathf.Sin(radian));
    }

    public static string NumberToWords(int n)
    {
        return Words(n);
    }

    static string Words(long n)
    {
        if (n < 0) return "minus " + Words(-n);
        if (n < 20) return Ones[n];
        if (n < 100) return Tens[n / 10] + (n % 10 > 0 ? "-" + Ones[n % 10] : "");
        if (n < 1000) return Ones[n / 100] + " hundred" + (n % 100 > 0 ? " and " + Words(n % 100) : "");

        long scale = 1000;
        string name = "thousand";
        if (n >= 1000000000) { scale = 1000000000; name = "billion"; }
        else if (n >= 1000000) { scale = 1000000; name = "million"; }

        long rest = n % scale;
        // Splits at the largest scale, e.g. 2340 gives Words(2) + " thousand " + Words(340), and
        // 1005 gives "one thousand and five" because a remainder under 100 takes "and".
        return Words(n / scale) + " " + name + (rest == 0 ? "" : (rest < 100 ? " and " : " ") + Words(rest));
    }

    public static string CapitalizeString(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        return char.ToUpperInvariant(s[0]) + s.Substring(1);
    }
}
