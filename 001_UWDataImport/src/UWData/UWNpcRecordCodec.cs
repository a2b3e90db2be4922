/*
 * Lays out a fixed 19-byte NPC record as byte offsets, masks and shifts, and moves selected fields
 * between that record and a UWNpc. Read copies the record out of a larger buffer, decodes hit
 * points, goal, attitude, home, heading, hunger, ally and whoami values, and keeps the raw copy on
 * the NPC. Write starts from that copy, replaces only the fields it handles by read-modify-write
 * on each byte or 16-bit word, and copies the record back. Calling Read first is what preserves
 * the bits Write does not set; without a stored copy, Write starts from zeros.
 */
using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The 19-byte per-NPC behavior record and the bit layout of its fields.
    /// </summary>
    public static class UWNpcRecordCodec
    {
        /// <summary>
        /// Read and Write each copy exactly this many bytes at piAt, so the buffer must hold at
        /// least piAt + 19 bytes.
        /// </summary>
        public const int ByteCount = 19;

        public const int HitPointsByte = 0;
        public const int FineHeadingByte = 1;
        public const int StateByte = 2;
        /// <summary>
        /// Offsets named Word start a 16-bit value that UWBinary.Read16 and Write16 handle together
        /// with the following byte.
        /// </summary>
        public const int GoalWord = 3;
        public const int AttitudeWord = 5;
        public const int DestinationWord = 7;
        public const int DamageByte = 9;
        public const int AttackerByte = 10;
        public const int SpeedByte = 11;
        public const int IntervalByte = 12;
        public const int AnimationByte = 13;
        public const int HomeWord = 14;
        public const int FacingByte = 16;
        public const int FlagsByte = 17;
        public const int WhoAmIByte = 18;

        public const int DueSlotMask = 0xF;
        public const int TileStateShift = 4;
        public const int TileStateMask = 7;
        public const int AttitudeLockedBit = 0x80;

        /// <summary>
        /// In the goal word the low 4 bits are the goal and bits 4 to 11 the GTarg value.
        /// </summary>
        public const int GoalMask = 0xF;
        public const int GTargShift = 4;
        public const int GTargMask = 0xFF;
        public const int FrameShift = 0xC;
        public const int FrameMask = 0xF;
        public const int BackupGoalMask = 0xF;
        public const int DestinationHeightShift = 4;
        public const int DestinationHeightMask = 0xF;

        /// <summary>
        /// Bits of the attitude word at offset 5. The attitude itself sits in the top two bits, 14
        /// and 15.
        /// </summary>
        public const int SpawnedBit = 0x100;
        public const int NoHealingBit = 0x200;
        public const int StrongBit = 0x400;
        public const int LootSpawnedBit = 0x1000;
        public const int TalkedToBit = 0x2000;
        public const int AttitudeShift = 0xE;
        public const int AttitudeMask = 3;

        public const int DestinationXMask = 0x3F;
        public const int DestinationYShift = 6;
        public const int DestinationYMask = 0x3F;

        public const int ChargeShift = 0xC;
        public const int ChargeMask = 0xF;

        public const int SpeedMask = 0x7F;
        public const int GravityBit = 0x80;

        public const int IntervalMask = 7;
        public const int PitchShift = 3;
        public const int PitchMask = 0x1F;

        public const int AnimationMask = 0x3F;
        public const int StandingBit = 64;
        public const int HasPathBit = 128;
        public const int PathSlotMask = 0xF;

        /// <summary>
        /// The home word at offset 14 holds Y in bits 4 to 9 and X in bits 10 to 15.
        /// </summary>
        public const int HomeYShift = 4;
        public const int HomeXShift = 10;
        public const int HomeMask = 0x3F;

        public const int FacingResidualMask = 0x1F;
        public const int NewDestinationBit = 32;
        public const int BlockedBit = 64;
        public const int StraightLineKnownBit = 128;
        public const int TargetConfirmedBit = 1;
        public const int HeardSomethingBit = 2;
        public const int SpellSlotShift = 2;
        public const int SpellSlotMask = 3;
        public const int MadeStandBit = 16;
        public const int RelentlessBit = 32;
        public const int AllyBit = 64;
        public const int HungryBit = 128;
        public const int HungerMask = 127;

        /// <summary>
        /// Decodes the record at piAt into the NPC and keeps a copy of its raw
        /// bytes.
        /// </summary>
        public static void Read(byte[] pyData, int piAt, UWNpc pONpc)
        {
            var lyRecord = new byte[ByteCount];
            // The NPC gets its own copy, so later changes to pyData do not reach RawNpcBytes.
            Array.Copy(pyData, piAt, lyRecord, 0, ByteCount);
            pONpc.NPCUsed = true;

            pONpc.NPC_HP = lyRecord[HitPointsByte];
            pONpc.HitPoints = lyRecord[HitPointsByte];
            pONpc.RawNpcBytes = lyRecord;

            int liGoalWord = UWBinary.Read16(lyRecord, GoalWord);
            // Goal and level are both taken with the 4-bit BackupGoalMask, and GTarg is the next 8
            // bits of the goal word.
            pONpc.NPCGoal = (byte)(liGoalWord & BackupGoalMask);
            pONpc.NPCGTarg = (byte)((liGoalWord >> GTargShift) & GTargMask);

            int liAttitudeWord = UWBinary.Read16(lyRecord, AttitudeWord);
            pONpc.NPCLevel = (byte)(liAttitudeWord & BackupGoalMask);
            pONpc.NPCLootSpawned = (liAttitudeWord & LootSpawnedBit) != 0;
            pONpc.NPCTalkedTo = (liAttitudeWord & TalkedToBit) != 0;
            // Example attitude word 0xC105: level 5, spawned set, loot, talked-to and no-healing
            // clear, attitude 3.
            pONpc.NPCAttitude = (byte)((liAttitudeWord >> AttitudeShift) & AttitudeMask);
            pONpc.NPCSpawned = (liAttitudeWord & SpawnedBit) != 0;
            pONpc.NPCNoHealing = (liAttitudeWord & NoHealingBit) != 0;
            // The attitude-locked flag comes from the state byte, not from the attitude word.
            pONpc.NPCAttitudeLocked = (lyRecord[StateByte] & AttitudeLockedBit) != 0;

            int liHomeWord = UWBinary.Read16(lyRecord, HomeWord);
            // Example home word 0x0C50: Y is (0x0C50 >> 4) & 0x3F = 5 and X is 0x0C50 >> 10 = 3.
            pONpc.NPCYHome = (byte)((liHomeWord >> HomeYShift) & HomeMask);
            pONpc.NPCXHome = (byte)((liHomeWord >> HomeXShift) & HomeMask);

            // The heading is only the low five bits of the facing byte.
            pONpc.NPCHeading = (byte)(lyRecord[FacingByte] & FacingResidualMask);

            pONpc.NPCHunger = (byte)(lyRecord[FlagsByte] & HungerMask);
            pONpc.NPCIsAlly = (lyRecord[FlagsByte] & AllyBit) != 0;
            pONpc.NPCwhoami = lyRecord[WhoAmIByte];
        }

        /// <summary>
        /// Refreshes the named game-state fields and keeps every other byte as
        /// loaded.
        /// </summary>
        public static void Write(byte[] pyData, int piAt, UWNpc pONpc)
        {
            // Cloning leaves RawNpcBytes itself unchanged. A missing or short copy gives an
            // all-zero record.
            byte[] lyRecord = pONpc.RawNpcBytes != null
                && pONpc.RawNpcBytes.Length >= ByteCount
                    ? (byte[])pONpc.RawNpcBytes.Clone()
                    : new byte[ByteCount];

            // Only HitPoints is written; NPC_HP is not consulted.
            lyRecord[HitPointsByte] = pONpc.HitPoints;

            int liGoalWord = UWBinary.Read16(lyRecord, GoalWord);
            // Clears bits 0 to 11 and ORs in the new goal and GTarg, so bits 12 to 15 keep their
            // loaded value.
            liGoalWord = (liGoalWord & ~(BackupGoalMask | (GTargMask << GTargShift)))
                | (pONpc.NPCGoal & BackupGoalMask)
                | ((pONpc.NPCGTarg & GTargMask) << GTargShift);
            UWBinary.Write16(lyRecord, GoalWord, liGoalWord);

            int liAttitudeWord = UWBinary.Read16(lyRecord, AttitudeWord);
            // Clears and re-sets level, spawned, loot-spawned, talked-to and attitude, while the
            // no-healing bit and the other bits stay as loaded. On a zeroed word, level 5 with
            // spawned set and attitude 3 gives 0xC105.
            liAttitudeWord = (liAttitudeWord & ~(BackupGoalMask | SpawnedBit | LootSpawnedBit
                    | TalkedToBit | (AttitudeMask << AttitudeShift)))
                | (pONpc.NPCLevel & BackupGoalMask)
                | (pONpc.NPCSpawned ? SpawnedBit : 0)
                | (pONpc.NPCLootSpawned ? LootSpawnedBit : 0)
                | (pONpc.NPCTalkedTo ? TalkedToBit : 0)
                | ((pONpc.NPCAttitude & AttitudeMask) << AttitudeShift);
            UWBinary.Write16(lyRecord, AttitudeWord, liAttitudeWord);

            int liHomeWord = UWBinary.Read16(lyRecord, HomeWord);
            // Replaces bits 4 to 15 with the home coordinates, and bits 0 to 3 keep their loaded
            // value.
            liHomeWord = (liHomeWord & ~((HomeMask << HomeYShift)
                    | (HomeMask << HomeXShift)))
                | ((pONpc.NPCYHome & HomeMask) << HomeYShift)
                | ((pONpc.NPCXHome & HomeMask) << HomeXShift);
            UWBinary.Write16(lyRecord, HomeWord, liHomeWord);

            // Only the low five bits change; the top three bits of the facing byte stay as loaded.
            lyRecord[FacingByte] = (byte)((lyRecord[FacingByte]
                    & ~FacingResidualMask)
                | (pONpc.NPCHeading & FacingResidualMask));

            // Only the ally bit is set or cleared; every other bit of the flags byte stays as
            // loaded.
            lyRecord[FlagsByte] = (byte)((lyRecord[FlagsByte] & ~AllyBit)
                | (pONpc.NPCIsAlly ? AllyBit : 0));
            lyRecord[WhoAmIByte] = pONpc.NPCwhoami;

            // Bytes not touched above, such as damage, speed and animation, go back exactly as
            // they were loaded.
            Array.Copy(lyRecord, 0, pyData, piAt, ByteCount);
        }
    }
}
