using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The mouse buttons as the world may take them: the pointer's presses (the real mouse or the
/// pad's), unless something over the world has the mouse now (the setup bar taking input, the
/// help reading or under the pointer, the debug panel under the pointer).
/// </summary>
public static class UWMouseButtons
{
    /// <summary>Set by the help window each frame.</summary>
    public static bool IsBlockedByHelp { get; set; }

    /// <summary>Whether the world must leave the mouse alone this frame.</summary>
    public static bool IsBlocked
    {
        get { return IsBlockedByHelp || UWSetupMenu.IsCapturingInput || UWDebugHost.IsPointerOver; }
    }

    /// <summary>The mouse the world reads; null while it is blocked.</summary>
    public static Mouse GameMouse
    {
        get { return IsBlocked ? null : Mouse.current; }
    }

    public static bool LeftPressed
    {
        get { return !IsBlocked && UWPointer.LeftPressed; }
    }

    public static bool LeftHeld
    {
        get { return !IsBlocked && UWPointer.LeftHeld; }
    }

    public static bool LeftReleased
    {
        get { return !IsBlocked && UWPointer.LeftReleased; }
    }

    public static bool RightPressed
    {
        get { return !IsBlocked && UWPointer.RightPressed; }
    }

    public static bool RightHeld
    {
        get { return !IsBlocked && UWPointer.RightHeld; }
    }

    public static bool RightReleased
    {
        get { return !IsBlocked && UWPointer.RightReleased; }
    }

    public static bool AnyPressed
    {
        get { return !IsBlocked && UWPointer.AnyPressed; }
    }

    /// <summary>The action was pressed this frame and the press is the world's: from a key or the pad at any time, from the mouse only while not blocked.</summary>
    public static bool PressedFree(InputAction pOAction)
    {
        if (pOAction == null || !pOAction.WasPressedThisFrame()) return false;
        InputControl lOControl = pOAction.activeControl;
        return !(lOControl != null && lOControl.device is Mouse) || !IsBlocked;
    }
}
