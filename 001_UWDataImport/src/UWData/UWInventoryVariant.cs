/*
 * Two implementations of IUWInventoryVariant answer the same inventory questions, one for each
 * game: which carry limit applies, whether an item may go in a body slot, which slot it prefers,
 * and whether a container's mask admits it. The first variant mostly hands these questions to
 * UWArmorItemMap and UWContainerCapacity, and it reads its limit from the imported initial player.
 * The second works out an armour category from class properties, decodes container masks itself,
 * and reads its limit from the current session's player file. Both return -1 from CarryLimit when
 * they have no source, and both refuse a stack of more than one item with ID 15 or lower in the
 * main hand.
 */
using System;
using System.Linq;

namespace UWDataImport.UWData
{
    /// <summary>Ultima Underworld 1 inventory grammar.</summary>
    public sealed class UWInventoryVariantUw1 : IUWInventoryVariant
    {
        public int LoreLookTarget
        {
            get { return 10; }
        }


        public int CarryLimit(DataImport pOData)
        {
            // -1 marks an unknown limit when either the data or its initial player is missing.
            // UWInventoryView.Refresh treats any negative limit as "fall back to
            // InitialPlayer.MaxWeight".
            if (pOData == null || pOData.InitialPlayer == null)
            {
                return -1;
            }

            return pOData.InitialPlayer.MaxWeight;
        }


        public bool FitsBodySlot(UWObject pOItem, UWArmorItemMap.BodySlot peSlot, UWArmorItemMap.BodySlot peMainHand, UWObjectClassProperties pOClasses)
        {
            // An item with ID 0–15 whose stack count is above 1 is refused in the main hand. For
            // example, ID 5 with count 3 returns false. Every other case is decided by
            // UWArmorItemMap.Fits.
            if (pOItem != null && peSlot == peMainHand && pOItem.ID <= 15 && UWStackRules.Count(pOItem) > 1)
            {
                return false;
            }

            return UWArmorItemMap.Fits(pOItem, peSlot);
        }


        public bool TryGetPreferredBodySlot(UWObject pOItem, UWObjectClassProperties pOClasses, out UWArmorItemMap.BodySlot peSlot)
        {
            return UWArmorItemMap.TryGetPreferredSlot(pOItem, out peSlot);
        }


        public bool MatchesContainerMask(int piMask, UWObject pOItem, UWObjectClassProperties pOClasses)
        {
            // A null item never matches. Otherwise the whole mask test is done by
            // UWContainerCapacity.MatchesMaskUw1 on the item ID.
            return pOItem != null && UWContainerCapacity.MatchesMaskUw1(piMask, pOItem.ID);
        }
    }


    /// <summary>Ultima Underworld 2 inventory grammar.</summary>
    public sealed class UWInventoryVariantUw2 : IUWInventoryVariant
    {

        public const int Uw2LoreLookTarget = 8;


        /// <summary>
        /// IDs that FoodMask rejects even though their major and minor parts are 2 and 3.
        /// </summary>
        private static readonly int[] msNotFood = new int[] { 187, 188, 189 };


        /// <summary>
        /// IDs that FoodMask accepts whatever their major and minor parts are.
        /// </summary>
        private static readonly int[] msFoodExtras = new int[] { 206, 207, 276, 210, 318, 197 };


        /// <summary>
        /// FirstArmourId to LastArmourId bound the IDs that fCategory looks up. Any ID outside
        /// 32–63 gets category -1 and fits no armour slot.
        /// </summary>
        public const int FirstArmourId = 32;


        public const int LastArmourId = 63;


        public const int LastMeleeWeaponId = 15;


        /// <summary>
        /// These category numbers are compared with Wearable.PaperdollSlot. Each one maps to
        /// exactly one body slot in FitsBodySlot and TryGetPreferredBodySlot.
        /// </summary>
        public const int BodyCategory = 1;


        public const int LegsCategory = 3;


        public const int GlovesCategory = 4;


        public const int FeetCategory = 5;


        public const int HeadCategory = 8;


        public const int RingCategory = 9;


        /// <summary>
        /// Masks from RunesMask upward select a decoding rule in MatchesContainerMask. A mask below
        /// it only matches an item whose ID is exactly equal to it.
        /// </summary>
        public const int RunesMask = 512;


        public const int MissilesMask = 513;


        public const int ScrollsMask = 514;


        public const int FoodMask = 515;


        public const int KeysMask = 516;


        public int LoreLookTarget
        {
            get { return Uw2LoreLookTarget; }
        }


        public int CarryLimit(DataImport pOData)
        {
            // The limit comes from the current session's UW2 player file rather than from the
            // imported data. The result is -1 when no session or no file is loaded.
            UWPlayerFile poFile = UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null;
            return poFile == null ? -1 : UWPlayerRecordUw2.MaxWeight(poFile);
        }


