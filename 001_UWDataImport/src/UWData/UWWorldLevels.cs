namespace UWDataImport.UWData
{
    /// <summary>
    /// A level number off a world, or a fallback where there is no world.
    /// </summary>
    public static class UWWorldLevels
    {
        /// <summary>The world's 0-based level index.</summary>
        public static int IndexOr(IUWWorld pOWorld, int piWithoutWorld)
        {
            return pOWorld != null ? pOWorld.LevelIndex : piWithoutWorld;
        }

        /// <summary>The world's 1-based level number.</summary>
        public static int NumberOr(IUWWorld pOWorld, int piWithoutWorld)
        {
            // Only the world's index gets the +1; the fallback is returned as given, so pass it
            // 1-based. Level index 0 gives 1.
            return pOWorld != null ? pOWorld.LevelIndex + 1 : piWithoutWorld;
        }
    }
}
