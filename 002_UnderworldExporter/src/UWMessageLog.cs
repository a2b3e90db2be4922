using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.Presentation;
using UWDataImport.UWData;
using UWEngine;

public sealed class UWMessageLog : IUWMessageSink
{
    // UW keeps eight visible log slots.
    public const int HistoryCount = 8;
    private readonly Interaction mOInteraction;
    public const int DefaultModernShownCount = 5;
    public static int ModernShownCount
    {
        // A preferences choice, clamped to 2..8; with none set it stays 5.
        get { return Mathf.Clamp(UWUserSettings.ModernMessageLines > 0 ? UWUserSettings.ModernMessageLines : DefaultModernShownCount, 2, HistoryCount); }
    }
    public long SaidCount { get; private set; }
    public long ClearedCount { get; private set; }

    // `mOLines` holds every line, oldest first; only the last ShownCount draw.
    private readonly List<string> mOLines = new List<string>();
    private readonly List<float> mOTimes = new List<float>();
    private int miPromptLine = -1;

    // "More" paging: text beyond one page waits on a "more" line, and the
    // next confirming input reveals the following page.
    private readonly List<string> mOPendingPageLines = new List<string>();
    /// <summary>
    /// -1 matches no frame, so nothing counts as consumed before the first page input.
    /// </summary>
    private int miPageInputFrame = -1;
    // The lines already printed ahead of the paged block.
    private readonly List<string> mOPrintedPageLines = new List<string>();

    public UWMessageLog(Interaction pOInteraction)
    {
        mOInteraction = pOInteraction;
    }

    public IReadOnlyList<string> Lines
    {
        get { return mOLines; }
    }

    // One unscaled time stamp per line, kept in step with the lines.
    public IReadOnlyList<float> LineTimes
    {
        get
        {
            while (mOTimes.Count < mOLines.Count) mOTimes.Add(Time.unscaledTime);
            if (mOTimes.Count > mOLines.Count) mOTimes.RemoveRange(0, mOTimes.Count - mOLines.Count);
            return mOTimes;
        }
    }

    private void fStamp() { mOTimes.Add(Time.unscaledTime); }

    private DataImport fData()
    {
        return mOInteraction != null ? mOInteraction.GameData : null;
    }

    private UWGameUI fUi()
    {
        return mOInteraction != null ? mOInteraction.GameUi : null;
    }

    public string GetGeneralMessage(int piIndex)
    {
        return UWText.General(fData(), piIndex, "");
    }

    public void AddGeneralMessage(int piIndex)
    {
        string sLine = UWText.General(fData(), piIndex, "");
        // While a conversation is open the line goes to it instead of the log.
        if (!string.IsNullOrWhiteSpace(sLine) && fToConversation(sLine)) return;
        // Blank or whitespace-only general text is not logged.
        if (!string.IsNullOrWhiteSpace(sLine))
        {
            mOLines.Add(sLine);
            SaidCount++;
            fStamp();
        }
    }

    public void AddMessage(string psMessage)
    {
        if (!string.IsNullOrEmpty(psMessage) && fToConversation(psMessage)) return;
        // Null or empty messages are skipped, but whitespace-only ones are logged.
        if (!string.IsNullOrEmpty(psMessage))
        {
            mOLines.Add(psMessage);
            SaidCount++;
            fStamp();
        }
    }

    public void AddLine(string psLine)
    {
        if (!string.IsNullOrEmpty(psLine) && fToConversation(psLine)) return;
        // Unlike AddMessage, null and empty lines are still logged and counted.
        mOLines.Add(psLine);
        SaidCount++;
        fStamp();
    }

    // While a dialogue panel runs, the text is shown through it. In the
    // second game no conversation takes it, so the line falls through to the
    // log like any other.
    private static bool fToConversation(string psLine)
    {
        UWConversationController pOConversation = fOpenConversation();
        if (pOConversation == null) return false;
        pOConversation.ShowLookText(UWFontRenderer.CleanText(psLine));
        return true;
    }

    private static UWConversationController fOpenConversation()
    {
        if (!UWConversationController.IsAnyOpen || UWGameRun.IsSecondGame) return null;
        UWConversationController pOConversation = UWScene.ConversationController;
        return pOConversation != null && !pOConversation.IsClosing ? pOConversation : null;
    }

    public void ClearMessages()
    {
        // Both counters rise, and the blank line counts as said.
        mOLines.Clear(); mOTimes.Clear(); ClearedCount++;
        // Clearing leaves a single blank line behind.
        mOLines.Add(" "); SaidCount++; fStamp();
    }

    public void ResetMessages()
    {
        // Clears without the blank line.
        mOLines.Clear(); mOTimes.Clear(); ClearedCount++; miPromptLine = -1;
    }

    public void Trim()
    {
        // Removes at most one line per call, so a log two lines over needs two calls.
        if (mOLines.Count <= HistoryCount) return;
        mOLines.RemoveAt(0);
        if (mOTimes.Count > 0) mOTimes.RemoveAt(0);
        // The prompt index follows its line down, so a prompt on the removed first line becomes
        // -1, which ends the prompt.
        if (miPromptLine >= 0) miPromptLine--;
        UWHudDragons.Request(1);
    }

    public bool IsPromptActive { get { return miPromptLine >= 0; } }
    public int PromptLine { get { return miPromptLine; } }

