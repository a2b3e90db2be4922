namespace UWDataImport.UWData {
    /// <summary>
    /// UW2's per-level light bytes (DL.DAT, one byte per level, no header).
    /// </summary>
    /// <remarks>
    /// Values 0..9 are the ordinary light; values from 10 on also mark a
    /// light minimum.
    /// </remarks>
    public sealed class UWDarknessUw2 {
        public const string FileName = "DL.DAT";
        public const int LevelCount = 80;
        public const int MinimumFrom = 10;
        public const int NoMinimum = -1;

        private readonly byte[] myLevels = new byte[LevelCount];

        public UWDarknessUw2(byte[] pyFile) {
            // A short or missing file leaves the remaining levels at 0; bytes past 80 are ignored.
            for (int i = 0; i < LevelCount && pyFile != null && i < pyFile.Length; i++) {
                myLevels[i] = pyFile[i];
            }
        }

        public int Raw(int piLevelIndex) {
            // An index outside 0..79 reads as 0: no light and no minimum.
            return piLevelIndex >= 0 && piLevelIndex < LevelCount ? myLevels[piLevelIndex] : 0;
        }

        /// <summary>The pure level light, 0..9 (the >=10 minimum test masked out).</summary>
        public int LightLevel(int piLevelIndex) {
            // Raw 13 gives light 3 with the minimum set.
            return Raw(piLevelIndex) % MinimumFrom;
        }

        public bool IsMinimum(int piLevelIndex) {
            return Raw(piLevelIndex) >= MinimumFrom;
        }

        /// <summary>
        /// The per-tile minimum to ask the renderer for: NoMinimum, or the
        /// level's light where the level's minimum bit and the tile's light bit
        /// disagree (a level of light 0 with the minimum bit asks for 0).
        /// </summary>
        public int TileMinimum(int piLevelIndex, bool pbTileLightBit) {
            int iLevel = LightLevel(piLevelIndex);
            bool bMinimum = IsMinimum(piLevelIndex);
            // At light 0 the tile bit is not consulted.
            if (iLevel == 0) {
                return bMinimum ? iLevel : NoMinimum;
            }
            // Light 4 with the minimum set asks for 4 only on tiles whose light bit is clear.
            return pbTileLightBit == bMinimum ? NoMinimum : iLevel;
        }

        /// <summary>
        /// The tile light bit, bit 8 of the tile word.
        /// </summary>
        public static bool TileLightBit(uint piTileWord) {
            // The shift binds before the &, so this tests bit 8.
            return (piTileWord >> 8 & 1) != 0;
        }

        /// <summary>
        /// Levels 65 to 72, bar 68.
        /// </summary>
        public static bool IsUnlitLevel(int piLevel) {
            // Levels are 1-based here: (65 - 1) / 8 and (72 - 1) / 8 are both 8.
            return (piLevel - 1) / 8 == 8 && piLevel != 68;
        }
    }
}
