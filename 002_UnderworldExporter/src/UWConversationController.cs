using System.Collections;

public class UWConversationController : UnityEngine.MonoBehaviour
{
    private UWDataImport.DataImport                      mOData;
    private UWGameUI                                     mOGameUi;
    private UWControlScheme                              mOControlScheme;
    private UWClassicConversationRenderer                mORenderer;
    private Interaction                                  mOInteraction;
    private bool                                         mbChoicesHidden;
    private UWConversationInput                          mOInputField;
    private bool                                         mbClosing;
    private bool                                         mbEndHoldWaits;

    private const float                                  EndHoldSeconds = 1.953125f;
    private const float                                  FadeSeconds    = 1f;

    private float                                        mfHoldUntil;
    private bool                                         mbHoldTimed;
    private string                                       msPagedLookText;
    private bool                                         mbLookPageRelease;
    private bool                                         mbLookIgnoresRelease;

    private readonly UWDataImport.UWData.UWConversationView mOView = new UWDataImport.UWData.UWConversationView();

    // Per-open, per-frame input bookkeeping, keyed by UnityEngine's
    // Time.frameCount. Typing waits for both buttons to be up once (-1
    // until then).
    private int                                          miTypingButtonsUpFrame = -1;
    private int                                          miOpenedFrame          = -1;

    // Persistent look text beside the answers, topped up between frames.
    // Each joined message is its own paragraph.
    private int                                          miLookFrame = -1;
    private readonly System.Collections.Generic.List<string> mOLookLines = new System.Collections.Generic.List<string>();

    // Longer look copy shows in pages. The stored message keeps the whole
    // text for the caption; the strings waiting here are the screens it
    // has not shown yet.
    private readonly System.Collections.Generic.List<string> mOLookPending      = new System.Collections.Generic.List<string>();
    private int                                          miLookPageFrame     = -1;
    private int                                          miTextWaitEndedFrame = -1;
    private int                                          miLookTextCutFrame  = -1;

    public UWDataImport.UWData.UWConversationSession Session => mOView.Session;
    public UWDataImport.UWData.UWConversationView View       => mOView;
    public bool                                      IsOpen  => Session != null;

    /// <summary>
    /// These are static and shared by every controller. Begin sets IsAnyOpen and Close clears it.
    /// </summary>
    public static bool IsAnyOpen        { get; private set; }
    public static bool IsTypingAnswer   { get; private set; }

    private UWConversationInput mOInput
    {
        get
        {
            if (mOInputField == null)
            {
                // Made on first use, so Close can reach it even before any Begin. The callback
                // keeps the static IsTypingAnswer in step with typing.
                mOInputField = new UWConversationInput(mOView, fFont, fDrawTypedAnswer,
                                                       pbTyping => IsTypingAnswer = pbTyping, true);
            }
            return mOInputField;
        }
    }

    public bool Begin(UWDataImport.DataImport pOData, UWDataImport.UWData.UWNpc pONpc, int piSlot)
    {
        if (pOData == null || pOData.Conversations == null || !pOData.Conversations.IsLoaded)
        {
            return false;
        }

        mOData = pOData;

        UWDataImport.UWData.UWConversationSession lOSession =
            new UWDataImport.UWData.UWConversationSession(pOData, pONpc, piSlot,
                                                          new UWConversationHost(),
                                                          UWDataImport.UWData.UWGameSession.Current);

        // A conversation with nothing to say — an absent persona, or a
        // character left empty — never opens its window. A script that
        // does anything but say nothing still opens.
        if (lOSession.IsFinished && lOSession.Lines.Count == 0)
        {
            mOView.End();
            return false;
        }

        if (mOGameUi == null)
        {
            mOGameUi = GetComponent<UWGameUI>();
        }

        // One narrow delivery object per open, owning both halves of the
        // conversation window: what is drawn (answers, typed text, look
        // text, trade) and the input that drives it.
        if (mORenderer == null)
        {
            mORenderer = new UWClassicConversationRenderer(transform, mOGameUi);
        }

        mOView.Begin(lOSession, pONpc, piSlot, pOData.InitialPlayer);
        mOInput.Opened();
        IsAnyOpen = true;

        mbClosing = false;
        mbEndHoldWaits = false;
        // Stored so the release or pad press that opened the talk is not also read as an answer or
        // a continue press by fReleased, fAnyInput and fPadAnyInputOpen.
        miOpenedFrame = UnityEngine.Time.frameCount;

        // Conversation mode is not an autosave quiet point: trading, the door
        // toggle and the closing lines all change state, and saving with the
        // window open would resume into a half-run conversation.
        UWGameClock.Hold("conversation");

        if (mOGameUi != null)
        {
            mOGameUi.Conversation.SetConversationFrame(true);
        }

        if (mOControlScheme == null)
        {
            mOControlScheme = GetComponentInParent<UWControlScheme>();
        }

        if (mOControlScheme != null)
        {
            mOControlScheme.IsConversationOpen = true;
        }

        mORenderer.Open(pOData, mOView);
        UWAudioService.MusicUw1?.Request(13);

        // Advance runs only after the view, renderer and clock hold are set up, so the first lines
        // are drawn onto a ready window.
        lOSession.Advance();
        fRedraw();
        return true;
    }

