namespace UWDataImport.UWData
{
    /// <summary>
    /// The play situation a music director reads on each tick.
    /// </summary>
    public interface IUWMusicHost
    {
        UWMusicFrame Frame { get; }
    }
}
