using System.Collections.Generic;
using System.IO;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The small data files that go with the pictures and character creation: CHRGEN.DAT (the
    /// creation questions, read by UWCharacterGeneration), SKILLS.DAT (the skills each class
    /// chooses from), MONO.DAT (the monochrome view's darkening tables) and the weapon colour map
    /// (the 16 colours a weapon picture takes for each body).
    /// </summary>
    public sealed class UWMiscDataFiles
    {
        public const string CharacterGenerationFile = "CHRGEN.DAT";
        public const string MonochromeFile = "MONO.DAT";

        public UWMiscDataFiles(string psPath, UWGame peGame)
        {
            string lsPath = psPath ?? string.Empty;
            string lsChargen = Path.Combine(lsPath, CharacterGenerationFile);
            CharacterGeneration = File.Exists(lsChargen) ? File.ReadAllBytes(lsChargen) : null;
            SkillChoices = new UWSkillChoices(Path.Combine(lsPath, UWSkillChoices.FileName));
            Monochrome = new UWLightLevels(lsPath, MonochromeFile);
            WeaponAttackPalettes = new UWColourMap(Path.Combine(lsPath, peGame == UWGame.Uw2 ? "WEAP.CM" : "WEAPONS.CM"));
        }

        /// <summary>CHRGEN.DAT's bytes; null without the file.</summary>
        public byte[] CharacterGeneration { get; }

        public UWSkillChoices SkillChoices { get; }

        public UWLightLevels Monochrome { get; }

        public UWColourMap WeaponAttackPalettes { get; }

        /// <summary>
        /// SKILLS.DAT: for each class in turn a count of groups, then each group as a count of
        /// skills followed by the skill numbers. The player picks one skill of each group.
        /// </summary>
        public sealed class UWSkillChoices
        {
            public const string FileName = "SKILLS.DAT";
            public const int ClassCount = 8;

            private readonly List<byte[]>[] mOGroups = new List<byte[]>[ClassCount];

            public UWSkillChoices(string psFile)
            {
                byte[] lyData = File.Exists(psFile) ? File.ReadAllBytes(psFile) : null;
                int liAt = 0;
                for (int liClass = 0; lyData != null && liClass < ClassCount; liClass++)
                {
                    // A file that ends inside a class is no file.
                    if (liAt >= lyData.Length) return;
                    List<byte[]> lOGroups = new List<byte[]>();
                    int liCount = lyData[liAt++];
                    for (int liGroup = 0; liGroup < liCount; liGroup++)
                    {
                        if (liAt >= lyData.Length || liAt + 1 + lyData[liAt] > lyData.Length) return;
                        byte[] lyGroup = new byte[lyData[liAt]];
                        System.Array.Copy(lyData, liAt + 1, lyGroup, 0, lyGroup.Length);
                        liAt += 1 + lyGroup.Length;
                        lOGroups.Add(lyGroup);
                    }
                    mOGroups[liClass] = lOGroups;
                }
                IsLoaded = lyData != null;
            }

            public bool IsLoaded { get; }

            /// <summary>The groups of a class; none for a class out of range or a missing file.</summary>
            public IEnumerable<byte[]> GetGroups(int piClass)
            {
                return IsLoaded && piClass >= 0 && piClass < ClassCount ? mOGroups[piClass] : new List<byte[]>();
            }
        }

        /// <summary>A colour map: groups of 16 main-palette indices, one per body.</summary>
        public sealed class UWColourMap
        {
            public const int GroupSize = 16;

            private readonly byte[] myData;

            public UWColourMap(string psFile)
            {
                myData = File.Exists(psFile) ? File.ReadAllBytes(psFile) : new byte[0];
            }

            public int Count => myData.Length / GroupSize;

            /// <summary>The 16 indices of a group, or null for one the file lacks.</summary>
            public byte[] Get(int piGroup)
            {
                if (piGroup < 0 || piGroup >= Count) return null;
                byte[] lyGroup = new byte[GroupSize];
                System.Array.Copy(myData, piGroup * GroupSize, lyGroup, 0, GroupSize);
                return lyGroup;
            }
        }
    }
}
