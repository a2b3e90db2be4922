using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The pure logic of wrapping text into lines that fit a pixel width - no image, no game
    /// code.
    /// </summary>
    public static class UWTextLayout
    {
        public const int CharacterSpacing = 0; //~ No character spacing - spaces have their own width.
        public const int LineSpacing = 0; //~ No leading - the next line starts at the glyph height.

        /// <summary>
        /// The text as shown: the doubled quote marks become straight double quotes, the ^
        /// markers go, underscores become spaces and trailing line ends are cut.
        /// </summary>
        public static string CleanText(string psText)
        {
            if (string.IsNullOrEmpty(psText))
                return string.Empty;
            // Only paired quote marks become a double quote, so a lone backtick or apostrophe
            // stays as it is. Only line ends are trimmed, and only at the end.
            return psText.Replace("``", "\"").Replace("''", "\"").Replace("^", string.Empty).Replace("_", " ").TrimEnd('\r', '\n');
        }

        /// <summary>
        /// Wrap a text at word boundaries so that each line fits [piMaxWidth]; a word that is
        /// too long for a line of its own stays whole. A text holding a character that may
        /// break anywhere is wrapped by <see cref="WrapTextBetweenCharacters"/> instead.
        /// </summary>
        public static List<string> WrapText(UWFont pOFont, string psText, int piMaxWidth)
        {
            var oLines = new List<string>();
            if (pOFont == null || !pOFont.IsLoaded || string.IsNullOrEmpty(psText))
                return oLines;

            // One such character anywhere sends the whole text to the per-character wrapper.
            if (fHasBreakAnywhere(psText))
                return WrapTextBetweenCharacters(pOFont, psText, piMaxWidth);

            // Splitting on single spaces turns a doubled space into an empty word. That empty word
            // still adds its space to the line.
            var asWords = psText.Split(' ');
            string sLine = string.Empty;
            bool bFirst = true;
            foreach (string sWord in asWords)
            {
                string sCandidate = bFirst ? sWord : sLine + " " + sWord;
                bFirst = false;
                // A line is closed only when it already holds something. So a word wider than
                // piMaxWidth still gets a line of its own, wider than the limit, and is neither
                // split nor dropped.
                if (pOFont.MeasureText(sCandidate) > piMaxWidth && sLine.Length > 0)
                {
                    oLines.Add(sLine);
                    sLine = sWord;
                }
                else
                    sLine = sCandidate;
            }
            if (sLine.Length > 0)
                oLines.Add(sLine);
            return oLines;
        }

        /// <summary>
        /// Punctuation a line must not start with, and opening marks a line must not end with.
        /// </summary>
        private const string NoBreakBefore = "、。，．！？：；」』）】〕〉》ー・…";
        private const string NoBreakAfter = "「『（【〔〈《";

        /// <summary>
        /// Whether a line may break on either side of this character: the CJK blocks from
        /// U+2E80 to U+9FFF, the compatibility ideographs U+F900 to U+FAFF and the fullwidth
        /// and halfwidth forms U+FF00 to U+FFEF.
        /// </summary>
        public static bool IsBreakAnywhere(char pcChar)
        {
            return (pcChar >= 0x2E80 && pcChar <= 0x9FFF) || (pcChar >= 0xF900 && pcChar <= 0xFAFF)
                || (pcChar >= 0xFF00 && pcChar <= 0xFFEF);
        }

        private static bool fHasBreakAnywhere(string psText)
        {
            foreach (char cChar in psText)
            {
                if (IsBreakAnywhere(cChar))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Wrap a text so that a line may also break next to any character of
        /// <see cref="IsBreakAnywhere"/>, the way of scripts without spaces between words - but
        /// never before a character of NoBreakBefore nor after one of NoBreakAfter. Other
        /// characters break only at spaces, as in <see cref="WrapText"/>.
        /// </summary>
        public static List<string> WrapTextBetweenCharacters(UWFont pOFont, string psText, int piMaxWidth)
        {
            var oLines = new List<string>();
            if (pOFont == null || !pOFont.IsLoaded || string.IsNullOrEmpty(psText))
                return oLines;

            string sLine = string.Empty;
            bool bFirst = true;
            foreach (var sWord in psText.Split(' '))
            {
                int iStart = 0;
                // Math.Max(1, ...) runs an empty word once, so a doubled space still adds a blank
                // to the line.
                for (int iChar = 1; iChar <= Math.Max(1, sWord.Length); iChar++)
                {
                    // && binds tighter than ||. A word's end always breaks. Inside a word, a break
                    // needs a CJK character on one side and must not come before a closing mark or
                    // after an opening mark, so "「字」" stays together.
                    bool bBreak = iChar >= sWord.Length || (IsBreakAnywhere(sWord[iChar - 1]) || IsBreakAnywhere(sWord[iChar]))
                        && NoBreakBefore.IndexOf(sWord[iChar]) < 0 && NoBreakAfter.IndexOf(sWord[iChar - 1]) < 0;
                    if (bBreak)
                    {
                        string sChunk = sWord.Substring(iStart, Math.Min(iChar, sWord.Length) - iStart);
                        // Only a word's first chunk gets the separating space. Later chunks of the
                        // same word join without one.
                        string sCandidate = bFirst ? sChunk : sLine + (iStart == 0 ? " " : string.Empty) + sChunk;
                        bFirst = false;
                        if (pOFont.MeasureText(sCandidate) > piMaxWidth && sLine.Length > 0)
                        {
                            oLines.Add(sLine);
                            sLine = sChunk;
                        }
                        else
                            sLine = sCandidate;
                        iStart = iChar;
                    }
                }
            }
            if (sLine.Length > 0)
                oLines.Add(sLine);
            return oLines;
        }
    }
}
