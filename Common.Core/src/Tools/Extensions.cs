/*
 * String formatting shorthand and conversions between DateTime and whole seconds counted from
 * 1970-01-01.
 */
using System;

namespace Common.Core.Tools
{
    public static class Extensions
    {
        /// <summary>
        /// Использовать вместо <code>String.Format("text format {0} {1} {2}", yourText, yourParameter, yourDate)</code>
        /// <para>
        /// <code> "text format {0} {1} {2}".Fmt(yourText, yourParameter, yourDate)</code>
        /// </para>
        /// </summary>
        public static string Fmt(this string s, params object[] args)
        {
            return string.Format(s, args);
        }

        private static readonly DateTime _unixStartDate = new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// The date's Kind is not looked at, and fractions are truncated: 1970-01-01 00:01:30.9
        /// gives 90.
        /// </summary>
        public static long ToUnixTimestamp(this DateTime date)
        {
            return (long) (date - _unixStartDate).TotalSeconds;
        }

        public static DateTime UnixTimestampToDate(this string timestamp)
        {
            // A null or empty string maps to DateTime.MinValue, while non-numeric text makes
            // Int64.Parse throw.
            if (!String.IsNullOrEmpty(timestamp))
            {
                return UnixTimestampToDate(Int64.Parse(timestamp));
            }
            return DateTime.MinValue;
        }

        public static DateTime UnixTimestampToDate(this long timestamp)
        {
            return _unixStartDate.AddSeconds(timestamp);
        }
    }
}
