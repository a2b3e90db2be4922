/*
 * Exposes three appearance settings as typed enum properties over the shared settings Data: each
 * getter reads the stored int through its UWUserSettingsTable entry and casts it, and each setter
 * writes the enum back as an int without calling UWUserSettings.Save.
 */
using UWDataImport.UWData;

/// <summary>The settings whose types the art side names.</summary>
public static partial class UWUserSettings
{
    public static UWTextureLookEnum TextureLook
    {
        get { return (UWTextureLookEnum)UWUserSettingsTable.TextureLook.Read(Data); }
        set { UWUserSettingsTable.TextureLook.Write(Data, (int)value); }
    }

    public static UWDataImport.Presentation.UWWindowThemeEnum WindowTheme
    {
        get { return (UWDataImport.Presentation.UWWindowThemeEnum)UWUserSettingsTable.WindowTheme.Read(Data); }
        set { UWUserSettingsTable.WindowTheme.Write(Data, (int)value); }
    }

    public static UWWindowBackgroundEnum WindowBackground
    {
        // The cast does not check the stored int: 1 reads as Clouds, and an int with no member
        // reads as an unnamed value.
        get { return (UWWindowBackgroundEnum)UWUserSettingsTable.WindowBackground.Read(Data); }
        set { UWUserSettingsTable.WindowBackground.Write(Data, (int)value); }
    }
}
