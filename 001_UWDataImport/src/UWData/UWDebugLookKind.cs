namespace UWDataImport.UWData {
    /// <summary>What the debug report's look target is: no camera, nothing hit, an object, a tile
    /// surface, or any other collider.</summary>
    public enum UWDebugLookKind {
        NoCamera,
        Nothing,
        Object,
        Surface,
        Collider,
    }
}
