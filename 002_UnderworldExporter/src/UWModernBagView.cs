using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;

//==============================================================================

/// <summary>
/// The open bags drawn on a canvas: the main bag window with its load bar,
/// one window per open bag, a line from the hovered bag to its window, and
/// a tooltip.
///
/// Slot art comes from <see cref="UWModernHudArt"/>; the badge discs and
/// the slot ring are drawn here.
/// </summary>
internal sealed class UWModernBagView
{
    /// <summary>Bag height limits, in item rows. The main bag always has the minimum.</summary>
    private const int MinRows = 2, MaxRows = 6;

    /// <summary>Gap against the window or panel edge, in source pixels.</summary>
    private const int ScreenMargin = 4, WindowGap = 4;

    /// <summary>Height of the weight indicator under the row, in source pixels.</summary>
    private const int LoadBarRows = 2;

    /// <summary>Items in one row of a bag window.</summary>
    private const int SlotsPerRow = 4;

    private readonly UWModernBags mOBags;

    //--------------------------------------------------------------------------

    /// <summary>One source pixel, in screen pixels.</summary>
    internal float Scale
    { get; private set; } = 1.0f;

    //--------------------------------------------------------------------------

    private Canvas mOCanvas;
    private RectTransform mORoot;

    /// <summary>The load indicator under the row: a dark bar, filled left to right</summary>
    private Image mOLoadBack, mOLoadFill;

    /// <summary>A line from the hovered bag to its window.</summary>
    private Image mOHoverLine;

    /// <summary>The hovered item's name and state.</summary>
    private Image mOTooltipBack;
    private Text  mOTooltip;
    private readonly UWVersionedTexture mOSlotArt = new UWVersionedTexture();
    private Texture2D mODiscTexture, mODiscHoverTexture;

    /// <summary>The glyph on a hovered close badge.</summary>
    private const string CloseMark = "×";
    private Texture2D mORingTexture;

    /// <summary>The ground of a hovered close badge.</summary>
    private static readonly Color msBadgeHoverFill
        = new Color(0.45f, 0.26f, 0.09f, 1.0f);

    //==========================================================================

    public UWModernBagView(UWModernBags pOBags)
    {
        mOBags = pOBags;
    }

    //--------------------------------------------------------------------------

    /// <summary>The root canvas node, parent for the pointer item view.</summary>
    internal RectTransform Root => mORoot;

    /// <summary>Slot art, at the current filter.</summary>
    internal UWVersionedTexture SlotArt => mOSlotArt;
    internal Texture2D DiscTexture      => mODiscTexture;
    internal Texture2D DiscHoverTexture => mODiscHoverTexture;
    internal Texture2D RingTexture      => mORingTexture;

    //==========================================================================

    /// <summary>Destroys the textures owned directly here.</summary>
    internal void Release()
    {
        mOSlotArt.Release();
        // The textures are built lazily and may not exist yet.
        if (mODiscTexture      != null) Object.Destroy(mODiscTexture);
        if (mODiscHoverTexture != null) Object.Destroy(mODiscHoverTexture);
        if (mORingTexture      != null) Object.Destroy(mORingTexture);
    }

    /// <summary>
    /// Hides the canvas and releases the room the windows took on screen.
    /// </summary>
    internal void Hide()
    {
        if (mOCanvas != null) mOCanvas.enabled = false;
        // float.MaxValue lies right of any edge Layout reports, which is at most Screen.width.
        mOBags.LeftEdge = float.MaxValue;
    }

    /// <summary>Clears a stale tooltip while the bags stay open but inactive.</summary>
    internal void HideTooltip()
    {
        mOTooltip.enabled     = false;
        mOTooltipBack.enabled = false;
    }

    //==========================================================================

    /// <summary>
    /// Keeps the hover line, pointer item and tooltip above windows opened
    /// afterwards.
    /// </summary>
    internal void KeepOnTop()
    {
        // Order matters: each call moves to the top, so the tooltip ends above the pointer item,
        // and both above the line.
        mOHoverLine.transform.SetAsLastSibling();
        mOBags.Drag.KeepPointerItemOnTop();
        mOTooltipBack.transform.SetAsLastSibling();
        mOTooltip    .transform.SetAsLastSibling();
    }

    //==========================================================================

