/*
 * Builds lists of Entry records that a caller checks through IsOver and IsUnmeasured. Measure
 * looks up the character-generation and italic fonts and runs the creation pass and the stats-page
 * pass, each only when its font is loaded. Both passes feed every string through fAdd, which drops
 * empty text and repeats, measures the width and collects glyphs the font lacks. MeasurePictures
 * works on its own: it asks the picture words for each box, keeps only translated text, and lets
 * the words object judge the fit by lines as well as width.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData
{
    // Measures translated strings against the boxes the original screens give
    // them, and lists those that are too wide for their box and those that use
    // glyphs the font lacks. Building the list needs no window and no click.
    public static class UWClassicFit
    {
        /// <summary>
        /// Question indices handed to UWCharacterGeneration; the skill question's choices are not
        /// read as buttons, since skill buttons come from the skill-choice groups instead.
        /// </summary>
        private const int NameQuestion = 6;
        private const int SkillQuestion = 3;
        /// <summary>
        /// Levels 1 to 16 are printed as ordinals to find the widest level text, and "30" is the
        /// value text the skill column is sized for.
        /// </summary>
        private const int HighestLevel = 16;
        private const string WidestSkillValue = "30";

        /// <summary>
        /// One measured string: where it appears, the key that names it, the text, its measured
        /// width and the width its box allows.
        /// </summary>
        public sealed class Entry
        {
            public string Place;
            public string Key;
            public string Text;
            public int Width;
            public int Box;

            // Set when a picture's text fits its width but needs more lines than
            // its height holds.
            public bool OverRows;
            /// <summary>
            /// A text 70 wide in a 67 box is over; so is one that fits across but wraps past the
            /// box's rows.
            /// </summary>
            public bool IsOver => Width > Box || OverRows;

            /// <summary>
            /// Entries from MeasurePictures never set Missing, so they never report as unmeasured.
            /// </summary>
            public bool IsUnmeasured => Missing.Length > 0;
            public string Missing = string.Empty;
        }

        // Box widths on the creation screen, in the original's pixels.
        public static class Creation
        {
            public const int ButtonWidth = 67;
            public const int QuestionWidth = 140;
            public const int LabelWidth = 120;
            public const int ValueWidth = 30;
            public const int SexClassWidth = 60;
            public const int StatLabelWidth = 40;
            public const int SkillLabelWidth = 100;
            public const int NamePromptWidth = 40;
        }

        public static List<Entry> MeasurePictures(UWPictureWords pOWords)
        {
            List<Entry> loEntries = new List<Entry>();
            // The key joins text id and box size, so one text in same-sized boxes is measured
            // once, while a box of another size measures it again.
            HashSet<string> loMeasured = new HashSet<string>();
            if (pOWords == null)
            {
                return loEntries;
            }

            foreach ((UWTexture.TextureTypes, int) lConfiguration in pOWords.Pictures)
            {
                foreach (var loBox in pOWords.BoxesOf(lConfiguration.Item1, lConfiguration.Item2))
                {
                    string lsText = UWText.T(loBox.TextId);
                    // Text equal to its English form is skipped before the set is touched, so
                    // untranslated ids are never recorded as measured.
                    if (lsText == UWText.English(loBox.TextId) || !loMeasured.Add(loBox.TextId + "|" + loBox.Width + "x" + loBox.Height))
                    {
                        continue;
                    }

                    int liWidth;
                    int liLines;
                    // OverRows is set only when Fits fails but the width fits, so a text that is
                    // too wide is reported through Width and Box instead.
                    bool lbFits = pOWords.Fits(loBox, lsText, out liWidth, out liLines);
                    loEntries.Add(new Entry
                    {
                        Place = "picture " + lConfiguration.Item1 + ".GR " + ((int)lConfiguration.Item2).ToString("X2") + " (" + liLines + " lines in " + loBox.Height + " rows)",
                        Key = loBox.TextId,
                        Text = lsText,
                        Width = liWidth,
                        Box = loBox.Width,
                        OverRows = !lbFits && liWidth <= loBox.Width,
                    });
                }
            }

            return loEntries;
        }

        public static List<Entry> Measure(UWStrings pOStrings, UWMiscDataFiles pOMisc, UWFonts pOFonts)
        {
            List<Entry> loEntries = new List<Entry>();
            // Shared by both passes and keyed on place and key, so the same word is measured once
            // for each place it appears in.
            HashSet<string> loMeasured = new HashSet<string>();

            UWFont loCreation = pOFonts != null ? pOFonts.Get(UWFonts.FontType.CharacterGeneration) : null;
            UWFont loItalic = pOFonts != null ? pOFonts.Get(UWFonts.FontType.Italic) : null;

            if (loCreation != null && loCreation.IsLoaded)
            {
                fCreation(loEntries, loMeasured, pOStrings, pOMisc, loCreation);
            }

            if (loItalic != null && loItalic.IsLoaded)
            {
                fStatsPage(loEntries, loMeasured, pOStrings, loItalic);
            }

            return loEntries;
        }

        private static void fAdd(List<Entry> pOEntries, HashSet<string> pOSeen, string psPlace,
            string psKey, string psText, UWFont pOFont, int piBox)
        {
            // The first call for a place and key wins; a later call with another box width for
            // that pair is ignored.
            if (string.IsNullOrEmpty(psText) || !pOSeen.Add(psPlace + "|" + psKey))
            {
                return;
            }

            pOEntries.Add(new Entry
            {
                Place = psPlace,
                Key = psKey,
                Text = psText,
                Width = pOFont.MeasureText(psText.TrimEnd()),
                Box = piBox,
                Missing = fMissing(psText, pOFont),
            });
        }

        // The glyphs the font lacks. Space and control characters are left out.
        private static string fMissing(string psText, UWFont pOFont)
        {
            // The builder is made only when a glyph is missing, and each lacking character is
            // recorded once in first-seen order: "ÄÖÄ" with both missing gives "ÄÖ".
            StringBuilder loMissing = null;
            foreach (char lChar in psText)
            {
                if (lChar > ' ' && !pOFont.TryGetGlyph(lChar, out _))
                {
                    loMissing = loMissing ?? new StringBuilder();
                    if (loMissing.ToString().IndexOf(lChar) < 0)
                    {
                        loMissing.Append(lChar);
                    }
                }
            }

            return loMissing != null ? loMissing.ToString() : string.Empty;
        }

        /// <summary>
        /// Keys read as block and index, so character word 35 becomes "2:35".
        /// </summary>
        private static string fKey(int piIndex)
        {
            return UWCharacterText.CharacterWordsBlock + ":" + piIndex;
        }

        /// <summary>
        /// Returns the untrimmed word, possibly null; fAdd drops null and empty words.
        /// </summary>
        private static string fWord(UWStrings pOStrings, int piIndex)
        {
            return UWText.Block(pOStrings, UWCharacterText.CharacterWordsBlock, piIndex);
        }

        // Character words: 10-11 sex, 18-21 attributes, 24-31 classes, 32 on skills.
        private static void fCreation(List<Entry> pOEntries, HashSet<string> pOSeen, UWStrings pOStrings,
            UWMiscDataFiles pOMisc, UWFont pOFont)
        {
            // Question and answer words are measured only when the generation data loaded.
            UWCharacterGeneration loGeneration = new UWCharacterGeneration(pOStrings, pOMisc);
            if (loGeneration.IsLoaded)
            {
                foreach (int lQuestion in msButtonQuestions)
                {
                    int liString = loGeneration.QuestionStringIndex(lQuestion);
                    fAdd(pOEntries, pOSeen, "creation question", fKey(liString), fWord(pOStrings, liString), pOFont, Creation.QuestionWidth);

                    if (lQuestion != SkillQuestion)
                    {
                        foreach (int liChoice in loGeneration.ChoiceStringIndices(lQuestion))
                        {
                            fAdd(pOEntries, pOSeen, "creation button", fKey(liChoice), fWord(pOStrings, liChoice), pOFont, Creation.ButtonWidth);
                        }
                    }
                }

                // The name prompt's word is measured against the narrow NamePromptWidth box.
                int liName = loGeneration.QuestionStringIndex(NameQuestion);
                fAdd(pOEntries, pOSeen, "creation name prompt", fKey(liName), fWord(pOStrings, liName), pOFont, Creation.NamePromptWidth);
            }

            if (pOMisc != null && pOMisc.SkillChoices != null && pOMisc.SkillChoices.IsLoaded)
            {
                // Questions 0 to 7 are scanned; a group holding fewer than two skills is skipped,
                // and each skill byte is offset by 32 to reach its word.
                for (int liQuestion = 0; liQuestion < 8; liQuestion++)
                {
                    foreach (byte[] laGroup in pOMisc.SkillChoices.GetGroups(liQuestion))
                    {
                        if (laGroup.Length < 2)
                        {
                            continue;
                        }

                        foreach (byte lbSkill in laGroup)
                        {
                            fAdd(pOEntries, pOSeen, "creation button", fKey(32 + lbSkill),
                                UWCharacterText.SkillName(pOStrings, lbSkill), pOFont, Creation.ButtonWidth);
                        }
                    }
                }
            }

            // Every skill is measured again at the wider skill-list width; its place differs from
            // "creation button", so deduplication keeps both.
            for (int liSkill = 0; liSkill < UWCharacterText.SkillEntryCount; liSkill++)
            {
                fAdd(pOEntries, pOSeen, "creation skill list", fKey(32 + liSkill),
                    UWCharacterText.SkillName(pOStrings, liSkill), pOFont, Creation.SkillLabelWidth);
            }

            // Character words 10 and 11 share the sex/class line with the class names.
            for (int liSlot = 0; liSlot < 2; liSlot++)
            {
                fAdd(pOEntries, pOSeen, "creation sex/class line", fKey(10 + liSlot),
                    fWord(pOStrings, 10 + liSlot), pOFont, Creation.SexClassWidth);
            }

            for (int liClass = 0; liClass < 8; liClass++)
            {
                fAdd(pOEntries, pOSeen, "creation sex/class line", fKey(24 + liClass),
                    UWCharacterText.ClassName(pOStrings, liClass), pOFont, Creation.SexClassWidth);
            }

            for (int liAttribute = 0; liAttribute < 4; liAttribute++)
            {
                int liWord = 18 + liAttribute;
                string lsLabel = fWord(pOStrings, liWord);
                fAdd(pOEntries, pOSeen, "creation attribute label", fKey(liWord), lsLabel, pOFont, Creation.StatLabelWidth);

                // The first three attributes also get a "+" button: the label is trimmed, a
                // trailing colon dropped and " +" appended, with " +" added to the key to keep it
                // apart from the label. The null check guards Trim.
                if (liAttribute < 3 && lsLabel != null)
                {
                    fAdd(pOEntries, pOSeen, "creation button", fKey(liWord) + " +",
                        lsLabel.Trim().TrimEnd(':') + " +", pOFont, Creation.ButtonWidth);
                }
            }

            fAdd(pOEntries, pOSeen, "creation button", "msg.creation.done", UWText.T("msg.creation.done"), pOFont, Creation.ButtonWidth);
            // Two digits of "99" are appended so the width allows a two-digit count.
            fAdd(pOEntries, pOSeen, "creation question", "msg.creation.points_left", UWText.T("msg.creation.points_left") + "99", pOFont, Creation.QuestionWidth);
        }

        /// <summary>
        /// Indices 4 and 6 are absent; 6 is measured separately as the name prompt.
        /// </summary>
        private static readonly int[] msButtonQuestions = { 0, 1, 2, 3, 5, 7 };

        // The italic statistics page: class and skill names, each sharing its
        // line with the widest level or value up to the value column.
        private static void fStatsPage(List<Entry> pOEntries, HashSet<string> pOSeen, UWStrings pOStrings, UWFont pOItalic)
        {
            // The value column starts at column 76, and the names must leave the widest value, a
            // space and the gap before it.
            const int mcValueTabX = 76;
            const int mcPunctuationGap = 6;

            int liLevelWidth = 0;
            for (int liLevel = 1; liLevel <= HighestLevel; liLevel++)
            {
                liLevelWidth = Math.Max(liLevelWidth, UWTextRaster.TightWidth(pOItalic, UWCharacterText.Ordinal(liLevel)));
            }

            // With the widest ordinal 20 wide and a space 3 wide, the class box is 76 - 20 - 3 - 6
            // = 47.
            int liClassBox = mcValueTabX - liLevelWidth - pOItalic.SpaceWidth - mcPunctuationGap;
            int liSkillValueBox = mcValueTabX - UWTextRaster.TightWidth(pOItalic, WidestSkillValue)
                - pOItalic.SpaceWidth - mcPunctuationGap;

            for (int liClass = 0; liClass < 8; liClass++)
            {
                // Names are measured in capitals, matching the capitals the stats page prints.
                fAdd(pOEntries, pOSeen, "stats page class", fKey(24 + liClass),
                    UWText.AllCaps(UWCharacterText.ClassName(pOStrings, liClass)), pOItalic, liClassBox);
            }

            for (int liSkill = 0; liSkill < UWCharacterText.SkillEntryCount; liSkill++)
            {
                fAdd(pOEntries, pOSeen, "stats page skill", fKey(32 + liSkill),
                    UWText.AllCaps(UWCharacterText.SkillName(pOStrings, liSkill)), pOItalic, liSkillValueBox);
            }
        }
    }
}
