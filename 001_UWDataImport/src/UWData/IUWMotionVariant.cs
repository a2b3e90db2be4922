namespace UWDataImport.UWData
{
    /// <summary>Where the two games' motion differs: lava and the grip of the floor.</summary>
    public interface IUWMotionVariant
    {
        // Whether standing on lava does no harm.
        bool LavaSpares(bool pbDragonSkinBoots);

        // The grip the feet keep on a terrain class, out of 64 (64 steers fully; UWIceGrip).
        int GripOn(int piTerrainClass);
    }
}
