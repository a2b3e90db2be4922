namespace UWDataImport.UWData
{
    public sealed class UWMotionVariantUw2 : IUWMotionVariant
    {
        // On the ice the feet keep a thirty-second of their grip and the body slides on.
        public const int IceGrip = 2;

        public bool LavaSpares(bool pbDragonSkinBoots)
        {
            return pbDragonSkinBoots;
        }

        public int GripOn(int piTerrainClass)
        {
            return piTerrainClass == UWTerrainUw2.ClassIce
                ? UWIceGrip.Strength(IceGrip, UWIceGrip.Mode)
                : UWMotionVariantUw1.FullGrip;
        }
    }
}
