using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UWDataImport.UWData;

/// <summary>
/// The bindings the player may change: the keyboard and mouse ones, the debug keys and the pad's,
/// each a default binding of <see cref="UWControls"/> with a label. A change is kept in the
/// settings (KeyBindings, one "map/action/binding=path" a line) and laid over every UWControls.
/// </summary>
public static class UWKeyBindings
{
    /// <summary>One binding the player may change.</summary>
    public sealed class Entry
    {
        /// <summary>What its change is kept under: "map/action/binding".</summary>
        public string Key { get; internal set; }
        public string Map { get; internal set; }
        public string Action { get; internal set; }
        /// <summary>The index among the action's bindings.</summary>
        public int Binding { get; internal set; }
        public bool Gamepad { get; internal set; }
        public bool Debug { get; internal set; }
        internal string LabelId;
        internal string DefaultPath;

        /// <summary>The words shown for it, in the language in use.</summary>
        public string Label
        {
            get
            {
                if (LabelId == "keys.slot") return UWText.F(LabelId, Action.Substring("ModernSlot".Length));
                if (LabelId == "keys.easy_movement")
                {
                    Entry lOModifier = Find("EasyModifier", 0);
                    return UWText.F(LabelId, lOModifier != null ? UWBindingInfo.Name(lOModifier) : "Shift");
                }
                return UWText.T(LabelId);
            }
        }
    }

    private static List<Entry> msOEntries;
    private static List<Entry> msOPadEntries;
    private static List<Entry> msODebugEntries;
    /// <summary>The unlabelled defaults a label refers to (the easy movement's modifier).</summary>
    private static List<Entry> msOHidden;
    private static readonly List<string> msOCleared = new List<string>();
    private static Listener msOListener;

    /// <summary>The keyboard and mouse bindings of the play maps.</summary>
    public static IReadOnlyList<Entry> Entries
    {
        get { fBuild(); return msOEntries; }
    }

    public static IReadOnlyList<Entry> PadEntries
    {
        get { fBuild(); return msOPadEntries; }
    }

    public static IReadOnlyList<Entry> DebugEntries
    {
        get { fBuild(); return msODebugEntries; }
    }

    /// <summary>Whether a new key or button is being waited for, so every key goes to that.</summary>
    public static bool HoldsKeys
    {
        get { return msOListener != null; }
    }

    /// <summary>Whether a keyboard, mouse or debug binding is not its default.</summary>
    public static bool HasChanges
    {
        get { return fAnyOverride(false); }
    }

    public static bool HasGamepadChanges
    {
        get { return fAnyOverride(true); }
    }

    /// <summary>The player's binding kept under the key; null when the default stands ("" is a binding left empty).</summary>
    public static string FindOverride(string psKey)
    {
        string lsPrefix = psKey + "=";
        foreach (string lsLine in UWUserSettingsTable.KeyBindings.Read(UWUserSettings.Data))
        {
            if (lsLine != null && lsLine.StartsWith(lsPrefix, StringComparison.Ordinal)) return lsLine.Substring(lsPrefix.Length);
        }
        return null;
    }

    /// <summary>A pad path as pressed: with the sticks swapped, each stick and its press is the other one.</summary>
    public static string SwappedPress(string psPath)
    {
        if (string.IsNullOrEmpty(psPath) || !UWUserSettingsTable.GamepadSwapSticks.Read(UWUserSettings.Data)) return psPath;
        const string lsLeft = UWBindingInfo.PadPrefix + "leftStick";
        const string lsRight = UWBindingInfo.PadPrefix + "rightStick";
        if (psPath.StartsWith(lsLeft, StringComparison.Ordinal)) return lsRight + psPath.Substring(lsLeft.Length);
        if (psPath.StartsWith(lsRight, StringComparison.Ordinal)) return lsLeft + psPath.Substring(lsRight.Length);
        return psPath;
    }

    /// <summary>Another entry of the same device that has the path now; null when none.</summary>
    public static Entry FindConflict(Entry pOEntry, string psPath)
    {
        if (pOEntry == null || string.IsNullOrEmpty(psPath)) return null;
        foreach (Entry lOOther in fAll())
        {
            if (lOOther != pOEntry && lOOther.Gamepad == pOEntry.Gamepad
                && string.Equals(fCurrent(lOOther), psPath, StringComparison.OrdinalIgnoreCase)) return lOOther;
        }
        return null;
    }

