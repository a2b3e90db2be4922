namespace UWDataImport.UWData
{
    /// <summary>
    /// A glowing rock used where it lies goes into the pack; the caller takes it off the level.
    /// </summary>
    public static class UWGlowingRockRules
    {
        /// <summary>True when the rock found room in the pack.</summary>
        public static bool TryGather(UWObject pORock, UWInventoryModel pOInventory, UWLevel pOLevel)
        {
            if (pORock == null || pOInventory == null || pORock.ID != UWObjectIds.GlowingRock)
            {
                return false;
            }

            // The pack holds a copy: the rock's own record goes with the level's slot it leaves.
            UWObject lOCarried = UWObject.Clone(pORock, pOLevel != null ? pOLevel.Masterlist : null);
            return pOInventory.TryStoreAnywhere(lOCarried);
        }
    }
}
