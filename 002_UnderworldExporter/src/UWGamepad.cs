using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UWDataImport.UWData;

/// <summary>The pad: whether it is what the player uses now, its presses, and the button names it shows.</summary>
public static class UWGamepad
{
    /// <summary>In the order of the setting's choices and of UWBindingInfo's name rows.</summary>
    public enum ButtonStyleEnum
    {
        Xbox,
        PlayStation,
        Nintendo,
        SteamDeck,
    }

    /// <summary>How far a stick must move to count as the player's hand on the pad.</summary>
    private const float StickMoved = 0.5f;

    private static readonly string[] msButtons =
    {
        "buttonSouth", "buttonEast", "buttonWest", "buttonNorth", "leftShoulder", "rightShoulder", "leftTrigger", "rightTrigger",
        "leftStickPress", "rightStickPress", "start", "select", "dpad/up", "dpad/down", "dpad/left", "dpad/right",
    };

    private static bool msbActive;
    private static int miDecidedFrame = -1;
    private static int miSyntheticFrame = -1;

    public static ButtonStyleEnum ButtonStyle
    {
        get
        {
            int liStyle = UWUserSettingsTable.GamepadButtonStyle.Read(UWUserSettings.Data);
            return liStyle >= (int)ButtonStyleEnum.Xbox && liStyle <= (int)ButtonStyleEnum.SteamDeck ? (ButtonStyleEnum)liStyle : ButtonStyleEnum.Xbox;
        }
    }

    /// <summary>Whether the pad is what the player used last: a pad press or stick makes it so, a key, a click or a move of the real mouse ends it.</summary>
    public static bool IsActive
    {
        get
        {
            if (miDecidedFrame == Time.frameCount) return msbActive;
            miDecidedFrame = Time.frameCount;
            Gamepad lOPad = Gamepad.current;
            if (lOPad != null && (AnyPressed(false) || lOPad.leftStick.ReadValue().magnitude > StickMoved || lOPad.rightStick.ReadValue().magnitude > StickMoved))
            {
                msbActive = true;
            }
            else if (fOtherInput())
            {
                msbActive = false;
            }
            return msbActive && lOPad != null;
        }
    }

    /// <summary>
    /// Whether a pad button was pressed this frame. With <paramref name="tbKeyboardOnly"/> the
    /// buttons the pad's pointer clicks with do not count while it drives the pointer.
    /// </summary>
    public static bool AnyPressed(bool tbKeyboardOnly)
    {
        if (Gamepad.current == null) return false;
        foreach (string lsButton in msButtons)
        {
            if (!(InputSystem.FindControl(UWBindingInfo.PadPrefix + lsButton) is ButtonControl lOButton) || !lOButton.wasPressedThisFrame) continue;
            if (tbKeyboardOnly && UWPointer.PadOwnsPosition && fClicksPointer(lsButton)) continue;
            return true;
        }
        return false;
    }

    /// <summary>Whether the action's press came from the pad.</summary>
    public static bool IsFromGamepad(InputAction pOAction)
    {
        InputControl lOControl = pOAction?.activeControl;
        return lOControl != null && lOControl.device is Gamepad;
    }

    /// <summary>The pad moved the mouse this frame, so that move is not the player's hand on the mouse.</summary>
    public static void NoteSyntheticMouse()
    {
        miSyntheticFrame = Time.frameCount;
    }

    private static bool fClicksPointer(string psButton)
    {
        return UWInput.IsPointerButton(InputSystem.FindControl(UWBindingInfo.PadPrefix + psButton));
    }

    private static bool fOtherInput()
    {
        Keyboard lOKeyboard = Keyboard.current;
        if (lOKeyboard != null && lOKeyboard.anyKey.wasPressedThisFrame) return true;
        Mouse lOMouse = Mouse.current;
        if (lOMouse == null || UWPointer.IsPadMouse(lOMouse)) return false;
        if (lOMouse.leftButton.wasPressedThisFrame || lOMouse.rightButton.wasPressedThisFrame) return true;
        return miSyntheticFrame != Time.frameCount && lOMouse.delta.ReadValue().sqrMagnitude > 4f;
    }
}
