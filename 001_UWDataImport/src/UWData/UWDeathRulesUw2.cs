using System.Collections.Generic;

namespace UWDataImport.UWData {
    /// <summary>
    /// What reaching 0 hit points actually does in UW2: up to the last
    /// Britannia level the end is final, deeper the gem brings the player
    /// back, and a castle person's kill on the jail level sends the player to
    /// jail instead.
    /// </summary>
    public static class UWDeathRulesUw2 {

        public const int LastBritanniaLevel = 8;
        public const int GemLevel = 5;
        public const int GemTileX = 28;
        public const int GemTileY = 40;
        public const int GemDistance = 8;
        public const int RegainString = 361;

        /// <summary>
        /// A ninth here, against an eighth in UW1: 900 experience loses 100.
        /// </summary>
        private const int ExperienceLossDivisor = 9;

        // ------- the jail -------

        public const int WakingStain = 223;

        public const int JailLevel = 1;
        public const int JailTileX = 42;
        public const int JailTileY = 38;
        public const int JailCellLastX = 43;
        public const int GuardRace = 28;
        public const int CalmAttitude = 2;
        public const int GoHomeGoal = 1;
        public const int JailedQuest = 112;
        public const int EscapedQuest = 124;

        public const int BritishWhoAmI = 142;
        public const int BritishTileX = 42;
        public const int BritishTileY = 34;
        /// <summary>Where British is sent home to.</summary>
        public const int BritishHomeX = 40;
        public const int BritishHomeY = 39;

        /// <summary>
        /// That is (39, 37), three tiles off British's own tile.
        /// </summary>
        public const int JailTriggerX = BritishTileX - 3;
        public const int JailTriggerY = BritishTileY + 3;

        /// <summary>
        /// A byte offset into the workspace, not into the record.
        /// </summary>
        public const int PlayerLastHitOffset = 18;

        /// <summary>
        /// Levels up to 8 end the game; level 9 and deeper bring the gem.
        /// </summary>
        public static OutcomeEnum Decide(int piLevel) {
            return piLevel <= LastBritanniaLevel ? OutcomeEnum.Final : OutcomeEnum.Gem;
        }

        /// <summary>
        /// The jail only follows a castle person's kill on the jail level, and
        /// only when that killer's attitude is not locked.
        /// </summary>
        public static OutcomeEnum Decide(int piLevel, UWNpc pOKiller) {
            // Tested before the level rule, because jail level 1 would otherwise count as final.
            return JailsKiller(piLevel, pOKiller) ? OutcomeEnum.Jail : Decide(piLevel);
        }

        public static bool JailsKiller(int piLevel, UWNpc pOKiller) {
            // The lock is read from a record built over the killer.
            return piLevel == JailLevel && pOKiller != null && UWSpecialDeathsUw2.IsCastlePerson(pOKiller.NPCwhoami)
                && !new UWCritterRecord(pOKiller).AttitudeLocked;
        }

        /// <summary>
        /// Seconds until the jail scene, from the game clock and a roll.
        /// </summary>
        public static int JailSeconds(int piGameClock, int piRoll) {
            // 15360 is 60 seconds in PassTime's units (seconds << 8), so this gives minutes mod
            // 20. The uint cast keeps a negative clock from giving negative minutes. With a
            // non-negative roll the result lies in 1111..2340; clock 0 and roll 0 give 2400 - 60 =
            // 2340.
            int iMinutes = (int) ((uint) piGameClock / 15360 % 20);
            return (40 - iMinutes) * 60 - (piRoll % 90 + 60);
        }

        /// <summary>
        /// Moves the game clock on by `piSeconds` and the day clock with it.
        /// </summary>
        public static void PassTime(UWPlayerFile pOFile, int piSeconds) {
            if (pOFile == null) {
                return;
            }
            // The clock counts seconds shifted left by 8. The day clock is rederived afterwards so
            // the two agree.
            UWBinary.Write32(pOFile.Record, 873,
                UWPlayerRecordUw2.GameClock(pOFile) + (piSeconds << 8));
            UWPlayerRecordUw2.SetDayClockFromClock(pOFile);
        }

        public static int PlayerLastHit(UWPlayerFile pOFile) {
            // A missing or short workspace reads as 0.
            return pOFile != null && pOFile.Workspace != null && pOFile.Workspace.Length > PlayerLastHitOffset
                ? pOFile.Workspace[PlayerLastHitOffset] : 0;
        }

