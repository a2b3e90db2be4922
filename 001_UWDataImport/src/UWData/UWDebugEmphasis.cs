namespace UWDataImport.UWData {
    /// <summary>How a debug-report row's value is coloured.</summary>
    public enum UWDebugEmphasis {
        Normal,
        Dim,
        Accent,
        Warning,
        Error,
    }
}
