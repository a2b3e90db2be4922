using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>
/// The pad as a mouse: while the pointer is free, a stick moves it and the pad's Click and
/// RightClick buttons press its buttons. The look stick drives it once its button (PadPointer) has
/// switched the pad pointer on; over a menu, a book or the map the move stick scrolls it, since
/// nobody walks there. Run each frame by the control scheme.
/// </summary>
public static class UWGamepadPointer
{
    /// <summary>Screen heights a full stick crosses in a second, at pointer speed 1.</summary>
    public const float HeightsPerSecond = 1.2f;

    private static bool msbSwitchedOn;
    private static bool msbLeftDown;
    private static bool msbRightDown;

    /// <summary>The look stick drives the pointer, so it does not turn the player.</summary>
    public static bool IsDriving { get; private set; }

    /// <summary>The move stick scrolls the pointer, so it does not walk the player.</summary>
    public static bool StickScrolls { get; private set; }

    public static void Tick(UWControls pOControls)
    {
        Gamepad lOPad = Gamepad.current;
        if (pOControls == null || lOPad == null || UWPointer.IsCaptured)
        {
            fStop();
            return;
        }
        InputAction lOSwitch = pOControls.FindAction(UWActionTable.PlayerMap, "PadPointer");
        if (lOSwitch != null && lOSwitch.WasPressedThisFrame())
        {
            msbSwitchedOn = !msbSwitchedOn;
        }
        IsDriving = msbSwitchedOn && UWGamepad.IsActive;
        StickScrolls = !IsDriving && UWGamepad.IsActive && UWInput.Contexts != UWInput.Context.None;
        if (!IsDriving && !StickScrolls)
        {
            fReleaseButtons();
            return;
        }

        bool lbSwapped = UWUserSettingsTable.GamepadSwapSticks.Read(UWUserSettings.Data);
        // The look stick drives, the move stick scrolls; swapped sticks trade the two.
        bool lbRightStick = IsDriving != lbSwapped;
        Vector2 lOStick = lbRightStick ? lOPad.rightStick.ReadValue() : lOPad.leftStick.ReadValue();
        float lfDeadzone = lbRightStick ? UWUserSettingsTable.RightStickDeadzone.Read(UWUserSettings.Data)
            : UWUserSettingsTable.LeftStickDeadzone.Read(UWUserSettings.Data);
        if (lOStick.magnitude > lfDeadzone)
        {
            float lfStep = Screen.height * HeightsPerSecond * UWUserSettings.PointerSpeed * Time.unscaledDeltaTime;
            Vector2 lOAt = UWPointer.Position + lOStick * lfStep;
            lOAt.x = Mathf.Clamp(lOAt.x, 0f, Screen.width - 1);
            lOAt.y = Mathf.Clamp(lOAt.y, 0f, Screen.height - 1);
            UWPointer.MoveTo(lOAt, UWPointer.SourceEnum.Pad);
        }
        fButton(pOControls.FindAction(UWActionTable.PlayerMap, "Click"), false, ref msbLeftDown);
        fButton(pOControls.FindAction(UWActionTable.PlayerMap, "RightClick"), true, ref msbRightDown);
    }

    /// <summary>Follows one pad button onto the pad mouse's button, pressing and releasing once each.</summary>
    private static void fButton(InputAction pOAction, bool pbRight, ref bool pbDown)
    {
        bool lbHeld = pOAction != null && pOAction.IsPressed() && UWGamepad.IsFromGamepad(pOAction);
        if (lbHeld == pbDown)
        {
            return;
        }
        pbDown = lbHeld;
        UWPointer.PadButton(pbRight, lbHeld);
    }

    private static void fReleaseButtons()
    {
        if (msbLeftDown) UWPointer.PadButton(false, false);
        if (msbRightDown) UWPointer.PadButton(true, false);
        msbLeftDown = false;
        msbRightDown = false;
    }

    private static void fStop()
    {
        IsDriving = false;
        StickScrolls = false;
        fReleaseButtons();
    }
}
