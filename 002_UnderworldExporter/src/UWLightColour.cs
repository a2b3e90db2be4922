using UnityEngine;
using UWData = UWDataImport.UWData;

/// <summary>
/// Single seam through which every light source's colour passes, so the Light Tone setting
/// applies to each light source through one <see cref="Toned"/> call.
/// </summary>
public static class UWLightColour
{
    /// <summary>Warm default colour.</summary>
    public static readonly Color Fallback = new Color(1f, 0.78f, 0.5f);

    /// <summary>The cool tone's hue: slightly blue-desaturated, same luminance as the source.</summary>
    private static readonly Color CoolWhite = new Color(0.82f, 0.9f, 1f);

    public const int ToneWarm = 0;
    public const int ToneCool = 1;
    public const int ToneWhite = 2;

    /// <summary>How far from the source colour the cool tone sits.</summary>
    private const float CoolShare = 0.5f;

    public static Color FromObject(UWDataImport.DataImport pOData, int piId, Color pOFallback)
    {
        return Toned(UWData.UWObjectLightColour.TryGet(pOData, piId, out float lRed, out float lGreen, out float lBlue)
            ? new Color(lRed, lGreen, lBlue)
            : pOFallback);
    }

    /// <summary>
    /// Retones a colour per the Light Tone setting — always at the source's own relative
    /// luminance, so warm stays unchanged and cool/white recolour without rebrightening.
    /// </summary>
    public static Color Toned(Color pOColour)
    {
        int lTone = UWUserSettings.LightTone;
        // Any tone value other than cool or white, including out-of-range ones, acts as warm and
        // returns the colour untouched.
        if (lTone != ToneCool && lTone != ToneWhite)
        {
            return pOColour;
        }

        float lLuminance = fLuminance(pOColour);
        if (lTone == ToneWhite)
        {
            return new Color(lLuminance, lLuminance, lLuminance, pOColour.a);
        }

        // The 0.0001 floor avoids dividing by zero; a black source scales the cool hue to black.
        Color lCool = CoolWhite * (lLuminance / Mathf.Max(fLuminance(CoolWhite), 0.0001f));
        Color lToned = Color.Lerp(pOColour, lCool, CoolShare);
        lToned *= lLuminance / Mathf.Max(fLuminance(lToned), 0.0001f);
        // Lerp also blends alpha toward CoolWhite's 1, so the source alpha is restored.
        lToned.a = pOColour.a;

        return lToned;
    }

    private static float fLuminance(Color pOColour)
    {
        // Weights sum to 1, so a grey keeps its value; Fallback gives about 0.807.
        return 0.2126f * pOColour.r + 0.7152f * pOColour.g + 0.0722f * pOColour.b;
    }
}
