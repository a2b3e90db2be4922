/*
 * Replaces the wording baked into game pictures with the current language. It either loads a
 * same-sized replacement image through the static Files source or, for first-game pictures listed
 * in a table of text boxes, erases the old lettering and draws the translated text in the
 * picture's own palette colours. Localize is the entry point: it tries a file first, falls back to
 * Write, and caches each result per picture until the language version or the Files source
 * changes. Write and Erase clone the palette indices and hand each box to fWriteBox, which finds
 * the ink and shadow colours, marks their pixels, refills them from nearby background with
 * fPaintOver, then wraps the text with Lines and draws it with fDrawLine. Fits and LineWidth let
 * callers test whether a translation would fit a box before it is drawn.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    public sealed class UWPictureWords
    {
        /// <summary>
        /// Rows from one line's top to the next when centred lines fit in the box at this spacing.
        /// </summary>
        public const int LinePitch = 6;
        /// <summary>
        /// Pitch used when lines do not fit at LinePitch, and the rows counted for the last line
        /// when the centred block's height is worked out.
        /// </summary>
        public const int LineRows = 5;

        /// <summary>
        /// Text ids shared by the button pairs and the options-panel slots in fFirstGameTable.
        /// </summary>
        public const string SaveGame = "picture.options.save_game";
        public const string RestoreGame = "picture.options.restore_game";
        public const string Music = "picture.options.music";
        public const string Sound = "picture.options.sound";
        public const string Detail = "picture.options.detail";
        public const string ReturnToGame = "picture.options.return_to_game";
        public const string QuitGame = "picture.options.quit_game";

        /// <summary>
        /// Setting this, even to the same source or to null, bumps msFilesVersion, so every
        /// instance clears its Localize cache on its next call; the source is static and shared by
        /// all instances.
        /// </summary>
        public static IUWPictureFiles Files
        {
            get { return msFiles; }
            set { msFiles = value; msFilesVersion++; }
        }

        private readonly UWFonts mOFonts;
        private readonly UWFont mOFont;
        /// <summary>
        /// Boxes per (picture type, index), filled only for the first game and empty otherwise.
        /// </summary>
        private readonly Dictionary<(UWTexture.TextureTypes, int), Box[]> mOTable;
        private readonly bool mbFirstGame;
        /// <summary>
        /// Localize results per picture; a null value records that nothing changed, so the original
        /// is returned without trying again.
        /// </summary>
        private readonly Dictionary<(UWTexture.TextureTypes, int), UWTexture> mOMade =
            new Dictionary<(UWTexture.TextureTypes, int), UWTexture>();
        private static IUWPictureFiles msFiles;
        private static int msFilesVersion;
        //
        // The language the painted pictures were made in - Localize remakes them
        // against the live one rather than serving the first it is asked for.
        //
        private int miVersion = -1;
        /// <summary>
        /// Value of msFilesVersion that the entries in mOMade were built against.
        /// </summary>
        private int miFilesVersion = -1;

        /// <summary>
        /// Without fonts, no picture counts as painted in Localize and FontOf returns null, so only
        /// file replacements apply; mOFont is the small font used by the two-argument Lines and
        /// LineWidth.
        /// </summary>
        public UWPictureWords(UWFonts pOFonts, UWGame peGame)
        {
            mOFonts = pOFonts;
            mbFirstGame = peGame == UWGame.Uw1;
            mOFont = pOFonts == null ? null : pOFonts.Get(UWFonts.FontType.Small);
            mOTable = peGame == UWGame.Uw1 ? fFirstGameTable() : new Dictionary<(UWTexture.TextureTypes, int), Box[]>();
        }

        /// <summary>
        /// Returns null for a picture that has no table entry.
        /// </summary>
        public Box[] BoxesOf(UWTexture.TextureTypes peType, int piIndex)
        {
            Box[] laBoxes;
            return mOTable.TryGetValue((peType, piIndex), out laBoxes) ? laBoxes : null;
        }

        /// <summary>
        /// Any file source makes every type count, since a replacement may exist for any picture;
        /// otherwise only types with at least one table entry do.
        /// </summary>
        public bool HasType(UWTexture.TextureTypes peType)
        {
            if (msFiles != null) { return true; }
            foreach ((UWTexture.TextureTypes, int) key in mOTable.Keys)
            {
                if (key.Item1 == peType) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Table keys first; then, for the first game only, the eight OPBTN pictures and WIN1 0,
        /// which have no boxes and so can change only through replacement files.
        /// </summary>
        public IEnumerable<(UWTexture.TextureTypes, int)> TranslatablePictures
        {
            get
            {
                foreach ((UWTexture.TextureTypes, int) laKey in mOTable.Keys) { yield return laKey; }
                if (!mbFirstGame) { yield break; }
                for (int liAt = 0; liAt < 8; liAt++) { yield return (UWTexture.TextureTypes.OPBTN, liAt); }
                yield return (UWTexture.TextureTypes.WIN1, 0);
            }
        }

        /// <summary>
        /// Only pictures that have boxes, unlike TranslatablePictures.
        /// </summary>
        public IEnumerable<(UWTexture.TextureTypes, int)> Pictures
        {
            get { return mOTable.Keys; }
        }

        /// <summary>
        /// Returns the picture unchanged when it is null, when it has neither boxes with fonts
        /// loaded nor a replacement file, or when neither path produced a new picture.
        /// </summary>
        public UWTexture Localize(UWTexture pOPicture, UWTexture.TextureTypes peType, int piIndex)
        {
            if (pOPicture == null) { return pOPicture; }
            IUWPictureFiles lOFiles = msFiles;
            bool lbPainted = mOFonts != null && mOTable.ContainsKey((peType, piIndex));
            if (!lbPainted && (lOFiles == null || !lOFiles.Has(UWPicturePack.FileName(peType, piIndex)))) { return pOPicture; }
            // A language switch or a new Files source empties the cache, so every picture is
            // remade against the live state.
            if (miVersion != UWText.LanguageVersion || miFilesVersion != msFilesVersion)
            {
                mOMade.Clear();
                miVersion = UWText.LanguageVersion;
                miFilesVersion = msFilesVersion;
            }
            UWTexture lODone;
            // A cached null means an earlier attempt changed nothing.
            if (mOMade.TryGetValue((peType, piIndex), out lODone)) { return lODone ?? pOPicture; }
            // A usable replacement file wins over painting; painting runs only when the file is
            // missing, unreadable or the wrong size.
            lODone = fFromFile(lOFiles, pOPicture, peType, piIndex);
            if (lODone == null && lbPainted)
            {
                Box[] laBoxes;
                if (mOTable.TryGetValue((peType, piIndex), out laBoxes))
                {
                    // T supplies the current text and English the reference text; Write skips any
                    // box whose two texts match.
                    lODone = Write(pOPicture, laBoxes,
                        psId => UWText.T(psId), psId => UWText.English(psId));
                }
            }
            // Null is cached too, so an attempt that changed nothing is not repeated until the
            // cache is cleared.
            mOMade[(peType, piIndex)] = lODone;
            return lODone ?? pOPicture;
        }

        /// <summary>
        /// Returns null, after recording a problem, when the file cannot be read, or when its size
        /// or pixel count differs from the original (e.g. a 32 x 14 file for a 31 x 14 picture).
        /// Otherwise the file's colours are mapped back onto the picture's palette indices.
        /// </summary>
        private static UWTexture fFromFile(IUWPictureFiles pOFiles, UWTexture pOPicture, UWTexture.TextureTypes peType, int piIndex)
        {
            string lsFile = UWPicturePack.FileName(peType, piIndex);
            if (pOFiles == null || !pOFiles.Has(lsFile)) { return null; }
            int liWidth;
            int liHeight;
            UWColor32[] laColours;
            if (!pOFiles.TryRead(lsFile, out liWidth, out liHeight, out laColours) || laColours == null)
            {
                fProblem(lsFile + ": cannot be read - left as the original");
                return null;
            }
            if (liWidth != pOPicture.Width || liHeight != pOPicture.Height || laColours.Length != liWidth * liHeight)
            {
                fProblem(lsFile + ": " + liWidth + " x " + liHeight + ", the original is "
                    + pOPicture.Width + " x " + pOPicture.Height + " - left as the original");
                return null;
            }
            return pOPicture.WithPixels(UWPicturePack.ToIndices(pOPicture, laColours));
        }

        /// <summary>
        /// Adds each distinct message once; the lock guards the list, which is static and shared.
        /// </summary>
        private static void fProblem(string psProblem)
        {
            lock (FileProblems)
            {
                if (!FileProblems.Contains(psProblem)) { FileProblems.Add(psProblem); }
            }
        }

        /// <summary>
        /// Messages from fFromFile, gathered across all instances.
        /// </summary>
        public static readonly List<string> FileProblems = new List<string>();

        /// <summary>
        /// Returns null when no box needed changing, which Localize treats as keeping the original.
        /// The colours and the pixel copy are made on the first box that gets drawn, and every
        /// later box draws into that same copy. Ink is still detected against the original
        /// picture's colours.
        /// </summary>
        public UWTexture Write(UWTexture pOPicture, Box[] paBoxes, Func<string, string> pText, Func<string, string> pEnglish)
        {
            byte[] lyPixels = null;
            UWColor32[] laColours = null;
            foreach (Box laBox in paBoxes)
            {
                // A null text counts as empty, so a missing translation and a missing English text
                // also match and the box is skipped.
                string lsText = pText(laBox.TextId) ?? string.Empty;
                if (lsText == (pEnglish(laBox.TextId) ?? string.Empty)) { continue; }
                UWFont lOFont = FontOf(laBox);
                if (lOFont == null || !lOFont.IsLoaded) { continue; }
                laColours = laColours ?? pOPicture.GetUWColor32();
                lyPixels = lyPixels ?? (byte[])pOPicture.PaletteIndices.Clone();
                fWriteBox(lyPixels, laColours, pOPicture.Width, pOPicture.Height, laBox, lsText, lOFont);
            }
            return lyPixels == null ? null : pOPicture.WithPixels(lyPixels);
        }

        public UWFont FontOf(Box pOBox)
        {
            return mOFonts == null ? null : mOFonts.Get(pOBox.Font);
        }

        /// <summary>
        /// Removes the lettering of every box without drawing new text; unlike Write it always
        /// returns a copy, even when no box held ink, and returns null only for null input.
        /// </summary>
        public UWTexture Erase(UWTexture pOPicture, Box[] paBoxes)
        {
            if (pOPicture == null || paBoxes == null) { return null; }
            UWColor32[] laColours = pOPicture.GetUWColor32();
            byte[] lyPixels = (byte[])pOPicture.PaletteIndices.Clone();
            foreach (Box laBox in paBoxes) { fWriteBox(lyPixels, laColours, pOPicture.Width, pOPicture.Height, laBox, null, FontOf(laBox)); }
            return pOPicture.WithPixels(lyPixels);
        }

        /// <summary>
        /// Wraps with the small font, upper-casing and no extra spacing.
        /// </summary>
        public List<string> Lines(string psText, int piWidth)
        {
            return Lines(psText, piWidth, mOFont, true, 0);
        }

        /// <summary>
        /// Greedy word wrap. A literal backslash-n sequence and a real newline both start a new
        /// line, and each such paragraph yields at least one line, empty if it has no words. Runs
        /// of spaces collapse to one. A word joins the current line while the line's width plus one
        /// stays within piWidth, so if 'OK THEN' measures 20 in a width of 20, 'THEN' moves to a
        /// new line. A word wider than piWidth still gets a line of its own.
        /// </summary>
        public List<string> Lines(string psText, int piWidth, UWFont pOFont, bool pbUpper, int piSpacing)
        {
            List<string> laLines = new List<string>();
            string lsText = psText ?? string.Empty;
            foreach (string lsEnter in (pbUpper ? UWText.AllCaps(lsText.Replace("\\n", "\n")) : lsText.Replace("\\n", "\n")).Split('\n'))
            {
                string lsLine = string.Empty;
                foreach (string lsWord in lsEnter.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string lsTry = lsLine.Length == 0 ? lsWord : lsLine + " " + lsWord;
                    if (lsLine.Length > 0 && UWPictureWords.LineWidth(pOFont, lsTry, piSpacing) + 1 > piWidth)
                    {
                        laLines.Add(lsLine);
                        lsLine = lsWord;
                    }
                    else { lsLine = lsTry; }
                }
                laLines.Add(lsLine);
            }
            return laLines;
        }

        /// <summary>
        /// Width in the small font with no extra spacing.
        /// </summary>
        public int LineWidth(string psLine)
        {
            return LineWidth(mOFont, psLine, 0);
        }

        /// <summary>
        /// Takes the font's measured width and removes one spacing and one more column; a null font
        /// or a measurement of zero or less gives 0. E.g. a measured 20 with spacing -1 gives 20 +
        /// 1 - 1 = 20.
        /// </summary>
        public static int LineWidth(UWFont pOFont, string psLine, int piSpacing)
        {
            int liWidth = pOFont == null ? 0 : pOFont.MeasureText(psLine, 0, piSpacing);
            return liWidth <= 0 ? 0 : liWidth - piSpacing - 1;
        }

        /// <summary>
        /// Wraps the text as fWriteBox would and reports the widest line and the line count; bright
        /// boxes add one column to each line for the shadow. With Tops, the line count must not
        /// exceed the given rows. Without Tops, only the small font is accepted and the lines must
        /// fit at 6 rows each less one: a 12-high slot takes two lines (11) but not three (17).
        /// </summary>
        public bool Fits(Box pOBox, string psText, out int piWidest, out int piLines)
        {
            UWFont lOFont = FontOf(pOBox);
            List<string> laLines = Lines(psText, pOBox.Width, lOFont, pOBox.Upper, pOBox.Spacing);
            piLines = laLines.Count;
            piWidest = 0;
            foreach (string lsLine in laLines) { piWidest = Math.Max(piWidest, LineWidth(lOFont, lsLine, pOBox.Spacing) + (pOBox.Dark ? 0 : 1)); }
            bool lbFits = piWidest <= pOBox.Width;
            if (pOBox.Tops != null) { return lbFits && laLines.Count <= pOBox.Tops.Length; }
            return lbFits && pOBox.Font == UWFonts.FontType.Small && laLines.Count * 6 - 1 <= pOBox.Height;
        }

        /// <summary>
        /// Finds the box's lettering, erases it and, when text and a font are given, draws the new
        /// text. Ink is detected in paColours, the unchanged source colours, while palette indices
        /// are read from and written to pyPixels.
        /// </summary>
        private void fWriteBox(byte[] pyPixels, UWColor32[] paColours, int piWidth, int piHeight, Box pOBox, string psText, UWFont pOFont)
        {
            // Dark boxes judge ink against the box's own median lightness; other boxes treat
            // light, near-grey pixels as ink.
            Func<UWColor32, bool> lIsInk = pOBox.Dark
                ? fDarkInk(paColours, piWidth, piHeight, pOBox)
                : new Func<UWColor32, bool>(fIsBrightInk);
            int liBottom = Math.Min(pOBox.Y + pOBox.Height, piHeight);
            int liRight = Math.Min(pOBox.X + pOBox.Width, piWidth);

            // Counts the palette indices of ink pixels, so the most common one is reused for the
            // new text; with no ink found, the box is left untouched.
            Dictionary<int, int> laInk = new Dictionary<int, int>();
            for (int liY = pOBox.Y; liY < liBottom; liY++)
            {
                for (int liX = pOBox.X; liX < liRight; liX++)
                {
                    int liAt = liY * piWidth + liX;
                    if (!lIsInk(paColours[liAt])) { continue; }
                    int liSeen;
                    laInk.TryGetValue(pyPixels[liAt], out liSeen);
                    laInk[pyPixels[liAt]] = liSeen + 1;
                }
            }
            if (laInk.Count == 0) { return; }
            int liInkIndex = fMost(laInk);

            // Bright lettering has its shadow one row down and one column left (liAt + piWidth -
            // 1); each such non-ink pixel is counted toward the shadow colour and marked for
            // erasing. Ink in column 0 or in the last image row is skipped for this step.
            Dictionary<int, int> laShadow = new Dictionary<int, int>();
            bool[] laErase = new bool[pyPixels.Length];
            for (int liY = pOBox.Y; liY < liBottom; liY++)
            {
                for (int liX = pOBox.X; liX < liRight; liX++)
                {
                    int liAt = liY * piWidth + liX;
                    if (!lIsInk(paColours[liAt])) { continue; }
                    laErase[liAt] = true;
                    if (pOBox.Dark || liX <= 0 || liY + 1 >= piHeight) { continue; }
                    int liBelow = liAt + piWidth - 1;
                    if (lIsInk(paColours[liBelow])) { continue; }
                    int liSeen;
                    laShadow.TryGetValue(pyPixels[liBelow], out liSeen);
                    laShadow[pyPixels[liBelow]] = liSeen + 1;
                    laErase[liBelow] = true;
                }
            }
            // When no shadow pixel was found, the ink colour stands in for it.
            int liShadowIndex = laShadow.Count > 0 ? fMost(laShadow) : liInkIndex;

            // Also erases pixels of the shadow colour that touch bright ink in any of the eight
            // directions, catching shadow that is not directly down-left of an ink pixel.
            if (!pOBox.Dark)
            {
                for (int liY = pOBox.Y; liY < liBottom; liY++)
                {
                    for (int liX = pOBox.X; liX < liRight; liX++)
                    {
                        int liAt = liY * piWidth + liX;
                        if (pyPixels[liAt] == liShadowIndex && fTouchesInk(paColours, piWidth, piHeight, liX, liY))
                        {
                            laErase[liAt] = true;
                        }
                    }
                }
            }

            // Erasing comes before drawing so the new text lands on restored background; Erase
            // stops here because it passes no text.
            fPaintOver(pyPixels, laErase, piWidth, piHeight, pOBox);
            if (psText == null || pOFont == null) { return; }

            List<string> laLines = Lines(psText, pOBox.Width, pOFont, pOBox.Upper, pOBox.Spacing);
            int[] laTops = new int[laLines.Count];
            // The given Tops are used only when there is exactly one per wrapped line.
            if (pOBox.Tops != null && pOBox.Tops.Length == laLines.Count)
            {
                Array.Copy(pOBox.Tops, laTops, laTops.Length);
            }
            else
            {
                // Otherwise the lines are centred vertically. With height 12 and 2 lines the block
                // is 11 rows, the top is Y + 1 and the lines sit at Y + 1 and Y + 7. With 3 lines,
                // 17 > 12 gives pitch 5 and 15 rows, so the top is Y + ceil(-1.5) = Y - 1 and the
                // lines sit at Y - 1, Y + 4 and Y + 9.
                int liPitch = laLines.Count * LinePitch - 1 <= pOBox.Height ? LinePitch : LineRows;
                int liTall = laLines.Count * liPitch - (liPitch - LineRows);
                int liTop = pOBox.Y + (int)Math.Ceiling((pOBox.Height - liTall) / 2d);
                for (int liLine = 0; liLine < laTops.Length; liLine++) { laTops[liLine] = liTop + liLine * liPitch; }
            }

            // Bright boxes draw a shadow pass first and then the ink pass over it, so ink wins
            // where the two overlap; dark boxes draw ink only.
            for (int liPass = pOBox.Dark ? 1 : 0; liPass < 2; liPass++)
            {
                bool lbShadow = liPass == 0;
                for (int liLine = 0; liLine < laLines.Count; liLine++)
                {
                    int liWidth = LineWidth(pOFont, laLines[liLine], pOBox.Spacing);
                    int liLeft = pOBox.Left ? pOBox.X
                        : pOBox.Dark ? pOBox.X + (pOBox.Width - liWidth) / 2
                        : pOBox.X + (pOBox.Width - (liWidth + 1)) / 2 + 1;
                    fDrawLine(pyPixels, piWidth, piHeight, pOFont, laLines[liLine], liLeft, laTops[liLine],
                        lbShadow ? liShadowIndex : liInkIndex, lbShadow, pOBox.Spacing);
                }
            }
        }

        /// <summary>
        /// Sets every lit glyph pixel to piIndex; the shadow pass moves each one a column left and
        /// a row down, and pixels outside the image are dropped. A space advances by SpaceWidth
        /// plus the spacing, while a character with no glyph is skipped without moving the pen.
        /// </summary>
        private static void fDrawLine(byte[] pyPixels, int piWidth, int piHeight, UWFont pOFont, string psLine, int piLeft, int piTop, int piIndex, bool pbShadow, int piSpacing)
        {
            int liShift = pbShadow ? 1 : 0;
            int liX = piLeft;
            foreach (char lcChar in psLine)
            {
                if (lcChar == ' ')
                {
                    liX += pOFont.SpaceWidth + piSpacing;
                    continue;
                }
                UWFont.Glyph lOGlyph;
                if (!pOFont.TryGetGlyph(lcChar, out lOGlyph) || lOGlyph.Pixels == null) { continue; }
                for (int liRow = 0; liRow < pOFont.Height; liRow++)
                {
                    for (int liCol = 0; liCol < lOGlyph.Width; liCol++)
                    {
                        if (lOGlyph.Pixels[liRow * lOGlyph.Width + liCol] == 0) { continue; }
                        int liAtX = liX + liCol - liShift;
                        int liAtY = piTop + liRow + liShift;
                        if (liAtX >= 0 && liAtY >= 0 && liAtX < piWidth && liAtY < piHeight)
                        {
                            pyPixels[liAtY * piWidth + liAtX] = (byte)piIndex;
                        }
                    }
                }
                liX += lOGlyph.Width + piSpacing;
            }
        }

        /// <summary>
        /// Refills each marked pixel inside the box, clamped to the image, with the colour of a
        /// nearby unmarked pixel in the same box, read from a snapshot taken before any refilling.
        /// Rows are tried nearest first (the same row, then d above, then d below). Within each row
        /// the columns are tried as x-1, x+1, x-2, x+2 and so on, left before right, and the
        /// pixel's own column is never tried. Marked pixels are never used as a source, and a pixel
        /// with no unmarked candidate keeps its index.
        /// </summary>
        private static void fPaintOver(byte[] pyPixels, bool[] pbErase, int piWidth, int piHeight, Box pOBox)
        {
            int liLeft = Math.Max(0, pOBox.X);
            int liRight = Math.Min(piWidth - 1, pOBox.X + pOBox.Width - 1);
            int liTop = Math.Max(0, pOBox.Y);
            int liBottom = Math.Min(piHeight - 1, pOBox.Y + pOBox.Height - 1);
            byte[] lyBefore = (byte[])pyPixels.Clone();
            for (int liY = liTop; liY <= liBottom; liY++)
            {
                for (int liX = liLeft; liX <= liRight; liX++)
                {
                    if (!pbErase[liY * piWidth + liX]) { continue; }
                    int liFound = -1;
                    for (int liDist = 0; liDist <= liBottom - liTop && liFound < 0; liDist++)
                    {
                        foreach (int liDY in liDist == 0 ? new int[] { 0 } : new int[] { -liDist, liDist })
                        {
                            int liRow = liY + liDY;
                            if (liRow < liTop || liRow > liBottom) { continue; }
                            for (int liStep = 1; liStep <= liRight - liLeft && liFound < 0; liStep++)
                            {
                                foreach (int liCol in new int[] { liX - liStep, liX + liStep })
                                {
                                    if (liCol >= liLeft && liCol <= liRight && !pbErase[liRow * piWidth + liCol])
                                    {
                                        liFound = lyBefore[liRow * piWidth + liCol];
                                        break;
                                    }
                                }
                            }
                            if (liFound >= 0) { break; }
                        }
                    }
                    if (liFound >= 0) { pyPixels[liY * piWidth + liX] = (byte)liFound; }
                }
            }
        }

        /// <summary>
        /// Opaque, every channel at least 170 and no two channels more than 40 apart: light grey to
        /// white. E.g. (200, 190, 180) counts, while (255, 200, 120) does not, with a spread of
        /// 135.
        /// </summary>
        private static bool fIsBrightInk(UWColor32 pOColour)
        {
            int liLow = Math.Min(pOColour.R, Math.Min(pOColour.G, pOColour.B));
            int liHigh = Math.Max(pOColour.R, Math.Max(pOColour.G, pOColour.B));
            return pOColour.A > 0 && liLow >= 170 && liHigh - liLow <= 40;
        }

        /// <summary>
        /// True when any of the eight neighbours inside the image is bright ink; the pixel itself
        /// is not checked.
        /// </summary>
        private static bool fTouchesInk(UWColor32[] paColours, int piWidth, int piHeight, int piX, int piY)
        {
            for (int liDY = -1; liDY <= 1; liDY++)
            {
                for (int liDX = -1; liDX <= 1; liDX++)
                {
                    if (liDX == 0 && liDY == 0) { continue; }
                    int liX = piX + liDX;
                    int liY = piY + liDY;
                    if (liX >= 0 && liY >= 0 && liX < piWidth && liY < piHeight && fIsBrightInk(paColours[liY * piWidth + liX]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts the lightness of every box pixel inside the image and multiplies the middle value
        /// (the upper middle for an even count) by DarkLimit to get the cut-off; opaque pixels
        /// darker than it count as ink. A median of 150 with the default 0.7 gives about 105,
        /// truncated to an integer. A box wholly outside the image gets cut-off 0, so nothing in it
        /// is ink.
        /// </summary>
        private static Func<UWColor32, bool> fDarkInk(UWColor32[] paColours, int piWidth, int piHeight, Box pOBox)
        {
            List<int> laLights = new List<int>();
            for (int liY = pOBox.Y; liY < pOBox.Y + pOBox.Height && liY < piHeight; liY++)
            {
                for (int liX = pOBox.X; liX < pOBox.X + pOBox.Width && liX < piWidth; liX++)
                {
                    laLights.Add(fLight(paColours[liY * piWidth + liX]));
                }
            }
            laLights.Sort();
            int liLimit = laLights.Count == 0 ? 0 : (int)(laLights[laLights.Count / 2] * pOBox.DarkLimit);
            return pOColour => pOColour.A > 0 && fLight(pOColour) < liLimit;
        }

        /// <summary>
        /// Integer lightness weighting red, green and blue 3:6:1; e.g. (100, 200, 50) gives (300 +
        /// 1200 + 50) / 10 = 155.
        /// </summary>
        private static int fLight(UWColor32 pOColour)
        {
            return (pOColour.R * 3 + pOColour.G * 6 + pOColour.B) / 10;
        }

        /// <summary>
        /// Key with the highest count, with ties going to the lower key; an empty map gives -1,
        /// which the callers never pass.
        /// </summary>
        private static int fMost(Dictionary<int, int> paCounts)
        {
            int liBest = -1;
            int liBestCount = -1;
            foreach (KeyValuePair<int, int> laPair in paCounts)
            {
                if (laPair.Value > liBestCount || (laPair.Value == liBestCount && laPair.Key < liBest))
                {
                    liBest = laPair.Key;
                    liBestCount = laPair.Value;
                }
            }
            return liBest;
        }

        /// <summary>
        /// One box inset one pixel from every edge of a button picture.
        /// </summary>
        private static Box[] fButton(int piWidth, int piHeight, string psId, params int[] paTops)
        {
            return new Box[] { new Box(1, 1, piWidth - 2, piHeight - 2, psId, paTops) };
        }

        /// <summary>
        /// One box covering the whole picture.
        /// </summary>
        private static Box[] fHeading(int piWidth, int piHeight, string psId, params int[] paTops)
        {
            return new Box[] { new Box(0, 0, piWidth, piHeight, psId, paTops) };
        }

        /// <summary>
        /// Slot piSlot of the options panel: 29 x 12 at x 2, with rows 15 apart from y 3, so slot 6
        /// starts at y 93.
        /// </summary>
        private static Box fSlot(int piSlot, string psId, params int[] paTops)
        {
            return new Box(2, 3 + piSlot * 15, 29, 12, psId, paTops);
        }

        private static Dictionary<(UWTexture.TextureTypes, int), Box[]> fFirstGameTable()
        {
            UWTexture.TextureTypes leButtons = UWTexture.TextureTypes.OPTBTNS;
            Dictionary<(UWTexture.TextureTypes, int), Box[]> lOTable = new Dictionary<(UWTexture.TextureTypes, int), Box[]>();

            // Button pictures come in pairs at piIdle and piIdle + 1, which share one box and one
            // text.
            void fPair(int piIdle, string psId, params int[] paTops)
            {
                lOTable[(leButtons, piIdle)] = fButton(31, 14, psId, paTops);
                lOTable[(leButtons, piIdle + 1)] = fButton(31, 14, psId, paTops);
            }

            fPair(6, SaveGame);
            fPair(8, RestoreGame);
            fPair(10, Music);
            fPair(12, Sound);
            fPair(14, Detail);
            fPair(16, ReturnToGame);
            fPair(18, QuitGame);
            fPair(20, "picture.options.on");
            fPair(22, "picture.options.off");
            fPair(24, "picture.options.cancel");
            fPair(26, "picture.options.done");
            fPair(28, "picture.options.done");
            fPair(38, "picture.options.low");
            fPair(40, "picture.options.medium");
            fPair(42, "picture.options.high");
            fPair(44, "picture.options.very_high");
            fPair(57, "picture.options.yes");
            fPair(59, "picture.options.no");

            // Headings cover the whole picture; any tops given fix each line's row, e.g. 1 and 7
            // for a two-line heading.
            lOTable[(leButtons, 46)] = fHeading(31, 14, "picture.options.restore_title");
            lOTable[(leButtons, 47)] = fHeading(31, 14, "picture.options.music_is_on");
            lOTable[(leButtons, 48)] = fHeading(31, 14, "picture.options.music_is_off");
            lOTable[(leButtons, 49)] = fHeading(31, 14, "picture.options.sound_is_on");
            lOTable[(leButtons, 50)] = fHeading(31, 14, "picture.options.sound_is_off");
            lOTable[(leButtons, 51)] = fHeading(31, 14, "picture.options.turn_music", 1, 7);
            lOTable[(leButtons, 52)] = fHeading(31, 14, "picture.options.turn_sound", 1, 7);
            lOTable[(leButtons, 53)] = fHeading(34, 18, "picture.options.detail_is_low", 1, 6, 12);
            lOTable[(leButtons, 54)] = fHeading(34, 18, "picture.options.detail_is_medium", 1, 6, 12);
            lOTable[(leButtons, 55)] = fHeading(34, 18, "picture.options.detail_is_high", 1, 6, 12);
            lOTable[(leButtons, 56)] = fHeading(34, 18, "picture.options.detail_is_very_high", 1, 6, 12);

            // Index 1 puts the seven option texts in slots 0 to 6.
            lOTable[(leButtons, 1)] = new Box[]
            {
                fSlot(0, SaveGame),
                fSlot(1, RestoreGame),
                fSlot(2, Music),
                fSlot(3, Sound),
                fSlot(4, Detail),
                fSlot(5, ReturnToGame),
                fSlot(6, QuitGame)
            };
            // Slots not listed for a picture keep their lettering, since only listed boxes are
            // processed.
            lOTable[(leButtons, 2)] = new Box[]
            {
                fSlot(0, "picture.options.save_title"),
                fSlot(5, "picture.options.cancel")
            };
            lOTable[(leButtons, 3)] = new Box[]
            {
                fSlot(0, "picture.options.quit_title"),
                fSlot(1, "picture.options.are_you_sure", 19, 24),
                fSlot(2, "picture.options.yes"),
                fSlot(3, "picture.options.no")
            };
            lOTable[(leButtons, 4)] = new Box[]
            {
                fSlot(0, "picture.options.music_is_on"),
                fSlot(1, "picture.options.turn_music", 18, 24),
                fSlot(2, "picture.options.on"),
                fSlot(3, "picture.options.off"),
                fSlot(4, "picture.options.done")
            };
            // The first two boxes of index 5 leave the slot grid and carry their own sizes and
            // line rows.
            lOTable[(leButtons, 5)] = new Box[]
            {
                new Box(1, 2, 32, 16, "picture.options.detail_is_low", 2, 7, 13),
                new Box(1, 19, 33, 13, "picture.options.set_new_level", 21, 27),
                fSlot(2, "picture.options.low"),
                fSlot(3, "picture.options.medium"),
                fSlot(4, "picture.options.high"),
                fSlot(5, "picture.options.very_high"),
                fSlot(6, "picture.options.done")
            };

            // Six stat labels placed 7 rows apart from y 20, each a dark, left-aligned italic box
            // whose single line is drawn one row below the box top.
            string[] laStats = new string[] { "picture.stats.str", "picture.stats.dex", "picture.stats.int", "picture.stats.vit", "picture.stats.mana", "picture.stats.exp" };
            Box[] laStatBoxes = new Box[laStats.Length];
            for (int liAt = 0; liAt < laStats.Length; liAt++)
            {
                laStatBoxes[liAt] = new Box(7, 20 + liAt * 7, 34, 7, laStats[liAt], 21 + liAt * 7)
                {
                    Font = UWFonts.FontType.Italic,
                    Dark = true,
                    Left = true
                };
            }
            lOTable[(UWTexture.TextureTypes.PANELS, 2)] = laStatBoxes;

            lOTable[(UWTexture.TextureTypes.BLNKMAP, 0)] = new Box[]
            {
                new Box(253, 8, 40, 9, "picture.map.level", 8)
                {
                    // 'level' uses the character-generation font with no upper-casing and spacing
                    // -1; the other two map labels raise DarkLimit to 0.85, so more of each box
                    // counts as ink than with the default 0.7.
                    Font = UWFonts.FontType.CharacterGeneration,
                    Dark = true,
                    Left = true,
                    Upper = false,
                    Spacing = -1
                },
                new Box(267, 138, 35, 7, "picture.map.erase", 139)
                {
                    Font = UWFonts.FontType.Italic,
                    Dark = true,
                    DarkLimit = 0.85f
                },
                new Box(274, 160, 25, 7, "picture.map.close", 161)
                {
                    Font = UWFonts.FontType.Italic,
                    Dark = true,
                    DarkLimit = 0.85f
                }
            };
            return lOTable;
        }

        /// <summary>
        /// A rectangle of a picture that holds one text. Tops, when given, are each line's top row;
        /// Dark selects dark lettering with no shadow; Left turns off horizontal centring; Spacing
        /// is added to each glyph's advance; Upper capitalises the text before wrapping.
        /// </summary>
        public sealed class Box
        {
            public int X;
            public int Y;
            public int Width;
            public int Height;
            public string TextId;
            public int[] Tops;
            public UWFonts.FontType Font;
            public bool Dark;
            public bool Left;
            public int Spacing;
            /// <summary>
            /// Fraction of the box's median lightness below which a pixel of a dark box counts as
            /// ink.
            /// </summary>
            public float DarkLimit = 0.7f;
            public bool Upper = true;

            public Box(int piX, int piY, int piWidth, int piHeight, string psTextId, params int[] paTops)
            {
                X = piX;
                Y = piY;
                Width = piWidth;
                Height = piHeight;
                TextId = psTextId;
                // An empty tops list becomes null, so layout falls back to vertical centring.
                Tops = paTops != null && paTops.Length != 0 ? paTops : null;
            }
        }
    }
}
