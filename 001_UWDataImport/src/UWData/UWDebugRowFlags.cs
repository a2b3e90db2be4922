namespace UWDataImport.UWData {
    /// <summary>
    /// What a debug-report row is besides a label and a value. The panel reads Cell as a table
    /// column and Sub as a sub heading, under the names Column and Sub1.
    /// </summary>
    [System.Flags]
    public enum UWDebugRowFlags {
        None = 0,
        /// <summary>Changes every frame, so it never flashes.</summary>
        Live = 1,
        /// <summary>A log line: a new one flashes, a changed value of a seen one does not.</summary>
        Log = 2,
        Sub = 4,
        Cell = 8,
        Sub1 = Sub,
        Column = Cell,
    }
}
