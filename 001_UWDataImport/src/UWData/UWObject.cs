using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One object record of a level or of the player's inventory: the eight shared bytes decoded
    /// (UWObjectRecordCodec), the tile it lies on and, once loaded, what it holds.
    /// </summary>
    public class UWObject
    {
        /// <summary>
        /// The object's kind, from the id's 16-id group. Container and Containers, Key and
        /// KeysLockpickLock are one category under two names.
        /// </summary>
        public enum ObjectCategoryEnum
        {
            Weapon,
            Armour,
            Creature,
            Containers,
            Container = Containers,
            Light,
            Wand,
            Treasure,
            Food,
            Scenery,
            Runes,
            KeysLockpickLock,
            Key = KeysLockpickLock,
            Quest,
            Inventory,
            Notes,
            Door,
            Furniture,
            Decal,
            Button,
            Switch,
            Lever,
            Trap,
            Trigger,
            Animation,
            None
        }

        public UWObject(ushort psId)
        {
            ID = psId;
        }

        public ushort ID { get; set; }
        public ushort Flags { get; set; }
        public bool DoorDirection { get; set; }
        public bool IsHidden { get; set; }

        /// <summary>
        /// Set: Quantity counts the stack (or, from 512 up, names a special property). Clear:
        /// Quantity links to the first object held.
        /// </summary>
        public bool HasQuantity { get; set; }
        public int ZPos { get; set; }
        public ushort Heading { get; set; }
        public ushort XPos { get; set; }
        public ushort YPos { get; set; }
        public ushort Quality { get; set; }
        public ushort Link { get; set; }
        public ushort Owner { get; set; }
        public ushort Quantity { get; set; }

        // The tile the object lies on; set when it is placed or loaded from a tile's chain.
        public int TileX { get; set; }
        public int TileY { get; set; }

        /// <summary>Flag bit 3 (UWObjectRecordCodec.EnchantedFlag) of the record.</summary>
        public bool IsEnchanted
        {
            get { return (Flags & UWObjectRecordCodec.EnchantedFlag) != 0; }
            set { Flags = (ushort)(value ? Flags | UWObjectRecordCodec.EnchantedFlag : Flags & ~UWObjectRecordCodec.EnchantedFlag); }
        }

        /// <summary>Made by the game while playing (vended, broken off) rather than read from the level.</summary>
        public bool WasSpawned { get; set; }

        /// <summary>Made while playing; for a creature also its spawned bit.</summary>
        public bool IsSpawned => WasSpawned || (this is UWNpc lONpc && lONpc.NPCSpawned);

        public UWTexture Texture { get; set; }
        public UWTexture Icon { get; set; }

        /// <summary>
        /// What the object holds, once loaded from its link (EnsureContentsLoaded) or set; null
        /// before that. Objects in it are no longer found through the link.
        /// </summary>
        public List<UWObject> Contents { get; private set; }

        public void SetContents(List<UWObject> pOContents)
        {
            Contents = pOContents;
        }

        /// <summary>
        /// Loads the chain the quantity field links to into Contents, once. An object with a
        /// quantity holds nothing and keeps Contents null, as does a link without the records it
        /// points into.
        /// </summary>
        public void EnsureContentsLoaded(IList<UWObject> pOMasterlist)
        {
            if (Contents != null || HasQuantity || (pOMasterlist == null && Quantity != 0))
            {
                return;
            }
            Contents = new List<UWObject>(UWObjectChain.Walk(this, pOMasterlist, UWLevArkLayout.ObjectCount));
        }

        /// <summary>The object the link field names, or null at the chain's end.</summary>
        public UWObject GetNextObjectInLine(IList<UWObject> pOMasterlist)
        {
            return pOMasterlist != null && Link > 0 && Link < pOMasterlist.Count ? pOMasterlist[Link] : null;
        }

        public ObjectCategoryEnum GetCategory()
        {
            return CategoryOf(ID);
        }

        public static ObjectCategoryEnum CategoryOf(int piObjectId)
        {
            if (piObjectId < 0 || piObjectId > UWObjectIds.LastAnimated)
            {
                return ObjectCategoryEnum.None;
            }
            if (piObjectId >= 0x170 && piObjectId < UWObjectIds.FirstTrap)
            {
                // Wall switches: three buttons, two switches, a lever and two pull chains, each
                // again 8 higher when set.
                int liKind = piObjectId & 7;
                return liKind < 3 ? ObjectCategoryEnum.Button : liKind == 5 ? ObjectCategoryEnum.Lever : ObjectCategoryEnum.Switch;
            }
            return msCategories[piObjectId >> 4];
        }

        // One category per 16-id group; the switch group is split above.
        private static readonly ObjectCategoryEnum[] msCategories =
        {
            ObjectCategoryEnum.Weapon, ObjectCategoryEnum.Weapon, ObjectCategoryEnum.Armour, ObjectCategoryEnum.Armour,
            ObjectCategoryEnum.Creature, ObjectCategoryEnum.Creature, ObjectCategoryEnum.Creature, ObjectCategoryEnum.Creature,
            ObjectCategoryEnum.Containers, ObjectCategoryEnum.Light, ObjectCategoryEnum.Treasure, ObjectCategoryEnum.Food,
            ObjectCategoryEnum.Scenery, ObjectCategoryEnum.Scenery, ObjectCategoryEnum.Runes, ObjectCategoryEnum.Runes,
            ObjectCategoryEnum.KeysLockpickLock, ObjectCategoryEnum.Quest, ObjectCategoryEnum.Inventory, ObjectCategoryEnum.Notes,
            ObjectCategoryEnum.Door, ObjectCategoryEnum.Furniture, ObjectCategoryEnum.Decal, ObjectCategoryEnum.Switch,
            ObjectCategoryEnum.Trap, ObjectCategoryEnum.Trap, ObjectCategoryEnum.Trigger, ObjectCategoryEnum.Trigger,
            ObjectCategoryEnum.Animation
        };

        /// <summary>
        /// A copy of the record that is on no tile and in no slot, with a quantity of its own.
        /// </summary>
        public UWObject CloneWithQuantity(int piQuantity)
        {
            UWObject lOCopy = fCopy();
            lOCopy.HasQuantity = true;
            lOCopy.Quantity = (ushort)piQuantity;
            return lOCopy;
        }

        /// <summary>
        /// A copy of the object and of everything it holds, each in no slot. The copy's link is
        /// cleared and its contents are the copies; null for no object.
        /// </summary>
        public static UWObject Clone(UWObject pOSource, IList<UWObject> pOMasterlist)
        {
            if (pOSource == null)
            {
                return null;
            }
            UWObject lOCopy = pOSource.fCopy();
            lOCopy.Link = 0;
            if (!pOSource.HasQuantity)
            {
                IEnumerable<UWObject> lOHeld = pOSource.Contents ?? UWObjectChain.Walk(pOSource, pOMasterlist, UWLevArkLayout.ObjectCount);
                var lOContents = new List<UWObject>();
                foreach (UWObject lOItem in lOHeld)
                {
                    lOContents.Add(Clone(lOItem, pOMasterlist));
                }
                lOCopy.Quantity = 0;
                lOCopy.Contents = lOContents;
            }
            return lOCopy;
        }

        // The fields, not the contents; an NPC copy takes its own copy of the raw record.
        private UWObject fCopy()
        {
            UWObject lOCopy = (UWObject)MemberwiseClone();
            lOCopy.Contents = null;
            if (lOCopy is UWNpc lONpc && lONpc.RawNpcBytes != null)
            {
                lONpc.RawNpcBytes = (byte[])lONpc.RawNpcBytes.Clone();
            }
            return lOCopy;
        }
    }
}
