namespace UWDataImport.UWData
{
    /// <summary>
    /// Whether a key being held produces a second press, and when.
    ///
    /// A press fires at once and arms the clock for Delay; while the key stays down it fires again
    /// each time the clock is due, and the next time is set by the rule.
    /// </summary>
    public sealed class UWRepeat
    {
        public enum RuleEnum
        {
            FromNow,
            Accumulate,
            AccumulateOrNow,
            AccumulateOrCatchUp,
        }

        public float Delay;
        public float Every;
        public readonly RuleEnum Rule;

        private float mfNext;

        public UWRepeat(float pfDelay, float pfEvery, RuleEnum peRule)
        {
            Delay = pfDelay;
            Every = pfEvery;
            Rule = peRule;
        }

        public int Held { get; private set; }
        public float PressedAt { get; private set; }

        public void Reset()
        {
            Held = 0;
        }

        /// <summary>A press this frame arms the clock; a later frame's down fires when due.</summary>
        public bool Tick(int piKey, bool pbPressed, bool pbDown, float pfNow)
        {
            // A press fires at once and rearms the clock, replacing whatever key was held.
            if (pbPressed)
            {
                Held = piKey;
                PressedAt = pfNow;
                mfNext = pfNow + Delay;
                return true;
            }

            // Only the pressed key repeats; any other key is ignored, and 0 means no key.
            if (Held == 0 || Held != piKey)
            {
                return false;
            }

            // Releasing ends the hold, so the key must be pressed again before it repeats.
            if (!pbDown)
            {
                Held = 0;
                return false;
            }

            if (pfNow < mfNext)
            {
                return false;
            }

            switch (Rule)
            {
                // Counts from this frame and drops any lateness.
                case RuleEnum.FromNow: mfNext = pfNow + Every; break;
                // Keeps the schedule, so after a stall it fires every frame until it catches up.
                case RuleEnum.Accumulate: mfNext += Every; break;
                case RuleEnum.AccumulateOrNow:
                    mfNext += Every;
                    // Still behind after one step, so the schedule restarts from now.
                    if (mfNext < pfNow)
                    {
                        mfNext = pfNow + Every;
                    }
                    break;
                // When the next step is still past, it fires again next frame, once per frame
                // until caught up.
                default: mfNext = mfNext + Every > pfNow ? mfNext + Every : pfNow; break;
            }

            return true;
        }

        /// <summary>Held, or 0 for no key.</summary>
        public bool Hold(int piHeld, float pfNow)
        {
            if (piHeld == 0)
            {
                Held = 0;
                return false;
            }

            // A key other than the held one counts as a fresh press.
            return Tick(piHeld, piHeld != Held, true, pfNow);
        }
    }
}
