namespace UWDataImport.UWData
{
    /// <summary>
    /// Which tile of a creature an area is tested against: where its body stands in the world, or
    /// the tile its record holds.
    /// </summary>
    public enum UWCreatureTile
    {
        Body,
        Record,
    }
}
