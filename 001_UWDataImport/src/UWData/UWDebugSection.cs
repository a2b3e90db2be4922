/*
 * Builds the rows of one report section through chained calls. Each helper delegates to `Add` with
 * a fixed emphasis and set of flags. `Find` then looks rows up by key.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData {
    /// <summary>
    /// One displayed section of the debug report: its id, title and rows.
    /// </summary>
    public sealed class UWDebugSection {
        public readonly string Id;
        public readonly string Title;
        public readonly List<UWDebugRow> Rows = new List<UWDebugRow>();

        public UWDebugSection(string psId, string psTitle) {
            Id = psId;
            Title = psTitle;
        }

        public UWDebugSection Add(string psLabel, string psValue, UWDebugEmphasis peEmphasis = UWDebugEmphasis.Normal,
                UWDebugRowFlags peFlags = UWDebugRowFlags.None, string psKey = null) {
            // The key falls back to the label, so two rows with the same label and no explicit key
            // share one key. Null labels and values become empty strings.
            Rows.Add(new UWDebugRow {
                Key = psKey ?? psLabel,
                Label = psLabel ?? string.Empty,
                Value = psValue ?? string.Empty,
                Emphasis = peEmphasis,
                Flags = peFlags
            });
            // Returning the section lets calls be chained.
            return this;
        }

        public UWDebugSection Live(string psLabel, string psValue, string psKey = null) {
            return Add(psLabel, psValue, UWDebugEmphasis.Normal, UWDebugRowFlags.Live, psKey);
        }

        public UWDebugSection Cell(string psLabel, string psValue, string psKey = null) {
            return Add(psLabel, psValue, UWDebugEmphasis.Normal, UWDebugRowFlags.Cell, psKey);
        }

        public UWDebugSection LiveCell(string psLabel, string psValue, string psKey = null) {
            return Add(psLabel, psValue, UWDebugEmphasis.Normal, UWDebugRowFlags.Live | UWDebugRowFlags.Cell, psKey);
        }

        public UWDebugSection Sub(string psLabel) {
            // The "sub:" prefix keeps a heading's key apart from an ordinary row that has the same
            // label.
            return Add(psLabel, string.Empty, UWDebugEmphasis.Dim, UWDebugRowFlags.Sub, "sub:" + psLabel);
        }

        /// <summary>
        /// With duplicate keys the first matching row wins. If no row matches, the result is null.
        /// </summary>
        public UWDebugRow Find(string psKey) {
            foreach (UWDebugRow pORow in Rows) {
                if (pORow.Key == psKey) {
                    return pORow;
                }
            }
            return null;
        }
    }
}
