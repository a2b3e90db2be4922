/*
 * Looks up interface texts by id and formats them, and turns the game's numbered string blocks
 * into names and sentences shaped by the current language's grammar. T searches the active
 * language map, then the English table, then gives back the id itself; F formats that text through
 * UWMessageFormat with the current plural rule. UseEnglish, UsePseudo, UseLanguage and
 * LoadLanguage replace the shared map and name, and each bumps LanguageVersion, which the cached
 * all-caps map checks before reuse. Object names read the object name block and pass the raw name
 * to the grammar that UWGrammar.Of returns. Pseudo and the placeholder helpers support testing and
 * checking translations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UWDataImport.UWData;

public static class UWText
{
    /// <summary>
    /// Starts at zero and goes up on every language switch and on MarkGameTextChanged; fAllCapsMap
    /// compares it with the version its map was built at.
    /// </summary>
    public static int LanguageVersion { get; private set; }

    /// <summary>
    /// A null id gives the empty string; otherwise the active language wins over English, and an id
    /// known to neither comes back unchanged, so a missing text shows its id.
    /// </summary>
    public static string T(string psId)
    {
        if (psId == null)
        {
            return string.Empty;
        }

        if (msLanguage != null && msLanguage.TryGetValue(psId, out String tLocal))
        {
            return tLocal;
        }
        if (UWTextEnglish.Table.TryGetValue(psId, out String tEnglish))
        {
            return tEnglish;
        }
        return psId;
    }

    /// <summary>
    /// Only a FormatException is caught, so other exceptions from formatting reach the caller; a
    /// broken translation is retried with the English text.
    /// </summary>
    public static string F(string psId, params object[] paArgs)
    {
        String tFormat = T(psId);
        try
        {
            return UWMessageFormat.Format(tFormat, paArgs, PluralCode);
        }
        catch (FormatException)
        {
            // Fall back to the English text
        }
        // A null id is looked up as the empty string instead of being handed to the table.
        if (UWTextEnglish.Table.TryGetValue(psId ?? String.Empty, out String tEnglish))
        {
            try
            {
                return UWMessageFormat.Format(tEnglish, paArgs, PluralCode);
            }
            catch (FormatException)
            {
                // Other problems simply show the unformatted text
            }
        }
        // Reached when both attempts throw or the id has no English text; the translated text, or
        // the id, is shown unformatted.
        return tFormat;
    }

    public static UWTextFragment Fragment(string psText)
    {
        return new UWTextFragment(psText);
    }

    /// <summary>
    /// With no map set this is "en" whatever LanguageName says; after UsePseudo it is "pseudo",
    /// after UseLanguage the name passed in.
    /// </summary>
    public static string LanguageCode => msLanguage != null ? LanguageName : "en";

    public static string PluralCode
    {
        get
        {
            // An empty rule or "auto" yields LanguageCode, so English with "auto" gives "en"; any
            // other trimmed value names the rule directly.
            String tRule = T("grammar.rule.plural").Trim();
            return tRule.Length == 0 || tRule == AutoRule ? LanguageCode : tRule;
        }
    }

    /// <summary>
    /// Checks the English table only, so an id counts as known even when the active language lacks
    /// it.
    /// </summary>
    public static bool HasText(string psId) => psId != null && UWTextEnglish.Table.ContainsKey(psId);

    public static string English(string psId) => psId != null && UWTextEnglish.Table.TryGetValue(psId, out String tText) ? tText : null;

    public static IReadOnlyList<string> TextIds => UWTextEnglish.Order;

    public static IReadOnlyList<string> TextIdsGivenTwice => UWTextEnglish.Twice;

    public static void MarkGameTextChanged()
    {
        // Bumps the version without switching language, which forces the all-caps map to be parsed
        // again on next use.
        LanguageVersion++;
    }

    public static void UseEnglish()
    {
        // A null map makes T skip straight to the English table.
        msLanguage = null;
        LanguageName = "English";
        LanguageVersion++;
    }

    public static void UsePseudo()
    {
        // Builds a full map by running Pseudo over every English entry, so no text falls through
        // to English while pseudo is active.
        Dictionary<string, string> tMap = new(UWTextEnglish.Table.Count);
        foreach (KeyValuePair<string, string> tPair in UWTextEnglish.Table)
        {
            tMap[tPair.Key] = Pseudo(tPair.Value);
        }
        msLanguage = tMap;
        LanguageName = PseudoLanguage;
        LanguageVersion++;
    }

    public static void UseLanguage(string psName, UWTextLanguageFile pOFile)
    {
        if (pOFile == null)
        {
            // A missing file means English rather than keeping the previous language.
            UseEnglish();
            return;
        }
        // The texts are copied into a new dictionary, so later changes to the file's Texts do not
        // reach the active map.
        msLanguage = new Dictionary<string, string>(pOFile.Texts);
        LanguageName = psName;
        LanguageVersion++;
    }

    public static UWTextLanguageFile LoadLanguage(string psName, string psPath)
    {
        UWTextLanguageFile tOFile;
        try
        {
            // Any failure to read or parse switches to English and returns null; a file that
            // parses is activated even when it has Problems, since only valid lines are in Texts.
            tOFile = UWTextLanguageFile.Parse(File.ReadAllText(psPath, Encoding.UTF8));
        }
        catch (Exception)
        {
            UseEnglish();
            return null;
        }
        UseLanguage(psName, tOFile);
        return tOFile;
    }

    // ------------------------------------------------------------------
    // Pseudotranslation, to spot text that is stuck in English and to see
    // which widths are too small
    // ------------------------------------------------------------------

    public static string Pseudo(string psEnglish)
    {
        // Empty or null input still gives visible brackets, so a blank text shows up on screen.
        if (String.IsNullOrEmpty(psEnglish))
        {
            return "[]";
        }
        StringBuilder tOText = new(psEnglish.Length * 4 + 8);
        int tLetters = 0;
        int tVowels = 0;
        int tSwollen = 2; // The brackets
        int tAt = 0;
        tOText.Append('[');
        // Letters and digits are written twice and ASCII vowels twice again, other characters
        // once; markup is copied as is. Example "Hi": H gives "HH", i gives "iiii", swollen length
        // 2+2+4 = 8.
        while (tAt < psEnglish.Length)
        {
            char tChar = psEnglish[tAt];
            int tMarkup = fSkipMarkup(psEnglish, tAt);
            if (tMarkup > tAt)
            {
                // Placeholders, line breaks and rich text tags stay untouched.
                tOText.Append(psEnglish, tAt, tMarkup - tAt);
                tAt = tMarkup;
                continue;
            }
            bool tVowel = "aeiouAEIOU".IndexOf(tChar) >= 0;
            int tGrowth = (Char.IsLetterOrDigit(tChar) ? 2 : 1) * (tVowel ? 2 : 1);
            tOText.Append(tChar, tGrowth);
            tSwollen += tGrowth;
            // Counts every character that is not markup, spaces and punctuation included.
            tLetters++;
            tVowels += tVowel ? 1 : 0;
            tAt++;
        }
        // Short texts are padded to a minimum length.
        int tNeeded = 2 * Math.Max((tLetters * 14 + 9) / 10 + 2, tLetters + tVowels + 2);
        if (tSwollen < tNeeded)
        {
            tOText.Append('~', tNeeded - tSwollen);
        }
        tOText.Append(']');
        return tOText.ToString();
    }

    /// <summary>
    /// Returns the index just past the markup at piAt, or piAt itself when nothing there counts as
    /// markup.
    /// </summary>
    private static int fSkipMarkup(string psText, int piAt)
    {
        char tChar = psText[piAt];
        if (tChar == '{')
        {
            // A placeholder is kept only when a digit follows the brace.
            int tClose = psText.IndexOf('}', piAt);
            // The length test runs first, so the digit check never reads past the end; "{0}" is
            // kept, "{x}" and "{}" are swollen like text. Everything up to the first closing brace
            // is kept.
            return tClose > piAt + 1 && Char.IsDigit(psText[piAt + 1]) ? tClose + 1 : piAt;
        }
        if (tChar == '<')
        {
            // Only rich text tags are kept.
            int tEnd = psText.IndexOf('>', piAt);
            // Without a closing angle bracket the character is treated as plain text.
            if (tEnd < 0)
            {
                return piAt;
            }
            // A closing slash is ignored, so "</b>" matches like "<b>"; "<color=red>" matches
            // through the "=" form, while an unlisted tag such as "<br>" is swollen.
            String tTag = psText.Substring(piAt + 1, tEnd - piAt - 1).TrimStart('/');
            foreach (String tRich in msRichTags)
            {
                if (tTag == tRich || tTag.StartsWith(tRich + "="))
                {
                    return tEnd + 1;
                }
            }
            return piAt;
        }
        if (tChar == '\n' || tChar == '\r' || tChar == '\t')
        {
            return piAt + 1;
        }
        return piAt;
    }

    // ------------------------------------------------------------------
    // Placeholders
    // ------------------------------------------------------------------

    public static int PlaceholderCount(string psFormat)
    {
        // Gives the highest placeholder number plus one, not the number of placeholders: "{0} and
        // {2}" gives 3. Extended formats use UWMessageFormat's argument list the same way.
        int tCount = 0;
        if (psFormat == null)
        {
            return 0;
        }
        if (UWMessageFormat.IsExtended(psFormat))
        {
            SortedSet<int> tArgs = UWMessageFormat.Arguments(psFormat);
            return tArgs.Count == 0 ? 0 : tArgs.Max + 1;
        }
        for (int i = 0; i < psFormat.Length; i++)
        {
            if (psFormat[i] != '{')
            {
                continue;
            }
            // A doubled brace is a literal brace, so both characters are skipped.
            if (i + 1 < psFormat.Length && psFormat[i + 1] == '{')
            {
                i++;
                continue;
            }
            int tNumber = 0;
            int tJ = i + 1;
            while (tJ < psFormat.Length && Char.IsDigit(psFormat[tJ]))
            {
                tNumber = tNumber * 10 + (psFormat[tJ] - '0');
                tJ++;
            }
            // A brace with no digits after it contributes nothing; digits without a closing brace
            // still count.
            if (tJ > i + 1)
            {
                tCount = Math.Max(tCount, tNumber + 1);
            }
        }
        return tCount;
    }

    /// <summary>
    /// Gives the distinct numbers sorted and comma-joined: "{2} {0} {2}" gives "0,2", no
    /// placeholders give "". The sorted form lets UWTextLanguageFile compare two sets as plain
    /// strings.
    /// </summary>
    public static string PlaceholderSet(string psFormat)
    {
        SortedSet<int> tArgs = new();
        if (UWMessageFormat.IsExtended(psFormat))
        {
            return string.Join(",", UWMessageFormat.Arguments(psFormat));
        }
        if (psFormat != null)
        {
            for (int i = 0; i < psFormat.Length; i++)
            {
                if (psFormat[i] != '{')
                {
                    continue;
                }
                if (i + 1 < psFormat.Length && psFormat[i + 1] == '{')
                {
                    i++;
                    continue;
                }
                int tNumber = 0;
                int tJ = i + 1;
                while (tJ < psFormat.Length && Char.IsDigit(psFormat[tJ]))
                {
                    tNumber = tNumber * 10 + (psFormat[tJ] - '0');
                    tJ++;
                }
                if (tJ > i + 1)
                {
                    tArgs.Add(tNumber);
                }
            }
        }
        return string.Join(",", tArgs);
    }

    // ------------------------------------------------------------------
    // Game strings
    // ------------------------------------------------------------------

    public static string Block(UWStrings pOStrings, int piBlock, int piIndex, string psFallback = "")
    {
        // Any missing level, a negative or too large index, a null entry, or an entry empty after
        // trimming gives the fallback.
        if (pOStrings == null || pOStrings.Blocks == null || piIndex < 0)
        {
            return psFallback;
        }
        if (!pOStrings.Blocks.TryGetValue(piBlock, out UWStringBlock tOBlock) || tOBlock == null || tOBlock.Strings == null || piIndex >= tOBlock.Strings.Count)
        {
            return psFallback;
        }
        String tText = tOBlock.Strings[piIndex];
        if (tText == null)
        {
            return psFallback;
        }
        // Trailing line breaks are dropped.
        tText = tText.TrimEnd('\r', '\n');
        return tText.Length > 0 ? tText : psFallback;
    }

    public static string Block(DataImport pOData, int piBlock, int piIndex, string psFallback = "")
    {
        // A null data object passes null strings on, which returns the fallback.
        return Block(pOData?.Strings, piBlock, piIndex, psFallback);
    }

    public static string General(DataImport pOData, int piIndex, string psFallback = "")
    {
        return Block(pOData, GeneralBlock, piIndex, psFallback);
    }

    public static string LevelMessage(DataImport pOData, int piIndex, string psFallback = "")
    {
        return Block(pOData, LevelMessageBlock, piIndex, psFallback);
    }

    /// <summary>
    /// The object name as the game stores it, taken from the object name block.
    /// </summary>
    public static string RawObjectName(DataImport pOData, int piObjectId, string psFallback = "")
    {
        // Object id 0 reads entry 1 of the object name block.
        return Block(pOData, ObjectNameBlock, piObjectId + 1, psFallback);
    }

    public static string ObjectName(DataImport pOData, int piObjectId, bool pbPlural = false, bool pbArticle = false, string psFallback = "", UWGrammarCase peCase = UWGrammarCase.Nominative)
    {
        // A null fallback tells a missing name apart, so the grammar is only called for a name
        // that exists.
        string tRaw = RawObjectName(pOData, piObjectId, null);
        if (tRaw == null)
        {
            return psFallback;
        }
        string tText = UWGrammar.Of(pOData).Name(tRaw, pbPlural, pbArticle, peCase);
        return String.IsNullOrEmpty(tText) ? psFallback : tText;
    }

    /// <summary>
    /// The plural a word cannot be inflected to, spelled out after the word,
    /// as the grammar of the current language gives it.
    /// </summary>
    public static string ObjectNameAddedPlural(DataImport pOData, int piObjectId)
    {
        return UWGrammar.Of(pOData).AddedPlural(RawObjectName(pOData, piObjectId, null));
    }

    public static string TheObjectName(DataImport pOData, int piObjectId, UWGrammarCase peCase, string psFallback = "")
    {
        string tRaw = RawObjectName(pOData, piObjectId, null);
        if (tRaw == null)
        {
            return psFallback;
        }
        string tText = UWGrammar.Of(pOData).TheName(tRaw, peCase);
        return String.IsNullOrEmpty(tText) ? psFallback : tText;
    }

    public static string YourObjectName(DataImport pOData, int piObjectId, UWGrammarCase peCase, string psFallback = "")
    {
        string tRaw = RawObjectName(pOData, piObjectId, null);
        if (tRaw == null)
        {
            return psFallback;
        }
        string tText = UWGrammar.Of(pOData).YourName(tRaw, peCase);
        return String.IsNullOrEmpty(tText) ? psFallback : tText;
    }

    public static UWNamePhrase TheObject(DataImport pOData, int piObjectId, UWGrammarCase peCase, string psFallback = "")
    {
        return fPhrase(pOData, piObjectId, TheObjectName(pOData, piObjectId, peCase, psFallback), peCase, 1);
    }

    public static UWNamePhrase YourObject(DataImport pOData, int piObjectId, UWGrammarCase peCase, string psFallback = "")
    {
        return fPhrase(pOData, piObjectId, YourObjectName(pOData, piObjectId, peCase, psFallback), peCase, 1);
    }

    /// <summary>
    /// The object with or without its article, singular or plural. The count
    /// is one, or -1 for the plural form.
    /// </summary>
    public static UWNamePhrase ObjectPhrase(DataImport pOData, int piObjectId, bool pbPlural, bool pbArticle, UWGrammarCase peCase = UWGrammarCase.Nominative)
    {
        return fPhrase(pOData, piObjectId, ObjectName(pOData, piObjectId, pbPlural, pbArticle, String.Empty, peCase), peCase, pbPlural ? -1 : 1);
    }

    /// <summary>
    /// The object with the plural spelled out after it, for a word that has
    /// no plural of its own.
    /// </summary>
    public static UWNamePhrase ObjectAddedPlural(DataImport pOData, int piObjectId)
    {
        return fPhrase(pOData, piObjectId, ObjectNameAddedPlural(pOData, piObjectId), UWGrammarCase.Nominative, -1);
    }

    /// <summary>
    /// Reads the raw name again so gender and tags come from the stored form, not from the already
    /// shaped psText.
    /// </summary>
    private static UWNamePhrase fPhrase(DataImport pOData, int piObjectId, string psText, UWGrammarCase peCase, int piCount)
    {
        IUWGrammar tOGrammar = UWGrammar.Of(pOData);
        string tRaw = RawObjectName(pOData, piObjectId, null);
        // The generic grammar tags the phrase with the forms of the name.
        string[] tTags = null;
        // Only the generic grammar gets tags, from the raw name parsed with "mfncp"; other
        // grammars get null tags.
        if (tOGrammar is UWGrammarGeneric)
        {
            UWNameFormat tOName = UWNameFormat.Parse(tRaw, "mfncp");
            tTags = UWGrammarGeneric.TagsOf(psText, tOName, tOName?.Singular);
        }
        return new UWNamePhrase(psText, tOGrammar.GenderOf(tRaw), tOGrammar.CaseKey(peCase), piCount, tTags);
    }

    /// <summary>
    /// The label the grammar writes for an item, given its count and whether
    /// it is cursed.
    /// </summary>
    public static string ObjectLabel(DataImport pOData, int piObjectId, int piCount, bool pbCursed)
    {
        return UWGrammar.Of(pOData).ItemLabel(RawObjectName(pOData, piObjectId, null), piCount, pbCursed);
    }

    /// <summary>
    /// A message that is a sentence on its own, shaped by the grammar of the
    /// current language.
    /// </summary>
    public static string Sentence(DataImport pOData, string psId, params object[] paArgs)
    {
        // The message is formatted first, then the grammar shapes the finished sentence.
        return UWGrammar.Of(pOData).Sentence(F(psId, paArgs));
    }

    /// <summary>
    /// The name of a partner, as the grammar writes a person's name.
    /// </summary>
    public static string PartnerName(DataImport pOData, int piIndex, string psFallback = "")
    {
        // Reads block 7 with a null fallback so PersonName is applied only to a name that was
        // found.
        String tName = Block(pOData, 7, piIndex, null);
        return tName != null ? UWGrammar.Of(pOData).PersonName(tName) : psFallback;
    }

    // ------------------------------------------------------------------
    // Capitals
    // ------------------------------------------------------------------

    /// <summary>
    /// The text in capitals, with the letters the current language's rule
    /// names replaced by their stand-ins.
    /// </summary>
    public static string AllCaps(string psText)
    {
        if (string.IsNullOrEmpty(psText))
        {
            return psText;
        }
        // Upper-cases first, then swaps letters, so the rule's pairs must name upper-case
        // characters to match.
        return ApplyAllCaps(psText.ToUpperInvariant(), fAllCapsMap());
    }

    /// <summary>
    /// The rule as written, two-character pairs separated by blanks, the
    /// first character replaced by the second. Empty when the rule is.
    /// </summary>
    public static Dictionary<char, char> ParseAllCaps(string psRule)
    {
        Dictionary<char, char> tMap = new Dictionary<char, char>();
        // Only two-character tokens count and the first pair for a character wins; "ab cd ax" maps
        // a to b and c to d. A rule id that T cannot find comes back as itself, a single long
        // token, and gives an empty map.
        foreach (string tPair in (psRule ?? string.Empty).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (tPair.Length == 2 && !tMap.ContainsKey(tPair[0]))
            {
                tMap.Add(tPair[0], tPair[1]);
            }
        }
        return tMap;
    }

    public static string ApplyAllCaps(string psText, Dictionary<char, char> pOMap)
    {
        if (string.IsNullOrEmpty(psText) || pOMap == null || pOMap.Count == 0)
        {
            return psText;
        }
        char[] tChars = psText.ToCharArray();
        // One pass over the original characters, so pairs do not chain: with a to b and b to c,
        // "ab" becomes "bc".
        for (int i = 0; i < tChars.Length; i++)
        {
            if (pOMap.TryGetValue(tChars[i], out char tTo))
            {
                tChars[i] = tTo;
            }
        }
        return new string(tChars);
    }

    private static Dictionary<char, char> fAllCapsMap()
    {
        // The map is parsed only on first use or after LanguageVersion has changed since the last
        // parse.
        if (msAllCaps == null || miAllCapsVersion != LanguageVersion)
        {
            msAllCaps = ParseAllCaps(T(AllCapsRuleId));
            miAllCapsVersion = LanguageVersion;
        }
        return msAllCaps;
    }

    public static string Capitalised(string psText)
    {
        // Only the first character changes; the rest keeps its case.
        return string.IsNullOrEmpty(psText) ? psText : char.ToUpperInvariant(psText[0]) + psText.Substring(1);
    }

    // ------------------------------------------------------------------
    // The state
    // ------------------------------------------------------------------

    public const string PseudoLanguage = "pseudo";

    /// <summary>
    /// Null while English is active; otherwise the active language or pseudo map.
    /// </summary>
    private static Dictionary<string, string> msLanguage;

    // The rule for replacing letters when writing in capitals.
    public const string AllCapsRuleId = "grammar.rule.allcaps";
    private static Dictionary<char, char> msAllCaps;
    /// <summary>
    /// Version the cached map was built for.
    /// </summary>
    private static int miAllCapsVersion = -1;

    // The plural rule setting: `auto' follows the language, anything else
    // names the rule explicitly.
    public const string AutoRule = "auto";

    /// <summary>
    /// Shown as the language's name; LanguageCode uses it only while a map is set.
    /// </summary>
    public static string LanguageName { get; private set; } = "English";

    /// <summary>
    /// The rich text tag names Pseudo copies unchanged.
    /// </summary>
    private static readonly string[] msRichTags = { "b", "i", "color", "size" };

    // ------------------------------------------------------------------
    // String blocks
    //
    // The numbers of the blocks the game files the texts under.
    // ------------------------------------------------------------------

    public const int GeneralBlock = 1;
    /// <summary>
    /// Read by RawObjectName, which adds one to the object id.
    /// </summary>
    public const int ObjectNameBlock = 4;
    public const int LevelMessageBlock = 9;
}
