using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A level holds 256 mobile and 768 static objects. When it is full, or when the player asks,
    /// expendable objects near the player are culled: remains and rubble first, then food and
    /// junk, then other loose things; never creatures, fixtures, keys, quest things, writings,
    /// owned things or anything holding something.
    /// </summary>
    public static class UWObjectLimitRules
    {
        public const int Never = int.MaxValue;
        public const int RemainsRank = 1;
        public const int JunkRank = 2;
        public const int LooseRank = 3;

        public static bool NeedsMobileSlot(UWObject pOObject)
        {
            return pOObject is UWNpc;
        }

        /// <summary>
        /// Whether a slot of the kind is left: a free mobile slot, or more free static slots than
        /// the statics already on the level without one and those held elsewhere (piHeldStatic).
        /// A level without slot lists always has room.
        /// </summary>
        public static bool HasFreeSlot(UWLevel pOLevel, bool pbMobile, int piHeldStatic)
        {
            if (pOLevel == null)
            {
                return false;
            }
            if (pbMobile)
            {
                return pOLevel.FreeMobileSlots == null || pOLevel.FreeMobileSlots.Count > 0;
            }
            return pOLevel.FreeStaticSlots == null
                || pOLevel.FreeStaticSlots.Count - fStaticsWithoutSlot(pOLevel) - piHeldStatic > 0;
        }

        /// <summary>How expendable the object is, Never for what must stay.</summary>
        public static int CullRank(UWObject pOObject, UWCommonObjectProperties pOCommon, IList<UWObject> pOMasterlist)
        {
            int liId = pOObject.ID;
            if (pOObject is UWNpc || pOObject.IsHidden || fHoldsSomething(pOObject, pOMasterlist)
                || (pOObject.Owner != 0 && pOCommon != null && pOCommon.TryGet(liId, out UWCommonObjectProperties.Entry lOEntry) && lOEntry.CanHaveOwner))
            {
                return Never;
            }
            if (UWObjectIds.IsBones(liId) || UWObjectIds.IsBoulder(liId) || (liId >= UWObjectIds.FirstDebris && liId < 0xE0))
            {
                return RemainsRank;
            }
            switch (UWObject.CategoryOf(liId))
            {
                case UWObject.ObjectCategoryEnum.Food:
                case UWObject.ObjectCategoryEnum.Scenery:
                    return JunkRank;
                case UWObject.ObjectCategoryEnum.Weapon:
                case UWObject.ObjectCategoryEnum.Armour:
                case UWObject.ObjectCategoryEnum.Containers:
                case UWObject.ObjectCategoryEnum.Light:
                case UWObject.ObjectCategoryEnum.Treasure:
                case UWObject.ObjectCategoryEnum.Inventory:
                    return LooseRank;
                default:
                    return Never;
            }
        }

        /// <summary>Whether a cull judged at this range may take the object.</summary>
        public static bool Culls(UWObject pOCandidate, int piRange, UWCommonObjectProperties pOCommon, List<UWObject> pOMasterlist)
        {
            return pOCandidate != null && CullRank(pOCandidate, pOCommon, pOMasterlist) <= piRange;
        }

        /// <summary>The cull of a thing the floor moved into liquid or rock: an expendable one is lost on an even roll.</summary>
        public static bool CullingTest(UWObject pOCandidate, int piRange, UWCommonObjectProperties pOCommon, List<UWObject> pOMasterlist, Func<int> pFRoll)
        {
            return Culls(pOCandidate, piRange, pOCommon, pOMasterlist) && (pFRoll() & 1) == 0;
        }

        /// <summary>
        /// Takes up to piLimit objects the test allows off the tiles within piRange of the centre,
        /// farthest first, and gives how many went.
        /// </summary>
        public static int Cull(UWLevel pOLevel, int piCentreX, int piCentreY, int piRange, int piLimit,
            Func<UWObject, bool> pFCulls, Action<UWObject, int, int> pARemove)
        {
            if (pOLevel == null || pOLevel.TileData == null || piLimit <= 0)
            {
                return 0;
            }
            int liCulled = 0;
            for (int liDistance = piRange; liDistance >= 0 && liCulled < piLimit; liDistance--)
            {
                for (int liY = piCentreY - liDistance; liY <= piCentreY + liDistance && liCulled < piLimit; liY++)
                {
                    for (int liX = piCentreX - liDistance; liX <= piCentreX + liDistance && liCulled < piLimit; liX++)
                    {
                        // Each ring is the tiles at exactly this distance.
                        if (Math.Max(Math.Abs(liX - piCentreX), Math.Abs(liY - piCentreY)) != liDistance)
                        {
                            continue;
                        }
                        UWTile lOTile = pOLevel.GetTile(liX, liY);
                        if (lOTile == null)
                        {
                            continue;
                        }
                        foreach (UWObject lOObject in new List<UWObject>(lOTile.ObjectsInTile))
                        {
                            if (liCulled >= piLimit)
                            {
                                break;
                            }
                            if (lOObject != null && pFCulls(lOObject))
                            {
                                pARemove(lOObject, liX, liY);
                                liCulled++;
                            }
                        }
                    }
                }
            }
            return liCulled;
        }

        /// <summary>
        /// Frees static slots for the objects the player brings onto the level, culling first
        /// within three tiles of the player and then over the whole level; gives how many went.
        /// </summary>
        public static int MakeRoomForInventory(UWLevel pOLevel, int piPlayerTileX, int piPlayerTileY, int piCarried,
            Func<UWObject, bool> pFCulls, Action<UWObject, int, int> pARemove)
        {
            if (pOLevel == null || pOLevel.FreeStaticSlots == null)
            {
                return 0;
            }
            int liShort = piCarried - (pOLevel.FreeStaticSlots.Count - fStaticsWithoutSlot(pOLevel));
            if (liShort <= 0)
            {
                return 0;
            }
            int liCulled = Cull(pOLevel, piPlayerTileX, piPlayerTileY, 3, liShort, pFCulls, pARemove);
            if (liCulled < liShort)
            {
                liCulled += Cull(pOLevel, piPlayerTileX, piPlayerTileY, UWTilePos.MapSize, liShort - liCulled, pFCulls, pARemove);
            }
            return liCulled;
        }

        private static bool fHoldsSomething(UWObject pOObject, IList<UWObject> pOMasterlist)
        {
            if (pOObject.HasQuantity)
            {
                return false;
            }
            return pOObject.Contents != null ? pOObject.Contents.Count > 0 : pOObject.Quantity != 0;
        }

        // Statics put on the level in play that have not been given a slot yet.
        private static int fStaticsWithoutSlot(UWLevel pOLevel)
        {
            if (pOLevel.TileData == null)
            {
                return 0;
            }
            var lOSlotted = new HashSet<UWObject>();
            if (pOLevel.Masterlist != null)
            {
                foreach (UWObject lOObject in pOLevel.Masterlist)
                {
                    if (lOObject != null)
                    {
                        lOSlotted.Add(lOObject);
                    }
                }
            }
            int liCount = 0;
            var lOWalk = new Stack<UWObject>();
            foreach (UWTile lOTile in pOLevel.TileData)
            {
                if (lOTile == null)
                {
                    continue;
                }
                foreach (UWObject lOObject in lOTile.ObjectsInTile)
                {
                    lOWalk.Push(lOObject);
                }
            }
            while (lOWalk.Count > 0)
            {
                UWObject lOObject = lOWalk.Pop();
                if (lOObject == null)
                {
                    continue;
                }
                if (!(lOObject is UWNpc) && !lOSlotted.Contains(lOObject))
                {
                    liCount++;
                }
                if (lOObject.Contents != null)
                {
                    foreach (UWObject lOItem in lOObject.Contents)
                    {
                        lOWalk.Push(lOItem);
                    }
                }
            }
            return liCount;
        }
    }
}
