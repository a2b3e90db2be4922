using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One picture of the game: palette indices, top row first, and the palette they draw
    /// through. A 4-bit picture's indices go through its auxiliary palette (16 main-palette
    /// indices); an 8-bit one indexes its main palette directly.
    /// </summary>
    public sealed class UWTexture
    {
        /// <summary>
        /// The picture files. The .GR files come first in their directory order (3DWIN as
        /// THRREDWIN), which puts INV at 18 as one caller counts on; then the second game's own
        /// .GR files, the whole screens, the wall and floor textures, and last the names some
        /// screens give those same files (UWTextures.Canonical says which file each stands for).
        /// </summary>
        public enum TextureTypes
        {
            THRREDWIN, ANIMO, ARMOR_F, ARMOR_M, BODIES, BUTTONS, CHAINS, CHARHEAD, CHRBTNS, COMPASS,
            CONVERSE, CURSORS, DOORS, DRAGONS, EYES, FLASKS, GENHEAD, HEADS, INV, LFTI, OBJECTS,
            OPBTN, OPTB, OPTBTNS, PANELS, POWER, QUESTION, SCRLEDGE, SPELLS, TMFLAT, TMOBJ, VIEWS,
            WEAPONS,
            GEMPT, GHED,
            BLNKMAP, CHARGEN, CONV, MAIN, OPSCR, PRES1, PRES2, WIN1, WIN2,
            WALL, FLOOR,
            Backgrounds_1, BodyArt, Body_Picture, Bubbles, Buttons, CHAIN, COMMAND_BUTTONS,
            Chargen, ChargenBook, Cursors, DEFAULTS, Decorations, Flasks, Floor, FoeEyes, FontPuzzleObjects,
            Generic16x11, Icon, Init, Inventory, InventoryFigure, MagicRunes, Map, MapFacets, MenuPointer,
            NPC_Head, OPTION_BUTTONS, Objects, POWER_GEM, Panels, Paper320, Paperdoll, Paperdoll1Hands,
            Paperdoll2Hands, Parchment, Pictures320, PlayerFemale, PlayerMale, PowerFlask, Projectile,
            ProjectileImages, Random_Picture, RuneFigure, SCROLLEDGE, SCROLL_EDGES, SkyTitle, Skytile,
            SpellIcons, SpellPictures, Teeth, UiImages, UserInterface, VitalBackPanel, Wall, WeaponAttack,
            _GenericObject
        }

        public TextureTypes TextureType { get; }

        /// <summary>Its place in its file.</summary>
        public int Index { get; }

        public int Width { get; set; }

        public int Height { get; set; }

        public byte[] PaletteIndices { get; private set; }

        /// <summary>The palettes the picture was read against.</summary>
        public UWPalettes Palettes { get; }

        public int MainPaletteIndex { get; }

        /// <summary>The 16 main-palette indices a 4-bit picture draws through; null for 8-bit ones.</summary>
        public byte[] AuxiliaryPalette { get; }

        /// <summary>Whether index 0 draws nothing (pictures); wall and floor textures are opaque.</summary>
        public bool ZeroIsClear { get; }

        /// <summary>An entry of its file that holds no picture.</summary>
        public bool IsEmptyEntry { get; }

        public UWTexture(TextureTypes peType, int piIndex, int piWidth, int piHeight, byte[] pyIndices,
            UWPalettes pOPalettes, int piMainPalette, byte[] pyAuxiliary, bool pbZeroIsClear)
        {
            TextureType = peType;
            Index = piIndex;
            Width = piWidth;
            Height = piHeight;
            PaletteIndices = pyIndices ?? new byte[0];
            Palettes = pOPalettes;
            MainPaletteIndex = piMainPalette;
            AuxiliaryPalette = pyAuxiliary;
            ZeroIsClear = pbZeroIsClear;
        }

        /// <summary>An entry of a file that has no picture.</summary>
        public static UWTexture Empty(TextureTypes peType, int piIndex, UWPalettes pOPalettes)
        {
            return new UWTexture(peType, piIndex, 0, 0, new byte[0], pOPalettes, 0, null, true, true);
        }

        private UWTexture(TextureTypes peType, int piIndex, int piWidth, int piHeight, byte[] pyIndices,
            UWPalettes pOPalettes, int piMainPalette, byte[] pyAuxiliary, bool pbZeroIsClear, bool pbEmpty)
            : this(peType, piIndex, piWidth, piHeight, pyIndices, pOPalettes, piMainPalette, pyAuxiliary, pbZeroIsClear)
        {
            IsEmptyEntry = pbEmpty;
        }

        /// <summary>A copy with its own indices, so changing them leaves the source alone.</summary>
        public UWTexture(UWTexture pOSource)
            : this(pOSource.TextureType, pOSource.Index, pOSource.Width, pOSource.Height,
                  (byte[])pOSource.PaletteIndices.Clone(), pOSource.Palettes, pOSource.MainPaletteIndex,
                  pOSource.AuxiliaryPalette, pOSource.ZeroIsClear, pOSource.IsEmptyEntry)
        {
        }

        /// <summary>The same picture and palette over other indices.</summary>
        public UWTexture WithPixels(byte[] pyIndices)
        {
            return new UWTexture(TextureType, Index, Width, Height, pyIndices, Palettes, MainPaletteIndex,
                AuxiliaryPalette, ZeroIsClear, IsEmptyEntry);
        }

        /// <summary>Overwrites the indices from piStart on with pyIndices, as far as the picture reaches.</summary>
        public void ReplaceIndices(int piStart, byte[] pyIndices)
        {
            byte[] lyIndices = (byte[])PaletteIndices.Clone();
            int liCount = Math.Min(pyIndices.Length, lyIndices.Length - piStart);
            if (liCount > 0) Array.Copy(pyIndices, 0, lyIndices, piStart, liCount);
            PaletteIndices = lyIndices;
        }

        /// <summary>The indices as main-palette indices: 4-bit ones through the auxiliary palette.</summary>
        public byte[] GetMainPaletteIndices()
        {
            if (AuxiliaryPalette == null) return PaletteIndices;
            byte[] lyMain = new byte[PaletteIndices.Length];
            for (int liAt = 0; liAt < lyMain.Length; liAt++)
            {
                lyMain[liAt] = AuxiliaryPalette[PaletteIndices[liAt] & 0x0F];
            }
            return lyMain;
        }

        /// <summary>
        /// The colours PaletteIndices index: 16 for a 4-bit picture, 256 otherwise. An entry that
        /// draws nothing has alpha 0.
        /// </summary>
        public UWColor32[] PaletteColours()
        {
            UWPalette lOPalette = fPalette();
            int liCount = AuxiliaryPalette != null ? AuxiliaryPalette.Length : UWPalette.Size;
            UWColor32[] laColours = new UWColor32[liCount];
            for (int liIndex = 0; liIndex < liCount; liIndex++)
            {
                int liMain = AuxiliaryPalette != null ? AuxiliaryPalette[liIndex] : liIndex;
                UWColor32 lOColour = lOPalette != null ? lOPalette.GetUWColor(liMain) : new UWColor32(0, 0, 0, 0);
                // Only main index 0 is clear, and only in pictures that keep it clear.
                lOColour.A = ZeroIsClear && liMain == 0 ? (byte)0 : (byte)255;
                laColours[liIndex] = lOColour;
            }
            return laColours;
        }

        /// <summary>Every pixel's colour, top row first.</summary>
        public UWColor32[] GetUWColor32()
        {
            UWColor32[] laPalette = PaletteColours();
            UWColor32[] laPixels = new UWColor32[Width * Height];
            for (int liAt = 0; liAt < laPixels.Length && liAt < PaletteIndices.Length; liAt++)
            {
                int liIndex = PaletteIndices[liAt];
                // An index past a 4-bit palette draws nothing.
                if (liIndex < laPalette.Length) laPixels[liAt] = laPalette[liIndex];
            }
            return laPixels;
        }

        private UWPalette fPalette()
        {
            return Palettes != null && MainPaletteIndex >= 0 && MainPaletteIndex < Palettes.Count
                ? Palettes.GetPalette(MainPaletteIndex) : null;
        }
    }
}
