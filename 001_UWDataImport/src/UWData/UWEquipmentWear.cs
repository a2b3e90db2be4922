namespace UWDataImport.UWData
{
    /// <summary>
    /// What a fight does to the player's equipment: a weapon wears on a bad swing against an
    /// armoured creature or a door, a piece of armour on a critical hit taken. Quality runs 0..63
    /// and an item at 0 is destroyed.
    /// </summary>
    public static class UWEquipmentWear
    {
        public enum Outcome
        {
            // Nothing to be seen: shrugged off, or worn within the same condition.
            Healthy,
            Damaged,
            Destroyed,
        }

        private const int LastMeleeWeapon = 14;
        private const int FirstArmour = 32;
        private const int LastArmour = 63;
        // Condition bands of sixteen quality points, as the condition words go.
        private const int ConditionShift = 4;

        /// <summary>An armoured creature (its row's armour kind is not 0) wears a weapon that misses it badly.</summary>
        public static bool WearsWeaponOnCriticalFailure(UWObjectClassProperties.Critter pOStats)
        {
            return pOStats.ArmourKind != 0;
        }

        // Striking a door wears the weapon.
        public static bool WearsWeaponOnDoor(int piTargetObjectId)
        {
            return piTargetObjectId >= UWObjectIds.FirstDoor && piTargetObjectId <= UWObjectIds.LastDoor;
        }

        // A blade, axe or mace in hand; fists (object 15) cannot wear.
        public static bool IsWearableWeapon(UWObject pOItem)
        {
            return pOItem != null && pOItem.ID <= LastMeleeWeapon;
        }

        // A piece of armour in a body slot, or a shield in a hand; a weapon in the off hand is no armour.
        public static bool IsWearableArmour(UWObject pOItem, UWArmorItemMap.BodySlot peSlot)
        {
            return pOItem != null && pOItem.ID >= FirstArmour && pOItem.ID <= LastArmour
                && peSlot != UWArmorItemMap.BodySlot.LeftRing && peSlot != UWArmorItemMap.BodySlot.RightRing;
        }

        /// <summary>
        /// Wears an item by piDamage: protected or sturdy items shrug it off, each quality class
        /// halves it, and what is left comes off the quality. A worn item whose condition word
        /// changes, or which breaks, gets its message.
        /// </summary>
        public static Outcome Wear(UWObject pOItem, int piDamage, DataImport pOData, ref string psMessage)
        {
            if (pOItem == null || piDamage <= 0)
            {
                return Outcome.Healthy;
            }
            int liQualityClass = 0;
            UWCommonObjectProperties.Entry lOEntry;
            if (pOData != null && pOData.CommonObjectProperties != null && pOData.CommonObjectProperties.TryGet(pOItem.ID, out lOEntry))
            {
                liQualityClass = lOEntry.QualityClass;
            }
            if (UWGameSession.Current.Game.Combat.ShrugsOff(UWObjectDamageRules.IsProtected(pOItem), liQualityClass))
            {
                return Outcome.Healthy;
            }
            int liDamage = piDamage >> liQualityClass;
            if (liDamage <= 0)
            {
                return Outcome.Healthy;
            }
            int liOld = pOItem.Quality;
            int liNew = liOld > liDamage ? liOld - liDamage : 0;
            pOItem.Quality = (ushort)liNew;
            if (liNew == 0)
            {
                psMessage = fMessage(pOData, pOItem.ID, "msg.wear.destroyed");
                return Outcome.Destroyed;
            }
            if (liNew >> ConditionShift == liOld >> ConditionShift)
            {
                return Outcome.Healthy;
            }
            psMessage = fMessage(pOData, pOItem.ID, "msg.wear.damaged");
            return Outcome.Damaged;
        }

        // A name whose plural is the same word (boots, leggings) takes the plural sentence.
        private static string fMessage(DataImport pOData, int piObjectId, string psId)
        {
            string lsName = UWText.ObjectName(pOData, piObjectId, false, false, null);
            bool lbPlural = lsName != null && lsName == UWText.ObjectName(pOData, piObjectId, true, false, null);
            return UWText.Sentence(pOData, lbPlural ? psId + "_plural" : psId, lsName ?? UWItemMessages.UnnamedItem);
        }
    }
}