        public bool FitsBodySlot(UWObject pOItem, UWArmorItemMap.BodySlot peSlot, UWArmorItemMap.BodySlot peMainHand, UWObjectClassProperties pOClasses)
        {
            if (pOItem == null)
            {
                return false;
            }

            // The category is -1 for anything that is not an ID 32–63 with a Wearable entry, so
            // such items fail every armour case below.
            int poCategory = fCategory(pOItem, pOClasses);
            switch (peSlot)
            {
                case UWArmorItemMap.BodySlot.Helmet: return poCategory == HeadCategory;
                case UWArmorItemMap.BodySlot.Chest: return poCategory == BodyCategory;
                case UWArmorItemMap.BodySlot.Gloves: return poCategory == GlovesCategory;
                case UWArmorItemMap.BodySlot.Legs: return poCategory == LegsCategory;
                case UWArmorItemMap.BodySlot.Boots: return poCategory == FeetCategory;
                case UWArmorItemMap.BodySlot.LeftRing:
                case UWArmorItemMap.BodySlot.RightRing: return poCategory == RingCategory;
                default:
                    // Hand slots and any other non-armour slots accept items of every category.
                    // The one exception is a stack of more than one item with ID 0–15 going into
                    // the main hand.
                    return !(peSlot == peMainHand && pOItem.ID <= LastMeleeWeaponId && UWStackRules.Count(pOItem) > 1);
            }
        }


        public bool TryGetPreferredBodySlot(UWObject pOItem, UWObjectClassProperties pOClasses, out UWArmorItemMap.BodySlot peSlot)
        {
            // RightHandSlot is the fallback. Only categories 1, 3, 4, 5, 8 and 9 replace it, so an
            // item with any other category still returns true with the right hand. A ring always
            // gets LeftRing and never RightRing.
            peSlot = UWArmorItemMap.BodySlot.RightHandSlot;
            if (pOItem == null)
            {
                // peSlot has already been assigned above, which the out parameter requires even on
                // this false return.
                return false;
            }

            switch (fCategory(pOItem, pOClasses))
            {
                case HeadCategory: peSlot = UWArmorItemMap.BodySlot.Helmet; break;
                case BodyCategory: peSlot = UWArmorItemMap.BodySlot.Chest; break;
                case GlovesCategory: peSlot = UWArmorItemMap.BodySlot.Gloves; break;
                case LegsCategory: peSlot = UWArmorItemMap.BodySlot.Legs; break;
                case FeetCategory: peSlot = UWArmorItemMap.BodySlot.Boots; break;
                case RingCategory: peSlot = UWArmorItemMap.BodySlot.LeftRing; break;
            }

            return true;
        }


        public bool MatchesContainerMask(int piMask, UWObject pOItem, UWObjectClassProperties pOClasses)
        {
            if (pOItem == null)
            {
                return false;
            }

            int poId = pOItem.ID;
            // 65535 or any negative mask accepts every non-null item. This test runs before the
            // exact-ID test, so a negative mask is never compared with an ID.
            if (piMask == 65535 || piMask < 0)
            {
                return true;
            }
            if (piMask < RunesMask)
            {
                return poId == piMask;
            }

            // The ID is split only for the rule masks. poSubtype is the low four bits, so ID 291
            // gives subtype 3.
            int poObjType = UWObjectIds.Major(poId);
            int poObjId = UWObjectIds.Minor(poId);
            int poSubtype = poId & 15;
            switch (piMask)
            {
                case RunesMask:
                    // Runes accept major 3 with minor 3 and any subtype, or minor 2 with subtype
                    // 8–15.
                    return poObjType == 3 && (poObjId == 3 || (poObjId == 2 && poSubtype > 7));
                case KeysMask:
                    // Keys accept major 4, minor 0 with a non-zero subtype. They also accept any
                    // item that is itself a container whose own ObjectMask is KeysMask.
                    if (poObjType == 4 && poObjId == 0 && poSubtype != 0)
                    {
                        return true;
                    }

                    UWObjectClassProperties.Container poProps;
                    return pOClasses != null && pOClasses.TryGetContainer(poId, out poProps) && poProps.ObjectMask == KeysMask;
                case MissilesMask:
                    // Missiles accept major 0 minor 1 with subtype 0–2, or major 2 minor 1 with
                    // subtype 8–15.
                    return (poObjType == 0 && poObjId == 1 && poSubtype < 3) || (poObjType == 2 && poObjId == 1 && poSubtype >= 8);
                case ScrollsMask:
                    // Scrolls accept only subtypes 4–7, 9 and 10 of major 4 minor 3. Subtypes 0–3,
                    // 8 and 11–15 are refused.
                    return poObjType == 4 && poObjId == 3 && ((poSubtype >= 4 && poSubtype < 8) || poSubtype == 9 || poSubtype == 10);
                case FoodMask:
                    return (poObjType == 2 && poObjId == 3 && Array.IndexOf(msNotFood, poId) < 0) || Array.IndexOf(msFoodExtras, poId) >= 0;
                default:
                    // Any other mask of 512 or more, apart from 65535, matches nothing.
                    return false;
            }
        }


        private static int fCategory(UWObject pOItem, UWObjectClassProperties pOClasses)
        {
            // The result is -1 when no class table is given, when the ID lies outside 32–63, or
            // when the table has no Wearable entry for the ID.
            if (pOClasses == null || pOItem.ID < FirstArmourId || pOItem.ID > LastArmourId)
            {
                return -1;
            }

            UWObjectClassProperties.Wearable poProps;
            return pOClasses.TryGetWearable(pOItem.ID, out poProps) ? poProps.PaperdollSlot : -1;
        }
    }
}
