using System;

namespace UWDataImport.UWData
{
    /*
     * the shared stack_ok rule: one rule decides whether an action adds to an
     * object's quantity, tested against the same >= 0x200 special-property rule.
     */
    public static class UWStackRules
    {
        public const int SpecialPropertyThreshold = 0x200;
        /// <summary>
        /// 511, the largest count below the threshold, so a joined barter stack never lands in the
        /// special-property range.
        /// </summary>
        public const int MaxStackCount = 0x1FF;

        /// <summary>quantity is a stack count and not a special property a stacking add
        /// would overwrite (quantity >= 0x200).</summary>
        public static bool IsStackable(UWObject pOObject)
        {
            if (pOObject == null) return false;
            return pOObject.HasQuantity && pOObject.Quantity < SpecialPropertyThreshold;
        }

        public static bool HasSpecialProperty(UWObject pOObject)
        {
            return pOObject != null && pOObject.HasQuantity
                && pOObject.Quantity >= SpecialPropertyThreshold;
        }

        /// <summary>the stack count this holder puts a hand on: 1 for singles,
        /// the quantity for stacks.</summary>
        public static int Count(UWObject pOObject)
        {
            // A stackable holder with quantity 0 counts 0 here; CountAtLeastOne is the form that
            // never goes below 1.
            if (!IsStackable(pOObject)) return 1;
            return pOObject.Quantity;
        }
        public static int CountAtLeastOne(UWObject pOObject) { return Math.Max(1, Count(pOObject)); }
        public static bool IsStack(UWObject pOObject) { return Count(pOObject) > 1; }

        /// <summary>test-and-decrement in one step: a stacked holder loses exactly one
        /// and reports true, a single or special-property holder reports false.</summary>
        public static bool TryTakeOne(UWObject pOObject)
        {
            if (!IsStack(pOObject)) return false;
            // Only reached at quantity 2 or more, so the result is at least 1 and the ushort cast
            // cannot wrap.
            pOObject.Quantity = (ushort)(pOObject.Quantity - 1);
            return true;
        }

        /// <summary>stack_ok for the barter tray: the released holder joins a resting holder
        /// when both are stackable and of one kind and the joined count stays within the cap.</summary>
        public static bool CanJoinBarterStack(UWObject pOTarget, UWObject pOAdded)
        {
            if (!IsStackable(pOTarget) || !IsStackable(pOAdded)) return false;
            if (pOTarget.ID != pOAdded.ID) return false;
            // 300 + 211 = 511 joins; 300 + 212 = 512 is refused.
            return pOTarget.Quantity + pOAdded.Quantity <= MaxStackCount;
        }
    }
}
