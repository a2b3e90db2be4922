namespace UWDataImport.UWData
{
    /// <summary>A square of the 64x64 map by column and row; positions off the map are allowed and tested with IsOnMap.</summary>
    public readonly struct UWTilePos : System.IEquatable<UWTilePos>
    {
        public const int MapSize = 64;

        public readonly int X;
        public readonly int Y;

        public UWTilePos(int piX, int piY)
        {
            X = piX;
            Y = piY;
        }

        public bool IsOnMap => X >= 0 && Y >= 0 && X < MapSize && Y < MapSize;

        /// <summary>The square's place in a level's row-major tile array: (3, 2) is 131.</summary>
        public int Index => Y * MapSize + X;

        public static bool operator ==(UWTilePos pOA, UWTilePos pOB)
        {
            return pOA.X == pOB.X && pOA.Y == pOB.Y;
        }

        public static bool operator !=(UWTilePos pOA, UWTilePos pOB)
        {
            return !(pOA == pOB);
        }

        public bool Equals(UWTilePos pOOther)
        {
            return this == pOOther;
        }

        public override bool Equals(object pOOther)
        {
            return pOOther is UWTilePos loOther && this == loOther;
        }

        public override int GetHashCode()
        {
            return X * 397 ^ Y;
        }

        public override string ToString()
        {
            return X.ToString() + "/" + Y.ToString();
        }
    }
}