    /// <summary>
    /// Lays out the main bag, its load bar and the open bags' windows, and
    /// reports the leftmost window edge.
    /// </summary>
    internal void Layout()
    {
        // Built on first layout.
        if (mOCanvas == null) fBuild();

        mOCanvas.enabled = true;

        UWModernPanel lPanel = UWModernPanel.Instance;
        Scale = UWModernUi.PixelScale
              * UWModernLayout.Scale(UWModernLayout.ElementEnum.Bags);
        fEnsureArt();

        UWInventoryModel lInventory = mOBags.Inventory;
        DataImport              lData      = mOBags.Data;
        UWModernBagPages        lPages     = mOBags.Pages;
        UWModernOpenBags        lOpenBags  = mOBags.OpenBags;
        System.Collections.Generic.List<UWModernBagPages.Window> lWindows = lPages.Windows;
        lPages.SourceRects.Clear();

        //------------------------------------------------------------------
        // With the inventory page shown the bag windows are hidden and the
        // page's own edge is reported.

        if (UWModernBagPages.IsPageShown)
        {
            lPages.PageWindow();

            foreach (UWModernBagPages.Window lHidden in lWindows)
            {
                lHidden.Root.gameObject.SetActive(false);
            }

            mOLoadBack.enabled = false;
            mOLoadFill.enabled = false;

            Rect lPage = UWModernInventoryPage.Instance != null
                       ? UWModernInventoryPage.Instance.ScreenRect
                       : Rect.zero;
            // Without a shown page rect the whole screen width is reported.
            mOBags.LeftEdge = lPage.width > 0.0f
                            ? Mathf.Min(Screen.width, lPage.xMin)
                            : Screen.width;
            return;
        }

        //------------------------------------------------------------------
        // The main bag goes against the right edge, left of the slot panel
        // or its handle where either reaches into the bag's height.

        UWModernBagPages.Window lMain = lPages.GetWindow(0);

        // The main window shows the backpack itself, with no container and no scroll.
        lMain.Container  = null;
        lMain.FirstIndex = 0;

        // Margins scale with PixelScale only, not with the bags' own layout scale.
        float lMargin    = ScreenMargin * UWModernUi.PixelScale;

        bool lPlaced = UWModernLayout.IsPlaced(UWModernLayout.ElementEnum.Bags);

        float lWindowW = UWModernBagPages.WindowWidth() * Scale;
        // The window's rows plus 2 for the gap above the load bar (the bar sits 2 source pixels
        // below the window) plus the bar itself, so the panel overlap test covers the bar too.
        float lWindowH = (UWModernBagPages.WindowRows(MinRows) + 2 + LoadBarRows)
                       * Scale;
        float lRight  = Screen.width;

        if (lPanel != null)
        {
            float lTop    = lMargin + lWindowH;
            Rect  lOpen   = lPanel.OpenRect;
            Rect  lHandle = lPanel.HandleRect;
            // Only vertical overlap with the window's band from lMargin to lTop matters; a
            // zero-width rect counts as absent.
            bool  lOpened = lOpen.width   > 0.0f && lOpen.yMin   < lTop && lOpen.yMax   > lMargin;
            bool  lQuick  = lHandle.width > 0.0f && lHandle.yMin < lTop && lHandle.yMax > lMargin;
            if (lOpened || lQuick) lRight = Mathf.Min(Screen.width, lPanel.LeftEdge);
        }

        float lMax    = lRight - WindowGap * UWModernUi.PixelScale;

        Rect lPackRect = UWModernLayout.Place(UWModernLayout.ElementEnum.Bags,
                             new Rect(lMax - lWindowW,
                                      lMargin, lWindowW, lWindowH));

        //------------------------------------------------------------------
        // Each open bag's visible rows, with its scroll kept in range.

        System.Collections.Generic.List<UWDataImport.UWData.UWObject> lBags =
            new System.Collections.Generic.List<UWDataImport.UWData.UWObject>();
        System.Collections.Generic.List<int> lRows = new System.Collections.Generic.List<int>();
        System.Collections.Generic.List<int> lBagWindowRows = new System.Collections.Generic.List<int>();

        if (mOBags.IsOpen)
        {
            foreach (UWDataImport.UWData.UWObject lBag in lOpenBags.Bags)
            {
                int lItems = lBag.Contents != null ? lBag.Contents.Count : 0;
                // One row more than the full rows, so a full last row still leaves an empty row;
                // for example 8 items give 3 rows and 7 give 2. The clamp then keeps 2 to 6 rows
                // on screen.
                int lRowsFit = lItems / SlotsPerRow + 1;
                int lVisibleRows = Mathf.Clamp(lRowsFit, MinRows, MaxRows);

                int lScroll;
                // A bag with no entry yet leaves lScroll at 0 and opens at its top row.
                lOpenBags.Scroll.TryGetValue(lBag, out lScroll);
                // The scroll may reach only the rows past those shown. For example 30 items fit 8
                // rows, show 6, and scroll 0 to 2. A bag that has shrunk has its scroll pulled
                // back here.
                lScroll = Mathf.Clamp(lScroll, 0, Mathf.Max(0, lRowsFit - lVisibleRows));
                // The clamped value is written back, so later reads (hover, slot lookup, the
                // window loop below) see the same first row.
                lOpenBags.Scroll[lBag] = lScroll;

                lBags.Add(lBag);
                lRows.Add(lVisibleRows);
                lBagWindowRows.Add(UWModernBagPages.WindowRows(lVisibleRows));
            }
        }

        UWModernActionBar lActionBar = UWModernActionBar.Instance;
        UWDataImport.UWData.UWBagPlacement.Result lPlacement =
            UWDataImport.UWData.UWBagPlacement.Place(
                new UWDataImport.UWData.UWBagPlacement.Input
                {
                    ScreenWidth   = Screen.width,
                    ScreenHeight  = Screen.height,
                    Scale         = Scale,
                    PixelScale    = UWModernUi.PixelScale,
                    Pack          = UWRectConversion.ToUW(lPackRect),
                    PackPlaced    = lPlaced,
                    PackWindowHeight = UWModernBagPages.WindowRows(MinRows),
                    WindowWidth   = UWModernBagPages.WindowWidth(),
                    BagHeights    = lBagWindowRows.ToArray(),
                    Panel         = UWRectConversion.ToUW(lPanel != null ? lPanel.OpenRect
                                                                    : Rect.zero),
                    Minimap       = UWRectConversion.ToUW(UWModernMinimap.Instance != null
                                                         ? UWModernMinimap.Instance.ScreenRect
                                                         : Rect.zero),
                    ActionBar     = UWRectConversion.ToUW(lActionBar != null
                                                         ? lActionBar.ScreenRect
                                                         : Rect.zero),
                    ScreenMargin  = ScreenMargin,
                    WindowGap     = WindowGap,
                    LoadBarRows   = LoadBarRows,
                });
        // The placement result overrides the pack rect; its right edge and top then serve as the
        // main window's anchor.
        lPackRect = UWRectConversion.ToUnity(lPlacement.Pack);
        lMax = lPackRect.xMax;
        lMargin = lPackRect.y;
        UWModernLayout.Report(UWModernLayout.ElementEnum.Bags, lPackRect);

        //------------------------------------------------------------------
        // The main bag, titled with the carried weight against the maximum
        // load.

        int lCarried = lInventory.GetCarriedTenthStones(lData.CommonObjectProperties);
        // Without a session the maximum is 0, which leaves the load bar empty.
        int lMaximum = UWModernUi.Session != null
                     ? UWModernUi.Session.Character.MaxLoad : 0;
        string lWeight = UWDataImport.UWData.UWText.F("hud.bag.weight_of",
            UWInventoryWeight.Format(lCarried), UWInventoryWeight.Format(lMaximum));

        lPages.LayoutWindow(lMain, MinRows, lMax, lMargin, -1,
                          UWDataImport.UWData.UWText.T("hud.bag.backpack"), lWeight);

        //------------------------------------------------------------------
        // The weight, under the window: a dark bar, filled left to right in
        // the accent by the share of the maximum load carried.

        mOLoadBack.enabled = true;
        mOLoadFill.enabled = true;

        float lLeft    = lMain.ScreenRect.xMin + 5.0f * Scale;
        // An inset of 5 source pixels on the left and 4 on the right.
        float lWidth   = lMain.ScreenRect.width  - 9.0f * Scale;
        float lBarY    = lMain.ScreenRect.yMax   + 2.0f * Scale;
        // No maximum, as when there is no session, leaves the bar empty rather than dividing by
        // zero; an overload fills it fully. For example 120 of 150 gives 0.8.
        float lLoad    = lMaximum > 0 ? Mathf.Clamp01((float) lCarried / lMaximum) : 0.0f;

        UWUiKit.SetRect(mOLoadBack.rectTransform, lLeft, lBarY, lWidth,
                        2.0f * Scale);
        UWUiKit.SetRect(mOLoadFill.rectTransform, lLeft, lBarY, lWidth * lLoad,
                        2.0f * Scale);

        //------------------------------------------------------------------
        // The open bags, one window each.

        int lIndex = 1;

        for (int lAt = 0; lAt < lBags.Count; lAt++)
        {
            UWDataImport.UWData.UWObject lItem = lBags[lAt];
            // Window 0 is always the main bag, so open bags take windows from 1 up, in the order
            // of lOpenBags.Bags.
            UWModernBagPages.Window lWindow    = lPages.GetWindow(lIndex++);

            int lFirstRow;
            lOpenBags.Scroll.TryGetValue(lItem, out lFirstRow);
            lWindow.Container  = lItem;
            // The first shown item index, as whole rows of SlotsPerRow; for example scroll row 2
            // starts at item 8.
            lWindow.FirstIndex = lFirstRow * SlotsPerRow;

            int lNumber;
            // A bag with no number gets 0; the main bag passes -1 instead.
            lOpenBags.Numbers.TryGetValue(lItem, out lNumber);

            // lPlacement.Bags runs parallel to lBagWindowRows, built from lBags in the same order.
            UWDataImport.UWData.UWBagPlacement.Spot lSpot = lPlacement.Bags[lAt];
            lPages.LayoutWindow(lWindow, lRows[lAt],
                              lSpot.Right,
                              lSpot.Bottom, lNumber,
                              lPages.Title(lItem),UWModernBagPages.BagWeight(lItem, lData));

            lPages.AnimateOpening(lWindow, lItem);
        }

        // Windows are reused by index, so any beyond those laid out this time are hidden.
        for (int lAt = lIndex; lAt < lWindows.Count; lAt++)
        {
            lWindows[lAt].Root.gameObject.SetActive(false);
        }

        //------------------------------------------------------------------

        float lLeftEdge = Screen.width;

        foreach (UWModernBagPages.Window lWindow in lWindows)
        {
            // Only active windows with a laid-out width count; with none, the edge stays at
            // Screen.width.
            if (lWindow.Root.gameObject.activeSelf && lWindow.ScreenRect.width > 0.0f)
            {
                lLeftEdge = Mathf.Min(lLeftEdge, lWindow.ScreenRect.xMin);
            }
        }

        mOBags.LeftEdge = lLeftEdge;
    }

