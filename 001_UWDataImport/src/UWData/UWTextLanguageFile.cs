/*
 * Reads and writes translation files of one `id TAB text' line per entry, backslash escapes
 * keeping tabs and line breaks inside one line. Parse checks each line against the English text
 * from UWText: the id must be known, the placeholder set must fit the English one, and an extended
 * form must compile; a failing line is skipped and described in Problems, while accepted lines go
 * into Texts. Write and Escape produce files that Parse and Unescape read back. LeftOut names the
 * English placeholders a translation drops.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData;

public sealed class UWTextLanguageFile
{
    /// <summary>
    /// Holds only lines that passed every check, keyed by id.
    /// </summary>
    public readonly Dictionary<String, String> Texts = new();
    /// <summary>
    /// Each message starts with the one-based line number.
    /// </summary>
    public readonly List<String> Problems = new();

    /// <summary>
    /// Reads a file, `#'-lines and empty ones skipped, the rest `id TAB text'.
    /// Unknown ids, a lost or added placeholder and an extended form that will
    /// not compile each become a problem rather than a text. An id given twice
    /// is reported and the later text counts.
    /// </summary>
    public static UWTextLanguageFile Parse(string psContent)
    {
        UWTextLanguageFile tOFile = new();
        // Empty content gives a file with no texts and no problems.
        if (String.IsNullOrEmpty(psContent))
        {
            return tOFile;
        }
        // A leading byte order mark is dropped, and the CR trimmed below lets CRLF files read like
        // LF files.
        String[] tLines = psContent.TrimStart('\uFEFF').Split('\n');
        for (int i = 0; i < tLines.Length; i++)
        {
            String tLine = tLines[i].TrimEnd('\r');
            if (tLine.Length == 0 || tLine[0] == '#')
            {
                continue;
            }
            int tTab = tLine.IndexOf('\t');
            // A missing tab and a tab in first place, which leaves no id, are both problems.
            if (tTab <= 0)
            {
                tOFile.Problems.Add("line " + (i + 1) + ": no id and TAB");
                continue;
            }
            String tId = tLine.Substring(0, tTab).Trim();
            // Unescaped before checking, so placeholders are compared in the real text.
            String tText = Unescape(tLine.Substring(tTab + 1));
            String tEnglish = UWText.English(tId);
            if (tEnglish == null)
            {
                tOFile.Problems.Add("line " + (i + 1) + ": unknown id " + tId);
                continue;
            }
            String tSet = UWText.PlaceholderSet(tText);
            String tEnglishSet = UWText.PlaceholderSet(tEnglish);
            // Fragment texts may leave placeholders out, words may only use number 0.
            if (!(UWTextFragments.TakesFragments(tId) ? fSubset(tSet, tEnglishSet) : UWTextFragments.IsWord(tId) ? fSubset(tSet, "0") : tSet == tEnglishSet))
            {
                tOFile.Problems.Add("line " + (i + 1) + ": " + tId + " has other placeholders than the English");
                continue;
            }
            String tSyntax = fSyntaxError(tText);
            if (tSyntax != null)
            {
                tOFile.Problems.Add("line " + (i + 1) + ": " + tId + " " + tSyntax);
                continue;
            }
            if (tOFile.Texts.ContainsKey(tId))
            {
                // The duplicate is reported but still stored below, overwriting the earlier text.
                tOFile.Problems.Add("line " + (i + 1) + ": " + tId + " again, the later text counts");
            }
            tOFile.Texts[tId] = tText;
        }
        return tOFile;
    }

    private static bool fSubset(string psSet, string psOf)
    {
        // An empty set is a subset of anything; a non-empty set against an empty one fails, as ""
        // splits to one empty part.
        if (psSet.Length == 0)
        {
            return true;
        }
        HashSet<string> tOf = new(psOf.Split(','));
        foreach (String tPart in psSet.Split(','))
        {
            if (!tOf.Contains(tPart))
            {
                return false;
            }
        }
        return true;
    }

    // The first error an extended text has, null when it compiles.
    private static string fSyntaxError(string psText)
    {
        if (!UWMessageFormat.IsExtended(psText))
        {
            return null;
        }
        // Only errors stop the text; other problems UWMessageFormat reports are ignored.
        foreach (UWMessageFormat.Problem tOProblem in UWMessageFormat.Check(psText))
        {
            if (tOProblem.IsError)
            {
                return tOProblem.Message;
            }
        }
        return null;
    }

    /// <summary>
    /// The English placeholders whose number does not occur in the translated
    /// text, comma-joined. Empty when all are there.
    /// </summary>
    public static string LeftOut(string psId, string psText)
    {
        String tEnglish = UWText.English(psId);
        if (tEnglish == null || psText == null)
        {
            return String.Empty;
        }
        HashSet<string> tHad = new(UWText.PlaceholderSet(psText).Split(','));
        List<string> tOMissing = new();
        // English "0,2" against a text with "2" gives "0"; the empty part from a set with no
        // placeholders is skipped.
        foreach (String tIndex in UWText.PlaceholderSet(tEnglish).Split(','))
        {
            if (tIndex.Length > 0 && !tHad.Contains(tIndex))
            {
                tOMissing.Add(tIndex);
            }
        }
        return String.Join(",", tOMissing);
    }

    public static string Write(IEnumerable<string> pOIds, Func<string, string> pOText)
    {
        StringBuilder tBuilder = new();
        foreach (String tId in pOIds)
        {
            String tText = pOText(tId);
            if (tText == null)
            {
                // Ids with no text are left out, so the file holds only texts that exist.
                continue;
            }
            tBuilder.Append(tId).Append('\t').Append(Escape(tText)).Append('\n');
        }
        return tBuilder.ToString();
    }

    public static string Escape(string psText)
    {
        // Backslashes are doubled first so the escapes added afterwards are not doubled; carriage
        // returns are dropped, so they do not survive a round trip.
        return psText.Replace("\\", "\\\\").Replace("\r", String.Empty).Replace("\n", "\\n").Replace("\t", "\\t");
    }

    public static string Unescape(string psText)
    {
        // Text without a backslash is returned as is.
        if (psText.IndexOf('\\') < 0)
        {
            return psText;
        }
        StringBuilder tBuilder = new(psText.Length);
        for (int i = 0; i < psText.Length; i++)
        {
            char tChar = psText[i];
            // A backslash at the very end is kept literally.
            if (tChar != '\\' || i + 1 >= psText.Length)
            {
                tBuilder.Append(tChar);
                continue;
            }
            char tNext = psText[++i];
            if (tNext == 'n')
            {
                tBuilder.Append('\n');
            }
            else if (tNext == 't')
            {
                tBuilder.Append('\t');
            }
            else if (tNext == '\\')
            {
                tBuilder.Append('\\');
            }
            else
            {
                // An unknown escape keeps both characters, so "\x" stays "\x".
                tBuilder.Append('\\').Append(tNext);
            }
        }
        return tBuilder.ToString();
    }
}
