namespace UWDataImport.UWData
{
    /// <summary>
    /// Where the first game's moonstone is: lying in a level (in a pile or a bag there) or
    /// carried. The second game keeps its own places in the player record (UWMoonstoneRulesUw2).
    /// </summary>
    public static class UWMoonstoneRules
    {
        /// <summary>How deep bags are searched.</summary>
        private const int MaxDepth = 8;

        public static bool IsOrContainsMoonstone(UWObject pOObject)
        {
            return fHolds(pOObject, 0);
        }

        /// <summary>The thing lying in the level that is or holds the moonstone; null when it lies nowhere there.</summary>
        public static UWObject FindHolderInLevel(UWLevel pOLevel)
        {
            if (pOLevel == null || pOLevel.TileData == null)
            {
                return null;
            }

            foreach (UWTile lOTile in pOLevel.TileData)
            {
                if (lOTile == null)
                {
                    continue;
                }

                foreach (UWObject lOObject in lOTile.ObjectsInTile)
                {
                    if (lOObject != null && !lOObject.HasQuantity)
                    {
                        lOObject.EnsureContentsLoaded(pOLevel.Masterlist);
                    }

                    if (fHolds(lOObject, 0))
                    {
                        return lOObject;
                    }
                }
            }

            return null;
        }

        /// <summary>The first game's moonstone taken into the pack lies on no level.</summary>
        public static void OnTakenFromWorld(UWObject pOObject)
        {
            if (UWGameSession.Current != null && UWGameSession.Current.Game == UWGameProfiles.Uw1 && IsOrContainsMoonstone(pOObject))
            {
                UWGameFlags.MoonstoneLevel = 0;
            }
        }

        /// <summary>The first game's moonstone set down or thrown lies on that level, counted from 1.</summary>
        public static void OnPutIntoWorld(UWObject pOObject, int piLevel)
        {
            if (UWGameSession.Current != null && UWGameSession.Current.Game == UWGameProfiles.Uw1 && IsOrContainsMoonstone(pOObject))
            {
                UWGameFlags.MoonstoneLevel = piLevel;
            }
        }

        private static bool fHolds(UWObject pOObject, int piDepth)
        {
            if (pOObject == null || piDepth > MaxDepth)
            {
                return false;
            }

            if (pOObject.ID == UWObjectIds.Moonstone)
            {
                return true;
            }

            if (pOObject.Contents == null)
            {
                return false;
            }

            foreach (UWObject lOItem in pOObject.Contents)
            {
                if (fHolds(lOItem, piDepth + 1))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