    //==========================================================================

    /// <summary>
    /// Marks the bag being pointed at: its window's frame, the slots that
    /// hold it, and a line from the bag to its window.
    /// </summary>
    internal void UpdateHover()
    {
        UWDataImport.UWData.UWObject lHover = null;

        UWModernBagPages lPages = mOBags.Pages;

        //------------------------------------------------------------------

        if (mOBags.IsOpen && UWModernPointer.IsFree && UWPointer.HasMouse)
        {
            Vector2 lPointer = UWPointer.Position;

            UWModernBagPages.Window lWindow;
            int lSlot;

            // An open bag held in a slot wins over the window under the pointer.
            if (lPages.FindSlot(lPointer, out lWindow, out lSlot))
            {
                UWObject lItem = lPages.GetItem(lWindow, lSlot);

                if (lItem != null && mOBags.OpenBags.Bags.Contains(lItem))
                {
                    lHover = lItem;
                }
            }

            // Otherwise the window the pointer is over marks its own bag; the main window has no
            // container and marks nothing.
            if (lHover == null && lPages.FindWindow(lPointer, out UWModernBagPages.Window lOver)
                               && lOver.Container != null)
            {
                lHover = lOver.Container;
            }
        }

        // A hovered close badge shows the hover disc and the close mark.
        UWModernBagPages.Window lCloseHover = null, lStamp = null;
        if (mOBags.IsOpen && UWModernPointer.IsFree && UWPointer.HasMouse)
        {
            lPages.FindCloseBadge(UWPointer.Position, out lCloseHover);
        }
        if (lCloseHover != null)
        {
            lCloseHover.Badge.texture = mODiscHoverTexture;
            lCloseHover.BadgeText.text = CloseMark;
        }

        //------------------------------------------------------------------

        foreach (UWModernBagPages.Window lWindow in lPages.Windows)
        {
            // A hidden window is never framed, even if it still holds the hovered bag.
            bool lOwnsHover = lHover != null
                              && lWindow.Container == lHover
                              && lWindow.Root.gameObject.activeSelf;

            foreach (Image lPart in lWindow.Frame) lPart.enabled = lOwnsHover;

            // If several windows match, the last one in the list gets the line.
            if (lOwnsHover) lStamp = lWindow;

            for (int lSlot = 0; lSlot < lWindow.Slots.Count; lSlot++)
            {
                // A shown slot holding the hovered bag is ringed.
                lWindow.Slots[lSlot].Ring.enabled =    lHover != null
                                                    && lSlot < lWindow.SlotCount
                                                    && lPages.GetItem(lWindow, lSlot) == lHover;
            }
        }

        //------------------------------------------------------------------
        // The line runs from the bag's source box to the edge of its window.

        Rect lBox;

        // SourceRects is cleared at every Layout; a bag with no box recorded since then, or with
        // no window, gets no line.
        if (lStamp == null || !lPages.SourceRects.TryGetValue(lHover, out lBox))
        {
            mOHoverLine.enabled = false;
            return;
        }

        Rect lClip   = lStamp.ScreenRect;
        Vector2 lFrom = lBox.center;
        // The nearest point of the window to the box centre. A centre inside the window gives a
        // zero aim, a negative length, and no line.
        Vector2 lAim  = new Vector2(Mathf.Clamp(lFrom.x, lClip.xMin, lClip.xMax),
                                    Mathf.Clamp(lFrom.y, lClip.yMin, lClip.yMax)) - lFrom;

        // Half the box width plus one source pixel starts the line just outside the box.
        float lLift   = lBox.width * 0.5f + Scale;   // clear of the box
        float lLength = lAim.magnitude - lLift;

        // Towards zero the angle is rounding noise, and the line spins round.
        if (lLength <= 1.0f)
        {
            mOHoverLine.enabled = false;
            return;
        }
        // Normalised only after the length check, so a zero aim is never divided.
        lAim.Normalize();

        RectTransform lLineRT = mOHoverLine.rectTransform;
        // The pivot set in fBuild is at the line's left middle, so this is the start point and the
        // rotation turns about it.
        lLineRT.anchoredPosition = lFrom + lAim * lLift;
        // The line is at least 2 screen pixels thick at small scales.
        lLineRT.sizeDelta        = new Vector2(lLength, Mathf.Max(2.0f, Scale * 0.75f));
        lLineRT.localRotation    = Quaternion.Euler(0.0f, 0.0f,
                                       Mathf.Atan2(lAim.y, lAim.x) * Mathf.Rad2Deg);

        mOHoverLine.enabled = true;
    }

