namespace UWDataImport.UWData
{
    /// <summary>
    /// The pixel rectangle of a thing in the world.
    /// </summary>
    public struct UWRectInt
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        /// <summary>
        /// Values are stored as given; nothing checks that width or height is positive.
        /// </summary>
        public UWRectInt(int piX, int piY, int piWidth, int piHeight)
        {
            X = piX;
            Y = piY;
            Width = piWidth;
            Height = piHeight;
        }
    }
}
