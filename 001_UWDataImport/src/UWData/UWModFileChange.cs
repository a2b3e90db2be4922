/*
 * Reads the files section of a mod.json into one change per entry and vets each against the game's
 * profile. ParseAll walks the entries in order and builds each change from its nested base, target
 * and delta objects. It passes each change to fCheck and then rejects any path listed twice. The
 * first bad entry ends the parse: the result is null and psError holds the reason, prefixed with
 * the path.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One file of a .uwmod's <c>files</c> section: the file (a path in the game folder), the two
    /// fingerprints, and the delta that turns the one into the other.
    /// </summary>
    /// <remarks>
    /// In mod.json a file entry's fingerprint is an object - <c>"base":{"sha256":...,"size":n}</c>,
    /// <c>"target"</c> likewise, <c>"delta":{"path":...,"sha256":...}</c>.
    /// A file the mod adds has no <c>base</c> and lives under SOUND.
    /// </remarks>
    public sealed class UWModFileChange
    {
        /// <summary>The section's files (possibly none), or null with psError set.</summary>
        public static List<UWModFileChange> ParseAll(string psJson, string psGame, out string psError)
        {
            Dictionary<string, object> loRoot = UWJsonReader.TryParseObject(psJson, out psError);
            if (loRoot == null)
                return null;
            List<UWModFileChange> laChanges = new List<UWModFileChange>();
            // Paths are compared ignoring case, so "data/x" and "DATA/X" count as the same file
            // listed twice.
            HashSet<string> lxSeen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // A manifest without a files section gives an empty list rather than an error.
            foreach (object lOItem in UWJsonReader.GetList(loRoot, "files") ?? new List<object>())
            {
                Dictionary<string, object> loFile = lOItem as Dictionary<string, object>;
                if (loFile == null)
                {
                    psError = "a file entry is no object";
                    return null;
                }
                Dictionary<string, object> loBase = UWJsonReader.GetObject(loFile, "base");
                Dictionary<string, object> loTarget = UWJsonReader.GetObject(loFile, "target");
                Dictionary<string, object> loDelta = UWJsonReader.GetObject(loFile, "delta");
                // A missing base marks an added file and leaves BaseSize at 0. A base or target
                // without a size gets -1, which fCheck then refuses.
                UWModFileChange loChange = new UWModFileChange
                {
                    Path = UWJsonReader.GetString(loFile, "path"),
                    Adds = loBase == null,
                    BaseSha256 = loBase != null ? UWJsonReader.GetString(loBase, "sha256") : null,
                    BaseSize = loBase != null ? (long)UWJsonReader.GetNumber(loBase, "size", -1) : 0,
                    TargetSha256 = loTarget != null ? UWJsonReader.GetString(loTarget, "sha256") : null,
                    TargetSize = loTarget != null ? (long)UWJsonReader.GetNumber(loTarget, "size", -1) : -1,
                    DeltaPath = loDelta != null ? UWJsonReader.GetString(loDelta, "path") : null,
                    DeltaSha256 = loDelta != null ? UWJsonReader.GetString(loDelta, "sha256") : null
                };
                string lsProblem = fCheck(loChange, psGame);
                if (lsProblem != null)
                {
                    psError = (loChange.Path ?? "a file") + ": " + lsProblem;
                    return null;
                }
                // This runs only after fCheck has passed, so the path is non-empty and has a valid
                // form when it becomes the set's key.
                if (!lxSeen.Add(loChange.Path))
                {
                    psError = loChange.Path + ": listed twice";
                    return null;
                }
                laChanges.Add(loChange);
            }
            return laChanges;
        }

        /// <summary>Why the entry is not a change a mod may simply make, or null.</summary>
        private static string fCheck(UWModFileChange pOChange, string psGame)
        {
            string lsPath = pOChange.Path;
            // These checks turn away backslashes, absolute paths and drive letters, so a path can
            // only name something inside the game folder.
            if (string.IsNullOrEmpty(lsPath) || lsPath.Contains("\\") || lsPath.StartsWith("/", StringComparison.Ordinal) || lsPath.Contains(":"))
                return "no path in the game folder";
            // Splitting on '/' catches "DATA//X" as an empty part and "DATA/../X" as a step out of
            // the folder.
            foreach (string lsPart in lsPath.Split('/'))
                if (lsPart.Length == 0 || lsPart == "." || lsPart == "..")
                    return "no path in the game folder";
            // When no profile matches the game id, every entry is refused.
            IUWGameProfile loProfile = UWGameProfiles.ByModId(psGame);
            if (loProfile == null)
                return "not for a game of this port";
            string lsExecutable = loProfile.Executable;
            bool lbProgram = string.Equals(lsPath, lsExecutable, StringComparison.OrdinalIgnoreCase);
            // The first folder is upper-cased before the comparison. A path with no '/' yields
            // null, so a top-level file passes only when it is the profile's executable.
            string lsTop = lsPath.Contains("/") ? lsPath.Substring(0, lsPath.IndexOf('/')).ToUpperInvariant() : null;
            if (!lbProgram && lsTop != "DATA" && lsTop != "CRIT" && lsTop != "CUTS" && lsTop != "SOUND")
                return "not a file a mod may change (the program or DATA, CRIT, CUTS, SOUND)";
            // An added file must sit under SOUND, so a mod cannot add the executable or files
            // elsewhere.
            if (pOChange.Adds && lsTop != "SOUND")
                return "a mod adds files only under SOUND";
            if (!pOChange.Adds)
            {
                // A BaseSize of -1 here means the base object gave no size.
                if (pOChange.BaseSha256 == null || pOChange.BaseSize < 0)
                    return "no original named";
            }
            // Added and changed files alike must name their result and their delta, with the
            // delta's path and hash.
            if (pOChange.TargetSha256 == null || pOChange.TargetSize < 0
                || pOChange.DeltaPath == null || pOChange.DeltaSha256 == null)
                return "no result or no delta named";
            return null;
        }

        public string Path;
        public bool Adds;
        public string BaseSha256;
        public long BaseSize;
        public string TargetSha256;
        public long TargetSize;
        public string DeltaPath;
        public string DeltaSha256;
    }
}
