using UWDataImport;
using UWData = UWDataImport.UWData;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class UWCountAskUw2
{
    private const string HoldName = "uw2 count";

    private readonly UWPromptHold mOHold = new UWPromptHold(HoldName);
    // detects the modal's own end this frame so that Enter which ended it does not
    // also step the player.
    private int miEndedFrame = -1;

    private readonly UWCountPrompt mOPrompt;
    private System.Action<int> mFTaken;
    internal const string HoldNameForSmoke = HoldName;

    public UWCountAskUw2(System.Action<string> pFShow, System.Action pFEnd)
    {
        mOPrompt = new UWCountPrompt(pFShow, pFEnd);
    }

    public bool IsAsking
    {
        get { return mOPrompt.IsAsking; }
    }

    internal void ScriptAnswer(int piCount)
    {
        mOPrompt.ScriptAnswer(piCount);
    }

    public bool IsBusy
    {
        // Callers should test this rather than IsAsking, because it stays true for the rest of the
        // frame in which the prompt ended.
        get { return mOPrompt.IsAsking || miEndedFrame == Time.frameCount; }
    }

    public void Begin(int piMaximum, System.Action<int> pFTaken)
    {
        mFTaken = pFTaken;
        mOHold.Begin();
        mOPrompt.Begin(piMaximum);
    }

    // owns the prompt and delivers its answer through the callback, so a caller
    // does not own it.
    public void Update()
    {
        // This runs every frame, before the early return, so the hold still sees the frame on
        // which the prompt closed.
        mOHold.ReleaseAfter(mOPrompt.IsAsking, miEndedFrame);
        if (!mOPrompt.IsAsking)
        {
            return;
        }
        UWCountPrompt.Outcome oOutcome = mOPrompt.Update();
        if (oOutcome == UWCountPrompt.Outcome.Running)
        {
            return;
        }
        miEndedFrame = Time.frameCount;
        // Taken needs this because fEnd, unlike fCancel, leaves the cursor hidden.
        UWPointer.IsShown = true;
        // The callback is cleared before it is invoked, so a Begin called from inside it keeps its
        // new callback.
        System.Action<int> oTaken = mFTaken;
        mFTaken = null;
        if (oOutcome == UWCountPrompt.Outcome.Taken && oTaken != null)
        {
            oTaken(mOPrompt.TakenCount);
        }
    }
}
public sealed class UWCountPrompt
{
    public static string Question
    {
        get { return UWData.UWText.T("msg.count.question"); }
    }

    private readonly System.Action<string> mFShow;
    private readonly System.Action mFEnd;
    private readonly UWTextEntry mODigits;
    private readonly UWData.UWCountInput mOInput = new UWData.UWCountInput(UWData.UWCountInput.ClassicPrompt);
    /// <summary>
    /// int.MinValue marks "no scripted answer", so scripting that exact value is ignored.
    /// </summary>
    private int miScripted = int.MinValue;
    // a take from the world asks in its press's frame, before the prompt's Update: that press is
    // not the answer.
    private int miBegunFrame = -1;

    public UWCountPrompt(Interaction pOInteraction) : this(
        delegate(string psLine) { pOInteraction?.SetPromptMessage(psLine); },
        delegate { pOInteraction?.EndPromptMessage(); })
    {
    }

    public UWCountPrompt(System.Action<string> pFShow, System.Action pFEnd)
    {
        mFShow = pFShow;
        mFEnd = pFEnd;
        // Subtracting '0' turns the digit character into 0 to 9.
        mODigits = UWTextEntry.Digits(pcDigit => mOInput.TypeDigit(pcDigit - '0'));
    }

    public bool IsAsking
    {
        get { return mOInput.IsOpen; }
    }

    public int TakenCount
    {
        get { return mOInput.TakenCount; }
    }

    // headless drive: the next Update takes this answer as though the player had
    // typed it; a negative count is the escape.
    internal void ScriptAnswer(int piCount)
    {
        miScripted = piCount;
    }

    // opens the prompt and hides the game cursor for the menu.
    public void Begin(int piMaximum)
    {
        mOInput.Begin(piMaximum);
        mODigits.Begin();
        miBegunFrame = Time.frameCount;

        UWPointer.IsShown = false;

        fRefresh();
    }

    private void fRefresh()
    {
        mFShow(Question + mOInput.Text);
    }
    // ends by substituting the result into the message. the caller owns the
    // closeout through mFEnd.
    private UWCountPrompt.Outcome fEnd(int piCount)
    {
        // The message shows the count actually taken, not the typed text, so a mouse or pad take
        // shows 1 or the maximum.
        mFShow(Question + piCount);
        mFEnd();
        mOInput.Commit(piCount);
        mODigits.End();
        return UWCountPrompt.Outcome.Taken;
    }

