namespace UWDataImport.UWData {

    /// <summary>
    /// The gas that rises in a flask.
    ///
    /// Once started, each firing advances the frame by one; after frame 11 the flask
    /// returns to frame 0 and the bubble ends. Bubbles show only at levels
    /// <see cref="LowestLevel"/> to <see cref="HighestLevel"/>.
    /// </summary>
    public sealed class UWFlaskAnimation {

        public const float StepSeconds = 0.25f;
        public const int FrameCount = 12;
        /// <summary>Frame 1 onward rises a step; frame 0 is the calm flask.</summary>
        public const int FirstShownFrame = 1;
        public const int LowestLevel = 1;
        public const int HighestLevel = 7;
        /// <summary>Out of 32768: the chance per firing that a bubble starts.</summary>
        public const int StartChance = 1_638;

        private bool mbBubbling;
        private int miFrame;

        public bool IsBubbling { get { return mbBubbling; } }

        /// <summary>The composition frame showing, or -1 for the calm flask.</summary>
        public int FrameAt(int piLevel) {
            // Frame 0 shows calm even while bubbling, as do level 0 and levels above 7.
            return mbBubbling && miFrame > 0 && piLevel >= LowestLevel && piLevel <= HighestLevel ? miFrame : -1;
        }

        /// <summary>Starts a bubble; the firings that follow move it along.</summary>
        public void Start() { mbBubbling = true; }

        /// <summary>One firing of the counter. Returns whether anything could be seen
        /// to change.</summary>
        public bool Step(int piLevel) {
            // Outside levels 1–7 the bubble is frozen, not ended, and it resumes when the level
            // returns.
            if (!mbBubbling || piLevel < LowestLevel || piLevel > HighestLevel) {
                return false;
            }
            // Frames 1–11 take eleven firings and the twelfth resets, so a bubble lasts 12 × 0.25
            // s = 3 s.
            if (miFrame == FrameCount - 1) {
                miFrame = 0;
                mbBubbling = false;
            } else {
                ++miFrame;
            }
            return true;
        }

        /// <summary>
        /// Resetting the frame makes the next Start run from the beginning.
        /// </summary>
        public void Stop() {
            mbBubbling = false;
            miFrame = 0;
        }
    }
}
