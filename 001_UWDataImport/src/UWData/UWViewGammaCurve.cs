/*
 * Keeps a view gamma within 0.5..2 and sends NaN and non-positive values to the neutral 1; any
 * value within 0.005 of 1 after clamping counts as neutral.
 */
namespace UWDataImport.UWData {
    public static class UWViewGammaCurve {
        public const float Min = 0.5f;

        public const float Max = 2f;

        public const float Neutral = 1f;

        public static float Clamp(float pfGamma) {
            if (float.IsNaN(pfGamma)) {
                return 1f;
            }

            if (pfGamma <= 0f) {
                return 1f;
            }

            return (pfGamma < 0.5f) ? 0.5f : ((pfGamma > 2f) ? 2f : pfGamma);
        }

        public static bool IsNeutral(float pfGamma) {
            return System.Math.Abs(UWViewGammaCurve.Clamp(pfGamma) - 1f) < 0.005f;
        }
    }
}
