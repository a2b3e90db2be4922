using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UWDataImport.UWData;

/// <summary>
/// The acts read the way the game reads them: through an action of the controls in use, a pad
/// button by its (possibly changed) binding, whether the pad's pointer takes a press, and which
/// screens are open over the world.
/// </summary>
public static class UWInput
{
    /// <summary>The screens over the world, as flags.</summary>
    [System.Flags]
    public enum Context
    {
        None = 0,
        /// <summary>A menu: the setup bar's panels, the game's menus, the main menu.</summary>
        Menus = 1,
        /// <summary>The help and its manual.</summary>
        Book = 2,
        Automap = 4,
        Phone = 8,
        DataApp = 16,
    }

    /// <summary>The screens open now.</summary>
    public static Context Contexts
    {
        get
        {
            Context leContexts = Context.None;
            if (UWSetupMenu.HasOpenPanel || UnderworldExporter.UWModernUi.IsMenuOpen || UWScreenUi.IsScreenMenuOpen || UWMainMenu.IsOpen) leContexts |= Context.Menus;
            if (UWHelpWindow.BlocksGameKeys) leContexts |= Context.Book;
            UWGameUI lOUi = UWScene.GameUi;
            if ((lOUi != null && lOUi.Map != null && lOUi.Map.IsMapVisible) || UWMapScreenUw2.IsOpen) leContexts |= Context.Automap;
            return leContexts;
        }
    }

    public static InputAction Action(UWControls pOControls, UWAct peAct)
    {
        return pOControls?[peAct];
    }

    /// <summary>The act's action was pressed this frame.</summary>
    public static bool Pressed(UWControls pOControls, UWAct peAct)
    {
        InputAction lOAction = Action(pOControls, peAct);
        return lOAction != null && lOAction.WasPressedThisFrame();
    }

    /// <summary>
    /// The act's action went through this frame: a key at its press; a pad button at its press, or,
    /// where the button does two things, at the tap or the hold the act asks for. Every reader of
    /// the frame gets the same answer.
    /// </summary>
    public static bool Performed(UWControls pOControls, UWAct peAct)
    {
        InputAction lOAction = Action(pOControls, peAct);
        if (lOAction == null) return false;
        int liFrame = Time.frameCount;
        if (pOControls.Asked.Holds(peAct, liFrame)) return pOControls.Performed.Holds(peAct, liFrame);
        pOControls.Asked.Hold(peAct, liFrame);
        if (fPerformed(pOControls, lOAction)) pOControls.Performed.Hold(peAct, liFrame);
        return pOControls.Performed.Holds(peAct, liFrame);
    }

    private static bool fPerformed(UWControls pOControls, InputAction pOAction)
    {
        UWControls.PadRuleEnum leRule = pOControls.PadRuleOf(pOAction);
        bool lbPressed = pOAction.WasPerformedThisFrame();
        if (leRule == UWControls.PadRuleEnum.Press) return lbPressed;
        UWHoldTap lOHoldTap = pOControls.HoldTapOf(pOAction);
        if (lbPressed)
        {
            if (!UWGamepad.IsFromGamepad(pOAction)) return true;
            lOHoldTap.Press(Time.unscaledTime);
        }
        UWHoldTap.ResultEnum leResult = lOHoldTap.Update(pOAction.IsPressed(), pOAction.WasReleasedThisFrame(), Time.unscaledTime);
        return leResult == (leRule == UWControls.PadRuleEnum.Tap ? UWHoldTap.ResultEnum.Tap : UWHoldTap.ResultEnum.Hold);
    }

    public static bool Pressed(UWAct peAct)
    {
        return Pressed(UWControls.AnyInstance, peAct);
    }

    public static bool Performed(UWAct peAct)
    {
        return Performed(UWControls.AnyInstance, peAct);
    }

    /// <summary>
    /// The act's pad binding of that number (counting its pad bindings only) was pressed this frame;
    /// the default path stands in when the act has no such binding.
    /// </summary>
    public static bool PadPressed(UWAct peAct, int piPadBinding, string psDefaultPath)
    {
        string lsPath = fPadPath(peAct, piPadBinding) ?? psDefaultPath;
        return !string.IsNullOrEmpty(lsPath) && InputSystem.FindControl(lsPath) is ButtonControl lOButton && lOButton.wasPressedThisFrame;
    }

    /// <summary>Whether the press of this action belongs to the pad's pointer: the pad drives the pointer, and the press is a pointer button of the pad.</summary>
    public static bool PadPointerTakes(InputAction pOAction)
    {
        InputControl lOControl = pOAction?.activeControl;
        bool lbFromPad = lOControl != null && lOControl.device is Gamepad;
        bool lbPointerButton = lbFromPad && IsPointerButton(lOControl);
        UWInputContext leLayer = UWPointer.PadOwnsPosition ? UWInputContext.PadPointer : UWInputContext.None;
        return UWInputContexts.PadPointerTakes(leLayer, lbFromPad, lbPointerButton);
    }

    /// <summary>Whether the control is one the pad's pointer clicks with: a binding of Click or RightClick.</summary>
    internal static bool IsPointerButton(InputControl pOControl)
    {
        UWControls lOControls = UWControls.AnyInstance;
        if (lOControls == null || pOControl == null) return false;
        foreach (string lsAction in new[] { "Click", "RightClick" })
        {
            InputAction lOAction = lOControls.FindAction(UWActionTable.PlayerMap, lsAction);
            if (lOAction == null) continue;
            foreach (InputBinding lOBinding in lOAction.bindings)
            {
                if (InputSystem.FindControl(lOBinding.effectivePath) == pOControl) return true;
            }
        }
        return false;
    }

    private static string fPadPath(UWAct peAct, int piPadBinding)
    {
        InputAction lOAction = Action(UWControls.AnyInstance, peAct);
        if (lOAction == null) return null;
        int liAt = 0;
        foreach (InputBinding lOBinding in lOAction.bindings)
        {
            string lsPath = lOBinding.effectivePath;
            if (lOBinding.isComposite || lsPath == null || !lsPath.StartsWith(UWBindingInfo.PadPrefix, System.StringComparison.Ordinal)) continue;
            if (liAt++ == piPadBinding) return lsPath;
        }
        return null;
    }
}
