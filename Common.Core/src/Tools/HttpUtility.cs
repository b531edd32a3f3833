/*
 * Wraps System.Net.WebUtility URL encoding and decoding and parses a query string into a
 * name-to-value dictionary. The public ParseQueryString checks its argument and drops a leading
 * '?'. The internal overload then HTML-decodes the whole string, splits it at '&', splits each
 * pair at its first '=' and URL-decodes name and value. The returned collection's ToString joins
 * the pairs again without re-encoding them.
 */
using System.Collections.Generic;
using System.Text;

namespace Common.Core.Tools
{
    public sealed class HttpUtility
    {
        public static string UrlDecode(string url)
        {
            return System.Net.WebUtility.UrlDecode(url);
        }

        public static string UrlEncode(string url)
        {
            return System.Net.WebUtility.UrlEncode(url);
        }

        public static Dictionary<string, string> ParseQueryString(string query)
        {
            if (query == null)
                throw new System.ArgumentNullException("query");

            // An empty string or a lone '?' gives an empty collection, while null throws.
            if (query.Length == 0 || (query.Length == 1 && query[0] == '?'))
                return new HttpQsCollection();

            if (query[0] == '?')
                query = query.Substring(1);

            var result = new HttpQsCollection();
            ParseQueryString(query, result);
            return result;
        }

        internal static void ParseQueryString(string query, Dictionary<string, string> result)
        {
            if (query.Length == 0)
                return;

            // The whole query is HTML-decoded first, so "a=1&amp;b=2" gives a=1 and b=2.
            string decoded = System.Net.WebUtility.HtmlDecode(query);
            int decodedLength = decoded.Length;
            int namePos = 0;
            bool first = true;
            // Each pass scans one segment from namePos for its first '=' and the next '&'. The
            // last segment sets namePos to -1, which ends the loop.
            while (namePos <= decodedLength)
            {
                int valuePos = -1, valueEnd = -1;
                for (int q = namePos; q < decodedLength; q++)
                {
                    if (valuePos == -1 && decoded[q] == '=')
                    {
                        valuePos = q + 1;
                    }
                    else if (decoded[q] == '&')
                    {
                        valueEnd = q;
                        break;
                    }
                }

                // Only the first segment drops a leading '?', for callers of this overload that
                // pass one.
                if (first)
                {
                    first = false;
                    if (decoded[namePos] == '?')
                        namePos++;
                }

                string name;
                if (valuePos == -1)
                {
                    name = null;
                    valuePos = namePos;
                }
                else
                {
                    name = UrlDecode(decoded.Substring(namePos, valuePos - namePos - 1));
                }
                if (valueEnd < 0)
                {
                    namePos = -1;
                    valueEnd = decoded.Length;
                }
                else
                {
                    namePos = valueEnd + 1;
                }
                // Splitting happens before URL decoding, so an encoded ampersand stays inside the
                // value: a=x%26y&b=2 gives a as x&y and b as 2.
                var value = System.Net.WebUtility.UrlDecode(decoded.Substring(valuePos, valueEnd - valuePos));

                // A pair without a name (no '=', or after a trailing '&') is skipped; a repeated name keeps
                // its last value.
                if (name != null)
                    result[name] = value;
                if (namePos == -1)
                    break;
            }
        }

        #region Nested type: QSCollection

        /// <summary>
        /// Uses the default string comparer, so names are case-sensitive. ToString writes
        /// name=value pairs joined by '&amp;' in enumeration order, without URL-encoding them.
        /// </summary>
        private sealed class HttpQsCollection : Dictionary<string, string>
        {
            public override string ToString()
            {
                if (Count == 0)
                    return string.Empty;

                var sb = new StringBuilder();
                foreach (string name in Keys)
                    sb.AppendFormat("{0}={1}&", name, this[name]);
                if (sb.Length > 0)
                    sb.Length--;

                return sb.ToString();
            }
        }

        #endregion
    }
}
