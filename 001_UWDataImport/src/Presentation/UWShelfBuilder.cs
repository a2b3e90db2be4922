/*
 * Cuts the health flask, gem and mana flask strips from rows 125–165 of the main frame and joins
 * them into one 41-row picture. It then clears the backdrop, reddish pixels and dark pixels in the
 * top 26 rows, and reports where each piece sits in a ShelfLayout. The gem either keeps its own 12
 * columns, or has its top 15 rows cleared, is mirrored out to 37 columns and gets a frame band
 * laid back under it. The mask methods turn flask and gem textures into pixel masks:
 * ComposeKeepMask unions what each picture draws inside the backdrop flood, and
 * ComposeFreeFlaskMask then removes the grey stone that all flask pictures share.
 */
using System;
using UWDataImport.UWData;

namespace UWDataImport.Presentation
{
    // The shelf picture: rows 125-165 of the frame, with the health flask,
    // the gem and the mana flask put side by side.
    public static class UWShelfBuilder
    {
        /// <summary>
        /// Flask x offset reported in the layout, counted within the health strip.
        /// </summary>
        private const int HealthFlaskX = 11;
        private const int GemX = 4;
        private const int GemY = 139;

        public static UWPicture Build(UWTextures pOTextures, out ShelfLayout pOLayout, bool pbGemApart = false)
        {
            return Compose(UWMainFrame.Picture(pOTextures), out pOLayout, pbGemApart);
        }

        public static UWPicture Compose(UWPicture pOMain, out ShelfLayout pOLayout, bool pbGemApart = false)
        {
            var loMain = pOMain;
            // 41 rows: frame rows 125 to 165.
            int liRows = 41;
            // Source columns: health 237–271, gem 272–283, mana 284–317.
            var loHealth = loMain.Crop(new UWRectInt(237, 125, 35, liRows));
            var loMana = loMain.Crop(new UWRectInt(284, 125, 34, liRows));
            var loGem = loMain.Crop(new UWRectInt(272, 125, 12, liRows));

            // Unless the gem stands apart, the upper rows of its column are cleared.
            if (!pbGemApart)
            {
                // Cleared before mirroring, so these rows never reach the tile.
                UWPixelOps.Fill(loGem, new UWRectInt(0, 0, loGem.Width, 15), UWPixelOps.Transparent);
            }

            // Joined width is 35 + 37 + 34 = 106 with the mirrored gem, or 35 + 12 + 34 = 81 when
            // it stands apart.
            int liGemWidth = pbGemApart ? loGem.Width : 37;
            var loGemTile = pbGemApart ? loGem : UWPixelOps.MirrorTile(loGem, liGemWidth, liRows, pbFlipX: true, pbFlipY: false);
            var loOut = new UWPicture(loHealth.Width + liGemWidth + loMana.Width, liRows);
            loOut.Paste(loHealth, 0, 0);
            loOut.Paste(loGemTile, loHealth.Width, 0);
            loOut.Paste(loMana, loHealth.Width + liGemWidth, 0);

            // The frame's background, removed outright.
            UWPixelOps.Clear(loOut, UWMask.FloodFromBorder(loOut, UWPixelRules.IsBackdrop));

            // Red pixels, and dark ones in the upper rows, are cleared as well.
            for (int liY = 0; liY < loOut.Height; liY++)
            {
                for (int liX = 0; liX < loOut.Width; liX++)
                {
                    var loColour = loOut.Get(liX, liY);
                    if (loColour.A == 0)
                    {
                        continue;
                    }

                    // E.g. (120, 80, 60) is cleared as red because 120 > 80 + 30.
                    bool lbRed = loColour.R > loColour.G + 30;
                    bool lbAbove = liY < 26 && UWPixelRules.Sum(loColour) < 150;
                    if (lbRed || lbAbove)
                    {
                        loOut.Set(liX, liY, UWPixelOps.Transparent);
                    }
                }
            }

            // Where the gem is kept with the shelf, a band of the frame is
            // laid back under it.
            int liGemX = pbGemApart ? -1 : loHealth.Width + 3;
            int liGemY = pbGemApart ? -1 : 17;
            if (!pbGemApart)
            {
                // Laid after the clearing pass, so this 31x6 band from frame (4, 151) keeps its
                // red and dark pixels; it lands at row 29.
                loOut.Overlay(loMain.Crop(new UWRectInt(4, 151, 31, 6)), liGemX, liGemY + 12);
            }

            pOLayout = new ShelfLayout
            {
                HealthFlaskX = HealthFlaskX,
                HealthFlaskY = 0,
                ManaFlaskX = loHealth.Width + liGemWidth,
                ManaFlaskY = 0,
                GemX = liGemX,
                GemY = liGemY,
                Width = loOut.Width,
                Height = loOut.Height,
            };
            return loOut;
        }

        // The pixels the red flask covers, empty and full.
        public static bool[] BuildFlaskMask(UWFlasks pOFlasks)
        {
            // Union of the empty and the full red flask.
            return fKeepMask(new[]
            {
                pOFlasks.GetFlask(UWFlasks.FlaskTypeEnum.Red, 0f, false),
                pOFlasks.GetFlask(UWFlasks.FlaskTypeEnum.Red, 1f, false),
            });
        }

