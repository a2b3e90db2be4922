using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The window: a window or a borderless full-screen one, and its size. A choice takes effect at
/// once and is kept in the settings for the next start.
/// </summary>
public static class UWDisplayMode
{
    /// <summary>In the order of the setting's choices.</summary>
    public enum ModeEnum
    {
        Windowed,
        Borderless,
    }

    public static ModeEnum CurrentMode
    {
        get { return Screen.fullScreenMode == FullScreenMode.Windowed ? ModeEnum.Windowed : ModeEnum.Borderless; }
    }

    public static Vector2Int CurrentResolution
    {
        get { return new Vector2Int(Screen.width, Screen.height); }
    }

    /// <summary>The mode kept in the settings; the current one while none was chosen.</summary>
    public static ModeEnum SavedMode
    {
        get
        {
            int liMode = UWUserSettingsTable.DisplayMode.Read(UWUserSettings.Data);
            return liMode == (int)ModeEnum.Windowed || liMode == (int)ModeEnum.Borderless ? (ModeEnum)liMode : CurrentMode;
        }
    }

    /// <summary>The size kept in the settings; the current one while none was chosen.</summary>
    public static Vector2Int SavedResolution
    {
        get
        {
            UWUserData lOData = UWUserSettings.Data;
            int liWidth = UWUserSettingsTable.ResolutionWidth.Read(lOData);
            int liHeight = UWUserSettingsTable.ResolutionHeight.Read(lOData);
            return liWidth > 0 && liHeight > 0 ? new Vector2Int(liWidth, liHeight) : CurrentResolution;
        }
    }

    /// <summary>The desktop's own size.</summary>
    public static Vector2Int Desktop
    {
        get
        {
            Resolution lODesktop = Screen.currentResolution;
            return new Vector2Int(lODesktop.width, lODesktop.height);
        }
    }

    /// <summary>The sizes the mode offers, each once, smallest first: a window's only up to the desktop's.</summary>
    public static List<Vector2Int> GetResolutions(ModeEnum peMode)
    {
        Vector2Int lODesktop = Desktop;
        List<Vector2Int> lOSizes = new List<Vector2Int>();
        foreach (Resolution lOResolution in Screen.resolutions)
        {
            Vector2Int lOSize = new Vector2Int(lOResolution.width, lOResolution.height);
            if (peMode == ModeEnum.Windowed && (lOSize.x > lODesktop.x || lOSize.y > lODesktop.y)) continue;
            if (!lOSizes.Contains(lOSize)) lOSizes.Add(lOSize);
        }
        if (!lOSizes.Contains(lODesktop)) lOSizes.Add(lODesktop);
        lOSizes.Sort((pOA, pOB) => pOA.x != pOB.x ? pOA.x.CompareTo(pOB.x) : pOA.y.CompareTo(pOB.y));
        return lOSizes;
    }

    /// <summary>Puts the mode and size into effect and keeps them.</summary>
    public static void Apply(ModeEnum peMode, Vector2Int pOSize)
    {
        Screen.SetResolution(pOSize.x, pOSize.y, peMode == ModeEnum.Windowed ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow);
        UWUserData lOData = UWUserSettings.Data;
        UWUserSettingsTable.DisplayMode.Write(lOData, (int)peMode);
        UWUserSettingsTable.ResolutionWidth.Write(lOData, pOSize.x);
        UWUserSettingsTable.ResolutionHeight.Write(lOData, pOSize.y);
        UWUserSettings.Save();
        Debug.Log("[Display] " + peMode + " " + pOSize.x + " x " + pOSize.y);
    }

    /// <summary>The kept mode and size come back at each start (the editor's Game view decides there).</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void fApplySaved()
    {
        if (Application.isEditor || UWUserSettingsTable.DisplayMode.Read(UWUserSettings.Data) < 0) return;
        Vector2Int lOSize = SavedResolution;
        Screen.SetResolution(lOSize.x, lOSize.y, SavedMode == ModeEnum.Windowed ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow);
    }
}
