namespace UWDataImport.UWData
{
    /// <summary>
    /// Where the first game's armour is worn and how the paperdoll draws it, by object id, and
    /// which items each body slot takes.
    /// </summary>
    public static class UWArmorItemMap
    {
        /// <summary>
        /// The eleven body slots in the order PLAYER.DAT stores them; the other names are the
        /// spellings the paperdoll and the screens use for the same slots.
        /// </summary>
        public enum BodySlot
        {
            Helmet = 0,
            Chest = 1,
            Gloves = 2,
            Legs = 3,
            Boots = 4,
            RightOffHandSlot = 5,
            LeftOffHandSlot = 6,
            RightHandSlot = 7,
            LeftHandSlot = 8,
            LeftRing = 9,
            RightRing = 10,

            Head = Helmet,
            Helm = Helmet,
            Torso = Chest,
            Robe = Chest,
            Hand = Gloves,
            Leg = Legs,
            Foot = Boots,
            Feet = Boots,
            RightHand = RightHandSlot,
            LeftHand = LeftHandSlot,
            Shield = LeftHandSlot,
            Ring1 = LeftRing,
            Ring2 = RightRing
        }

        public const int FirstArmourId = 32;
        public const int FirstRingId = 51;
        public const int LastRingId = 58;

        /// <summary>One armour piece: the slot it is worn in and its paperdoll look.</summary>
        public readonly struct Entry
        {
            public readonly BodySlot Slot;
            public readonly UWWearables.ArmorMaterials Material;
            public readonly UWWearables.ArmorTypes RenderType;

            public Entry(BodySlot peSlot, UWWearables.ArmorMaterials peMaterial, UWWearables.ArmorTypes peType)
            {
                Slot = peSlot;
                Material = peMaterial;
                RenderType = peType;
            }
        }

        // Ids 32-47: vests, leggings, gloves, boots and caps in leather, mail and plate, then
        // dragon skin boots; 48-50 are the crowns.
        private static readonly Entry[] msArmour =
        {
            new Entry(BodySlot.Chest, UWWearables.ArmorMaterials.Leather, UWWearables.ArmorTypes.Body),
            new Entry(BodySlot.Chest, UWWearables.ArmorMaterials.Chain, UWWearables.ArmorTypes.Body),
            new Entry(BodySlot.Chest, UWWearables.ArmorMaterials.Plate, UWWearables.ArmorTypes.Body),
            new Entry(BodySlot.Legs, UWWearables.ArmorMaterials.Leather, UWWearables.ArmorTypes.Leggings),
            new Entry(BodySlot.Legs, UWWearables.ArmorMaterials.Chain, UWWearables.ArmorTypes.Leggings),
            new Entry(BodySlot.Legs, UWWearables.ArmorMaterials.Plate, UWWearables.ArmorTypes.Leggings),
            new Entry(BodySlot.Gloves, UWWearables.ArmorMaterials.Leather, UWWearables.ArmorTypes.Gloves),
            new Entry(BodySlot.Gloves, UWWearables.ArmorMaterials.Chain, UWWearables.ArmorTypes.Gloves),
            new Entry(BodySlot.Gloves, UWWearables.ArmorMaterials.Plate, UWWearables.ArmorTypes.Gloves),
            new Entry(BodySlot.Boots, UWWearables.ArmorMaterials.Leather, UWWearables.ArmorTypes.Boots),
            new Entry(BodySlot.Boots, UWWearables.ArmorMaterials.Chain, UWWearables.ArmorTypes.Boots),
            new Entry(BodySlot.Boots, UWWearables.ArmorMaterials.Plate, UWWearables.ArmorTypes.Boots),
            new Entry(BodySlot.Helmet, UWWearables.ArmorMaterials.Leather, UWWearables.ArmorTypes.Helm),
            new Entry(BodySlot.Helmet, UWWearables.ArmorMaterials.Chain, UWWearables.ArmorTypes.Helm),
            new Entry(BodySlot.Helmet, UWWearables.ArmorMaterials.Plate, UWWearables.ArmorTypes.Helm),
            new Entry(BodySlot.Boots, UWWearables.ArmorMaterials.Leather, UWWearables.ArmorTypes.Boots),
            new Entry(BodySlot.Helmet, UWWearables.ArmorMaterials.Leather, UWWearables.ArmorTypes.None),
            new Entry(BodySlot.Helmet, UWWearables.ArmorMaterials.Leather, UWWearables.ArmorTypes.None),
            new Entry(BodySlot.Helmet, UWWearables.ArmorMaterials.Leather, UWWearables.ArmorTypes.None)
        };

        public static bool TryGet(int piObjectId, out Entry pOEntry)
        {
            int liRow = piObjectId - FirstArmourId;
            bool lbFound = liRow >= 0 && liRow < msArmour.Length;
            pOEntry = lbFound ? msArmour[liRow] : default;
            return lbFound;
        }

        public static bool IsRing(int piObjectId)
        {
            return piObjectId >= FirstRingId && piObjectId <= LastRingId;
        }

        /// <summary>
        /// Whether the slot takes the item: an armour slot only its own pieces, a ring slot only
        /// rings, the hands and shoulders anything.
        /// </summary>
        public static bool Fits(UWObject pOItem, BodySlot peSlot)
        {
            if (pOItem == null)
            {
                return false;
            }
            switch (peSlot)
            {
                case BodySlot.Helmet:
                case BodySlot.Chest:
                case BodySlot.Gloves:
                case BodySlot.Legs:
                case BodySlot.Boots:
                    return TryGet(pOItem.ID, out Entry lOEntry) && lOEntry.Slot == peSlot;
                case BodySlot.LeftRing:
                case BodySlot.RightRing:
                    return IsRing(pOItem.ID);
                default:
                    return true;
            }
        }

        /// <summary>The slot an item is worn in: its armour slot, the left ring for a ring; false for anything else.</summary>
        public static bool TryGetPreferredSlot(UWObject pOItem, out BodySlot peSlot)
        {
            peSlot = BodySlot.RightHandSlot;
            if (pOItem == null)
            {
                return false;
            }
            if (TryGet(pOItem.ID, out Entry lOEntry))
            {
                peSlot = lOEntry.Slot;
                return true;
            }
            if (IsRing(pOItem.ID))
            {
                peSlot = BodySlot.LeftRing;
                return true;
            }
            return false;
        }
    }
}
