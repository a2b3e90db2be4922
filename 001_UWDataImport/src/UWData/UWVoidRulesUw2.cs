/*
 * Reads and writes the void sleep and dream state kept in a UWPlayerFile's raw record, and decides
 * the void's timed outcomes. A three-bit sleep counter sits in the word at offset 98 and an
 * in-void flag in byte 99. The return position is kept at offsets 763, 765 and 767. GoVoid sets
 * all of these and picks an arrival tile. TickSleep counts the sleep down, Wake clears it, and
 * KillornCountdown counts a quest value down toward a crash.
 */
namespace UWDataImport.UWData {
    public static class UWVoidRulesUw2 {
        public enum CountdownEnum {
            None,
            Shake,
            Crash
        }

        public const int VoidLevel = 69;

        public const int VoidWorld = 8;

        public const int DreamPlantId = 276;

        public const int VoidDreamtQuest = 48;

        public const int VividDreamString = 24;

        public const int AwakenString = 25;

        public const int SleepWordOffset = 98;

        public const int SleepBitsShift = 6;

        public const int SleepBitsMask = 7;

        public const int DreamXOffset = 763;

        public const int DreamYOffset = 765;

        public const int DreamPosOffset = 767;

        public const int CountdownQuest = 134;

        public const int CountdownShake = 88;

        public const int CrashDamage = 255;

        public static readonly int[][] VoidTiles = new int[4][]
        {
            new int[2] { 32, 28 },
            new int[2] { 25, 13 },
            new int[2] { 38, 32 },
            new int[2] { 14, 40 }
        };

        public static int SleepBits(UWPlayerFile pOFile) {
            if (pOFile == null) {
                return 0;
            }

            // Bits 6..8 of the word, giving 0..7; a null file reads as 0.
            return (UWBinary.ReadU16(pOFile.Record, SleepWordOffset) >> SleepBitsShift) & SleepBitsMask;
        }

        public static void SetSleepBits(UWPlayerFile pOFile, int piValue) {
            // -449 equals ~(7 << 6), so only those three bits are cleared before the new value is
            // OR-ed in.
            int iWord = UWBinary.ReadU16(pOFile.Record, SleepWordOffset) & -449;
            UWBinary.Write16(pOFile.Record, SleepWordOffset, iWord | ((piValue & SleepBitsMask) << SleepBitsShift));
        }

        public static void SetInVoid(UWPlayerFile pOFile, bool pbIn) {
            if (pbIn) {
                // Bit value 2 of byte 99 is the in-void flag; 253 clears only that bit.
                pOFile.Record[99] |= 2;
            } else {
                pOFile.Record[99] &= 253;
            }
        }

        public static bool IsAsleepInVoid(UWPlayerFile pOFile) {
            return SleepBits(pOFile) != 0 && UWPlayerRecordUw2.IsInVoid(pOFile);
        }

        public static int DreamX(UWPlayerFile pOFile) {
            // The cast to short makes the stored positions read back as signed values.
            return (short)UWBinary.ReadU16(pOFile.Record, 763);
        }

        public static int DreamY(UWPlayerFile pOFile) {
            return (short)UWBinary.ReadU16(pOFile.Record, 765);
        }

        public static int DreamLevel(UWPlayerFile pOFile) {
            // Offset 767 packs the level in the high byte and the heading in the low byte,
            // matching the write in GoVoid.
            return (UWBinary.ReadU16(pOFile.Record, 767) >> 8) & 0xFF;
        }

        public static int DreamHeadingByte(UWPlayerFile pOFile) {
            return UWBinary.ReadU16(pOFile.Record, 767) & 0xFF;
        }

        public static bool EatDreamPlant(UWPlayerFile pOFile, int piRoll) {
            if (pOFile == null || UWPlayerRecordUw2.IsInVoid(pOFile)) {
                return false;
            }

            // For a non-negative roll this stores 2..5.
            SetSleepBits(pOFile, piRoll % 4 + 2);
            return true;
        }

