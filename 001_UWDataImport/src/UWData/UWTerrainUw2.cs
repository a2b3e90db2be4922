/*
 * Holds one 16-bit word per texture from a UW2 terrain file and splits it into class, flow and
 * mark fields on request; the words are read once, in the constructor.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    /// The UW2 terrain of terrain.dat as the movement code reads it at run time.
    /// </summary>
    public sealed class UWTerrainUw2
    {
        public const int TextureCount = 256;

        /// <summary>
        /// Bits 6-7 of the word: 1 water, 2 lava, 3 trap_ice.
        /// </summary>
        public const int ClassWater = 1;
        public const int ClassLava = 2;
        public const int ClassIce = 3;

        private const int ClassShift = 6;
        private const int ClassMask = 3;
        private const int FlowShift = 3;
        private const int FlowMask = 7;
        private const int MarkMask = 7;

        private readonly int[] miWords = new int[TextureCount];

        public UWTerrainUw2(byte[] pyFile)
        {
            // Reads only whole words: a short file leaves the remaining textures at 0, and a null
            // file leaves all of them 0, as Word also returns for any index out of range.
            for (int lnTexture = 0; lnTexture < TextureCount
                && 2 * lnTexture + 1 < (pyFile == null ? 0 : pyFile.Length); lnTexture++)
            {
                miWords[lnTexture] = UWBinary.ReadU16(pyFile, 2 * lnTexture);
            }
        }

        public int Word(int piTexture)
        {
            return piTexture < 0 || piTexture >= TextureCount ? 0 : miWords[piTexture];
        }

        public int Class(int piTexture)
        {
            // Word 90 (binary 1011010) gives class 1, flow 3 and mark 2.
            return Word(piTexture) >> ClassShift & ClassMask;
        }

        public int Flow(int piTexture)
        {
            return Word(piTexture) >> FlowShift & FlowMask;
        }

        public int Mark(int piTexture)
        {
            return Word(piTexture) & MarkMask;
        }
    }
}
