using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Moves a creature's body over the tiles of a level: one step along its heading at its
    /// speed, eighth by eighth, stopped by rock, by floors too high to climb, by closed doors,
    /// and by the terrain its kind cannot enter. A walker stands on the floor; a swimmer keeps to
    /// water; a flier keeps its height.
    /// </summary>
    public sealed class UWCreatureMotion
    {
        public enum Kind
        {
            Land,
            Swimmer,
            Flier,
        }

        // Once a lava-proof flier has moved, every flier counts lava as costly terrain.
        public const bool LavaProofSpreadsToKind = true;

        // Speed is in eighths per eight ticks: speed 8 at interval 1 moves one eighth.
        private const int SpeedShift = 3;
        // A walker climbs at most this many heights (one floor level) in one eighth.
        private const int ClimbZPos = 8;
        private const int TopZPos = 127;
        private const int EighthsPerTile = 8;

        private readonly UWLevel mOLevel;
        private readonly UWTerrain mOTerrain;

        public UWCreatureMotion(UWLevel pOLevel, UWTerrain pOTerrain)
        {
            mOLevel = pOLevel;
            mOTerrain = pOTerrain;
        }

        public static Kind KindOf(UWObjectClassProperties.Critter pOStats)
        {
            if (pOStats.IsFlier)
            {
                return Kind.Flier;
            }
            return pOStats.IsSwimmer ? Kind.Swimmer : Kind.Land;
        }

        /// <summary>A shove: the body takes the heading and speed given and is lifted by piVz.</summary>
        public static void Push(UWCritterRecord pORecord, int piHeading, int piSpeed, int piVz)
        {
            pORecord.FineHeading = piHeading & 0xFF;
            pORecord.Speed = Math.Clamp(piSpeed, 0, UWNpcRecordCodec.SpeedMask);
            pORecord.ZPos = pORecord.ZPos + piVz;
        }

        /// <summary>
        /// One step of the record's body over its interval. A blocked diagonal slides along the
        /// open axis and turns the heading that way.
        /// </summary>
        public StepResult Step(UWCritterRecord pORecord, int piIndex, Kind peKind)
        {
            StepResult lOStep = default(StepResult);
            if (mOLevel == null || mOLevel.TileData == null)
            {
                return lOStep;
            }
            int liStartTileX = pORecord.TileX;
            int liStartTileY = pORecord.TileY;
            int liEighths = (pORecord.Speed * Math.Max(1, pORecord.Interval) + (1 << (SpeedShift - 1))) >> SpeedShift;
            (float lfSin, float lfCos) = UWHeadings.HeadingByteToDirection(pORecord.FineHeading);
            int liStepX = Math.Sign((int)Math.Round(lfSin * 2f));
            int liStepY = Math.Sign((int)Math.Round(lfCos * 2f));
            int liX = pORecord.X;
            int liY = pORecord.Y;
            int liZ = pORecord.ZPos;
            int liMoved = 0;
            for (int i = 0; i < liEighths; i++)
            {
                if (fTryEnter(liX + liStepX, liY + liStepY, ref liZ, peKind, ref lOStep))
                {
                    liX += liStepX;
                    liY += liStepY;
                    liMoved++;
                    continue;
                }
                lOStep.Collided = true;
                // A diagonal slides along whichever axis is open, and the heading follows.
                if (liStepX != 0 && liStepY != 0)
                {
                    StepResult lOProbe = default(StepResult);
                    int liProbeZ = liZ;
                    if (fTryEnter(liX + liStepX, liY, ref liProbeZ, peKind, ref lOProbe))
                    {
                        liStepY = 0;
                    }
                    else if (fTryEnter(liX, liY + liStepY, ref liProbeZ, peKind, ref lOProbe))
                    {
                        liStepX = 0;
                    }
                    else
                    {
                        break;
                    }
                    lOStep.HeadingDeflected = true;
                    pORecord.FineHeading = liStepX > 0 ? 64 : liStepX < 0 ? 192 : liStepY > 0 ? 0 : 128;
                    i--;
                    continue;
                }
                break;
            }
            lOStep.Stuck = liEighths > 0 && liMoved == 0;
            pORecord.TileX = liX / EighthsPerTile;
            pORecord.TileY = liY / EighthsPerTile;
            pORecord.FineX = liX % EighthsPerTile;
            pORecord.FineY = liY % EighthsPerTile;
            pORecord.ZPos = liZ;
            lOStep.TileChanged = pORecord.TileX != liStartTileX || pORecord.TileY != liStartTileY;

            UWTile lOTile = mOLevel.GetTile(pORecord.TileX, pORecord.TileY);
            if (lOTile != null && peKind != Kind.Flier)
            {
                // Whoever ends in water without swimming drowns; a walker on lava burns.
                lOStep.Drowned = peKind == Kind.Land && fIsTerrain(lOTile, UWTerrain.TerrainType.Water);
                lOStep.LavaBurn = peKind == Kind.Land && fIsTerrain(lOTile, UWTerrain.TerrainType.Lava);
            }
            lOStep.TouchedCeiling = peKind == Kind.Flier && liZ >= TopZPos;
            return lOStep;
        }

        // Whether the body may stand on the eighth given, and at what height.
        private bool fTryEnter(int piX, int piY, ref int piZ, Kind peKind, ref StepResult pOStep)
        {
            if (piX < 0 || piY < 0 || piX >= UWTilePos.MapSize * EighthsPerTile || piY >= UWTilePos.MapSize * EighthsPerTile)
            {
                return false;
            }
            UWTile lOTile = mOLevel.GetTile(piX / EighthsPerTile, piY / EighthsPerTile);
            if (lOTile == null || lOTile.TileType == TileTypes.SOLID_SOLID)
            {
                return false;
            }
            if (fTryDoor(lOTile, ref pOStep))
            {
                return false;
            }
            int liFloor = lOTile.FloorHeight >> 1;
            bool lbWater = fIsTerrain(lOTile, UWTerrain.TerrainType.Water);
            switch (peKind)
            {
                case Kind.Flier:
                    // A flier passes over anything but may not sink into the floor.
                    piZ = Math.Max(piZ, liFloor);
                    return true;
                case Kind.Swimmer:
                    if (!lbWater)
                    {
                        return false;
                    }
                    piZ = liFloor;
                    return true;
                default:
                    if (lbWater || liFloor - piZ > ClimbZPos)
                    {
                        return false;
                    }
                    piZ = liFloor;
                    return true;
            }
        }

        // A closed door on the tile stops the body and is reported by its place in the level.
        private bool fTryDoor(UWTile pOTile, ref StepResult pOStep)
        {
            foreach (UWObject lOObject in pOTile.ObjectsInTile)
            {
                if (lOObject.ID >= UWObjectIds.FirstClosedDoor && lOObject.ID <= UWObjectIds.LastClosedDoor)
                {
                    pOStep.HitObject = true;
                    pOStep.HitClosedDoor = true;
                    pOStep.HitObjectIndex = mOLevel.Masterlist.IndexOf(lOObject);
                    pOStep.HitObjectItemId = lOObject.ID;
                    return true;
                }
            }
            return false;
        }

        private bool fIsTerrain(UWTile pOTile, UWTerrain.TerrainType peTerrain)
        {
            return mOTerrain != null && mOTerrain.GetFloorTerrain(pOTile.TextureFloor) == peTerrain;
        }
    }
}
