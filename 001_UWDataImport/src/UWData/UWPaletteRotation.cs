namespace UWDataImport.UWData
{
    /// <summary>
    /// The palette ranges that cycle in the world view: the lava's 8 colours from 0xC0 and the
    /// water's 16 from 0xE0, the same in both games. Each step every colour of a range takes the
    /// colour of the next one up, the last wrapping to the first.
    /// </summary>
    public static class UWPaletteRotation
    {
        public const int LavaFirst = 0xC0;
        public const int LavaLength = 8;
        public const int WaterFirst = 0xE0;
        public const int WaterLength = 16;

        /// <summary>Steps before the chosen ranges all come round together: 1 with none.</summary>
        public static int GetCycleLength(bool pbWater, bool pbLava)
        {
            int liLength = 1;
            if (pbWater) liLength = fLcm(liLength, WaterLength);
            if (pbLava) liLength = fLcm(liLength, LavaLength);
            return liLength;
        }

        public static bool IsWaterIndex(UWGame peGame, int piIndex)
        {
            return piIndex >= WaterFirst && piIndex < WaterFirst + WaterLength;
        }

        public static bool IsLavaIndex(UWGame peGame, int piIndex)
        {
            return piIndex >= LavaFirst && piIndex < LavaFirst + LavaLength;
        }

        /// <summary>The index whose colour piIndex shows at a step; indices outside the ranges keep their own.</summary>
        public static int GetSourceIndex(UWGame peGame, int piIndex, int piStep)
        {
            if (IsWaterIndex(peGame, piIndex)) return fTurn(piIndex, WaterFirst, WaterLength, piStep);
            if (IsLavaIndex(peGame, piIndex)) return fTurn(piIndex, LavaFirst, LavaLength, piStep);
            return piIndex;
        }

        private static int fTurn(int piIndex, int piFirst, int piLength, int piStep)
        {
            // A negative step turns the other way: ((x % n) + n) % n keeps it in range.
            int liOffset = ((piIndex - piFirst + piStep) % piLength + piLength) % piLength;
            return piFirst + liOffset;
        }

        private static int fLcm(int piA, int piB)
        {
            int liA = piA, liB = piB;
            while (liB != 0) { int liT = liA % liB; liA = liB; liB = liT; }
            return piA / liA * piB;
        }
    }
}
