using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The swimming motion of the first person view.
    /// </summary>
    public static class UWSwimViewRules
    {
        /// <summary>
        /// The never ending swim counter is above this while swimming.
        /// </summary>
        public const int SwayThreshold = 80;

        /// <summary>
        /// The smallest bank, heading and wavering.
        /// </summary>
        public const int MinAmplitude = 1;

        private const int AmplitudeBias = 3;
        private const int BankShift = 6;
        private const int StandingBankRange = 1 << 9;
        private const int StandingBankBias = 1 << 8;
        private const int JitterRange = 1 << 7;
        private const int JitterBias = 1 << 6;

        /// <summary>
        /// Height leads bank by two steps of the roll table.
        /// </summary>
        private const int HeightPhaseLead = 2;

        /// <summary>
        /// One period of a triangle wave in sixteen steps: from 0 up to 4, down to -4 and back.
        /// </summary>
        private static readonly int[] miRollTable = new int[]
        {
            -4, -3, -2, -1, 0, 1, 2, 3, 4, 3, 2, 1, 0, -1, -2, -3
        };

        public const float OriginalRollsPerSecond = 20;

        /// <summary>
        /// Actual swim speed to the shared amplitude, as the original sway does.
        /// </summary>
        public static int GetAmplitude(float pfSpeed, float pfFullSpeed)
        {
            // A zero or negative full speed would divide by zero or flip the sign, so it falls
            // back to the smallest amplitude.
            if (pfFullSpeed <= 0)
            {
                return MinAmplitude;
            }
            if (pfSpeed > pfFullSpeed)
            {
                pfSpeed = pfFullSpeed;
            }
            // The result is truncated, then lowered by 3. At full speed 10, speed 10 gives 40 / 5
            // - 3 = 5 and speed 5 gives 1. Speed 2 gives 1 - 3 = -2, which is raised to 1, so the
            // range is 1 to 5.
            int lAmplitude = (int)(pfSpeed * 4 / (pfFullSpeed / 2)) - AmplitudeBias;
            return lAmplitude >= MinAmplitude ? lAmplitude : MinAmplitude;
        }

        /// <summary>
        /// The original sway at one swim counter value.
        /// </summary>
        public static Offsets GetOriginal(int piSwimCounter, float pfPhase, float pfSpeed,
            float pfFullSpeed, bool pbStanding, Func<int, int> pfNext)
        {
            Offsets lOffsets = new Offsets();
            // At or below the threshold, or with no random source, every offset stays zero.
            if (piSwimCounter <= SwayThreshold || pfNext == null)
            {
                return lOffsets;
            }
            int lAmplitude = pbStanding ? MinAmplitude : GetAmplitude(pfSpeed, pfFullSpeed);
            // The shift binds before the mask, so the index moves one table step per 16 units of
            // phase and wraps every 256. Phase 37 reads entry 2.
            int lIndex = (int)pfPhase >> 4 & 15;
            // A standing swimmer banks at random around zero. A moving one follows the table, with
            // the shift applied after the product: 5 * 4 << 6 = 1280.
            lOffsets.Bank = pbStanding
                ? pfNext(StandingBankRange) - StandingBankBias
                : lAmplitude * miRollTable[lIndex] << BankShift;
            // The addition binds before the mask, so the lead wraps: entry 15 leads to entry 1.
            lOffsets.HeightEighths = miRollTable[lIndex + HeightPhaseLead & 15] * 2 * lAmplitude;
            lOffsets.Heading = lAmplitude * (pfNext(JitterRange) - JitterBias);
            lOffsets.Pitch = lAmplitude * (pfNext(JitterRange) - JitterBias);
            return lOffsets;
        }

        /// <summary>
        /// Original angle units to degrees.
        /// </summary>
        public static float AngleToDegrees(int piUnits)
        {
            // 65536 units are one full turn, so 16384 is 90 degrees.
            return piUnits * 360f / 65536;
        }

        public struct Offsets
        {
            public int HeightEighths;
            public int Heading;
            public int Pitch;
            public int Bank;
        }
    }
}
