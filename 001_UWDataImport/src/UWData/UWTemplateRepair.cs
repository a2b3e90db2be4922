/*
 * Patches a saved lev.ark against the game's pristine one, level block by level block, where the
 * block is present and fully in range in both. It looks for creature list entries whose masked ID
 * equals CreatureClass and whose quality points at a record slot that is neither on any tile chain
 * nor active, and whose saved animation is the dying one. If the pristine record at that slot has
 * the same object ID, 19 body bytes are copied over the save in place. The returned strings name
 * each repaired level and slot; an empty list means nothing changed, including on null input.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Restores what the original never re-reads once a level has been played.
    /// </summary>
    public static class UWTemplateRepair
    {
        /// <summary>
        /// As the death spawn of res_psych.
        /// </summary>
        private const int DyingAnimation = 12;
        private const int AnimationMask = 63;
        private const int CreatureBytesStart = 8;
        private const int CreatureAnimationOffset = 13;
        private const int CreatureBodyBytes = 19;

        private const int BlockSize = 31752;
        private const int TileCount = 4096;
        private const int SlotCount = 1024;
        private const int CreatureSlotStart = 256;
        private const int FirstSlot = 2;
        private const int SpotSlots = 256;
        private const int CreatureRecordStart = 16384;
        private const int CreatureRecordBytes = 27;
        private const int CreatureListStart = 23296;
        private const int CreatureEntryBytes = 8;
        private const int IdMask = 511;
        private const int CreatureClass = 391;
        private const int ObjectHeadSet = 32768;
        private const int ObjectsPerSpotShift = 6;
        private const int NextOffset = 4;
        private const int NextShift = 6;
        private const int NextBits = 22;
        private const int WordBytes = 4;

        /// <summary>
        /// Copy the body template bytes a set-but-dead creature still lost, in place.
        /// </summary>
        public static List<string> Repair(byte[] pySave, byte[] pyData, UWLevArkFile pOFile)
        {
            List<string> lORepaired = new List<string>();
            if (pySave == null || pyData == null || pOFile == null)
            {
                return lORepaired;
            }
            List<uint> lOSaveOffsets = UWLevArkCodec.ReadBlockOffsets(pySave);
            List<uint> lODataOffsets = UWLevArkCodec.ReadBlockOffsets(pyData);
            for (int lnFileIndex = 0; lnFileIndex < pOFile.LevelCount; lnFileIndex++)
            {
                int lnBlock = pOFile.MapBlock(lnFileIndex);
                if (lnBlock >= lOSaveOffsets.Count || lnBlock >= lODataOffsets.Count)
                {
                    continue;
                }
                int lnSave = (int)lOSaveOffsets[lnBlock];
                int lnData = (int)lODataOffsets[lnBlock];
                // Offsets of 0, or blocks that would run past either array, are skipped, so every
                // offset used below lies within BlockSize of the block start.
                if (lnSave <= 0 || lnData <= 0 || lnSave + BlockSize > pySave.Length
                    || lnData + BlockSize > pyData.Length)
                {
                    continue;
                }
                // Levels are reported 1-based from the file index, not from the mapped block
                // number.
                fRepairLevel(pySave, lnSave, pyData, lnData, lnFileIndex + 1, lORepaired);
            }
            return lORepaired;
        }

        private static void fRepairLevel(byte[] pySave, int piSave, byte[] pyData, int piData,
            int piLevel, List<string> pORepaired)
        {
            // Slots reachable from any tile's object chain: a creature list entry must itself be
            // listed, while the record slot it points to must not be.
            HashSet<int> lOListed = fListed(pySave, piSave);
            for (int lnCreature = CreatureSlotStart;
                lnCreature < SlotCount; lnCreature++)
            {
                int lnEntry = piSave + CreatureListStart
                    + (lnCreature - CreatureSlotStart) * CreatureEntryBytes;
                int lnHead = UWBinary.ReadU16(pySave, lnEntry);
                int lnQuality = UWBinary.ReadU16(pySave, lnEntry + 6);
                // Entries 256 to 1023 sit 8 bytes apart from CreatureListStart; an entry qualifies
                // only if its low 9 bits equal CreatureClass, bit 15 is clear and it is on a tile
                // chain.
                if ((lnHead & IdMask) != CreatureClass
                    || (lnHead & ObjectHeadSet) != 0 || !lOListed.Contains(lnCreature))
                {
                    continue;
                }
                // The quality word's upper 10 bits name a record slot: quality 320 gives slot 5.
                // Slots outside 2 to 255, slots on a tile chain and active mobiles are left alone.
                int lnSlot = lnQuality >> ObjectsPerSpotShift;
                if (lnSlot < FirstSlot || lnSlot >= SpotSlots
                    || lOListed.Contains(lnSlot) || fIsActive(pySave, piSave, lnSlot))
                {
                    continue;
                }
                int lnSaveRecord = piSave + CreatureRecordStart
                    + lnSlot * CreatureRecordBytes;
                int lnDataRecord = piData + CreatureRecordStart
                    + lnSlot * CreatureRecordBytes;
                // For slot 5 the record starts at 16384 + 5 * 27 = 16519 within the block, and the
                // animation byte checked is at 16519 + 8 + 13 = 16540.
                if ((pySave[lnSaveRecord + CreatureBytesStart + CreatureAnimationOffset]
                    & AnimationMask) != DyingAnimation)
                {
                    continue;
                }
                int lnObjectId = UWBinary.ReadU16(pySave, lnSaveRecord) & IdMask;
                // The pristine record must hold the same 9-bit object ID, so bytes are never
                // copied across different objects.
                if ((UWBinary.ReadU16(pyData, lnDataRecord) & IdMask) != lnObjectId)
                {
                    continue;
                }
                // Overwrites bytes 8 to 26 of the saved record, everything after its first 8
                // bytes.
                Array.Copy(pyData, lnDataRecord + CreatureBytesStart,
                    pySave, lnSaveRecord + CreatureBytesStart, CreatureBodyBytes);
                pORepaired.Add(string.Format("level {0} slot {1} (id 0x{2:X})",
                    piLevel, lnSlot, lnObjectId));
            }
        }

        private static HashSet<int> fListed(byte[] pyArk, int piBlock)
        {
            HashSet<int> lOListed = new HashSet<int>();
            for (int lnMobile = 0; lnMobile < TileCount; lnMobile++)
            {
                // The first 4096 dwords of the block are tile words; bits 22 to 31 give the first
                // slot of that tile's chain.
                int lnSlot = (int)(UWBinary.Read32(pyArk,
                    piBlock + lnMobile * WordBytes) >> NextBits);
                // The walk stops at slot 0, at an out-of-range slot, at a slot already seen, or
                // after 1024 steps, so a looping chain cannot run forever.
                for (int lnGuard = 0; lnSlot > 0 && lnSlot < SlotCount && lnGuard < SlotCount; lnGuard++)
                {
                    if (!lOListed.Add(lnSlot))
                    {
                        break;
                    }
                    // Slots below 256 use the 27-byte records and higher ones the 8-byte list
                    // entries; both keep the next link in the upper 10 bits of the word at offset
                    // 4.
                    int lnEntry = lnSlot < CreatureSlotStart
                        ? piBlock + CreatureRecordStart + lnSlot * CreatureRecordBytes
                        : piBlock + CreatureListStart
                            + (lnSlot - CreatureSlotStart) * CreatureEntryBytes;
                    lnSlot = UWBinary.ReadU16(pyArk, lnEntry + NextOffset) >> NextShift;
                }
            }
            return lOListed;
        }

        private static bool fIsActive(byte[] pyArk, int piBlock, int piSlot)
        {
            // The active mobile list is decoded again on every call.
            return UWLevArkCodec.ReadActiveMobiles(pyArk, piBlock).Contains(piSlot);
        }
    }
}
