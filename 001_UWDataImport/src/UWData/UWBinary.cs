namespace UWDataImport.UWData
{
    /// <summary>
    /// Little-endian words in the game's files.
    /// </summary>
    public static class UWBinary
    {
        public static ushort ReadU16(byte[] pyData, int piAt)
        {
            return (ushort)(pyData[piAt] | (pyData[piAt + 1] << 8));
        }

        // The same word as an int, 0 to 65535; callers cast to short where it is signed.
        public static int Read16(byte[] pyData, int piAt)
        {
            return pyData[piAt] | (pyData[piAt + 1] << 8);
        }

        // A word past the end of a short buffer (or in a null one) reads as 0.
        public static int Read16OrZero(byte[] pyData, int piAt)
        {
            return pyData == null || piAt < 0 || piAt + 2 > pyData.Length ? 0 : Read16(pyData, piAt);
        }

        public static uint Read32(byte[] pyData, int piAt)
        {
            return (uint)(pyData[piAt] | (pyData[piAt + 1] << 8) | (pyData[piAt + 2] << 16) | (pyData[piAt + 3] << 24));
        }

        // Only the low 16 bits of the value are written.
        public static void Write16(byte[] pyData, int piAt, int piValue)
        {
            pyData[piAt] = (byte)piValue;
            pyData[piAt + 1] = (byte)(piValue >> 8);
        }

        public static void Write32(byte[] pyData, int piAt, int piValue)
        {
            pyData[piAt] = (byte)piValue;
            pyData[piAt + 1] = (byte)(piValue >> 8);
            pyData[piAt + 2] = (byte)(piValue >> 16);
            pyData[piAt + 3] = (byte)(piValue >> 24);
        }
    }
}