        public static bool DreamIsVoid(UWPlayerFile pOFile) {
            return SleepBits(pOFile) != 0;
        }

        public static void GoVoid(UWPlayerFile pOFile, int piLevel, int piTileX, int piTileY, int piHeadingByte, int piRoll1, int piRoll2, int piRoll3, int piRoll4, out int piX, out int piY) {
            UWPlayerRecordUw2.SetQuest(pOFile, 48, 1);
            SetSleepBits(pOFile, piRoll1 % 4 + 2);
            SetInVoid(pOFile, pbIn: true);
            UWBinary.Write16(pOFile.Record, 763, piTileX & 0xFFFF);
            UWBinary.Write16(pOFile.Record, 765, piTileY & 0xFFFF);
            UWBinary.Write16(pOFile.Record, 767, ((piLevel & 0xFF) << 8) | (piHeadingByte & 0xFF));
            // Slots 4..7 fold into slot 0, so an evenly spread roll lands on the first tile five
            // times in eight; for example, a roll of 6 gives exactly (32, 28).
            int iSlot = piRoll2 & 7;
            if (iSlot >= 4) {
                iSlot = 0;
            }

            piX = VoidTiles[iSlot][0];
            piY = VoidTiles[iSlot][1];
            // Only slots 1..3 get a one-tile nudge from the low bits of the third and fourth
            // rolls.
            if (iSlot != 0) {
                piX += piRoll3 & 1;
                piY += piRoll4 & 1;
            }
        }

        public static bool TickSleep(UWPlayerFile pOFile) {
            int iBits = SleepBits(pOFile);
            if (iBits == 0) {
                return false;
            }

            SetSleepBits(pOFile, iBits - 1);
            // True only on the step that takes the counter to zero while in the void.
            return iBits - 1 == 0 && UWPlayerRecordUw2.IsInVoid(pOFile);
        }

        public static bool SleepWakes(UWPlayerFile pOFile, int piLevel) {
            // (piLevel - 1) / 8 == 8 holds for levels 65..72, which includes VoidLevel 69.
            return (piLevel - 1) / 8 == 8 && UWPlayerRecordUw2.IsInVoid(pOFile);
        }

        public static void Wake(UWPlayerFile pOFile) {
            SetInVoid(pOFile, pbIn: false);
            SetSleepBits(pOFile, 0);
        }

        public static bool TeleportRefused(UWPlayerFile pOFile, int piDestLevel) {
            // Level 0 and levels 65..72 are still allowed while asleep in the void.
            return IsAsleepInVoid(pOFile) && piDestLevel != 0 && (piDestLevel - 1) / 8 != 8;
        }

        public static CountdownEnum KillornCountdown(UWPlayerFile pOFile, bool pbTimeStopped) {
            if (pOFile == null || UWPlayerRecordUw2.GetQuest(pOFile, 50) == 0 || UWPlayerRecordUw2.GetQuest(pOFile, 54) != 0) {
                return CountdownEnum.None;
            }

            // Stopped time shakes without touching the counter.
            if (pbTimeStopped) {
                return CountdownEnum.Shake;
            }

            int quest = UWPlayerRecordUw2.GetQuest(pOFile, 134);
            // Each call shakes while the old value is nonzero; when the old value is already 0 the
            // call crashes and the stored value wraps to 255.
            UWPlayerRecordUw2.SetQuest(pOFile, 134, (quest - 1) & 0xFF);
            if (quest != 0) {
                return CountdownEnum.Shake;
            }

            UWLevelHacksUw2.KeepCrashed(pOFile);
            return CountdownEnum.Crash;
        }

        public static bool KeepCrashesInSleep(UWPlayerFile pOFile) {
            return pOFile != null && UWPlayerRecordUw2.GetQuest(pOFile, 50) != 0 && UWPlayerRecordUw2.GetQuest(pOFile, 54) == 0;
        }
    }
}
