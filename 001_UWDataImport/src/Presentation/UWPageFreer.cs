/*
 * Separates a body picture from the main picture it overlays: body pixel (x, y) is compared with
 * main pixel (piMainX + x, piMainY + y), and pixels that match the page or sit in its shadow are
 * freed. One depth grid marks each pixel as kept or freed, and five steps run over it in fixed
 * order: band marking, a breadth-first growth of page and shadow from the body's border, removal
 * of shadow and gap pixels next to the outline, removal of small enclosed strips, and speck
 * trimming. A final labelling copies only the kept pixels (by default only the largest connected
 * piece) into a new picture of the body's size.
 */
namespace UWDataImport.Presentation
{
    public static class UWPageFreer
    {
        // Untouched so far.
        private const int Kept = int.MinValue;

        /// <summary>
        /// Fetches the main picture from the textures through UWMainFrame.Picture and passes every
        /// other argument unchanged to the overload below.
        /// </summary>
        public static UWData.UWPicture Free(UWData.UWTextures pOTextures, UWData.UWPicture pOBody,
            int piMainX, int piMainY, bool pbLargestOnly = true)
        {
            return Free(UWMainFrame.Picture(pOTextures), pOBody, piMainX, piMainY, pbLargestOnly);
        }

        // pbLargestOnly: keep just the largest remaining piece; when false, every
        // remaining piece is kept.
        public static UWData.UWPicture Free(UWData.UWPicture pOMain, UWData.UWPicture pOBody,
            int piMainX, int piMainY, bool pbLargestOnly = true)
        {
            UWData.UWPicture lOMain = pOMain;
            int liWidth = pOBody.Width;
            int liHeight = pOBody.Height;
            // One entry per body pixel, indexed y * width + x; a 4 by 3 body gives 12 entries, and
            // pixel (1, 2) sits at 9.
            int[] liDepth = new int[liWidth * liHeight];
            // Pixels on or next to an outline-black pixel.
            bool[] lbBand = new bool[liWidth * liHeight];
            // Shared by every flood fill below; each fill runs until the queue is empty, so the
            // next step starts with it empty again.
            System.Collections.Generic.Queue<int> lOOpen = new System.Collections.Generic.Queue<int>();
            for (int b = 0; b < liDepth.Length; b++) liDepth[b] = Kept;
            // Collects the pixels a pass will free, so that all of a pass's tests see the grid as
            // it stood when the pass began.
            System.Collections.Generic.List<int> lOFringe = new System.Collections.Generic.List<int>();

            bool fPage(int piX, int piY)
            {
                // Exact RGB match with the main picture at the offset, with no tolerance.
                return UWPixelRules.SameRgb(pOBody.Get(piX, piY), lOMain.Get(piMainX + piX, piMainY + piY));
            }

            bool fBlack(int piX, int piY)
            {
                return UWPixelRules.IsOutlineBlack(pOBody.Get(piX, piY));
            }

            bool fDarker(int piX, int piY)
            {
                // Darker means more than 6 luma below the page at the same spot: body 40 against
                // page 47 counts, body 41 does not.
                return UWPixelRules.Luma(pOBody.Get(piX, piY)) < UWPixelRules.Luma(lOMain.Get(piMainX + piX, piMainY + piY)) - 6f;
            }

            bool fGone(int piX, int piY)
            {
                // Positions outside the body count as gone, so pixels on the edge see their
                // missing neighbours as freed.
                return piX < 0 || piY < 0 || piX >= liWidth || piY >= liHeight || liDepth[piY * liWidth + piX] != Kept;
            }

            bool fBlackAt(int piX, int piY)
            {
                return piX >= 0 && piY >= 0 && piX < liWidth && piY < liHeight && fBlack(piX, piY);
            }

            // Outline black on both sides, straight or diagonal.
            bool fSandwiched(int piX, int piY)
            {
                // Each of the four lines through the pixel is checked; positions outside the body
                // are not black, so a border pixel can only be sandwiched along lines that lie
                // inside.
                return (fBlackAt(piX + 1, piY) && fBlackAt(piX - 1, piY))
                    || (fBlackAt(piX, piY + 1) && fBlackAt(piX, piY - 1))
                    || (fBlackAt(piX + 1, piY + 1) && fBlackAt(piX - 1, piY - 1))
                    || (fBlackAt(piX + 1, piY - 1) && fBlackAt(piX - 1, piY + 1));
            }

            float fBelowPage(int piX, int piY)
            {
                // Positive when the body is darker than the page; the strip step needs more than
                // 20.
                return UWPixelRules.Luma(lOMain.Get(piMainX + piX, piMainY + piY)) - UWPixelRules.Luma(pOBody.Get(piX, piY));
            }

            void fMarkBand()
            {
                // Marks the 3x3 block around each outline-black pixel, clipped to the body; the
                // shadow growth never enters these cells.
                for (int liY = 0; liY < liHeight; liY++)
                    for (int liX = 0; liX < liWidth; liX++)
                        if (fBlack(liX, liY))
                            for (int liY2 = -1; liY2 <= 1; liY2++)
                                for (int liX2 = -1; liX2 <= 1; liX2++)
                                    if (liX + liX2 >= 0 && liY + liY2 >= 0 && liX + liX2 < liWidth && liY + liY2 < liHeight)
                                        lbBand[(liY + liY2) * liWidth + (liX + liX2)] = true;
            }

            void fPageAndShadow()
            {
                // 0 page, positive: page grown across lighter shades, negative: shadow.
                for (int liY = 0; liY < liHeight; liY++)
                    for (int liX = 0; liX < liWidth; liX++)
                        if (liX == 0 || liY == 0 || liX == liWidth - 1 || liY == liHeight - 1)
                        {
                            // Only border pixels seed the fill, so page or shadow regions that
                            // touch no border stay kept in this step.
                            if (fPage(liX, liY))
                            {
                                liDepth[liY * liWidth + liX] = 0;
                                lOOpen.Enqueue(liY * liWidth + liX);
                            }
                            else if (!fBlack(liX, liY) && fDarker(liX, liY))
                            {
                                liDepth[liY * liWidth + liX] = -1;
                                lOOpen.Enqueue(liY * liWidth + liX);
                            }
                        }

                while (lOOpen.Count > 0)
                {
                    // Each pixel is assigned once, because fGone turns true as soon as a depth is
                    // written; the first arrival in queue order decides its level.
                    int liIndex = lOOpen.Dequeue();
                    int liX = liIndex % liWidth, liY = liIndex / liWidth, liLevel = liDepth[liIndex];
                    for (int liD = 0; liD < 4; liD++)
                    {
                        // Directions 0 to 3 are right, left, down and up; liE is the x step and
                        // liF the y step.
                        int liE = liD == 0 ? 1 : (liD == 1 ? -1 : 0), liF = liD == 2 ? 1 : (liD == 3 ? -1 : 0);
                        int liX2 = liX + liE, liY2 = liY + liF;
                        if (fGone(liX2, liY2) || fBlack(liX2, liY2))
                        {
                            continue;
                        }
                        // Worked trace: from page at 0, a non-page neighbour of luma 60 gets 1,
                        // the next such pixel gets 2, and a third is refused; moving left from 2
                        // onto a darker pixel gives -3, so at most four shadow steps follow, while
                        // shadow starting from page runs -1 to -6.
                        int liTo;
                        // Page only continues from page: a page-matching pixel reached from level
                        // 1, 2 or from shadow falls through to the later tests.
                        if (liLevel == 0 && fPage(liX2, liY2))
                        {
                            liTo = 0; // page hit
                        }
                        else if (fSandwiched(liX2, liY2))
                        {
                            continue; // in a gap from both sides: never page or shadow
                        }
                        else if (liLevel >= 0 && liLevel < 2 && UWPixelRules.Luma(pOBody.Get(liX2, liY2)) >= 50f)
                        {
                            liTo = liLevel + 1; // page grows a second pixel, across lighter shades
                        }
                        else if (!lbBand[liY2 * liWidth + liX2] && (liE == -1 || (liE == 0 && liLevel < 0)) && System.Math.Abs(liLevel) < 6 && fDarker(liX2, liY2))
                        {
                            // Shadow runs leftwards or vertically, at most six pixels.
                            liTo = -(System.Math.Abs(liLevel) + 1);
                        }
                        else
                        {
                            continue;
                        }
                        // Writing the depth before enqueuing marks the pixel gone, so it is never
                        // queued twice.
                        liDepth[liY2 * liWidth + liX2] = liTo;
                        lOOpen.Enqueue(liY2 * liWidth + liX2);
                    }
                }
            }

            void fShadowKept()
            {
                // Frees a darker, non-black pixel that lies between freed cells and the outline,
                // at distance two and then one from the black.
                for (int liS = 2; liS >= 1; liS--)
                {
                    lOFringe.Clear();
                    for (int liY = 1; liY < liHeight - 1; liY++)
                        for (int liX = 1; liX < liWidth - 1; liX++)
                            if (!fGone(liX, liY) && !fBlack(liX, liY) && fDarker(liX, liY))
                                for (int liD = 0; liD < 4; liD++)
                                {
                                    int liE = liD == 0 ? 1 : (liD == 1 ? -1 : 0), liF = liD == 2 ? 1 : (liD == 3 ? -1 : 0);
                                    // Worked case with s = 2 and direction right: black at x-2,
                                    // kept non-black x-1, pixel x, freed x+1; x goes in this pass,
                                    // then in the s = 1 pass x-1 has a freed neighbour with black
                                    // behind it, so it goes too if it is darker.
                                    int liPrev = liX - liE * liS, liPrev2 = liY - liF * liS;
                                    if (fGone(liX + liE, liY + liF) && fBlackAt(liPrev, liPrev2) && (liS == 1 || (!fBlackAt(liX - liE, liY - liF) && !fGone(liX - liE, liY - liF))))
                                    {
                                        lOFringe.Add(liY * liWidth + liX);
                                        break;
                                    }
                                }
                    foreach (int liSpot in lOFringe)
                        liDepth[liSpot] = -9;
                }

                lOFringe.Clear();
                // Last, any kept non-black interior pixel with outline on one side and a freed
                // pixel straight opposite is freed, darker or not, clearing one-pixel gaps against
                // the outline.
                for (int liY = 1; liY < liHeight - 1; liY++)
                    for (int liX = 1; liX < liWidth - 1; liX++)
                        if (!fGone(liX, liY) && !fBlack(liX, liY))
                            if ((fBlack(liX - 1, liY) && fGone(liX + 1, liY)) || (fBlack(liX + 1, liY) && fGone(liX - 1, liY)) || (fBlack(liX, liY - 1) && fGone(liX, liY + 1)) || (fBlack(liX, liY + 1) && fGone(liX, liY - 1)))
                                lOFringe.Add(liY * liWidth + liX);
                foreach (int liSpot in lOFringe)
                    liDepth[liSpot] = -9;
            }

            // Small, thin enclosed strips that are page or well below the page's
            // brightness are freed.
            void fEnclosedStrips()
            {
                // Components are 4-connected runs of kept, non-black pixels; lbSeen puts each
                // pixel in only one component.
                bool[] lbSeen = new bool[liDepth.Length];
                System.Collections.Generic.List<int> lOCells = new System.Collections.Generic.List<int>();
                for (int liStart = 0; liStart < liDepth.Length; liStart++)
                    if (!lbSeen[liStart] && liDepth[liStart] == Kept && !fBlack(liStart % liWidth, liStart / liWidth))
                    {
                        lOCells.Clear();
                        lbSeen[liStart] = true;
                        lOOpen.Enqueue(liStart);
                        int liMinX = int.MaxValue, liMaxX = int.MinValue, liMinY = int.MaxValue, liMaxY = int.MinValue;
                        bool lbPageReach = true;
                        while (lOOpen.Count > 0)
                        {
                            int liIndex = lOOpen.Dequeue(), liX = liIndex % liWidth, liY = liIndex / liWidth;
                            lOCells.Add(liIndex);
                            liMinX = System.Math.Min(liMinX, liX); liMaxX = System.Math.Max(liMaxX, liX);
                            liMinY = System.Math.Min(liMinY, liY); liMaxY = System.Math.Max(liMaxY, liY);
                            // A single cell that neither matches the page nor sits more than 20
                            // luma below it keeps the whole component.
                            lbPageReach &= fPage(liX, liY) || fBelowPage(liX, liY) > 20f;
                            for (int liD = 0; liD < 4; liD++)
                            {
                                int liX2 = liX + (liD == 0 ? 1 : (liD == 1 ? -1 : 0)), liY2 = liY + (liD == 2 ? 1 : (liD == 3 ? -1 : 0));
                                if (!fGone(liX2, liY2) && !fBlack(liX2, liY2) && !lbSeen[liY2 * liWidth + liX2])
                                {
                                    lbSeen[liY2 * liWidth + liX2] = true;
                                    lOOpen.Enqueue(liY2 * liWidth + liX2);
                                }
                            }
                        }
                        // Thin means the bounding box is at most 3 pixels across in its narrower
                        // direction; a 2 by 15 strip of 30 cells is freed, and a 4 by 4 block is
                        // not.
                        bool lbThin = System.Math.Min(liMaxX - liMinX + 1, liMaxY - liMinY + 1) <= 3;
                        if (lbPageReach && lbThin && lOCells.Count <= 40)
                            foreach (int liCell in lOCells)
                                liDepth[liCell] = -8;
                    }
            }

            void fSpecks()
            {
                // Two passes free the corners a first pass exposes.
                for (int liPass = 0; liPass < 2; liPass++)
                {
                    lOFringe.Clear();
                    for (int liY = 0; liY < liHeight; liY++)
                        for (int liX = 0; liX < liWidth; liX++)
                            if (!fGone(liX, liY))
                            {
                                // Neighbours outside the body count as freed, so a non-black pixel
                                // at a body corner, with five outside neighbours, is always freed.
                                int liCount = 0;
                                for (int liY2 = -1; liY2 <= 1; liY2++)
                                    for (int liX2 = -1; liX2 <= 1; liX2++)
                                        if (!(liX2 == 0 && liY2 == 0) && fGone(liX + liX2, liY + liY2))
                                            liCount++;
                                // Black pixels need six freed neighbours, others five.
                                if (liCount >= (fBlack(liX, liY) ? 6 : 5))
                                    lOFringe.Add(liY * liWidth + liX);
                            }
                    foreach (int liSpot in lOFringe)
                        liDepth[liSpot] = -9;
                }
            }

            UWData.UWPicture fLargestPiece()
            {
                // Piece labels start at 1, and 0 means freed or unlabelled; pieces are 8-connected
                // and include outline pixels, unlike the strip step.
                int[] lbPiece = new int[liDepth.Length];
                int liBest = 0, liBestSize = 0, liCount = 0;
                for (int liStart = 0; liStart < liDepth.Length; liStart++)
                    if (liDepth[liStart] == Kept && lbPiece[liStart] == 0)
                    {
                        int liSize = 0;
                        liCount++;
                        lbPiece[liStart] = liCount;
                        lOOpen.Enqueue(liStart);
                        while (lOOpen.Count > 0)
                        {
                            int liIndex = lOOpen.Dequeue(), liX = liIndex % liWidth, liY = liIndex / liWidth;
                            liSize++;
                            for (int liY2 = -1; liY2 <= 1; liY2++)
                                for (int liX2 = -1; liX2 <= 1; liX2++)
                                    if (liX + liX2 >= 0 && liY + liY2 >= 0 && liX + liX2 < liWidth && liY + liY2 < liHeight && liDepth[(liY + liY2) * liWidth + (liX + liX2)] == Kept && lbPiece[(liY + liY2) * liWidth + (liX + liX2)] == 0)
                                    {
                                        lbPiece[(liY + liY2) * liWidth + (liX + liX2)] = liCount;
                                        lOOpen.Enqueue((liY + liY2) * liWidth + (liX + liX2));
                                    }
                        }
                        // The strict comparison keeps the earliest piece in row-major order on a
                        // size tie; with no kept pixels liBest stays 0 and nothing is copied.
                        if (liSize > liBestSize)
                        {
                            liBestSize = liSize;
                            liBest = liCount;
                        }
                    }

                // Cells that are not copied keep whatever a new UWPicture holds; only kept pixels
                // are taken from the body.
                UWData.UWPicture lOResult = new UWData.UWPicture(liWidth, liHeight);
                for (int liY = 0; liY < liHeight; liY++)
                    for (int liX = 0; liX < liWidth; liX++)
                    {
                        int liPiece = lbPiece[liY * liWidth + liX];
                        // With pbLargestOnly false, every labelled pixel (that is, every kept
                        // pixel) is copied.
                        if (liPiece != 0 && (liPiece == liBest || !pbLargestOnly))
                        {
                            lOResult.Set(liX, liY, pOBody.Get(liX, liY));
                        }
                    }
                return lOResult;
            }

            // The order matters: the band must exist before the shadow fill reads it, and each
            // later step only tests pixels that the earlier ones left kept.
            fMarkBand();
            fPageAndShadow();
            fShadowKept();
            fEnclosedStrips();
            fSpecks();
            return fLargestPiece();
        }
    }
}
