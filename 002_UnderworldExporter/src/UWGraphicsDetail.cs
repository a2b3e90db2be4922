using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine;
using UnderworldRevisited;
using UWDataImport.UWData;

/// <summary>
/// How the world is drawn: the mode (the palette, palette colours, remastered) and the effects
/// preset (off, subtle, full, or the player's own values), kept in graphics.json in the user folder.
/// The classic detail levels are pairs of the two.
/// </summary>
public static class UWGraphicsDetail
{
    public const string FileName = "graphics.json";

    public enum ModeEnum
    {
        Palette,
        PaletteColours,
        Remastered,
    }

    /// <summary>In the order of the setup menu's preset names.</summary>
    public enum EffectsEnum
    {
        Off,
        Subtle,
        Full,
        Own,
    }

    /// <summary>The classic detail levels; VeryHigh is any pair that is none of the other three.</summary>
    public enum LevelEnum
    {
        Low,
        Medium,
        High,
        VeryHigh,
    }

    /// <summary>The effects' values. Public fields only: the effects window lists them by reflection.</summary>
    public sealed class EffectValues
    {
        public bool TorchLights = true;
        public bool TorchShadows = true;
        public float ShadowBrightness = 0.5f;
        public int MaxShadowLights = 4;
        public bool LavaLights = true;
        public float LightBrightness = 1f;
        public float NormalStrength = 1f;
        public float SpecularStrength = 0.5f;
        public float ParallaxDepth = 0.05f;
        public float SelfShadow = 0.5f;
        public float Cavity = 0.5f;
        public float EmissiveStrength = 1.5f;
        public float BloomIntensity = 0.5f;
        public bool AmbientOcclusion = true;
        public UWSettings.RemasterTonemappingEnum Tonemapping = UWSettings.RemasterTonemappingEnum.Neutral;
        public float SpriteGlow = 1f;
        public float FireFlicker = 0.3f;
        public float FireSparks = 1f;
        public float FireSmoke = 0.5f;
        public float Dust = 1f;
        public float GroundShadow = 0.5f;

        public EffectValues Copy()
        {
            return (EffectValues)MemberwiseClone();
        }

        /// <summary>A copy with every effect off; the brightness of light and shadow is kept.</summary>
        public EffectValues AllOff()
        {
            EffectValues lOOff = Copy();
            lOOff.TorchLights = false;
            lOOff.TorchShadows = false;
            lOOff.MaxShadowLights = 0;
            lOOff.LavaLights = false;
            lOOff.NormalStrength = 0f;
            lOOff.SpecularStrength = 0f;
            lOOff.ParallaxDepth = 0f;
            lOOff.SelfShadow = 0f;
            lOOff.Cavity = 0f;
            lOOff.EmissiveStrength = 0f;
            lOOff.BloomIntensity = 0f;
            lOOff.AmbientOcclusion = false;
            lOOff.Tonemapping = UWSettings.RemasterTonemappingEnum.Off;
            lOOff.SpriteGlow = 0f;
            lOOff.FireFlicker = 0f;
            lOOff.FireSparks = 0f;
            lOOff.FireSmoke = 0f;
            lOOff.Dust = 0f;
            lOOff.GroundShadow = 0f;
            return lOOff;
        }
    }

    private static readonly EffectValues msOFull = new EffectValues();

    private static readonly EffectValues msOSubtle = new EffectValues
    {
        TorchShadows = false, MaxShadowLights = 1, NormalStrength = 0.5f, SpecularStrength = 0.2f, ParallaxDepth = 0.02f,
        SelfShadow = 0.2f, Cavity = 0.25f, EmissiveStrength = 1f, BloomIntensity = 0.2f, SpriteGlow = 0.5f, FireFlicker = 0.15f,
        FireSparks = 0.5f, FireSmoke = 0.25f, Dust = 0.5f, GroundShadow = 0.25f,
    };

    private static bool msbLoaded;
    private static ModeEnum meMode = ModeEnum.Remastered;
    private static EffectsEnum meEffects = EffectsEnum.Full;
    private static EffectValues msOCustom;

