/*
 * Picks a random avatar background color from a fixed palette of seven hex strings, using one
 * Random shared across calls.
 */
using System;
using System.Collections.Generic;

namespace Common.Core.Tools
{
    public class ColorService
    {
        private static readonly List<string> _colors = new List<string>
        {
            "#80D066",
            "#ECD074",
            "#73CDD0",
            "#E57979",
            "#FBA76F",
            "#6FB1E4",
            "#F98BAE"
        };

        static readonly Random _randomizer = new Random();

        public static string ChooseAvatarColor()
        {
            // Next(Count) returns 0 to 6, so every palette entry can come out and the index never
            // goes out of range.
            return _colors[_randomizer.Next(_colors.Count)];
        }
    }
}
