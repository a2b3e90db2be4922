using System.Collections.Generic;
using UnityEngine;
using UnderworldExporter;
using UWDataImport.UWData;

/// <summary>
/// The player's controls and the interface they drive: the input actions, which scheme is in
/// force (the original interface or the modern one), and what holds the world's input back - the
/// windows that take the pointer (UI-modal holds) and an open conversation. Sits on the player.
/// </summary>
[DefaultExecutionOrder(UWUpdateOrder.Pointer)]
public class UWControlScheme : MonoBehaviour
{
    public enum SchemeEnum
    {
        Original = 0,
        Modern = 1,
    }

    /// <summary>The scheme of the scene's player; null before the player wakes and after it is gone.</summary>
    public static UWControlScheme Shared { get; private set; }

    /// <summary>The shared scheme's controls, or null without one.</summary>
    public static UWControls SharedControls
    {
        get { return Shared != null ? Shared.Controls : null; }
    }

    /// <summary>Whether the modern interface is in force; before a player exists, the saved choice.</summary>
    public static bool IsModern
    {
        get { return (Shared != null ? Shared.Current : fSaved()) == SchemeEnum.Modern; }
    }

    /// <summary>The rules of the interface in force.</summary>
    public static IUWUiScheme Ui
    {
        get { return IsModern ? (IUWUiScheme)UWModernUiScheme.Instance : UWClassicUiScheme.Instance; }
    }

    private readonly HashSet<string> mOModalHolds = new HashSet<string>();
    private readonly HashSet<string> mOInputHolds = new HashSet<string>();
    private SchemeEnum meCurrent;
    private Keys mOKeys;

    public UWControls Controls { get; private set; }

    public SchemeEnum Current
    {
        get { return meCurrent; }
    }

    /// <summary>Set by the conversation screens while a conversation is open.</summary>
    public bool IsConversationOpen { get; set; }

    /// <summary>Whether any window holds the pointer for itself (the map, the menu, help, creation).</summary>
    public bool IsUIModalOpen
    {
        get { return mOModalHolds.Count > 0; }
    }

    /// <summary>The world takes no presses while a window holds the pointer, the input is held or a conversation runs.</summary>
    public bool IsWorldInputBlocked
    {
        get { return IsUIModalOpen || mOInputHolds.Count > 0 || IsConversationOpen; }
    }

    /// <summary>The pack takes no presses while a window holds the pointer; a conversation's barter still may.</summary>
    public bool IsInventoryInputBlocked
    {
        get { return IsUIModalOpen; }
    }

    /// <summary>Modern only: the pointer is the player's to use - not captured by mouse look, or held free by a window or a talk.</summary>
    public bool IsPointerFree
    {
        get { return meCurrent == SchemeEnum.Modern && (UWPointer.IsFree || IsUIModalOpen || IsConversationOpen); }
    }

    /// <summary>Holds or releases the UI-modal hold named psHold.</summary>
    public void SetUiModal(string psHold, bool pbOn)
    {
        if (pbOn) HoldUiModal(psHold);
        else ReleaseUiModal(psHold);
    }

    public void HoldUiModal(string psHold)
    {
        mOModalHolds.Add(psHold);
    }

    public void ReleaseUiModal(string psHold)
    {
        mOModalHolds.Remove(psHold);
    }

    /// <summary>Whether anything holds the world's input back without taking the pointer.</summary>
    public bool IsInputHeld
    {
        get { return mOInputHolds.Count > 0; }
    }

    /// <summary>Holds the world's input back without taking the pointer (a page to read, the night, the options).</summary>
    public void HoldInput(string psHold)
    {
        mOInputHolds.Add(psHold);
    }

    public void ReleaseInput(string psHold)
    {
        mOInputHolds.Remove(psHold);
    }

    /// <summary>Puts a scheme in force and saves the choice.</summary>
    public void Choose(SchemeEnum peScheme)
    {
        if (peScheme == meCurrent)
        {
            return;
        }
        meCurrent = peScheme;
        UWUserSettings.ControlScheme = (int)peScheme;
        UWUserSettings.Save();
        // Mouse look belongs to the modern scheme only; the original interface frees the pointer.
        if (peScheme != SchemeEnum.Modern)
        {
            UWPointer.IsLookLocked = false;
        }
        Debug.Log("[Controls] " + (peScheme == SchemeEnum.Modern ? "Modern" : "Original") + " interface.");
    }

    private static SchemeEnum fSaved()
    {
        // Anything but the modern choice, the unset value included, is the original interface.
        return UWUserSettings.ControlScheme == (int)SchemeEnum.Modern ? SchemeEnum.Modern : SchemeEnum.Original;
    }

    private void Awake()
    {
        Shared = this;
        meCurrent = fSaved();
        Controls = new UWControls();
    }

    private void OnEnable()
    {
        Controls.Enable();
        UWPointer.Start();
    }

    private void Update()
    {
        UWPointer.Tick();
        UWGamepadPointer.Tick(Controls);
        UWHotkeys.Route(UWHotkeySite.Scheme, mOKeys ?? (mOKeys = new Keys(this)));
    }

    private void OnDisable()
    {
        UWPointer.Stop();
        if (Controls != null)
        {
            Controls.Disable();
        }
    }

    private void OnDestroy()
    {
        if (Controls != null)
        {
            Controls.Dispose();
        }
        if (Shared == this)
        {
            Shared = null;
        }
    }

    /// <summary>The scheme's own keys: the interface switch and the text font.</summary>
    private sealed class Keys : UWHotkeyHost
    {
        private readonly UWControlScheme mOScheme;

        public Keys(UWControlScheme pOScheme)
        {
            mOScheme = pOScheme;
        }

        protected override UWControls Controls => mOScheme.Controls;

        public override bool Gate(UWHotkeyGate peGate, UWHotkeyRow pORow)
        {
            switch (peGate)
            {
                case UWHotkeyGate.TextEntryActive: return UWControls.IsTextEntryActive;
                case UWHotkeyGate.ScreenMenuOpen: return UWScreenUi.IsScreenMenuOpen;
                case UWHotkeyGate.IntroHoldsKeys: return UWScene.IntroPlayer != null && UWScene.IntroPlayer.HoldsKeys;
                default: return false;
            }
        }

        public override bool Run(UWHotkeyHandler peHandler)
        {
            switch (peHandler)
            {
                case UWHotkeyHandler.SwitchScheme:
                    mOScheme.Choose(mOScheme.Current == SchemeEnum.Modern ? SchemeEnum.Original : SchemeEnum.Modern);
                    return true;
                case UWHotkeyHandler.ToggleFont:
                    UWTextLabel.UseModernFont = !UWTextLabel.UseModernFont;
                    return true;
                default:
                    return false;
            }
        }
    }
}
