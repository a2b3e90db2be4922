using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The colour help in force, as the settings keep it (mode, strength, brightness, contrast).
/// Everything drawn from the game's pictures goes through Filter; Version moves on every change,
/// so what was built with the old filter can be rebuilt.
/// </summary>
public static class UWColourVision
{
    private static UWColourFilter msOFilter;
    private static int msiVersion;

    /// <summary>The filter for the settings in force; made again when they change.</summary>
    public static UWColourFilter Filter
    {
        get
        {
            UWUserData lOData = UWUserSettings.Data;
            UWColourFilter.ModeEnum leMode = fMode(lOData.ColourMode);
            if (msOFilter == null || msOFilter.Mode != leMode || msOFilter.Strength != Mathf.Clamp01(lOData.ColourStrength)
                || msOFilter.Brightness != lOData.ColourBrightness || msOFilter.Contrast != lOData.ColourContrast)
            {
                // A change made straight in the settings counts as a change too.
                if (msOFilter != null) msiVersion++;
                msOFilter = new UWColourFilter(leMode, lOData.ColourStrength, lOData.ColourBrightness, lOData.ColourContrast);
            }
            return msOFilter;
        }
    }

    /// <summary>Moves on whenever the filter changes.</summary>
    public static int Version
    {
        get
        {
            // Reading the filter first catches a change made in the settings directly.
            UWColourFilter lOFilter = Filter;
            return msiVersion;
        }
    }

    public static UWColourFilter.ModeEnum Mode => Filter.Mode;
    public static float Strength => Filter.Strength;
    public static float Brightness => Filter.Brightness;
    public static float Contrast => Filter.Contrast;
    public static bool IsActive => Filter.IsActive;

    /// <summary>Puts new colour help into force and saves it with the settings.</summary>
    public static void Set(UWColourFilter.ModeEnum peMode, float pfStrength, float pfBrightness, float pfContrast)
    {
        UWUserData lOData = UWUserSettings.Data;
        lOData.ColourMode = (int)peMode;
        lOData.ColourStrength = Mathf.Clamp01(pfStrength);
        lOData.ColourBrightness = pfBrightness;
        lOData.ColourContrast = pfContrast;
        UWUserSettings.Save();
        // Read now, so the version moves on at once.
        UWColourFilter lOFilter = Filter;
        UWTextureFactory.FollowColourHelp();
    }

    /// <summary>A colour through the filter; its alpha is kept.</summary>
    public static Color32 Apply(Color32 pOColour)
    {
        UWColourFilter lOFilter = Filter;
        if (!lOFilter.IsActive) return pOColour;
        byte lyRed = pOColour.r, lyGreen = pOColour.g, lyBlue = pOColour.b;
        lOFilter.Apply(ref lyRed, ref lyGreen, ref lyBlue);
        return new Color32(lyRed, lyGreen, lyBlue, pOColour.a);
    }

    // A stored mode the filter does not know is no colour help.
    private static UWColourFilter.ModeEnum fMode(int piMode)
    {
        return piMode >= 0 && piMode <= (int)UWColourFilter.ModeEnum.Blue ? (UWColourFilter.ModeEnum)piMode : UWColourFilter.ModeEnum.Off;
    }
}
