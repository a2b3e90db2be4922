using System;
using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport.Presentation
{
    /// <summary>
    /// The inventory leather at any size, without distorting the ornament.
    ///
    /// <para>
    /// A straight scale of the texture would stretch the bevels. Instead
    /// the corners are copied at 1:1, the edges are mirror-tiled from calm
    /// bands, and the enclosed field is filled with cloud noise in the calm
    /// colours sampled from the texture itself.
    /// </para>
    /// </summary>
    public static class UWLeatherBuilder
    {
        public const int LeatherLeft = 4;
        public const int LeatherRight = 3;
        public const int LeatherTransparentRight = 2;
        public const int LeatherTop = 3;
        public const int LeatherBottom = 4;
        public const int LeatherImage = 6;

        private const int CalmEdgeX0 = 36;
        private const int CalmEdgeX1 = 50;
        private const int CalmEdgeY0 = 14;
        private const int CalmEdgeY1 = 26;

        /// <summary>
        /// The calm sample rectangle of the UW1 leather.
        /// </summary>
        private static readonly UWRectInt msCalmCentre = new UWRectInt(28, 23, 40, 12);
        /// <summary>
        /// This is the frame used wherever a null frame reaches Compose, ComposeTab, the
        /// heading-strip composers or CloudColours. Its numbers match the Leather constants, and
        /// Compose still treats LeatherLeft as the reference left border.
        /// </summary>
        public static readonly UWLeatherBuilder.Frame Uw1Frame = new UWLeatherBuilder.Frame()
        {
            Left = 4,
            Right = 3,
            Top = 3,
            Bottom = 4,
            TransparentRight = 2,
            CalmCentre = msCalmCentre,
            CalmEdgeX0 = 36,
            CalmEdgeX1 = 50,
            CalmEdgeY0 = 14,
            CalmEdgeY1 = 26
        };

        /// <summary>UW2's leather frame, from the measured <see cref="Uw2"/>
        /// values; the texture has no transparent right margin.</summary>
        public static readonly UWLeatherBuilder.Frame Uw2Frame = new UWLeatherBuilder.Frame()
        {
            Left = 2,
            Right = 1,
            Top = 1,
            Bottom = 2,
            TransparentRight = 0,
            CalmCentre = UWLeatherBuilder.Uw2.CalmCentre,
            CalmEdgeX0 = 43,
            CalmEdgeX1 = 53,
            CalmEdgeY0 = 10,
            CalmEdgeY1 = 18
        };

        /// <summary>The region-frame shape the builder composes from: the
        /// border widths, the calm sample rectangle and the calm edge bands.
        /// Callers that pass no frame get UW1's.</summary>
        public sealed class Frame
        {
            /// <summary>
            /// Border widths are source pixels copied 1:1 as corners. CalmEdgeX0..X1 is a column
            /// span of the top and bottom borders, and CalmEdgeY0..Y1 a row span of the left and
            /// right ones; all must lie inside the source after TransparentRight is cut. Left +
            /// Right and Top + Bottom below 8 keep the smallest field at least one pixel.
            /// </summary>
            public int Left, Right, Top, Bottom, TransparentRight;
            public UWRectInt CalmCentre;
            public int CalmEdgeX0, CalmEdgeX1, CalmEdgeY0, CalmEdgeY1;
        }

        /// <summary>The height of the heading strip.</summary>
        public const int StripHeight = 24;

        /// <summary>
        /// Strips no wider than this are drawn closed, without the gargoyle.
        /// </summary>
        public const int StripClosedWidth = 44;
        public const int StripMinOpenHalf = 46;

        public const int BrandMargin = 6;
        public const int BrandTop = 3;
        public const int BrandWidth = 24;
        public const int EyesLeftInBrand = 2;
        public const int EyesTopInBrand = 3;

        public static Frame FrameOf(UWTextures pOTextures)
        {
            return UWGameProfiles.LayoutOf(pOTextures).LeatherFrame;
        }

        /// <summary>
        /// The measured frame of UW2's leather texture.
        /// </summary>
        public static class Uw2
        {
            /// <summary>
            /// Uw2Frame repeats these values as literals, so a remeasured number has to change in
            /// both places.
            /// </summary>
            [UWClassicLayout.Measured("UW2 INV.GR 6")]
            public const int Left = 2;
            [UWClassicLayout.Measured("UW2 INV.GR 6")]
            public const int Right = 1;
            [UWClassicLayout.Measured("UW2 INV.GR 6")]
            public const int Top = 1;
            [UWClassicLayout.Measured("UW2 INV.GR 6")]
            public const int Bottom = 2;
            [UWClassicLayout.Measured("UW2 INV.GR 6")]
            public const int CalmEdgeX0 = 43;
            [UWClassicLayout.Measured("UW2 INV.GR 6")]
            public const int CalmEdgeX1 = 53;
            [UWClassicLayout.Measured("UW2 INV.GR 6")]
            public const int CalmEdgeY0 = 10;
            [UWClassicLayout.Measured("UW2 INV.GR 6")]
            public const int CalmEdgeY1 = 18;
            [UWClassicLayout.Measured("UW2 INV.GR 6")]
            public static readonly UWRectInt CalmCentre = new UWRectInt(40, 12, 18, 10);
        }

        /// <summary>
        /// The leather texture with its transparent right margin cut off.
        /// </summary>
        public static UWPicture Source(UWTextures pOTextures)
        {
            UWPicture lOSource = UWPicture.From(pOTextures.GetTextureByType(UWTexture.TextureTypes.INV, LeatherImage));
            // Compose reads the right border and corners at Width - Right, so trimming first makes
            // them come from the last opaque columns. UW1 drops 2 columns, UW2 none.
            return lOSource.Crop(new UWRectInt(0, 0, lOSource.Width - FrameOf(pOTextures).TransparentRight, lOSource.Height));
        }

        /// <summary>
        /// The gargoyle brand, cut from the main frame picture.
        /// </summary>
        public static UWPicture GargoyleHead(UWTextures pOTextures)
        {
            UWPicture lOMain = UWMainFrame.Picture(pOTextures);
            return lOMain.Crop(UWHudMasks.GargoyleHeadOf(pOTextures).Place);
        }

        /// <summary>
        /// The inventory leather at any size.
        ///
        /// <para>
        /// <paramref name="piVariant"/> offsets the noise, so the variants
        /// do not repeat each other.
        /// </para>
        /// </summary>
        public static UWPicture Build(UWTextures pOTextures, int piWidth, int piHeight, int piVariant = 0)
        {
            return Compose(Source(pOTextures), piWidth, piHeight, piVariant, 0, FrameOf(pOTextures));
        }

        /// <summary>
        /// One tab button: the leather composed wider and cropped back to the
        /// button size.
        /// </summary>
        public static UWPicture BuildTab(UWTextures pOTextures, int piWidth, int piHeight)
        {
            return ComposeTab(Source(pOTextures), piWidth, piHeight, FrameOf(pOTextures));
        }

        public static UWPicture ComposeTab(UWPicture pOSource, int piWidth, int piHeight, UWLeatherBuilder.Frame pOFrame = null)
        {
            // The 3 + 4 extra columns push the right border and right corners past the crop, so
            // the tab's right side ends in open field. These are UW1's border widths whatever
            // frame is given. A height under 8 is still composed at 8 and then cropped, which
            // loses the bottom border.
            return Compose(pOSource, piWidth + 3 + 4, piHeight, 0, 0, pOFrame).Crop(new UWRectInt(0, 0, piWidth, piHeight));
        }

        /// <summary>The left edge of the brand in a strip of the given width
        /// and half-open width.</summary>
        public static int BrandLeft(int piWidth, int piOpenHalf)
        {
            // Integer halving rounds odd widths down. For width 200 and half-open width 46, the
            // brand starts at 100 - 46 + 6 = 60.
            return piWidth / 2 - piOpenHalf + BrandMargin;
        }

        /// <summary>The brand centred on the window, for the narrow strip.</summary>
        public static int BrandCentredLeft(int piWidth)
        {
            // 12 is half of BrandWidth, so a 100-wide strip puts the brand at 38, spanning columns
            // 38 to 61.
            return piWidth / 2 - 12;
        }

        /// <summary>The heading strip; the gargoyle is drawn only when the
        /// strip is wider than <paramref name="piClosedWidth"/>.</summary>
        public static UWPicture BuildHeadingStrip(UWTextures pOTextures, int piWidth, int piOpenHalf, int piClosedWidth = StripClosedWidth)
        {
            // The head is fetched only when it will be drawn. A closed strip passes null, which
            // ComposeHeadingStrip skips.
            return ComposeHeadingStrip(Source(pOTextures), piWidth > piClosedWidth ? GargoyleHead(pOTextures) : null, piWidth, piOpenHalf, piClosedWidth, FrameOf(pOTextures), UWHudMasks.GargoyleHeadOf(pOTextures));
        }

        public static UWPicture ComposeHeadingStrip(UWPicture pOSource, UWPicture pOHead, int piWidth, int piOpenHalf, int piClosedWidth = StripClosedWidth, UWLeatherBuilder.Frame pOFrame = null, UWMaskText pOHeadMask = null)
        {
            // Variant 4 with a shift of minus half the width pins the clouds to the strip's
            // centre. After Compose subtracts 4 - Left, the centre column always samples noise
            // column 3908 - 4 = 3904, so strips of any width show the same clouds around the
            // brand.
            UWPicture lOStrip = Compose(pOSource, piWidth, StripHeight, 4, -(piWidth / 2), pOFrame);
            if (piWidth > piClosedWidth && pOHead != null)
            {
                // 3 is BrandTop.
                fPasteGargoyle(pOHead, lOStrip, BrandLeft(piWidth, piOpenHalf), 3, pOHeadMask);
            }
            return lOStrip;
        }

        /// <summary>The heading strip with the brand at a given left edge.</summary>
        public static UWPicture BuildHeadingStripWithBrandAt(UWTextures pOTextures, int piWidth, int piBrandLeft)
        {
            return ComposeHeadingStripWithBrandAt(Source(pOTextures), GargoyleHead(pOTextures), piWidth, piBrandLeft, FrameOf(pOTextures), UWHudMasks.GargoyleHeadOf(pOTextures));
        }

        public static UWPicture ComposeHeadingStripWithBrandAt(UWPicture pOSource, UWPicture pOHead, int piWidth, int piBrandLeft, UWLeatherBuilder.Frame pOFrame = null, UWMaskText pOHeadMask = null)
        {
            UWPicture lOStrip = Compose(pOSource, piWidth, StripHeight, 4, -(piWidth / 2), pOFrame);
            // Unlike ComposeHeadingStrip, this pastes at any width and checks for no null head;
            // pOHead is read directly.
            fPasteGargoyle(pOHead, lOStrip, piBrandLeft, 3, pOHeadMask);
            return lOStrip;
        }

        /// <summary>
        /// Pastes the gargoyle head into the strip where its mask allows,
        /// skipping transparent and near-white pixels and keeping clear of
        /// the strip's border.
        /// </summary>
        private static void fPasteGargoyle(UWPicture pOHead, UWPicture pOStrip, int piLeft, int piTop, UWMaskText pOMask = null)
        {
            UWPicture lOHead = pOHead;
            UWMaskText lOMask = pOMask ?? UWHudMasks.GargoyleHead;
            // The clearances 4, 3, 3 and 4 are UW1's border widths and apply to every frame, so
            // the head keeps at least UW1's margin from each border.
            int lSourceRight = pOStrip.Width - 3;
            int lSourceBottom = pOStrip.Height - 4;
            for (int lRow = 0; lRow < lOHead.Height; lRow++)
            {
                for (int lColumn = 0; lColumn < lOHead.Width; lColumn++)
                {
                    UWColor32 lPixel = lOHead.Get(lColumn, lRow);
                    int lX = piLeft + lColumn;
                    int lY = piTop + lRow;
                    if (lPixel.A == 0 || UWPixelRules.Luma(lPixel) > 240f)
                    {
                        continue;
                    }
                    // The mask is indexed by head column and row, not by strip position, so it has
                    // to cover the whole cut-out. Only 'X' cells are drawn.
                    if (!lOMask.Is(lColumn, lRow, 'X'))
                    {
                        continue;
                    }
                    if (lX < 4 || lY < 3 || lX >= lSourceRight || lY >= lSourceBottom)
                    {
                        continue;
                    }
                    pOStrip.Set(lX, lY, lPixel);
                }
            }
        }

        /// <summary>
        /// Adaptive cloud field: the band's own colours, ordered by
        /// luminance, placed by thresholded coherent noise. <paramref
        /// name="piShiftX"/> moves the sampling phase, which moves the
        /// clouds with it.
        /// </summary>
        private static UWPicture fClouds(UWPicture pOSource, int piWidth, int piHeight, int piVariant, int piShiftX, UWLeatherBuilder.Frame pOFrame)
        {
            // Negative field sizes clamp to zero, which gives an empty field.
            UWPicture lOClouds = new UWPicture(System.Math.Max(0, piWidth), System.Math.Max(0, piHeight));
            System.Collections.Generic.List<UWColor32> lOColours = CloudColours(pOSource, pOFrame);
            // With no calm colours, the field stays as created.
            if (lOColours.Count == 0)
            {
                return lOClouds;
            }
            // Each variant moves the sample origin by (977, 613), so variant 2 starts at (1954 +
            // shift, 1226).
            int lShiftX = (piVariant * 977) + piShiftX;
            int lShiftY = piVariant * 613;
            for (int lY = 0; lY < lOClouds.Height; lY++)
            {
                for (int lX = 0; lX < lOClouds.Width; lX++)
                {
                    int lPosX = lX + lShiftX;
                    int lPosY = lY + lShiftY;
                    float lHeight = UWNoise.Clouds(lPosX, lPosY, 0);
                    // Per-pixel hash jitter, scaled by 0.08, breaks up the band contours that the
                    // smooth noise alone would draw.
                    lHeight += (UWNoise.Hash(lPosX, lPosY, 99) - 0.5f) * 0.08f;
                    // Heights from 0.2 to 0.8 spread across the palette, and anything outside
                    // takes the first or last colour. The 0.999 cap keeps the index under Count:
                    // with 6 colours, 0.5 maps to index 3 and 0.999 to index 5.
                    lHeight = UWMath.Clamp((lHeight - 0.2f) / 0.6f, 0.0f, 0.999f);
                    lOClouds.Set(lX, lY, lOColours[(int)(lHeight * lOColours.Count)]);
                }
            }
            return lOClouds;
        }

        /// <summary>
        /// The distinct colours of the calm centre, sorted by luminance, led
        /// by the most frequent field colour just below the darkest one.</summary>
        public static System.Collections.Generic.List<UWColor32> CloudColours(UWPicture pOSource, UWLeatherBuilder.Frame pOFrame = null)
        {
            UWLeatherBuilder.Frame lOFrame = pOFrame ?? Uw1Frame;
            System.Collections.Generic.List<UWColor32> lOColours = new System.Collections.Generic.List<UWColor32>();
            // Only the calm centre supplies the palette. Colours that UWPixelRules.Same treats as
            // equal are kept once, and the first one seen wins.
            foreach (UWColor32 lOColour in pOSource.Crop(lOFrame.CalmCentre).Pixels)
            {
                if (!lOColours.Exists(delegate (UWColor32 lOOther) { return UWPixelRules.Same(lOOther, lOColour); }))
                {
                    lOColours.Add(lOColour);
                }
            }
            // List.Sort is unstable, so colours of equal luma may come in either order.
            lOColours.Sort(delegate (UWColor32 lOA, UWColor32 lOB) { return UWPixelRules.Luma(lOA).CompareTo(UWPixelRules.Luma(lOB)); });
            if (lOColours.Count == 0)
            {
                return lOColours;
            }
            float lDarkest = UWPixelRules.Luma(lOColours[0]);

            System.Collections.Generic.Dictionary<int, int> lOCount = new System.Collections.Generic.Dictionary<int, int>();
            UWColor32 lODarkest = lOColours[0];
            int lMaxCount = 0;
            // Scans the whole field inside the borders, not just the calm centre.
            for (int lY = lOFrame.Top; lY < pOSource.Height - lOFrame.Bottom; lY++)
            {
                for (int lX = lOFrame.Left; lX < pOSource.Width - lOFrame.Right; lX++)
                {
                    UWColor32 lOPixel = pOSource.Get(lX, lY);
                    float lPixelLuma = UWPixelRules.Luma(lOPixel);
                    // Counts only opaque field pixels darker than the darkest calm colour but at
                    // least 60% of its luma. For a darkest luma of 50, that is 30 up to just under
                    // 50.
                    if (lOPixel.A == 0 || lPixelLuma >= lDarkest || lPixelLuma < lDarkest * 0.6f)
                    {
                        continue;
                    }
                    // The key packs RGB into 24 bits. Alpha is left out because transparent pixels
                    // are already skipped.
                    int lKey = (lOPixel.R << 16) | (lOPixel.G << 8) | lOPixel.B;
                    int lCount;
                    lOCount.TryGetValue(lKey, out lCount);
                    lOCount[lKey] = ++lCount;
                    // The comparison is strict, so on a tie the colour that reached the count
                    // first keeps the lead.
                    if (lCount > lMaxCount)
                    {
                        lMaxCount = lCount;
                        lODarkest = lOPixel;
                    }
                }
            }
            if (lMaxCount > 0)
            {
                // The leader goes first and takes the lowest noise heights. With no qualifying
                // pixel, the palette is only the calm colours.
                lOColours.Insert(0, lODarkest);
            }
            return lOColours;
        }

        public static UWPicture Compose(UWPicture pOSource, int piWidth, int piHeight, int piVariant, int piShiftX = 0, UWLeatherBuilder.Frame pOFrame = null)
        {
            UWLeatherBuilder.Frame lOFrame = pOFrame ?? Uw1Frame;
            UWPicture lOPattern = pOSource;
            int lWidth = lOPattern.Width;
            int lHeight = lOPattern.Height;
            int lLeft = lOFrame.Left;
            int lRight = lOFrame.Right;
            int lTop = lOFrame.Top;
            int lBottom = lOFrame.Bottom;
            // The size never goes below 8x8.
            piWidth = System.Math.Max(piWidth, 8);
            piHeight = System.Math.Max(piHeight, 8);
            // With UW1 borders, an 8x8 result has a 1x1 field.
            int lFieldWidth = piWidth - lLeft - lRight;
            int lFieldHeight = piHeight - lTop - lBottom;

            UWPicture lOResult = new UWPicture(piWidth, piHeight);
            // Subtracting LeatherLeft - Left keys the noise to the output column minus 4 for every
            // frame. A UW2 leather with Left 2 therefore shows the same clouds in the same places
            // as a UW1 one.
            lOResult.Paste(fClouds(lOPattern, lFieldWidth, lFieldHeight, piVariant, piShiftX - (LeatherLeft - lLeft), lOFrame), lLeft, lTop);

            // The UW1 bands are columns 36 to 49 (14 wide) for top and bottom, and rows 14 to 25
            // (12 tall) for left and right. The bottom and right bands are placed from the cropped
            // source's size.
            UWRectInt lOCalmTop = new UWRectInt(lOFrame.CalmEdgeX0, 0, lOFrame.CalmEdgeX1 - lOFrame.CalmEdgeX0, lTop);
            UWRectInt lOCalmBottom = new UWRectInt(lOFrame.CalmEdgeX0, lHeight - lBottom, lOFrame.CalmEdgeX1 - lOFrame.CalmEdgeX0, lBottom);
            UWRectInt lOCalmLeft = new UWRectInt(0, lOFrame.CalmEdgeY0, lLeft, lOFrame.CalmEdgeY1 - lOFrame.CalmEdgeY0);
            UWRectInt lOCalmRight = new UWRectInt(lWidth - lRight, lOFrame.CalmEdgeY0, lRight, lOFrame.CalmEdgeY1 - lOFrame.CalmEdgeY0);
            // Each band is repeated to span the field between the corners, so the bevel keeps its
            // source thickness.
            lOResult.Paste(UWPixelOps.MirrorTile(pOSource.Crop(lOCalmTop), lFieldWidth, lTop, true, false), lLeft, 0);
            lOResult.Paste(UWPixelOps.MirrorTile(pOSource.Crop(lOCalmBottom), lFieldWidth, lBottom, true, false), lLeft, piHeight - lBottom);
            lOResult.Paste(UWPixelOps.MirrorTile(pOSource.Crop(lOCalmLeft), lLeft, lFieldHeight, false, true), 0, lTop);
            lOResult.Paste(UWPixelOps.MirrorTile(pOSource.Crop(lOCalmRight), lRight, lFieldHeight, false, true), piWidth - lRight, lTop);

            // The corners keep the source texture's own pixels.
            lOResult.Paste(pOSource.Crop(new UWRectInt(0, 0, lLeft, lTop)), 0, 0);
            lOResult.Paste(pOSource.Crop(new UWRectInt(lWidth - lRight, 0, lRight, lTop)), piWidth - lRight, 0);
            lOResult.Paste(pOSource.Crop(new UWRectInt(0, lHeight - lBottom, lLeft, lBottom)), 0, piHeight - lBottom);
            lOResult.Paste(pOSource.Crop(new UWRectInt(lWidth - lRight, lHeight - lBottom, lRight, lBottom)), piWidth - lRight, piHeight - lBottom);
            return lOResult;
        }
    }
}
