namespace UWDataImport.UWData
{
    /// <summary>
    /// The game a data set belongs to. UW2 is the second game under the spelling some callers use.
    /// </summary>
    public enum UWGame
    {
        Uw1 = 1,
        Uw2 = 2,
        UW2 = Uw2
    }
}
