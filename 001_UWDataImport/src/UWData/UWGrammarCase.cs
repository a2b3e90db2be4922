namespace UWDataImport.UWData
{
    /// <summary>
    /// The case a name is put in. The value indexes the [case] rows of the grammars' tables
    /// (nominative, accusative, dative), so Root and With stand on the rows they read as.
    /// </summary>
    public enum UWGrammarCase
    {
        Nominative = 0,
        Accusative = 1,
        Dative = 2,
        // The bare name, as a label shows it.
        Root = Nominative,
        // The thing something is done with ("unlocked with the key"), a dative.
        With = Dative
    }
}
