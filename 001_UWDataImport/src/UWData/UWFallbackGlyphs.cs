using System;

namespace UWDataImport.UWData
{
	/// <summary>
	/// Supplies miscellaneous glyphs to <see cref="UWFont"/> from the image fonts's glyphs.
    /// This class handles placement and scaling, not glyph extraction or the renderer
	/// </summary>
	public static class UWFallbackGlyphs {
        public const float DefaultCapRatio = 0.7f;
        public const int MaxFreeColumns = 2;
	
	// --- Method: CapitalRows -----------------------------------------------

        /// <summary>
        /// The rows of the 'H' that belongs to the text font itself, not the image one.
        /// A font without its own 'H', or with a blank one, falls back to the whole row
        /// height.
        /// </summary>
        public static void CapitalRows(UWFont pOFont, out int piTop, out int piBaseline) {
            piTop = 0;
            // Without a measurable H, the caps span the whole row: Height 10 gives top 0 and
            // baseline 9.
            piBaseline = pOFont.Height > 1 ? pOFont.Height - 1 : pOFont.Height;

            UWFont.Glyph lOCapital;
            if (!pOFont.TryGetOwnGlyph('H', out lOCapital) || lOCapital.Pixels == null || lOCapital.Width <= 0) {
                return;
            }
            int lIFirst = -1;
            int lILast = -1;
            // This assumes the H has Height rows of Width pixels each. Ink below row Height is
            // never read.
            for (int lIRow = 0; lIRow < pOFont.Height; lIRow++) {
                for (int lIColumn = 0; lIColumn < lOCapital.Width; lIColumn++) {
                    if (lOCapital.Pixels[lIRow * lOCapital.Width + lIColumn] != 0) {
                        if (lIFirst < 0) {
                            lIFirst = lIRow;
                        }
                        lILast = lIRow;
                    }
                }
            }
            if (lIFirst < 0) {// a blank H measures nothing
                return;
            }
            piTop = lIFirst;
            piBaseline = lILast + 1;// the row the capital letters sit on
        }

        /// <summary>
        /// The image font's starting size: the text font's own caps-height divided by the
        /// cap ratio, rounded, and at least 1.
        /// </summary>
        public static int StartSize(UWFont pOFont, float pfCapRatio) {
            int lITop;
            int lIBaseline;
            CapitalRows(pOFont, out lITop, out lIBaseline);
            // Ratios outside 0.05–2 fall back to 0.7. For example, caps rows 2 to 9 span 7, and 7
            // / 0.7 gives 10.
            float lfRatio = pfCapRatio > 0.05f && pfCapRatio < 2f ? pfCapRatio : DefaultCapRatio;

            return Math.Max(1, (int) Math.Round((lIBaseline - lITop) / lfRatio, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Produce a glyph to fit <paramref name="pOFont"/>, or nothing if there is nothing
        /// to fit it with.
        /// </summary>
        public static bool Build(UWFont pOFont, float pfCapRatio,
                Func<int, UWRasterGlyph> pRasterAt, out UWFont.Glyph pOGlyph, int piCode = -1) {
            pOGlyph = default(UWFont.Glyph);
            if (pOFont == null || !pOFont.IsLoaded || pOFont.Height <= 0 || pRasterAt == null) {
                return false;
            }

            int lITop;
            int lIBaseline;
            CapitalRows(pOFont, out lITop, out lIBaseline);

            UWRasterGlyph lORaster = default(UWRasterGlyph);
            int lISize = StartSize(pOFont, pfCapRatio);
            // A size that is not found ends the build with false. If every size down to 1 is too
            // tall, lISize ends at 0 with the size-1 raster kept, and Place drops its rows past
            // the bottom.
            for (; lISize >= 1; lISize--) {
                lORaster = pRasterAt(lISize);
                if (!lORaster.Found) {
                    return false;
                }
                // a raster taller than the row is tried again one size smaller
                if (lORaster.Height <= pOFont.Height) {
					break;
                }
            }

            // If the size picked drew nothing, try a few larger sizes that still fit.
            for (int lISize2 = lISize + 1; !fHasInk(lORaster) && lORaster.Width > 0 && lISize2 <= lISize + MaxFreeColumns; lISize2++) {
                UWRasterGlyph lOLarger = pRasterAt(lISize2);
                if (lOLarger.Found && lOLarger.Height <= pOFont.Height && fHasInk(lOLarger)) {
                    lORaster = lOLarger;
                }
            }

            pOGlyph = Place(pOFont, lIBaseline, lORaster, piCode);
            return true;
        }
        
        private static bool fHasInk(UWRasterGlyph pOGlyph) {
            if (pOGlyph.Pixels == null) {
                return false;
            }
            foreach (byte lIPixel in pOGlyph.Pixels) {
                if (lIPixel != 0) {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Centre a glyph on the row its text belongs on.
        /// </summary>
        public static UWFont.Glyph Place(UWFont pOFont, int piBaseline,
                UWRasterGlyph pOGlyph, int piCode = -1) {
            int lIHeight = pOFont.Height;

            bool lbInk = pOGlyph.Width > 0 && pOGlyph.Height > 0 && pOGlyph.Pixels != null
                && pOGlyph.Pixels.Length >= pOGlyph.Width * pOGlyph.Height;

            // A negative bearing is clamped, so ink never starts left of column 0.
            int lIPastLeft = Math.Max(0, pOGlyph.BearingX);
            int lIPastRight = lIPastLeft + pOGlyph.Width;

            // a Latin letter keeps a little airspace after it;
            // a CJK keeps its own for advance.
            int lIAdvance = piCode < 0 || piCode > 0xFFFF || UWLanguageFont.IsCjk((char) piCode)
                ? pOGlyph.Advance
                : Math.Min(pOGlyph.Advance, lIPastRight + 2);

            // The width is always at least one column past the ink: advance 7 with ink ending at 8
            // gives width 9. A glyph without ink gets its advance, at least 1.
            int lIWidth = lbInk ? Math.Max(lIAdvance, lIPastRight + 1) : Math.Max(1, pOGlyph.Advance);

            byte[] lbPixels = new byte[lIWidth * lIHeight];

            if (lbInk) {
                // With baseline 9 and BearingY 7 the top is row 2. A raster that fits is clamped
                // into the row, so it is never cut.
                int lITop = piBaseline - pOGlyph.BearingY;
                if (pOGlyph.Height <= lIHeight) {
                    lITop = Math.Min(Math.Max(lITop, 0), lIHeight - pOGlyph.Height);
                }
                for (int lIRow = 0; lIRow < pOGlyph.Height; lIRow++) {
                    int lITarget = lITop + lIRow;
                    if (lITarget < 0 || lITarget >= lIHeight) {
                        continue;
                    }
                    for (int lICol = 0; lICol < pOGlyph.Width; lICol++) {
                        if (pOGlyph.Pixels[lIRow * pOGlyph.Width + lICol] != 0) {
                            // The output holds coverage 0 or 1, not the raster's intensity.
                            lbPixels[lITarget * lIWidth + lIPastLeft + lICol] = 1;
                        }
                    }
                }
            }
            return new UWFont.Glyph { Width = lIWidth, Pixels = lbPixels };
        }
    }
}