    // Escape and the pad back cancel without taking anything.
    // the prompt closes now and the message stays; the caller runs the close through mFEnd.
    private UWCountPrompt.Outcome fCancel(bool pbShowDash, string psTyped = "")
    {
        mFShow(Question + (pbShowDash ? "-" : psTyped ?? string.Empty));
        mFEnd();
        mOInput.Cancel();
        mODigits.End();
        UWPointer.IsShown = true;
        return UWCountPrompt.Outcome.Cancelled;
    }

    public UWCountPrompt.Outcome Update()
    {
        // A closed prompt reports Cancelled rather than Running, so a caller polling after the end
        // does not wait forever.
        if (!mOInput.IsOpen)
        {
            return UWCountPrompt.Outcome.Cancelled;
        }
        if (miBegunFrame == Time.frameCount)
        {
            return UWCountPrompt.Outcome.Running;
        }

        fRefresh();

        // A scripted answer is handled before any live input, so it wins over a press in the same
        // frame.
        if (miScripted != int.MinValue)
        {
            int iScripted = miScripted;
            miScripted = int.MinValue;
            return iScripted >= 0 ? fEnd(iScripted) : fCancel(true);
        }

        if (UWPointer.HasMouse && UWMouseButtons.LeftPressed)
        {
            return fEnd(1);
        }
        if (UWPointer.HasMouse && UWMouseButtons.RightPressed)
        {
            return fEnd(mOInput.Maximum);
        }

        // The pad is read before the keyboard check, so it still works when no keyboard is
        // present.
        UWCountPrompt.Outcome oAction = fUpdatePad();
        if (oAction != UWCountPrompt.Outcome.Running)
        {
            return oAction;
        }

        Keyboard oKeyboard = Keyboard.current;
        if (oKeyboard == null)
        {
            return UWCountPrompt.Outcome.Running;
        }

        if (UWTextEntry.EnterPressed)
        {
            // typing 0 or nothing takes the press as a cancel.
            return mOInput.HasTypedNumber && mOInput.Value > 0
                ? fEnd(mOInput.Value)
                : fCancel(false, mOInput.Text);
        }
        if (UWBack.Takes(UWData.UWBackOwner.Interaction, UWData.UWBackKey.Cancel))
        {
            return fCancel(true);
        }
        // This runs before Backspace and ReadKeys, so it sees the press before that frame's edits
        // are applied.
        if (oKeyboard.anyKey.wasPressedThisFrame)
        {
            mOInput.FirstKeyPressed();
        }
        if (UWTextEntry.BackspacePressed)
        {
            mOInput.Backspace();
        }
        mODigits.ReadKeys();
        return UWCountPrompt.Outcome.Running;
    }
    private UWCountPrompt.Outcome fUpdatePad()
    {
        Gamepad oGamepad = Gamepad.current;
        if (oGamepad == null)
        {
            return UWCountPrompt.Outcome.Running;
        }
        if (UWInput.PadPressed(UWData.UWAct.Accept, 0, "<Gamepad>/buttonSouth"))
        {
            // Unlike Enter, the south button never cancels: with nothing above zero typed it takes
            // 1.
            return fEnd(mOInput.Value > 0 ? mOInput.Value : 1);
        }
        if (UWInput.PadPressed(UWData.UWAct.InputFast, 0, "<Gamepad>/buttonWest"))
        {
            return fEnd(mOInput.Maximum);
        }

        if (UWInput.PadPressed(UWData.UWAct.Accept, 1, "<Gamepad>/rightTrigger"))
        {
            return fEnd(1);
        }
        if (UWInput.PadPressed(UWData.UWAct.InputFast, 1, "<Gamepad>/leftTrigger"))
        {
            return fEnd(mOInput.Maximum);
        }
        if (UWBack.Takes(UWData.UWBackOwner.Interaction, UWData.UWBackKey.PadBack))
        {
            return fCancel(true);
        }
        // Up gives 1, down gives -1, and both or neither give 0.
        int iDpad = (oGamepad.dpad.up.isPressed ? 1 : 0) - (oGamepad.dpad.down.isPressed ? 1 : 0);
        // Unscaled time keeps the hold repeat running while Time.timeScale is 0; the message is
        // redrawn only when the count changed.
        if (mOInput.HoldDirection(iDpad, Time.unscaledTime))
        {
            fRefresh();
        }
        return UWCountPrompt.Outcome.Running;
    }
    public enum Outcome
    {
        Running,
        Taken,
        Cancelled
    }
}
