/*
 * Rules for spells carried in wands and other items: ID ranges, spell casting with a shared
 * cooldown, and charge use. CheckSpell and CheckSpellInWorld decode the item's spell through
 * UWObjectMechanics, act only on blast spells, call the caller's cast callback, then spend one
 * charge through UseCharges. CheckSpell alone checks and restarts the cooldown held in
 * UWThingSpellWait, which ClearWait resets. UseWand builds on CheckSpell and turns a wand into its
 * broken form once its spell object is gone.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData {
    public static class UWCarriedSpellRulesUw2 {
        public const int FirstWand = 152;
        public const int LastWand = 155;
        public const int FirstBrokenWand = 156;
        public const int LastBrokenWand = 159;
        /// <summary>
        /// Adding this to a wand ID gives its broken form, for example 152 + 4 = 156.
        /// </summary>
        public const int BrokenWandStep = 4;
        public const int FirstPotion = 225;
        public const int LastPotion = 231;
        public const int CastWait = 765;
        public const int NotReadyString = 12;
        public const int NotReadySound = 21;
        public const int WandCracksString = 140;

        public enum CastEnum {
            None = 0,
            NotReady = 1,
            Cast = 2,
        }

        private const int CastOnUseFlag = 0x04;
        private const int MaxCharges = 0x3F;

        public static bool IsWand(int piId) {
            return piId >= FirstWand && piId <= LastWand;
        }

        public static bool IsBrokenWand(int piId) {
            return piId >= FirstBrokenWand && piId <= LastBrokenWand;
        }

        public static bool IsPotion(int piId) {
            return piId >= FirstPotion && piId <= LastPotion;
        }

        public static void ClearWait() {
            UWThingSpellWait.Clear();
        }

        /// <summary>
        /// Unlike CheckSpell, this never consults or starts the cooldown, and it rejects wands
        /// outright.
        /// </summary>
        public static bool CheckSpellInWorld(UWObject pOThing, IList<UWObject> pORecords,
                Func<int, int, bool> pfCast) {
            if (pOThing == null || IsWand(pOThing.ID)) return false;

            int lID;
            int lPower;
            bool lbBlastSpell;
            UWObject lOSpellObject;
            if (!UWObjectMechanics.TryDecodeSpell(pOThing, pORecords, false, out lOSpellObject,
                    out lID, out lPower, out lbBlastSpell)) return false;
            if (!lbBlastSpell) return false;

            if (pfCast != null) pfCast(lID, lPower);
            UseCharges(pOThing, pORecords, 1);
            return true;
        }

        public static CastEnum CheckSpell(UWObject pOThing, IList<UWObject> pORecords, int piGameClock,
                Func<int, int, bool> pfCast) {
            int lID;
            int lPower;
            bool lbBlastSpell;
            UWObject lOSpellObject;
            if (!UWObjectMechanics.TryDecodeSpell(pOThing, pORecords, false, out lOSpellObject,
                    out lID, out lPower, out lbBlastSpell)) return CastEnum.None;
            if (!lbBlastSpell) return CastEnum.None;

            // A cast during the cooldown returns NotReady before the callback runs, so no charge
            // is spent.
            if (UWThingSpellWait.IsWaitingAt(piGameClock)) return CastEnum.NotReady;
            UWThingSpellWait.StartAt(piGameClock);

            if (pfCast != null) pfCast(lID, lPower);
            UseCharges(pOThing, pORecords, 1);
            return CastEnum.Cast;
        }

        /// <summary>
        /// Quantity is read here as a link to the spell object, not as a stack count, so it only
        /// applies when HasQuantity is false. Only a chained spell object with flag 0x04 set holds
        /// charges, in its Quality field.
        /// </summary>
        public static int UseCharges(UWObject pOThing, IList<UWObject> pORecords, int piCount) {
            if (pOThing == null || pOThing.HasQuantity || pOThing.Quantity == 0) return 0;
            UWObject lOChained = UWObjectMechanics.FindChainedSpellObject(pOThing, pORecords);
            if (lOChained == null || (lOChained.Flags & CastOnUseFlag) == 0) return 0;

            // Quality 5 and piCount 1 give 4, which is stored and returned. Quality 0 gives -1,
            // which returns 0 and may remove the spell object.
            int liCharges = lOChained.Quality - piCount;
            if (liCharges >= 0) {
                lOChained.Quality = (ushort)Math.Min(liCharges, MaxCharges);
            } else if (UWRandom.Next(10) < 4) {
                fRemoveSpellObject(pOThing, lOChained, pORecords);
            }
            return Math.Max(liCharges, 0);
        }

        public static CastEnum UseWand(UWObject pOWand, IList<UWObject> pORecords, int piGameClock,
                Func<int, int, bool> pfCast, out bool pbCracked) {
            pbCracked = false;
            if (pOWand == null || !IsWand(pOWand.ID)) return CastEnum.None;

            CastEnum lECast = CheckSpell(pOWand, pORecords, piGameClock, pfCast);
            // A cooldown refusal never cracks the wand. Otherwise, once no spell object is chained
            // (for example after UseCharges removed it), the wand becomes broken.
            if (lECast != CastEnum.NotReady && !pOWand.HasQuantity
                    && UWObjectMechanics.FindChainedSpellObject(pOWand, pORecords) == null) {
                pOWand.ID = (ushort)(pOWand.ID + BrokenWandStep);
                pbCracked = true;
            }
            return lECast;
        }

        /// <summary>
        /// Unlinks the spell object either from the item's Contents list or from the linked record
        /// chain rooted at the item's Quantity.
        /// </summary>
        private static void fRemoveSpellObject(UWObject pOThing, UWObject pOSpell, IList<UWObject> pORecords) {
            if (pOThing.Contents != null) {
                pOThing.Contents.Remove(pOSpell);
                if (pOThing.Contents.Count == 0) pOThing.Quantity = 0;
                return;
            }

            int liRecord = pORecords == null ? -1 : pORecords.IndexOf(pOSpell);
            // A result of -1 means the spell is not in the records, and index 0 is treated as no
            // link, so nothing is unlinked.
            if (liRecord <= 0) return;

            // When the spell is the first link, the item skips straight to the spell's successor.
            if (pOThing.Quantity == liRecord) {
                pOThing.Quantity = pOSpell.Link;
                return;
            }

            // Otherwise the chain is walked to find the predecessor whose Link points at the
            // spell, and that Link is redirected past it.
            foreach (UWObject lOObject in UWObjectChain.Walk(pOThing, pORecords, pORecords.Count, true)) {
                if (lOObject.Link == liRecord) {
                    lOObject.Link = pOSpell.Link;
                    return;
                }
            }
        }
    }
}
