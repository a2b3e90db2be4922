using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Text lines drawn onto a picture with the game's own fonts and its colour codes - a line
    /// of text that won't fit is cut off by the picture, and the caller brings its own
    /// colours. Wrapping a text into lines is [UWTextLayout].
    /// </summary>
    public static class UWTextRaster
    {
        /// <summary>
        /// How a line's colours are read: the colour codes index the caller's table, or each
        /// line takes the table's entry of its own number (the last one for the lines past it).
        /// </summary>
        public enum ColoursEnum { Codes, PerLine }

        public static readonly UWColor32 White = new UWColor32(255, 255, 255, 255);

        public static int LineHeight(UWFont pOFont)
        {
            return pOFont.Height;
        }

        public static int Height(UWFont pOFont, int piLines)
        {
            return LineHeight(pOFont) * piLines;
        }

        public static int TightWidth(UWFont pOFont, string psText)
        {
            // At least 1, because Render returns null for a width of 0 or less; an empty text
            // still gets a one-pixel picture.
            return System.Math.Max(1, pOFont.MeasureText(psText));
        }

        /// <summary>
        /// Draw each line below the one before it, left-aligned or centred. A colour code sets
        /// the running colour from [pyColours] for the characters after it. Lines wider than
        /// the picture are cut off, no wrapping. With [pbCursor] a cursor box is drawn past
        /// the last line's end in the last line's colour.
        /// </summary>
        public static UWPicture Render(UWFont pOFont, IReadOnlyList<string> pOLines, int piWidth, UWColor32[] pyColours, ColoursEnum peColours, bool pbCentred, bool pbCursor = false, List<UWColor32> pOLineColours = null)
        {
            // Nothing to draw gives null, not an empty picture.
            if (pOFont == null || !pOFont.IsLoaded || pOLines == null || pOLines.Count == 0 || piWidth <= 0)
                return null;
            int iLineHeight = LineHeight(pOFont);
            int iHeight = Height(pOFont, pOLines.Count);
            if (iHeight <= 0)
                return null;
            var oPicture = new UWPicture(piWidth, iHeight);
            // In PerLine mode the line's colour is handed in as a one-entry table. A code 0 then
            // resets to the line's colour, and any other code is ignored because its index is past
            // the table.
            var oOneColour = peColours == ColoursEnum.PerLine ? new UWColor32[1] : null;
            // In Codes mode the running colour carries from one line into the next, so a code
            // stays in force until another code changes it.
            UWColor32 oColour = pyColours != null && pyColours.Length > 0 ? pyColours[0] : White;
            var oLineColour = oColour;
            int iLastLeft = 0;
            for (int iLine = 0; iLine < pOLines.Count; iLine++)
            {
                var yColours = pyColours;
                if (oOneColour != null)
                {
                    oColour = pyColours != null && pyColours.Length > 0 ? pyColours[System.Math.Min(iLine, pyColours.Length - 1)] : White;
                    oOneColour[0] = oColour;
                    yColours = oOneColour;
                }
                string sLine = pOLines[iLine] ?? string.Empty;
                // Half the spare width, and never negative: a line wider than the picture starts
                // at 0 and is cut on the right.
                int iLeft = pbCentred ? System.Math.Max(0, (piWidth - pOFont.MeasureText(sLine)) / 2) : 0;
                //~ One entry per line, a blank one too: the colour the line starts with.
                pOLineColours?.Add(oColour);
                // The cursor takes the colour the last line starts with, not the colour left after
                // that line's codes.
                oLineColour = oColour;
                iLastLeft = iLeft;
                DrawLine(oPicture, pOFont, sLine, iLeft, iLine * iLineHeight, yColours, ref oColour);
            }
            if (pbCursor)
            {
                var oCursor = CursorBox(pOFont, pOLines, piWidth - iLastLeft, iHeight);
                oCursor = new UWRectInt(oCursor.X + iLastLeft, oCursor.Y, oCursor.Width, oCursor.Height);
                Fill(oPicture, oCursor, oLineColour);
            }
            return oPicture;
        }

        public static void DrawLine(UWPicture pOTarget, UWFont pOFont, string psLine, int piLeft, int piTop, UWColor32[] pyTable, ref UWColor32 pORunningColour)
        {
            int iX = piLeft;
            for (int i = 0; i < psLine.Length; i++)
            {
                char cChar = psLine[i];
                if (UWFont.IsColourCode(psLine, i))
                {
                    // The digit after the mark picks the table entry. An index past the table
                    // leaves the colour unchanged, and i++ skips the digit so it is not drawn.
                    int iIndex = psLine[i + 1] - '0';
                    if (pyTable != null && iIndex < pyTable.Length)
                        pORunningColour = pyTable[iIndex];
                    i++;
                }
                else if (cChar == ' ')
                    iX += pOFont.SpaceWidth;
                else if (pOFont.TryGetGlyph(cChar, out var oGlyph))
                {
                    // Glyph pixels are stored row by row, glyph width to a row. A zero pixel
                    // leaves the picture as it is.
                    for (int iRow = 0; iRow < pOFont.Height; iRow++)
                    {
                        int iY = piTop + iRow;
                        // Clipping is done per pixel. A character off the picture still moves iX,
                        // so the characters after it keep their places.
                        if (iY < 0 || iY >= pOTarget.Height)
                            continue;
                        for (int iColumn = 0; iColumn < oGlyph.Width; iColumn++)
                        {
                            if (oGlyph.Pixels[iRow * oGlyph.Width + iColumn] != 0)
                            {
                                int iPixelX = iX + iColumn;
                                if (iPixelX >= 0 && iPixelX < pOTarget.Width)
                                    pOTarget.Set(iPixelX, iY, pORunningColour);
                            }
                        }
                    }
                    // CharacterSpacing is 0, so glyphs touch. A character without a glyph draws
                    // nothing and takes no width.
                    iX += oGlyph.Width;
                }
            }
        }

        /// <summary>
        /// The typing cursor's rectangle - just past the last line's end, two pixels wide at
        /// least, clipped to the picture.
        /// </summary>
        public static UWRectInt CursorBox(UWFont pOFont, IReadOnlyList<string> pOLines, int piWidth, int piHeight)
        {
            if (pOLines == null || pOLines.Count == 0)
                return new UWRectInt(0, 0, 0, 0);
            int iLastLine = pOLines.Count - 1;
            int iCursorX = pOFont.MeasureText(pOLines[iLastLine] ?? string.Empty);
            int iCursorY = iLastLine * LineHeight(pOFont);
            // The cursor is a space wide but at least 2 pixels. Past the right edge its width
            // clips to 0, so nothing is filled.
            int iRight = System.Math.Min(piWidth, iCursorX + System.Math.Max(2, pOFont.SpaceWidth));
            int iBottom = System.Math.Min(piHeight, iCursorY + pOFont.Height);
            return new UWRectInt(iCursorX, iCursorY, System.Math.Max(0, iRight - iCursorX), System.Math.Max(0, iBottom - iCursorY));
        }

        public static void Fill(UWPicture pOTarget, UWRectInt pORect, UWColor32 pOColour)
        {
            // The rectangle is clipped to the picture on every side, so a box partly outside fills
            // only its inside part.
            int iRight = System.Math.Min(pOTarget.Width, pORect.X + pORect.Width);
            int iBottom = System.Math.Min(pOTarget.Height, pORect.Y + pORect.Height);
            for (int iY = System.Math.Max(0, pORect.Y); iY < iBottom; iY++)
            {
                for (int iX = System.Math.Max(0, pORect.X); iX < iRight; iX++)
                    pOTarget.Set(iX, iY, pOColour);
            }
        }

    }
}
