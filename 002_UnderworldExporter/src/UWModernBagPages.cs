using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The flying container windows - the backpack window the inventory page stands
/// for while it is up, and the floating window of every open container - and the
/// classic equip slots. Storage for UWModernBags, which routes its events here;
/// these speak the common inventory's vocabulary and piles everywhere.
/// </summary>
internal sealed class UWModernBagPages
  {
  private readonly UWModernBags mOBags;
  #region Sizing
  // The window sizing the flying windows of UWModernBags use.
  //
  // A slot is 17 art pixels square, and slots sit two pixels apart. The window
  // leaves six pixels of leather either side of the slots and below them, and the
  // title's rows above them, where the title and the weight share one row.
  /// <summary>The number of slot columns a window shows.</summary>
  internal const int Columns = 4;

  private const int SlotGap = 2;

  private const int SidePad = 6;
  private const int TitleRows = 12;

  private const int BottomPad = 6;

  /// <summary>How long a container window takes to fly open, in seconds.</summary>
  private const float OpenSeconds = 0.25f;
  #endregion

  #region Texture properties (Get only)
  /// <summary>The scroll-arrow art, built from the action-band colours.</summary>
  private Texture2D mOArrowTexture;
  #endregion

  #region Fields
  /// <summary>The arrow's width, in pixels.</summary>
  private const int ArrowWidth = 5;

  /// <summary>The arrow's height, in pixels.</summary>
  private const int ArrowHeight = 3;
  /// <summary>The container windows on screen. The first is the backpack window.</summary>
  private readonly List<Window> mOWindows = new List<Window>();

  /// <summary>Where each open container last sat, to fly its window from.</summary>
  private readonly Dictionary<UWObject, Rect> mOSourceRects = new Dictionary<UWObject, Rect>();

  /// <summary>A window's title badge, in pixels.</summary>
  private const float TitleBadgeSize = 6;

  /// <summary>How far the title badge sits from the window's foot.</summary>
  private const float TitleBadgeShift = 8;

  /// <summary>A slot's number badge, in pixels - six and a half.</summary>
  private const float SlotBadgeSize = 6.5f;
  #endregion

  #region Constructors
  public UWModernBagPages(UWModernBags pOBags)
    {
    mOBags = pOBags;
    }
  #endregion

  #region Properties
  /// <summary>The container windows on screen. The first is the backpack window.</summary>
  internal List<Window> Windows
    {
    get { return mOWindows; }
    }

  /// <summary>Where each open container last sat, to fly its window from.</summary>
  internal Dictionary<UWObject, Rect> SourceRects
    {
    get { return mOSourceRects; }
    }
  #endregion

  #region Finalization methods
  /// <summary>Lets go of the window and its slot art.</summary>
  internal void Release()
    {
    // Only the shared arrow texture and each window's leather are let go here.
    if (mOArrowTexture != null)
      Object.Destroy(mOArrowTexture);
    foreach (Window lOWindow in mOWindows)
      lOWindow.BackArt.Release();
    }
  #endregion

  #region Methods
  /// <summary>
  /// Whether the full-screen inventory page is up. The classic inventory's
  /// backpack and container windows belong to the page while it shows, and the
  /// half's own windows fall silent behind them.
  /// </summary>
  internal static bool IsPageShown
    {
    // && binds tighter than ||, so an active classic frame counts as shown even when no page
    // exists.
    get { return UWModernInventoryPage.Instance != null && UWModernInventoryPage.Instance.IsShown
                 || UWModernClassicFrame.IsActive; }
    }

  /// <summary>The equip slot under a screen point, on the half's panel or the page.</summary>
  internal static bool PanelSlotAt(Vector2 pOPointer, out UWDataImport.UWData.UWArmorItemMap.BodySlot peSlot)
    {
    peSlot = default(UWDataImport.UWData.UWArmorItemMap.BodySlot);
    if (UWModernPanel.Instance != null && UWModernPanel.Instance.TryGetEquipSlotAt(pOPointer, out peSlot)) return true;
    // The half's panel is asked first, and the page only while it shows.
    return IsPageShown && UWModernInventoryPage.Instance.TryGetEquipSlotAt(pOPointer, out peSlot);
    }

  /// <summary>A window's slot rect in screen pixels; the page's others come from the page.</summary>
  internal Rect SlotRect(Window pOWindow, int piSlot)
    {
    // While the page shows, window 0 stands for the page's backpack, and its slots are the page's.
    if (IsPageShown && pOWindow == GetWindow(0))
      return UWModernInventoryPage.Instance.BackpackSlotRect(piSlot);
    // Rect.zero has no width, so no pointer falls in it.
    if (pOWindow == null || piSlot < 0 || piSlot >= pOWindow.Slots.Count) return Rect.zero;
    return pOWindow.Slots[piSlot].ScreenRect;
    }

  /// <summary>Whether a container's window sits on screen - its flying window, or its page.</summary>
  internal bool IsBagOpen(UWObject pOContainer, UWInventoryModel pOInventory)
    {
    if (IsPageShown) return pOInventory != null && pOInventory != null && pOInventory.OpenContainer == pOContainer;
    return mOBags.OpenBags.Bags.Contains(pOContainer);
    }

  /// <summary>The backpack window standing for the inventory page's backpack.</summary>
  internal Window PageWindow()
    {
    Window lOWindow = GetWindow(0);
    UWInventoryModel lOInventory = mOBags.Inventory;
    // The backpack itself always shows from its first slot. Only an open container uses the
    // inventory's scroll offset.
    lOWindow.Container = lOInventory != null ? lOInventory.OpenContainer : null;
    lOWindow.FirstIndex = lOInventory != null && lOInventory.OpenContainer != null
                          ? lOInventory.ContainerScrollOffset : 0;
    return lOWindow;
    }

  /// <summary>
  /// The page's container controls a pointer is over - its scroll arrows and its
  /// up-one-level icon. When one takes the click, returns true.
  /// </summary>
  internal bool PageControls(Vector2 pOPointer, UWInventoryModel pOInventory)
    {
    UWModernInventoryPage lOPage = UWModernInventoryPage.Instance;
    if (!IsPageShown || pOInventory == null || pOInventory.OpenContainer == null) return false;
    UWInventoryView.ControlEnum lOControl = UWInventoryView.ControlOf(lOPage.SpotAt(pOPointer));
    // Each arrow takes the click only while that same arrow is shown.
    if (lOControl == UWInventoryView.ControlEnum.ContainerScrollUp && lOPage.IsScrollUpShown
        || lOControl == UWInventoryView.ControlEnum.ContainerScrollDown && lOPage.IsScrollDownShown)
      {
      pOInventory.ScrollContainer(UWInventoryView.ScrollDeltaOf(lOControl));
      return true;
      }
    if (lOControl != UWInventoryView.ControlEnum.ContainerIcon || !lOPage.IsContainerIconShown) return false;
    // With an empty hand the icon leads back up; with something in the hand it puts
    // that one level up.
    if (pOInventory.CursorItem == null)
      {
      pOInventory.CloseContainer();
      return true;
      }
    // TooHeavy gives the general message. Any other outcome but Nothing is reported as a
    // rejection. In every case the click is taken.
    UWInventoryView.PutOutcomeEnum lOOutcome = UWInventoryView.PutOneLevelUp(pOInventory);
    if (lOOutcome == UWInventoryView.PutOutcomeEnum.TooHeavy)
      {
      if (UWModernUi.Session != null)
        UWModernUi.Session.Messages.SayGeneral(259);
      }
    else if (lOOutcome != UWInventoryView.PutOutcomeEnum.Nothing) mOBags.Drag.ReportRejection(pOInventory);
    return true;
    }

  /// <summary>The item in one screen slot of a window - backpack, sheath or container.</summary>
  internal UWObject GetItem(Window pOWindow, int piSlot)
    {
    UWInventoryModel lOInventory = mOBags.Inventory;
    if (pOWindow.Container == null)
      {
      if (piSlot < 0 || piSlot >= lOInventory.Backpack.Length) return null;
      return lOInventory.Backpack[piSlot];
      }
    List<UWObject> lOContents = pOWindow.Container.Contents;
    int lIIndex = UWInventoryModel.ContentIndexOfShown(lOContents, pOWindow.FirstIndex + piSlot);
    if (lOContents == null || lIIndex < 0 || lIIndex >= lOContents.Count) return null;
    return lOContents[lIIndex];
    }

  /// <summary>Scrolls the container window under a pointer by a number of slot rows.</summary>
  internal void Scroll(Vector2 pOPointer, int piRows)
    {
    Dictionary<UWObject, int> lODict = mOBags.OpenBags.Scroll;
    foreach (Window lOW in mOWindows)
      {
      // Backpack windows and hidden windows do not scroll here.
      if (lOW.Container == null || lOW.Root.gameObject.activeSelf == false || lOW.ScreenRect.Contains(pOPointer) == false) continue;
      int liCurrent;
      lODict.TryGetValue(lOW.Container, out liCurrent);
      // An entry missing from the dictionary reads as 0. The offset never goes below zero, and
      // only the first window under the pointer scrolls.
      lODict[lOW.Container] = Mathf.Max(0, liCurrent + piRows);
      return;
      }
    }

  /// <summary>A backpack window's first slot, in screen pixels; false while it is closed.</summary>
  internal bool TryGetFirstBackpackSlot(out Vector2 pOCentre)
    {
    foreach (Window lOW in mOWindows)
      {
      if (lOW.Container != null || lOW.Root.gameObject.activeSelf == false || lOW.SlotCount <= 0) continue;
      Rect lORect = lOW.Slots[0].ScreenRect;
      // A slot with no width has not been laid out yet. The search then stops instead of trying
      // later windows.
      if (lORect.width <= 0) break;
      pOCentre = lORect.center;
      return true;
      }
    pOCentre = Vector2.zero;
    return false;
    }

  /// <summary>The window slot a screen point is over.</summary>
  internal bool FindSlot(Vector2 pOPointer, out Window pOWindow, out int piSlot)
    {
    if (IsPageShown)
      {
      // The page lifts the backpack's own slots.
      piSlot = UWModernInventoryPage.Instance.BackpackSlotAt(pOPointer);
      // PageWindow refreshes window 0's container and scroll from the inventory, so callers see
      // the page's current contents.
      pOWindow = piSlot >= 0 ? PageWindow() : null;
      return piSlot >= 0;
      }
    foreach (Window lOW in mOWindows)
      {
      if (lOW.Root.gameObject.activeSelf == false) continue;
      for (int liSlot = 0; liSlot < lOW.SlotCount; liSlot++)
        {
        if (lOW.Slots[liSlot].ScreenRect.Contains(pOPointer) == false) continue;
        pOWindow = lOW;
        piSlot = liSlot;
        return true;
        }
      }
    pOWindow = null;
    piSlot = -1;
    return false;
    }

  /// <summary>A container window's own close badge, which empties it into the hand.</summary>
  internal bool FindCloseBadge(Vector2 pOPointer, out Window pOWindow)
    {
    UWInventoryModel lOInventory = mOBags.Inventory;
    // With something in the hand no close badge answers, so the click passes on to the slots and
    // windows.
    if (lOInventory != null && lOInventory.CursorItem == null)
      foreach (Window lOW in mOWindows)
        {
        // The backpack window has no container and so no close badge. A window without a number
        // keeps a zero BadgeRect, which holds no point.
        if (lOW.Container == null || lOW.Root.gameObject.activeSelf == false || lOW.BadgeRect.Contains(pOPointer) == false) continue;
        pOWindow = lOW;
        return true;
        }
    pOWindow = null;
    return false;
    }

  /// <summary>The window under a screen point.</summary>
  internal bool FindWindow(Vector2 pOPointer, out Window pOWindow)
    {
    foreach (Window lOW in mOWindows)
      if (lOW.Root.gameObject.activeSelf && lOW.ScreenRect.Contains(pOPointer)) { pOWindow = lOW; return true; }
    pOWindow = null;
    return false;
    }

  /// <summary>The total rows a window of a given slot row count takes up.</summary>
  internal static int WindowRows(int piRows)
    {
    // The title's rows, then the slot rows with a gap between each pair, then the foot. One row
    // gives 12 + 17 + 0 + 6 = 35; three rows give 12 + 51 + 4 + 6 = 73.
    return TitleRows + piRows * 17 + (piRows - 1) * SlotGap + BottomPad;
    }

  /// <summary>The art pixels a flying window is wide - four slots and six a side.</summary>
  internal static int WindowWidth()
    {
    // 68 + 6 + 12 = 86 art pixels.
    return 4 * 17 + 3 * SlotGap + 2 * SidePad;
    }

  /// <summary>Lays out one window - its slots, title and weight - above a screen point.</summary>
  internal void LayoutWindow(Window pOWindow, int piRows, float pfRight, float pfBottom,
                             int piNumber, string psTitle, string psWeight)
    {
    int liWidth = WindowWidth(), liHeight = WindowRows(piRows);
    float lfScale = mOBags.View.Scale;
    // The scale and alpha go back to rest on every layout, because AnimateOpening shrinks and
    // fades the root. It also reads ScreenRect as the place to fly to, so the layout must run
    // before it in each frame.
    pOWindow.Root.gameObject.SetActive(true);
    float lfX = pfRight - liWidth * lfScale;
    UWUiKit.SetRect(pOWindow.Root, lfX, pfBottom, liWidth * lfScale, liHeight * lfScale);
    pOWindow.Root.localScale = Vector3.one;
    pOWindow.Group.alpha = 1;
    pOWindow.ScreenRect = new Rect(lfX, pfBottom, liWidth * lfScale, liHeight * lfScale);

    // The drawn leather. The texture is built once per window size and kept.
    UWArtStamp lOArt = UWVersionedTexture.Backs(liWidth, liHeight, 0);
    if (!pOWindow.BackArt.IsCurrent(lOArt))
      pOWindow.Back.texture = pOWindow.BackArt.Set(lOArt, UWModernHudArt.BuildPartLeather(
        UWModernLayout.ElementEnum.Bags, mOBags.Data.Textures,
        liWidth, liHeight, UWModernUi.Filter, 0));

    // The title above the slots, after its number badge when the window has one;
    // the weight on the same row, to the right.
    int liSize = Mathf.Max(10, Mathf.RoundToInt(4.5f * lfScale));
    bool lBNumber = piNumber > 0;
    // The badge spans 9 ± 3, art pixels 6 to 12, so the title starts at 14 to clear it.
    float lfTextLeft = (lBNumber ? 14 : 6) * lfScale;
    fShowBadge(pOWindow.Badge, pOWindow.BadgeText, lBNumber ? piNumber : -1,
               9 * lfScale, (liHeight - 6) * lfScale, 6 * lfScale);
    // The title's badge is a button, which empties the bag to the hand.
    float lfDim = 8 * lfScale;
    // The hit square is 8 art pixels across, centred on the same point as the drawn badge, which
    // is 6 across. This lets clicks just outside the disc count.
    pOWindow.BadgeRect = lBNumber
      ? new Rect(lfX + 9 * lfScale - lfDim * 0.5f,
                 pfBottom + (liHeight - 6) * lfScale - lfDim * 0.5f, lfDim, lfDim)
      : Rect.zero;
    pOWindow.Title.fontSize = liSize;
    pOWindow.Title.text = psTitle;
    UWUiKit.SetRect(pOWindow.Title.rectTransform, lfTextLeft,
                    (liHeight - TitleRows) * lfScale, liWidth * lfScale - lfTextLeft - SidePad * lfScale, 10 * lfScale);
    pOWindow.Weight.fontSize = Mathf.Max(9, Mathf.RoundToInt(3.6f * lfScale));
    pOWindow.Weight.text = psWeight;
    UWUiKit.SetRect(pOWindow.Weight.rectTransform, SidePad * lfScale,
                    (liHeight - TitleRows) * lfScale, (liWidth - TitleRows) * lfScale, 10 * lfScale);

    // The slots: four columns.
    int liSlots = piRows * 4;
    while (pOWindow.Slots.Count < liSlots) pOWindow.Slots.Add(fCreateSlot(pOWindow.Root));
    pOWindow.SlotCount = liSlots;
    for (int liIndex = 0; liIndex < pOWindow.Slots.Count; liIndex++)
      {
      Slot lOSlot = pOWindow.Slots[liIndex];
      bool lBUsed = liIndex < liSlots;
      lOSlot.Circle.gameObject.SetActive(lBUsed);
      if (!lBUsed) continue;
      int liColumn = liIndex % 4, liRow = liIndex / 4;
      // Each column steps by 19, a slot and its gap. Column 3 starts at 6 + 57 = 63 and ends at
      // 80, which leaves 6 to the window's edge at 86.
      float lfFromLeft = (SidePad + liColumn * (17 + SlotGap)) * lfScale;
      // Rows count down from under the title. In a three-row window (73 high), row 0 starts 73 -
      // 12 - 17 = 44 up, and row 2 starts 73 - 12 - 51 - 4 = 6 up, which is the foot's padding.
      float lfFromBottom = (liHeight - TitleRows - (liRow + 1) * 17 - liRow * SlotGap) * lfScale;
      UWUiKit.SetRect(lOSlot.Circle.rectTransform, lfFromLeft, lfFromBottom, 17 * lfScale, 17 * lfScale);
      lOSlot.Circle.texture = mOBags.View.SlotArt.Texture;
      lOSlot.ScreenRect = new Rect(lfX + lfFromLeft, pfBottom + lfFromBottom, 17 * lfScale, 17 * lfScale);
      // GetItem reads FirstIndex, so the window's container and first index must be set before it
      // is laid out.
      fShowItem(lOSlot, GetItem(pOWindow, liIndex));
      }

    // The scroll arrows at the right, shown only while there is more to scroll to.
    fShowScrollArrows(pOWindow, piRows, liWidth, liHeight);

    // The window's gold frame, one bar a side, its line breadth from the scale.
    float lfLine = Mathf.Max(2, mOBags.View.Scale * 0.75f);
    // The frame sits one line breadth outside the window all round. The breadth is at least 2, and
    // at a scale of 4 it is 3.
    fSetFrame(pOWindow.Frame, -lfLine, -lfLine, liWidth * lfScale + 2 * lfLine, liHeight * lfScale + 2 * lfLine, lfLine);
    }

  /// <summary>Shows or hides a window's two scroll arrows.</summary>
  private void fShowScrollArrows(Window pOWindow, int piRows, int piWidth, int piHeight)
    {
    // Scrolling goes by whole rows of four, so a first index of 9 is row 2.
    int liFirstRow = pOWindow.FirstIndex / 4;
    int liTotalRows = pOWindow.Container != null && pOWindow.Container.Contents != null
      ? UWInventoryModel.ShownCount(pOWindow.Container.Contents) / 4 + 1 : 0;
    bool lBUp = pOWindow.Container != null && liFirstRow > 0;
    // The down arrow stands while the first row is short of the last row a window of this height
    // could start at. Three rows in a two-row window give a last start of row 1.
    bool lBDown = pOWindow.Container != null && liFirstRow < liTotalRows - piRows;
    // The arrow texture is built once, shared by every window, and destroyed in Release.
    if (mOArrowTexture == null) mOArrowTexture = fBuildArrow();
    float lfScale = mOBags.View.Scale;
    // At the window's right, by the title's row and by the foot.
    float lfX = (piWidth - SidePad + 0.5f) * lfScale;
    float lfTop = (piHeight - TitleRows - 3) * lfScale;
    float lfBottom = SidePad * lfScale;
    pOWindow.ScrollUp.texture = mOArrowTexture;
    pOWindow.ScrollUp.enabled = lBUp;
    UWUiKit.SetRect(pOWindow.ScrollUp.rectTransform, lfX, lfTop, ArrowWidth * lfScale, ArrowHeight * lfScale);
    pOWindow.ScrollDown.texture = mOArrowTexture;
    pOWindow.ScrollDown.enabled = lBDown;
    UWUiKit.SetRect(pOWindow.ScrollDown.rectTransform, lfX, lfBottom, ArrowWidth * lfScale, ArrowHeight * lfScale);
    }

  /// <summary>The little gold chevron the scroll arrows show.</summary>
  private static Texture2D fBuildArrow()
    {
    Color32[] lCPixels = new Color32[ArrowWidth * ArrowHeight];
    Color32 lCGold = (Color32) UWModernPalette.Gold;
    for (int liRow = 0; liRow < ArrowHeight; liRow++)
      for (int liColumn = 0; liColumn < ArrowWidth; liColumn++)
        // The chevron: a triangle.
        lCPixels[liRow * ArrowWidth + liColumn] = Mathf.Abs(liColumn - ArrowWidth / 2) <= ArrowWidth / 2 - liRow
          ? lCGold : new Color32(0, 0, 0, 0);
    return UWTextureFactory.FromColours(lCPixels, ArrowWidth, ArrowHeight, FilterMode.Point, TextureWrapMode.Clamp, "UWModernBags scroll arrow");
    }
  /// <summary>Shows or hides one number badge, with its text taken from a count.</summary>
  private void fShowBadge(RawImage pOBadge, Text pOText, int piNumber, float pfCentreX, float pfCentreY, float pfSize)
    {
    // Any number of zero or less hides the badge, and callers pass -1 for none.
    bool lBShown = piNumber > 0;
    pOBadge.enabled = lBShown;
    pOText.enabled = lBShown;
    if (!lBShown) return;
    pOBadge.texture = mOBags.View.DiscTexture;
    UWUiKit.SetRect(pOBadge.rectTransform, pfCentreX - pfSize * 0.5f, pfCentreY - pfSize * 0.5f, pfSize, pfSize);
    pOText.text = piNumber.ToString();
    // The figure is two thirds of the badge, and no smaller than 9 pixels.
    pOText.fontSize = Mathf.Max(9, Mathf.RoundToInt(pfSize * 0.66f));
    UWUiKit.SetRect(pOText.rectTransform, pfCentreX - pfSize * 0.5f, pfCentreY - pfSize * 0.5f, pfSize, pfSize);
    }

  /// <summary>
  /// Shows a window's four frame bars, one a side, of a width to set all round.
  /// </summary>
  private static void fSetFrame(Image[] pOFrame, float pfX, float pfY, float pfWidth, float pfHeight, float pfLine)
    {
    UWUiKit.SetRect(pOFrame[0].rectTransform, pfX, pfY, pfWidth, pfLine);
    UWUiKit.SetRect(pOFrame[1].rectTransform, pfX, pfY + pfHeight - pfLine, pfWidth, pfLine);
    // The side bars run the full height, so they overlap the top and bottom bars at the corners.
    UWUiKit.SetRect(pOFrame[2].rectTransform, pfX, pfY, pfLine, pfHeight);
    UWUiKit.SetRect(pOFrame[3].rectTransform, pfX + pfWidth - pfLine, pfY, pfLine, pfHeight);
    }

  /// <summary>
  /// Eases an opening container's window from where its contents sat to where it
  /// stands. The window keeps its real size, scaled down to its source cell until
  /// it has travelled.
  /// </summary>
  internal void AnimateOpening(Window pOWindow, UWObject pOBag)
    {
    Dictionary<UWObject, float> lODict = mOBags.OpenBags.OpenedAt;
    float lfOpenedAt;
    Rect lORect;
    // Without both an opening time and a source rect, the window simply stands where the layout
    // put it.
    if (!lODict.TryGetValue(pOBag, out lfOpenedAt) || !mOSourceRects.TryGetValue(pOBag, out lORect)) return;
    float lfT = (Time.unscaledTime - lfOpenedAt) / OpenSeconds;
    if (lfT >= 1)
      {
      // The flight is over: the window stands where it should and the record goes.
      lODict.Remove(pOBag);
      return;
      }
    // A cubic ease-out: at t = 0.5 the window has gone 1 - 0.125 = 0.875 of the way.
    float lfE = 1 - Mathf.Pow(1 - Mathf.Clamp01(lfT), 3);   // ease out: fast, settling
    Rect lORest = pOWindow.ScreenRect;
    float lfX = Mathf.Lerp(lORect.xMin, lORest.xMin, lfE);
    float lfY = Mathf.Lerp(lORect.yMin, lORest.yMin, lfE);
    float lfWidth = Mathf.Lerp(lORect.width, lORest.width, lfE);
    float lfHeight = Mathf.Lerp(lORect.height, lORest.height, lfE);
    pOWindow.Root.anchoredPosition = new Vector2(lfX, lfY);
    // The scale is relative to the resting size the layout gave the root, so at t = 0 the window
    // is as big as the source slot.
    pOWindow.Root.localScale = new Vector3(lfWidth / lORest.width, lfHeight / lORest.height, 1);
    // The window starts at 0.35 alpha and is fully opaque from t = 0.65, before the flight ends.
    pOWindow.Group.alpha = Mathf.Min(1, 0.35f + lfT);
    }

  /// <summary>Shows one item in a window slot's icon, count and ring.</summary>
  private void fShowItem(Slot pOSlot, UWObject pOItem)
    {
    UWTexture lOIcon = null;
    bool lBOpen = mOBags.IsOpen;
    UWModernOpenBags lOOpen = mOBags.OpenBags;
    if (pOItem != null)
      {
      // The item's icon; a container shows its open picture while its window stands.
      lOIcon = pOItem.Icon ?? pOItem.Texture;
      if (lBOpen)
        if (lOOpen.Bags.Contains(pOItem))
          lOIcon = UWObjectAppearance.OpenContainerPicture(mOBags.Data.Textures, pOItem) ?? lOIcon;
      }
    float lfScale = mOBags.View.Scale;
    // An open container wears its number badge at the slot's corner, and its slot
    // is kept as the place its window flies from.
    int liNumber = -1, liAssigned;
    if (lBOpen && pOItem != null && lOOpen.Numbers.TryGetValue(pOItem, out liAssigned))
      {
      liNumber = liAssigned;
      // The source rect is refreshed on every layout while the bag sits in a slot. Only numbered
      // bags record one, and a bag with no record opens in place.
      mOSourceRects[pOItem] = pOSlot.ScreenRect;
      }
    fShowBadge(pOSlot.Badge, pOSlot.BadgeText, liNumber,
               2.5f * lfScale, 14.5f * lfScale, SlotBadgeSize * lfScale);
    float lfRing = 19 * lfScale;
    pOSlot.Ring.texture = mOBags.View.RingTexture;
    // 19 pixels from one pixel outside the corner, so the ring overlaps the 17-pixel slot by one
    // art pixel a side.
    UWUiKit.SetRect(pOSlot.Ring.rectTransform, -lfScale, -lfScale, lfRing, lfRing);
    if (lOIcon == null)
      {
      pOSlot.Icon.enabled = false;
      pOSlot.Count.enabled = false;
      pOSlot.ShownTexture = null;
      return;
      }
    Texture2D lOTexture = UWIconCache.Texture(lOIcon, UWModernUi.Filter);
    pOSlot.Icon.texture = lOTexture;
    pOSlot.Icon.enabled = true;
    pOSlot.ShownTexture = lOIcon;
    // The icon centred in its 17 pixels, narrowed to five sixths of its width.
    float lfFit = 0.8333333f;
    // A 16-wide icon becomes about 13.3 wide and starts about 1.8 in. The vertical gap is an
    // integer division, so a 16-high icon starts at 0.
    UWUiKit.SetRect(pOSlot.Icon.rectTransform, (17 - lOTexture.width * lfFit) * 0.5f * lfScale,
                    (17 - lOTexture.height) / 2 * lfScale,
                    lOTexture.width * lfFit * lfScale, lOTexture.height * lfScale);

    // The count of items in the slot, hiding for that of one.
    int liCount = UWStackRules.CountAtLeastOne(pOItem);
    pOSlot.Count.enabled = liCount > 1;
    if (liCount <= 1) return;
    pOSlot.Count.text = liCount.ToString();
    pOSlot.Count.fontSize = Mathf.Max(9, Mathf.RoundToInt(4 * lfScale));
    UWUiKit.SetRect(pOSlot.Count.rectTransform, 0, -lfScale, 18 * lfScale, 17 * lfScale * 0.6f);
    }

  /// <summary>What a bag's window and slot badge show as: its name, capitalised as its window shows it.</summary>
  internal string Title(UWObject pOItem)
    {
    return UWText.Capitalised(UWText.ObjectName(mOBags.Data, (int) pOItem.ID, false, false, "", UWGrammarCase.Root));
    }

  /// <summary>A bag's window note: its load against its capacity in stone.</summary>
  internal static string BagWeight(UWObject pOBag, DataImport pOData)
    {
    int liTotal = UWInventoryWeight.GetTotalTenthStones(pOBag.Contents, pOData.CommonObjectProperties);
    UWObjectClassProperties.Container lOProperties;
    // Capacity is shown only for a known container with a capacity above zero; otherwise the
    // window shows the load alone.
    if (pOData.ObjectClassProperties != null && pOData.ObjectClassProperties.TryGetContainer((int) pOBag.ID, out lOProperties)
        && lOProperties.CapacityTenthStones > 0)
      return UWText.F("hud.bag.weight_of", UWInventoryWeight.Format(liTotal), UWInventoryWeight.Format(lOProperties.CapacityTenthStones));
    return UWText.F("hud.bag.weight", UWInventoryWeight.Format(liTotal));
    }

  /// <summary>The backpack window or a container's, building as many as asked for.</summary>
  internal Window GetWindow(int piIndex)
    {
    // Missing windows are built in order up to the index asked for. Each is raised above the
    // view's other parts as it is added.
    while (mOWindows.Count <= piIndex)
      {
      Window lOWindow = new Window();
      lOWindow.Root = UWUiKit.CreateGroup(mOBags.View.Root, "Bag " + mOWindows.Count);
      lOWindow.Back = UWUiKit.CreateRawImage(lOWindow.Root, "Leather", true);
      // The window's leather drawn as pixel art.
      UWPixelArtUI.Apply(lOWindow.Back);
      UWUiKit.Stretch(lOWindow.Back.rectTransform);
      // Its title on the left; a container's weight on the right of the same row.
      lOWindow.Title = UWUiKit.CreateText(lOWindow.Root, "Title", TextAnchor.MiddleLeft, UWModernPalette.HudText, UWModernUi.TextUi);
      lOWindow.Title.color = UWModernPalette.Text;
      lOWindow.Weight = UWUiKit.CreateText(lOWindow.Root, "Weight", TextAnchor.MiddleRight, UWModernPalette.HudText, UWModernUi.TextUi);
      lOWindow.Weight.color = new Color(0.9f, 0.84f, 0.69f);   // the HUD's hint gold-white
      // The two scroll arrows at the window's right.
      lOWindow.ScrollUp = UWUiKit.CreateRawImage(lOWindow.Root, "Scroll up", false);
      lOWindow.ScrollDown = UWUiKit.CreateRawImage(lOWindow.Root, "Scroll down", false);
      // The V coordinate runs from 1 down to 0, so the one arrow texture also serves as the down
      // arrow.
      lOWindow.ScrollDown.uvRect = new Rect(0, 1, 1, -1);   // the row-flipped pair of the up arrow
      // The title's badge.
      lOWindow.Badge = UWUiKit.CreateRawImage(lOWindow.Root, "Badge", false);
      lOWindow.BadgeText = UWUiKit.CreateText(lOWindow.Root, "Badge number", TextAnchor.MiddleCenter, UWModernPalette.HudText, UWModernUi.TextUi);
      lOWindow.BadgeText.gameObject.AddComponent<UWCentredGlyph>();
      lOWindow.BadgeText.color = UWModernPalette.LightText;
      // The window's gold frame.
      lOWindow.Frame = new Image[4];
      for (int liSide = 0; liSide < lOWindow.Frame.Length; liSide++)
        {
        lOWindow.Frame[liSide] = UWUiKit.CreateImage(lOWindow.Root, "Frame", UWModernPalette.Gold);
        lOWindow.Frame[liSide].enabled = false;
        }
      lOWindow.Group = lOWindow.Root.gameObject.AddComponent<CanvasGroup>();
      lOWindow.Group.interactable = false;   // the windows take input through the pages, not themselves
      lOWindow.Group.blocksRaycasts = false;
      mOWindows.Add(lOWindow);
      mOBags.View.KeepOnTop();
      }
    return mOWindows[piIndex];
    }
  #endregion

  #region Private methods
  /// <summary>
  /// One slot: a slot background with an icon, the item count at the bottom-right,
  /// a ring and a number badge.
  /// </summary>
  private Slot fCreateSlot(RectTransform pOParent)
    {
    Slot lOSlot = new Slot();
    lOSlot.Circle = UWUiKit.CreateRawImage(pOParent, "Slot", true);
    UWPixelArtUI.Apply(lOSlot.Circle);
    lOSlot.Icon = UWUiKit.CreateRawImage(lOSlot.Circle.rectTransform, "Icon", false);
    UWIconPalette.ApplySmooth(lOSlot.Icon);
    lOSlot.Count = UWUiKit.CreateText(lOSlot.Circle.rectTransform, "Count", TextAnchor.LowerRight, UWModernPalette.HudText, UWModernUi.TextUi);
    lOSlot.Count.color = Color.white;
    lOSlot.Ring = UWUiKit.CreateRawImage(lOSlot.Circle.rectTransform, "Ring", false);
    lOSlot.Badge = UWUiKit.CreateRawImage(lOSlot.Circle.rectTransform, "Badge", false);
    lOSlot.BadgeText = UWUiKit.CreateText(lOSlot.Circle.rectTransform, "Badge number", TextAnchor.MiddleCenter, UWModernPalette.HudText, UWModernUi.TextUi);
    lOSlot.BadgeText.gameObject.AddComponent<UWCentredGlyph>();
    lOSlot.BadgeText.color = UWModernPalette.LightText;
    return lOSlot;
    }
  #endregion

  /// <summary>
  /// The slots of one window, strung along its body, and the title above them.
  /// </summary>
  internal sealed class Window
    {
    public readonly UWVersionedTexture BackArt = new UWVersionedTexture();

    // The scroll arrows at the right of a container window.
    public RawImage ScrollUp, ScrollDown;

    #region Fields
    /// <summary>The window's root.</summary>
    public RectTransform Root;

    /// <summary>The pane, with its leather.</summary>
    public RawImage Back;

    /// <summary>The bag's title.</summary>
    public Text Title;

    /// <summary>A container window's weight.</summary>
    public Text Weight;

    /// <summary>The title's number badge.</summary>
    public RawImage Badge;

    /// <summary>The title's badge figure.</summary>
    public Text BadgeText;

    /// <summary>The title's badge as a button, in screen pixels.</summary>
    public Rect BadgeRect;

    /// <summary>The window's frame, one bar a side - four images.</summary>
    public Image[] Frame;
    #endregion

    #region Properties
    /// <summary>Lets the window fade as one.</summary>
    public CanvasGroup Group;

    /// <summary>Where the window sits on screen, in UI pixels.</summary>
    public Rect ScreenRect;

    /// <summary>The container the window shows, or null for the backpack's.</summary>
    public UWObject Container;

    /// <summary>The number of the first contained item the window shows.</summary>
    public int FirstIndex;

    /// <summary>The slots built.</summary>
    public readonly List<Slot> Slots = new List<Slot>();

    /// <summary>How many slots the window drew last.</summary>
    public int SlotCount;

    #endregion

    #region Constructors
    public Window()
      {
      }
    #endregion
    }

  /// <summary>
  /// One item slot - a slot background with an icon and a count.
  /// </summary>
  internal sealed class Slot
    {
    #region Fields
    /// <summary>The slot background.</summary>
    public RawImage Circle;

    /// <summary>The icon.</summary>
    public RawImage Icon;

    /// <summary>The item count, white, at the bottom-right.</summary>
    public Text Count;

    /// <summary>The slot's own rect, in screen pixels, for hit-testing and hovering.</summary>
    public Rect ScreenRect;

    /// <summary>The icon shown.</summary>
    public UWTexture ShownTexture;

    /// <summary>The ring drawn around the slot.</summary>
    public RawImage Ring;

    /// <summary>The number badge an open container's slot carries.</summary>
    public RawImage Badge;

    /// <summary>The badge figure.</summary>
    public Text BadgeText;
    #endregion

    #region Constructors
    public Slot()
      {
      }
    #endregion
    }
  }
