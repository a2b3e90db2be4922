namespace UWDataImport.UWData
{
    /// <summary>What a blow is aimed at. None is 0, so a default target takes nothing.</summary>
    public enum UWDamageTargetKind
    {
        None = 0,
        Player,
        Creature,
        Object,
        // A thing in flight, by its place in the level's flying things.
        InFlight,
    }
}
