namespace UWDataImport.UWData
{
    /// <summary>
    /// A picture in colours, top row first: what the builders cut, paste and paint, and what is
    /// uploaded at the end. Reads outside it are transparent and writes outside it are dropped.
    /// </summary>
    public sealed class UWPicture
    {
        public int Width { get; }

        public int Height { get; }

        public UWColor32[] Pixels { get; }

        /// <summary>A transparent picture.</summary>
        public UWPicture(int piWidth, int piHeight)
        {
            Width = piWidth;
            Height = piHeight;
            Pixels = new UWColor32[piWidth * piHeight];
        }

        /// <summary>A picture's colours as its palette gives them, clear entries clear.</summary>
        public static UWPicture From(UWTexture pOTexture)
        {
            UWPicture lOPicture = new UWPicture(pOTexture.Width, pOTexture.Height);
            UWColor32[] laColours = pOTexture.GetUWColor32();
            System.Array.Copy(laColours, lOPicture.Pixels, System.Math.Min(laColours.Length, lOPicture.Pixels.Length));
            return lOPicture;
        }

        /// <summary>Every pixel drawn, the clear ones in their palette colour.</summary>
        public static UWPicture FromOpaque(UWTexture pOTexture)
        {
            UWPicture lOPicture = From(pOTexture);
            for (int liAt = 0; liAt < lOPicture.Pixels.Length; liAt++) lOPicture.Pixels[liAt].A = 255;
            return lOPicture;
        }

        /// <summary>Index 0 clear and every other pixel drawn, whatever the palette says.</summary>
        public static UWPicture FromZeroClear(UWTexture pOTexture)
        {
            return fKeyed(pOTexture, 0);
        }

        /// <summary>
        /// The picture's own transparent index (its palette's first clear entry) clear and every
        /// other pixel drawn; all drawn when its palette has no clear entry.
        /// </summary>
        public static UWPicture FromOwnClear(UWTexture pOTexture)
        {
            return fKeyed(pOTexture, UWPictureExtension.TransparentIndex(pOTexture));
        }

        private static UWPicture fKeyed(UWTexture pOTexture, int piClear)
        {
            UWPicture lOPicture = FromOpaque(pOTexture);
            byte[] lyIndices = pOTexture.PaletteIndices;
            for (int liAt = 0; liAt < lOPicture.Pixels.Length && liAt < lyIndices.Length; liAt++)
            {
                if (lyIndices[liAt] == piClear) lOPicture.Pixels[liAt].A = 0;
            }
            return lOPicture;
        }

        public UWColor32 Get(int piX, int piY)
        {
            return fInside(piX, piY) ? Pixels[piY * Width + piX] : new UWColor32(0, 0, 0, 0);
        }

        public void Set(int piX, int piY, UWColor32 pOColour)
        {
            if (fInside(piX, piY)) Pixels[piY * Width + piX] = pOColour;
        }

        /// <summary>A new picture of the rectangle; the part of it outside this picture is transparent.</summary>
        public UWPicture Crop(UWRectInt pORect)
        {
            UWPicture lOPicture = new UWPicture(System.Math.Max(0, pORect.Width), System.Math.Max(0, pORect.Height));
            for (int liY = 0; liY < lOPicture.Height; liY++)
            {
                for (int liX = 0; liX < lOPicture.Width; liX++)
                {
                    lOPicture.Pixels[liY * lOPicture.Width + liX] = Get(pORect.X + liX, pORect.Y + liY);
                }
            }
            return lOPicture;
        }

        /// <summary>Draws the drawn (alpha above 0) pixels of pOPicture with its top left at x, y.</summary>
        public void Overlay(UWPicture pOPicture, int piX, int piY)
        {
            fDraw(pOPicture, piX, piY, false);
        }

        /// <summary>Copies every pixel of pOPicture, clear ones too, with its top left at x, y.</summary>
        public void Paste(UWPicture pOPicture, int piX, int piY)
        {
            fDraw(pOPicture, piX, piY, true);
        }

        private void fDraw(UWPicture pOPicture, int piX, int piY, bool pbClearToo)
        {
            for (int liY = 0; liY < pOPicture.Height; liY++)
            {
                for (int liX = 0; liX < pOPicture.Width; liX++)
                {
                    UWColor32 lOColour = pOPicture.Pixels[liY * pOPicture.Width + liX];
                    if (pbClearToo || lOColour.A != 0) Set(piX + liX, piY + liY, lOColour);
                }
            }
        }

        private bool fInside(int piX, int piY)
        {
            return piX >= 0 && piY >= 0 && piX < Width && piY < Height;
        }
    }
}
