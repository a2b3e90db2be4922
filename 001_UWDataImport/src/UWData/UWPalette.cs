namespace UWDataImport.UWData
{
    /// <summary>
    /// One of the game's 256-colour palettes. Index 0 draws nothing, so its colour has alpha 0;
    /// every other entry is opaque.
    /// </summary>
    public sealed class UWPalette
    {
        public const int Size = 256;

        private readonly UWColor32[] maColours;

        /// <summary>Up to 256 colours; entries past the given ones are black.</summary>
        public UWPalette(UWColor32[] paColours)
        {
            maColours = new UWColor32[Size];
            for (int liIndex = 0; liIndex < Size && paColours != null && liIndex < paColours.Length; liIndex++)
            {
                maColours[liIndex] = paColours[liIndex];
            }
        }

        /// <summary>
        /// The palette as PALS.DAT keeps it: 256 entries of red, green and blue, each 0 to 63.
        /// </summary>
        public static UWPalette FromVga(byte[] pyData, int piOffset)
        {
            UWColor32[] laColours = new UWColor32[Size];
            for (int liIndex = 0; liIndex < Size; liIndex++)
            {
                int liAt = piOffset + liIndex * 3;
                // Six-bit levels: 63 becomes 252.
                laColours[liIndex] = new UWColor32(
                    (byte)((pyData[liAt] & 63) << 2),
                    (byte)((pyData[liAt + 1] & 63) << 2),
                    (byte)((pyData[liAt + 2] & 63) << 2),
                    liIndex == 0 ? (byte)0 : (byte)255);
            }
            return new UWPalette(laColours);
        }

        /// <summary>The colour of an index; only its low eight bits count.</summary>
        public UWColor32 GetUWColor(int piIndex)
        {
            return maColours[piIndex & 0xFF];
        }

        /// <summary>A copy of the 256 colours, in index order.</summary>
        public UWColor32[] ToArray()
        {
            return (UWColor32[])maColours.Clone();
        }

        /// <summary>Red, green and blue of an index.</summary>
        public byte[] GetRGB(int piIndex)
        {
            UWColor32 lOColour = GetUWColor(piIndex);
            return new byte[] { lOColour.R, lOColour.G, lOColour.B };
        }

        /// <summary>Blue, green, red and alpha of an index.</summary>
        public byte[] GetBGRA(int piIndex)
        {
            UWColor32 lOColour = GetUWColor(piIndex);
            return new byte[] { lOColour.B, lOColour.G, lOColour.R, lOColour.A };
        }
    }
}
