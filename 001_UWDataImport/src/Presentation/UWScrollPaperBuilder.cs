/*
 * Cuts a bar from rows 167–199 of a 320-wide main frame picture, stretches it downward by
 * repeating one source row, fills its middle with a flat paper colour and lays scroll edge
 * textures over its two ends. BuildFromFrame either uses a supplied wide frame or first widens or
 * narrows the game's main frame, and passes Compose a pedestal shift to match. BuildUw2 instead
 * picks a palette paper colour and a pair of edges, then runs ComposeUw2 over a placed region of
 * the frame. Both composers map output rows to source rows through fSourceRow, and fLayEdge uses
 * the same mapping to stretch each edge at its own repeat row. BuildFromFrame and BuildUw2 return
 * null when the main texture cannot be read or is too small.
 */
using System;
using UWDataImport.UWData;

namespace UWDataImport.Presentation
{
    // The classic scroll bar: rows 167-199 of the main frame, with row 183
    // repeated to carry the extra height.
    public static class UWScrollPaperBuilder
    {
        /// <summary>
        /// First frame row of the bar; with SourceRows the bar spans rows 167 to 199 before any
        /// extra height is added.
        /// </summary>
        public const int SourceTop = 167;
        public const int SourceRows = 33;

        // The frame's background colour.
        static bool fIsGround(UWColor32 pOColour) { return pOColour.R == 0 && pOColour.G == 0 && pOColour.B == 4; }
        /// <summary>
        /// Columns 131–145 of the bar's top row, moved by the pedestal shift, are read from 15
        /// columns further left in Compose.
        /// </summary>
        private const int PedestalLeft  = 131;
        private const int PedestalRight = 145;
        private const int PedestalPatch = 15;
        /// <summary>
        /// Rows up to 175 at the outer columns (0–8, and from 310 moved by the extra width) are
        /// read 22 rows lower unless the upper knobs are kept.
        /// </summary>
        private const int UpperKnobLast = 175;
        private const int KnobLeftEnd   = 8;
        private const int KnobRightStart = 310;
        private const int LowerKnobOffset = 22;
        private const int RepeatRow      = 183;

        // The blank paper of the bar, and where the edge pictures are laid.
        public const int PaperLeft = 15;
        /// <summary>
        /// The paper starts two rows into the bar (169 - 167) and runs PaperRows plus the extra
        /// height; PaperWidth grows or shrinks with the frame's width beyond 320.
        /// </summary>
        public const int PaperTop = 169;
        public const int PaperWidth = 291;
        private const int PaperRows = 30;
        private const int EdgeLeftX = 11;
        /// <summary>
        /// The right edge's x also moves by the frame's extra width.
        /// </summary>
        private const int EdgeRightX = 306;
        /// <summary>
        /// Edge pictures stretch at their own row 14, or at their last row if they are shorter.
        /// </summary>
        private const int EdgeRepeatRow = 14;

        public static readonly UWColor32 Paper = new UWColor32(140, 104, 84, 255);

        /// <summary>
        /// Widen repeats this column for every added column.
        /// </summary>
        public const int WidenColumn = 220;
        public const int MaxNarrow   = 162;
        /// <summary>
        /// Narrow removes up to 82 columns from 160 to 241 first, then the rest, up to 80, from 36
        /// to 115; 82 + 80 matches MaxNarrow of 162.
        /// </summary>
        private const int NarrowRightFirst = 160;
        private const int NarrowRightLast  = 241;
        private const int NarrowLeftFirst = 36;
        private const int NarrowLeftLast  = 115;

        public static UWPicture Build(UWTextures pOTextures, UWPicture pOWideFrame, int piExtra, int piEdgeFrame, int piWiden = 0)
        {
            // Hands every argument to the layout that UWGameProfiles returns for these textures.
            return UWGameProfiles.LayoutOf(pOTextures).BuildScrollPaper(pOTextures, pOWideFrame, piExtra, piEdgeFrame, piWiden);
        }

