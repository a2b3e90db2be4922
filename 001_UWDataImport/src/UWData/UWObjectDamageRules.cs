using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>What blows do to things: which shrug them off, how quality wears, what bursts.</summary>
    public static class UWObjectDamageRules
    {
        /// <summary>The original value of UWRulesDeviations.DebrisLosesSpell.</summary>
        public const bool DebrisLosesSpellApplied = false;

        /// <summary>A quality class from this up shrugs a blow off.</summary>
        public const int ShrugOffQualityClass = 3;

        /// <summary>The fireball, the one missile that bursts where it strikes.</summary>
        public const int FireballId = 20;
        public const int FireballRadius = 16;
        public const int FireballDamage = 8;
        public const int FireballSound = 23;

        /// <summary>A thing at the highest quality (63) takes no wear.</summary>
        public static bool IsProtected(UWObject pOObject)
        {
            return pOObject != null && pOObject.Quality >= UWObjectIds.MaxQuality;
        }

        public static bool ShrugsOff(bool pbProtected, int piQualityClass)
        {
            return pbProtected || piQualityClass >= ShrugOffQualityClass;
        }

        /// <summary>
        /// Takes the damage off the quality, not below piFloor; with pbBreaks a thing worn down
        /// to the floor reaches 0, broken. True when the quality fell.
        /// </summary>
        public static bool Wear(int piQuality, int piDamage, int piFloor, bool pbBreaks, out int piNewQuality)
        {
            piNewQuality = piQuality;
            if (piDamage <= 0 || piQuality <= piFloor)
            {
                return false;
            }
            piNewQuality = System.Math.Max(piQuality - piDamage, piFloor);
            if (pbBreaks && piNewQuality == piFloor)
            {
                piNewQuality = 0;
            }
            return piNewQuality < piQuality;
        }

        /// <summary>
        /// The pile a broken thing leaves takes over what the thing held: its loaded contents (less
        /// a spell it carried, while UWRulesDeviations.DebrisLosesSpell is on) or else its link to
        /// them. The owner passes to a pile that can have one.
        /// </summary>
        public static void CarryIntoPile(UWObject pOBroken, UWObject pOPile, UWCommonObjectProperties pOCommon)
        {
            if (pOBroken == null || pOPile == null || pOBroken.HasQuantity)
            {
                return;
            }
            if (pOBroken.Contents != null)
            {
                bool lbLoseSpell = UWRules.Current.Deviations.DebrisLosesSpell;
                var lOCarried = new List<UWObject>();
                foreach (UWObject lOItem in pOBroken.Contents)
                {
                    if (lOItem != null && !(lbLoseSpell && lOItem.ID == UWObjectIds.SpellObject))
                    {
                        lOCarried.Add(lOItem);
                    }
                }
                pOPile.SetContents(lOCarried);
                pOPile.HasQuantity = false;
            }
            else if (pOBroken.Quantity != 0)
            {
                pOPile.HasQuantity = false;
                pOPile.Quantity = pOBroken.Quantity;
            }
            if (pOCommon != null && pOCommon.TryGet(pOPile.ID, out UWCommonObjectProperties.Entry lOEntry) && lOEntry.CanHaveOwner)
            {
                pOPile.Owner = pOBroken.Owner;
            }
        }

        /// <summary>A destroyed world container is used as it goes, so what it holds is let out.</summary>
        public static bool IsUsedWhenDestroyed(int piObjectId)
        {
            return UWObjectMechanics.IsWorldContainer(piObjectId);
        }

        /// <summary>The burst a missile makes where it strikes: radius in eighths, damage and sound; false for none.</summary>
        public static bool TryGetBlast(int piItemId, out int piRadius, out int piDamage, out int piSound)
        {
            bool lbBlast = piItemId == FireballId;
            piRadius = lbBlast ? FireballRadius : 0;
            piDamage = lbBlast ? FireballDamage : 0;
            piSound = lbBlast ? FireballSound : 0;
            return lbBlast;
        }
    }
}
