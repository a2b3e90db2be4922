/*
 * Builds the compass pictures cut from the main frame. Build hands off to the game's layout; the
 * UW1 path crops the frame to the disc mask, lays the compass stone on top, then fills the mask's
 * 'F' pixels. Top-edge fill pixels copy a nearby edge pixel; the rest are filled by patch matching
 * against bright wood in the disc's top rows, best-surrounded first. The UW2 path crops a recess
 * mask. It also composites face-plus-needle frames into one box that is the union of every placed
 * picture, so all steps share an offset. Both disc paths pad the result and can add a black
 * outline.
 */
using System;
using UWDataImport.UWData;

namespace UWDataImport.Presentation {
    public static class UWCompassDiscBuilder {
        public const int CompassDiscX = 106;
        public const int CompassDiscY = 131;
        /// <summary>
        /// Only this many rows from the top of the disc are searched for open wood source pixels.
        /// </summary>
        private const int CompassDiscTopRows = 26;
        /// <summary>
        /// Fixed seed for the random choice among the best patch matches in the disc fill.
        /// </summary>
        private const uint CompassDiscSeed = 0x5BD1E995u;
        public const int Uw2DiscPad = 1;
        private const int Uw2Faces = 4;
        private const int Uw2FaceX = 94;
        private const int Uw2FaceY = 148;
        private const int Uw2NeedleX = 120;
        private const int Uw2NeedleY = 43;

        // Each game's layout builds its own compass disc.
        public static UWPicture Build(UWTextures pOTextures, bool pbOutline) {
            return UWGameProfiles.LayoutOf(pOTextures).BuildCompassDisc(pOTextures, pbOutline);
        }

        public static UWPicture BuildUw1(UWTextures pOTextures, bool pbOutline) {
            UWTexture aOCompass = pOTextures.GetTextureByType(UWTexture.TextureTypes.COMPASS, 0);
            // With no compass texture 0, the disc is built without the stone overlay.
            return Compose(UWMainFrame.Picture(pOTextures), aOCompass != null ? UWPicture.From(aOCompass) : null, pbOutline);
        }

