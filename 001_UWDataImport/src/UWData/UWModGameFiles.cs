using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The game folder a port starts with, with the enabled mods' files laid over it.
    /// </summary>
    /// <remarks>
    /// The extracted game stays untouched (a mod change never writes into it, so turning a mod off
    /// forgets it at once and the next start is the plain game); the files with the mods laid over
    /// it live in a copy of it.<br/>
    /// The copy is reused when its mods.txt was written for the same set of mods, taken again
    /// otherwise; each mod the game refused is listed with the reason.<br/>
    /// Problem is null when all went well, or why the files with the mods could not be written - the
    /// extracted game is then the root.
    /// </remarks>
    public sealed class UWModGameFiles
    {
        public string Root { get; private set; }

        /// <summary>Null when all went well, or what makes the plain game folder the root.</summary>
        public string Problem { get; private set; }

        /// <summary>Each enabled mod's id and version that was laid over the game folder.</summary>
        public List<string> Applied { get; } = new List<string>();

        /// <summary>Each mod the game refused, and why.</summary>
        public List<string> Refused { get; } = new List<string>();

        /// <summary>The game folder's paths a mod added or replaced, sorted.</summary>
        public List<string> Changed { get; } = new List<string>();

        /// <summary>
        /// What a mods.txt must match for the copied game folder to be reused: the extraction the
        /// copy's base is, and each applied mod's id, version and the SHA-256 of its <c>mod.json</c>,
        /// in the order given.
        /// </summary>
        public static string KeyOf(string psExtraction, IEnumerable<UWModCatalog.Entry> pOPackages)
        {
            StringBuilder oKey = new StringBuilder();
            string lsMarker = Path.Combine(psExtraction, ExtractionMarker);
            oKey.Append(File.Exists(lsMarker) ? File.ReadAllText(lsMarker).Trim() : "?");
            foreach (UWModCatalog.Entry loEntry in pOPackages)
            {
                // The raw mod.json is hashed, so any edit of the manifest changes the key even
                // when the version stays.
                byte[] lyManifest = loEntry.Source.ReadAllBytes(UWModManifest.FileName);
                oKey.Append('\n').Append(loEntry.Id).Append(' ')
                    .Append(loEntry.Manifest.Version ?? "?").Append(' ')
                    .Append(lyManifest != null ? Sha256(lyManifest) : "?");
            }
            return oKey.ToString();
        }

        /// <summary>Lays the packages over a copy of the game folder; the plain folder and a problem on failure.</summary>
        public static UWModGameFiles Build(string psExtraction, string psCopy,
            IList<UWModCatalog.Entry> pOPackages, string psGame)
        {
            // Root starts at the extraction, so every early return and every caught failure leaves
            // the plain game.
            UWModGameFiles loResult = new UWModGameFiles { Root = psExtraction };
            // With no packages the copy is not even looked at.
            if (pOPackages == null || pOPackages.Count == 0)
                return loResult;
            try
            {
                loResult.fBuild(psExtraction, psCopy, pOPackages, psGame);
            }
            catch (Exception loException)
            when (loException is IOException || loException is UnauthorizedAccessException)
            {
                // Only IO and access errors are caught; anything else leaves this method. Root
                // goes back to the extraction even if fBuild got as far as setting it.
                loResult.Problem = "the game's files with the mods could not be written: " + loException.Message;
                loResult.Root = psExtraction;
            }
            return loResult;
        }

        /// <summary>Computes the result - in memory - then copies and writes it only when something changed.</summary>
        private void fBuild(string psExtraction, string psCopy,
            IList<UWModCatalog.Entry> pOPackages, string psGame)
        {
            // The files with the mods so far: a path, its bytes after the last mod that changed it,
            // and that mod's id, so a later mod's conflict says who changed the file before.
            Dictionary<string, byte[]> lxChanged = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            // Keys ignore case, like fFind, so two spellings of one path are one change.
            Dictionary<string, string> lxChangedBy = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Packages apply in list order; each mod sees the bytes the mods before it left.
            foreach (UWModCatalog.Entry loEntry in pOPackages)
            {
                string lsTag = loEntry.Id + " " + (loEntry.Manifest.Version ?? "?");
                string lsRefused = fApplyPackage(loEntry, psExtraction, psGame,
                    lxChanged, lxChangedBy, out Dictionary<string, byte[]> lxMine);
                if (lsRefused != null)
                {
                    Refused.Add(loEntry.Id + ": " + lsRefused);
                    continue;
                }
                // A mod's changes are merged only when all of its files worked, so a refused mod
                // leaves nothing behind.
                foreach (KeyValuePair<string, byte[]> loEntryPair in lxMine)
                {
                    lxChanged[loEntryPair.Key] = loEntryPair.Value;
                    lxChangedBy[loEntryPair.Key] = loEntry.Id;
                }
                Applied.Add(lsTag);
            }
            // No mod took hold: Root stays the extraction and an existing copy is left as it is.
            if (Applied.Count == 0)
                return;
            Changed.AddRange(lxChanged.Keys);
            Changed.Sort(StringComparer.OrdinalIgnoreCase);
            string lsKey = KeyOf(psExtraction, fAppliedEntries(pOPackages));
            string lsMarkerPath = Path.Combine(psCopy, MarkerName);
            // A matching mods.txt reuses the copy as it stands; its files are not checked again.
            if (File.Exists(lsMarkerPath) && File.ReadAllText(lsMarkerPath) == lsKey)
            {
                Root = psCopy;
                return;
            }
            // The copy is built in a staging folder and moved into place only when complete. A
            // staging folder left by an interrupted run is deleted first.
            string lsStaging = psCopy + ".partial";
            if (Directory.Exists(lsStaging))
                Directory.Delete(lsStaging, true);
            fCopyFolder(psExtraction, lsStaging);
            // A copy of the game folder must not keep the extraction's marker.
            string lsOriginalMarker = Path.Combine(lsStaging, ExtractionMarker);
            if (File.Exists(lsOriginalMarker))
                File.Delete(lsOriginalMarker);
            foreach (KeyValuePair<string, byte[]> loChange in lxChanged)
            {
                // A file the folder already has is overwritten in its own spelling; only a new
                // file takes the mod's spelling.
                string lsTarget = fFind(lsStaging, loChange.Key)
                    ?? Path.Combine(lsStaging, loChange.Key.Replace('/', Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(lsTarget));
                File.WriteAllBytes(lsTarget, loChange.Value);
            }
            // mods.txt goes in last, after every changed file is written.
            File.WriteAllText(Path.Combine(lsStaging, MarkerName), lsKey);
            // Directory.Move needs the target absent, so the old copy goes first.
            if (Directory.Exists(psCopy))
                Directory.Delete(psCopy, true);
            Directory.Move(lsStaging, psCopy);
            Root = psCopy;
        }

        /// <summary>The packages that took hold, for mods.txt - a mod the game refused is in no copy.</summary>
        private List<UWModCatalog.Entry> fAppliedEntries(IList<UWModCatalog.Entry> pOPackages)
        {
            // Packages are matched by the same "id version" tag that fBuild put into Applied.
            List<UWModCatalog.Entry> laApplied = new List<UWModCatalog.Entry>();
            foreach (UWModCatalog.Entry loEntry in pOPackages)
                if (Applied.Contains(loEntry.Id + " " + (loEntry.Manifest.Version ?? "?")))
                    laApplied.Add(loEntry);
            return laApplied;
        }

        /// <summary>
        /// A mod's changes on top of the ones made so far: every change needs its delta to
        /// reproduce the exact file (its size and SHA-256 as the target names them). Returns why
        /// the mod is refused, or null with the new bytes of each path in pOMine.
        /// </summary>
        private static string fApplyPackage(UWModCatalog.Entry pOEntry, string psExtraction, string psGame,
            Dictionary<string, byte[]> pOChanged, Dictionary<string, string> pOChangedBy,
            out Dictionary<string, byte[]> pOMine)
        {
            // On refusal pOMine is whatever was filled so far; the caller uses it only when null
            // is returned.
            pOMine = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            string lsManifest = pOEntry.Source.ReadAllText(UWModManifest.FileName);
            if (lsManifest == null)
                return "its mod.json cannot be read";
            List<UWModFileChange> laChanges = UWModFileChange.ParseAll(lsManifest, psGame, out string lsError);
            if (laChanges == null)
                return lsError;
            if (laChanges.Count == 0)
                return "it changes no file";
            foreach (UWModFileChange loChange in laChanges)
            {
                // The file's bytes as the game has them - the original, or what an earlier mod left.
                byte[] lyData = null;
                // An earlier mod's bytes come before the extraction's file.
                bool lbFromEarlierMod = pOChanged.TryGetValue(loChange.Path, out lyData);
                if (!lbFromEarlierMod)
                {
                    string lsFile = fFind(psExtraction, loChange.Path);
                    lyData = lsFile != null ? File.ReadAllBytes(lsFile) : null;
                }
                if (loChange.Adds)
                {
                    if (lyData != null)
                        return lbFromEarlierMod
                            ? loChange.Path + " was added by " + pOChangedBy[loChange.Path] + " before - the two mods conflict"
                            : loChange.Path + " is already there - a mod may only add a file the game lacks";
                    // An added file must be absent from both the game and earlier mods, and its
                    // delta starts from no bytes.
                    lyData = new byte[0];
                }
                else
                {
                    if (lyData == null)
                        return loChange.Path + " is not in the game";
                    // The base is checked against the bytes the game has now. If an earlier mod
                    // changed them, the mismatch is reported as a conflict with that mod.
                    if (lyData.Length != loChange.BaseSize || !string.Equals(Sha256(lyData), loChange.BaseSha256, StringComparison.OrdinalIgnoreCase))
                        return lbFromEarlierMod
                            ? loChange.Path + " was changed by " + pOChangedBy[loChange.Path] + " before - the two mods conflict"
                            : loChange.Path + " is not the file the mod was made for (another release of the game?)";
                }
                byte[] lyDelta = pOEntry.Source.ReadAllBytes(loChange.DeltaPath);
                if (lyDelta == null)
                    return loChange.DeltaPath + " is missing in the package";
                // The delta's own fingerprint is checked before it is applied.
                if (!string.Equals(Sha256(lyDelta), loChange.DeltaSha256, StringComparison.OrdinalIgnoreCase))
                    return loChange.DeltaPath + " is damaged (its SHA-256 differs)";
                byte[] lyNew;
                try
                {
                    lyNew = UWModDelta.Apply(lyData, lyDelta);
                }
                catch (InvalidDataException loException)
                {
                    return loChange.DeltaPath + ": " + loException.Message;
                }
                // The result must match the target's size and SHA-256 exactly.
                if (lyNew.Length != loChange.TargetSize || !string.Equals(Sha256(lyNew), loChange.TargetSha256, StringComparison.OrdinalIgnoreCase))
                    return loChange.Path + ": the result is not the one the mod promises";
                pOMine[loChange.Path] = lyNew;
            }
            return null;
        }

        /// <summary>Where a path in the game folder is kept, by the folder's spelling.</summary>
        public static string FindFile(string psRoot, string psPath)
        {
            return fFind(psRoot, psPath);
        }

        /// <summary>
        /// Walks the path one part at a time, ignoring case: folders for every part but the last,
        /// files for the last. It takes the first match, and gives null when any part is missing.
        /// </summary>
        private static string fFind(string psRoot, string psPath)
        {
            string lsCurrent = psRoot;
            string[] laParts = psPath.Split('/');
            for (int liIndex = 0; liIndex < laParts.Length; liIndex++)
            {
                bool lbLast = liIndex == laParts.Length - 1;
                string lsMatch = null;
                if (!Directory.Exists(lsCurrent))
                    return null;
                foreach (string lsName in lbLast ? Directory.GetFiles(lsCurrent) : Directory.GetDirectories(lsCurrent))
                    if (string.Equals(Path.GetFileName(lsName), laParts[liIndex], StringComparison.OrdinalIgnoreCase))
                    {
                        lsMatch = lsName;
                        break;
                    }
                if (lsMatch == null)
                    return null;
                lsCurrent = lsMatch;
            }
            return lsCurrent;
        }

        /// <summary>
        /// File.Copy does not overwrite, so the target is expected to be a fresh folder.
        /// </summary>
        private static void fCopyFolder(string psFrom, string psTo)
        {
            Directory.CreateDirectory(psTo);
            foreach (string lsFile in Directory.GetFiles(psFrom))
                File.Copy(lsFile, Path.Combine(psTo, Path.GetFileName(lsFile)));
            foreach (string lsFolder in Directory.GetDirectories(psFrom))
                fCopyFolder(lsFolder, Path.Combine(psTo, Path.GetFileName(lsFolder)));
        }

        /// <summary>
        /// 64 lower-case hex digits; every comparison with a manifest's hash ignores case.
        /// </summary>
        public static string Sha256(byte[] pyData)
        {
            using (SHA256 loHash = SHA256.Create())
            {
                byte[] lyHash = loHash.ComputeHash(pyData);
                StringBuilder oHex = new StringBuilder(lyHash.Length * 2);
                foreach (byte lbByte in lyHash)
                    oHex.Append(lbByte.ToString("x2"));
                return oHex.ToString();
            }
        }

        public const string MarkerName = "mods.txt";
        public const string ExtractionMarker = "extracted.txt";
        /// <summary>
        /// The same text ends the conflict messages of fApplyPackage; keep the two in step.
        /// </summary>
        public const string ConflictMark = "the two mods conflict";
    }
}
