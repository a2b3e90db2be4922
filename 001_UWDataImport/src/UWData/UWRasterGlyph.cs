namespace UWDataImport.UWData
{
    /// <summary>
    /// One character as an outline font rasterised it: coverage 0 or 1, top row first, with the
    /// font's metrics. Found is false when the font has no such character.
    /// </summary>
    public struct UWRasterGlyph
    {
        public bool Found;
        public int Width;
        public int Height;
        public byte[] Pixels;
        /// <summary>Columns from the pen to the ink's left edge.</summary>
        public int BearingX;
        /// <summary>Rows from the ink's top down to the baseline.</summary>
        public int BearingY;
        /// <summary>Columns the pen moves on.</summary>
        public int Advance;
    }
}
