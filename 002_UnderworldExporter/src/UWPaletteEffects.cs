using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The palette path's own effects (occlusion, grime, depth, cavity, ground shadows, glow, light
/// sources): the presets that set them at once, and their values handed to the shaders each frame.
/// The values themselves are the player's settings.
/// </summary>
public static class UWPaletteEffects
{
    /// <summary>In the order of the setup menu's preset names.</summary>
    public enum PresetEnum
    {
        Off,
        Subtle,
        Full,
        Own,
    }

    /// <summary>One preset's values: five shade-step counts, then glow and light sources.</summary>
    private sealed class Values
    {
        public float AmbientOcclusion;
        public float Grime;
        public float Depth;
        public float Cavity;
        public float GroundShadows;
        public bool Glow;
        public bool LightSources;
    }

    private static readonly Values[] msOPresets =
    {
        new Values(),
        new Values { AmbientOcclusion = 2f, Grime = 1f, Depth = 1f, Cavity = 1f, GroundShadows = 2f, Glow = true },
        new Values { AmbientOcclusion = 4f, Grime = 3f, Depth = 2f, Cavity = 2f, GroundShadows = 4f, Glow = true, LightSources = true },
    };

    /// <summary>The grime tints by tone: none, dirt, moss, soot.</summary>
    private static readonly Vector4[] msOGrimeTones =
    {
        new Vector4(0f, 0f, 0f, 0f),
        new Vector4(0.36f, 0.27f, 0.17f, 1f),
        new Vector4(0.22f, 0.31f, 0.14f, 1f),
        new Vector4(0.1f, 0.1f, 0.1f, 1f),
    };

    /// <summary>The preset the settings equal; Own when they equal none.</summary>
    public static PresetEnum CurrentPreset
    {
        get
        {
            UWUserData lOData = UWUserSettings.Data;
            for (int i = 0; i < msOPresets.Length; i++)
            {
                Values lOPreset = msOPresets[i];
                if (Mathf.Approximately(UWUserSettingsTable.PaletteAmbientOcclusion.Read(lOData), lOPreset.AmbientOcclusion)
                    && Mathf.Approximately(UWUserSettingsTable.PaletteGrime.Read(lOData), lOPreset.Grime)
                    && Mathf.Approximately(UWUserSettingsTable.PaletteDepth.Read(lOData), lOPreset.Depth)
                    && Mathf.Approximately(UWUserSettingsTable.PaletteCavity.Read(lOData), lOPreset.Cavity)
                    && Mathf.Approximately(UWUserSettingsTable.PaletteGroundShadows.Read(lOData), lOPreset.GroundShadows)
                    && UWUserSettingsTable.PaletteGlow.Read(lOData) == lOPreset.Glow
                    && UWUserSettingsTable.PaletteLightSources.Read(lOData) == lOPreset.LightSources)
                {
                    return (PresetEnum)i;
                }
            }
            return PresetEnum.Own;
        }
    }

    /// <summary>Sets the preset's values and saves them; Own leaves the values as they are.</summary>
    public static void ApplyPreset(PresetEnum pePreset)
    {
        if (pePreset < PresetEnum.Off || pePreset >= PresetEnum.Own)
        {
            return;
        }
        Values lOPreset = msOPresets[(int)pePreset];
        UWUserData lOData = UWUserSettings.Data;
        UWUserSettingsTable.PaletteAmbientOcclusion.Write(lOData, lOPreset.AmbientOcclusion);
        UWUserSettingsTable.PaletteGrime.Write(lOData, lOPreset.Grime);
        UWUserSettingsTable.PaletteDepth.Write(lOData, lOPreset.Depth);
        UWUserSettingsTable.PaletteCavity.Write(lOData, lOPreset.Cavity);
        UWUserSettingsTable.PaletteGroundShadows.Write(lOData, lOPreset.GroundShadows);
        UWUserSettingsTable.PaletteGlow.Write(lOData, lOPreset.Glow);
        UWUserSettingsTable.PaletteLightSources.Write(lOData, lOPreset.LightSources);
        UWUserSettings.Save();
    }

    /// <summary>Hands the settings to the shaders; unchanged values cost nothing (UWShaderGlobals keeps the last ones).</summary>
    public static void ApplyShared()
    {
        UWUserData lOData = UWUserSettings.Data;
        UWShaderGlobals.SetFloat(UWShaderIds.PaletteAO, UWUserSettingsTable.PaletteAmbientOcclusion.Read(lOData));
        UWShaderGlobals.SetFloat(UWShaderIds.PaletteGrime, UWUserSettingsTable.PaletteGrime.Read(lOData));
        UWShaderGlobals.SetFloat(UWShaderIds.PaletteDepth, UWUserSettingsTable.PaletteDepth.Read(lOData));
        UWShaderGlobals.SetFloat(UWShaderIds.PaletteCavity, UWUserSettingsTable.PaletteCavity.Read(lOData));
        UWShaderGlobals.SetFloat(UWShaderIds.PaletteShadowStrength, UWUserSettingsTable.PaletteGroundShadows.Read(lOData));
        UWShaderGlobals.SetFloat(UWShaderIds.PaletteGlow, UWUserSettingsTable.PaletteGlow.Read(lOData) ? 1f : 0f);
        UWShaderGlobals.SetFloat(UWShaderIds.PaletteLights, UWUserSettingsTable.PaletteLightSources.Read(lOData) ? 1f : 0f);
        int liTone = UWUserSettingsTable.PaletteGrimeTone.Read(lOData);
        UWShaderGlobals.SetVector(UWShaderIds.GrimeToneColour, msOGrimeTones[liTone >= 0 && liTone < msOGrimeTones.Length ? liTone : 0]);
    }
}
