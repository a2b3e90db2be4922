using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Whether a creature can go from a tile to the next, set up for one creature at a time
    /// (SetCreature): a walker climbs one floor step, or two by jumping when it can leap, and
    /// drops any depth; a swimmer keeps to water; a flier goes over anything but rock. Neither
    /// walker nor swimmer enters lava, and nobody a tile too low for its height.
    /// </summary>
    public sealed class UWTileTraverse
    {
        /// <summary>
        /// One move between neighbouring tiles, the triple of from, to and height: false when it
        /// cannot be made, else the floor step arrived at and whether it took a jump.
        /// </summary>
        public delegate bool Test(int piFromX, int piFromY, int piFromHeight, int piToX, int piToY, out int piToHeight, out bool pbJump);

        public const int ClimbSteps = 1;
        public const int JumpSteps = 2;
        private const int CeilingSteps = 16;

        private readonly UWLevel mOLevel;
        private readonly UWTerrain mOTerrain;
        private UWCreatureMotion.Kind meKind;
        private int miHeight;
        private bool mbLeaps;

        public UWTileTraverse(UWLevel pOLevel, UWTerrain pOTerrain)
        {
            mOLevel = pOLevel;
            mOTerrain = pOTerrain;
            Triple = fTest;
        }

        public Test Triple { get; }

        /// <summary>The creature the moves are judged for: how it moves, its height in ZPos and whether it leaps.</summary>
        public void SetCreature(UWCreatureMotion.Kind peKind, int piHeight, bool pbLeaps)
        {
            meKind = peKind;
            miHeight = piHeight;
            mbLeaps = pbLeaps;
        }

        private bool fTest(int piFromX, int piFromY, int piFromHeight, int piToX, int piToY, out int piToHeight, out bool pbJump)
        {
            piToHeight = piFromHeight;
            pbJump = false;
            UWTile lOTile = mOLevel != null ? mOLevel.GetTile(piToX, piToY) : null;
            if (lOTile == null || lOTile.TileType == UWTile.TileTypeEnum.solid)
            {
                return false;
            }
            int liFloor = lOTile.FloorHeight >> 4;
            // The creature must fit under the ceiling standing on the floor.
            if ((liFloor << 3) + miHeight > CeilingSteps << 3)
            {
                return false;
            }
            UWTerrain.TerrainType eTerrain = mOTerrain != null
                ? (UWTerrain.TerrainType)((int)mOTerrain.GetFloorTerrain(lOTile.TextureFloor) & 0xF0)
                : UWTerrain.TerrainType.Normal;
            switch (meKind)
            {
                case UWCreatureMotion.Kind.Flier:
                    piToHeight = Math.Max(piFromHeight, liFloor);
                    return true;
                case UWCreatureMotion.Kind.Swimmer:
                    piToHeight = liFloor;
                    return eTerrain == UWTerrain.TerrainType.Water;
                default:
                    if (eTerrain == UWTerrain.TerrainType.Water || eTerrain == UWTerrain.TerrainType.Lava)
                    {
                        return false;
                    }
                    int liRise = liFloor - piFromHeight;
                    pbJump = liRise > ClimbSteps;
                    piToHeight = liFloor;
                    return liRise <= ClimbSteps || (mbLeaps && liRise <= JumpSteps);
            }
        }
    }
}
