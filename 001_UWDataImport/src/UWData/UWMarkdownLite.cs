using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Renders the GitHub-flavoured Markdown used by the project documents into Unity's rich-text subset (TextMeshPro markup).
    /// </summary>
    /// <remarks>
    /// <para>
    /// It is deliberately small rather than complete. It is used to read the project's own <c>*.md</c> documents inside the game, which keep to a small, predictable vocabulary of
    /// Markdown: headings, ordered and unordered lists, links, inline code, fenced code, block quotes and horizontal rules.
    /// </para>
    /// <para>
    /// The contract of the conversion is only ever to make a document <b>more readable than its raw form</b>. A construct that cannot be rendered is left as written,
    /// which is usually noisier but never hides information.
    /// </para>
    /// <para>
    /// Any text that survives into the output as a TextMeshPro tag is escaped first, so authored angle brackets show as characters instead of being swallowed.
    /// </para>
    /// <para>
    /// Pure and Unity-free: the same normalisation applies to the text as authored, in the editor and in a build.
    /// </para>
    /// </remarks>
    public static class UWMarkdownLite
    {

        /// <summary>
        /// Converts a Markdown document to Unity rich text.
        /// </summary>
        /// <param name="psMarkdown">The source document; returned unchanged when it is <see langword="null"/> or empty.</param>
        /// <param name="psAccentHex">A hexadecimal colour, without the hash, used for headings.</param>
        /// <returns>Rich text, never <see langword="null"/> when the input is not.</returns>
        public static string ToRichText(
            string psMarkdown,
            string psAccentHex)
        {
            if (string.IsNullOrEmpty(psMarkdown)) return psMarkdown;

            // Lone CR and CRLF both become LF first, so no line keeps a trailing CR that would
            // hide a two-space hard break.
            string[] lsLines = psMarkdown.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

            List<string> lsOut = new List<string>();
            StringBuilder lOParagraph = new StringBuilder();

            void fFlush()
            {
                if (lOParagraph.Length > 0)
                {
                    lsOut.Add(lOParagraph.ToString());
                    lOParagraph.Clear();
                }
            }

            bool lbInFence = false;

            for (int i = 0; i < lsLines.Length; i++)
            {
                string lsLine = lsLines[i];

                // The fence line itself is dropped. Any fence flips the same flag, so ~~~ can
                // close ``` and an unclosed fence turns the rest of the document into code.
                if (msFence.IsMatch(lsLine))
                {
                    fFlush();
                    lbInFence = !lbInFence;
                    continue;
                }

                if (lbInFence)
                {
                    // Fenced lines are escaped but skip inline markup, so asterisks and backticks
                    // in code stay literal.
                    lsOut.Add("    " + fEscape(lsLine));
                    continue;
                }

                if (lsLine.Trim().Length == 0)
                {
                    fFlush();

                    // Runs of blank lines collapse to one empty line, and none is added at the
                    // very start.
                    if (lsOut.Count > 0 && lsOut[lsOut.Count - 1].Length > 0) lsOut.Add(string.Empty);

                    continue;
                }

                Match lOHeading;

                if ((lOHeading = msHeading.Match(lsLine)).Success)
                {
                    fFlush();
                    lsOut.Add("<b><color=#" + psAccentHex + ">" + fInline(lOHeading.Groups[2].Value) + "</color></b>");
                    continue;
                }

                // Rules are tested before bullets because "* * *" and "- - -" also match the
                // bullet pattern.
                if (msRule.IsMatch(lsLine))
                {
                    fFlush();
                    // A horizontal rule renders as a blank line.
                    lsOut.Add(string.Empty);
                    continue;
                }

                Match lOBullet;

                if ((lOBullet = msBullet.Match(lsLine)).Success)
                {
                    fFlush();
                    lsOut.Add(fIndent(lOBullet.Groups[1].Value) + "\u2022 " + fInline(lOBullet.Groups[2].Value));
                    continue;
                }

                Match lONumbered;

                if ((lONumbered = msNumbered.Match(lsLine)).Success)
                {
                    fFlush();
                    // The number is kept as written; a ")" delimiter is shown as ".".
                    lsOut.Add(
                        fIndent(lONumbered.Groups[1].Value) +
                        lONumbered.Groups[2].Value +
                        ". " +
                        fInline(lONumbered.Groups[3].Value));
                    continue;
                }

                Match lOQuote;

                if ((lOQuote = msQuote.Match(lsLine)).Success)
                {
                    fFlush();
                    lsOut.Add("    <i>" + fInline(lOQuote.Groups[1].Value) + "</i>");
                    continue;
                }

                // A line ending in two spaces is a hard break in Markdown.
                bool lbHardBreak = lsLine.EndsWith("  ");

                // Plain lines of one paragraph are joined with single spaces into one output line.
                string lsInline = fInline(lsLine.Trim());

                if (lOParagraph.Length > 0) lOParagraph.Append(' ');

                lOParagraph.Append(lsInline);

                // Flushing here makes the next line start a new output line.
                if (lbHardBreak) fFlush();
            }

            fFlush();

            // Trailing blank lines only ever leak into the panel's padding.
            while (lsOut.Count > 0 && lsOut[lsOut.Count - 1].Length == 0) lsOut.RemoveAt(lsOut.Count - 1);

            return string.Join("\n", lsOut);

        }

        /// <summary>
        /// Up to three leading spaces, one to six hashes and a space; closing hashes are dropped,
        /// so "## Title ##" gives "Title".
        /// </summary>
        private static readonly Regex msHeading = new Regex(@"^\s{0,3}(#{1,6})\s+(.*?)\s*#*\s*$");
        private static readonly Regex msBullet = new Regex(@"^(\s*)[-*+]\s+(.*)$");
        private static readonly Regex msNumbered = new Regex(@"^(\s*)(\d+)[.)]\s+(.*)$");
        private static readonly Regex msQuote = new Regex(@"^\s{0,3}>\s?(.*)$");
        /// <summary>
        /// Three or more of one character, with spaces allowed between: "---", "* * *", "___".
        /// </summary>
        private static readonly Regex msRule = new Regex(@"^\s{0,3}([-*_])(\s*\1){2,}\s*$");
        /// <summary>
        /// Only the start is checked, so an info string such as ```csharp still opens a fence.
        /// </summary>
        private static readonly Regex msFence = new Regex(@"^\s{0,3}(```|~~~)");
        private static readonly Regex msImage = new Regex(@"!\[([^\]]*)\]\([^)]*\)");
        private static readonly Regex msLink = new Regex(@"\[([^\]]+)\]\(([^)\s]+)(\s+""[^""]*"")?\)");
        private static readonly Regex msBold = new Regex(@"\*\*(?=\S)(.+?)(?<=\S)\*\*");
        /// <summary>
        /// The lookarounds leave "**" and asterisks inside words untouched.
        /// </summary>
        private static readonly Regex msItalic = new Regex(@"(?<![*\w])\*(?=[^\s*])(.+?)(?<=[^\s*])\*(?![*\w])");
        private static readonly Regex msCode = new Regex(@"`([^`]+)`");
        private static readonly Regex msUnityTag = new Regex(@"<(/?)(b|i|size|color|material|quad)\b", RegexOptions.IgnoreCase);

        /// <summary>Four spaces for every two columns of the source's indentation, since rich text has no tab stops.</summary>
        private static string fIndent(
            string psLeading)
        {
            // A tab counts as two columns and odd columns are dropped: three spaces give four,
            // four spaces give eight.
            return new string(' ', psLeading.Replace("\t", "  ").Length / 2 * 4);
        }

        private static string fInline(
            string psText)
        {
            // Escaping comes first so the tags added below are not escaped themselves.
            string lsText = fEscape(psText);

            lsText = msCode.Replace(lsText, "$1");
            // Images go before links; otherwise "![a](b)" would be read as a link and leave a
            // stray "!".
            lsText = msImage.Replace(lsText, "$1");
            // A link whose text equals its URL shows once, otherwise as "text (url)". A quoted
            // title is dropped.
            lsText = msLink.Replace(lsText, m => m.Groups[1].Value == m.Groups[2].Value ? m.Groups[1].Value : m.Groups[1].Value + " (" + m.Groups[2].Value + ")");
            lsText = msBold.Replace(lsText, "<b>$1</b>");
            lsText = msItalic.Replace(lsText, "<i>$1</i>");

            // Backslash escapes are removed only for *, # and `, after the patterns have run.
            return lsText.Replace("\\*", "*").Replace("\\#", "#").Replace("\\`", "`");
        }

        private static string fEscape(
            string psText)
        {
            // A space after "<" stops TextMeshPro reading it as a tag: "<b>" becomes "< b>".
            return msUnityTag.Replace(psText, "< $1$2");
        }

    }
}
