// A stand-in for the game's data: palettes, pictures, textures, screens and fonts, all plain.
using System;
using System.Collections.Generic;
using System.IO;
using UWDataImport.UWData;

namespace GameData
{
    /// <summary>
    /// The art files: eight palettes and their light and fade tables, every picture file with enough
    /// entries for each index the game asks for (flat-coloured pictures, one per file shared by its
    /// entries), wall and floor textures, the whole screens and a small pixel font.
    /// </summary>
    public static class StandInArt
    {
        public const int Black = 0;
        public const int White = 15;

        // The hues of the palette, each in 20 shades from dark to bright.
        public const int Red = 0, Orange = 1, Yellow = 2, Lime = 3, Green = 4, Teal = 5, Cyan = 6,
            Azure = 7, Blue = 8, Violet = 9, Magenta = 10, Brown = 11;

        private static readonly int[,] miHues =
        {
            { 63, 8, 8 }, { 63, 32, 4 }, { 63, 60, 10 }, { 40, 63, 10 }, { 10, 56, 10 }, { 10, 48, 40 },
            { 10, 60, 63 }, { 20, 40, 63 }, { 12, 16, 63 }, { 40, 16, 63 }, { 63, 16, 56 }, { 44, 30, 16 },
        };

        /// <summary>The palette index of a hue's shade (0 dark to 19 bright).</summary>
        public static byte Colour(int piHue, int piShade)
        {
            return (byte)(16 + piHue * 20 + Math.Max(0, Math.Min(19, piShade)));
        }

        /// <summary>Palette n: 0 black, 1-15 a grey ramp, then twelve hues in 20 shades; the later palettes a little warmer.</summary>
        public static byte[] Palette(int piPalette)
        {
            byte[] lyPalette = new byte[UWPalettes.MainSize];
            for (int liIndex = 1; liIndex < 256; liIndex++)
            {
                int liRed, liGreen, liBlue;
                if (liIndex < 16)
                {
                    liRed = liGreen = liBlue = liIndex * 63 / 15;
                }
                else
                {
                    int liHue = (liIndex - 16) / 20;
                    int liShade = (liIndex - 16) % 20 + 1;
                    liRed = miHues[liHue, 0] * liShade / 20;
                    liGreen = miHues[liHue, 1] * liShade / 20;
                    liBlue = miHues[liHue, 2] * liShade / 20;
                }
                lyPalette[liIndex * 3] = (byte)Math.Min(63, liRed + piPalette);
                lyPalette[liIndex * 3 + 1] = (byte)liGreen;
                lyPalette[liIndex * 3 + 2] = (byte)liBlue;
            }
            return lyPalette;
        }

        /// <summary>PALS.DAT, ALLPALS.DAT (16-colour maps, one hue each), LIGHT.DAT, MONO.DAT, SHADES.DAT and XFER.DAT.</summary>
        public static void WritePalettes(string psData)
        {
            List<byte> lOPalettes = new List<byte>();
            for (int liPalette = 0; liPalette < 8; liPalette++)
            {
                lOPalettes.AddRange(Palette(liPalette));
            }
            File.WriteAllBytes(Path.Combine(psData, UWPalettes.MainFile), lOPalettes.ToArray());

            // Each small palette: black, then a hue's shades, one hue after the other.
            byte[] lyAuxiliary = new byte[32 * UWPalettes.AuxiliarySize];
            for (int liPalette = 0; liPalette < 32; liPalette++)
            {
                for (int liEntry = 1; liEntry < UWPalettes.AuxiliarySize; liEntry++)
                {
                    lyAuxiliary[liPalette * UWPalettes.AuxiliarySize + liEntry] = Colour(liPalette % 12, liEntry + 4);
                }
            }
            File.WriteAllBytes(Path.Combine(psData, UWPalettes.AuxiliaryFile), lyAuxiliary);

            // Light levels: level 0 as it is, each darker one a step nearer black.
            byte[] lyLight = new byte[UWLightLevels.LevelCount * UWLightLevels.LevelSize];
            byte[] lyMono = new byte[lyLight.Length];
            for (int liLevel = 0; liLevel < UWLightLevels.LevelCount; liLevel++)
            {
                for (int liIndex = 0; liIndex < 256; liIndex++)
                {
                    lyLight[liLevel * 256 + liIndex] = fDarker(liIndex, liLevel);
                    lyMono[liLevel * 256 + liIndex] = (byte)Math.Max(0, 15 - liLevel);
                }
            }
            File.WriteAllBytes(Path.Combine(psData, UWLightLevels.FileName), lyLight);
            File.WriteAllBytes(Path.Combine(psData, UWMiscDataFiles.MonochromeFile), lyMono);

            // One shading row per light level: light from the start, fading over the distance.
            byte[] lyShades = new byte[8 * UWShades.RecordSize];
            for (int liRow = 0; liRow < 8; liRow++)
            {
                UWBinary.Write16(lyShades, liRow * UWShades.RecordSize, liRow);
                UWBinary.Write16(lyShades, liRow * UWShades.RecordSize + 2, 1);
                UWBinary.Write16(lyShades, liRow * UWShades.RecordSize + 4, 8 - liRow);
                UWBinary.Write16(lyShades, liRow * UWShades.RecordSize + 6, 16 - liRow);
            }
            File.WriteAllBytes(Path.Combine(psData, UWShades.FileName), lyShades);

            // The fade tables leave every colour as it is.
            byte[] lyFades = new byte[UWTransparencyTables.Count * UWTransparencyTables.TableSize];
            for (int liAt = 0; liAt < lyFades.Length; liAt++)
            {
                lyFades[liAt] = (byte)(liAt % 256);
            }
            File.WriteAllBytes(Path.Combine(psData, UWTransparencyTables.FileName), lyFades);
        }

