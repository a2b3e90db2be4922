using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The player's side of a fight: the attack score, the swing's base damage and charge, the
    /// weapon's enchantment, and what a shot or a throw carries. The blow itself is resolved by
    /// UWAttackResolution.PlayerBlow.
    /// </summary>
    public static class UWPlayerAttack
    {
        public const int AttackScoreDivisor = 2;
        public const int DexterityScoreDivisor = 7;
        public const int EasyDifficultyAttackBonus = 7;
        public const int MissileSkillTarget = 10;

        private const int PlayerIndex = 1;
        // Without a charge range of its own a weapon swings from half to full strength.
        private const int DefaultMinCharge = 64;
        private const int FirstMissile = 16;
        private const int LastMissile = 31;

        /// <summary>What a swing did, and the outcome that carries its blow.</summary>
        public readonly struct MeleeResult
        {
            // The weapon is not one the tables know: nothing is struck and nothing sounds.
            public readonly bool NoWeapon;
            public readonly int Accuracy;
            public readonly int Flank;
            public readonly UWSkillCheck.ResultEnum Check;
            public readonly int DamageBeforeArmour;
            public readonly int Damage;
            public readonly UWAttackOutcome Outcome;

            public MeleeResult(int piAccuracy, int piFlank, in UWAttackOutcome pOOutcome)
            {
                NoWeapon = false;
                Accuracy = piAccuracy;
                Flank = piFlank;
                Check = pOOutcome.Result;
                DamageBeforeArmour = pOOutcome.Rolled;
                Damage = pOOutcome.Damage;
                Outcome = pOOutcome;
            }

            public static MeleeResult Unarmed()
            {
                return new MeleeResult(true);
            }

            private MeleeResult(bool pbNoWeapon)
            {
                this = default(MeleeResult);
                NoWeapon = pbNoWeapon;
            }

            public bool Hit => !NoWeapon && Outcome.Hit;
        }

        /// <summary>
        /// One swing of the player's weapon against a defender: the score from the Attack skill,
        /// Dexterity and the weapon's skill, the base from the weapon's figure for the swing and
        /// Strength (the Unarmed skill for fists), the held charge mapped into the weapon's range.
        /// </summary>
        public static MeleeResult ResolveMelee(DataImport pOData, int piWeaponId, UWCombat.AttackKind peKind, float pfCharge,
            int piStrength, int piAttack, int piDexterity, int piMeleeSkill, Func<UWPlayerData.Skill, int> pfGetSkill,
            IUWAttackDefender pIDefender, int piPart, bool pbEasy, int piFlank, int piAccuracyBonus, int piDamageBonus,
            int piTargetObjectId, bool pbTargetWearsWeapon, Action<int, int> pfWearWeapon, int piWeaponKind, int piPoisonShare)
        {
            UWObjectClassProperties.MeleeWeapon lOWeapon;
            if (pOData == null || pOData.ObjectClassProperties == null
                || !pOData.ObjectClassProperties.TryGetMeleeWeapon(piWeaponId, out lOWeapon))
            {
                return MeleeResult.Unarmed();
            }
            UWRulesCombat.PlayerRules lORules = UWRules.Current.Combat.Player;
            UWPlayerData.Skill leSkill = UWCombat.GetSkillForWeapon(lOWeapon);
            // Without the vitals' skill table the melee skill stands in for the weapon's.
            int liWeaponSkill = pfGetSkill != null ? pfGetSkill(leSkill) : piMeleeSkill;
            int liScore = liWeaponSkill + piAttack / lORules.AttackDivisor + piDexterity / lORules.DexterityDivisor
                + piAccuracyBonus + (pbEasy ? lORules.EasyAttackBonus : 0);

            bool lbUnarmed = leSkill == UWPlayerData.Skill.Unarmed;
            int liUnarmedSkill = lbUnarmed ? liWeaponSkill : 0;
            int liBase = UWCombat.GetBaseDamage(UWCombat.GetWeaponDamage(lOWeapon, peKind), lbUnarmed, piStrength, liUnarmedSkill, piDamageBonus);
            int liMaxCharge = lOWeapon.MaxCharge > 0 ? lOWeapon.MaxCharge : UWCombat.NeutralCharge;
            int liMinCharge = lOWeapon.MaxCharge > 0 ? lOWeapon.MinCharge : DefaultMinCharge;
            int liCharge = UWCombat.MapCharge(liMinCharge, liMaxCharge, pfCharge);

            UWAttackerStats lOAttacker = new UWAttackerStats(PlayerIndex, liScore, liBase, liCharge, piFlank, piWeaponKind, false, piPoisonShare);
            UWAttackOutcome lOOutcome = UWAttackResolution.PlayerBlow(in lOAttacker, pIDefender, piPart, piTargetObjectId, pbTargetWearsWeapon, pfWearWeapon);
            // A poisoned weapon adds its share to a hit on a creature.
            if (lOOutcome.Hit && piPoisonShare > 0 && lOOutcome.DefenderKind == UWDefenderKind.Creature)
            {
                lOOutcome = new UWAttackOutcome(lOOutcome.Result, lOOutcome.DefenderKind, lOOutcome.Part, lOOutcome.Rolled + piPoisonShare,
                    lOOutcome.Damage + piPoisonShare, lOOutcome.BlockedSound, lOOutcome.Attacker, false, lOOutcome.DamageType, lOOutcome.PlayerRequest);
            }
            return new MeleeResult(liScore, piFlank, in lOOutcome);
        }

        /// <summary>The weapon's enchantment: its accuracy and damage bonuses, 0 without one.</summary>
        public static void GetWeaponEnchantment(UWObject pOWeapon, IList<UWObject> pORecords, out int piAccuracy, out int piDamage)
        {
            piAccuracy = 0;
            piDamage = 0;
            int liMajor, liMinor;
            if (fTryGetEnchantment(pOWeapon, pORecords, out liMajor, out liMinor))
            {
                UWGameSession.Current.Game.Combat.WeaponEnchantment(liMajor, liMinor, out piAccuracy, out piDamage);
            }
        }

        // The special power of an enchanted weapon, 0 for none.
        public static int GetSpecialWeapon(UWObject pOWeapon, IList<UWObject> pORecords)
        {
            int liMajor, liMinor;
            return fTryGetEnchantment(pOWeapon, pORecords, out liMajor, out liMinor)
                ? UWGameSession.Current.Game.Combat.SpecialWeapon(liMajor, liMinor) : 0;
        }

        private static bool fTryGetEnchantment(UWObject pOWeapon, IList<UWObject> pORecords, out int piMajor, out int piMinor)
        {
            piMajor = -1;
            piMinor = 0;
            return pOWeapon != null && pOWeapon.IsEnchanted
                && UWObjectMechanics.TryGetEnchantmentClass(pOWeapon, pORecords, out piMajor, out piMinor) && piMajor >= 0;
        }

        /// <summary>
        /// A shot's base damage: the ammunition's own figure, halved when the Missile check fails
        /// and doubled on a critical.
        /// </summary>
        public static int GetMissileBaseDamage(DataImport pOData, int piAmmunitionId, int piMissileSkill)
        {
            if (pOData == null || pOData.ObjectProperties == null)
            {
                return -1;
            }
            return fByMissileCheck(pOData.ObjectProperties.GetRangedDamage(piAmmunitionId), piMissileSkill);
        }

        /// <summary>
        /// A thrown thing's base damage: ammunition its own figure, a melee weapon its stab, and
        /// anything else 1; then the Missile check as for a shot.
        /// </summary>
        public static int GetThrownMissileBaseDamage(DataImport pOData, int piObjectId, int piMissileSkill)
        {
            if (pOData == null || pOData.ObjectProperties == null)
            {
                return -1;
            }
            int liBase = 1;
            UWObjectClassProperties.MeleeWeapon lOWeapon;
            if (piObjectId >= FirstMissile && piObjectId <= LastMissile)
            {
                liBase = pOData.ObjectProperties.GetRangedDamage(piObjectId);
            }
            else if (pOData.ObjectClassProperties != null && pOData.ObjectClassProperties.TryGetMeleeWeapon(piObjectId, out lOWeapon))
            {
                liBase = lOWeapon.StabDamage;
            }
            return fByMissileCheck(liBase, piMissileSkill);
        }

        // Ammunition hurts as a missile; anything else thrown strikes as a plain blow.
        public static int GetMissileDamageType(DataImport pOData, int piObjectId)
        {
            return piObjectId >= FirstMissile && piObjectId <= LastMissile ? UWDamageTypes.Missile : UWDamageTypes.Physical;
        }

        private static int fByMissileCheck(int piBase, int piMissileSkill)
        {
            UWSkillCheck.ResultEnum leCheck = UWSkillCheck.Check(piMissileSkill, UWRules.Current.Combat.Player.MissileTarget);
            if (leCheck == UWSkillCheck.ResultEnum.CriticalSuccess)
            {
                return piBase * 2;
            }
            return UWSkillCheck.IsSuccess(leCheck) ? piBase : piBase / 2;
        }
    }
}
