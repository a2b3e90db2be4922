namespace UWDataImport.UWData
{
    public sealed class UWMotionVariantUw1 : IUWMotionVariant
    {
        public const int FullGrip = 64;

        public bool LavaSpares(bool pbDragonSkinBoots)
        {
            return pbDragonSkinBoots;
        }

        // The first game has no ice: every floor grips fully.
        public int GripOn(int piTerrainClass)
        {
            return FullGrip;
        }
    }
}
