namespace UWDataImport.UWData
{
    /// <summary>A creature's way out of the world: Living, then Dying, then Removed.</summary>
    public enum UWCreatureDeathState
    {
        Living = 0,
        Dying,
        Removed,
    }
}
