/*
 * Parses an item-name string that starts with a short prefix into gender, article, tags and sets
 * of singular and plural forms, then picks the right form for a case or plural category when text
 * is built. Parse matches the prefix with msPrefix, splits the rest on & and then splits the
 * singular part on |, and sends each keyed segment through fKey and fNamed into CaseForms or
 * PluralForms, while the first unkeyed segment of each part fills Oblique or Plural. Malformed
 * parts go into Problems instead of failing the parse. Check later joins those with checks against
 * one language's genders, cases, plural categories and tags, and SingularIn, PluralFor and
 * PluralIn read the parsed forms with fixed fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UWDataImport.UWData
{
    /// <summary>
    /// An item-name format. A gender letter, an optional article letter and
    /// optional +/- tags come before a colon. The singular follows, then further
    /// case forms after |, then plural forms after &amp;. Each further form may be
    /// keyed by a case or a plural category ("key=form").
    /// </summary>
    public sealed class UWNameFormat
    {
        /// <summary>The gender letters used when the language names none.</summary>
        public const string GenderLetters = "mfncp";
        /// <summary>
        /// The article letters a prefix may carry. With no second letter Parse uses Indefinite, and
        /// an explicit letter must be Definite or NoArticle, or the string counts as a plain name.
        /// </summary>
        public const char Indefinite = 'i';
        public const char Definite = 'd';
        public const char NoArticle = 'o';
        /// <summary>
        /// The case key SingularIn treats like no case at all: it never switches to the Oblique
        /// form.
        /// </summary>
        public const string Nominative = "nom";

        /// <summary>
        /// Group 1 is the gender letter, group 2 an optional article letter and group 3 the run of
        /// +tag and -tag pieces. The prefix must end in a colon, so "f:Katze" matches but "Katze"
        /// and "fdx:Katze" do not.
        /// </summary>
        private static readonly Regex msPrefix = new Regex(
            @"^([A-Za-z])([A-Za-z])?((?:[+-][A-Za-z]+)*):", RegexOptions.CultureInvariant);
        /// <summary>
        /// Splits group 3 into sign and tag name, e.g. "+Foo-bar" gives (+, Foo) and (-, bar).
        /// </summary>
        private static readonly Regex msTag = new Regex(
            @"([+-])([A-Za-z]+)", RegexOptions.CultureInvariant);

        /// <summary>
        /// Parse sets it to one lowercase letter, and Check reads its first character.
        /// </summary>
        public string Gender;
        public char Article;
        public string Singular;
        /// <summary>
        /// The single unkeyed form after |. SingularIn uses it for every non-nominative case that
        /// has no form of its own.
        /// </summary>
        public string Oblique;
        /// <summary>
        /// The single unkeyed form after &amp;, used as the fallback by PluralFor and PluralIn.
        /// </summary>
        public string Plural;
        /// <summary>
        /// Keyed forms in the order written, with trimmed keys and no key repeated, because the
        /// first form for a key wins. CaseForms keys are case keys, and PluralForms keys are case
        /// keys or plural categories.
        /// </summary>
        public readonly List<KeyValuePair<string, string>> CaseForms =
            new List<KeyValuePair<string, string>>();
        public readonly List<KeyValuePair<string, string>> PluralForms =
            new List<KeyValuePair<string, string>>();

        /// <summary>What is malformed in the name; the name stays usable.</summary>
        public readonly List<string> Problems = new List<string>();

        /// <summary>The prefix's + and - tags.</summary>
        public readonly List<string> TagsAdded = new List<string>();
        public readonly List<string> TagsRemoved = new List<string>();

        /// <summary>True for the p prefix - a plural-only word.</summary>
        public bool IsPluralOnly
        {
            get { return Gender == "p"; }
        }

        /// <summary>The case keys a form may be named by.</summary>
        public static readonly string[] CaseKeys =
            { "nom", "gen", "dat", "acc", "ins", "loc", "voc", "abl", "par",
              "ess", "tra", "ine", "ela", "ill", "ade", "all", "abe", "com" };

        /// <summary>Null when the string does not begin with a valid prefix -
        /// a plain name. psGenders lists the language's gender letters.</summary>
        public static UWNameFormat Parse(string psRaw, string psGenders = GenderLetters)
        {
            if (string.IsNullOrEmpty(psRaw))
                return null;
            Match loPrefix = msPrefix.Match(psRaw);
            if (!loPrefix.Success)
                return null;
            // The gender is the string's own first character, which the match guarantees is a
            // letter. Gender and article are lowercased, so "Fd:" reads like "fd:".
            char lcGender = char.ToLowerInvariant(psRaw[0]);
            bool llArticle = loPrefix.Groups[2].Success;
            char lcTitle = llArticle ? char.ToLowerInvariant(loPrefix.Groups[2].Value[0])
                : Indefinite;
            // A null gender list falls back to GenderLetters. An unknown gender, or any article
            // letter other than d or o, makes the whole string a plain name, so "mi:Hund" returns
            // null even though i is the default article.
            if ((psGenders ?? GenderLetters).IndexOf(lcGender) < 0
                || llArticle && lcTitle != Definite && lcTitle != NoArticle)
                return null;
            var loName = new UWNameFormat { Gender = lcGender.ToString(),
                Article = lcTitle };
            foreach (Match loTag in msTag.Matches(loPrefix.Groups[3].Value))
            {
                string lcTag = loTag.Groups[2].Value.ToLowerInvariant();
                List<string> loList = loTag.Groups[1].Value == "+"
                    ? loName.TagsAdded : loName.TagsRemoved;
                // A tag already in either list, whatever its sign, is reported and dropped, so
                // "+a-a" keeps a only in TagsAdded.
                if (loName.TagsAdded.Contains(lcTag) || loName.TagsRemoved.Contains(lcTag))
                    loName.Problems.Add("the tag " + lcTag + " given twice in the prefix");
                else
                    loList.Add(lcTag);
            }
            // Underscores become spaces before splitting, so "big_sword" yields "big sword".
            // Everything before the first & is the singular part, and each later piece is one
            // plural segment.
            string[] laCases = psRaw.Substring(loPrefix.Length).Replace('_', ' ')
                .Split('&');
            // Example "fd+x:Katze|gen=Katze&Katzen": laCases is ["Katze|gen=Katze", "Katzen"],
            // Singular is "Katze", CaseForms gets gen=Katze and Plural becomes "Katzen".
            string[] laSingulars = laCases[0].Split('|');
            loName.Singular = laSingulars[0].Trim();
            for (int i = 1; i < laSingulars.Length; i++)
            {
                string lcForm = laSingulars[i].Trim();
                // A form counts as keyed only when the text before = is a case key. Anything else,
                // such as "foo=bar", is an unkeyed form and may become Oblique whole.
                string lcKey = fKey(lcForm, false);
                if (lcKey != null)
                    fNamed(loName, loName.CaseForms, lcKey, lcForm.Substring(
                        lcKey.Length + 1).Trim(), "|");
                else if (loName.Oblique == null && lcForm.Length > 0)
                    loName.Oblique = lcForm;
                else
                    loName.Problems.Add(lcForm.Length == 0
                        ? "an empty form after |"
                        : "a second form without a case key after |: " + lcForm);
            }
            for (int i = 1; i < laCases.Length; i++)
            {
                string lcForm = laCases[i].Trim();
                // Plural segments also accept the plural categories UWPluralRules knows as keys.
                string lcKey = fKey(lcForm, true);
                if (lcKey != null)
                    fNamed(loName, loName.PluralForms, lcKey, lcForm.Substring(
                        lcKey.Length + 1).Trim(), "&");
                else if (loName.Plural == null && lcForm.Length > 0)
                    loName.Plural = lcForm;
                else
                    loName.Problems.Add(lcForm.Length == 0
                        ? "an empty plural after &"
                        : "a second plural without a key after &: " + lcForm);
            }
            return loName;
        }

        /// <summary>The key a "key=" segment begins with, untrimmed and without
        /// the =; plural segments may also be keyed by a plural category.</summary>
        private static string fKey(string psSegment, bool pbPlural)
        {
            int liAssign = psSegment.IndexOf('=');
            // No = at all, or = as the first character, means no key, so "=x" and "Katze" are both
            // unkeyed.
            if (liAssign < 1)
                return null;
            string lcKey = psSegment.Substring(0, liAssign).Trim();
            // The trimmed key is tested but the raw prefix is returned: "gen =x" gives "gen ", and
            // the caller's Substring at length + 1 lands right after the =.
            if (Array.IndexOf(CaseKeys, lcKey) >= 0
                || pbPlural && UWPluralRules.IsCategory(lcKey))
                return psSegment.Substring(0, liAssign);
            return null;
        }

        private static void fNamed(UWNameFormat poName,
            List<KeyValuePair<string, string>> poForms, string psKey, string psForm,
            string psSeparator)
        {
            // Keys are stored trimmed so that fFind matches plain keys such as "acc".
            string lcKey = psKey.Trim();
            if (psForm.Length == 0)
            {
                poName.Problems.Add("an empty form for " + lcKey + " after " + psSeparator);
                return;
            }
            // The duplicate test is a linear, exact, case-sensitive comparison.
            foreach (KeyValuePair<string, string> lo in poForms)
                if (lo.Key == lcKey)
                {
                    poName.Problems.Add(lcKey + " given twice after " + psSeparator);
                    return;
                }
            poForms.Add(new KeyValuePair<string, string>(lcKey, psForm));
        }

        /// <summary>
        /// Returns the value of the first entry whose key equals psKey exactly, or null, which
        /// every caller turns into a fallback.
        /// </summary>
        private static string fFind(List<KeyValuePair<string, string>> poForms,
            string psKey)
        {
            foreach (KeyValuePair<string, string> lo in poForms)
                if (lo.Key == psKey)
                    return lo.Value;
            return null;
        }

        public string SingularIn(string psCaseKey)
        {
            // Example with Singular "Hund", Oblique "Hunde" and gen=Hundes: "gen" gives "Hundes",
            // "acc" gives "Hunde", and "nom" or null gives "Hund".
            string lcForm = psCaseKey != null ? fFind(CaseForms, psCaseKey) : null;
            if (lcForm != null)
                return lcForm;
            return psCaseKey != null && psCaseKey != Nominative && Oblique != null
                ? Oblique : Singular;
        }

        public string PluralFor(string psCategory)
        {
            string lcForm = psCategory != null ? fFind(PluralForms, psCategory) : null;
            if (lcForm != null)
                return lcForm;
            // Category "one" returns the singular unless the word is plural-only. Every other
            // unnamed category, and "one" for a plural-only word, takes Plural and then falls back
            // to Singular.
            return psCategory == "one" && !IsPluralOnly ? Singular : Plural ?? Singular;
        }

        /// <summary>The plural form a case key names, else the plain plural,
        /// else the singular.</summary>
        public string PluralIn(string psCaseKey)
        {
            string lcForm = psCaseKey != null ? fFind(PluralForms, psCaseKey) : null;
            // Looks only in PluralForms, so a form in CaseForms never serves as a plural.
            return lcForm ?? Plural ?? Singular;
        }

        /// <summary>Checks the name against a language: its genders, the cases it
        /// asks for, its plural rule's categories and its tags. Null when the
        /// name is whole.</summary>
        public string Check(string psGenders, string[] psCases, string psPluralCode,
            string[] psTags = null)
        {
            // Works on a copy, so Problems keeps what Parse recorded and Check can be called for
            // several languages.
            var loProblems = new List<string>(Problems);
            // Tags are checked only when psTags is given, and an empty array rejects every tag.
            foreach (string lcTag in System.Linq.Enumerable.Concat(TagsAdded, TagsRemoved))
                if (psTags != null && Array.IndexOf(psTags, lcTag) < 0)
                    loProblems.Add("the tag " + lcTag + " is none of grammar.rule.tags ("
                        + (psTags.Length == 0 ? "none" : string.Join(" ", psTags)) + ")");
            // Assumes Singular and Gender are set, as Parse always does.
            if (Singular.Length == 0)
                loProblems.Add("no name after the prefix");
            if (psGenders != null && psGenders.IndexOf(Gender[0]) < 0)
                loProblems.Add("the gender " + Gender + " is none of the language's ("
                    + psGenders + ")");
            foreach (KeyValuePair<string, string> lo in CaseForms)
                if (psCases != null && Array.IndexOf(psCases, lo.Key) < 0)
                    loProblems.Add("the case " + lo.Key + " is none the language asks for ("
                        + string.Join(" ", psCases) + ")");
            // A plural key that is a plural category is checked against psPluralCode's categories,
            // and any other key against psCases. Each check is skipped when its list is null.
            foreach (KeyValuePair<string, string> lo in PluralForms)
                if (UWPluralRules.IsCategory(lo.Key))
                {
                    if (psPluralCode != null && Array.IndexOf(
                        UWPluralRules.CategoriesOf(psPluralCode), lo.Key) < 0)
                        loProblems.Add("the plural category " + lo.Key + " is none of "
                            + psPluralCode + "'s (" + string.Join(" ",
                                UWPluralRules.CategoriesOf(psPluralCode)) + ")");
                }
                else if (psCases != null && Array.IndexOf(psCases, lo.Key) < 0)
                    loProblems.Add("the case " + lo.Key + " is none the language asks for ("
                        + string.Join(" ", psCases) + ")");
            // All problems joined with "; ", or null when there are none.
            return loProblems.Count == 0 ? null : string.Join("; ", loProblems);
        }

        /// <summary>The case key a grammar case renders as: accusative is acc,
        /// dative is dat, the rest are nominative.</summary>
        public static string CaseKeyOf(UWGrammarCase peCase)
        {
            // Every case other than accusative and dative maps to "nom", so SingularIn returns the
            // plain singular for it.
            switch (peCase)
            {
                case UWGrammarCase.Accusative: return "acc";
                case UWGrammarCase.Dative: return "dat";
                default: return Nominative;
            }
        }

        /// <summary>A count written as invariant digits.</summary>
        public static string Number(int piCount)
        {
            // The invariant culture keeps the result, e.g. "-5" for -5, from varying with the
            // thread's culture.
            return piCount.ToString(CultureInfo.InvariantCulture);
        }
    }
}
