/*
 * Decides which dream plays on waking and hands out a cutscene armed in a quest slot. Dreams
 * already shown are bits of record byte 247: PickDream skips set bits, and MarkDreamShown flips
 * one.
 */
using System;

namespace UWDataImport.UWData {
    public static class UWStoryRulesUw2 {
        // ---- Castle dreams ------------------------------------------------
        public const int DreamFlagsOffset = 247;

        /// <summary>Per dream: the clock needed to trigger it naturally.</summary>
        public static readonly int[] CastleDreamClocks = { 4, 6, 10, 14 };

        public const int CastleClock = 1;
        public const int FirstRandomDream = 4;
        public const int RandomDreams = 3;
        public const int FirstDreamCutscene = 24;

        // ---- Nightmare sounds ---------------------------------------------
        public const int UneasyString = 19;

        // ---- End game -----------------------------------------------------
        public const int PendingCutsceneQuest = 143;
        public const int EndingCutscene = 2;
        public const int CreditsCutscene = 10;

        /// <summary>Decide which dream, if any, to play on waking.</summary>
        public static int PickDream(UWPlayerFile pOFile, int piSleepFactor, Func<int, int> pFRoll) {
            int lnStoryFlags = pOFile.Record[DreamFlagsOffset];
            int lnClock = UWPlayerRecordUw2.XClock(pOFile, CastleClock);
            int lnTimedDream = -1;
            // The last dream whose clock is reached and whose bit is clear wins: clock 10 with
            // flags 1 passes dreams 1 and 2 and picks 2.
            for (int lnDream = 0; lnDream < CastleDreamClocks.Length; lnDream++) {
                if (lnClock >= CastleDreamClocks[lnDream]
                        && (lnStoryFlags & (1 << lnDream)) == 0) {
                    lnTimedDream = lnDream;
                }
            }
            // A random dream is tried only when no timed dream is due. A first roll over 4 plus
            // four per sleep factor must come up 0, then a second roll picks a dream from 4 on. A
            // pick already shown yields -1 rather than a reroll.
            if (lnTimedDream < 0 && pFRoll(FirstRandomDream + (piSleepFactor << 2)) == 0) {
                lnTimedDream = FirstRandomDream + pFRoll(RandomDreams);
                if (((1 << lnTimedDream) & lnStoryFlags) != 0) {
                    lnTimedDream = -1;
                }
            }
            return lnTimedDream;
        }

        public static void MarkDreamShown(UWPlayerFile pOFile, int piDream) {
            // XOR flips the bit, so calling this for a dream already marked clears its mark.
            pOFile.Record[DreamFlagsOffset] = (byte)(
                pOFile.Record[DreamFlagsOffset] ^ (1 << piDream));
        }

        /// <summary>The cutscene armed for after the credits, or -1.</summary>
        public static int TakePendingCutscene(UWPlayerFile pOFile) {
            int lnCutscene = UWPlayerRecordUw2.GetQuest(pOFile, PendingCutsceneQuest);
            // The quest holds the cutscene number plus one, so 0 means none is armed. The slot is
            // cleared on reading, so a stored 3 returns 2 just once.
            if (lnCutscene <= 0) {
                return -1;
            }
            UWPlayerRecordUw2.SetQuest(pOFile, PendingCutsceneQuest, 0);
            return lnCutscene - 1;
        }
    }
}