    public static ModeEnum Mode
    {
        get { fLoad(); return meMode; }
    }

    public static EffectsEnum Effects
    {
        get { fLoad(); return meEffects; }
    }

    /// <summary>The player's own values, which the effects window edits.</summary>
    public static EffectValues CustomValues
    {
        get { fLoad(); return msOCustom; }
    }

    /// <summary>The values the preset in use ships with (the full ones for Own); All on and All off start from them.</summary>
    public static EffectValues ShippedValues
    {
        get { return fShipped(Effects); }
    }

    /// <summary>The values in force.</summary>
    public static EffectValues Current
    {
        get { return Effects == EffectsEnum.Own ? CustomValues : fShipped(Effects); }
    }

    /// <summary>The detail level the mode and preset make.</summary>
    public static LevelEnum CurrentLevel
    {
        get
        {
            if (Mode == ModeEnum.Palette && Effects == EffectsEnum.Off) return LevelEnum.Low;
            if (Mode == ModeEnum.PaletteColours && Effects == EffectsEnum.Subtle) return LevelEnum.Medium;
            if (Mode == ModeEnum.Remastered && Effects == EffectsEnum.Full) return LevelEnum.High;
            return LevelEnum.VeryHigh;
        }
    }

    public static void SetMode(ModeEnum peMode)
    {
        fLoad();
        meMode = peMode;
        ApplyCustom();
        Save();
    }

    public static void SetEffects(EffectsEnum peEffects)
    {
        fLoad();
        // The player's own values start from what was shown.
        if (peEffects == EffectsEnum.Own && meEffects != EffectsEnum.Own && !msbOwnSaved)
        {
            msOCustom = fShipped(meEffects).Copy();
        }
        meEffects = peEffects;
        ApplyCustom();
        Save();
    }

    /// <summary>Sets a classic level's pair; VeryHigh keeps the mode and takes the player's own values.</summary>
    public static void SetLevel(LevelEnum peLevel)
    {
        fLoad();
        switch (peLevel)
        {
            case LevelEnum.Low: meMode = ModeEnum.Palette; meEffects = EffectsEnum.Off; break;
            case LevelEnum.Medium: meMode = ModeEnum.PaletteColours; meEffects = EffectsEnum.Subtle; break;
            case LevelEnum.High: meMode = ModeEnum.Remastered; meEffects = EffectsEnum.Full; break;
            default: meEffects = EffectsEnum.Own; break;
        }
        ApplyCustom();
        Save();
    }

    /// <summary>A level chosen on the classic options: the custom one opens the effects window instead.</summary>
    public static void Choose(LevelEnum peLevel, Action pFChosen, Action pFCustom)
    {
        if (peLevel == LevelEnum.VeryHigh)
        {
            SetEffects(EffectsEnum.Own);
            pFCustom?.Invoke();
            return;
        }
        SetLevel(peLevel);
        pFChosen?.Invoke();
    }

    /// <summary>Puts the values in force into the scene's settings, for the render path to push.</summary>
    public static void ApplyCustom()
    {
        UWSettings lOSettings = UWSettings.Instance;
        if (lOSettings == null) return;
        EffectValues lOValues = Current;
        lOSettings.RemasterNormalStrength = lOValues.NormalStrength;
        lOSettings.RemasterSpecularStrength = lOValues.SpecularStrength;
        lOSettings.RemasterParallaxDepth = lOValues.ParallaxDepth;
        lOSettings.RemasterSelfShadow = lOValues.SelfShadow;
        lOSettings.RemasterCavity = lOValues.Cavity;
        lOSettings.RemasterEmissiveStrength = lOValues.EmissiveStrength;
        lOSettings.RemasterBloomIntensity = lOValues.BloomIntensity;
        lOSettings.RemasterAmbientOcclusion = lOValues.AmbientOcclusion;
        lOSettings.RemasterTonemapping = lOValues.Tonemapping;
        lOSettings.Revision++;
    }