    // True while the end of the conversation is being played out — the
    // closing hold and the fade. A held-down answer key reads as a new press
    // to the input readers below, so the master pass must not read keys then.
    public bool IsClosing => mbClosing;

    private System.Collections.IEnumerator fCloseWithFade()
    {
        // A conversation that ended on the game's timed [PAUSE] holds that
        // line for EndHoldSeconds before the fade; anything pressed sooner
        // cuts it short. One that does not end on a timed pause waits for
        // any press.
        bool lbTimed = Session != null && Session.EndsWithTimedPause;

        mbEndHoldWaits = true;

        float lfAt = 0f;
        // Without a timed pause the loop has no time limit and ends only on a press. The yield
        // comes before the first input check, so a press on the frame the close began does not cut
        // the hold.
        while (!lbTimed || lfAt < EndHoldSeconds)
        {
            yield return null;
            if (fAnyInput())
            {
                break;
            }
            // Unscaled time, so a paused or slowed time scale does not stretch the hold or the
            // fades.
            lfAt += UnityEngine.Time.unscaledDeltaTime;
        }
        mbEndHoldWaits = false;

        UWScreenUi.ShowLoadingCover();

        // Fade to full cover over FadeSeconds, with alpha set to the elapsed time divided by
        // FadeSeconds.
        lfAt = 0f;
        while (lfAt < FadeSeconds)
        {
            UWScreenUi.SetLoadingCoverAlpha(lfAt / FadeSeconds);
            yield return null;
            lfAt += UnityEngine.Time.unscaledDeltaTime;
        }
        // The loop leaves alpha just under 1 (at 60 frames a second the last step is about 0.98),
        // so full cover is set explicitly before the window is torn down.
        UWScreenUi.SetLoadingCoverAlpha(1f);

        Close();

        // Leaving a conversation must empty the player's message orb: the
        // closing line was their last thought, not something still pending.
        if (mOInteraction == null)
        {
            mOInteraction = GetComponent<Interaction>();
        }
        if (mOInteraction != null)
        {
            mOInteraction.ResetMessages();
        }

        // Hold the world frozen across the cover's hold: the gameplay frame
        // is reopened only after the cover has passed out of it.
        if (mOControlScheme != null)
        {
            // Close just cleared this flag. Setting it again keeps the world frozen while the
            // cover fades back out, and it is cleared for good only after HideLoadingCover.
            mOControlScheme.IsConversationOpen = true;
        }

        lfAt = 0f;
        while (lfAt < FadeSeconds)
        {
            // The same ramp in reverse, from full cover back to clear over FadeSeconds.
            UWScreenUi.SetLoadingCoverAlpha(1f - lfAt / FadeSeconds);
            yield return null;
            lfAt += UnityEngine.Time.unscaledDeltaTime;
        }
        UWScreenUi.HideLoadingCover();

        if (mOControlScheme != null)
        {
            mOControlScheme.IsConversationOpen = false;
        }

        // mbClosing stays true through both fades, so IsClosing keeps the master pass off the keys
        // until the cover is gone. Once Close has run, Update returns early on the null session,
        // so a second close cannot start.
        mbClosing = false;
    }

