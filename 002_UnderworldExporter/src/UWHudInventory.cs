/*
 * Draws the inventory page from the UI's inventory model and answers which cell, body slot or
 * control lies under a screen point. The build methods create the images once, and Update does
 * nothing until the backpack, container and equipment images all exist. Each Update refreshes a
 * UWInventoryView, then fills either the backpack cells or the open bag's cells (never both),
 * along with the hand, shoulder and finger icons, the bag, the arrows and the free weight. A
 * picture is rebuilt only when a cell's thing or picture changed, and each built texture is cached
 * per UWTexture. The pointer queries turn the screen point into a spot through the same geometry.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The first game's inventory page: the eight backpack cells (or the open container's page in the
/// same cells, under its bag and between its scroll arrows), the things in the hands, on the
/// shoulders and on the fingers, the stack counts and the weight still free. It answers which cell,
/// body slot or control lies under a screen point while the panel rests on the inventory.
/// </summary>
public sealed class UWHudInventory
{
    /// <summary>The body slots the page answers for: the five armour pieces, then the six icon slots
    /// in the order of UWPaperdollLayout.IconSlots.</summary>
    public static readonly UWArmorItemMap.BodySlot[] ArmorHitZoneSlots = fHitZoneSlots();

    /// <summary>
    /// The backpack and an open container share these cells, so both image sets have this many
    /// entries.
    /// </summary>
    private const int BackpackCells = UWInventoryView.SlotCount;
    /// <summary>
    /// ArmorHitZoneSlots lists the armour pieces first, so the icon slots start at this index.
    /// </summary>
    private const int ArmourPieces = 5;

    /// <summary>
    /// Gives access to the frame, the data, the panel, the map and the inventory controller.
    /// </summary>
    private readonly UWGameUI mOUi;
    /// <summary>
    /// Rebuilt from the model on every Update; the scroll-arrow queries read the state it had after
    /// the last Update.
    /// </summary>
    private readonly UWInventoryView mOView = new UWInventoryView();

    // What each image shows now, so a picture is rebuilt only when its thing changes.
    internal UWObject[] mBackpackItemsShown;
    internal UWTexture[] mBackpackSourcesShown;
    internal UWObject[] mEquipIconItemsShown;
    internal UWTexture[] mEquipIconSourcesShown;
    internal UWObject[] mContainerItemsShown;
    internal UWTexture[] mContainerSourcesShown;

    /// <summary>
    /// The container images sit in the same cells as the backpack images, and Update enables only
    /// one set at a time.
    /// </summary>
    private RawImage[] mOBackpack;
    private RawImage[] mOBackpackCounts;
    private RawImage[] mOContainer;
    private RawImage[] mOContainerCounts;
    private RawImage[] mOEquipIcons;
    private RawImage mOBagBack, mOBagIcon, mOScrollUp, mOScrollDown, mOWeight;
    private Texture2D mOBagBackPicture, mOUpPicture, mODownPicture;
    private UWTexture mOBagIconShown;
    /// <summary>
    /// int.MinValue matches no weight, so the first shown weight is always drawn, and resetting to
    /// it on hide makes the next show redraw.
    /// </summary>
    private int miWeightShown = int.MinValue;

    public UWHudInventory(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    /// <summary>
    /// Worked order: index 0 is Helmet, 1 Chest, 2 Gloves, 3 Legs, 4 Boots, and index 5 onward
    /// copies UWPaperdollLayout.IconSlots in order.
    /// </summary>
    private static UWArmorItemMap.BodySlot[] fHitZoneSlots()
    {
        UWArmorItemMap.BodySlot[] laSlots = new UWArmorItemMap.BodySlot[ArmourPieces + UWPaperdollLayout.IconSlots.Length];
        laSlots[0] = UWArmorItemMap.BodySlot.Helmet;
        laSlots[1] = UWArmorItemMap.BodySlot.Chest;
        laSlots[2] = UWArmorItemMap.BodySlot.Gloves;
        laSlots[3] = UWArmorItemMap.BodySlot.Legs;
        laSlots[4] = UWArmorItemMap.BodySlot.Boots;
        for (int i = 0; i < UWPaperdollLayout.IconSlots.Length; i++) laSlots[ArmourPieces + i] = UWPaperdollLayout.IconSlots[i].Slot;
        return laSlots;
    }

    /// <summary>
    /// Null until the UI has an inventory; every query then answers -1, null or false.
    /// </summary>
    private UWInventoryModel fModel()
    {
        return mOUi.mOInventory != null ? mOUi.mOInventory.Model : null;
    }

    /// <summary>
    /// True only while the panel rests on the inventory side, not during a turn, so nothing is
    /// drawn or hit mid-turn.
    /// </summary>
    private bool fShown()
    {
        return mOUi.Panel.IsAtRestOn(UWPanelTurn.SideEnum.Inventory);
    }

    // ---- building ----------------------------------------------------------------------------

    /// <summary>The pictures that do not follow the things carried: the bag's back and the arrows.</summary>
    public void LoadSprites()
    {
        UWTextures lOTextures = mOUi.mOUWData.Textures;
        UWPaperdollGeometry lOGeometry = UWPaperdollGeometry.Uw1;
        mOBagBackPicture = UWScreenUi.BuildTexture(lOTextures, UWTexture.TextureTypes.INV, lOGeometry.BagBackPicture, mOUi.TextureFilterMode, true);
        mOUpPicture = UWScreenUi.BuildTexture(lOTextures, UWTexture.TextureTypes.BUTTONS, lOGeometry.UpArrowPicture, mOUi.TextureFilterMode, true);
        mODownPicture = UWScreenUi.BuildTexture(lOTextures, UWTexture.TextureTypes.BUTTONS, lOGeometry.DownArrowPicture, mOUi.TextureFilterMode, true);
        // Clearing the shown bag icon makes fShowBagIcon set and place the icon again on the next
        // Update.
        mOBagIconShown = null;
    }

    public void BuildBackpackSlots()
    {
        // The cells start at 0,0; fShowCell places each one when its picture is set.
        mOBackpack = new RawImage[BackpackCells];
        mOBackpackCounts = new RawImage[BackpackCells];
        for (int i = 0; i < BackpackCells; i++)
        {
            mOBackpack[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Backpack" + i, 0, 0);
            mOBackpackCounts[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "BackpackCount" + i, 0, 0);
        }
        // A single label for the free weight, placed by fShowWeight when its value changes.
        mOWeight = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Weight", 0, 0);
    }

    public void BuildContainerView()
    {
        // Only the bag's back has a fixed spot; the icon and arrows are placed from their picture
        // sizes when drawn.
        mOBagBack = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "BagBack", UWPaperdollGeometry.Uw1.BagBackLeft, UWPaperdollGeometry.Uw1.BagBackTop);
        mOBagIcon = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "BagIcon", 0, 0);
        mOScrollUp = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "ScrollUp", 0, 0);
        mOScrollDown = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "ScrollDown", 0, 0);
        mOContainer = new RawImage[BackpackCells];
        mOContainerCounts = new RawImage[BackpackCells];
        for (int i = 0; i < BackpackCells; i++)
        {
            mOContainer[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Container" + i, 0, 0);
            mOContainerCounts[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "ContainerCount" + i, 0, 0);
        }
    }

    public void BuildEquipmentSlots()
    {
        // Index i here matches UWPaperdollLayout.IconSlots[i] and mOView.Hands[i] in Update.
        mOEquipIcons = new RawImage[UWPaperdollLayout.IconSlots.Length];
        for (int i = 0; i < mOEquipIcons.Length; i++)
        {
            mOEquipIcons[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Equip" + i, 0, 0);
        }
    }

    // ---- each frame --------------------------------------------------------------------------

    /// <summary>Shows what the model holds, while the panel rests on the inventory.</summary>
    public void Update()
    {
        // Needs all three Build methods and the game data; until then Update returns without
        // drawing.
        if (mOBackpack == null || mOContainer == null || mOEquipIcons == null || mOUi.mOUWData == null) return;
        bool lbShown = fShown();
        // -1 stands for no initial player; the view receives it as the maximum load.
        int liMaxLoad = mOUi.mOUWData.InitialPlayer != null ? mOUi.mOUWData.InitialPlayer.MaxWeight : -1;
        // Refreshed even while hidden, so ShowsScrollUp and ShowsScrollDown stay current for the
        // pointer queries.
        mOView.Refresh(fModel(), mOUi.mOUWData, liMaxLoad);
        bool lbContainer = lbShown && mOView.ShowsContainer;
        UWPaperdollGeometry lOGeometry = UWPaperdollGeometry.Uw1;
        for (int i = 0; i < BackpackCells; i++)
        {
            // A default slot has no thing, so it clears the cell. With a bag open the backpack
            // cells are cleared and the container cells filled, and the reverse with no bag open.
            fShowCell(mOBackpack[i], mOBackpackCounts[i], lbShown && !lbContainer ? mOView.Backpack[i] : default(UWInventoryView.Slot),
                i, mBackpackItemsShown, mBackpackSourcesShown);
            fShowCell(mOContainer[i], mOContainerCounts[i], lbContainer ? mOView.Container[i] : default(UWInventoryView.Slot),
                i, mContainerItemsShown, mContainerSourcesShown);
        }
        for (int i = 0; i < mOEquipIcons.Length; i++)
        {
            UWInventoryView.Slot lOSlot = lbShown ? mOView.Hands[i] : default(UWInventoryView.Slot);
            UWPaperdollLayout.IconSlot lOIcon = UWPaperdollLayout.IconSlots[i];
            // The icon is moved only when its picture was just set and is not empty.
            if (fSetPicture(mOEquipIcons[i], lOSlot, i, mEquipIconItemsShown, mEquipIconSourcesShown) && mOEquipIcons[i].texture != null)
            {
                // The ring icons drop a little, as the original draws them.
                float lfDrop = lOIcon.Slot == UWArmorItemMap.BodySlot.LeftRing || lOIcon.Slot == UWArmorItemMap.BodySlot.RightRing
                    ? lOGeometry.RingIconYOffset : 0f;
                mOEquipIcons[i].rectTransform.anchoredPosition = new Vector2(lOIcon.X, -(lOIcon.Y + lfDrop));
            }
        }
        // The bag's back shows only while a container is shown and its picture was loaded.
        mOBagBack.enabled = lbContainer && mOBagBackPicture != null;
        if (mOBagBack.enabled) UWScreenUi.SetTexture(mOBagBack, mOBagBackPicture);
        fShowBagIcon(lbContainer);
        fShowArrow(mOScrollUp, mOUpPicture, lbContainer && mOView.ShowsScrollUp, true);
        fShowArrow(mOScrollDown, mODownPicture, lbContainer && mOView.ShowsScrollDown, false);
        fShowWeight(lbShown);
        // The open map book stays over them.
        if (lbShown && !mOUi.Map.IsMapVisible) fRaise();
    }

    // The inventory's images lie over the frame and the figure: the bag, then the things in the
    // cells, their counts and the weight on top.
    private void fRaise()
    {
        // Each SetAsLastSibling puts an image on top, so the later calls end up above the earlier
        // ones. The weight is last and draws over everything.
        fRaise(mOBagBack, mOBagIcon, mOScrollUp, mOScrollDown);
        fRaise(mOContainer);
        fRaise(mOBackpack);
        fRaise(mOEquipIcons);
        fRaise(mOContainerCounts);
        fRaise(mOBackpackCounts);
        fRaise(mOWeight);
    }

    private static void fRaise(params RawImage[] paImages)
    {
        foreach (RawImage lOImage in paImages)
        {
            // Disabled images keep their place among the siblings.
            if (lOImage.enabled) lOImage.transform.SetAsLastSibling();
        }
    }

    private void fShowCell(RawImage pOImage, RawImage pOCount, UWInventoryView.Slot pOSlot, int piCell,
        UWObject[] paItems, UWTexture[] paSources)
    {
        UWPaperdollGeometry lOGeometry = UWPaperdollGeometry.Uw1;
        // Centring example: a cell centre X of 40 and a texture 17 wide gives 40 - 8.5 = 31.5,
        // which rounds to 32. The row is negated because anchored Y grows upward while rows grow
        // downward.
        if (fSetPicture(pOImage, pOSlot, piCell, paItems, paSources) && pOImage.texture != null)
        {
            // Centred on the cell.
            pOImage.rectTransform.anchoredPosition = new Vector2(
                Mathf.Round(lOGeometry.BackpackCentreX[piCell] - pOImage.texture.width / 2f),
                -Mathf.Round(lOGeometry.BackpackCentreRow[piCell] - pOImage.texture.height / 2f));
        }
        // The count is hidden when the slot does not show one or the cell has no picture.
        if (!pOSlot.ShowsCount || !pOImage.enabled)
        {
            UWTextLabel.Hide(pOCount);
            return;
        }
        UWFont lOFont = mOUi.mOUWData.Fonts.Get(UWFonts.FontType.Small);
        string lsCount = pOSlot.Count.ToString();
        // The count is right-aligned in the cell's box. For example, box X 10 and width 30 with
        // text 7 wide gives X 33, and the top sits one font height above the box's foot.
        UWRectInt lOBox = lOGeometry.BackpackBoxes[piCell];
        if (lOFont == null) return;
        // The count stands at the cell's foot, to its right.
        UWScreenUi.Place(pOCount, lOBox.X + lOBox.Width - lOFont.MeasureText(lsCount), lOBox.Y + lOBox.Height - lOFont.Height);
        // One extra column of width keeps the last glyph from being clipped against the measured
        // width.
        UWScreenUi.SetText(pOCount, lOFont, lsCount, UWUiKit.Colour(UWClassicLayout.Backpack.CountColour), lOFont.MeasureText(lsCount) + 1, false);
    }

    /// <summary>Sets a cell's picture when its thing changed; true when it was set anew.</summary>
    private bool fSetPicture(RawImage pOImage, UWInventoryView.Slot pOSlot, int piCell, UWObject[] paItems, UWTexture[] paSources)
    {
        // The shown arrays may be null or too short; then nothing is remembered and the picture is
        // set again on every call.
        bool lbKnown = paItems != null && paSources != null && piCell < paItems.Length;
        // The work is skipped when the same thing and picture are already shown, unless a thing is
        // present but its texture is missing, which forces a rebuild.
        if (lbKnown && paItems[piCell] == pOSlot.Item && paSources[piCell] == pOSlot.Picture
            && (pOSlot.Item == null || pOImage.texture != null)) return false;
        if (lbKnown)
        {
            paItems[piCell] = pOSlot.Item;
            paSources[piCell] = pOSlot.Picture;
        }
        // An empty slot clears the picture even when it names a picture.
        UWScreenUi.SetTexture(pOImage, pOSlot.Item != null ? fPicture(pOSlot.Picture) : null);
        return true;
    }

    /// <summary>
    /// Keyed by the UWTexture instance and never emptied, so each picture is built at most once for
    /// the life of this object.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<UWTexture, Texture2D> mOPictures =
        new System.Collections.Generic.Dictionary<UWTexture, Texture2D>();

    // Each thing's picture is built once.
    private Texture2D fPicture(UWTexture pOPicture)
    {
        if (pOPicture == null) return null;
        if (!mOPictures.TryGetValue(pOPicture, out Texture2D lOTexture))
        {
            lOTexture = UWScreenUi.BuildTexture(pOPicture, mOUi.TextureFilterMode, true);
            mOPictures[pOPicture] = lOTexture;
        }
        return lOTexture;
    }

    private void fShowBagIcon(bool pbShown)
    {
        // Hidden, or with no container picture, the icon becomes null, which clears it once and
        // then stays unchanged.
        UWTexture lOPicture = pbShown ? mOView.ContainerPicture : null;
        if (lOPicture != mOBagIconShown)
        {
            mOBagIconShown = lOPicture;
            UWScreenUi.SetTexture(mOBagIcon, fPicture(lOPicture));
            if (mOBagIcon.texture != null)
            {
                UWPaperdollGeometry lOGeometry = UWPaperdollGeometry.Uw1;
                // Placed so that the icon's bottom rests on BagIconBottom whatever its height.
                UWScreenUi.Place(mOBagIcon, lOGeometry.BagIconLeft, lOGeometry.BagIconBottom - mOBagIcon.texture.height);
            }
        }
        // Set on every call, because the texture alone does not follow pbShown when the picture is
        // unchanged.
        mOBagIcon.enabled = pbShown && mOBagIcon.texture != null;
    }

    private static void fShowArrow(RawImage pOImage, Texture2D pOPicture, bool pbShown, bool pbUp)
    {
        // Hidden when not wanted or when its picture failed to load; nothing else is set then.
        pOImage.enabled = pbShown && pOPicture != null;
        if (!pOImage.enabled) return;
        UWScreenUi.SetTexture(pOImage, pOPicture);
        UWPaperdollGeometry lOGeometry = UWPaperdollGeometry.Uw1;
        // The arrow's left edge comes from the geometry, given which arrow it is and the picture's
        // width.
        int liLeft = lOGeometry.ArrowLeft(pbUp, pOPicture.width, pOPicture.width);
        UWScreenUi.Place(pOImage, liLeft, lOGeometry.ArrowBottom - pOPicture.height);
    }

    private void fShowWeight(bool pbShown)
    {
        // Without the small font the weight cannot be drawn and is hidden like a closed page.
        UWFont lOFont = mOUi.mOUWData.Fonts.Get(UWFonts.FontType.Small);
        if (!pbShown || lOFont == null)
        {
            UWTextLabel.Hide(mOWeight);
            // The sentinel is restored so the weight is redrawn when the page shows again.
            miWeightShown = int.MinValue;
            return;
        }
        // The label is rebuilt only when the free weight changes.
        if (mOView.RemainingStones != miWeightShown)
        {
            miWeightShown = mOView.RemainingStones;
            string lsWeight = miWeightShown.ToString();
            UWPaperdollGeometry lOGeometry = UWPaperdollGeometry.Uw1;
            int liWidth = lOFont.MeasureText(lsWeight);
            // Centred on the weight's spot. For example, centre X 300 with text 11 wide gives 300
            // - 5.5 = 294.5, which rounds to 294 under Mathf.RoundToInt's round-to-even.
            UWScreenUi.Place(mOWeight, Mathf.RoundToInt(lOGeometry.WeightCentreX - liWidth / 2f), Mathf.RoundToInt(lOGeometry.WeightCentreRow - lOFont.Height / 2f));
            UWScreenUi.SetText(mOWeight, lOFont, lsWeight, UWUiKit.Colour(lOGeometry.FixedWeightColour), liWidth + 1, false);
        }
    }

    // ---- what lies under the pointer ----------------------------------------------------------

    private UWClickRules.InventorySpot fSpotAt(Vector2 pOScreen)
    {
        // Nothing is hit while the page is not at rest or the point falls off the classic screen.
        // The Y is then flipped into a row with 199 - y, so y 0 becomes row 199.
        if (!fShown() || !mOUi.ClassicScreen.TryGetOriginalPoint(pOScreen, out int liX, out int liY)) return UWClickRules.InventorySpot.None;
        return UWPaperdollGeometry.Uw1.SpotAt(liX, 199 - liY);
    }

    private static int fCellOf(UWClickRules.InventorySpot peSpot)
    {
        // Relies on Backpack0 through Backpack0 + 7 being consecutive spot values; any other spot
        // gives -1.
        int liCell = peSpot - UWClickRules.InventorySpot.Backpack0;
        return liCell >= 0 && liCell < BackpackCells ? liCell : -1;
    }

    /// <summary>The backpack cell under the point; -1 off the cells or while a bag is open.</summary>
    public int GetBackpackSlotUnderMouse(Vector2 pOScreen)
    {
        UWInventoryModel lOModel = fModel();
        // With a bag open the same cells belong to the container, so the backpack answers -1.
        if (lOModel == null || lOModel.OpenContainer != null) return -1;
        return fCellOf(fSpotAt(pOScreen));
    }

    /// <summary>The open bag's cell under the point; -1 off the cells or with no bag open.</summary>
    public int GetContainerSlotUnderMouse(Vector2 pOScreen)
    {
        UWInventoryModel lOModel = fModel();
        if (lOModel == null || lOModel.OpenContainer == null) return -1;
        return fCellOf(fSpotAt(pOScreen));
    }

    public UWObject GetBackpackItem(int piSlot)
    {
        UWInventoryModel lOModel = fModel();
        // Out-of-range or negative slots give null rather than throwing.
        return lOModel != null && piSlot >= 0 && piSlot < lOModel.Backpack.Length ? lOModel.Backpack[piSlot] : null;
    }

    public UWObject GetContainerItem(int piSlot)
    {
        UWInventoryModel lOModel = fModel();
        // Range checks on the slot are left to the model.
        return lOModel != null && lOModel.OpenContainer != null ? lOModel.GetContainerItem(piSlot) : null;
    }

    /// <summary>The body slot under the point; null when none.</summary>
    public UWArmorItemMap.BodySlot? GetArmorHitZoneUnderMouse(Vector2 pOScreen)
    {
        if (!fShown() || !mOUi.ClassicScreen.TryGetOriginalPoint(pOScreen, out int liX, out int liY)) return null;
        // The same flip as fSpotAt; the geometry gives null where no body slot lies.
        return UWPaperdollGeometry.Uw1.SlotAt(liX, 199 - liY);
    }

    public bool IsContainerOpenIconUnderMouse(Vector2 pOScreen)
    {
        UWInventoryModel lOModel = fModel();
        // The icon counts only while a bag is open.
        return lOModel != null && lOModel.OpenContainer != null && fSpotAt(pOScreen) == UWClickRules.InventorySpot.ContainerIcon;
    }

    public bool IsContainerScrollUpUnderMouse(Vector2 pOScreen)
    {
        // Both arrow checks use the arrow visibility from the last Update, so a hidden arrow never
        // answers.
        return mOView.ShowsScrollUp
            && UWInventoryView.ControlOf(fSpotAt(pOScreen)) == UWInventoryView.ControlEnum.ScrollUp;
    }

    public bool IsContainerScrollDownUnderMouse(Vector2 pOScreen)
    {
        return mOView.ShowsScrollDown
            && UWInventoryView.ControlOf(fSpotAt(pOScreen)) == UWInventoryView.ControlEnum.ScrollDown;
    }
}
