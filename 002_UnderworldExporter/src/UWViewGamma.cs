using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UWDataImport.UWData;

/// <summary>
/// The view's brightness curve, a display setting only: kept in the settings, drawn by a global
/// post-processing volume that exists while the gamma is not neutral.
/// </summary>
public static class UWViewGamma
{
    /// <summary>Above the render paths' own volumes.</summary>
    private const float VolumePriority = 50f;

    private static Volume msOVolume;
    private static LiftGammaGain msOLiftGammaGain;

    /// <summary>The gamma, clamped to the curve's range; a change is saved.</summary>
    public static float Value
    {
        get { return UWViewGammaCurve.Clamp(UWUserSettingsTable.ViewGamma.Read(UWUserSettings.Data)); }
        set
        {
            UWUserSettingsTable.ViewGamma.Write(UWUserSettings.Data, UWViewGammaCurve.Clamp(value));
            UWUserSettings.Save();
        }
    }

    public static bool IsNeutral
    {
        get { return UWViewGammaCurve.IsNeutral(Value); }
    }

    /// <summary>A gamma other than neutral needs the camera's post-processing on.</summary>
    public static bool ForcesPostProcessing
    {
        get { return !IsNeutral; }
    }

    /// <summary>Each frame: the volume under <paramref name="pORoot"/> follows the setting.</summary>
    public static void Tick(Transform pORoot)
    {
        if (IsNeutral)
        {
            if (msOVolume != null) msOVolume.gameObject.SetActive(false);
            return;
        }
        if (msOVolume == null)
        {
            GameObject lOObject = new GameObject("UW View Gamma");
            lOObject.transform.SetParent(pORoot, false);
            msOVolume = lOObject.AddComponent<Volume>();
            msOVolume.isGlobal = true;
            msOVolume.priority = VolumePriority;
            msOVolume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
            msOVolume.profile.name = "UW View Gamma";
            msOLiftGammaGain = msOVolume.profile.Add<LiftGammaGain>(true);
        }
        msOVolume.gameObject.SetActive(true);
        // The gamma's w is an offset around neutral: a gamma of 1.5 brightens the mid-tones by 0.5.
        msOLiftGammaGain.gamma.value = new Vector4(1f, 1f, 1f, Value - UWViewGammaCurve.Neutral);
    }

    /// <summary>Frees the volume with the render host.</summary>
    public static void Dispose()
    {
        if (msOVolume == null) return;
        if (msOVolume.profile != null) Object.Destroy(msOVolume.profile);
        Object.Destroy(msOVolume.gameObject);
        msOVolume = null;
        msOLiftGammaGain = null;
    }
}