    // Ends the open conversation at wherever its actions left it. Ending a
    // conversation never undoes what it did: a line already pushed onto the
    // player's message queue stays there to show later, and trade taken in
    // these windows is real no matter how they are left.
    public void Close()
    {
        if (mOInput.IsTyping)
        {
            mOInput.EndTyping();
        }

        UWDataImport.UWData.UWConversationSession lOSession = Session;
        if (lOSession != null)
        {
            // Anything the script left running stops with the window, and the
            // engine returns to its default reaction to NPCs.
            lOSession.Abort();
            // Trades may have moved between bags this visit; refresh the
            // cached critter so the next look/description is honest and a
            // depleted trader can re-open with an empty offer.
            fRefreshCritterAfterTalk(lOSession.Npc);
        }

        mOView.End();
        IsAnyOpen = false;

        UWGameClock.Release("conversation");
        // The level theme is picked again only after the hold is lifted.
        UWAudioService.MusicUw1?.PickLevelTheme();

        if (mOControlScheme != null)
        {
            mOControlScheme.IsConversationOpen = false;
        }

        if (mOGameUi != null)
        {
            mOGameUi.Conversation.SetConversationFrame(false);
        }

        // Everything the renderer drew in screen space goes with the
        // window; the next open draws onto a clean frame.
        if (mORenderer != null)
        {
            mORenderer.Close();
        }
    }

    // A talk may have bought, sold or traded: when the conversed-with NPC is a
    // loaded critter, have it re-read its trade state (and conditions) so
    // look/description use the NPC's current text rather than what was cached
    // before the chat.
    private static void fRefreshCritterAfterTalk(UWDataImport.UWData.UWNpc pONpc)
    {
        if (pONpc == null)
        {
            return;
        }

        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWEntityInfo lOEntity;
        if (lOLoader == null || !lOLoader.TryGetEntity(pONpc, out lOEntity) || lOEntity == null)
        {
            return;
        }

        UWCritter lOCritter = lOEntity.GetComponentInParent<UWCritter>();
        if (lOCritter != null)
        {
            lOCritter.RefreshFromData();
        }
    }

    private void Update()
    {
        // The classic renderer draws against the same settings snapshot the
        // gameplay UI uses this frame.
        mORenderer?.Tick(UWControlScheme.Ui.Policy.ConversationOnFrame);

        UWDataImport.UWData.UWConversationSession lOSession = Session;
        if (lOSession == null)
        {
            return;
        }

        // A look or price paper opening, closing, or carrying a new stack
        // re-renders the two papers.
        if (lOSession.Trade != null && lOSession.Trade.Version != mORenderer.TradeVersionShown)
        {
            mORenderer.DrawTrade(mOView);
        }

        if (mOView.IsLookTextShown && fUpdateLookPaging())
        {
            return;
        }

        // A release while look text is shown dismisses it. The release is
        // taken here rather than falling through, so it cannot also act
        // as a fresh click on the window behind it.
        bool lbPageRelease = mOView.IsLookTextShown && UWMouseButtons.LeftReleased;

        // The look text opened while the button was still down: that
        // button's release does not dismiss it.
        if (lbPageRelease && mbLookIgnoresRelease)
        {
            // The skip is used up by the first release; the next release dismisses as usual.
            mbLookIgnoresRelease = false;
            lbPageRelease        = false;
        }

        if (lbPageRelease)
        {
            // Recorded so ConsumesLeftClick still claims the click on the frame that closed the
            // look text.
            miLookTextCutFrame = UnityEngine.Time.frameCount;
        }

        if (mOView.IsLookTextShown && (mOView.IsLookTextOver(UnityEngine.Time.unscaledTime) || lbPageRelease))
        {
            mOView.EndLookText();
            UWDataImport.UWData.UWFont lOBody =
                mOData.Fonts.Get(UWDataImport.UWData.UWFonts.FontType.Amulet);
            // While the pick machine has the answers hidden they are not drawn here. The
            // hidden-state change below draws them once it is gone.
            if (lOBody != null && !mbChoicesHidden)
            {
                mORenderer.DrawChoices(mOView, lOBody);
            }
        }

        if (lbPageRelease)
        {
            // The page was our click: nothing else acts on it this frame.
            return;
        }

        if (mOInteraction == null)
        {
            mOInteraction = GetComponent<Interaction>();
        }

        // The pick machine owns the keys while it runs, and lays choices
        // of its own over the conversation's rows; the conversation's
        // are hidden and redrawn once the machine is gone.
        bool lbHidden = mOInteraction != null && mOInteraction.IsPromptActive;

        // Hiding and redrawing happen only when the state flips, not every frame.
        if (lbHidden != mbChoicesHidden)
        {
            mbChoicesHidden = lbHidden;
            if (lbHidden)
            {
                mORenderer.HideAnswers();
            }
            else
            {
                UWDataImport.UWData.UWFont lOBody =
                    mOData.Fonts.Get(UWDataImport.UWData.UWFonts.FontType.Amulet);
                if (lOBody != null)
                {
                    mORenderer.DrawChoices(mOView, lOBody);
                }
            }
        }

        if (lbHidden)
        {
            return;
        }

        if (lOSession.IsAskingText)
        {
            fUpdateTypedAnswer();
        }
        else
        {
            // Leaving a text question ends typing, so the keyboard is free again for choices and
            // presses.
            if (mOInput.IsTyping)
            {
                mOInput.EndTyping();
            }

            if (mOView.HoldPending)
            {
                if (UnityEngine.Time.unscaledTime >= mfHoldUntil || fAnyInput())
                {
                    // Recorded so IsTextWaiting still reports true on the frame the wait ended,
                    // and the press that cleared it does not act elsewhere.
                    miTextWaitEndedFrame = UnityEngine.Time.frameCount;
                    mOView.HoldOver();
                    fRedraw();
                }
            }
            else if (mOView.MorePending)
            {
                if (fAnyInput())
                {
                    miTextWaitEndedFrame = UnityEngine.Time.frameCount;
                    // Recorded for the same reason as the hold above.
                    fContinueAfterMore();
                }
            }
            else if (lOSession.IsFinished && lOSession.Choices.Count == 0)
            {
                // Update reaches this branch every frame until Close clears the session; the guard
                // starts the close coroutine only once.
                if (!mbClosing)
                {
                    mbClosing = true;

                    if (!string.IsNullOrEmpty(lOSession.Error))
                    {
                        // Surfaces the error in the log so a script that
                        // drifts off course is findable, instead of quietly
                        // ending mid-sentence.
                        UnityEngine.Debug.LogWarning("Conversation ended by an error: " + lOSession.Error);
                    }

                    StartCoroutine(fCloseWithFade());
                }
            }
            else
            {
                mOInput.StepChoicesByPad(lOSession, fChoiceRows(), UWControlScheme.Ui.ConversationHistoryRect);
                int liChoice = mOInput.ReadChoice(lOSession, UWControlScheme.Ui.Policy.ConversationChoiceKeys,
                                                  fReleased, fChoiceRows());
                // Zero or below means no answer was picked this frame.
                if (liChoice > 0)
                {
                    lOSession.Choose(liChoice);
                    fRedraw();
                }
            }
        }
    }

