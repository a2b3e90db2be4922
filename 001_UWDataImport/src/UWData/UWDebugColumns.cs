using System;

namespace UWDataImport.UWData {
    /// <summary>
    /// Two-column layout decisions for the debug report.  A section's lines
    /// stay together in one column; the columns only switch at section
    /// boundaries.
    /// </summary>
    public static class UWDebugColumns {
        /// <summary>
        /// Two columns when the window fits two full ones, else one.
        /// </summary>
        public static int Count(float pfAvailable, float pfColumnWidth, float pfGap) {
            // Width 300 and gap 20 need 620 or more.
            return pfAvailable >= 2f * pfColumnWidth + pfGap ? 2 : 1;
        }

        /// <summary>
        /// Divides the stacked sections' heights between two columns at the
        /// one boundary that keeps the taller column lowest, and returns that
        /// height (the whole total for one column).  paColumnOf receives each
        /// section's column.
        /// </summary>
        public static float Split(float[] paHeights, int piColumns, int[] paColumnOf) {
            // paColumnOf must hold at least as many entries as paHeights.
            int iCount = paHeights.Length;
            float fTotal = 0f;
            for (int iIndex = 0; iIndex < iCount; ++iIndex) {
                fTotal += paHeights[iIndex];
            }
            // With one column or one section everything goes left, and the total comes back.
            if (piColumns < 2 || iCount < 2) {
                for (int iIndex = 0; iIndex < iCount; ++iIndex) {
                    paColumnOf[iIndex] = 0;
                }
                return fTotal;
            }
            int iBest = iCount; // iCount: the left column takes everything
            float fBestLevel = fTotal;
            float fLeft = 0f;
            // Boundary k puts sections 0..k-1 on the left. Ties keep the earliest boundary, and
            // the left taking all stands only if no boundary beats the total.
            for (int iCandidate = 1; iCandidate < iCount; ++iCandidate) {
                fLeft += paHeights[iCandidate - 1];
                // For heights 3, 5, 4, boundary 1 gives max(3, 9) = 9 and boundary 2 gives max(8,
                // 4) = 8, so two sections go left.
                float fLevel = Math.Max(fLeft, fTotal - fLeft);
                if (fLevel < fBestLevel) {
                    fBestLevel = fLevel;
                    iBest = iCandidate;
                }
            }
            for (int iIndex = 0; iIndex < iCount; ++iIndex) {
                paColumnOf[iIndex] = iIndex >= iBest ? 1 : 0;
            }
            return fBestLevel;
        }
    }
}
