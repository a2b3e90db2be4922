namespace UWDataImport.UWData
{
    /// <summary>
    /// What an experience award does: counts in full, counts but raises no level, or is dropped.
    /// </summary>
    public enum UWExperienceGateEnum
    {
        Count,
        CountWithoutLevels,
        Ignore
    }
}
