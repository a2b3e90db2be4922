using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What an object's record means beyond its fields: links to other records, the spell or
    /// enchantment it carries, lights, locks, keys, books and triggers, and the original values
    /// some rules start from.
    /// </summary>
    public static class UWObjectMechanics
    {
        // The original values of rules (UWRules), read by reflection as their anchors.
        public const int EmeraldObjectId = 167;
        public const int EmeraldPuzzleOffset = 4;
        public const int TalkingDoorConversationSlot = 25;
        public const bool LitTaperStaysLit = true;
        public const int OilFlaskFill = 32;

        /// <summary>A quantity of 512 or more (with the quantity bit) is a special property, not a count.</summary>
        public const int SpecialLink = 512;

        /// <summary>A spell object's flag for a spell cast on use, with charges in its quality.</summary>
        public const int CastOnUseFlag = 0x04;

        /// <summary>Special properties from here up name a spell by its place in the game's list.</summary>
        public const int FirstListedSpell = 256;

        // The hit flash of a bloodless body or a thing; blood sprays are 448 up, one per kind.
        public const int HitFlashObjectId = 459;
        public const int FirstBloodObjectId = 448;
        public const int LastBloodObjectId = 455;

        /// <summary>The record the object's quantity field links to; null for none or one out of range.</summary>
        public static UWObject GetLinkedObject(UWObject pOObject, IList<UWObject> pOMasterlist)
        {
            return pOObject != null && pOMasterlist != null && pOObject.Quantity > 0 && pOObject.Quantity < pOMasterlist.Count
                ? pOMasterlist[pOObject.Quantity]
                : null;
        }

        /// <summary>The spell object (id 288) among what the object holds; null when it holds none.</summary>
        public static UWObject FindChainedSpellObject(UWObject pOObject, IList<UWObject> pORecords)
        {
            if (pOObject == null || pOObject.HasQuantity)
            {
                return null;
            }
            IEnumerable<UWObject> lOHeld = pOObject.Contents ?? UWObjectChain.Walk(pOObject, pORecords, UWLevArkLayout.ObjectCount);
            foreach (UWObject lOItem in lOHeld)
            {
                if (lOItem != null && lOItem.ID == UWObjectIds.SpellObject)
                {
                    return lOItem;
                }
            }
            return null;
        }

        /// <summary>
        /// The spell a thing carries: that of a spell object it holds, or else (unless
        /// pbChainedOnly) its own special property. A special property v below 256 is class v/16
        /// and effect v%16; from 256 up the class is -1 and the effect the place v-256 in the
        /// game's spell list. pbCastOnUse tells a spell object cast on use, with charges.
        /// </summary>
        public static bool TryDecodeSpell(UWObject pOThing, IList<UWObject> pORecords, bool pbChainedOnly,
            out UWObject pOSpellObject, out int piClass, out int piEffect, out bool pbCastOnUse)
        {
            pOSpellObject = FindChainedSpellObject(pOThing, pORecords);
            pbCastOnUse = pOSpellObject != null && (pOSpellObject.Flags & CastOnUseFlag) != 0;
            UWObject lOCarrier = pOSpellObject ?? (pbChainedOnly ? null : pOThing);
            return fTryDecodeProperty(lOCarrier, out piClass, out piEffect);
        }

        /// <summary>The class and effect of the thing's enchantment, as TryDecodeSpell reads them.</summary>
        public static bool TryGetEnchantmentClass(UWObject pOThing, IList<UWObject> pORecords, out int piMajor, out int piMinor)
        {
            return TryDecodeSpell(pOThing, pORecords, false, out _, out piMajor, out piMinor, out _);
        }

        private static bool fTryDecodeProperty(UWObject pOCarrier, out int piClass, out int piEffect)
        {
            piClass = -1;
            piEffect = 0;
            if (pOCarrier == null || !pOCarrier.HasQuantity || pOCarrier.Quantity < SpecialLink)
            {
                return false;
            }
            int liValue = pOCarrier.Quantity - SpecialLink;
            if (liValue >= FirstListedSpell)
            {
                piEffect = liValue - FirstListedSpell;
                return true;
            }
            piClass = liValue >> 4;
            piEffect = liValue & 15;
            return true;
        }

        public static bool IsUnlitLight(int piObjectId)
        {
            return piObjectId >= UWObjectIds.FirstUnlitLight && piObjectId <= UWObjectIds.LastUnlitLight;
        }

        public static bool IsLitLight(int piObjectId)
        {
            return piObjectId >= UWObjectIds.FirstUnlitLight + UWObjectIds.LitLightOffset && piObjectId <= UWObjectIds.LitTaper;
        }

        public static bool IsAnyLight(int piObjectId)
        {
            return UWObjectIds.IsLight(piObjectId);
        }

        /// <summary>Puts a lit light out, with its unlit picture; anything else is left as it is.</summary>
        public static void Extinguish(UWObject pOLight, UWTextures pOTextures)
        {
            if (pOLight != null && IsLitLight(pOLight.ID))
            {
                SetObjectId(pOLight, pOLight.ID - UWObjectIds.LitLightOffset, pOTextures);
            }
        }

        /// <summary>A light put into the world goes out, but a lit taper while the rule keeps it lit.</summary>
        public static void ExtinguishInWorld(UWObject pOLight, UWTextures pOTextures)
        {
            if (pOLight != null && pOLight.ID == UWObjectIds.LitTaper && UWRules.Current.Quirks.LitTaperStaysLit)
            {
                return;
            }
            Extinguish(pOLight, pOTextures);
        }

        /// <summary>Turns the object into another, with that one's pictures.</summary>
        public static void SetObjectId(UWObject pOObject, int piObjectId, UWTextures pOTextures)
        {
            pOObject.ID = (ushort)piObjectId;
            UWObjectAppearance.Apply(pOObject, pOTextures, null);
        }

        /// <summary>Bit 0 of a door's owner field holds a spike driven into it.</summary>
        public static bool IsDoorSpiked(UWObject pODoor)
        {
            return pODoor != null && UWObjectIds.IsDoor(pODoor.ID) && (pODoor.Owner & 1) != 0;
        }

        public static bool IsLockLocked(UWObject pOLock)
        {
            return UWLockRules.IsLockLocked(pOLock);
        }

        /// <summary>
        /// The first key for the lock among the things carried, looking into what they hold: a key
        /// fits when its owner field names the lock.
        /// </summary>
        public static UWObject FindMatchingKey(IEnumerable<UWObject> pOCarried, int piLockId, IList<UWObject> pOMasterlist)
        {
            if (pOCarried == null || piLockId < 0)
            {
                return null;
            }
            foreach (UWObject lOItem in pOCarried)
            {
                if (lOItem == null)
                {
                    continue;
                }
                if (lOItem.GetCategory() == UWObject.ObjectCategoryEnum.Key && lOItem.ID != UWLockRules.LockObjectId
                    && (lOItem.Owner & 0x3F) == piLockId)
                {
                    return lOItem;
                }
                if (!lOItem.HasQuantity)
                {
                    UWObject lOInside = FindMatchingKey(lOItem.Contents ?? UWObjectChain.Walk(lOItem, pOMasterlist, UWLevArkLayout.ObjectCount),
                        piLockId, pOMasterlist);
                    if (lOInside != null)
                    {
                        return lOInside;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The furniture that holds things and stays where it stands: 346, 347 and 349-351 (the
        /// chair, 348, holds nothing).
        /// </summary>
        public static bool IsWorldContainer(int piObjectId)
        {
            return piObjectId == 346 || piObjectId == 347 || (piObjectId >= 349 && piObjectId <= 351);
        }

        /// <summary>The text of a book or scroll in the book block (3): its quantity's low nine bits.</summary>
        public static int GetBookStringIndex(UWObject pOBook)
        {
            return UWReadRulesUw2.TextNumber(pOBook);
        }

        /// <summary>Texts below 256 are read under a header naming the writing.</summary>
        public static bool ReadsWithHeader(UWObject pOBook)
        {
            return pOBook != null && GetBookStringIndex(pOBook) < UWReadRulesUw2.HeaderlessText;
        }

        /// <summary>The picture a scroll flagged for one shows instead of text; -1 for a text.</summary>
        public static int GetBookCutscene(UWObject pOBook)
        {
            return UWReadRulesUw2.PlaysCutscene(pOBook) ? UWReadRulesUw2.FirstBookCutscene + GetBookStringIndex(pOBook) : -1;
        }

        /// <summary>
        /// The spray a creature's blow shows, from the high four bits of its class row's blood and
        /// remains: 0 bleeds nothing and flashes, 1 and up are the sprays from 448.
        /// </summary>
        public static int GetHitEffectObjectId(int piBloodAndRemains)
        {
            int liBlood = (piBloodAndRemains >> 4) & 0x0F;
            return liBlood == 0 ? HitFlashObjectId : System.Math.Min(FirstBloodObjectId + liBlood - 1, LastBloodObjectId);
        }

        /// <summary>The item an inventory trap looks for: quality the low six bits of its id, owner the rest.</summary>
        public static int GetInventoryTrapItemId(UWObject pOTrap)
        {
            return ((pOTrap.Owner << 6) | pOTrap.Quality) & UWObjectRecordCodec.IdMask;
        }

        /// <summary>The tile a trigger acts on: its quality is the column, its owner the row.</summary>
        public static (int, int) GetTriggerTargetTile(UWObject pOTrigger)
        {
            return (pOTrigger.Quality, pOTrigger.Owner);
        }
    }
}
