using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The lore-look identification test.  The result lives in the low two bits of the
    /// object's heading, and the bit above them flags an item whose test was already spent.
    /// </summary>
    public static class UWLoreCheck
    {
        /// <summary>
        /// Results run from ResultUnknown to ResultNamed and fit in the two bits under ResultMask.
        /// AttemptedBit sits just above them, so a settled named item has heading 7.
        /// </summary>
        public const int ResultUnknown = 1;
        public const int ResultMagical = 2;
        public const int ResultNamed = 3;
        public const int LoreTarget = 10;
        public const int OwnTradeTarget = 15;
        public const int PartnerTradeTarget = 20;
        private const int AttemptedBit = 4;
        private const int ResultMask = 3;
        private const int DoorMajorClass = 5;
        private const int TrapMajorClass = 6;
        private const int DirectionalRenderType = 2;
        private const int RenderTypeMask = 3;

        // Doors and traps are never identified, and neither is an item whose render type in the
        // common property byte is directional.
        public static bool CanBeIdentified(UWObject pOItem, UWCommonObjectProperties pOCommon)
        {
            if (pOItem == null)
            {
                return false;
            }

            int lMajorClass = UWObjectIds.Major(pOItem.ID);
            if (lMajorClass == DoorMajorClass || lMajorClass == TrapMajorClass)
            {
                return false;
            }

            if (pOCommon == null)
            {
                return true;
            }

            UWCommonObjectProperties.Entry lOEntry;
            // An id with no entry in the property table counts as identifiable, just as when no
            // table is given.
            if (!pOCommon.TryGet(pOItem.ID, out lOEntry))
            {
                return true;
            }

            return (lOEntry.Byte9 & RenderTypeMask) != DirectionalRenderType;
        }

        // The first look spends the test once and remembers it; every later look reports the
        // remembered result without rolling again.  The result never falls below the stored one.
        public static int Evaluate(UWObject pOItem, int piLoreSkill, UWCommonObjectProperties pOCommon)
        {
            // An item that can't be identified reports unknown, and its heading is left untouched.
            if (!CanBeIdentified(pOItem, pOCommon))
            {
                return ResultUnknown;
            }

            // Once the attempted bit is set, the stored result comes back with no new roll. This
            // holds until ResetAttempts clears the bit.
            if ((pOItem.Heading & AttemptedBit) != 0)
            {
                return pOItem.Heading & ResultMask;
            }

            // With a running session the target comes from its inventory; without one, LoreTarget
            // (10) is used.
            int lLookTarget = UWGameSession.Current != null
                ? UWGameSession.Current.Game.Inventory.LoreLookTarget
                : LoreTarget;

            // Adding one moves the check's outcome onto the result scale. Anything below
            // ResultUnknown is raised to it.
            int lResult = (int)UWSkillCheck.Check(piLoreSkill, lLookTarget) + 1;
            if (lResult < ResultUnknown)
            {
                lResult = ResultUnknown;
            }

            // ResetAttempts keeps the stored result, so a worse roll after a reset can't lower
            // what the item already showed.
            int lPreviousResult = pOItem.Heading & ResultMask;
            if (lResult < lPreviousResult)
            {
                lResult = lPreviousResult;
            }

            // The whole heading is rewritten, so any bits above AttemptedBit are dropped. A result
            // of 2 gives heading 6.
            pOItem.Heading = (ushort)(AttemptedBit | lResult);

            return lResult;
        }

        // Clears the attempted flag on every identifiable object of a level's masterlist, skipping
        // the mobile slots; the stored result stays.
        public static void ResetLevelAttempts(IList<UWObject> pOMasterlist, UWCommonObjectProperties pOCommon)
        {
            if (pOMasterlist == null)
            {
                return;
            }

            for (int lIndex = 0; lIndex < pOMasterlist.Count; lIndex++)
            {
                UWObject lOObject = pOMasterlist[lIndex];
                // IsMobileSlot is asked about the list index, so the masterlist must be in slot
                // order.
                if (lOObject == null || UWLevArkLayout.IsMobileSlot(lIndex) || !CanBeIdentified(lOObject, pOCommon))
                {
                    continue;
                }

                // Masking with ResultMask clears the attempted bit and everything above it.
                // Heading 6 becomes 2.
                lOObject.Heading = (ushort)(lOObject.Heading & ResultMask);
            }
        }

        // Clears the attempted flag on every identifiable carried item; the stored result stays.
        public static void ResetAttempts(IEnumerable<UWObject> pOCarried, UWCommonObjectProperties pOCommon)
        {
            if (pOCarried == null)
            {
                return;
            }

            foreach (UWObject lOObject in pOCarried)
            {
                if (lOObject == null || !CanBeIdentified(lOObject, pOCommon))
                {
                    continue;
                }

                lOObject.Heading = (ushort)(lOObject.Heading & ResultMask);
            }
        }

        // Settles an item as named without a test.
        public static bool Identify(UWObject pOItem, UWCommonObjectProperties pOCommon)
        {
            if (!CanBeIdentified(pOItem, pOCommon))
            {
                return false;
            }

            // The heading becomes 7, attempted plus named, so every later look returns ResultNamed
            // without a roll.
            pOItem.Heading = (ushort)(AttemptedBit | ResultMask);
            return true;
        }
    }
}
