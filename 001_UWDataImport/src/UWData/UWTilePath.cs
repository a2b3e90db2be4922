using System;

namespace UWDataImport.UWData
{
    /// <summary>Whether the straight line between two points of a level passes through open space.</summary>
    public static class UWTilePath
    {
        /// <summary>The ceiling's height: sixteen steps of eight.</summary>
        public const int CeilingZPos = 128;

        /// <summary>
        /// Points are in eighths across (X, Y) and ZPos up. The line is walked an eighth at a time
        /// along its longer axis; every eighth on it must be open (UWTileQueries.IsSubTileInOpenHalf)
        /// and the line there above the floor and below the ceiling. A point off the map is never seen.
        /// </summary>
        public static bool TestBetweenPoints(UWTile[] pOTiles, int piX0, int piY0, int piZ0, int piX1, int piY1, int piZ1)
        {
            if (pOTiles == null)
            {
                return false;
            }
            int liSteps = Math.Max(Math.Abs(piX1 - piX0), Math.Abs(piY1 - piY0));
            for (int liStep = 0; liStep <= liSteps; liStep++)
            {
                float lfAlong = liSteps == 0 ? 0f : (float)liStep / liSteps;
                int liX = piX0 + (int)Math.Round((piX1 - piX0) * lfAlong);
                int liY = piY0 + (int)Math.Round((piY1 - piY0) * lfAlong);
                float lfZ = piZ0 + (piZ1 - piZ0) * lfAlong;
                UWTilePos lOPos = new UWTilePos(liX >> 3, liY >> 3);
                UWTile lOTile = lOPos.IsOnMap && lOPos.Index < pOTiles.Length ? pOTiles[lOPos.Index] : null;
                if (lOTile == null || !UWTileQueries.IsSubTileInOpenHalf(lOTile.TileType, liX & 7, liY & 7))
                {
                    return false;
                }
                if (lfZ < (lOTile.FloorHeight >> 1) || lfZ > CeilingZPos)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