    // Which answer rows are on screen, as the current UI reports them.
    private IUWConversationChoiceRows fChoiceRows() => UWControlScheme.Ui.ConversationChoiceRows;

    // The rows the classic renderer is drawing right now.
    internal IUWConversationChoiceRows ClassicChoiceRows => mORenderer;

    private void fUpdateTypedAnswer()
    {
        if (mOInput.BeginTyping())
        {
            // One wait before typing counts as "both up": the answer that
            // opened the line may still be down on its first frame.
            miTypingButtonsUpFrame = -1;
        }

        string lsText = mOInput.UpdateTyping(fTypingButtonReleased);
        // Null means the reply is not finished yet. Nothing reaches the session until it is.
        if (lsText == null)
        {
            return;
        }

        Session.SupplyText(lsText);
        fRedraw();
    }

    // The typed line, laid at the column the choices use. The gathering
    // itself lives in the classic renderer, which is handed the current font.
    private void fDrawTypedAnswer()
    {
        UWDataImport.UWData.UWFont lOFont = fFont();
        if (lOFont == null)
        {
            return;
        }

        mORenderer.DrawTypedAnswer(mOView, lOFont, mOInput.TypedLines);
    }

    // Both mouse buttons have to be up once before typing, so the answer
    // that opened the line cannot be the one that ends it. A release counts
    // only on a frame after that.
    private bool fTypingButtonReleased()
    {
        if (!UWPointer.HasMouse)
        {
            return false;
        }

        // Only the first frame with both buttons up is kept. -1 means that frame has not come yet.
        if (miTypingButtonsUpFrame < 0 && !UWMouseButtons.LeftHeld && !UWMouseButtons.RightHeld)
        {
            miTypingButtonsUpFrame = UnityEngine.Time.frameCount;
        }

        // The release must come on a frame strictly after both buttons were first seen up, so a
        // press that began before typing cannot end it.
        return miTypingButtonsUpFrame >= 0
            && UnityEngine.Time.frameCount > miTypingButtonsUpFrame
            && (UWMouseButtons.LeftReleased || UWMouseButtons.RightReleased);
    }

