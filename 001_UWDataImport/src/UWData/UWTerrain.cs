using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// TERRAIN.DAT: what each texture is underfoot or on a wall. The first game keeps a word per
    /// wall texture and then one per floor texture, the class in bits 4 to 7 of the low byte; the
    /// second game keeps one word per texture, read by UWTerrainUw2.
    /// </summary>
    public sealed class UWTerrain
    {
        public const string FileName = "TERRAIN.DAT";
        public const int TexturesPerKind = 256;

        /// <summary>
        /// The terrain words of the first game; the second game's classes (water 1, lava 2, ice 3)
        /// give the same values when moved up four bits.
        /// </summary>
        public enum TerrainType
        {
            Normal = 0,
            // The mark of the surface the key of infinity is used on.
            InfinityMachineSurface = 0x0B,
            Water = 0x10,
            Lava = 0x20,
            Ice = 0x30
        }

        private const int ClassMask = 0xF0;

        private readonly int[] miWalls = new int[TexturesPerKind];
        private readonly int[] miFloors = new int[TexturesPerKind];

        public UWTerrain(string psDataPath, UWGame peGame)
        {
            string lsPath = string.IsNullOrEmpty(psDataPath) ? null : Path.Combine(psDataPath, FileName);
            byte[] lyFile = lsPath != null && File.Exists(lsPath) ? File.ReadAllBytes(lsPath) : null;
            if (lyFile == null)
            {
                return;
            }
            IsLoaded = true;
            if (peGame == UWGame.Uw2)
            {
                Uw2 = new UWTerrainUw2(lyFile);
                return;
            }
            // A short file leaves the textures past its end normal.
            for (int liTexture = 0; liTexture < TexturesPerKind; liTexture++)
            {
                miWalls[liTexture] = UWBinary.Read16OrZero(lyFile, 2 * liTexture);
                miFloors[liTexture] = UWBinary.Read16OrZero(lyFile, 2 * (TexturesPerKind + liTexture));
            }
        }

        public bool IsLoaded { get; }

        // The second game's table; null in the first game.
        public UWTerrainUw2 Uw2 { get; }

        public TerrainType GetFloorTerrain(int piTexture)
        {
            if (Uw2 != null)
            {
                return (TerrainType)(Uw2.Class(piTexture) << 4);
            }
            return (TerrainType)fAt(miFloors, piTexture);
        }

        public TerrainType GetWallTerrain(int piTexture)
        {
            if (Uw2 != null)
            {
                return (TerrainType)(Uw2.Class(piTexture) << 4);
            }
            return (TerrainType)fAt(miWalls, piTexture);
        }

        // Only the class counts, so a water floor with other marks is still water.
        public bool IsWaterFloor(int piTexture)
        {
            return ((int)GetFloorTerrain(piTexture) & ClassMask) == (int)TerrainType.Water;
        }

        private static int fAt(int[] piWords, int piTexture)
        {
            return piTexture >= 0 && piTexture < TexturesPerKind ? piWords[piTexture] : 0;
        }
    }
}
