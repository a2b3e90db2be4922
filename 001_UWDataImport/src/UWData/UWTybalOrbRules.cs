namespace UWDataImport.UWData
{
    /// <summary>
    ///   Tybal and the orb.  The rules read the lair level from UWRules rather than carrying the literal.
    /// </summary>
    public static class UWTybalOrbRules
    {
        /// <summary>
        ///   UW1's lair-master id.  Prefer UWRules.Current.Npcs.TybalWhoAmI.
        /// </summary>
        public const int TybalWhoAmI = 231;

        /// <summary>
        ///   UW1's lair level.  Prefer UWRules.Current.Levels.Lair.
        /// </summary>
        public const int LairLevelIndex = 6;

        /// <summary>
        ///   Whether the mana is set aside only while the orb stands.
        /// </summary>
        public const bool ManaAsideOnlyWhileOrbStands = true;

        /// <summary>
        ///   Tybal's wounded form: half the hit points, plus one.
        /// </summary>
        public static int WeakenedHitPoints(int piHitPoints)
        {
            // Integer halving: 9 gives 5, 10 gives 6, and 0 gives 1.
            return piHitPoints / 2 + 1;
        }

        /// <summary>
        ///   Whether this level keeps the whole mana pool aside: the lair level, or, in the deviation,
        ///   only while the orb still stands there.
        /// </summary>
        public static bool KeepsMaxManaAside(int piLevelIndex)
        {
            // With the deviation off, the lair keeps the pool aside even after the orb is gone.
            if (!UWRules.Current.Deviations.OrbManaAsideOnlyWhileOrbStands)
            {
                return piLevelIndex == UWRules.Current.Levels.Lair;
            }

            return OrbStands(piLevelIndex);
        }

        /// <summary>
        ///   Whether this is the lair and the orb is still there.
        /// </summary>
        public static bool OrbStands(int piLevelIndex)
        {
            return piLevelIndex == UWRules.Current.Levels.Lair && !UWGameFlags.OrbDestroyed;
        }

        /// <summary>
        ///   Entering the lair stores the mana maximum and empties the pool; leaving it gives the maximum
        ///   back with a quarter of it filled.
        /// </summary>
        public static void OnLevelChange(UWPlayerVitals pOVitals, int piFromIndex, int piToIndex)
        {
            // Once the orb is destroyed no swap runs in either direction, and moving within one
            // level changes nothing. Because the two indices differ, at most one branch below
            // runs.
            if (pOVitals == null || UWGameFlags.OrbDestroyed || piFromIndex == piToIndex)
            {
                return;
            }

            int iLair = UWRules.Current.Levels.Lair;
            if (piFromIndex == iLair)
            {
                // On leaving the lair, a stored maximum of 30 comes back as a maximum of 30 with 7
                // filled.
                pOVitals.SetMana(UWGameFlags.OrbManaBackup, ManaOnLeavingLair(UWGameFlags.OrbManaBackup));
            }

            if (piToIndex == iLair)
            {
                // The maximum is read before SetMana(0, 0) replaces it, or there would be nothing
                // to store.
                UWGameFlags.OrbManaBackup = pOVitals.MaxMana;
                pOVitals.SetMana(0, 0);
            }
        }

        /// <summary>
        ///   A quarter of the maximum, truncated.
        /// </summary>
        public static int ManaOnLeavingLair(int piMaximum)
        {
            // A shift by two: 30 gives 7, and 3 gives 0.
            return piMaximum >> 2;
        }

        /// <summary>
        ///   Marks the orb destroyed and restores the stored mana in full.
        /// </summary>
        public static void OnOrbDestroyed(UWPlayerVitals pOVitals)
        {
            // A second call changes nothing, so the stored mana is restored in full only once.
            if (UWGameFlags.OrbDestroyed)
            {
                return;
            }

            UWGameFlags.OrbDestroyed = true;
            // The flag is set even without vitals, and this call then restores no mana.
            if (pOVitals != null)
            {
                pOVitals.SetMana(UWGameFlags.OrbManaBackup, UWGameFlags.OrbManaBackup);
            }
        }
    }
}
