using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UWDataImport.UWData
{
/// <summary>German grammar for object names.  Every name carries its gender prefix, m:, f:, n:
/// or p: (plural only), followed by the singular and, after an &amp;, the plural.  Phrases are built
/// from the case and the gender: the articles, and the adjective endings (weak after the definite
/// article, mixed after the indefinite, strong with none).</summary>
public sealed class UWGrammarGerman : UWGrammarEnglish
{
    public const string LanguageCode = "de";

    //the case a name is shown in by the look.
    private const UWGrammarCase LookCase = UWGrammarCase.Accusative;
    //the gender indices, in the order of GermanGenders.  p: is plural only and takes no indefinite article.
    private const int Masculine = 0, Feminine = 1, Neuter = 2, PluralOnly = 3;
    //the article an object name may carry.
    private const char Indefinite = 'i', Definite = 'd', NoArticle = 'o';
    //the gender letters: masculine, feminine, neuter and plural only.
    private const string GermanGenders = "mfnp";

    //the object names' three cases in index order.
    private static readonly string[] msCaseKeys = { "nom", "acc", "dat" };

    //the articles, [case][gender]: nominative, accusative, dative.
    private static readonly string[][] msIndefinite = {
		new[] { "ein", "eine", "ein", "" }, new[] { "einen", "eine", "ein", "" }, new[] { "einem", "einer", "einem", "" } }; //nom acc dat
    private static readonly string[][] msDefinite = {
        new[] { "der", "die", "das", "die" }, new[] { "den", "die", "das", "die" }, new[] { "dem", "der", "dem", "den" } };

    //the adjective endings, [case][gender]: mixed after ein, weak after der, strong with no article.
    private static readonly string[][] msMixed = {
        new[] { "er", "e", "es", "e" }, new[] { "en", "e", "es", "e" }, new[] { "en", "en", "en", "en" } };
    private static readonly string[][] msWeak = {
        new[] { "e", "e", "e", "en" }, new[] { "en", "e", "e", "en" }, new[] { "en", "en", "en", "en" } };
    private static readonly string[][] msStrong = {
        new[] { "er", "e", "es", "e" }, new[] { "en", "e", "es", "e" }, new[] { "em", "er", "em", "en" } };
    private static readonly string[][] msYour = {
        new[] { "dein", "deine", "dein", "deine" }, new[] { "deinen", "deine", "dein", "deine" }, new[] { "deinem", "deiner", "deinem", "deinen" } };

    //the articles, prepositions and conjunctions that are never adjectives.
    private static readonly HashSet<string> msNoAdjective = new HashSet<string>(
        new[] { "ein", "eine", "einer", "einem", "einen", "eines",
                "der", "die", "das", "dem", "den", "des",
                "an", "auf", "aus", "in", "mit", "von", "zu", "und" });

    public override string Code { get { return LanguageCode; } }

    //the umlauts and ß the names and the answers are typed with.
    public override string TypeableLetters { get { return "äöüÄÖÜß"; } }

    public override bool NamesHaveGender { get { return true; } }

    /// <summary>
    /// Returns null for a name without a gender prefix; every caller then falls back to the English
    /// rules.
    /// </summary>
    private static Noun fParse(string psRaw)
    {
        // The first letter of the parsed gender is looked up in "mfnp", so Gender is 0 to 3 and
        // serves as the column of every [case][gender] table.
        UWNameFormat loNoun = UWNameFormat.Parse(psRaw, GermanGenders);
        return loNoun == null ? null : new Noun
        {
            Gender = GermanGenders.IndexOf(loNoun.Gender[0]),
            Article = loNoun.Article,
            Singular = loNoun.Singular,
            Format = loNoun
        };
    }

    public override string CheckName(string psText)
    {
        Noun loNoun = fParse(psText);
        if (loNoun == null) return "no gender prefix (m:, f:, n: or p:, as in m:Dolch&Dolche) - the name reads by the English rules";
        // A prefix with nothing after it, as in "m:", is rejected before the format's own checks
        // run.
        if (loNoun.Singular.Length == 0) return "no name after the prefix";
        //a blank plural is rejected up front.
        if (psText.IndexOf('&') >= 0 && loNoun.Format.Plural == null && loNoun.Format.PluralForms.Count == 0)
            return "an empty plural after &";
        return loNoun.Format.Check(GermanGenders, msCaseKeys, LanguageCode, null);
    }

	//The gender an object's name is given; a name without a prefix defers to the English rules.
    public override string GenderOf(string psRaw)
    {
        Noun loNoun = fParse(psRaw);
        return loNoun != null ? loNoun.Format.Gender : base.GenderOf(psRaw);
    }

    /// <summary>Appends an adjective ending; an ending starting with "e" on a word ending in "e"
    /// drops its own "e".  A word not ending in a letter is left as it is.</summary>
    public static string Inflect(string psWords, string psEnding)
    {
        // With null or empty words or ending, the words come back unchanged.
        if (string.IsNullOrEmpty(psWords) || string.IsNullOrEmpty(psEnding)) return psWords;
        char lcLast = psWords[psWords.Length - 1];
        if (char.IsLetter(lcLast) == false) return psWords;
        // The "e" is not doubled: "alte" with "er" gives "alter", not "alteer".
        if (lcLast == 'e' && psEnding[0] == 'e') return psWords + psEnding.Substring(1);
        return psWords + psEnding;
    }

    //the adjectives of a phrase, each one joined with the ending.
    private static string fAdjectives(List<string> pOWords, string psEnding)
    {
        StringBuilder loBuffer = new StringBuilder();
        foreach (string lsWord in pOWords)
        {
            if (string.IsNullOrEmpty(lsWord)) continue;
            if (loBuffer.Length > 0) loBuffer.Append(' ');
            loBuffer.Append(Inflect(lsWord.Trim(), psEnding));
        }
        return loBuffer.ToString();
    }

    //the written words of the phrase, joined: an article, the adjectives, the noun,
    //with the empties dropped.
    private static string fJoin(params string[] psParts)
    {
        StringBuilder loBuffer = new StringBuilder();
        foreach (string lsPart in psParts)
        {
            if (string.IsNullOrEmpty(lsPart)) continue;
            if (loBuffer.Length > 0) loBuffer.Append(' ');
            loBuffer.Append(lsPart);
        }
        return loBuffer.ToString();
    }

    //an article, the adjectives with the ending the article calls for, and the noun in the case.
    private static string fNounPhrase(Noun pONoun, List<string> pOWords, UWGrammarCase peCase, bool pbArticle)
    {
        // The case value indexes the rows of the tables, which are in nominative, accusative,
        // dative order; a value outside 0 to 2 throws.
        int liCase = (int)peCase;
        int liGender = pONoun.Gender;

		//a definite article takes weak endings, an indefinite one mixed endings, none strong;
		//a plural-only name never takes an indefinite article.
		string lsArticle = "";
		string[][] loAdjectives = msStrong;
		// Only 'd' and 'i' select an article; any other article letter, or pbArticle false, gives
		// no article and strong endings.
		if (pbArticle && pONoun.Article == 'd') { lsArticle = msDefinite[liCase][liGender]; loAdjectives = msWeak; }
		else if (pbArticle && pONoun.Article == 'i' && liGender != PluralOnly)
				{ lsArticle = msIndefinite[liCase][liGender]; loAdjectives = msMixed; }

		// A plural-only name has no singular, so it is always written in its plural form.
		string lsNoun = liGender == PluralOnly ? pONoun.PluralIn(peCase) : pONoun.In(peCase);

        // With no words the middle part is empty and fJoin drops it, leaving article and noun.
        return fJoin(lsArticle, pOWords == null ? "" : fAdjectives(pOWords, loAdjectives[liCase][liGender]), lsNoun);
    }

    //the count, the adjectives with the strong plural ending, and the plural noun for that count.
    private static string fCountPhrase(Noun pONoun, int piCount, List<string> pOWords, UWGrammarCase peCase)
    {
        // A number is not an article, so the adjectives take the strong plural ending, e.g.
        // accusative "3 verfluchte Dolche". The plural form is picked by the German plural
        // category of the count.
        return fJoin(
            piCount.ToString(CultureInfo.InvariantCulture),
            fAdjectives(pOWords, msStrong[(int)peCase][PluralOnly]),
            pONoun.Format.PluralFor(UWPluralRules.Category(LanguageCode, piCount)));
    }
    private static List<string> fWords(params string[] psWords)
    {
        List<string> loWords = new List<string>();
        foreach (string lsWord in psWords) if (string.IsNullOrEmpty(lsWord) == false) loWords.Add(lsWord);
        return loWords;
    }

    /// <summary>The name in a case.  Names without gender answer as the English rules have them.
    /// A plural carries the definite plural article when the name's article is definite.</summary>
    public override string Name(string psRaw, bool pbPlural, bool pbArticle, UWGrammarCase peCase)
    {
        Noun loNoun = fParse(psRaw);
        if (loNoun == null)
            return base.Name(psRaw, pbPlural, pbArticle, peCase);
        if (pbPlural)
        {
            string lsPlural = loNoun.PluralIn(peCase);
            // A plural with a definite article takes the plural column, e.g. dative "den".
            return pbArticle && loNoun.Article == 'd'
                ? fJoin(msDefinite[(int)peCase][PluralOnly], lsPlural)
                : lsPlural;
        }
        return fNounPhrase(loNoun, null, peCase, pbArticle);
    }

	public override string AddedPlural(string psRaw)
	{
		Noun loNoun = fParse(psRaw);
		if (loNoun != null)
		{
			string lsPlural = loNoun.Format.Plural;
			// With no plural given, the singular stands in for it.
			return lsPlural == null ? loNoun.Singular : lsPlural;
		}
		return base.AddedPlural(psRaw);
	}

    //a person's name: the singular without its prefix.
    public override string PersonName(string psRaw)
    {
        Noun loNoun = fParse(psRaw);
        return loNoun == null ? psRaw : loNoun.Singular;
    }

    /// <summary>An item with its condition and its cursed and magical words, in the accusative.</summary>
    public override string ItemPhrase(string psRaw, int piCount, string psCondition, bool pbCursed, bool pbMagical)
    {
        Noun loNoun = fParse(psRaw);
        if (loNoun == null)
            return base.ItemPhrase(psRaw, piCount, psCondition, pbCursed, pbMagical);
        // Null or empty words are dropped; the order kept is condition, cursed, magical.
        List<string> loWords = fWords(psCondition, pbCursed ? CursedWord : null, pbMagical ? MagicalWord : null);
        // A count of 1 or less, including 0, gives the singular phrase with its article.
        return piCount > 1
            ? fCountPhrase(loNoun, piCount, loWords, UWGrammarCase.Accusative)
            : fNounPhrase(loNoun, loWords, UWGrammarCase.Accusative, true);
    }

    /// <summary>A scene object with its condition, in the accusative.</summary>
    public override string ScenePhrase(string psRaw, string psCondition)
    {
        Noun loNoun = fParse(psRaw);
        return loNoun == null
            ? base.ScenePhrase(psRaw, psCondition)
            : fNounPhrase(loNoun, fWords(psCondition), UWGrammarCase.Accusative, true);
    }

    public override string ChunkPhrase(string psText)
    {
        Noun loNoun = fParse(psText);
        return loNoun == null ? base.ChunkPhrase(psText) : fNounPhrase(loNoun, null, UWGrammarCase.Accusative, true);
    }

    public override string LiteralPhrase(string psText)
    {
        Noun loNoun = fParse(psText);
        return loNoun == null ? base.LiteralPhrase(psText) : fNounPhrase(loNoun, null, UWGrammarCase.Accusative, true);
    }

    /// <summary>The look at a creature: its kind or its name in the accusative, the attitude as
    /// the adjective.  A named creature of a known kind reads through "grammar.look.named".</summary>
    public override string CreatureLook(string psAttitude, string psKind, string psName)
    {
        // With neither a kind nor a name there is nothing to look at, so null is returned.
        if (psKind == null && psName == null) return null;
        Noun loKind = psKind != null ? fParse(psKind) : null;
        Noun loName = psName != null ? fParse(psName) : null;
        //an unrecognised kind, or an unrecognised lower-case name, reads by the English rules.
        if ((psKind != null && loKind == null) ||
            (psName != null && loName == null && char.IsLower(psName[0])))
            return base.CreatureLook(psAttitude, psKind, psName);
        // The attitude becomes an adjective only when a kind is given; a creature known only by
        // name gets none.
        List<string> loWords = fWords(psKind != null ? psAttitude : null);
        string lsThing;
        // A prefixed name is a noun in its own right. An unprefixed capitalised name is a proper
        // name with '_' shown as a space, wrapped in "grammar.look.named" with the kind's phrase
        // when a kind is given.
        if (loName != null)
            lsThing = fNounPhrase(loName, loWords, UWGrammarCase.Accusative, true);
        else
            lsThing = psName != null ? "" + (loKind != null ? UWText.F("grammar.look.named", fNounPhrase(loKind, loWords, UWGrammarCase.Accusative, true), psName.Replace('_', ' ')) : psName.Replace('_', ' ')) : fNounPhrase(loKind, loWords, UWGrammarCase.Accusative, true);

        return LookSentence(lsThing);
    }

	private static string fNounIn(Noun pONoun, UWGrammarCase peCase)
	{
		return pONoun.Gender == PluralOnly ? pONoun.PluralIn(peCase) : pONoun.In(peCase);
	}

	/// <summary>The name with the definite article matched to its gender and case, its own
	/// adjectives given weak endings.</summary>
	public override string TheName(string psRaw, UWGrammarCase peCase)
	{
		Noun loNoun = fParse(psRaw);
		// The definite article is always used here, whatever article the name carries; a
		// plural-only name takes the plural column.
		return loNoun == null ? base.TheName(psRaw, peCase) :
			fJoin(msDefinite[(int)peCase][loNoun.Gender], fWeakAdjectives(fNounIn(loNoun, peCase), loNoun.Gender, peCase));
	}

	/// <summary>The lower-case words before the first capitalised word of a name are its adjectives;
	/// their strong nominative ending is replaced by the weak ending of the case.</summary>
	private static string fWeakAdjectives(string psNoun, int piGender, UWGrammarCase peCase)
	{
		// A one-word name has no adjectives to change.
		if (string.IsNullOrEmpty(psNoun) || psNoun.IndexOf(' ') < 0) return psNoun;
		string[] lsWords = psNoun.Split(' ');
		int liStem = 0; //the first capitalised word is the noun's stem, not one of its adjectives
		while (liStem < lsWords.Length && (lsWords[liStem].Length == 0 || char.IsUpper(lsWords[liStem][0]) == false)) liStem++;
		// Without a lower-case word before the stem, or without any capitalised word, the name is
		// returned unchanged.
		if (liStem == 0 || liStem >= lsWords.Length) return psNoun;
		//a word that cannot be an adjective leaves the name as it is.
		for (int lpWord = 0; lpWord < liStem; lpWord++)
		{
			string lsWord = lsWords[lpWord];
			if (lsWord.Length == 0 || char.IsLetter(lsWord[lsWord.Length - 1]) == false || msNoAdjective.Contains(lsWord)) return psNoun;
		}
		// Example: "n:rostiges Schwert" in the dative becomes "dem rostigen Schwert": the neuter
		// "es" is replaced by the weak dative "en".
		string lsOld = piGender == Neuter ? "es" : (piGender == Masculine ? "er" : "e");
		string lsNew = msWeak[(int)peCase][piGender];
		for (int lpWord = 0; lpWord < liStem; lpWord++)
		{
			string lsWord = lsWords[lpWord];
			// At least two letters must stay before the ending, so a short word is never stripped
			// down to a stub.
			if (lsWord.Length > lsOld.Length + 1 && lsWord.EndsWith(lsOld, StringComparison.Ordinal))
				lsWords[lpWord] = lsWord.Substring(0, lsWord.Length - lsOld.Length) + lsNew;
		}
		return string.Join(" ", lsWords);
	}

	/// <summary>The name with the possessive "dein" matched to its gender and case.</summary>
	public override string YourName(string psRaw, UWGrammarCase peCase)
	{
		Noun loNoun = fParse(psRaw);
		// A plural-only name takes the plural "deine" or "deinen".
		return loNoun == null ? base.YourName(psRaw, peCase) : fJoin(msYour[(int)peCase][loNoun.Gender], fNounIn(loNoun, peCase));
	}

	public override bool TakesPluralVerb(string psRaw)
	{
		Noun loNoun = fParse(psRaw);
		return loNoun != null ? loNoun.Gender == PluralOnly : base.TakesPluralVerb(psRaw);
	}

	/// <summary>A German sentence has no double space in it anywhere; it starts capitalised.</summary>
	public override string Sentence(string psText)
	{
		string lsText = psText;
		if (lsText != null)
			while (lsText.IndexOf("  ", StringComparison.Ordinal) >= 0) lsText = lsText.Replace("  ", " ");
		return UWText.Capitalised(lsText);
	}

    /// <summary>The type lists and the inventory: the name in the nominative without an article,
    /// or the count and the plural.</summary>
    public override string ItemLabel(string psRaw, int piCount, bool pbCursed)
    {
        Noun loNoun = fParse(psRaw);
        if (loNoun == null)
            return base.ItemLabel(psRaw, piCount, pbCursed);
        List<string> loWords = fWords(pbCursed ? CursedWord : null);
        // Lists show no article; the words take strong endings and the first letter is
        // capitalised.
        return UWText.Capitalised(piCount > 1
            ? fCountPhrase(loNoun, piCount, loWords, UWGrammarCase.Nominative)
            : fNounPhrase(loNoun, loWords, UWGrammarCase.Nominative, false));
    }

    /// <summary>The name in the nominative with its article, capitalised.</summary>
    public override string LiteralLabel(string psText)
    {
        Noun loNoun = fParse(psText);
        return loNoun == null ? base.LiteralLabel(psText) : UWText.Capitalised(fNounPhrase(loNoun, null, UWGrammarCase.Nominative, true));
    }

	/// <summary>The name in the nominative without an article.</summary>
    public override string ChunkLabel(string psText)
    {
        Noun loNoun = fParse(psText);
        return loNoun == null ? base.ChunkLabel(psText) : fNounPhrase(loNoun, null, UWGrammarCase.Nominative, false);
    }

    /// <summary>The identified name, in the nominative, with the magical or cursed word.</summary>
    public override string IdentifyName(string psRaw, int piCount, bool pbMagical, bool pbCursed, bool pbArticle)
    {
        Noun loNoun = fParse(psRaw);
        if (loNoun == null)
            return base.IdentifyName(psRaw, piCount, pbMagical, pbCursed, pbArticle);
        // Only one word is added, and magical takes precedence over cursed.
        List<string> loWords = fWords(pbMagical ? MagicalWord : (pbCursed ? CursedWord : null));
        return piCount > 1
            ? fCountPhrase(loNoun, piCount, loWords, UWGrammarCase.Nominative)
            : fNounPhrase(loNoun, loWords, UWGrammarCase.Nominative, pbArticle);
    }

    //a parsed name: its gender index, its article and its forms.
    private sealed class Noun
    {
        /// <summary>
        /// The column index 0 to 3 into the [case][gender] tables: masculine, feminine, neuter,
        /// plural only.
        /// </summary>
        public int Gender;
        /// <summary>
        /// 'd' or 'i' selects an article in fNounPhrase; any other letter gives none.
        /// </summary>
        public char Article;
        public string Singular;
        public UWNameFormat Format;

        public string In(UWGrammarCase peCase)
        {
            return Format.SingularIn(UWNameFormat.CaseKeyOf(peCase));
        }

        public string PluralIn(UWGrammarCase peCase)
        {
            return Format.PluralIn(UWNameFormat.CaseKeyOf(peCase));
        }
    }
}
}
