using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What one look ahead draws, for the exploration scan (UWExplorationRules.EvaluateSweep): the
    /// tiles of the band in front of the player, rung by rung up to the depth the light reaches,
    /// each drawn when it lies within the view's quarter turn and no solid tile stands between it
    /// and the player, and the shade each rung is drawn in.
    /// </summary>
    public sealed class UWRenderSweep
    {
        private const int Band = UWExplorationRules.RenderBandHalfWidth;

        /// <summary>The steps of the line looked along to a tile, per tile.</summary>
        private const int LineSteps = 4;

        private readonly bool[,] mbDrawn;
        private readonly byte[] myShades;

        /// <summary>The deepest rung drawn.</summary>
        public int Depth { get; }

        /// <summary>The map index step one tile ahead, and one tile to the right.</summary>
        public int AheadStep { get; }
        public int RightStep { get; }

        /// <summary>The map index (row times 64 plus column) of the player's tile.</summary>
        public int PlayerTileIndex { get; }

        private UWRenderSweep(int piDepth, int piAheadStep, int piRightStep, int piPlayerTileIndex, byte[] pyShades)
        {
            Depth = piDepth;
            AheadStep = piAheadStep;
            RightStep = piRightStep;
            PlayerTileIndex = piPlayerTileIndex;
            myShades = pyShades;
            mbDrawn = new bool[piDepth + 1, Band * 2 + 1];
        }

        /// <summary>Whether the tile piAcross to the right on rung piDepth is drawn.</summary>
        public bool IsDrawn(int piDepth, int piAcross)
        {
            return piDepth >= 0 && piDepth <= Depth && Math.Abs(piAcross) <= Band && mbDrawn[piDepth, piAcross + Band];
        }

        /// <summary>The shade (0 bright to 15 dark) rung piDepth is drawn in; dark without a shade table.</summary>
        public int GetShade(int piDepth, int piAcross)
        {
            if (myShades == null) return UWShades.Darkest;
            return myShades[Math.Max(0, Math.Min(myShades.Length - 1, piDepth))];
        }

        /// <summary>
        /// The sweep from a tile facing a quadrant (0 north, 1 east, 2 south, 3 west) at a light
        /// level, no deeper than piDepth nor than the light lets the player see.
        /// </summary>
        public static UWRenderSweep Build(UWLevel pOLevel, UWTilePos pOTile, int piQuadrant, int piDepth, UWShades pOShades, int piLightLevel)
        {
            UWTilePos lOAhead = UWExplorationRules.ForwardOfQuadrant(piQuadrant);
            UWTilePos lORight = UWExplorationRules.RightOf(lOAhead);
            int liDepth = Math.Max(0, Math.Min(piDepth, UWExplorationRules.RenderBandMaxDepth));
            UWShades.Entry lOEntry = default(UWShades.Entry);
            if (pOShades != null && pOShades.TryGet(piLightLevel, ref lOEntry))
            {
                liDepth = Math.Max(0, Math.Min(liDepth, lOEntry.ViewingDistance));
            }
            UWRenderSweep lOSweep = new UWRenderSweep(liDepth, lOAhead.Y * UWTilePos.MapSize + lOAhead.X, lORight.Y * UWTilePos.MapSize + lORight.X,
                pOTile.Index, pOShades != null ? pOShades.GetShadeTable(piLightLevel, false) : null);
            if (pOLevel == null)
            {
                return lOSweep;
            }
            for (int liRung = 0; liRung <= liDepth; liRung++)
            {
                // The view takes in a quarter turn: a rung is as wide each side as it is deep, and the
                // player's own rung shows the tiles beside.
                int liWidth = Math.Min(Band, liRung + 1);
                for (int liAcross = -liWidth; liAcross <= liWidth; liAcross++)
                {
                    int liX = pOTile.X + liRung * lOAhead.X + liAcross * lORight.X;
                    int liY = pOTile.Y + liRung * lOAhead.Y + liAcross * lORight.Y;
                    lOSweep.mbDrawn[liRung, liAcross + Band] = new UWTilePos(liX, liY).IsOnMap && fInSight(pOLevel, pOTile.X, pOTile.Y, liX, liY);
                }
            }
            return lOSweep;
        }

        /// <summary>No solid tile stands on the line between the two tiles' middles (the ends themselves do not count).</summary>
        private static bool fInSight(UWLevel pOLevel, int piFromX, int piFromY, int piToX, int piToY)
        {
            int liSteps = Math.Max(Math.Abs(piToX - piFromX), Math.Abs(piToY - piFromY)) * LineSteps;
            for (int liStep = 1; liStep < liSteps; liStep++)
            {
                double ldX = piFromX + 0.5 + (piToX - piFromX) * (double)liStep / liSteps;
                double ldY = piFromY + 0.5 + (piToY - piFromY) * (double)liStep / liSteps;
                int liX = (int)Math.Floor(ldX);
                int liY = (int)Math.Floor(ldY);
                if ((liX == piFromX && liY == piFromY) || (liX == piToX && liY == piToY))
                {
                    continue;
                }
                UWTile lOTile = pOLevel.GetTile(liX, liY);
                if (lOTile == null || lOTile.TileType == UWTile.TileTypeEnum.solid)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
