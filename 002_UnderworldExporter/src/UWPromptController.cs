using System.Text;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>
/// The first game's prompts on the message scroll: the yes-or-no question a script puts, and the
/// mantra typed at a shrine or altar. Each shows on the scroll's prompt line and takes the frame's
/// keys while it is open.
/// </summary>
public sealed class UWPromptController
{
    private readonly Interaction mOInteraction;
    private readonly UWYesNoPrompt mOYesNo;
    private readonly UWTextEntry mOMantraEntry;
    private readonly StringBuilder mOMantra = new StringBuilder();
    private bool mbChanting;
    /// <summary>The frame a prompt ended on; its typing is kept from the game until it is over.</summary>
    private int miEndedFrame = -1;

    /// <summary>The longest mantra typed, in letters.</summary>
    public const int MantraLength = 30;

    public UWPromptController(Interaction pOInteraction)
    {
        mOInteraction = pOInteraction;
        mOYesNo = new UWYesNoPrompt(fShow, fEndShown);
        mOMantraEntry = new UWTextEntry(fTypeMantra);
    }

    // ---- yes or no ------------------------------------------------------------------------

    public bool IsAskingYesNo
    {
        get { return mOYesNo.IsOpen; }
    }

    /// <summary>The question waiting for a reply; null when none.</summary>
    public string YesNoQuestion
    {
        get { return mOYesNo.IsOpen ? mOYesNo.Question : null; }
    }

    public void AskYesNo(string psQuestion, System.Action<bool> pOAnswered)
    {
        mOYesNo.Ask(psQuestion, lbYes =>
        {
            miEndedFrame = UnityEngine.Time.frameCount;
            if (pOAnswered != null) pOAnswered(lbYes);
        });
    }

    public void AnswerYesNo(bool pbYes)
    {
        mOYesNo.AnswerNow(pbYes);
    }

    /// <summary>Reads the answer keys; true while a question takes the frame.</summary>
    public bool UpdateYesNo()
    {
        return mOYesNo.Update();
    }

    // ---- the mantra -----------------------------------------------------------------------

    /// <summary>Whether a mantra is being typed.</summary>
    public bool IsChanting
    {
        get { return mbChanting; }
    }

    /// <summary>The mantra typed so far, each word capitalised; empty when not chanting.</summary>
    public string MantraText
    {
        get { return mbChanting ? fCapitalised(mOMantra.ToString()) : string.Empty; }
    }

    /// <summary>Opens the mantra prompt on the scroll; nothing when a prompt is already up.</summary>
    public void BeginMantra()
    {
        if (mbChanting || mOYesNo.IsOpen) return;
        mbChanting = true;
        mOMantra.Clear();
        mOMantraEntry.Begin();
        fShowMantra();
        UWLetterGrid.ShowForPad(fTypeMantra, fDeleteMantra, () => FinishMantra(false), () => FinishMantra(true));
    }

    /// <summary>
    /// Ends the mantra: chanted at the shrine (the line stays on the scroll) or, cancelled, taken
    /// off the scroll again.
    /// </summary>
    public void FinishMantra(bool pbCancel)
    {
        if (!mbChanting) return;
        mbChanting = false;
        mOMantraEntry.End();
        UWLetterGrid.Hide();
        miEndedFrame = UnityEngine.Time.frameCount;
        string lsMantra = mOMantra.ToString();
        mOMantra.Clear();
        if (pbCancel)
        {
            mOInteraction.DropPromptMessage();
            return;
        }
        mOInteraction.EndPromptMessage();
        UWShrine.Chant(lsMantra, mOInteraction.Character, mOInteraction, mOInteraction.GameData);
    }

    /// <summary>Reads the typed letters, Backspace, Enter and back; true while chanting.</summary>
    public bool UpdateMantra()
    {
        if (!mbChanting) return false;
        mOMantraEntry.ReadKeys();
        Keyboard lOKeys = Keyboard.current;
        if (lOKeys != null && lOKeys.backspaceKey.wasPressedThisFrame) fDeleteMantra();
        // The letter grid takes the pad's keys while it is up.
        if (UWLetterGrid.IsShown) return true;
        if (UWBack.Takes(UWBackOwner.Interaction))
        {
            FinishMantra(true);
        }
        else if (UWTextEntry.EnterPressed)
        {
            FinishMantra(false);
        }
        return true;
    }

    /// <summary>
    /// Keeps the keys locked for text in the frame a prompt ended on, so the Enter or letter that
    /// closed it does not also reach the world's keys.
    /// </summary>
    public void UpdateTypedInputSwallow()
    {
        if (mbChanting || mOYesNo.IsOpen) return;
        if (miEndedFrame == UnityEngine.Time.frameCount) UWControls.SetTextEntryActive(true);
    }

    private void fTypeMantra(char pcLetter)
    {
        if (mOMantra.Length >= MantraLength) return;
        mOMantra.Append(pcLetter);
        fShowMantra();
    }

    private void fDeleteMantra()
    {
        if (mOMantra.Length == 0) return;
        mOMantra.Length--;
        fShowMantra();
    }

    private void fShowMantra()
    {
        mOInteraction.SetPromptMessage(UWShrine.Prompt + MantraText);
    }

    private void fShow(string psLine)
    {
        mOInteraction.SetPromptMessage(psLine);
    }

    private void fEndShown()
    {
        mOInteraction.EndPromptMessage();
    }

    // "om cah" as "Om Cah".
    private static string fCapitalised(string psText)
    {
        StringBuilder lOText = new StringBuilder(psText.Length);
        bool lbStart = true;
        foreach (char lcChar in psText)
        {
            lOText.Append(lbStart ? char.ToUpperInvariant(lcChar) : lcChar);
            lbStart = lcChar == ' ';
        }
        return lOText.ToString();
    }
}
