using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The world's measures against the game's: a tile is 64 world units across and eight
    /// eighths, so an eighth is 8 units; a height (ZPos) step is 2 units, and the original's
    /// fine height counts eight to a ZPos step.
    /// </summary>
    public static class UWUnits
    {
        public const float TileWorldSize = 64f;
        public const float EighthWorldSize = TileWorldSize / 8f;
        public const float ZPosWorldSize = 2f;
        public const int OriginalPerZPos = 8;

        /// <summary>The middle of an eighth, counted from the map's edge: eighth 21 is at 172.</summary>
        public static float EighthsToWorldAxis(int piEighths)
        {
            return (piEighths + 0.5f) * EighthWorldSize;
        }

        public static float SubTileToWorldAxis(int piTile, int piEighth)
        {
            return EighthsToWorldAxis((piTile << 3) + piEighth);
        }

        public static float TileCentreToWorldAxis(int piTile)
        {
            return (piTile + 0.5f) * TileWorldSize;
        }

        public static float ZPosToWorld(int piZPos)
        {
            return piZPos * ZPosWorldSize;
        }

        public static int WorldToZPos(float pfWorldY)
        {
            return RoundToInt(pfWorldY / ZPosWorldSize);
        }

        /// <summary>A world height in the original's fine units, eight to a ZPos step.</summary>
        public static int WorldHeightToOriginal(float pfWorldY)
        {
            return RoundToInt(pfWorldY / ZPosWorldSize * OriginalPerZPos);
        }

        /// <summary>Nearest whole number, halves to the even one.</summary>
        public static int RoundToInt(float pfValue)
        {
            return (int)Math.Round(pfValue);
        }

        /// <summary>The value wrapped into 0..length: -30 in 360 is 330.</summary>
        public static float Repeat(float pfValue, float pfLength)
        {
            return Math.Clamp(pfValue - (float)Math.Floor(pfValue / pfLength) * pfLength, 0f, pfLength);
        }
    }
}
