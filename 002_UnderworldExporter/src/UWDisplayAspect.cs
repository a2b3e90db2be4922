using UWDataImport.UWData;

/// <summary>The original's pixels shown as a 4:3 screen showed them (a little taller than wide): a setting.</summary>
public static class UWDisplayAspect
{
    public static bool Enabled
    {
        get { return UWUserSettingsTable.DisplayAs4By3.Read(UWUserSettings.Data); }
    }
}
