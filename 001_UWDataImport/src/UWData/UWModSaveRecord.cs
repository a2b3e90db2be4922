/*
 * Supports a mod loader and parts of the game's runtime state. Mod packages are saved as
 * tab-separated lines, read back, and compared with the current package set to find which were
 * dropped or added. Mod content is read by relative path from either a folder or a zip; the zip's
 * root prefix is worked out once, when the source is created. The file also computes a moongate
 * flight as a shrinking, sinking spiral of poses, cycles gate colours with game time, and records
 * which dungeon levels hold moonstones in two player-file slots.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    public static class UWModSaveRecord
    {
        /// <summary>
        /// One mod package as read from a saved line; Name may be null when the line had only two
        /// fields.
        /// </summary>
        public sealed class Package
        {
            public string Id;
            public string Version;
            public string Name;

            /// <summary>
            /// Identity used by Compare: Id and Version joined by a tab, so ("a", "1.0") gives
            /// "a\t1.0". Name is not part of it, so a renamed package still counts as the same one.
            /// </summary>
            public string Key
            {
                get
                {
                    return Id + "\t" + Version;
                }
            }

            public string Shown
            {
                get
                {
                    // Falls back to Id when Name is null or empty and adds Version only when
                    // present, so Id "abc", Name "", Version "1.2" shows as "abc 1.2".
                    return (string.IsNullOrEmpty(Name) ? Id : Name) + (string.IsNullOrEmpty(Version) ? string.Empty : " " + Version);
                }
            }
        }

        /// <summary>
        /// Builds one saved line with exactly three fields. Parse reads it back, but a null Name
        /// comes back as "" rather than null.
        /// </summary>
        public static string Line(string psId, string psVersion, string psName)
        {
            return fClean(psId) + "\t" + fClean(psVersion) + "\t" + fClean(psName);
        }

        /// <summary>
        /// Turns tabs and line breaks into spaces so a value can never split its field or its line.
        /// </summary>
        private static string fClean(string psText)
        {
            return (psText ?? string.Empty).Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' ');
        }

        /// <summary>
        /// Returns an empty list for null input. A line is skipped when it has fewer than two
        /// fields or an empty Id. Fields after the third are ignored, and duplicate lines are all
        /// kept.
        /// </summary>
        public static List<Package> Parse(IEnumerable<string> psLines)
        {
            List<Package> loOut = new List<Package>();

            if (psLines == null)
            {
                return loOut;
            }

            foreach (string lsLine in psLines)
            {
                string[] lsParts = (lsLine ?? string.Empty).Split('\t');

                if (lsParts.Length >= 2 && lsParts[0].Length != 0)
                {
                    loOut.Add(new Package
                    {
                        Id = lsParts[0],
                        Version = lsParts[1],
                        Name = lsParts.Length > 2 ? lsParts[2] : null
                    });
                }
            }

            return loOut;
        }

        /// <summary>
        /// Both lists must be non-null, because the loops below enumerate them directly. Matching
        /// is by exact, case-sensitive Key. A package listed twice in one list shows up twice in
        /// the result. Returns true when anything was dropped or added.
        /// </summary>
        public static bool Compare(List<Package> pOSaved, List<Package> pONow, out List<Package> pOMissing, out List<Package> pONew)
        {
            HashSet<string> loNow = new HashSet<string>(StringComparer.Ordinal);
            HashSet<string> loSaved = new HashSet<string>(StringComparer.Ordinal);

            foreach (Package loPackage in pONow)
            {
                loNow.Add(loPackage.Key);
            }

            foreach (Package loPackage in pOSaved)
            {
                loSaved.Add(loPackage.Key);
            }

            // Missing holds saved packages that are absent now, and New holds current packages
            // that were never saved; each keeps its list's original order.
            pOMissing = pOSaved.FindAll(pOPackage => !loNow.Contains(pOPackage.Key));
            pONew = pONow.FindAll(pOPackage => !loSaved.Contains(pOPackage.Key));

            return pOMissing.Count > 0 || pONew.Count > 0;
        }
    }

    public sealed class UWModSource
    {
        public string Location
        {
            get;
            private set;
        }

        public bool IsZip
        {
            get;
            private set;
        }

        /// <summary>
        /// Either empty or a top-level folder name ending in '/', found by Zip; it is prefixed to
        /// every lookup and stripped from every listed name.
        /// </summary>
        private readonly string msZipRoot = string.Empty;

        private UWModSource(string psLocation, bool pbZip, string psZipRoot)
        {
            Location = psLocation;
            IsZip = pbZip;
            msZipRoot = psZipRoot ?? string.Empty;
        }

        /// <summary>
        /// Reads the whole file to answer the question, so it costs as much as ReadAllBytes.
        /// </summary>
        public bool Has(string psPath)
        {
            return ReadAllBytes(psPath) != null;
        }

        /// <summary>
        /// Returns null when the file is absent or when an I/O, bad-data or access error occurs;
        /// other exceptions propagate. In zip mode the archive is reopened on every call.
        /// </summary>
        public byte[] ReadAllBytes(string psPath)
        {
            // Normalising backslashes and trimming leading slashes keeps Path.Combine from
            // treating the path as rooted and discarding Location.
            string lsPath = fClean(psPath);

            try
            {
                if (IsZip)
                {
                    using (System.IO.Compression.ZipArchive loZip = System.IO.Compression.ZipFile.OpenRead(Location))
                    {
                        System.IO.Compression.ZipArchiveEntry loEntry = fFind(loZip, msZipRoot + lsPath);

                        if (loEntry == null)
                        {
                            return null;
                        }

                        using (System.IO.Stream loStream = loEntry.Open())
                        using (System.IO.MemoryStream loMemory = new System.IO.MemoryStream())
                        {
                            loStream.CopyTo(loMemory);
                            return loMemory.ToArray();
                        }
                    }
                }
                else
                {
                    string lsFile = System.IO.Path.Combine(Location, lsPath.Replace('/', System.IO.Path.DirectorySeparatorChar));
                    return System.IO.File.Exists(lsFile) ? System.IO.File.ReadAllBytes(lsFile) : null;
                }
            }
            catch (Exception loE) when (loE is System.IO.IOException || loE is System.IO.InvalidDataException || loE is UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes as UTF-8 and gives null wherever ReadAllBytes does.
        /// </summary>
        public string ReadAllText(string psPath)
        {
            byte[] lyBytes = ReadAllBytes(psPath);

            return lyBytes == null ? null : System.Text.Encoding.UTF8.GetString(lyBytes);
        }

        /// <summary>
        /// Names are returned relative to the source, with '/' separators and the zip root removed.
        /// If an error is caught partway through, the names gathered so far are still returned.
        /// </summary>
        public List<string> ListFiles()
        {
            List<string> loOut = new List<string>();

            try
            {
                if (!IsZip)
                {
                    if (System.IO.Directory.Exists(Location))
                    {
                        foreach (string lsFile in System.IO.Directory.GetFiles(Location, "*", System.IO.SearchOption.AllDirectories))
                        {
                            // Cuts off the Location prefix; fClean then drops the leading
                            // separator, so "C:\m\a" with file "C:\m\a\data\x.json" gives
                            // "data/x.json".
                            loOut.Add(fClean(lsFile.Substring(Location.Length)));
                        }
                    }

                    return loOut;
                }

                using (System.IO.Compression.ZipArchive loZip = System.IO.Compression.ZipFile.OpenRead(Location))
                {
                    foreach (System.IO.Compression.ZipArchiveEntry loEntry in loZip.Entries)
                    {
                        string lsName = fClean(loEntry.FullName);
                        // Entries ending in '/' are directory records, not files.
                        if (lsName.Length == 0 || lsName.EndsWith("/", StringComparison.Ordinal))
                        {
                            continue;
                        }

                        if (msZipRoot.Length > 0)
                        {
                            // The root is compared without regard to case, as in Zip, where it was
                            // chosen.
                            if (!lsName.StartsWith(msZipRoot, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            lsName = lsName.Substring(msZipRoot.Length);
                        }

                        loOut.Add(lsName);
                    }
                }
            }
            catch (Exception loE) when (loE is System.IO.IOException || loE is System.IO.InvalidDataException || loE is UnauthorizedAccessException)
            {
            }

            return loOut;
        }

        /// <summary>
        /// GetEntry matches only the exact stored name, so the fallback scans for a
        /// case-insensitive match after turning stored backslashes into '/'.
        /// </summary>
        private static System.IO.Compression.ZipArchiveEntry fFind(System.IO.Compression.ZipArchive pOZip, string psPath)
        {
            System.IO.Compression.ZipArchiveEntry loEntry = pOZip.GetEntry(psPath);

            if (loEntry != null)
            {
                return loEntry;
            }

            foreach (System.IO.Compression.ZipArchiveEntry loCandidate in pOZip.Entries)
            {
                if (string.Equals(fClean(loCandidate.FullName), psPath, StringComparison.OrdinalIgnoreCase))
                {
                    return loCandidate;
                }
            }

            return null;
        }

        private static string fClean(string psPath)
        {
            return (psPath ?? string.Empty).Replace('\\', '/').TrimStart('/');
        }

        public static UWModSource Folder(string psFolder)
        {
            return new UWModSource(psFolder, false, null);
        }

        /// <summary>
        /// Returns null if the archive cannot be opened or read. A root prefix is kept only when
        /// every entry that contains a '/' shares one top folder, no non-empty name sits at the top
        /// level, and no "mod.json" exists at the top. For example, entries "pack/mod.json" and
        /// "pack/data/a.bin" give root "pack/".
        /// </summary>
        public static UWModSource Zip(string psZip)
        {
            try
            {
                using (System.IO.Compression.ZipArchive loZip = System.IO.Compression.ZipFile.OpenRead(psZip))
                {
                    string lsRoot = null;
                    bool lbSingleRoot = true;

                    foreach (System.IO.Compression.ZipArchiveEntry loEntry in loZip.Entries)
                    {
                        string lsName = fClean(loEntry.FullName);
                        int liSlash = lsName.IndexOf('/');

                        if (liSlash < 0)
                        {
                            if (lsName.Length > 0)
                            {
                                lbSingleRoot = false;
                            }
                        }
                        else
                        {
                            string lsTop = lsName.Substring(0, liSlash + 1);
                            if (lsRoot == null)
                            {
                                lsRoot = lsTop;
                            }
                            else if (!string.Equals(lsRoot, lsTop, StringComparison.OrdinalIgnoreCase))
                            {
                                lbSingleRoot = false;
                            }
                        }
                    }

                    bool lbAtRoot = loZip.GetEntry("mod.json") != null;

                    return new UWModSource(psZip, true, (lbSingleRoot && lsRoot != null && !lbAtRoot) ? lsRoot : null);
                }
            }
            catch (Exception loE) when (loE is System.IO.IOException || loE is System.IO.InvalidDataException || loE is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public override string ToString()
        {
            return Location;
        }
    }

    public readonly struct UWMoongateFlight
    {
        /// <summary>
        /// A flight has 64 steps; by the last step the radius is zero, the craft has sunk 32 units
        /// and rolled 720 degrees.
        /// </summary>
        public const int Steps = 64;
        public const float DefaultStepSeconds = 0.1f;
        public const float RollPerStep = 11.25f;
        public const float YawPerStep = 17.990112f;
        public const float SinkPerStep = 0.5f;
        private const float Rad2Deg = 57.29578f;
        private const float Deg2Rad = 0.017453292f;

        public readonly UWVector3 Gate;
        public readonly float Radius;
        public readonly float StartAngle;
        public readonly UWVector3 Start;

        private UWMoongateFlight(UWVector3 pOStart, UWVector3 pOGate, float pfRadius, float pfStartAngle)
        {
            Start = pOStart;
            Gate = pOGate;
            Radius = pfRadius;
            StartAngle = pfStartAngle;
        }

        public static UWMoongateFlight From(UWVector3 pOCamera, float pfCameraYaw, int piGateTileX, int piGateTileY)
        {
            // The gate takes the camera's height, so lfY is zero and Radius is the horizontal
            // distance.
            UWVector3 loGate = new UWVector3(UWUnits.TileCentreToWorldAxis(piGateTileX), pOCamera.Y, UWUnits.TileCentreToWorldAxis(piGateTileY));
            float lfX = pOCamera.X - loGate.X;
            float lfY = pOCamera.Y - loGate.Y;
            float lfZ = pOCamera.Z - loGate.Z;
            float lfRadius = (float)System.Math.Sqrt(lfX * lfX + lfY * lfY + lfZ * lfZ);
            // StartAngle is the bearing from gate to camera, so PoseAt(0) lands back on Start.
            // When the camera sits on the gate, it is derived from the camera yaw instead, which
            // makes StartPose yaw equal camera yaw plus 360.
            float lfAngle = lfRadius > 0.0001f ? (float)System.Math.Atan2(lfX, lfZ) * Rad2Deg : pfCameraYaw + 180f;

            return new UWMoongateFlight(pOCamera, loGate, lfRadius, lfAngle);
        }

        public Pose StartPose
        {
            get
            {
                return new Pose(Start, StartAngle + 180f, 0f);
            }
        }

        /// <summary>
        /// Each step turns the bearing by 17.990112 degrees, shrinks the radius linearly, lowers
        /// the height by 0.5 and adds 11.25 degrees of roll. At step 32 the radius is half, the
        /// height has dropped 16 and the roll is 360.
        /// </summary>
        public Pose PoseAt(int piStep)
        {
            float lfAngle = StartAngle + piStep * YawPerStep;
            float lfR = Radius * (Steps - piStep) / Steps;
            float lfRad = lfAngle * Deg2Rad;
            float lfSin = (float)System.Math.Sin(lfRad);
            float lfCos = (float)System.Math.Cos(lfRad);

            return new Pose(
                new UWVector3(Gate.X + lfSin * lfR, Gate.Y - piStep * SinkPerStep, Gate.Z + lfCos * lfR),
                lfAngle + 180f,
                piStep * RollPerStep);
        }

        /// <summary>
        /// Treats one step as pfStepSeconds times 256 ticks: at 0.1 seconds, 256 ticks give
        /// floor(256 / 25.6) = 10. A step length of zero or less falls back to the frame count, and
        /// the result is capped at int.MaxValue.
        /// </summary>
        public static int StepAt(float pfStepSeconds, long plElapsedTicks, int piFrames)
        {
            if (pfStepSeconds <= 0f)
            {
                return piFrames;
            }

            double lfStep = pfStepSeconds * 256d;

            return (int)System.Math.Min(2147483647d, System.Math.Floor(plElapsedTicks / lfStep));
        }

        public readonly struct Pose
        {
            public readonly UWVector3 Position;
            public readonly float Yaw;
            public readonly float Roll;

            public Pose(UWVector3 pOPosition, float pfYaw, float pfRoll)
            {
                Position = pOPosition;
                Yaw = pfYaw;
                Roll = pfRoll;
            }
        }
    }

    public static class UWMoongateLook
    {
        public const int Model = 23;
        public const int ColourLinkBase = 512;

        /// <summary>
        /// Bits 6 to 8 of game time give 0 to 7; values 4 to 7 are folded to 3, 2, 1, 0. This
        /// yields the cycle 0,1,2,3,3,2,1,0, each value held for 64 time units. For example, time
        /// 300 gives 4, which folds to 3.
        /// </summary>
        public static int ClockStep(long plGameTime)
        {
            int liStep = (int)((plGameTime & 511L) >> 6);

            return (liStep & 4) == 0 ? liStep : 3 - (liStep & 3);
        }

        public static bool HasColourLink(UWObject pOGate)
        {
            // A gate carries a colour link only when it has a quantity of at least 512.
            return pOGate != null && pOGate.HasQuantity && pOGate.Quantity >= ColourLinkBase;
        }

        public static int Colour(int piLink, int piRecordColour, long plGameTime)
        {
            // Adds the low nine bits of the link, the clock step and the record colour, then wraps
            // to 0 to 255. For example, link 530 (low bits 18), step 2 and colour 240 give 260,
            // which wraps to 4.
            return (((piLink & 511) + ClockStep(plGameTime) + piRecordColour) & 255);
        }
    }

    public static class UWMoonstoneRulesUw2
    {
        /// <summary>
        /// Does nothing without a player file or a moonstone. Otherwise it writes the level into
        /// the first of two slots holding zero. If both slots are taken, nothing is recorded.
        /// </summary>
        public static void OnPutIntoWorld(UWPlayerFile pOFile, UWObject pOObject, int piDungeonLevel)
        {
            if (pOFile == null || !UWMoonstoneRules.IsOrContainsMoonstone(pOObject))
            {
                return;
            }

            for (int liSlot = 0; liSlot < 2; ++liSlot)
            {
                if (UWPlayerRecordUw2.Moonstone(pOFile, liSlot) == 0)
                {
                    UWPlayerRecordUw2.SetMoonstone(pOFile, liSlot, piDungeonLevel);
                    return;
                }
            }
        }

        /// <summary>
        /// Clears only the first slot that matches the level, so when both slots hold the same
        /// level, one entry remains.
        /// </summary>
        public static void OnTakenFromWorld(UWPlayerFile pOFile, UWObject pOObject, int piDungeonLevel)
        {
            if (pOFile == null || !UWMoonstoneRules.IsOrContainsMoonstone(pOObject))
            {
                return;
            }

            for (int liSlot = 0; liSlot < 2; ++liSlot)
            {
                if (UWPlayerRecordUw2.Moonstone(pOFile, liSlot) == piDungeonLevel)
                {
                    UWPlayerRecordUw2.SetMoonstone(pOFile, liSlot, 0);
                    return;
                }
            }
        }
    }
}
