/*
 * Converts between HTML and plain text with regular expressions and string replacement. The
 * HTML-to-text path cuts off an attachment block kept in a marked comment. It then turns paragraph
 * ends and line breaks into CRLF, strips anything between '<' and '>' and decodes the entity
 * table. The text-to-HTML path escapes the same table, keeps runs of spaces visible with &nbsp;
 * and wraps each line in a paragraph. All members are static and share only read-only regexes and
 * that table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Common.Core.Tools
{
    public static class HtmlContent
    {
        /// <summary>
        /// The attachment block is found only by these exact markers, CRLF included, and the search
        /// is ordinal, so case and line endings must match.
        /// </summary>
        private const string _attachmentsStart = "<!--Attachments_Start\r\n";
        private const string _attachmentsEnd = "\r\nAttachments_End-->";
        private static readonly Regex _bodyOpen = new Regex("<\\s*body[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex _bodyClose = new Regex("<\\s*/\\s*body\\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        public const string HtmlSpace = "&nbsp;";
        public const string HtmlTab = "&nbsp; &nbsp; ";
        private static readonly Regex _findTags = new Regex("<[^>]*>");

        /// <summary>
        /// Each character maps to the entity written for it. A tab maps to HtmlTab, so it is
        /// written as two non-breaking spaces and decodes back to one tab.
        /// </summary>
        private static readonly Dictionary<char, string> _entities = new Dictionary<char, string>
                            {
                                { '&', "&amp;"},
                                { '\'', "&#39;" },
                                { '>', "&gt;" },
                                { '<', "&lt;" },
                                { '"', "&quot;" },
                                { '\t', HtmlTab },
                            };

        /// <summary>
        /// Html2TextQuick is used only as a test for visible text. When it finds none, the plain
        /// result is returned unchanged; otherwise a second round of replacements runs on it.
        /// </summary>
        public static string ToText(string html)
        {
            string result = Html2PlainTextQuick(html);

            var qtext = Html2TextQuick(html);
            if (string.IsNullOrWhiteSpace(qtext))
                return result;

            return result.Replace(HtmlSpace, " ").Replace(HtmlTab, "").Replace("&quot;", "\"");
        }

        public static string Html2PlainTextQuick(string html)
        {
            // CRLF is first folded to CR and every CR is then expanded, so lone CR and CRLF both
            // end up as CRLF; a lone LF is left as it is.
            string body = RemoveAttachments(html).Replace("\r\n", "\r").Replace("\r", "\r\n");
            // A closing </p> or any <br> tag, with the whitespace after it, becomes one CRLF. For
            // example, <p>a</p><p>b</p> becomes a, CRLF, b, CRLF once the remaining tags are
            // stripped.
            body = Regex.Replace(body, "((</p>\\s*)|(<br[^>]*>\\s*))", "\r\n", RegexOptions.IgnoreCase);
            body = _findTags.Replace(body, string.Empty);
            // Entities are decoded only after the tags are removed, so a decoded '<' is never
            // taken for a tag. This runs before the &nbsp; step below, so a tab sequence becomes a
            // tab and not two spaces.
            // In reverse order, so "&amp;" is decoded last and its result is not decoded again.
            foreach (var pair in _entities.Reverse())
                body = body.Replace(pair.Value, pair.Key.ToString());

            body = body.Replace(HtmlSpace, " ");
            return body;
        }

        public static string RemoveAttachments(string html)
        {
            string dummy;
            SplitAttachments(html, out html, out dummy);
            return html;
        }

        public static void SplitAttachments(string packedHtml, out string html, out string attachments)
        {
            SplitAttachments(packedHtml, out html, out attachments, false);
        }

        /// <summary>
        /// With cutAttacmentComment set, attachments holds only the text between the markers;
        /// otherwise it includes both markers. Text after the end marker goes to neither output.
        /// </summary>
        internal static void SplitAttachments(string packedHtml, out string html, out string attachments, bool cutAttacmentComment)
        {
            int start = packedHtml.IndexOf(_attachmentsStart, StringComparison.Ordinal);
            // The end marker is searched for only after the start marker; if either marker is
            // missing, the input is returned whole with empty attachments.
            int end = start == -1 ? -1 : packedHtml.IndexOf(_attachmentsEnd, start, StringComparison.Ordinal);
            if (start != -1 && end != -1)
            {
                html = packedHtml.Substring(0, start);

                int len, offs;
                if (cutAttacmentComment)
                {
                    // For X, start marker, A, end marker: start is 1 and the start marker is 23
                    // characters long, so offs is 24 and len is 1, giving A. The other branch
                    // takes 44 characters from index 1.
                    offs = start + _attachmentsStart.Length;
                    len = end - offs;
                }
                else
                {
                    offs = start;
                    len = end - offs + _attachmentsEnd.Length;
                }

                attachments = packedHtml.Substring(offs, len);
                return;
            }
            html = packedHtml;
            attachments = string.Empty;
        }

        public static string Html2TextQuick(string html)
        {
            if (string.IsNullOrWhiteSpace(html))
                return string.Empty;

            // Without body tags the input is handled as plain text: its '<' and '>' are escaped,
            // so the tag strip below removes only the <p> wrappers added for each line.
            string body = HtmlBody2FormatedText(html, false);
            var text = Text.Replace(Text.Replace(_findTags.Replace(body, string.Empty), HtmlTab, " ", true), HtmlSpace, " ", true);
            return text.TrimStart('\r', '\n', '\t', ' ').Trim();
        }

        public static string HtmlBody2FormatedText(string html, bool keepTags)
        {
            string result;
            int openStart, openEnd, closeStart, closeEnd;
            if (findBody(html, out openStart, out openEnd, out closeStart, out closeEnd))
            {
                // Only the inner body is kept. If the closing tag comes first, the result is empty.
                result = closeStart - openEnd > 0 ? html.Substring(openEnd, closeStart - openEnd) : "";
            }
            else
            {
                result = TextToFormatedText(html, keepTags);
            }
            return result;
        }

        /// <summary>
        /// With keepTags, markup passes through and only spacing is changed, by SpaceToNbsp.
        /// Without it, the entity table is applied in its listed order, '&amp;' first, so the
        /// ampersands of entities added later are not escaped again.
        /// </summary>
        public static string TextToFormatedText(string text, bool keepTags)
        {
            string result = text;
            if (keepTags)
                result = SpaceToNbsp(result);

            if (!keepTags)
            {
                foreach (var pair in _entities)
                    result = result.Replace(pair.Key.ToString(), pair.Value);

                // Replacement runs left to right without overlap, so three spaces become space,
                // &nbsp;, space and the run keeps its width.
                result = result.Replace("  ", " &nbsp;");
            }

            string[] lines = Text.SplitToLines(result, true);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (line == string.Empty)
                    line = HtmlSpace;

                lines[i] = "<p>" + line + "</p>\r\n";
            }

            return string.Concat(lines);
        }

        private static bool findBody(string html, out int openStart, out int openEnd, out int closeStart, out int closeEnd)
        {
            Match openTag = _bodyOpen.Match(html);
            Match closeTag = _bodyClose.Match(html);

            if (openTag.Success && closeTag.Success)
            {
                openStart = openTag.Index;
                openEnd = openStart + openTag.Length;
                closeStart = closeTag.Index;
                closeEnd = closeStart + closeTag.Length;

                return true;
            }
            openStart = openEnd = closeStart = closeEnd = 0;
            return false;
        }

        public static string SpaceToNbsp(string text)
        {
            // The capacity of 1.5 times the length leaves room for the &nbsp; expansions.
            var result = new List<char>(text.Length * 3 / 2);
            bool readingTag = false;
            int tcharCount = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char chr = text[i];
                // For <p>a  b, the first space is followed by a space and becomes &nbsp;, while
                // the second follows ';' and stays plain, giving <p>a&nbsp; b. Inside a tag,
                // spaces and tabs are copied unchanged.
                switch (chr)
                {
                    case '<':
                        readingTag = true;
                        tcharCount = 0;
                        break;
                    case '>':
                        readingTag = false;
                        break;
                    case ' ':
                        if (!readingTag)
                        {
                            // A space becomes &nbsp; when another space follows it, or when it
                            // comes right after '>', CR or LF. In those places HTML would collapse
                            // or drop a plain space.
                            if (i + 1 < text.Length && text[i + 1] == ' ' || result.Count != 0 && ">\r\n".Contains(result[result.Count - 1].ToString()))
                                result.AddRange(HtmlSpace.ToCharArray());
                            else
                                result.Add(' ');

                            continue;
                        }
                        break;
                    case '\t':
                        if (!readingTag)
                        {
                            result.AddRange(HtmlTab.ToCharArray());
                            continue;
                        }
                        break;
                }

                // Inside a tag the counter counts characters since the last backslash, slash,
                // equals sign or quote. More than 20 of them means the '<' was text, not a tag, so
                // spaces after it are converted again.
                if (readingTag && "\\/=\"'".IndexOf(chr) == -1)
                    tcharCount++;
                else if (readingTag)
                    tcharCount = 0;

                if (readingTag && tcharCount > 20) // not html tag
                    readingTag = false;

                result.Add(chr);
            }
            return new string(result.ToArray());
        }
    }
}
