using System;
using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The <see cref="UWTextLanguageFile"/> template a translator starts from - the game's
    /// own core texts [UWText] in English, one id and text per line, and the merge of a
    /// translator's file with the current texts.
    /// </summary>
    public static class UWTextTemplate
    {
        public sealed class Result
        {
            /// <summary>
            /// The updated language file: the comments at the top, then every known id in the
            /// game's order - a line the file had is kept with the comments above it, a
            /// missing one is added commented out in English - then the lines with ids no
            /// longer known, marked obsolete, and the comments from the file's end.
            /// </summary>
            public string Text;
            public int Kept;
            public readonly List<string> Added = new List<string>();
            public readonly List<string> Obsolete = new List<string>();
            public readonly List<string> Problems = new List<string>();
        }

        private sealed class Line
        {
            public string Id;
            public string RawText;
            public readonly List<string> Above = new List<string>();
        }

        public const string Header = "# Underworld Revisited's own texts: id TAB text (\\n a line break)\n";
        public const string NewPrefix = "# ";
        public const string ObsoletePrefix = "# obsolete: ";

        public static string English()
        {
            return Header + UWTextLanguageFile.Write(UWText.TextIds, UWText.English);
        }

        /// <summary>
        /// Merge the file a translator already started with the game's texts. A line without
        /// an id and TAB is dropped, an id given twice keeps its later text; the problems that
        /// <see cref="UWTextLanguageFile.Parse"/> finds besides are reported as well.
        /// </summary>
        public static Result Update(string psExisting)
        {
            var oResult = new Result();
            var oLines = new Dictionary<string, Line>(StringComparer.Ordinal);
            var oAll = new List<Line>();
            List<string> oTop = null;
            var oPending = new List<string>();
            // The byte-order mark is stripped and CRLF becomes LF. One final line end is dropped
            // so it doesn't come back as a trailing blank comment line.
            string sText = (psExisting ?? string.Empty).TrimStart('\uFEFF').Replace("\r\n", "\n");
            if (sText.EndsWith("\n", StringComparison.Ordinal))
                sText = sText.Substring(0, sText.Length - 1);
            string[] asFileLines = sText.Length == 0 ? new string[0] : sText.Split('\n');
            for (int iLine = 0; iLine < asFileLines.Length; iLine++)
            {
                string sLine = asFileLines[iLine].TrimEnd('\r');
                // Blank and # lines wait in oPending and go above the next entry. A "#
                // id<TAB>text" line written as new is dropped, as a missing id is written again.
                if (sLine.Length == 0 || sLine[0] == '#')
                {
                    int iNewTab = sLine.IndexOf('\t');
                    if (sLine.StartsWith(NewPrefix, StringComparison.Ordinal) && iNewTab > NewPrefix.Length)
                    {
                        string sNewId = sLine.Substring(NewPrefix.Length, iNewTab - NewPrefix.Length);
                        if (UWText.HasText(sNewId)
                            && sLine == fNewLine(sNewId))
                            continue;
                    }
                    oPending.Add(sLine);
                    continue;
                }
                int iTab = sLine.IndexOf('\t');
                // 0 means the TAB is in column 0, so the id would be empty.
                if (iTab <= 0)
                {
                    oResult.Problems.Add("line " + (iLine + 1) + ": no id and TAB - dropped");
                    continue;
                }
                // The comments before the first entry become the block at the top of the file.
                if (oTop == null)
                {
                    oTop = new List<string>(oPending);
                    oPending.Clear();
                }
                // The id is trimmed, but the text is kept exactly as written, escapes included.
                var oEntry = new Line { Id = sLine.Substring(0, iTab).Trim(), RawText = sLine.Substring(iTab + 1) };
                oEntry.Above.AddRange(oPending);
                oPending.Clear();
                // With a repeated id the later line takes the place of the earlier one. The
                // earlier line's comments are kept, ahead of the later line's own.
                if (oLines.TryGetValue(oEntry.Id, out var oKept))
                {
                    oResult.Problems.Add("line " + (iLine + 1) + ": " + oEntry.Id + " again, the later text kept");
                    oAll.Remove(oKept);
                    oEntry.Above.InsertRange(0, oKept.Above);
                }
                oLines[oEntry.Id] = oEntry;
                oAll.Add(oEntry);
            }
            // A file with no entries puts all its comments at the top.
            if (oTop == null)
            {
                oTop = new List<string>(oPending);
                oPending.Clear();
            }
            //~ The file parser's own problems, other than those already reported above.
            var oWritten = UWTextLanguageFile.Parse(psExisting);
            foreach (string sProblem in oWritten.Problems)
            {
                if (sProblem.IndexOf(": unknown id ", StringComparison.Ordinal) < 0
                    && sProblem.IndexOf(" again, ", StringComparison.Ordinal) < 0
                    && sProblem.IndexOf(": no id and TAB", StringComparison.Ordinal) < 0)
                    oResult.Problems.Add(sProblem + " - kept as it is; the game shows the English");
            }
            var oFile = new StringBuilder();
            fAppend(oFile, oTop);
            // The output follows the order of UWText.TextIds, not the file's order.
            foreach (string sId in UWText.TextIds)
            {
                if (oLines.TryGetValue(sId, out var oEntry))
                {
                    fAppend(oFile, oEntry.Above);
                    oFile.Append(oEntry.Id).Append('\t').Append(oEntry.RawText).Append('\n');
                    oResult.Kept++;
                }
                else
                {
                    // A missing id is written commented out in English, so it stays inactive until
                    // the translator removes the prefix.
                    oFile.Append(fNewLine(sId)).Append('\n');
                    oResult.Added.Add(sId);
                }
            }
            // Obsolete lines keep the order they had in the file.
            foreach (var oEntry in oAll)
            {
                if (UWText.HasText(oEntry.Id))
                    continue;
                fAppend(oFile, oEntry.Above);
                oFile.Append(ObsoletePrefix).Append(oEntry.Id).Append('\t').Append(oEntry.RawText).Append('\n');
                oResult.Obsolete.Add(oEntry.Id);
            }
            // The comments after the last entry stay at the end.
            fAppend(oFile, oPending);
            oResult.Text = oFile.ToString();
            return oResult;
        }

        private static void fAppend(StringBuilder pOText, List<string> plsLines)
        {
            // Every line ends with LF, so the written file has no CR at all.
            foreach (string sLine in plsLines)
                pOText.Append(sLine).Append('\n');
        }

        // The commented-out English line written for an id the file lacks.
        private static string fNewLine(string psId)
        {
            return NewPrefix + psId + "\t" + UWTextLanguageFile.Escape(UWText.English(psId));
        }
    }
}
