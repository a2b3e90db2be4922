/*
 * Draws a conversation screen on a 320x200 frame inside a Unity canvas: two portraits, the
 * speakers' names, scroll edges, four trade slots per side with counts and marks, a history column
 * and an answer column. Open stores the data import and builds the canvas on its first call
 * through fEnsureCanvas, and the draw methods rely on the images it creates. Three scratch lists
 * are shared by the draw methods and refilled on each call, so they hold only the latest content.
 * Choice hitboxes are child rectangles of the answer image, resized on each draw, and ChoiceAt and
 * GetChoiceRects read them to find the choice under the pointer. Tick runs each frame to re-anchor
 * the frame and switch the canvas on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;

public sealed class UWClassicConversationRenderer : IUWConversationChoiceRows
{
    private const int ScreenWidth = 320;
    private const int ScreenHeight = 200;
    private const int TradeCrossSize = 3;

    /// <summary>
    /// Slot positions for each side come from the shared layout. DrawTrade and fEnsureCanvas index
    /// them from 0 to 3, so each array needs at least four entries.
    /// </summary>
    private static readonly (int X, int Y)[] myNpcTradeSlots = UWClassicLayout.Conversation.NpcTradeSlots;
    private static readonly (int X, int Y)[] myPlayerTradeSlots = UWClassicLayout.Conversation.PlayerTradeSlots;
    private static readonly (int X, int Y)[] myNpcTradeCrosses = UWClassicLayout.Conversation.NpcTradeCrosses;
    private static readonly (int X, int Y)[] myPlayerTradeCrosses = UWClassicLayout.Conversation.PlayerTradeCrosses;

    private readonly Transform mOParent;
    private readonly UWGameUI mOGameUi;
    /// <summary>
    /// Indices 0 to 2 hold the three left edge rows and indices 3 to 5 hold the right ones, the
    /// split ApplyEdges and fEnsureCanvas both use.
    /// </summary>
    private readonly Image[] mOEdges = new Image[6];
    private readonly Image[] mONpcTradeImages = new Image[4];
    private readonly Image[] mOPlayerTradeImages = new Image[4];
    private readonly Image[] mONpcTradeCrossImages = new Image[4];
    private readonly Image[] mOPlayerTradeCrossImages = new Image[4];
    private readonly RawImage[] mONpcTradeCounts = new RawImage[4];
    private readonly RawImage[] mOPlayerTradeCounts = new RawImage[4];
    /// <summary>
    /// The entry at index i is the hitbox for choice number i + 1.
    /// </summary>
    private readonly List<RectTransform> mOChoiceHitboxes = new List<RectTransform>();
    /// <summary>
    /// These scratch lists are filled by the view calls. Each draw method replaces their contents
    /// instead of allocating new lists.
    /// </summary>
    private readonly List<string> mOLines = new List<string>();
    private readonly List<UWConversationLayout.RoleEnum> mORoles = new List<UWConversationLayout.RoleEnum>();
    /// <summary>
    /// ChoiceLines fills this list, and UWConversationLayout.ChoiceRows reads it to find each
    /// choice's rows.
    /// </summary>
    private readonly List<int> mOFirstLines = new List<int>();

    private DataImport mOData;
    private Canvas mOCanvas;
    private RectTransform mOFrame;

    // The speakers' names, drawn inside the frame.
    private RawImage mONpcNameImage;
    private RawImage mOPlayerNameImage;

    private Image mONpcPortrait;
    private Image mOPlayerPortrait;
    private Sprite mOCrossSprite;
    private RawImage mOHistoryImage;
    private RawImage mOChoiceImage;

    /// <summary>
    /// This holds the view's TradeVersion from the last DrawTrade, or -1 before any draw. Comparing
    /// it with the view's current version shows whether the drawn slots are stale.
    /// </summary>
    public int TradeVersionShown { get; private set; } = -1;

    public UWClassicConversationRenderer(Transform pOParent, UWGameUI pOGameUi)
    {
        mOParent = pOParent;
        mOGameUi = pOGameUi;
    }

    public void Open(DataImport pOData, UWConversationView pOView)
    {
        // The data is stored before fEnsureCanvas because fSetSprite, which its ApplyEdges call
        // reaches, returns early while mOData is null.
        mOData = pOData;

        fEnsureCanvas(pOView);
        // On a reopen fEnsureCanvas returns at once, so this call is what gives the edges the
        // view's current EdgeFrame.
        ApplyEdges(pOView);

        mOCanvas.gameObject.SetActive(true);

        fShowPortraits(pOView);
        fShowNames(pOView);
        DrawTrade(pOView);
    }

    public void Close()
    {
        if (mOCanvas != null)
        {
            mOCanvas.gameObject.SetActive(false);
        }
    }

    // Per frame: the frame anchor, and the canvas' enabled state.
    public void Tick(bool pbCanvasShown)
    {
        if (mOFrame != null)
        {
            // The horizontal shift is recomputed from the canvas width every frame, so a change in
            // width moves the frame on the next tick.
            mOFrame.anchoredPosition = new Vector2(UWHelpLayout.FrameShift(UWUiFit.CanvasWidth), 0f);
        }

        if (mOCanvas != null)
        {
            // Only the Canvas component is toggled here. Close deactivates the whole GameObject
            // instead.
            mOCanvas.enabled = pbCanvasShown;
        }
    }

    public void DrawHistory(UWConversationView pOView, UWFont pOFont, UWConversationView.Policy pyPolicy)
    {
        // VisibleHistory fills mOLines and mORoles side by side, one role for each line.
        pOView.VisibleHistory(pyPolicy, mOLines, mORoles);

        // Once the history begins rolling, fold the visible lines into the scroll edge rule.
        if (pOView.RollEdges(mOLines))
        {
            // The edge sprites are re-read only when RollEdges reports a change, not on every
            // history draw.
            ApplyEdges(pOView);
        }

        // Each history line takes its colour from its own role.
        Color32[] yColours = new Color32[mORoles.Count];

        for (int i = 0; i < yColours.Length; i++)
        {
            yColours[i] = fColour(UWConversationLayout.ClassicColour(mORoles[i]));
        }

        // The wrap width of 159 matches the width of the History area that fEnsureCanvas creates.
        fRenderInto(mOHistoryImage, pOFont, mOLines, yColours, 159);
    }

    public void DrawChoices(UWConversationView pOView, UWFont pOFont)
    {
        pOView.ChoiceLines(pOFont, mOLines, mOFirstLines);
        // Every answer line uses the NPC text colour, and 291 is the width of the Answers area.
        fRenderInto(mOChoiceImage, pOFont, mOLines, fNpcColours(mOLines.Count), 291);

        // Each line a hitbox over its own rows, laid from the top of the column.
        fBuildHitboxes(pOFont, mOFirstLines);
    }

    public void DrawTypedAnswer(UWConversationView pOView, UWFont pOFont, List<string> pOTypedBefore)
    {
        // Pressing a key hides the choices; the typed word waits in the column.
        mOFirstLines.Clear();
        // An empty first-line list makes fBuildHitboxes destroy every hitbox, so ChoiceAt returns
        // 0 while an answer is being typed.
        fBuildHitboxes(pOFont, mOFirstLines);

        mOLines.Clear();

        // If pOTypedBefore is null, only the typed answer line is drawn.
        if (pOTypedBefore != null)
        {
            mOLines.AddRange(pOTypedBefore);
        }

        mOLines.Add(pOView.TypedAnswerLine);

        fRenderInto(mOChoiceImage, pOFont, mOLines, fNpcColours(mOLines.Count), 291);
    }

    // Only the typed words -- the choices are not on screen there, so their hitboxes stay empty.
    public void DrawTypedLines(UWFont pOFont, System.Collections.Generic.List<string> pOTypedLines)
    {
        mOFirstLines.Clear();
        fBuildHitboxes(pOFont, mOFirstLines);

        mOLines.Clear();
        // pOTypedLines must not be null, because AddRange throws on null.
        mOLines.AddRange(pOTypedLines);

        fRenderInto(mOChoiceImage, pOFont, mOLines, fNpcColours(mOLines.Count), 291);
    }

    // The look conversation has no choice column: its text goes where the choices go.
    // `pbMoreLast` draws the last line in the player's colour.
    public void DrawLookText(UWFont pOFont, System.Collections.Generic.List<string> pOLines, bool pbMoreLast = false)
    {
        Color32[] yColours = fNpcColours(pOLines.Count);

        // The length check covers an empty list. fRenderInto then hides the label anyway.
        if (pbMoreLast && yColours.Length > 0)
        {
            yColours[yColours.Length - 1] = fColour(
                UWConversationLayout.ClassicColour(UWConversationLayout.RoleEnum.Player));
        }

        fRenderInto(mOChoiceImage, pOFont, pOLines, yColours, 291);
    }

    public void HideAnswers()
    {
        UWTextLabel.Hide(mOChoiceImage);
    }

    private static Color32[] fNpcColours(int piCount)
    {
        // The array holds one identical colour per line, and a count of zero gives an empty array.
        Color32[] yColours = new Color32[piCount];
        Color32 oColour = fColour(UWClassicLayout.Conversation.NpcText);

        for (int i = 0; i < piCount; i++)
        {
            yColours[i] = oColour;
        }

        return yColours;
    }

    private static Color32 fColour(UWColor32 pOColour)
    {
        // The conversion copies each channel across, including alpha.
        return new Color32(pOColour.R, pOColour.G, pOColour.B, pOColour.A);
    }

    /// <summary>
    /// Hitboxes are reused by index. Extra ones are trimmed from the end, missing ones are created,
    /// and then each is sized. For example, five existing hitboxes and three choices leave indices
    /// 0 to 2 resized and the last two destroyed.
    /// </summary>
    private void fBuildHitboxes(UWFont pOFont, List<int> pOLineOfChoice)
    {
        // Drop the hitboxes of choices no longer shown.
        while (mOChoiceHitboxes.Count > pOLineOfChoice.Count)
        {
            RectTransform oHead = mOChoiceHitboxes[mOChoiceHitboxes.Count - 1];
            mOChoiceHitboxes.RemoveAt(mOChoiceHitboxes.Count - 1);

            if (oHead != null)
            {
                // Unity delays Destroy until the end of the frame, but the entry has already left
                // the list, so ChoiceAt no longer sees it.
                UnityEngine.Object.Destroy(oHead.gameObject);
            }
        }

        int iLineHeight = pOFont.Height;
        int iFirstRow = 0;
        int iTextRows = 0;

        for (int i = 0; i < pOLineOfChoice.Count; i++)
        {
            if (i >= mOChoiceHitboxes.Count)
            {
                // The object name is one-based, the same numbering ChoiceAt returns.
                GameObject oHitbox = new GameObject("Answer " + (i + 1), typeof(RectTransform));
                oHitbox.transform.SetParent(mOChoiceImage.transform, false);

                RectTransform oNewHead = (RectTransform)oHitbox.transform;
                // The anchors stretch the hitbox across the column's width and pin it to the top.
                // A sizeDelta.x of 0 therefore means full width.
                oNewHead.anchorMin = new Vector2(0f, 1f);
                oNewHead.anchorMax = new Vector2(1f, 1f);
                oNewHead.pivot = new Vector2(0.5f, 1f);
                mOChoiceHitboxes.Add(oNewHead);
            }

            // ChoiceRows sets iFirstRow and iTextRows afresh for each choice.
            UWConversationLayout.ChoiceRows(pOLineOfChoice, i, out iFirstRow, out iTextRows);

            RectTransform oHead2 = mOChoiceHitboxes[i];
            oHead2.sizeDelta = new Vector2(0f, iTextRows * iLineHeight);
            // Heights are counted in font rows. With a font height of 8, a first row of 2 and 2
            // rows, the hitbox is 16 high and its top sits 16 below the column's top.
            oHead2.anchoredPosition = new Vector2(0f, -iFirstRow * iLineHeight);
        }
    }

    // The world rectangles of the choices, in column order.
    public void GetChoiceRects(List<Rect> pORects)
    {
        pORects.Clear();

        // GetWorldCorners returns the corners as bottom-left, top-left, top-right, bottom-right,
        // so corners 0 and 2 give the minimum and maximum.
        Vector3[] yCorners = new Vector3[4];

        foreach (RectTransform oHitbox in mOChoiceHitboxes)
        {
            if (oHitbox == null)
            {
                continue;
            }

            oHitbox.GetWorldCorners(yCorners);

            pORects.Add(Rect.MinMaxRect(yCorners[0].x, yCorners[0].y, yCorners[2].x, yCorners[2].y));
        }
    }

    // One-based choice number under the pointer, 0 for none.
    public int ChoiceAt(Vector2 pOPointer)
    {
        for (int i = 0; i < mOChoiceHitboxes.Count; i++)
        {
            // Hitboxes are tested in column order and the first hit wins. The null camera treats
            // the point as screen-overlay coordinates.
            if (RectTransformUtility.RectangleContainsScreenPoint(mOChoiceHitboxes[i], pOPointer, null))
            {
                return i + 1;
            }
        }

        return 0;
    }

    // The line width per column sets its word wrap.
    private static void fRenderInto(RawImage pOImage, UWFont pOFont, List<string> pOLines, Color32[] pyColours, int piWidth)
    {
        // Before Open creates the images this method draws nothing.
        if (pOImage == null)
        {
            return;
        }

        if (pOLines.Count == 0)
        {
            // Hide the label, but keep it for later text.
            UWTextLabel.Hide(pOImage);
            return;
        }

        // PerLine gives each line the colour at its own index in pyColours.
        UWTextLabel.Get(pOImage).SetText(
            pOFont,
            pOLines,
            piWidth,
            pyColours,
            UWDataImport.UWData.UWTextRaster.ColoursEnum.PerLine,
            false,
            FilterMode.Point,
            false,
            FontStyle.Normal,
            -0.5f,
            0f);
    }

    private void fShowNames(UWConversationView pOView)
    {
        // If the Animated font is missing, the name labels are left as they were.
        UWFont oFont = mOData.Fonts.Get(UWDataImport.UWData.UWFonts.FontType.Animated);

        if (oFont == null)
        {
            return;
        }

        // Both names share one colour from entry 101 of the main palette, or white if that entry
        // cannot be read.
        Color32 oColour = fGetPaletteColour(101);

        // The name widths come from their x positions, 48 and 144, which are the same coordinates
        // fEnsureCanvas uses for the two name images.
        fSetNameImage(mONpcNameImage, oFont, pOView.PartnerName, oColour,
            UWConversationLayout.NameRoom(48));

        fSetNameImage(mOPlayerNameImage, oFont, pOView.PlayerName, oColour,
            UWConversationLayout.NameRoom(144));
    }

    private static void fSetNameImage(RawImage pOImage, UWFont pOFont, string psName, Color32 pOColour, int piWidth)
    {
        // A null or empty name hides its label.
        if (string.IsNullOrEmpty(psName))
        {
            UWTextLabel.Hide(pOImage);
            return;
        }

        UWTextLabel.Get(pOImage).SetLine(pOFont, psName, piWidth, pOColour, false, FilterMode.Point, FontStyle.Normal, -0.5f, 0f);
    }

    private Color32 fGetPaletteColour(int piIndex)
    {
        // A palette colour that cannot be read is white.
        try
        {
            byte[] yBgra = mOData.Palettes.GetMainPaletteBGRA(0, piIndex);
            // The palette is stored as BGRA, so byte 2 is red, byte 1 green and byte 0 blue. Alpha
            // is forced to opaque.
            return new Color32(yBgra[2], yBgra[1], yBgra[0], 255);
        }
        catch
        {
            return new Color32(255, 255, 255, 255);
        }
    }

    private void fShowPortraits(UWConversationView pOView)
    {
        fSetSprite(mONpcPortrait, pOView.PartnerPortraitType, pOView.PartnerPortraitIndex);
        // The player portrait always comes from the DEFAULTS textures, while the partner's texture
        // type comes from the view.
        fSetSprite(mOPlayerPortrait, UWTexture.TextureTypes.DEFAULTS, pOView.PlayerPortraitIndex);
    }

    // The scroll edge images on all three rows of both sides.
    public void ApplyEdges(UWConversationView pOView)
    {
        // All three rows on one side show the same image, which is chosen from the view's
        // EdgeFrame.
        for (int i = 0; i < 3; i++)
        {
            fSetSprite(mOEdges[i], UWTexture.TextureTypes.SCROLLEDGE, UWScrollEdgeRules.GetConversationLeftImage(pOView.EdgeFrame));
            fSetSprite(mOEdges[3 + i], UWTexture.TextureTypes.SCROLLEDGE, UWScrollEdgeRules.GetConversationRightImage(pOView.EdgeFrame));
        }
    }

    public void DrawTrade(UWConversationView pOView)
    {
        // The version is recorded before the slots are redrawn.
        TradeVersionShown = pOView.TradeVersion;

        for (int i = 0; i < 4; i++)
        {
            // Passing true selects the partner's side.
            UWConversationView.TradeSlot oNpcSlot = pOView.TradeSlotOf(true, i);
            UWConversationView.TradeSlot oPlayerSlot = pOView.TradeSlotOf(false, i);

            fSetTradeItem(mONpcTradeImages[i], myNpcTradeSlots[i], oNpcSlot.Item);
            fSetTradeItem(mOPlayerTradeImages[i], myPlayerTradeSlots[i], oPlayerSlot.Item);
            fSetTradeCount(mONpcTradeCounts[i], oNpcSlot.Count);
            fSetTradeCount(mOPlayerTradeCounts[i], oPlayerSlot.Count);
            // Marks are shown and hidden only through enabled. Their sprite is set once in
            // fEnsureCanvas.
            mONpcTradeCrossImages[i].enabled = oNpcSlot.Marked;
            mOPlayerTradeCrossImages[i].enabled = oPlayerSlot.Marked;
        }
    }

    // The item's icon (`Icon ?? Texture`), placed within its slot.
    private void fSetTradeItem(Image pOImage, (int X, int Y) pySlot, UWObject pOItem)
    {
        // The icon is preferred and Texture is the fallback. A null item, or one with neither,
        // hides the slot image.
        UWTexture oTexture = pOItem?.Icon ?? pOItem?.Texture;

        if (oTexture == null)
        {
            pOImage.enabled = false;
            return;
        }

        // The sprite is set first so the image takes the texture's size. TradeItemPlace then uses
        // that same size to position the item within the slot, and Y is negated because the layout
        // counts downward.
        fSetSpriteFromTexture(pOImage, oTexture);

        (int X, int Y) yPlace = UWConversationLayout.TradeItemPlace(
            pySlot, oTexture.Width, oTexture.Height);

        ((RectTransform)pOImage.transform).anchoredPosition = new Vector2(yPlace.X, -yPlace.Y);
    }

    // A count shows when at least 2.
    private void fSetTradeCount(RawImage pOLabel, int piCount)
    {
        if (pOLabel == null)
        {
            return;
        }

        // A count of 0 or 1 hides the label.
        if (piCount <= 1)
        {
            UWTextLabel.Hide(pOLabel);
            return;
        }

        UWFont oFont = mOData.Fonts.Get(UWFonts.FontType.Travel);

        if (oFont == null)
        {
            return;
        }

        string sCount = piCount.ToString();

        // Each digit is given the font height plus 2, so "12" with a height of 5 gets a width of
        // 14.
        UWTextLabel.Get(pOLabel).SetLine(
            oFont,
            sCount,
            sCount.Length * (oFont.Height + 2),
            Color.white,
            true,
            FilterMode.Point,
            FontStyle.Bold,
            -0.5f,
            0f);
    }

    // Pixel under the screen position in the 320x200 frame. False = not over the frame.
    public bool TryGetOriginalPoint(Vector2 pOScreenPosition, out float pfX, out float pfY)
    {
        pfX = 0;
        pfY = 0;

        if (mOFrame == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(
            mOFrame,
            pOScreenPosition,
            null,
            out Vector2 oLocal))
        {
            return false;
        }

        // Local coordinates are centred on the frame. Local (0, 0) maps to pixel (160, 100), and
        // local (-160, 100) maps to (0, 0).
        pfX = oLocal.x + ScreenWidth * 0.5f;
        pfY = ScreenHeight * 0.5f - oLocal.y;
        return true;
    }

    // The white "X" sprite over a marked trade slot, made once.
    private Sprite fGetCrossSprite()
    {
        // The sprite is created on first use and shared by all eight mark images.
        if (mOCrossSprite != null)
        {
            return mOCrossSprite;
        }

        Texture2D oTexture = new Texture2D(TradeCrossSize, TradeCrossSize, TextureFormat.RGBA32, false);
        oTexture.name = "UWClassicConversationRenderer trade cross";
        oTexture.filterMode = FilterMode.Point;

        // The centre row and column are lit.
        Color32[] yPixels = new Color32[TradeCrossSize * TradeCrossSize];
        // With a size of 3 the centre index is 1, so 5 of the 9 pixels are lit and the four
        // corners stay transparent.
        const int iCentre = TradeCrossSize / 2;

        for (int y = 0; y < TradeCrossSize; y++)
        {
            for (int x = 0; x < TradeCrossSize; x++)
            {
                bool bLit = x == iCentre || y == iCentre;
                // Pixels are stored row-major, at index y * size + x.
                yPixels[y * TradeCrossSize + x] = bLit ? new Color32(255, 255, 255, 255) : new Color32(0, 0, 0, 0);
            }
        }

        oTexture.SetPixels32(yPixels);
        // Apply uploads the pixels. Without it the texture keeps its initial contents.
        oTexture.Apply();

        // At one pixel per unit, each texel is one unit, which matches the 3x3 sizeDelta the marks
        // receive.
        mOCrossSprite = Sprite.Create(
            oTexture,
            new Rect(0, 0, TradeCrossSize, TradeCrossSize),
            new Vector2(0.5f, 0.5f),
            1f);

        return mOCrossSprite;
    }

    // A texture that cannot be loaded hides the image.
    private void fSetSprite(Image pOImage, UWTexture.TextureTypes peType, int piIndex)
    {
        // With no image or no data, the method returns without touching enabled, so any earlier
        // sprite stays in place.
        if (pOImage == null || mOData == null || mOData.Textures == null)
        {
            return;
        }

        UWTexture oSource;

        try
        {
            oSource = mOData.Textures.GetTextureByType(peType, piIndex);
        }
        catch
        {
            // A lookup that throws hides the image instead of keeping a stale sprite.
            pOImage.enabled = false;
            return;
        }

        fSetSpriteFromTexture(pOImage, oSource);
    }

    private void fSetSpriteFromTexture(Image pOImage, UWTexture lOSource)
    {
        if (lOSource == null)
        {
            pOImage.enabled = false;
            return;
        }

        // The filter mode comes from the game UI when one is present, and Point otherwise.
        Sprite oSprite = UWIconCache.Sprite(lOSource, mOGameUi != null ? mOGameUi.TextureFilterMode : FilterMode.Point);

        pOImage.sprite = oSprite;
        pOImage.color = Color.white;
        // The colour is reset to white before UWIconPalette.Apply runs on the image.
        UWIconPalette.Apply(pOImage);
        ((RectTransform)pOImage.transform).sizeDelta = new Vector2(oSprite.texture.width, oSprite.texture.height);

        pOImage.enabled = true;
    }

    // The canvas and everything on it, built once when missing.
    private void fEnsureCanvas(UWConversationView pOView)
    {
        if (mOCanvas != null)
        {
            return;
        }
        // Only the canvas hangs under mOParent. Everything else is built under the frame.
        mOCanvas = UWUiKit.CreateClassicCanvas(mOParent, "UW Conversation", UWUiSorting.ConversationScreen);
        mOFrame = UWUiKit.CreateClassicFrame(mOCanvas.transform, "Frame");

        int[] yEdgeTops = UWClassicLayout.Conversation.EdgeTops;

        for (int i = 0; i < 3; i++)
        {
            // Left edges sit at x 52 and right edges at x 220, with their tops taken from
            // EdgeTops, which needs at least three entries.
            mOEdges[i] = UWUiKit.CreateImageAt(mOFrame, "Edge left " + (i + 1), 52, yEdgeTops[i]);
            mOEdges[3 + i] = UWUiKit.CreateImageAt(mOFrame, "Edge right " + (i + 1), 220, yEdgeTops[i]);
        }

        // mOData is already set by Open at this point, so the edge sprites load.
        ApplyEdges(pOView);

        mONpcPortrait = UWUiKit.CreateImageAt(mOFrame, "Portrait partner", 45, 11);
        mOPlayerPortrait = UWUiKit.CreateImageAt(mOFrame, "Portrait player", 197, 11);

        // The trade slots, their X marks and counts, once.
        for (int i = 0; i < 4; i++)
        {
            mONpcTradeImages[i] = UWUiKit.CreateImageAt(mOFrame, "Trade item partner " + (i + 1), myNpcTradeSlots[i].X, myNpcTradeSlots[i].Y);
            mOPlayerTradeImages[i] = UWUiKit.CreateImageAt(mOFrame, "Trade item player " + (i + 1), myPlayerTradeSlots[i].X, myPlayerTradeSlots[i].Y);
            mONpcTradeCrossImages[i] = UWUiKit.CreateImageAt(mOFrame, "Mark partner " + (i + 1), myNpcTradeCrosses[i].X, myNpcTradeCrosses[i].Y);
            mOPlayerTradeCrossImages[i] = UWUiKit.CreateImageAt(mOFrame, "Mark player " + (i + 1), myPlayerTradeCrosses[i].X, myPlayerTradeCrosses[i].Y);

            // Both marks of a slot share the cached sprite and its 3x3 size.
            foreach (Image oCross in new Image[] { mONpcTradeCrossImages[i], mOPlayerTradeCrossImages[i] })
            {
                oCross.sprite = fGetCrossSprite();
                oCross.color = Color.white;
                ((RectTransform)oCross.transform).sizeDelta = new Vector2(TradeCrossSize, TradeCrossSize);
            }

            // Each count label sits one pixel to the right of its slot's origin.
            mONpcTradeCounts[i] = UWUiKit.CreateRawImageAt(mOFrame, "Count partner " + (i + 1), myNpcTradeSlots[i].X + 1, myNpcTradeSlots[i].Y);
            mOPlayerTradeCounts[i] = UWUiKit.CreateRawImageAt(mOFrame, "Count player " + (i + 1), myPlayerTradeSlots[i].X + 1, myPlayerTradeSlots[i].Y);
        }

        // Each speaker's name, once.
        mONpcNameImage = UWUiKit.CreateRawImageAt(mOFrame, "Name partner", 48, 2);
        mOPlayerNameImage = UWUiKit.CreateRawImageAt(mOFrame, "Name player", 144, 2);

        // The History area starts at (59, 53) and measures 159 by 78. The Answers area starts at
        // (15, 169) and measures 291 by 30. Their widths equal the wrap widths passed to
        // fRenderInto.
        RectTransform oDialogueArea = fCreateArea("History", 59, 53, 159, 78);
        mOHistoryImage = UWUiKit.CreateRawImageAt(oDialogueArea, "Text", 0, 0);

        RectTransform oChoiceArea = fCreateArea("Answers", 15, 169, 291, 30);
        mOChoiceImage = UWUiKit.CreateRawImageAt(oChoiceArea, "Text", 0, 0);
    }

    private RectTransform fCreateArea(string psName, int piLeft, int piTop, int piWidth, int piHeight)
    {
        RectTransform oArea = UWUiKit.CreateClipArea(mOFrame, psName, UWUiKit.TopLeft);
        // The top is negated because UI y grows upward from the top-left anchor, while the layout
        // counts downward.
        UWUiKit.SetRect(oArea, piLeft, -piTop, piWidth, piHeight);
        return oArea;
    }
}
