/*
 * Builds a stone shelf strip of any requested width from ledge art cropped out of a main picture.
 * Build hands the work to the layout profile for the textures; Compose and ComposeUw2 are the two
 * builders, one per ledge layout. Compose lays random pieces of the ledge side by side, joining
 * each to the last along a cheapest vertical seam (fQuiltPiece), then regrows the top band by
 * texture synthesis (fSynthesiseBand). ComposeUw2 keeps both ledge ends and synthesises the whole
 * middle. Every random choice comes from a fixed seed, so a given ledge and width always give the
 * same shelf.
 */
using System;
using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport.Presentation
{
    /// <summary>
    /// Builds the stone shelf that sits under wall fixtures at any width. The shelf is stitched
    /// from pieces of the game's own ledge art, and the rest is filled by texture synthesis.
    /// </summary>
    public static class UWStoneShelfBuilder
    {
        public const int StoneShelfMinWidth = 24;

        /// <summary>
        /// Fixed seeds make the output repeatable: building the same width twice gives identical
        /// pixels.
        /// </summary>
        private const uint StonePieceSeed = 0x2545f491;
        private const uint StoneBandSeed = 0x9e3779b9;

        /// <summary>
        /// At this width the 12 kept left columns and 15 kept right columns leave 4 columns for
        /// synthesis to fill.
        /// </summary>
        public const int Uw2MinWidth = 31;

        private const uint Uw2LedgeSeed = 0x7f4a7c15;

        public static UWPicture Build(UWTextures pOTextures, int piWidth)
        {
            return UWGameProfiles.LayoutOf(pOTextures).BuildStoneShelf(pOTextures, piWidth);
        }

        /// <summary>
        /// Builds the UW2 shelf: both ends of the ledge are copied as they are, and the middle
        /// is grown from the ledge's stone, leaving out the hollows cut into it.
        /// </summary>
        public static UWPicture ComposeUw2(UWPicture pOMain, int piWidth)
        {
            UWPicture lOLedge = pOMain.Crop(UWClassicLayoutUw2.Ledge.Place);
            int lWidth = lOLedge.Width;
            int lHeight = lOLedge.Height;
            const int LFirst = 12;
            const int LPatchEnd = 15;
            UWMask lOStone = new UWMask(lWidth, lHeight);
            List<int> lOBoundary = new List<int>();

            UWPixelOps.MakeOpaque(lOLedge);

            // The stone mask is only filled for the middle columns, the span that synthesis
            // samples from; the kept end columns are never used as a source.
            for (int x = LFirst; x < lWidth - LPatchEnd; x++)
            {
                bool lbStillStuccoed = false;
                for (int y = 0; y < lHeight; y++)
                {
                    int lSrcX = x;
                    // Ledge pixel (x, y) is looked up at main-picture coordinates (x, 145 + y)
                    // when testing against the hollow rectangles, which are given in main-picture
                    // space.
                    int lSrcY = 145 + y;
                    // Inside the compass recess rectangle only the cells the recess mask marks 'X'
                    // count as hollow, so the recess's irregular outline is honoured, not its
                    // bounding box.
                    bool lbInAHole = fIn(UWClassicLayoutUw2.SpellHollow.Place, lSrcX, lSrcY)
                        || fIn(UWClassicLayoutUw2.RuneHollow.Place, lSrcX, lSrcY)
                        || (fIn(UWClassicLayoutUw2.CompassRecess.Place, lSrcX, lSrcY)
                            && UWHudMasks.CompassRecessUw2.Is(lSrcX - 84, lSrcY - 145, 'X'));
                    lOStone[x, y] = !lbInAHole;
                    lbStillStuccoed |= !lbInAHole;
                }

                // Source columns with stone left in them, away from the outer edges.
                if (lbStillStuccoed && x >= 2 && x < lWidth - 2)
                {
                    // Only columns that still hold some stone are offered to synthesis as boundary
                    // columns.
                    lOBoundary.Add(x);
                }
            }

            int lOutWidth = Math.Max(Uw2MinWidth, piWidth);
            UWPicture lOShelf = new UWPicture(lOutWidth, lHeight);
            UWMask lOKeep = new UWMask(lOutWidth, lHeight);
            for (int y = 0; y < lHeight; y++)
            {
                // Left 12 and right 15 columns are copied exactly and marked as kept, so synthesis
                // leaves them alone and only fills the span between them.
                for (int x = 0; x < LFirst; x++)
                {
                    lOShelf.Set(x, y, lOLedge.Get(x, y));
                    lOKeep[x, y] = true;
                }

                for (int x = 0; x < LPatchEnd; x++)
                {
                    lOShelf.Set(lOutWidth - LPatchEnd + x, y, lOLedge.Get(lWidth - LPatchEnd + x, y));
                    lOKeep[lOutWidth - LPatchEnd + x, y] = true;
                }
            }

            UWTextureSynth.GrowFrom(
                lOShelf, lOKeep,
                LFirst, lOutWidth - LPatchEnd, 0, lHeight,
                0, lHeight,
                lOLedge, lOStone, 0, lOBoundary.ToArray(), 4,
                new UWSeededRandom(Uw2LedgeSeed));
            return lOShelf;
        }

        private static bool fIn(UWRectInt pORect, int piX, int piY)
        {
            return piX >= pORect.X && piY >= pORect.Y
                && piX < pORect.X + pORect.Width && piY < pORect.Y + pORect.Height;
        }

        public static UWPicture Compose(UWPicture pOMain, int piWidth)
        {
            UWPicture lOLedge = pOMain.Crop(UWMainFrame.StoneLedge);
            int lWidth = lOLedge.Width;
            int lHeight = lOLedge.Height;
            UWMask lOStone = new UWMask(lWidth, lHeight);

            // Pixels far from the wall's grey are not stone; they are replaced by stone from the
            // same row.
            for (int y = 0; y < lHeight; y++)
            {
                for (int x = 0; x < lWidth; x++)
                {
                    UWColor32 lORaw = lOLedge.Get(x, y);
                    int lSum = UWPixelRules.Sum(lORaw);
                    // Very dark pixels (channel sum under 30) count as non-stone only in rows 3 to
                    // 9; any brighter pixel does when it leans blue or when its channels differ by
                    // more than 14.
                    bool lbCorridor = lSum < 30
                        ? y >= 3 && y <= 9
                        : lORaw.B > lORaw.R + 6 || Math.Abs(lORaw.R - lORaw.G) > 14 || Math.Abs(lORaw.G - lORaw.B) > 14;
                    // In the top three rows a mid-dark non-stone pixel (sum 30 to 119) still
                    // counts as stone for sampling, even though its colour is replaced below.
                    lOStone[x, y] = !lbCorridor || (y < 3 && lSum >= 30 && lSum < 120);

                    if (lbCorridor)
                    {
                        // Wraps x into the stone columns 35 to 46; the double modulo keeps
                        // negatives in range, e.g. x = 10 gives -25 % 12 = -1, then 11, so column
                        // 46; x = 50 gives column 38.
                        int lStoneX = 35 + ((x - 35) % 12 + 12) % 12;
                        lOLedge.Set(x, y, lOLedge.Get(lStoneX, y));
                    }
                }
            }

            UWPixelOps.MakeOpaque(lOLedge);

            // Below 24 columns the 6 fixed end columns and the 9-column closing piece would not
            // fit, so narrower requests are widened.
            int lOutWidth = Math.Max(StoneShelfMinWidth, piWidth);
            UWPicture lOShelf = new UWPicture(lOutWidth, lHeight);

            const int LPieceWidth = 15;
            UWSeededRandom lORandom = new UWSeededRandom(StonePieceSeed);

            // Columns 0..5 mirror the ledge's right end.
            for (int i = 0; i < 6; i++)
            {
                for (int y = 0; y < lHeight; y++)
                {
                    lOShelf.Set(i, y, lOLedge.Get(lWidth - 1 - i, y));
                }
            }

            // lLast leaves room for the closing piece, which later overwrites the last columns
            // whatever the loop wrote there.
            int lAt = 6;
            int lLast = lOutWidth - 6;

            // Pieces of random length, no source dealt twice running within ten columns, picked
            // at random among the candidates that fit the seam well.
            int lPrevAt = -10;
            bool lbPrevFore = false;
            List<int> lOScoredChoice = new List<int>();
            List<long> lOScore = new List<long>();
            while (lAt < lLast)
            {
                int lLength = 10 + lORandom.Below(9);
                // Each piece starts three columns back, over already placed pixels, so fQuiltPiece
                // has a three-column overlap in which to choose its seam.
                int lStart = lAt - 3;
                lOScoredChoice.Clear();
                lOScore.Clear();
                // Candidate sources keep six columns clear of each ledge end; fore 1 reads the
                // piece backwards, a mirrored copy.
                for (int off = 6; off + lLength <= lWidth - 6; off++)
                {
                    for (int fore = 0; fore < 2; fore++)
                    {
                        bool lbFore = fore == 1;
                        int lOffAt = lbFore ? off + lLength - 1 : off;

                        // The source column entering the overlap must share the parity of the
                        // destination column, so any two-column pattern in the stone stays in step
                        // across the seam.
                        if ((lOffAt - lStart & 1) != 0)
                        {
                            continue;
                        }

                        // The initial lPrevAt of -10 lets the first piece use any offset, since
                        // every offset is at least 6.
                        if (lbFore == lbPrevFore && Math.Abs(off - lPrevAt) < 10)
                        {
                            continue;
                        }

                        // Seam score: summed pixel distance between what is already on the shelf
                        // and what the candidate would lay over the three overlap columns, across
                        // all rows.
                        long lDistance = 0;
                        for (int i = 0; i < 3; i++)
                        {
                            int lX = lbFore ? lOffAt - i : lOffAt + i;
                            for (int y = 0; y < lHeight; y++)
                            {
                                lDistance += UWPixelRules.Distance(lOShelf.Get(lStart + i, y), lOLedge.Get(lX, y));
                            }
                        }

                        // Offset and direction are packed as off * 2 + fore and unpacked after the
                        // pick.
                        lOScoredChoice.Add(off * 2 + fore);
                        lOScore.Add(lDistance);
                    }
                }

                long lBest = long.MaxValue;
                foreach (long lVal in lOScore)
                {
                    lBest = Math.Min(lBest, lVal);
                }

                // Candidates up to 25% worse than the best qualify, e.g. best 400 gives a cut of
                // 500; one is chosen at random among them so the pattern does not settle on a
                // single piece.
                long lCut = lBest + lBest / 4;
                int lContenders = 0;
                foreach (long lScore in lOScore)
                {
                    lContenders += lScore <= lCut ? 1 : 0;
                }

                int lPick = lORandom.Below(lContenders);
                int lChoice = 0;
                for (int i = 0; i < lOScore.Count; i++)
                {
                    if (lOScore[i] <= lCut && lPick-- == 0)
                    {
                        lChoice = lOScoredChoice[i];
                        break;
                    }
                }

                int lOff = lChoice / 2;
                bool lbCFore = (lChoice & 1) != 0;
                lPrevAt = lOff;
                lbPrevFore = lbCFore;
                fQuiltPiece(lOShelf, lOLedge, lStart, lbCFore ? lOff + lLength - 1 : lOff, lbCFore ? -1 : 1, lLength);
                lAt = lStart + lLength;
            }

            // Subtracting the low bit of the width difference keeps the closing piece's source
            // parity equal to its destination at lLast - 3, e.g. an odd difference shifts the
            // source one column left.
            int lLastAt = lWidth - 6 - 3 - (lWidth - lOutWidth & 1);

            // The right end closes with a piece from the ledge's right end.
            fQuiltPiece(lOShelf, lOLedge, lLast - 3, lLastAt, 1, LPieceWidth - 6);

            // Band synthesis runs last so it can see the finished quilt in the kept rows and end
            // columns.
            fSynthesiseBand(lOShelf, lOLedge, lOStone);
            return lOShelf;
        }

        /// <summary>
        /// Grows the top band of the shelf from the ledge's stone, keeping the rows below it and
        /// the six columns at each end.
        /// </summary>
        private static void fSynthesiseBand(UWPicture pOShelf, UWPicture pOLedge, UWMask pOStone)
        {
            int lWidth = pOShelf.Width;
            int lHeight = pOShelf.Height;
            int lLedgeWidth = pOLedge.Width;

            UWMask lOKeep = new UWMask(lWidth, lHeight);
            UWSeededRandom lORandom = new UWSeededRandom(StoneBandSeed);
            for (int x = 0; x < lWidth; x++)
            {
                for (int y = 0; y < lHeight; y++)
                {
                    // Rows 11 and below and six columns at each end stay as quilted; only the top
                    // band between them is regrown.
                    lOKeep[x, y] = y >= 11
                        || x < 6
                        || x >= lWidth - 6;
                }
            }

            // Bond columns run from 2 up to ledge width minus 3, leaving two columns at each ledge
            // edge unused.
            int[] lOBonds = new int[Math.Max(0, lLedgeWidth - 4)];
            for (int i = 0; i < lOBonds.Length; i++)
            {
                lOBonds[i] = 2 + i;
            }

            UWTextureSynth.GrowFrom(
                pOShelf, lOKeep,
                6, lWidth - 6,
                0, 11,
                0, lHeight,
                pOLedge, pOStone, 0, lOBonds, 4, lORandom);
        }

        /// <summary>
        /// Lays one piece of the ledge onto the shelf, entering it along the cheapest seam within
        /// the first three columns.
        /// </summary>
        private static void fQuiltPiece(UWPicture pOShelf, UWPicture pOLedge, int piAt, int piFirst, int piStep,
            int piLength)
        {
            int lHeight = pOShelf.Height;
            // Dynamic-programming table over the three overlap columns: cost[y, c] is the cheapest
            // seam from the top row down to column c of row y.
            long[,] lOCost = new long[lHeight, 3];

            for (int y = 0; y < lHeight; y++)
            {
                for (int c = 0; c < 3; c++)
                {
                    long lPrev = 0;
                    if (y > 0)
                    {
                        lPrev = lOCost[y - 1, c];
                        if (c > 0)
                        {
                            lPrev = Math.Min(lPrev, lOCost[y - 1, c - 1]);
                        }

                        if (c < 2)
                        {
                            lPrev = Math.Min(lPrev, lOCost[y - 1, c + 1]);
                        }
                    }

                    // A seam may move at most one column between rows; each cell adds how much the
                    // incoming pixel differs from the pixel already there.
                    lOCost[y, c] = lPrev + UWPixelRules.Distance(pOShelf.Get(piAt + c, y),
                                                                 pOLedge.Get(piFirst + c * piStep, y));
                }
            }

            // Ties go to the leftmost column, e.g. bottom costs 50, 30, 30 choose column 1.
            int lBest = 0;
            for (int c = 1; c < 3; c++)
            {
                if (lOCost[lHeight - 1, c] < lOCost[lHeight - 1, lBest])
                {
                    lBest = c;
                }
            }

            for (int y = lHeight - 1; y >= 0; y--)
            {
                // From the seam column rightwards the piece replaces the shelf; pixels left of the
                // seam keep what the previous piece laid; writes past the shelf's right edge are
                // dropped.
                for (int i = lBest; i < piLength && piAt + i < pOShelf.Width; i++)
                {
                    pOShelf.Set(piAt + i, y, pOLedge.Get(piFirst + i * piStep, y));
                }

                if (y == 0)
                {
                    break;
                }

                // Tracing upwards, the seam moves to a neighbour only if its cost above is
                // strictly lower, so it stays put on ties, and the right neighbour wins only if it
                // beats the left as well.
                int lChoice = lBest;
                if (lBest > 0 && lOCost[y - 1, lBest - 1] < lOCost[y - 1, lChoice])
                {
                    lChoice = lBest - 1;
                }

                if (lBest < 2 && lOCost[y - 1, lBest + 1] < lOCost[y - 1, lChoice])
                {
                    lChoice = lBest + 1;
                }

                lBest = lChoice;
            }
        }
    }
}