        private static byte fDarker(int piIndex, int piLevel)
        {
            if (piIndex == 0 || piLevel == 0) return (byte)piIndex;
            if (piIndex < 16) return (byte)Math.Max(1, piIndex - piLevel);
            int liShade = (piIndex - 16) % 20 - piLevel;
            return liShade < 0 ? (byte)1 : (byte)(piIndex - piLevel);
        }

        /// <summary>One picture file's entries: how many, and the size and colour of the picture they share.</summary>
        private sealed class PictureFile
        {
            public UWTexture.TextureTypes Type;
            public int Count;
            public int Width;
            public int Height;
            public byte Fill;
        }

        private static PictureFile fFile(UWTexture.TextureTypes peType, int piCount, int piWidth, int piHeight, byte pyFill)
        {
            return new PictureFile { Type = peType, Count = piCount, Width = piWidth, Height = piHeight, Fill = pyFill };
        }

        // Sizes are the pictures' usual ones where the screens lay them out by them.
        private static readonly PictureFile[] msPictureFiles =
        {
            fFile(UWTexture.TextureTypes.THRREDWIN, 8, 174, 114, Colour(Brown, 4)),
            fFile(UWTexture.TextureTypes.ANIMO, 64, 32, 32, Colour(Orange, 14)),
            fFile(UWTexture.TextureTypes.ARMOR_F, 64, 40, 80, Colour(Azure, 10)),
            fFile(UWTexture.TextureTypes.ARMOR_M, 64, 40, 80, Colour(Azure, 10)),
            fFile(UWTexture.TextureTypes.BODIES, 16, 48, 80, Colour(Orange, 12)),
            fFile(UWTexture.TextureTypes.BUTTONS, 64, 25, 16, Colour(Brown, 10)),
            fFile(UWTexture.TextureTypes.CHAINS, 16, 16, 8, Colour(Brown, 8)),
            fFile(UWTexture.TextureTypes.CHARHEAD, 64, 34, 34, Colour(Orange, 12)),
            fFile(UWTexture.TextureTypes.CHRBTNS, 32, 64, 14, Colour(Brown, 12)),
            fFile(UWTexture.TextureTypes.COMPASS, 32, 52, 26, Colour(Yellow, 10)),
            fFile(UWTexture.TextureTypes.CONVERSE, 16, 16, 16, Colour(Brown, 8)),
            fFile(UWTexture.TextureTypes.CURSORS, 32, 9, 9, White),
            fFile(UWTexture.TextureTypes.DOORS, 16, 32, 64, Colour(Brown, 12)),
            fFile(UWTexture.TextureTypes.DRAGONS, 64, 32, 32, Colour(Green, 10)),
            fFile(UWTexture.TextureTypes.EYES, 16, 30, 6, Colour(Red, 14)),
            fFile(UWTexture.TextureTypes.FLASKS, 128, 24, 33, Colour(Red, 12)),
            fFile(UWTexture.TextureTypes.GENHEAD, 64, 34, 34, Colour(Orange, 12)),
            fFile(UWTexture.TextureTypes.HEADS, 64, 34, 34, Colour(Orange, 12)),
            fFile(UWTexture.TextureTypes.INV, 64, 16, 16, Colour(Brown, 6)),
            fFile(UWTexture.TextureTypes.LFTI, 32, 18, 18, Colour(Brown, 12)),
            fFile(UWTexture.TextureTypes.OBJECTS, 512, 16, 16, Colour(Yellow, 14)),
            fFile(UWTexture.TextureTypes.OPBTN, 32, 80, 16, Colour(Brown, 12)),
            fFile(UWTexture.TextureTypes.OPTB, 64, 62, 14, Colour(Brown, 12)),
            fFile(UWTexture.TextureTypes.OPTBTNS, 64, 80, 16, Colour(Brown, 12)),
            fFile(UWTexture.TextureTypes.PANELS, 16, 83, 114, Colour(Brown, 6)),
            fFile(UWTexture.TextureTypes.POWER, 32, 30, 24, Colour(Red, 8)),
            fFile(UWTexture.TextureTypes.QUESTION, 16, 60, 30, Colour(Brown, 10)),
            fFile(UWTexture.TextureTypes.SCRLEDGE, 32, 16, 32, Colour(Brown, 14)),
            fFile(UWTexture.TextureTypes.SPELLS, 64, 16, 16, Colour(Violet, 14)),
            fFile(UWTexture.TextureTypes.TMFLAT, 64, 16, 16, Colour(Brown, 10)),
            fFile(UWTexture.TextureTypes.TMOBJ, 64, 32, 32, Colour(Brown, 10)),
            fFile(UWTexture.TextureTypes.VIEWS, 64, 32, 32, Colour(Teal, 10)),
            fFile(UWTexture.TextureTypes.WEAPONS, 256, 64, 64, Colour(Azure, 14)),
            fFile(UWTexture.TextureTypes.GEMPT, 32, 16, 16, Colour(Red, 16)),
            fFile(UWTexture.TextureTypes.GHED, 64, 34, 34, Colour(Orange, 12)),
        };

