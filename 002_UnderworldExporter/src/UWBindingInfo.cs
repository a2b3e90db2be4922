using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UWDataImport.UWData;

// Shown names for key and pad bindings: an entry's current binding path (this
// run's override first, the asset's binding next), a key's short name and a pad
// button's name in the active button style.
public static class UWBindingInfo {
    // The gamepad bindings' device prefix, for building one from a control name.
    public const string PadPrefix = "<Gamepad>/";

    // Pad names starting with this are text keys, translated when shown.
    private const string PadNameIdPrefix = "pad.button.";

    // The pad controls the shown names cover.
    private static readonly string[] msPadControls = {
        "buttonSouth", "buttonEast", "buttonWest", "buttonNorth",
        "leftShoulder", "rightShoulder", "leftTrigger", "rightTrigger",
        "leftStickPress", "rightStickPress", "start", "select",
        "dpad/up", "dpad/down", "dpad/left", "dpad/right"
    };

    // The pad buttons' shown names, per button style, in msPadControls order.
    private static readonly string[][] msPadNames = {
        new[] { "A", "B", "X", "Y", "LB", "RB", "LT", "RT", "LS", "RS",
            "pad.button.menu", "pad.button.view",
            "pad.button.dpad_up", "pad.button.dpad_down", "pad.button.dpad_left", "pad.button.dpad_right" },
        new[] { "pad.button.cross", "pad.button.circle", "pad.button.square", "pad.button.triangle",
            "L1", "R1", "L2", "R2", "L3", "R3",
            "pad.button.options", "pad.button.share",
            "pad.button.dpad_up", "pad.button.dpad_down", "pad.button.dpad_left", "pad.button.dpad_right" },
        new[] { "B", "A", "Y", "X", "L", "R", "ZL", "ZR", "pad.button.left_stick", "pad.button.right_stick",
            "+", "-",
            "pad.button.dpad_up", "pad.button.dpad_down", "pad.button.dpad_left", "pad.button.dpad_right" },
        new[] { "A", "B", "X", "Y", "L1", "R1", "L2", "R2", "L3", "R3",
            "pad.button.menu", "pad.button.view",
            "pad.button.dpad_up", "pad.button.dpad_down", "pad.button.dpad_left", "pad.button.dpad_right" }
    };

    // The index of a pad control path ('<Gamepad>/buttonSouth' or the bare name)
    // in msPadControls; -1 when it is not one of the pad controls.
    public static int PadControlIndex(string psPath) {
        // A null or empty path gives -1.
        if (string.IsNullOrEmpty(psPath))
            return -1;
        // The prefix is stripped so both forms match: '<Gamepad>/buttonEast' gives 1.
        string lsControl = psPath.StartsWith(PadPrefix)
            ? psPath.Substring(PadPrefix.Length) : psPath;
        return System.Array.IndexOf(msPadControls, lsControl);
    }

    /// <summary>
    /// Every row of msPadNames must keep this length (16) and this order.
    /// </summary>
    public static int PadControlCount {
        get { return msPadControls.Length; }
    }

    public static UWKeyBindings.Entry Find(string psAction, int piBinding) {
        return fFind(UWKeyBindings.Entries, psAction, piBinding);
    }

    public static UWKeyBindings.Entry FindPad(string psAction, int piBinding) {
        return fFind(UWKeyBindings.PadEntries, psAction, piBinding);
    }

    /// <summary>
    /// The first entry matching both action and binding is returned; later duplicates are never
    /// found.
    /// </summary>
    private static UWKeyBindings.Entry fFind(IReadOnlyList<UWKeyBindings.Entry> pOEntries, string psAction, int piBinding) {
        foreach (UWKeyBindings.Entry lOEntry in pOEntries) {
            if (lOEntry.Action == psAction && lOEntry.Binding == piBinding)
                return lOEntry;
        }
        return null;
    }

    // The entry's CURRENT binding path, which means: the edit made this run first, stock next.
    public static string Path(UWKeyBindings.Entry pOEntry) {
        if (pOEntry == null)
            return null;

        // Any non-null override wins over the asset binding; only null falls through to it.
        string lsOverride = UWKeyBindings.FindOverride(pOEntry.Key);
        if (lsOverride != null)
            return lsOverride;

        UWControls lOControls = UWControls.AnyInstance;
        InputAction lOAction = lOControls == null ? null : lOControls.FindAction(pOEntry.Map, pOEntry.Action);
        // A binding index past the action's bindings gives null instead of throwing.
        if (lOAction == null || pOEntry.Binding >= lOAction.bindings.Count)
            return null;
        string lsPath = lOAction.bindings[pOEntry.Binding].path;
        if (!pOEntry.Gamepad)
            return lsPath;
        // A pad binding is given through the swapped press.
        return UWKeyBindings.SwappedPress(lsPath);
    }

    // The current PAD binding's path.
    public static string PadPath(string psAction, int piBinding) {
        UWKeyBindings.Entry lOEntry = FindPad(psAction, piBinding);
        if (lOEntry == null)
            return null;
        return Path(lOEntry);
    }

    // A current binding path by action name, on the Player map the actions the prompts and help use
    // live on; psDefault when the action or its first binding is gone.
    public static string PathOr(string psAction, string psDefault) {
        // Only the first Player-map entry for the action counts. If its path is empty, psDefault
        // is returned without looking further.
        foreach (UWKeyBindings.Entry lOEntry in UWKeyBindings.Entries) {
            if (lOEntry.Action != psAction || lOEntry.Map != "Player")
                continue;
            string lsPath = Path(lOEntry);
            return string.IsNullOrEmpty(lsPath) ? psDefault : lsPath;
        }
        return psDefault;
    }