        // Without a wide frame of its own the bar is cut from the game's main
        // frame, widened or narrowed as asked.
        public static UWPicture BuildFromFrame(UWTextures pOTextures, UWPicture pOWideFrame, int piExtra, int piEdgeFrame, int piWiden)
        {
            var loFrame = pOWideFrame;
            // Stays null when a wide frame is given or no resizing is asked for, so Compose then
            // places the pedestal at half the extra width.
            int? liPedestalShift = null;
            if (loFrame == null)
            {
                UWTexture loMain;
                // Any exception from the lookup, a missing texture, or one not 320 wide and at
                // least 200 tall ends the build with null.
                try { loMain = pOTextures.GetTextureByType(UWTexture.TextureTypes.MAIN, 0); } catch { return null; }
                if (loMain == null || loMain.Width != 320 || loMain.Height < 200)
                {
                    return null;
                }

                loFrame = UWMainFrame.Picture(pOTextures);
                if (piWiden > 0)
                {
                    loFrame = Widen(loFrame, piWiden);
                    // Widening inserts columns at column 220, right of the pedestal, so the
                    // pedestal keeps its place.
                    liPedestalShift = 0;
                }
                else if (piWiden < 0)
                {
                    loFrame = Narrow(loFrame, -piWiden, out var liShift);
                    // Columns removed on the left move the pedestal; e.g. narrowing by 100 removes
                    // 82 on the right and 18 on the left, a shift of -18.
                    liPedestalShift = liShift;
                }
            }

            return Compose(
                loFrame,
                fEdge(pOTextures, UWScrollEdgeRules.GetMainLeftImage(piEdgeFrame)),
                fEdge(pOTextures, UWScrollEdgeRules.GetMainRightImage(piEdgeFrame)),
                piExtra,
                pbKeepUpperKnobs: pOWideFrame != null,
                piPedestalShift: liPedestalShift);
        }

        public static UWPicture BuildUw2(UWTextures pOTextures, int piExtra, int piEdgeFrame, int piWiden = 0)
        {
            UWTexture loMain;
            try { loMain = pOTextures.GetTextureByType(UWTexture.TextureTypes.MAIN, 0); } catch { return null; }
            if (loMain == null || loMain.Width != 320 || loMain.Height < 200)
            {
                return null;
            }

            // The paper takes its colour from the picture's own palette where
            // there is one.
            var loPalette = loMain.Palettes != null ? loMain.Palettes.GetPalette(0) : null;
            // Palette entry 113 made opaque; without a palette the fixed Paper colour is used.
            var loPaper = loPalette != null ? UWPixelOps.Opaque(loPalette.GetUWColor(113)) : Paper;

            int liEdges = 5;
            // Wraps any edge frame, negative ones too, into 0–4; e.g. -1 gives (-1 % 5 + 5) % 5 =
            // 4. The right edge is the image five past the left one.
            int liFrame = (piEdgeFrame % liEdges + liEdges) % liEdges;
            return ComposeUw2(UWMainFrame.Picture(pOTextures),
                              fEdge(pOTextures, liFrame),
                              fEdge(pOTextures, 5 + liFrame),
                              loPaper, piExtra, piWiden);
        }

        public static int Uw2Width => 224;

        // Where the blank paper starts.
        public static int Uw2PaperLeft => 8;

        private const int Uw2NarrowFirst = 32;
        public const int Uw2MaxNarrow = 160;

        public const int Uw2WidenColumn = 120;
        public static UWPicture ComposeUw2(UWPicture pOMain, UWPicture pOLeftEdge, UWPicture pORightEdge, UWColor32 pOPaper, int piExtra, int piWiden)
        {
            var loPlace = UWClassicLayoutUw2.ScrollPicture.Place;
            // Width of the placed region plus the widening, with narrowing limited to Uw2MaxNarrow
            // (160) columns.
            int liWidth = loPlace.Width + Math.Max(-Uw2MaxNarrow, piWiden);
            int liRows = SourceRows + piExtra;
            var loOut = new UWPicture(liWidth, liRows);
            for (int liY = 0; liY < liRows; liY++)
            {
                // Same row stretch as Compose: frame row 183 is repeated piExtra more times.
                int liRow = fSourceRow(liY, SourceTop, RepeatRow, piExtra);
                for (int liX = 0; liX < liWidth; liX++)
                {
                    // Columns are read relative to the placed region's left side, shifted by
                    // fUw2SourceColumn for widening or narrowing.
                    var loSource = pOMain.Get(loPlace.X + fUw2SourceColumn(liX, Math.Max(-Uw2MaxNarrow, piWiden)), liRow);

                    // The ground, and pixels bluer than they are red, are left out.
                    if (!fIsGround(loSource) && loSource.B <= loSource.R)
                    {
                        loOut.Set(liX, liY, UWPixelOps.Opaque(loSource));
                    }
                }
            }

            // The blank paper, over the width the bar now spans.
            int liPaperLeft = Uw2PaperLeft;
            // Paper is 208 columns plus the same clamped widening, from column 8, over rows 2 to
            // 30 + piExtra.
            int liPaperWidth = 208 + Math.Max(-Uw2MaxNarrow, piWiden);
            for (int liY = 2; liY < 31 + piExtra; liY++)
            {
                for (int liX = liPaperLeft; liX < liPaperLeft + liPaperWidth; liX++)
                {
                    loOut.Set(liX, liY, pOPaper);
                }
            }

            // Only the top 29 rows of each edge are used; the right edge follows the bar's change
            // in width.
            fLayEdge(loOut, fTop(pOLeftEdge, 29), 12 - loPlace.X, piExtra);
            fLayEdge(loOut, fTop(pORightEdge, 29), 224 - loPlace.X + Math.Max(-Uw2MaxNarrow, piWiden), piExtra);
            return loOut;
        }

