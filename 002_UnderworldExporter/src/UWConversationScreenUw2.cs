/*
 * Runs a conversation screen: it builds the 320x200 panel's images once, opens a
 * UWConversationSession for a partner, and then, from Tick each frame, works through pending
 * pictures, holds, MORE prompts, look texts, typed answers, trade slots and choices in a fixed
 * order until the session ends and the screen fades out. UWConversationView turns the session's
 * text into visible history and answer lines, and fRedraw rasterises them into the History and
 * Answers images with palette colours chosen by role. The trade slots are redrawn whenever the
 * session's trade Version changes. Pointer presses on the slots are followed across frames, either
 * to toggle a mark or to lift an item. Positions are in the panel's own pixels and are converted
 * through mOFrame. The open instance is published through the static Current and IsOpen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

public sealed class UWConversationScreenUw2 : MonoBehaviour
{
    /// <summary>
    /// Height in panel pixels of the background piece; the bottom strip is cut from its last 34
    /// rows.
    /// </summary>
    private const int ScreenHeight = 200;
    private UWDataImport.DataImport mOData;
    private RectTransform mOFrame;
    /// <summary>
    /// Null whenever no conversation is running; Tick does nothing while it is null.
    /// </summary>
    private UWConversationSession mOSession;
    private UWNpc mOPartner;
    /// <summary>
    /// Cache of speaker faces by picture code, filled by SpeakerPortrait. A null result is cached
    /// as well, so a missing face is not looked up again.
    /// </summary>
    private readonly Dictionary<int, Texture2D> mOSpeakerHeads = new Dictionary<int, Texture2D>();
    private readonly UWConversationView mOView = new UWConversationView();
    private RawImage mONpcPortrait;
    private RawImage mOPlayerPortrait;
    private RawImage mONpcName;
    private RawImage mOPlayerName;
    private RawImage mOHistory;
    private RawImage mOAnswers;
    /// <summary>
    /// Every image the screen builds. A non-empty list also marks the screen as built, and Open and
    /// fClose switch the whole list on and off.
    /// </summary>
    private readonly List<RawImage> mOPieces = new List<RawImage>();
    /// <summary>
    /// Three stacked scroll-edge images per side, and all three take the same picture for the
    /// view's current EdgeFrame.
    /// </summary>
    private readonly RawImage[] mOLeftEdges = new RawImage[3];
    private readonly RawImage[] mORightEdges = new RawImage[3];
    private readonly Dictionary<int, Texture2D> mOEdgePictures = new Dictionary<int, Texture2D>();
    /// <summary>
    /// Scratch list, refilled before each draw of the history, answers, typed text or look text.
    /// </summary>
    private readonly List<string> mOLines = new List<string>();
    private readonly List<UWConversationLayout.RoleEnum> mORoles = new List<UWConversationLayout.RoleEnum>();
    /// <summary>
    /// For each wrapped answer row from the top, the 1-based choice it belongs to; fClassicChoiceAt
    /// and fClassicChoiceRects read it.
    /// </summary>
    private readonly List<int> mOAnswerOfRow = new List<int>();
    /// <summary>
    /// Indices 0 to 5 are the partner's trade slots and 6 to 11 the player's, and the counts and
    /// marks use the same indices.
    /// </summary>
    private readonly RawImage[] mOSlots = new RawImage[12];
    private readonly RawImage[] mOCounts = new RawImage[12];
    private readonly RawImage[] mOMarks = new RawImage[12];
    private readonly Dictionary<int, Texture2D> mOItemPictures = new Dictionary<int, Texture2D>();
    private Texture2D mOMarkOn;
    private Texture2D mOMarkOff;
    /// <summary>
    /// Trade version last drawn. The value -1 never matches a trade, so the first Tick after Open
    /// draws the slots.
    /// </summary>
    private int miTradeVersion = -1;
    /// <summary>
    /// Slot whose left press is being followed, or -1. mbPressedPlayer and mOPressedAt describe
    /// that press.
    /// </summary>
    private int miPressedSlot = -1;
    private bool mbPressedPlayer;
    private Vector2 mOPressedAt;
    /// <summary>
    /// Set by a left press that lands on a trade slot, so that its later release does not also
    /// count as a modern drop.
    /// </summary>
    private bool mbTradePressHeld;
    /// <summary>
    /// Frame on which both mouse buttons were first seen up after opening, or -1 until then.
    /// </summary>
    private int miButtonsUpFrame = -1;
    /// <summary>
    /// Frame on which the current look text started; lines given on that same frame join it.
    /// </summary>
    private int miLookFrame = -1;
    private readonly List<string> mOLookLines = new List<string>();
    private readonly List<string> mOLookPending = new List<string>();
    private int miLookPageFrame = -1;
    private static UWConversationScreenUw2 msOCurrent;

    public static bool IsOpen { get; private set; }
    public static bool IsTyping { get; private set; }
    public static UWConversationScreenUw2 Current => msOCurrent;
    public static bool IsModern => UWGameScreenUw2.IsModernScheme;

    public UWDataImport.DataImport Data => mOData;
    public UWConversationView View => mOView;

    public int PortraitVersion
    {
        get;
        private set;
    }

    /// <summary>
    /// Reads back whatever texture the portrait image holds; PortraitVersion tells callers when
    /// that texture has changed.
    /// </summary>
    public Texture2D PortraitPicture(bool pbPlayer) => (pbPlayer ? mOPlayerPortrait : mONpcPortrait).texture as Texture2D;

    /// <summary>
    /// Resolves a picture code to a face. Codes 1 to 255 are NPC_Head entries one lower, and codes
    /// of 256 and above are Random_Picture entries 256 lower. Any code that finds nothing falls
    /// back to Random_Picture 0. For example, code 260 gives Random_Picture 4, and code 0 skips the
    /// head lookup and goes straight to Random_Picture 0.
    /// </summary>
    public Texture2D SpeakerPortrait(int piPicture)
    {
        if (mOSpeakerHeads.TryGetValue(piPicture, out Texture2D lOPortrait))
        {
            return lOPortrait;
        }
        bool lbNpc = piPicture < 256;
        lOPortrait = lbNpc && piPicture > 0
            ? fOpaque(UWTexture.TextureTypes.NPC_Head, piPicture - 1)
            : null;
        if (lOPortrait == null)
        {
            lOPortrait = fOpaque(UWTexture.TextureTypes.Random_Picture, lbNpc ? 0 : (piPicture - 256))
                ?? fOpaque(UWTexture.TextureTypes.Random_Picture, 0);
        }
        mOSpeakerHeads[piPicture] = lOPortrait;
        return lOPortrait;
    }

    public Texture2D ItemPicture(int piId) => fItemPicture(piId);

    private UWConversationInput mOInputField;
    /// <summary>
    /// Created on first use. It is handed the view, a font getter, the redraw for typed text and a
    /// setter for the static IsTyping.
    /// </summary>
    private UWConversationInput mOInput =>
        mOInputField ??= new UWConversationInput(mOView, () => fFont, fDrawTyped, b => IsTyping = b, false);
    private bool mbClosing;
    private int miOpenedFrame;

    /// <summary>
    /// The palette font, or null when the data has no fonts. Drawing methods return early on null.
    /// </summary>
    private UWFont fFont => mOData.Fonts == null ? null : mOData.Fonts.Get(UWFonts.FontType.PALETTE_FONT);

    /// <summary>
    /// A new policy on each read. MORE pauses are used only in the classic scheme, the wrap width
    /// of 193 matches the history drawn by fRedraw, and up to 13 lines are kept.
    /// </summary>
    private static UWConversationView.Policy fPolicy =>
        new UWConversationView.Policy
        {
            PauseForMore = !IsModern,
            PauseAtPageMarks = true,
            WrapWidth = 193,
            LinesCapacity = 13,
            HoldBeforePartner = true
        };

    /// <summary>
    /// Starts a conversation. It returns false, without building or showing anything, when the new
    /// session is already finished and has produced no lines. Otherwise the per-open state is
    /// reset, the portraits, names and edges are shown, and the session is advanced once before the
    /// first redraw.
    /// </summary>
    public bool Open(UWDataImport.DataImport pOData, RectTransform pOFrame, UWNpc pONpc, int piSlot)
    {
        mOData = pOData;
        mOFrame = pOFrame;
        UWConversationSession lOSession = new UWConversationSession(pOData, pONpc, piSlot,
            new UWConversationHostUw2(), UWGameSession.Current);
        if (lOSession.IsFinished && lOSession.Lines.Count == 0)
        {
            return false;
        }
        // Building happens only after the session is known to have content, so an empty
        // conversation never creates the images.
        fEnsureBuilt();

        mOSession = lOSession;
        mOPartner = pONpc;
        mOView.Begin(lOSession, pONpc, piSlot, null);
        IsOpen = true;
        msOCurrent = this;
        UWAudioService.MusicUw2?.Walking(0, true);
        mbClosing = false;
        miOpenedFrame = Time.frameCount;
        // The -1 values force a fresh trade draw, clear any followed slot press, and make
        // fButtonReleased wait to see both buttons up again.
        miTradeVersion = -1;
        miPressedSlot = -1;
        miButtonsUpFrame = -1;
        mOInput.Opened();
        foreach (RawImage lOPiece in mOPieces)
        {
            lOPiece.gameObject.SetActive(true);
        }
        // With no NPC object, the slot number is used as the face code and the class falls back to
        // 0; otherwise the NPC's own face code and the low six bits of its ID are used.
        fShowPartner(pONpc != null ? pONpc.NPCwhoami : piSlot, pONpc != null ? pONpc.ID & 63 : 0);
        fShowNames();
        fApplyEdges();
        lOSession.Advance();
        fRedraw();
        return true;
    }

    /// <summary>
    /// The per-frame step. Each stage that is waiting for the player returns early, so only one of
    /// MORE, a picture switch, a hold, a look text, typing or choosing handles input on any frame.
    /// The trade slots are read only once no MORE prompt or hold is waiting.
    /// </summary>
    public void Tick()
    {
        if (mOSession == null || mbClosing)
        {
            return;
        }
        // Redraws the slots whenever the trade has changed, before any early return below, so the
        // slots stay current even while text is waiting.
        if (mOSession.Trade != null && mOSession.Trade.Version != miTradeVersion)
        {
            fDrawTrade();
        }
        // In the modern scheme a pending MORE is shown as a look text reading "[MORE]". Confirming
        // it removes that text and releases the next part.
        if (IsModern && mOView.MorePending)
        {
            if (!mOView.IsLookTextShown)
            {
                mOView.ShowLookText("[MORE]", Time.unscaledTime);
            }
            if (fAnyInput() || (MoreTakesPad && UWGamepad.AnyPressed(false)))
            {
                mOView.EndLookText();
                mOView.ContinueAfterMore();
                fRedraw();
            }
            return;
        }
        // Each queued picture switch is applied and the panels are redrawn; the loop runs until
        // the view reports none pending.
        while (mOView.PendingPicture != 0)
        {
            fSwitchPicture(mOView.PendingPicture);
            mOView.PictureShown();
            fRedraw();
        }
        if (mOView.HoldPending)
        {
            // A hold ends on its own once mfHoldUntil, set in fRedraw, has passed, or earlier on
            // any confirming input.
            if (Time.unscaledTime >= mfHoldUntil || fAnyInput() || (MoreTakesPad && UWGamepad.AnyPressed(false)))
            {
                mOView.HoldOver();
                fRedraw();
            }
            return;
        }
        // Paging is checked before fUpdateTrade, so that a press used to turn a page is not also
        // taken as a trade press.
        if (mOView.IsLookTextShown && IsLookPaging)
        {
            if (fUpdateLookPaging())
            {
                return;
            }
        }
        fUpdateTrade();
        if (mOView.IsLookTextShown)
        {
            if (fUpdateLookPaging())
            {
                return;
            }
            // A left release dismisses the look text, except the first release of a button that
            // was already held when the text opened.
            bool lbLook = UWMouseButtons.LeftReleased;
            if (lbLook && mbLookIgnoresRelease)
            {
                mbLookIgnoresRelease = false;
                lbLook = false;
            }
            if (mOView.IsLookTextOver(Time.unscaledTime) || lbLook)
            {
                mOView.EndLookText();
                fRedraw();
            }
            return;
        }
        if (mOSession.IsAskingText)
        {
            fUpdateTyping();
            return;
        }
        if (mOView.MorePending)
        {
            if (fAnyInput() || (MoreTakesPad && UWGamepad.AnyPressed(false)))
            {
                mOView.ContinueAfterMore();
                fRedraw();
            }
            return;
        }
        // The session has ended with nothing left to choose; mbClosing stops further Tick work
        // while the fade coroutine runs.
        if (mOSession.IsFinished && mOSession.Choices.Count == 0)
        {
            mbClosing = true;
            if (!string.IsNullOrEmpty(mOSession.Error))
            {
                Debug.LogWarning("Conversation ended by an error: " + mOSession.Error);
            }
            StartCoroutine(fCloseWithFade());
            return;
        }
        // The modern overlay supplies its own choice rectangles; the classic scheme uses the rows
        // laid out by fRedraw.
        IUWConversationChoiceRows lORows = IsModern
            ? (IUWConversationChoiceRows)UWModernConversation.Instance
            : mOClassicRows;
        mOInput.StepChoicesByPad(mOSession, lORows,
            IsModern ? UWControlScheme.Ui.ConversationHistoryRect : default);
        int liChosen = mOInput.ReadChoice(mOSession,
            IsModern ? UWControlScheme.Ui.Policy.ConversationChoiceKeys : 5,
            fButtonReleased, lORows);
        // A value of zero or below means no choice was made this frame.
        if (liChosen <= 0)
        {
            return;
        }
        mOSession.Choose(liChosen);
        fRedraw();
    }

    /// <summary>Any confirming input, a key or a button let go.</summary>
    private bool fAnyInput()
    {
        if (mOInput.AnyKeyPressed)
        {
            return true;
        }
        return fButtonReleased();
    }

    // The pad may answer these two prompts only while the keyboard and the letter picker
    // do not hold the input.
    internal bool MoreTakesPad =>
        mOSession != null && mOView != null && (mOView.MorePending || mOView.HoldPending) &&
        !mOSession.IsAskingText && !IsKeyboardTaken && !UWLetterGrid.IsShown && miOpenedFrame != Time.frameCount;

    /// <summary>
    /// True only while fCloseWithFade waits on the last text.
    /// </summary>
    internal bool EndTakesPad =>
        mbEndHoldWaits && mbClosing && IsOpen && !IsKeyboardTaken && !UWLetterGrid.IsShown;


    // The classic choices, one rectangle per choice over its answer rows, from 16 to 224.
    private sealed class ClassicRows : IUWConversationChoiceRows
    {
        private readonly UWConversationScreenUw2 mOScreen;
        public ClassicRows(UWConversationScreenUw2 pOScreen) { mOScreen = pOScreen; }
        public void GetChoiceRects(List<Rect> pORects) { pORects.Clear(); mOScreen.fClassicChoiceRects(pORects); }
        public int ChoiceAt(Vector2 pOPointer) => mOScreen.fClassicChoiceAt(pOPointer);
    }
    private ClassicRows mOClassicRowsField;
    private ClassicRows mOClassicRows => mOClassicRowsField ??= new ClassicRows(this);

    /// <summary>
    /// Walks the rows from the top and emits one rectangle each time the choice number changes. The
    /// extra pass at Count, with choice 0, closes the last run. Example: rows mapped 1,1,2 give
    /// choice 1 from y 31 down to 19, then choice 2 from 19 down to 13.
    /// </summary>
    private void fClassicChoiceRects(List<Rect> pORects)
    {
        if (mOFrame == null)
        {
            return;
        }
        int liChoice = 0, liFirst = 0;
        for (int liRow = 0; liRow <= mOAnswerOfRow.Count; liRow++)
        {
            int liHere = liRow < mOAnswerOfRow.Count ? mOAnswerOfRow[liRow] : 0;
            if (liHere == liChoice)
            {
                continue;
            }
            if (liChoice > 0)
            {
                pORects.Add(fScreenRect(16, 30 - liRow * 6 + 1, 224, 30 - liFirst * 6 + 1));
            }
            liChoice = liHere;
            liFirst = liRow;
        }
    }

    /// <summary>
    /// Arguments are panel pixels with y counted from the bottom. Subtracting 160 and 100 moves
    /// them to the frame's centred local origin, and the min and max keep the rectangle valid
    /// whichever way the frame is transformed.
    /// </summary>
    private Rect fScreenRect(int piLeft, int piBottom, int piRight, int piTop)
    {
        Vector2 lOA = RectTransformUtility.WorldToScreenPoint(null,
            mOFrame.TransformPoint(new Vector3(piLeft - 160f, piBottom - 100f, 0f)));
        Vector2 lOB = RectTransformUtility.WorldToScreenPoint(null,
            mOFrame.TransformPoint(new Vector3(piRight - 160f, piTop - 100f, 0f)));
        return Rect.MinMaxRect(Mathf.Min(lOA.x, lOB.x), Mathf.Min(lOA.y, lOB.y),
            Mathf.Max(lOA.x, lOB.x), Mathf.Max(lOA.y, lOB.y));
    }

    /// <summary>A button let go, counted only once both buttons have been seen up on an earlier
    /// frame.</summary>
    private bool fButtonReleased()
    {
        Mouse lOMouse = Mouse.current;
        if (miButtonsUpFrame < 0 && (lOMouse == null || (!UWPointer.Held(lOMouse.leftButton) && !UWPointer.Held(lOMouse.rightButton))))
        {
            miButtonsUpFrame = Time.frameCount;
        }
        return miButtonsUpFrame >= 0 && Time.frameCount > miButtonsUpFrame
            && (UWMouseButtons.LeftReleased || UWMouseButtons.RightReleased);
    }

    private bool IsKeyboardTaken => mOInput.IsKeyboardTaken;

    /// <summary>
    /// Only the answer band x 16 to 223 and y 1 to 30 can hit a choice. Example: y 30 is row 0 and
    /// y 24 is row 1, and a row beyond the laid-out answers returns 0.
    /// </summary>
    private int fClassicChoiceAt(Vector2 pOPointer)
    {
        if (!fPoint(pOPointer, out int liX, out int liY))
        {
            return 0;
        }
        if (liX < 16 || liX > 223 || liY < 1 || liY > 30)
        {
            return 0;
        }
        // Rows are six pixels tall and count from the top.
        int liRow = (30 - liY) / 6;
        return liRow < mOAnswerOfRow.Count ? mOAnswerOfRow[liRow] : 0;
    }

    /// <summary>
    /// Typing starts or continues each frame. A non-null result is the finished text, and the
    /// session takes it before the panels are redrawn.
    /// </summary>
    private void fUpdateTyping()
    {
        mOInput.BeginTyping();
        string lsTyped = mOInput.UpdateTyping(fButtonReleased);
        if (lsTyped == null)
        {
            return;
        }
        mOSession.SupplyText(lsTyped);
        fRedraw();
    }

    /// <summary>
    /// Shows the lines typed so far followed by the current answer line, in the answers area, with
    /// no roles.
    /// </summary>
    private void fDrawTyped()
    {
        mOLines.Clear();
        mOLines.AddRange(mOInput.TypedLines);
        mOLines.Add(mOView.TypedAnswerLine);
        fDrawLines(mOAnswers, mOLines, null, 302);
    }

    /// <summary>Draws the history and the answers.</summary>
    private void fRedraw()
    {
        UWFont lOFont = fFont;
        if (lOFont == null)
        {
            return;
        }
        mOView.Refresh(lOFont, fPolicy);
        // The hold deadline is renewed on every redraw from the view's current hold length.
        mfHoldUntil = Time.unscaledTime + mOView.HoldSeconds;
        mOView.VisibleHistory(fPolicy, mOLines, mORoles);
        if (mOView.RollEdges(mOLines))
        {
            fApplyEdges();
        }
        fDrawLines(mOHistory, mOLines, mORoles, 193);

        mOAnswerOfRow.Clear();
        mOLines.Clear();
        if (!mOView.MorePending && mOView.PendingPicture == 0 && !mOView.HoldPending)
        {
            // Each choice is wrapped to 302 pixels, and every resulting row is tagged with the
            // choice's 1-based number for the pointer hit tests.
            for (int liChoice = 0; liChoice < mOSession.Choices.Count; liChoice++)
            {
                List<string> lORows = UWTextLayout.WrapText(lOFont,
                    UWConversationLayout.FormatChoice(liChoice, mOSession.Choices[liChoice]),
                    302);
                mOLines.AddRange(lORows);
                foreach (string _ in lORows)
                {
                    mOAnswerOfRow.Add(liChoice + 1);
                }
            }
        }
        // Once answers are shown, the previously typed lines are dropped; with no answers they
        // stay on screen.
        if (mOLines.Count > 0)
        {
            mOInput.TypedLines.Clear();
        }
        else
        {
            mOLines.AddRange(mOInput.TypedLines);
        }
        fDrawLines(mOAnswers, mOLines, null, 302);
    }

    /// <summary>
    /// An empty list hides the image. Any roles list must be at least as long as the lines. Without
    /// one, each line takes the default role's ink.
    /// </summary>
    private void fDrawLines(RawImage pOImage, List<string> pOLines, List<UWConversationLayout.RoleEnum> pORoles, int piWidth)
    {
        if (pOLines.Count == 0)
        {
            UWTextLabel.Hide(pOImage);
            return;
        }
        Color32[] lOColours = new Color32[pOLines.Count];
        for (int liLine = 0; liLine < lOColours.Length; liLine++)
        {
            lOColours[liLine] = fPalette(fInk(pORoles != null ? pORoles[liLine] : 0));
        }
        UWTextLabel.Get(pOImage).SetText(fFont, pOLines, piWidth, lOColours,
            UWTextRaster.ColoursEnum.PerLine, false, FilterMode.Point, false, FontStyle.Normal, -0.5f, 0f);
    }

    /// <summary>
    /// Maps a role to a palette index of the conversation screen; any other role gets 117.
    /// </summary>
    private static int fInk(UWConversationLayout.RoleEnum peRole)
    {
        switch (peRole)
        {
            case UWConversationLayout.RoleEnum.Npc: return 104;
            case UWConversationLayout.RoleEnum.Player: return 1;
            case UWConversationLayout.RoleEnum.Ui: return 18;
            default: return 117;
        }
    }

    /// <summary>
    /// The colour is looked up in the conversation screen's palette, then passed through the
    /// colour-vision adjustment.
    /// </summary>
    private Color32 fPalette(int piIndex)
    {
        Color32 lOColour = UWScreenUi.GetColour(mOData.Palettes,
            UWScreensUw2.PaletteOf(UWScreensUw2.ScreenEnum.Conversation), piIndex);
        return UWColourVision.Apply(lOColour);
    }

    private void fApplyEdges()
    {
        for (int liPiece = 0; liPiece < 3; liPiece++)
        {
            UWScreenUi.SetTexture(mOLeftEdges[liPiece], fEdge(UWScrollEdgeRules.GetConversationLeftImage(mOView.EdgeFrame)));
            UWScreenUi.SetTexture(mORightEdges[liPiece], fEdge(UWScrollEdgeRules.GetConversationRightImage(mOView.EdgeFrame)));
        }
    }

    /// <summary>
    /// Decoration pictures are uploaded once per index and reused by every edge image.
    /// </summary>
    private Texture2D fEdge(int piPicture)
    {
        if (!mOEdgePictures.TryGetValue(piPicture, out Texture2D lOEdge))
        {
            lOEdge = fOpaque(UWTexture.TextureTypes.Decorations, piPicture);
            mOEdgePictures[piPicture] = lOEdge;
        }
        return lOEdge;
    }

    /// <summary>
    /// The player's name comes from the save's player record, else "Avatar". It is right-aligned so
    /// it ends at x 164 by measuring its width first. The body portrait changes only when a player
    /// file exists.
    /// </summary>
    private void fShowNames()
    {
        UWFont lOFont = fFont;
        UWPlayerFile lOFile = UWGameSession.Current?.PlayerFileUw2;
        string lsPlayer = lOFile != null ? UWPlayerRecordUw2.Name(lOFile) : "Avatar";
        Color32 lOInk = fPalette(199);
        // Without a font nothing is drawn, and the names shown stay as they were.
        if (lOFont == null)
        {
            return;
        }
        // The partner's name starts at 71, the player's ends at 164.
        // The names are kept so they can be read back.
        ShownPartnerName = mOView.PartnerName;
        ShownPlayerName = lsPlayer;
        fShowName(mONpcName, mOView.PartnerName, 71, lOInk, lOFont);
        int liWidth = lOFont.MeasureText(lsPlayer, 0, 0);
        fShowName(mOPlayerName, lsPlayer, 164 - liWidth, lOInk, lOFont);
        if (lOFile != null)
        {
            fSetPicture(mOPlayerPortrait, UWTexture.TextureTypes.Body_Picture, UWPlayerRecordUw2.BodyPortrait(lOFile));
        }
    }

    /// <summary>
    /// An empty name hides the label. Otherwise the label is sized to the text and only its x
    /// position changes.
    /// </summary>
    private static void fShowName(RawImage pOImage, string psName, int piLeft, Color32 pOInk, UWFont pOFont)
    {
        if (string.IsNullOrEmpty(psName))
        {
            UWTextLabel.Hide(pOImage);
            return;
        }
        UWTextLabel.Get(pOImage).SetLine(pOFont, psName, UWTextRaster.TightWidth(pOFont, psName), pOInk, false, FilterMode.Point, FontStyle.Normal, -0.5f, 0f);
        RectTransform lORect = pOImage.rectTransform;
        lORect.anchoredPosition = new Vector2(piLeft, lORect.anchoredPosition.y);
    }

    /// <summary>The NPC's own face, else the face of its class, else the first class face.</summary>
    private void fShowPartner(int piWhoami, int piClass)
    {
        // A face code of 0 or below skips the own-face lookup.
        if (piWhoami > 0 && fSetPicture(mONpcPortrait, UWTexture.TextureTypes.NPC_Head, piWhoami - 1))
        {
            return;
        }
        if (!fSetPicture(mONpcPortrait, UWTexture.TextureTypes.Random_Picture, piClass))
        {
            fSetPicture(mONpcPortrait, UWTexture.TextureTypes.Random_Picture, 0);
        }
    }

    /// <summary>A picture below 256 switches the partner's face and name, one above it shows a
    /// class face.</summary>
    private void fSwitchPicture(int piWhich)
    {
        // Example: code 300 shows class face 44 and keeps the current name, while code 12 shows
        // head 11 and reads the name from text block 7.
        int liCode = piWhich;
        if (liCode < 256)
        {
            fShowPartner(liCode, 0);
            ShownPartnerName = UWText.Block(mOData, 7,
                UWConversations.GetPartnerNameIndex(liCode), string.Empty);
            if (fFont != null)
            {
                fShowName(mONpcName, ShownPartnerName,
                    71, fPalette(199), fFont);
            }
        }
        else
        {
            fShowPartner(0, liCode - 256);
        }
    }

    /// <summary>A texture of the data as an opaque picture, or null when it has none.</summary>
    private Texture2D fOpaque(UWTexture.TextureTypes peType, int piIndex)
    {
        UWTexture lOTexture = mOData.Textures?.Find(peType, piIndex);
        if (lOTexture == null || lOTexture.IsEmptyEntry || lOTexture.PaletteIndices == null
            || lOTexture.Width <= 0 || lOTexture.Height <= 0)
        {
            return null;
        }
        byte[] lOUpload = UWUploadPixels.FromTextureWhole(lOTexture, UWColourVision.Filter, false);
        return UWTextureFactory.Upload(lOUpload, lOTexture.Width, lOTexture.Height,
            FilterMode.Point, TextureWrapMode.Clamp,
            "UW2 conversation " + peType + " " + piIndex, false);
    }

    /// <summary>
    /// The previous texture is destroyed only when a replacement exists, so a failed lookup leaves
    /// the old picture in place. PortraitVersion counts every successful change.
    /// </summary>
    private bool fSetPicture(RawImage pOImage, UWTexture.TextureTypes peType, int piIndex)
    {
        Texture2D lOOld = pOImage.texture as Texture2D;
        Texture2D lONew = fOpaque(peType, piIndex);
        if (lONew == null)
        {
            return false;
        }
        if (lOOld != null)
        {
            Object.Destroy(lOOld);
        }
        UWScreenUi.SetTexture(pOImage, lONew);
        PortraitVersion++;
        return true;
    }

    /// <summary>Shows a look text in the open conversation; lines given on the same frame are
    /// joined into one text. False when no conversation is open.</summary>
    public static bool ShowLook(string psText)
    {
        if (msOCurrent == null || !IsOpen)
        {
            return false;
        }
        if (msOCurrent.mbClosing)
        {
            return true;
        }
        msOCurrent.fShowLook(psText);
        return true;
    }

    /// <summary>Shows a look text that is paged, each page confirmed by the player.</summary>
    public static bool ShowLookPaged(string psText)
    {
        if (msOCurrent == null || !IsOpen)
        {
            return false;
        }
        if (msOCurrent.mbClosing)
        {
            return true;
        }
        msOCurrent.fShowLookPaged(psText);
        return true;
    }

    /// <summary>A look text still being paged.</summary>
    public static bool IsLookPaging => msOCurrent != null && IsOpen && msOCurrent.mOView != null
                                       && msOCurrent.mOView.IsLookTextShown
                                       && (msOCurrent.mOLookPending.Count > 0 || msOCurrent.mbLookPageRelease);

    /// <summary>Text waiting for the player to go on.</summary>
    public static bool IsTextWaiting => msOCurrent != null && IsOpen && !msOCurrent.mbClosing
                                        && msOCurrent.mOView != null
                                        && (msOCurrent.mOView.MorePending || msOCurrent.mOView.HoldPending);

    /// <summary>The conversation is on its way out.</summary>
    public static bool IsClosing => msOCurrent != null && IsOpen && msOCurrent.mbClosing;

    /// <summary>Pages the look text: each page waits for a confirmation, and after the last one
    /// the press is held until it is let go, so it does not also choose an answer.</summary>
    private bool fUpdateLookPaging()
    {
        if (mOLookPending.Count == 0)
        {
            // The last page is shown; its press ends once both buttons are let go.
            if (mbLookPageRelease && !UWMouseButtons.LeftHeld && !UWMouseButtons.RightHeld)
            {
                mbLookPageRelease = false;
                return true;
            }
            return mbLookPageRelease;
        }
        // The frame that showed a page cannot also confirm it.
        if (Time.frameCount == miLookPageFrame)
        {
            return true;
        }
        // The press that raised the page is not taken again on the same frame.
        if (UWPageInput.TryConfirm(!IsKeyboardTaken))
        {
            fNextLookPage();
        }
        return true;
    }

    /// <summary>
    /// The whole text is wrapped to the answer width and appended; fDrawLook then shows only the
    /// lines that fit.
    /// </summary>
    private void fShowLook(string psText)
    {
        UWFont lOFont = fFont;
        if (lOFont == null || string.IsNullOrEmpty(psText))
        {
            return;
        }
        fStartOrJoinLook(psText);
        mOLookLines.AddRange(UWMessageLogModel.WrapForPaging(lOFont, psText, 302));
        fDrawLook();
    }

    private void fShowLookPaged(string psText)
    {
        UWFont lOFont = fFont;
        if (lOFont == null || string.IsNullOrEmpty(psText))
        {
            return;
        }
        fStartOrJoinLook(psText);
        if (IsModern)
        {
            // The modern scheme shows the text whole, without pages.
            mOLookLines.AddRange(UWMessageLogModel.WrapForPaging(lOFont, psText, 302));
            fDrawLook();
            return;
        }
        // The wrapped lines wait in mOLookPending, and fNextLookPage moves them into view one page
        // at a time.
        mOLookPending.AddRange(UWMessageLogModel.WrapForPaging(lOFont, psText, 302));
        msPagedLookText = psText;
        fNextLookPage();
    }

    private int fLookCapacity() =>
        UWMessageLogModel.CapacityOf(fFont, 30);

    /// <summary>
    /// Moves up to the number of lines that fit above a MORE row from pending to shown, then draws.
    /// </summary>
    private void fNextLookPage()
    {
        int liCapacity = fLookCapacity();
        for (int liLine = UWMessageLogModel.LinesAboveMore(liCapacity); liLine > 0 && mOLookPending.Count > 0; liLine--)
        {
            mOLookLines.Add(mOLookPending[0]);
            mOLookPending.RemoveAt(0);
        }
        // A single last line that joins the page is shown with it instead of after a MORE.
        if (mOLookPending.Count == 1 && UWMessageLogModel.LastLineJoinsPage(msPagedLookText, mOLookPending[0]))
        {
            mOLookLines.Add(mOLookPending[0]);
            mOLookPending.RemoveAt(0);
        }
        miLookPageFrame = Time.frameCount;
        // When the first page already holds everything, it was shown on the frame the text
        // started, so no release hold is set.
        if (mOLookPending.Count == 0 && miLookFrame != Time.frameCount)
        {
            // The press that revealed the last page is held until it is let go.
            mbLookPageRelease = true;
        }
        fDrawLook();
    }

    /// <summary>
    /// Shows the newest lines that fit. With pages still pending, one row is kept for the MORE
    /// line. Example: if LinesAboveMore gave 4 and 10 lines were shown so far, the first 6 are
    /// skipped.
    /// </summary>
    private void fDrawLook()
    {
        int liCapacity = fLookCapacity();
        bool lbOnMore = mOLookPending.Count > 0;
        int liAfter = lbOnMore ? UWMessageLogModel.LinesAboveMore(liCapacity) : liCapacity;
        int liSkip = System.Math.Max(0, mOLookLines.Count - liAfter);
        List<UWConversationLayout.RoleEnum> lORoles = new List<UWConversationLayout.RoleEnum>();
        // The view is told a look text is shown, which makes Tick route input through the look
        // branch.
        mOView.ShowLookText(msLookText, Time.unscaledTime);
        mOLines.Clear();
        for (int liLine = liSkip; liLine < mOLookLines.Count; liLine++)
        {
            mOLines.Add(mOLookLines[liLine]);
            lORoles.Add(default);
        }
        if (lbOnMore)
        {
            mOLines.Add(UWText.T("msg.scroll.more"));
            lORoles.Add(UWConversationLayout.RoleEnum.Ui);
        }
        fDrawLines(mOAnswers, mOLines, lORoles, 302);
    }

    /// <summary>The look text being shown.</summary>
    private string msLookText;
    /// <summary>The whole text being paged.</summary>
    private string msPagedLookText;
    /// <summary>
    /// True from the reveal of the last page until both buttons are let go.
    /// </summary>
    private bool mbLookPageRelease;
    /// <summary>The press that was held when the look text opened, so letting it go does not
    /// dismiss the text.</summary>
    private bool mbLookIgnoresRelease;

    /// <summary>Starts a new look text, or joins the text to the one started on the same frame.</summary>
    private void fStartOrJoinLook(string psText)
    {
        if (miLookFrame != Time.frameCount || msLookText == null)
        {
            mOLookLines.Clear();
            mOLookPending.Clear();
            mbLookPageRelease = false;
            msLookText = psText;
            mbLookIgnoresRelease = UWMouseButtons.LeftHeld;
        }
        else
        {
            msLookText = msLookText + "\n" + psText;
        }
        miLookFrame = Time.frameCount;
    }

    // The trade slots, six for the partner and six for the player.
    private static int fSlotLeft(bool pbPlayer, int piSlot) => (pbPlayer ? 124 : 75) + (piSlot & 1) * 19;
    /// <summary>
    /// Top edge in bottom-up panel pixels: slots 0 and 1 at 186, 2 and 3 at 168, 4 and 5 at 150.
    /// </summary>
    private static int fSlotTopY(int piSlot) => 186 - piSlot / 2 * 18;

    /// <summary>
    /// Each slot is a 17 by 17 box hanging down from its top. Example: player point (143, 180) is
    /// slot 1, whose left is 143 and whose top is 186.
    /// </summary>
    private static int fSlotAt(bool pbPlayer, int piX, int piY)
    {
        for (int liSlot = 0; liSlot < 6; liSlot++)
        {
            int liLeft = fSlotLeft(pbPlayer, liSlot);
            int liTop = fSlotTopY(liSlot);
            if (piX >= liLeft && piX <= liLeft + 16 && piY <= liTop && piY >= liTop - 16)
            {
                return liSlot;
            }
        }
        return -1;
    }

    /// <summary>
    /// Handles a press that began on a trade slot, then the modern drop, then new presses. Leaving
    /// a slot press pending means the item is lifted only later, in fFollowSlotPress.
    /// </summary>
    private void fUpdateTrade()
    {
        UWConversationTrade lOTrade = mOSession.Trade;
        UWInventoryModel lOInventory = UWGameScreenUw2.Current?.Inventory;
        if (lOTrade == null || lOInventory == null)
        {
            return;
        }
        Mouse lOMouse = UWMouseButtons.GameMouse;
        // The held flag is read before it is cleared, so a release on the same frame still knows
        // it closed a slot press.
        bool lbPressHeld = mbTradePressHeld;
        if (lOMouse == null || !UWPointer.Held(lOMouse.leftButton))
        {
            mbTradePressHeld = false;
        }
        if (miPressedSlot >= 0)
        {
            fFollowSlotPress(lOTrade, lOInventory);
            return;
        }
        // In the modern scheme a held item let go over a player's slot is put there, and what the
        // slot held is taken up in its place.
        if (IsModern
            && !lbPressHeld
            && lOMouse != null && UWPointer.Released(lOMouse.leftButton)
            && lOInventory.CursorItem != null
            && UWModernConversation.Instance != null
            && UWModernConversation.Instance.TryGetTradeSlotAt(UWPointer.Position, out bool lbDropOnNpc, out int liDropSlot)
            && !lbDropOnNpc)
        {
            UWObject lOCarried = lOTrade.DropOnPlayerSlot(liDropSlot, lOInventory.TakeCursorItem());
            if (lOCarried != null)
            {
                lOInventory.PickUpToCursor(lOCarried);
            }
            return;
        }
        // Nothing new is taken on the frame the screen opened, or when neither button went down
        // this frame.
        if (lOMouse == null || miOpenedFrame == Time.frameCount || (!UWPointer.Pressed(lOMouse.leftButton) && !UWPointer.Pressed(lOMouse.rightButton)))
        {
            return;
        }
        int liPlayerSlot = -1, liNpcSlot = -1;
        if (IsModern)
        {
            if (UWModernConversation.Instance == null || !UWModernConversation.Instance.TryGetTradeSlotAt(UWPointer.Position, out bool lbNpc, out int liModernSlot))
            {
                return;
            }
            liPlayerSlot = lbNpc ? -1 : liModernSlot;
            liNpcSlot = lbNpc ? liModernSlot : -1;
        }
        else
        {
            if (!fPoint(out int liX, out int liY))
            {
                return;
            }
            liPlayerSlot = fSlotAt(true, liX, liY);
            liNpcSlot = fSlotAt(false, liX, liY);
        }
        bool lbPlayerHalf = liPlayerSlot >= 0;
        int liSlot = lbPlayerHalf ? liPlayerSlot : liNpcSlot;
        if (liSlot < 0)
        {
            return;
        }
        // The press is remembered so its release does not also drop an item.
        if (UWPointer.Pressed(lOMouse.leftButton))
        {
            mbTradePressHeld = true;
        }

        // While an item is on the cursor, a press on the partner's half does nothing, and a press
        // on the player's half swaps the item with the slot.
        if (lOInventory.CursorItem != null)
        {
            if (lbPlayerHalf)
            {
                // What the player holds goes onto a slot of their own half, and the slot's old
                // contents are taken up in its place.
                UWObject lOWas = lOTrade.DropOnPlayerSlot(liSlot, lOInventory.TakeCursorItem());
                if (lOWas != null)
                {
                    lOInventory.PickUpToCursor(lOWas);
                }
            }
            return;
        }
        UWObject lORest = lbPlayerHalf ? lOTrade.PlayerItems[liSlot] : lOTrade.NpcItems[liSlot];
        if (lORest == null)
        {
            return;
        }
        if (UWPointer.Pressed(lOMouse.rightButton))
        {
            // The right button looks without moving the object.
            if (lbPlayerHalf)
            {
                mOSession.LookAtOwnTradeItem(lORest);
            }
            else
            {
                mOSession.LookAtPartnerTradeItem(lORest);
            }
            return;
        }
        // The object is not lifted at the click, only once the pointer has moved a little way.
        miPressedSlot = liSlot;
        mbPressedPlayer = lbPlayerHalf;
        mOPressedAt = UWPointer.Position;
    }

    /// <summary>One held press on a trade slot: letting it go toggles the slot's mark, moving the
    /// pointer away lifts the object.</summary>
    private void fFollowSlotPress(UWConversationTrade pOTrade, UWInventoryModel pOInventory)
    {
        Mouse lOMouse = Mouse.current;
        if (lOMouse == null || !UWPointer.Held(lOMouse.leftButton))
        {
            if (mbPressedPlayer)
            {
                pOTrade.TogglePlayerSelected(miPressedSlot);
            }
            else
            {
                pOTrade.ToggleNpcSelected(miPressedSlot);
            }
            miPressedSlot = -1;
            return;
        }
        if (!UWDragDistance.Crossed(mOPressedAt, UWPointer.Position))
        {
            return;
        }
        // The press is cleared before the take, so a refused take does not retry on later frames.
        int liSlot = miPressedSlot;
        bool lbPlayer = mbPressedPlayer;
        miPressedSlot = -1;
        // Of the partner's half, only goods bought may be taken; the player's own half always may.
        if (!lbPlayer && (!pOTrade.NpcGoodsBought || !pOTrade.NpcBought[liSlot]))
        {
            return;
        }
        UWObject lOTaken = lbPlayer ? pOTrade.PlayerItems[liSlot] : pOTrade.NpcItems[liSlot];
        // When a count can be asked, the take happens in its callback. When it cannot, the whole
        // stack is taken at once.
        if (UWGameScreenUw2.Current == null || !UWGameScreenUw2.Current.AskCount(lOTaken, piCount => fTakeCountFromSlot(pOTrade, pOInventory, liSlot, lbPlayer, piCount)))
        {
            fTakeCountFromSlot(pOTrade, pOInventory, liSlot, lbPlayer, UWStackRules.CountAtLeastOne(lOTaken));
        }
    }

    /// <summary>
    /// Rereads the slot, because the count question may answer on a later frame.
    /// </summary>
    private static void fTakeCountFromSlot(UWConversationTrade pOTrade, UWInventoryModel pOInventory, int piSlot, bool pbPlayer, int piCount)
    {
        UWObject lOTaken = pbPlayer ? pOTrade.PlayerItems[piSlot] : pOTrade.NpcItems[piSlot];
        // What cannot be carried stays in the slot.
        if (!UWPickupRules.CheckFromTrade(lOTaken, piCount, pOInventory).CanTake)
        {
            // Reads the refusal text through msOCurrent, because this method is static.
            ShowLook(UWText.Block(msOCurrent.mOData, 1, 269, string.Empty));
            return;
        }
        // Only a smaller count that the inventory manages to split leaves the rest in the slot.
        // Otherwise the whole slot goes to the cursor.
        if (piCount < UWStackRules.CountAtLeastOne(lOTaken) && pOInventory.TakeFromStack(lOTaken, piCount))
        {
            if (pbPlayer)
            {
                pOTrade.PlayerSlotPartTaken(piSlot);
            }
            else
            {
                pOTrade.NpcSlotChanged(piSlot);
            }
            return;
        }
        UWObject lORest = pbPlayer ? pOTrade.TakeFromPlayerSlot(piSlot) : pOTrade.TakeFromNpcSlot(piSlot);
        if (lORest != null)
        {
            pOInventory.PickUpToCursor(lORest);
        }
    }

    /// <summary>A count question's text shown while the player answers it, restored by
    /// EndCountLine.</summary>
    public void ShowCountLine(string psLine)
    {
        if (IsModern)
        {
            mOView.ShowLookText(psLine, Time.unscaledTime);
            return;
        }
        mOLines.Clear();
        mOLines.Add(psLine);
        fDrawLines(mOAnswers, mOLines, null, 302);
    }

    /// <summary>Erases ShowCountLine's text and redraws the panels.</summary>
    public void EndCountLine()
    {
        if (IsModern)
        {
            mOView.EndLookText();
        }
        fRedraw();
    }

    /// <summary>The pointer at the 320x200 screen's own coordinates, y counted from the bottom.</summary>
    private bool fPoint(out int piX, out int piY) => fPoint(UWPointer.Position, out piX, out piY);

    /// <summary>
    /// Converts a screen point to the frame's local space and shifts it by half of 320 and 200, so
    /// (0, 0) is the panel's bottom-left pixel. It returns false with zeros when the conversion
    /// fails.
    /// </summary>
    private bool fPoint(Vector2 pOScreen, out int piX, out int piY)
    {
        piX = 0;
        piY = 0;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(mOFrame, pOScreen, null, out Vector2 lOLocal))
        {
            return false;
        }
        piX = Mathf.FloorToInt(lOLocal.x + 160f);
        piY = Mathf.FloorToInt(lOLocal.y + 100f);
        return true;
    }

    private void fDrawTrade()
    {
        // The version is recorded before drawing, so Tick redraws only after the next change.
        miTradeVersion = mOSession.Trade.Version;
        for (int liSlot = 0; liSlot < 6; liSlot++)
        {
            fDrawSlot(false, liSlot);
            fDrawSlot(true, liSlot);
        }
    }

    /// <summary>
    /// The view is asked by partner flag, hence the negation. Counts appear only for stacks above
    /// one, and an empty slot disables its image.
    /// </summary>
    private void fDrawSlot(bool pbPlayer, int piSlot)
    {
        UWConversationView.TradeSlot lOSlot = mOView.TradeSlotOf(!pbPlayer, piSlot);
        int liIndex = (pbPlayer ? 6 : 0) + piSlot;
        Texture2D lOPicture = lOSlot.Item != null ? fItemPicture(lOSlot.Item.ID) : null;
        if (lOPicture != null)
        {
            UWScreenUi.SetTexture(mOSlots[liIndex], lOPicture);
        }
        else
        {
            mOSlots[liIndex].enabled = false;
        }
        UWFont lOFont = mOData.Fonts != null ? mOData.Fonts.Get(UWFonts.FontType.ITEM_COUNT_FONT) : null;
        if (lOSlot.Count > 1 && lOFont != null)
        {
            string lsCount = lOSlot.Count.ToString();
            UWTextLabel.Get(mOCounts[liIndex]).SetLine(lOFont, lsCount, UWTextRaster.TightWidth(lOFont, lsCount), fPalette(2), false, FilterMode.Point, FontStyle.Normal, -0.5f, 0f);
        }
        else
        {
            UWTextLabel.Hide(mOCounts[liIndex]);
        }
        UWScreenUi.SetTexture(mOMarks[liIndex], lOSlot.Marked ? mOMarkOn : mOMarkOff);
    }

    /// <summary>UWScreenUi.BuildObjectPicture cached per object.</summary>
    private Texture2D fItemPicture(int piId)
    {
        // A null picture is cached as well, so an object with no picture is not rebuilt.
        if (!mOItemPictures.TryGetValue(piId, out Texture2D lOPicture))
        {
            lOPicture = UWScreenUi.BuildObjectPicture(mOData.Textures, piId);
            mOItemPictures[piId] = lOPicture;
        }
        return lOPicture;
    }

    /// <summary>A 3x4 trade mark, coloured when on.</summary>
    private Texture2D fMark(bool pbOn)
    {
        int liIndex = pbOn ? 33 : 1;
        int liOutline = pbOn ? 35 : 1;
        int liDot = pbOn ? 36 : 1;
        Color32 lOKey = new Color32(0, 0, 0, 0);
        return UWTextureFactory.FromColours(new Color32[]
        {
            lOKey, fPalette(liIndex), lOKey,
            fPalette(liIndex), fPalette(liIndex), fPalette(liIndex),
            fPalette(liOutline), fPalette(liIndex), fPalette(liOutline),
            lOKey, fPalette(liDot), lOKey
        }, 3, 4, FilterMode.Point, TextureWrapMode.Clamp, "UW2 trade mark");
    }

    /// <summary>When the partner's hold ends, and whether the closing text waits for the player.</summary>
    private float mfHoldUntil;
    /// <summary>
    /// Read through EndTakesPad, so the gamepad can end the last text only during the wait loop
    /// below.
    /// </summary>
    private bool mbEndHoldWaits;

    /// <summary>
    /// Waits on the last text, fades to black over one second, closes the session under the cover,
    /// then fades back in over one second.
    /// </summary>
    private IEnumerator fCloseWithFade()
    {
        bool lbTimed = mOSession.EndsWithTimedPause;
        mbEndHoldWaits = true;
        // The last text stays until a key, or for a fixed time when the ending is timed.
        for (float lfAt = 0f; !lbTimed || lfAt < 1.953125f;)
        {
            yield return null;
            if (fAnyInput() || (EndTakesPad && UWGamepad.AnyPressed(false)))
            {
                break;
            }
            lfAt += Time.unscaledDeltaTime;
        }
        mbEndHoldWaits = false;
        // A brief fade to black before leaving, not a cut.
        UWScreenUi.ShowLoadingCover();
        const float lfBlackLead = 1f;
        for (float lfAt = 0f; lfAt < lfBlackLead; lfAt += Time.unscaledDeltaTime)
        {
            UWScreenUi.SetLoadingCoverAlpha(lfAt / lfBlackLead);
            yield return null;
        }
        UWScreenUi.SetLoadingCoverAlpha(1f);
        fClose();
        for (float lfAt = 0f; lfAt < 1f; lfAt += Time.unscaledDeltaTime)
        {
            UWScreenUi.SetLoadingCoverAlpha(1f - lfAt / 1f);
            yield return null;
        }
        UWScreenUi.HideLoadingCover();
    }

    /// <summary>
    /// Aborts the session, then resets the view and static state and hides the images before any
    /// follow-up runs. The session is kept in a local so its teleport and cutscene data can still
    /// be read after mOSession is cleared.
    /// </summary>
    private void fClose()
    {
        UWConversationSession lOSession = mOSession;
        lOSession.Abort();
        mOView.End();
        mOSession = null;
        IsOpen = false;
        mbClosing = false;
        UWAudioService.MusicUw2?.Walking(-1, false);
        foreach (RawImage lOPiece in mOPieces)
        {
            lOPiece.gameObject.SetActive(false);
        }
        foreach (string lsName in lOSession.RulesToCome)
        {
            Debug.Log("[Session] The conversation called " + lsName + " (its rules come in phase 4).");
        }
        foreach (string lsName in lOSession.MissingFunctions)
        {
            Debug.Log("[Session] The conversation called " + lsName + ", which is not built.");
        }
        // The partner's schedules run first, then the talker's and the player's teleports, then
        // any cutscene the conversation left pending.
        UWScheduleHostUw2.RunAll(mOPartner);
        // The talker's teleport is attempted only when the session recorded one; a failed
        // placement is logged.
        if (lOSession.HasTalkerTeleport && !lOSession.DoTalkerTeleport())
        {
            Debug.Log("[Session] The talker's teleport to " + lOSession.TalkerTeleportX + "/" + lOSession.TalkerTeleportY + " found no room.");
        }
        if (lOSession.HasPlayerTeleport && UWScene.LevelLoader != null)
        {
            UWScene.LevelLoader.Uw2Teleport(new UWTeleportUw2.Target
            {
                Level = lOSession.TeleportLevel,
                TileX = lOSession.TeleportX,
                TileY = lOSession.TeleportY
            }, false);
        }
        UWPlayerFile lOEnds = UWGameSession.Current?.PlayerFileUw2;
        int liCutscene = lOEnds != null ? UWStoryRulesUw2.TakePendingCutscene(lOEnds) : -1;
        // A pending cutscene of 2 plays UWEndingUw2; any other non-negative number goes to the
        // intro player, when there is one.
        if (liCutscene == 2)
        {
            UWEndingUw2.Play();
        }
        else if (liCutscene >= 0 && UWScene.IntroPlayer != null)
        {
            Debug.Log("[Session] The conversation's cutscene " + liCutscene + ".");
            UWScene.IntroPlayer.PlayCutscene(liCutscene);
        }
    }

    /// <summary>The in-game window's request to take the screen away from outside, its fade already done.</summary>
    internal void Close()
    {
        // Stopping the coroutine first keeps the fade from calling fClose a second time. The cover
        // is hidden only when a fade was under way.
        StopAllCoroutines();
        mbEndHoldWaits = false;
        if (mbClosing)
        {
            UWScreenUi.HideLoadingCover();
        }
        if (mOInput.IsTyping)
        {
            mOInput.EndTyping();
        }
        if (mOSession != null)
        {
            fClose();
        }
    }

    /// <summary>
    /// Clears the static flags so other screens do not see a destroyed conversation as open or
    /// typing.
    /// </summary>
    private void OnDestroy()
    {
        IsOpen = false;
        IsTyping = false;
        if (mOInputField != null && mOInputField.IsTyping)
        {
            mOInputField.EndTyping();
        }
    }

    // The screen's images, built once.
    private RawImage fPiece(string psName, int piLeft, int piTop)
    {
        // Positions are panel pixels measured from the top-left. Raycasts are off so the images
        // never block pointer input.
        RawImage lOImage = UWUiKit.CreateRawImageAt(mOFrame, psName, piLeft, piTop);
        lOImage.raycastTarget = false;
        mOPieces.Add(lOImage);
        return lOImage;
    }

    private void fEnsureBuilt()
    {
        // Pieces exist already, so later opens reuse them.
        if (mOPieces.Count > 0)
        {
            return;
        }
        // The background is split into a 235-wide left part and the 85 by 34 strip under the
        // player's portrait.
        Texture2D lOScreen = fOpaque(UWTexture.TextureTypes.Backgrounds_1, 0);
        fBackPiece("Conversation left", lOScreen, 0, 0, 235, ScreenHeight);
        fBackPiece("Conversation bottom", lOScreen, 235, ScreenHeight - 34, 85, 34);
        mONpcPortrait = fPiece("Portrait partner", 2, 3);
        mOPlayerPortrait = fPiece("Portrait player", 168, 3);
        mONpcName = fPiece("Name partner", 71, 70);
        mOPlayerName = fPiece("Name player", 0, 2);
        for (int liPiece = 0; liPiece < 3; liPiece++)
        {
            int liTop = 79 + liPiece * 27;     // the body top staggered by 27 at x 17 and 219
            mOLeftEdges[liPiece] = fPiece("Edge left " + liPiece, 17, liTop);
            mORightEdges[liPiece] = fPiece("Edge right " + liPiece, 219, liTop);
        }
        mOMarkOn = fMark(true);
        mOMarkOff = fMark(false);
        for (int liPair = 0; liPair < 6; liPair++)
        {
            foreach (bool lbPlayer in new[] { false, true })
            {
                int liIndex = (lbPlayer ? 6 : 0) + liPair;
                int liLeft = fSlotLeft(lbPlayer, liPair);
                // Turns the bottom-up slot top into a top-down position: slot 0's top of 186
                // becomes 13.
                int liTop = 199 - fSlotTopY(liPair);
                // Marks sit at x 71 for even slots and 113 for odd slots, 49 further right on the
                // player's half, and rise by 18 for each pair.
                int liMarkX = ((liPair & 1) != 0 ? 113 : 71) + (lbPlayer ? 49 : 0);
                int liMarkTop = 178 - liPair / 2 * 18;
                mOSlots[liIndex] = fPiece("Slot " + liIndex, liLeft, liTop);
                mOCounts[liIndex] = fPiece("Count " + liIndex, liLeft + 3, liTop + 1);
                mOMarks[liIndex] = fPiece("Mark " + liIndex, liMarkX - 1, 199 - liMarkTop - 2);
            }
        }
        mOHistory = fPiece("History", 24, 81);
        mOAnswers = fPiece("Answers", 8, 169);
    }

    /// <summary>
    /// Crops one rectangle of the background texture. Its top is measured from the top while uv
    /// space starts at the bottom, hence the flip. Example: the bottom strip at top 166, height 34
    /// of a 200-high texture, gets v = 0.
    /// </summary>
    private void fBackPiece(string psName, Texture2D pOScreen, int piLeft, int piTop, int piWidth, int piHeight)
    {
        RawImage lOImage = fPiece(psName, piLeft, piTop);
        lOImage.texture = pOScreen;
        lOImage.enabled = true;
        lOImage.rectTransform.sizeDelta = new Vector2(piWidth, piHeight);
        lOImage.uvRect = new Rect(
            (float)piLeft / pOScreen.width,
            (float)(pOScreen.height - piTop - piHeight) / pOScreen.height,
            (float)piWidth / pOScreen.width, (float)piHeight / pOScreen.height);
    }

    /// <summary>The names shown under each portrait, kept so they can be read back.</summary>
    public string ShownPartnerName { get; private set; } = string.Empty;
    public string ShownPlayerName { get; private set; } = string.Empty;
}
