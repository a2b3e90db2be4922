/*
 * Draws the talk window for the modern interface on an overlay canvas of its own, laid out again
 * in every LateUpdate from the view its host reports. A change in the host's talking state
 * switches between fBegin, which builds the widgets once and calls the host's Begin, and fEnd,
 * which hides them, clears the hit rects and calls End. Each frame the leather and the faces go
 * down first; then answers are stacked from the bottom, the trade slots above them, and the
 * history fills the space left below the faces. The answer and slot rects kept here are what
 * ChoiceAt, GetChoiceRects and TryGetTradeSlotAt test the pointer against, so they always match
 * the last drawn frame.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The modern interface's conversation window: the same surface as the classic screen (the two
/// faces and names, the history, the numbered answers and the trade slots) drawn in the modern
/// font on the host's leather, at the left of the screen up to the panels. It reads the open view
/// through its host every frame; the conversation's own screen still drives the talk.
/// </summary>
public sealed class UWModernConversation : MonoBehaviour, IUWConversationChoiceRows
{
    /// <summary>
    /// Set in Awake; OnDestroy clears it only while it still points at the component being
    /// destroyed.
    /// </summary>
    public static UWModernConversation Instance { get; private set; }

    /// <summary>
    /// The sizes below are in unscaled pixels and are multiplied by the modern pixel scale each
    /// frame; LineGap is the one added unscaled.
    /// </summary>
    private const int SortingOrder = 55;
    private const float Margin = 16f;
    private const float Portrait = 64f;
    private const float SlotSize = 36f;
    private const float SlotGap = 4f;
    private const float LineGap = 4f;
    private const float MaxWidth = 720f;

    /// <summary>
    /// These inks also colour the history's rich-text tags, where only their RGB is written.
    /// </summary>
    private static readonly Color NpcInk = new Color(1f, 0.86f, 0.55f);
    private static readonly Color PlayerInk = new Color(0.75f, 0.9f, 1f);
    private static readonly Color NarratorInk = new Color(0.9f, 0.9f, 0.9f);

    private IUWModernConversationHost mOHost;
    /// <summary>
    /// True between fBegin and fEnd: the canvas is shown and the host's Begin has been called
    /// without its End.
    /// </summary>
    private bool mbTalking;
    private Canvas mOCanvas;
    private RawImage mOLeather;
    private RawImage mOPartnerFace;
    private RawImage mOPlayerFace;
    private Text mOPartnerName;
    private Text mOPlayerName;
    private Text mOHistory;
    private readonly List<Text> mOChoices = new List<Text>();
    /// <summary>
    /// Screen rects of the shown answers in answer order, first answer at index 0; rebuilt on every
    /// draw.
    /// </summary>
    private readonly List<Rect> mOChoiceRects = new List<Rect>();
    private readonly List<RawImage> mOSlots = new List<RawImage>();
    private readonly List<RawImage> mOSlotItems = new List<RawImage>();
    private readonly List<Text> mOSlotMarks = new List<Text>();
    /// <summary>
    /// The partner's slot rects first, then the player's, with the same count in each half;
    /// TryGetTradeSlotAt depends on that split.
    /// </summary>
    private readonly List<Rect> mOSlotRects = new List<Rect>();
    private Rect mOWindow;
    /// <summary>
    /// The rounded size the current leather texture was made for; a new texture is asked for only
    /// when the window's size changes.
    /// </summary>
    private Vector2Int mOLeatherSize;
    /// <summary>
    /// The speaker picture last found in the history; it is kept across frames, so the face stays
    /// until a newer picture line replaces it.
    /// </summary>
    private int miSpeakerPicture;

    /// <summary>The history's place on the screen; zero while no talk is shown.</summary>
    public Rect HistoryScreenRect { get; private set; }

    /// <summary>The game's own host; without one the modern session's is used.</summary>
    public void SetHost(IUWModernConversationHost pOHost)
    {
        // The running talk is ended before the swap, so fEnd's call to End reaches the old host;
        // this happens only when a host was set here, not for the session's fallback host.
        if (mbTalking && mOHost != null) fEnd();
        mOHost = pOHost;
    }

    /// <summary>
    /// Null when no host was set and there is no session, which keeps the talk hidden.
    /// </summary>
    private IUWModernConversationHost fHost => mOHost ?? (UWModernUi.Session != null ? UWModernUi.Session.Conversation : null);

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void LateUpdate()
    {
        IUWModernConversationHost loHost = fHost;
        // All four must hold; losing any one of them ends the talk on the next frame.
        bool lbTalking = UWModernUi.IsActive && loHost != null && loHost.IsTalking && loHost.OpenView != null;
        if (lbTalking != mbTalking)
        {
            if (lbTalking) fBegin(loHost);
            else fEnd();
        }
        // The view is read again every frame, so the window follows the talk as it changes.
        if (mbTalking) fDraw(loHost, loHost.OpenView);
    }

    private void fBegin(IUWModernConversationHost pOHost)
    {
        mbTalking = true;
        // Cleared so a face from an earlier talk does not carry over into this one.
        miSpeakerPicture = 0;
        // Built on the first talk only, with that host's text settings; later talks reuse the same
        // widgets.
        fEnsureBuilt(pOHost);
        mOCanvas.gameObject.SetActive(true);
        pOHost.Begin();
    }

    private void fEnd()
    {
        mbTalking = false;
        // Clearing the rects leaves the input readers nothing to hit while no talk is shown.
        HistoryScreenRect = default(Rect);
        mOChoiceRects.Clear();
        mOSlotRects.Clear();
        if (mOCanvas != null) mOCanvas.gameObject.SetActive(false);
        // Uses the current host, which can be null, in which case End is skipped.
        fHost?.End();
    }

    // ------------------------------------------------------------------
    // The answers and the slots, for the input readers
    // ------------------------------------------------------------------

    public void GetChoiceRects(List<Rect> pORects)
    {
        // The caller's list is emptied and refilled, so it owns a copy and not the live list.
        pORects.Clear();
        pORects.AddRange(mOChoiceRects);
    }

    /// <summary>The answer under the pointer, counted from 1 as the session takes it; 0 for none.</summary>
    public int ChoiceAt(Vector2 pOPointer)
    {
        for (int liChoice = 0; liChoice < mOChoiceRects.Count; liChoice++)
        {
            // The first rect holding the point wins; for example, a pointer inside the third
            // answer returns 3.
            if (mOChoiceRects[liChoice].Contains(pOPointer)) return liChoice + 1;
        }
        return 0;
    }

    /// <summary>The trade slot under the pointer: the partner's half or the player's, and its number.</summary>
    public bool TryGetTradeSlotAt(Vector2 pOPointer, out bool pbNpc, out int piSlot)
    {
        // With 6 rects there are 3 slots a side, so index 4 is the player's slot 1 and index 2 the
        // partner's slot 2.
        int liSlots = mOSlotRects.Count / 2;
        for (int liAt = 0; liAt < mOSlotRects.Count; liAt++)
        {
            if (!mOSlotRects[liAt].Contains(pOPointer)) continue;
            pbNpc = liAt < liSlots;
            piSlot = pbNpc ? liAt : liAt - liSlots;
            return true;
        }
        pbNpc = false;
        piSlot = -1;
        return false;
    }

    // ------------------------------------------------------------------
    // Building and drawing
    // ------------------------------------------------------------------

    private void fEnsureBuilt(IUWModernConversationHost pOHost)
    {
        // The canvas is the marker that everything below exists; answers and slots are added
        // later, as they are needed.
        if (mOCanvas != null) return;
        mOCanvas = UWUiKit.CreateOverlayCanvas(transform, "Modern conversation", SortingOrder);
        Transform loRoot = mOCanvas.transform;
        // The images are created with bottom-left settings, matching the bottom-left screen
        // coordinates that fPlace and the hit rects use.
        mOLeather = UWUiKit.CreateRawImage(loRoot, "Leather", UWUiKit.BottomLeft, UWUiKit.BottomLeft, true);
        mOPartnerFace = UWUiKit.CreateRawImage(loRoot, "Partner face", UWUiKit.BottomLeft, UWUiKit.BottomLeft, true);
        mOPlayerFace = UWUiKit.CreateRawImage(loRoot, "Player face", UWUiKit.BottomLeft, UWUiKit.BottomLeft, true);
        mOPartnerName = UWUiKit.CreateText(loRoot, "Partner name", TextAnchor.UpperLeft, NpcInk, pOHost.TextUi);
        mOPlayerName = UWUiKit.CreateText(loRoot, "Player name", TextAnchor.UpperRight, PlayerInk, pOHost.TextUi);
        mOHistory = UWUiKit.CreateText(loRoot, "History", TextAnchor.LowerLeft, NarratorInk, pOHost.TextUi, UWUiKit.HudText);
        // Needed for the colour tags that fHistoryText writes around each row.
        mOHistory.supportRichText = true;
    }

    private static void fPlace(Graphic pOGraphic, float pfX, float pfY, float pfWidth, float pfHeight)
    {
        RectTransform loRect = pOGraphic.rectTransform;
        loRect.anchoredPosition = new Vector2(pfX, pfY);
        loRect.sizeDelta = new Vector2(pfWidth, pfHeight);
    }

    private void fDraw(IUWModernConversationHost pOHost, UWConversationView pOView)
    {
        float lfScale = UWModernUi.PixelScale;
        // One text line is at least 8 pixels high; a font size of 10 at scale 2 gives 20.
        float lfLine = Mathf.Max(8f, UWModernUi.FontSize * lfScale);
        // The window ends a margin left of the host's right edge, or of the screen's edge if that
        // is nearer.
        float lfRight = Mathf.Min(pOHost.RightEdge, Screen.width) - Margin * lfScale;
        // At most MaxWidth wide and at least two portraits wide, even where the second limit
        // reaches past the right edge; at scale 1 with an edge of 600 the width is min(720, 584 -
        // 16) = 568.
        float lfWidth = Mathf.Max(Portrait * 2f * lfScale, Mathf.Min(MaxWidth * lfScale, lfRight - Margin * lfScale));
        mOWindow = new Rect(Margin * lfScale, Margin * lfScale, lfWidth, Screen.height - 2f * Margin * lfScale);

        fDrawLeather(pOHost);
        fDrawFaces(pOHost, pOView, lfScale, lfLine);

        // The answers go at the bottom, the trade above them, the history fills what is left.
        IReadOnlyList<string> loChoices = pOHost.ShownChoices(pOView) ?? new string[0];
        float lfPad = 8f * lfScale;
        float lfBottom = mOWindow.y + lfPad;
        // lfBottom is passed by reference; the answers and then the trade each raise it by the
        // height they take up.
        fDrawChoices(pOHost, loChoices, mOWindow.x + lfPad, ref lfBottom, mOWindow.width - 2f * lfPad, lfLine);
        fDrawTrade(pOHost, pOView, mOWindow.x + lfPad, ref lfBottom, lfScale);

        // The history stops below the face row: one portrait, one line for the names, and two
        // pads.
        float lfTop = mOWindow.yMax - (Portrait * lfScale + lfLine + 2f * lfPad);
        // Its height is clamped to zero when the answers and trade fill the window.
        HistoryScreenRect = new Rect(mOWindow.x + lfPad, lfBottom, mOWindow.width - 2f * lfPad, Mathf.Max(0f, lfTop - lfBottom));
        mOHistory.fontSize = Mathf.RoundToInt(lfLine);
        fPlace(mOHistory, HistoryScreenRect.x, HistoryScreenRect.y, HistoryScreenRect.width, HistoryScreenRect.height);
        // Rows that fit, at least one: a 200-pixel history with 20-pixel lines and a 4-pixel gap
        // holds 8.
        mOHistory.text = fHistoryText(pOHost, pOView, Mathf.Max(1, Mathf.FloorToInt(HistoryScreenRect.height / (lfLine + LineGap))));
    }

    private void fDrawLeather(IUWModernConversationHost pOHost)
    {
        // A zero-sized window keeps the old texture; the host makes a new one each call, so the
        // old one is destroyed here.
        Vector2Int loSize = new Vector2Int(Mathf.RoundToInt(mOWindow.width), Mathf.RoundToInt(mOWindow.height));
        if (loSize != mOLeatherSize && loSize.x > 0 && loSize.y > 0)
        {
            if (mOLeather.texture != null) Destroy(mOLeather.texture);
            mOLeather.texture = pOHost.Leather(loSize.x, loSize.y, 0);
            mOLeatherSize = loSize;
        }
        fPlace(mOLeather, mOWindow.x, mOWindow.y, mOWindow.width, mOWindow.height);
    }

    private void fDrawFaces(IUWModernConversationHost pOHost, UWConversationView pOView, float pfScale, float pfLine)
    {
        float lfFace = Portrait * pfScale;
        // The face row sits 8 scaled pixels below the window's top.
        float lfTop = mOWindow.yMax - 8f * pfScale - lfFace;
        // A picture line of the talk puts another speaker's face up.
        for (int liLine = Mathf.Min(pOView.Lines.Count, pOHost.HistoryLines(pOView)) - 1; liLine >= 0; liLine--)
        {
            if (pOView.Lines[liLine].Picture == 0) continue;
            miSpeakerPicture = pOView.Lines[liLine].Picture;
            break;
        }
        Texture2D loPartner = miSpeakerPicture != 0 ? pOHost.SpeakerPortrait(miSpeakerPicture) : null;
        // With no speaker picture, or none that the host can supply, the partner's own portrait is
        // used.
        mOPartnerFace.texture = loPartner != null ? loPartner : pOHost.Portrait(pOView, false);
        mOPlayerFace.texture = pOHost.Portrait(pOView, true);
        fPlace(mOPartnerFace, mOWindow.x + 8f * pfScale, lfTop, lfFace, lfFace);
        fPlace(mOPlayerFace, mOWindow.xMax - 8f * pfScale - lfFace, lfTop, lfFace, lfFace);
        mOPartnerName.fontSize = mOPlayerName.fontSize = Mathf.RoundToInt(pfLine);
        mOPartnerName.text = pOHost.PartnerName(pOView);
        mOPlayerName.text = pOHost.PlayerName(pOView);
        // The partner's name stands right of its face in the left half; the player's name ends at
        // the player's face and is right-aligned toward it.
        fPlace(mOPartnerName, mOWindow.x + 16f * pfScale + lfFace, lfTop, mOWindow.width / 2f - lfFace, lfFace);
        fPlace(mOPlayerName, mOWindow.center.x, lfTop, mOWindow.width / 2f - lfFace - 16f * pfScale, lfFace);
    }

    private void fDrawChoices(IUWModernConversationHost pOHost, IReadOnlyList<string> pOChoices, float pfX, ref float pfBottom, float pfWidth, float pfLine)
    {
        // Answer texts are only ever added; those beyond the shown count are disabled and not
        // destroyed.
        while (mOChoices.Count < pOChoices.Count)
        {
            mOChoices.Add(UWUiKit.CreateText(mOCanvas.transform, "Answer " + (mOChoices.Count + 1), TextAnchor.UpperLeft, PlayerInk,
                pOHost.TextUi, UWUiKit.HudText));
        }
        mOChoiceRects.Clear();
        // Laid from the last answer up, so the first stands on top.
        for (int liChoice = mOChoices.Count - 1; liChoice >= 0; liChoice--)
        {
            Text loText = mOChoices[liChoice];
            loText.enabled = liChoice < pOChoices.Count;
            if (!loText.enabled) continue;
            loText.fontSize = Mathf.RoundToInt(pfLine);
            loText.text = UWConversationLayout.FormatChoice(liChoice, pOChoices[liChoice]);
            // At least one line high; taller when the answer wraps.
            float lfHeight = Mathf.Max(pfLine, loText.preferredHeight);
            fPlace(loText, pfX, pfBottom, pfWidth, lfHeight);
            mOChoiceRects.Insert(0, new Rect(pfX, pfBottom, pfWidth, lfHeight));
            pfBottom += lfHeight + LineGap;
        }
    }

    private void fDrawTrade(IUWModernConversationHost pOHost, UWConversationView pOView, float pfX, ref float pfBottom, float pfScale)
    {
        UWConversationTrade loTrade = pOView.Trade;
        // Slots per side are limited by both the host's count and the partner's item list, and are
        // zero when there is no trade.
        int liSlots = loTrade != null ? Mathf.Min(pOHost.TradeSlots, loTrade.NpcItems.Length) : 0;
        // Each slot exists twice, once for the partner and once for the player, and the lists only
        // grow.
        while (mOSlots.Count < liSlots * 2)
        {
            int liAt = mOSlots.Count;
            RawImage loSlot = UWUiKit.CreateRawImage(mOCanvas.transform, "Slot " + liAt, UWUiKit.BottomLeft, UWUiKit.BottomLeft, true);
            loSlot.texture = pOHost.SlotPicture();
            mOSlots.Add(loSlot);
            mOSlotItems.Add(UWUiKit.CreateRawImage(mOCanvas.transform, "Slot item " + liAt, UWUiKit.BottomLeft, UWUiKit.BottomLeft, true));
            mOSlotMarks.Add(UWUiKit.CreateText(mOCanvas.transform, "Slot mark " + liAt, TextAnchor.LowerRight, Color.white, pOHost.TextUi));
        }
        mOSlotRects.Clear();
        float lfSize = SlotSize * pfScale;
        float lfGap = SlotGap * pfScale;
        for (int liAt = 0; liAt < mOSlots.Count; liAt++)
        {
            bool lbShown = liAt < liSlots * 2;
            mOSlots[liAt].enabled = lbShown;
            // Item and mark start hidden each frame and are shown only when the slot has something
            // to show.
            mOSlotItems[liAt].enabled = false;
            mOSlotMarks[liAt].enabled = false;
            if (!lbShown) continue;
            // The partner's slots on the left half, the player's on the right.
            bool lbNpc = liAt < liSlots;
            int liSlot = lbNpc ? liAt : liAt - liSlots;
            // At scale 1, the partner's slot 2 is at pfX + 2 × (36 + 4) = pfX + 80; the player's
            // row starts half a window further right.
            float lfX = pfX + (lbNpc ? 0f : mOWindow.width / 2f) + liSlot * (lfSize + lfGap);
            Rect loRect = new Rect(lfX, pfBottom, lfSize, lfSize);
            mOSlotRects.Add(loRect);
            fPlace(mOSlots[liAt], loRect.x, loRect.y, lfSize, lfSize);
            UWConversationView.TradeSlot loShown = pOView.TradeSlotOf(lbNpc, liSlot);
            Texture2D loPicture = loShown.Item != null ? pOHost.ItemPicture(loShown.Item) : null;
            if (loPicture != null)
            {
                mOSlotItems[liAt].texture = loPicture;
                mOSlotItems[liAt].enabled = true;
                fPlace(mOSlotItems[liAt], loRect.x + 2f * pfScale, loRect.y + 2f * pfScale, lfSize - 4f * pfScale, lfSize - 4f * pfScale);
            }
            if (loShown.Marked || loShown.Count > 1)
            {
                Text loMark = mOSlotMarks[liAt];
                loMark.enabled = true;
                loMark.fontSize = Mathf.RoundToInt(lfSize / 3f);
                // A marked stack of 3 reads "X 3"; a single unmarked item shows no mark.
                loMark.text = (loShown.Marked ? "X " : string.Empty) + (loShown.Count > 1 ? loShown.Count.ToString() : string.Empty);
                fPlace(loMark, loRect.x, loRect.y, lfSize, lfSize);
            }
        }
        // Without trade slots the answers' top is left where it was for the history.
        if (liSlots > 0) pfBottom += lfSize + 2f * lfGap;
    }

    // The newest lines that fit, each in its speaker's ink.
    private static string fHistoryText(IUWModernConversationHost pOHost, UWConversationView pOView, int piRows)
    {
        // The host can shorten the history, so lines it has not released yet stay hidden.
        int liShown = Mathf.Min(pOView.Lines.Count, pOHost.HistoryLines(pOView));
        List<string> loRows = new List<string>();
        // Walks newest to oldest until the rows are full, inserting at the front so the text reads
        // oldest first; each line counts as one row, whatever its length.
        for (int liLine = liShown - 1; liLine >= 0 && loRows.Count < piRows; liLine--)
        {
            UWConversationSession.Line loLine = pOView.Lines[liLine];
            // Picture lines only change the face in fDrawFaces and are not written out.
            if (loLine.Picture != 0) continue;
            string lsText = UWConversationLayout.WithoutPageBreaks(loLine.Text);
            Color loInk = loLine.IsNpc ? NpcInk : loLine.IsPlayer ? PlayerInk : NarratorInk;
            loRows.Insert(0, "<color=#" + ColorUtility.ToHtmlStringRGB(loInk) + ">" + lsText + "</color>");
        }
        StringBuilder loText = new StringBuilder();
        foreach (string lsRow in loRows)
        {
            if (loText.Length > 0) loText.Append('\n');
            loText.Append(lsRow);
        }
        return loText.ToString();
    }
}
