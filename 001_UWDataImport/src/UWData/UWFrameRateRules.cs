namespace UWDataImport.UWData
{
    // The frame-rate limits offered; 0 is unlimited.
    public static class UWFrameRateRules
    {
        /// <summary>
        /// Must be one of Limits, or IndexOf's fallback returns -1.
        /// </summary>
        public const int DefaultLimit = 144;
        public static readonly int[] Limits = new[] { 30, 60, 120, 144, 0 };

        public static int IndexOf(int piLimit)
        {
            int iIndex = System.Array.IndexOf(Limits, piLimit);
            // A limit not offered maps to the default's index, 3.
            return iIndex >= 0 ? iIndex : System.Array.IndexOf(Limits, DefaultLimit);
        }

        // With vertical sync on, the frame rate is left to it (-1); otherwise it is the limit, or
        // -1 when unlimited.
        public static void Target(bool pbVSync, int piLimit,
            out int piVSyncCount, out int piTargetFrameRate)
        {
            piVSyncCount = pbVSync ? 1 : 0;
            // -1 sets no frame-rate target. Vertical sync ignores the limit.
            piTargetFrameRate = pbVSync ? -1 : (piLimit > 0 ? piLimit : -1);
        }
    }
}
