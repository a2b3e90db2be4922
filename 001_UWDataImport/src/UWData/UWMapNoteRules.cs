using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The map's free marks: where one may be written, what a keystroke does to the mark in
    /// hand, and which mark a cursor is on.  Pure rules, so they carry no screen of
    /// their own -- the caller measures the text and supplies the cursor.
    /// </summary>
    public static class UWMapNoteRules
    {
        public const int MaxNotesPerLevel = 100;

        /// <summary>The longest mark that is kept.</summary>
        public const int MaxLength = 46;

        /// <summary>The range of characters that may be typed into a mark.</summary>
        public const char FirstTypeable = ' ';

        public const char LastTypeable = 'z';

        public const int RightEdge = 315;
        public const int BoxHeight = 5;
        private const int MiddleBelowTop = 2;

        /// <summary>
        /// Whether another mark may be added to a level.  The map keeps at most a hundred of them.
        /// </summary>
        public static bool CanAddNote(int piCount)
        {
            // Counts 0 to 99 may add a mark; at 100 none may.
            return piCount < MaxNotesPerLevel;
        }

        /// <summary>
        /// The result of typing a character at the end of the mark in hand: letters are
        /// upper-cased, a sharp s becomes SS, and nothing is added that would pass the right
        /// edge or the longest length.
        /// </summary>
        public static bool TryAppend(string psText, char pcTyped, int piX, Func<string, int> pfWidth, out string psNew)
        {
            psNew = psText ?? string.Empty;

            // A character is refused only when it fails both tests: it is not a language letter
            // that is a sharp s or storable once upper-cased, and it lies outside ' ' to 'z'.
            // Lower-case a to z pass and are upper-cased below.
            if (!(UWTextLine.IsLanguageLetter(pcTyped) && (pcTyped == '\u00df' || UWTextLine.IsStorable(char.ToUpperInvariant(pcTyped)))) &&
                (pcTyped < FirstTypeable || pcTyped > LastTypeable))
            {
                return false;
            }

            // Without a measure, nothing is appended.
            if (pfWidth == null)
            {
                return false;
            }

            // A sharp s adds two characters, which counts against MaxLength.
            string lsMark = pcTyped == '\u00df' ? "SS" : char.ToUpperInvariant(pcTyped).ToString();
            string lsNew = psNew + lsMark;

            // The whole new text is measured from piX. At piX 300, a width of 16 reaches 316, past
            // RightEdge, so it is refused.
            if (piX + pfWidth(lsNew) > RightEdge)
            {
                return false;
            }

            // Length is checked after expansion: 45 characters plus a sharp s make 47 and are
            // refused.
            if (lsNew.Length > MaxLength)
            {
                return false;
            }

            psNew = lsNew;
            return true;
        }

        /// <summary>
        /// The index of the mark under a cursor: within its width and the five lines above its
        /// baseline.  When several are, the nearest wins; -1 when none is.
        /// </summary>
        public static int FindNoteToErase(IList<UWLevel.MapNote> pONotes, int piX, int piY, Func<string, int> pfWidth)
        {
            if (pONotes == null || pfWidth == null)
            {
                return -1;
            }

            int liHit = -1;
            int lWidthOfHit = 0;
            for (int lIndex = 0; lIndex < pONotes.Count; lIndex++)
            {
                UWLevel.MapNote lONote = pONotes[lIndex];
                // Empty marks can't be hit.
                if (string.IsNullOrEmpty(lONote.Text))
                {
                    continue;
                }

                int liWidth = pfWidth(lONote.Text);
                // The box is inclusive: X to X + width across, and Y - 5 to Y down from the top.
                if (piX < lONote.X || piX > lONote.X + liWidth || piY < lONote.Y - BoxHeight || piY > lONote.Y)
                {
                    continue;
                }

                // The first hit is taken. A later one replaces it only when fIsNearer says so, so
                // ties keep the earlier mark.
                if (liHit < 0 || fIsNearer(lONote, liWidth, pONotes[liHit], lWidthOfHit, piX, piY))
                {
                    liHit = lIndex;
                    lWidthOfHit = liWidth;
                }
            }

            return liHit;
        }

        private static bool fIsNearer(UWLevel.MapNote pOB, int piBWidth, UWLevel.MapNote pOA, int piAWidth, int piX, int piY)
        {
            int liAMiddle = pOA.Y - MiddleBelowTop;
            int liAOverX = Math.Abs(pOA.X + piAWidth / 2 - piX);
            int liAOverY = Math.Abs(liAMiddle - piY);
            int liBMiddle = pOB.Y - MiddleBelowTop;
            int liBOverX = Math.Abs(pOB.X + piBWidth / 2 - piX);
            // Being strictly closer on either axis is enough: vertically to the middle line (Y -
            // 2), or horizontally to the centre of the width. So the result can depend on list
            // order.
            return Math.Abs(liBMiddle - piY) < liAOverY || liBOverX < liAOverX;
        }
    }
}
