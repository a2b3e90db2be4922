namespace UWDataImport.UWData
{
    /// <summary>Which tile of a creature an area is measured against: its body's or the destination its record holds.</summary>
    public enum UWTileMeasure
    {
        Body,
        Destination
    }

    /// <summary>
    /// A rectangle of tiles a creature search is limited to, or the whole level. The bounds are
    /// inclusive and may reach off the map.
    /// </summary>
    public readonly struct UWTileArea
    {
        public readonly int MinX;
        public readonly int MinY;
        public readonly int MaxX;
        public readonly int MaxY;
        public readonly UWTileMeasure Measure;
        public readonly bool IsWholeLevel;

        public UWTileArea(int piMinX, int piMinY, int piMaxX, int piMaxY, UWTileMeasure peMeasure)
        {
            MinX = piMinX;
            MinY = piMinY;
            MaxX = piMaxX;
            MaxY = piMaxY;
            Measure = peMeasure;
            IsWholeLevel = false;
        }

        private UWTileArea(bool pbWholeLevel)
        {
            MinX = 0;
            MinY = 0;
            MaxX = UWTilePos.MapSize - 1;
            MaxY = UWTilePos.MapSize - 1;
            Measure = UWTileMeasure.Body;
            IsWholeLevel = pbWholeLevel;
        }

        public static UWTileArea WholeLevel => new UWTileArea(true);

        /// <summary>
        /// The tiles from piBack before the centre to piForward after it on both axes: back 1 and
        /// forward 2 around (10, 10) take in 9..12 each way.
        /// </summary>
        public static UWTileArea Around(UWTilePos pOCentre, int piBack, int piForward, UWCreatureTile peTile)
        {
            return new UWTileArea(pOCentre.X - piBack, pOCentre.Y - piBack, pOCentre.X + piForward, pOCentre.Y + piForward,
                peTile == UWCreatureTile.Record ? UWTileMeasure.Destination : UWTileMeasure.Body);
        }

        public bool Contains(UWTilePos pOTile)
        {
            return IsWholeLevel
                ? pOTile.IsOnMap
                : pOTile.X >= MinX && pOTile.X <= MaxX && pOTile.Y >= MinY && pOTile.Y <= MaxY;
        }
    }
}
