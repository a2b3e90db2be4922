using System.Globalization;

namespace UWDataImport.UWData
{
    // Presents the player's attributes, vitality, mana, experience and skills.
    //
    // Two appearances:
    //
    // - Original: the name, class and level in capitals, the name cut to fifteen
    //   characters and the level as an ordinal. The skills form one list that is
    //   scrolled a few rows at a time. In UW2 a row with the points to spend heads
    //   that list.
    // - Readable: the words in title case, every skill on one page, and the points
    //   to spend as a line of their own.
    //
    // The panel itself builds and places the text; this class only decides what
    // it says and which skills are showing.
    public sealed class UWCharacterSheet
    {
        /// <summary>
        /// Skill numbers run 0 to 19, and every range check on a skill entry uses this bound.
        /// </summary>
        public const int SkillEntries = 20;

        // The list entry for the points-to-spend row.
        public const int PointsEntry = -1;

        // The word UW2's original layout shows for the points row.
        public const int SecondGamePointsWord = 100;

        // Rows of the right-hand column: strength, dexterity, intelligence,
        // vitality, mana, experience.
        public const int ValueCount = 6;

        public static readonly string[] ValueLabels = { "Strength", "Dexterity", "Intelligence", "Vitality", "Mana", "Experience" };
        /// <summary>
        /// This array follows the row order of ValueLabels and Value, so the id at n labels row n.
        /// </summary>
        public static readonly string[] ValueLabelIds = { "hud.sheet.strength", "hud.sheet.dexterity", "hud.sheet.intelligence", "hud.sheet.vitality", "hud.sheet.mana", "hud.sheet.experience" };

        // The original layout cuts the name to its first fifteen characters.
        public const int OriginalNameLength = 15;

        /// <summary>
        /// piRow must lie in 0 to ValueCount - 1. Any other row indexes past the array and throws.
        /// </summary>
        public static string ValueLabel(int piRow)
        {
            return UWText.T(ValueLabelIds[piRow]);
        }

        public enum SpellingEnum
        {
            Original,
            Readable,
        }

        private UWStrings mOStrings;
        private UWPlayerData mOPlayer;
        private UWPlayerVitals mOVitals;
        private bool mbSecondGamePage;

        public SpellingEnum Spelling { get; }
        public int SkillRows { get; }
        public int SkillOffset { get; private set; }

        /// <summary>
        /// A row count of zero, a negative one, or one of SkillEntries or more shows every skill.
        /// For example, 5 stays 5, while 0 and 25 both become 20.
        /// </summary>
        public UWCharacterSheet(SpellingEnum peSpelling, int piSkillRows = 0)
        {
            Spelling = peSpelling;
            SkillRows = piSkillRows > 0 && piSkillRows < SkillEntries ? piSkillRows : SkillEntries;
        }

        /// <summary>
        /// Call this before reading anything that needs the player. Until then the name falls back
        /// to the default and the values read empty. It returns this so calls can chain.
        /// </summary>
        public UWCharacterSheet Bind(UWStrings pOStrings, UWPlayerData pOPlayer,
            UWPlayerVitals pOVitals, UWGame peGame)
        {
            mOStrings = pOStrings;
            mOPlayer = pOPlayer;
            mOVitals = pOVitals;
            // The points row exists only in UW2's original layout. The readable layout prints the
            // points through SkillPointsText instead.
            mbSecondGamePage = peGame == UWGame.Uw2 && fIsOriginal;
            // Outside that layout the list is one entry shorter, so an offset kept from an earlier
            // binding may now lie past the end. With 5 rows, UW2's original layout allows offsets
            // up to 16, and other layouts up to 15.
            if (SkillOffset > MaxSkillOffset)
            {
                SkillOffset = MaxSkillOffset;
            }

            return this;
        }

        private bool fIsOriginal => Spelling == SpellingEnum.Original;

        public string Name
        {
            get
            {
                if (mOPlayer == null || string.IsNullOrEmpty(mOPlayer.Name))
                {
                    return fIsOriginal ? "AVATAR" : "Avatar";
                }

                if (!fIsOriginal)
                {
                    return mOPlayer.Name;
                }

                // The name is cut before it is capitalised, so an 18-character name keeps its
                // first 15 characters.
                return UWText.AllCaps(mOPlayer.Name.Length > OriginalNameLength
                    ? mOPlayer.Name.Substring(0, OriginalNameLength)
                    : mOPlayer.Name);
            }
        }

        public string ClassName
        {
            get
            {
                string lsClass = UWCharacterText.ClassName(mOStrings, mOPlayer);
                if (!fIsOriginal)
                {
                    return UWCharacterText.TitleCase(lsClass);
                }

                return UWText.AllCaps(lsClass);
            }
        }

