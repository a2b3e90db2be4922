/*
 * Formats message patterns that extend composite formatting with select and plural choices, and
 * with text fragments whose own placeholders are filled from the same arguments; it also checks
 * such patterns without rendering them. Format falls back to string.Format when neither feature is
 * present. Otherwise Render, Check and Arguments all drive one recursive descent parser (fPattern,
 * fPlaceholder, fChoice) that shares a Context and passes a position by ref. When rendering, the
 * Context holds the arguments, and output goes to a StringBuilder. When analysing, arguments are
 * never read; used indices and problems are collected instead. In either mode a FormatException
 * ends the parse at the first malformed spot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UWDataImport.UWData
{
    public static class UWMessageFormat
    {
        /// <summary>
        /// Limit on the nesting level fChoice receives. A top-level choice gets level one and a
        /// choice inside its branch gets level two, so only a third level is reported, and only
        /// during analysis.
        /// </summary>
        public const int MaxNesting = 2;
        /// <summary>
        /// Fragments are expanded while the depth is below this. A fragment argument at top level
        /// renders at depth one and a fragment inside it at depth two; a fragment met at depth two
        /// is formatted like any other argument.
        /// </summary>
        public const int MaxFragmentDepth = 2;

        /// <summary>
        /// Matches an opening brace, an argument number and select or plural between commas, with
        /// optional blanks around each, e.g. "{0, plural,". IsExtended's IndexOf(',') test skips
        /// the regex for patterns without a comma.
        /// </summary>
        static readonly Regex msExtended = new Regex(@"\{\s*[0-9]+\s*,\s*(select|plural)\s*,", RegexOptions.CultureInvariant);

        /// <summary>
        /// One finding of Check. Warnings are raised only for plural categories the given language
        /// does not use; every other finding is an error.
        /// </summary>
        public sealed class Problem
        {
            public bool IsError;
            public string Message;
            public override string ToString()
            {
                return (IsError ? "error: " : "warning: ") + Message;
            }
        }

        /// <summary>
        /// State for one parse. Args and Code serve rendering. Analyse switches to checking, where
        /// Problems, Indices and ArgumentCount (negative when unknown) are used instead.
        /// </summary>
        private sealed class Context
        {
            public object[] Args;
            public string Code;

            public bool Analyse;
            public List<Problem> Problems;
            public SortedSet<int> Indices;
            public int ArgumentCount;
        }


        public static bool IsExtended(string psPattern)
        {
            return psPattern != null && psPattern.IndexOf(',') >= 0 && msExtended.IsMatch(psPattern);
        }

        /// <summary>
        /// True when the custom parser is required: the pattern has a select or plural, or some
        /// argument is a fragment with slots, which string.Format would not expand.
        /// </summary>
        public static bool NeedsEngine(string psPattern, object[] paArgs)
        {
            if (IsExtended(psPattern))
            {
                return true;
            }
            if (paArgs != null)
            {
                foreach (object lOArg in paArgs)
                {
                    UWTextFragment lOFragment = lOArg as UWTextFragment;
                    if (lOFragment != null && lOFragment.HasSlots)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static string Format(string psPattern, object[] paArgs, string psPluralCode)
        {
            if (!NeedsEngine(psPattern, paArgs))
            {
                // Plain patterns go through string.Format, so its own rules for {{, }} and format
                // items apply unchanged.
                return string.Format(psPattern, paArgs);
            }
            return Render(psPattern, paArgs, psPluralCode);
        }

        public static string Render(string psPattern, object[] paArgs, string psPluralCode)
        {
            // A null argument array becomes empty, so any placeholder then fails with fUse's index
            // message.
            Context lOContext = new Context
            {
                Args = paArgs == null ? new object[0] : paArgs,
                Code = psPluralCode
            };
            System.Text.StringBuilder lOOut = new System.Text.StringBuilder(psPattern.Length + 32);
            int liAt = 0;
            // Starts at position zero, outside any branch, with no # number, nesting zero and
            // fragment depth zero. Any FormatException from a malformed pattern or a missing
            // argument reaches the caller.
            fPattern(psPattern, ref liAt, lOOut, lOContext, false, null, 0, 0);
            return lOOut.ToString();
        }

        /// <summary>
        /// Validates a pattern without arguments. piArguments, when not negative, is the argument
        /// count to check indices against; psPluralCode, when set, is the language whose plural
        /// categories keys are compared with.
        /// </summary>
        public static List<Problem> Check(string psPattern, int piArguments = -1, string psPluralCode = null)
        {
            Context lOContext = new Context
            {
                Analyse = true,
                Problems = new List<Problem>(),
                Indices = new SortedSet<int>(),
                ArgumentCount = piArguments,
                Code = psPluralCode
            };
            if (string.IsNullOrEmpty(psPattern))
            {
                return lOContext.Problems;
            }

            int liAt = 0;
            // Structural faults throw and end the parse, so only the first is reported, after any
            // problems collected before it.
            try
            {
                fPattern(psPattern, ref liAt, new System.Text.StringBuilder(), lOContext, false, null, 0, 0);
            }
            catch (FormatException lOBad)
            {
                lOContext.Problems.Add(new Problem { IsError = true, Message = lOBad.Message });
            }
            return lOContext.Problems;
        }

        /// <summary>
        /// Collects the argument numbers the pattern refers to, including those in every select and
        /// plural branch. ArgumentCount -1 turns off the range check.
        /// </summary>
        public static SortedSet<int> Arguments(string psPattern)
        {
            Context lOContext = new Context { Analyse = true, Problems = new List<Problem>(), Indices = new SortedSet<int>(), ArgumentCount = -1 };
            if (string.IsNullOrEmpty(psPattern))
            {
                return lOContext.Indices;
            }

            int liAt = 0;
            try
            {
                fPattern(psPattern, ref liAt, new System.Text.StringBuilder(), lOContext, false, null, 0, 0);
            }
            catch (FormatException)
            {
                ;
            }
            return lOContext.Indices;
        }

        /// <summary>
        /// Problems are deduplicated by message text alone, and the first one kept keeps its
        /// IsError. Since most messages carry a position, this mostly merges position-less ones,
        /// such as an out-of-range index used twice.
        /// </summary>
        private static void fAdd(Context pOContext, bool pbError, string psMessage)
        {
            foreach (Problem lOProblem in pOContext.Problems)
            {
                if (lOProblem.Message == psMessage)
                {
                    return;
                }
            }
            pOContext.Problems.Add(new Problem { IsError = pbError, Message = psMessage });
        }


        /// <summary>
        /// Copies text to pOOut until the end of psText or, when pbBranch is set, until the }
        /// closing the branch, which is left unconsumed for fChoice. psNumber replaces # inside a
        /// branch; piNesting and piDepth are only passed on to placeholders.
        /// </summary>
        private static void fPattern(string psText, ref int piAt, System.Text.StringBuilder pOOut, Context pOContext, bool pbBranch, string psNumber, int piNesting, int piDepth)
        {
            while (piAt < psText.Length)
            {
                char lcChar = psText[piAt];

                // A single quote on each side of {, } or # makes that character literal, e.g. '{'
                // gives {. A quote anywhere else is copied as is.
                if (lcChar == '\'' && piAt + 2 < psText.Length && "{}#".IndexOf(psText[piAt + 1]) >= 0 && psText[piAt + 2] == '\'')
                {
                    pOOut.Append(psText[piAt + 1]);
                    piAt += 3;
                    continue;
                }

                if (lcChar == '{')
                {
                    // Doubled braces are escapes only outside branches. Inside a branch {{ starts
                    // a placeholder, so literal braces there need the quote form.
                    if (!pbBranch && piAt + 1 < psText.Length && psText[piAt + 1] == '{')
                    {
                        pOOut.Append('{');
                        piAt += 2;
                        continue;
                    }
                    fPlaceholder(psText, ref piAt, pOOut, pOContext, psNumber, piNesting, piDepth);
                    continue;
                }

                if (lcChar == '}')
                {
                    // The branch's closing brace: return without moving, so the caller steps over
                    // it.
                    if (pbBranch)
                    {
                        return;
                    }
                    if (piAt + 1 < psText.Length && psText[piAt + 1] == '}')
                    {
                        pOOut.Append('}');
                        piAt += 2;
                        continue;
                    }
                    throw new FormatException("a } that closes nothing at " + piAt);
                }

                // # is special only inside a branch with a number; at top level, or under a select
                // with no enclosing plural, it is copied.
                if (lcChar == '#' && pbBranch && psNumber != null)
                {
                    pOOut.Append(psNumber);
                    piAt++;
                    continue;
                }

                pOOut.Append(lcChar);
                piAt++;
            }

            // Running out of text inside a branch means its } is missing.
            if (pbBranch)
            {
                throw new FormatException("a branch is not closed with }");
            }
        }

        private static void fSkipBlanks(string psText, ref int piAt)
        {
            while (piAt < psText.Length && char.IsWhiteSpace(psText[piAt]))
            {
                piAt++;
            }
        }

        /// <summary>
        /// Parses one placeholder starting at its {, leaving piAt just after its closing }. The
        /// argument number is recorded or checked before the kind that follows it is read.
        /// </summary>
        private static void fPlaceholder(string psText, ref int piAt, System.Text.StringBuilder pOOut, Context pOContext, string psNumber, int piNesting, int piDepth)
        {
            int liStart = piAt;
            piAt++;
            fSkipBlanks(psText, ref piAt);

            int liIndex = 0;
            int liDigits = piAt;
            // Digits accumulate in decimal, and the check after each digit stops at the first
            // value above one million. So 1000000 is accepted and 1000001 fails, well before int
            // overflow.
            while (piAt < psText.Length && psText[piAt] >= '0' && psText[piAt] <= '9')
            {
                liIndex = liIndex * 10 + (psText[piAt] - '0');
                piAt++;
                if (liIndex > 1000000)
                {
                    throw new FormatException("an argument number too large at " + liStart);
                }
            }
            if (piAt == liDigits)
            {
                throw new FormatException("a { not followed by an argument number at " + liStart);
            }
            fSkipBlanks(psText, ref piAt);
            if (piAt >= psText.Length)
            {
                throw new FormatException("a placeholder not closed at " + liStart);
            }

            fUse(pOContext, liIndex);

            if (psText[piAt] == '}')
            {
                piAt++;
                pOOut.Append(fArgument(pOContext, liIndex, piDepth));
                return;
            }

            // The word after the comma is read on separate cursors, so piAt stays on the comma
            // when the word is not select or plural, and the format branch below can take it.
            if (psText[piAt] == ',')
            {
                int liWord = piAt + 1;
                fSkipBlanks(psText, ref liWord);
                int liWordEnd = liWord;
                while (liWordEnd < psText.Length && char.IsLetter(psText[liWordEnd]))
                {
                    liWordEnd++;
                }
                string lsKind = psText.Substring(liWord, liWordEnd - liWord);
                int liAfter = liWordEnd;
                fSkipBlanks(psText, ref liAfter);
                // select and plural need a second comma after the word; the choice's nesting level
                // is one more than the caller's.
                if ((lsKind == "select" || lsKind == "plural") && liAfter < psText.Length && psText[liAfter] == ',')
                {
                    piAt = liAfter + 1;
                    fChoice(psText, ref piAt, pOOut, pOContext, liIndex, lsKind == "plural", psNumber, piNesting + 1, piDepth, liStart);
                    return;
                }
            }

            // Anything else after a comma or colon is an alignment or format string running to the
            // first }. For example, ",5:N2" is rebuilt as "{0,5:N2}" and applied to the argument
            // in the current culture, so the string cannot contain }.
            if (psText[piAt] == ',' || psText[piAt] == ':')
            {
                int liFormatEnd = psText.IndexOf('}', piAt);
                if (liFormatEnd < 0)
                {
                    throw new FormatException("a placeholder not closed at " + liStart);
                }
                string lsFormat = psText.Substring(piAt, liFormatEnd - piAt);
                piAt = liFormatEnd + 1;
                // Analysis has no values, so it only skips over the format.
                if (!pOContext.Analyse)
                {
                    pOOut.Append(string.Format(CultureInfo.CurrentCulture, "{0" + lsFormat + "}", fRaw(pOContext, liIndex)));
                }
                return;
            }

            throw new FormatException("a placeholder that is neither {n}, select nor plural at " + liStart);
        }

        /// <summary>
        /// In analysis every index is recorded, and when the count is known an index at or past it
        /// is an error, e.g. {2} with two arguments. When rendering, the same case throws, which
        /// keeps later reads of Args in range.
        /// </summary>
        private static void fUse(Context pOContext, int piIndex)
        {
            if (pOContext.Analyse)
            {
                pOContext.Indices.Add(piIndex);
                if (pOContext.ArgumentCount >= 0 && piIndex >= pOContext.ArgumentCount)
                {
                    fAdd(pOContext, true, "{" + piIndex + "} names an argument the frame does not have (it has " + pOContext.ArgumentCount + ")");
                }
                return;
            }
            if (piIndex >= pOContext.Args.Length)
            {
                throw new FormatException("{" + piIndex + "}: there are only " + pOContext.Args.Length + " arguments");
            }
        }

        private static object fRaw(Context pOContext, int piIndex)
        {
            return pOContext.Analyse ? null : pOContext.Args[piIndex];
        }

        /// <summary>
        /// Fragments with slots are rendered as patterns of their own against the same arguments,
        /// with nesting and # reset and depth one higher. Anything else is formatted in the current
        /// culture.
        /// </summary>
        private static string fArgument(Context pOContext, int piIndex, int piDepth)
        {
            if (pOContext.Analyse)
            {
                return string.Empty;
            }
            object lOArg = pOContext.Args[piIndex];
            UWTextFragment lOFragment = lOArg as UWTextFragment;
            if (lOFragment != null && lOFragment.HasSlots && piDepth < MaxFragmentDepth)
            {
                System.Text.StringBuilder lOInner = new System.Text.StringBuilder();
                int liInnerAt = 0;
                fPattern(lOFragment.Text, ref liInnerAt, lOInner, pOContext, false, null, 0, piDepth + 1);
                return lOInner.ToString();
            }
            return string.Format(CultureInfo.CurrentCulture, "{0}", lOArg);
        }


        /// <summary>
        /// Parses a select or plural body from after its second comma through its closing }. Every
        /// branch is rendered into its own buffer, then the chosen one is appended; piStart is the
        /// placeholder's { for messages.
        /// </summary>
        private static void fChoice(string psText, ref int piAt, System.Text.StringBuilder pOOut, Context pOContext, int piIndex, bool pbPlural, string psNumber, int piNesting, int piDepth, int piStart)
        {
            if (pOContext.Analyse && piNesting > MaxNesting)
            {
                fAdd(pOContext, true, "select or plural nested more than one level deep at " + piStart);
            }

            object lOArg = fRaw(pOContext, piIndex);
            long llNumber = 0;
            bool lbNumber = false;
            string lsNumber = null;
            // Plural numbers come from fNumber. For an argument that is not a whole number, #
            // shows its trimmed current-culture text, and only other can be picked.
            if (pbPlural && !pOContext.Analyse)
            {
                lbNumber = fNumber(lOArg, out llNumber);
                lsNumber = lbNumber ? llNumber.ToString(CultureInfo.InvariantCulture) : string.Format(CultureInfo.CurrentCulture, "{0}", lOArg).Trim();
            }
            // A select passes on the # number of the plural around it, so # in a select inside a
            // plural shows the plural's number. In analysis a plural's # becomes empty.
            string lsReplacement = pbPlural ? (lsNumber == null ? string.Empty : lsNumber) : psNumber;

            List<string> lOKeys = new List<string>();
            List<string> lOForms = new List<string>();

            for (;;)
            {
                fSkipBlanks(psText, ref piAt);
                if (piAt >= psText.Length)
                {
                    throw new FormatException((pbPlural ? "a plural" : "a select") + " not closed at " + piStart);
                }
                if (psText[piAt] == '}')
                {
                    piAt++;
                    break;
                }

                int liKeyStart = piAt;
                // A key runs up to whitespace or a brace, so keys such as =1 or one need no
                // quoting but cannot hold blanks.
                while (piAt < psText.Length && psText[piAt] != '{' && psText[piAt] != '}' && !char.IsWhiteSpace(psText[piAt]))
                {
                    piAt++;
                }
                string lsKey = psText.Substring(liKeyStart, piAt - liKeyStart);
                fSkipBlanks(psText, ref piAt);
                if (lsKey.Length == 0 || piAt >= psText.Length || psText[piAt] != '{')
                {
                    throw new FormatException((pbPlural ? "a plural" : "a select") + " key without its {...} at " + liKeyStart);
                }

                if (pOContext.Analyse)
                {
                    fCheckKey(pOContext, lsKey, pbPlural, liKeyStart);
                }

                // Step over the {, let fPattern stop at the branch's }, then step over that }.
                piAt++;
                System.Text.StringBuilder lOForm = new System.Text.StringBuilder();
                fPattern(psText, ref piAt, lOForm, pOContext, true, lsReplacement, piNesting, piDepth);
                piAt++;

                lOKeys.Add(lsKey);
                lOForms.Add(lOForm.ToString());
            }

            // Analysis ends here with every branch checked. other is required because it is the
            // fallback when no key matches.
            if (pOContext.Analyse)
            {
                if (!lOKeys.Contains("other"))
                {
                    fAdd(pOContext, true, (pbPlural ? "a plural" : "a select") + " without its other{...} at " + piStart);
                }
                return;
            }

            // With duplicate keys the first one wins, because IndexOf finds it first.
            int liPick = -1;
            if (pbPlural)
            {
                // An exact =n key beats the category: 0 with keys =0, one and other takes =0
                // before any category is looked up.
                if (lbNumber)
                {
                    liPick = lOKeys.IndexOf("=" + llNumber.ToString(CultureInfo.InvariantCulture));
                }
                if (liPick < 0 && lbNumber)
                {
                    liPick = lOKeys.IndexOf(UWPluralRules.Category(pOContext.Code, llNumber));
                }
            }
            else
            {
                // A name phrase offers several select keys, tried in its order until one is a
                // branch key; other values are matched by their current-culture text.
                UWNamePhrase lOName = lOArg as UWNamePhrase;
                if (lOName != null)
                {
                    foreach (string lsBranch in lOName.SelectKeys())
                    {
                        liPick = lOKeys.IndexOf(lsBranch);
                        if (liPick >= 0)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    liPick = lOKeys.IndexOf(string.Format(CultureInfo.CurrentCulture, "{0}", lOArg));
                }
            }
            // Unmatched values take other; with no other key, the choice renders nothing.
            if (liPick < 0)
            {
                liPick = lOKeys.IndexOf("other");
            }
            if (liPick >= 0)
            {
                pOOut.Append(lOForms[liPick]);
            }
        }

        /// <summary>
        /// Checks one key. Plural keys must be =n with plain digits (no sign or blanks, so =-1 and
        /// = fail) or a category UWPluralRules knows, with a warning for one Code's language does
        /// not list. Select keys may hold only ASCII letters, digits, _, . and -.
        /// </summary>
        private static void fCheckKey(Context pOContext, string psKey, bool pbPlural, int piAt)
        {
            if (pbPlural)
            {
                if (psKey[0] == '=')
                {
                    long llEqual;
                    if (psKey.Length < 2 || !long.TryParse(psKey.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out llEqual))
                    {
                        fAdd(pOContext, true, "plural key " + psKey + " is no =number at " + piAt);
                    }
                    return;
                }
                if (!UWPluralRules.IsCategory(psKey))
                {
                    fAdd(pOContext, true, "plural key " + psKey + " is no CLDR category (zero, one, two, few, many, other) at " + piAt);
                    return;
                }
                if (pOContext.Code != null && Array.IndexOf(UWPluralRules.CategoriesOf(pOContext.Code), psKey) < 0)
                {
                    fAdd(pOContext, false, "plural key " + psKey + ": the language " + pOContext.Code + " never takes it (it has " + string.Join(", ", UWPluralRules.CategoriesOf(pOContext.Code)) + ")");
                }
                return;
            }

            foreach (char lcChar in psKey)
            {
                if ((lcChar < 'a' || lcChar > 'z') && (lcChar < 'A' || lcChar > 'Z') && (lcChar < '0' || lcChar > '9') && lcChar != '_' && lcChar != '.' && lcChar != '-')
                {
                    fAdd(pOContext, true, "select key " + psKey + " is no word at " + piAt);
                    return;
                }
            }
        }

        /// <summary>
        /// Reads a whole number for a plural. int, long, short, byte and uint are widened. A name
        /// phrase gives its Count, accepted when not negative. A string is trimmed and parsed
        /// invariantly with an optional sign, so " 3 " gives 3. Every other type, floating point
        /// and decimal included, returns false.
        /// </summary>
        private static bool fNumber(object pOArg, out long plNumber)
        {
            plNumber = 0;
            if (pOArg is int) { plNumber = (int)pOArg; return true; }
            if (pOArg is long) { plNumber = (long)pOArg; return true; }
            if (pOArg is short) { plNumber = (short)pOArg; return true; }
            if (pOArg is byte) { plNumber = (byte)pOArg; return true; }
            if (pOArg is uint) { plNumber = (uint)pOArg; return true; }
            UWNamePhrase lOName = pOArg as UWNamePhrase;
            if (lOName != null)
            {
                plNumber = lOName.Count;
                return lOName.Count >= 0;
            }
            string lsText = pOArg as string;
            if (lsText != null)
            {
                return long.TryParse(lsText.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out plNumber);
            }
            return false;
        }
    }
}
