using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The see-through colour tables (XFER.DAT): 256 bytes each, the index a colour shows as
    /// behind a tinted or dimmed surface.
    /// </summary>
    public sealed class UWTransparencyTables
    {
        public const string FileName = "XFER.DAT";
        public const int TableSize = 256;
        public const int CubeSide = 64;

        /// <summary>The tables, in file order; the order is the value each has.</summary>
        public enum FadeTable { Red, Green, Blue, Dark, Light }

        /// <summary>How many tables there are.</summary>
        public const int Count = 5;

        private readonly List<byte[]> mOTables = new List<byte[]>();

        public UWTransparencyTables(string psPath, UWGame peGame)
        {
            Game = peGame;
            string lsFile = Path.Combine(psPath ?? string.Empty, FileName);
            if (!File.Exists(lsFile)) return;
            byte[] lyData = File.ReadAllBytes(lsFile);
            for (int liTable = 0; liTable < Count && (liTable + 1) * TableSize <= lyData.Length; liTable++)
            {
                byte[] lyTable = new byte[TableSize];
                System.Array.Copy(lyData, liTable * TableSize, lyTable, 0, TableSize);
                mOTables.Add(lyTable);
            }
        }

        public UWGame Game { get; }

        public bool IsLoaded => mOTables.Count > 0;

        /// <summary>The index piForeground shows as through a table; itself for a table the file lacks.</summary>
        public byte Apply(FadeTable peTable, int piForeground)
        {
            int liTable = (int)peTable;
            return liTable >= 0 && liTable < mOTables.Count ? mOTables[liTable][piForeground & 0xFF] : (byte)piForeground;
        }

        /// <summary>
        /// For every colour of a 64-step cube (red fastest, then green, then blue), the nearest
        /// colour of the palette, index 0 (which draws nothing) left out.
        /// </summary>
        public static byte[] BuildInverseLookup(UWColor32[] paPalette)
        {
            byte[] lyCube = new byte[CubeSide * CubeSide * CubeSide];
            for (int liBlue = 0; liBlue < CubeSide; liBlue++)
            {
                for (int liGreen = 0; liGreen < CubeSide; liGreen++)
                {
                    for (int liRed = 0; liRed < CubeSide; liRed++)
                    {
                        // Cell centres: step 0 is 2, step 63 is 254.
                        lyCube[(liBlue * CubeSide + liGreen) * CubeSide + liRed] =
                            Nearest(paPalette, liRed * 4 + 2, liGreen * 4 + 2, liBlue * 4 + 2, 1);
                    }
                }
            }
            return lyCube;
        }

        /// <summary>The palette index from piFirst on nearest a colour, passing over those pFSkip names; ties go to the lower index.</summary>
        public static byte Nearest(UWColor32[] paPalette, int piRed, int piGreen, int piBlue, int piFirst, System.Func<int, bool> pFSkip = null)
        {
            int liBest = int.MaxValue;
            byte lyBest = (byte)piFirst;
            for (int liIndex = piFirst; liIndex < paPalette.Length; liIndex++)
            {
                if (pFSkip != null && pFSkip(liIndex)) continue;
                int liRed = paPalette[liIndex].R - piRed;
                int liGreen = paPalette[liIndex].G - piGreen;
                int liBlue = paPalette[liIndex].B - piBlue;
                int liDistance = liRed * liRed + liGreen * liGreen + liBlue * liBlue;
                if (liDistance < liBest)
                {
                    liBest = liDistance;
                    lyBest = (byte)liIndex;
                }
            }
            return lyBest;
        }
    }
}