        public string LevelText
        {
            get
            {
                if (mOVitals == null)
                {
                    return string.Empty;
                }
                if (!fIsOriginal)
                {
                    return mOVitals.Level.ToString();
                }

                // Level 3 reads "3RD" here and "3" in the readable layout.
                return UWCharacterText.Ordinal(mOVitals.Level);
            }
        }

        public string ClassWithLevel => UWText.F("hud.sheet.class_level", ClassName, LevelText);
        public string LevelWithClass => UWText.F("hud.sheet.level_class", LevelText, ClassName);

        // Attributes, vitality, mana, experience - in that order.
        public string Value(int piRow)
        {
            if (mOVitals == null)
            {
                return string.Empty;
            }

            // Vitality 12 of 30 reads "12/30" in the original layout and "12 / 30" in the readable
            // one.
            string lsSlash = fIsOriginal ? "/" : " / ";
            switch (piRow)
            {
                case 0: return mOVitals.Strength.ToString();
                case 1: return mOVitals.Dexterity.ToString();
                case 2: return mOVitals.Intelligence.ToString();
                case 3: return mOVitals.CurrentHP + lsSlash + mOVitals.MaxHP;
                case 4: return mOVitals.CurrentMana + lsSlash + mOVitals.MaxMana;
                // Experience is shown in tenths, rounded down: 1234 reads 123.
                case 5: return (mOVitals.Experience / 10).ToString();
                default: return string.Empty;
            }
        }

        public int SkillPoints => mOVitals != null ? mOVitals.SkillPoints : 0;

        // What the sheet says about the points there are to spend.
        public string SkillPointsText
        {
            get
            {
                // Only exactly one point takes the singular wording; zero uses the plural.
                if (SkillPoints == 1)
                {
                    return UWText.T("hud.sheet.point_to_spend");
                }

                return UWText.F("hud.sheet.points_to_spend", SkillPoints);
            }
        }

        // Original reads the names without a fallback, so a missing word leaves
        // the row's name empty. The readable form falls back to "?" and always
        // has something.
        public bool TryGetSkill(int piEntry, out string psName, out string psValue)
        {
            psName = string.Empty;
            psValue = string.Empty;

            // Outside UW2's original layout the points entry is not in the list. There -1 falls
            // through to the range check and reports false.
            if (piEntry == PointsEntry && mbSecondGamePage)
            {
                string lsPoints = UWCharacterText.SkillName(mOStrings, SecondGamePointsWord, null);
                // A null fallback lets a missing word show as an empty row rather than a
                // placeholder. The row still counts as present.
                if (lsPoints == null)
                {
                    return true;
                }

                psName = UWText.AllCaps(lsPoints);
                psValue = mOVitals != null ? SkillPoints.ToString() : string.Empty;
                return true;
            }

            if (piEntry < 0 || piEntry >= SkillEntries)
            {
                return false;
            }

            if (fIsOriginal)
            {
                string lsName = UWCharacterText.SkillName(mOStrings, piEntry, null);
                // A missing word gives an empty name and an empty value, but the entry is still
                // reported.
                if (lsName == null)
                {
                    return true;
                }

                // Only UW2's original layout capitalises skill names; UW1's prints them as stored.
                psName = mbSecondGamePage ? UWText.AllCaps(lsName) : lsName;
            }
            else
            {
                psName = SkillName(piEntry);
            }

            psValue = SkillValue(piEntry);
            return true;
        }

        public string SkillName(int piEntry)
        {
            if (piEntry < 0 || piEntry >= SkillEntries)
            {
                return string.Empty;
            }
            if (!fIsOriginal)
            {
                return UWCharacterText.TitleCase(UWCharacterText.SkillName(mOStrings, piEntry, "?"));
            }

            return UWCharacterText.SkillName(mOStrings, piEntry);
        }

        public string SkillValue(int piEntry)
        {
            if (mOVitals == null || piEntry < 0 || piEntry >= SkillEntries)
            {
                return string.Empty;
            }

            return mOVitals.GetSkillByNumber(piEntry).ToString();
        }

        // --- paging ---------------------------------------------------------
        //
        // The list the player scrolls: the skills and, in UW2's original
        // layout, the points row heading them.

        // The list entry shown at a scroll position.
        public int EntryAtRow(int piRow)
        {
            // In UW2's original layout at offset 0, row 0 is the points entry (-1) and row 1 is
            // skill 0. Rows past the list give entries of 20 or more, which TryGetSkill rejects.
            return SkillOffset + piRow - (mbSecondGamePage ? 1 : 0);
        }

        public int ListLength => SkillEntries + (mbSecondGamePage ? 1 : 0);
        /// <summary>
        /// This is never negative, because SkillRows is at most SkillEntries and the list is at
        /// least that long. With 20 rows it is 1 in UW2's original layout and 0 in any other.
        /// </summary>
        public int MaxSkillOffset => ListLength - SkillRows;

