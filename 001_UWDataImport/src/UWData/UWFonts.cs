using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The game's fonts, one per FONT*.SYS file of the data folder. The names the screens give a
    /// font map onto those files; a missing file gives an unloaded font.
    /// </summary>
    public sealed class UWFonts
    {
        /// <summary>The fonts: the six files first, then the names screens use for them.</summary>
        public enum FontType
        {
            Normal, Small, Italic, Big, Buttons, CharacterGeneration,
            Amulet, Animated, Book, Book08, Chargen, Classic, Counter, Gold12, ITEM_COUNT_FONT,
            Indicators, KeyCount, LevelNames, PALETTE_FONT, Tiny, Travel, font_bonbsmall
        }

        private readonly Dictionary<FontType, UWFont> mOFonts = new Dictionary<FontType, UWFont>();

        public UWFonts(string psPath)
        {
            foreach (FontType leType in new[] { FontType.Normal, FontType.Small, FontType.Italic,
                         FontType.Big, FontType.Buttons, FontType.CharacterGeneration })
            {
                string lsFile = Path.Combine(psPath ?? string.Empty, FileOf(leType));
                UWFont lOFont = File.Exists(lsFile) ? new UWFont(File.ReadAllBytes(lsFile)) : new UWFont();
                // The letters of other languages the files never drew are made from their own.
                UWFontGlyphBuilder.AddGerman(lOFont, leType);
                mOFonts[leType] = lOFont;
            }
        }

        /// <summary>The font of a type; every name has one, loaded or not.</summary>
        public UWFont Get(FontType peType)
        {
            return mOFonts[Canonical(peType)];
        }

        public static string FileOf(FontType peType)
        {
            switch (Canonical(peType))
            {
                case FontType.Small: return "FONT4X5P.SYS";
                case FontType.Italic: return "FONT5X6I.SYS";
                case FontType.Big: return "FONTBIG.SYS";
                case FontType.Buttons: return "FONTBUTN.SYS";
                case FontType.CharacterGeneration: return "FONTCHAR.SYS";
                default: return "FONT5X6P.SYS";
            }
        }

        /// <summary>The file font a screen's name stands for.</summary>
        public static FontType Canonical(FontType peType)
        {
            switch (peType)
            {
                case FontType.Counter:
                case FontType.ITEM_COUNT_FONT:
                case FontType.Indicators:
                case FontType.KeyCount:
                case FontType.Tiny: return FontType.Small;
                case FontType.Book:
                case FontType.Chargen:
                case FontType.Gold12: return FontType.CharacterGeneration;
                case FontType.font_bonbsmall: return FontType.Big;
                case FontType.Amulet:
                case FontType.Animated:
                case FontType.Book08:
                case FontType.Classic:
                case FontType.LevelNames:
                case FontType.PALETTE_FONT:
                case FontType.Travel: return FontType.Normal;
                default: return peType;
            }
        }
    }
}
