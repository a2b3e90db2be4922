using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What is asked of the level being played about its tiles: which tile a world point or an
    /// object is on, the floor's height at a point, which half of a diagonal is open, and what
    /// the floor does to things put on it.
    /// </summary>
    public sealed class UWTileQueries
    {
        private readonly Func<UWLevel> mFLevel;
        private readonly Func<DataImport> mFData;

        // Both are asked on each use, so the queries follow the loader to another level.
        public UWTileQueries(Func<UWLevel> pFLevel, Func<DataImport> pFData)
        {
            mFLevel = pFLevel;
            mFData = pFData;
        }

        public UWLevel Level => mFLevel != null ? mFLevel() : null;

        public DataImport Data => mFData != null ? mFData() : null;

        public UWTile GetTile(int piTileX, int piTileY)
        {
            UWLevel lOLevel = Level;
            return lOLevel != null ? lOLevel.GetTile(piTileX, piTileY) : null;
        }

        /// <summary>The tile whose list holds the object: its own tile first, else any; null when none does.</summary>
        public UWTile FindTileHolding(UWObject pOObject)
        {
            UWLevel lOLevel = Level;
            if (pOObject == null || lOLevel == null || lOLevel.TileData == null)
            {
                return null;
            }
            UWTile lOOwn = lOLevel.GetTile(pOObject.TileX, pOObject.TileY);
            if (lOOwn != null && lOOwn.ObjectsInTile.Contains(pOObject))
            {
                return lOOwn;
            }
            foreach (UWTile lOTile in lOLevel.TileData)
            {
                if (lOTile != null && lOTile.ObjectsInTile.Contains(pOObject))
                {
                    return lOTile;
                }
            }
            return null;
        }

        public bool IsWaterTile(UWTile pOTile)
        {
            return fFloorIs(pOTile, UWTerrain.TerrainType.Water);
        }

        /// <summary>Whether a thing put on the tile is lost at once: a lava floor burns it up.</summary>
        public bool TileSwallows(UWTile pOTile, UWObject pOObject)
        {
            return pOObject != null && fFloorIs(pOTile, UWTerrain.TerrainType.Lava)
                && pOObject.ZPos <= (pOTile.FloorHeight >> 1);
        }

        /// <summary>The object's radius in eighths from COMOBJ.DAT; 0 without the table or an entry.</summary>
        public int ObjectRadius(int piObjectId)
        {
            UWCommonObjectProperties lOCommon = Data != null ? Data.CommonObjectProperties : null;
            return lOCommon != null && lOCommon.TryGet(piObjectId, out UWCommonObjectProperties.Entry lOEntry) ? lOEntry.Radius : 0;
        }

        /// <summary>Whether an object of this id would be taken by a cull judged at this range.</summary>
        public bool Culls(int piObjectId, int piRange)
        {
            UWLevel lOLevel = Level;
            return UWObjectLimitRules.Culls(new UWObject((ushort)piObjectId), piRange,
                Data != null ? Data.CommonObjectProperties : null, lOLevel != null ? lOLevel.Masterlist : null);
        }

        private bool fFloorIs(UWTile pOTile, UWTerrain.TerrainType peTerrain)
        {
            UWTerrain lOTerrain = Data != null ? Data.Terrain : null;
            return pOTile != null && lOTerrain != null && ((int)lOTerrain.GetFloorTerrain(pOTile.TextureFloor) & 0xF0) == (int)peTerrain;
        }

        public static UWTilePos WorldToTile(float pfWorldX, float pfWorldZ)
        {
            return new UWTilePos(WorldToEighths(pfWorldX) >> 3, WorldToEighths(pfWorldZ) >> 3);
        }

        /// <summary>The eighth a world coordinate falls in, counted from the map's edge: 172 is eighth 21.</summary>
        public static int WorldToEighths(float pfWorld)
        {
            return (int)Math.Floor(pfWorld / UWUnits.EighthWorldSize);
        }

        /// <summary>The eighth within its tile, 0..7.</summary>
        public static int WorldToEighthFloor(float pfWorld)
        {
            return WorldToEighths(pfWorld) & 7;
        }

        /// <summary>
        /// Whether an eighth of a tile is open: none of a solid tile, all of an open or sloped one,
        /// and the named corner's half of a diagonal (the diagonal itself counting as open). Y runs
        /// north.
        /// </summary>
        public static bool IsSubTileInOpenHalf(UWTile.TileTypeEnum peType, int piEighthX, int piEighthY)
        {
            switch (peType)
            {
                case UWTile.TileTypeEnum.solid:
                    return false;
                case UWTile.TileTypeEnum.diagonal_se:
                    return piEighthX >= piEighthY;
                case UWTile.TileTypeEnum.diagonal_sw:
                    return piEighthX + piEighthY <= 7;
                case UWTile.TileTypeEnum.diagonal_ne:
                    return piEighthX + piEighthY >= 7;
                case UWTile.TileTypeEnum.diagonal_nw:
                    return piEighthY >= piEighthX;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The floor's world height at a point of the tile: its step, and on a slope the part of
        /// the tile's rise (Slope) the point has climbed towards the high side.
        /// </summary>
        public static float FloorHeightAt(UWTile pOTile, float pfWorldX, float pfWorldZ, int piTileX, int piTileY)
        {
            float lfFloor = UWUnits.ZPosToWorld(pOTile.FloorHeight >> 1);
            float lfAlongX = Math.Clamp(pfWorldX / UWUnits.TileWorldSize - piTileX, 0f, 1f);
            float lfAlongY = Math.Clamp(pfWorldZ / UWUnits.TileWorldSize - piTileY, 0f, 1f);
            switch (pOTile.TileType)
            {
                case UWTile.TileTypeEnum.slope_n: return lfFloor + pOTile.Slope * lfAlongY;
                case UWTile.TileTypeEnum.slope_s: return lfFloor + pOTile.Slope * (1f - lfAlongY);
                case UWTile.TileTypeEnum.slope_e: return lfFloor + pOTile.Slope * lfAlongX;
                case UWTile.TileTypeEnum.slope_w: return lfFloor + pOTile.Slope * (1f - lfAlongX);
                default: return lfFloor;
            }
        }
    }
}
