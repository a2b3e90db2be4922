using UWDataImport.Presentation;

namespace UWDataImport.UWData
{
    //
    // The arithmetic of combat and of the conditions a weapon suffers from it.
    //
    /// <summary>
    /// The fixed courses of US source/UWCombat notes/Player
    /// Combat.md, Item Condition.md, and player state.md.
    /// </summary>
    public static class UWCombat
    {
        //
        // The skill that stands in for bare fists, which count as weapons too
        // and are swung, sounded, and worn exactly as blades are.
        //
        public const int UnarmedSkillType = 6;

        //
        // The fist's object id, which is the last of the object classes and
        // therefore the one UW version 1 writes for unarmed animations
        // (Player.md:359).
        //
        public const int FistObjectId = 15;

        /// <summary>
        /// ComputeDamage shifts charge times the roll right by seven bits, so a charge of 128
        /// leaves the rolled damage as it is.
        /// </summary>
        public const int NeutralCharge = 128;
        public const int FullCharge = 100;
        public const int MinimumBaseDamage = 2;

        public const int UnarmedBaseDamage = 4;
        public const int UnarmedStrengthDivisor = 6;
        public const int UnarmedSkillNumerator = 2;
        public const int UnarmedSkillDenominator = 5;
        public const int ArmedStrengthDivisor = 9;

        /// <summary>
        /// GetEyesGroup subtracts a clamped 0..2 from this, so the groups it returns run from 2
        /// down to 0.
        /// </summary>
        public const int EyesHealthyFx = 2;

        //
        // The quality class through which a thing always shows its best face.
        //
        public const int AlwaysBestQualityClass = 3;

        /// <summary>
        /// The kind of swing an attack is.
        /// </summary>
        public enum AttackKind
        {
            Slash = 0,
            Bash = 1,
            Stab = 2,
        }

        /// <summary>
        /// Damage an attack is worth: the weapon's own figure for the swing
        /// that connected, which is the whole difference between the three
        /// (Player Combat.md:296).
        /// </summary>
        public static int GetWeaponDamage(
            UWObjectClassProperties.MeleeWeapon pOWeapon,
            AttackKind peKind)
        {
            // Stab and any value outside the three named kinds both take the stab figure.
            switch (peKind)
            {
                case AttackKind.Slash: return pOWeapon.SlashDamage;
                case AttackKind.Bash: return pOWeapon.BashDamage;
                default: return pOWeapon.StabDamage;
            }
        }

        //
        // What striking with a weapon draws (Player Combat.md:524-528).  Fists
        // carry the right-hand weapon type too, and the left-handed types
        // follow the right-handed ones four places on.
        //
        public static WeaponTypes GetWeaponTypeForWeapon(
            UWObjectClassProperties.MeleeWeapon pOWeapon,
            bool pbLeftHanded = false)
        {
            WeaponTypes eType;

            // Only skill types 3, 4 and 5 pick a blade, axe or mace; UnarmedSkillType 6 and every
            // other value fall to the fist.
            switch (pOWeapon.SkillType)
            {
                case 3: eType = WeaponTypes.RightHandSword; break;
                case 4: eType = WeaponTypes.RightHandAxe; break;
                case 5: eType = WeaponTypes.RightHandMace; break;
                default: eType = WeaponTypes.RightHandFist; break;
            }

            // This addition depends on WeaponTypes keeping each left-handed member exactly four
            // after its right-handed one.
            return pbLeftHanded ? eType + 4 : eType;
        }

        /// <summary>
        /// The skill a weapon trains, fists included (Player Combat.md:438).
        /// </summary>
        public static UWPlayerData.Skill GetSkillForWeapon(
            UWObjectClassProperties.MeleeWeapon pOWeapon)
        {
            switch (pOWeapon.SkillType)
            {
                case 3: return UWPlayerData.Skill.Sword;
                case 4: return UWPlayerData.Skill.Axe;
                case 5: return UWPlayerData.Skill.Mace;
                default: return UWPlayerData.Skill.Unarmed;
            }
        }

        /// <summary>
        /// The damage an attack gets through, after the rolling of dice and
        /// the effect of armour (Player Combat.md:332-343).
        /// </summary>
        /// <remarks>
        /// Charge arrives as a factor over 128, which is 100% of
        /// base damage (Player Combat.md:319-324).  The multiplication
        /// overflows a byte (97 x 140); we carry the integers.
        /// </remarks>
        public static int ComputeDamage(
            int piWeaponDamage,
            bool pbUnarmed,
            int piStrength,
            int piUnarmedSkill,
            int piCharge,
            int piTargetArmour)
        {
            int iBeforeArmour;
            return ComputeDamage(piWeaponDamage, pbUnarmed, piStrength,
                piUnarmedSkill, piCharge, piTargetArmour, out iBeforeArmour);
        }

        /// <summary>
        /// The figure the attacker sees: what gets through, and what the
        /// swing itself was before the armour took its cut
        /// (Main Status eye channels.md:109-130).
        /// </summary>
        public static int ComputeDamage(
            int piWeaponDamage,
            bool pbUnarmed,
            int piStrength,
            int piUnarmedSkill,
            int piCharge,
            int piTargetArmour,
            out int piBeforeArmour)
        {
            // The minimum is applied before the dice are rolled, so a weak attacker still rolls
            // for at least MinimumBase.
            int iBase = GetRawBaseDamage(piWeaponDamage, pbUnarmed, piStrength,
                piUnarmedSkill, 0);
            int iMinimum = UWRules.Current.Combat.Damage.MinimumBase;
            if (iBase < iMinimum) iBase = iMinimum;

            int iDamage = RollDamage(iBase);
            // With a roll of 10, a charge of 128 keeps 10, and a charge of 64 gives 5; the shift
            // truncates, so 7 at 64 gives 3.
            piBeforeArmour = (iDamage * piCharge) >> 7;
            // Armour at or above the swing stops it entirely, and the result is never negative.
            return (piBeforeArmour > piTargetArmour) ?
                (piBeforeArmour - piTargetArmour) : 0;
        }

