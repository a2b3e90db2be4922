using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Expand an Underworld common.dat object's raw description into its display form.
    ///
    /// A description cell may hold a singular and a plural form separated by "&amp;"
    /// ("gold&amp;gold pieces"). A single "_" joins a leading word to the item name: when that word
    /// is the article "a"/"an" (case-insensitively) it is replaced by the article that fits the
    /// item name; any other leading word is kept and joined to the rest with a space.
    /// </summary>
    public static class UWObjectDescriptionFormatter
    {
        /// <summary>
        /// Expand <paramref name="psRawDescription"/>: pick the form chosen by
        /// <paramref name="pbPlural"/>, then expand the first "word_rest" join, turning a leading
        /// "a"/"an" into the fitting article.
        /// </summary>
        public static string FormatItemName(string psRawDescription, bool pbPlural = false)
        {
            // A null or empty description gives an empty name, and no form or article is applied.
            if (string.IsNullOrEmpty(psRawDescription))
            {
                return string.Empty;
            }
            return fApplyArticle(fChosenForm(psRawDescription, pbPlural));
        }

        private static string fChosenForm(string psRaw, bool pbPlural)
        {
            // Only the first "&" splits the forms, so any later "&" stays in the plural form.
            int iAmpersand = psRaw.IndexOf('&');
            if (iAmpersand >= 0)
            {
                return pbPlural ? psRaw.Substring(iAmpersand + 1) : psRaw.Substring(0, iAmpersand);
            }
            // Without an "&" the plural is the whole text plus "s": "sword" becomes "swords".
            return pbPlural ? psRaw + "s" : psRaw;
        }

        private static string fApplyArticle(string psText)
        {
            // Only the first "_" is expanded, and any later ones stay in the text.
            int iUnderscore = psText.IndexOf('_');
            if (iUnderscore < 0)
            {
                return psText;
            }
            string lpcLeft = psText.Substring(0, iUnderscore);
            string lpcRight = psText.Substring(iUnderscore + 1);
            // A leading "a"/"an" is replaced by the article that fits the item name; any other
            // leading word is kept in front of it.
            bool lbLeadingWord = string.Equals(lpcLeft, "a", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(lpcLeft, "an", StringComparison.OrdinalIgnoreCase);
            if (!lbLeadingWord)
            {
                return lpcLeft + " " + lpcRight;
            }
            // The article depends only on the name's first letter: "an_sword" gives "a sword" and
            // "a_apple" gives "an apple".
            return (StartsWithVowel(lpcRight) ? "an " : "a ") + lpcRight;
        }

        // True when the text starts with a vowel, which calls for "an " instead of "a ".
        public static bool StartsWithVowel(string psText)
        {
            if (string.IsNullOrEmpty(psText))
            {
                return false;
            }
            // Only A, E, I, O and U count, in either case. "Y" and non-letters take "a ".
            switch (char.ToUpperInvariant(psText[0]))
            {
                case 'A':
                case 'E':
                case 'I':
                case 'O':
                case 'U':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The bare form of <see cref="FormatItemName"/>: when the chosen form has a "_" join, the
        /// first word of the formatted name (the article or leading word) is dropped.
        /// </summary>
        public static string FormatBareItemName(string psRawDescription, bool pbPlural = false)
        {
            string lpcFull = FormatItemName(psRawDescription, pbPlural);
            // The null check must come first, since fChosenForm would fail on null. The "_" test
            // reads the chosen form because the formatted name cannot show whether its first space
            // came from the join.
            if (string.IsNullOrEmpty(psRawDescription) || fChosenForm(psRawDescription, pbPlural).IndexOf('_') < 0)
            {
                return lpcFull;
            }
            // Everything up to the first space is dropped: "a_gold coin" gives "gold coin".
            int iSpace = lpcFull.IndexOf(' ');
            return iSpace < 0 ? lpcFull : lpcFull.Substring(iSpace + 1);
        }

    }
}
