/*
 * Builds the UW2 flask pictures out of flask textures. Picture 75 is the backdrop: it is
 * flood-cleared from its edges to index 0, and liquid slices are stacked on it up to the shown
 * level. A hit flash can hatch the slices, and a bubble frame with gloss picture 76 can be drawn
 * over the top slice. HatchedSlice hatches a single slice against the same cleared backdrop.
 * ToRgba turns the composed indices into colour bytes with the rows flipped and the alpha taken
 * from index 0. fPicture loads every picture, and a missing or malformed one comes back as null,
 * which callers either skip or treat as nothing to build.
 */
using UWDataImport.Presentation;

namespace UWDataImport.UWData {

    /// <summary>
    /// UW2 flasks and hit flash.
    /// </summary>
    public static class UWFlasksUw2 {

        public static UWTexture Compose(UWTextures pOTextures, int piFirst, int piLevel,
                bool pbHatch, int piBubbleFrame = -1) {

            // Without the backdrop there is nothing to compose on, so null is returned.
            UWTexture lOBack = fPicture(pOTextures, 75);
            if (lOBack == null) {
                return null;
            }
            int lIWidth = lOBack.Width;
            int lIHeight = lOBack.Height;

            // The indices are cloned so the backdrop texture's own indices stay untouched, because
            // fClearBackdrop writes zeros into this copy.
            byte[] lyFlask = (byte[]) lOBack.PaletteIndices.Clone();
            // The backdrop reached from the edges is cleared and never drawn over.
            bool[] lbCleared = fClearBackdrop(lyFlask, lIWidth, lIHeight);

            // The level is clamped to 0 to 12, so 15 draws 12 slices and -3 draws none. Slice i
            // uses picture piFirst + i, and a missing slice is skipped without stopping the slices
            // above it.
            int lILevel = System.Math.Max(0, System.Math.Min(12, piLevel));
            for (int lISlice = 0; lISlice < lILevel; lISlice++) {
                UWTexture lOSlice = fPicture(pOTextures, piFirst + lISlice);
                if (lOSlice == null) {
                    continue;
                }
                int lITop = SliceTop(lISlice);
                for (int lIRow = 0; lIRow < lOSlice.Height; lIRow++) {
                    int lIFlaskRow = lITop + lIRow;
                    if (lIFlaskRow < 0 || lIFlaskRow >= lIHeight) {
                        continue;
                    }
                    for (int lICol = 0; lICol < lOSlice.Width && lICol < lIWidth; lICol++) {
                        int lISliceIndex = lIRow * lOSlice.Width + lICol;
                        int lIFlaskIndex = lIFlaskRow * lIWidth + lICol;
                        // A slice pixel is copied only when it is non-zero and the flask pixel
                        // under it was not cleared, which keeps the liquid inside the flask's
                        // outline. With the hatch on, pixels on the grid get index 1 instead of
                        // their own.
                        if (lISliceIndex < lOSlice.PaletteIndices.Length && lOSlice.PaletteIndices[lISliceIndex] != 0
                                && !lbCleared[lIFlaskIndex]) {
                            lyFlask[lIFlaskIndex] =
                                pbHatch && IsHatched(lICol, lIFlaskRow) ? (byte) 1 : lOSlice.PaletteIndices[lISliceIndex];
                        }
                    }
                }
            }

            // Bubbles need a frame above 0, since frame 0 is the calm flask, and at least one
            // drawn slice to sit on.
            if (piBubbleFrame > 0 && lILevel > 0) {
                fDrawBubbles(pOTextures, lyFlask, lbCleared, lIWidth, lIHeight,
                    piFirst, lILevel, piBubbleFrame);
            }

            // The result is a new texture made from the backdrop and given the composed indices.
            UWTexture lOComposed = new UWTexture(lOBack);
            lOComposed.ReplaceIndices(0, lyFlask);
            return lOComposed;
        }