    private bool IsKeyboardTaken => mOInput.IsKeyboardTaken;

    // A release of either mouse button, except on the frame the window
    // opened, so the activate that opened it is kept out.
    private bool fReleased()
    {
        return UWPointer.HasMouse
            && (UWMouseButtons.LeftReleased || UWMouseButtons.RightReleased)
            && miOpenedFrame != UnityEngine.Time.frameCount;
    }

    // Pad presses count while the keyboard and letter grid are free, and
    // not on the frame the window opened.
    private bool fPadAnyInputOpen
        => !IsKeyboardTaken && !UWLetterGrid.IsShown && miOpenedFrame != UnityEngine.Time.frameCount;

    /// <summary>
    /// The pad may clear a [MORE] only when no typed answer, letter grid or pick prompt holds
    /// input, and not on the frame the window opened.
    /// </summary>
    internal bool MoreTakesPad =>
        Session != null
        && fPadAnyInputOpen
        && mOView.MorePending
        && !Session.IsAskingText
        && !(mOInteraction != null && mOInteraction.IsPromptActive);

    /// <summary>
    /// True only during the wait before the fade, not during the fade itself.
    /// </summary>
    internal bool EndTakesPad =>
        mbEndHoldWaits && mbClosing && IsAnyOpen && fPadAnyInputOpen;

    // Any press at all, for the beats that wait for one before continuing:
    // a key, a pad button, or a mouse button release.
    private bool fAnyInput()
    {
        if (mOInput.AnyKeyPressed)
        {
            return true;
        }

        if (fPadAnyInputOpen && UWGamepad.AnyPressed(false))
        {
            return true;
        }

        // A mouse release, but not on the frame the window opened.
        return UWPointer.HasMouse
            && miOpenedFrame != UnityEngine.Time.frameCount
            && (UWMouseButtons.LeftReleased || UWMouseButtons.RightReleased);
    }

    // The font this script draws with, taken from the loaded data.
    private UWDataImport.UWData.UWFont fFont()
    {
        return mOData == null
            ? null
            : mOData.Fonts.Get(UWDataImport.UWData.UWFonts.FontType.Amulet);
    }

    // Rebuild the whole window from the session: history lines outrank
    // typed lines, the history reflows as new lines arrive, and the
    // choices only lay down once there is nothing left for the player
    // to read.
    private void fRedraw()
    {
        UWDataImport.UWData.UWFont lOBody = fFont();
        if (lOBody == null)
        {
            return;
        }

        UWDataImport.UWData.UWConversationView.Policy lOPolicy =
            UWDataImport.UWData.UWConversationView.Policy.For(lOBody, UWControlScheme.Ui.Policy);

        mOView.Refresh(lOBody, lOPolicy);
        mORenderer.DrawHistory(mOView, lOBody, lOPolicy);

        if (mOView.HoldPending && !mbHoldTimed)
        {
            // The deadline is set only when a hold first appears. Redraws during the same hold
            // leave mfHoldUntil alone, so they cannot push the end back.
            mfHoldUntil = UnityEngine.Time.unscaledTime + mOView.HoldSeconds;
        }
        // This goes false once the hold is over, so the next hold gets a fresh deadline.
        mbHoldTimed = mOView.HoldPending;

        bool lbWaiting = mOView.MorePending || mOView.HoldPending || mOView.PendingPicture != 0;

        // Typed lines stay on screen while the text is waiting or while there are no choices to
        // show, so a typed reply is not replaced by an empty answer area.
        if (mOInput.TypedLines.Count > 0 && (lbWaiting || (Session != null && Session.Choices.Count == 0)))
        {
            mORenderer.DrawTypedLines(lOBody, mOInput.TypedLines);
        }
        else if (lbWaiting)
        {
            mORenderer.HideAnswers();
        }
        else
        {
            // Once there are answers to offer, the typed lines give way.
            if (Session != null && Session.Choices.Count > 0)
            {
                // Cleared only when choices exist, so a conversation that ends right after a typed
                // reply keeps showing it.
                mOInput.TypedLines.Clear();
            }
            mORenderer.DrawChoices(mOView, lOBody);
        }
    }

