using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Darkening tables (LIGHT.DAT, and MONO.DAT for the monochrome view): 16 levels of 256 bytes,
    /// each mapping a palette index to the index it shows as at that level, 0 the brightest.
    /// Without the file every index stays itself.
    /// </summary>
    public sealed class UWLightLevels
    {
        public const string FileName = "LIGHT.DAT";
        public const int LevelCount = 16;
        public const int LevelSize = 256;

        private readonly byte[] myTable;

        public UWLightLevels(string psPath) : this(psPath, FileName)
        {
        }

        public UWLightLevels(string psPath, string psFileName)
        {
            string lsFile = Path.Combine(psPath ?? string.Empty, psFileName);
            byte[] lyData = File.Exists(lsFile) ? File.ReadAllBytes(lsFile) : null;
            // A file short of the 16 levels counts as missing.
            myTable = lyData != null && lyData.Length >= LevelCount * LevelSize ? lyData : null;
        }

        public bool IsLoaded => myTable != null;

        /// <summary>The index piSource shows as at level piLevel (clamped to 0..15).</summary>
        public byte Remap(int piLevel, int piSource)
        {
            int liSource = piSource & 0xFF;
            if (myTable == null) return (byte)liSource;
            int liLevel = System.Math.Max(0, System.Math.Min(LevelCount - 1, piLevel));
            return myTable[liLevel * LevelSize + liSource];
        }
    }
}
