namespace UWDataImport.UWData
{
    /// <summary>Who stands against a blow.</summary>
    public enum UWDefenderKind
    {
        None = 0,
        Player = 1,
        Creature = 2,
        Object = 3,
        ThePlayer = Player,
    }
}
