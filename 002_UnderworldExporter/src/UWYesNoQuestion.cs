using System;
using UWDataImport.UWData;

/// <summary>
/// The state of one yes-or-no question: what is asked, which answer the prompt shows, and who is
/// told the answer. The shown answer starts at yes; Y and N move it and Enter speaks it.
/// </summary>
public sealed class UWYesNoQuestion
{
    private Action<bool> mFAnswered;

    public bool IsOpen { get; private set; }

    /// <summary>The question; null when none was asked.</summary>
    public string Question { get; private set; }

    /// <summary>The answer the prompt shows, the one Enter gives.</summary>
    public bool ShownAnswer { get; private set; } = true;

    /// <summary>The question with the answer it shows.</summary>
    public string PromptText
    {
        get { return PromptTextFor(ShownAnswer); }
    }

    /// <summary>The question followed by the word for the answer.</summary>
    public string PromptTextFor(bool pbYes)
    {
        return (Question ?? string.Empty) + UWText.T(pbYes ? "msg.question.yes" : "msg.question.no");
    }

    /// <summary>Opens the question; a question still open is replaced and its asker never told.</summary>
    public void Ask(string psQuestion, Action<bool> pFAnswered)
    {
        Question = psQuestion;
        mFAnswered = pFAnswered;
        ShownAnswer = true;
        IsOpen = true;
    }

    public void ShowAnswer(bool pbYes)
    {
        ShownAnswer = pbYes;
    }

    /// <summary>Closes the question and tells the asker; nothing happens when none is open.</summary>
    public void Answer(bool pbYes)
    {
        if (!IsOpen) return;
        IsOpen = false;
        ShownAnswer = pbYes;
        Action<bool> lFAnswered = mFAnswered;
        mFAnswered = null;
        if (lFAnswered != null) lFAnswered(pbYes);
    }

    /// <summary>
    /// One frame's presses as an answer: yes alone is yes, no alone is no; both or neither give no
    /// answer, and the question stays open.
    /// </summary>
    public static bool DecideAnswer(bool pbYes, bool pbNo, out bool pbAnswer)
    {
        pbAnswer = pbYes;
        return pbYes != pbNo;
    }
}
