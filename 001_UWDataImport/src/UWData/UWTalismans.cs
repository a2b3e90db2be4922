using System;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The talismans of the first game: a lore good enough to name one names it as itself,
    /// the words of its name in capitals, instead of as a kind of thing.
    /// </summary>
    public static class UWTalismans
    {
        // The talismans the object ids name.
        private static readonly int[] msIds = { UWObjectIds.CupOfWonder };

        // Words a title keeps small inside it.
        private static readonly string[] msSmallWords = { "of", "the", "and" };

        /// <summary>The talisman's own name; null for anything that is no talisman of this game.</summary>
        public static string GetName(int piObjectId, UWStrings pOStrings)
        {
            if (Array.IndexOf(msIds, piObjectId) < 0 || !UWGameSession.Current.Game.Objects.HasTalismans) return null;
            string lsRaw = UWText.Block(pOStrings, UWText.ObjectNameBlock, piObjectId + 1, null);
            if (lsRaw == null) return null;
            string lsName = UWObjectDescriptionFormatter.FormatBareItemName(lsRaw, false);
            StringBuilder loTitle = new StringBuilder();
            foreach (string lsWord in lsName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (loTitle.Length > 0) loTitle.Append(' ');
                loTitle.Append(loTitle.Length > 0 && Array.IndexOf(msSmallWords, lsWord) >= 0 ? lsWord : UWText.Capitalised(lsWord));
            }
            return loTitle.Length > 0 ? loTitle.ToString() : null;
        }
    }
}
