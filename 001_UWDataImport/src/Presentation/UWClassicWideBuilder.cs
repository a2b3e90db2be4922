using System;
using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport.Presentation {
    // Builds the wide frame straight from the classic main-frame picture: each row band is
    // shifted apart at its cuts and the gaps are grown from the band's own masonry.
    public static class UWClassicWideBuilder {
        // Wide-frame rows: the view band cut apart at the masonry discontinuities, so every row
        // shifts exactly like the compose pixels.
        public const int ClassicWideTopRows = 19;
        public const int ClassicWideLedgeTop = 128;
        public const int ClassicWideScrollTop = 168;
        public const int ClassicWideCameraLeft = 50;
        public const int ClassicWideCameraRight = 226;
        public const int ClassicWideCameraTop = 17;
        public const int ClassicWideCameraBottom = 138;

        // Row band of the classic view.
        private const int ViewBand = 1;

        private const uint ClassicWideSeed = 0xC0FFEE11u;

        public static int ClassicWideShiftX(int piX, int piY, int piExtra) {
            return UWClassicWideGeometry.Uw1.ShiftX(piX, piY, piExtra);
        }

        // Cut positions of a row band in the classic picture.
        public static int ClassicWideCut(int piRow, int piWhich) {
            return UWClassicWideGeometry.Uw1.Cut(piRow, piWhich);
        }

        /// <summary>
        /// The baked compass is only overlaid when the geometry covers the baked needle. Otherwise
        /// the disc is null and nothing is drawn over the frame.
        /// </summary>
        public static ClassicWideFrame Build(UWTextures pOTextures, int piExtra) {
            UWClassicWideGeometry aOGeometry = UWClassicWideGeometry.Of(pOTextures);
            UWTexture aOBakedCompass = aOGeometry.CoversBakedNeedle ? pOTextures.GetTextureByType(UWTexture.TextureTypes.COMPASS, 0) : null;
            return Compose(UWMainFrame.Picture(pOTextures), aOBakedCompass != null ? UWPicture.From(aOBakedCompass) : null, piExtra, aOGeometry);
        }

        // Build without the texture set: it builds from the main picture and the compass picture.
        public static ClassicWideFrame Compose(UWPicture pOMain, UWPicture pOCompassDisc, int piExtra, UWClassicWideGeometry pOGeometry = null) {
            // With no geometry given, the first game's geometry is used.
            UWClassicWideGeometry aOGeometry = pOGeometry ?? UWClassicWideGeometry.Uw1;
            UWPicture aOMain = pOMain;
            // A negative extra is treated as zero. Left is the floor of half the extra, so an
            // extra of 45 gives a left of 22.
            int aiExtra = Math.Max(0, piExtra);
            int aiLeft = aiExtra / 2;
            int aiOutWidth = aOMain.Width + aiExtra;
            int aiOutHeight = aOMain.Height;
            UWPicture aOOut = new UWPicture(aiOutWidth, aiOutHeight);
            UWMask aOKnown = new UWMask(aiOutWidth, aiOutHeight);
            // Rows cut apart at the masonry discontinuities (geometry data), so every row shifts
            // exactly like the compose pixels.
            int[] aaiYs = { 0, aOGeometry.TopRows, aOGeometry.LedgeTop, aOGeometry.ScrollTop, aiOutHeight };
            UWSeededRandom aORandom = new UWSeededRandom(ClassicWideSeed);

            // The stripes are the consecutive row ranges between the entries of aaiYs. Cuts and
            // Sources are indexed per stripe, so each needs one entry per stripe. A stripe whose
            // bounds are out of order has no rows.
            for (int aiStripe = 0; aiStripe < aaiYs.Length - 1; aiStripe++) {
                int aiY0 = aaiYs[aiStripe];
                int aiY1 = aaiYs[aiStripe + 1];
                int[] aaiCuts = aOGeometry.Cuts[aiStripe];
                int aiSegments = aaiCuts.Length;
                for (int aiY = aiY0; aiY < aiY1; aiY++) {
                    // Segment index n means n cuts lie at or left of the pixel, and the pixel
                    // moves right by Share(extra, n, cut count). Cuts must be ascending, because
                    // the counting loop stops at the first cut it has not passed.
                    int aiLeftCut = aaiCuts[0];
                    int aiRightCut = aaiCuts[aiSegments - 1];
                    // In the view band the outer cuts close in to the row's first and last hole
                    // pixels.
                    if (aiStripe == ViewBand) {
                        // Only the two outer cuts close in, and only the per-row shift uses them.
                        // In a row with no hole pixel, both outer cuts meet at the original right
                        // cut.
                        while (aiLeftCut < aiRightCut && !aOGeometry.IsHolePixel(aOMain.Get(aiLeftCut, aiY))) {
                            aiLeftCut++;
                        }
                        while (aiRightCut > aiLeftCut && !aOGeometry.IsHolePixel(aOMain.Get(aiRightCut - 1, aiY))) {
                            aiRightCut--;
                        }
                    }
                    for (int aiX = 0; aiX < aOMain.Width; aiX++) {
                        int aiSegment = 0;
                        while (aiSegment < aiSegments && aiX >= (aiSegment == 0 ? aiLeftCut : (aiSegment == aiSegments - 1 ? aiRightCut : aaiCuts[aiSegment]))) {
                            aiSegment++;
                        }
                        int aiShift = aiX + UWClassicWideGeometry.Share(aiExtra, aiSegment, aiSegments);
                        aOOut.Set(aiShift, aiY, aOMain.Get(aiX, aiY));
                        // Output columns no source pixel lands on stay unknown. These are the gaps
                        // the growing step fills.
                        aOKnown[aiShift, aiY] = true;
                    }
                }
                // Grow each segment's gap strip from the stripe's source columns, clipped to the
                // stripe's rows.
                int[] aaiSources = aOGeometry.Sources[aiStripe];
                // A stripe without source ranges keeps its gaps ungrown.
                if (aaiSources.Length != 0) {
                    for (int aiSegment = 0; aiSegment < aiSegments; aiSegment++) {
                        int aiShiftFrom = UWClassicWideGeometry.Share(aiExtra, aiSegment, aiSegments);
                        // The gap position uses the geometry's own cut, not the row-narrowed one.
                        // Segment i's gap starts at cut i plus its shift and is as wide as the
                        // difference between the next cumulative share and this one.
                        int aiAt = aaiCuts[aiSegment] + aiShiftFrom;
                        int aiCount = UWClassicWideGeometry.Share(aiExtra, aiSegment + 1, aiSegments) - aiShiftFrom;
                        fGrowClassicWideStrip(aOOut, aOKnown, aOMain, aiAt, aiCount, aiY0, aiY1, aaiSources, aORandom);
                    }
                }
            }

            if (pOCompassDisc != null) {
                // Drawn after every gap is grown, so the disc covers grown pixels. Its x moves by
                // the geometry's shift at that point.
                aOOut.Overlay(pOCompassDisc, 112 + aOGeometry.ShiftX(112, 131, aiExtra), 131);
            }

            // The hole spans the widened view; everything connected to its center that reads as
            // hole inside the camera bounds is cleared.
            UWRectInt aOHole = new UWRectInt(aOGeometry.Hole.X, aOGeometry.Hole.Y, aOGeometry.Hole.Width + aiExtra, aOGeometry.Hole.Height);
            // The flood seed is the row-major index of the widened hole's center.
            int aiSeedAt = (aOHole.Y + aOHole.Height / 2) * aiOutWidth + aOHole.X + aOHole.Width / 2;
            // The flood spreads only through hole-reading pixels connected to the center, inside
            // the camera box widened right by the extra.
            UWMask aOHoleRegion = UWMask.Flood(aiOutWidth, aiOutHeight, new int[] { aiSeedAt }, (piX, piY) => piX >= aOGeometry.CameraLeft && piX < aOGeometry.CameraRight + aiExtra && piY >= aOGeometry.CameraTop && piY < aOGeometry.CameraBottom && aOGeometry.IsHolePixel(aOOut.Get(piX, piY)));
            UWPixelOps.Clear(aOOut, aOHoleRegion);
            UWPixelOps.MakeOpaque(aOOut, aOHoleRegion);

            return new ClassicWideFrame { Picture = aOOut, Extra = aiExtra, Left = aiLeft, Hole = aOHole };
        }

        // One gap strip ([piAt, piAt+piCount)) grown from the stripe's source column ranges
        // (start/end pairs in piSources).
        private static void fGrowClassicWideStrip(UWPicture pOOut, UWMask pOKnown, UWPicture pOMain, int piAt, int piCount, int piY0, int piY1, int[] piSources, UWSeededRandom pORandom) {
            // A zero-width gap, which happens when two shares are equal, needs no growing.
            if (piCount <= 0) {
                return;
            }
            // Per row, rust source pixels may only be used where rust dominates the row's sources.
            List<int> aOSourceList = new List<int>();
            // Sources come as [start, end) pairs, and overlapping pairs add the same column more
            // than once.
            for (int aiPair = 0; aiPair < piSources.Length; aiPair += 2) {
                for (int aiSourceX = piSources[aiPair]; aiSourceX < piSources[aiPair + 1]; aiSourceX++) {
                    aOSourceList.Add(aiSourceX);
                }
            }
            int[] aaiSources = aOSourceList.ToArray();
            int aiSpan = piY1 - piY0;
            // The mask is indexed by the row offset from piY0, and only source columns are ever
            // set.
            UWMask aORustSource = new UWMask(pOMain.Width, aiSpan);
            for (int aiSourceRow = 0; aiSourceRow < aiSpan; aiSourceRow++) {
                int aiRust = 0;
                foreach (int aiSourceX in aaiSources) {
                    if (UWPixelRules.IsRust(pOMain.Get(aiSourceX, piY0 + aiSourceRow))) {
                        aiRust++;
                    }
                }
                // A row counts as rust only above 60 % rust sources. With 10 source columns, 7
                // rust gives 70 > 60 and counts; 6 gives 60 > 60 and does not.
                bool abRowRust = aiRust * 10 > aaiSources.Length * 6;
                foreach (int aiSourceX in aaiSources) {
                    // In a rust row every source pixel may be used. Otherwise only non-rust source
                    // pixels may.
                    aORustSource[aiSourceX, aiSourceRow] = abRowRust || !UWPixelRules.IsRust(pOMain.Get(aiSourceX, piY0 + aiSourceRow));
                }
            }
            UWTextureSynth.GrowFrom(pOOut, pOKnown, piAt, piAt + piCount, piY0, piY1, piY0, piY1, pOMain, aORustSource, piY0, aaiSources, 4, pORandom);
        }

        public static readonly UWRectInt ClassicWideHole = UWClassicLayout.ClassicWide.Hole;

        public sealed class ClassicWideFrame {
            public UWPicture Picture;
            public int Extra;
            public int Left;
            public UWRectInt Hole;
        }
    }
}
