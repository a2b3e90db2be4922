using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>
/// The conversation's input relay, one instance built by the host screen per open
/// conversation: the choice keys and pointer reading, the typed answer capture with
/// its entry sink, and the key/pointer release gate the press must pass.
/// </summary>
public sealed class UWConversationInput
{
    // The shell inputs: the view holds the answer's state, the font comes from the screen, and
    // the two events tell the screen what its display of that state must do.
    readonly UWConversationView mOView;
    readonly System.Func<UWFont> mFFont;
    readonly System.Action mFDrawTyped;
    readonly System.Action<bool> mFTypingChanged;

    // Whether typing needs a keyboard to be present.
    readonly bool mbTypingNeedsKeyboard;
    /// <summary>
    /// Built on first use by fEntry, then kept for the rest of this conversation.
    /// </summary>
    UWTextEntry mOEntry;

    // Pad cursor for the choice rows, rebuilt when the choice set changes.
    readonly UWPadEntryStepper mOChoiceStepper = new UWPadEntryStepper();
    /// <summary>
    /// Reused on every step; the rows refill it each frame.
    /// </summary>
    readonly List<Rect> mOChoiceRects = new List<Rect>();
    /// <summary>
    /// The last choice set the stepper was reset for, as the count and first choice.
    /// </summary>
    string msSteppedChoices;

    /// <summary>The typed answers of this conversation, each with a leading '>'.</summary>
    public List<string> TypedLines { get; } = new List<string>();

    public UWConversationInput(UWConversationView pOView, Func<UWFont> pFFont, Action pFDrawTyped, Action<bool> pFTypingChanged, bool pbTypingNeedsKeyboard)
    {
        mOView = pOView;
        mFFont = pFFont;
        mFDrawTyped = pFDrawTyped;
        mFTypingChanged = pFTypingChanged;
        mbTypingNeedsKeyboard = pbTypingNeedsKeyboard;
    }

    /// <summary>Whether the conversation's answer is being typed.</summary>
    public bool IsTyping { get; private set; }

    /// <summary>Whether the help window or another text entry takes the keyboard; a typed answer keeps it.</summary>
    public bool IsKeyboardTaken => UWHelpWindow.BlocksGameKeys || (UWControls.IsTextEntryActive && !IsTyping);

    /// <summary>The any-key read a wait suspends on, minding the keyboard gate and skipping F and Tab.</summary>
    public bool AnyKeyPressed
    {
        get
        {
            Keyboard lKeyboard = Keyboard.current;
            // An F or Tab press on its own never counts as any key.
            return lKeyboard != null && !IsKeyboardTaken && UWTextEntry.AnyKeyPressed
                && !lKeyboard.fKey.wasPressedThisFrame && !lKeyboard.tabKey.wasPressedThisFrame;
        }
    }

    /// <summary>Resets the typed lines: the log starts empty each visit.</summary>
    public void Opened()
    {
        TypedLines.Clear();
    }

    /// <summary>
    /// Steps the pad cursor through a multi-choice conversation's rows.
    /// Skipped while a bag menu is open or a stack is being split.
    /// The rows come from the screen.
    /// </summary>
    public void StepChoicesByPad(UWConversationSession pOSession, IUWConversationChoiceRows pORows, Rect pOHistory)
    {
        // Returns before touching the stored choice set, so the stepper keeps its place across the
        // menu.
        if (UWModernBags.IsMenuOpen || UWModernBags.IsSplitting)
        {
            return;
        }

        if (pOSession == null || pOSession.Choices.Count == 0)
        {
            // Clearing the key makes the next choice set reset the stepper, even if it is the same
            // set.
            msSteppedChoices = null;
            return;
        }

        if (pORows == null)
        {
            return;
        }

        pORows.GetChoiceRects(mOChoiceRects);
        if (mOChoiceRects.Count == 0)
        {
            return;
        }

        // Rebuilt when the choice set changes, the stepper's own check cannot
        // see that (same count, different contents is a new menu).
        string lsChoices = pOSession.Choices.Count + "|" + pOSession.Choices[0];
        // Only the count and the first choice are compared: three choices opening with "Hello"
        // give "3|Hello".
        if (lsChoices != msSteppedChoices)
        {
            msSteppedChoices = lsChoices;
            mOChoiceStepper.Opened();
        }

        mOChoiceStepper.Update(mOChoiceRects, pOHistory);
    }

