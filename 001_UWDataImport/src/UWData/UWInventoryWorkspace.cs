/*
 * Loads and saves the character's inventory as a table of 8-byte object records inside the player
 * file's workspace. Read decodes the records from byte 99 into Records, resolves the nineteen
 * equipment and backpack slot numbers against that list, and lets each record load its contents
 * from it. WriteInto copies the workspace in behind a two-byte count word and has WriteRecords
 * flatten the slot items and their nested contents into a new numbered record list with next links
 * and first-child numbers. It then strips the count word off again and stores the count, the link
 * word at offset 6 and the carried weight. AssignPictures can run after Read to attach textures.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>The character's equipment and backpack out of PLAYER.DAT.</summary>
    public sealed class UWInventoryWorkspace
    {

        public const int EquipmentSlotCount = 11;

        public const int BackpackSlotCount = 8;

        public const int CountWordSize = 2;

        public const int PlayerLinkOffset = 6;

        /// <summary>
        /// Entry 0 is a null placeholder, so record numbers are 1-based. A slot value of 0
        /// therefore means empty, and list positions equal the numbers that slot words and links
        /// use.
        /// </summary>
        public List<UWObject> Records { get; } = new List<UWObject> { null! };

        public UWObject[] Equipment { get; } = new UWObject[EquipmentSlotCount];

        public UWObject[] Backpack { get; } = new UWObject[BackpackSlotCount];

        public static UWInventoryWorkspace Read(UWPlayerFile pOFile)
        {
            UWInventoryWorkspace poWorkspace = new UWInventoryWorkspace();
            byte[]? poBytes = pOFile?.Workspace;
            // A null file or null workspace yields an empty workspace with only the placeholder
            // record. pOFile.Slot is never reached in that case.
            if (poBytes == null)
            {
                return poWorkspace;
            }

            // Records are read from byte 99 in 8-byte steps, and a trailing partial record is
            // ignored. The first record read becomes number 1.
            for (int i = 99; i + 8 <= poBytes.Length; i += 8)
            {
                UWObject oItem = new UWObject((ushort)UWObjectRecordCodec.ReadId(poBytes, i));
                UWObjectRecordCodec.Read(poBytes, i, oItem);
                poWorkspace.Records.Add(oItem);
            }

            for (int i = 0; i < EquipmentSlotCount + BackpackSlotCount; i++)
            {
                int poIndex = pOFile.Slot(i);
                // Slot numbers of 0, or numbers past the records actually read, leave the slot
                // null instead of throwing.
                if (poIndex < 1 || poIndex >= poWorkspace.Records.Count)
                {
                    continue;
                }

                if (i < EquipmentSlotCount)
                {
                    poWorkspace.Equipment[i] = poWorkspace.Records[poIndex];
                }
                else
                {
                    poWorkspace.Backpack[i - EquipmentSlotCount] = poWorkspace.Records[poIndex];
                }
            }

            for (int i = 1; i < poWorkspace.Records.Count; i++)
            {
                // This runs only after every record exists, because contents are looked up by
                // number in the full list.
                poWorkspace.Records[i].EnsureContentsLoaded(poWorkspace.Records);
            }

            return poWorkspace;
        }


        /// <summary>Writes inventory records back into the player record area.</summary>
        public static string? WriteRecords(ref byte[] pyPlain, int piCountOffset, int piSlotOffset, int piRecordOffset, UWObject?[] pOEquipment, UWObject?[] pOBackpack, List<UWObject>? pOWorldObjects, List<UWObject>? pOLoadedRecords)
        {
            // On error the message is returned and pyPlain keeps its old array. A null return
            // means pyPlain now holds a new, resized buffer.
            if (pyPlain.Length < piRecordOffset)
            {
                return "PLAYER.DAT is too short for an inventory.";
            }

            List<UWObject> poRecords = new List<UWObject>();
            Dictionary<UWObject, int> poIndex = new Dictionary<UWObject, int>();
            Dictionary<UWObject, List<UWObject>> poChildren = new Dictionary<UWObject, List<UWObject>>();

            // The nineteen slots are laid out with equipment first and backpack second. Shorter
            // input arrays leave their missing slots null.
            UWObject?[] poSlots = new UWObject?[EquipmentSlotCount + BackpackSlotCount];
            for (int i = 0; i < EquipmentSlotCount; i++)
            {
                poSlots[i] = i < pOEquipment.Length ? pOEquipment[i] : null;
            }
            for (int i = 0; i < BackpackSlotCount; i++)
            {
                poSlots[EquipmentSlotCount + i] = i < pOBackpack.Length ? pOBackpack[i] : null;
            }

            List<int> poTopLinked = new List<int>();
            // Backpack slots are collected before equipment, so backpack items and their contents
            // get the lowest record numbers and head the top-level chain.
            for (int i = EquipmentSlotCount; i < poSlots.Length; i++)
            {
                fCollectTop(poSlots[i], poTopLinked, poRecords, poIndex, poChildren, pOWorldObjects, pOLoadedRecords);
            }
            for (int i = 0; i < EquipmentSlotCount; i++)
            {
                fCollectTop(poSlots[i], poTopLinked, poRecords, poIndex, poChildren, pOWorldObjects, pOLoadedRecords);
            }

            // More than 1023 records is rejected before anything is written.
            if (poRecords.Count > 1023)
            {
                return "Too many items for the format (" + poRecords.Count + ").";
            }

            byte[] poBytes = new byte[piRecordOffset + poRecords.Count * 8];
            // Only the bytes before piRecordOffset are kept. The old record area and anything
            // after it are rebuilt from the collected records.
            Array.Copy(pyPlain, poBytes, piRecordOffset);

            for (int i = 0; i < poSlots.Length; i++)
            {
                // Each slot word holds a 1-based record number shifted left by 6 bits, or 0 for an
                // empty slot. For example, record 3 is written as 192.
                int poSlot = poSlots[i] != null && poIndex.ContainsKey(poSlots[i]!) ? poIndex[poSlots[i]!] : 0;
                UWBinary.Write16(poBytes, piSlotOffset + i * 2, poSlot << 6);
            }

            Dictionary<UWObject, int> poNext = new Dictionary<UWObject, int>();
            foreach (KeyValuePair<UWObject, List<UWObject>> poParent in poChildren)
            {
                for (int i = 0; i < poParent.Value.Count; i++)
                {
                    // Each child list becomes one chain through its items' next fields, and the
                    // last child gets 0.
                    poNext[poParent.Value[i]] = i + 1 < poParent.Value.Count ? poIndex[poParent.Value[i + 1]] : 0;
                }
            }
            for (int i = 0; i < poTopLinked.Count; i++)
            {
                // Top-level items form a single chain in collection order, backpack first and then
                // equipment. For example, backpack item 1 and an equipped item at record 4 give
                // next(1) = 4 and next(4) = 0.
                poNext[poRecords[poTopLinked[i]]] = i + 1 < poTopLinked.Count ? poIndex[poRecords[poTopLinked[i + 1]]] : 0;
            }

            HashSet<UWObject> poTopLinkedSet = new HashSet<UWObject>(poTopLinked.ConvertAll(i => poRecords[i]));
            // The count word is one more than the number of records, the same as Records.Count
            // after Read, because Read adds the placeholder.
            UWBinary.Write16(poBytes, piCountOffset, poRecords.Count + 1);
            for (int i = 0; i < poRecords.Count; i++)
            {
                UWObject oItem = poRecords[i];
                int poSlotOffset = piRecordOffset + i * 8;
                int poId = oItem.ID & 511;
                // A top-level item whose ID has an open picture and an odd value is stored with
                // bit 0 cleared, so 129 would be written as 128. Nested items keep their ID.
                if (poTopLinkedSet.Contains(oItem) && UWObjectIds.HasOpenPicture(poId) && (poId & 1) != 0)
                {
                    poId &= ~1;
                }
                int poNextIndex = poNext.ContainsKey(oItem) ? poNext[oItem] : 0;
                int poQuantity = oItem.Quantity;
                if (!oItem.HasQuantity)
                {
                    // An item without a quantity uses the quantity field for the number of its
                    // first child, or 0 when it has no children. Its further children are reached
                    // through the next links.
                    poQuantity = poChildren.TryGetValue(oItem, out List<UWObject>? poRest) && poRest.Count > 0 ? poIndex[poRest[0]] : 0;
                }
                UWObjectRecordCodec.Write(poBytes, poSlotOffset, oItem, poId, poNextIndex, poQuantity);
            }

            pyPlain = poBytes;
            return null;
        }

        private static void fCollectTop(UWObject? pOObject, List<int> pOTop, List<UWObject> pOOrder, Dictionary<UWObject, int> pOIndex, Dictionary<UWObject, List<UWObject>> pOChildren, List<UWObject>? pOWorldObjects, List<UWObject>? pOLoadedRecords)
        {
            // An object that has already been collected, for example the same object placed in two
            // slots, does not become a top-level entry twice.
            if (pOObject == null || pOIndex.ContainsKey(pOObject))
            {
                return;
            }

            // This stores the item's 0-based list position, which WriteRecords indexes poRecords
            // with directly.
            pOTop.Add(pOOrder.Count);
            fCollectInventory(pOObject, pOOrder, pOIndex, pOChildren, pOWorldObjects, pOLoadedRecords);
        }

        private static void fCollectInventory(UWObject pOObject, List<UWObject> pOOrder, Dictionary<UWObject, int> pOIndex, Dictionary<UWObject, List<UWObject>> pOChildren, List<UWObject>? pOWorldObjects, List<UWObject>? pOLoadedRecords)
        {
            if (pOObject == null || pOIndex.ContainsKey(pOObject))
            {
                return;
            }
            pOOrder.Add(pOObject);
            // Numbers are 1-based because they are taken after the add, so the first object gets
            // 1. Adding to the index before recursing keeps an object that is reachable twice as a
            // single record.
            pOIndex[pOObject] = pOOrder.Count;

            List<UWObject> poChildren = fResolveChildren(pOObject, pOWorldObjects, pOLoadedRecords);

            if (poChildren.Count == 0)
            {
                return;
            }
            // Only objects with at least one child get a list entry, and WriteRecords uses that
            // entry's first child as the quantity link.
            pOChildren[pOObject] = poChildren;
            foreach (UWObject oChild in poChildren)
            {
                fCollectInventory(oChild, pOOrder, pOIndex, pOChildren, pOWorldObjects, pOLoadedRecords);
            }
        }

        private static List<UWObject> fResolveChildren(UWObject pOObject, List<UWObject>? pOWorldObjects, List<UWObject>? pOLoadedRecords)
        {
            List<UWObject> poChildren = new List<UWObject>();
            // An item that has a quantity holds a count, not a child link, so it has no children.
            if (pOObject.HasQuantity)
            {
                return poChildren;
            }

            // Contents that are already loaded take priority over following links. Null entries in
            // them are dropped.
            if (pOObject.Contents != null)
            {
                foreach (UWObject oChild in pOObject.Contents)
                {
                    if (oChild != null)
                    {
                        poChildren.Add(oChild);
                    }
                }
                return poChildren;
            }

            // With no loaded contents, Quantity is treated as the number of the first child, and 0
            // means none.
            if (pOObject.Quantity == 0)
            {
                return poChildren;
            }

            // The links are followed in the loaded records when the object came from them, and in
            // the world list otherwise. A link that falls past the chosen list yields no children.
            List<UWObject>? poSource = pOLoadedRecords != null && pOLoadedRecords.Contains(pOObject) ? pOLoadedRecords : pOWorldObjects;
            if (poSource == null || pOObject.Quantity >= poSource.Count)
            {
                return poChildren;
            }

            foreach (UWObject oChild in UWObjectChain.Walk(pOObject, poSource, 1024, false))
            {
                poChildren.Add(oChild);
            }
            return poChildren;
        }


        /// <summary>Writes the inventory back into the player file's workspace and record.</summary>
        public static string? WriteInto(UWPlayerFile pOFile, UWObject?[] pOEquipment, UWObject?[] pOBackpack, List<UWObject>? pOWorldObjects, List<UWObject>? pOLoadedRecords, int piCarriedWeight)
        {
            if (pOFile == null || pOFile.Workspace == null || pOFile.Workspace.Length < 91)
            {
                return "no workspace to write into";
            }

            // The plain buffer places the workspace after a CountWordSize count word and is at
            // least 99 bytes beyond it. Offsets 0, 37 and 101 are therefore the count word,
            // workspace byte 35 and workspace byte 99, where Read starts the records.
            byte[] poPlain = new byte[CountWordSize + System.Math.Max(pOFile.Workspace.Length, 99)];
            Array.Copy(pOFile.Workspace, 0, poPlain, CountWordSize, pOFile.Workspace.Length);

            string? poError = WriteRecords(ref poPlain, 0, 37, 101, pOEquipment, pOBackpack, pOWorldObjects, pOLoadedRecords);
            if (poError != null)
            {
                return poError;
            }

            // The count word comes from WriteRecords, and the rest of the buffer is the new
            // workspace.
            int poCount = UWBinary.ReadU16(poPlain, 0);
            byte[] poWorkspace = new byte[poPlain.Length - CountWordSize];
            Array.Copy(poPlain, CountWordSize, poWorkspace, 0, poWorkspace.Length);
            int poHand = UWBinary.ReadU16(poWorkspace, PlayerLinkOffset);
            // The low 6 bits of the word at offset 6 are kept. Above them goes 1, in the same
            // number-shifted-by-6 form as the slot words, whenever at least one record was
            // written, and 0 otherwise.
            UWBinary.Write16(poWorkspace, PlayerLinkOffset, (poHand & 63) | ((poCount > 1 ? 1 : 0) << 6));
            pOFile.SetWorkspace(poCount, poWorkspace);
            // Only the low 16 bits of piCarriedWeight fit the word at record offset 74.
            UWBinary.Write16(pOFile.Record, 74, piCarriedWeight & 65535);
            return null;
        }


        /// <summary>Loads the texture of every record.</summary>
        public void AssignPictures(UWTextures? pOTextures)
        {
            if (pOTextures == null)
            {
                return;
            }
            // Starts at 1 to skip the null placeholder, and null entries are skipped as well.
            for (int i = 1; i < Records.Count; i++)
            {
                if (Records[i] != null)
                {
                    UWObjectAppearance.Apply(Records[i], pOTextures, null);
                }
            }
        }
    }
}
