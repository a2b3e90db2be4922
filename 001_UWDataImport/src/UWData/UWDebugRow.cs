namespace UWDataImport.UWData {
    /// <summary>
    /// One row of a debug-report section.
    /// </summary>
    public sealed class UWDebugRow {
        public string Key;
        public string Label;
        public string Value;
        public UWDebugEmphasis Emphasis;
        public UWDebugRowFlags Flags;

        /// <summary>
        /// True when any bit of peFlag is set, so a combined flag matches either part.
        /// </summary>
        public bool Is(UWDebugRowFlags peFlag) {
            return (Flags & peFlag) != 0;
        }
    }
}
