namespace UWDataImport.UWData
{
    /// <summary>
    /// A body the motion code meets in a tile: its object index and item id, its fine place in
    /// the tile (0 to 7 each way) and height (0 to 127), and what sort of thing it is.
    /// </summary>
    public sealed class UWMotionBody
    {
        public int Index;
        public int ItemId;
        public int XPos;
        public int YPos;
        public int ZPos;
        // A mobile object (a creature, a thrown thing) rather than one lying still.
        public bool IsMobile;
        public bool IsCreature;
        // A thrown thing that has already struck a mobile and passes through the rest.
        public bool CollidedWithMobile;
    }
}
