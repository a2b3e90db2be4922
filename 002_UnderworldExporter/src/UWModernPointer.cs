using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The modern interface's pointer: locked (the mouse turns the view, a crosshair aims) or free
/// (a pointer over the windows and the world). The right button switches between them, or, with
/// hold-to-look chosen, the pointer is free and the view turns only while the right button is held;
/// the pad's pointer button always switches. Freeing it by hand brings up the windows the player
/// chose to have with a free pointer, and locking it puts those away again.
/// </summary>
public static class UWModernPointer
{
    private static bool msbFree;
    // Which windows the freeing brought up, so a lock closes only those.
    private static bool msbOpenedBags, msbOpenedPanel, msbOpenedRunes;
    private static bool msbShownForBags;
    private static bool msbShownBefore;

    /// <summary>Whether the pointer is free.</summary>
    public static bool IsFree
    {
        get { return msbFree; }
    }

    /// <summary>Whether the view turns only while the right button is held.</summary>
    public static bool HoldToLook
    {
        get { return UWUserSettings.Data != null && UWUserSettingsTable.ModernPointerHold.Read(UWUserSettings.Data); }
    }

    /// <summary>Whether the game holds the windows shut (a paralysed or sleeping player).</summary>
    public static bool PanelsHeld
    {
        get { return UWModernUi.Session != null && UWModernUi.Session.World.HoldsPanels; }
    }

    /// <summary>Frees the pointer; by the player's own switch, the chosen windows come with it.</summary>
    public static void Free(bool pbByPlayer)
    {
        if (msbFree) return;
        msbFree = true;
        UWPointer.IsLookLocked = false;
        if (pbByPlayer && UWUserSettings.Data != null && !PanelsHeld) fOpenChosenWindows();
    }

    /// <summary>Locks the pointer for looking around; the windows the freeing brought up go.</summary>
    public static void Lock()
    {
        if (!msbFree) return;
        msbFree = false;
        fCloseOpenedWindows();
    }

    /// <summary>Lets go of the modern pointer state, as the classic interface takes over.</summary>
    public static void Release()
    {
        if (msbShownForBags) ShowForBags(false);
        if (!msbFree) return;
        msbFree = false;
        fCloseOpenedWindows();
    }

    /// <summary>
    /// Reads the switch each frame while the HUD takes input. With hold-to-look the pointer is
    /// free unless the right button is held.
    /// </summary>
    public static void Tick(bool pbHudActive)
    {
        if (!pbHudActive) return;
        UWControls lOControls = UWControlScheme.SharedControls;
        if (lOControls == null) return;
        UnityEngine.InputSystem.InputAction lOPad = lOControls.FindAction(UWActionTable.PlayerMap, "PadPointer");
        if (lOPad != null && lOPad.WasPressedThisFrame())
        {
            if (msbFree) Lock(); else Free(true);
            return;
        }
        if (HoldToLook)
        {
            bool lbLooking = lOControls.Player.Interact.IsPressed() && !fOverWindow();
            if (lbLooking && msbFree) Lock();
            else if (!lbLooking && !msbFree) Free(true);
            return;
        }
        // Over a window the right button belongs to the window.
        if (lOControls.Player.Interact.WasPressedThisFrame() && !(msbFree && fOverWindow()))
        {
            if (msbFree) Lock(); else Free(true);
        }
    }

    /// <summary>Whether the free pointer is on the world, off every window.</summary>
    public static bool FreePointerOnWorld()
    {
        return msbFree && UWPointer.HasMouse && !fOverWindow();
    }

    /// <summary>
    /// Whether a click of the free pointer on the world goes to the world itself: while a spell
    /// waits for its target or a thing from the bags waits to be used on something.
    /// </summary>
    public static bool WorldTakesClicks()
    {
        if (!FreePointerOnWorld()) return false;
        bool lbSpell = UWModernUi.Session != null && UWModernUi.Session.World.IsSpellAiming;
        bool lbUse = UWModernBags.Instance != null && UWModernBags.Instance.IsUsing;
        return lbSpell || lbUse;
    }

    /// <summary>Shows the system's pointer over the bags (the second game's classic screen hides
    /// its own there), and puts back what was shown before.</summary>
    public static void ShowForBags(bool pbShow)
    {
        if (pbShow == msbShownForBags) return;
        msbShownForBags = pbShow;
        if (pbShow)
        {
            msbShownBefore = UWPointer.IsShown;
            UWPointer.IsShown = true;
        }
        else
        {
            UWPointer.IsShown = msbShownBefore;
        }
    }

    private static bool fOverWindow()
    {
        return UWPointer.HasMouse && UWModernUi.IsOverUi(UWPointer.Position);
    }

    private static void fOpenChosenWindows()
    {
        UWUserData lOData = UWUserSettings.Data;
        if (UWUserSettingsTable.FreeOpensBags.Read(lOData) && UWModernBags.Instance != null && !UWModernBags.Instance.IsOpen)
        {
            UWModernBags.Instance.Open();
            msbOpenedBags = true;
        }
        if (UWUserSettingsTable.FreeOpensCharacter.Read(lOData) && UWModernPanel.Instance != null && !UWModernPanel.Instance.IsOpen)
        {
            UWModernPanel.Instance.Open();
            msbOpenedPanel = true;
        }
        if (UWUserSettingsTable.FreeOpensRunes.Read(lOData) && UWModernRunePanel.Instance != null && !UWModernRunePanel.Instance.IsOpen)
        {
            UWModernRunePanel.Instance.Open();
            msbOpenedRunes = true;
        }
    }

    private static void fCloseOpenedWindows()
    {
        if (msbOpenedBags && UWModernBags.Instance != null && UWModernBags.Instance.IsOpen) UWModernBags.Instance.Close();
        if (msbOpenedPanel && UWModernPanel.Instance != null && UWModernPanel.Instance.IsOpen && !UWModernPanel.Pinned) UWModernPanel.Instance.Close();
        if (msbOpenedRunes && UWModernRunePanel.Instance != null && UWModernRunePanel.Instance.IsOpen && !UWModernRunePanel.Pinned) UWModernRunePanel.Instance.Close();
        msbOpenedBags = msbOpenedPanel = msbOpenedRunes = false;
    }
}