        // No texture set needed: main frame + disc mask (+ optional compass stone).
        public static UWPicture Compose(UWPicture pOMain, UWPicture pOStone, bool pbOutline) {
            UWMaskText aOText = UWHudMasks.CompassDisc;
            int aiWidth = aOText.Width;
            int aiHeight = aOText.Height;
            // Mask characters: '.' is outside the disc and becomes transparent, 'F' is a pixel to
            // synthesize, and any other character keeps the cropped color as known.
            UWPicture aOCrop = pOMain.Crop(aOText.Place);
            if (pOStone != null) {
                // The compass stone goes over the crop.
                aOCrop.Overlay(pOStone, 5, 0);
            }
            UWMask aOKnown = new UWMask(aiWidth, aiHeight);
            // Both lists hold flat indices y * width + x into the crop.
            System.Collections.Generic.List<int> aOSynth = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> aOOpen = new System.Collections.Generic.List<int>();
            for (int aiY = 0; aiY < aiHeight; aiY++) {
                for (int aiX = 0; aiX < aiWidth; aiX++) {
                    char aiKind = aOText.At(aiX, aiY);
                    UWColor32 aOPixel = aOCrop.Get(aiX, aiY);
                    if (aiKind == '.') {
                        aOCrop.Set(aiX, aiY, UWPixelOps.Transparent);
                    } else {
                        aOCrop.Set(aiX, aiY, UWPixelOps.Opaque(aOPixel));
                        if (aiKind == 'F') {
                            aOSynth.Add(aiY * aiWidth + aiX);
                        } else {
                            aOKnown[aiX, aiY] = true;
                        }
                    }
                }
            }
            // Source candidates are 'X' pixels in the top rows that are not on the top edge and
            // whose UWPixelRules.Sum is at least 150.
            for (int aiY = 0; aiY < CompassDiscTopRows; aiY++) {
                for (int aiX = 0; aiX < aiWidth; aiX++) {
                    UWColor32 aOWood = aOCrop.Get(aiX, aiY);
                    if (aOText.Is(aiX, aiY, 'X') && !fCompassDiscEdge(aiX, aiY) && UWPixelRules.Sum(aOWood) >= 150) {
                        aOOpen.Add(aiY * aiWidth + aiX);
                    }
                }
            }
            // Iterates a copy because matching pixels are removed from aOSynth inside the loop.
            foreach (int aiIndex in aOSynth.ToArray()) {
                int aiX = aiIndex % aiWidth;
                int aiY = aiIndex / aiWidth;
                // A fill pixel on the disc's top edge takes the color of the nearest 'X' edge
                // pixel beside it.
                if (fCompassDiscEdge(aiX, aiY)) {
                    int aiSource = -1;
                    // Searches outward by distance, left before right, over the rows just above,
                    // on and below; the first edge 'X' pixel found stops the search. Example: for
                    // a fill pixel at (10,0) with edge pixels at (8,0) and (12,0), radius 2 finds
                    // (8,0) first.
                    for (int aiRadius = 1; aiRadius < aiWidth && aiSource < 0; aiRadius++) {
                        foreach (int aiSide in new int[] { -1, 1 }) {
                            int aiScanX = aiX + aiSide * aiRadius;
                            for (int aiScanY = Math.Max(0, aiY - 1); aiScanY <= Math.Min(aiHeight - 1, aiY + 1) && aiSource < 0; aiScanY++) {
                                if (aiScanX >= 0 && aiScanX < aiWidth && aOText.Is(aiScanX, aiScanY, 'X') && fCompassDiscEdge(aiScanX, aiScanY)) {
                                    aiSource = aiScanY * aiWidth + aiScanX;
                                }
                            }
                        }
                    }
                    if (aiSource >= 0) {
                        aOCrop.Set(aiX, aiY, aOCrop.Get(aiSource % aiWidth, aiSource / aiWidth));
                    }
                    // Marked known even when no source was found, so it keeps its own opaque
                    // cropped color and is never synthesized.
                    aOKnown[aiX, aiY] = true;
                    aOSynth.Remove(aiIndex);
                }
            }
            UWSeededRandom aORandom = new UWSeededRandom(CompassDiscSeed);
            // Three-slot cost and position buffers, reused for every synthesized pixel.
            long[] aalCosts = new long[3];
            int[] aaiPositions = new int[3];
            // Each pass fills every remaining pixel that shares the highest known-neighbour count.
            // At least one pixel reaches that count, so each pass shrinks the list and the loop
            // ends.
            while (aOSynth.Count > 0) {
                int aiMost = -1;
                foreach (int aiIndex in aOSynth) {
                    aiMost = Math.Max(aiMost, aOKnown.CountAround(aiIndex % aiWidth, aiIndex / aiWidth));
                }
                // FindAll makes its list before any pixel of this pass is filled, so counts
                // changed during the pass only take effect in the next pass.
                foreach (int aiIndex in aOSynth.FindAll(aiAt => aOKnown.CountAround(aiAt % aiWidth, aiAt / aiWidth) == aiMost)) {
                    int aiX = aiIndex % aiWidth;
                    int aiY = aiIndex / aiWidth;
                    int aiMatches = 0;
                    foreach (int aiOpen in aOOpen) {
                        int aiOpenX = aiOpen % aiWidth;
                        int aiOpenY = aiOpen / aiWidth;
                        long aiCost;
                        // Sources are limited to 6 rows above or below the target; MatchCost
                        // compares a window of size 3 and reports whether a cost was produced.
                        if (Math.Abs(aiOpenY - aiY) <= 6 && UWTextureSynth.MatchCost(aOCrop, aOKnown, aiX, aiY, 0, aiHeight, aOCrop, aOKnown, 0, aiOpenX, aiOpenY, 3, out aiCost)) {
                            UWTextureSynth.PickBest3(aalCosts, aaiPositions, ref aiMatches, aiCost, aiOpen);
                        }
                    }
                    // With no usable match the pixel keeps its cropped color but still becomes
                    // known.
                    if (aiMatches > 0) {
                        int aiSource = UWTextureSynth.PickOne(aaiPositions, aiMatches, aORandom);
                        aOCrop.Set(aiX, aiY, aOCrop.Get(aiSource % aiWidth, aiSource / aiWidth));
                    }
                    aOKnown[aiX, aiY] = true;
                    aOSynth.Remove(aiIndex);
                }
            }
            // Padding leaves room for the outline; the second amount is 0 here, whereas ComposeUw2
            // pads 1 on every side.
            UWPicture aOFrame = UWPixelOps.Pad(aOCrop, 1, 0, 1, 1);
            if (!pbOutline) {
                return aOFrame;
            }
            {
                // Outline reads from this copy, so pixels it blackens do not change which pixels
                // count as transparent or opaque.
                UWPicture aOShape = UWPixelOps.Copy(aOFrame);
                UWPixelOps.Outline(aOFrame, (piX, piY) => aOShape.Get(piX, piY).A == 0, (piX, piY) => piX >= 0 && piY >= 0 && piX < aOShape.Width && piY < aOShape.Height && aOShape.Get(piX, piY).A != 0, UWPixelOps.Black);
                return aOFrame;
            }
        }

