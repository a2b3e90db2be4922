using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UWDataImport.UWData;


/// <summary>
/// What a site that reads the hotkey table has of the game around it.
/// </summary>
public abstract class UWHotkeyHost : IUWHotkeyHost
{
    protected abstract UWControls Controls { get; }


    /// <summary>
    /// Asks the gate that decides each game's rows -- expected to speak
    /// for its own game's gates and to leave the others' gates to theirs.
    /// </summary>
    public abstract bool Gate(UWHotkeyGate peGate, UWHotkeyRow pORow);


    /// <summary>
    /// Runs what the handler names, where this game has anything there for --
    /// answering nothing runs nothing.
    /// </summary>
    public abstract bool Run(UWHotkeyHandler peHandler);


    public bool IsModern
    {
        get { return UWControlScheme.IsModern; }
    }


    public UWHotkeyMods Mods
    {
        get { return HeldMods; }
    }


    /// <summary>
    /// The modifier keys held this frame.
    /// </summary>
    public static UWHotkeyMods HeldMods
    {
        get
        {
            // The flags start empty, and each modifier is tested on its own, so several can be set
            // together.
            UWHotkeyMods leMods = default(UWHotkeyMods);

            if (UWControls.IsShiftHeld)
            {
                leMods |= UWHotkeyMods.Shift;
            }

            if (UWControls.IsAltHeld)
            {
                leMods |= UWHotkeyMods.Alt;
            }

            if (UWControls.IsCtrlHeld)
            {
                leMods |= UWHotkeyMods.Ctrl;
            }

            if (UWControls.IsRightCtrlHeld)
            {
                leMods |= UWHotkeyMods.RightCtrl;
            }

            return leMods;
        }
    }



    /// <summary>
    /// Tells how a row's key is to be read this frame.
    /// </summary>
    public virtual bool Fired(UWHotkeyRow pORow)
    {
        switch (pORow.Trigger)
        {
            case UWHotkeyTrigger.Pressed:   return UWInput.Pressed(Controls, pORow.Act);
            case UWHotkeyTrigger.Performed: return UWInput.Performed(Controls, pORow.Act);
            // A named row reads no key and counts as fired whenever its gates let it through.
            case UWHotkeyTrigger.Named:     return true;
            case UWHotkeyTrigger.Raw:       return fRawKeyPressed(pORow.Act);
            default:                        return false;
        }
    }


    /// <summary>
    /// Tells whether a key bound to the action was pressed this frame by raw
    /// hardware reading -- see UWHotkeyTrigger.Raw.
    /// </summary>
    private bool fRawKeyPressed(UWAct peAct)
    {
        InputAction lOAction = UWInput.Action(Controls, peAct);

        if (lOAction == null)
        {
            return false;
        }

        for (int lI = 0; lI < lOAction.bindings.Count; lI++)
        {
            InputBinding lOBinding = lOAction.bindings[lI];

            // A composite's own entry has no control path; its parts follow it in the list.
            if (lOBinding.isComposite)
            {
                continue;
            }

            // Of a composite's parts, only the one named "Binding" is tested, so a held modifier
            // part is not required here.
            if (lOBinding.isPartOfComposite && !string.Equals(lOBinding.name, "Binding", System.StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (string.IsNullOrEmpty(lOBinding.effectivePath))
            {
                continue;
            }

            // An unmatched path finds no control, and the button test below then fails.
            InputControl lOControl = InputSystem.FindControl(lOBinding.effectivePath);

            // Reads the control's own state this frame, apart from whether the action itself
            // triggered.
            if (lOControl is ButtonControl lOButton && lOButton.wasPressedThisFrame)
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Tells whether the action's key last arrived from the keyboard.
    /// </summary>
    public bool FromKeyboard(UWAct peAct)
    {
        InputAction lOAction = UWInput.Action(Controls, peAct);

        // With no active control the answer is false, and so is a gamepad or mouse.
        return lOAction != null && lOAction.activeControl?.device is Keyboard;
    }



    /// <summary>
    /// Answers the gates every host shares, and leaves the rest to the game's own
    /// Gate.
    /// </summary>
    bool IUWHotkeyHost.Gate(UWHotkeyGate peGate, UWHotkeyRow pORow)
    {
        // These shared gates are answered first, so a game's Gate never sees Rebinding or
        // DebugKeysOff.
        if (peGate == UWHotkeyGate.Rebinding)
        {
            return UWKeyBindings.HoldsKeys;
        }

        if (peGate == UWHotkeyGate.DebugKeysOff)
        {
            // True while debug keys are off.
            return !UWUserSettings.DebugKeys;
        }

        return Gate(peGate, pORow);
    }


}
