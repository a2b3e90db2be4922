namespace UWDataImport.UWData
{
    /// <summary>
    /// How the extra point of a skill raise is rolled: at random (Off), always the best roll, or
    /// the same roll for the same character. The order follows the setting's choices.
    /// </summary>
    public enum UWSkillRaiseEnum
    {
        Off,
        Highest,
        Fixed
    }
}