    // Carry on from a [MORE]: the wait ends and the following run-up lays
    // down, ending the conversation or offering choices as its shape says
    // and revealing any inline pictures the text called for along the way.
    private void fContinueAfterMore()
    {
        mOView.ContinueAfterMore();
        fRedraw();
    }

    public void ShowLookText(string psText)
    {
        UWDataImport.UWData.UWFont lOBody = fFont();
        if (lOBody == null || string.IsNullOrEmpty(psText) || mORenderer == null)
        {
            return;
        }

        fStartOrJoinLook(psText);
        mOLookLines.AddRange(UWDataImport.UWData.UWConversationView.LookLines(lOBody, psText));
        fDrawLook();
    }

    // Look copy that may be longer than one screen. psLeading shows
    // above the [MORE]: the trade offer under a bought object.
    public void ShowLookPaged(string psText, params string[] psLeading)
    {
        UWDataImport.UWData.UWFont lOBody = fFont();
        if (lOBody == null || string.IsNullOrEmpty(psText) || mORenderer == null)
        {
            return;
        }

        // The stored text keeps every part, leading lines included.
        string lsAll = psText;
        if (psLeading != null)
        {
            // Walking backwards while prepending keeps the given order. Leading {"A", "B"} with
            // text "T" gives "A\nB\nT". Empty leading strings are skipped.
            for (int i = psLeading.Length - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(psLeading[i]))
                {
                    lsAll = psLeading[i] + "\n" + lsAll;
                }
            }
        }

        fStartOrJoinLook(lsAll);

        if (psLeading != null)
        {
            // Leading lines go straight onto the first page. Only psText is split into pages
            // below.
            foreach (string ls in psLeading)
            {
                if (!string.IsNullOrEmpty(ls))
                {
                    mOLookLines.AddRange(
                        UWDataImport.UWData.UWConversationView.LookLines(lOBody, ls));
                }
            }
        }

        // Modern mode shows the whole description as one screen.
        if (UWControlScheme.IsModern)
        {
            mOLookLines.AddRange(
                UWDataImport.UWData.UWConversationView.LookLines(lOBody, psText));
            fDrawLook();
            return;
        }

