/*
 * Turns a distance in eighth-tiles plus a base velocity and delta into a volume clamped to 0..127,
 * returning -1 beyond the cull distance.
 */
namespace UWDataImport.UWData
{
    public static class UWSoundAttenuation
    {
        public const int CullDistance = 48;
        public const int FullVolumeRadius = 8;
        public const int MaxVolume = 127;

        // Volume 0 (silence) at 48 eighth-tiles, full volume inside 8.
        public static int GetVolume(int piDistanceEighthTiles, int piBaseVelocity, int piVolumeDelta)
        {
            if (piDistanceEighthTiles > CullDistance)
                return -1;

            int liBase = piBaseVelocity + piVolumeDelta;
            // Linear falloff, e.g. base 100 at distance 28 gives 100*20/40 = 50; exactly 48 gives
            // 0.
            int liVolume = piDistanceEighthTiles < FullVolumeRadius
                ? liBase
                : liBase * (CullDistance - piDistanceEighthTiles) / (CullDistance - FullVolumeRadius);

            if (liVolume < 0)
                return 0;

            return liVolume > MaxVolume ? MaxVolume : liVolume;
        }
    }
}
