using System;

namespace UWDataImport.UWData
{
    // Footstep pacing: the momentum from the speed, the interval between steps and the pitch of a
    // step.
    public static class UWFootstepRules
    {
        /// <summary>
        /// Top of the momentum scale; Momentum clamps to 0..940.
        /// </summary>
        public const int FullMomentum = 940;
        public const float StepSpeedThreshold = 0.3f;

        // The longest interval between two steps, in ticks.
        public const int MaxIntervalTicks = 200;

        // Ticks between steps: shorter as the momentum grows, capped at MaxIntervalTicks.
        public static int IntervalTicks(int piMomentum)
        {
            // Momentum 0 gives 6064, capped to 200. Up to momentum 175 the cap holds, and 176
            // gives 64 + 6000/45 = 197. At 940 it is 64 + 6000/236 = 89.
            return Math.Min(MaxIntervalTicks, 64 + 6000 / (1 + (piMomentum >> 2)));
        }

        // Pitch offset of a step, rising with the momentum.
        public static int NoteOffset(int piMomentum)
        {
            // Momentum 0 gives -16, 512 gives 0, and 940 gives 29 - 16 = 13.
            return (piMomentum >> 5) - 16;
        }

        // The speed as a share of the full speed, rounded half to even and kept within
        // 0..FullMomentum.
        public static int Momentum(float pfSpeed, float pfFullSpeed)
        {
            // A speed of 1.5 out of a full 3 gives 470.
            int iMomentum = UWRounding.HalfToEven(FullMomentum * pfSpeed / pfFullSpeed);
            return iMomentum < 0 ? 0 : (iMomentum > FullMomentum ? FullMomentum : iMomentum);
        }
    }
}
