/*
 * Splits the entries 0 to piCount-1 into those that end now and those left over, clearing both
 * lists first.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData {
    public static class UWAnimListRules {
        public const float StepSeconds = 0.25f;

        public static void EndInOneStep(
            int piCount,
            List<int> pOEndNow,
            List<int> pOLeft)
        {
            pOEndNow.Clear();
            pOLeft.Clear();

            List<int> OOrder = new List<int>(piCount);
            for (int iEntry = 0; iEntry < piCount; iEntry++)
                OOrder.Add(iEntry);

            int iRemaining = piCount;

            // Each pass takes one entry and shrinks the remainder from its end. For 5, pOEndNow
            // gets 0, 1, 2 and pOLeft gets 4, 3; for 0 both stay empty.
            for (int iToEnd = 0; iToEnd < iRemaining; iToEnd++) {
                pOEndNow.Add(OOrder[iToEnd]);

                iRemaining--;

                if (iRemaining <= 0 || iRemaining == iToEnd)
                    continue;

                // Move the last remaining entry into the chosen slot.
                OOrder[iToEnd] = OOrder[iRemaining];
            }

            for (int iLeft = 0; iLeft < iRemaining; iLeft++)
                pOLeft.Add(OOrder[iLeft]);
        }
    }
}
