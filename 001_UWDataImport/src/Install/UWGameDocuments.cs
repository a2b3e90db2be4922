using System.IO;
using UWDataImport.UWData;

namespace UWDataImport.Install
{
    /// <summary>
    /// A game's printed documents as the GOG release bundles them next to the game: the manual, the
    /// reference card, and the companion documents (maps, memoirs, safe passage, cluebook).
    ///
    /// <para>Which game's documents are wanted is told by
    /// <see cref="IUWGameProfile.DocumentNumber"/>.</para>
    /// </summary>
    public static class UWGameDocuments
    {
        /// <summary>What a file is, told by its name.</summary>
        public enum KindEnum
        {
            Manual,
            ReferenceCard,
            Map,
            Memoirs,
            SafePassage,
            Cluebook,
        }

        /// <summary>
        /// The words a document is taken by and the kind each names, in the order they are tried.
        /// The map is only taken by a name holding <c>_map</c>, once every other word has failed.
        /// </summary>
        private static readonly (KindEnum, string)[] msWords = {
            (KindEnum.Manual,        "manual"),
            (KindEnum.ReferenceCard, "reference"),
            (KindEnum.Map,           "map"),
            (KindEnum.Memoirs,       "memoirs"),
            (KindEnum.SafePassage,   "safe_passage"),
            (KindEnum.Cluebook,      "cluebook"),
        };

        /// <summary>The manual's name as GOG bundles it.</summary>
        public const string GogManualName = "Ultima_Underworld-Manual.pdf";

        /// <summary>The folder under a searched folder that holds the companion documents.</summary>
        public const string ExtrasFolder = "Extras";

        /// <summary>A found document and what it is.</summary>
        public readonly struct Document
        {
            public readonly KindEnum Kind;
            public readonly string Path;

            public Document(KindEnum peKind, string psPath)
            {
                Kind = peKind;
                Path = psPath;
            }

            /// <summary>A cluebook names solutions; every other kind of document is not a spoiler.</summary>
            public bool IsSpoiler
            {
                get { return Kind == KindEnum.Cluebook; }
            }
        }

        /// <summary>
        /// What a file name says it is and which game it is for.  Only PDF files whose name holds
        /// "underworld" are taken.  A name that names the second game (<c>underworld_ii</c> or
        /// <c>underworld_2</c>) is taken as game 2; any other name is taken as game 1.
        /// </summary>
        public static bool Classify(string psFileName, out KindEnum peKind, out int piGame)
        {
            // These defaults are what the caller receives when false is returned.
            peKind = KindEnum.Manual;
            piGame = 1;
            if (string.IsNullOrEmpty(psFileName) || !psFileName.EndsWith(".pdf", System.StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Spaces and hyphens become underscores so one word list fits every spelling, e.g.
            // "Ultima Underworld-Manual.pdf" becomes "ultima_underworld_manual.pdf".
            string lName = psFileName.ToLowerInvariant().Replace(' ', '_').Replace('-', '_');

            if (lName.IndexOf("underworld", System.StringComparison.Ordinal) < 0)
            {
                return false;
            }

            // A name that names neither game is taken as game 1.
            piGame = lName.Contains("underworld_ii") || lName.Contains("underworld_2") ? 2 : 1;

            foreach ((KindEnum lKind, string lWord) in msWords)
            {
                // The map is skipped here, so a name that also holds another kind's word is taken
                // as that kind: "underworld_cluebook_map.pdf" is a cluebook.
                if (lKind != KindEnum.Map && lName.Contains(lWord))
                {
                    peKind = lKind;
                    return true;
                }
            }

            if (lName.Contains("_map"))
            {
                peKind = KindEnum.Map;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every game document in the given folders, one per kind, for the game asked for.
        ///
        /// <para>The first file found for each kind wins, except that GOG's manual replaces another
        /// manual found earlier in the same folder.</para>
        /// </summary>
        public static System.Collections.Generic.List<Document> Find(
            System.Collections.Generic.IEnumerable<string> pOFolders, IUWGameProfile pOGame)
        {
            if (pOGame == null)
            {
                throw new System.ArgumentNullException(nameof(pOGame), "name the game");
            }

            int liGame = pOGame.DocumentNumber;
            var loFound = new System.Collections.Generic.Dictionary<KindEnum, string>();
            var loFolders = new System.Collections.Generic.List<string>();

            // Each folder is searched, then its Extras folder, then its sub-folders in name order.
            if (pOFolders != null)
            {
                foreach (string lsFolder in pOFolders)
                {
                    if (string.IsNullOrEmpty(lsFolder))
                    {
                        continue;
                    }

                    loFolders.Add(lsFolder);
                    // The Extras folder is also listed among the sub-folders, so it is searched
                    // twice. That changes nothing, because a second sighting of a file never
                    // replaces the first.
                    loFolders.Add(Path.Combine(lsFolder, ExtrasFolder));
                    // A folder whose sub-folders cannot be listed is still searched itself, along
                    // with its Extras folder.
                    try
                    {
                        if (Directory.Exists(lsFolder))
                        {
                            string[] lSubs = Directory.GetDirectories(lsFolder);
                            System.Array.Sort(lSubs, System.StringComparer.OrdinalIgnoreCase);
                            loFolders.AddRange(lSubs);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            foreach (string lsFolder in loFolders)
            {
                string[] lFiles;
                try
                {
                    // Folders queued without a check, such as Extras, may not exist; they and
                    // unreadable folders are skipped.
                    if (!Directory.Exists(lsFolder))
                    {
                        continue;
                    }

                    lFiles = Directory.GetFiles(lsFolder);
                }
                catch (System.Exception)
                {
                    continue;
                }

                // Sorting makes "first found" the same on every file system, whatever order it
                // lists files in.
                System.Array.Sort(lFiles, System.StringComparer.OrdinalIgnoreCase);
                foreach (string lsFile in lFiles)
                {
                    string lsName = Path.GetFileName(lsFile);
                    if (!Classify(lsName, out KindEnum leKind, out int liFileGame) || liFileGame != liGame)
                    {
                        continue;
                    }

                    bool lPreferred = leKind == KindEnum.Manual
                        && string.Equals(lsName, GogManualName, System.StringComparison.OrdinalIgnoreCase);
                    // GOG's manual replaces a manual only when that one is not already GOG's and
                    // lies in the same folder; a manual from an earlier folder is kept.
                    if (!loFound.ContainsKey(leKind)
                        || (lPreferred
                            && !string.Equals(Path.GetFileName(loFound[leKind]), GogManualName, System.StringComparison.OrdinalIgnoreCase)
                            && fSameFolder(loFound[leKind], lsFile)))
                    {
                        loFound[leKind] = lsFile;
                    }
                }
            }

            var loResult = new System.Collections.Generic.List<Document>();
            // The result follows the word-list order (manual first, cluebook last), not the order
            // the files were found in.
            foreach ((KindEnum leKind, _) in msWords)
            {
                if (loFound.TryGetValue(leKind, out string lsPath))
                {
                    loResult.Add(new Document(leKind, lsPath));
                }
            }

            return loResult;
        }

        /// <summary>
        /// Folder paths are compared without regard to case.
        /// </summary>
        private static bool fSameFolder(string psA, string psB)
        {
            return string.Equals(Path.GetDirectoryName(psA), Path.GetDirectoryName(psB),
                System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
