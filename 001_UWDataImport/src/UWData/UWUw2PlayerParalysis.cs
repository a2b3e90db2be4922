namespace UWDataImport.UWData
{
    /// <summary>
    /// The paralysis byte of the second game's player record (UWPlayerRecordUw2.ParalysisOffset):
    /// the seconds the player is still held.
    /// </summary>
    public static class UWUw2PlayerParalysis
    {
        // No seconds left: the player moves freely.
        public const int Free = 0;
    }
}
