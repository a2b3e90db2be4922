namespace UWDataImport.UWData
{
    /// <summary>What a melee blow meets. Nothing is 0, so a default contact meets nothing.</summary>
    public enum UWMeleeContactKind
    {
        Nothing = 0,
        Player = 1,
        Creature = 2,
        Object = 3,
        World = 4,
    }
}