        // The flask mask with the grey stone every flask picture shares
        // taken back out of it.
        public static bool[] BuildFreeFlaskMask(UWFlasks pOFlasks)
        {
            var loPictures = new System.Collections.Generic.List<UWPicture>();
            // Up to nine pictures: three colours at three fill levels, with missing ones skipped.
            foreach (var leType in new[] { UWFlasks.FlaskTypeEnum.Red, UWFlasks.FlaskTypeEnum.Blue, UWFlasks.FlaskTypeEnum.Green })
            {
                foreach (float lfFill in new[] { 0f, 0.5f, 1f })
                {
                    var loFlask = pOFlasks.GetFlask(leType, lfFill, false);
                    if (loFlask != null)
                    {
                        loPictures.Add(UWPicture.From(loFlask));
                    }
                }
            }

            return ComposeFreeFlaskMask(BuildFlaskMask(pOFlasks), loPictures);
        }

        public static bool[] ComposeFreeFlaskMask(bool[] pbKeep, System.Collections.Generic.IList<UWPicture> pOPictures)
        {
            bool[] lbKeep = pbKeep;
            var loPictures = pOPictures;
            // A null mask or no pictures returns the mask as given; otherwise the array passed in
            // is changed in place and returned.
            if (lbKeep == null || loPictures.Count == 0)
            {
                return lbKeep;
            }

            // A pixel is stone where every picture draws it in a grey tone,
            // from row 24 down.
            int liWidth = loPictures[0].Width;
            int liHeight = loPictures[0].Height;
            const int liTopRow = 24;

            var loStone = new UWMask(liWidth, liHeight);
            for (int liY = liTopRow; liY < liHeight; liY++)
            {
                for (int liX = 0; liX < liWidth; liX++)
                {
                    bool lbAll = true;
                    foreach (var loPicture in loPictures)
                    {
                        var loColour = loPicture.Get(liX, liY);
                        int liMax = Math.Max(loColour.R, Math.Max(loColour.G, loColour.B));
                        int liMin = Math.Min(loColour.R, Math.Min(loColour.G, loColour.B));
                        // Grey means opaque with channels within 16 of each other, e.g. (100, 108,
                        // 110) with a spread of 10; one picture failing makes the pixel not stone.
                        lbAll &= loColour.A > 0 && liMax - liMin <= 16;
                    }

                    loStone[liX, liY] = lbAll;
                }
            }

            var loSeeds = new System.Collections.Generic.List<int>();
            for (int liY = liTopRow; liY < liHeight; liY++)
            {
                for (int liX = 0; liX < liWidth; liX++)
                {
                    int liIndex = liY * liWidth + liX;
                    if (!lbKeep[liIndex])
                    {
                        continue;
                    }

                    // Kept stone at the picture's border or beside a pixel
                    // that is not kept starts the flood.
                    if (loStone[liX, liY] && (liX == 0 || liX == liWidth - 1 || liY == liHeight - 1 || !lbKeep[liIndex - 1] || !lbKeep[liIndex + 1] || !lbKeep[liIndex + liWidth]))
                    {
                        loSeeds.Add(liIndex);
                    }
                }
            }

            // Only kept stone from row 24 down spreads, so stone joined to a seed is removed while
            // stone enclosed by other kept pixels stays.
            var loKilled = UWMask.Flood(liWidth, liHeight, loSeeds, (piX, piY) => piY >= liTopRow && lbKeep[piY * liWidth + piX] && loStone[piX, piY]);
            for (int liIndex = 0; liIndex < lbKeep.Length; liIndex++)
            {
                lbKeep[liIndex] &= !loKilled.Bits[liIndex];
            }

            return lbKeep;
        }

        // The pixels every picture of the gem covers: inactive, unpowered,
        // powering and fully powered.
        public static bool[] BuildGemMask(UWPowerGem pOGem)
        {
            var loTextures = new System.Collections.Generic.List<UWTexture>();
            // Every gem state, including each animation frame, adds to the union.
            loTextures.Add(pOGem.Inactive);
            loTextures.Add(pOGem.Unpowered);
            loTextures.AddRange(pOGem.Powering);
            loTextures.AddRange(pOGem.FullyPowered);
            return fKeepMask(loTextures);
        }

        private static bool[] fKeepMask(System.Collections.Generic.IEnumerable<UWTexture> pOTextures)
        {
            var loPictures = new System.Collections.Generic.List<UWPicture>();
            foreach (var loTexture in pOTextures)
            {
                if (loTexture != null)
                {
                    loPictures.Add(UWPicture.From(loTexture));
                }
            }

            return ComposeKeepMask(loPictures);
        }

        public static bool[] ComposeKeepMask(System.Collections.Generic.IEnumerable<UWPicture> pOPictures)
        {
            bool[] lbKeep = null;
            foreach (var loPicture in pOPictures)
            {
                // What the background flood does not reach is drawn.
                var loDrawn = UWMask.FloodFromBorder(loPicture, UWPixelRules.IsBackdrop).Bits;

                if (lbKeep == null)
                {
                    // Mask length comes from the first picture; later ones are read only where
                    // both arrays reach.
                    lbKeep = new bool[loDrawn.Length];
                }

                for (int liIndex = 0; liIndex < lbKeep.Length && liIndex < loDrawn.Length; liIndex++)
                {
                    lbKeep[liIndex] |= !loDrawn[liIndex];
                }
            }

            // Null when no pictures were given.
            return lbKeep;
        }

        /// <summary>
        /// Positions within the joined shelf picture; GemX and GemY are -1 when the gem stands
        /// apart.
        /// </summary>
        public struct ShelfLayout
        {
            public int HealthFlaskX, HealthFlaskY;
            public int ManaFlaskX, ManaFlaskY;
            public int GemX, GemY;
            public int Width, Height;
        }
    }
}
