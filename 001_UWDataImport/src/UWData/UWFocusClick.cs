namespace UWDataImport.UWData {
    // What the pointer does in the frames just after the window gets focus back -- the click
    // that took the window is swallowed instead of landing in the world.
    public sealed class UWFocusClick {
        // long enough for a press and a release
        public const double WindowSeconds = 0.25;

        private bool mbArmed;          // focus gained, not yet ticked

        // a click is being swallowed, until its release
        private bool mbEating;
        private double mdOpenUntil = double.MinValue;      // seconds

        // get focus, and clear any state from a previous spell of it
        public void FocusGained() {
            // A press before the next Tick is swallowed at once.
            mbArmed = true;
            mbEating = false;
        }

        // lose it
        public void FocusLost() {
            mbArmed = false;
            mbEating = false;
            mdOpenUntil = double.MinValue;
        }

        // one frame, with the wall clock's now
        public void Tick(double pdNow) {
            if (mbArmed) {
                mbArmed = false;
                // The window opens on the first tick after focus and lasts WindowSeconds from that
                // tick.
                mdOpenUntil = pdNow + WindowSeconds;
            } else if (!mbEating && mdOpenUntil != double.MinValue && pdNow > mdOpenUntil) {
                mdOpenUntil = double.MinValue;
            }
        }

        public bool IsEating {
            get { return mbEating; }
        }

        public bool IsWatching {
            get { return mbArmed || mbEating || mdOpenUntil != double.MinValue; }
        }

        // One frame's button state -- whether it is swallowed.
        public bool Swallows(bool pbAnyDown, double pdNow) {
            if (mbEating) {
                if (pbAnyDown) return true;
                // the click ends with its release
                mbEating = false;
                mbArmed = false;
                mdOpenUntil = double.MinValue;
                return false;
            }
            // MinValue marks a closed window, and no time is at or below it.
            if (pbAnyDown && (mbArmed || pdNow <= mdOpenUntil)) {
                mbEating = true;
                return true;
            }
            return false;
        }
    }
}
