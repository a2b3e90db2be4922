/*
 * Decides whether an object fits at a position measured in eighths of a tile, and picks a nearby
 * spot where it does. FitsAtEighths checks one point: its tile must exist, the point must lie in
 * the open part of that tile, and the floor there may rise at most FloorHeightTolerance above the
 * given height. FootprintFits applies that test over a square of points around the position, and
 * TryScatter passes it, combined with an optional caller test, to UWScatterRules.TryPickSpot.
 */
using System;

namespace UWDataImport.UWData
{
    public static class UWPlacement
    {
        public const int MinRadius = 1;

        public const int MaxRadius = 3;

        public const float FloorHeightTolerance = 1f;

        /// <summary>
        /// Keeps radii between 1 and 3, so 0 becomes 1 and 5 becomes 3.
        /// </summary>
        public static int ClampRadius(int piRadius)
        {
            if (piRadius < MinRadius) { return MinRadius; }
            return piRadius > MaxRadius ? MaxRadius : piRadius;
        }

        /// <summary>
        /// A null query source or a negative id gives radius 0, which is clamped to 1.
        /// </summary>
        public static int PlacementRadius(UWTileQueries pOQueries, int piObjectId)
        {
            return ClampRadius(pOQueries == null || piObjectId < 0 ? 0 : pOQueries.ObjectRadius(piObjectId));
        }

        /// <summary>
        /// The low three bits give the position within the tile and the rest gives the tile, so x
        /// 21 is tile 2, eighth 5.
        /// </summary>
        public static bool FitsAtEighths(UWLevel pOLevel, int piX, int piY, float pfPointHeight)
        {
            int liTileX = piX >> 3;
            int liTileY = piY >> 3;
            UWTile lOTile = pOLevel == null ? null : pOLevel.GetTile(liTileX, liTileY);
            if (lOTile == null
                || !UWTileQueries.IsSubTileInOpenHalf(lOTile.TileType, piX & 7, piY & 7))
            {
                return false;
            }
            return UWTileQueries.FloorHeightAt(lOTile, UWUnits.EighthsToWorldAxis(piX), UWUnits.EighthsToWorldAxis(piY), liTileX, liTileY) <= pfPointHeight + FloorHeightTolerance;
        }

        /// <summary>
        /// Tests every point of a (2r + 1)-wide square, 49 points for radius 3, and stops at the
        /// first failure; the points may fall in neighbouring tiles.
        /// </summary>
        public static bool FootprintFits(UWLevel pOLevel, int piX, int piY, int piRadius, float pfPointHeight)
        {
            for (int liDY = -piRadius; liDY <= piRadius; liDY++)
            {
                for (int liDX = -piRadius; liDX <= piRadius; liDX++)
                {
                    if (!FitsAtEighths(pOLevel, piX + liDX, piY + liDY, pfPointHeight))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Without queries there is no level, so every spot fails.
        /// </summary>
        public static bool TryScatter(UWTileQueries pOQueries, int piCentreX, int piCentreY, int piRadiusEighths, int piObjectRadius, float pfPointHeight, Func<int, int, bool> pbAlsoFits, out int piX, out int piY, bool pbStayCentered = false)
        {
            UWLevel lOLevel = pOQueries == null ? null : pOQueries.Level;
            return UWScatterRules.TryPickSpot(piCentreX, piCentreY, piRadiusEighths,
                (piAtX, piAtY) => FootprintFits(lOLevel, piAtX, piAtY, piObjectRadius, pfPointHeight)
                    && (pbAlsoFits == null || pbAlsoFits(piAtX, piAtY)), out piX, out piY, pbStayCentered);
        }
    }
}
