using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What the player wears, and where a blow lands on a body. Compute sums the armour of the
    /// worn pieces and what their permanent enchantments and the active spells grant. Body parts
    /// are 0 head, 1 body, 2 hands, 3 legs.
    /// </summary>
    public static class UWArmourProtection
    {
        // The original writes Resist Blows where nothing reads it.
        public const bool ResistBlowsAddsArmourOriginal = false;
        // Toughness on a ring or a shield goes twice onto the body and not onto the hands.
        public const bool ToughnessTwiceOnBody = true;

        public const int PartCount = 4;
        public const int HeadPart = 0;
        public const int BodyPart = 1;
        public const int HandsPart = 2;
        public const int LegsPart = 3;

        // The enchantment classes a worn item or an active spell may carry.
        private const int LightClass = 0;
        private const int MotionClass = 1;
        private const int ResistanceClass = 2;
        private const int BonusClass = 3;
        private const int LastingClass = 4;
        // Bonus minors: valor, stealth 2..4, immunity 5..9, maze navigation, poison weapon.
        private const int ValorMinor = 1;
        private const int FirstStealthMinor = 2;
        private const int LastStealthMinor = 4;
        private const int FirstProofMinor = 5;
        private const int LastProofMinor = 9;
        private const int MazeMinor = 10;
        private const int PoisonWeaponMinor = 11;
        // Lasting minors 1..4 are protection of that much; 5 is toughness.
        private const int LastProtectionMinor = 4;
        private const int ToughnessMinor = 5;
        private const int ToughnessArmour = 5;
        private const int LastMotionMinor = 5;
        private static readonly int[] msProofBitOfMinor = { 0x40, 0x08, 0x10, 0x01, 0x02 };

        private const int DragonSkinBoots = 47;

        /// <summary>What the worn pieces and the active spells add up to.</summary>
        public sealed class Status
        {
            public readonly int[] Armour = new int[PartCount];
            public readonly int[] Protection = new int[PartCount];
            public int DamageResistance;
            public int Brightness;
            public int MotionAbilities;
            public int StealthBonus;
            public int DamageTypeProof;
            public int RegenerationBits;
            public int CurseDice;
            public bool HasMazeNavigation;
            public bool HasDragonSkinBoots;
            public bool HasValor;
            public bool HasPoisonWeapon;
            public UWPlayerData.Skill WeaponSkill;

            public void Clear()
            {
                Array.Clear(Armour, 0, PartCount);
                Array.Clear(Protection, 0, PartCount);
                DamageResistance = 0;
                Brightness = 0;
                MotionAbilities = 0;
                StealthBonus = 0;
                DamageTypeProof = 0;
                RegenerationBits = 0;
                CurseDice = 0;
                HasMazeNavigation = false;
                HasDragonSkinBoots = false;
                HasValor = false;
                HasPoisonWeapon = false;
                WeaponSkill = UWPlayerData.Skill.Unarmed;
            }
        }

        public static UWArmorItemMap.BodySlot GetWeaponSlot(bool pbLeftHanded)
        {
            return pbLeftHanded ? UWArmorItemMap.BodySlot.LeftHandSlot : UWArmorItemMap.BodySlot.RightHandSlot;
        }

        public static UWArmorItemMap.BodySlot GetShieldSlot(bool pbLeftHanded)
        {
            return pbLeftHanded ? UWArmorItemMap.BodySlot.RightHandSlot : UWArmorItemMap.BodySlot.LeftHandSlot;
        }

        /// <summary>
        /// The part a probe strikes on a body standing from piBottom to piTop: the middle of the
        /// probe, held within the body, read in eighths of its height. The top eighth is the
        /// head, down to the middle the body, the next eighth the hands, below them the legs.
        /// </summary>
        public static int PickBodyPart(int piBottom, int piTop, int piProbeBottom, int piProbeTop)
        {
            int liHeight = piTop - piBottom;
            if (liHeight <= 0)
            {
                return BodyPart;
            }
            int liMiddle = Math.Clamp((piProbeBottom + piProbeTop) / 2, piBottom, piTop);
            int liEighth = (liMiddle - piBottom) * 8 / liHeight;
            if (liEighth >= 7)
            {
                return HeadPart;
            }
            if (liEighth >= 4)
            {
                return BodyPart;
            }
            return liEighth >= 3 ? HandsPart : LegsPart;
        }

        /// <summary>
        /// Fills pOStatus from the equipped pieces and the active spells. Without an inventory only
        /// the spells count.
        /// </summary>
        public static void Compute(UWInventoryModel pOInventory, DataImport pOData, IReadOnlyList<UWActiveSpellEffect> pOActiveEffects, Status pOStatus)
        {
            pOStatus.Clear();
            UWRules lORules = UWRules.Current;
            if (pOInventory != null)
            {
                bool lbLeftHanded = pOInventory.IsLeftHanded;
                fArmour(pOInventory.GetEquipped(UWArmorItemMap.BodySlot.Helm), HeadPart, pOData, pOStatus);
                fArmour(pOInventory.GetEquipped(UWArmorItemMap.BodySlot.Robe), BodyPart, pOData, pOStatus);
                fArmour(pOInventory.GetEquipped(UWArmorItemMap.BodySlot.Gloves), HandsPart, pOData, pOStatus);
                fArmour(pOInventory.GetEquipped(UWArmorItemMap.BodySlot.Legs), LegsPart, pOData, pOStatus);
                UWObject lOBoots = pOInventory.GetEquipped(UWArmorItemMap.BodySlot.Boots);
                fArmour(lOBoots, LegsPart, pOData, pOStatus);
                pOStatus.HasDragonSkinBoots = lOBoots != null && lOBoots.ID == DragonSkinBoots;

                UWObject lOShield = pOInventory.GetEquipped(GetShieldSlot(lbLeftHanded));
                if (lOShield != null && UWPlayerCritterRow.IsWornInShieldHand(lOShield.ID))
                {
                    // A shield covers the body and the hands behind it.
                    fArmour(lOShield, BodyPart, pOData, pOStatus);
                    fArmour(lOShield, HandsPart, pOData, pOStatus);
                }

                UWObject lOWeapon = pOInventory.GetEquipped(GetWeaponSlot(lbLeftHanded));
                UWObjectClassProperties.MeleeWeapon lOMelee;
                pOStatus.WeaponSkill = lOWeapon != null && pOData != null && pOData.ObjectClassProperties != null
                    && pOData.ObjectClassProperties.TryGetMeleeWeapon(lOWeapon.ID, out lOMelee)
                    ? UWCombat.GetSkillForWeapon(lOMelee) : UWPlayerData.Skill.Unarmed;

                IList<UWObject> lORecords = pOData != null && pOData.InitialPlayer != null ? pOData.InitialPlayer.InventoryRecords : null;
                foreach (UWArmorItemMap.BodySlot leSlot in msMagicSlots)
                {
                    UWObject lOItem = pOInventory.GetEquipped(leSlot);
                    // The weapon's enchantment works on a hit, not while it is worn.
                    if (lOItem == null || leSlot == GetWeaponSlot(lbLeftHanded))
                    {
                        continue;
                    }
                    bool lbRingOrShield = leSlot == UWArmorItemMap.BodySlot.LeftRing || leSlot == UWArmorItemMap.BodySlot.RightRing
                        || leSlot == GetShieldSlot(lbLeftHanded);
                    fWornMagic(lOItem, lORecords, pOData, lbRingOrShield, lORules, pOStatus);
                }
            }

            if (pOActiveEffects != null)
            {
                foreach (UWActiveSpellEffect lOEffect in pOActiveEffects)
                {
                    fMagic(lOEffect.MajorClass, lOEffect.MinorClass, false, lORules, pOStatus);
                }
            }

            // Resist Blows, where the rules let it count, is armour on every part.
            if (lORules.Combat.ResistBlowsAddsArmour && pOStatus.DamageResistance > 0)
            {
                for (int i = 0; i < PartCount; i++)
                {
                    pOStatus.Armour[i] += pOStatus.DamageResistance;
                }
            }
        }

        private static readonly UWArmorItemMap.BodySlot[] msMagicSlots =
        {
            UWArmorItemMap.BodySlot.Helm, UWArmorItemMap.BodySlot.Robe, UWArmorItemMap.BodySlot.Gloves,
            UWArmorItemMap.BodySlot.Legs, UWArmorItemMap.BodySlot.Boots, UWArmorItemMap.BodySlot.LeftRing,
            UWArmorItemMap.BodySlot.RightRing, UWArmorItemMap.BodySlot.LeftHand, UWArmorItemMap.BodySlot.RightHand,
        };

        private static void fArmour(UWObject pOItem, int piPart, DataImport pOData, Status pOStatus)
        {
            UWObjectClassProperties.Wearable lOWearable;
            if (pOItem != null && pOData != null && pOData.ObjectClassProperties != null
                && pOData.ObjectClassProperties.TryGetWearable(pOItem.ID, out lOWearable))
            {
                pOStatus.Armour[piPart] += lOWearable.Protection;
            }
        }

        // A worn piece's enchantment counts only while it is permanent (negative charges).
        private static void fWornMagic(UWObject pOItem, IList<UWObject> pORecords, DataImport pOData, bool pbRingOrShield, UWRules pORules, Status pOStatus)
        {
            if (pOData == null)
            {
                return;
            }
            UWEnchantment.Result lOEnchantment = UWEnchantment.Get(pOItem, null, pOData.Strings);
            if (!lOEnchantment.HasEnchantment || lOEnchantment.Charges >= 0)
            {
                return;
            }
            if (lOEnchantment.IsCursed)
            {
                pOStatus.CurseDice++;
                return;
            }
            int liMajor, liMinor;
            if (UWObjectMechanics.TryGetEnchantmentClass(pOItem, pORecords, out liMajor, out liMinor) && liMajor >= 0)
            {
                fMagic(liMajor, liMinor, pbRingOrShield, pORules, pOStatus);
            }
        }

        private static void fMagic(int piMajor, int piMinor, bool pbRingOrShield, UWRules pORules, Status pOStatus)
        {
            switch (piMajor)
            {
                case LightClass:
                    pOStatus.Brightness = Math.Max(pOStatus.Brightness, piMinor);
                    break;
                case MotionClass:
                    if (piMinor >= 1 && piMinor <= LastMotionMinor)
                    {
                        pOStatus.MotionAbilities |= 1 << (piMinor - 1);
                    }
                    break;
                case ResistanceClass:
                    pOStatus.DamageResistance = Math.Max(pOStatus.DamageResistance, piMinor);
                    break;
                case BonusClass:
                    fBonus(piMinor, pOStatus);
                    break;
                case LastingClass:
                    if (piMinor >= 1 && piMinor <= LastProtectionMinor)
                    {
                        for (int i = 0; i < PartCount; i++)
                        {
                            pOStatus.Protection[i] += piMinor;
                        }
                    }
                    else if (piMinor == ToughnessMinor)
                    {
                        fToughness(pbRingOrShield, pORules, pOStatus);
                    }
                    break;
                case UWWornRegeneration.MajorClass:
                    pOStatus.RegenerationBits |= UWWornRegeneration.GetBits(piMajor, piMinor);
                    break;
            }
        }

        private static void fBonus(int piMinor, Status pOStatus)
        {
            if (piMinor == ValorMinor)
            {
                pOStatus.HasValor = true;
            }
            else if (piMinor >= FirstStealthMinor && piMinor <= LastStealthMinor)
            {
                pOStatus.StealthBonus |= 1 << (piMinor - 1);
            }
            else if (piMinor >= FirstProofMinor && piMinor <= LastProofMinor)
            {
                pOStatus.DamageTypeProof |= msProofBitOfMinor[piMinor - FirstProofMinor];
            }
            else if (piMinor == MazeMinor)
            {
                pOStatus.HasMazeNavigation = true;
            }
            else if (piMinor == PoisonWeaponMinor)
            {
                pOStatus.HasPoisonWeapon = true;
            }
        }

        // Toughness adds to every part; on a ring or a shield the original puts the hands' share
        // on the body too.
        private static void fToughness(bool pbRingOrShield, UWRules pORules, Status pOStatus)
        {
            for (int i = 0; i < PartCount; i++)
            {
                pOStatus.Armour[i] += ToughnessArmour;
            }
            if (pbRingOrShield && pORules.Quirks.ToughnessTwiceOnBody)
            {
                pOStatus.Armour[BodyPart] += ToughnessArmour;
                pOStatus.Armour[HandsPart] -= ToughnessArmour;
            }
        }
    }
}