    public void SetPromptMessage(string psMessage)
    {
        // An existing prompt line is overwritten in place and restamped rather than appended.
        if (miPromptLine >= 0 && miPromptLine < mOLines.Count)
        {
            mOLines[miPromptLine] = psMessage;
            if (miPromptLine < mOTimes.Count) mOTimes[miPromptLine] = Time.unscaledTime;
            return;
        }
        mOLines.Add(psMessage); SaidCount++; fStamp();
        miPromptLine = mOLines.Count - 1;
    }

    public void EndPromptMessage()
    {
        miPromptLine = -1;
    }

    public void DropPromptMessage()
    {
        if (miPromptLine >= 0 && miPromptLine < mOLines.Count)
        {
            mOLines.RemoveAt(miPromptLine);
            if (miPromptLine < mOTimes.Count) mOTimes.RemoveAt(miPromptLine);
        }
        miPromptLine = -1;
    }

    public bool IsWaitingForPage { get { return mOPendingPageLines.Count > 0; } }
    // A reimplementation note: page mode directly consumes keys, but the
    // later-bound console command node would otherwise also see the same key.
    public bool PageInputConsumedThisFrame { get { return miPageInputFrame == Time.frameCount; } }

    // Show a text block page by page: each following page is gated behind a
    // "more" line and a confirming input. Leading lines are logged first and
    // carry no wait.
    public void ShowPagedText(string psText, params string[] psLeading)
    {
        // With a dialogue panel open, the panel pages the text itself.
        UWConversationController pOConversation = fOpenConversation();
        if (pOConversation != null && !string.IsNullOrEmpty(psText))
        {
            pOConversation.ShowLookPaged(UWFontRenderer.CleanText(psText), psLeading);
            return;
        }
        mOPendingPageLines.Clear();
        mOPrintedPageLines.Clear();
        // Any prompt line is dropped; the block follows the last printed line.
        if (miPromptLine >= 0 && miPromptLine < mOLines.Count) mOLines.RemoveAt(miPromptLine);
        // The current log, minus the prompt, becomes the prefix that the pages follow.
        mOPrintedPageLines.AddRange(mOLines);
        miPromptLine = -1;
        UWGameUI pOUi = fUi();
        // Without a UI or text nothing is pending, so no wait begins.
        if (pOUi == null || string.IsNullOrEmpty(psText)) { fUpdatePagedTimeScale(); return; }
        // The leading lines print ahead of the paged text.
        if (psLeading != null)
            foreach (string sLead in psLeading)
                if (!string.IsNullOrEmpty(sLead))
                    mOPrintedPageLines.AddRange(pOUi.MessageLog.WrapLogText(UWFontRenderer.CleanText(sLead)));
        msPagedText = UWFontRenderer.CleanText(psText);
        mOPendingPageLines.AddRange(pOUi.MessageLog.WrapLogText(msPagedText));
        fShowNextPage();
    }

    private string msPagedText;

    private void fShowNextPage()
    {
        UWGameUI pOUi = fUi();
        int iShownCount = pOUi != null ? pOUi.ShownLogLines : DefaultModernShownCount;
        int iPendingCount = mOPendingPageLines.Count;
        // The model shows one page of `iShownCount` lines after the printed
        // prefix and decides whether a "more" wait follows.
        bool bWaitForMore = UWDataImport.UWData.UWMessageLogModel.ShowNextPage(
            mOPrintedPageLines, mOPendingPageLines, iShownCount, mOLines, msPagedText);
        // Counts only the lines the model took off the queue: 12 pending with 7 left adds 5.
        SaidCount += iPendingCount - mOPendingPageLines.Count;
        if (bWaitForMore)
        {
            UWHudDragons.Request(1);
        }
        // The model rewrites mOLines, so every stamp is rebuilt at the current time to keep one
        // per line.
        mOTimes.Clear(); for (int i = 0; i < mOLines.Count; i++) fStamp();
        fUpdatePagedTimeScale();
    }

    public bool IsWaitingForRelease { get { return mbPageRelease; } }

    private const string TimeScaleHold = "paging";
    private bool mbPagingHoldsTime;
    private bool mbPageRelease;

    // Keeps the game clock held exactly while a page is waiting, whatever
    // state change led here.
    private void fUpdatePagedTimeScale()
    {
        bool bWant = IsWaitingForPage;
        // Acts only on a change, so each wait makes one Hold and one matching Release.
        if (bWant == mbPagingHoldsTime) return;
        mbPagingHoldsTime = bWant;
        if (bWant) UWGameClock.Hold(TimeScaleHold);
        else UWGameClock.Release(TimeScaleHold);
    }

    // Returns whether page input was consumed by paging. A confirmation reveals
    // the next page; continuing through the release frame keeps the same input
    // from becoming a normal UI command.
    public bool UpdatePaging()
    {
        if (!IsWaitingForPage)
        {
            // The held mouse button that confirmed the final page must be
            // released before a command may consume the same press.
            if (mbPageRelease && !UWMouseButtons.LeftHeld && !UWMouseButtons.RightHeld) mbPageRelease = false;
            return mbPageRelease;
        }
        // While a page waits, every frame reports input consumed, whether confirmed or not.
        if (!UWPageInput.TryConfirm(true)) return true;
        // Marks this frame so that PageInputConsumedThisFrame lets the later command node skip the
        // key.
        miPageInputFrame = Time.frameCount;
        fShowNextPage();
        // After the last page, input stays consumed until both mouse buttons are released.
        if (!IsWaitingForPage) mbPageRelease = true;
        return true;
    }
}
