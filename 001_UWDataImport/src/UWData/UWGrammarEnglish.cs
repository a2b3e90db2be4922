using System;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    /// English grammar: item, creature and label phrases built from the raw
    /// game names, with the article chosen by rule and plurals added by rule.
    /// No gender, no inflection (neutral values).
    /// </summary>
    public class UWGrammarEnglish : IUWGrammar
    {
        public const string LatinAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public const string AutoValue = "auto";

        /// <summary>The language code.</summary>
        public virtual string Code { get { return "en"; } }
        /// <summary>The letters the keyboard appends directly to a name under
        /// edit beyond the default ones; none for English.</summary>
        public virtual string TypeableLetters { get { return string.Empty; } }
        /// <summary>The "Alphabet" rule: the letters a name may use;
        /// "none"/"auto" mean the Latin default.</summary>
        public string Alphabet
        {
            get
            {
                // Read again on every access, so a change to the text rule applies at once.
                return ParseAlphabet(UWText.T("grammar.rule.alphabet"));
            }
        }

        /// <summary>The "AlphabetLower" rule: the lower case letter
        /// corresponding to each upper letter, the same length as Alphabet;
        /// the upper alphabet in lower case when the value is "auto" or
        /// unusable.</summary>
        public string AlphabetLower
        {
            get
            {
                return ParseAlphabetLower(UWText.T("grammar.rule.alphabet.lower"), Alphabet);
            }
        }

        /// <summary>Validate an "Alphabet" rule string:
        /// "none" or "auto" (and anything unusable) mean the Latin default;
        /// letters keep their order, deduplicated.</summary>
        public static string ParseAlphabet(string psRule)
        {
            StringBuilder nBuilder = new StringBuilder();
            string nRule = (psRule ?? string.Empty).Trim();
            if (nRule != "none" && nRule != AutoValue)
            {
                foreach (char nChar in nRule)
                {
                    // Drops non-letters and repeats, keeping first occurrences: " ABA-C " gives
                    // "ABC". Nothing left means the Latin default.
                    if (char.IsLetter(nChar) && nBuilder.ToString().IndexOf(nChar) < 0)
                        nBuilder.Append(nChar);
                }
            }
            if (nBuilder.Length == 0) return LatinAlphabet;
            return nBuilder.ToString();
        }

        /// <summary>Validate an "AlphabetLower" rule string: "auto" gives no
        /// letters; a usable value keeps its order but must be exactly
        /// as many letters as the upper alphabet, otherwise the upper alphabet
        /// in lower case.</summary>
        public static string ParseAlphabetLower(string psRule, string psUpper)
        {
            StringBuilder nBuilder = new StringBuilder();
            // Only the "auto" check uses the trimmed text. Whitespace is still dropped below,
            // because only letters are kept.
            string nRule = (psRule ?? string.Empty).Trim() == AutoValue
                ? string.Empty : (psRule ?? string.Empty);
            foreach (char nChar in nRule)
            {
                if (char.IsLetter(nChar)) nBuilder.Append(nChar);
            }
            // psUpper must not be null. Case pairs match by position, so any count mismatch falls
            // back: upper "ABC" with lower "ab" gives "abc". Repeats are kept here, unlike in
            // ParseAlphabet.
            if (nBuilder.Length != psUpper.Length) return psUpper.ToLowerInvariant();
            return nBuilder.ToString();
        }

        /// <summary>English names have no gender.</summary>
        public virtual bool NamesHaveGender { get { return false; } }

        /// <summary>English names are not checked.</summary>
        public virtual string CheckName(string psText) { return null; }

        protected static string MagicalWord { get { return UWText.T("grammar.word.magical"); } }
        protected static string CursedWord { get { return UWText.T("grammar.word.cursed"); } }

        public virtual string Name(string psRaw, bool pbPlural, bool pbArticle, UWGrammarCase peCase)
        {
            if (!pbArticle) return UWObjectDescriptionFormatter.FormatBareItemName(psRaw, pbPlural);
            return UWObjectDescriptionFormatter.FormatItemName(psRaw, pbPlural);
        }

        public virtual string AddedPlural(string psRaw)
        {
            // A null name gives just "s".
            return (psRaw == null ? string.Empty : UWObjectDescriptionFormatter.FormatBareItemName(psRaw, false)) + "s";
        }

        public virtual string PersonName(string psRaw) { return psRaw; }

        /// <summary>The item phrase with its condition, cursed and magical
        /// words, e.g. a cursed magical stack of 3:
        /// "3 cursed magical rings".</summary>
        public virtual string ItemPhrase(string psRaw, int piCount, string psCondition, bool pbCursed, bool pbMagical)
        {
            string nMod = psRaw;
            if (pbMagical) nMod = UWItemDescriptions.InsertCondition(nMod, MagicalWord);
            if (pbCursed) nMod = UWItemDescriptions.InsertCondition(nMod, CursedWord);
            if (!string.IsNullOrEmpty(psCondition)) nMod = UWItemDescriptions.InsertCondition(nMod, psCondition);

            // A count of 0 or below is formatted as a single item.
            string nPhrase = UWObjectDescriptionFormatter.FormatItemName(nMod, piCount > 1);
            if (piCount <= 1) return nPhrase;

            // The plural form rebuilds the words itself so that the count takes the place of the
            // article. The condition comes first, then cursed, then magical: 3 gives "3 " +
            // condition + cursed + magical + noun.
            string nNoun = psRaw != null && psRaw.Contains("&") ? UWObjectDescriptionFormatter.FormatItemName(psRaw, true) : UWObjectDescriptionFormatter.FormatBareItemName(psRaw, true);
            StringBuilder nCondBuf = new StringBuilder();
            if (!string.IsNullOrEmpty(psCondition)) nCondBuf.Append(psCondition).Append(' ');
            if (pbCursed) nCondBuf.Append(CursedWord).Append(' ');
            if (pbMagical) nCondBuf.Append(MagicalWord).Append(' ');
            return piCount + " " + nCondBuf + nNoun;
        }

        public virtual string ScenePhrase(string psRaw, string psCondition)
        {
            // the noun phrase with its article, the condition inserted when
            // there is one
            return UWObjectDescriptionFormatter.FormatItemName(string.IsNullOrEmpty(psCondition) ? psRaw : UWItemDescriptions.InsertCondition(psRaw, psCondition), false);
        }
        public virtual string ChunkPhrase(string psText) { return UWObjectDescriptionFormatter.FormatItemName(psText, false); }
        public virtual string LiteralPhrase(string psText) { return psText; }

        public virtual string LookSentence(string psPhrase) { return UWText.F("grammar.look.you_see", psPhrase); }
        public virtual string EnchantmentPart(string psName, int piCharges)
        {
            string nPart = !string.IsNullOrEmpty(psName) ? UWText.F("grammar.look.of", psName) : string.Empty;
            // Negative charges add no charge text. Zero and one have their own keys. Others pass
            // the number, e.g. 5 to "charges.many".
            if (piCharges >= 0)
            {
                switch (piCharges)
                {
                    case 0: nPart += UWText.T("grammar.look.charges.none"); break;
                    case 1: nPart += UWText.T("grammar.look.charges.one"); break;
                    default: nPart += UWText.F("grammar.look.charges.many", piCharges); break;
                }
            }
            return nPart;
        }
        public virtual string OwnerPart(string psOwner) { return UWText.F("grammar.look.owner", psOwner); }

        public virtual string CreatureLook(string psAttitude, string psKind, string psName)
        {
            // Returns null only when both kind and name are null. A null attitude alone just drops
            // the attitude word.
            if (psKind == null && psName == null) return null;
            // An ASCII upper-case first letter marks a proper name. The kind is then kept and the
            // name joins it through the "named" template.
            bool nNameIsNoun = psName != null && psName[0] >= 'A' && psName[0] <= 'Z';
            string nPhrase = string.Empty;
            if (psKind != null && psAttitude != null)
                nPhrase += (UWObjectDescriptionFormatter.StartsWithVowel(psAttitude) ? "an " : "a ") + psAttitude + " ";
            if (psKind != null && (psName == null || nNameIsNoun))
                nPhrase += FixName(psKind, psAttitude == null);
            if (psName != null)
            {
                if (psKind != null && nNameIsNoun)
                    nPhrase = UWText.F("grammar.look.named", nPhrase, FixName(psName, false));
                else
                    nPhrase += FixName(psName, psKind == null);
            }
            return LookSentence(nPhrase);
        }

        /// <summary>Cut the name at the '&' continuation and split it at '_':
        /// with an article the part before '_' becomes its own word, without
        /// one only the part after '_' is kept.</summary>
        protected static string FixName(string psRaw, bool pbArticle)
        {
            string nName = psRaw;
            int nAnd = nName.IndexOf('&');
            // The '&' cut comes first, so a '_' after '&' is ignored. "a_sword&swords" gives "a
            // sword" with an article and "sword" without.
            if (nAnd >= 0) nName = nName.Substring(0, nAnd);
            int nUnder = nName.IndexOf('_');
            if (nUnder < 0) return nName;
            if (!pbArticle) return nName.Substring(nUnder + 1);
            return nName.Substring(0, nUnder) + " " + nName.Substring(nUnder + 1);
        }

        /// <summary>The directly-known item phrase.</summary>
        public virtual string IdentifyName(string psRaw, int piCount, bool pbMagical, bool pbCursed, bool pbArticle)
        {
            bool nArticle = pbArticle;
            string nPrefix = string.Empty;
            // The magical word sits before the name. A single magical item therefore gets a fixed
            // "a " in front, and the name's own article is turned off.
            if (pbMagical && nArticle && piCount == 1) { nPrefix = "a "; nArticle = false; }
            else if (piCount > 1) { nPrefix = piCount + " "; nArticle = false; }
            // Magical takes priority over cursed; both are never shown.
            if (pbMagical) nPrefix += MagicalWord + " ";
            else if (pbCursed) nPrefix += CursedWord + " ";
            if (!string.IsNullOrEmpty(psRaw))
                nPrefix += piCount > 1 && psRaw.IndexOf('&') < 0
                    ? AddedPlural(psRaw)
                    : Name(psRaw, piCount > 1, nArticle, UWGrammarCase.Nominative);
            return nPrefix;
        }

        public virtual string TheName(string psRaw, UWGrammarCase peCase) { return Name(psRaw, false, false, peCase); }
        public virtual string YourName(string psRaw, UWGrammarCase peCase) { return Name(psRaw, false, false, peCase); }
        /// <summary>
        /// Decided only by a trailing 's' on the bare singular name.
        /// </summary>
        public virtual bool TakesPluralVerb(string psRaw) { return psRaw != null && Name(psRaw, false, false, UWGrammarCase.Nominative).EndsWith("s"); }
        public virtual string Sentence(string psText) { return psText; }

        public virtual string ItemLabel(string psRaw, int piCount, bool pbCursed)
        {
            string nName = psRaw == null ? string.Empty : UWText.Capitalised(Name(psRaw, piCount > 1, false, UWGrammarCase.Nominative));
            if (pbCursed && nName.Length > 0)
                nName = UWText.F("hud.item.cursed", char.ToLowerInvariant(nName[0]) + nName.Substring(1));
            if (piCount > 1) nName = piCount + " " + nName;
            return nName;
        }
        public virtual string LiteralLabel(string psText) { return UWText.Capitalised(psText); }

        private static readonly string[] ChunkArticles = { "a ", "an ", "some " };
        public virtual string ChunkLabel(string psText)
        {
            string nName = UWObjectDescriptionFormatter.FormatItemName(psText ?? string.Empty, false);
            foreach (var nArticle in ChunkArticles)
            {
                // Removes only the first article that matches, ignoring case. It is kept when
                // nothing would follow it, so "a " alone stays as it is.
                if (nName.Length > nArticle.Length && nName.StartsWith(nArticle, StringComparison.OrdinalIgnoreCase))
                {
                    nName = nName.Substring(nArticle.Length);
                    break;
                }
            }
            return nName;
        }

        public virtual string GenderOf(string psRaw) { return null; }
        public virtual string CaseKey(UWGrammarCase peCase) { return UWNameFormat.CaseKeyOf(peCase); }
    }
}