        // A disc pixel with transparency (or the top border) right above it.
        private static bool fCompassDiscEdge(int piX, int piY) {
            // True for a non-'.' pixel whose row is 0 or whose pixel directly above is '.'.
            return !UWHudMasks.CompassDisc.Is(piX, piY, '.') && (piY == 0 || UWHudMasks.CompassDisc.Is(piX, piY - 1, '.'));
        }

        // The compass arrow under a disc-space point, or -1.
        public static int CompassDiscArrowAt(int piX, int piY) {
            // Disc space is offset to the screen, and the Y is flipped against 199. Example: (0,0)
            // maps to screen (106, 68). The first arrow whose area contains the point wins.
            int aiScreenX = CompassDiscX + piX;
            int aiScreenY = 199 - (CompassDiscY + piY);
            for (int aiArrow = 0; aiArrow < UWDataImport.UWData.UWClickRules.EasyArrows.Length; aiArrow++) {
                if (UWDataImport.UWData.UWClickRules.EasyArrows[aiArrow].Contains(aiScreenX, aiScreenY)) {
                    return aiArrow;
                }
            }
            return -1;
        }

        // --- UW2 ---------------------------------------------------------

        public static UWPicture BuildUw2(UWTextures pOTextures, bool pbOutline) {
            return ComposeUw2(UWMainFrame.Picture(pOTextures), pbOutline);
        }

        // UW2's compass recess: the main frame cropped to the recess mask, transparent outside it.
        public static UWPicture ComposeUw2(UWPicture pOMain, bool pbOutline) {
            UWMaskText aOText = UWHudMasks.CompassRecessUw2;
            UWPicture aOCrop = pOMain.Crop(aOText.Place);
            // Made opaque first so only the '.' pixels of the recess mask end up transparent.
            UWPixelOps.MakeOpaque(aOCrop);
            UWPixelOps.Clear(aOCrop, aOText.Where('.'));
            UWPicture aOFrame = UWPixelOps.Pad(aOCrop, 1, 1, 1, 1);
            if (!pbOutline) {
                return aOFrame;
            }
            UWPicture aOShape = UWPixelOps.Copy(aOFrame);
            UWPixelOps.Outline(aOFrame, (piX, piY) => aOShape.Get(piX, piY).A == 0, (piX, piY) => piX >= 0 && piY >= 0 && piX < aOShape.Width && piY < aOShape.Height && aOShape.Get(piX, piY).A != 0, UWPixelOps.Black);
            return aOFrame;
        }

        // Screen position of a UW2 compass picture: pictures 0..3 are the faces, the rest the
        // needle at each animation step.
        private static void fUw2PictureAt(int piPicture, out int piX, out int piY) {
            // All four faces share one position; only needles move.
            if (piPicture < Uw2Faces) {
                piX = Uw2FaceX;
                piY = Uw2FaceY;
                return;
            }
            int aiStep = piPicture - Uw2Faces;
            // Needle offsets are indexed by animation step, and the Y is flipped against 199 like
            // the disc arrows.
            piX = Uw2NeedleX + UWDataImport.UWData.UWClassicLayoutUw2.Compass.NeedleX[aiStep];
            piY = 199 - (Uw2NeedleY + UWDataImport.UWData.UWClassicLayoutUw2.Compass.NeedleY[aiStep]);
        }

        private static UWTexture fUw2Picture(UWTextures pOTextures, int piPicture) {
            // A thrown lookup, a null result or a texture with zero width or height all count as
            // missing.
            try {
                UWTexture aOTexture = pOTextures != null ? pOTextures.GetTextureByType(UWTexture.TextureTypes.COMPASS, piPicture) : null;
                return aOTexture != null
                    && aOTexture.Width > 0 && aOTexture.Height > 0
                    ? aOTexture : null;
            } catch {
                return null;
            }
        }

        // The union of every placed compass picture, so each composited frame keeps a fixed
        // offset. A missing picture yields a zero box - callers just skip.
        public static UWRectInt Uw2CompassBox(UWTextures pOTextures) {
            // Bounds start inverted so the first picture sets them through Min/Max.
            int aiLeft = int.MaxValue;
            int aiTop = int.MaxValue;
            int aiRight = int.MinValue;
            int aiBottom = int.MinValue;
            // Four faces plus one needle picture per animation step.
            for (int aiPicture = 0; aiPicture < Uw2Faces + UWDataImport.UWData.UWClassicLayoutUw2.Compass.NeedleX.Length; aiPicture++) {
                UWTexture aOTex = fUw2Picture(pOTextures, aiPicture);
                if (aOTex == null) {
                    // A single missing picture gives a zero-size box at the face position instead
                    // of a partial union.
                    return new UWRectInt(Uw2FaceX, Uw2FaceY, 0, 0);
                }
                fUw2PictureAt(aiPicture, out int aiX, out int aiY);
                aiLeft = Math.Min(aiLeft, aiX);
                aiTop = Math.Min(aiTop, aiY);
                aiRight = Math.Max(aiRight, aiX + aOTex.Width);
                aiBottom = Math.Max(aiBottom, aiY + aOTex.Height);
            }
            return new UWRectInt(aiLeft, aiTop, aiRight - aiLeft, aiBottom - aiTop);
        }

