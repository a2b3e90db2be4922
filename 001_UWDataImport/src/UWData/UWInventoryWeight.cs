using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>Weights of carried things, in tenths of a stone as COMOBJ.DAT gives masses.</summary>
    public static class UWInventoryWeight
    {
        /// <summary>
        /// One thing with all it holds: its mass once per item of a stack, and the weight of its
        /// contents (as held, or through its link in the records given).
        /// </summary>
        public static int GetItemTenthStones(UWObject pOItem, UWCommonObjectProperties pOCommon, IList<UWObject> pORecords = null)
        {
            if (pOItem == null || pOCommon == null)
            {
                return 0;
            }
            int liMass = pOCommon.TryGet(pOItem.ID, out UWCommonObjectProperties.Entry lOEntry) ? lOEntry.MassTenthStones : 0;
            int liWeight = liMass * UWStackRules.CountAtLeastOne(pOItem);
            if (!pOItem.HasQuantity)
            {
                IEnumerable<UWObject> lOHeld = pOItem.Contents ?? UWObjectChain.Walk(pOItem, pORecords, UWLevArkLayout.ObjectCount);
                foreach (UWObject lOContent in lOHeld)
                {
                    liWeight += GetItemTenthStones(lOContent, pOCommon, pORecords);
                }
            }
            return liWeight;
        }

        public static int GetTotalTenthStones(IEnumerable<UWObject> pOItems, UWCommonObjectProperties pOCommon)
        {
            int liTotal = 0;
            if (pOItems != null)
            {
                foreach (UWObject lOItem in pOItems)
                {
                    liTotal += GetItemTenthStones(lOItem, pOCommon);
                }
            }
            return liTotal;
        }

        /// <summary>Whole stones still to be carried under the limit (both in tenths); never below 0.</summary>
        public static int RemainingStones(int piLimitTenths, int piCarriedTenths)
        {
            return System.Math.Max(0, piLimitTenths - piCarriedTenths) / 10;
        }

        public static int RemainingStones(UWPlayerData pOPlayer, int piCarriedTenths)
        {
            return RemainingStones(pOPlayer != null ? pOPlayer.MaxWeight : 0, piCarriedTenths);
        }

        /// <summary>Tenths as stones with one decimal: 123 is "12.3".</summary>
        public static string Format(int piTenths)
        {
            string lsSign = piTenths < 0 ? "-" : string.Empty;
            int liTenths = System.Math.Abs(piTenths);
            return lsSign + (liTenths / 10) + "." + (liTenths % 10);
        }
    }
}
