using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The arithmetic of a blow between creatures and the player: the attack's score and damage
    /// from the creature's row, the strong creature's bonuses, the hit check, the damage roll and
    /// its charge, armour, poison, and where on a body a blow lands and shows. Body parts are
    /// 0 head, 1 chest, 2 hands, 3 legs; a missile's part is the same part plus MissilePartBase.
    /// </summary>
    public static class UWCritterCombat
    {
        // On the easy difficulty the damage of a blow or missile on the player is halved.
        public const bool EasyHalvesDamage = true;

        public const int CriticalMultiplier = 2;
        public const int MissilePartBase = 4;
        public const int PartCount = 4;

        // The height of each part's hit effect, in eighths of the body's height.
        private static readonly int[] msHitZ = { 7, 5, 4, 2 };

        // The blocked blow's sounds: metal rings, anything else thuds.
        private const int MetalBlockedSound = 5;
        private const int PlainBlockedSound = 6;
        private const int HandWeaponKind = 0;

        // The armour table lists leather, mail and plate of each piece in turn, leather first.
        private const int FirstArmour = 32;
        private const int LastLeather = 44;
        private const int PiecesPerKind = 3;

        // The equipment save slots a critical hit wears.
        private const int HelmSlot = 0;
        private const int ChestSlot = 1;
        private const int GlovesSlot = 2;
        private const int LeggingsSlot = 3;
        private const int BootsSlot = 4;
        private const int LeftHandSlot = 7;
        private const int RightHandSlot = 8;
        // Of a critical roll 0..4, the first three wear the part's own armour.
        private const int OwnArmourRolls = 3;

        private static UWRulesCritter fRules => UWRules.Current.Critter;

        public static int GetAttackScore(UWObjectClassProperties.Critter pORow, int piAttack)
        {
            return pORow.AttackScore(piAttack);
        }

        public static int GetAttackDamage(UWObjectClassProperties.Critter pORow, int piAttack)
        {
            return pORow.AttackDamage(piAttack);
        }

        // A strong creature's bonus to its score: the base plus a roll.
        public static int GetStrongScoreBonus()
        {
            UWRulesCritter.StrongRules lORules = fRules.Strong;
            return lORules.ToHitBase + UWRandom.Next(lORules.ToHitRoll);
        }

        public static int GetStrongDamageBonus()
        {
            UWRulesCritter.StrongRules lORules = fRules.Strong;
            return lORules.DamageBase + UWRandom.Next(lORules.DamageRoll);
        }

        /// <summary>
        /// The armour on a part (a missile's part counts as its body part); a strong creature's
        /// is raised by the strong ratio, 6 becoming 10.
        /// </summary>
        public static int GetCreatureArmour(UWObjectClassProperties.Critter pORow, int piPart, bool pbStrong)
        {
            if (piPart < 0)
            {
                return 0;
            }
            int liArmour = pORow.ArmourOf(piPart % PartCount);
            if (pbStrong)
            {
                UWRulesCritter.StrongRules lORules = fRules.Strong;
                liArmour = liArmour * lORules.ArmourNumerator / lORules.ArmourDenominator;
            }
            return liArmour;
        }

        /// <summary>The hit check: score and flank against the defence and the part's protection.</summary>
        public static UWSkillCheck.ResultEnum ResolveHit(int piScore, int piFlank, int piProtection, int piDefence)
        {
            return UWSkillCheck.Check(piScore + piFlank, piDefence + piProtection);
        }

        public static int GetCriticalMultiplier()
        {
            return CriticalMultiplier;
        }

        // The blow's dice, the player's and the creatures' alike (UWCombat.RollDamage).
        public static int RollDamage(int piBaseDamage)
        {
            return piBaseDamage <= 0 ? 0 : UWCombat.RollDamage(piBaseDamage);
        }

        /// <summary>
        /// The rolled damage times the charge over 128. A blow from the flank is never weakened by
        /// a short charge: it takes at least the neutral charge.
        /// </summary>
        public static int ScaleByCharge(int piDamage, int piCharge, int piFlank)
        {
            int liCharge = piFlank > 0 ? Math.Max(piCharge, UWCombat.NeutralCharge) : piCharge;
            return (piDamage * liCharge) >> 7;
        }

        // Armour at or above the damage stops it all; the result is never negative.
        public static int SubtractArmour(int piDamage, int piArmour)
        {
            return piDamage > piArmour ? piDamage - piArmour : 0;
        }

        public static int HalveOnEasy(int piDamage, bool pbEasy)
        {
            return pbEasy && fRules.EasyHalvesDamage ? piDamage >> 1 : piDamage;
        }

        // A missile's one die of its own range: 1..base.
        public static int RollMissileDamage(int piBaseDamage)
        {
            return piBaseDamage <= 0 ? 0 : UWRandom.RollDice(1, piBaseDamage);
        }

        /// <summary>
        /// Where a creature's blow travels: a band four high, at a random height in the upper two
        /// thirds of its body.
        /// </summary>
        public static void RollCritterBlowProbe(int piOwnFeet, int piOwnHeight, out int piProbeBottom, out int piProbeTop)
        {
            int liLow = piOwnFeet + piOwnHeight / 3;
            piProbeBottom = liLow + UWRandom.Next(Math.Max(1, piOwnHeight - piOwnHeight / 3));
            piProbeTop = piProbeBottom + 4;
        }

        // A missile's part: the body part it met, marked to be shown at the missile's height.
        public static int GetMissileBodyPart(int piBodyPart)
        {
            return (piBodyPart & 3) + MissilePartBase;
        }

        /// <summary>Where a hit shows: a missile's part stays; a one-piece body shows every blow at the chest.</summary>
        public static int GetEffectPart(UWObjectClassProperties.Critter pORow, int piPart)
        {
            if (piPart >= MissilePartBase)
            {
                return piPart;
            }
            return pORow.IsOnePiece ? 1 : piPart & 3;
        }

        // The part's hit height in eighths of the body; head 7, legs 2.
        public static int GetHitZ(int piEffectPart)
        {
            return msHitZ[piEffectPart & 3];
        }

        public static int GetHitEffectObjectId(UWObjectClassProperties.Critter pORow)
        {
            return UWObjectMechanics.GetHitEffectObjectId(pORow.BloodAndRemains);
        }

        // A blocked blow rings on metal armour unless struck by a bare hand.
        public static int GetBlockedSound(int piWeaponKind, bool pbArmourMetal)
        {
            return pbArmourMetal && piWeaponKind != HandWeaponKind ? MetalBlockedSound : PlainBlockedSound;
        }

        // The poison a creature's row carries, as the nibble it brings.
        public static int GetPoisonNibble(int piPoisonByte)
        {
            return piPoisonByte & 0x0F;
        }

        /// <summary>
        /// Poison takes hold when the creature has some, the victim is not proof against it, and
        /// it is stronger than the poison already in the victim.
        /// </summary>
        public static bool ShouldPoison(int piCurrentNibble, int piPoisonByte, int piDamageTypeProof)
        {
            return GetPoisonNibble(piPoisonByte) > 0
                && (piDamageTypeProof & UWDamageTypes.Poison) == 0
                && GetPoisonNibble(piPoisonByte) > piCurrentNibble;
        }

        public static bool IsLeatherArmour(int piObjectId)
        {
            return piObjectId >= FirstArmour && piObjectId <= LastLeather && (piObjectId - FirstArmour) % PiecesPerKind == 0;
        }

        /// <summary>
        /// The equipment save slot a critical hit on the player wears: the part's own armour on
        /// three rolls of five, else the shield hand for the chest and hands, or the boots for the legs.
        /// </summary>
        public static int GetCriticalEquipmentSlot(int piPart, bool pbRightHanded, int piRoll)
        {
            int liShieldHand = pbRightHanded ? LeftHandSlot : RightHandSlot;
            bool lbOwn = piRoll < OwnArmourRolls;
            switch (piPart & 3)
            {
                case 0: return HelmSlot;
                case 1: return lbOwn ? ChestSlot : liShieldHand;
                case 2: return lbOwn ? GlovesSlot : liShieldHand;
                default: return lbOwn ? LeggingsSlot : BootsSlot;
            }
        }
    }
}
