namespace UWDataImport.UWData
{
    /// <summary>
    /// Whom the music is told about a blow: nobody, the player's own blow, or a creature's.
    /// </summary>
    public enum UWDamageMusic
    {
        None,
        Player,
        Creature
    }
}
