namespace UWDataImport.UWData
{
    /// <summary>
    /// The play situation as the music sees it, gathered by the host once a tick.
    /// </summary>
    public sealed class UWMusicFrame
    {
        /// <summary>The game time in seconds.</summary>
        public float Now;
        public bool MusicEnabled;
        public bool HasLoader;
        public bool HasWorld;
        public bool WeaponDrawn;
        public bool MenuOpen;
        public bool ConversationOpen;
        public bool MapOpen;
        public bool OutsideWorld;
        public bool CutscenePlaying;
        public bool GameScreenUp;

        /// <summary>The level from 1 (the second game's), or 1.</summary>
        public int Level;
    }
}
