/*
 * Decides once per frame which back-style keys were hit and which screens or typing modes are
 * open, then lets each owner ask UWBackChain whether that press belongs to it. The first Takes
 * call in a frame samples the key edges through fKeys. Only when some key was hit does it also
 * sample the open-state flags through fStates. Later calls in the same frame reuse both cached
 * values. The two-argument Takes narrows the question to a subset of keys.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

public static class UWBack {
    /// <summary>
    /// Per-frame cache written by fDecide: the key flags seen this frame, and the state flags,
    /// which stay 0 on frames with no key.
    /// </summary>
    private static UWBackKey meKeys;
    private static UWBackState meStates;
    /// <summary>
    /// Starts at -1 so the very first call always samples, since Time.frameCount is never negative.
    /// </summary>
    private static int msiFrame = -1;

    public static bool Takes(UWBackOwner peOwner) {
        fDecide();
        // With no key this frame it answers false without consulting the chain.
        return meKeys != UWBackKey.None && UWBackChain.Takes(peOwner, meKeys, meStates);
    }

    public static bool Takes(UWBackOwner peOwner, UWBackKey peKeys) {
        fDecide();
        // Only the caller's keys are passed on: with Escape and Jump pressed and peKeys = Escape,
        // the chain sees Escape alone; if none of peKeys were pressed the answer is false.
        return (meKeys & peKeys) != 0 && UWBackChain.Takes(peOwner, meKeys & peKeys, meStates);
    }

    // One frame's decision, made once: the key edges and the held states are all
    // sampled here, so every consumer in the frame sees the same answer.
    private static void fDecide() {
        if (msiFrame == Time.frameCount)
            return;
        msiFrame = Time.frameCount;
        meKeys = fKeys();
        // States are polled only when a key was hit, which avoids checking every screen on quiet
        // frames; a screen that opens later in the same frame is not seen until the next frame.
        meStates = meKeys == UWBackKey.None ? 0 : fStates();
    }

    private static UWBackKey fKeys() {
        UWBackKey leKeys = 0;
        Keyboard lOKeyboard = Keyboard.current;
        Gamepad lOGamepad = Gamepad.current;
        if (lOKeyboard != null && lOKeyboard.escapeKey.wasPressedThisFrame)
            leKeys |= UWBackKey.Escape;
        if (UWInput.Performed(UWAct.Back))
            leKeys |= UWBackKey.Back;
        if (UWInput.Pressed(UWAct.Jump))
            leKeys |= UWBackKey.Jump;
        if (lOGamepad != null && lOGamepad.buttonEast.wasPressedThisFrame)
            leKeys |= UWBackKey.Cancel;
        // PadCancel needs a pad, a fresh pad button press, and the Jump action pressed on the pad
        // through the east button's path.
        if (lOGamepad != null && UWGamepad.AnyPressed(false) && UWInput.PadPressed(UWAct.Jump,
            0, UWBindingInfo.PadPrefix + "buttonEast"))
            leKeys |= UWBackKey.PadCancel;
        return leKeys;
    }

    private static UWBackState fStates() {
        UWBackState leStates = 0;
        UWGameUI lUi = UWScene.GameUi;
        Interaction lInteraction = lUi != null ? lUi.fFindInteraction() : null;
        // The second game's screen is looked up only in that world, so its checks below stay false
        // otherwise.
        UWGameScreenUw2 lGameUw2 = UWGameRun.IsSecondGameWorld ? UWGameScreenUw2.Current : null;

        // Each flag is set independently, so several can hold at once and the chain receives them
        // all together.
        fSet(ref leStates, UWBackState.FullScreenPlayer, UWScene.IntroPlayer != null && UWScene.IntroPlayer.HoldsKeys);
        fSet(ref leStates, UWBackState.RoamingSight, UWRoamingSight.IsAnyRunning);
        fSet(ref leStates, UWBackState.DebugTyping, UWDebugTools.IsTyping);
        fSet(ref leStates, UWBackState.DebugTools, UWDebugHost.IsToolsShown);
        fSet(ref leStates, UWBackState.EffectsScreen, UWSetupMenu.IsEffectsScreenOpen);
        fSet(ref leStates, UWBackState.InputCapture, UWSetupMenu.IsCapturingInput);
        fSet(ref leStates, UWBackState.OpenPlayerGroup, UWSetupMenu.HasOpenPanel);
        fSet(ref leStates, UWBackState.KitTyping, UWKitRows.IsTyping);
        fSet(ref leStates, UWBackState.Help, UWHelpWindow.BlocksGameKeys);
        fSet(ref leStates, UWBackState.LetterGrid, UWLetterGrid.IsShown);
        fSet(ref leStates, UWBackState.CharacterTyping,
            UWCharacterCreationScreen.IsTypingName || UWCharacterCreationScreenUw2.IsTypingName);
        fSet(ref leStates, UWBackState.MapWriting, (lUi != null && lUi.Map.IsWritingNote)
            || (lGameUw2 != null && UWMapScreenUw2.IsWriting));
        fSet(ref leStates, UWBackState.SaveSlotNaming, (lUi != null && lUi.Options.miSaveSlotTyping > 0)
            || (lGameUw2 != null && lGameUw2.IsTypingSaveName));
        fSet(ref leStates, UWBackState.Scroll, UWInstrumentPlayer.IsPlaying);
        fSet(ref leStates, UWBackState.ConversationTyping, UWConversationController.IsTypingAnswer
            || (lGameUw2 != null && UWConversationScreenUw2.IsTyping));
        fSet(ref leStates, UWBackState.InteractionPrompt, lInteraction != null && lInteraction.IsPromptActive);
        fSet(ref leStates, UWBackState.Chant, lInteraction != null && lInteraction.IsChanting);
        fSet(ref leStates, UWBackState.ModernBags, UWModernBags.IsMenuOpen);
        fSet(ref leStates, UWBackState.ModernBagsSplit, UWModernBags.IsSplitting);
        fSet(ref leStates, UWBackState.CharacterSheetTyping, UWModernGameMenu.IsTypingName);
        fSet(ref leStates, UWBackState.ModernScreenMenu, UWScreenUi.IsScreenMenuOpen);
        fSet(ref leStates, UWBackState.ConversationOpen, UWConversationController.IsAnyOpen
            || (lGameUw2 != null && UWConversationScreenUw2.IsOpen));
        fSet(ref leStates, UWBackState.MapOpen, (lUi != null && lUi.Map.IsMapVisible)
            || (lGameUw2 != null && UWMapScreenUw2.IsOpen));
        fSet(ref leStates, UWBackState.ModernInventoryOpen, UWModernUi.IsMenuOpen);
        fSet(ref leStates, UWBackState.ModernInventoryClosable, UWModernUi.HasClosable);
        fSet(ref leStates, UWBackState.Binding, UWKeyBindings.HoldsKeys);
        fSet(ref leStates, UWBackState.AnyNavigator, UWSetupMenu.IsKeyNavOn);
        fSet(ref leStates, UWBackState.DirtyLayout, UWModernLayoutEditor.IsAskingLeave);
        fSet(ref leStates, UWBackState.PagingScroll, (lInteraction != null && lInteraction.PagingTakesKeys)
            || UWGameScreenUw2.IsWaitingForPage || UWPageInput.ConsumedThisFrame);
        fSet(ref leStates, UWBackState.PictureScreen, lInteraction != null && lInteraction.PictureTakesKeys);
        return leStates;
    }

    /// <summary>
    /// Only ORs a flag in and never clears one, which is why fStates starts from 0.
    /// </summary>
    private static void fSet(ref UWBackState peStates, UWBackState peState, bool pbHolds) {
        if (pbHolds)
            peStates |= peState;
    }
}
