/*
 * Connects the game's UI layers to one player object. Start collects parent and sibling
 * components, adds any UI components that are missing, sizes the inventory display arrays and
 * creates a modern session. Init, which must run after Start because Start clears the ready flag,
 * loads textures and the cursor, builds the classic canvas once and sets that flag. Until then
 * Update does nothing. Once ready, Update routes hotkeys each frame and either hands off to the
 * modern view or lays out the 320x200 classic frame and its black letterbox bars.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport;
using UWData = UWDataImport.UWData;
using UWDataImport.UWData;

/// <summary>
/// Main game UI: builds the classic screen canvas and adds the modern UI components beside it.
/// </summary>
public class UWGameUI : MonoBehaviour
{
    /// <summary>
    /// Found in the parent chain at Start.
    /// </summary>
    internal UWCharacter mCharacter;
    /// <summary>
    /// A null value means keys are never routed, the classic screen always shows and ShownLogLines
    /// comes from the message log.
    /// </summary>
    internal UWControlScheme mControlSchemeRef;

    /// <summary>
    /// Each helper property creates its object on first access and passes this UI as owner. The
    /// backing field stays null until then, which lets OnDestroy skip releasing helpers that were
    /// never made.
    /// </summary>
    public UWClassicScreen ClassicScreen => mOClassicScreen ?? (mOClassicScreen = new UWClassicScreen(this));
    private UWClassicScreen mOClassicScreen;

    internal UWPointerCursor PointerCursor => mOPointerCursor ?? (mOPointerCursor = new UWPointerCursor(this));
    private UWPointerCursor mOPointerCursor;
    private UWGameActions mOGameActions;
    internal UWGameActions Actions => mOGameActions ?? (mOGameActions = new UWGameActions(this));

    /// <summary>
    /// Set by Init.
    /// </summary>
    internal DataImport mOUWData = null;   
    internal Texture2D mOMainTexture = null;

    /// <summary>
    /// Update returns at once while this is false, so it never touches the canvas fields before
    /// Init has built them.
    /// </summary>
    private bool lbIsInitialized = false; // Only set true when we're fully set up with data

    /// <summary>
    /// Inspector-set texture shown full-frame behind the main frame image.
    /// </summary>
    public Texture2D UWBackground;
    /// <summary>
    /// Passed both to the main screen texture and to the pointer cursor load.
    /// </summary>
    public FilterMode TextureFilterMode;

    internal UWViewportCamera Viewport => mOViewport ?? (mOViewport = new UWViewportCamera(this));
    private UWViewportCamera mOViewport;

    public UWPointerZones PointerZones => mOPointerZones ?? (mOPointerZones = new UWPointerZones(this));
    private UWPointerZones mOPointerZones;
    public UWTextEntryState TextEntry => mOTextEntry ?? (mOTextEntry = new UWTextEntryState(this));
    private UWTextEntryState mOTextEntry;
    internal UWWeaponSway WeaponSway => mOWeaponSway ?? (mOWeaponSway = new UWWeaponSway(this));
    private UWWeaponSway mOWeaponSway;
    public UWClassicHud Classic => mOClassic ?? (mOClassic = new UWClassicHud(this));
    private UWClassicHud mOClassic;

    #region Screen scaling helpers

    /// <summary>
    /// Built once, on the first Init. Update switches it on or off each frame to match classic
    /// visibility.
    /// </summary>
    internal GameObject mCanvasRoot = null;

    /// <summary>
    /// Centred 320x200 reference rectangle. Update scales it horizontally and adds
    /// UWClassicWide.Extra to its width.
    /// </summary>
    internal RectTransform mGameFrame = null;

    /// <summary>
    /// Black bars that fill the space around the game frame. Their sizes are recomputed every
    /// visible frame.
    /// </summary>
    private RectTransform mBackdropLeftRect;
    private RectTransform mBackdropRightRect;
    private RectTransform mBackdropTopRect;
    private RectTransform mBackdropBottomRect;

    // Sprites UI
    internal Image mBackgroundImage = null;
    /// <summary>
    /// Drawn above the background and window picture because it is created after them.
    /// </summary>
    internal Image mMainFrameImage = null;

    #endregion

    #region Game world hooks

    /// <summary>
    /// Cached Interaction component. It may stay null, and command and cursor code reads it
    /// directly.
    /// </summary>
    internal Interaction mOInteraction = null;

    internal UWInventory mOInventory = null;

    /// <summary>
    /// Created on the first routed frame. It is reused after that.
    /// </summary>
    private UWGameUiKeys mOKeys = null;   // router sink for hotkey gates and handlers

    internal UWControlScheme mOControlScheme = null;

    /// <summary>
    /// Exists only when this object has both a UWCharacter and an Interaction at Start.
    /// </summary>
    private UWModernSessionUw1 mOModernSession;

    internal Interaction fFindInteraction()
    {
        // Only a null cache triggers the lookup, so a missing component is searched for again on
        // every call.
        if (mOInteraction == null)
        {
            mOInteraction = this.GetComponent<Interaction>();
        }

        return mOInteraction;
    }

    /// <summary>
    /// False when no Interaction component exists.
    /// </summary>
    public bool IsSpellTargeting =>
        fFindInteraction() != null && mOInteraction.IsSpellTargeting;
    #endregion

    /// <summary>
    /// When a session hands us its import, we can start setting stuff up.
    /// </summary>
    public void Init(UWDataImport.DataImport pOUWData)
    {
        // A repeated call reuses the existing canvas and only swaps the sprites and reloads
        // textures.
        mOUWData = pOUWData;

        // Runes are loaded before setup and refreshed only after the ready flag is set.
        Runes.fLoadSelectedRunes();

        // Fetches index 0 of the numbered texture type and converts it with repeat wrapping for
        // the main frame.
        UWData.UWTexture lOUWTextureMain = mOUWData.Textures.GetTextureByType((UWData.UWTexture.TextureTypes)38, 0);
        mOMainTexture = UWTextureFactory.FromTexture(
            lOUWTextureMain, TextureFilterMode, "UWGameUI main screen", TextureWrapMode.Repeat);

        // Must happen before the canvas exists, since Update applies the cursor as soon as the
        // flag is set.
        PointerCursor.Load(mOUWData, TextureFilterMode);

        if (mCanvasRoot == null)
        {
            // Also runs the classic HUD build steps that create the inventory and message log
            // images loaded just below.
            fInstantiateCanvas();
        }

        // fToSprite returns null for a null texture, so an unset UWBackground leaves the image
        // without a sprite.
        mBackgroundImage.sprite = fToSprite(UWBackground);
        mMainFrameImage.sprite = fToSprite(mOMainTexture);

        Inventory.LoadSprites();
        MessageLog.LoadSprites();

        // Set last, after the canvas and sprites exist, so the first active Update finds every
        // field it needs.
        lbIsInitialized = true;

        // Refresh the selected runes
        Runes.fRefreshSelectedRunes();
    }


    /// <summary>
    /// Uses the control scheme's setting when a scheme exists, otherwise every line the message log
    /// holds.
    /// </summary>
    public int ShownLogLines =>
        mControlSchemeRef == null ? MessageLog.LogLineCount : UWControlScheme.Ui.ShownLogLines;

    #region Child UI components

    internal UWHudCompass Compass => Classic.Compass;
    internal UWHudConversation Conversation => Classic.Conversation;
    internal UWHudMessageLog MessageLog => Classic.MessageLog;
    internal UWHudOptions Options => Classic.Options;
    internal UWHudCommands Commands => Classic.Commands;
    internal UWHudPictures Pictures => Classic.Pictures;
    internal UWHudMap Map => Classic.Map;
    internal UWAutomapPictures AutomapPictures => Classic.AutomapPictures;
    internal UWHudInventory Inventory => Classic.Inventory;
    internal UWHudRunes Runes => Classic.Runes;
    internal UWHudPanel Panel => Classic.Panel;

    #endregion

    #region Input

    private void fRouteKeys()
    {
        // Without a scheme or its Controls, nothing routes and the keys object is not created.
        if ((mControlSchemeRef != null ? mControlSchemeRef.Controls : null) == null)
        {
            return;
        }

        if (mOKeys == null)
        {
            mOKeys = new UWGameUiKeys(this);
        }

        // This UI's keys object answers the router's gate checks and runs its handlers.
        UWHotkeys.Route(UWHotkeySite.Policy, mOKeys);
    }

    // Shows the map when carrying one and it is not shown yet.
    public bool OpenBigMap()
    {
        // Returns false when nothing qualifying is carried or the map is already up. Otherwise it
        // reports whether the toggle left the map visible.
        if (!IsCarryingMap || Map.IsMapVisible)
        {
            return false;
        }

        fToggleMapByKey();

        return Map.IsMapVisible;
    }

    // Hide the map if shown; else show it when carrying a map.
    internal void fToggleMapByKey()
    {
        // Tests the map background's active state instead of IsMapVisible. A missing background
        // image counts as hidden and leads to the show branch.
        if (Map.mMapBackgroundImage != null && Map.mMapBackgroundImage.gameObject.activeSelf)
        {
            Map.HideMap();
        }
        else if (IsCarryingMap)
        {
            Map.ShowMap(Map.CurrentMapLevelIndex);
        }
    }

    internal bool IsCarryingMap
    {
        get
        {
            // Looked up fresh on each call rather than read from the cached mOInventory.
            UWInventory lOInventory = this.GetComponent<UWInventory>();
            if (lOInventory == null)
            {
                return false;
            }

            // Linear scan over every inventory object. It stops at the first object whose ID is
            // 315.
            foreach (UWObject lOObject in lOInventory.EnumerateAll())
            {
                if (lOObject != null && lOObject.ID == 315)
                {
                    return true;
                }
            }

            return false;
        }
    }

    #endregion

    #region Setup

    private void Start()
    {
        mCharacter = this.GetComponentInParent<UWCharacter>();
        mControlSchemeRef = this.GetComponentInParent<UWControlScheme>();
        PointerZones.Attach(this.GetComponentInParent<UWPlayerMovement>());

        // Clears readiness. If Init had already run, this undoes it and Update would stay idle.
        lbIsInitialized = false;
        mOInventory = this.GetComponent<UWInventory>();

        if (mOInventory == null)
        {
            // Added when absent, so later code can rely on an inventory existing.
            mOInventory = this.gameObject.AddComponent<UWInventory>();
        }

        if (this.GetComponent<UWHelpWindow>() == null)
        {
            this.gameObject.AddComponent<UWHelpWindow>();
        }

        // Backpack and container views show 8 entries each. The equip view has five fewer slots
        // than ArmorHitZoneSlots, for example 7 for 12 entries.
        Inventory.mBackpackItemsShown = new UWObject[8];
        Inventory.mBackpackSourcesShown = new UWData.UWTexture[8];
        Inventory.mEquipIconItemsShown =
            new UWObject[UWHudInventory.ArmorHitZoneSlots.Length - 5];
        Inventory.mEquipIconSourcesShown =
            new UWData.UWTexture[UWHudInventory.ArmorHitZoneSlots.Length - 5];
        Inventory.mContainerItemsShown = new UWObject[8];
        Inventory.mContainerSourcesShown = new UWData.UWTexture[8];

        // Uses the Camera on this same object, which may be null if none is attached.
        Viewport.Attach(this.GetComponent<Camera>());

        {
            // Checks this object rather than the parent chain used for mCharacter.
            UWCharacter lOCharacter = this.GetComponent<UWCharacter>();
            Interaction lOInteraction = this.GetComponent<Interaction>();
            if (lOCharacter != null && lOInteraction != null)
            {
                mOModernSession = new UWModernSessionUw1(this, lOCharacter, lOInteraction);
                // Published globally. OnDestroy clears it only if it is still this instance's
                // session.
                UWModernUi.Session = mOModernSession;
            }
        }

        // Each add below is skipped when the component is already present, so no duplicates are
        // added.
        if (this.GetComponent<UWModernHud>() == null)
        {
            this.gameObject.AddComponent<UWModernHud>();
        }

        if (this.GetComponent<UWModernBags>() == null)
        {
            this.gameObject.AddComponent<UWModernBags>();
        }

        if (this.GetComponent<UWModernPanel>() == null)
        {
            this.gameObject.AddComponent<UWModernPanel>();
        }

        if (this.GetComponent<UWModernMinimap>() == null)
        {
            this.gameObject.AddComponent<UWModernMinimap>();
        }

        if (this.GetComponent<UWModernActionBar>() == null)
        {
            this.gameObject.AddComponent<UWModernActionBar>();
        }

        if (this.GetComponent<UWModernRunePanel>() == null)
        {
            this.gameObject.AddComponent<UWModernRunePanel>();
        }

        if (this.GetComponent<UWModernQuestion>() == null)
        {
            this.gameObject.AddComponent<UWModernQuestion>();
        }

        if (this.GetComponent<UWModernConversation>() == null)
        {
            this.gameObject.AddComponent<UWModernConversation>();
        }

        if (this.GetComponent<UWModernLayoutEditor>() == null)
        {
            this.gameObject.AddComponent<UWModernLayoutEditor>();
        }

        if (this.GetComponent<UWDebugHost>() == null)
        {
            this.gameObject.AddComponent<UWDebugHost>();
        }
    }

    #endregion

    #region Update

    private void Update()
    {
        if (!lbIsInitialized)
        {
            return;
        }

        // Updated before routing so text-entry gates and key locks see this frame's state.
        UWControls.SetTextEntryActive(TextEntry.LocksKeys);
        // Refreshes the cache that cursor handling and command handlers read directly.
        fFindInteraction();
        fRouteKeys();
        Runes.fRefreshSpellIconsIfChanged();

        // Classic is visible when there is no scheme, when the policy does not restrict it to the
        // map, or when the map is showing.
        bool lbClassicVisible =
            mControlSchemeRef == null ||
            !UWControlScheme.Ui.Policy.ClassicScreenOnlyUnderMap ||
            Map.IsMapVisible;
        UWClassicWide.Update(
            mControlSchemeRef == null || !UWControlScheme.Ui.Policy.ClassicScreenOnlyUnderMap,
            Conversation.mbConversationFrame || Map.IsMapVisible);
        // Deactivating the root hides every classic image at once.
        mCanvasRoot.SetActive(lbClassicVisible);

        if (!lbClassicVisible)
        {
            // Modern path: switches the viewport over, applies the modern cursor and skips all
            // classic layout.
            Viewport.Apply(false);
            PointerCursor.ApplyModern(mOInteraction);
            return;
        }

        Viewport.Apply(true);

        // Only x is scaled, so one reference unit of frame width covers HorizontalPixelFactor
        // canvas units.
        mGameFrame.localScale = new Vector3(UWClassicScreen.HorizontalPixelFactor, 1f, 1f);
        mGameFrame.sizeDelta = new Vector2(
            320f + UWClassicWide.Extra,
            200f);
        Classic.ApplyWideFrame();

        float lfCanvasWidth = UWUiFit.CanvasWidth;
        float lfShift = UWHelpLayout.FrameShift(lfCanvasWidth);
        float lfMargin = ClassicScreen.fGetLetterboxMarginRefUnits();
        // Right bar takes whatever width remains after the left margin and the scaled frame.
        // Example: canvas 800, margin 100, frame 320 at factor 1.2 (384 wide) gives max(0, 700 −
        // 384) = 316. A frame wider than the space gives 0.
        float lfRightMargin = Mathf.Max(
            0f,
            (lfCanvasWidth - lfMargin) - mGameFrame.sizeDelta.x * UWClassicScreen.HorizontalPixelFactor);
        // Frame is offset horizontally by the help layout shift and stays vertically centred.
        mGameFrame.anchoredPosition = new Vector2(lfShift, 0f);
        mBackdropLeftRect.sizeDelta = new Vector2(lfMargin, mBackdropLeftRect.sizeDelta.y);
        mBackdropRightRect.sizeDelta = new Vector2(lfRightMargin, mBackdropRightRect.sizeDelta.y);
        // Equal top and bottom bars. Canvas height 240 gives (240 − 200) / 2 = 20 each, and
        // heights under 200 give 0.
        float lfVerticalMargin = Mathf.Max(
            0f,
            (UWUiFit.CanvasHeight - 200f) / 2f);
        mBackdropTopRect.sizeDelta = new Vector2(mBackdropTopRect.sizeDelta.x, lfVerticalMargin);
        mBackdropBottomRect.sizeDelta = new Vector2(mBackdropBottomRect.sizeDelta.x, lfVerticalMargin);

        // Runs after the layout so the classic HUD works with this frame's sizes.
        Classic.Update();
        PointerZones.Update();
        PointerCursor.ApplyClassic(mOInteraction);
    }

    #endregion

    #region Canvas

    private void fInstantiateCanvas()
    {
        // Build order matters. BuildAfterCanvas needs the frame and images that fBuildCanvas
        // creates.
        fBuildCanvas();
        mCanvasRoot.name = "Classic UI Canvas";
        Classic.BuildAfterCanvas();
    }

    private void fBuildCanvas()
    {
        Canvas lOCanvas = UWUiKit.CreateClassicCanvas(this.transform, "Classic UI Canvas", 0);
        mCanvasRoot = lOCanvas.gameObject;

        RectTransform lORoot = (RectTransform)mCanvasRoot.transform;
        // Zero-size image pinned to the left edge at full height. Update sets its width.
        Image lOBackdropLeft = UWUiKit.CreateFrameImage(lORoot, "BackdropLeft", 0f, 0f, 0f, 0f, Color.black);
        mBackdropLeftRect = (RectTransform)lOBackdropLeft.transform;
        mBackdropLeftRect.anchorMin = new Vector2(0f, 0f);
        mBackdropLeftRect.anchorMax = new Vector2(0f, 1f);
        mBackdropLeftRect.pivot = new Vector2(0f, 0.5f);
        mBackdropLeftRect.anchoredPosition = Vector2.zero;
        mBackdropLeftRect.offsetMin = new Vector2(0f, 0f);
        mBackdropLeftRect.offsetMax = new Vector2(0f, 0f);
        // Mirror of the left bar, pinned to the right edge.
        Image lOBackdropRight = UWUiKit.CreateFrameImage(lORoot, "BackdropRight", 0f, 0f, 0f, 0f, Color.black);
        mBackdropRightRect = (RectTransform)lOBackdropRight.transform;
        mBackdropRightRect.anchorMin = new Vector2(1f, 0f);
        mBackdropRightRect.anchorMax = new Vector2(1f, 1f);
        mBackdropRightRect.pivot = new Vector2(1f, 0.5f);
        mBackdropRightRect.anchoredPosition = Vector2.zero;
        mBackdropRightRect.offsetMin = new Vector2(0f, 0f);
        mBackdropRightRect.offsetMax = new Vector2(0f, 0f);
        // Edge 1 anchors the bar to the top, edge 0 to the bottom.
        mBackdropTopRect = fCreateBar("BackdropTop", lORoot, 1f);
        mBackdropBottomRect = fCreateBar("BackdropBottom", lORoot, 0f);

        // Anchored and pivoted at the centre, so size and scale changes grow it evenly about the
        // middle.
        GameObject lOGameObj = new GameObject("GameFrame", typeof(RectTransform));
        lOGameObj.transform.SetParent(lORoot, false);
        mGameFrame = (RectTransform)lOGameObj.transform;
        mGameFrame.anchorMin = new Vector2(0.5f, 0.5f);
        mGameFrame.anchorMax = new Vector2(0.5f, 0.5f);
        mGameFrame.pivot = new Vector2(0.5f, 0.5f);
        mGameFrame.sizeDelta = new Vector2(
            320f,
            200f);
        mGameFrame.anchoredPosition = Vector2.zero;

        // Siblings added later draw on top. The stacking is weapon, background, window picture,
        // main frame, then paperdoll and panels.
        Classic.BuildWeapon();

        mBackgroundImage = UWUiKit.CreateFrameImage(
            mGameFrame, "Background", 0f, 0f,
            320f,
            200f,
            Color.white);
        UWUiKit.Stretch(mBackgroundImage.rectTransform);

        Classic.BuildWindowPicture();

        mMainFrameImage = UWUiKit.CreateFrameImage(
            mGameFrame, "MainFrame", 0f, 0f,
            320f,
            200f,
            Color.white);
        UWUiKit.Stretch(mMainFrameImage.rectTransform);

        Classic.BuildPaperdollAndPanels();
    }

    /// <summary>
    /// Builds a full-width black bar at vertical anchor pfEdge with zero height. Update sets the
    /// height later.
    /// </summary>
    private static RectTransform fCreateBar(string psName, RectTransform pOParent, float pfEdge)
    {
        Image lOImage = UWUiKit.CreateFrameImage(pOParent, psName, 0f, 0f, 0f, 0f, Color.black);
        RectTransform lOBar = (RectTransform)lOImage.transform;
        lOBar.anchorMin = new Vector2(0f, pfEdge);
        lOBar.anchorMax = new Vector2(1f, pfEdge);
        lOBar.pivot = new Vector2(0.5f, pfEdge);
        lOBar.anchoredPosition = Vector2.zero;
        lOBar.sizeDelta = Vector2.zero;
        return lOBar;
    }

    #endregion

    private void OnDestroy()
    {
        // Leaves a session belonging to another instance untouched.
        if (mOModernSession != null && UWModernUi.Session == mOModernSession)
        {
            UWModernUi.Session = null;
        }

        if (mOClassic != null)
        {
            // Each release runs only for helpers that were actually created.
            mOClassic.Release();
        }

        if (mOPointerCursor != null)
        {
            mOPointerCursor.ReleaseScaledCursors();
        }
    }

    /// <summary>
    /// Wraps the whole texture with a centred pivot at 1 pixel per unit. Each call makes a new
    /// Sprite, and a null texture gives null.
    /// </summary>
    internal static Sprite fToSprite(Texture2D pOTexture)
    {
        if (pOTexture == null)
        {
            return null;
        }
        return Sprite.Create(
            pOTexture,
            new Rect(0, 0, pOTexture.width, pOTexture.height),
            new Vector2(0.5f, 0.5f),
            1f);
    }
}
