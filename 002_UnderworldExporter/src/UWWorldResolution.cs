using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The 3D view drawn at the original game's own resolution (320x200 lines worth), scaled up by a
/// whole factor, instead of at the window's: a setting, and the factor it may take.
/// </summary>
public static class UWWorldResolution
{
    public const int MinFactor = 1;
    public const int MaxFactor = 4;
    /// <summary>The window height the largest factor needs: 200 lines times 4, twice over for the view's own margin.</summary>
    public const int MaxFactorScreenHeight = 1600;

    public static bool Enabled
    {
        get { return UWUserSettingsTable.OriginalWorldResolution.Read(UWUserSettings.Data); }
        set
        {
            UWUserSettingsTable.OriginalWorldResolution.Write(UWUserSettings.Data, value);
            UWUserSettings.Save();
        }
    }

    /// <summary>The factor as set, 1 to 4.</summary>
    public static int Factor
    {
        get { return Mathf.Clamp(UWUserSettingsTable.OriginalWorldResolutionFactor.Read(UWUserSettings.Data), MinFactor, MaxFactor); }
        set
        {
            UWUserSettingsTable.OriginalWorldResolutionFactor.Write(UWUserSettings.Data, Mathf.Clamp(value, MinFactor, MaxFactor));
            UWUserSettings.Save();
        }
    }

    /// <summary>Whether the window is tall enough for the largest factor.</summary>
    public static bool IsMaxFactorAllowed
    {
        get { return Screen.height >= MaxFactorScreenHeight; }
    }

    /// <summary>The factor in force: the largest one only in a window tall enough for it.</summary>
    public static int EffectiveFactor
    {
        get { return IsMaxFactorAllowed ? Factor : Mathf.Min(Factor, MaxFactor - 1); }
    }

    /// <summary>The scaled-up view goes through the camera's post-processing.</summary>
    public static bool ForcesPostProcessing
    {
        get { return Enabled; }
    }
}