        /// <summary>Every picture file (.GR): a count, the entries' offsets, then the pictures they share.</summary>
        public static void WritePictureFiles(string psData, UWGame peGame)
        {
            UWTextures lONames = new UWTextures(null, null, peGame);
            foreach (PictureFile lOFile in msPictureFiles)
            {
                File.WriteAllBytes(Path.Combine(psData, lONames.FileOf(lOFile.Type)), PictureFileBytes(lOFile.Count, lOFile.Width, lOFile.Height, lOFile.Fill));
            }
        }

        /// <summary>
        /// A picture file whose entries all show one 8-bit picture of a flat colour with a darker
        /// edge; the transparent colour 0 is left for the corners so a picture's shape shows.
        /// </summary>
        public static byte[] PictureFileBytes(int piCount, int piWidth, int piHeight, byte pyFill)
        {
            int liTable = 3 + piCount * 4;
            byte[] lyFile = new byte[liTable + 5 + piWidth * piHeight];
            lyFile[0] = 1;
            UWBinary.Write16(lyFile, 1, piCount);
            for (int liEntry = 0; liEntry < piCount; liEntry++)
            {
                UWBinary.Write32(lyFile, 3 + liEntry * 4, liTable);
            }
            lyFile[liTable] = 0x04;
            lyFile[liTable + 1] = (byte)piWidth;
            lyFile[liTable + 2] = (byte)piHeight;
            UWBinary.Write16(lyFile, liTable + 3, piWidth * piHeight);
            byte lyEdge = pyFill >= 16 ? (byte)Math.Max(16, pyFill - 6) : (byte)Math.Max(1, pyFill - 4);
            for (int liY = 0; liY < piHeight; liY++)
            {
                for (int liX = 0; liX < piWidth; liX++)
                {
                    bool lbCorner = (liX == 0 || liX == piWidth - 1) && (liY == 0 || liY == piHeight - 1);
                    bool lbEdge = liX == 0 || liY == 0 || liX == piWidth - 1 || liY == piHeight - 1;
                    lyFile[liTable + 5 + liY * piWidth + liX] = lbCorner ? (byte)0 : lbEdge ? lyEdge : pyFill;
                }
            }
            return lyFile;
        }