    //==========================================================================

    /// <summary>
    /// The hovered item's name, known effect and weight, beside the pointer.
    /// </summary>
    internal void UpdateTooltip(UWInventoryModel pOInventory, DataImport pOData)
    {
        UWObject lHover = null;
        Vector2 lPointer = Vector2.zero;

        // No tooltip while an item rides the pointer.
        if (mOBags.IsActive && UWModernPointer.IsFree
            && pOInventory.CursorItem == null && UWPointer.HasMouse)
        {
            lPointer = UWPointer.Position;

            // Body slots of the panel are checked before the bag slots.
            if (UWModernBagPages.PanelSlotAt(lPointer, out UWArmorItemMap.BodySlot lBody))
            {
                lHover = pOInventory.GetEquipped(lBody);
            }
            else if (mOBags.Pages.FindSlot(lPointer, out UWModernBagPages.Window lWindow, out int lSlot))
            {
                lHover = mOBags.Pages.GetItem(lWindow, lSlot);
            }
        }

        if (lHover == null)
        {
            mOTooltip.enabled     = false;
            mOTooltipBack.enabled = false;
            return;
        }

        // Counted as at least one, so a single item whose count field is zero still reads as one.
        int  lCount = UWDataImport.UWData.UWStackRules.CountAtLeastOne(lHover);
        string lEffect = fKnownEffect(lHover, pOData,
                                      out string lTalisman, out bool lCursed);
        string lName = lTalisman != null
                     ? UWDataImport.UWData.UWGrammar.Of(pOData).LiteralLabel(lTalisman)
                     : UWDataImport.UWData.UWText.ObjectLabel(
                         pOData, (int) lHover.ID, lCount, lCursed);

        // A talisman's literal label carries no count, so a stack is prefixed by hand; other
        // labels get the count from ObjectLabel.
        if (lTalisman != null && lCount > 1) lName = lCount + " " + lName;
        string lState  = UWDataImport.UWData.UWText.F("hud.bag.weight",
                         UWDataImport.UWData.UWInventoryWeight.Format(
                             UWDataImport.UWData.UWInventoryWeight.GetItemTenthStones(
                                 lHover, pOData.CommonObjectProperties)));

        //------------------------------------------------------------------

        int  lSize  = UWModernUi.FontSize;

        mOTooltip.fontSize = lSize;
        // One line per field.
        int lLines = string.IsNullOrEmpty(lEffect) ? 2 : 3;
        mOTooltip.text     = lName
                           + (string.IsNullOrEmpty(lEffect) ? string.Empty : "\n" + lEffect)
                           + "\n" + lState;

        // At least six font sizes wide, plus one font size of padding split half on each side (see
        // the text rect below).
        float lWidth  = Mathf.Max(lSize * 6.0f,
                                  mOTooltip.preferredWidth + lSize);
        // One extra line of height for padding; for example a size of 16 with 3 lines gives 64.
        float lHeight = lSize * (lLines + 1.0f);

        // The tooltip opens left of and below the pointer, pulled back inside the screen.
        float lLeft = Mathf.Clamp(lPointer.x - lWidth, 0.0f, Screen.width - lWidth);
        float lTop  = Mathf.Clamp(lPointer.y + 4.0f * Scale,
                                  0.0f, Screen.height - lHeight);

        UWUiKit.SetRect(mOTooltipBack.rectTransform, lLeft, lTop, lWidth, lHeight);
        UWUiKit.SetRect(mOTooltip    .rectTransform, lLeft + lSize * 0.5f, lTop,
                        lWidth - lSize, lHeight);
        mOTooltip    .enabled = true;
        mOTooltipBack.enabled = true;
    }

