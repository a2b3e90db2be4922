namespace UWDataImport.UWData
{
    /// <summary>
    /// The damage types a tile strike names, as the numbers of UWDamageTypes: callers cast them to
    /// int for the damage gateway.
    /// </summary>
    public enum UWDamageType
    {
        Fire = UWDamageTypes.PlainFire,
        Shock = UWDamageTypes.LightningBolt,
    }
}
