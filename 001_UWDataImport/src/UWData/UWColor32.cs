/*
 * Holds one RGBA colour with a byte per channel; the constructor takes red first.
 */
namespace UWDataImport.UWData
{
    public struct UWColor32
    {
        public byte A;
        public byte B;
        public byte G;
        public byte R;

        public UWColor32(byte r, byte g, byte b, byte a)
        {
            this.A = a;
            this.B = b;
            this.G = g;
            this.R = r;
        }
    }
}