        /// <summary>Wall and floor textures: the first game's W64.TR and F32.TR, the second game's T64.TR.</summary>
        public static void WriteTextures(string psData, UWGame peGame)
        {
            if (peGame == UWGame.Uw2)
            {
                File.WriteAllBytes(Path.Combine(psData, "T64.TR"), fTextureFile(64, 8));
                return;
            }
            File.WriteAllBytes(Path.Combine(psData, "W64.TR"), fTextureFile(64, 4));
            File.WriteAllBytes(Path.Combine(psData, "F32.TR"), fTextureFile(32, 4));
        }

        // Texture n: stone blocks of a hue, the even ones grey, the odd ones brown.
        private static byte[] fTextureFile(int piSide, int piCount)
        {
            int liTable = 4 + piCount * 4;
            int liSize = piSide * piSide;
            byte[] lyFile = new byte[liTable + piCount * liSize];
            lyFile[0] = 2;
            lyFile[1] = (byte)piSide;
            UWBinary.Write16(lyFile, 2, piCount);
            for (int liTexture = 0; liTexture < piCount; liTexture++)
            {
                int liAt = liTable + liTexture * liSize;
                UWBinary.Write32(lyFile, 4 + liTexture * 4, liAt);
                byte lyFace = liTexture % 2 == 0 ? (byte)(8 + liTexture / 2) : Colour(Brown, 8 + liTexture);
                byte lyJoint = liTexture % 2 == 0 ? (byte)4 : Colour(Brown, 3);
                int liCourse = piSide / 4;
                for (int liY = 0; liY < piSide; liY++)
                {
                    for (int liX = 0; liX < piSide; liX++)
                    {
                        int liShift = (liY / liCourse) % 2 == 0 ? 0 : liCourse;
                        bool lbJoint = liY % liCourse == 0 || (liX + liShift) % (liCourse * 2) == 0;
                        lyFile[liAt + liY * piSide + liX] = lbJoint ? lyJoint : lyFace;
                    }
                }
            }
            return lyFile;
        }

        /// <summary>
        /// The whole screens, 320 by 200: the first game's .BYT files, the second game's BYT.ARK
        /// blocks. Each is a dark ground with a lighter band, so a screen shows where it lies.
        /// </summary>
        public static void WriteScreens(string psData, UWGame peGame)
        {
            UWTexture.TextureTypes[] laScreens =
            {
                UWTexture.TextureTypes.BLNKMAP, UWTexture.TextureTypes.CHARGEN, UWTexture.TextureTypes.CONV,
                UWTexture.TextureTypes.MAIN, UWTexture.TextureTypes.OPSCR, UWTexture.TextureTypes.PRES1,
                UWTexture.TextureTypes.PRES2, UWTexture.TextureTypes.WIN1, UWTexture.TextureTypes.WIN2,
            };
            if (peGame == UWGame.Uw2)
            {
                UWArk lOArk = UWArk.Create(UWArk.LayoutEnum.Uw2, 10);
                foreach (UWScreensUw2.ScreenEnum leScreen in Enum.GetValues(typeof(UWScreensUw2.ScreenEnum)))
                {
                    lOArk.WriteBlock((int)leScreen, fScreen((int)leScreen), UWArk.CompressFlag);
                }
                File.WriteAllBytes(Path.Combine(psData, UWScreensUw2.ArchiveName), lOArk.ToBytes());
                return;
            }
            for (int liScreen = 0; liScreen < laScreens.Length; liScreen++)
            {
                File.WriteAllBytes(Path.Combine(psData, laScreens[liScreen] + ".BYT"), fScreen(liScreen));
            }
        }

        private static byte[] fScreen(int piScreen)
        {
            byte[] lyScreen = new byte[UWScreensUw2.ScreenWidth * UWScreensUw2.ScreenHeight];
            byte lyGround = Colour(Brown, 2 + piScreen % 3);
            byte lyBand = Colour(Brown, 7);
            for (int liAt = 0; liAt < lyScreen.Length; liAt++)
            {
                int liY = liAt / UWScreensUw2.ScreenWidth;
                lyScreen[liAt] = liY >= 8 && liY < 24 ? lyBand : lyGround;
            }
            return lyScreen;
        }

        // ---- the font ----