    /// <summary>
    /// One line on an identified item's effect and charges — or, for a
    /// talisman, its name.
    /// </summary>
    private string fKnownEffect(UWObject pOItem, DataImport pOData,
                                out string psTalisman, out bool pbCursed)
    {
        psTalisman = null;
        pbCursed   = false;

        // Only identifiable items whose Heading has both low bits set get an effect line; any
        // other value returns empty.
        if (!UWLoreCheck.CanBeIdentified(pOItem, pOData.CommonObjectProperties)
            || (pOItem.Heading & 3) != 3) return string.Empty;

        //------------------------------------------------------------------
        // A talisman reads as its own name once identified.

        string lTalismanName = UWTalismans.GetName((int) pOItem.ID, pOData.Strings);
        if (!string.IsNullOrEmpty(lTalismanName))
        {
            psTalisman = lTalismanName;
            return string.Empty;
        }

        //------------------------------------------------------------------

        System.Collections.Generic.List<UWObject> lItems =
            UWModernUi.Session != null ? UWModernUi.Session.Inventory.ItemRecords : null;

        UWEnchantment.Result lEnchantment =
            UWEnchantment.Get(pOItem, lItems, pOData.Strings);

        // A cursed item with a name of its own is labelled cursed instead
        // of being given an effect line.
        string lEffect = string.Empty;

        // A cursed item with a name is labelled cursed in the title; it gets no "of" line, though
        // charges are still added below.
        if (lEnchantment.IsCursed
            && !string.IsNullOrEmpty(UWText.ObjectName(
                    pOData, (int) pOItem.ID,
                    UWStackRules.CountAtLeastOne(pOItem) > 1, false)))
        {
            pbCursed = true;
        }
        else if (!string.IsNullOrEmpty(lEnchantment.Name))
        {
            lEffect = UWText.F("hud.item.of", lEnchantment.Name);
        }

        //------------------------------------------------------------------

        // The charges, where the item counts any.
        if (lEnchantment.Charges >= 0)
        {
            string lCharges =
                  lEnchantment.Charges == 0 ? UWText.T("hud.item.no_charges")
                : lEnchantment.Charges == 1 ? UWText.T("hud.item.one_charge")
                : UWText.F("hud.item.charges",
                                  lEnchantment.Charges);

            // The charges follow the effect on one line, or stand alone.
            lEffect = lEffect.Length > 0 ? lEffect + " " + lCharges : lCharges;
        }

        return lEffect;
    }


