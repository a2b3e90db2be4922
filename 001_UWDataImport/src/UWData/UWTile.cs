using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One square of a level's 64x64 map, decoded from its 32-bit tile word: bits 0-3 type, 4-7
    /// height, 10-13 floor slot, 16-21 wall slot, 22-31 first object (see UWLevelBlock). The
    /// word itself is kept in RawTileData, and the setters here keep it in step.
    /// </summary>
    public class UWTile
    {
        public enum TileTypeEnum
        {
            solid = 0,
            open = 1,
            diagonal_se = 2,
            diagonal_sw = 3,
            diagonal_ne = 4,
            diagonal_nw = 5,
            slope_n = 6,
            slope_s = 7,
            slope_e = 8,
            slope_w = 9,
            Solid = solid,
            Open = open
        }

        private const uint TypeMask = 0x0F;
        private const uint HeightMask = 0xF0;
        private const int FloorShift = 10;
        private const uint FloorMask = 0x0F;
        private const int WallShift = 16;
        private const uint WallMask = 0x3F;
        private const int FirstObjectShift = UWLevArkLayout.TileFirstObjectShift;

        /// <summary>Where a floor slot starts in the texture table: after the walls in UW1, shared in UW2.</summary>
        public const int Uw1FloorSlotBase = 48;

        public UWTile(int piTileIndex, uint piTileWord, ushort[] pOTextureInfos, bool pbIsUw2)
        {
            X = piTileIndex % 64;
            Z = piTileIndex / 64;
            FloorSlotBase = pbIsUw2 ? 0 : Uw1FloorSlotBase;
            RawTileData = piTileWord;
            Slope = (byte)(TileType >= TileTypeEnum.slope_n ? 16 : 0);
            fLookUpTextures(pOTextureInfos);
        }

        // The column, and the row as the 3D view names it.
        public int X { get; }
        public int Z { get; }

        /// <summary>The tile word as loaded and since changed; the first-object bits are rewritten when saved.</summary>
        public uint RawTileData { get; set; }

        public TileTypeEnum TileType
        {
            get { return (TileTypeEnum)(RawTileData & TypeMask); }
            set { RawTileData = (RawTileData & ~TypeMask) | ((uint)value & TypeMask); }
        }

        /// <summary>The height step shifted up four bits (0..240), so FloorHeight >> 1 is the floor's ZPos.</summary>
        public ushort FloorHeight
        {
            get { return (ushort)(RawTileData & HeightMask); }
            set { RawTileData = (RawTileData & ~HeightMask) | (value & HeightMask); }
        }

        // Raised floors of slopes; set with the type.
        public byte Slope { get; set; }

        public int FloorSlotBase { get; }

        // The texture numbers the slots name in the level's texture table.
        public int TextureFloor { get; private set; }
        public int TextureWall { get; private set; }

        public int FirstObjectIndex => (int)(RawTileData >> FirstObjectShift);

        /// <summary>The objects lying here, first to last as the chain runs.</summary>
        public List<UWObject> ObjectsInTile { get; } = new List<UWObject>();

        public void SetFloorTexture(int piSlot, ushort[] pOTextureInfos)
        {
            RawTileData = (RawTileData & ~(FloorMask << FloorShift)) | (((uint)piSlot & FloorMask) << FloorShift);
            fLookUpTextures(pOTextureInfos);
        }

        public void SetWallTexture(int piSlot, ushort[] pOTextureInfos)
        {
            RawTileData = (RawTileData & ~(WallMask << WallShift)) | (((uint)piSlot & WallMask) << WallShift);
            fLookUpTextures(pOTextureInfos);
        }

        /// <summary>
        /// Follows the chain from the first object through each link and puts the objects here,
        /// on this tile. The pictures were given as the records were read.
        /// </summary>
        public void LoadObjects(List<UWObject> pOMasterlist, UWTextures pOTextures)
        {
            ObjectsInTile.Clear();
            foreach (UWObject lOObject in UWObjectChain.WalkFrom(FirstObjectIndex, pOMasterlist, pOMasterlist.Count, UWLevArkLayout.ObjectCount))
            {
                lOObject.TileX = X;
                lOObject.TileY = Z;
                ObjectsInTile.Add(lOObject);
            }
        }

        private void fLookUpTextures(ushort[] pOTextureInfos)
        {
            if (pOTextureInfos == null)
            {
                return;
            }
            int liFloor = FloorSlotBase + (int)((RawTileData >> FloorShift) & FloorMask);
            int liWall = (int)((RawTileData >> WallShift) & WallMask);
            // A slot past a short table keeps the texture it had.
            if (liFloor < pOTextureInfos.Length) TextureFloor = pOTextureInfos[liFloor];
            if (liWall < pOTextureInfos.Length) TextureWall = pOTextureInfos[liWall];
        }
    }

    /// <summary>Tile types under the names the creature code uses.</summary>
    public static class TileTypes
    {
        public const UWTile.TileTypeEnum SOLID_SOLID = UWTile.TileTypeEnum.solid;
    }
}
