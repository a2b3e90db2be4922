using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What the player carries holds static slots of the level he is on, as in the original:
    /// taken on arriving, given back on leaving. The level keeps them while they are held, and
    /// saving writes them where they are.
    /// </summary>
    public static class UWCarriedSlots
    {
        private static readonly ConditionalWeakTable<UWLevel, HashSet<UWObject>> msHeld = new ConditionalWeakTable<UWLevel, HashSet<UWObject>>();

        /// <summary>Gives each carried object a static slot of the level, while slots last.</summary>
        public static void TakeSlots(UWLevel pOLevel, IList<UWObject> pOCarried)
        {
            if (pOLevel == null || pOLevel.Masterlist == null || pOCarried == null)
            {
                return;
            }
            HashSet<UWObject> lOHeld = msHeld.GetOrCreateValue(pOLevel);
            List<UWObject> lOMaster = pOLevel.Masterlist;
            foreach (UWObject lOObject in pOCarried)
            {
                if (lOObject == null || lOMaster.Contains(lOObject))
                {
                    continue;
                }
                int liSlot = pOLevel.TakeStaticSlot();
                if (liSlot == 0)
                {
                    return;
                }
                while (lOMaster.Count <= liSlot)
                {
                    lOMaster.Add(null);
                }
                lOMaster[liSlot] = lOObject;
                lOHeld.Add(lOObject);
            }
        }

        /// <summary>Gives the slots of the carried objects back to the level.</summary>
        public static void ReturnSlots(UWLevel pOLevel, IList<UWObject> pOCarried)
        {
            if (pOLevel == null || pOLevel.Masterlist == null || pOCarried == null)
            {
                return;
            }
            msHeld.TryGetValue(pOLevel, out HashSet<UWObject> lOHeld);
            List<UWObject> lOMaster = pOLevel.Masterlist;
            foreach (UWObject lOObject in pOCarried)
            {
                int liSlot = lOObject != null ? lOMaster.IndexOf(lOObject) : -1;
                if (!UWLevArkLayout.IsStaticSlot(liSlot))
                {
                    continue;
                }
                lOMaster[liSlot] = null;
                pOLevel.ReturnStaticSlot(liSlot);
                lOHeld?.Remove(lOObject);
            }
        }

        /// <summary>Whether the object holds a slot of the level as something carried.</summary>
        public static bool IsHeld(UWLevel pOLevel, UWObject pOObject)
        {
            return pOLevel != null && msHeld.TryGetValue(pOLevel, out HashSet<UWObject> lOHeld) && lOHeld.Contains(pOObject);
        }
    }
}