        public bool PageSkills(int piStep)
        {
            // The offset is clamped to 0..MaxSkillOffset. The method returns false when the offset
            // does not move, including a step at either end, so a caller can skip the redraw.
            int liOffset = SkillOffset + piStep;
            if (liOffset < 0)
            {
                liOffset = 0;
            }
            else if (liOffset > MaxSkillOffset)
            {
                liOffset = MaxSkillOffset;
            }

            if (liOffset == SkillOffset)
            {
                return false;
            }

            SkillOffset = liOffset;
            return true;
        }

        // Everything the panel draws, folded into one number a caller can watch
        // for changes.
        public int Signature
        {
            get
            {
                // An unbound sheet always gives 0.
                if (mOVitals == null)
                {
                    return 0;
                }

                // Different signatures mean a change, but equal ones do not prove the sheet is
                // unchanged, since two states can share a value.
                int liHash = 17;
                liHash = liHash * 31 + mOVitals.Strength;
                liHash = liHash * 31 + mOVitals.Dexterity;
                liHash = liHash * 31 + mOVitals.Intelligence;
                liHash = liHash * 31 + mOVitals.CurrentHP;
                liHash = liHash * 31 + mOVitals.MaxHP;
                liHash = liHash * 31 + mOVitals.CurrentMana;
                liHash = liHash * 31 + mOVitals.MaxMana;
                // Experience counts in tenths, as Value shows it, so a gain within the same tenth
                // leaves the signature alone.
                liHash = liHash * 31 + mOVitals.Experience / 10;
                liHash = liHash * 31 + mOVitals.Level;
                liHash = liHash * 31 + mOVitals.SkillPoints;
                for (int liEntry = 0; liEntry < SkillEntries; liEntry++)
                {
                    liHash = liHash * 31 + mOVitals.GetSkillByNumber(liEntry);
                }

                return liHash;
            }
        }
    }

    // The character words the sheet and the creation screens print, read from
    // the strings block that holds them.
    public static class UWCharacterText
    {
        // The strings block holding the character words.
        public const int CharacterWordsBlock = 2;

        /// <summary>
        /// This is kept equal to UWCharacterSheet.SkillEntries; the measuring code walks the skills
        /// with this count.
        /// </summary>
        public const int SkillEntryCount = 20;

        // A class' word: character-words strings from 24 on.
        public static string ClassName(UWStrings pOStrings, int piClass, string psFallback = "")
        {
            // Class 2 reads string 26. A negative class gives the fallback without reading the
            // strings.
            return piClass >= 0
                ? fWord(pOStrings, 24 + piClass, psFallback)
                : psFallback;
        }

        public static string ClassName(UWStrings pOStrings, UWPlayerData pOPlayer, string psFallback = "")
        {
            return pOPlayer != null ? ClassName(pOStrings, pOPlayer.CharacterClass, psFallback) : psFallback;
        }

        // A skill's word: character-words strings from 32 on.
        public static string SkillName(UWStrings pOStrings, int piEntry, string psFallback = "")
        {
            // Skill 5 reads string 37. A negative entry gives the fallback.
            return piEntry >= 0 ? fWord(pOStrings, 32 + piEntry, psFallback) : psFallback;
        }

        // "3" -> "3RD", the way the original prints a level.
        public static string Ordinal(int piNumber)
        {
            int liTens = piNumber % 100;
            int liUnits = piNumber % 10;

            string lsSuffix = "TH";
            // 11 to 13 of each hundred keep TH: 12 gives 12TH and 112 gives 112TH, while 22 gives
            // 22ND and 101 gives 101ST.
            if (liTens < 11 || liTens > 13)
            {
                if (liUnits == 1)
                {
                    lsSuffix = "ST";
                }
                else if (liUnits == 2)
                {
                    lsSuffix = "ND";
                }
                else if (liUnits == 3)
                {
                    lsSuffix = "RD";
                }
            }

            return piNumber + lsSuffix;
        }

        // "Bow" rather than "BOW", for the readable layout.
        public static string TitleCase(string psText)
        {
            // The text is lowered first because ToTitleCase leaves all-capital words as they are.
            // Null gives an empty string.
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase((psText ?? string.Empty).Trim().ToLowerInvariant());
        }

        private static string fWord(UWStrings pOStrings, int piIndex, string psFallback)
        {
            string lsText = UWText.Block(pOStrings, CharacterWordsBlock, piIndex);
            // Null means the word is absent and yields the fallback. A present word comes back
            // trimmed, so padding in the strings never reaches the layout.
            return lsText != null ? lsText.Trim() : psFallback;
        }
    }
}
