using UWDataImport.Presentation;


namespace UWDataImport.UWData
{
    /// <summary>The settings helpers for cutscene subtitles.</summary>
    public static class UWCutsceneSubtitles
    {
        /// <summary>
        /// Whether a cutscene plays with its speech: always when the setting is on, never when it is
        /// off or there is no text pack, and otherwise when the text pack holds the cutscene's speech block.
        /// </summary>
        public static bool WithSpeech( UWCutsceneSubtitlesEnum peSetting, int piCutscene, UWGameTextPack pOPack )
        {
            if (peSetting == UWCutsceneSubtitlesEnum.On) return true;
            if (peSetting == UWCutsceneSubtitlesEnum.Off || pOPack == null) return false;

            // Reached only when the setting is neither On nor Off. Speech plays when any pack row
            // carries this cutscene's speech block.
            int lnPack = UWCutsceneRunner.GetSpeechBlock( piCutscene );
            foreach (UWGameTextPack.Row lxRow in pOPack.Rows) {
                if (lxRow.Block == lnPack) return true;
            }
            return false;
        }
    }
}