        // A 3 by 5 pixel font of the printable ASCII characters from the space on: five rows of
        // three bits each (4 the left column, 1 the right), one octal digit a row.
        private const string Glyphs =
            "00000 22202 55000 57575 36236 51245 25253 22000 12221 42224 05250 02720 00024 00700 00002 11244 " +
            "25552 26227 61247 61216 55711 74616 34757 71222 75757 75716 02020 02024 12421 07070 42124 61202 " +
            "75747 25755 65656 34443 65556 74647 74644 34553 55755 72227 11152 55655 44447 57755 65555 25552 " +
            "65644 25563 65655 34216 72222 55557 55552 55775 55255 55222 71247 64446 44211 31113 25000 00007 " +
            "42000 03553 46556 03443 13553 02743 12722 03536 46555 20222 10152 45665 62227 07775 06555 02552 " +
            "06564 03531 03444 03636 27221 05553 05552 05777 05225 05536 07147 32623 22222 62326 03600";

        /// <summary>The font files (FONT*.SYS): every printable character, plain and at twice the size for the big font.</summary>
        public static void WriteFonts(string psData)
        {
            foreach (UWFonts.FontType leFont in new[] { UWFonts.FontType.Normal, UWFonts.FontType.Small, UWFonts.FontType.Italic,
                         UWFonts.FontType.Big, UWFonts.FontType.Buttons, UWFonts.FontType.CharacterGeneration })
            {
                // The creation font stays plain: its questions and the typed name share a 140-pixel box.
                int liScale = leFont == UWFonts.FontType.Big ? 2 : 1;
                int liHeight = leFont == UWFonts.FontType.Small ? 5 : 6;
                File.WriteAllBytes(Path.Combine(psData, UWFonts.FileOf(leFont)), FontBytes(liScale, liHeight * liScale));
            }
        }

        /// <summary>
        /// A font file: the 12-byte header (glyph bytes, space width, height, bytes a row, widest
        /// glyph), then 128 glyphs of one byte a row and a width byte each.
        /// </summary>
        public static byte[] FontBytes(int piScale, int piHeight)
        {
            int liGlyph = piHeight;
            byte[] lyFile = new byte[UWFont.HeaderSize + 128 * (liGlyph + 1)];
            UWBinary.Write16(lyFile, 2, liGlyph);
            UWBinary.Write16(lyFile, 4, 3 * piScale);
            UWBinary.Write16(lyFile, 6, piHeight);
            UWBinary.Write16(lyFile, 8, 1);
            UWBinary.Write16(lyFile, 10, 4 * piScale);
            string[] lsGlyphs = Glyphs.Split(' ');
            for (int liCode = 32; liCode < 127; liCode++)
            {
                int liAt = UWFont.HeaderSize + liCode * (liGlyph + 1);
                string lsRows = lsGlyphs[liCode - 32];
                for (int liRow = 0; liRow < 5 * piScale && liRow < piHeight; liRow++)
                {
                    int liBits = lsRows[liRow / piScale] - '0';
                    int liByte = 0;
                    for (int liColumn = 0; liColumn < 3 * piScale; liColumn++)
                    {
                        if ((liBits & (4 >> (liColumn / piScale))) != 0) liByte |= 0x80 >> liColumn;
                    }
                    lyFile[liAt + liRow] = (byte)liByte;
                }
                lyFile[liAt + liGlyph] = (byte)(4 * piScale);
            }
            return lyFile;
        }

        /// <summary>CRIT/ASSOC.ANM: the animation names and each creature's animation; the pages themselves are left out (blank).</summary>
        public static void WriteCritterNames(string psGame)
        {
            string lsCrit = Path.Combine(psGame, "CRIT");
            Directory.CreateDirectory(lsCrit);
            byte[] lyFile = new byte[UWCritterAnimations.NameCount * UWCritterAnimations.NameSize + UWCritterAnimations.TypeCount * 2];
            for (int liName = 0; liName < UWCritterAnimations.NameCount; liName++)
            {
                byte[] lyName = System.Text.Encoding.ASCII.GetBytes("anim" + liName);
                Array.Copy(lyName, 0, lyFile, liName * UWCritterAnimations.NameSize, lyName.Length);
            }
            for (int liType = 0; liType < UWCritterAnimations.TypeCount; liType++)
            {
                lyFile[UWCritterAnimations.NameCount * UWCritterAnimations.NameSize + liType * 2] = (byte)(liType % UWCritterAnimations.NameCount);
            }
            File.WriteAllBytes(Path.Combine(lsCrit, UWCritterAnimations.AssociationFile), lyFile);
        }
    }
}