        // A rising bubble's four rows from the top of the flask's own level.
        private static void fDrawBubbles(UWTextures pOTextures, byte[] pyFlask, bool[] pbCleared,
                int piWidth, int piHeight, int piFirst, int piLevel, int piFrame) {
            // The bubble is picture piFirst + 13 + frame; for example, piFirst 10 and frame 3 give
            // picture 26.
            UWTexture lOBubble = fPicture(pOTextures,
                piFirst + 13 + piFrame);
            // The gloss is read at the flask row rather than the bubble row, so it lines up with
            // the whole flask.
            UWTexture lOGloss = fPicture(pOTextures, 76);
            // This is the top of the highest drawn slice: a level from 1 to 12 gives a slice from
            // 0 to 11.
            int lITop = SliceTop(piLevel - 1);
            const int lIBubbleRows = 4;
            for (int lIRow = 0; lIRow < lIBubbleRows; lIRow++) {
                int lIFlaskRow = lITop + lIRow;
                if (lIFlaskRow < 0 || lIFlaskRow >= piHeight) {
                    continue;
                }
                // Only the first 24 columns can take bubble pixels.
                for (int lICol = 0; lICol < 24 && lICol < piWidth; lICol++) {
                    int lIFlaskIndex = lIFlaskRow * piWidth + lICol;
                    if (pbCleared[lIFlaskIndex]) {
                        continue;// the cleared backdrop stays see-through
                    }

                    // The bubble frame first, then the gloss over it.
                    if (lOBubble != null && lIRow < lOBubble.Height && lICol < lOBubble.Width
                            && lOBubble.PaletteIndices[lIRow * lOBubble.Width + lICol] != 0) {
                        pyFlask[lIFlaskIndex] = lOBubble.PaletteIndices[lIRow * lOBubble.Width + lICol];
                    }
                    if (lOGloss != null && lIFlaskRow < lOGloss.Height && lICol < lOGloss.Width) {
                        byte lIGloss = lOGloss.PaletteIndices[lIFlaskRow * lOGloss.Width + lICol];
                        if (lIGloss != 0) {// opaque over the bubble, transparent elsewhere
                            pyFlask[lIFlaskIndex] = lIGloss;
                        }
                    }
                }
            }
        }
        
        /// <summary>The top scanline of flask slice <paramref name="piSlice"/>'s mark.</summary>
        public static int SliceTop(int piSlice) {
            // Reads the layout's LiquidY entry one past the slice, so slice 11 reads entry 12. For
            // example, an entry of 20 gives 199 - 20 - 132 = 47.
            return 199 - UWClassicLayoutUw2.Flasks.LiquidY[piSlice + 1] - 132;
        }

        /// <summary>The hash grid pattern: every third pixel along each diagonal.</summary>
        public static bool IsHatched(int piColumn, int piRow) {
            // For example, (2, 1) gives 3 % 3 = 0 and is hatched, while (1, 1) is not.
            return (piColumn + piRow) % 3 == 0;
        }

        /// <summary>
        /// Flask slice <paramref name="piSlice"/> for the hit flash: every pixel of the
        /// slice that falls in the hash grid, outside the cleared backdrop, becomes
        /// index 1.
        /// </summary>
        public static UWTexture HatchedSlice(UWTextures pOTextures, int piFirst, int piSlice) {
            // When either picture is missing, the slice comes back unchanged, and it may be null.
            UWTexture lOBack = fPicture(pOTextures, 75);
            UWTexture lOSlice = fPicture(pOTextures, piFirst + piSlice);
            if (lOBack == null || lOSlice == null) {
                return lOSlice;
            }

            int lIWidth = lOBack.Width;
            int lIHeight = lOBack.Height;

            // A clone is cleared, so the backdrop texture stays unchanged; only the returned mask
            // is used here.
            bool[] lbCleared = fClearBackdrop((byte[]) lOBack.PaletteIndices.Clone(), lIWidth, lIHeight);

            byte[] lyHatched = (byte[]) lOSlice.PaletteIndices.Clone();
            int lITop = SliceTop(piSlice);
            for (int lIRow = 0; lIRow < lOSlice.Height; lIRow++) {
                int lIFlaskRow = lITop + lIRow;
                if (lIFlaskRow < 0 || lIFlaskRow >= lIHeight) {
                    continue;
                }
                for (int lICol = 0; lICol < lOSlice.Width && lICol < lIWidth; lICol++) {
                    int lISliceIndex = lIRow * lOSlice.Width + lICol;
                    if (lISliceIndex >= lyHatched.Length || lyHatched[lISliceIndex] == 0) {
                        continue;
                    }
                    if (lbCleared[lIFlaskRow * lIWidth + lICol]) {
                        continue; // transparent, the world shows behind it
                    }
                    // The test uses the flask row, not the slice row, so the pattern lines up with
                    // the hatch that Compose draws.
                    if (IsHatched(lICol, lIFlaskRow)) {
                        lyHatched[lISliceIndex] = 1;
                    }
                }
            }

            UWTexture lOComposed = new UWTexture(lOSlice);
            lOComposed.ReplaceIndices(0, lyHatched);
            return lOComposed;
        }

