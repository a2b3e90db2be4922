using System.Collections.Generic;
namespace UWDataImport.UWData {
    // The actions held in the current frame, so that one press fires each action once per frame.
    public sealed class UWPressHold {
        public void Hold(UWAct peAct, int piFrame) {
            // A new frame number drops the previous frame's acts, so only equal frame numbers
            // match.
            if (miFrame != piFrame) { miFrame = piFrame; mOActs.Clear(); }
            // Holding an act twice in one frame keeps a single entry.
            if (!mOActs.Contains(peAct)) mOActs.Add(peAct);
        }

        public bool Holds(UWAct peAct, int piFrame) {
            return miFrame == piFrame && mOActs.Contains(peAct);
        }

        private int miFrame = -1;
        private readonly List<UWAct> mOActs = new List<UWAct>();
    }
}
