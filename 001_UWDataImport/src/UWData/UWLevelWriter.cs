using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Writes a level back into its map block (UWLevArkLayout): the tile words with each tile's
    /// first object, every object record with its links rebuilt from the tile lists and the
    /// contents held, the mobile records, the free slot lists and the active mobiles. Bytes the
    /// level does not model are kept from the block given.
    /// </summary>
    public static class UWLevelWriter
    {
        /// <summary>The original value of UWRulesDeviations.TidyLeakedObjects.</summary>
        public const bool TidyLeakedObjectsApplied = true;

        /// <summary>The slot each object was written to by the latest BuildBlock.</summary>
        public static Dictionary<UWObject, int> LastIndices { get; private set; } = new Dictionary<UWObject, int>();

        /// <summary>What the builds since the last Clear had to leave out or tidy, one line each.</summary>
        public static List<string> Warnings { get; } = new List<string>();

        /// <summary>
        /// The level's block: a copy of pyBase with the level written over it. An object without
        /// a slot is given a free one (and keeps it); one for which none is left is not written
        /// and is reported in Warnings.
        /// </summary>
        public static byte[] BuildBlock(UWLevel pOLevel, byte[] pyBase)
        {
            byte[] lyBlock = new byte[Math.Max(pyBase != null ? pyBase.Length : 0, UWLevArkLayout.CommonBlockSize)];
            if (pyBase != null)
            {
                Array.Copy(pyBase, lyBlock, pyBase.Length);
            }
            List<UWObject> lOMaster = pOLevel.Masterlist ?? new List<UWObject>();
            var lOIndices = new Dictionary<UWObject, int>();
            // An object kept at two slots is known by the first.
            for (int i = 1; i < lOMaster.Count && i < UWLevArkLayout.ObjectCount; i++)
            {
                if (lOMaster[i] != null && !lOIndices.ContainsKey(lOMaster[i]))
                {
                    lOIndices[lOMaster[i]] = i;
                }
            }

            List<UWObject>[] lOChains = fTileChains(pOLevel);
            var lOFlights = new Dictionary<UWObject, UWMobileRecord>();
            foreach (UWMobileRecord lORecord in pOLevel.InFlight)
            {
                lOFlights[lORecord.Object] = lORecord;
            }

            // Everything on the level: what lies on a tile and whatever that holds, down through
            // contents set in play and contents still linked as loaded.
            var lOReached = new HashSet<UWObject>();
            var lOInOrder = new List<UWObject>();
            var lOWalk = new Stack<UWObject>();
            foreach (List<UWObject> lOChain in lOChains)
            {
                foreach (UWObject lOObject in lOChain)
                {
                    lOWalk.Push(lOObject);
                }
            }
            while (lOWalk.Count > 0)
            {
                UWObject lOObject = lOWalk.Pop();
                if (lOObject == null || !lOReached.Add(lOObject))
                {
                    continue;
                }
                lOInOrder.Add(lOObject);
                if (lOObject.HasQuantity)
                {
                    continue;
                }
                IEnumerable<UWObject> lOHeld = lOObject.Contents
                    ?? UWObjectChain.WalkFrom(lOObject.Quantity, lOMaster, lOMaster.Count, UWLevArkLayout.ObjectCount);
                foreach (UWObject lOItem in lOHeld)
                {
                    lOWalk.Push(lOItem);
                }
            }

            // A static no tile or container leads to is a leaked copy: its slot is given back first,
            // so a newcomer can take it. A record of id 0 is an empty slot, not a copy, and what the
            // player carries keeps its slot.
            if (UWRules.Current.Deviations.TidyLeakedObjects && pOLevel.FreeStaticSlots != null)
            {
                for (int i = UWLevArkLayout.MobileCount; i < lOMaster.Count && i < UWLevArkLayout.ObjectCount; i++)
                {
                    UWObject lOObject = lOMaster[i];
                    if (lOObject == null || lOObject.ID == 0 || !lOIndices.TryGetValue(lOObject, out int liKnownAt) || liKnownAt != i
                        || lOReached.Contains(lOObject) || pOLevel.IsStaticSlotFree(i) || UWCarriedSlots.IsHeld(pOLevel, lOObject))
                    {
                        continue;
                    }
                    Warnings.Add(string.Format("level {0}: object 0x{1:X3} in slot {2} is on no tile; slot freed",
                        pOLevel.LevelNumber, lOObject.ID, i));
                    pOLevel.ReturnStaticSlot(i);
                    lOMaster[i] = null;
                    lOIndices.Remove(lOObject);
                }
            }

            var lODropped = new HashSet<UWObject>();
            foreach (UWObject lOObject in lOInOrder)
            {
                if (!lOIndices.ContainsKey(lOObject) && !fTakeSlot(pOLevel, lOMaster, lOReached, lOIndices, lOObject))
                {
                    lODropped.Add(lOObject);
                    Warnings.Add(string.Format("level {0}: no free slot for object 0x{1:X3} on {2}/{3}; not saved",
                        pOLevel.LevelNumber, lOObject.ID, lOObject.TileX, lOObject.TileY));
                }
            }

            // The links that the tile lists and the contents held decide; other objects keep their own.
            var lOLinks = new Dictionary<UWObject, int>();
            var lOFirstHeld = new Dictionary<UWObject, int>();
            for (int liTile = 0; liTile < lOChains.Length; liTile++)
            {
                int liFirst = fLinkChain(lOChains[liTile], lOIndices, lODropped, lOLinks);
                if (pOLevel.TileData != null && pOLevel.TileData[liTile] != null)
                {
                    uint liWord = (pOLevel.TileData[liTile].RawTileData & ~(0x3FFu << UWLevArkLayout.TileFirstObjectShift))
                        | ((uint)liFirst << UWLevArkLayout.TileFirstObjectShift);
                    UWBinary.Write32(lyBlock, liTile * UWLevArkLayout.TileRecordSize, (int)liWord);
                }
            }
            foreach (UWObject lOObject in lOInOrder)
            {
                if (lOObject.Contents != null && !lOObject.HasQuantity)
                {
                    lOFirstHeld[lOObject] = fLinkChain(lOObject.Contents, lOIndices, lODropped, lOLinks);
                }
            }

            List<int> lOFreeMobiles = pOLevel.FreeMobileSlots != null ? new List<int>(pOLevel.FreeMobileSlots) : null;
            List<int> lOFreeStatics = pOLevel.FreeStaticSlots != null ? new List<int>(pOLevel.FreeStaticSlots) : null;
            for (int i = UWLevArkLayout.PlayerSlot; i < UWLevArkLayout.ObjectCount; i++)
            {
                int liAt = UWLevArkLayout.ObjectOffset(i);
                bool lbMobile = UWLevArkLayout.IsMobileSlot(i);
                bool lbFree = lbMobile ? lOFreeMobiles != null && lOFreeMobiles.Contains(i)
                    : lOFreeStatics != null && lOFreeStatics.Contains(i);
                if (lbFree)
                {
                    UWObjectRecordCodec.ClearId(lyBlock, liAt);
                    continue;
                }
                UWObject lOObject = i < lOMaster.Count ? lOMaster[i] : null;
                if (lOObject == null || !lOIndices.TryGetValue(lOObject, out int liKnownAt) || liKnownAt != i)
                {
                    continue;
                }
                int liLink = lOLinks.TryGetValue(lOObject, out int liNext) ? liNext : lOObject.Link;
                int liQuantity = !lOObject.HasQuantity && lOFirstHeld.TryGetValue(lOObject, out int liHeld) ? liHeld : lOObject.Quantity;
                UWObjectRecordCodec.Write(lyBlock, liAt, lOObject, lOObject.ID, liLink, liQuantity);
                if (!lbMobile)
                {
                    continue;
                }
                if (lOFlights.TryGetValue(lOObject, out UWMobileRecord lOFlight))
                {
                    // A flight is written where it has got to, not where it was read.
                    UWBinary.Write16(lyBlock, liAt + 2, UWMobileRecordCodec.PositionWord(lOFlight));
                    byte[] lyMobile = UWMobileRecordCodec.Write(lOFlight, ((UWNpc)lOObject).RawNpcBytes);
                    Array.Copy(lyMobile, 0, lyBlock, liAt + UWObjectRecordCodec.RecordSize, UWNpcRecordCodec.ByteCount);
                }
                else if (lOObject is UWNpc lONpc)
                {
                    UWNpcRecordCodec.Write(lyBlock, liAt + UWObjectRecordCodec.RecordSize, lONpc);
                }
            }

            if (lOFreeMobiles != null)
            {
                UWLevArkCodec.WriteMobileFreeList(lyBlock, 0, lOFreeMobiles);
            }
            if (lOFreeStatics != null)
            {
                UWLevArkCodec.WriteStaticFreeList(lyBlock, 0, lOFreeStatics);
            }
            if (pOLevel.ActiveMobiles != null)
            {
                UWLevArkCodec.WriteActiveMobiles(lyBlock, 0, new List<int>(pOLevel.ActiveMobiles));
            }
            foreach (UWObject lOLeftOut in lODropped)
            {
                lOIndices.Remove(lOLeftOut);
            }
            LastIndices = lOIndices;
            return lyBlock;
        }

        // Each tile's objects in chain order, with the flights taken out at load put back where they were.
        private static List<UWObject>[] fTileChains(UWLevel pOLevel)
        {
            var lOChains = new List<UWObject>[UWLevArkLayout.TileCount];
            for (int liTile = 0; liTile < lOChains.Length; liTile++)
            {
                UWTile lOTile = pOLevel.TileData != null ? pOLevel.TileData[liTile] : null;
                lOChains[liTile] = lOTile != null ? new List<UWObject>(lOTile.ObjectsInTile) : new List<UWObject>();
            }
            var lOFlights = new List<UWMobileRecord>(pOLevel.InFlight);
            // Put back lowest position first, so each position counts the ones restored before it.
            lOFlights.Sort((pOA, pOB) => pOA.ChainPosition.CompareTo(pOB.ChainPosition));
            foreach (UWMobileRecord lORecord in lOFlights)
            {
                List<UWObject> lOChain = lOChains[new UWTilePos(lORecord.TileX & 63, lORecord.TileY & 63).Index];
                if (lORecord.Object != null && !lOChain.Contains(lORecord.Object))
                {
                    lOChain.Insert(Math.Min(Math.Max(lORecord.ChainPosition, 0), lOChain.Count), lORecord.Object);
                }
            }
            return lOChains;
        }

        // Chains the objects in order through their links and gives the first one's slot, 0 for none.
        private static int fLinkChain(List<UWObject> pOChain, Dictionary<UWObject, int> pOIndices, HashSet<UWObject> pODropped,
            Dictionary<UWObject, int> pOLinks)
        {
            UWObject lOLast = null;
            int liFirst = 0;
            foreach (UWObject lOObject in pOChain)
            {
                if (lOObject == null || pODropped.Contains(lOObject) || !pOIndices.TryGetValue(lOObject, out int liIndex))
                {
                    continue;
                }
                if (lOLast == null)
                {
                    liFirst = liIndex;
                }
                else
                {
                    pOLinks[lOLast] = liIndex;
                }
                lOLast = lOObject;
            }
            if (lOLast != null)
            {
                pOLinks[lOLast] = 0;
            }
            return liFirst;
        }

        // A slot for an object new to the level: a mobile one for a creature, else a static one
        // not held by anything still on the level.
        private static bool fTakeSlot(UWLevel pOLevel, List<UWObject> pOMaster, HashSet<UWObject> pOReached,
            Dictionary<UWObject, int> pOIndices, UWObject pOObject)
        {
            int liSlot;
            if (pOObject is UWNpc)
            {
                // The slot's old occupant, if any, is no longer on the level.
                if (!pOLevel.TryPlaceInFreeMobileSlot(pOObject, out liSlot))
                {
                    return false;
                }
                foreach (KeyValuePair<UWObject, int> lOHeld in new List<KeyValuePair<UWObject, int>>(pOIndices))
                {
                    if (lOHeld.Value == liSlot)
                    {
                        pOIndices.Remove(lOHeld.Key);
                    }
                }
            }
            else
            {
                do
                {
                    liSlot = pOLevel.TakeStaticSlot();
                }
                while (liSlot > 0 && liSlot < pOMaster.Count && pOMaster[liSlot] != null && pOReached.Contains(pOMaster[liSlot]));
                if (liSlot <= 0)
                {
                    return false;
                }
                while (pOMaster.Count <= liSlot)
                {
                    pOMaster.Add(null);
                }
                if (pOMaster[liSlot] != null)
                {
                    pOIndices.Remove(pOMaster[liSlot]);
                }
                pOMaster[liSlot] = pOObject;
            }
            pOIndices[pOObject] = liSlot;
            return true;
        }
    }
}