    /// <summary>
    /// The choice picked this frame, 1-based, zero when none: number keys
    /// top-down, or a release over a choice row.
    /// </summary>
    public int ReadChoice(UWConversationSession pOSession, int piKeys, Func<bool> pfReleased, IUWConversationChoiceRows pORows)
    {
        Keyboard lOKeyboard = Keyboard.current;
        if (lOKeyboard != null && !IsKeyboardTaken)
        {
            // Keys are limited by both the choice count and piKeys; key 1 picks choice 1.
            for (int liNum = 0; liNum < pOSession.Choices.Count && liNum < piKeys; liNum++)
            {
                if (lOKeyboard[Key.Digit1 + liNum].wasPressedThisFrame) return liNum + 1;
            }
        }

        // A number key returns before the release is read, so a key wins over a click in the same
        // frame.
        if (!pfReleased())
        {
            return 0;
        }

        // Choosing is a left-click only unless the control policy lets the right click choose.
        if (!UWControlScheme.Ui.Policy.ConversationRightClickChooses && !UWMouseButtons.LeftReleased)
        {
            return 0;
        }

        if (pORows == null)
        {
            return 0;
        }

        return pORows.ChoiceAt(UWPointer.Position);
    }

    /// <summary>Opens the answer line, the choice keys step aside until it closes.</summary>
    public bool BeginTyping()
    {
        // A second call while typing reports false and fires no events.
        if (IsTyping)
        {
            return false;
        }

        IsTyping = true;
        mFTypingChanged?.Invoke(true);

        mOView.BeginTyping();

        // Typing opens even when the entry is not begun, so a release can still submit the line.
        if (!mbTypingNeedsKeyboard || Keyboard.current != null)
        {
            fEntry().Begin();
        }

        mFDrawTyped?.Invoke();
        return true;
    }

    /// <summary>Reads one frame of the answer line, returning the submitted answer string (empty when escaped) or null while typing continues.</summary>
    public string UpdateTyping(Func<bool> pfReleased)
    {
        // The help window and another entry are in front: the line turns quiet until they close,
        // keys and submit both.
        if (IsKeyboardTaken)
        {
            return null;
        }

        // Enter, escape or a release submits the answer line; escape submits an empty answer.
        bool lbEscape = UWBack.Takes(UWBackOwner.Dialogue);
        if (UWTextEntry.EnterPressed || lbEscape || pfReleased())
        {
            // Escape returns an empty answer but logs EscapedAnswer; a submitted "yes" logs
            // ">yes".
            string lsAnswer = lbEscape ? string.Empty : mOView.TypedAnswer;
            TypedLines.Add(">" + (lbEscape ? UWConversationInput.EscapedAnswer : lsAnswer));
            EndTyping();
            return lsAnswer;
        }

        // Without a keyboard no keys are read.
        if (mbTypingNeedsKeyboard && Keyboard.current == null)
        {
            return null;
        }

        // Redraws only when the view actually removed a character.
        if (UWTextEntry.BackspacePressed && mOView.Backspace())
        {
            mFDrawTyped?.Invoke();
        }

        // Typed characters arrive through fOnTyped.
        fEntry().ReadKeys();
        return null;
    }

    /// <summary>Closes the answer line, the choice keys come back on their next read.</summary>
    public void EndTyping()
    {
        IsTyping = false;
        mFTypingChanged?.Invoke(false);

        mOView.EndTyping();
        fEntry().End();
    }

    UWTextEntry fEntry()
    {
        if (mOEntry == null)
        {
            mOEntry = new UWTextEntry(fOnTyped);
        }

        return mOEntry;
    }

    void fOnTyped(char pcChar)
    {
        // Characters are dropped once typing has ended, while the keyboard is taken, or when the
        // view rejects them.
        if (IsTyping && !IsKeyboardTaken && mOView.TryType(pcChar, mFFont()))
        {
            mFDrawTyped?.Invoke();
        }
    }

    /// <summary>
    /// The text logged in place of an answer that was escaped out of.
    /// </summary>
    public const string EscapedAnswer = "-";
}
