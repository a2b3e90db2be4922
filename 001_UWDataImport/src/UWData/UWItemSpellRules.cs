using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The spell a thing lying in the world casts on whoever uses it, and the charge it spends.
    /// </summary>
    public static class UWItemSpellRules
    {
        /// <summary>
        /// Whether the thing casts on use; the spell's class (negative for a place in the spell
        /// list) and number come out. pbSpendCharge takes a charge for this cast.
        /// </summary>
        public static bool TryCastFromWorldObject(UWObject pOThing, List<UWObject> pORecords, bool pbSpendCharge, out int piSpellClass, out int piSpellNumber)
        {
            piSpellClass = -1;
            piSpellNumber = 0;
            UWObject lOSpell;
            bool lbOnUse;
            if (pOThing == null || pOThing.HasQuantity
                || !UWObjectMechanics.TryDecodeSpell(pOThing, pORecords, false, out lOSpell, out piSpellClass, out piSpellNumber, out lbOnUse)
                || !lbOnUse)
            {
                return false;
            }

            if (pbSpendCharge)
            {
                UWCarriedSpellRulesUw2.UseCharges(pOThing, pORecords, 1);
            }

            return true;
        }
    }
}
