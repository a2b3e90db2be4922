using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Exploration scan of the tiles ahead of the player: a band ±16 tiles wide swept
    /// over the rendered depth marks tiles seen, and drawn tiles bright enough
    /// (shade below 8) as visited with their display type.
    /// </summary>
    public static class UWExplorationRules
    {
        public const int RenderBandHalfWidth = 16;  // left 16 .. right -16
        public const int RenderBandMaxDepth = 16;   // deepest rung
        public const int DiscoverShadeLimit = 8;
        public const int ExplorationMaxCharacterLevel = 16;

        /// <summary>
        /// Forward step by quadrant: 0 is (0, 1), 1 is (1, 0), 2 is (0, -1), 3 is (-1, 0).
        /// </summary>
        public static UWTilePos ForwardOfQuadrant(int piQuadrant)
        {
            switch (piQuadrant & 3)
            {
                case 0: return new UWTilePos(0, 1);
                case 1: return new UWTilePos(1, 0);
                case 2: return new UWTilePos(0, -1);
                default: return new UWTilePos(-1, 0);
            }
        }

        /// <summary>
        /// Rotates forward a quarter turn clockwise. For example, (0, 1) gives (1, 0).
        /// </summary>
        public static UWTilePos RightOf(UWTilePos pOForward) { return new UWTilePos(pOForward.Y, -pOForward.X); }

        /// <summary>
        /// Applies one sweep: drawn tiles are marked seen, or visited with their display
        /// type when bright enough; undrawn tiles are marked seen. Returns the number of
        /// undrawn tiles ahead that were newly marked.
        /// </summary>
        public static int EvaluateSweep(UWLevel pOLevel, UWRenderSweep pOSweep, Func<int, int, int> pFGetDisplayType = null, bool pbWritesDrawn = true)
        {
            if (pOLevel == null || pOSweep == null) { return 0; }

            int iNewly = 0;
            // Row -1 is the row behind the player. It is only marked seen and never counted.
            for (int d = -1; d <= pOSweep.Depth; d++)
            {
                for (int i = -RenderBandHalfWidth; i <= RenderBandHalfWidth; i++)
                {
                    int iIndex = pOSweep.PlayerTileIndex + (d * pOSweep.AheadStep) + (i * pOSweep.RightStep);
                    // Indices outside 0..4095 fall off the 64x64 map and are skipped.
                    if ((iIndex & ~0xFFF) != 0) { continue; }

                    // X is the low 6 bits and Y the rest. For example, index 130 gives (2, 2).
                    int iX = iIndex & 0x3F, iY = iIndex >> 6;
                    if (d >= 0 && pOSweep.IsDrawn(d, i))
                    {
                        // When pbWritesDrawn is false, drawn tiles are left untouched.
                        if (pbWritesDrawn)
                        {
                            if (pFGetDisplayType != null && IsBrightEnoughToDiscover(pOSweep.GetShade(d, i)))
                            {
                                pOLevel.MarkTileVisited(iX, iY, pFGetDisplayType(iX, iY));
                            }
                            else
                            {
                                pOLevel.MarkTileSeen(iX, iY);
                            }
                        }
                    }
                    else
                    {
                        // A tile counts only when MarkTileSeen returns true and it lies at or
                        // ahead of the player.
                        if (pOLevel.MarkTileSeen(iX, iY) && d >= 0) { iNewly++; }
                    }
                }
            }
            return iNewly;
        }

        public static bool IsBrightEnoughToDiscover(int piShade) { return piShade < DiscoverShadeLimit; }

        // counter * weight / 10, below the maximum character level
        public static int GetExperience(int piCounter, int piWeight, int piCharacterLevel)
        {
            // Gives 0 for a non-positive counter or a level outside 1..15. For example, counter 7
            // and weight 3 give 21/10 = 2.
            if (piCounter <= 0 || piCharacterLevel < 1 || piCharacterLevel >= ExplorationMaxCharacterLevel) { return 0; }
            return (piCounter * piWeight) / 10;
        }
    }
}
