namespace UWDataImport.UWData
{
    /// <summary>
    /// A language's grammar: how the game's raw names become the phrases, labels and
    /// sentences shown (UWGrammarEnglish, UWGrammarGerman, UWGrammarGeneric).
    /// </summary>
    public interface IUWGrammar
    {
        string Code { get; }
        string TypeableLetters { get; }
        string Alphabet { get; }
        string AlphabetLower { get; }
        bool NamesHaveGender { get; }
        // Null when the name reads well, else what is wrong with it.
        string CheckName(string psText);
        string Name(string psRaw, bool pbPlural, bool pbArticle, UWGrammarCase peCase);
        string AddedPlural(string psRaw);
        string PersonName(string psRaw);
        string ItemPhrase(string psRaw, int piCount, string psCondition, bool pbCursed, bool pbMagical);
        string ScenePhrase(string psRaw, string psCondition);
        string ChunkPhrase(string psText);
        string LiteralPhrase(string psText);
        string LookSentence(string psPhrase);
        string EnchantmentPart(string psName, int piCharges);
        string OwnerPart(string psOwner);
        string CreatureLook(string psAttitude, string psKind, string psName);
        string IdentifyName(string psRaw, int piCount, bool pbMagical, bool pbCursed, bool pbArticle);
        string TheName(string psRaw, UWGrammarCase peCase);
        string YourName(string psRaw, UWGrammarCase peCase);
        bool TakesPluralVerb(string psRaw);
        string Sentence(string psText);
        string ItemLabel(string psRaw, int piCount, bool pbCursed);
        string LiteralLabel(string psText);
        string ChunkLabel(string psText);
        string GenderOf(string psRaw);
        string CaseKey(UWGrammarCase peCase);
    }
}
