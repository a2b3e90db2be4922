/*
 * Holds the automap note-editing state for one shown level: which level is shown, which note is
 * being written, and whether erasing is armed. Notes are fetched from the supplied function on
 * every call and edited in that list in place, so the model keeps no copy of its own. Clicks
 * arrive with rows counted top-down, and notes store rows bottom-up as 199 minus the row. A note
 * is added empty by Begin, changed by Type and Backspace, and finished by End or Close, which drop
 * it if it still has no text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The state behind the notes on the automap: which level is shown, and whether a note is being written or erased.
    /// </summary>
    /// <remarks>
    /// Note positions are stored bottom-up; the layout converts them to top-down screen rows.
    /// </remarks>
    public sealed class UWMapNotesModel
    {

        #region Types

        /// <summary>What a click on the map did.</summary>
        public enum ClickEnum
        {
            None = 0,
            NoteEnded = 1,
            EraseArmed = 2,
            Erased = 3,
            Paged = 4,
            Close = 5,
            NoteStarted = 6,

            // The names the map page reads the same answers by.
            TookNote = NoteEnded,
            NearNote = Erased,
            Closed = Close,
            StartedNote = NoteStarted,
        }

        /// <summary>A note as it is to be drawn.</summary>
        public struct ShownNote
        {
            public int Index;
            public string Text;
            public int Left;
            public int Top;
            public int Width;
        }

        #endregion

        #region Constructors

        /// <param name="pFNotes">Supplies the notes of a level.</param>
        /// <param name="pFWidth">Measures the width of a string in pixels.</param>
        public UWMapNotesModel(
            Func<int, List<UWLevel.MapNote>> pFNotes,
            Func<string, int> pFWidth)
        {
            mFNotes = pFNotes;
            mFWidth = pFWidth;
        }

        #endregion

        #region Private Fields

        private readonly Func<int, List<UWLevel.MapNote>> mFNotes;
        private readonly Func<string, int> mFWidth;
        /// <summary>
        /// Refilled by every Layout() call and handed back as the same instance.
        /// </summary>
        private readonly List<ShownNote> mOLayout = new List<ShownNote>();

        #endregion

        #region Public Properties

        /// <summary>The index of the note being written, or -1.</summary>
        public int WritingNote { get; private set; } = -1;

        public int ShownLevel { get; private set; }

        public bool IsErasing { get; private set; }

        public bool IsWriting { get; private set; }

        #endregion

        #region Public Methods

        public void Show(int piLevel)
        {
            ShownLevel = piLevel;
        }

        /// <summary>Keeps any note being written and disarms erasing.</summary>
        public bool Close()
        {
            bool lbEnded = End(true);
            IsErasing = false;
            return lbEnded;
        }

        public ClickEnum Click(float pfX, float pfYTop)
        {
            // Checked first, so any click while writing only finishes the note, even one on a page
            // or close button.
            if (IsWriting)
            {
                End(true);
                return ClickEnum.NoteEnded;
            }

            if (IsErasing)
            {
                // Converts to a bottom-up row: a click at row 50.4 gives 199 - 50.4 = 148.6, which
                // rounds to 149.
                EraseAt(fRound(pfX), fRound(199f - pfYTop));
                IsErasing = false;
                return ClickEnum.Erased;
            }

            if (fIsIn(UWClassicLayout.Map.Erase, pfX, pfYTop))
            {
                IsErasing = true;
                return ClickEnum.EraseArmed;
            }

            // PageUp counts as -1 and PageDown as +1; a click on neither gives 0.
            int liStep = fIsIn(UWClassicLayout.Map.PageUp, pfX, pfYTop) ? -1 : fIsIn(UWClassicLayout.Map.PageDown, pfX, pfYTop) ? 1 : 0;

            if (liStep != 0) return PageBy(liStep) ? ClickEnum.Paged : ClickEnum.None;

            if (fIsIn(UWClassicLayout.Map.Close, pfX, pfYTop)) return ClickEnum.Close;

            // The stored row sits 4 above the clicked one: a click at (10.6, 100) begins a note at
            // (11, 103).
            return Begin(fRound(pfX), fRound(199f - pfYTop) + 4) ? ClickEnum.NoteStarted : ClickEnum.None;
        }

        public bool PageBy(int piStep)
        {
            // Keeps the level within 0 to 98; stepping +1 from 98 gives 98, so nothing changes and
            // false is returned.
            int liLevel = Math.Max(0, Math.Min(ShownLevel + piStep, 98));

            if (liLevel == ShownLevel) return false;

            ShownLevel = liLevel;
            return true;
        }

        public bool Begin(int piX, int piY)
        {
            List<UWLevel.MapNote> lONotes = fNotes();

            // Fails when there is no note list or UWMapNoteRules refuses another note for the
            // current count.
            if (lONotes == null || !UWMapNoteRules.CanAddNote(lONotes.Count)) return false;

            lONotes.Add(new UWLevel.MapNote { Text = string.Empty, X = piX, Y = piY });
            // The note is appended, so its index is the last one; later calls rely on nothing
            // reordering the list while writing.
            WritingNote = lONotes.Count - 1;
            IsWriting = true;
            return true;
        }

        /// <summary>Ends writing; the note is dropped when it is not kept or has no text.</summary>
        public bool End(bool pbKeep)
        {
            if (!IsWriting) return false;

            // Cleared before the index is checked, so writing ends even when the note is no longer
            // in the list.
            IsWriting = false;

            List<UWLevel.MapNote> lONotes = fNotes();

            if (lONotes != null && WritingNote >= 0 && WritingNote < lONotes.Count)
            {
                // An unkept note, or one still empty, is removed so no blank note is left behind.
                if (!pbKeep || string.IsNullOrEmpty(lONotes[WritingNote].Text)) lONotes.RemoveAt(WritingNote);
            }

            WritingNote = -1;
            return true;
        }

        public bool Type(char pcTyped)
        {
            List<UWLevel.MapNote> lONotes;

            if (!IsWriting || !fHasWritingNote(out lONotes)) return false;

            string lsText;

            // UWMapNoteRules decides whether the character fits, given the note's X and the width
            // measure.
            if (!UWMapNoteRules.TryAppend(lONotes[WritingNote].Text, pcTyped, lONotes[WritingNote].X, mFWidth, out lsText)) return false;

            fSetText(lONotes, lsText);
            return true;
        }

        public bool Backspace()
        {
            List<UWLevel.MapNote> lONotes;

            if (!IsWriting || !fHasWritingNote(out lONotes)) return false;

            // A null text counts as empty, so there is nothing to delete.
            string lsText = lONotes[WritingNote].Text ?? string.Empty;

            if (lsText.Length == 0) return false;

            fSetText(lONotes, lsText.Substring(0, lsText.Length - 1));
            return true;
        }

        public bool EraseAt(int piX, int piY)
        {
            List<UWLevel.MapNote> lONotes = fNotes();

            // Without the width measure the note under the point cannot be found, so nothing is
            // erased.
            if (lONotes == null || mFWidth == null) return false;

            int liIndex = UWMapNoteRules.FindNoteToErase(lONotes, piX, piY, mFWidth);

            if (liIndex < 0) return false;

            lONotes.RemoveAt(liIndex);
            return true;
        }

        /// <summary>Lays out the shown level's notes into a list that is reused between calls.</summary>
        public List<ShownNote> Layout()
        {
            // Uses the shown level's notes and this instance's reused list.
            Layout(fNotes(), mFWidth, mOLayout);
            return mOLayout;
        }

        /// <summary>Lays out every note with text, converting its row to a top-down one.</summary>
        public static void Layout(
            IList<UWLevel.MapNote> pONotes,
            Func<string, int> pFWidth,
            List<ShownNote> pOInto)
        {
            // Cleared first, so a null list or measure leaves the output empty and drops the
            // previous layout.
            pOInto.Clear();

            if (pONotes == null || pFWidth == null) return;

            for (int i = 0; i < pONotes.Count; i++)
            {
                UWLevel.MapNote lONote = pONotes[i];

                // Notes without text are skipped, but Index keeps the note's position in the
                // source list.
                if (string.IsNullOrEmpty(lONote.Text)) continue;

                // Flips the stored row to a top-down one: Y 103 becomes Top 96.
                pOInto.Add(new ShownNote
                {
                    Index = i,
                    Text = lONote.Text,
                    Left = lONote.X,
                    Top = 199 - lONote.Y,
                    Width = LabelWidth(pFWidth(lONote.Text))
                });
            }
        }

        public static int LabelWidth(int piStringWidth)
        {
            // Keeps every width at least 1, so an empty measure of 0 still gives 1.
            return Math.Max(1, piStringWidth);
        }

        /// <summary>Where the quill is drawn: just after the text of the note being written.</summary>
        public bool TryGetQuill(out int piLeft, out int piTop)
        {
            piLeft = 0;
            piTop = 0;

            List<UWLevel.MapNote> lONotes;

            if (!IsWriting || !fHasWritingNote(out lONotes)) return false;

            UWLevel.MapNote lONote = lONotes[WritingNote];

            // An empty note, or a missing measure, puts the quill at the note's left edge.
            piLeft = string.IsNullOrEmpty(lONote.Text) || mFWidth == null ? lONote.X : lONote.X + LabelWidth(mFWidth(lONote.Text));
            piTop = 199 - lONote.Y;
            return true;
        }

        /// <summary>A string that changes whenever the level or any of its notes does.</summary>
        public static string Key(int piLevel, IList<UWLevel.MapNote> pONotes)
        {
            // The level comes first, so the same notes on two levels give different keys.
            StringBuilder lOKey = new StringBuilder().Append(piLevel);

            if (pONotes != null)
            {
                foreach (UWLevel.MapNote lONote in pONotes)
                {
                    lOKey.Append('|').Append(lONote.X).Append(',').Append(lONote.Y).Append(',').Append(lONote.Text);
                }
            }

            return lOKey.ToString();
        }

        #endregion

        #region Private Methods

        private List<UWLevel.MapNote> fNotes()
        {
            // With no supplier every fetch is null, and the public methods then return false or an
            // empty layout.
            if (mFNotes == null) return null;

            return mFNotes(ShownLevel);
        }

        private bool fHasWritingNote(out List<UWLevel.MapNote> pONotes)
        {
            pONotes = fNotes();
            return pONotes != null && WritingNote >= 0 && WritingNote < pONotes.Count;
        }

        private void fSetText(List<UWLevel.MapNote> pONotes, string psText)
        {
            // Text is capped at 46 characters; longer strings are cut.
            if (psText.Length > 46) psText = psText.Substring(0, 46);

            // The note is read, changed and stored back, so the edit lands in the list even if
            // MapNote is a value type handed back as a copy.
            UWLevel.MapNote lONote = pONotes[WritingNote];
            lONote.Text = psText;
            pONotes[WritingNote] = lONote;
        }

        private static bool fIsIn(UWRectInt pORect, float pfX, float pfYTop)
        {
            // The edges count as inside, since both bounds are compared inclusively.
            return pfX >= pORect.X && pfX <= pORect.X + pORect.Width && pfYTop >= pORect.Y && pfYTop <= pORect.Y + pORect.Height;
        }

        private static int fRound(float pfValue)
        {
            // Math.Round rounds halves to the even number by default: 2.5 gives 2 and 3.5 gives 4.
            return (int)Math.Round((double)pfValue);
        }

        #endregion

    }
}
