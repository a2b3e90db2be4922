/*
 * Adapts UWGameUI to the hotkey router's host interface. UWGameUI.fRouteKeys creates one instance
 * and hands it to UWHotkeys.Route every frame. The router asks it whether a row fired, whether a
 * gate holds, and to run a handler. Gates read live UI, scene and static state when asked, and
 * handlers call back into UWGameUI, its helpers, the modern HUD menu or the Interaction command
 * modes.
 */
using System;
using UWDataImport.UWData;

/// <summary>
/// UWGameUI's gates and handlers for the hotkey router.
/// </summary>
internal sealed class UWGameUiKeys : UWHotkeyHost
{
    private readonly UWGameUI mOUi;

    public UWGameUiKeys(UWGameUI pOUi) { mOUi = pOUi; }

    /// <summary>
    /// Null when the UI has no control scheme, which also stops Down rows from firing.
    /// </summary>
    protected override UWControls Controls =>
        mOUi.mControlSchemeRef == null ? null : mOUi.mControlSchemeRef.Controls;

    public override bool Fired(UWHotkeyRow pORow)
    {
        // Down-trigger rows fire only when controls exist and UWBack.Takes accepts the row's back
        // owner. Other triggers use the base behaviour.
        if (pORow.Trigger == UWHotkeyTrigger.Down) { return Controls != null && UWBack.Takes(pORow.BackOwner); }
        return base.Fired(pORow);
    }

    public override bool Gate(UWHotkeyGate peGate, UWHotkeyRow pORow)
    {
        switch (peGate)
        {
            // Each gate is read from the current state at the moment it is asked, with nothing
            // cached between frames.
            case UWHotkeyGate.TextEntryActive: return mOUi.TextEntry.IsTextEntryActive;
            case UWHotkeyGate.ScreenMenuOpen: return UWScreenUi.IsScreenMenuOpen;
            case UWHotkeyGate.IntroHoldsKeys: return UWScene.IntroPlayer != null && UWScene.IntroPlayer.HoldsKeys;
            case UWHotkeyGate.ModernHudPresent: return UWModernHud.Instance != null;
            case UWHotkeyGate.ConversationOpen: return UWConversationController.IsAnyOpen;
            case UWHotkeyGate.SequenceRunning: return UWRoamingSight.IsAnyRunning;
            case UWHotkeyGate.SequenceEscaped: return UWRoamingSight.EndedByEscapeThisFrame;
            // True whenever an Interaction component is cached, not only while a spell is being
            // targeted.
            case UWHotkeyGate.TargetingActive: return mOUi.mOInteraction != null;
            case UWHotkeyGate.MapVisible: return mOUi.Map.IsMapVisible;
            case UWHotkeyGate.ModernHudOpen: return UWModernHud.Instance != null && UWModernHud.Instance.IsOpen;
            case UWHotkeyGate.OptionsOpen: return mOUi.Options.IsOpen;
            case UWHotkeyGate.CanCamp: return UWGameActions.CanCamp;
            case UWHotkeyGate.PadPointerModernInput:
                // Needs a row, since the action is resolved from the row's Act through the current
                // controls.
                return pORow != null && UWInput.PadPointerTakes(UWInput.Action(Controls, pORow.Act));
            // Unknown gates count as closed.
            default: return false;
        }
    }

    public override bool Run(UWHotkeyHandler peHandler)
    {
        // Fetched once per call. Menu handlers dereference the HUD and command handlers the
        // Interaction, so those handlers must run only when these exist.
        UWModernHud lOHud = UWModernHud.Instance;
        Interaction lOTarget = mOUi.mOInteraction;
        switch (peHandler)
        {
            // A true result means the key was handled.
            case UWHotkeyHandler.NoOp: return true;
            case UWHotkeyHandler.HideMap: mOUi.Map.HideMap(); return true;
            case UWHotkeyHandler.OpenSavePage: lOHud.Menu.OpenMenu(UWModernGameMenu.PageEnum.Save); return true;
            case UWHotkeyHandler.OpenLoadPage: lOHud.Menu.OpenMenu(UWModernGameMenu.PageEnum.Load); return true;
            case UWHotkeyHandler.OpenMainPage: lOHud.Menu.OpenMenu(UWModernGameMenu.PageEnum.Main); return true;
            // The only case besides the default whose result can be false, when nothing remained
            // to close.
            case UWHotkeyHandler.CloseNextUi: return UWModernUi.CloseNext();
            case UWHotkeyHandler.ToggleMenu: lOHud.Menu.ToggleMenu(); return true;
            case UWHotkeyHandler.Track: mOUi.Actions.Track(); return true;
            case UWHotkeyHandler.Camp: mOUi.Actions.Camp(); return true;
            case UWHotkeyHandler.ToggleBigMap: mOUi.fToggleMapByKey(); return true;
            // Option shortcut indices used here are 0–4 and 6.
            case UWHotkeyHandler.OptionLook: mOUi.Options.ChooseByShortcut(0); return true;
            case UWHotkeyHandler.OptionOptions: mOUi.Options.ChooseByShortcut(1); return true;
            case UWHotkeyHandler.OptionUseInventory: mOUi.Options.ChooseByShortcut(2); return true;
            case UWHotkeyHandler.OptionGetPickUp: mOUi.Options.ChooseByShortcut(3); return true;
            case UWHotkeyHandler.OptionCastSpell: mOUi.Options.ChooseByShortcut(4); return true;
            case UWHotkeyHandler.OptionCommunicate: mOUi.Options.ChooseByShortcut(6); return true;
            case UWHotkeyHandler.TogglePanelSide: mOUi.Panel.TogglePanelSide(); return true;
            case UWHotkeyHandler.OpenModernOptions: mOUi.Options.OpenByKey(); return true;
            case UWHotkeyHandler.CommandPickUp: lOTarget.SetCommandMode(UWCommandMode.Grab); return true;
            case UWHotkeyHandler.CommandExamine: lOTarget.SetCommandMode(UWCommandMode.Look); return true;
            case UWHotkeyHandler.CommandManipulate: lOTarget.SetCommandMode(UWCommandMode.Select); return true;
            // The fight key toggles combat, as the fight icon does.
            case UWHotkeyHandler.ModeFight: lOTarget.SetCommandMode(UWCommandMode.Attack); return true;
            case UWHotkeyHandler.CommandUse: lOTarget.SetCommandMode(UWCommandMode.Use); return true;
            case UWHotkeyHandler.CommandTalk: lOTarget.SetCommandMode(UWCommandMode.Talk); return true;
            case UWHotkeyHandler.ToggleNearbyContainer: mOUi.Actions.CastShelf(); return true;
            default:
                // Unmapped handlers are logged and reported as not handled.
                UnityEngine.Debug.LogError("UWGameUiKeys: no handler " + peHandler);
                return false;
        }
    }
}