        public static UWPicture ComposeUw2Compass(UWTextures pOTextures, int piStep, bool pbFreed) {
            // The face for the step, then the needle at that step. Freed keeps only the face's
            // cross and the needle's tips; every other pixel turns transparent.
            UWRectInt aOBox = Uw2CompassBox(pOTextures);
            // An empty box means a picture was missing, so no frame is made.
            if (aOBox.Width <= 0 || aOBox.Height <= 0) {
                return null;
            }
            int aiStepCount = UWDataImport.UWData.UWClassicLayoutUw2.Compass.NeedleX.Length;
            // Wraps any step, negative ones too, into range; with a count of 8, -1 gives 7 and 9
            // gives 1.
            int aiStep = ((piStep % aiStepCount) + aiStepCount) % aiStepCount;
            UWPicture aOOut = new UWPicture(aOBox.Width, aOBox.Height);
            // The face cycles with the step's low two bits; the needle is drawn after it, so it
            // lies on top.
            int[] aaiPictures = { aiStep & 3, Uw2Faces + aiStep };
            foreach (int aiPicture in aaiPictures) {
                UWPicture aOPic = UWPicture.FromOpaque(fUw2Picture(pOTextures, aiPicture));
                bool[] aabKeep = null;
                if (pbFreed) {
                    if (aiPicture < Uw2Faces) {
                        // The freed face keeps only its cross; needle pictures keep only tip
                        // pixels.
                        aabKeep = CompassCrossMask(aOPic.Pixels, aOPic.Width, aOPic.Height);
                    } else {
                        aabKeep = new bool[aOPic.Pixels.Length];
                        for (int aiIndex = 0; aiIndex < aabKeep.Length; aiIndex++) {
                            aabKeep[aiIndex] = CompassTipKeeps(aOPic.Pixels[aiIndex]);
                        }
                    }
                    for (int aiIndex = 0; aiIndex < aabKeep.Length; aiIndex++) {
                        if (!aabKeep[aiIndex]) {
                            aOPic.Pixels[aiIndex] = UWPixelOps.Transparent;
                        }
                    }
                }
                fUw2PictureAt(aiPicture, out int aiPlacedX, out int aiPlacedY);
                // Placed relative to the union box, so each step's frame lines up with the others.
                aOOut.Overlay(aOPic, aiPlacedX - aOBox.X, aiPlacedY - aOBox.Y);
            }
            return aOOut;
        }

        // The face's cross: its largest reddish component, plus the pure black pixels touching it.
        public static bool[] CompassCrossMask(UWColor32[] pyPixels, int piWidth, int piHeight) {
            int aiSize = piWidth * piHeight;
            UWMask aOCross = new UWMask(piWidth, piHeight);
            for (int aiIndex = 0; aiIndex < aiSize; aiIndex++) {
                // Reddish means visible with red exceeding blue by more than 0x19.
                aOCross.Bits[aiIndex] = pyPixels[aiIndex].A > 0 && pyPixels[aiIndex].R - pyPixels[aiIndex].B > 0x19;
            }
            UWMask aOTop = aOCross.Largest(false);
            bool[] aabKeep = new bool[aiSize];
            for (int aiY = 0; aiY < piHeight; aiY++) {
                for (int aiX = 0; aiX < piWidth; aiX++) {
                    int aiIndex = aiY * piWidth + aiX;
                    // Pure black pixels count only when next to the largest reddish component, so
                    // black elsewhere on the face is dropped.
                    aabKeep[aiIndex] = aOTop.Bits[aiIndex] || (UWPixelRules.IsPureBlack(pyPixels[aiIndex]) && aOTop.AnyAround(aiX, aiY));
                }
            }
            return aabKeep;
        }

        // A needle tip pixel worth keeping: strong red, or pure black.
        public static bool CompassTipKeeps(UWColor32 pOPixel) {
            // Example: red 200, green 120 is kept (200 > 100, difference 80 > 50); red 90 is
            // dropped unless the pixel is pure black.
            return pOPixel.A > 0 && (UWPixelRules.IsPureBlack(pOPixel) || (pOPixel.R > 100 && pOPixel.R - pOPixel.G > 50));
        }
    }
}
