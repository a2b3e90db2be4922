using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One of the game's bitmap fonts (FONT*.SYS): a 12-byte header of six 16-bit words (1, the
    /// bytes of a character's bitmap, the width of a space, the height, the bytes of a bitmap row,
    /// the widest character), then for each character code its bitmap, rows of bits with the
    /// leftmost pixel in the top bit, and a byte of its width. Codes past 127 are not read; glyphs
    /// the font lacks may be added or come from the Fallback source.
    /// </summary>
    public sealed class UWFont
    {
        public const int HeaderSize = 12;

        /// <summary>A character's pixels: Height rows of Width, 1 for ink.</summary>
        public struct Glyph
        {
            public int Width;
            public byte[] Pixels;
        }

        private readonly Dictionary<char, Glyph> mOGlyphs = new Dictionary<char, Glyph>();
        private readonly Dictionary<int, Glyph?> mOBorrowed = new Dictionary<int, Glyph?>();
        private int miBorrowedVersion = -1;

        private static IUWGlyphSource msFallback;

        /// <summary>
        /// Where characters the fonts lack come from; null for nowhere. Setting it bumps
        /// FallbackVersion, so fonts drop the glyphs they borrowed before.
        /// </summary>
        public static IUWGlyphSource Fallback
        {
            get { return msFallback; }
            set { msFallback = value; FallbackVersion++; }
        }

        public static int FallbackVersion { get; private set; }

        public bool IsLoaded { get; }

        public int Height { get; }

        public int SpaceWidth { get; }

        /// <summary>A font that could not be read: no glyphs, no size.</summary>
        public UWFont()
        {
        }

        /// <summary>Reads a font file's bytes; a file too short for its header gives an unloaded font.</summary>
        public UWFont(byte[] pyData)
        {
            if (pyData == null || pyData.Length < HeaderSize) return;
            int liCharSize = UWBinary.Read16(pyData, 2);
            SpaceWidth = UWBinary.Read16(pyData, 4);
            Height = UWBinary.Read16(pyData, 6);
            int liRowBytes = UWBinary.Read16(pyData, 8);
            if (liCharSize <= 0 || liRowBytes <= 0) return;
            int liCount = (pyData.Length - HeaderSize) / (liCharSize + 1);
            for (int liCode = 0; liCode < liCount && liCode < 128; liCode++)
            {
                int liAt = HeaderSize + liCode * (liCharSize + 1);
                int liWidth = pyData[liAt + liCharSize];
                byte[] lyPixels = new byte[liWidth * Height];
                for (int liRow = 0; liRow < Height; liRow++)
                {
                    for (int liColumn = 0; liColumn < liWidth; liColumn++)
                    {
                        int liByte = liAt + liRow * liRowBytes + liColumn / 8;
                        // A glyph wider than its row bytes or taller than its bitmap has blank pixels there.
                        if (liColumn / 8 >= liRowBytes || liByte >= liAt + liCharSize) continue;
                        lyPixels[liRow * liWidth + liColumn] = (byte)((pyData[liByte] >> (7 - liColumn % 8)) & 1);
                    }
                }
                mOGlyphs[(char)liCode] = new Glyph { Width = liWidth, Pixels = lyPixels };
            }
            IsLoaded = true;
        }

        /// <summary>A backslash followed by a digit: the digit sets the colour of what follows.</summary>
        public static bool IsColourCode(string psText, int piAt)
        {
            return psText != null && piAt >= 0 && piAt + 1 < psText.Length && psText[piAt] == '\\'
                && psText[piAt + 1] >= '0' && psText[piAt + 1] <= '9';
        }

        /// <summary>The font's own glyph of a character, its added ones included.</summary>
        public bool TryGetOwnGlyph(char pcChar, out Glyph pOGlyph)
        {
            return mOGlyphs.TryGetValue(pcChar, out pOGlyph);
        }

        /// <summary>The font's own glyph, else one borrowed from Fallback (kept until Fallback changes).</summary>
        public bool TryGetGlyph(char pcChar, out Glyph pOGlyph)
        {
            if (TryGetOwnGlyph(pcChar, out pOGlyph)) return true;
            IUWGlyphSource lOSource = msFallback;
            if (lOSource == null || !IsLoaded) return false;
            if (miBorrowedVersion != FallbackVersion)
            {
                mOBorrowed.Clear();
                miBorrowedVersion = FallbackVersion;
            }
            if (!mOBorrowed.TryGetValue(pcChar, out Glyph? lOBorrowed))
            {
                lOBorrowed = lOSource.TryGetGlyph(this, pcChar, out Glyph lOMade) ? lOMade : (Glyph?)null;
                // A miss is kept too, so the source is asked once per character.
                mOBorrowed[pcChar] = lOBorrowed;
            }
            pOGlyph = lOBorrowed ?? default(Glyph);
            return lOBorrowed.HasValue;
        }

        /// <summary>
        /// Gives the font a glyph it has no inked one of; false when it already has one, or the
        /// glyph does not fit the font's height.
        /// </summary>
        public bool AddGlyph(char pcChar, Glyph pOGlyph)
        {
            if (pOGlyph.Pixels == null || pOGlyph.Pixels.Length != pOGlyph.Width * Height) return false;
            if (mOGlyphs.TryGetValue(pcChar, out Glyph lOOwn) && fHasInk(lOOwn)) return false;
            mOGlyphs[pcChar] = pOGlyph;
            return true;
        }

        public int MeasureText(string psText)
        {
            return MeasureText(psText, 0, 0);
        }

        /// <summary>
        /// The width of the text from piStart on, piSpacing added after every character and
        /// space. Colour codes and characters without a glyph take no width.
        /// </summary>
        public int MeasureText(string psText, int piStart, int piSpacing)
        {
            int liWidth = 0;
            for (int liAt = System.Math.Max(0, piStart); psText != null && liAt < psText.Length; liAt++)
            {
                if (IsColourCode(psText, liAt))
                {
                    liAt++;
                    continue;
                }
                if (psText[liAt] == ' ') liWidth += SpaceWidth + piSpacing;
                else if (TryGetGlyph(psText[liAt], out Glyph lOGlyph)) liWidth += lOGlyph.Width + piSpacing;
            }
            return liWidth;
        }

        private static bool fHasInk(Glyph pOGlyph)
        {
            if (pOGlyph.Pixels == null) return false;
            foreach (byte lyPixel in pOGlyph.Pixels)
            {
                if (lyPixel != 0) return true;
            }
            return false;
        }
    }
}
