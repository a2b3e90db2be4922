using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// How far the light reaches at each light level (SHADES.DAT): per level a record of 16-bit
    /// words, the shade the view starts at, the shades added per tile, the tiles before shading
    /// starts and the tiles seen at all.
    /// </summary>
    public sealed class UWShades
    {
        public const string FileName = "SHADES.DAT";
        public const int RecordSize = 12;
        /// <summary>The darkest of the 16 shades; what lies past the viewing distance shows as.</summary>
        public const int Darkest = 15;
        public const int Distances = 16;

        public struct Entry
        {
            public int StartingLightLevel;
            public int Shading;
            public int DistanceBeforeShading;
            public int ViewingDistance;
        }

        private readonly List<Entry> mOEntries = new List<Entry>();

        public UWShades(string psPath)
        {
            string lsFile = Path.Combine(psPath ?? string.Empty, FileName);
            if (!File.Exists(lsFile)) return;
            byte[] lyData = File.ReadAllBytes(lsFile);
            for (int liAt = 0; liAt + RecordSize <= lyData.Length; liAt += RecordSize)
            {
                mOEntries.Add(new Entry
                {
                    StartingLightLevel = (short)UWBinary.Read16(lyData, liAt),
                    Shading = (short)UWBinary.Read16(lyData, liAt + 2),
                    DistanceBeforeShading = (short)UWBinary.Read16(lyData, liAt + 4),
                    ViewingDistance = (short)UWBinary.Read16(lyData, liAt + 6),
                });
            }
        }

        public bool IsLoaded => mOEntries.Count > 0;

        public int Count => mOEntries.Count;

        /// <summary>The record of a light level; false (pOEntry untouched) for a level the file lacks.</summary>
        public bool TryGet(int piLevel, ref Entry pOEntry)
        {
            if (piLevel < 0 || piLevel >= mOEntries.Count) return false;
            pOEntry = mOEntries[piLevel];
            return true;
        }

        /// <summary>
        /// The shade (0 bright to 15 dark) at each of 16 tile distances for a light level, or null
        /// for a level the file lacks. The steps climb by Shading per tile past
        /// DistanceBeforeShading; stretched, they run in one straight ramp from the starting shade
        /// there to the darkest at the viewing distance. Past the viewing distance all is dark.
        /// </summary>
        public byte[] GetShadeTable(int piLevel, bool pbDiagonalStretch)
        {
            Entry lOEntry = default(Entry);
            if (!TryGet(piLevel, ref lOEntry)) return null;
            byte[] lyCurve = new byte[Distances];
            int liSpan = lOEntry.ViewingDistance - lOEntry.DistanceBeforeShading;
            for (int liDistance = 0; liDistance < Distances; liDistance++)
            {
                int liPast = System.Math.Max(0, liDistance - lOEntry.DistanceBeforeShading);
                int liShade;
                if (liDistance >= lOEntry.ViewingDistance) liShade = Darkest;
                else if (pbDiagonalStretch && liSpan > 0)
                    liShade = lOEntry.StartingLightLevel + liPast * (Darkest - lOEntry.StartingLightLevel) / liSpan;
                else liShade = lOEntry.StartingLightLevel + liPast * lOEntry.Shading;
                lyCurve[liDistance] = (byte)System.Math.Max(0, System.Math.Min(Darkest, liShade));
            }
            return lyCurve;
        }
    }
}
