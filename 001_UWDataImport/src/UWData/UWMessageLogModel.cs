using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What a message log displays: its wrapped lines, their colour codes, the More marker,
    /// the blinking cursor and how far the text scrolled on the last update.
    /// </summary>
    public sealed class UWMessageLogModel
    {
        /// <summary>Seconds the cursor stays on, then off, its on half first.</summary>
        public const float CursorBlinkSeconds = 0.4f;

        /// <summary>Seconds a line takes to fade out once it is old enough.</summary>
        public const float FadeOutSeconds = 1f;

        /// <summary>The text of the More marker.</summary>
        public static string MoreMarkerText
        {
            get { return UWText.T("msg.scroll.more"); }
        }

        /// <summary>
        /// A line's alpha, held or fading. A line up to <paramref name="piFadeAfter"/> seconds old
        /// is at one, then it fades out over <see cref="FadeOutSeconds"/>. Off never fades.
        /// </summary>
        public static float LineAlpha(float pfAge, int piFadeAfter)
        {
            // Alpha drops by one per second past the hold. With a hold of 5, age 5.25 gives 0.75,
            // and age 6 or more gives 0.
            if (piFadeAfter <= 0 || pfAge <= piFadeAfter)
            {
                return 1f;
            }
            float lfAlpha = 1f - (pfAge - piFadeAfter) / 1f;
            return lfAlpha <= 0f ? 0f : lfAlpha;
        }

        /// <summary>The fade settings <see cref="StepFade"/> steps between.</summary>
        public static readonly int[] FadeChoices = new int[] { 0, 5, 10, 20, 30, 60 };

        /// <summary>
        /// Steps the fade from its nearest setting one along. The setting is snapped to the nearest
        /// of the choices first; the next is clamped at either end.
        /// </summary>
        public static int StepFade(int piCurrent, int piStep)
        {
            int liNearest = 0;
            for (int liChoice = 1; liChoice < FadeChoices.Length; liChoice++)
            {
                // A strict comparison keeps the earlier choice on a tie. A current value of 15
                // snaps to 10, not 20.
                if (System.Math.Abs(FadeChoices[liChoice] - piCurrent) <
                    System.Math.Abs(FadeChoices[liNearest] - piCurrent))
                {
                    liNearest = liChoice;
                }
            }
            // For example, 7 snaps to 5, and a step of +1 gives 10. Stepping below 0 or past 60
            // stays at the end.
            liNearest = System.Math.Max(0, System.Math.Min(FadeChoices.Length - 1, liNearest + piStep));
            return FadeChoices[liNearest];
        }


        /// <summary>The palette indices of the log's colour codes.</summary>
        public static readonly int[] ColourIndices = UWClassicLayout.MessageLog.ColourIndices;

        /// <summary>How many colour codes the log knows.</summary>
        public static int ColourCodeCount
        {
            get { return ColourIndices.Length; }
        }

        /// <summary>
        /// Whether the cursor's on this frame of it. <paramref name="pfSeconds"/> is the
        /// seconds the log has been displaying.
        /// </summary>
        public static bool IsCursorOn(float pfSeconds)
        {
            // Even periods are on: 0 to 0.4 s is on and 0.4 to 0.8 s is off.
            return ((int)(pfSeconds / CursorBlinkSeconds) & 1) == 0;
        }

        /// <summary>
        /// The most lines a log of this height holds, measured in lines of its own font. It never
        /// says less than one, so a log too small for a line still has a place to print.
        /// </summary>
        public static int CapacityOf(UWFont pOFont, int piHeight)
        {
            // For example, height 40 with an 8-pixel font gives 5, and height 5 gives 1.
            return pOFont == null || pOFont.Height <= 0 ? FallbackCapacity : System.Math.Max(1, piHeight / pOFont.Height);
        }

        /// <summary>
        /// How many lines a page shows above the More marker: all but the marker's row, and never
        /// fewer than one.
        /// </summary>
        public static int LinesAboveMore(int piCapacity)
        {
            return System.Math.Max(1, piCapacity - 1);
        }

        /// <summary>The length of a print's piece, in characters.</summary>
        public const int PrintPieceLength = 49;

        /// <summary>
        /// Where the last piece of a print starts. The pieces are taken apart at the last space among the
        /// first 49 characters; a later new line or backslash starts the final piece after it.
        /// </summary>
        public static int FinalPieceStart(string psText)
        {
            if (string.IsNullOrEmpty(psText))
            {
                return 0;
            }
            int liStart = 0;
            int liRemaining = psText.Length;
            while (liRemaining > UWMessageLogModel.PrintPieceLength)
            {
                // Searches back through the piece's 49 characters for a space. The space itself
                // opens the next piece.
                int liSpace = psText.LastIndexOf(' ', liStart + UWMessageLogModel.PrintPieceLength - 1, UWMessageLogModel.PrintPieceLength);
                // With no space, the cut is hard at 49. Max(1) keeps the walk moving when the
                // space is the piece's first character.
                int liLength = liSpace < 0 ? UWMessageLogModel.PrintPieceLength : System.Math.Max(1, liSpace - liStart);
                liStart += liLength;
                liRemaining -= liLength;
            }
            // The search starts before the last character, so a trailing new line does not open an
            // empty final piece.
            int liNewLine = psText.Length < 2 ? -1 : psText.LastIndexOf('\n', psText.Length - 2);
            if (liNewLine + 1 > liStart)
            {
                liStart = liNewLine + 1;
            }
            int liBackslash = psText.LastIndexOf('\\');
            // The last backslash anywhere counts. When it lies past the start, the piece begins at
            // the backslash itself.
            return liBackslash > liStart ? liBackslash : liStart;
        }

        /// <summary>
        /// Whether <paramref name="psLastLine"/> lies within the print's final piece, so that it is shown
        /// with the page rather than held back behind the marker.
        /// </summary>
        public static bool LastLineJoinsPage(string psText, string psLastLine)
        {
            if (string.IsNullOrEmpty(psText) || psLastLine == null)
            {
                return false;
            }
            string lsTail = psLastLine.Trim();
            // A blank last line is placed at the text's end, so it always joins. Otherwise the
            // last ordinal occurrence in the right-trimmed text is used, so a repeated line
            // matches its latest copy.
            int liStart = lsTail.Length == 0 ? psText.Length : psText.TrimEnd().LastIndexOf(lsTail, System.StringComparison.Ordinal);
            return liStart >= 0 && liStart >= UWMessageLogModel.FinalPieceStart(psText);
        }

        /// <summary>The row the More marker sits on: the log's last row.</summary>
        public static int MoreRow(int piCapacity)
        {
            return System.Math.Max(0, piCapacity - 1);
        }

        /// <summary>The paused page's lines, wrapped to the width; blank lines stay.</summary>
        public static List<string> WrapForPaging(UWFont pOFont, string psText, int piWidth)
        {
            List<string> lOPaged = new List<string>();
            if (pOFont == null || string.IsNullOrEmpty(psText))
            {
                return lOPaged;
            }
            foreach (string lsSentence in psText.Split('\n'))
            {
                if (string.IsNullOrEmpty(lsSentence.Trim()))
                {
                    lOPaged.Add(string.Empty);
                    continue;
                }
                lOPaged.AddRange(UWTextLayout.WrapText(pOFont, lsSentence, piWidth));
            }
            return lOPaged;
        }

        /// <summary>
        /// The page one step takes: a page of <paramref name="pOPending"/> lines moves to <paramref name="pOPrinted"/>,
        /// and <paramref name="pOShown"/> is filled with the lines now in view. A last pending line that belongs to the
        /// print's final piece goes with the page. Returns whether more was printed than the log holds.
        /// </summary>
        public static bool ShowNextPage(List<string> pOPrinted, List<string> pOPending, int piCapacity, List<string> pOShown, string psText = null)
        {
            int liRead = LinesAboveMore(piCapacity);
            for (int liTaken = 0; liTaken < liRead && pOPending.Count > 0; liTaken++)
            {
                pOPrinted.Add(pOPending[0]);
                pOPending.RemoveAt(0);
            }
            // Only a single leftover line can join. With no text it never does, and the marker
            // then stays for that one line.
            if (pOPending.Count == 1 && LastLineJoinsPage(psText, pOPending[0]))
            {
                pOPrinted.Add(pOPending[0]);
                pOPending.RemoveAt(0);
            }
            bool lbMore = pOPrinted.Count > piCapacity;
            // While lines are pending, the marker's row is kept free. Once drained, the whole
            // capacity is shown. With capacity 5 and 6 pending, 4 move and the last 4 printed
            // lines show.
            int liLast = pOPending.Count > 0 ? liRead : piCapacity;
            pOShown.Clear();
            for (int liLine = System.Math.Max(0, pOPrinted.Count - liLast); liLine < pOPrinted.Count; liLine++)
            {
                pOShown.Add(pOPrinted[liLine]);
            }
            return lbMore;
        }

        /// <summary>The last colour code in <paramref name="psLine"/> (they carry through the lines around), or <paramref name="piCode"/> left alone.</summary>
        public static int ColourCodeAfter(string psLine, int piCode)
        {
            for (int liChar = 0; psLine != null && liChar < psLine.Length; liChar++)
            {
                if (UWFont.IsColourCode(psLine, liChar))
                {
                    int liCode = psLine[liChar + 1] - '0';
                    // A code beyond the table is ignored, but its two characters are still
                    // skipped.
                    if (liCode < UWMessageLogModel.ColourCodeCount)
                    {
                        piCode = liCode;
                    }
                    liChar++;
                }
            }
            return piCode;
        }

        public static int[] LineColourCodesOf(IReadOnlyList<string> pOLines)
        {
            int[] liyLineColourCodes = new int[pOLines == null ? 0 : pOLines.Count];
            int liCode = 0;
            for (int liLine = 0; liLine < liyLineColourCodes.Length; liLine++)
            {
                liyLineColourCodes[liLine] = liCode;
                liCode = UWMessageLogModel.ColourCodeAfter(pOLines[liLine], liCode);
            }
            return liyLineColourCodes;
        }

        /// <summary>The palette indices of the log's colour codes in the given game.</summary>
        public static int[] ColourIndicesOf(UWGame peGame)
        {
            return peGame == UWGame.Uw2 ? UWClassicLayoutUw2.MessageLog.ColourIndices : UWMessageLogModel.ColourIndices;
        }

        /// <summary>
        /// The log's colours, taken from palette 0; white where that palette is missing, and the layout's
        /// fallback colour when there are no palettes at all.
        /// </summary>
        public static UWColor32[] ColourTable(UWPalettes pOPalettes, UWGame peGame, out bool pbFromPalette)
        {
            int[] liyColourIndices = UWMessageLogModel.ColourIndicesOf(peGame);
            UWColor32[] loColours = new UWColor32[liyColourIndices.Length];
            UWPalette lOPalette = pOPalettes == null ? null : pOPalettes.GetPalette(0);
            // Stays true when palette 0 is missing and the colours are white. It is false only
            // without any palettes.
            pbFromPalette = pOPalettes != null;
            for (int liCode = 0; liCode < loColours.Length; liCode++)
            {
                if (!pbFromPalette)
                {
                    loColours[liCode] = UWClassicLayout.MessageLog.FallbackColour;
                    continue;
                }
                if (lOPalette == null)
                {
                    loColours[liCode] = new UWColor32(255, 255, 255, 255);
                    continue;
                }
                UWColor32 loColour = lOPalette.GetUWColor(liyColourIndices[liCode]);
                // Alpha is forced opaque, whatever the palette entry holds.
                loColours[liCode] = new UWColor32(loColour.R, loColour.G, loColour.B, 255);
            }
            return loColours;
        }

        /// <summary>The capacity of a log that has no font to measure by.</summary>
        public const int FallbackCapacity = 5;

        /// <summary>The lines in view, oldest first.</summary>
        public IReadOnlyList<string> ShownLines
        {
            get { return mOShown; }
        }

        /// <summary>Parallel to ShownLines: the colour code each line starts in.</summary>
        public IReadOnlyList<int> LineColourCodes
        {
            get { return miyLineColourCodes; }
        }

        public int Width
        {
            get;
            private set;
        }

        public int Capacity
        {
            get;
            private set;
        }

        public bool MoreShown
        {
            get;
            private set;
        }

        public int MoreRowShown
        {
            get { return UWMessageLogModel.MoreRow(Capacity); }
        }

        public bool CursorOn
        {
            get;
            private set;
        }

        public int EdgeFrame
        {
            get;
            private set;
        }

        /// <summary>How many lines the last update scrolled the log by.</summary>
        public int Scrolled
        {
            get;
            private set;
        }

        /// <summary>Updates the display, stepping the edge frame by the lines scrolled. Returns false when nothing changed.</summary>
        public bool Update(UWFont pOFont, IReadOnlyList<string> pOMessages, int piWidth, int piCapacity, bool pbWaitingForPage, bool pbCursorOn, long plSaid = -1, long plCleared = -1)
        {
            string lsAll = pOMessages == null ? string.Empty : string.Join("\n", pOMessages);
            // Control-character separators keep different inputs apart, so width 12 and capacity 3
            // can't collide with width 1 and capacity 23. The font is not in the key, so call
            // Invalidate after changing it.
            string lsRefreshKey = lsAll + (pbCursorOn ? "\x1" : string.Empty) + (pbWaitingForPage ? "\x2" : string.Empty) + "\x3" + piWidth + "\x4" + piCapacity + "\x5" + plSaid + "\x6" + plCleared;
            if (lsRefreshKey == msKey)
            {
                return false;
            }
            msKey = lsRefreshKey;
            List<string> lOShown = new List<string>();
            foreach (string lsSentence in lsAll.Split('\n'))
            {
                // A null or empty message list still shows one blank line. Empty sentences stay as
                // blank rows.
                if (string.IsNullOrEmpty(lsSentence)) { lOShown.Add(string.Empty); continue; }
                lOShown.AddRange(UWTextLayout.WrapText(pOFont, lsSentence, piWidth));
            }
            // While waiting for a page, one row is left for the marker. Only the newest lines that
            // fit are kept.
            int liRoom = pbWaitingForPage ? UWMessageLogModel.LinesAboveMore(piCapacity) : System.Math.Max(1, piCapacity);
            if (lOShown.Count > liRoom)
            {
                lOShown.RemoveRange(0, lOShown.Count - liRoom);
            }
            // Must run before mOShown is replaced, since both ways compare against the previous
            // lines.
            Scrolled = plSaid >= 0 ? fScrolledBySaid(pOFont, pOMessages, piWidth, liRoom, plSaid, plCleared) : System.Math.Max(0, UWScrollEdgeRules.GetScrollAmount(mOShown, lOShown));
            if (Scrolled > 0)
            {
                // The edge frame moves only when something scrolled.
                EdgeFrame = UWScrollEdgeRules.Advance(EdgeFrame, 5, Scrolled);
            }
            mOShown = lOShown;
            miyLineColourCodes = UWMessageLogModel.LineColourCodesOf(lOShown);
            Width = piWidth;
            Capacity = piCapacity;
            MoreShown = pbWaitingForPage;
            CursorOn = pbCursorOn;
            return true;
        }

        /// <summary>
        /// How far the text has scrolled, counted from the change in the said count: the newly said messages are
        /// wrapped and their lines counted, together with the lines already shown, against the room the log has.
        /// </summary>
        int fScrolledBySaid(UWFont pOFont, IReadOnlyList<string> pOMessages, int piWidth, int piRoom, long plSaid, long plCleared)
        {
            // The first counted update scrolls nothing, because there is no earlier count to
            // compare with.
            long llAdded = mlSaid < 0 ? 0 : plSaid - mlSaid;
            // A clear between this update and the last starts the count from nothing.
            int liFloor = mlCleared >= 0 && plCleared != mlCleared ? 0 : mOShown.Count;
            // Stored before the early return, so the next update always compares against this one.
            mlSaid = plSaid;
            mlCleared = plCleared;
            if (llAdded <= 0 || pOMessages == null || pOMessages.Count == 0)
            {
                return 0;
            }
            // More newly said messages than the list holds counts only the listed ones.
            int liTaken = (int)System.Math.Min(llAdded, pOMessages.Count);
            int liLines = 0;
            for (int liLine = pOMessages.Count - liTaken; liLine < pOMessages.Count; liLine++)
            {
                foreach (string lsPart in (pOMessages[liLine] ?? string.Empty).Split('\n'))
                {
                    liLines += string.IsNullOrEmpty(lsPart) ? 1 : System.Math.Max(1, UWTextLayout.WrapText(pOFont, lsPart, piWidth).Count);
                }
            }
            // With room 4, 3 lines shown and 3 new lines, this gives min(3, 2) = 2. After a clear,
            // with 3 new lines, it gives 0.
            return System.Math.Max(0, System.Math.Min(liLines, liFloor + liLines - piRoom));
        }

        public void Invalidate()
        {
            // Forces the next Update to rebuild even if its inputs are unchanged.
            msKey = null;
        }

        /// <summary>The key of what <see cref="Update"/> drew up last.</summary>
        string msKey;

        /// <summary>
        /// The previous update's lines, which the scroll counts compare against.
        /// </summary>
        List<string> mOShown = new List<string>();
        int[] miyLineColourCodes = new int[0];
        /// <summary>The count of messages that had been said</summary>
        long mlSaid = -1;
        /// <summary>The count of clears</summary>
        long mlCleared = -1;
    }
}
