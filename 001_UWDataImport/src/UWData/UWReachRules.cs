using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// How far the hand reaches: the squared distance in eighths of a tile for using, taking and
    /// looking (inventory.reach in the rules), the height band above and below the feet, and the
    /// terrain between the player and what is reached for.
    /// </summary>
    public static class UWReachRules
    {
        public const int UseDistanceSquared = 144;
        public const int PoleDistanceSquared = 400;
        public const int LookDetailDistanceSquared = 72;
        public const int ReachAbove = 24;
        public const int ReachBelow = 12;

        /// <summary>
        /// Telekinesis reaches eight tiles (64 eighths).
        /// </summary>
        public const int TelekinesisDistanceSquared = 64 * 64;

        // Height steps to a floor level, and the eye's drop per eight steps of the swim counter
        // past its threshold.
        public const int StepsPerFloorLevel = 8;
        public const int SwimLoweringShift = 3;

        // Terrain classes (UWTerrainUw2.Class; the first game's class nibble) a hand cannot reach
        // into without a pole.
        public const int WaterClass = 1;
        public const int LavaClass = 2;

        public static int GetDistanceSquared(bool pbUsingPole, bool pbTelekinesis)
        {
            if (pbTelekinesis)
            {
                return TelekinesisDistanceSquared;
            }
            UWRulesInventory.ReachRules lORules = UWRules.Current.Inventory.Reach;
            return pbUsingPole ? lORules.PoleDistanceSquared : lORules.UseDistanceSquared;
        }

        public static int GetPickupDistanceSquared(bool pbTelekinesis)
        {
            return GetDistanceSquared(false, pbTelekinesis);
        }

        // A tile and its fine place (0 to 7) in eighths: tile 4, place 5 gives 37.
        public static int ToEighths(int piTile, int piFine)
        {
            return (piTile << 3) + (piFine & 7);
        }

        /// <summary>
        /// Within the squared distance across and within the height band: no more than
        /// ReachAbove steps over the feet and ReachBelow under them; a pole reaches as far again
        /// below.
        /// </summary>
        public static bool CanReach(int piPlayerX, int piPlayerY, int piPlayerZ, int piTargetX, int piTargetY,
            int piTargetZ, int piDistanceSquared, bool pbUsingPole)
        {
            long llDx = piTargetX - piPlayerX;
            long llDy = piTargetY - piPlayerY;
            if (llDx * llDx + llDy * llDy > piDistanceSquared)
            {
                return false;
            }
            UWRulesInventory.ReachRules lORules = UWRules.Current.Inventory.Reach;
            int liBelow = pbUsingPole ? 2 * lORules.Below : lORules.Below;
            return piTargetZ - piPlayerZ <= lORules.Above && piPlayerZ - piTargetZ <= liBelow;
        }

        /// <summary>
        /// Whether the ground between two tiles keeps the hand off: a tile on the way whose floor
        /// (or footbridge) rises above both the feet's reach and the target, or a target lying in
        /// water or lava below its surface without a pole in hand. The functions give a tile's
        /// floor height (0 to 15), its terrain class and its footbridge height (-1 for none).
        /// </summary>
        public static bool IsBlockedByTerrain(int piPlayerTileX, int piPlayerTileY, int piPlayerZ,
            int piTargetTileX, int piTargetTileY, int piTargetZ, int piDistanceSquared, bool pbUsingPole,
            Func<int, int, int> pfFloorHeight, Func<int, int, int> pfTerrainClass, Func<int, int, int> pfBridgeZ)
        {
            int liAbove = UWRules.Current.Inventory.Reach.Above;
            int liTop = Math.Max(piPlayerZ + liAbove, piTargetZ);
            int liDx = piTargetTileX - piPlayerTileX;
            int liDy = piTargetTileY - piPlayerTileY;
            int liSteps = Math.Max(Math.Abs(liDx), Math.Abs(liDy));
            // The tiles strictly between the two, along the straight line.
            for (int liStep = 1; liStep < liSteps; liStep++)
            {
                int liX = piPlayerTileX + (int)Math.Round((double)liDx * liStep / liSteps);
                int liY = piPlayerTileY + (int)Math.Round((double)liDy * liStep / liSteps);
                if (fSurface(liX, liY, pfFloorHeight, pfBridgeZ) > liTop)
                {
                    return true;
                }
            }
            if (pbUsingPole || pfTerrainClass == null)
            {
                return false;
            }
            int liClass = pfTerrainClass(piTargetTileX, piTargetTileY);
            return (liClass == WaterClass || liClass == LavaClass)
                && pfBridgeZ?.Invoke(piTargetTileX, piTargetTileY) < 0
                && piTargetZ <= fSurface(piTargetTileX, piTargetTileY, pfFloorHeight, null);
        }

        /// <summary>
        /// How far the eye sinks while swimming: nothing up to the swim counter's threshold, then a
        /// step per eight; the counter at 96 gives 2.
        /// </summary>
        public static int SwimLowering(int piSwimCounter)
        {
            return piSwimCounter > UWSwimViewRules.SwayThreshold
                ? (piSwimCounter - UWSwimViewRules.SwayThreshold) >> SwimLoweringShift : 0;
        }

        // The height a tile offers: its footbridge when it has one, else its floor.
        private static int fSurface(int piX, int piY, Func<int, int, int> pfFloorHeight, Func<int, int, int> pfBridgeZ)
        {
            int liBridge = pfBridgeZ != null ? pfBridgeZ(piX, piY) : -1;
            if (liBridge >= 0)
            {
                return liBridge;
            }
            return pfFloorHeight != null ? pfFloorHeight(piX, piY) * StepsPerFloorLevel : 0;
        }
    }
}
