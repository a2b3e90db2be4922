namespace UWDataImport.UWData
{
    /// <summary>
    /// A moving object's state in editable fields: where it is (tile, fine position, height) and
    /// how it moves, read from and written back to its raw mobile bytes by UWMobileRecordCodec.
    /// </summary>
    public sealed class UWMobileRecord
    {
        public UWObject Object;

        public int TileX;
        public int TileY;
        public int XPos;
        public int YPos;
        public int ZPos;
        public int Octant;

        public int Hp;
        public int HeadingByte;
        public int Phase;
        public int ContactIndex;
        public int FineX;
        public int FineY;
        public int FineZ;
        public int Owner;
        public int SpeedByte;
        public bool GravityBit;
        public int Period;
        public int VzField;
        public bool CollidedWithMobile;
        public int FineHeadingBits;
        public int StaticHeading;

        /// <summary>The object's place in its tile's chain when the level was saved; -1 when it was in none.</summary>
        public int ChainPosition = -1;

        /// <summary>The object's slot in the level's masterlist.</summary>
        public int Slot;

        /// <summary>A mover with nobody to keep it going: it ends after its next step.</summary>
        public bool Loner;

        /// <summary>The mobile's number as other movers name it: its slot.</summary>
        public int Index => Slot;
    }
}