        /// <summary>
        /// Base damage by the rule being run (Player Combat.md:286-295), with
        /// every bonus an implementation has for it falling into piBonus.
        /// </summary>
        public static int GetBaseDamage(
            int piWeaponDamage,
            bool pbUnarmed,
            int piStrength,
            int piUnarmedSkill,
            int piBonus = 0)
        {
            int iBase = GetRawBaseDamage(piWeaponDamage, pbUnarmed,
                piStrength, piUnarmedSkill, piBonus);
            int iMinimum = UWRules.Current.Combat.Damage.MinimumBase;

            return (iBase >= iMinimum) ? iBase : iMinimum;
        }

        /// <summary>
        /// The algorithm's own figure, before the minimum is applied.
        /// </summary>
        public static int GetRawBaseDamage(
            int piWeaponDamage,
            bool pbUnarmed,
            int piStrength,
            int piUnarmedSkill,
            int piBonus)
        {
            UWRulesCombat.DamageRules oRules = UWRules.Current.Combat.Damage;
            // Each division truncates on its own: with an unarmed base of 4, divisor 6 and a 2/5
            // skill factor, strength 12 and skill 10 give 4 + 2 + 4 = 10.
            return (pbUnarmed ?
                oRules.UnarmedBase +
                    (piStrength / oRules.UnarmedStrengthDivisor) +
                    ((piUnarmedSkill * oRules.UnarmedSkillNumerator) /
                        oRules.UnarmedSkillDenominator) :
                (piStrength / oRules.ArmedStrengthDivisor) +
                    piWeaponDamage) + piBonus;
        }

        //
        // "For every 6 points number a D6 is rolled and the rest of speciment
        // points are represented either as torso of a D6
        // (i.e. (1D/6)*SpecimentPoints)" (Player Combat.md:308-318): one D6
        // for every full six points, and one smaller die for the rest.
        //
        public static int RollDamage(int piBaseDamage)
        {
            // A base of 14 rolls two D6 and one 1..2 die, for 3..14 in all; a base under 6 rolls
            // only the small die, and a base of 0 gives 0.
            int iDice = piBaseDamage / 6;
            int iTorso = piBaseDamage % 6;
            int iResult = 0;

            // Each full die draws 1..6, with the upper bound exclusive, as in the torso roll
            // below.
            for (int i = 0; i < iDice; ++i) iResult += UWRandom.Next(1, 7);
            if (iTorso != 0) iResult += UWRandom.Next(1, iTorso + 1);

            return iResult;
        }

        /// <summary>
        /// How a charge turns into the factor the damage formula uses
        /// (Player State.md:244-254): the fraction, clamped to 0..1, picks a
        /// point between the minimum and the maximum charge.
        /// </summary>
        public static int MapCharge(
            int piMinCharge,
            int piMaxCharge,
            float pfChargeFraction)
        {
            // A fraction outside 0..1 takes the nearer end rather than reaching past either
            // charge.
            float fChargeFraction = (pfChargeFraction < 0.0f) ? 0.0f :
                ((pfChargeFraction > 1.0f) ? 1.0f : pfChargeFraction);

            // The cast truncates: minimum 64, maximum 128 and fraction 0.5 give 96, and 0.99 gives
            // 127.
            return piMinCharge +
                (int)((piMaxCharge - piMinCharge) * fChargeFraction);
        }

        //
        // What a weapon looks like after use, and what its name says of it
        // (US source/Item Condition.md).
        //
        public static int GetConditionStringIndex(
            int piQualityType, int piQuality, int piQualityClass = 0)
        {
            int iPosition = 0;

            //
            // Quality zero is the best (Item Condition.md:49).  Above it, the
            // quality class that always shows its best face takes the last
            // row, and every other class a row per sixteen points of quality.
            //
            if (piQuality > 0)
                iPosition = (piQualityClass == AlwaysBestQualityClass) ?
                    5 : (1 + (piQuality >> 4));
            if (iPosition > 5) iPosition = 5;

            // Each quality type owns six consecutive strings, so type 2 at row 3 is index 15.
            return (piQualityType * 6) + iPosition;
        }

        /// <summary>
        /// The squeeze index of a portrait's eyes, group 2 being healthy
        /// (US source/Main Status eye channels.md:166-180).
        /// </summary>
        public static int GetEyesGroup(int piHitPoints, int piAverageHitPoints)
        {
            // Hit points of 20 against an average of 30 give 60 / 30 = 2, so group 0. Under a
            // third of the average gives group 2, and an average of 0 also gives group 2.
            int iThird = (piAverageHitPoints != 0) ?
                ((piHitPoints * 3) / piAverageHitPoints) : 0;
            if (iThird > 2) iThird = 2;
            if (iThird < 0) iThird = 0;

            return EyesHealthyFx - iThird;
        }

        /// <summary>
        /// What an item looks like at a given fraction of its health, i.e.
        /// the integer arithmetic 63 * parts/max (Item Condition.md:38-55).
        /// </summary>
        public static int GetQualityFromHealthFraction(float pfFraction)
        {
            float fClamped = (pfFraction < 0.0f) ? 0.0f :
                ((pfFraction > 1.0f) ? 1.0f : pfFraction);
            // The result always lies in 0..63: a fraction of 0.5 gives 31.5, which truncates to
            // 31.
            return UWRounding.Truncate(fClamped * 63);
        }
    }
}
