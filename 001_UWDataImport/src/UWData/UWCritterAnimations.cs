using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The first game's creature art index (CRIT/ASSOC.ANM beside the data folder): 32 animation
    /// names of 8 bytes, then for each of the 64 creature types its animation and auxiliary
    /// palette. The second game's art is UWCritterArtUw2.
    /// </summary>
    public sealed class UWCritterAnimations
    {
        public const string AssociationFile = "ASSOC.ANM";
        public const int NameCount = 32;
        public const int NameSize = 8;
        public const int TypeCount = 64;

        private readonly string[] msNames = new string[NameCount];
        private readonly byte[] myTypes = new byte[TypeCount * 2];

        public UWCritterAnimations(string psPath)
        {
            string lsData = (psPath ?? string.Empty).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string lsRoot = Path.GetDirectoryName(lsData) ?? string.Empty;
            string lsFile = Path.Combine(lsRoot, "CRIT", AssociationFile);
            byte[] lyData = File.Exists(lsFile) ? File.ReadAllBytes(lsFile) : null;
            if (lyData == null || lyData.Length < NameCount * NameSize + TypeCount * 2) return;
            for (int liName = 0; liName < NameCount; liName++)
            {
                msNames[liName] = System.Text.Encoding.ASCII.GetString(lyData, liName * NameSize, NameSize).TrimEnd('\0', ' ');
            }
            System.Array.Copy(lyData, NameCount * NameSize, myTypes, 0, myTypes.Length);
            IsLoaded = true;
        }

        public bool IsLoaded { get; }

        /// <summary>The animation name a creature type draws with; empty when unknown.</summary>
        public string NameOf(int piType)
        {
            if (!IsLoaded || piType < 0 || piType >= TypeCount) return string.Empty;
            int liAnimation = myTypes[piType * 2];
            return liAnimation < NameCount ? msNames[liAnimation] ?? string.Empty : string.Empty;
        }
    }
}
