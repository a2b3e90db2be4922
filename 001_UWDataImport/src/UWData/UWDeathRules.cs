namespace UWDataImport.UWData {
    /// <summary>
    /// What reaching 0 hit points actually does in UW1: a talisman spares the
    /// character; otherwise a resurrection point on a reachable level brings
    /// the character back; only with neither is the end final.
    /// </summary>
    public static class UWDeathRules {

        public const int SparedVitality = 4;
        /// <summary>The experience lost is an eighth.</summary>
        public const int ExperienceLossShift = 3;
        /// <summary>At or below this a maximum is restored in full.</summary>
        public const int FullRestoreLimit = 8;

        /// <summary>
        /// A talisman spares before the tree is looked at. The tree level is 1-based up to
        /// piLevelCount, and dying in the void level never resurrects.
        /// </summary>
        public static Outcome Decide(int piTalismans, int piTreeLevel, int piLevelIndex, int piLevelCount) {
            if (piTalismans > 0) {
                return Outcome.Spared;
            }
            bool bHasTree = piTreeLevel > 0 && piTreeLevel <= piLevelCount
                && piLevelIndex != UWRules.Current.Levels.Void;
            return bHasTree ? Outcome.Resurrect : Outcome.Final;
        }

        public static int ExperienceLoss(int piExperience) {
            // 1000 experience loses 125.
            return piExperience >> ExperienceLossShift;
        }

        /// <summary>The maximum less 2 and a small random amount.</summary>
        public static int ResurrectionHitPoints(int piMaxHitPoints) {
            // At 8 or below nothing is taken off.
            if (piMaxHitPoints <= FullRestoreLimit) {
                return piMaxHitPoints;
            }
            return piMaxHitPoints - 2 - UWRandom.Next(3);
        }

        /// <summary>`max - 2 - max/8`.</summary>
        public static int ResurrectionMana(int piMaxMana) {
            if (piMaxMana <= FullRestoreLimit) {
                return piMaxMana;
            }
            // 40 gives 40 - (2 + 5) = 33, while 9 gives 6 and 8 keeps 8.
            return piMaxMana - (2 + piMaxMana / FullRestoreLimit);
        }

        public enum Outcome {
            Spared,
            Resurrect,
            Final
        }
    }
}
