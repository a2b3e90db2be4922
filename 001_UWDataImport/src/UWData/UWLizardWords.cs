/*
 * Defines a fixed vocabulary of lizard-language words and annotates dialogue lines with their
 * meanings. Lines are split into runs of letters, apostrophes and hyphens, each run is matched
 * through Find, and matched words the caller accepts get their translated meaning in brackets
 * after them. Shown picks which words count as known from Mode, which the host supplies through
 * ModeSource: Off leaves lines untouched, All annotates every vocabulary word, and any other mode
 * annotates only words whose flag is set in the given UWKnowledge.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData
{
    public static class UWLizardWords
    {
        public const int MurgoBlock = 3608;

        public const string FlagPrefix = "lizard:";

        public const int NameIndex = 23;

        public const int NameGuessedIndex = 28;

        public const string NameWord = "urgo";


        public sealed class Word
        {
            public string Text;

            public string TextId;

            public int MimeIndex;

            /// <summary>
            /// For example the word sseth yields the flag lizard:sseth, which Shown checks with
            /// HasFlag.
            /// </summary>
            public string Flag => FlagPrefix + Text;
        }

        public static readonly Word[] Words =
        {
            fWord("sseth", "lizard.sseth", 52),
            fWord("'click", "lizard.click", 54),
            fWord("sor'click", "lizard.sor_click", 56),
            fWord("sstresh", "lizard.sstresh", 58),
            fWord("sorr", "lizard.sorr", 60),
            fWord("yeshor'click", "lizard.yeshor_click", 62),
            fWord("zekka", "lizard.zekka", 64),
            fWord("thesh", "lizard.thesh", 66),
            fWord("'click-iriass", "lizard.click_iriass", 68),
            fWord("thes'click", "lizard.thes_click", 70),
            fWord("sorra", "lizard.sorra", 72),
            fWord("yethe", "lizard.yethe", 74),
            fWord("isili", "lizard.isili", 76),
            fWord("tosa", "lizard.tosa", 78),
            fWord(NameWord, "lizard.urgo", 80),
            fWord("thepa", "lizard.thepa", 82),
            fWord("bica", "lizard.bica", 84),
            fWord("thit", "lizard.thit", 86),
            fWord("ossli", "lizard.ossli", 88),
            fWord("eppa", "lizard.eppa", 90),
            fWord("sel'a", "lizard.sel_a", 92),
            fWord("kri'kla", "lizard.kri_kla", 0),
        };

        /// <summary>
        /// Keys are lower case and the comparer is case-sensitive, which is why Find lowers the
        /// token before this lookup.
        /// </summary>
        private static readonly Dictionary<string, string> msVariants = new Dictionary<string, string>
        {
            { "isila", "isili" },
        };

        public static readonly int[] ConversationSlots = { 15, 16, 114, 277, 280, 281 };

        /// <summary>
        /// Declared after Words so its initializer sees the filled array; a later duplicate text
        /// would replace an earlier one.
        /// </summary>
        private static readonly Dictionary<string, Word> msByText = fByText();

        private static Word fWord(string psText, string psId, int piMime) => new Word
        {
            Text = psText,
            TextId = psId,
            MimeIndex = piMime,
        };

        private static Dictionary<string, Word> fByText()
        {
            Dictionary<string, Word> loOut =
                new Dictionary<string, Word>(StringComparer.OrdinalIgnoreCase);
            foreach (Word leWord in Words)
                loOut[leWord.Text] = leWord;
            return loOut;
        }

        public static Func<UWLizardWordsEnum> ModeSource { get; set; }

        public static UWLizardWordsEnum Mode => ModeSource != null
            ? ModeSource()
            : UWLizardWordsEnum.Off;


        public static bool IsLizardConversation(int piSlot)
            => System.Array.IndexOf(ConversationSlots, piSlot) >= 0;

        public static Word Find(string psToken)
        {
            if (string.IsNullOrEmpty(psToken))
                return null;
            // A variant is swapped for its canonical text first, so isila becomes isili.
            if (msVariants.TryGetValue(psToken.ToLowerInvariant(), out string lsCanonical))
                psToken = lsCanonical;
            return msByText.TryGetValue(psToken, out Word leWord) ? leWord : null;
        }

        /// <summary>
        /// Returns the first word with this index; zero and negative indices never match, so a word
        /// stored with 0 can't be reached here.
        /// </summary>
        public static Word OfMime(int piIndex)
        {
            foreach (Word leWord in Words)
            {
                if (leWord.MimeIndex == piIndex && piIndex > 0)
                    return leWord;
            }
            return null;
        }

        public static string Translate(
            string psLine, Func<Word, bool> pKnown, Func<string, string> pMeaning)
        {
            if (string.IsNullOrEmpty(psLine) || pKnown == null || pMeaning == null)
                return psLine;
            // The builder is created only at the first annotated word, seeded with everything
            // before it; until then text isn't copied, and a line with no annotations comes back
            // as the same string instance.
            StringBuilder loBuilder = null;
            int liPos = 0;
            while (liPos < psLine.Length)
            {
                if (!fIsWordChar(psLine[liPos]))
                {
                    loBuilder?.Append(psLine[liPos]);
                    liPos++;
                    continue;
                }
                int liEnd = liPos;
                while (liEnd < psLine.Length && fIsWordChar(psLine[liEnd]))
                    liEnd++;
                string lsToken = psLine.Substring(liPos, liEnd - liPos);
                // A token is tried as written, then with leading and trailing apostrophes and
                // hyphens trimmed, so 'sseth- still matches sseth; the output always keeps the
                // token as written.
                Word leWord = Find(lsToken)
                              ?? Find(lsToken.Trim('\'', '-'));
                if (leWord != null && pKnown(leWord))
                {
                    loBuilder = loBuilder
                                ?? new StringBuilder(psLine.Substring(0, liPos));
                    // With only sseth known, "sseth and zekka" becomes "sseth [meaning] and
                    // zekka", where the meaning is pMeaning applied to the word's TextId.
                    loBuilder.Append(lsToken)
                             .Append(" [")
                             .Append(pMeaning(leWord.TextId))
                             .Append(']');
                }
                else
                    loBuilder?.Append(lsToken);
                liPos = liEnd;
            }
            return loBuilder != null ? loBuilder.ToString() : psLine;
        }

        private static bool fIsWordChar(char pcChar)
            => char.IsLetter(pcChar) || pcChar == '\'' || pcChar == '-';

        public static string Shown(string psLine, UWKnowledge pOKnown)
        {
            UWLizardWordsEnum leMode = Mode;
            if (leMode == UWLizardWordsEnum.Off)
                return psLine;
            // && binds tighter than ||, so All annotates every word even when pOKnown is null.
            return Translate(
                psLine,
                lOWord => leMode == UWLizardWordsEnum.All
                          || pOKnown != null && pOKnown.HasFlag(lOWord.Flag),
                psId => UWText.T(psId));
        }
    }
}
