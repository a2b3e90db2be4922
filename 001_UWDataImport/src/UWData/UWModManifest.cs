using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A mod package's manifest: the mod.json at its top.
    /// </summary>
    /// <remarks>
    /// It names the mod's id, name, version, kind, licence, credit, description, its authors, the
    /// games it was made for and the mods it requires; the <c>files</c> section beside it is read
    /// by UWModFileChange.
    /// </remarks>
    public sealed class UWModManifest
    {
        /// <summary>
        /// Read from the package's top level.
        /// </summary>
        public const string FileName = "mod.json";

        /// <summary>The file extension of a mod package.</summary>
        public const string PackageExtension = ".uwmod";

        /// <summary>
        /// The editor's manifest format code: a mod.json with this "format" names its authors under
        /// "authors" and its game under "game", and lists no requirements.
        /// </summary>
        public const int EditorFormat = 2;

        public string Id;
        public string Name;
        public string Version;
        public string Kind;
        public string Licence;
        public string Credit;
        public string Description;

        /// <summary>True when the manifest is in the editor's format.</summary>
        public bool IsEditorPackage;

        /// <summary>At most 200 characters - the editor's limit for an id.</summary>
        public const int MaxEditorIdLength = 200;

        /// <summary>True when the mod was made for the named game, or lists no game at all.</summary>
        public bool IsFor(string psGame)
        {
            // A manifest that lists no game counts as made for every game.
            if (Games.Count == 0)
                return true;
            foreach (string lsGame in Games)
                if (string.Equals(lsGame, psGame, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>The manifest, or null with psError set when the json is no valid one.</summary>
        public static UWModManifest Parse(string psJson, out string psError)
        {
            Dictionary<string, object> loRoot = UWJsonReader.TryParseObject(psJson, out psError);
            if (loRoot == null)
                return null;
            UWModManifest loManifest = new UWModManifest
            {
                Id = UWJsonReader.GetString(loRoot, "id"),
                Name = UWJsonReader.GetString(loRoot, "name"),
                Version = UWJsonReader.GetString(loRoot, "version"),
                Kind = UWJsonReader.GetString(loRoot, "kind"),
                Licence = UWJsonReader.GetString(loRoot, "licence") ?? UWJsonReader.GetString(loRoot, "license"),
                Credit = UWJsonReader.GetString(loRoot, "credit"),
                Description = UWJsonReader.GetString(loRoot, "description")
            };
            // A missing "format" reads as 0, which is not the editor's format.
            loManifest.IsEditorPackage = (int)UWJsonReader.GetNumber(loRoot, "format", 0) == EditorFormat;
            if (loManifest.IsEditorPackage)
            {
                // An editor package's kind is always "uwmod", whatever the file says; its
                // "requires" is not read.
                loManifest.Kind = "uwmod";
                loManifest.Authors = UWJsonReader.GetStrings(loRoot, "authors");
                loManifest.Games = UWJsonReader.GetStrings(loRoot, "game");
            }
            else
            {
                // "author" and "authors" are merged, the entries under "author" first.
                loManifest.Authors = UWJsonReader.GetStrings(loRoot, "author");
                loManifest.Authors.AddRange(UWJsonReader.GetStrings(loRoot, "authors"));
                loManifest.Games = UWJsonReader.GetStrings(loRoot, "games");
                foreach (string lsRequirement in UWJsonReader.GetStrings(loRoot, "requires"))
                {
                    Requirement loItem = ParseRequirement(lsRequirement);
                    // A requirement that does not parse is dropped without a warning.
                    if (loItem != null)
                        loManifest.Requires.Add(loItem);
                }
            }
            // The name falls back to the id, which may itself be null.
            if (loManifest.Name == null)
                loManifest.Name = loManifest.Id;
            return loManifest;
        }

        /// <summary>"id" or "id >= version"; null when the text is no valid requirement.</summary>
        public static Requirement ParseRequirement(string psText)
        {
            // Null becomes empty and is refused. Example: "core.fix >= 1.2" gives Id "core.fix"
            // and LowestVersion "1.2". "core.fix >=" gives no version.
            string lsWhole = (psText ?? string.Empty).Trim();
            string lsVersion = null;
            int liBound = lsWhole.IndexOf(">=", StringComparison.Ordinal);
            if (liBound >= 0)
            {
                lsVersion = lsWhole.Substring(liBound + 2).Trim();
                lsWhole = lsWhole.Substring(0, liBound).Trim();
            }
            // Upper-case letters make an id invalid.
            if (!IsValidId(lsWhole))
                return null;
            return new Requirement { Id = lsWhole, LowestVersion = string.IsNullOrEmpty(lsVersion) ? null : lsVersion };
        }

        /// <summary>Editor-format ids: not blank, at most 200 chars and no control char.</summary>
        public static bool IsValidEditorId(string psId)
        {
            // Editor ids are checked more loosely than IsValidId: any character but a control
            // character.
            if (string.IsNullOrWhiteSpace(psId) || psId.Length > MaxEditorIdLength)
                return false;
            foreach (char lcChar in psId)
                if (char.IsControl(lcChar))
                    return false;
            return true;
        }

        /// <summary>Lower-case letters, digits, "." and "-" - what an id is made of.</summary>
        public static bool IsValidId(string psId)
        {
            if (string.IsNullOrEmpty(psId))
                return false;
            foreach (char lcChar in psId)
            {
                bool lbValid = (lcChar >= 'a' && lcChar <= 'z') || (lcChar >= '0' && lcChar <= '9')
                    || lcChar == '-' || lcChar == '.';
                if (!lbValid)
                    return false;
            }
            return true;
        }

        /// <summary>Dotted versions, compared number by number; missing parts are 0.</summary>
        public static int CompareVersions(string psA, string psB)
        {
            // A null version is "0", and a part that is no number counts as 0. Example: "1.10"
            // beats "1.9" since 10 > 9. "1" equals "1.0", and "1.beta" equals "1".
            string[] laA = (psA ?? "0").Split('.');
            string[] laB = (psB ?? "0").Split('.');
            int liLength = Math.Max(laA.Length, laB.Length);
            for (int liIndex = 0; liIndex < liLength; liIndex++)
            {
                int lA = liIndex < laA.Length && int.TryParse(laA[liIndex].Trim(), out int lParsedA) ? lParsedA : 0;
                int lB = liIndex < laB.Length && int.TryParse(laB[liIndex].Trim(), out int lParsedB) ? lParsedB : 0;
                if (lA != lB)
                    return lA < lB ? -1 : 1;
            }
            return 0;
        }

        /// <summary>A dependency: a mod id, and optionally the lowest version of it that is good enough.</summary>
        public sealed class Requirement
        {
            public string Id;
            public string LowestVersion;

            public override string ToString()
            {
                return LowestVersion != null ? Id + " >= " + LowestVersion : Id;
            }
        }

        public List<string> Authors = new List<string>();
        public List<string> Games = new List<string>();
        public List<Requirement> Requires = new List<Requirement>();
    }
}
