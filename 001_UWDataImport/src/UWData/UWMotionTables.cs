using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The motion code's trigonometry: sine and cosine of a 16-bit angle (65536 a turn, counted
    /// from +X toward +Y) at 256 steps a turn, with 32767 standing for one, as the game's own
    /// tables hold it (UWVanillaMath's scale; UWAreaSpellRules.MoveAlong divides by 128 and 256).
    /// </summary>
    public static class UWMotionTables
    {
        public const int One = 32767;
        public const int Steps = 256;

        private static readonly int[] miSine = fBuild();

        /// <summary>Angle 0x4000 (a quarter turn) gives sine 32767 and cosine 0.</summary>
        public static void SinCosCoarse(int piAngle, out int piSin, out int piCos)
        {
            int liStep = (piAngle >> 8) & (Steps - 1);
            piSin = miSine[liStep];
            piCos = miSine[(liStep + Steps / 4) & (Steps - 1)];
        }

        private static int[] fBuild()
        {
            int[] liTable = new int[Steps];
            for (int liStep = 0; liStep < Steps; liStep++)
            {
                liTable[liStep] = (int)Math.Round(One * Math.Sin(liStep * 2.0 * Math.PI / Steps));
            }
            return liTable;
        }
    }
}
