using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Enchant Spell (UW2 object 288) target rules.
    /// </summary>
    public static class UWEnchantSpellRulesUw2
    {
        public enum OutcomeEnum
        {
            CannotEnchant = 0,
            Enchanted = 1,
            Blown = 2,
            Destroyed = 3
        }

        public const int SpellObjectId = 288;

        /// <summary>Point Gain (12): enchantment raises to the next point-gain level or crumbles.</summary>
        public const int TierMajor = 12;

        /// <summary>UW2 message strings.</summary>
        public const int CannotEnchantString = 301;
        public const int EnchantedString = 302;
        public const int AttemptString = 319;
        public const int BlazeString = 320;

        // Blast: dice, sides and damage type.
        public const int BlastDice = 10;
        public const int BlastSides = 6;
        public const int BlastDamageType = 11;

        /// <summary>Exploss.</summary>
        public const int ExplosionId = 450;

        private const int MajorHack = 0;
        private const int ClassWeapon = 0;
        private const int ClassFood = 11;
        private const int ClassReagent = 14;
        private const int ClassBook = 19;
        private const int ClassFurniture = 21;
        private const int DaggerId = 3;
        private const int BrokenDaggerId = 199;      // Uw2Data.BrokenDagger
        private const int DebrisId = 214;            // Uw2Data.Debris
        private const int WoodChipsId = 220;
        private const int BrokenWeaponBase = 197;    // Uw2Data.BrokenWeaponBs
        private const int CastOnUseFlag = 4;
        private const int SpecialLink = 512;

        /// <summary>
        /// Whether an enchantment of the given major and effect may charge the object;
        /// reagents, the highest Point Gain effects and the food, reagent and book
        /// classes refuse.
        /// </summary>
        public static bool Chargeable(int piObjectId, int piMajor, int piEffect)
        {
            // Major 7 with the reagent effect and major 13 with effects 12..15 refuse a charge
            // whatever the object's class.
            if (piMajor == 7 && piEffect == ClassReagent) { return false; }
            if (piMajor == 13 && piEffect >= TierMajor && piEffect <= 15) { return false; }

            // The class is bits 4..8 of the ID. For example, 288 (0x120) gives class 18.
            switch ((piObjectId & 0x1F0) >> 4)
            {
                case ClassFood:
                case ClassReagent:
                case ClassBook:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Destroy fallback: the dagger breaks to the broken dagger, other melee weapons
        /// to their skill's broken weapon, furniture scatters as wood chips, everything
        /// else becomes Debris.
        /// </summary>
        public static int DebrisOf(int piObjectId, UWObjectClassProperties pOProperties)
        {
            int iClass = (piObjectId & 0x1F0) >> 4;

            if (iClass == ClassWeapon)
            {
                if (piObjectId == DaggerId) { return BrokenDaggerId; }

                UWObjectClassProperties.MeleeWeapon oMelee;
                // Without class properties, or when the ID is not a melee weapon, a weapon-class
                // object falls back to Debris.
                if (pOProperties != null && pOProperties.TryGetMeleeWeapon(piObjectId, out oMelee))
                {
                    // The broken weapon ID is 197 plus the skill type, so skill type 1 gives 198.
                    return oMelee.SkillType + BrokenWeaponBase;
                }
                return DebrisId;
            }
            if (iClass == ClassFurniture)
            {
                return WoodChipsId;
            }
            return DebrisId;
        }

        /// <summary>
        /// Applies the spell to an object: a chargeable chained enchantment gains charges
        /// or blows the object to debris, a Point Gain enchantment tiers up, and an
        /// unlinked major-0 object gets a fresh enchantment.
        /// </summary>
        public static OutcomeEnum Enchant(UWObject pOThing, IList<UWObject> pORecords,
            int piLevel, int piCasting, UWObjectClassProperties pOProperties,
            out UWObject pOSpellGone)
        {
            pOSpellGone = null;
            // A null target is refused before any record is read.
            if (pOThing == null) { return OutcomeEnum.CannotEnchant; }

            UWObject oSpell;
            int iEffect, iMajor;
            bool bEnchant;
            if (UWObjectMechanics.TryDecodeSpell(pOThing, pORecords, false,
                out oSpell, out iMajor, out iEffect, out bEnchant))
            {
                if (bEnchant && Chargeable(pOThing.ID, iMajor, iEffect))
                {
                    return fCharge(pOThing, pORecords, iEffect, piLevel, piCasting, pOProperties, out pOSpellGone);
                }
                // An enchantment that cannot be charged is refused and the object is left
                // alone.
                if (bEnchant)
                {
                    return OutcomeEnum.CannotEnchant;
                }

                if (iMajor == TierMajor)
                {
                    return fNextTier(pOThing, iEffect, piLevel, piCasting);
                }
                return OutcomeEnum.CannotEnchant;        // non-enchanting spell, ignored
            }

            // unlinked major-0 object gets a fresh enchantment
            if (UWObjectIds.Major(pOThing.ID) != MajorHack || (!pOThing.HasQuantity && pOThing.Quantity != 0))
            {
                return OutcomeEnum.CannotEnchant;
            }

            // The modulo is applied before the shift. Minor 0..1 gets 0 or 4, other minors get 0
            // or 8. The result is ORed into 704, giving 704/708 or 704/712.
            int iSuccess = (UWObjectIds.Minor(pOThing.ID) <= 1) ? (UWRandom.Next(32768) % 2 << 2)
                                                                : (UWRandom.Next(32768) % 2 << 3);
            pOThing.HasQuantity = true;
            pOThing.IsEnchanted = true;
            // Clears the cast-on-use bit so the new enchantment starts without it.
            pOThing.Flags = (ushort)(pOThing.Flags & ~CastOnUseFlag);
            pOThing.Quantity = (ushort)(704 | iSuccess);
            return OutcomeEnum.Enchanted;
        }

        // Point Gain: tier up, or fizzle to debris when magnitude is below the next tier.
        private static OutcomeEnum fNextTier(UWObject pOThing, int piEffect, int piLevel, int piCasting)
        {
            if (UWObjectIds.Major(pOThing.ID) != MajorHack) { return OutcomeEnum.CannotEnchant; }

            int iMinor = UWObjectIds.Minor(pOThing.ID);
            int iEffect2, iMagnitude;
            // Minor 0..1 takes effects 0..2 after dropping bit 4. Magnitude example: level 16 and
            // casting 22 give (16-8)/4 + 22/11 = 4. Division truncates toward zero, so levels
            // 5..11 add 0.
            if (iMinor <= 1 && piEffect < 8 && (piEffect & ~CastOnUseFlag) < 3)
            {
                iEffect2 = piEffect & ~CastOnUseFlag;               // 0..2
                iMagnitude = (piLevel - 8) / 4 + (piCasting / 11);
            }
            else if (iMinor >= 2 && (piEffect & ~8) < 7)
            {
                iEffect2 = piEffect & ~8;                           // 0..6
                // BlastDice serves here as the constant 10. For example, level 10 and casting 33
                // give 10 + 3 - 10 = 3.
                iMagnitude = piLevel + (piCasting / 11) - BlastDice;
            }
            else
            {
                return OutcomeEnum.CannotEnchant;
            }

            // An effect index above the magnitude destroys the object and leaves its quantity
            // unchanged.
            if (iEffect2 > iMagnitude) { return OutcomeEnum.Destroyed; }

            // Keeps bits 4..8, writes effect+1 in the low four bits (15 wraps to 0) and sets 512.
            // All other high bits are dropped.
            pOThing.Quantity = (ushort)((pOThing.Quantity & 0x1F0)
                | ((piEffect + 1) & 15) | SpecialLink);
            return OutcomeEnum.Enchanted;
        }

        private static OutcomeEnum fCharge(UWObject pOThing, IList<UWObject> pORecords,
            int piEffect, int piLevel, int piCasting, UWObjectClassProperties pOProperties,
            out UWObject pOSpellGone)
        {
            pOSpellGone = null;

            UWObject oSpell = UWObjectMechanics.FindChainedSpellObject(pOThing, pORecords);
            if (oSpell == null)
            {
                // With no chained spell there is nothing to charge, yet the result is still
                // reported as Enchanted.
                return OutcomeEnum.Enchanted;                // nothing chained to charge
            }

            // Effects below 64 map to 1..8, and anything higher maps to 4.
            int iEffect2 = (piEffect < 64) ? (piEffect / 8 + 1) : 4;
            int iSkill = ((piLevel + 1) / 2) - iEffect2 + 8;
            // The floor of 1 keeps the division below from hitting zero.
            if (iSkill < 1) { iSkill = 1; }
            int iQuality = oSpell.Quality / iSkill;
            // The chance is out of 1024. Example: level 9, effect 10, quality 30 gives skill 11
            // and iQuality 2, so 7*1024/26 = 275, about 27%. A negative numerator means the object
            // never blows.
            int iSuccess = ((16 - iSkill + iQuality) << 10) / (iQuality + 24);

            if ((UWRandom.Next(32768) & 1023) < iSuccess)
            {
                // The chained spell is handed out through pOSpellGone, and the object's ID becomes
                // its debris ID.
                pOSpellGone = oSpell;
                pOThing.ID = (ushort)DebrisOf(pOThing.ID, pOProperties);
                return OutcomeEnum.Blown;
            }

            // Example: quality 10 and casting 30 give 13 charges. The cap is 63.
            int iCharges = oSpell.Quality + 1 + piCasting / 15;
            oSpell.Quality = (ushort)System.Math.Min(iCharges, 63);
            return OutcomeEnum.Enchanted;
        }
    }
}
