using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Builds new object records: quality, position and quantity are set to defaults or to the
    /// requested values, owner, link, heading, height and flags are cleared.
    /// </summary>
    public static class UWObjectFactory
    {
        /// <summary>The quality a new object gets when none is asked for.</summary>
        public const int DefaultQuality = 40;

        /// <summary>The X and Y fine position a new object gets.</summary>
        public const int DefaultFinePosition = 3;

        // Marks a quantity or quality argument that was not given.
        public const int Unset = -1;

        /// <summary>
        /// Create one object. A creature id yields an NPC. Without a quantity a quantity-having
        /// object starts with 1 of it; an explicit zero or a quantity-less object gets none.
        /// </summary>
        public static UWObject Create(int piObjectId, UWCommonObjectProperties pOCommon,
            int piQuantity = Unset, int piQuality = Unset)
        {
            UWObject lOObject = UWObjectIds.IsCreature(piObjectId)
                ? new UWNpc((ushort)piObjectId)
                : new UWObject((ushort)piObjectId);
            // Any negative quality gives the default 40. Other values keep only their low six
            // bits, so the range is 0..63 and 70 becomes 6.
            lOObject.Quality = (ushort)(piQuality >= 0 ? piQuality & 0x3F : DefaultQuality);
            lOObject.Owner = 0;
            lOObject.Link = 0;
            lOObject.ZPos = 0;
            lOObject.Heading = 0;
            lOObject.XPos = DefaultFinePosition;
            lOObject.YPos = DefaultFinePosition;
            lOObject.Flags = 0;
            lOObject.IsEnchanted = false;
            lOObject.DoorDirection = false;
            lOObject.IsHidden = false;
            // A positive quantity is used even when common.dat gives the object none.
            if (piQuantity > 0)
            {
                lOObject.HasQuantity = true;
                lOObject.Quantity = (ushort)piQuantity;
            }
            else if (piQuantity == Unset && StartsWithQuantity(pOCommon, piObjectId))
            {
                // Only Unset falls back to the common.dat entry. Other negative values do not.
                lOObject.HasQuantity = true;
                lOObject.Quantity = 1;
            }
            else
            {
                // an explicit zero, or an object without a quantity
                lOObject.HasQuantity = false;
                // Negative quantities other than Unset also end here.
                lOObject.Quantity = 0;
            }
            return lOObject;
        }

        /// <summary>
        /// Create the object and apply its appearance from the imported textures. Null when no data
        /// is given, or when the appearance cannot be applied and the object is not an animation
        /// object.
        /// </summary>
        public static UWObject Create(int piObjectId, DataImport pOData, int piQuantity = Unset, int piQuality = Unset)
        {
            // This is checked first because the common properties and textures are read from it.
            if (pOData == null)
            {
                return null;
            }
            UWObject lOObject = Create(piObjectId, pOData.CommonObjectProperties, piQuantity, piQuality);
            // Apply runs for every object, and an animation object is kept even when Apply fails.
            if (!UWObjectAppearance.Apply(lOObject, pOData.Textures, null) && !UWObjectIds.IsAnimation(piObjectId))
            {
                return null;
            }
            return lOObject;
        }

        /// <summary>
        /// True when the object's common.dat entry marks it as starting with a quantity.
        /// </summary>
        public static bool StartsWithQuantity(UWCommonObjectProperties pOCommon, int piObjectId)
        {
            UWCommonObjectProperties.Entry lOEntry;
            // A null table, or an id with no entry, counts as having no quantity.
            return pOCommon != null && pOCommon.TryGet(piObjectId, out lOEntry) &&
                lOEntry.StartsWithQuantity;
        }

        /// <summary>
        /// The quantity a new object should be asked for: 1 for the quantity-having objects, 0 for
        /// every other object.
        /// </summary>
        public static int NewQuantity(UWCommonObjectProperties pOCommon, int piObjectId)
        {
            // Passing this value to Create gives the same quantity as leaving the quantity Unset:
            // 1 becomes a quantity of 1, and 0 means no quantity.
            return StartsWithQuantity(pOCommon, piObjectId) ? 1 : 0;
        }
    }
}
