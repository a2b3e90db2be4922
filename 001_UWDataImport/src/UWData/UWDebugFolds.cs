/*
 * Stores folded ids as one string and reads them back. `Parse` splits the string into a set,
 * `Format` writes a set back out, and `Toggle` goes through both.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData {
    /// <summary>
    /// Debug-report disclosure state. Pure set algebra over opaque folding
    /// ids, stored as a sorted, comma-separated list.
    /// </summary>
    public static class UWDebugFolds {
        public const char Separator = ',';

        public static HashSet<string> Parse(string psStored) {
            HashSet<string> pOIds = new HashSet<string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(psStored)) {
                return pOIds;
            }
            // Tokens are trimmed, and empty ones, as from ",," or a trailing comma, are skipped.
            foreach (string pisToken in psStored.Split(Separator)) {
                string psId = pisToken.Trim();
                if (psId.Length > 0) {
                    pOIds.Add(psId);
                }
            }
            return pOIds;
        }

        public static string Format(IEnumerable<string> pOFolded) {
            List<string> pOSorted = new List<string>();
            if (pOFolded != null) {
                foreach (string psId in pOFolded) {
                    // Ids that are null, empty, already listed or contain the separator are
                    // dropped, so the output always parses back to the same set.
                    if (!string.IsNullOrEmpty(psId) && psId.IndexOf(Separator) < 0 && !pOSorted.Contains(psId)) {
                        pOSorted.Add(psId);
                    }
                }
            }
            pOSorted.Sort(StringComparer.Ordinal);
            return string.Join(Separator.ToString(), pOSorted);
        }

        public static string Toggle(string psStored, string psId) {
            HashSet<string> pOIds = Parse(psStored);
            // Removes the id if it was present, otherwise adds it. An id containing a comma is
            // added here but then dropped by `Format`.
            if (!pOIds.Remove(psId)) {
                pOIds.Add(psId);
            }
            return Format(pOIds);
        }
    }
}