    //==========================================================================

    private void fEnsureArt()
    {
        UWDataImport.Presentation.UWArtStamp lSlots =
            UWVersionedTexture.Backs(0, 0, 0);
        // Slot art is rebuilt only when its stamp changes. The discs below do not depend on the
        // filter and are kept once built.
        if (mOSlotArt.IsCurrent(lSlots)) return;

        mOSlotArt.Set(lSlots,
            UWModernHudArt.BuildPartSlot(UWModernLayout.ElementEnum.Bags,
                                          mOBags.Data.Textures,
                                          UWModernUi.Filter));

        // The close badge's disc, drawn once.
        if (mODiscTexture == null)
        {
            mODiscTexture = fBuildCircle(64, 29.0f, 3.5f,
                                         UWModernPalette.BadgeFill,
                                         UWModernPalette.Gold);
        }

        // The same disc on the deeper hover fill.
        if (mODiscHoverTexture == null)
        {
            mODiscHoverTexture = fBuildCircle(64, 29.0f, 3.5f,
                                              msBadgeHoverFill,
                                              UWModernPalette.Gold);
        }

        // The ring around a slot holding the hovered bag's own object.
        if (mORingTexture == null)
        {
            // A clear fill leaves only the gold rim, so the slot's item shows through.
            mORingTexture = fBuildCircle(128, 60.0f, 6.0f,
                                         new Color(0.0f, 0.0f, 0.0f, 0.0f),
                                         UWModernPalette.Gold);
        }
    }