        public static void SetPlayerLastHit(UWPlayerFile pOFile, int piWho) {
            if (pOFile != null && pOFile.Workspace != null && pOFile.Workspace.Length > PlayerLastHitOffset) {
                // Only the low byte is kept, and a missing or short workspace ignores the write.
                pOFile.Workspace[PlayerLastHitOffset] = (byte) piWho;
            }
        }

        /// <summary>
        /// Every castle guard is calmed and sent home, and the player is marked
        /// as jailed.
        /// </summary>
        public static void CalmTheGuards(UWLevel pOLevel, UWObjectClassProperties pOProperties, UWPlayerFile pOFile) {
            List<UWNpc> pOGuards = UWScheduleRulesUw2.Select(pOLevel, 7169, pOProperties);
            // Every guard's attitude is set before any guard's goal changes.
            foreach (UWNpc pONpc in pOGuards) {
                UWScheduleRulesUw2.GronkAttitude(pONpc, CalmAttitude);
            }
            foreach (UWNpc pONpc in pOGuards) {
                UWScheduleRulesUw2.GronkChangeGoal(pONpc, GoHomeGoal, 0);
            }
            // Set even when no guard was found.
            UWPlayerRecordUw2.SetQuest(pOFile, JailedQuest, 1);
        }

        public static UWNpc FindBritish(UWLevel pOLevel) {
            return UWTrapRules.FindActiveByWhoAmI(pOLevel, BritishWhoAmI);
        }

        /// <summary>Quality and owner rewritten together.</summary>
        public static void SendBritishHome(UWNpc pOBritish) {
            if (pOBritish == null) {
                return;
            }
            UWCritterRecord pORecord = new UWCritterRecord(pOBritish);
            // X and Y sit in the low 6 bits of Quality and Owner, and the upper bits are kept. 40
            // and 39 both fit below 64.
            pOBritish.Quality = (ushort) ((pOBritish.Quality & ~0x3f) | BritishHomeX);
            pOBritish.Owner = (ushort) ((pOBritish.Owner & ~0x3f) | BritishHomeY);
            // The record is built before the rewrites and only sets the goal.
            pORecord.Goal = GoHomeGoal;
        }

        /// <summary>
        /// While jailed, leaving the cell clears the jailed quest and sets the
        /// escaped one.
        /// </summary>
        public static bool CheckEscape(UWPlayerFile pOFile, int piDestLevel, int piX, int piY) {
            // Without the jailed quest, nothing counts as an escape.
            if (UWPlayerRecordUw2.GetQuest(pOFile, JailedQuest) == 0) {
                return false;
            }
            // A destination level of 0 is treated like the jail level. Only row 38, columns 42 and
            // 43, keeps the player inside.
            if (piDestLevel == 0 || piDestLevel == JailLevel) {
                if (piY == JailTileY && piX >= JailTileX && piX <= JailCellLastX) {
                    return false;
                }
            }
            UWPlayerRecordUw2.SetQuest(pOFile, JailedQuest, 0);
            UWPlayerRecordUw2.SetQuest(pOFile, EscapedQuest, 1);
            return true;
        }

        /// <summary>
        /// Stands every living pit fighter down.
        /// </summary>
        public static int PitFightersStandDown(UWLevel pOLevel, UWPlayerFile pOFile) {
            // Returns 0 when the player is not in the pits.
            if (pOLevel == null || pOFile == null || !UWPlayerRecordUw2.IsInPits(pOFile)) {
                return 0;
            }
            int iStoodDown = 0;
            // Five pit-fighter slots. Entry 0, out-of-range indices and entries that are not NPCs
            // are skipped.
            for (int i = 0; i < 5; i++) {
                int iWho = UWPlayerRecordUw2.PitFighter(pOFile, i);
                if (iWho <= 0 || iWho >= pOLevel.Masterlist.Count || !(pOLevel.Masterlist[iWho] is UWNpc pONpc)) {
                    continue;
                }
                UWCritterRecord pORecord = new UWCritterRecord(pONpc);
                pORecord.Attitude = 1;
                pORecord.Attacker = 0;
                pORecord.Goal = 1;
                ++iStoodDown;
            }
            return iStoodDown;
        }

        public static int ExperienceLoss(int piExperience) {
            return piExperience / ExperienceLossDivisor;
        }

        public enum OutcomeEnum {
            Gem,
            Final,
            Jail
        }
    }
}
