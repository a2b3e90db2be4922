namespace UWDataImport.UWData
{
    /// <summary>
    /// The flasks (FLASKS.GR): each colour has 13 fill pictures from its first, then its bubble
    /// frames, composed over the empty flask as UWFlasksUw2 does.
    /// </summary>
    public sealed class UWFlasks
    {
        public enum FlaskTypeEnum
        {
            Red = 0,
            Blue = 25,
            Green = 50,
            // The names the views and the setup give the same flasks.
            HEALTH = Red,
            Full = Red,
            MANA = Blue,
            Mana = Blue,
            POISON = Green,
            Poisoned = Green
        }

        /// <summary>The levels a flask shows above empty.</summary>
        public const int Levels = 12;

        private readonly UWTextures mOTextures;

        public UWFlasks(UWTextures pOTextures)
        {
            mOTextures = pOTextures;
        }

        /// <summary>
        /// A flask filled to pfFill (0 to 1, in whole levels), hatched for poison, with a bubble
        /// frame or -1 for none; null when the data has no flask.
        /// </summary>
        public UWTexture GetFlask(FlaskTypeEnum peType, float pfFill, bool pbHatch, int piBubbleFrame = -1)
        {
            int liLevel = System.Math.Max(0, System.Math.Min(Levels, (int)(pfFill * Levels)));
            return UWFlasksUw2.Compose(mOTextures, (int)peType, liLevel, pbHatch, piBubbleFrame);
        }

        /// <summary>The level 0 to 12 a value shows of its maximum; any value above 0 shows at least 1.</summary>
        public static int GetLevel(int piValue, int piMaximum)
        {
            if (piValue <= 0 || piMaximum <= 0) return 0;
            return System.Math.Max(1, System.Math.Min(Levels, piValue * Levels / piMaximum));
        }
    }
}
