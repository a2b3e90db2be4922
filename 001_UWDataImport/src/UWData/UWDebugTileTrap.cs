namespace UWDataImport.UWData {
    /// <summary>A trap or trigger on the player's tile, as the debug report lists it, with the name of
    /// what it links to (null when nothing).</summary>
    public sealed class UWDebugTileTrap {
        public string Name = string.Empty;
        public int Quality;
        public int Owner;
        public string LinkedName;
    }
}
