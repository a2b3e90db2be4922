namespace UWDataImport.UWData
{
    /// <summary>
    /// The cutscene-subtitles setting, in the order of its saved choices: auto (with speech
    /// when the language pack has it), off, on.
    /// </summary>
    public enum UWCutsceneSubtitlesEnum
    {
        Auto = 0,
        Off = 1,
        On = 2
    }
}
