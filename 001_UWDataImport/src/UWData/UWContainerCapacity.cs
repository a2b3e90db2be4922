namespace UWDataImport.UWData
{
    /// <summary>Whether a container takes a thing: the kind its mask allows and the weight it holds.</summary>
    public static class UWContainerCapacity
    {
        public enum ResultEnum
        {
            Fits,
            RunesOnly,
            WrongType,
            TooHeavy
        }

        // The first game's classes, in the mask's low byte.
        public const int RunesClass = 0;
        public const int AmmunitionClass = 1;
        public const int ScrollsClass = 2;
        public const int FoodClass = 3;
        public const int AnyClass = 0xFF;

        public const int FirstRune = 232;
        public const int LastRune = 255;

        /// <summary>
        /// The first game's mask test: runes 232-255, ammunition 16-23, writings 304-319, food
        /// 176-191, or anything.
        /// </summary>
        public static bool MatchesMaskUw1(int piMask, int piObjectId)
        {
            switch (piMask & 0xFF)
            {
                case RunesClass: return piObjectId >= FirstRune && piObjectId <= LastRune;
                case AmmunitionClass: return piObjectId >= 16 && piObjectId <= 23;
                case ScrollsClass: return piObjectId >= 304 && piObjectId <= 319;
                case FoodClass: return piObjectId >= UWObjectIds.FirstFood && piObjectId < UWObjectIds.FirstFood + 16;
                case AnyClass: return true;
                default: return false;
            }
        }

        /// <summary>
        /// Whether the container takes the item: a container without a class row takes anything;
        /// else the game's mask test, then the capacity against what it already holds.
        /// </summary>
        public static ResultEnum Check(UWObject pOContainer, UWObject pOItem, IUWInventoryVariant pIVariant,
            UWObjectClassProperties pOClasses, UWCommonObjectProperties pOCommon)
        {
            if (pOContainer == null || pOItem == null || pOClasses == null
                || !pOClasses.TryGetContainer(pOContainer.ID, out UWObjectClassProperties.Container lORow))
            {
                return ResultEnum.Fits;
            }
            if (pIVariant != null && !pIVariant.MatchesContainerMask(lORow.ObjectMask, pOItem, pOClasses))
            {
                return pIVariant.MatchesContainerMask(lORow.ObjectMask, new UWObject(FirstRune), pOClasses) ? ResultEnum.RunesOnly : ResultEnum.WrongType;
            }
            if (lORow.CapacityTenthStones > 0 && pOCommon != null
                && UWInventoryWeight.GetTotalTenthStones(pOContainer.Contents, pOCommon) + UWInventoryWeight.GetItemTenthStones(pOItem, pOCommon)
                    > lORow.CapacityTenthStones)
            {
                return ResultEnum.TooHeavy;
            }
            return ResultEnum.Fits;
        }
    }
}
