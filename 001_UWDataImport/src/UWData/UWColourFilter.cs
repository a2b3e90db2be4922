namespace UWDataImport.UWData
{
    /// <summary>
    /// The colour help: colours a viewer with a colour-vision deficiency tells apart badly are
    /// moved into the channels they see (the difference between a colour and how it looks to
    /// them is spread over the other channels), then brightness and contrast apply. Strength 0
    /// leaves the colours as they are; 1 moves them fully.
    /// </summary>
    public sealed class UWColourFilter
    {
        public enum ModeEnum { Off, Red, Green, Blue }

        // How each deficiency sees a colour, rows red, green and blue out.
        private static readonly float[] msProtanopia = { 0.56667f, 0.43333f, 0f, 0.55833f, 0.44167f, 0f, 0f, 0.24167f, 0.75833f };
        private static readonly float[] msDeuteranopia = { 0.625f, 0.375f, 0f, 0.7f, 0.3f, 0f, 0f, 0.3f, 0.7f };
        private static readonly float[] msTritanopia = { 0.95f, 0.05f, 0f, 0f, 0.43333f, 0.56667f, 0f, 0.475f, 0.525f };
        // Where the lost difference goes: red's into green and blue, blue's into red and green.
        private static readonly float[] msRedGreenShift = { 0f, 0f, 0f, 0.7f, 1f, 0f, 0.7f, 0f, 1f };
        private static readonly float[] msBlueShift = { 1f, 0f, 0.7f, 0f, 1f, 0.7f, 0f, 0f, 0f };

        public UWColourFilter(ModeEnum peMode, float pfStrength, float pfBrightness, float pfContrast)
        {
            Mode = peMode;
            Strength = System.Math.Max(0f, System.Math.Min(1f, pfStrength));
            Brightness = pfBrightness;
            Contrast = pfContrast;
            Matrix = fMatrix(peMode, Strength);
        }

        public ModeEnum Mode { get; }
        public float Strength { get; }
        public float Brightness { get; }
        public float Contrast { get; }

        /// <summary>The colour matrix, row-major, red, green and blue out; the identity when off.</summary>
        public float[] Matrix { get; }

        /// <summary>Whether the matrix moves any colour.</summary>
        public bool HasMatrix => Mode != ModeEnum.Off && Strength > 0f;

        /// <summary>Whether the filter changes any colour at all.</summary>
        public bool IsActive => HasMatrix || Brightness != 1f || Contrast != 1f;

        public void Apply(ref byte pyRed, ref byte pyGreen, ref byte pyBlue)
        {
            float lfRed = pyRed, lfGreen = pyGreen, lfBlue = pyBlue;
            float[] laM = Matrix;
            float lfR = laM[0] * lfRed + laM[1] * lfGreen + laM[2] * lfBlue;
            float lfG = laM[3] * lfRed + laM[4] * lfGreen + laM[5] * lfBlue;
            float lfB = laM[6] * lfRed + laM[7] * lfGreen + laM[8] * lfBlue;
            pyRed = fTone(lfR);
            pyGreen = fTone(lfG);
            pyBlue = fTone(lfB);
        }

        // Brightness scales, contrast spreads around the middle grey; the result is clamped.
        private byte fTone(float pfValue)
        {
            float lfValue = (pfValue * Brightness - 128f) * Contrast + 128f;
            return (byte)System.Math.Max(0, System.Math.Min(255, (int)System.Math.Round(lfValue)));
        }

        // I + strength * shift * (I - seen).
        private static float[] fMatrix(ModeEnum peMode, float pfStrength)
        {
            float[] laMatrix = { 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f };
            float[] laSeen = peMode == ModeEnum.Red ? msProtanopia : peMode == ModeEnum.Green ? msDeuteranopia
                : peMode == ModeEnum.Blue ? msTritanopia : null;
            if (laSeen == null) return laMatrix;
            float[] laShift = peMode == ModeEnum.Blue ? msBlueShift : msRedGreenShift;
            for (int liRow = 0; liRow < 3; liRow++)
            {
                for (int liColumn = 0; liColumn < 3; liColumn++)
                {
                    float lfSum = 0f;
                    for (int liK = 0; liK < 3; liK++)
                    {
                        float lfLost = (liK == liColumn ? 1f : 0f) - laSeen[liK * 3 + liColumn];
                        lfSum += laShift[liRow * 3 + liK] * lfLost;
                    }
                    laMatrix[liRow * 3 + liColumn] += pfStrength * lfSum;
                }
            }
            return laMatrix;
        }
    }
}
