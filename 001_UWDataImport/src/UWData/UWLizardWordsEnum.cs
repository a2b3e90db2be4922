namespace UWDataImport.UWData
{
    /// <summary>
    /// The lizard-words setting, in the order of its saved choices: off, the words learned
    /// (Standard), all words.
    /// </summary>
    public enum UWLizardWordsEnum
    {
        Off = 0,
        Standard = 1,
        All = 2
    }
}
