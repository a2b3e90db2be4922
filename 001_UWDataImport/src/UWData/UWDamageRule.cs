namespace UWDataImport.UWData
{
    /// <summary>
    /// How the damage pipeline treats a request: a hit through armour and proof, a miss that only
    /// tells, a backfire rolled as dice, or a drain that takes hit points as they are. Hit is 0,
    /// so a default request is a hit.
    /// </summary>
    public enum UWDamageRule
    {
        Hit = 0,
        Miss,
        Backfire,
        Drain,
    }
}
