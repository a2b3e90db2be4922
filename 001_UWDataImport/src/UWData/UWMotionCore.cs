using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The motion code's view of one spot, in whole units: the mover's footprint at a place in
    /// eighths of a tile and a height (0 to 127), the floors under it, and a record of every body
    /// whose box the footprint touches. A place fits when the tile is open, its floor is no more
    /// than a step up and no solid body stands in the mover's height there.
    /// </summary>
    public sealed class UWMotionCore
    {
        public const int RecordCapacity = 16;
        public const int CeilingZ = 128;
        // A body's box reaches this far past its radius, in eighths.
        public const int BoxPad = 1;

        // Record flags.
        public const int FlagOverlaps = 1;
        public const int FlagBlocks = 2;
        public const int FlagCarries = 4;
        public const int FlagTrigger = 8;
        public const int FlagCreature = 16;
        // Core flags besides the records': the tile is solid, the floor too high, the head
        // through the ceiling.
        public const int FlagSolidTile = 0x100;
        public const int FlagTooHigh = 0x200;
        public const int FlagCeiling = 0x400;

        private const int TriggerClass = UWCharacterMotor.TriggerClass;

        /// <summary>One body the footprint met.</summary>
        public struct Record
        {
            public UWMotionBody Body;
            // From the mover's place to the body's, in eighths.
            public int Dx;
            public int Dy;
            public int Bottom;
            public int Top;
            public int Flags;
        }

        private readonly IUWMotionWorld mIWorld;
        private readonly UWCommonObjectProperties mOProperties;
        private readonly List<UWMotionBody> mOBodies = new List<UWMotionBody>(16);

        public UWMotionCore(IUWMotionWorld pIWorld, UWCommonObjectProperties pOProperties)
        {
            mIWorld = pIWorld;
            mOProperties = pOProperties;
        }

        // The body being moved or tested; its own index is never met as an obstacle.
        public UWMotionBody Mover { get; set; }

        public Record[] Records { get; } = new Record[RecordCapacity];

        // Records filled by the last check.
        public int Count { get; private set; }

        // Records that block the mover.
        public int Overlap { get; private set; }

        // The first blocking record, -1 for none.
        public int First { get; private set; } = -1;

        // The flags that decided the last check: the first blocker's with the core's own.
        public int Flags { get; private set; }

        // Every record's flags together, with the core's own.
        public int AllFlags { get; private set; }

        // The floor under the footprint's centre and the highest under any of it, in height units.
        public int CentreFloor { get; private set; }
        public int MaxFloor { get; private set; }

        /// <summary>
        /// Whether an item fits at a place (eighths of a tile) and height, stepping up at most
        /// piStep onto a floor or a body it can stand on. piFloor is the height it would stand at,
        /// piHeight the item's own height. With pbIgnoreBodies only the tiles count.
        /// </summary>
        public bool CheckIfItemFitsInTile(int piItemId, int piIndex, int piX8, int piY8, int piZ, bool pbIgnoreBodies,
            int piStep, out int piFloor, out int piHeight)
        {
            int liRadius = 1;
            piHeight = 1;
            UWCommonObjectProperties.Entry lOEntry;
            if (mOProperties != null && mOProperties.TryGet(piItemId, out lOEntry))
            {
                liRadius = lOEntry.Radius;
                piHeight = Math.Max(1, lOEntry.Height);
            }
            fClear();
            int liTileX = piX8 >> 3;
            int liTileY = piY8 >> 3;
            int liType, liFloor, liTerrain;
            if (mIWorld == null || !mIWorld.TryGetTile(liTileX, liTileY, out liType, out liFloor, out liTerrain) || (liType & 15) == 0)
            {
                Flags = AllFlags = FlagSolidTile;
                piFloor = 0;
                return false;
            }
            CentreFloor = (liFloor & 15) * UWReachRules.StepsPerFloorLevel;
            MaxFloor = fMaxTileFloor(piX8, piY8, liRadius, CentreFloor);
            if (!pbIgnoreBodies)
            {
                fCollect(piIndex, piX8, piY8, liRadius, piZ, piHeight, piStep);
            }
            piFloor = Math.Max(CentreFloor, MaxFloor);
            if (piFloor > piZ + piStep)
            {
                Flags |= FlagTooHigh;
            }
            if (Math.Max(piZ, piFloor) + piHeight > CeilingZ)
            {
                Flags |= FlagCeiling;
            }
            AllFlags |= Flags;
            return Overlap == 0 && (Flags & (FlagTooHigh | FlagCeiling)) == 0;
        }

        private void fClear()
        {
            Count = 0;
            Overlap = 0;
            First = -1;
            Flags = 0;
            AllFlags = 0;
            CentreFloor = 0;
            MaxFloor = 0;
        }

        // The highest floor of the open tiles the footprint reaches into.
        private int fMaxTileFloor(int piX8, int piY8, int piRadius, int piFloor)
        {
            int liMax = piFloor;
            for (int liY = (piY8 - piRadius) >> 3; liY <= (piY8 + piRadius) >> 3; liY++)
            {
                for (int liX = (piX8 - piRadius) >> 3; liX <= (piX8 + piRadius) >> 3; liX++)
                {
                    int liType, liFloor, liTerrain;
                    if (mIWorld.TryGetTile(liX, liY, out liType, out liFloor, out liTerrain) && (liType & 15) != 0)
                    {
                        liMax = Math.Max(liMax, (liFloor & 15) * UWReachRules.StepsPerFloorLevel);
                    }
                }
            }
            return liMax;
        }

        // Records the bodies whose boxes the footprint touches; a solid one in the mover's height
        // that is not low enough to step onto blocks.
        private void fCollect(int piIndex, int piX8, int piY8, int piRadius, int piZ, int piHeight, int piStep)
        {
            for (int liTileY = ((piY8 - piRadius) >> 3) - 1; liTileY <= ((piY8 + piRadius) >> 3) + 1; liTileY++)
            {
                for (int liTileX = ((piX8 - piRadius) >> 3) - 1; liTileX <= ((piX8 + piRadius) >> 3) + 1; liTileX++)
                {
                    mOBodies.Clear();
                    mIWorld.GetBodiesInTile(liTileX, liTileY, mOBodies);
                    foreach (UWMotionBody lOBody in mOBodies)
                    {
                        if (lOBody == null || lOBody.Index == piIndex || (Mover != null && lOBody == Mover))
                        {
                            continue;
                        }
                        fConsider(lOBody, liTileX, liTileY, piX8, piY8, piRadius, piZ, piHeight, piStep);
                    }
                }
            }
        }

        private void fConsider(UWMotionBody pOBody, int piTileX, int piTileY, int piX8, int piY8, int piRadius, int piZ,
            int piHeight, int piStep)
        {
            UWCommonObjectProperties.Entry lOEntry;
            if (mOProperties == null || !mOProperties.TryGet(pOBody.ItemId, out lOEntry) || lOEntry.IsSwitch)
            {
                return;
            }
            int liDx = (piTileX << 3) + (pOBody.XPos & 7) - piX8;
            int liDy = (piTileY << 3) + (pOBody.YPos & 7) - piY8;
            int liReach = piRadius + lOEntry.Radius + BoxPad;
            if (Math.Abs(liDx) >= liReach || Math.Abs(liDy) >= liReach)
            {
                return;
            }
            int liBottom = pOBody.ZPos & 127;
            int liTop = liBottom + Math.Max(1, lOEntry.Height);
            int liFlags = 0;
            if (liTop > piZ && liBottom < piZ + piHeight)
            {
                liFlags |= FlagOverlaps;
            }
            if (lOEntry.IsSolid && liTop <= piZ + piStep)
            {
                liFlags |= FlagCarries;
                MaxFloor = Math.Max(MaxFloor, liTop);
                if (liDx == 0 && liDy == 0)
                {
                    CentreFloor = Math.Max(CentreFloor, liTop);
                }
            }
            else if (lOEntry.IsSolid && (liFlags & FlagOverlaps) != 0)
            {
                liFlags |= FlagBlocks;
            }
            if ((pOBody.ItemId >> 6 & 7) == TriggerClass)
            {
                liFlags |= FlagTrigger;
            }
            if (pOBody.IsCreature)
            {
                liFlags |= FlagCreature;
            }
            AllFlags |= liFlags;
            if ((liFlags & FlagBlocks) != 0)
            {
                if (First < 0)
                {
                    First = Count;
                    Flags = liFlags;
                }
                Overlap++;
            }
            if (Count < RecordCapacity)
            {
                Records[Count] = new Record { Body = pOBody, Dx = liDx, Dy = liDy, Bottom = liBottom, Top = liTop, Flags = liFlags };
                Count++;
            }
        }
    }
}
