namespace UWDataImport.UWData
{
    /// <summary>
    /// the world's start square: TryRead finds the start position in a program's
    /// opening sequence; OriginalX/OriginalY are the new-character defaults.
    /// </summary>
    public static class UWStartSquare
    {
        public const int OriginalX = 32;
        public const int OriginalY = 2;

        static readonly byte[] msPlayerSetup = { 0xD1, 0x06, 0x48, 0x00 };

        public static bool TryRead(byte[] pyProgram, out int piX, out int piY)
        {
            piX = 0; piY = 0;
            if (pyProgram == null) return false;
            int liFound = -1;
            // The bound keeps i + 13, the last byte tested, inside the array.
            for (int i = 0; i + 14 <= pyProgram.Length; i++)
            {
                if (pyProgram[i] != 0x6A || pyProgram[i + 1] != 0x01 || pyProgram[i + 2] != 0x6A ||
                    pyProgram[i + 4] != 0x6A || pyProgram[i + 6] != 0x9A || pyProgram[i + 11] != 0x83 ||
                    pyProgram[i + 12] != 0xC4 || pyProgram[i + 13] != 0x06) continue;
                if (pyProgram[i + 7] != msPlayerSetup[0] || pyProgram[i + 8] != msPlayerSetup[1] ||
                    pyProgram[i + 9] != msPlayerSetup[2] || pyProgram[i + 10] != msPlayerSetup[3]) continue;
                // A second match makes the start ambiguous and fails the read.
                if (liFound >= 0) return false;
                liFound = i;
            }
            if (liFound < 0) return false;
            piY = pyProgram[liFound + 3];
            piX = pyProgram[liFound + 5];
            // Offsets 3 and 5 are the bytes the pattern leaves free; when this range test fails,
            // piX and piY still hold the values read.
            return piX < 64 && piY < 64;
        }

        /// <summary>z quanta of the avatar placed on a floor of the given height: 64 per
        /// floor step, plus 32 on the 6-9 tile types.</summary>
        public static int HeightOnTile(int piFloorHeight, int piTileType)
        {
            // Heights outside 0..13 count as 0. Height 2 on type 7 gives 128 + 32 = 160; the 32 is
            // OriginalX, so changing the start X changes this offset too.
            int liHeight = piFloorHeight >= 0 && piFloorHeight <= 13 ? piFloorHeight * 64 : 0;
            if (piTileType >= 0x06 && piTileType <= 0x09) liHeight += OriginalX;
            return liHeight;
        }

        /// <summary>reads a level's tile entry (4 bytes per tile, from the offset held in
        /// bytes 2..5) for the type and floor-height nibbles.</summary>
        public static bool TryReadFirstLevelTile(byte[] pyLevArk, int piX, int piY, out int piFloorHeight, out int piTileType)
        {
            piFloorHeight = 0; piTileType = 0;
            if (pyLevArk == null || pyLevArk.Length < 6 || piX < 0 || piY < 0 || piX >= 64 || piY >= 64) return false;
            // Little-endian offset; casting byte 5 to long keeps a high byte of 0x80 or more from
            // going negative. Tile (3,2) sits (2 * 64 + 3) * 4 = 524 bytes past it.
            long liA = (pyLevArk[2] | pyLevArk[3] << 8 | pyLevArk[4] << 16 | (long)pyLevArk[5] << 24) + (piY * 64 + piX) * 4L;
            if (liA + 4L > pyLevArk.Length) return false;
            piTileType = pyLevArk[liA] & 0x0F;
            piFloorHeight = pyLevArk[liA] >> 4 & 0x0F;
            return true;
        }
    }
}
