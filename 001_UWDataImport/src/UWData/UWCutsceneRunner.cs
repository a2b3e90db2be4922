namespace UWDataImport.UWData
{
    /// <summary>Where a cutscene's words are: block 3072 plus its number, in the game's strings and in text packs.</summary>
    public static class UWCutsceneRunner
    {
        public const int SpeechBlockBase = 3072;

        public static int GetSpeechBlock(int piCutscene)
        {
            return SpeechBlockBase + piCutscene;
        }
    }
}
