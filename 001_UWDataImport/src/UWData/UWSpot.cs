namespace UWDataImport.UWData
{
    /*
     * a fine spot on the map: the 64x64 tile grid split eight ways in both planes - an
     * object's fine X/Y and ZPos. a fine spot is one scalar eighths count per axis
     * plus a height.
     */
    public readonly struct UWSpot : System.IEquatable<UWSpot>
    {
        public static readonly UWSpot Nowhere = new UWSpot(new UWTilePos(-1, -1), 0, 0, 0);

        public readonly UWTilePos Tile;
        public readonly int FineX;     // 0..7
        public readonly int FineY;     // 0..7
        public readonly int ZPos;      // absolute height

        public UWSpot(UWTilePos pOTile, int piFineX, int piFineY, int piZPos)
        {
            Tile = pOTile;
            // The mask wraps instead of carrying into the tile: a fine X of 9 stores 1 and -1
            // stores 7, with the tile unchanged.
            FineX = piFineX & 7;
            FineY = piFineY & 7;
            ZPos = piZPos;
        }

        /// <summary>a spot from the scalar eighths count each axis counts in
        /// (absolute / 8 the tile, absolute % 8 the fine step), same tile
        /// addressing as the constructor.</summary>
        public static UWSpot FromEighths(int piEighthsX, int piEighthsY, int piZPos)
        {
            // The arithmetic shift floors, so eighths 261 gives tile 32 step 5 and -1 gives tile
            // -1 step 7; EighthsX and EighthsY invert this.
            return new UWSpot(new UWTilePos(piEighthsX >> 3, piEighthsY >> 3),
                              piEighthsX & 7, piEighthsY & 7, piZPos);
        }

        /// <summary>on the playable map.</summary>
        public bool IsOnMap { get { return Tile.IsOnMap; } }

        /// <summary>the absolute fine position along X - the scalar eighths
        /// count (tile SHL 3 + fine step).</summary>
        public int EighthsX { get { return (Tile.X << 3) + FineX; } }

        /// <summary>the absolute fine position along Y - eighths count.</summary>
        public int EighthsY { get { return (Tile.Y << 3) + FineY; } }

        /// <summary>the height in whole levels - ZPos shifted down by three.</summary>
        public int FloorLevel { get { return ZPos >> 3; } }

        /// <summary>
        /// Nowhere is matched by value, so any spot on tile (-1,-1) with zero fine steps and height
        /// equals it.
        /// </summary>
        public static bool operator ==(UWSpot pOA, UWSpot pOB)
        {
            return pOA.Tile == pOB.Tile && pOA.FineX == pOB.FineX
                && pOA.FineY == pOB.FineY && pOA.ZPos == pOB.ZPos;
        }
        public static bool operator !=(UWSpot pOA, UWSpot pOB)
        {
            return !(pOA == pOB);
        }
        public bool Equals(UWSpot pOOther)
        {
            return this == pOOther;
        }
        public override bool Equals(object pOOther)
        {
            if (pOOther is UWSpot) { UWSpot loOther = (UWSpot)pOOther; return this == loOther; }
            return false;
        }
        public override int GetHashCode()
        {
            // Precedence makes this (hash * 397) ^ (FineX << 3) ^ FineY; both steps fit in three
            // bits, so they never overlap. Relies on unchecked overflow of the multiply.
            return (Tile.GetHashCode() * 397 ^ FineX << 3 ^ FineY) * 397 ^ ZPos;
        }
        public override string ToString() { return Tile.ToString() + " at " + FineX.ToString() + "/" + FineY.ToString() + " z " + ZPos.ToString(); }
    }
}
