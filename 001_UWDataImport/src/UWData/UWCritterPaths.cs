/*
 * Critter paths hold a list of tile squares with one jump flag per step, plus a cursor that
 * Advance moves forward while exposing the current X, Y and JumpStep. Store loads a path and puts
 * the cursor back on its first square. CloseToSquare tests whether a tile plus fine position has
 * reached a path square. UWCritterPathSlots pairs sixteen such paths with a 16-bit free mask and
 * one owner per slot, masking every slot index to its low four bits.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData {
    // A critter path: a sequence of tile squares with a parallel jump flag per step.
    public sealed class UWCritterPath {
        private readonly List<UWTilePos> mOSquares = new List<UWTilePos>();
        private readonly List<bool> mOJumps = new List<bool>();

        /// <summary>
        /// Length counts steps, one fewer than squares, so an empty path gives -1 and Advance fails
        /// at once.
        /// </summary>
        public int Length { get { return mOSquares.Count - 1; } }
        public int Count { get; private set; }
        public int X { get; private set; }
        public int Y { get; private set; }
        public bool JumpStep { get; private set; }

        public void Store(IReadOnlyList<UWTilePos> pOSquares, IReadOnlyList<bool> pOJumps) {
            mOSquares.Clear();
            mOJumps.Clear();
            for (int i = 0; i < pOSquares.Count; i++) {
                mOSquares.Add(pOSquares[i]);
                // A null or shorter jump list pads with false, keeping both lists the same length.
                mOJumps.Add(pOJumps != null && i < pOJumps.Count && pOJumps[i]);
            }
            Count = 0;
            JumpStep = false;
            // With no squares, X and Y keep their earlier values.
            if (mOSquares.Count > 0) { X = mOSquares[0].X; Y = mOSquares[0].Y; }
        }

        // Advance to the next step and load X, Y, and its jump flag.
        public bool Advance() {
            // With three squares, Length is 2, so Count goes 0 to 1 to 2 and the third call
            // returns false.
            if (Count >= Length) return false;
            Count++;
            X = mOSquares[Count].X;
            Y = mOSquares[Count].Y;
            JumpStep = mOJumps[Count];
            return true;
        }

        // The next step without advancing.
        public bool TryGetSquareAfter(out int piX, out int piY) {
            // At the last step the current square is returned alongside false.
            if (Count + 1 > Length) { piX = X; piY = Y; return false; }
            piX = mOSquares[Count + 1].X;
            piY = mOSquares[Count + 1].Y;
            return true;
        }

        // For a non-jump step, a fine position near a tile edge counts as the
        // neighbouring tile in the direction of the path square.
        public static bool CloseToSquare(bool pbJump, int piTileX, int piTileY,
            int piFineX, int piFineY, int piPathX, int piPathY) {
            if (!pbJump) {
                // Each axis shifts at most one tile. For example, tile 10 with fine 6 and path 11
                // becomes 11, which matches.
                if (piFineX >= 6 && piPathX > piTileX) { piTileX++; }
                else if (piFineX <= 1 && piPathX < piTileX) { piTileX--; }
                if (piFineY >= 6 && piPathY > piTileY) { piTileY++; }
                else if (piFineY <= 1 && piPathY < piTileY) { piTileY--; }
            }
            return piTileX == piPathX && piTileY == piPathY;
        }
    }

    // The 16-slot path pool; each taken slot has an owner.
    public sealed class UWCritterPathSlots {
        public const int SlotCount = 16;
        /// <summary>
        /// Bit i set means slot i is free.
        /// </summary>
        private const int AllFree = 0xFFFF;
        private const int NoOwner = -1;

        private readonly UWCritterPath[] mOPaths = new UWCritterPath[SlotCount];
        private readonly int[] miOwners = new int[SlotCount];
        private int miFree = AllFree;

        public UWCritterPathSlots() {
            for (int i = 0; i < SlotCount; i++) { mOPaths[i] = new UWCritterPath(); miOwners[i] = NoOwner; }
        }

        public bool IsOwner(int piSlot, int piOwner) {
            int iSlot = piSlot & 0xF;
            // A slot counts as owned only when its bit is clear and its stored owner matches.
            return (miFree & (1 << iSlot)) == 0 && miOwners[iSlot] == piOwner;
        }

        public UWCritterPath this[int piSlot] { get { return mOPaths[piSlot & 0xF]; } }

        public int FreeCount {
            get {
                int  iCount = 0;
                for (int i = 0; i < SlotCount; i++) {
                    if ((miFree & (1 << i)) != 0) { iCount++; }
                }
                return iCount;
            }
        }

        public bool TryFindFree(out int piSlot) {
            for (int i = 0; i < SlotCount; i++) {
                if ((miFree & (1 << i)) != 0) { piSlot = i; return true; }
            }
            piSlot = 0;
            return false;
        }

        public void Take(int piSlot, int piOwner) {
            int iSlot = piSlot & 0xF;
            // Taking a slot that is already taken replaces its owner.
            miFree &= ~(1 << iSlot);
            miOwners[iSlot] = piOwner;
        }

        public void Free(int piSlot) {
            int iSlot = piSlot & 0xF;
            miFree |= (1 << iSlot);
            miOwners[iSlot] = NoOwner;
        }

        public void Clear() {
            // Paths keep their stored squares, so Store is needed to reuse them.
            miFree = AllFree;
            for (int i = 0; i < SlotCount; i++) { miOwners[i] = NoOwner; }
        }
    }
}
