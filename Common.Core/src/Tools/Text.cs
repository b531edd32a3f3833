using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Common.Core.Tools
{
    public static class Text
    {
        private static readonly Regex _spaces = new Regex("\\s{2,}");

        /// <summary>
        /// Replaces every occurrence of oldValue, comparing ordinally or ignoring case.
        /// </summary>
        public static string Replace(string text, string oldValue, string newValue, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(oldValue))
                return text;

            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var result = new StringBuilder();
            int start = 0, found;
            while ((found = text.IndexOf(oldValue, start, comparison)) != -1)
            {
                result.Append(text, start, found - start).Append(newValue);
                start = found + oldValue.Length;
            }
            return result.Append(text, start, text.Length - start).ToString();
        }

        /// <summary>
        /// Splits at CRLF, CR or LF; empty lines are kept only when keepEmptyLines is true.
        /// </summary>
        public static string[] SplitToLines(string text, bool keepEmptyLines)
        {
            return (text ?? string.Empty).Split(new[] { "\r\n", "\r", "\n" },
                keepEmptyLines ? StringSplitOptions.None : StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Turns every run of white space into one space.
        /// </summary>
        public static string RemoveExtraSpaces(string text)
        {
            return text == null ? null : _spaces.Replace(text, " ");
        }
    }
}
