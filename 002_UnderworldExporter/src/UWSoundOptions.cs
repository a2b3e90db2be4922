using UnityEngine;


/// <summary>
/// The <b>Music</b> and <b>Sound</b> switches of the Options screen. They are durable settings,
/// so they live in UWUserSettings and every game reads them from the same place.
/// </summary>
public static class UWSoundOptions
{
    /// <summary>
    /// Each press of a volume arrow moves this far along the 0-to-1 range: twenty steps to full
    /// volume.
    /// </summary>
    public const float VolumeStep = 0.05f;


    /// <summary>True when the background music is played at all.</summary>
    public static bool MusicEnabled
    {
        get { return UWUserSettings.MusicEnabled; }
        set
        {
            UWUserSettings.MusicEnabled = value;
            // Each change is written out at once, so every game sees it without an explicit save.
            UWUserSettings.Save();

            // Switching it off cuts the current track at once rather than waiting for the end.
            if (!value)
                UWAudioService.StopMusic();
        }
    }


    /// <summary>True when the sound effects are played at all.</summary>
    public static bool SoundEnabled
    {
        get { return UWUserSettings.SoundEnabled; }
        set
        {
            UWUserSettings.SoundEnabled = value;
            UWUserSettings.Save();
        }
    }


    /// <summary>
    /// How loud the music is, 0 being silence and 1 full volume. Like the two switches it is
    /// durable, so it reaches Underworld One and Two alike through UWUserSettings.
    /// </summary>
    public static float MusicVolume
    {
        get { return UWUserSettings.MusicVolume; }
        set
        {
            float lfVolume = Mathf.Clamp01(value);
            // Clamping before the comparison means a press past either end, such as 1.05 after
            // twenty steps up, lands on the stored 1 and returns without another save.
            if (lfVolume == UWUserSettings.MusicVolume)
                return;

            UWUserSettings.MusicVolume = lfVolume;
            UWUserSettings.Save();
        }
    }


    /// <summary>
    /// How loud the sound effects are, 0 to 1 like the music.
    /// </summary>
    public static float SoundVolume
    {
        get { return UWUserSettings.SoundVolume; }
        set
        {
            float lfVolume = Mathf.Clamp01(value);
            // Same clamp-then-compare as the music volume: an unchanged value is never saved
            // again.
            if (lfVolume == UWUserSettings.SoundVolume)
                return;

            UWUserSettings.SoundVolume = lfVolume;
            UWUserSettings.Save();
        }
    }


    /// <summary>
    /// Restores the two switches from a loaded character and saves them; switching the music off
    /// stops the current track.
    /// </summary>
    public static void ApplyFromSave(bool pbMusic, bool pbSound)
    {
        // Both switches are written before a single save; switching music on here does not start a
        // track either.
        UWUserSettings.MusicEnabled = pbMusic;
        UWUserSettings.SoundEnabled = pbSound;
        UWUserSettings.Save();

        if (!pbMusic)
            UWAudioService.StopMusic();
    }
}
