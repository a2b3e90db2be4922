/*
 * Turns raw name texts into the phrases shown for a language other than English: names, item
 * phrases, labels and creature looks. A raw text that UWNameFormat.Parse accepts with one of the
 * gender letters mfncp is built here, and any other text falls back to the inherited English
 * method. The language's rules are read again through fRule on every use, so they follow whatever
 * texts are loaded. Only the parsed tags rule is cached, in static fields shared by all instances.
 * fPhrase picks the noun form by count and case, fWithWords wraps it in the added words, and
 * fArticle or fCounted finishes it. Each step passes a UWNamePhrase carrying gender, case, count
 * and select tags. CheckHeader and ParseTags return messages instead of throwing.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    /// The grammar of a language that is not English. Names may carry a
    /// gender prefix with their case and plural forms; the language's
    /// rules (genders, cases, plural, capitals, letters, alphabet, tags)
    /// and its article and phrase patterns are texts of their own.
    /// A name without a prefix goes through the English rules.
    /// </summary>
    public sealed class UWGrammarGeneric : UWGrammarEnglish
    {
        /// <summary>
        /// Set once by the constructor and only read through Code; plural choices use
        /// UWText.PluralCode, not this value.
        /// </summary>
        private readonly string msCode;

        /// <summary>
        /// The word a rule carries when it is left empty on purpose.
        /// </summary>
        public const string NoneValue = "none";

        /// <summary>
        /// The rule of a text's tags: tag=beginnings pairs, beginnings
        /// separated by spaces, one tag to each ';'.
        /// </summary>
        public const string TagsRuleId = "grammar.rule.tags";

        /// <summary>
        /// One parsed select rule: the tag names in their order, and
        /// the mistakes a translator meant to see.
        /// </summary>
        public sealed class TagRule
        {
            /// <summary>
            /// Builds a new array on each read, in the order of Tags, which is the order the keys
            /// first appear in the rule; CheckName passes these as the tag names a name may use.
            /// </summary>
            public string[] Keys
            {
                get
                {
                    var asKeys = new string[Tags.Count];

                    for (int liTag = 0; liTag < Tags.Count; liTag++)
                        asKeys[liTag] = Tags[liTag].Key;
                    return asKeys;
                }
            }

            /// <summary>
            /// Each entry pairs a lower-cased key of letters a–z with its lower-cased beginnings.
            /// ParseTags adds a key at most once and never a gender letter, case key or plural
            /// category. A list keeps the rule's order, which is the order in which TagsOf reports
            /// matches.
            /// </summary>
            public readonly System.Collections.Generic.List<
                    System.Collections.Generic.KeyValuePair<string, string[]>>
                Tags = new System.Collections.Generic.List<
                    System.Collections.Generic.KeyValuePair<string, string[]>>();

            /// <summary>
            /// Messages carry no rule id; CheckHeader puts TagsRuleId in front of each one.
            /// </summary>
            public readonly System.Collections.Generic.List<string> Problems =
                new System.Collections.Generic.List<string>();
        }


        /// <summary>
        /// The rule ids of a text's header, for a tool to show beside the
        /// fields it is worth filling in.
        /// </summary>
        public static readonly string[] HeaderIds =
        {
            "grammar.rule.genders",       "grammar.rule.cases",
            "grammar.rule.case.subject",  "grammar.rule.case.object",
            "grammar.rule.case.place",    "grammar.rule.case.look",
            "grammar.rule.plural",        "grammar.rule.capital",
            "grammar.rule.letters",       "grammar.rule.alphabet",
            "grammar.rule.alphabet.lower",
            "grammar.rule.font",          "grammar.rule.ime",
            "grammar.rule.classic.font",  "grammar.rule.classic.bold",
            TagsRuleId,
            "grammar.article.indefinite", "grammar.article.definite",
            "grammar.article.your",
            "grammar.phrase.words",       "grammar.phrase.count"
        };


        /// <summary>
        /// A grammar of the given language code.
        /// </summary>
        public UWGrammarGeneric(string psCode)
        {
            msCode = psCode;
        }


        public override string Code
        {
            get { return msCode; }
        }


        /// <summary>
        /// Reads the rule from the text store on every call and trims it, so comparisons such as ==
        /// NoneValue or == "yes" tolerate padding around the rule's value.
        /// </summary>
        private static string fRule(string psId)
        {
            return UWText.T(psId).Trim();
        }


        /// <summary>
        /// The genders the texts carry (mfncp), in their rules' order.
        /// </summary>
        public static string Genders
        {
            get
            {
                System.Text.StringBuilder loGenders = new System.Text.StringBuilder();
                // Reads the rule one character at a time, keeping only the letters m, f, n, c and
                // p in their first-seen order and dropping repeats, separators and anything else;
                // for example "M, F, m n" gives "mfn".
                string lsGenders = fRule("grammar.rule.genders").ToLowerInvariant();

                for (int liChar = 0; liChar < lsGenders.Length; liChar++)
                {
                    char lcGender = lsGenders[liChar];
                    if ("mfncp".IndexOf(lcGender) >= 0
                        && loGenders.ToString().IndexOf(lcGender) < 0)
                        loGenders.Append(lcGender);
                }
                return loGenders.ToString();
            }
        }


        /// <summary>
        /// The case keys the texts carry, in their rules' order: the keys
        /// of the cases rule first, those of the function rules after them.
        /// </summary>
        public static string[] Cases
        {
            get
            {
                System.Collections.Generic.List<string> loCases =
                    new System.Collections.Generic.List<string>();

                // The five rules are joined with spaces so that one split covers them all.
                // Splitting on spaces and commas with RemoveEmptyEntries makes an empty rule add
                // nothing. For example, cases "nom acc dat" with subject "nom" and object "acc"
                // gives nom, acc, dat.
                string lsRules = fRule("grammar.rule.cases") + " "
                    + fRule("grammar.rule.case.subject") + " "
                    + fRule("grammar.rule.case.object") + " "
                    + fRule("grammar.rule.case.place") + " "
                    + fRule("grammar.rule.case.look");
                string[] lasKeys =
                    lsRules.Split(new char[] { ' ', ',' },
                        System.StringSplitOptions.RemoveEmptyEntries);

                foreach (string lsKey in lasKeys)
                {
                    // Keys are kept as written, with no case folding; NoneValue and repeats are
                    // dropped, and the first appearance fixes the position.
                    if (lsKey != NoneValue && !loCases.Contains(lsKey))
                        loCases.Add(lsKey);
                }
                return loCases.ToArray();
            }
        }


        private static string fCaseOf(string psId)
        {
            // The rule is used whole, not split, and an empty rule falls back to "nom".
            string lsCase = fRule(psId);

            return lsCase.Length > 0 ? lsCase : "nom";
        }


        private static string LookCase
        {
            get { return fCaseOf("grammar.rule.case.look"); }
        }


        private static string SubjectCase
        {
            get { return fCaseOf("grammar.rule.case.subject"); }
        }


        /// <summary>
        /// Accusative maps to the object rule and Dative to the place rule. Every other case,
        /// nominative included, takes the subject rule. The look case is never returned here; the
        /// look and scene phrases read it directly.
        /// </summary>
        public override string CaseKey(UWGrammarCase peCase)
        {
            switch (peCase)
            {
                case UWGrammarCase.Accusative:
                    return fCaseOf("grammar.rule.case.object");

                case UWGrammarCase.Dative:
                    return fCaseOf("grammar.rule.case.place");

                default:
                    return SubjectCase;
            }
        }


        public override string TypeableLetters
        {
            get
            {
                System.Text.StringBuilder loLetters = new System.Text.StringBuilder();
                // NoneValue gives no letters at all. Characters up to '~' are skipped, so the
                // result holds only letters beyond ASCII, each once, in rule order.
                string lsRule = fRule("grammar.rule.letters");

                if (lsRule == NoneValue)
                    return string.Empty;

                // a language with a font of its own has every letter of
                // its words; the classic fonts only the glyphs they hold
                bool lbLanguageFont = UWLanguageFont.HasFont;

                foreach (char lcChar in lsRule)
                {
                    if (lcChar > '~' && (lbLanguageFont
                        || System.Array.IndexOf(UWFontGlyphBuilder.Characters, lcChar) >= 0))
                    {
                        if (loLetters.ToString().IndexOf(lcChar) < 0)
                            loLetters.Append(lcChar);
                    }
                }
                return loLetters.ToString();
            }
        }


        /// <summary>
        /// Decides whether CheckName reports a name without a prefix, and which gender letters
        /// UWNameFormat.Check accepts.
        /// </summary>
        public override bool NamesHaveGender
        {
            get { return Genders.Length > 0; }
        }


        /// <summary>
        /// Taken from UWText rather than from msCode. fCounted uses it to choose a plural category,
        /// fWord uses it to format, and CheckName passes it to the name check.
        /// </summary>
        private string PluralCode
        {
            get { return UWText.PluralCode; }
        }


        /// <summary>
        /// The header's rules checked: every gender is a letter of
        /// mfncp, every case key one of the case keys, the capital rule
        /// yes or no, the plural a language code, the letters and the
        /// alphabet drawable, the tags well formed. One message per
        /// mistake; a rule the texts lack is read in English.
        /// </summary>
        public static System.Collections.Generic.List<string> CheckHeader(
            System.Func<string, string> pText)
        {
            System.Collections.Generic.List<string> loProblems =
                new System.Collections.Generic.List<string>();

            // The text under check is asked first, so a tool can check texts that are not loaded.
            // A rule the texts return as null is read in English, and a rule English lacks too
            // counts as empty.
            System.Func<string, string> loRule = (psId) =>
            {
                string lsText = pText(psId);

                return lsText != null ? lsText.Trim()
                    : (UWText.English(psId) ?? string.Empty).Trim();
            };

            // Each space- or comma-separated entry must be a single letter from mfncp in either
            // case. So "mf" written as one word is reported here, although Genders reads it letter
            // by letter.
            foreach (string lsGender in loRule("grammar.rule.genders").Split(
                    new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (lsGender != NoneValue && (lsGender.Length != 1
                        || "mfncp".IndexOf(char.ToLowerInvariant(lsGender[0])) < 0))
                    loProblems.Add("grammar.rule.genders: " + lsGender
                        + " is no gender letter (m f n c p)");
            }

            foreach (string lsRuleId in new string[] { "grammar.rule.cases",
                "grammar.rule.case.subject", "grammar.rule.case.object",
                "grammar.rule.case.place", "grammar.rule.case.look" })
            {
                string[] lasKeys = loRule(lsRuleId).Split(
                    new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);

                foreach (string lsKey in lasKeys)
                {
                    // Keys are compared with UWNameFormat.CaseKeys exactly, so a key written with
                    // different capitals is reported.
                    if (lsKey != NoneValue && System.Array.IndexOf(UWNameFormat.CaseKeys, lsKey) < 0)
                        loProblems.Add(lsRuleId + ": " + lsKey + " is no case key ("
                            + string.Join(" ", UWNameFormat.CaseKeys) + ")");
                }
            }

            string lsCapital = loRule("grammar.rule.capital");
            // Only the exact trimmed words pass, so an empty rule is reported as well; Sentence
            // capitalises only on "yes".
            if (lsCapital != "yes" && lsCapital != "no")
                loProblems.Add("grammar.rule.capital: " + lsCapital
                    + " is neither yes nor no");

            string lsPlural = loRule("grammar.rule.plural");
            // Apart from AutoValue, the plural rule must be at least two characters with no space:
            // "de" passes, while "d" and "pt BR" are reported.
            if (lsPlural != AutoValue && (lsPlural.Length < 2 || lsPlural.IndexOf(' ') >= 0))
                loProblems.Add("grammar.rule.plural: " + lsPlural
                    + " is no language code (or auto)");

            // A font rule that parses to any entry means the language brings a font of its own.
            // That turns off the classic glyph checks on the letters and the alphabet, and the
            // font's own checks are added after it.
            bool lbLanguageFont =
                UWLanguageFont.Parse(loRule("grammar.rule.font"), null).Count > 0;
            loProblems.AddRange(UWLanguageFont.CheckHeader(pText));

            string lsRuleLetters = loRule("grammar.rule.letters");

            // Only characters beyond '~' are checked against the classic glyph list, one message
            // for each character it lacks.
            if (lsRuleLetters != NoneValue
                && !lbLanguageFont)
            {
                foreach (char lcChar in lsRuleLetters)
                {
                    if (lcChar > '~' && System.Array.IndexOf(
                            UWFontGlyphBuilder.Characters, lcChar) < 0)
                        loProblems.Add("grammar.rule.letters: the classic fonts cannot draw "
                            + lcChar + " (U+" + ((int)lcChar).ToString("X4")
                            + ") - left out");
                }
            }

            // the alphabets are a store's order: only letters belong in
            // one, and the lower case list answers for the upper case
            string lsAlphabet = loRule("grammar.rule.alphabet");
            // The letters ParseAlphabet draws from the rule set the count the lower case list must
            // match, and they feed the glyph check below.
            string lsAlphabetLetters = UWGrammarEnglish.ParseAlphabet(lsAlphabet);

            // NoneValue and AutoValue skip this check; whitespace is allowed between letters, and
            // every other non-letter gives its own message.
            foreach (char lcChar in lsAlphabet == NoneValue || lsAlphabet == AutoValue
                ? System.Linq.Enumerable.Empty<char>() : lsAlphabet)
            {
                if (!char.IsWhiteSpace(lcChar) && !char.IsLetter(lcChar))
                    loProblems.Add("grammar.rule.alphabet: " + lcChar
                        + " is no letter - left out");
            }
            string lsAlphabetLower = loRule("grammar.rule.alphabet.lower");
            // AutoValue is skipped and only letters are counted, so separators in the lower case
            // list do not change the count.
            int liLowerCases = 0;

            foreach (char lcChar in lsAlphabetLower == AutoValue
                ? System.Linq.Enumerable.Empty<char>() : lsAlphabetLower)
            {
                if (char.IsLetter(lcChar))
                    liLowerCases++;
            }
            // Reported only when the lower case list has letters at all: 26 upper case letters
            // against 25 lower case ones gives a message, while an empty list gives none.
            if (liLowerCases > 0 && liLowerCases != lsAlphabetLetters.Length)
                loProblems.Add("grammar.rule.alphabet.lower: " + liLowerCases
                    + " letters for " + lsAlphabetLetters.Length
                    + " - derived from the upper case instead");

            // the alphabet's letters the classic fonts cannot draw need a
            // font of its own
            var loMissing = new System.Collections.Generic.List<char>();

            // Upper and lower case letters are checked together, and each missing letter is listed
            // once in a single message, raised only when there is no language font.
            foreach (char lcChar in lsAlphabetLetters
                + UWGrammarEnglish.ParseAlphabetLower(lsAlphabetLower, lsAlphabetLetters))
            {
                if (lcChar > '~' && System.Array.IndexOf(
                        UWFontGlyphBuilder.Characters, lcChar) < 0
                    && !loMissing.Contains(lcChar))
                    loMissing.Add(lcChar);
            }
            if (loMissing.Count > 0 && !lbLanguageFont)
                loProblems.Add("grammar.rule.alphabet: the classic fonts cannot draw "
                    + loMissing.Count + " of its letters (" + new string(loMissing.ToArray())
                    + ") - the language needs a font of its own");

            // the select words: tag=beginnings pairs
            foreach (string lsProblem in ParseTags(loRule(TagsRuleId)).Problems)
                loProblems.Add(TagsRuleId + ": " + lsProblem);
            // An empty list means the header passed every check here.
            return loProblems;
        }


        /// <summary>
        /// The select tags of a tags rule, and whatever is off with the
        /// text itself: the keys a pattern may name.
        /// </summary>
        public static TagRule ParseTags(string psRule)
        {
            TagRule loTags = new TagRule();
            // Null is read as empty, and an empty rule or NoneValue gives no tags and no problems.
            string lsRule = (psRule ?? string.Empty).Trim();

            if (lsRule.Length == 0 || lsRule == NoneValue)
                return loTags;

            // For example "metal=iron, steel; wood=oak" gives metal with iron and steel, then wood
            // with oak. Empty parts, as after a trailing ';', are skipped.
            foreach (string lsPart in lsRule.Split(';'))
            {
                string lsWords = lsPart.Trim();
                int liEquals = lsWords.IndexOf('=');

                if (lsWords.Length == 0)
                    continue;

                // IndexOf gives -1 when there is no '=' and 0 when '=' comes first, so both cases
                // are reported as not being a pair.
                if (liEquals < 1)
                {
                    loTags.Problems.Add(lsWords + " is no tag=beginnings");
                    continue;
                }

                // The key is trimmed and lower-cased before the letter test, so " Metal " passes
                // as "metal", while "big thing" or a key with an accented letter fails.
                string lsKey = lsWords.Substring(0, liEquals).Trim().ToLowerInvariant();
                bool lbLetters = lsKey.Length > 0;

                foreach (char lcChar in lsKey)
                    lbLetters = lbLetters && lcChar >= 'a' && lcChar <= 'z';

                if (!lbLetters)
                {
                    loTags.Problems.Add("the tag " + lsKey + " is not letters a-z only");
                    continue;
                }

                // a key that is a gender, a case or a plural category
                // could not be told apart from them in a select
                if ((lsKey.Length == 1 && "mfncp".IndexOf(lsKey[0]) >= 0)
                    || System.Array.IndexOf(UWNameFormat.CaseKeys, lsKey) >= 0
                    || UWPluralRules.IsCategory(lsKey))
                {
                    loTags.Problems.Add("the tag " + lsKey + " is a gender letter,"
                                    + " case key or plural category - a select could"
                                    + " not tell them apart");
                    continue;
                }

                // When a key repeats, the first one stays and every later one only adds a problem.
                bool lbTaken = false;

                foreach (System.Collections.Generic.KeyValuePair<string, string[]> loDone
                    in loTags.Tags)
                {
                    lbTaken = lbTaken || loDone.Key == lsKey;
                }
                if (lbTaken)
                {
                    loTags.Problems.Add("the tag " + lsKey + " given twice");
                    continue;
                }

                // Beginnings are lower-cased to match TagsOf's lower-cased phrase. "metal=" leaves
                // an empty array, so the key exists but no phrase beginning ever selects it.
                string[] lasBeginnings = lsWords.Substring(liEquals + 1).ToLowerInvariant()
                    .Split(new char[] { ' ', ',' },
                        System.StringSplitOptions.RemoveEmptyEntries);

                loTags.Tags.Add(new System.Collections.Generic.KeyValuePair<
                    string, string[]>(lsKey, lasBeginnings));
            }
            return loTags;
        }


        /// <summary>
        /// The parse is cached against the trimmed rule text with an ordinal compare. msTagsRaw
        /// starts null, so the first read always parses, and any change to the loaded rule parses
        /// again.
        /// </summary>
        private static TagRule Tags
        {
            get
            {
                string lsRule = fRule(TagsRuleId);

                if (!string.Equals(lsRule, msTagsRaw, System.StringComparison.Ordinal))
                {
                    mOTags = ParseTags(lsRule);
                    msTagsRaw = lsRule;
                }
                return mOTags;
            }
        }

        private static TagRule mOTags = new TagRule();
        private static string msTagsRaw;


        /// <summary>
        /// The select tags of a phrase: the tags whose beginnings it
        /// starts with, adjusted by the name's own TagsAdded/TagsRemoved
        /// when the phrase starts with the name's noun. Null when no tag
        /// applies.
        /// </summary>
        public static string[] TagsOf(string psPhrase, UWNameFormat pOName,
                string psNoun)
        {
            // lbDirect holds only when the untrimmed phrase starts with the bare noun, matched
            // case-sensitively, and the name adds or removes tags. Once words are put before the
            // noun, the name's own tag changes stop applying.
            TagRule loTags = Tags;
            bool lbDirect = pOName != null && psNoun != null
                && psPhrase != null
                && psPhrase.StartsWith(psNoun, System.StringComparison.Ordinal)
                && (pOName.TagsAdded.Count > 0 || pOName.TagsRemoved.Count > 0);

            // With no tags in the rule and no change from the name, the matching below could find
            // nothing.
            if (loTags.Tags.Count == 0 && !lbDirect)
                return null;

            // Each tag is added at most once: the loop breaks at its first matching beginning, and
            // tags keep the rule's order. For example, with "metal=iron,steel", the phrase "Iron
            // sword" gives metal.
            string lsPhrase = (psPhrase ?? string.Empty).TrimStart().ToLowerInvariant();
            System.Collections.Generic.List<string> loKeys =
                new System.Collections.Generic.List<string>();

            foreach (System.Collections.Generic.KeyValuePair<string, string[]> loTag
                in loTags.Tags)
            {
                foreach (string lsBegin in loTag.Value)
                {
                    if (lsPhrase.StartsWith(lsBegin, System.StringComparison.Ordinal))
                    {
                        loKeys.Add(loTag.Key);
                        break;
                    }
                }
            }
            // Removals run before additions, so a tag the name both removes and adds ends up
            // present, at the end of the list.
            if (lbDirect)
            {
                foreach (string lsRemoved in pOName.TagsRemoved)
                    loKeys.Remove(lsRemoved);
                foreach (string lsAdded in pOName.TagsAdded)
                {
                    if (!loKeys.Contains(lsAdded))
                        loKeys.Add(lsAdded);
                }
            }
            // Null rather than an empty array when nothing applies.
            return loKeys.Count > 0 ? loKeys.ToArray() : null;
        }


        /// <summary>
        /// Tags are worked out on the phrase built so far, while psNoun stays the bare noun that
        /// decides whether the name's own tag changes apply. Callers pass -1 as the count for a
        /// plural that has no number.
        /// </summary>
        private static UWNamePhrase fNamePhrase(UWNameFormat pOName, string psPhrase,
                string psNoun, string psCase, int piCount)
        {
            return new UWNamePhrase(psPhrase, pOName.Gender, psCase, piCount,
                TagsOf(psPhrase, pOName, psNoun));
        }


        /// <summary>
        /// Returns null for a text without a gender prefix; every override tests for that null to
        /// choose the English path.
        /// </summary>
        private static UWNameFormat fParse(string psRaw)
        {
            return UWNameFormat.Parse(psRaw, "mfncp");
        }


        /// <summary>
        /// Null means nothing to report.
        /// </summary>
        public override string CheckName(string psText)
        {
            UWNameFormat loOName = fParse(psText);

            if (loOName == null)
            {
                // a name without a gender prefix is only a mistake when
                // the language's names have genders
                if (!NamesHaveGender)
                    return null;

                // With Genders "mf", the join gives "m:, f", so the message reads "no gender
                // prefix (m:, f: as in m:name&names)".
                return "no gender prefix (" + string.Join(":, ", Genders.ToCharArray())
                    + ": as in m:name&names) - the name reads by the English rules";
            }

            // When the language's names have no genders, any of the mfncp letters is accepted. The
            // case keys, plural code and tag names are handed on so the name's forms can be
            // checked against them.
            return loOName.Check(NamesHaveGender ? Genders : "mfncp",
                Cases, PluralCode, Tags.Keys);
        }


        public override string GenderOf(string psRaw)
        {
            UWNameFormat loOName = fParse(psRaw);

            // A text without a prefix is handed to the English grammar's own answer.
            return loOName != null ? loOName.Gender : base.GenderOf(psRaw);
        }


        /// <summary>
        /// A name marked as plural only takes its plural form for every count and case.
        /// </summary>
        private static string fNounIn(UWNameFormat pOName, string psCase)
        {
            if (!pOName.IsPluralOnly)
                return pOName.SingularIn(psCase);

            // the plural is the only form: every grammatical number
            // stands on it
            return pOName.PluralIn(psCase);
        }


        /// <summary>
        /// The words wrap the noun from the last one to the first, so the first word ends up
        /// outermost. With condition, cursed and magical, the noun is wrapped first by magical,
        /// then cursed, then condition. Each round builds a new UWNamePhrase on the growing phrase,
        /// so its tags follow the current text.
        /// </summary>
        private string fWithWords(UWNameFormat pOName, string psNoun,
            System.Collections.Generic.List<string> psWords, string psCase, int piCount)
        {
            string lsPhrase = psNoun;

            for (int liWord = psWords.Count - 1; liWord >= 0; liWord--)
            {
                UWNamePhrase loNamePhrase = fNamePhrase(pOName, lsPhrase, psNoun, psCase, piCount);

                // the word places the noun phrase: it may instantiate its
                // own varying parts on whatever it carries along
                lsPhrase = UWText.F("grammar.phrase.words",
                    fWord(psWords[liWord], loNamePhrase), loNamePhrase);
            }
            return lsPhrase;
        }


        /// <summary>
        /// The word with its varying parts formatted on the phrase. A word
        /// without braces, or one that does not format, goes through as it
        /// is.
        /// </summary>
        private string fWord(string psWord, UWNamePhrase pOName)
        {
            // A null word or a word without braces passes through with no formatting attempt.
            if (psWord == null || psWord.IndexOf('{') < 0)
                return psWord;

            try
            {
                // The name phrase is the only argument to the format, so a word's placeholders can
                // refer only to it.
                return UWMessageFormat.Format(psWord, new object[] { pOName }, PluralCode);
            }
            catch (System.FormatException)
            {
                // Only a FormatException falls back to the raw word; any other exception goes to
                // the caller.
                return psWord;
            }
        }


        private static string fArticle(UWNameFormat pOName, string psPhrase, string psNoun,
            string psCase, int piCount)
        {
            UWNamePhrase loNamePhrase = fNamePhrase(pOName, psPhrase, psNoun, psCase, piCount);

            // The name's article letter chooses the pattern: 'd' takes the definite article, 'o'
            // takes none, and any other letter takes the indefinite one.
            if (pOName.Article == 'd')
                return UWText.F("grammar.article.definite", loNamePhrase);

            if (pOName.Article == 'o')
                return psPhrase;

            return UWText.F("grammar.article.indefinite", loNamePhrase);
        }


        private string fCounted(UWNameFormat pOName, int piCount,
            System.Collections.Generic.List<string> psWords, string psCase)
        {
            // The plural form comes from the count's plural category under PluralCode, so a
            // language with several plural forms gets the one that fits the number.
            string lsForm = pOName.PluralFor(
                UWPluralRules.Category(PluralCode, piCount));
            string lsPhrase = fWithWords(pOName, lsForm, psWords, psCase, piCount);

            // The count pattern gets the number first and the worded phrase second; counted
            // phrases take no article.
            return UWText.F("grammar.phrase.count", piCount,
                fNamePhrase(pOName, lsPhrase, lsForm, psCase, piCount));
        }


        private string fPhrase(UWNameFormat pOName, int piCount,
            System.Collections.Generic.List<string> psWords, string psCase,
            bool pbArticle)
        {
            // Only counts above 1 are counted; 1, 0 and negative counts all take the singular path
            // and are built with a count of 1.
            if (piCount > 1)
                return fCounted(pOName, piCount, psWords, psCase);

            string lsNoun = fNounIn(pOName, psCase);
            string lsPhrase = fWithWords(pOName, lsNoun, psWords, psCase, 1);

            return pbArticle ? fArticle(pOName, lsPhrase, lsNoun, psCase, 1) : lsPhrase;
        }


        /// <summary>
        /// Null and empty words are dropped, so callers can pass optional words inline; the order
        /// of the rest is kept.
        /// </summary>
        private static System.Collections.Generic.List<string> fWords(params string[] psWords)
        {
            System.Collections.Generic.List<string> loWords =
                new System.Collections.Generic.List<string>();

            foreach (string lsWord in psWords)
            {
                if (!string.IsNullOrEmpty(lsWord))
                    loWords.Add(lsWord);
            }
            return loWords;
        }


        public override string Name(string psRaw, bool pbPlural, bool pbArticle,
            UWGrammarCase peCase)
        {
            UWNameFormat loOName = fParse(psRaw);

            if (loOName == null)
                return base.Name(psRaw, pbPlural, pbArticle, peCase);

            string lsCase = CaseKey(peCase);
            string lsNoun = fNounIn(loOName, lsCase);

            // A singular name is the article and noun phrase in one, since no words are added.
            if (!pbPlural)
                return pbArticle ? fArticle(loOName, lsNoun, lsNoun, lsCase, 1) : lsNoun;

            string lsPlural = loOName.PluralIn(lsCase);

            // A plural takes an article only when the name's letter is 'd', with a count of -1 for
            // a plural without a number; an indefinite plural is the bare plural form.
            return pbArticle && loOName.Article == 'd'
                ? UWText.F("grammar.article.definite",
                    fNamePhrase(loOName, lsPlural, lsPlural, lsCase, -1))
                : lsPlural;
        }


        public override string AddedPlural(string psRaw)
        {
            UWNameFormat loOName = fParse(psRaw);

            // A name without a plural form falls back to its singular.
            if (loOName != null)
                return loOName.Plural ?? loOName.Singular;

            return base.AddedPlural(psRaw);
        }


        public override string PersonName(string psRaw)
        {
            UWNameFormat loOName = fParse(psRaw);

            // Gives the bare singular, with no case and no article; a text without a prefix comes
            // back unchanged rather than through the English grammar.
            return loOName != null ? loOName.Singular : psRaw;
        }


        public override string ItemPhrase(string psRaw, int piCount, string psCondition,
            bool pbCursed, bool pbMagical)
        {
            UWNameFormat loOName = fParse(psRaw);

            if (loOName == null)
                return base.ItemPhrase(psRaw, piCount, psCondition, pbCursed, pbMagical);

            // Words go in the order condition, cursed, magical, before the look case and article
            // are applied; counts above 1 take the count pattern instead.
            return fPhrase(loOName, piCount,
                fWords(psCondition, pbCursed ? UWGrammarEnglish.CursedWord : null,
                    pbMagical ? UWGrammarEnglish.MagicalWord : null),
                LookCase, true);
        }


        public override string ScenePhrase(string psRaw, string psCondition)
        {
            UWNameFormat loOName = fParse(psRaw);

            // A singular in the look case with an article, the condition being the only added
            // word.
            return loOName != null
                ? fPhrase(loOName, 1, fWords(psCondition), LookCase, true)
                : base.ScenePhrase(psRaw, psCondition);
        }


        public override string ChunkPhrase(string psText)
        {
            UWNameFormat loOName = fParse(psText);

            // The same singular look case phrase with an article and no added words.
            return loOName != null
                ? fPhrase(loOName, 1, fWords(), LookCase, true)
                : base.ChunkPhrase(psText);
        }


        public override string LiteralPhrase(string psText)
        {
            UWNameFormat loOName = fParse(psText);

            // Builds exactly what ChunkPhrase builds for a prefixed text; only the English
            // fallback differs.
            return loOName != null
                ? fPhrase(loOName, 1, fWords(), LookCase, true)
                : base.LiteralPhrase(psText);
        }


        public override string CreatureLook(string psAttitude, string psKind, string psName)
        {
            // With neither a kind nor a name there is nothing to describe, so the result is null.
            if (psKind == null && psName == null)
                return null;

            UWNameFormat loOKind = psKind != null ? fParse(psKind) : null;
            UWNameFormat loOName = psName != null ? fParse(psName) : null;

            // a kind without a gender prefix, or a bare lower case name,
            // goes through English grammar
            if ((psKind != null && loOKind == null)
                || (psName != null && loOName == null && char.IsLower(psName[0])))
                return base.CreatureLook(psAttitude, psKind, psName);

            // The attitude word is used only when a kind is given.
            System.Collections.Generic.List<string> loWords =
                fWords(psKind != null ? psAttitude : null);
            string lsName;

            // A prefixed name wins and the kind is not shown. A plain label with a kind goes
            // through "grammar.look.named", with underscores turned into spaces. A label without a
            // kind stands alone, and a kind alone is described by itself.
            if (loOName != null)
                lsName = fPhrase(loOName, 1, loWords, LookCase, true);
            else if (psName != null)
                // a label is its own name and needs no agreement
                lsName = loOKind != null
                    ? UWText.F("grammar.look.named",
                        new UWNamePhrase(fPhrase(loOKind, 1, loWords, LookCase, true),
                            loOKind.Gender, LookCase, 1, null),
                        psName.Replace('_', ' '))
                    : psName.Replace('_', ' ');
            else
                lsName = fPhrase(loOKind, 1, loWords, LookCase, true);

            return LookSentence(lsName);
        }


        public override string IdentifyName(string psRaw, int piCount, bool pbMagical,
            bool pbCursed, bool pbArticle)
        {
            UWNameFormat loOName = fParse(psRaw);

            if (loOName == null)
                return base.IdentifyName(psRaw, piCount, pbMagical, pbCursed, pbArticle);

            // Only one word is added, and magical wins over cursed; the subject case is used, and
            // the article is up to the caller.
            return fPhrase(loOName, piCount,
                fWords(pbMagical ? UWGrammarEnglish.MagicalWord
                    : (pbCursed ? UWGrammarEnglish.CursedWord : null)),
                SubjectCase, pbArticle);
        }


        public override string TheName(string psRaw, UWGrammarCase peCase)
        {
            UWNameFormat loOName = fParse(psRaw);

            if (loOName == null)
                return base.TheName(psRaw, peCase);

            string lsCase = CaseKey(peCase);
            string lsNoun = fNounIn(loOName, lsCase);

            // A name marked as plural only is passed with a count of -1, so the article pattern
            // can agree with a plural.
            return UWText.F("grammar.article.definite",
                fNamePhrase(loOName, lsNoun, lsNoun, lsCase,
                    loOName.IsPluralOnly ? -1 : 1));
        }


        public override string YourName(string psRaw, UWGrammarCase peCase)
        {
            UWNameFormat loOName = fParse(psRaw);

            if (loOName == null)
                return base.YourName(psRaw, peCase);

            string lsCase = CaseKey(peCase);
            string lsNoun = fNounIn(loOName, lsCase);

            // Counts work as in TheName, but with the pattern for your instead of the definite
            // article.
            return UWText.F("grammar.article.your",
                fNamePhrase(loOName, lsNoun, lsNoun, lsCase,
                    loOName.IsPluralOnly ? -1 : 1));
        }


        public override bool TakesPluralVerb(string psRaw)
        {
            UWNameFormat loOName = fParse(psRaw);

            // Only names marked as plural only take a plural verb.
            return loOName != null ? loOName.IsPluralOnly : base.TakesPluralVerb(psRaw);
        }


        public override string Sentence(string psText)
        {
            string lsSentence = psText;

            // the mechanical double spaces melt back into one
            if (lsSentence != null)
            {
                // One Replace pass turns three spaces into two, so the loop repeats until none are
                // left: four spaces become two, then one.
                while (lsSentence.IndexOf("  ", System.StringComparison.Ordinal) >= 0)
                    lsSentence = lsSentence.Replace("  ", " ");
            }

            // Capitals are applied only when the capital rule is exactly "yes".
            return fRule("grammar.rule.capital") == "yes"
                ? UWText.Capitalised(lsSentence) : lsSentence;
        }


        public override string ItemLabel(string psRaw, int piCount, bool pbCursed)
        {
            UWNameFormat loOName = fParse(psRaw);

            // No article and the subject case, with the first letter capitalised; a count above 1
            // gives the count pattern.
            return loOName != null
                ? UWText.Capitalised(fPhrase(loOName, piCount,
                    fWords(pbCursed ? UWGrammarEnglish.CursedWord : null),
                    SubjectCase, false))
                : base.ItemLabel(psRaw, piCount, pbCursed);
        }


        public override string LiteralLabel(string psText)
        {
            UWNameFormat loOName = fParse(psText);

            // Unlike the item and chunk labels, a literal label keeps its article, and its first
            // letter is capitalised.
            return loOName != null
                ? UWText.Capitalised(fPhrase(loOName, 1, fWords(), SubjectCase, true))
                : base.LiteralLabel(psText);
        }


        public override string ChunkLabel(string psText)
        {
            UWNameFormat loOName = fParse(psText);

            // The noun in the subject case, with no article and no capital.
            return loOName != null
                ? fPhrase(loOName, 1, fWords(), SubjectCase, false)
                : base.ChunkLabel(psText);
        }
    }
}