        // The source column a destination column draws from: the wider bar
        // doubles the column at the widening column, the narrower one takes
        // columns out from its narrowing column on.
        private static int fUw2SourceColumn(int piX, int piWiden)
        {
            const int liWidenColumn = 112;
            const int liNarrowFirst = 24;
            if (piWiden >= 0)
            {
                if (piX < liWidenColumn)
                {
                    return piX;
                }

                // E.g. piWiden 10: columns 112–121 all read 112, and column 125 reads 115.
                return piX < liWidenColumn + piWiden ? liWidenColumn : piX - piWiden;
            }

            // piWiden is negative here, so x - piWiden skips |piWiden| columns from 24; e.g. -16
            // makes column 24 read 40.
            return piX < liNarrowFirst ? piX : piX - piWiden;
        }

        // The upper rows of an edge picture, made opaque.
        private static UWPicture fTop(UWPicture pOEdge, int piRows)
        {
            if (pOEdge == null)
            {
                return null;
            }

            // Never taller than the edge picture itself.
            var loOut = new UWPicture(pOEdge.Width, Math.Min(piRows, pOEdge.Height));
            for (int liY = 0; liY < loOut.Height; liY++)
            {
                for (int liX = 0; liX < loOut.Width; liX++)
                {
                    loOut.Set(liX, liY, UWPixelOps.Opaque(pOEdge.Get(liX, liY)));
                }
            }

            return loOut;
        }

        public static UWPicture Widen(UWPicture pOFrame, int piExtra)
        {
            int liWidth = pOFrame.Width + piExtra;
            var loOut = new UWPicture(liWidth, pOFrame.Height);
            for (int liY = 0; liY < pOFrame.Height; liY++)
            {
                for (int liX = 0; liX < liWidth; liX++)
                {
                    // E.g. piExtra 30 gives width 350: x 240 reads 220 and x 260 reads 230.
                    int liSource = liX < WidenColumn ? liX : liX < WidenColumn + piExtra ? WidenColumn : liX - piExtra;
                    loOut.Set(liX, liY, pOFrame.Get(liSource, liY));
                }
            }

            return loOut;
        }

        public static UWPicture Narrow(UWPicture pOFrame, int piLess, out int piPedestalShift)
        {
            // Requests outside 0–162 are clamped, so a 320-wide frame never narrows below 158
            // columns.
            int liLess = Math.Max(0, Math.Min(piLess, MaxNarrow));
            int liRight = Math.Min(liLess, NarrowRightLast - NarrowRightFirst + 1);
            int liLeft = liLess - liRight;
            var loOut = new UWPicture(pOFrame.Width - liLess, pOFrame.Height);

            // Columns taken out on the left move the pedestal with them.
            piPedestalShift = -liLeft;
            for (int liY = 0; liY < pOFrame.Height; liY++)
            {
                int liTarget = 0;
                for (int liX = 0; liX < pOFrame.Width; liX++)
                {
                    // The output x advances only for kept columns, so each row ends exactly at the
                    // narrowed width.
                    if (liX >= NarrowRightFirst && liX < NarrowRightFirst + liRight) continue;
                    if (liX >= NarrowLeftFirst && liX < NarrowLeftFirst + liLeft) continue;
                    loOut.Set(liTarget++, liY, pOFrame.Get(liX, liY));
                }
            }

            return loOut;
        }

        // The edge picture of the scroll for the given image number.
        private static UWPicture fEdge(UWTextures pOTextures, int piImage)
        {
            UWTexture loTexture;
            // Lookup exceptions and empty textures both give null, which fLayEdge treats as no
            // edge.
            try { loTexture = pOTextures.GetTextureByType(UWTexture.TextureTypes.SCRLEDGE, piImage); } catch { return null; }
            if (loTexture == null || loTexture.Width <= 0 || loTexture.Height <= 0)
            {
                return null;
            }

            return UWPicture.From(loTexture);
        }

