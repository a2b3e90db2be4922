using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Tile routes for a creature over a level, each move judged by a UWTileTraverse test: the
    /// shortest path between two tiles (eight ways, never cutting a corner) and the plain
    /// straight line between them.
    /// </summary>
    public sealed class UWTileRoute
    {
        public const int Blocked = 0;
        public const int Clear = 1;
        public const int ClearByJumping = 2;

        private static readonly int[] miStepX = { 0, 1, 0, -1, 1, 1, -1, -1 };
        private static readonly int[] miStepY = { 1, 0, -1, 0, 1, -1, -1, 1 };

        /// <summary>The last path found, from the start tile to the goal.</summary>
        public List<UWTilePos> Tiles { get; } = new List<UWTilePos>();

        /// <summary>For each tile of the path, whether it is reached by a jump (never the first).</summary>
        public List<bool> Jumps { get; } = new List<bool>();

        /// <summary>
        /// The shortest path to the goal tile, at most piRangeBudget moves long (any length for 0
        /// or less). The goal height is where the creature means to stand; the floor there decides
        /// it. False, with an empty path, when there is none.
        /// </summary>
        public bool FindPath(int piFromX, int piFromY, int piFromHeight, int piToX, int piToY, int piToHeight,
            int piRangeBudget, UWTileTraverse.Test pFTest)
        {
            Tiles.Clear();
            Jumps.Clear();
            var lOFrom = new UWTilePos(piFromX, piFromY);
            var lOGoal = new UWTilePos(piToX, piToY);
            if (!lOFrom.IsOnMap || !lOGoal.IsOnMap || pFTest == null)
            {
                return false;
            }
            int liBudget = piRangeBudget > 0 ? piRangeBudget : UWTilePos.MapSize * UWTilePos.MapSize;
            int liCount = UWTilePos.MapSize * UWTilePos.MapSize;
            var liCameFrom = new int[liCount];
            var liHeight = new int[liCount];
            var liDepth = new int[liCount];
            var lbJump = new bool[liCount];
            for (int i = 0; i < liCount; i++)
            {
                liCameFrom[i] = -1;
            }
            var lOOpen = new Queue<int>();
            liCameFrom[lOFrom.Index] = lOFrom.Index;
            liHeight[lOFrom.Index] = piFromHeight;
            lOOpen.Enqueue(lOFrom.Index);
            while (lOOpen.Count > 0)
            {
                int liAt = lOOpen.Dequeue();
                if (liAt == lOGoal.Index)
                {
                    break;
                }
                if (liDepth[liAt] >= liBudget)
                {
                    continue;
                }
                int liX = liAt % UWTilePos.MapSize;
                int liY = liAt / UWTilePos.MapSize;
                for (int liDir = 0; liDir < miStepX.Length; liDir++)
                {
                    var lONext = new UWTilePos(liX + miStepX[liDir], liY + miStepY[liDir]);
                    if (!lONext.IsOnMap || liCameFrom[lONext.Index] >= 0
                        || !fCanMove(liX, liY, liHeight[liAt], miStepX[liDir], miStepY[liDir], pFTest, out int liArrive, out bool lbJumped))
                    {
                        continue;
                    }
                    liCameFrom[lONext.Index] = liAt;
                    liHeight[lONext.Index] = liArrive;
                    liDepth[lONext.Index] = liDepth[liAt] + 1;
                    lbJump[lONext.Index] = lbJumped;
                    lOOpen.Enqueue(lONext.Index);
                }
            }
            if (liCameFrom[lOGoal.Index] < 0)
            {
                return false;
            }
            for (int liAt = lOGoal.Index; ; liAt = liCameFrom[liAt])
            {
                Tiles.Insert(0, new UWTilePos(liAt % UWTilePos.MapSize, liAt / UWTilePos.MapSize));
                Jumps.Insert(0, liAt != lOFrom.Index && lbJump[liAt]);
                if (liAt == lOFrom.Index)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether the tiles on the straight line to the goal can be walked one after another:
        /// Clear, ClearByJumping when a move on it takes a jump, else Blocked.
        /// </summary>
        public int StraightLine(int piFromX, int piFromY, int piToX, int piToY, int piHeight, UWTileTraverse.Test pFTest)
        {
            if (pFTest == null)
            {
                return Blocked;
            }
            int liSteps = Math.Max(Math.Abs(piToX - piFromX), Math.Abs(piToY - piFromY));
            int liX = piFromX;
            int liY = piFromY;
            int liHeight = piHeight;
            bool lbJumped = false;
            for (int liStep = 1; liStep <= liSteps; liStep++)
            {
                int liNextX = piFromX + (int)Math.Round((double)(piToX - piFromX) * liStep / liSteps);
                int liNextY = piFromY + (int)Math.Round((double)(piToY - piFromY) * liStep / liSteps);
                if (!fCanMove(liX, liY, liHeight, liNextX - liX, liNextY - liY, pFTest, out liHeight, out bool lbJump))
                {
                    return Blocked;
                }
                lbJumped |= lbJump;
                liX = liNextX;
                liY = liNextY;
            }
            return lbJumped ? ClearByJumping : Clear;
        }

        // A move to a neighbour; a diagonal one needs both tiles beside it passable too.
        private static bool fCanMove(int piX, int piY, int piHeight, int piDX, int piDY, UWTileTraverse.Test pFTest,
            out int piArrive, out bool pbJump)
        {
            if (piDX != 0 && piDY != 0
                && (!pFTest(piX, piY, piHeight, piX + piDX, piY, out _, out _) || !pFTest(piX, piY, piHeight, piX, piY + piDY, out _, out _)))
            {
                piArrive = piHeight;
                pbJump = false;
                return false;
            }
            return pFTest(piX, piY, piHeight, piX + piDX, piY + piDY, out piArrive, out pbJump);
        }
    }
}
