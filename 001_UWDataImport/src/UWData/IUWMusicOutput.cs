namespace UWDataImport.UWData
{
    /// <summary>
    /// Where a music director's themes are played: the mixer behind the audio service.
    /// </summary>
    public interface IUWMusicOutput
    {
        /// <summary>Whether a theme can be played at all (a mixer and the game's data are there).</summary>
        bool IsReady { get; }

        /// <summary>Whether the last theme is still playing; false once it has played out.</summary>
        bool IsPlaying { get; }

        /// <summary>Plays the theme once, from its start, in place of whatever plays.</summary>
        void Play(int piTheme);

        void Stop();
    }
}