    /// <summary>
    /// Binds the entry to the path and keeps it; the default path removes the change. A play binding
    /// takes its key from any debug binding, which is left empty and named in the next notice.
    /// </summary>
    public static void Set(Entry pOEntry, string psPath)
    {
        if (pOEntry == null || psPath == null) return;
        fSetOverride(pOEntry, psPath);
        if (!pOEntry.Debug && !pOEntry.Gamepad)
        {
            foreach (Entry lODebug in DebugEntries)
            {
                if (!string.Equals(fCurrent(lODebug), psPath, StringComparison.OrdinalIgnoreCase)) continue;
                fSetOverride(lODebug, string.Empty);
                msOCleared.Add(lODebug.Label);
            }
        }
        fApply();
    }

    /// <summary>Every keyboard, mouse and debug binding back to its default.</summary>
    public static void ResetAll()
    {
        fRemove(false);
    }

    public static void ResetGamepad()
    {
        fRemove(true);
    }

    /// <summary>The debug bindings left empty since the last call, named; null when none.</summary>
    public static string TakeClearedNotice()
    {
        if (msOCleared.Count == 0) return null;
        string lsNotice = string.Join(", ", msOCleared);
        msOCleared.Clear();
        return lsNotice;
    }

    /// <summary>Waits for the next key or mouse button: its path, or null for Escape (the old binding stays).</summary>
    public static void Listen(Action<string> pFDone)
    {
        fListen(false, pFDone);
    }

    /// <summary>Waits for the next pad button: its path, or null for Escape on the keyboard.</summary>
    public static void ListenGamepad(Action<string> pFDone)
    {
        fListen(true, pFDone);
    }

    /// <summary>The entry of the action's binding among the keyboard and hidden entries; null when there is none.</summary>
    internal static Entry Find(string psAction, int piBinding)
    {
        fBuild();
        foreach (Entry lOEntry in msOEntries) if (lOEntry.Action == psAction && lOEntry.Binding == piBinding) return lOEntry;
        foreach (Entry lOEntry in msOHidden) if (lOEntry.Action == psAction && lOEntry.Binding == piBinding) return lOEntry;
        return null;
    }

    private static IEnumerable<Entry> fAll()
    {
        fBuild();
        foreach (Entry lOEntry in msOEntries) yield return lOEntry;
        foreach (Entry lOEntry in msODebugEntries) yield return lOEntry;
        foreach (Entry lOEntry in msOPadEntries) yield return lOEntry;
    }

    private static string fCurrent(Entry pOEntry)
    {
        return FindOverride(pOEntry.Key) ?? pOEntry.DefaultPath;
    }

    private static bool fAnyOverride(bool pbGamepad)
    {
        foreach (Entry lOEntry in fAll())
        {
            if (lOEntry.Gamepad == pbGamepad && FindOverride(lOEntry.Key) != null) return true;
        }
        return false;
    }

    private static void fSetOverride(Entry pOEntry, string psPath)
    {
        List<string> lOLines = UWUserSettingsTable.KeyBindings.Read(UWUserSettings.Data);
        lOLines.RemoveAll(psLine => psLine != null && psLine.StartsWith(pOEntry.Key + "=", StringComparison.Ordinal));
        if (!string.Equals(psPath, pOEntry.DefaultPath, StringComparison.OrdinalIgnoreCase)) lOLines.Add(pOEntry.Key + "=" + psPath);
    }

    private static void fRemove(bool pbGamepad)
    {
        foreach (Entry lOEntry in fAll())
        {
            if (lOEntry.Gamepad != pbGamepad) continue;
            UWUserSettingsTable.KeyBindings.Read(UWUserSettings.Data)
                .RemoveAll(psLine => psLine != null && psLine.StartsWith(lOEntry.Key + "=", StringComparison.Ordinal));
        }
        fApply();
    }

    /// <summary>Keeps the bindings and lays them over the controls in use.</summary>
    private static void fApply()
    {
        UWUserSettings.Save();
        UWControls.ApplyAllBindings();
    }

