/*
 * Draws the classic paperdoll page as its own overlay and maps pointer positions back onto its
 * old-screen spots. Each Update checks that a session, data and inventory exist and that the page
 * is wanted. It rebuilds the page picture when its stamp is not current and lays the page into a
 * screen rect. It then refreshes the inventory view and draws the figure, hands, cells, container
 * and weight from it. The hit tests read the same UWModernClassicPage layout and geometry that
 * Update last set, so before the page has been shown they report no spot, no slot and an empty
 * rect.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The classic inventory page standing alone in the modern interface (the character page): the
/// figure with its armour, the things in the hands, shoulders and rings, the eight backpack cells
/// or the open container's with its icon and arrows, and the weight left. The bags take its clicks
/// through the spots it reports; it shows in conversations too.
/// </summary>
public sealed class UWModernInventoryPage
{
    /// <summary>
    /// Narrows the free page's width by the same factor that UWModernClassicPage applies to every
    /// old-screen column.
    /// </summary>
    private const float Squeeze = 0.8333333f;
    /// <summary>
    /// Gap kept between the free page and the right screen edge, in unscaled pixels; it is
    /// multiplied by the pixel scale.
    /// </summary>
    private const float Margin = 4f;

    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed page.
    /// </summary>
    public static UWModernInventoryPage Instance { get; private set; }

    /// <summary>
    /// Inventory snapshot refreshed in each Update that shows the page; the draw steps and the
    /// scroll and icon properties all read from it.
    /// </summary>
    private readonly UWInventoryView mOView = new UWInventoryView();
    private readonly UWModernClassicPage mOPage = new UWModernClassicPage();
    /// <summary>
    /// Holds the page background with the stamp it was built for, so the picture is rebuilt only
    /// when that stamp is no longer current.
    /// </summary>
    private readonly UWVersionedTexture mOBack = new UWVersionedTexture();
    private Canvas mOCanvas;
    private RawImage mOBackImage;
    /// <summary>
    /// The body is at index 0, followed by one image per armour piece in the order fShowFigure
    /// lists them.
    /// </summary>
    private RawImage[] mOFigure;
    private RawImage[] mOHands;
    private RawImage[] mOCells;
    private RawImage[] mOCounts;
    private RawImage mOBagBack, mOBagIcon, mOUp, mODown, mOWeight;
    /// <summary>
    /// Geometry of the current paperdoll, or null until Update first gets past its opening checks;
    /// every hit test guards against null.
    /// </summary>
    private UWPaperdollGeometry mOGeometry;

    public UWModernInventoryPage()
    {
        Instance = this;
    }

    public bool IsShown { get; private set; }
    /// <summary>
    /// A hidden page reports Rect.zero, so it takes up no area on screen.
    /// </summary>
    public Rect ScreenRect => IsShown ? mOPage.ScreenRect : Rect.zero;
    /// <summary>
    /// These three are false while the page is hidden or while the backpack, not a container, fills
    /// the cells.
    /// </summary>
    public bool IsContainerIconShown => IsShown && mOView.ShowsContainer && mOView.ContainerPicture != null;
    public bool IsScrollUpShown => IsShown && mOView.ShowsContainer && mOView.ShowsScrollUp;
    public bool IsScrollDownShown => IsShown && mOView.ShowsContainer && mOView.ShowsScrollDown;

    public bool Contains(Vector2 pOPointer)
    {
        return IsShown && mOPage.ScreenRect.Contains(pOPointer);
    }

    /// <summary>The page's spot under the point, as the classic page numbers them.</summary>
    public UWClickRules.InventorySpot SpotAt(Vector2 pOPointer)
    {
        if (!Contains(pOPointer) || mOGeometry == null)
        {
            return UWClickRules.InventorySpot.None;
        }
        // Converts the point to the old screen's column and row, which are the units the
        // geometry's spots are laid out in.
        mOPage.ToClassic(pOPointer, out int liX, out int liRow);
        return mOGeometry.SpotAt(liX, liRow);
    }

    /// <summary>The backpack (or open container) cell under the point, or -1.</summary>
    public int BackpackSlotAt(Vector2 pOPointer)
    {
        // Subtracting the enums gives the offset from the first cell spot, treating the cells as
        // consecutive spots from Backpack0; e.g. Backpack0 + 3 gives 3. Any spot outside that run
        // gives -1.
        int liCell = SpotAt(pOPointer) - UWClickRules.InventorySpot.Backpack0;
        return liCell >= 0 && liCell < UWInventoryView.SlotCount ? liCell : -1;
    }

    public Rect BackpackSlotRect(int piSlot)
    {
        // A hidden page, a missing geometry or a slot outside 0..SlotCount-1 gives Rect.zero
        // instead of indexing the boxes.
        if (!IsShown || mOGeometry == null || piSlot < 0 || piSlot >= UWInventoryView.SlotCount)
        {
            return Rect.zero;
        }
        // Maps the cell's old-screen box to screen units through the origin and scale set by the
        // last Lay.
        return mOPage.ToScreen(mOGeometry.BackpackBoxes[piSlot]);
    }

    public bool TryGetEquipSlotAt(Vector2 pOPointer, out UWArmorItemMap.BodySlot peSlot)
    {
        // The out value has to be assigned on every path; it only means something when the method
        // returns true.
        peSlot = default(UWArmorItemMap.BodySlot);
        if (!Contains(pOPointer) || mOGeometry == null)
        {
            return false;
        }
        mOPage.ToClassic(pOPointer, out int liX, out int liRow);
        // Null when the point lies on the page but over no body slot.
        UWArmorItemMap.BodySlot? leSlot = mOGeometry.SlotAt(liX, liRow);
        if (leSlot == null)
        {
            return false;
        }
        peSlot = leSlot.Value;
        return true;
    }

    public void Build(Transform pORoot)
    {
        mOCanvas = UWUiKit.CreateOverlayCanvas(pORoot, "Modern inventory page", UWUiSorting.ModernInventoryPage);
        RectTransform lORoot = mOPage.Build(mOCanvas.transform, "Inventory page");
        // Created first so it stays beneath every other image; all later images are moved to the
        // end of the siblings when placed.
        mOBackImage = UWModernClassicPage.CreateImage(lORoot, "Page");
        // One image more than the number of armour pieces, to hold the body.
        mOFigure = new RawImage[UWPaperdollGeometry.ArmourPieces + 1];
        for (int i = 0; i < mOFigure.Length; i++) mOFigure[i] = UWModernClassicPage.CreateImage(lORoot, "Figure " + i);
        mOHands = new RawImage[UWPaperdollLayout.IconSlots.Length];
        for (int i = 0; i < mOHands.Length; i++) mOHands[i] = UWModernClassicPage.CreateImage(lORoot, "Hand " + i);
        mOBagBack = UWModernClassicPage.CreateImage(lORoot, "Bag back");
        mOBagIcon = UWModernClassicPage.CreateImage(lORoot, "Bag icon");
        mOUp = UWModernClassicPage.CreateImage(lORoot, "Scroll up");
        mODown = UWModernClassicPage.CreateImage(lORoot, "Scroll down");
        mOCells = new RawImage[UWInventoryView.SlotCount];
        mOCounts = new RawImage[UWInventoryView.SlotCount];
        for (int i = 0; i < mOCells.Length; i++)
        {
            mOCells[i] = UWModernClassicPage.CreateImage(lORoot, "Cell " + i);
            mOCounts[i] = UWModernClassicPage.CreateImage(lORoot, "Count " + i);
        }
        mOWeight = UWModernClassicPage.CreateImage(lORoot, "Weight");
        // Every image starts hidden and the canvas starts off until Update finds something to
        // show.
        Hide();
    }

    public void Hide()
    {
        IsShown = false;
        if (mOCanvas != null) mOCanvas.enabled = false;
    }

    public void Update(float pfPixelScale)
    {
        IUWModernSession lOSession = UWModernUi.Session;
        UWInventoryModel lOInventory = UWModernUi.Inventory;
        // In the classic frame the page stands in the frame's side panel while it rests on it.
        UWModernClassicFrame lOFrame = UWModernClassicFrame.IsActive ? UWModernClassicFrame.Instance : null;
        // Hides the page when anything needed is missing or the page is not wanted. Without the
        // classic frame the character-page setting decides; inside the frame only the frame's
        // choice of inventory page does.
        if (mOCanvas == null || lOSession == null || UWModernUi.Data == null || lOInventory == null
            || (lOFrame == null ? !UWUserSettingsTable.ModernCharacterPage.Read(UWUserSettings.Data)
                : !lOFrame.ShowsPage(UWModernClassicFrame.PageEnum.Inventory)))
        {
            Hide();
            return;
        }
        UWTextures lOTextures = UWModernUi.Data.Textures;
        // Re-read on every call from the current textures, so the geometry follows whichever art
        // is loaded.
        mOGeometry = UWPaperdollGeometry.Of(lOTextures);
        // The stamp differs only by which geometry is in use (2 for the Uw2 geometry, 1 for any
        // other), so switching geometry forces a rebuild.
        UWArtStamp lOStamp = UWVersionedTexture.Colours(mOGeometry == UWPaperdollGeometry.Uw2 ? 2 : 1, 0, 0);
        if (!mOBack.IsCurrent(lOStamp))
        {
            UWPicture lOPicture = UWHudArt.BuildPaperdollPage(lOTextures);
            // A failed build stores null, and the null check below then hides the page.
            mOBack.Set(lOStamp, lOPicture != null ? UWTextureFactory.FromPicture(lOPicture, UWModernUi.Filter, "Modern inventory page") : null);
        }
        Texture2D lOBack = mOBack.Texture;
        if (lOBack == null)
        {
            Hide();
            return;
        }
        IsShown = true;
        mOCanvas.enabled = true;
        // Page scale is the pixel scale times the user's size for the character page; e.g. pixel
        // scale 2 at 110% gives 2.2.
        float lfScale = pfPixelScale * UWModernLayout.Scale(UWModernLayout.ElementEnum.CharacterPage);
        UWRectInt lOOrigin = UWHudArt.PaperdollPage;
        // The width is narrowed by Squeeze; e.g. a 320×200 back at scale 2 gives 533.3×400.
        float lfWidth = lOBack.width * lfScale * Squeeze, lfHeight = lOBack.height * lfScale;
        Rect lORect;
        if (lOFrame != null)
        {
            // Inside the frame, the frame supplies the rect for the page's old-screen box and its
            // row scale replaces the computed scale; lfWidth and lfHeight are not used on this
            // path.
            lOFrame.TryGetPage(new UWRectInt(lOOrigin.X, lOOrigin.Y, lOBack.width, lOBack.height), out lORect);
            lfScale = UWModernClassicFrame.RowScale;
        }
        else
        {
            // The free page is right-aligned with a margin and centred vertically, then passed
            // through the user's layout. E.g. screen 1920×1080, pixel scale 2 and a 533.3×400 page
            // give x = 1920 - 8 - 533.3 = 1378.7 and y = 340.
            lORect = UWModernLayout.Place(UWModernLayout.ElementEnum.CharacterPage,
                new Rect(Screen.width - Margin * pfPixelScale - lfWidth, Mathf.Round((Screen.height - lfHeight) * 0.5f), lfWidth, lfHeight));
            UWModernLayout.Report(UWModernLayout.ElementEnum.CharacterPage, lORect);
        }
        // Lay has to come before any Place, because placing and the hit tests read the origin and
        // scale it stores.
        mOPage.Lay(lORect, lfScale, lOOrigin.X, lOOrigin.Y);

        UWScreenUi.SetTexture(mOBackImage, lOBack);
        // Placed at the root's corner directly rather than through mOPage.Place, so it is not
        // offset by the origin and is not moved to the top of the draw order.
        UWScreenUi.Place(mOBackImage, 0, 0);
        // A load limit of -1 is passed while no character is loaded.
        int liMaxLoad = lOSession.Character.IsLoaded ? lOSession.Character.MaxLoad : -1;
        // Refresh runs before the draw steps, since they all read the view.
        mOView.Refresh(lOInventory, UWModernUi.Data, liMaxLoad);
        fShowFigure(lOSession);
        fShowHands();
        fShowCells();
        fShowContainer(lOTextures);
        fShowWeight();
    }

    private void fShowFigure(IUWModernSession pOSession)
    {
        // The order matters: index 0 is the body, and index i is armour slot i - 1 in the
        // geometry's ArmourX and ArmourY arrays.
        UWModernFigurePiece[] laPieces =
        {
            UWModernFigurePiece.Body, UWModernFigurePiece.Helmet, UWModernFigurePiece.Gloves, UWModernFigurePiece.Legs,
            UWModernFigurePiece.Chest, UWModernFigurePiece.Boots,
        };
        // The loop is bounded by both lengths, so images beyond the list are left untouched.
        for (int i = 0; i < mOFigure.Length && i < laPieces.Length; i++)
        {
            Texture2D lOPiece = pOSession.Art.FigureTexture(laPieces[i]);
            UWScreenUi.SetTexture(mOFigure[i], lOPiece);
            // A missing piece has its texture cleared and is not placed.
            if (lOPiece == null) continue;
            // The body at its place, each armour piece at its slot's.
            int liX = i == 0 ? mOGeometry.BodyX : mOGeometry.ArmourX[i - 1];
            int liY = i == 0 ? mOGeometry.BodyY : mOGeometry.ArmourY[i - 1];
            mOPage.Place(mOFigure[i], liX, liY);
        }
    }

    private void fShowHands()
    {
        for (int i = 0; i < mOHands.Length; i++)
        {
            UWInventoryView.Slot lOSlot = mOView.Hands[i];
            Texture2D lOPicture = lOSlot.Item != null ? fPicture(lOSlot.Picture) : null;
            UWScreenUi.SetTexture(mOHands[i], lOPicture);
            if (lOPicture == null) continue;
            UWPaperdollLayout.IconSlot lOIcon = mOGeometry.IconSlots[i];
            // Ring icons are drawn lower than their icon slot's Y by the geometry's ring offset;
            // all other slots use the Y as it is.
            float lfDrop = lOIcon.Slot == UWArmorItemMap.BodySlot.LeftRing || lOIcon.Slot == UWArmorItemMap.BodySlot.RightRing
                ? mOGeometry.RingIconYOffset : 0f;
            // X is truncated, while Y is rounded after the drop is added.
            mOPage.Place(mOHands[i], (int)lOIcon.X, Mathf.RoundToInt(lOIcon.Y + lfDrop));
        }
    }

    private void fShowCells()
    {
        // Counts need the small font; without fonts the pictures still draw but every count is
        // hidden.
        UWFont lOFont = UWModernUi.Data.Fonts != null ? UWModernUi.Data.Fonts.Get(UWFonts.FontType.Small) : null;
        for (int i = 0; i < mOCells.Length; i++)
        {
            // The cells show the open container's contents while one is shown, and the backpack's
            // otherwise.
            UWInventoryView.Slot lOSlot = mOView.ShowsContainer ? mOView.Container[i] : mOView.Backpack[i];
            Texture2D lOPicture = lOSlot.Item != null ? fPicture(lOSlot.Picture) : null;
            UWScreenUi.SetTexture(mOCells[i], lOPicture);
            if (lOPicture != null)
            {
                // Centres the picture on the cell; e.g. a centre X of 100 and a width of 16 give
                // 92.
                mOPage.Place(mOCells[i], Mathf.RoundToInt(mOGeometry.BackpackCentreX[i] - lOPicture.width / 2f),
                    Mathf.RoundToInt(mOGeometry.BackpackCentreRow[i] - lOPicture.height / 2f));
            }
            // A count shows only over a drawn picture whose slot asks for one, and only when a
            // font is available.
            if (lOPicture == null || !lOSlot.ShowsCount || lOFont == null)
            {
                UWTextLabel.Hide(mOCounts[i]);
                continue;
            }
            string lsCount = lOSlot.Count.ToString();
            UWRectInt lOBox = mOGeometry.BackpackBoxes[i];
            // The count is right- and bottom-aligned in the cell box; e.g. a box at X 10, width
            // 20, with text 7 wide puts the count at X 23.
            mOPage.Place(mOCounts[i], lOBox.X + lOBox.Width - lOFont.MeasureText(lsCount), lOBox.Y + lOBox.Height - lOFont.Height);
            // The label is one pixel wider than the measured text.
            UWScreenUi.SetText(mOCounts[i], lOFont, lsCount, UWUiKit.Colour(UWClassicLayout.Backpack.CountColour), lOFont.MeasureText(lsCount) + 1, false);
        }
    }

    private void fShowContainer(UWTextures pOTextures)
    {
        bool lbContainer = mOView.ShowsContainer;
        // The bag back and the bag icon show only while a container is open.
        UWScreenUi.SetTexture(mOBagBack, lbContainer ? fBuilt(UWTexture.TextureTypes.INV, mOGeometry.BagBackPicture) : null);
        if (mOBagBack.enabled) mOPage.Place(mOBagBack, mOGeometry.BagBackLeft, mOGeometry.BagBackTop);
        Texture2D lOIcon = lbContainer ? fPicture(mOView.ContainerPicture) : null;
        UWScreenUi.SetTexture(mOBagIcon, lOIcon);
        // The icon is bottom-aligned at BagIconBottom, so a taller icon grows upward.
        if (lOIcon != null) mOPage.Place(mOBagIcon, mOGeometry.BagIconLeft, mOGeometry.BagIconBottom - lOIcon.height);
        // Both arrows are built even when hidden, because the left edge of each depends on both
        // widths.
        Texture2D lOUp = fBuilt(UWTexture.TextureTypes.BUTTONS, mOGeometry.UpArrowPicture);
        Texture2D lODown = fBuilt(UWTexture.TextureTypes.BUTTONS, mOGeometry.DownArrowPicture);
        fShowArrow(mOUp, lOUp, IsScrollUpShown, true, lOUp, lODown);
        fShowArrow(mODown, lODown, IsScrollDownShown, false, lOUp, lODown);
        // The cells draw over the bag's back.
        foreach (RawImage lOCell in mOCells) lOCell.transform.SetAsLastSibling();
        foreach (RawImage lOCount in mOCounts) lOCount.transform.SetAsLastSibling();
    }

    private void fShowArrow(RawImage pOImage, Texture2D pOPicture, bool pbShown, bool pbUp, Texture2D pOUp, Texture2D pODown)
    {
        // A hidden arrow gets no texture, and the image's enabled state then decides whether it is
        // placed.
        UWScreenUi.SetTexture(pOImage, pbShown ? pOPicture : null);
        if (!pOImage.enabled) return;
        // A missing arrow picture counts as width 0 when computing the left edge.
        int liLeft = mOGeometry.ArrowLeft(pbUp, pOUp != null ? pOUp.width : 0, pODown != null ? pODown.width : 0);
        // Arrows are bottom-aligned at ArrowBottom.
        mOPage.Place(pOImage, liLeft, mOGeometry.ArrowBottom - pOPicture.height);
    }

    private void fShowWeight()
    {
        UWFont lOFont = UWModernUi.Data.Fonts != null ? UWModernUi.Data.Fonts.Get(UWFonts.FontType.Small) : null;
        if (lOFont == null)
        {
            UWTextLabel.Hide(mOWeight);
            return;
        }
        // The view's remaining weight, centred on the geometry's weight point; e.g. text 9 wide at
        // centre 50 gives 45.5, which rounds to 46.
        string lsWeight = mOView.RemainingStones.ToString();
        int liWidth = lOFont.MeasureText(lsWeight);
        mOPage.Place(mOWeight, Mathf.RoundToInt(mOGeometry.WeightCentreX - liWidth / 2f), Mathf.RoundToInt(mOGeometry.WeightCentreRow - lOFont.Height / 2f));
        UWScreenUi.SetText(mOWeight, lOFont, lsWeight, UWUiKit.Colour(mOGeometry.WeightColour(UWModernUi.Data.Palettes)), liWidth + 1, false);
    }

    /// <summary>
    /// Converted item pictures keyed by source texture; nothing here removes an entry, so each
    /// picture is converted only once.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<UWTexture, Texture2D> mOPictures =
        new System.Collections.Generic.Dictionary<UWTexture, Texture2D>();
    /// <summary>
    /// Built interface pictures keyed by texture type and index, packed as in fBuilt.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<long, Texture2D> mOBuilt =
        new System.Collections.Generic.Dictionary<long, Texture2D>();

    private Texture2D fPicture(UWTexture pOPicture)
    {
        if (pOPicture == null) return null;
        if (!mOPictures.TryGetValue(pOPicture, out Texture2D lOTexture))
        {
            lOTexture = UWScreenUi.BuildTexture(pOPicture, UWModernUi.Filter, true);
            mOPictures[pOPicture] = lOTexture;
        }
        return lOTexture;
    }

    private Texture2D fBuilt(UWTexture.TextureTypes peType, int piIndex)
    {
        // The type goes in the high 32 bits and the index in the low 32; the uint cast keeps a
        // negative index from sign-extending over the type. E.g. type 3 with index 5 gives
        // 0x0000000300000005.
        long llKey = ((long)peType << 32) | (uint)piIndex;
        if (!mOBuilt.TryGetValue(llKey, out Texture2D lOTexture))
        {
            lOTexture = UWScreenUi.BuildTexture(UWModernUi.Data.Textures, peType, piIndex, UWModernUi.Filter, true);
            mOBuilt[llKey] = lOTexture;
        }
        return lOTexture;
    }
}

/// <summary>
/// A page of the classic screen drawn on its own in the modern interface: its pictures are placed
/// in the old screen's pixels (counted from the page's corner there) and the whole is grown to the
/// rect it stands in, its pixels narrowed as the old screen's were.
/// </summary>
internal sealed class UWModernClassicPage
{
    /// <summary>
    /// Every old-screen column is this fraction of a row's height wide on screen.
    /// </summary>
    private const float Squeeze = 0.8333333f;

    private RectTransform mORoot;
    /// <summary>
    /// Screen units per old-screen row; one old column is this value times Squeeze.
    /// </summary>
    private float mfScale = 1f;
    /// <summary>
    /// The page's corner on the old screen; Place and both conversions subtract it so that
    /// placement is page-relative.
    /// </summary>
    private int miOriginX;
    private int miOriginY;

    public Rect ScreenRect { get; private set; }

    public RectTransform Build(Transform pOParent, string psName)
    {
        mORoot = UWUiKit.CreateGroup(pOParent, psName, Vector2.zero);
        mORoot.pivot = UWUiKit.TopLeft;
        return mORoot;
    }

    /// <summary>A hidden picture on the page, drawn with sharp pixels.</summary>
    public static RawImage CreateImage(RectTransform pORoot, string psName)
    {
        RawImage lOImage = UWUiKit.CreateRawImageAt(pORoot, psName, 0, 0);
        UWPixelArtUI.Apply(lOImage);
        lOImage.enabled = false;
        return lOImage;
    }

    /// <summary>Stands the page in pORect; piOriginX/Y is its corner on the old screen.</summary>
    public void Lay(Rect pORect, float pfScale, int piOriginX, int piOriginY)
    {
        ScreenRect = pORect;
        // Clamped to at least 0.01 so that the divisions here and in ToClassic never divide by
        // zero or by a negative scale.
        mfScale = Mathf.Max(0.01f, pfScale);
        miOriginX = piOriginX;
        miOriginY = piOriginY;
        // Anchored at the parent's bottom-left with a top-left pivot, so positioning at (x, yMax)
        // puts the page's top-left corner at the rect's top-left.
        mORoot.anchorMin = mORoot.anchorMax = Vector2.zero;
        mORoot.pivot = UWUiKit.TopLeft;
        mORoot.anchoredPosition = new Vector2(pORect.x, pORect.yMax);
        // Size is given in unscaled old pixels so that after localScale the root exactly fills
        // pORect; e.g. a 533.3×400 rect at scale 2 gives 320×200.
        mORoot.sizeDelta = new Vector2(pORect.width / (mfScale * Squeeze), pORect.height / mfScale);
        mORoot.localScale = new Vector3(mfScale * Squeeze, mfScale, 1f);
    }

    /// <summary>Places an image by its old-screen corner.</summary>
    public void Place(RawImage pOImage, int piX, int piY)
    {
        UWScreenUi.Place(pOImage, piX - miOriginX, piY - miOriginY);
        // Each placement moves the image to the end of the siblings, so draw order follows the
        // order of Place calls.
        pOImage.transform.SetAsLastSibling();
    }

    /// <summary>The old-screen pixel under a screen point: column and row from the top.</summary>
    public void ToClassic(Vector2 pOScreen, out int piX, out int piRow)
    {
        // Example: ScreenRect x 100 and yMax 500, scale 2, pointer (150, 480) gives column origin
        // + floor(50 / 1.667) = origin + 30 and row origin + floor(20 / 2) = origin + 10.
        piX = miOriginX + Mathf.FloorToInt((pOScreen.x - ScreenRect.x) / (mfScale * Squeeze));
        piRow = miOriginY + Mathf.FloorToInt((ScreenRect.yMax - pOScreen.y) / mfScale);
    }

    public Rect ToScreen(UWRectInt pOBox)
    {
        // The inverse of ToClassic for a whole box; y flips because screen y grows upward while
        // old rows grow downward. E.g. origin row 0, scale 2, a box at row 10 with height 20 has
        // its bottom at yMax - 60.
        return new Rect(ScreenRect.x + (pOBox.X - miOriginX) * mfScale * Squeeze,
            ScreenRect.yMax - (pOBox.Y - miOriginY + pOBox.Height) * mfScale,
            pOBox.Width * mfScale * Squeeze, pOBox.Height * mfScale);
    }
}
