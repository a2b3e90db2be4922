using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What an item's enchantment is, as a look or the stats page tells it: the spell object it
    /// carries, the effect's classes and name, the charges of one cast on use, and a curse.
    /// </summary>
    public static class UWEnchantment
    {
        /// <summary>The string block of the enchantments' names, one per class and effect.</summary>
        public const int NameBlock = 6;
        /// <summary>Names run sixteen effects to a class.</summary>
        public const int EffectsPerClass = 16;
        /// <summary>The curse: the bonus class's effect that takes from the wearer.</summary>
        public const int CurseClass = 3;
        public const int CurseEffect = 12;
        /// <summary>The spell object's flag that makes it cast on use, with charges.</summary>
        private const int CastOnUseFlag = 0x04;

        /// <summary>An item's enchantment; HasEnchantment false for a plain item.</summary>
        public struct Result
        {
            public bool HasEnchantment;
            /// <summary>A spell object rides with the item, so it looks magical.</summary>
            public bool HasCarrier;
            public bool IsCursed;
            /// <summary>Casts left for a spell cast on use; negative for one that works while worn or held.</summary>
            public int Charges;
            /// <summary>Null when the strings have no name for it.</summary>
            public string Name;
        }

        public static Result Get(UWObject pOItem, List<UWObject> pORecords, UWStrings pOStrings)
        {
            Result lResult = new Result { Charges = -1 };
            if (pOItem == null)
            {
                return lResult;
            }

            UWObject lOSpell = pOItem.HasQuantity ? null : UWObjectMechanics.FindChainedSpellObject(pOItem, pORecords);
            int liMajor, liMinor;
            bool lbClass = UWObjectMechanics.TryGetEnchantmentClass(pOItem, pORecords, out liMajor, out liMinor) && liMajor >= 0;
            if (!lbClass && lOSpell == null)
            {
                return lResult;
            }

            lResult.HasEnchantment = true;
            lResult.HasCarrier = lOSpell != null;
            if (lOSpell != null && (lOSpell.Flags & CastOnUseFlag) != 0)
            {
                lResult.Charges = lOSpell.Quality;
            }

            if (lbClass)
            {
                lResult.IsCursed = liMajor == CurseClass && UWRunicMagic.GetEffectMinor(liMinor) == CurseEffect;
                lResult.Name = NameOf(liMajor, liMinor, pOStrings);
            }

            return lResult;
        }

        /// <summary>The name of a class's effect from the strings; null when there is none.</summary>
        public static string NameOf(int piMajor, int piMinor, UWStrings pOStrings)
        {
            UWStringBlock lOBlock;
            int liIndex = piMajor * EffectsPerClass + (UWRunicMagic.GetEffectMinor(piMinor) & (EffectsPerClass - 1));
            if (pOStrings == null || piMajor < 0 || !pOStrings.Blocks.TryGetValue(NameBlock, out lOBlock)
                || lOBlock.Strings == null || liIndex >= lOBlock.Strings.Count)
            {
                return null;
            }

            string lsName = lOBlock.Strings[liIndex];
            return string.IsNullOrWhiteSpace(lsName) ? null : lsName.TrimEnd('\r', '\n');
        }
    }
}
