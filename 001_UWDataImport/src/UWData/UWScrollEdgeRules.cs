using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The rolling poles at the ends of the message scroll and the conversation scroll: the pole
    /// turns one frame for each line the text scrolls. SCRLEDGE.GR holds the left pole's five
    /// frames, then the right pole's five; both scrolls show the same poles, the conversation
    /// counting its own turns.
    /// </summary>
    public static class UWScrollEdgeRules
    {
        public const int PoleFrames = 5;
        public const int RightPoleFirst = 5;

        /// <summary>The frame after piSteps turns, wrapped into 0 to piFrames - 1.</summary>
        public static int Advance(int piFrame, int piFrames, int piSteps = 1)
        {
            if (piFrames <= 0) return 0;
            return ((piFrame + piSteps) % piFrames + piFrames) % piFrames;
        }

        /// <summary>
        /// How many lines the text moved up between two showings: the smallest shift that lays
        /// the old lines still shown over the start of the new ones. Lines only added below, or
        /// none changed, scroll nothing; a wholly new page scrolls by every old line.
        /// </summary>
        public static int GetScrollAmount(IList<string> pOBefore, IList<string> pOAfter)
        {
            int liBefore = pOBefore == null ? 0 : pOBefore.Count;
            int liAfter = pOAfter == null ? 0 : pOAfter.Count;
            for (int liShift = 0; liShift < liBefore; liShift++)
            {
                int liOverlap = System.Math.Min(liBefore - liShift, liAfter);
                bool lbMatch = liOverlap > 0;
                for (int i = 0; i < liOverlap && lbMatch; i++)
                {
                    lbMatch = pOBefore[liShift + i] == pOAfter[i];
                }
                if (lbMatch) return liShift;
            }
            return liBefore;
        }

        public static int GetMainLeftImage(int piFrame)
        {
            return fStep(piFrame);
        }

        public static int GetMainRightImage(int piFrame)
        {
            return RightPoleFirst + fStep(piFrame);
        }

        public static int GetConversationLeftImage(int piFrame)
        {
            return fStep(piFrame);
        }

        public static int GetConversationRightImage(int piFrame)
        {
            return RightPoleFirst + fStep(piFrame);
        }

        // Any frame, negatives too, as a pole step 0 to 4.
        private static int fStep(int piFrame)
        {
            return (piFrame % PoleFrames + PoleFrames) % PoleFrames;
        }
    }
}