    private static void fBuild()
    {
        if (msOEntries != null) return;
        msOEntries = new List<Entry>();
        msOPadEntries = new List<Entry>();
        msODebugEntries = new List<Entry>();
        msOHidden = new List<Entry>();
        foreach (UWControls.Spec lOSpec in UWControls.Defaults)
        {
            for (int i = 0; i < lOSpec.Binds.Length; i++)
            {
                UWControls.Bind lOBind = lOSpec.Binds[i];
                if (lOBind.IsComposite) continue;
                Entry lOEntry = new Entry
                {
                    Key = UWControls.KeyOf(lOSpec.Map, lOSpec.Action, i), Map = lOSpec.Map, Action = lOSpec.Action, Binding = i,
                    Gamepad = lOBind.Path.StartsWith(UWBindingInfo.PadPrefix, StringComparison.Ordinal),
                    Debug = lOSpec.Map == UWActionTable.DebugMap, LabelId = lOBind.LabelId, DefaultPath = lOBind.Path,
                };
                if (lOBind.LabelId == null) msOHidden.Add(lOEntry);
                else if (lOEntry.Gamepad) msOPadEntries.Add(lOEntry);
                else if (lOEntry.Debug) msODebugEntries.Add(lOEntry);
                else msOEntries.Add(lOEntry);
            }
        }
    }

    private static void fListen(bool pbGamepad, Action<string> pFDone)
    {
        if (msOListener != null) UnityEngine.Object.Destroy(msOListener.gameObject);
        GameObject lOObject = new GameObject("UW Binding Listener");
        msOListener = lOObject.AddComponent<Listener>();
        msOListener.Begin(pbGamepad, pFDone);
    }

    /// <summary>The pad controls a pad binding may name.</summary>
    private static readonly string[] msPadButtons =
    {
        "buttonSouth", "buttonEast", "buttonWest", "buttonNorth", "leftShoulder", "rightShoulder", "leftTrigger", "rightTrigger",
        "leftStickPress", "rightStickPress", "start", "select", "dpad/up", "dpad/down", "dpad/left", "dpad/right",
    };

    private static readonly string[] msMouseButtons = { "leftButton", "rightButton", "middleButton", "forwardButton", "backButton" };

    /// <summary>Waits, frame by frame, for the press that becomes the binding; the frame it began in is passed over, so the click that asked is not taken.</summary>
    private sealed class Listener : MonoBehaviour
    {
        private bool mbGamepad;
        private Action<string> mFDone;
        private int miBegun;

        public void Begin(bool pbGamepad, Action<string> pFDone)
        {
            mbGamepad = pbGamepad;
            mFDone = pFDone;
            miBegun = Time.frameCount;
        }

        private void Update()
        {
            if (Time.frameCount == miBegun) return;
            Keyboard lOKeyboard = Keyboard.current;
            if (lOKeyboard != null && lOKeyboard.escapeKey.wasPressedThisFrame)
            {
                fEnd(null);
                return;
            }
            string lsPath = mbGamepad ? fPadPress() : fKeyPress(lOKeyboard);
            if (lsPath != null) fEnd(lsPath);
        }

        private static string fKeyPress(Keyboard pOKeyboard)
        {
            if (pOKeyboard != null)
            {
                foreach (KeyControl lOKey in pOKeyboard.allKeys)
                {
                    if (lOKey != null && lOKey.wasPressedThisFrame) return "<Keyboard>/" + lOKey.name;
                }
            }
            foreach (string lsButton in msMouseButtons)
            {
                if (InputSystem.FindControl("<Mouse>/" + lsButton) is ButtonControl lOButton && lOButton.wasPressedThisFrame) return "<Mouse>/" + lsButton;
            }
            return null;
        }

        private static string fPadPress()
        {
            foreach (string lsButton in msPadButtons)
            {
                if (InputSystem.FindControl(UWBindingInfo.PadPrefix + lsButton) is ButtonControl lOButton && lOButton.wasPressedThisFrame) return UWBindingInfo.PadPrefix + lsButton;
            }
            return null;
        }

        private void fEnd(string psPath)
        {
            Action<string> lFDone = mFDone;
            mFDone = null;
            if (msOListener == this) msOListener = null;
            Destroy(gameObject);
            lFDone?.Invoke(psPath);
        }
    }
}
