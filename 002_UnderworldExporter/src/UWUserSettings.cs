/*
 * Keeps the player's settings in one lazily loaded UWUserData and moves them between it and a JSON
 * file. Data loads it on first use through Reload, and every typed property below reads or writes
 * it through a definition in UWUserSettingsTable. Reading parses the file into a dictionary, then
 * fReadInto turns each value into its stored form through fStored. Writing goes the other way
 * through fWriteJson. Reload and Save both call fApply, so the engine-held settings follow the
 * data after each load or change. UseLayoutOf swaps the layout settings with a JSON snapshot kept
 * inside the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The player's settings, kept in settings.json in the user folder: read on first use, written by
/// <see cref="Save"/> after each change. Every value goes through its definition in
/// <see cref="UWUserSettingsTable"/>, so a read is normalised as the definition says.
/// </summary>
public static partial class UWUserSettings
{
    public const string FileName = "settings.json";

    /// <summary>
    /// Null until Data is first read. Reload replaces the whole object, so a UWUserData reference a
    /// caller kept from before no longer sees the settings in force.
    /// </summary>
    private static UWUserData msOData;

    /// <summary>While set, <see cref="Save"/> writes nothing (a smoke run must not change the player's file).</summary>
    public static bool SaveSuspended;

    /// <summary>The settings in force; read from the file on first use.</summary>
    public static UWUserData Data
    {
        get
        {
            // Read returns a new UWUserData on every path it handles, so once Reload has run, Data
            // does not answer null.
            if (msOData == null)
            {
                Reload();
            }
            return msOData;
        }
    }

    public static string FilePath
    {
        get { return UWUserFolder.Combine(FileName); }
    }

    /// <summary>Reads the file again; a missing or unreadable file gives the defaults.</summary>
    public static void Reload()
    {
        // On success lsProblem stays null and nothing is logged. A missing file also counts as no
        // problem, so a first run with no settings file logs no warning.
        msOData = Read(FilePath, out string lsProblem);
        if (lsProblem != null)
        {
            Debug.LogWarning("[Settings] " + FilePath + ": " + lsProblem);
        }
        // Runs after every load, including one that fell back to the defaults, so the engine's
        // frame pacing and background running match what was just read.
        fApply();
    }

    /// <summary>Writes the settings in force to the file, and puts the ones the engine holds into effect.</summary>
    public static void Save()
    {
        // Comes before the suspension check, so a changed engine setting takes effect at once even
        // while SaveSuspended keeps the file unchanged.
        fApply();
        if (SaveSuspended)
        {
            return;
        }
        try
        {
            // Creates the user folder when a first save finds it missing. Write goes through Data,
            // so a Save before any read loads the file first and then writes it back.
            Directory.CreateDirectory(UWUserFolder.Path);
            Write(Data, FilePath);
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            Debug.LogWarning("[Settings] " + FilePath + " not written: " + lOException.Message);
        }
    }

    /// <summary>
    /// Settings read from a file. A missing file gives the defaults and no problem; a file that is no
    /// JSON object gives the defaults and the problem; a value of the wrong kind keeps its default
    /// and is named in the problem. Unknown keys are passed over.
    /// </summary>
    public static UWUserData Read(string psPath, out string psProblem)
    {
        psProblem = null;
        // Starts from the constructor's defaults; every early return below hands these back
        // untouched.
        UWUserData lOData = new UWUserData();
        string lsJson;
        try
        {
            if (!File.Exists(psPath))
            {
                return lOData;
            }
            lsJson = File.ReadAllText(psPath, Encoding.UTF8);
        }
        catch (Exception lOException) when (lOException is IOException or UnauthorizedAccessException)
        {
            psProblem = "not read (" + lOException.Message + ") - the defaults are used";
            return lOData;
        }
        // A null root means the text is not a JSON object. The whole file is then discarded, not
        // just the bad part.
        Dictionary<string, object> lORoot = UWJsonReader.TryParseObject(lsJson, out string lsError);
        if (lORoot == null)
        {
            psProblem = lsError + " - the defaults are used";
            return lOData;
        }
        // Overwrites only the keys that are present and of the right kind. For example, a bool
        // setting holding the string "yes" keeps its default, and its key is named in the problem
        // text.
        List<string> lOBad = fReadInto(lOData, lORoot, UWUserSettingsTable.All);
        if (lOBad.Count > 0)
        {
            psProblem = "kept the defaults of " + string.Join(", ", lOBad);
        }
        return lOData;
    }

    /// <summary>Writes every setting of <see cref="UWUserSettingsTable.All"/>, as stored, to the file.</summary>
    public static void Write(UWUserData pOData, string psPath)
    {
        // UTF8Encoding(false) writes no byte order mark. Exceptions are not caught here; Save
        // catches the I/O ones.
        File.WriteAllText(psPath, fWriteJson(pOData, UWUserSettingsTable.All), new UTF8Encoding(false));
    }

    /// <summary>
    /// Makes the layout settings those of the game: the layout kept for the other game comes back,
    /// and the one in use is kept for the game left. A game with no layout kept starts from the
    /// defaults.
    /// </summary>
    public static void UseLayoutOf(UWDataImport.UWData.UWGame peGame)
    {
        UWUserData lOData = Data;
        // Asking for the game already in use changes nothing and saves nothing.
        if (lOData.LayoutGame == (int)peGame)
        {
            return;
        }
        UWSettingDef[] lODefs = UWUserSettingsTable.InStore(UWSettingStore.Layout);
        // The snapshot of the game being left must be taken before the loop below overwrites those
        // settings with the defaults.
        string lsLeft = fWriteJson(lOData, lODefs);
        string lsKept = lOData.OtherGameLayout;
        UWUserData lODefaults = new UWUserData();
        // Resets every layout setting first, so a key missing from the kept snapshot takes its
        // default instead of carrying over the value of the game being left.
        foreach (UWSettingDef lODef in lODefs)
        {
            lODef.SetRaw(lOData, lODef.RawOf(lODefaults));
        }
        // A null or empty snapshot, or one that does not parse, leaves the defaults. The parse
        // error is thrown away.
        Dictionary<string, object> lORoot = string.IsNullOrEmpty(lsKept) ? null : UWJsonReader.TryParseObject(lsKept, out string _);
        if (lORoot != null)
        {
            // The list of wrong-kind keys is ignored here, so a bad value in the snapshot silently
            // keeps its default.
            fReadInto(lOData, lORoot, lODefs);
        }
        // The outgoing layout becomes the kept one. Switching games back and forth therefore swaps
        // the same two snapshots each time.
        lOData.OtherGameLayout = lsLeft;
        lOData.LayoutGame = (int)peGame;
        Debug.Log("[Settings] The layout of " + peGame + " is in use.");
        // Persists the swap unless SaveSuspended is set; the engine settings are applied either
        // way.
        Save();
    }

    //  The settings in their callers' types.
    public static string GogInstallPath
    {
        // The stored text goes through UWUserFolder.StorePath on the way in and ResolvePath on the
        // way out, so callers only handle the resolved path.
        get { return UWUserFolder.ResolvePath(UWUserSettingsTable.GogInstallPath.Read(Data)); }
        set { UWUserSettingsTable.GogInstallPath.Write(Data, UWUserFolder.StorePath(value)); }
    }

    public static string GogInstallPathUw2
    {
        get { return UWUserFolder.ResolvePath(UWUserSettingsTable.GogInstallPathUw2.Read(Data)); }
        set { UWUserSettingsTable.GogInstallPathUw2.Write(Data, UWUserFolder.StorePath(value)); }
    }

    /// <summary>"" for the first game, else the game's name.</summary>
    public static string Game
    {
        get { return UWUserSettingsTable.Game.Read(Data); }
        set { UWUserSettingsTable.Game.Write(Data, value); }
    }

    public static string SaveFolder
    {
        get { return UWUserSettingsTable.SaveFolder.Read(Data); }
        set { UWUserSettingsTable.SaveFolder.Write(Data, value); }
    }

    public static string Language
    {
        get { return UWUserSettingsTable.Language.Read(Data); }
        set { UWUserSettingsTable.Language.Write(Data, value); }
    }

    public static string DebugFolded
    {
        get { return UWUserSettingsTable.DebugFolded.Read(Data); }
        set { UWUserSettingsTable.DebugFolded.Write(Data, value); }
    }

    public static bool ShowOpeningSequence
    {
        get { return UWUserSettingsTable.ShowOpeningSequence.Read(Data); }
        set { UWUserSettingsTable.ShowOpeningSequence.Write(Data, value); }
    }

    public static bool RunInBackground
    {
        get { return UWUserSettingsTable.RunInBackground.Read(Data); }
        set { UWUserSettingsTable.RunInBackground.Write(Data, value); }
    }

    public static bool CheckForUpdates
    {
        get { return UWUserSettingsTable.CheckForUpdates.Read(Data); }
        set { UWUserSettingsTable.CheckForUpdates.Write(Data, value); }
    }

    public static bool MarkPoison
    {
        get { return UWUserSettingsTable.MarkPoison.Read(Data); }
        set { UWUserSettingsTable.MarkPoison.Write(Data, value); }
    }

    public static bool ManualAttributes
    {
        get { return UWUserSettingsTable.ManualAttributes.Read(Data); }
        set { UWUserSettingsTable.ManualAttributes.Write(Data, value); }
    }

    public static bool KnowledgeShowAll
    {
        get { return UWUserSettingsTable.KnowledgeShowAll.Read(Data); }
        set { UWUserSettingsTable.KnowledgeShowAll.Write(Data, value); }
    }

    public static bool AutoKey
    {
        get { return UWUserSettingsTable.AutoKey.Read(Data); }
        set { UWUserSettingsTable.AutoKey.Write(Data, value); }
    }

    public static bool HelpOpen
    {
        get { return UWUserSettingsTable.HelpOpen.Read(Data); }
        set { UWUserSettingsTable.HelpOpen.Write(Data, value); }
    }

    public static int HelpTab
    {
        get { return UWUserSettingsTable.HelpTab.Read(Data); }
        set { UWUserSettingsTable.HelpTab.Write(Data, value); }
    }

    public static int HelpMapSpan
    {
        get { return UWUserSettingsTable.HelpMapSpan.Read(Data); }
        set { UWUserSettingsTable.HelpMapSpan.Write(Data, value); }
    }

    public static bool CluebookConfirmed
    {
        get { return UWUserSettingsTable.CluebookConfirmed.Read(Data); }
        set { UWUserSettingsTable.CluebookConfirmed.Write(Data, value); }
    }

    public static bool DebugKeys
    {
        get { return UWUserSettingsTable.DebugKeys.Read(Data); }
        set { UWUserSettingsTable.DebugKeys.Write(Data, value); }
    }

    public static bool WalkSlowToggle
    {
        get { return UWUserSettingsTable.WalkSlowToggle.Read(Data); }
        set { UWUserSettingsTable.WalkSlowToggle.Write(Data, value); }
    }

    public static float EasyMovementInterval
    {
        get { return UWUserSettingsTable.EasyMovementInterval.Read(Data); }
        set { UWUserSettingsTable.EasyMovementInterval.Write(Data, value); }
    }

    public static float PointerSpeed
    {
        get { return UWUserSettingsTable.PointerSpeed.Read(Data); }
        set { UWUserSettingsTable.PointerSpeed.Write(Data, value); }
    }

    /// <summary>0 original, 1 modern, -1 not chosen yet.</summary>
    public static int ControlScheme
    {
        get { return UWUserSettingsTable.ControlScheme.Read(Data); }
        set { UWUserSettingsTable.ControlScheme.Write(Data, value); }
    }

    /// <summary>The pad's button names shown in prompts: while the setting is on and a pad is in use.</summary>
    public static bool ShowsPadHints
    {
        // Has no setter and no stored value of its own. With the setting on but no active pad it
        // answers false.
        get { return UWUserSettingsTable.GamepadButtonHints.Read(Data) && UWGamepad.IsActive; }
    }

    public static int InterfacePreset
    {
        get { return UWUserSettingsTable.InterfacePreset.Read(Data); }
        set { UWUserSettingsTable.InterfacePreset.Write(Data, value); }
    }

    public static bool ClassicWide4By3
    {
        get { return UWUserSettingsTable.ClassicWide4By3.Read(Data); }
        set { UWUserSettingsTable.ClassicWide4By3.Write(Data, value); }
    }

    public static int ModernUiPercent
    {
        get { return UWUserSettingsTable.ModernUiPercent.Read(Data); }
        set { UWUserSettingsTable.ModernUiPercent.Write(Data, value); }
    }

    public static int ModernMessageLines
    {
        get { return UWUserSettingsTable.ModernMessageLines.Read(Data); }
        set { UWUserSettingsTable.ModernMessageLines.Write(Data, value); }
    }

    /// <summary>Seconds a modern message stays before it fades; 0 keeps it.</summary>
    public static int ModernMessageFade
    {
        get { return UWUserSettingsTable.ModernMessageFade.Read(Data); }
        set { UWUserSettingsTable.ModernMessageFade.Write(Data, value); }
    }

    public static int ModernStoneShelfWidth
    {
        get { return UWUserSettingsTable.ModernStoneShelfWidth.Read(Data); }
        set { UWUserSettingsTable.ModernStoneShelfWidth.Write(Data, value); }
    }

    public static bool VSync
    {
        get { return UWUserSettingsTable.VSync.Read(Data); }
        set { UWUserSettingsTable.VSync.Write(Data, value); }
    }

    public static int FrameRateLimit
    {
        get { return UWUserSettingsTable.FrameRateLimit.Read(Data); }
        set { UWUserSettingsTable.FrameRateLimit.Write(Data, value); }
    }

    public static UWHeadBobRules.ModeEnum WeaponJitterMode
    {
        // The mode is stored as an int, so each access casts between the int and ModeEnum.
        get { return (UWHeadBobRules.ModeEnum)UWUserSettingsTable.WeaponJitterMode.Read(Data); }
        set { UWUserSettingsTable.WeaponJitterMode.Write(Data, (int)value); }
    }

    public static float WeaponJitterStrength
    {
        get { return UWUserSettingsTable.WeaponJitterStrength.Read(Data); }
        set { UWUserSettingsTable.WeaponJitterStrength.Write(Data, value); }
    }

    public static float PaletteGrime
    {
        get { return UWUserSettingsTable.PaletteGrime.Read(Data); }
        set { UWUserSettingsTable.PaletteGrime.Write(Data, value); }
    }

    public static int PaletteGrimeTone
    {
        get { return UWUserSettingsTable.PaletteGrimeTone.Read(Data); }
        set { UWUserSettingsTable.PaletteGrimeTone.Write(Data, value); }
    }

    public static float PaletteDitherCell
    {
        get { return UWUserSettingsTable.PaletteDitherCell.Read(Data); }
        set { UWUserSettingsTable.PaletteDitherCell.Write(Data, value); }
    }

    public static float AmbientLight
    {
        get { return UWUserSettingsTable.AmbientLight.Read(Data); }
        set { UWUserSettingsTable.AmbientLight.Write(Data, value); }
    }

    public static float IceRelief
    {
        get { return UWUserSettingsTable.IceRelief.Read(Data); }
        set { UWUserSettingsTable.IceRelief.Write(Data, value); }
    }

    /// <summary>0 warm, 1 cool, 2 white.</summary>
    public static int LightTone
    {
        get { return UWUserSettingsTable.LightTone.Read(Data); }
        set { UWUserSettingsTable.LightTone.Write(Data, value); }
    }

    public static bool MusicEnabled
    {
        get { return UWUserSettingsTable.MusicEnabled.Read(Data); }
        set { UWUserSettingsTable.MusicEnabled.Write(Data, value); }
    }

    public static float MusicVolume
    {
        get { return UWUserSettingsTable.MusicVolume.Read(Data); }
        set { UWUserSettingsTable.MusicVolume.Write(Data, value); }
    }

    public static bool SoundEnabled
    {
        get { return UWUserSettingsTable.SoundEnabled.Read(Data); }
        set { UWUserSettingsTable.SoundEnabled.Write(Data, value); }
    }

    public static float SoundVolume
    {
        get { return UWUserSettingsTable.SoundVolume.Read(Data); }
        set { UWUserSettingsTable.SoundVolume.Write(Data, value); }
    }

    /// <summary>The settings the engine keeps itself: running unfocused, vertical sync and the frame-rate limit.</summary>
    private static void fApply()
    {
        Application.runInBackground = RunInBackground;
        // Turns the two settings into the pair the engine needs. Both engine values are assigned
        // together from its outputs.
        UWFrameRateRules.Target(VSync, FrameRateLimit, out int liVSyncCount, out int liFrameRate);
        QualitySettings.vSyncCount = liVSyncCount;
        Application.targetFrameRate = liFrameRate;
    }

    /// <summary>Each definition's key and stored value, in the definitions' order.</summary>
    private static string fWriteJson(UWUserData pOData, UWSettingDef[] pODefs)
    {
        using (MemoryStream lOStream = new MemoryStream())
        {
            // The writer is disposed at the end of this inner block, which flushes its buffered
            // bytes into the stream. That is why ToArray runs only after the block closes.
            using (Utf8JsonWriter lOWriter = new Utf8JsonWriter(lOStream, new JsonWriterOptions { Indented = true }))
            {
                lOWriter.WriteStartObject();
                foreach (UWSettingDef lODef in pODefs)
                {
                    // The value's runtime type picks the JSON form. A null, such as a text setting
                    // holding null, falls to the default case and is written as JSON null.
                    object lOValue = lODef.RawOf(pOData);
                    switch (lOValue)
                    {
                        case bool lbValue: lOWriter.WriteBoolean(lODef.Key, lbValue); break;
                        case int liValue: lOWriter.WriteNumber(lODef.Key, liValue); break;
                        case float lfValue: lOWriter.WriteNumber(lODef.Key, lfValue); break;
                        case string lsValue: lOWriter.WriteString(lODef.Key, lsValue); break;
                        // A list becomes an array of its strings, in list order.
                        case List<string> lOList:
                            lOWriter.WriteStartArray(lODef.Key);
                            foreach (string lsLine in lOList)
                            {
                                lOWriter.WriteStringValue(lsLine);
                            }
                            lOWriter.WriteEndArray();
                            break;
                        default: lOWriter.WriteNull(lODef.Key); break;
                    }
                }
                lOWriter.WriteEndObject();
            }
            return Encoding.UTF8.GetString(lOStream.ToArray());
        }
    }

    /// <summary>Sets each definition found in the object; answers the keys whose value was of the wrong kind.</summary>
    private static List<string> fReadInto(UWUserData pOData, Dictionary<string, object> pORoot, UWSettingDef[] pODefs)
    {
        List<string> lOBad = new List<string>();
        foreach (UWSettingDef lODef in pODefs)
        {
            // A key absent from the object leaves whatever pOData already holds, which is the
            // defaults in both Read and UseLayoutOf.
            if (!pORoot.TryGetValue(lODef.Key, out object lOValue))
            {
                continue;
            }
            object lOStored = fStored(lODef, lOValue);
            // A null from fStored means the value was of the wrong kind, with one exception: a
            // text setting whose JSON value is null, which is stored as null. For example, a text
            // key holding 5 gives null from fStored with a non-null value, so it is reported as
            // bad.
            if (lOStored == null && !(lODef is UWTextSettingDef && lOValue == null))
            {
                lOBad.Add(lODef.Key);
                continue;
            }
            lODef.SetRaw(pOData, lOStored);
        }
        return lOBad;
    }

    /// <summary>A JSON value as the definition stores it; null when it is of another kind.</summary>
    private static object fStored(UWSettingDef pODef, object pOValue)
    {
        switch (pODef)
        {
            case UWBoolSettingDef _:
                // Only a JSON boolean is accepted. A number such as 1 is rejected, and the key
                // keeps its default.
                return pOValue is bool ? pOValue : null;
            case UWIntSettingDef _:
                // A switch may have been written as true/false by hand.
                if (pOValue is bool lbOn) return lbOn ? 1 : 0;
                // JSON numbers arrive as double. The range check keeps the int cast from
                // overflowing, so 3e9 is reported as bad. Math.Round rounds halves to even, so 2.5
                // gives 2 and 3.7 gives 4.
                return pOValue is double ldInt && ldInt >= int.MinValue && ldInt <= int.MaxValue ? (object)(int)Math.Round(ldInt) : null;
            case UWFloatSettingDef _:
                // The double is narrowed to float, so a value like 0.1 is stored as the nearest
                // float.
                return pOValue is double ldFloat ? (object)(float)ldFloat : null;
            case UWTextSettingDef _:
                // Any non-string value, including a number or a bool, gives null here.
                return pOValue as string;
            case UWListSettingDef _:
                // A value that is not an array is reported as bad. Inside an array, non-string
                // items are dropped without a report, so ["a", 3, "b"] stores ["a", "b"]. An empty
                // array stores an empty list, not null.
                if (!(pOValue is List<object> lOItems)) return null;
                List<string> lOLines = new List<string>();
                foreach (object lOItem in lOItems)
                {
                    if (lOItem is string lsLine) lOLines.Add(lsLine);
                }
                return lOLines;
            default:
                // A definition of any other class gives null, so fReadInto names its key as bad.
                return null;
        }
    }
}
