namespace UWDataImport.UWData
{
    /// <summary>
    /// What the rules show and play while they act on the world: lines, sounds, effects, the
    /// screen's shake, flash and night black, cutscenes and music. UWPresentation is the running
    /// game's; UWSilentPresentation keeps the lines back.
    /// </summary>
    public interface IUWPresentation : IUWMessageSink
    {
        /// <summary>False where lines are dropped, so a caller can spare itself making them.</summary>
        bool ShowsMessages { get; }
        void PlaySoundAtPlayer(int piEffect, int piVolume = 0);
        /// <summary>The trap and switch rules give the volume as a float; it plays as the whole number.</summary>
        void PlaySoundAtPlayer(int piEffect, float pfVolume) { PlaySoundAtPlayer(piEffect, (int)pfVolume); }
        /// <summary>Shows effect object piEffectObjectId at a spot for pfSeconds, from frame piStartFrame.</summary>
        void ShowEffect(int piEffectObjectId, UWSpot pOAt, float pfSeconds, int piStartFrame = 0);
        void ShakeScreen(int piDuration);
        /// <summary>Fills the view with palette colour piPaletteColour for pfSeconds.</summary>
        void FlashWindow(int piPaletteColour, float pfSeconds);
        void ShowNightBlack(float pfSeconds);
        /// <summary>False when the cutscene could not be played.</summary>
        bool PlayCutscene(int piCutscene);
        void ChangeMusicTheme(int piTheme);
    }
}
