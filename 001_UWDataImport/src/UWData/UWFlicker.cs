namespace UWDataImport.UWData {

    /// <summary>
    /// The visible variation of placed and carried lights and of the palette fire,
    /// all built on a two-input noise function.
    /// </summary>
    public static class UWFlicker {

        /// <summary>How far the palette fire's level swings either way of its base.</summary>
        public const float PaletteFireSwing = 0.5f;

        // --- The placed lights ----------------------------------------------

        /// <summary>
        /// A placed light's noise at the given time: two streams, seeds 17.3 apart,
        /// weighted 0.65 and 0.35.
        /// </summary>
        public static float PlacedNoise(Noise2D pONoise, float pfSeed, float pfTime) {
            // The weights sum to 1, so the result stays within the range the noise function
            // returns.
            return pONoise(pfSeed, pfTime * 4.1f) * 0.65f + pONoise(pfSeed + 17.3f, pfTime * 11.7f) * 0.35f;
        }

        public static float PlacedFactor(float pfAmount, float pfNoise) {
            // Amount 0.3 with noise 0.5 gives 0.85, and amount 0 always gives 1.
            return 1f - pfAmount * pfNoise;
        }

        /// <summary>
        /// A placed light's offset, each axis from its own noise stream with its own seed
        /// offset and rate, ranging over plus or minus <paramref name="pfJitter"/>.
        /// </summary>
        public static void Jitter(Noise2D pONoise, float pfSeed, float pfTime, float pfJitter,
                out float pfX, out float pfY, out float pfZ) {
            float lfTwice = 2f * pfJitter;
            // Noise 0.5 gives no offset. With jitter 0.1, noise 0.8 gives 0.06, and noise 0 or 1
            // gives ∓0.1.
            pfX = (pONoise(pfSeed + 3.1f, pfTime * 6.3f) - 0.5f) * lfTwice;
            pfY = (pONoise(pfSeed + 7.7f, pfTime * 5.1f) - 0.5f) * lfTwice;
            pfZ = (pONoise(pfSeed + 11.9f, pfTime * 6.9f) - 0.5f) * lfTwice;
        }

        // --- The carried light ------------------------------------------------

        /// <summary>The carried light's noise: two streams over the time scaled by the
        /// speed, the second at 0.37 of the rate.</summary>
        public static float CarriedNoise(Noise2D pONoise, float pfTime, float pfSpeed) {
            // The sum spans twice the noise range: both streams at 0.5 give 1. Speed 0 holds it
            // constant.
            return pONoise(pfTime * pfSpeed, 0f) + pONoise(0f, pfTime * pfSpeed * 0.37f);
        }

        public static float CarriedFactor(float pfAmount, float pfNoise) {
            // Noise 1 gives 1 whatever the amount, and noise 0.6 with amount 0.5 gives 0.8.
            return 1f + (pfNoise - 1f) * pfAmount;
        }

        // --- The palette fire's level -----------------------------------------

        /// <summary>The palette fire's noise phase, taken from its world position.</summary>
        public static float PalettePhase(float pfX, float pfZ) {
            // x 10 and z 2 give 1.37 + 1.422 = 2.792.
            return pfX * 0.137f + pfZ * 0.711f;
        }

        /// <summary>
        /// The palette fire's level: the base plus noise, swinging by
        /// <see cref="PaletteFireSwing"/> either way.
        /// </summary>
        public static float PaletteFireLevel(Noise2D pONoise, float pfPhase, float pfTime,
                float pfBaseLevel) {
            float lfNoise = pONoise(pfPhase, pfTime * 3f) - 0.5f;
            // Noise 0.5 gives the base level, while noise 0 and 1 give base − 0.5 and base + 0.5.
            return pfBaseLevel + lfNoise * 2f * PaletteFireSwing;
        }

        // --- The fire's colour ------------------------------------------------

        /// <summary>
        /// The whole number of steps taken by the given time at the given rate.
        /// </summary>
        public static int RotationStep(float pfTime, float pfStepsPerSecond) {
            // 1.25 s at 4 steps a second is 5. Floor makes −0.1 s at 10 give −1, not 0.
            return (int) System.Math.Floor(pfTime * pfStepsPerSecond);
        }

        /// <summary>A noise function of two inputs.</summary>
        public delegate float Noise2D(float pfX, float pfY);
    }
}
