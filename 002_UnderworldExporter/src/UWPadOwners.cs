/*
 * Decides, once per frame, whether a gamepad press may still act as a pointer click while game
 * prompts are open. Tick gathers into a bit set the prompts that currently claim the pad.
 * PointerClicks then weighs that set against the buttons pressed this frame through UWPressOwners,
 * with UWBack deciding for each owner. The cached frame number makes the first read in each frame
 * rebuild the set.
 */
using System;
using UWDataImport;
using UWDataImport.UWData;
using UnityEngine;
using UnityEngine.InputSystem;
public static class UWPadOwners
{
    /// <summary>
    /// Bit set of prompts that claim the pad; it stays 0 on frames with no pad press, so the prompt
    /// checks are skipped then.
    /// </summary>
    private static UWPadPressState meStates;
    /// <summary>
    /// Starts at -1 so that the first read of PointerClicks always runs Tick.
    /// </summary>
    private static int msiFrame = -1;
    // Freshens the cache so the accessors are safe from any caller order.
    public static void Tick()
    {
        msiFrame = Time.frameCount;
        meStates = UWGamepad.AnyPressed(false) ? fStates() : 0;
    }
    // Whether a pad press still counts as a pointer click, under Back's gate.
    public static bool PointerClicks
    {
        get
        {
            if (msiFrame != Time.frameCount) { Tick(); }
            if (meStates == 0) { return true; } // no prompt holds the pad
            // Hands the pressed buttons, the claiming prompts and a per-owner test to
            // UWPressOwners; each owner is asked whether Back handling takes gamepad buttons for
            // it.
            return UWPressOwners.PointerClicks(fPresses(), meStates,
                leOwner => UWBack.Takes(leOwner, UWBackKey.GamepadButton));
        }
    }
    // The bits of the pad buttons that fired this frame.
    private static UWPadPress fPresses()
    {
        // ClickOrUse is always in the result, so for example south plus a trigger gives ClickOrUse
        // | TalkPage | Split.
        UWPadPress leOut = UWPadPress.ClickOrUse;
        if (UWInput.PadPressed(UWAct.Click, 0, "<Gamepad>/buttonSouth"))
        {
            leOut |= UWPadPress.TalkPage;
        }
        if (UWInput.PadPressed(UWAct.RightClick, 0, "<Gamepad>/buttonWest"))
        {
            leOut |= UWPadPress.TalkEsc;
        }
        if (UWInput.PadPressed(UWAct.Click, 1, "<Gamepad>/rightTrigger")
            || UWInput.PadPressed(UWAct.RightClick, 1, "<Gamepad>/leftTrigger"))
        {
            leOut |= UWPadPress.Split;
        }
        return leOut;
    }
    private static UWPadPressState fStates()
    {
        UWPadPressState leStates = 0;
        Interaction leInteraction = UWScene.Interaction;
        UWItemDrag leDrag = UWScene.ItemDrag;
        UWConversationController leConversation = UWScene.ConversationController;
        UWModernBags leBags = UWModernBags.Instance;
        // Each bit is set while its prompt is open and takes the pad.
        fSet(ref leStates, UWPadPressState.Yes,
            ((leInteraction != null && leInteraction.IsAskingYesNo)
            || UWGameScreenUw2.IsAskingYesNo)
            && UWControlScheme.Ui.Policy.PadButtonsAnswerYesNo);
        fSet(ref leStates, UWPadPressState.Page, (leInteraction != null
            && leInteraction.PagingTakesKeys)
            || UWGameScreenUw2.IsWaitingForPage || UWPageInput.ConsumedThisFrame);
        fSet(ref leStates, UWPadPressState.Picture, leInteraction != null
            && leInteraction.PictureTakesKeys);
        fSet(ref leStates, UWPadPressState.More, (leConversation != null
            && leConversation.MoreTakesPad)
            || (UWConversationScreenUw2.IsOpen
            && UWConversationScreenUw2.Current != null
            && UWConversationScreenUw2.Current.MoreTakesPad));
        fSet(ref leStates, UWPadPressState.EndTalk, (leConversation != null
            && leConversation.EndTakesPad)
            || (UWConversationScreenUw2.IsOpen
            && UWConversationScreenUw2.Current != null
            && UWConversationScreenUw2.Current.EndTakesPad));
        fSet(ref leStates, UWPadPressState.Count, (leDrag != null
            && leDrag.IsAskingCount) || UWGameScreenUw2.IsAskingCount);
        fSet(ref leStates, UWPadPressState.Split,
            leBags != null && leBags.SplitTakesPad);
        return leStates;
    }
    /// <summary>
    /// Only ORs the bit in; a false condition leaves the earlier bits alone, since leStates starts
    /// at 0.
    /// </summary>
    private static void fSet(ref UWPadPressState peStates, UWPadPressState peState,
        bool pbHolds)
    {
        if (pbHolds) { peStates |= peState; }
    }
}
