using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /*
     * the rules a container spill obeys which don't depend on a resolved contents chain.
     *
     * asymmetric spill: UW1 never frees locks, UW2 frees them. the per-version
     * decision is LocksFreedOnSpill, the answer not a code path.
     */
    public static class UWSpillRules
    {
        /// <summary>every object in the container, lock frames included.</summary>
        public static List<UWObject> Partition(IEnumerable<UWObject> pOContents)
        {
            return Partition(pOContents, false);
        }

        /// <summary>lock frames are skipped (pbFreeLocks = true) or stay in the list to
        /// spill with everything else (pbFreeLocks = false).</summary>
        public static List<UWObject> Partition(IEnumerable<UWObject> pOContents, bool pbFreeLocks)
        {
            // Always a new list in input order; the input is left unchanged, and null input or
            // null entries give an empty or shorter list.
            List<UWObject> lokLeft = new List<UWObject>();
            if (pOContents == null) return lokLeft;
            foreach (UWObject loObject in pOContents)
            {
                if (loObject == null) continue;
                if (pbFreeLocks && loObject.ID == 271) continue;
                lokLeft.Add(loObject);
            }
            return lokLeft;
        }

        /// <summary>
        /// Only Uw2 frees locks; every other game value keeps lock frames in the spill.
        /// </summary>
        public static bool LocksFreedOnSpill(UWGame peGame)
        {
            return peGame == UWGame.Uw2;
        }

        /// <summary>the use-trigger objects among the contents.</summary>
        public static List<UWObject> UseTriggers(IEnumerable<UWObject> pOContents)
        {
            List<UWObject> lokTriggers = new List<UWObject>();
            if (pOContents == null) return lokTriggers;
            foreach (UWObject loObject in pOContents)
            {
                if (loObject == null) continue;
                if (loObject.ID != 418) continue;
                lokTriggers.Add(loObject);
            }
            return lokTriggers;
        }

        /// <summary>the first lock frame when it is locked, null when the spill is free.</summary>
        public static UWObject FindLockedLock(IEnumerable<UWObject> pOContents)
        {
            if (pOContents == null) return null;
            foreach (UWObject loObject in pOContents)
            {
                if (loObject == null) continue;
                if (loObject.ID != 271) continue;
                // Only the first lock frame decides: if it is unlocked the result is null even
                // when a later lock frame is locked.
                return UWObjectMechanics.IsLockLocked(loObject) ? loObject : null;
            }
            return null;
        }

        /// <summary>pull the first lock frame out of the working list.</summary>
        public static UWObject TakeFirstLock(List<UWObject> pOContents)
        {
            if (pOContents == null) return null;
            for (int i = 0; i < pOContents.Count; i++)
            {
                UWObject loObject = pOContents[i];
                if (loObject == null) continue;
                if (loObject.ID != 271) continue;
                // Changes the caller's list and removes only the first lock frame; null entries
                // are passed over and stay in place.
                pOContents.RemoveAt(i);
                return loObject;
            }
            return null;
        }

        /// <summary>the "container is empty" message is announced on an empty spill, but only the
        /// player's own - a monster's loot spilling to the floor says nothing.</summary>
        public static bool AnnouncesEmpty(int piSpilled, bool pbPlayerUsed)
        {
            return piSpilled == 0 && pbPlayerUsed;
        }
    }
}