        // --- The 16-bit pixels --------------------------------------------

        /// <summary>
        /// Flask indices to colour pixels, rows bottom-up, with every index-0 pixel
        /// see-through and every other one opaque.
        /// </summary>
        public static byte[] ToRgba(UWTexture pOFlask, UWColourFilter pOFilter) {
            // The bytes are read as four per pixel with alpha at offset 3. Index row r lands on
            // output row height - 1 - r.
            byte[] lyBgra = UWUploadPixels.FromTexture(pOFlask, pOFilter);
            byte[] lyIndices = pOFlask.PaletteIndices;
            int lIWidth = pOFlask.Width;
            int lIHeight = pOFlask.Height;
            for (int lIRow = 0; lIRow < lIHeight; lIRow++) {
                for (int lICol = 0; lICol < lIWidth; lICol++) {
                    int lIIndex = lIRow * lIWidth + lICol;
                    bool lbCleared = lIIndex < lyIndices.Length && lyIndices[lIIndex] == 0;
                    lyBgra[((lIHeight - 1 - lIRow) * lIWidth + lICol) * 4 + 3] = lbCleared ? (byte) 0 : (byte) 255;
                }
            }
            return lyBgra;
        }

        /// <summary>A flask picture, or null if the data does not carry it.</summary>
        private static UWTexture fPicture(UWTextures pOTextures, int piId) {
            if (pOTextures == null) {
                return null;
            }
            try {
                // Any exception while loading counts the same as a missing picture.
                UWTexture lOPicture = pOTextures.GetTextureByType(UWTexture.TextureTypes.FLASKS, piId);
                return lOPicture != null && lOPicture.PaletteIndices != null && lOPicture.Width > 0
                    && lOPicture.Height > 0 && lOPicture.PaletteIndices.Length >= lOPicture.Width * lOPicture.Height
                    ? lOPicture : null;
            } catch {
                return null;
            }
        }

        /// <summary>Flood-fills the backdrop from the edges and sets it to index 0.</summary>
        private static bool[] fClearBackdrop(byte[] pyIndices, int piWidth, int piHeight) {
            bool[] lbCleared = new bool[piWidth * piHeight];
            // The backdrop colour is taken from the top-left pixel. Only pixels of this exact
            // index, connected to an edge through the four neighbours, get cleared.
            byte lIEmpty = pyIndices[0];// the corner pixel holds the backdrop's index

            System.Collections.Generic.Stack<int> lOPending = new System.Collections.Generic.Stack<int>();
            // Every edge pixel is seeded. The corners go in twice, and the check at each pop skips
            // them the second time.
            for (int lICol = 0; lICol < piWidth; lICol++) {
                lOPending.Push(lICol);
                lOPending.Push((piHeight - 1) * piWidth + lICol);
            }
            for (int lIRow = 0; lIRow < piHeight; lIRow++) {
                lOPending.Push(lIRow * piWidth);
                lOPending.Push(lIRow * piWidth + piWidth - 1);
            }
            while (lOPending.Count > 0) {
                int lIOffset = lOPending.Pop();
                // A pixel already visited, or of another index, stops the fill there. So backdrop
                // pixels that the outline encloses stay as they are.
                if (lbCleared[lIOffset] || pyIndices[lIOffset] != lIEmpty) {
                    continue;
                }
                lbCleared[lIOffset] = true;

                int lIRow = lIOffset / piWidth;
                int lICol = lIOffset % piWidth;
                if (lICol > 0) {
                    lOPending.Push(lIOffset - 1);
                }
                if (lICol < piWidth - 1) {
                    lOPending.Push(lIOffset + 1);
                }
                if (lIRow > 0) {
                    lOPending.Push(lIOffset - piWidth);
                }
                if (lIRow < piHeight - 1) {
                    lOPending.Push(lIOffset + piWidth);
                }
            }
            // The cleared backdrop becomes index 0, which ToRgba makes see-through.
            for (int lIOffset = 0; lIOffset < lbCleared.Length; lIOffset++) {
                if (lbCleared[lIOffset]) {
                    pyIndices[lIOffset] = 0;
                }
            }
            return lbCleared;
        }
    }
}
