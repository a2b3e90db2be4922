using UnityEngine;
using UWDataImport.UWData;

/// <summary>The view's horizontal angle, a setting in degrees; 0 keeps the original's own angle.</summary>
public static class UWViewAngle
{
    public static float Horizontal
    {
        get { return UWUserSettingsTable.ViewAngle.Read(UWUserSettings.Data); }
        set
        {
            UWUserSettingsTable.ViewAngle.Write(UWUserSettings.Data, value);
            UWUserSettings.Save();
        }
    }

    public static bool IsOriginal
    {
        get { return Horizontal <= 0f; }
    }

    /// <summary>The camera's horizontal angle from its vertical one and its aspect; 0 without a camera.</summary>
    public static float HorizontalOf(Camera pOCamera)
    {
        if (pOCamera == null) return 0f;
        float lfHalf = pOCamera.fieldOfView * 0.5f * Mathf.Deg2Rad;
        return 2f * Mathf.Atan(Mathf.Tan(lfHalf) * pOCamera.aspect) * Mathf.Rad2Deg;
    }

    /// <summary>The vertical angle a camera of this aspect takes: the original one, or the one the set horizontal angle gives.</summary>
    public static float Vertical(float pfAspect, float pfOriginal)
    {
        if (IsOriginal || pfAspect <= 0f) return pfOriginal;
        float lfHalf = Mathf.Clamp(Horizontal, 1f, 179f) * 0.5f * Mathf.Deg2Rad;
        return 2f * Mathf.Atan(Mathf.Tan(lfHalf) / pfAspect) * Mathf.Rad2Deg;
    }
}
