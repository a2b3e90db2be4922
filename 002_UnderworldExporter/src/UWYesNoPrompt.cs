using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>
/// A yes-or-no question put to the player by a script. Keyboard, gamepad and
/// mouse answers are read in <see cref="Update"/> and handed to the asker's
/// continuation; <see cref="AnswerNow"/> gives an answer without player input.
/// </summary>
public sealed class UWYesNoPrompt
{
    /// <summary>Shows the prompt's text.</summary>
    readonly Action<string> mFShow;

    /// <summary>Called when the question closes.</summary>
    readonly Action mFEnd;

    readonly UWYesNoQuestion mOQuestion = new UWYesNoQuestion();

    /// <summary>
    /// The pointer was hidden for the question, so it is restored when the
    /// question closes.
    /// </summary>
    bool mbYesNoHidCursor;

    /// <summary>
    /// The frame the question was asked on. A pad or mouse press on that same
    /// frame is the one that spawned the question and must not answer it.
    /// </summary>
    int miYesNoAskedFrame = -1;

    /// <summary>
    /// Whether the pointer was showing before the question hid it.
    /// </summary>
    bool mbYesNoCursorWasVisible = true;

    public UWYesNoPrompt(Action<string> pFShow, Action pFEnd)
    {
        mFShow = pFShow;
        mFEnd = pFEnd;
    }

    /// <param name="pOAnswered">The continuation that receives the answer.</param>
    public void Ask(string psQuestion, Action<bool> pOAnswered)
    {
        // Recorded before anything else so a press that opens the question cannot also answer it.
        miYesNoAskedFrame = Time.frameCount;
        mbYesNoHidCursor = UWControlScheme.Ui.Policy.PromptHidesPointer;
        if (mbYesNoHidCursor)
        {
            // The visibility is saved before hiding so fFinishYesNo can put back what the player
            // had.
            mbYesNoCursorWasVisible = UWPointer.IsShown;
            UWPointer.IsShown = false;
        }
        mOQuestion.Ask(psQuestion, pOAnswered);
        // Shown after mOQuestion.Ask so the text belongs to the new question.
        mFShow(mOQuestion.PromptText);
    }

    /// <summary>
    /// Takes the answer keys while a question is open and returns true;
    /// false when no question is open.
    /// </summary>
    public bool Update()
    {
        if (!mOQuestion.IsOpen)
        {
            // False tells the caller the prompt did not take this frame's input.
            return false;
        }

        Keyboard lOKb = Keyboard.current;
        if (lOKb == null && Gamepad.current == null && !UWPointer.HasMouse)
        {
            // With no keyboard, pad or mouse the question stays open and this frame's input still
            // counts as taken.
            return true;
        }

        // Y (or J) and N change the shown answer.
        if (lOKb != null && (lOKb.yKey.wasPressedThisFrame || lOKb.jKey.wasPressedThisFrame))
        {
            fShowYesNoAnswer(true);
        }
        else if (lOKb != null && lOKb.nKey.wasPressedThisFrame)
        {
            fShowYesNoAnswer(false);
        }

        bool lbYes = false;
        bool lbNo = UWBack.Takes(UWBackOwner.Script, UWBackKey.YesNoDecline);
        // Pad buttons answer, but not on the frame the question was asked.
        if (Gamepad.current != null
            && Time.frameCount != miYesNoAskedFrame
            && UWControlScheme.Ui.Policy.PadButtonsAnswerYesNo)
        {
            bool lbPadYes = UWInput.PadPressed(UWAct.YesNo, 0,
                "<Gamepad>/buttonSouth");
            bool lbPadNo = UWBack.Takes(
                UWBackOwner.Script, UWBackKey.YesNoBegan);
            lbYes |= lbPadYes;
            lbNo |= lbPadNo;
        }
        // Enter speaks the shown answer.
        if (lOKb != null && (lOKb.enterKey.wasPressedThisFrame
                || lOKb.numpadEnterKey.wasPressedThisFrame))
        {
            // Enter replaces any yes or no gathered above on this frame, but the mouse buttons
            // read below can still add to it.
            lbYes = mOQuestion.ShownAnswer;
            lbNo = !mOQuestion.ShownAnswer;
        }

        // Mouse buttons answer (right for yes, left for no), but not on the
        // frame the question was asked.
        if (UWPointer.HasMouse
            && Time.frameCount != miYesNoAskedFrame
            && UWControlScheme.Ui.Policy.MouseButtonsAnswerYesNo)
        {
            lbYes |= UWMouseButtons.RightPressed;
            lbNo |= UWMouseButtons.LeftPressed;
        }

        // When this gives no answer, the question stays open and the frame's input still counts as
        // taken.
        if (!UWYesNoQuestion.DecideAnswer(lbYes, lbNo, out bool lbAnswer))
        {
            return true;
        }

        fFinishYesNo(lbAnswer);
        return true;
    }

    /// <summary>Whether the prompt is waiting for an answer.</summary>
    public bool IsOpen
    {
        get
        {
            return mOQuestion.IsOpen;
        }
    }

    /// <summary>What the prompt asks.</summary>
    public string Question
    {
        get
        {
            return mOQuestion.Question;
        }
    }

    /// <summary>
    /// Gives <paramref name="pbYes"/> as the answer to the open question.
    /// No-op when nothing is open.
    /// </summary>
    public void AnswerNow(bool pbYes)
    {
        if (mOQuestion.IsOpen)
        {
            fFinishYesNo(pbYes);
        }
    }

    /// <summary>
    /// Restores the pointer, shows the chosen answer, ends the prompt and
    /// hands the answer back to the continuation.
    /// </summary>
    void fFinishYesNo(bool lbYes)
    {
        // The pointer is only restored when Ask hid it, so one that was already hidden stays
        // hidden.
        if (mbYesNoHidCursor)
        {
            UWPointer.IsShown = mbYesNoCursorWasVisible;
        }
        // The answer is handed over last, so the pointer, the shown text and the end callback are
        // all settled before the continuation runs.
        mFShow(mOQuestion.PromptTextFor(lbYes));
        mFEnd();
        mOQuestion.Answer(lbYes);
    }

    void fShowYesNoAnswer(bool pbYes)
    {
        mOQuestion.ShowAnswer(pbYes);
        mFShow(mOQuestion.PromptText);
    }
}
