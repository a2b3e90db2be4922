namespace UWDataImport.UWData {

    /// <summary>
    /// A flask's displayed levels chasing its real ones, one step a firing, and two
    /// bubble clocks.
    /// </summary>
    public sealed class UWFlaskGauge {

        public int ShownHealthLevel { get { return miShownHealthLevel; } }
        public int ShownManaLevel { get { return miShownManaLevel; } }

        public int HealthBubbleFrame { get { return mOHealthBubbles.FrameAt(miShownHealthLevel); } }
        public int ManaBubbleFrame { get { return mOManaBubbles.FrameAt(miShownManaLevel); } }

        /// <summary>True while something can be seen to be happening in the flasks.</summary>
        public bool Advance(float pfElapsedSeconds, int piHealth, int piMaxHealth,
                int piMana, int piMaxMana, bool pbFilling) {
            int lITargetHealth = UWFlasks.GetLevel(piHealth, piMaxHealth);
            int lITargetMana = UWFlasks.GetLevel(piMana, piMaxMana);

            bool lbChanged = false;
            // The first call snaps straight to the real levels rather than climbing from zero.
            if (miShownHealthLevel < 0 || miShownManaLevel < 0) {
                miShownHealthLevel = lITargetHealth;
                miShownManaLevel = lITargetMana;
                lbChanged = true;
            }

            // While the flasks fill, no bubble stays on screen.
            if (pbFilling && (mOHealthBubbles.IsBubbling || mOManaBubbles.IsBubbling)) {
                // Both flasks stop, even if only one was bubbling.
                mOHealthBubbles.Stop();
                mOManaBubbles.Stop();
                lbChanged = true;
            }

            // A long elapsed time yields several firings, so levels can move several steps in one
            // call.
            for (int lIFirings = mOClock.Advance(pfElapsedSeconds); lIFirings > 0; --lIFirings) {
                // no new bubble starts while the flasks fill
                if (!pbFilling) {
                    // one pull decides whether a bubble starts, its low bit in which flask
                    int lIDecision = UWRandom.Next(32768);
                    // 1638 of 32768 is about 5% per firing. An even draw starts health and an odd
                    // draw starts mana; a running bubble is unaffected by Start.
                    if (lIDecision < UWFlaskAnimation.StartChance) {
                        ((lIDecision & 1) == 0 ? mOHealthBubbles : mOManaBubbles).Start();
                    }
                }

                // a step towards the current level - one at a time
                if (miShownHealthLevel != lITargetHealth) {
                    // One step per firing: going from 3 to 9 takes six firings, 1.5 s.
                    miShownHealthLevel += miShownHealthLevel < lITargetHealth ? 1 : -1;
                    lbChanged = true;
                }
                if (miShownManaLevel != lITargetMana) {
                    miShownManaLevel += miShownManaLevel < lITargetMana ? 1 : -1;
                    lbChanged = true;
                }

                // Bubbles step with the level after this firing's move.
                lbChanged |= mOHealthBubbles.Step(miShownHealthLevel);
                lbChanged |= mOManaBubbles.Step(miShownManaLevel);
            }
            return lbChanged;
        }

        /// <summary>Where a level sits in the flask: the middle of its step out of
        /// twelve.</summary>
        public static float GetShownFill(int piLevel) {
            // Level 0 sits at 0.5/12 ≈ 0.042 and level 11 at 11.5/12 ≈ 0.958.
            return (piLevel + 0.5f) / 12f;
        }

        private readonly UWTickClock mOClock = new UWTickClock(UWFlaskAnimation.StepSeconds);
        private readonly UWFlaskAnimation mOHealthBubbles = new UWFlaskAnimation();
        private readonly UWFlaskAnimation mOManaBubbles = new UWFlaskAnimation();
        private int miShownHealthLevel = -1;
        private int miShownManaLevel = -1;

    }
}
