namespace UWDataImport.UWData
{
    /// <summary>
    /// Picks which theme plays when, for one game.
    /// </summary>
    public interface IUWMusicDirector
    {
        /// <summary>The theme last started; 0 when none.</summary>
        int CurrentTheme { get; }

        /// <summary>The theme asked for and not yet started; 0 when none.</summary>
        int NewTheme { get; }

        /// <summary>A fight goes on now: the combat themes carry on while it is marked.</summary>
        void MarkCombat();

        /// <summary>Stops the music and forgets every theme and mark, as for a new game.</summary>
        void Reset();

        /// <summary>Once a frame: starts an asked theme, or the one that follows a played-out theme.</summary>
        void Tick();
    }
}
