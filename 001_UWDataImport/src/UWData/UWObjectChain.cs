using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Walks object chains by their Link fields, stopping at index 0, at an
    /// index out of range, after a step limit or, optionally, at a record seen
    /// before.
    /// </summary>
    public static class UWObjectChain
    {
        /// <summary>
        /// Lazy: nothing runs, not even the null check, until enumeration starts. Index 0 ends a
        /// chain, so record 0 is never yielded.
        /// </summary>
        public static IEnumerable<UWObject> WalkFrom(int piFirst,
            IList<UWObject> pORecords, int piCount, int piMaxSteps,
            bool pbStopOnRevisit = true)
        {
            if (pORecords == null)
                yield break;

            if (piCount > pORecords.Count)
                piCount = pORecords.Count;
            // Without the revisit check, a looping chain ends only at piMaxSteps.
            var loSeen = pbStopOnRevisit ? new HashSet<UWObject>() : null;

            int li = piFirst;
            for (int liStep = 0; liStep < piMaxSteps && li > 0 && li < piCount; liStep++)
            {
                var lo = pORecords[li];
                if (lo == null)
                    yield break;
                if (loSeen != null && !loSeen.Add(lo))
                    yield break;

                yield return lo;
                li = lo.Link;
            }
        }

        public static IEnumerable<UWObject> Walk(UWObject pOOwner,
            IList<UWObject> pORecords, int piMaxSteps, bool pbStopOnRevisit = true)
        {
            if (pOOwner == null || pORecords == null)
                return System.Array.Empty<UWObject>();
            // The owner's Quantity is taken as the index of the first linked record.
            return WalkFrom(pOOwner.Quantity, pORecords, pORecords.Count, piMaxSteps,
                pbStopOnRevisit);
        }
    }
}
