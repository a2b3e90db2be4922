/*
 * Loads one game's pictures on demand and caches each file's list under its canonical type.
 * Callers name a picture by any TextureTypes value; Canonical turns aliases into the file they
 * stand for, FileOf turns that into a file name, and fFile reads and parses the file once, as .GR
 * pictures, .TR textures or a single whole screen. GetTextureByType then picks the entry and lets
 * the language captions replace it. The constructor reads every screen straight away to fill
 * BitmapFiles, and all other files are read on their first request.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One game's pictures: the .GR files, the whole screens (the first game's .BYT files, the
    /// second game's BYT.ARK blocks) and the wall and floor textures (.TR). A file is read the
    /// first time one of its pictures is asked for; a missing file has no pictures.
    /// </summary>
    public sealed partial class UWTextures
    {
        // .GR picture formats.
        private const int Format8Bit = 0x04;
        /// <summary>
        /// Packed 4-bit pictures are run-length coded and decoded by UWRleDecoder, while Format4Bit
        /// stores two pixels per byte. Any format byte other than these three makes the entry
        /// empty.
        /// </summary>
        private const int Format4BitPacked = 0x08;
        private const int Format4Bit = 0x0A;

        /// <summary>
        /// A null path becomes the empty string, so Path.Combine yields the bare file name, which
        /// is resolved against the working directory.
        /// </summary>
        private readonly string msPath;
        private readonly UWPalettes mOPalettes;
        /// <summary>
        /// Keyed by canonical type, and it also keeps empty lists, so a missing or unreadable file
        /// is looked for only once.
        /// </summary>
        private readonly Dictionary<UWTexture.TextureTypes, List<UWTexture>> mOFiles =
            new Dictionary<UWTexture.TextureTypes, List<UWTexture>>();
        /// <summary>
        /// Every lookup and fill of mOFiles happens under this lock, so two threads asking for the
        /// same file cannot both read it.
        /// </summary>
        private readonly object mOLock = new object();

        public UWTextures(string psPath, UWPalettes pOPalettes, UWGame peGame)
        {
            msPath = psPath ?? string.Empty;
            mOPalettes = pOPalettes;
            Game = peGame;
            // The screens are read at once, so BitmapFiles says which ones the data has, under
            // every name they go by.
            foreach (UWTexture.TextureTypes leType in Enum.GetValues(typeof(UWTexture.TextureTypes)))
            {
                // Every enum value is visited, aliases included. For example, Map, Parchment and
                // Pictures320 all resolve to BLNKMAP and end up as three BitmapFiles keys for the
                // same UWTexture object.
                if (!UWPicturePack.IsScreen(Canonical(leType))) continue;
                List<UWTexture> lOScreen = fFile(Canonical(leType));
                // A screen whose data is missing or too short gets no key, so
                // BitmapFiles.ContainsKey tells which screens the data really has.
                if (lOScreen.Count > 0) BitmapFiles[leType] = lOScreen[0];
            }
        }

        public UWGame Game { get; }

        /// <summary>The whole screens the data has, by each of their names.</summary>
        public Dictionary<UWTexture.TextureTypes, UWTexture> BitmapFiles { get; } =
            new Dictionary<UWTexture.TextureTypes, UWTexture>();

        /// <summary>
        /// A picture as the running language shows it. An index the file does not have (a
        /// missing file has none) throws ArgumentOutOfRangeException.
        /// </summary>
        public UWTexture GetTextureByType(UWTexture.TextureTypes peType, int piIndex = 0)
        {
            // The type is made canonical before both the read and the localization, so the
            // captions are looked up under the file's own name rather than under an alias.
            UWTexture.TextureTypes leType = Canonical(peType);
            UWTexture lOPicture = fOriginal(leType, piIndex);
            // Only has an effect when Words is set; otherwise the cached picture itself is
            // returned.
            fLocalize(ref lOPicture, leType, piIndex);
            return lOPicture;
        }

        /// <summary>As GetTextureByType, but null for a picture the data does not have.</summary>
        public UWTexture Find(UWTexture.TextureTypes peType, int piIndex)
        {
            // Testing the index first keeps Find from throwing. The second fFile call inside
            // GetTextureByType hits the cache.
            List<UWTexture> lOFile = fFile(Canonical(peType));
            return piIndex >= 0 && piIndex < lOFile.Count ? GetTextureByType(peType, piIndex) : null;
        }

        /// <summary>Every picture of a file, in file order; empty for a missing file.</summary>
        public List<UWTexture> GetTexturesByType(UWTexture.TextureTypes peType)
        {
            // Returns the cached list itself, not a copy.
            return fFile(Canonical(peType));
        }

        // The running language's captions (UWTextures.Words.cs).
        partial void fLocalize(ref UWTexture pOPicture, UWTexture.TextureTypes peType, int piIndex);

        /// <summary>The file a name stands for: the names the screens use map onto the game's files.</summary>
        public static UWTexture.TextureTypes Canonical(UWTexture.TextureTypes peType)
        {
            // Values not listed, including the file types themselves, map to themselves, so
            // Canonical(Canonical(x)) equals Canonical(x).
            switch (peType)
            {
                case UWTexture.TextureTypes.Map:
                case UWTexture.TextureTypes.Parchment:
                case UWTexture.TextureTypes.Pictures320: return UWTexture.TextureTypes.BLNKMAP;
                case UWTexture.TextureTypes.ChargenBook: return UWTexture.TextureTypes.CHARGEN;
                case UWTexture.TextureTypes.Backgrounds_1: return UWTexture.TextureTypes.CONV;
                case UWTexture.TextureTypes.UiImages: return UWTexture.TextureTypes.MAIN;
                case UWTexture.TextureTypes.Skytile: return UWTexture.TextureTypes.PRES1;
                case UWTexture.TextureTypes.SkyTitle: return UWTexture.TextureTypes.PRES2;
                case UWTexture.TextureTypes.Wall: return UWTexture.TextureTypes.WALL;
                case UWTexture.TextureTypes.Floor: return UWTexture.TextureTypes.FLOOR;
                case UWTexture.TextureTypes.Paperdoll:
                case UWTexture.TextureTypes.BodyArt:
                case UWTexture.TextureTypes.InventoryFigure: return UWTexture.TextureTypes.BODIES;
                case UWTexture.TextureTypes.Paperdoll1Hands:
                case UWTexture.TextureTypes.PlayerFemale: return UWTexture.TextureTypes.ARMOR_F;
                case UWTexture.TextureTypes.Paperdoll2Hands:
                case UWTexture.TextureTypes.PlayerMale: return UWTexture.TextureTypes.ARMOR_M;
                case UWTexture.TextureTypes.Buttons:
                case UWTexture.TextureTypes.Paper320: return UWTexture.TextureTypes.BUTTONS;
                case UWTexture.TextureTypes.CHAIN: return UWTexture.TextureTypes.CHAINS;
                case UWTexture.TextureTypes.NPC_Head: return UWTexture.TextureTypes.CHARHEAD;
                case UWTexture.TextureTypes.Chargen: return UWTexture.TextureTypes.CHRBTNS;
                case UWTexture.TextureTypes.Cursors:
                case UWTexture.TextureTypes.MenuPointer: return UWTexture.TextureTypes.CURSORS;
                case UWTexture.TextureTypes._GenericObject: return UWTexture.TextureTypes.DRAGONS;
                case UWTexture.TextureTypes.FoeEyes: return UWTexture.TextureTypes.EYES;
                case UWTexture.TextureTypes.Flasks:
                case UWTexture.TextureTypes.UserInterface:
                case UWTexture.TextureTypes.VitalBackPanel: return UWTexture.TextureTypes.FLASKS;
                case UWTexture.TextureTypes.Random_Picture: return UWTexture.TextureTypes.GENHEAD;
                case UWTexture.TextureTypes.DEFAULTS:
                case UWTexture.TextureTypes.Body_Picture: return UWTexture.TextureTypes.HEADS;
                case UWTexture.TextureTypes.COMMAND_BUTTONS: return UWTexture.TextureTypes.LFTI;
                case UWTexture.TextureTypes.Inventory:
                case UWTexture.TextureTypes.Objects:
                case UWTexture.TextureTypes.MagicRunes:
                case UWTexture.TextureTypes.Generic16x11:
                case UWTexture.TextureTypes.Projectile:
                case UWTexture.TextureTypes.ProjectileImages: return UWTexture.TextureTypes.OBJECTS;
                case UWTexture.TextureTypes.OPTION_BUTTONS: return UWTexture.TextureTypes.OPTB;
                case UWTexture.TextureTypes.Init: return UWTexture.TextureTypes.OPTBTNS;
                case UWTexture.TextureTypes.Panels: return UWTexture.TextureTypes.PANELS;
                case UWTexture.TextureTypes.Bubbles:
                case UWTexture.TextureTypes.POWER_GEM:
                case UWTexture.TextureTypes.PowerFlask: return UWTexture.TextureTypes.POWER;
                case UWTexture.TextureTypes.SCROLLEDGE:
                case UWTexture.TextureTypes.SCROLL_EDGES:
                case UWTexture.TextureTypes.Decorations: return UWTexture.TextureTypes.SCRLEDGE;
                case UWTexture.TextureTypes.Icon:
                case UWTexture.TextureTypes.SpellIcons:
                case UWTexture.TextureTypes.SpellPictures:
                case UWTexture.TextureTypes.RuneFigure: return UWTexture.TextureTypes.SPELLS;
                case UWTexture.TextureTypes.Teeth: return UWTexture.TextureTypes.THRREDWIN;
                case UWTexture.TextureTypes.WeaponAttack: return UWTexture.TextureTypes.WEAPONS;
                case UWTexture.TextureTypes.MapFacets: return UWTexture.TextureTypes.GEMPT;
                default: return peType;
            }
        }

        /// <summary>The name of the file a picture type is read from in this game.</summary>
        public string FileOf(UWTexture.TextureTypes peType)
        {
            UWTexture.TextureTypes leType = Canonical(peType);
            // In the second game, walls and floors come from the same T64.TR file and share one
            // cache entry under WALL or FLOOR.
            if (leType == UWTexture.TextureTypes.WALL) return Game == UWGame.Uw2 ? "T64.TR" : "W64.TR";
            if (leType == UWTexture.TextureTypes.FLOOR) return Game == UWGame.Uw2 ? "T64.TR" : "F32.TR";
            // In the first game, each screen is its own file named after the type, for example
            // BLNKMAP.BYT. In the second game, all screens share one archive, and fScreenBlock
            // chooses the block.
            if (UWPicturePack.IsScreen(leType)) return Game == UWGame.Uw2 ? UWScreensUw2.ArchiveName : leType + ".BYT";
            return UWPicturePack.Stem(leType) + ".GR";
        }

        /// <summary>The second game's BYT.ARK block of a screen, and the palette of a screen.</summary>
        private int fScreenBlock(UWTexture.TextureTypes peType)
        {
            // This is used only for the second game, as the block index and as the key for
            // UWScreensUw2.PaletteOf. Any screen not listed, WIN2 among them, falls to
            // EndOfGameSecond.
            switch (peType)
            {
                case UWTexture.TextureTypes.BLNKMAP: return (int)UWScreensUw2.ScreenEnum.Automap;
                case UWTexture.TextureTypes.CHARGEN: return (int)UWScreensUw2.ScreenEnum.CharacterCreation;
                case UWTexture.TextureTypes.CONV: return (int)UWScreensUw2.ScreenEnum.Conversation;
                case UWTexture.TextureTypes.MAIN: return (int)UWScreensUw2.ScreenEnum.GameScreen;
                case UWTexture.TextureTypes.OPSCR: return (int)UWScreensUw2.ScreenEnum.MainMenu;
                case UWTexture.TextureTypes.PRES1: return (int)UWScreensUw2.ScreenEnum.OriginLogo;
                case UWTexture.TextureTypes.PRES2: return (int)UWScreensUw2.ScreenEnum.LookingGlassLogo;
                case UWTexture.TextureTypes.WIN1: return (int)UWScreensUw2.ScreenEnum.EndOfGame;
                default: return (int)UWScreensUw2.ScreenEnum.EndOfGameSecond;
            }
        }

        // The same palettes in both games: the map 1, character creation 3, the menu 2, the two
        // logos 5 and 6, the ending 7.
        private int fScreenPalette(UWTexture.TextureTypes peType)
        {
            // In the first game, CONV and MAIN are not listed and get palette 0.
            if (Game == UWGame.Uw2) return UWScreensUw2.PaletteOf((UWScreensUw2.ScreenEnum)fScreenBlock(peType));
            switch (peType)
            {
                case UWTexture.TextureTypes.BLNKMAP: return 1;
                case UWTexture.TextureTypes.CHARGEN: return 3;
                case UWTexture.TextureTypes.OPSCR: return 2;
                case UWTexture.TextureTypes.PRES1: return 5;
                case UWTexture.TextureTypes.PRES2: return 6;
                case UWTexture.TextureTypes.WIN1:
                case UWTexture.TextureTypes.WIN2: return 7;
                default: return 0;
            }
        }

        private UWTexture fOriginal(UWTexture.TextureTypes peType, int piIndex)
        {
            List<UWTexture> lOFile = fFile(Canonical(peType));
            // A missing file yields an empty list, so every index throws here.
            if (piIndex < 0 || piIndex >= lOFile.Count)
            {
                // The message names the file, not the enum value the caller used.
                throw new ArgumentOutOfRangeException(nameof(piIndex), piIndex,
                    FileOf(peType) + " has no picture " + piIndex);
            }
            return lOFile[piIndex];
        }

        private List<UWTexture> fFile(UWTexture.TextureTypes peType)
        {
            lock (mOLock)
            {
                // On a miss, the empty list is filled and then stored before the lock is released,
                // so no other thread ever sees a half-filled list.
                if (mOFiles.TryGetValue(peType, out List<UWTexture> lOFile)) return lOFile;
                lOFile = new List<UWTexture>();
                string lsPath = Path.Combine(msPath, FileOf(peType));
                if (File.Exists(lsPath))
                {
                    byte[] lyData = File.ReadAllBytes(lsPath);
                    // This check runs before the screen test because WALL and FLOOR are not
                    // screens. Every other type that is not a screen is treated as a .GR file.
                    if (peType == UWTexture.TextureTypes.WALL || peType == UWTexture.TextureTypes.FLOOR)
                        ReadTextures(lyData, peType, mOPalettes, lOFile);
                    else if (!UWPicturePack.IsScreen(peType))
                        ReadPictures(lyData, peType, mOPalettes, lOFile);
                    else
                    {
                        // For the second game, a block that is absent or out of range becomes null
                        // and leaves the screen out.
                        byte[] lyScreen = Game == UWGame.Uw2
                            ? fArkBlock(lyData, fScreenBlock(peType)) : lyData;
                        // Bytes beyond one full screen are ignored. Data shorter than one screen
                        // gives no picture at all rather than a partial one.
                        if (lyScreen != null && lyScreen.Length >= UWScreensUw2.ScreenWidth * UWScreensUw2.ScreenHeight)
                        {
                            byte[] lyIndices = new byte[UWScreensUw2.ScreenWidth * UWScreensUw2.ScreenHeight];
                            Array.Copy(lyScreen, lyIndices, lyIndices.Length);
                            // A screen is always index 0 of its list, draws straight through its
                            // main palette, and keeps index 0 clear.
                            lOFile.Add(new UWTexture(peType, 0, UWScreensUw2.ScreenWidth, UWScreensUw2.ScreenHeight,
                                lyIndices, mOPalettes, fScreenPalette(peType), null, true));
                        }
                    }
                }
                mOFiles[peType] = lOFile;
                return lOFile;
            }
        }

        private static byte[] fArkBlock(byte[] pyArk, int piBlock)
        {
            // The whole archive is parsed again for every screen. This happens once per screen,
            // since fFile caches the result.
            UWArk lOArk = UWArk.Read(pyArk, UWArk.LayoutEnum.Uw2);
            // Checking BlockCount first keeps IsPresent and ReadBlock within the archive's block
            // table.
            return piBlock < lOArk.BlockCount && lOArk.IsPresent(piBlock) ? lOArk.ReadBlock(piBlock) : null;
        }

        /// <summary>
        /// A .GR file: a format byte, a 16-bit count and 32-bit offsets; at each offset a picture's
        /// format, width and height, an auxiliary palette for 4-bit pictures, a 16-bit length
        /// (in units of the format) and the pixels. An entry that points nowhere is empty.
        /// </summary>
        public static void ReadPictures(byte[] pyData, UWTexture.TextureTypes peType, UWPalettes pOPalettes, List<UWTexture> pOInto)
        {
            // The header takes three bytes: the format byte at 0 is skipped, and the count is at
            // offsets 1 and 2.
            if (pyData.Length < 3) return;
            int liCount = UWBinary.Read16(pyData, 1);
            // The loop also stops when the offset table runs past the data. A count larger than
            // the table gives only as many entries as fit.
            for (int liEntry = 0; liEntry < liCount && 3 + liEntry * 4 + 4 <= pyData.Length; liEntry++)
            {
                uint luAt = UWBinary.Read32(pyData, 3 + liEntry * 4);
                // Five bytes at the offset must exist, covering format, width, height and the two
                // bytes after them. An offset pointing past the data, or a picture fPicture
                // rejects, becomes an empty entry, so list positions still match file indices.
                UWTexture lOPicture = luAt + 5 <= (uint)pyData.Length
                    ? fPicture(pyData, (int)luAt, peType, liEntry, pOPalettes) : null;
                pOInto.Add(lOPicture ?? UWTexture.Empty(peType, liEntry, pOPalettes));
            }
        }

        private static UWTexture fPicture(byte[] pyData, int piAt, UWTexture.TextureTypes peType, int piIndex, UWPalettes pOPalettes)
        {
            // Width and height are single bytes, so a picture is at most 255 × 255.
            int liFormat = pyData[piAt];
            int liWidth = pyData[piAt + 1];
            int liHeight = pyData[piAt + 2];
            int liPixels = liWidth * liHeight;
            if (liFormat == Format8Bit)
            {
                // For 8-bit pictures, bytes 3 and 4 are passed over and the pixels start at byte
                // 5; the stored length is not checked.
                int liStart = piAt + 5;
                if (liStart + liPixels > pyData.Length) return null;
                byte[] lyIndices = new byte[liPixels];
                Array.Copy(pyData, liStart, lyIndices, 0, liPixels);
                return new UWTexture(peType, piIndex, liWidth, liHeight, lyIndices, pOPalettes, 0, null, true);
            }
            // For 4-bit formats, byte 3 picks the auxiliary palette and bytes 4 and 5 are skipped,
            // so pixels start at byte 6.
            if (liFormat != Format4Bit && liFormat != Format4BitPacked) return null;
            if (piAt + 6 > pyData.Length) return null;
            // Without palettes, or when GetAuxiliary gives null, the identity table maps nibble n
            // to main index n.
            byte[] lyAuxiliary = pOPalettes?.GetAuxiliary(pyData[piAt + 3]) ?? fIdentity();
            int liData = piAt + 6;
            byte[] lyNibbles;
            if (liFormat == Format4BitPacked)
            {
                // The decoder is asked for exactly width × height pixels, 4 bits each.
                lyNibbles = UWRleDecoder.Decode(pyData, liData, 4, liPixels);
            }
            else
            {
                // Two pixels share each byte, rounded up. For example, 5 × 3 = 15 pixels need (15
                // + 1) / 2 = 8 bytes, and the low nibble of the last byte goes unused.
                if (liData + (liPixels + 1) / 2 > pyData.Length) return null;
                lyNibbles = new byte[liPixels];
                for (int liAt = 0; liAt < liPixels; liAt++)
                {
                    byte lyByte = pyData[liData + liAt / 2];
                    // The high nibble is the left pixel.
                    lyNibbles[liAt] = (byte)((liAt & 1) == 0 ? lyByte >> 4 : lyByte & 0x0F);
                }
            }
            // All .GR pictures use main palette 0 and keep index 0 clear; only 4-bit ones carry an
            // auxiliary palette.
            return new UWTexture(peType, piIndex, liWidth, liHeight, lyNibbles, pOPalettes, 0, lyAuxiliary, true);
        }

        // Without ALLPALS.DAT a 4-bit picture draws through main indices 0 to 15.
        private static byte[] fIdentity()
        {
            // This builds a fresh array on each call, so no two pictures share one identity table.
            byte[] lyIdentity = new byte[UWPalettes.AuxiliarySize];
            for (int liAt = 0; liAt < lyIdentity.Length; liAt++) lyIdentity[liAt] = (byte)liAt;
            return lyIdentity;
        }

        /// <summary>
        /// A .TR file: a byte, the side of its square textures, a 16-bit count and 32-bit offsets
        /// to side × side indices in palette 0. Textures are opaque.
        /// </summary>
        public static void ReadTextures(byte[] pyData, UWTexture.TextureTypes peType, UWPalettes pOPalettes, List<UWTexture> pOInto)
        {
            // Bytes 0 to 3 hold the header: an unused byte, the side length at 1, and the count at
            // 2 and 3. The offset table starts at byte 4.
            if (pyData.Length < 4) return;
            // One side length applies to every texture in the file. For example, a side of 64
            // means each entry needs 64 × 64 = 4096 bytes from its offset.
            int liSide = pyData[1];
            int liCount = UWBinary.Read16(pyData, 2);
            for (int liEntry = 0; liEntry < liCount && 4 + liEntry * 4 + 4 <= pyData.Length; liEntry++)
            {
                uint luAt = UWBinary.Read32(pyData, 4 + liEntry * 4);
                // An entry whose bytes run past the end becomes empty but keeps its index. The
                // arithmetic is unsigned, so a huge offset cannot wrap to a negative value.
                if (luAt + (uint)(liSide * liSide) > (uint)pyData.Length)
                {
                    pOInto.Add(UWTexture.Empty(peType, liEntry, pOPalettes));
                    continue;
                }
                byte[] lyIndices = new byte[liSide * liSide];
                Array.Copy(pyData, (int)luAt, lyIndices, 0, lyIndices.Length);
                // The last argument false keeps index 0 opaque, unlike pictures and screens.
                pOInto.Add(new UWTexture(peType, liEntry, liSide, liSide, lyIndices, pOPalettes, 0, null, false));
            }
        }
    }
}
