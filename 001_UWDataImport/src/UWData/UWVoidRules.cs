/*
 * Turns timer ticks into whole game ticks and carries the remainder between calls. It also rolls
 * the random per-tick effects: hit-point drain, quake length and compass step.
 */
namespace UWDataImport.UWData {
    public sealed class UWVoidRules {
        public struct Effect {
            public int Drain;

            public int QuakeTicks;

            public int CompassStep;
        }

        public const int FlashColour = 181;

        public const float FlashSeconds = 0.08f;

        public const int CompassSteps = 16;

        public const int TicksPerSecond = 32;

        private double mdTicks;

        public int Advance(int piPitTicks, float pfTicksPerSecond) {
            if (pfTicksPerSecond <= 0f || piPitTicks <= 0) {
                return 0;
            }

            // The fraction carries over in mdTicks; for example, 5 pit ticks at 32 per second add
            // 0.625, and only the whole part from UWRounding.Floor is returned.
            this.mdTicks += piPitTicks * pfTicksPerSecond / 256.0;
            int iWhole = UWRounding.Floor(this.mdTicks);
            this.mdTicks -= iWhole;
            return iWhole;
        }

        public void Reset() {
            this.mdTicks = 0.0;
        }

        public static bool Tick(int piHitPoints, out Effect pOEffect) {
            pOEffect = default(Effect);
            // Fires only when the roll's low five bits are zero; otherwise the effect stays
            // zeroed.
            if ((UWRandom.Next(32768) & 0x1F) != 0) {
                return false;
            }

            // Above 50 hit points a drain is always rolled. If the 21..50 band fails its extra
            // check, it falls through to the one-point branch. At 1 or less nothing drains.
            int iRemaining = piHitPoints;
            if (piHitPoints > 100) {
                iRemaining -= UWRandom.Next(6);
            } else if (piHitPoints > 50) {
                iRemaining -= UWRandom.Next(4);
            } else if (piHitPoints > 20 && (UWRandom.Next(32768) & 3) < 1) {
                iRemaining -= UWRandom.Next(3);
            } else if (piHitPoints > 1 && (UWRandom.Next(32768) & 7) == 0) {
                iRemaining--;
            }

            pOEffect.Drain = piHitPoints - iRemaining;
            if (UWRandom.Next(12) != 0) {
                pOEffect.QuakeTicks = 15 + UWRandom.Next(30);
            }

            pOEffect.CompassStep = UWRandom.Next(16);
            return true;
        }
    }
}