    // The source-key entry of one easy movement step for one layout; null when the action has no
    // matching entry.
    public static UWKeyBindings.Entry EasyStepSource(UWEasyMovement.FollowedKey pOFollowed, bool pbModern) {
        if (pOFollowed == null)
            return null;
        return pbModern
            ? Find(pOFollowed.ModernAction, pOFollowed.ModernBinding)
            : Find(pOFollowed.ClassicAction, pOFollowed.ClassicBinding);
    }

    // The current binding path of one step's source key; null when the action has no matching entry.
    public static string EasyStepPath(UWEasyMovement.FollowedKey pOFollowed, bool pbModern) {
        UWKeyBindings.Entry lOEntry = EasyStepSource(pOFollowed, pbModern);
        return lOEntry == null ? null : Path(lOEntry);
    }

    // The four movement steps' shown keys - forward, turn left, back, turn right - with single
    // spaces, for prose that shows them.
    public static string EasyStepKeyNames(bool pbModern) {
        // If every step is unbound, the result is "W A S D".
        return fEasyStepName("EasyForward", pbModern, "W") + " " + fEasyStepName("EasyTurnLeft", pbModern, "A") + " "
            + fEasyStepName("EasyBack", pbModern, "S") + " " + fEasyStepName("EasyTurnRight", pbModern, "D");
    }

    private static string fEasyStepName(string psEasyAction, bool pbModern, string psFallback) {
        // The first followed key with this easy action decides, even when its entry is missing.
        foreach (UWDataImport.UWData.UWEasyMovement.FollowedKey lOFollowed in UWDataImport.UWData.UWEasyMovement.FollowedKeys) {
            if (lOFollowed.EasyAction != psEasyAction)
                continue;
            UWKeyBindings.Entry lOEntry = EasyStepSource(lOFollowed, pbModern);
            return lOEntry == null ? psFallback : KeyName(lOEntry.Action, lOEntry.Binding, psFallback);
        }
        return psFallback;
    }

    // One entry's shown key, from the CURRENT binding. A gamepad entry shows its button name.
    public static string Name(UWKeyBindings.Entry pOEntry) {
        // A pad entry always shows a button name; with no path, ButtonName gives "-".
        string lsPath = Path(pOEntry);
        // An entry with no path takes the same '-' as any other unbound entry.
        if (pOEntry != null && pOEntry.Gamepad)
            return ButtonName(lsPath);
        if (string.IsNullOrEmpty(lsPath))
            return "-";
        // The device watch is hooked before the cache is first read.
        fWatchDevices();
        if (msKeyNames.TryGetValue(lsPath, out string lsCached))
            return lsCached;
        string lsName = fHumanName(lsPath);
        msKeyNames[lsPath] = lsName;
        return lsName;
    }

    // Short key names by path, cleared whenever a device changes.
    private static readonly Dictionary<string, string> msKeyNames = new Dictionary<string, string>();
    private static bool msbWatchingDevices;

    private static void fWatchDevices() {
        if (msbWatchingDevices) return;
        msbWatchingDevices = true;
        // Registered once and never removed. Any device change empties the whole cache, so names
        // are looked up again.
        InputSystem.onDeviceChange += (pODevice, peChange) => msKeyNames.Clear();
    }

    private static string fHumanName(string psPath) {
        string lsName = InputControlPath.ToHumanReadableString(psPath,
            InputControlPath.HumanReadableStringOptions.UseShortNames);
        // An empty readable name falls back to the raw path.
        if (string.IsNullOrEmpty(lsName)) return psPath;
        // A quoted name loses its quotes and is upper-cased.
        if (lsName.Length > 2 && lsName[0] == '\'' && lsName[lsName.Length - 1] == '\'')
            lsName = lsName.Substring(1, lsName.Length - 2).ToUpperInvariant();
        return lsName;
    }

    // Shown key from the live binding; psFallback when the action is unknown or unbound.
    public static string KeyName(string psAction, int piBinding, string psFallback) {
        UWKeyBindings.Entry lOEntry = Find(psAction, piBinding);
        if (lOEntry == null) return psFallback;
        string lsName = Name(lOEntry);
        // Empty and "-" both mean unbound and give psFallback.
        return string.IsNullOrEmpty(lsName) || lsName == "-" ? psFallback : lsName;
    }

    public static string PadName(string psAction, int piBinding) {
        UWKeyBindings.Entry lOEntry = FindPad(psAction, piBinding);
        // An action with no pad entry shows "-".
        return lOEntry == null ? "-" : Name(lOEntry);
    }

    // 'A' from 'buttonSouth', in the active button style (msPadNames).
    public static string ButtonName(string psPath) {
        if (string.IsNullOrEmpty(psPath))
            return "-";
        int liButton = PadControlIndex(psPath);
        if (liButton >= 0) {
            // ButtonStyle indexes one of the four rows. For example, buttonEast shows "B" in row 0
            // and "A" in row 2.
            string lsName = msPadNames[(int)UWGamepad.ButtonStyle][liButton];
            // Names beginning "pad.button." are text keys and are passed through UWText.T; the
            // others are shown as they are.
            return lsName.StartsWith(PadNameIdPrefix)
                ? UWText.T(lsName) : lsName;
        }
        string lsHuman = InputControlPath.ToHumanReadableString(psPath,
            InputControlPath.HumanReadableStringOptions.UseShortNames);
        // Pad controls outside the list fall back to the readable name, then to the raw path.
        return string.IsNullOrEmpty(lsHuman) ? psPath : lsHuman;
    }
}
