namespace UWDataImport.UWData
{
    /// <summary>
    /// A second-game level's texture map (its LEV.ARK block): 64 16-bit numbers of T64.TR, the
    /// textures the level's walls and floors use, then the six door textures as bytes.
    /// </summary>
    public sealed class UWTextureMapUw2
    {
        public const int TextureCount = 64;
        public const int DoorCount = 6;
        public const int Size = TextureCount * 2 + DoorCount;

        public ushort[] Textures { get; } = new ushort[TextureCount];

        public byte[] Doors { get; } = new byte[DoorCount];

        /// <summary>The map in a block; null for a missing or short block.</summary>
        public static UWTextureMapUw2 Read(byte[] pyBlock)
        {
            if (pyBlock == null || pyBlock.Length < Size) return null;
            UWTextureMapUw2 lOMap = new UWTextureMapUw2();
            for (int liAt = 0; liAt < TextureCount; liAt++)
            {
                lOMap.Textures[liAt] = UWBinary.ReadU16(pyBlock, liAt * 2);
            }
            System.Array.Copy(pyBlock, TextureCount * 2, lOMap.Doors, 0, DoorCount);
            return lOMap;
        }
    }
}