    /// <summary>A filled circle with a drawn rim, antialiased at both edges.</summary>
    private static Texture2D fBuildCircle(int piSize, float pfRadius, float pfRim,
                                          Color pOFill, Color pORim)
    {
        Color32[] lBits = new Color32[piSize * piSize];
        // The centre falls between pixels for even sizes; for example 64 gives 31.5, keeping the
        // circle symmetric. Radius 29 then leaves 2.5 pixels clear to the edge.
        float lCentre = (piSize - 1) * 0.5f;

        for (int lY = 0; lY < piSize; lY++)
        {
            for (int lX = 0; lX < piSize; lX++)
            {
                float lDistance = Mathf.Sqrt((lX - lCentre) * (lX - lCentre)
                                           + (lY - lCentre) * (lY - lCentre));
                // The outer edge fades over one pixel centred on the radius: opaque inside radius
                // − 0.5 and clear beyond radius + 0.5.
                float lEdge = Mathf.Clamp01(lDistance - pfRadius + 0.5f);
                // The rim starts at radius − rim with the same one-pixel blend into the fill.
                float lBand = Mathf.Clamp01(lDistance - (pfRadius - pfRim) + 0.5f);

                Color lColour = Color.Lerp(pOFill, pORim, lBand);
                // Alpha is multiplied, so a clear fill, as in the slot ring, stays clear inside
                // the rim.
                lColour.a *= 1.0f - lEdge;

                lBits[lY * piSize + lX] = lColour;
            }
        }

        return UWTextureFactory.FromColours(lBits, piSize, piSize,
                   FilterMode.Bilinear, TextureWrapMode.Clamp, "UWModernBags circle");
    }

    //--------------------------------------------------------------------------

    private void fBuild()
    {
        mOCanvas = UWUiKit.CreateOverlayCanvas(mOBags.transform,
                                              "Modern bags", 42);
        mORoot  = (RectTransform) mOCanvas.transform;

        mOLoadBack = UWUiKit.CreateImage(mORoot, "Load", new Color(0.24f, 0.20f, 0.16f, 0.9f));
        mOLoadFill = UWUiKit.CreateImage(mORoot, "Load fill", UWModernPalette.Accent);

        mOHoverLine = UWUiKit.CreateImage(mORoot, "Hover line", UWModernPalette.Gold);
        // A left-middle pivot lets UpdateHover place the line by its start point and rotate it
        // about that point.
        mOHoverLine.rectTransform.pivot = new Vector2(0.0f, 0.5f);
        mOHoverLine.enabled             = false;

        // The pointer's item, and the tooltip over it.
        mOBags.Drag.BuildPointerItem(mORoot);

        mOTooltipBack = UWUiKit.CreateImage(mORoot, "Tooltip", new Color(0.05f, 0.05f, 0.06f, 0.88f));
        mOTooltip     = UWUiKit.CreateText(mORoot, "Tooltip text",
                                          TextAnchor.MiddleLeft,
                                          UWModernPalette.HudText, UWModernUi.TextUi);
    }
}