        mOLookPending.AddRange(
            UWDataImport.UWData.UWConversationView.LookLines(lOBody, psText));
        // Kept for LastLineJoinsPage, which judges against the paged text alone, not the leading
        // lines.
        msPagedLookText = psText;
        fNextLookPage();
    }

    // A second Look call in the same frame is one more message the same
    // press produced, laid as its own paragraph below the first. One the
    // display has outlived is the start of a new reading afterwards.
    private void fStartOrJoinLook(string psText)
    {
        // A new reading starts when this is a different frame, nothing is stored yet, or the
        // previous look text is no longer shown. Any of these drops the old lines and pending
        // pages.
        if (miLookFrame != UnityEngine.Time.frameCount
            || msLookText == null
            || !mOView.IsLookTextShown)
        {
            mOLookLines.Clear();
            mOLookPending.Clear();
            mbLookPageRelease = false;
            msLookText        = psText;
            // A button still held when the look text opens must not end
            // it on its release.
            mbLookIgnoresRelease = UWMouseButtons.LeftHeld;
        }
        else
        {
            // A same-frame join appends without clearing, so both messages share one display.
            msLookText = msLookText + "\n" + psText;
        }
        miLookFrame = UnityEngine.Time.frameCount;
    }

    private string msLookText;

    /// <summary>
    /// The look window's body measure in lines.
    /// </summary>
    private int fLookCapacity()
    {
        return UWDataImport.UWData.UWMessageLogModel.CapacityOf(fFont(), 30);
    }

    private void fNextLookPage()
    {
        int liAbove = UWDataImport.UWData.UWMessageLogModel.LinesAboveMore(fLookCapacity());
        // Each page takes at most LinesAboveMore lines, leaving the line under them for the
        // [MORE].
        for (int i = 0; i < liAbove && mOLookPending.Count > 0; i++)
        {
            mOLookLines.Add(mOLookPending[0]);
            mOLookPending.RemoveAt(0);
        }
        // A single remaining line that joins the page is shown on it
        // rather than on a page of its own.
        if (mOLookPending.Count == 1
            && UWDataImport.UWData.UWMessageLogModel.LastLineJoinsPage(msPagedLookText, mOLookPending[0]))
        {
            mOLookLines.Add(mOLookPending[0]);
            mOLookPending.RemoveAt(0);
        }
        miLookPageFrame = UnityEngine.Time.frameCount;

        // The last page, turned to by a later press, waits for the
        // buttons to be released before anything else reads them.
        if (mOLookPending.Count == 0 && miLookFrame != UnityEngine.Time.frameCount)
        {
            mbLookPageRelease = true;
        }

        fDrawLook();
    }

    private void fDrawLook()
    {
        UWDataImport.UWData.UWFont lOBody = fFont();
        if (lOBody == null)
        {
            return;
        }

        // Paged windows reserve a line under the look text for the [MORE].
        int liCapacity = fLookCapacity();
        bool lbMore     = mOLookPending.Count > 0;
        int liShow      = lbMore ? UWDataImport.UWData.UWMessageLogModel.LinesAboveMore(liCapacity) : liCapacity;

        System.Collections.Generic.List<string> loLines =
            new System.Collections.Generic.List<string>();
        for (int i = System.Math.Max(0, mOLookLines.Count - liShow); i < mOLookLines.Count; i++)
        {
            loLines.Add(mOLookLines[i]);
        }
        if (lbMore)
        {
            loLines.Add("[MORE]");
        }

        mORenderer.DrawLookText(lOBody, loLines, lbMore);

        // The caption is refreshed here too: a join or a page turn moves
        // the time the display stays up.
        mOView.ShowLookText(msLookText, UnityEngine.Time.unscaledTime);
    }

    // The page's own screen reaction, ahead of the answer-dismiss path
    // above: a page that was just laid down waits out its own frame so
    // the click that produced it cannot pass it, and once the last
    // page is shown the button's release turns this off. True while
    // look paging owns the screen.
    private bool fUpdateLookPaging()
    {
        if (mOLookPending.Count == 0)
        {
            // The last page waits until both buttons are up. Still true
            // on that frame, so the release is not read a second time to
            // dismiss.
            if (mbLookPageRelease)
            {
                if (!UWMouseButtons.LeftHeld && !UWMouseButtons.RightHeld)
                {
                    mbLookPageRelease = false;
                    return true;
                }
                // Still true here, so the last page keeps the screen until both buttons are up.
                return mbLookPageRelease;
            }
            return false;
        }

        // The page was laid down this frame.
        if (UnityEngine.Time.frameCount == miLookPageFrame)
        {
            return true;
        }

        // Keys can turn the page only while the typed-answer input does not hold the keyboard.
        if (UWPageInput.TryConfirm(!IsKeyboardTaken))
        {
            fNextLookPage();
        }

        // Returning true while pages remain keeps Update away from the dismiss and answer paths.
        return true;
    }

    // True while this conversation's window has the player's input: a
    // [MORE] or hold waiting to be cleared, look text paging, or the frame
    // on which such a wait ended.
    public bool IsTextWaiting =>
        IsAnyOpen
        && mOView != null
        && (mOView.MorePending
            || mOView.HoldPending
            || IsLookPaging
            || miTextWaitEndedFrame == UnityEngine.Time.frameCount);

    // True while longer look copy is paging.
    public bool IsLookPaging => mOView.IsLookTextShown
                                && (mOLookPending.Count > 0 || mbLookPageRelease);

    // True while the open conversation's window has the left button: a look
    // screen waiting for a click, or the click that ended one this frame.
    public bool ConsumesLeftClick =>
        mOView.IsLookTextShown || miLookTextCutFrame == UnityEngine.Time.frameCount;

    // Data slot index of a trade paper at a screen point, or -1.
    public int GetPlayerTradeSlotAt(UnityEngine.Vector2 pOScreenPosition)
    {
        return fGetTradeSlotAt(pOScreenPosition, false);
    }

    public int GetNpcTradeSlotAt(UnityEngine.Vector2 pOScreenPosition)
    {
        return fGetTradeSlotAt(pOScreenPosition, true);
    }

    private int fGetTradeSlotAt(UnityEngine.Vector2 pOScreenPosition, bool pbNpc)
    {
        if (Session == null || mORenderer == null)
        {
            return -1;
        }

        float lfX, lfY;
        // A point the renderer cannot map back to the layout gives -1, as does a closed
        // conversation above.
        if (!mORenderer.TryGetOriginalPoint(pOScreenPosition, out lfX, out lfY))
        {
            return -1;
        }

        return UWDataImport.UWData.UWConversationLayout.TradeSlotAt(pbNpc, lfX, lfY);
    }
}
