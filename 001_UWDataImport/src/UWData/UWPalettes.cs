using System;
using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The game's palettes: PALS.DAT holds the main palettes (768 bytes each), ALLPALS.DAT the
    /// auxiliary ones, 16 main-palette indices each, which 4-bit pictures draw through.
    /// A missing file gives no palettes of that kind.
    /// </summary>
    public sealed class UWPalettes
    {
        public const string MainFile = "PALS.DAT";
        public const string AuxiliaryFile = "ALLPALS.DAT";
        public const int MainSize = UWPalette.Size * 3;
        public const int AuxiliarySize = 16;

        private readonly List<UWPalette> mOMain = new List<UWPalette>();
        private readonly List<byte[]> mOAuxiliary = new List<byte[]>();

        public UWPalettes(string psPath)
        {
            string lsMain = Path.Combine(psPath ?? string.Empty, MainFile);
            if (File.Exists(lsMain))
            {
                byte[] lyData = File.ReadAllBytes(lsMain);
                // A trailing part shorter than a whole palette is no palette.
                for (int liAt = 0; liAt + MainSize <= lyData.Length; liAt += MainSize)
                {
                    mOMain.Add(UWPalette.FromVga(lyData, liAt));
                }
            }
            string lsAuxiliary = Path.Combine(psPath ?? string.Empty, AuxiliaryFile);
            if (File.Exists(lsAuxiliary))
            {
                byte[] lyData = File.ReadAllBytes(lsAuxiliary);
                for (int liAt = 0; liAt + AuxiliarySize <= lyData.Length; liAt += AuxiliarySize)
                {
                    byte[] lyEntry = new byte[AuxiliarySize];
                    Array.Copy(lyData, liAt, lyEntry, 0, AuxiliarySize);
                    mOAuxiliary.Add(lyEntry);
                }
            }
        }

        public int Count => mOMain.Count;

        /// <summary>A main palette; an index the file does not have throws.</summary>
        public UWPalette GetPalette(int piPalette)
        {
            if (piPalette < 0 || piPalette >= mOMain.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(piPalette), piPalette, "no such palette in " + MainFile);
            }
            return mOMain[piPalette];
        }

        /// <summary>The 16 main-palette indices of an auxiliary palette, or null when there is none.</summary>
        public byte[] GetAuxiliary(int piPalette)
        {
            return piPalette >= 0 && piPalette < mOAuxiliary.Count ? mOAuxiliary[piPalette] : null;
        }

        /// <summary>One colour of a main palette as blue, green, red and alpha.</summary>
        public byte[] GetMainPaletteBGRA(int piPalette, int piIndex)
        {
            return GetPalette(piPalette).GetBGRA(piIndex);
        }
    }
}