        // The bar cut from the frame, its paper made blank and the edge
        // pictures laid over both ends.
        public static UWPicture Compose(UWPicture pOFrame, UWPicture pOLeftEdge, UWPicture pORightEdge, int piExtra, bool pbKeepUpperKnobs = false, int? piPedestalShift = null)
        {
            int liWidth = pOFrame.Width;
            // Negative when the frame was narrowed, which moves the right knob columns, the
            // paper's right end and the right edge to the left.
            int liExtraWidth = liWidth - 320;
            // Without an explicit shift, the pedestal moves by half the added width; e.g. 40 extra
            // columns move it 20 to the right.
            int liPedestalShift = piPedestalShift ?? (liExtraWidth / 2);
            int liRows = SourceRows + piExtra;
            var loOut = new UWPicture(liWidth, liRows);
            for (int liY = 0; liY < liRows; liY++)
            {
                int liRow = fSourceRow(liY, SourceTop, RepeatRow, piExtra);
                for (int liX = 0; liX < liWidth; liX++)
                {
                    int liColumn = liRow == SourceTop && liX >= PedestalLeft + liPedestalShift && liX <= PedestalRight + liPedestalShift
                        ? liX - PedestalPatch
                        : liX;
                    // The upper knob rows are taken from lower down the frame.
                    int liFrameRow = !pbKeepUpperKnobs && liRow <= UpperKnobLast && (liX <= KnobLeftEnd || liX >= KnobRightStart + liExtraWidth)
                        ? liRow + LowerKnobOffset
                        : liRow;

                    var loSource = pOFrame.Get(liColumn, liFrameRow);

                    // The ground is left empty.
                    if (!fIsGround(loSource))
                    {
                        // Ground pixels are skipped, so those output pixels keep whatever the new
                        // picture starts with.
                        loOut.Set(liX, liY, UWPixelOps.Opaque(loSource));
                    }
                }
            }

            // The bar's paper is filled with the scroll's own paper colour.
            for (int liY = PaperTop - SourceTop; liY < PaperTop - SourceTop + PaperRows + piExtra; liY++)
            {
                for (int liX = PaperLeft; liX < PaperLeft + PaperWidth + liExtraWidth; liX++)
                {
                    loOut.Set(liX, liY, Paper);
                }
            }

            // Edges are laid after the paper, so they cover its ends.
            fLayEdge(loOut, pOLeftEdge, EdgeLeftX, piExtra);
            fLayEdge(loOut, pORightEdge, EdgeRightX + liExtraWidth, piExtra);

            return loOut;
        }

        private static int fSourceRow(int piRow, int piTop, int piRepeat, int piExtra)
        {
            // Rows before the repeat map straight; the next piExtra rows all give the repeat row;
            // later rows step back by piExtra. E.g. top 167, repeat 183, extra 4: rows 16–20 give
            // 183, row 21 gives 184 and row 36 gives 199.
            int liBeforeRepeat = piRepeat - piTop;
            if (piRow <= liBeforeRepeat)
            {
                return piTop + piRow;
            }

            if (piRow <= liBeforeRepeat + piExtra)
            {
                return piRepeat;
            }

            return piTop + piRow - piExtra;
        }

        private static void fLayEdge(UWPicture pOOut, UWPicture pOEdge, int piX, int piExtra)
        {
            if (pOEdge == null)
            {
                return;
            }

            // The edge is laid from row 2 down, its repeat row stretched by
            // the extra height.
            int liTop = 2;
            for (int liY = 0; liY < pOEdge.Height + piExtra; liY++)
            {
                // Repeating at row 14 lets an edge of height H with extra E cover H + E rows.
                int liRow = fSourceRow(liY, 0, System.Math.Min(EdgeRepeatRow, pOEdge.Height - 1), piExtra);
                for (int liX = 0; liX < pOEdge.Width; liX++)
                {
                    var loColour = pOEdge.Get(liX, liRow);
                    // Fully transparent edge pixels leave the bar beneath showing.
                    if (loColour.A == 0)
                    {
                        continue;
                    }

                    // The bounds test is on the flat index over the whole pixel array, not on x
                    // and y separately.
                    int liIndex = (liTop + liY) * pOOut.Width + piX + liX;
                    if (liIndex >= 0 && liIndex < pOOut.Pixels.Length)
                    {
                        pOOut.Pixels[liIndex] = UWPixelOps.Opaque(loColour);
                    }
                }
            }
        }
    }
}