    /// <summary>Writes the mode, the preset and the player's own values to graphics.json.</summary>
    public static void Save()
    {
        fLoad();
        if (UWUserSettings.SaveSuspended) return;
        try
        {
            Directory.CreateDirectory(UWUserFolder.Path);
            File.WriteAllText(UWUserFolder.Combine(FileName), fWrite(), new UTF8Encoding(false));
            msbOwnSaved = meEffects == EffectsEnum.Own || msbOwnSaved;
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            Debug.LogWarning("[Graphics] " + FileName + " not written: " + lOException.Message);
        }
    }

    /// <summary>Whether the player's own values came from the file or were saved, so a move to Own keeps them.</summary>
    private static bool msbOwnSaved;

    private static EffectValues fShipped(EffectsEnum peEffects)
    {
        switch (peEffects)
        {
            case EffectsEnum.Off: return msOFull.AllOff();
            case EffectsEnum.Subtle: return msOSubtle;
            default: return msOFull;
        }
    }

    private static void fLoad()
    {
        if (msbLoaded) return;
        msbLoaded = true;
        msOCustom = msOFull.Copy();
        string lsPath = UWUserFolder.Combine(FileName);
        string lsJson;
        try
        {
            if (!File.Exists(lsPath)) return;
            lsJson = File.ReadAllText(lsPath, Encoding.UTF8);
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            Debug.LogWarning("[Graphics] " + FileName + " not read: " + lOException.Message);
            return;
        }
        Dictionary<string, object> lORoot = UWJsonReader.TryParseObject(lsJson, out string lsError);
        if (lORoot == null)
        {
            Debug.LogWarning("[Graphics] " + FileName + ": " + lsError + " - the defaults are used");
            return;
        }
        if (Enum.TryParse(UWJsonReader.GetString(lORoot, "Mode"), true, out ModeEnum leMode) && Enum.IsDefined(typeof(ModeEnum), leMode)) meMode = leMode;
        if (Enum.TryParse(UWJsonReader.GetString(lORoot, "Effects"), true, out EffectsEnum leEffects) && Enum.IsDefined(typeof(EffectsEnum), leEffects)) meEffects = leEffects;
        Dictionary<string, object> lOOwn = UWJsonReader.GetObject(lORoot, "Own");
        if (lOOwn == null) return;
        msbOwnSaved = true;
        foreach (FieldInfo lOField in typeof(EffectValues).GetFields())
        {
            if (!lOOwn.TryGetValue(lOField.Name, out object lOValue)) continue;
            if (lOField.FieldType == typeof(bool) && lOValue is bool) lOField.SetValue(msOCustom, lOValue);
            else if (lOValue is double ldValue)
            {
                if (lOField.FieldType == typeof(float)) lOField.SetValue(msOCustom, (float)ldValue);
                else if (lOField.FieldType == typeof(int)) lOField.SetValue(msOCustom, (int)Math.Round(ldValue));
                else if (lOField.FieldType.IsEnum) lOField.SetValue(msOCustom, Enum.ToObject(lOField.FieldType, (int)Math.Round(ldValue)));
            }
        }
    }

    private static string fWrite()
    {
        using (MemoryStream lOStream = new MemoryStream())
        {
            using (Utf8JsonWriter lOWriter = new Utf8JsonWriter(lOStream, new JsonWriterOptions { Indented = true }))
            {
                lOWriter.WriteStartObject();
                lOWriter.WriteString("Mode", meMode.ToString());
                lOWriter.WriteString("Effects", meEffects.ToString());
                lOWriter.WriteStartObject("Own");
                foreach (FieldInfo lOField in typeof(EffectValues).GetFields())
                {
                    object lOValue = lOField.GetValue(msOCustom);
                    if (lOValue is bool lbValue) lOWriter.WriteBoolean(lOField.Name, lbValue);
                    else if (lOValue is float lfValue) lOWriter.WriteNumber(lOField.Name, lfValue);
                    else lOWriter.WriteNumber(lOField.Name, Convert.ToInt32(lOValue));
                }
                lOWriter.WriteEndObject();
                lOWriter.WriteEndObject();
            }
            return Encoding.UTF8.GetString(lOStream.ToArray());
        }
    }
}
