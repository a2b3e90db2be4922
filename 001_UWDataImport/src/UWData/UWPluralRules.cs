/*
 * Maps a language code and a count to a plural category word, and lists the category words each
 * language uses. Category and CategoriesOf both send the code through fRule, which normalises it
 * and picks one of seven rule families. Each family is then handled by its own case in both
 * switches, so a family added in fRule needs a case in each switch. Zero and Two are defined as
 * words, but Category never returns them.
 */
using System;
namespace UWDataImport.UWData {
    // The plural category a count takes in a given language, and the categories each language uses.
    public static class UWPluralRules {
        public const string Zero = "zero";
        public const string One = "one";
        public const string Two = "two";
        public const string Few = "few";
        public const string Many = "many";
        public const string Other = "other";
        public static string Category(string psCode, long plCount) {
            // Negative counts use their magnitude, so -21 is categorised like 21.
            long n = plCount < 0 ? -plCount : plCount;
            // The last digit and the last two digits: for 112 they are 2 and 12.
            long unitDigit = n % 10;
            long tensDigits = n % 100;
            Rule rule = fRule(psCode);
            switch (rule) {
                // zero and one are "one", an exact multiple of a million is "many", the rest "other"
                case Rule.ZeroOneMillion: return n <= 1 ? One : n % 1000000 == 0 ? Many : Other;
                // one is "one", a non-zero exact multiple of a million is "many", the rest "other"
                case Rule.OneMillion: return n == 1 ? One : n != 0 && n % 1000000 == 0 ? Many : Other;
                case Rule.EastSlavic:
                    // Example: 21 has last digit 1 and last two digits 21, so it is "one"; 11 is
                    // "many"; 23 is "few"; 13 falls in 12..14 and is "many"; 0 and 5 are "many".
                    return unitDigit == 1 && tensDigits != 11 ? One
                         : unitDigit >= 2 && unitDigit <= 4 && !(tensDigits >= 12 && tensDigits <= 14) ? Few : Many;
                case Rule.Polish:
                    // Same as the East Slavic rule except that "one" needs exactly 1, so 21 is
                    // "many" while 22 is "few".
                    return n == 1 ? One : unitDigit >= 2 && unitDigit <= 4 && !(tensDigits >= 12 && tensDigits <= 14) ? Few : Many;
                // The whole count is tested, not its last digits, so 3 is "few" but 23 is "other".
                case Rule.CzechSlovak: return n == 1 ? One : n >= 2 && n <= 4 ? Few : Other;
                case Rule.NoPlural: return Other;
                // Every code that fRule does not list, empty or null included, gets "one" for
                // exactly 1 and "other" for the rest.
                default: return n == 1 ? One : Other;
            }
        }
        /// <summary>
        /// A new array is built on each call, so a caller may change it without affecting later
        /// calls.
        /// </summary>
        public static string[] CategoriesOf(string psCode) {
            switch (fRule(psCode)) {
                case Rule.ZeroOneMillion:
                case Rule.OneMillion: return new[] { One, Many, Other };
                case Rule.EastSlavic:
                case Rule.Polish: return new[] { One, Few, Many, Other };
                case Rule.CzechSlovak: return new[] { One, Few, Other };
                case Rule.NoPlural: return new[] { Other };
                default: return new[] { One, Other };
            }
        }
        /// <summary>
        /// Uses ordinary string equality against AllCategories, so the match is case sensitive and
        /// "One" is not a category.
        /// </summary>
        public static bool IsCategory(string psWord) { return Array.IndexOf(AllCategories, psWord) >= 0; }
        private enum Rule { OneIsOne, ZeroOneMillion, OneMillion, EastSlavic, Polish, CzechSlovak, NoPlural }
        private static Rule fRule(string psCode) {
            // A null code becomes empty. Then "pt_PT " and "PT-pt" both become "pt-pt".
            string lsCode = (psCode ?? string.Empty).Trim().Replace('_', '-').ToLowerInvariant();
            // Checked before the region is stripped, or it would fall through to plain "pt".
            if (lsCode == "pt-pt") return Rule.OneMillion;
            // Everything from the first hyphen on is dropped, so "en-GB" becomes "en" and "pt-BR"
            // becomes "pt".
            int liSub = lsCode.IndexOf('-'); if (liSub >= 0) lsCode = lsCode.Substring(0, liSub);
            switch (lsCode) {
                case "fr": case "pt": return Rule.ZeroOneMillion;
                case "es": case "it": case "ca": return Rule.OneMillion;
                case "ru": case "uk": return Rule.EastSlavic;
                case "pl": return Rule.Polish;
                case "cs": case "sk": return Rule.CzechSlovak;
                case "ja": case "zh": case "ko": return Rule.NoPlural;
                default: return Rule.OneIsOne;
            }
        }
        // the six category words
        public static readonly string[] AllCategories = { "zero", "one", "two", "few", "many", "other" };
        // the language codes known to the rules
        public static readonly string[] Codes = { "en", "de", "nl", "sv", "fi", "no", "nb", "nn", "da", "hu", "tr",
            "fr", "pt", "pt-PT", "es", "it", "ca", "ru", "uk", "pl", "cs", "sk", "ja", "zh", "ko" };
    }
}
