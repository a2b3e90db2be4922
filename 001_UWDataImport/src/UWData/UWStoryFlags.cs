namespace UWDataImport.UWData
{
    /// <summary>
    /// The steps of the story a playthrough has taken that no quest variable holds: the orb
    /// broken, the mana it held back, the level the moonstone lies on. The session keeps them
    /// (UWGameSession.Story); UWGameFlags reads the running session's.
    /// </summary>
    public sealed class UWStoryFlags
    {
        public bool OrbDestroyed;
        /// <summary>The mana maximum set aside while the player is in the orb's lair.</summary>
        public int OrbManaBackup;
        /// <summary>The level the moonstone lies on, counted from 1; 0 while it is carried or gone.</summary>
        public int MoonstoneLevel;
        /// <summary>The level the silver tree grows on, counted from 1; 0 while none is planted.</summary>
        public int SilverTreeLevel;

        /// <summary>
        /// The flags as a loaded save implies them: a moonstone in the player's pack lies nowhere,
        /// otherwise it lies where a new game puts it. A null player is a new game.
        /// </summary>
        public void SeedFrom(UWPlayerData pOPlayer)
        {
            OrbDestroyed = false;
            OrbManaBackup = 0;
            SilverTreeLevel = 0;
            MoonstoneLevel = UWGameSession.Current != null && UWGameSession.Current.Rules != null
                ? UWGameSession.Current.Rules.Levels.NewMoonstone + 1
                : UWLevelIds.NewMoonstone + 1;
            if (pOPlayer == null || !pOPlayer.IsLoaded || pOPlayer.InventoryRecords == null)
            {
                return;
            }

            foreach (UWObject lOItem in pOPlayer.InventoryRecords)
            {
                if (lOItem != null && lOItem.ID == UWObjectIds.Moonstone)
                {
                    MoonstoneLevel = 0;
                    return;
                }
            }
        }
    }

    /// <summary>The running session's story flags (UWStoryFlags), under the names the rules read them by.</summary>
    public static class UWGameFlags
    {
        public static bool OrbDestroyed
        {
            get { return UWGameSession.Current.Story.OrbDestroyed; }
            set { UWGameSession.Current.Story.OrbDestroyed = value; }
        }

        public static int OrbManaBackup
        {
            get { return UWGameSession.Current.Story.OrbManaBackup; }
            set { UWGameSession.Current.Story.OrbManaBackup = value; }
        }

        public static int MoonstoneLevel
        {
            get { return UWGameSession.Current.Story.MoonstoneLevel; }
            set { UWGameSession.Current.Story.MoonstoneLevel = value; }
        }

        /// <summary>Where the player comes back to life (UWDeathRules.Decide).</summary>
        public static int SilverTreeLevel
        {
            get { return UWGameSession.Current.Story.SilverTreeLevel; }
            set { UWGameSession.Current.Story.SilverTreeLevel = value; }
        }
    }
}
