/*
 * Reads a rules file into a UWRules object and writes one back out. Apply hands the text to the
 * private Parser, which either turns the top-level object into key-value pairs in file order or
 * throws a FormatException. Only after that does each pair go through UWRules.Find and fTake,
 * which checks the value's kind and range and writes it through the entry. ApplyFile adds reading
 * from disk. Write prints every entry's current value through fFormat in a form the Parser reads
 * back, and UWRulesReport collects what was taken and what was rejected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UWDataImport.UWData
{
    // The data folder's rules.json: "name": value, with // and /* */ comments allowed. A key left out keeps
    // the original's value; a key the program does not know, a value of the wrong kind and a value outside
    // the rule's range are listed as problems, never silently taken. UWRules.Entries is the meaning of each
    // rule; Write prints it as the comments of a rules.json.
    public static class UWRulesJson
    {
        public const string FileName = "rules.json";

        /// <summary>
        /// Parsing ends before the first rule is set, so text that fails to parse changes nothing
        /// and leaves Applied empty. After parsing, each pair is judged on its own, and a bad pair
        /// costs only its own rule. A null text reads as empty and fails with "the file ends too
        /// early (expected {)".
        /// </summary>
        public static UWRulesReport Apply(UWRules pORules, string psJson, string psSource = "rules.json")
        {
            UWRulesReport loReport = new UWRulesReport { Source = psSource, Found = true };
            List<KeyValuePair<string, object>> loPairs;
            try
            {
                loPairs = new Parser(psJson ?? string.Empty).ReadObject();
            }
            catch (FormatException loException)
            {
                loReport.Error = loException.Message;
                return loReport;
            }

            // Only known keys enter this set, compared with exact case, so every repeat of a known
            // key adds one "given twice" note.
            HashSet<string> loGiven = new HashSet<string>(StringComparer.Ordinal);
            foreach (KeyValuePair<string, object> loPair in loPairs)
            {
                UWRuleEntry loEntry = UWRules.Find(loPair.Key);
                if (loEntry == null)
                {
                    loReport.Problems.Add(fUnknown(loPair.Key));
                    continue;
                }
                // A repeated key still goes on to fTake, which overwrites the earlier value if the
                // later one passes its checks.
                if (!loGiven.Add(loPair.Key))
                    loReport.Problems.Add(loPair.Key + ": given twice, the last one counts");
                string lsProblem = fTake(pORules, loEntry, loPair.Value);
                // A rejected value leaves the field as it was before this pair. A key that is
                // taken more than once is listed in Applied only once.
                if (lsProblem != null)
                    loReport.Problems.Add(loPair.Key + ": " + lsProblem + " - the default stays");
                else if (!loReport.Applied.Contains(loPair.Key))
                    loReport.Applied.Add(loPair.Key);
            }
            return loReport;
        }

        // The file is optional: a missing one means the original's rules (Found is false).
        public static UWRulesReport ApplyFile(UWRules pORules, string psPath)
        {
            // With no path, or no file at the path, Found is false and the rules are not touched.
            if (string.IsNullOrEmpty(psPath) || !File.Exists(psPath))
                return new UWRulesReport { Source = psPath, Found = false };
            string lsJson;
            try
            {
                // Any read failure, not only a missing file, becomes Error with Found true, so
                // Summary reports the file as not used.
                lsJson = File.ReadAllText(psPath);
            }
            catch (Exception loException)
            {
                return new UWRulesReport { Source = psPath, Found = true, Error = "not readable: " + loException.Message };
            }
            return Apply(pORules, lsJson, psPath);
        }

        /// <summary>
        /// Suggests the first entry whose key matches when case is ignored. If an entry's key were
        /// Lair, a file key lair would read "lair: unknown key (did you mean Lair?)". A key that
        /// differs in its letters gets no suggestion.
        /// </summary>
        private static string fUnknown(string psKey)
        {
            foreach (UWRuleEntry loEntry in UWRules.Entries)
            {
                if (string.Equals(loEntry.Key, psKey, StringComparison.OrdinalIgnoreCase))
                    return psKey + ": unknown key (did you mean " + loEntry.Key + "?)";
            }
            return psKey + ": unknown key";
        }

        // Null if the value kind and the allowed range fit the rule, else what is wrong with it.
        private static string fTake(UWRules pORules, UWRuleEntry pOEntry, object pOValue)
        {
            if (pOEntry.ValueType == typeof(bool))
            {
                // A JSON null, number or text fails here; neither 0/1 nor a quoted "true" stands
                // in for a truth value.
                if (!(pOValue is bool loFlag))
                    return "wants true or false";
                pOEntry.SetValue(pORules, loFlag);
                return null;
            }
            if (pOEntry.ValueType == typeof(int))
            {
                string lsProblem = fToInt(pOValue, pOEntry.Minimum, pOEntry.Maximum, out int liValue);
                if (lsProblem != null)
                    return lsProblem;
                pOEntry.SetValue(pORules, liValue);
                return null;
            }
            if (pOEntry.ValueType == typeof(int[]))
            {
                // The rule's current array sets the count the file must give: for a rule holding
                // 16 numbers, a list of 15 reads "wants 16 numbers, not 15".
                int[] loCurrent = (int[])pOEntry.GetValue(pORules);
                if (!(pOValue is List<object> loList))
                    return "wants a list of " + loCurrent.Length + " whole numbers";
                if (loList.Count != loCurrent.Length)
                    return "wants " + loCurrent.Length + " numbers, not " + loList.Count;
                // The values go into a new array, which replaces the old one whole. The first bad
                // element rejects the whole list, and its 0-based index appears in the message, as
                // in "entry 2 must be at least 0".
                int[] liValues = new int[loList.Count];
                for (int liIndex = 0; liIndex < loList.Count; liIndex++)
                {
                    string lsProblem = fToInt(loList[liIndex], pOEntry.Minimum, pOEntry.Maximum, out liValues[liIndex]);
                    if (lsProblem != null)
                        return "entry " + liIndex + " " + lsProblem;
                }
                pOEntry.SetValue(pORules, liValues);
                return null;
            }
            // Only bool, int and int[] rules can be set from the file.
            return "has a kind of value the file cannot set";
        }

        /// <summary>
        /// piValue is 0 on any failure. For example, 2.5 gives "wants a whole number", 3000000000
        /// gives "is out of range" because it fits a long but not an int, and -1 against Minimum 0
        /// gives "must be at least 0".
        /// </summary>
        private static string fToInt(object pOValue, int piMinimum, int piMaximum, out int piValue)
        {
            piValue = 0;
            if (pOValue is NotWhole)
                return "wants a whole number";
            if (!(pOValue is long loNumber))
                return "wants a whole number";
            if (loNumber < int.MinValue || loNumber > int.MaxValue)
                return "is out of range";
            if (loNumber < piMinimum)
                return "must be at least " + piMinimum.ToString(CultureInfo.InvariantCulture);
            if (loNumber > piMaximum)
                return "must be at most " + piMaximum.ToString(CultureInfo.InvariantCulture);
            piValue = (int)loNumber;
            return null;
        }

        // Every rule with its current value; with meanings, the note of each rule stands above it.
        public static string Write(UWRules pORules, bool pbMeanings, UWGame peGame)
        {
            StringBuilder loBuilder = new StringBuilder();
            IReadOnlyList<UWRuleEntry> loEntries = UWRules.Entries;
            bool lbUw2 = peGame == UWGame.Uw2;
            // CreateOriginal gives a fresh rule set to compare against. Values are compared by
            // their printed form, so an array counts as different if any one element differs.
            UWRules loReference = lbUw2 ? UWRules.CreateOriginal() : null;
            if (pbMeanings)
            {
                if (lbUw2)
                {
                    loBuilder.Append("// The rule set of Underworld Revisited for Ultima Underworld II at its original's values\n");
                    loBuilder.Append("// (uwdump rules-template --game uw2). To change a rule, put its line into rules.json in the UW2 folder\n");
                    loBuilder.Append("// beside settings.json; a key left out keeps the original's value. The file is read when a game starts\n");
                    loBuilder.Append("// or is loaded. The second game reads the same keys, but much of its rules is still code of its own,\n");
                    loBuilder.Append("// so not every key changes it yet. A key whose value is not the first game's names that value.\n");
                }
                else
                {
                    loBuilder.Append("// The rule set of Underworld Revisited at the original's values (uwdump rules-template).\n");
                    loBuilder.Append("// To change a rule, put its line into rules.json in the UW1 folder beside settings.json; a key left out\n");
                    loBuilder.Append("// keeps the original's value. The file is read when a game starts or is loaded.\n");
                }
            }
            loBuilder.Append("{\n");
            for (int liIndex = 0; liIndex < loEntries.Count; liIndex++)
            {
                UWRuleEntry loEntry = loEntries[liIndex];
                if (pbMeanings)
                {
                    loBuilder.Append("  // ").Append(loEntry.Meaning);
                    // For the second game, the first game's value is named where it differs.
                    string lsOriginal = loReference != null ? fFormat(loEntry.GetValue(loReference)) : null;
                    // For example, a rule at 4 here and 3 in the reference gets "(The first game:
                    // 3.)" at the end of its meaning line.
                    if (lsOriginal != null && lsOriginal != fFormat(loEntry.GetValue(pORules)))
                        loBuilder.Append(" (The first game: ").Append(lsOriginal).Append(".)");
                    loBuilder.Append('\n');
                }
                loBuilder.Append("  \"").Append(loEntry.Key).Append("\": ").Append(fFormat(loEntry.GetValue(pORules)));
                if (liIndex < loEntries.Count - 1)
                    loBuilder.Append(',');
                loBuilder.Append('\n');
            }
            return loBuilder.Append("}\n").ToString();
        }

        /// <summary>
        /// Handles the three kinds fTake accepts; anything that is neither a bool nor an int[] is
        /// unboxed as an int.
        /// </summary>
        private static string fFormat(object pOValue)
        {
            if (pOValue is bool)
                return (bool)pOValue ? "true" : "false";
            if (pOValue is int[] loList)
            {
                StringBuilder loBuilder = new StringBuilder("[");
                for (int liIndex = 0; liIndex < loList.Length; liIndex++)
                {
                    if (liIndex > 0)
                        loBuilder.Append(", ");
                    loBuilder.Append(loList[liIndex].ToString(CultureInfo.InvariantCulture));
                }
                return loBuilder.Append(']').ToString();
            }
            return ((int)pOValue).ToString(CultureInfo.InvariantCulture);
        }

        // The few of JSON's kinds the file uses: objects, lists, double-quoted texts, whole numbers, truth
        // values. A number with a fraction still reads (as a NotWhole), so a key set to one is reported and
        // not turned into something the file never said. // and /* */ comments are skipped where whitespace
        // may stand; commas are free after the last entry of a list or object.
        private sealed class NotWhole
        {
        }

        /// <summary>
        /// Recursive descent over one string with a single cursor, miAt. Each f method starts at
        /// the cursor and leaves it just past what it read. Every error is a FormatException, which
        /// Apply turns into the report's Error.
        /// </summary>
        private sealed class Parser
        {
            private readonly string msText;
            private int miAt;

            public Parser(string psText)
            {
                msText = psText;
            }

            // Keys and values of the top level object, in the file's order.
            public List<KeyValuePair<string, object>> ReadObject()
            {
                fSkip();
                // A byte-order mark before the object is skipped.
                if (miAt < msText.Length && msText[miAt] == '\uFEFF')
                {
                    miAt++;
                    fSkip();
                }
                List<KeyValuePair<string, object>> loPairs = fObject();
                fSkip();
                // Anything but whitespace and comments after the closing brace fails, for example
                // a second object.
                if (miAt < msText.Length)
                    throw fError("unexpected text after the closing }");
                return loPairs;
            }

            /// <summary>
            /// Serves the top level and nested objects alike. A nested object reaches fTake as a
            /// list of pairs and is rejected there as the wrong kind. After a comma the loop comes
            /// back to skip and may meet } at once, which is what lets a comma follow the last
            /// entry.
            /// </summary>
            private List<KeyValuePair<string, object>> fObject()
            {
                fExpect('{');
                List<KeyValuePair<string, object>> loPairs = new List<KeyValuePair<string, object>>();
                while (true)
                {
                    fSkip();
                    if (fPeek() == '}')
                    {
                        miAt++;
                        return loPairs;
                    }
                    if (fPeek() != '"')
                        throw fError("expected a key in double quotes or }");
                    string lsKey = fString();
                    fSkip();
                    fExpect(':');
                    fSkip();
                    loPairs.Add(new KeyValuePair<string, object>(lsKey, fValue()));
                    fSkip();
                    if (fPeek() == ',')
                        miAt++;
                    else if (fPeek() != '}')
                        throw fError("expected , or } after the value of " + lsKey);
                }
            }

            private object fValue()
            {
                // Dispatches on the first character alone, so t, f and n must then spell the whole
                // word. A null yields a null value, which every rule kind rejects later.
                switch (fPeek())
                {
                    case '"':
                        return fString();
                    case '[':
                        return fList();
                    case '{':
                        return fObject();
                    case 't':
                        fWord("true");
                        return true;
                    case 'f':
                        fWord("false");
                        return false;
                    case 'n':
                        fWord("null");
                        return null;
                    default:
                        if (fPeek() == '-' || (fPeek() >= '0' && fPeek() <= '9'))
                            return fNumber();
                        throw fError("expected a value");
                }
            }

            /// <summary>
            /// Works like fObject: a trailing comma is allowed, but a leading comma or two commas
            /// in a row reach fValue and fail with "expected a value".
            /// </summary>
            private List<object> fList()
            {
                fExpect('[');
                List<object> loList = new List<object>();
                while (true)
                {
                    fSkip();
                    if (fPeek() == ']')
                    {
                        miAt++;
                        return loList;
                    }
                    loList.Add(fValue());
                    fSkip();
                    if (fPeek() == ',')
                        miAt++;
                    else if (fPeek() != ']')
                        throw fError("expected , or ] in a list");
                }
            }

            // A whole number reads as long; one with a fraction or an exponent as a NotWhole, which fits no
            // rule; a digit run longer than long holding its sign clamps (it is out of range anyway).
            private object fNumber()
            {
                // "12" reads as 12. "1.5", "1e3" and even "5-3" read as NotWhole, because once the
                // digits end, any run of dots, e, E, plus, minus and digits counts as a fraction
                // or exponent.
                int liStart = miAt;
                if (fPeek() == '-')
                    miAt++;
                while (miAt < msText.Length && char.IsDigit(msText[miAt]))
                    miAt++;
                bool lbWhole = true;
                while (miAt < msText.Length && (msText[miAt] == '.' || msText[miAt] == 'e' || msText[miAt] == 'E'
                    || msText[miAt] == '+' || msText[miAt] == '-' || char.IsDigit(msText[miAt])))
                {
                    lbWhole = false;
                    miAt++;
                }
                string lsDigits = msText.Substring(liStart, miAt - liStart);
                // A lone minus, as in "-x", has no digits at all.
                if (lsDigits == "-")
                    throw fError("expected a number");
                if (!lbWhole)
                    return new NotWhole();
                // Only a digit run too long for a long fails to parse here. Clamping keeps such a
                // value far outside int, so fToInt reports it as out of range.
                if (!long.TryParse(lsDigits, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long llValue))
                    return lsDigits[0] == '-' ? long.MinValue : long.MaxValue;
                return llValue;
            }

            private string fString()
            {
                fExpect('"');
                StringBuilder loBuilder = new StringBuilder();
                while (true)
                {
                    // A raw newline inside the quotes fails like the end of the input, so a quoted
                    // text cannot span lines.
                    if (miAt >= msText.Length || msText[miAt] == '\n')
                        throw fError("a text in double quotes is not closed");
                    char lcChar = msText[miAt++];
                    if (lcChar == '"')
                        return loBuilder.ToString();
                    if (lcChar != '\\')
                    {
                        loBuilder.Append(lcChar);
                        continue;
                    }
                    if (miAt >= msText.Length)
                        throw fError("a text in double quotes is not closed");
                    char lcEscaped = msText[miAt++];
                    switch (lcEscaped)
                    {
                        case 'n':
                            loBuilder.Append('\n');
                            break;
                        case 't':
                            loBuilder.Append('\t');
                            break;
                        case 'r':
                            loBuilder.Append('\r');
                            break;
                        case 'b':
                            loBuilder.Append('\b');
                            break;
                        case 'f':
                            loBuilder.Append('\f');
                            break;
                        case 'u':
                            if (miAt + 4 > msText.Length || !int.TryParse(msText.Substring(miAt, 4),
                                NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int liCode))
                                throw fError("a \\u escape wants four hexadecimal digits");
                            loBuilder.Append((char)liCode);
                            miAt += 4;
                            break;
                        // Any other escaped character stands for itself, which covers
                        // backslash-quote, a double backslash and backslash-slash.
                        default:
                            loBuilder.Append(lcEscaped);
                            break;
                    }
                }
            }

            private void fWord(string psWord)
            {
                // Compares the word at the cursor: "nul1" fails here, while "trueX" passes and the
                // caller then fails at the X.
                if (string.CompareOrdinal(msText, miAt, psWord, 0, psWord.Length) != 0)
                    throw fError("expected a value");
                miAt += psWord.Length;
            }

            private void fExpect(char pcWanted)
            {
                if (fPeek() != pcWanted)
                    throw fError("expected " + pcWanted);
                miAt++;
            }

            /// <summary>
            /// A NUL character stands for the end of the text, and no caller expects that
            /// character, so every check made at the end fails.
            /// </summary>
            private char fPeek()
            {
                return miAt < msText.Length ? msText[miAt] : '\0';
            }

            private void fSkip()
            {
                while (miAt < msText.Length)
                {
                    char lcChar = msText[miAt];
                    if (char.IsWhiteSpace(lcChar))
                        miAt++;
                    else if (lcChar == '/' && miAt + 1 < msText.Length && msText[miAt + 1] == '/')
                    {
                        while (miAt < msText.Length && msText[miAt] != '\n')
                            miAt++;
                    }
                    else if (lcChar == '/' && miAt + 1 < msText.Length && msText[miAt + 1] == '*')
                    {
                        int liEnd = msText.IndexOf("*/", miAt + 2, StringComparison.Ordinal);
                        if (liEnd < 0)
                            throw fError("a /* comment is not closed");
                        miAt = liEnd + 2;
                    }
                    else
                        break;
                }
            }

            private FormatException fError(string psWhat)
            {
                int liLine = 1;
                for (int liIndex = 0; liIndex < miAt && liIndex < msText.Length; liIndex++)
                    if (msText[liIndex] == '\n')
                        liLine++;
                return new FormatException(miAt >= msText.Length ? "the file ends too early (" + psWhat + ")"
                    : "line " + liLine.ToString(CultureInfo.InvariantCulture) + ": " + psWhat);
            }
        }
    }

    // What applying a rules.json came to: the rules taken (by key) and the problems (unknown keys, wrong
    // kinds, values out of range, the default staying).
    public sealed class UWRulesReport
    {
        public string Source;
        /// <summary>
        /// False only when no file was found; Apply itself always sets it true.
        /// </summary>
        public bool Found;
        /// <summary>
        /// Set when the file could not be read or parsed; in either case no rule was changed and
        /// Applied is empty.
        /// </summary>
        public string Error;
        /// <summary>
        /// The keys taken, each listed once, in the order they were first taken.
        /// </summary>
        public readonly List<string> Applied = new List<string>();
        public readonly List<string> Problems = new List<string>();

        public bool HasProblems
        {
            get { return Error != null || Problems.Count > 0; }
        }

        /// <summary>
        /// For example, three keys taken and one unknown key give "rules.json: 3 rules taken, 1
        /// problem".
        /// </summary>
        public string Summary
        {
            get
            {
                if (!Found)
                    return "the original's rules (no rules.json)";
                if (Error != null)
                    return "rules.json not used, the original's rules: " + Error;
                string lsText = "rules.json: " + Applied.Count + (Applied.Count == 1 ? " rule" : " rules") + " taken";
                if (Problems.Count > 0)
                    lsText += ", " + Problems.Count + (Problems.Count == 1 ? " problem" : " problems");
                return lsText;
            }
        }
    }
}
