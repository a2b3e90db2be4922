/*
 * A right-docked panel built on the shared docked-panel base, which keeps its open state, slide
 * amount, scale, canvas and rects. Each frame LateUpdate decides whether the panel shows at all,
 * builds it once, and handles the inventory toggle. It then routes the help hotkey through Keys.
 * fLayout works out the slid-in rect, handle, tab row and content area, and only after that does
 * fUpdateInput hit-test this frame's rects. fSetTab is the one path that changes Tab, and it keeps
 * the help window in step with an open Help tab. UWModernBodySlots keeps one stone, icon and hit
 * rect per body slot, indexed by the slot's value.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The character panel docked at the right edge: on its Character tab the figure with its worn
/// things in the body slots round it, the name, class and gauges, and Sleep and Track; on its Help
/// tab the help window drawn inside it. It slides out from its grab bar, peeks, and stays out when
/// pinned.
/// </summary>
public sealed class UWModernPanel : UWModernDockedPanel
{
    /// <summary>
    /// The values are the tab indices: the order of the labels given to fBuildChrome, the tab
    /// rects, and what fTabAt returns.
    /// </summary>
    public enum TabEnum
    {
        Character = 0,
        Help = 1,
    }

    /// <summary>
    /// In texels: the panel is 110 wide and at most 230 high, and slots are 17 square on rows 19
    /// apart, leaving a 2-texel gap. The content starts 14 below the top. Squeeze narrows figure
    /// and icon widths to five sixths.
    /// </summary>
    private const int OpenWidth = 110;
    private const int MostHeight = 230;
    private const int SlotTexels = 17;
    private const int RowTexels = 19;
    private const int ContentTop = 14;
    private const float Squeeze = 0.8333333f;

    // The body slots down the left column, then down the right.
    private static readonly UWArmorItemMap.BodySlot[] msLeftSlots =
    {
        UWArmorItemMap.BodySlot.Helmet, UWArmorItemMap.BodySlot.Chest, UWArmorItemMap.BodySlot.Gloves,
        UWArmorItemMap.BodySlot.Legs, UWArmorItemMap.BodySlot.Boots,
    };
    /// <summary>
    /// Six right-hand slots, so the right column sets the figure's height of six rows.
    /// </summary>
    private static readonly UWArmorItemMap.BodySlot[] msRightSlots =
    {
        UWArmorItemMap.BodySlot.RightOffHandSlot, UWArmorItemMap.BodySlot.LeftOffHandSlot, UWArmorItemMap.BodySlot.RightHandSlot,
        UWArmorItemMap.BodySlot.LeftHandSlot, UWArmorItemMap.BodySlot.RightRing, UWArmorItemMap.BodySlot.LeftRing,
    };
    /// <summary>
    /// The pieces are created in this order, so later ones draw over earlier ones: the body first,
    /// the helmet last.
    /// </summary>
    private static readonly UWModernFigurePiece[] msPieces =
    {
        UWModernFigurePiece.Body, UWModernFigurePiece.Legs, UWModernFigurePiece.Boots, UWModernFigurePiece.Chest,
        UWModernFigurePiece.Gloves, UWModernFigurePiece.Helmet,
    };

    public static UWModernPanel Instance { get; private set; }

    /// <summary>The panel is pinned out: it does not close by itself.</summary>
    public static bool Pinned => UWUserSettingsTable.ModernPanelPinned.Read(UWUserSettings.Data);

    /// <summary>The help window stands inside the panel: out, on its Help tab.</summary>
    public static bool HoldsHelp => Instance != null && Instance.mbOpen && Instance.Tab == TabEnum.Help && Instance.mbShownNow;

    public TabEnum Tab { get; private set; } = TabEnum.Character;

    /// <summary>The panel's rect while it is out; empty while shut.</summary>
    public Rect OpenRect => mbOpen ? mOPanelRect : Rect.zero;

    /// <summary>The panel's left edge, grab bar included; the screen's right edge while nothing shows.</summary>
    public float LeftEdge
    {
        get
        {
            // The least xMin of whichever of the panel and handle rects are not empty. A panel at
            // 1590 with its handle at 1560 gives 1560.
            float lfLeft = Screen.width;
            if (mOPanelRect.width > 0f) lfLeft = Mathf.Min(lfLeft, mOPanelRect.xMin);
            if (mOHandleRect.width > 0f) lfLeft = Mathf.Min(lfLeft, mOHandleRect.xMin);
            return lfLeft;
        }
    }

    private readonly UWModernBodySlots mOSlots = new UWModernBodySlots();
    private RawImage[] mOFigure;
    private Text mOName;
    private Text mOClass;
    private Text mOGauges;
    private Text mOSleep;
    private Text mOTrack;
    private Rect mOSleepRect;
    private Rect mOTrackRect;
    private Rect mOContentRect;
    private UWCharacterSheet mOSheet;
    private bool mbShownNow;
    private Keys mOKeys;

    /// <summary>
    /// A pinned panel never counts as closable.
    /// </summary>
    public override bool IsClosable => mbOpen && !Pinned;

    public void Open()
    {
        // Opens again on whatever tab was last chosen.
        Open(Tab);
    }

    public void Open(TabEnum peTab)
    {
        // mbOpen is set before fSetTab, because fSetTab reads it to decide whether the help window
        // opens.
        mbOpen = true;
        fSetTab(peTab);
    }

    public override void Close()
    {
        // Closing goes through fSetTab, so an open Help tab also shuts the help window.
        mbOpen = false;
        fSetTab(Tab);
    }

    /// <summary>Where the help window draws, in screen pixels, while the panel holds it.</summary>
    public bool TryGetHelpArea(out Rect pORect)
    {
        pORect = mOContentRect;
        // The area is given only once the panel is fully out, within a pixel: at scale 3 that
        // needs at least 329 of 330.
        return HoldsHelp && mOContentRect.width > 0f && mfShown >= OpenWidth * miScale - 1f;
    }

    /// <summary>The body slot drawn under the point on the Character tab.</summary>
    public bool TryGetEquipSlotAt(Vector2 pOPointer, out UWArmorItemMap.BodySlot peSlot)
    {
        peSlot = default(UWArmorItemMap.BodySlot);
        // Slot hits count only on the shown, open Character tab.
        return mbShownNow && mbOpen && Tab == TabEnum.Character && mOSlots.TryGetAt(pOPointer, out peSlot);
    }

    /// <summary>The pin's face: a dark round head on a short needle, white so it can be tinted.</summary>
    public static Texture2D BuildPinIcon(int piSize)
    {
        // The pixels are row by row, with the head a circle of radius 0.3 of the size centred at
        // half the width and 0.62 of the height.
        Color32[] lOPixels = new Color32[piSize * piSize];
        float lfHead = piSize * 0.3f;
        Vector2 lOHead = new Vector2(piSize * 0.5f, piSize * 0.62f);
        for (int liY = 0; liY < piSize; liY++)
        {
            for (int liX = 0; liX < piSize; liX++)
            {
                float lfDistance = Vector2.Distance(new Vector2(liX + 0.5f, liY + 0.5f), lOHead);
                // The alpha runs from 1 to 0 across one pixel at the head's edge, which smooths
                // the rim.
                float lfHeadAlpha = Mathf.Clamp01(lfHead + 0.5f - lfDistance);
                // The needle runs down from the head's foot, a tenth of the face wide.
                bool lbNeedle = Mathf.Abs(liX + 0.5f - piSize * 0.5f) < piSize * 0.05f && liY < lOHead.y && liY > piSize * 0.08f;
                // At size 20, the needle takes columns 9 and 10, from row 2 up to the head's
                // centre.
                float lfAlpha = Mathf.Max(lfHeadAlpha, lbNeedle ? 1f : 0f);
                // The head's inner core, within 0.45 of its radius, is white; the rest of the head
                // and the needle are 200 grey.
                byte lyShade = (byte)(lfHeadAlpha > 0f && lfDistance < lfHead * 0.45f ? 255 : 200);
                lOPixels[liY * piSize + liX] = new Color32(lyShade, lyShade, lyShade, (byte)Mathf.RoundToInt(lfAlpha * 255f));
            }
        }
        return UWTextureFactory.FromColours(lOPixels, piSize, piSize, FilterMode.Bilinear, TextureWrapMode.Clamp, "Modern pin");
    }

    protected override bool DockedLeft => false;
    protected override UWModernLayout.ElementEnum Element => UWModernLayout.ElementEnum.CharacterPanel;
    protected override bool IsPinned => Pinned;

    /// <summary>
    /// The pin setting is saved at once.
    /// </summary>
    protected override void fSetPinnedSetting(bool pbPinned)
    {
        UWUserSettingsTable.ModernPanelPinned.Write(UWUserSettings.Data, pbPinned);
        UWUserSettings.Save();
    }

    protected override bool fIsShown() => mbShownNow;

    protected override void fOpenByClick()
    {
        Open();
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        fDestroyChromeArt();
        mOSlots.Release();
    }

    private void LateUpdate()
    {
        // The scheme is read again every frame and is null when there is no HUD.
        mOScheme = UWModernHud.Instance != null ? UWModernHud.Instance.Scheme : null;
        // Unlike the minimap, the panel also shows during a conversation.
        mbShownNow = UWModernUi.IsShowingOrTalking && UWModernUi.Data != null && UWModernUi.Has(UWModernPartEnum.CharacterPanel)
            && !UWModernClassicFrame.IsActive && !UWInterfaceHide.IsHidden;
        if (!mbShownNow)
        {
            if (mOCanvas != null) mOCanvas.enabled = false;
            // Cleared rects make LeftEdge fall back to the screen edge and keep clicks from
            // hitting anything.
            mOPanelRect = mOHandleRect = mOPinRect = mOContentRect = Rect.zero;
            mOTabRects[0] = mOTabRects[1] = Rect.zero;
            return;
        }
        if (mOCanvas == null)
        {
            fBuild();
            // A pinned panel stands out from the start.
            mbOpen = mbOpen || Pinned;
        }
        mOCanvas.enabled = true;
        // The toggle closes an open panel; otherwise it opens the panel on the Character tab.
        if (UWModernUi.HudTakesInput && UWInput.Performed(UWAct.ToggleInventory))
        {
            if (mbOpen) Close(); else Open(TabEnum.Character);
        }
        // The key host is made once and reused every frame.
        UWHotkeys.Route(UWHotkeySite.ModernPanel, mOKeys ?? (mOKeys = new Keys(this)));
        // Layout comes before input, so clicks test this frame's rects.
        fLayout();
        fUpdateInput();
    }

    private void fLayout()
    {
        miScale = UWModernUi.PixelScale * UWModernLayout.Scale(Element);
        float s = miScale;
        bool lbPlaced = UWModernLayout.IsPlaced(Element);
        // The height in texels is the screen's texels less both top margins, kept between 120 and
        // 230. A 1080 screen at scale 3 has 360 texels, which is cut down to 230.
        int liHeight = Mathf.Clamp(Mathf.FloorToInt(Screen.height / s) - 2 * TopMargin, 120, MostHeight);
        float lfWidth = OpenWidth * s;
        // A placed panel does not slide: it is either fully out or fully in. An unplaced one
        // glides toward its target each frame.
        mfShown = lbPlaced ? (mbOpen ? lfWidth : 0f) : fGlide(mfShown, fTargetShown(lfWidth, false), fTakeSlideStep(), 0.5f);
        float lfTop = fTopLimit(Screen.width - lfWidth, Screen.width, s);
        // The unplaced rect starts mfShown pixels left of the screen's right edge, so at 0 it sits
        // just off screen.
        Rect lORect = new Rect(Screen.width - mfShown, lfTop - liHeight * s, lfWidth, liHeight * s);
        if (lbPlaced)
        {
            // Place is given the full-width rect, so the whole panel is anchored. The rect is
            // reported only while the panel is open.
            lORect = UWModernLayout.Place(Element, new Rect(Screen.width - lfWidth, lfTop - liHeight * s, lfWidth, liHeight * s));
            if (mbOpen) UWModernLayout.Report(Element, lORect);
        }
        // Only the part out on the screen counts as the panel.
        mOPanelRect = mfShown > 0.5f ? new Rect(lORect.x, lORect.y, Mathf.Min(mfShown, lfWidth), lORect.height) : Rect.zero;
        fLayoutBack(OpenWidth, liHeight, lORect.x, lORect.y);
        // The handle sits left of the panel, centred on its height.
        Rect lOHandle = new Rect(lORect.x - HandleWidth * s, lORect.y + (liHeight - HandleHeight) * 0.5f * s, HandleWidth * s, HandleHeight * s);
        fLayoutHandle(lOHandle, Pinned, lbPlaced);
        bool lbRow = fLayoutTabRow(lORect.x, lORect.yMax - TabHeaderHeight * s, OpenWidth, (int)Tab, Pinned);
        Rect lOContent = new Rect(lORect.x + ContentPad * s, lORect.y + ContentPad * s, (OpenWidth - 2 * ContentPad) * s, (liHeight - ContentTop - ContentPad) * s);
        // The content area and the Character face exist only when fLayoutTabRow returns true.
        mOContentRect = lbRow ? lOContent : Rect.zero;
        bool lbCharacter = lbRow && Tab == TabEnum.Character;
        fLayoutCharacter(lbCharacter, lORect, liHeight);
    }

    private void fLayoutCharacter(bool pbShown, Rect pOPanel, int piHeight)
    {
        float s = miScale;
        IUWModernSession lOSession = UWModernUi.Session;
        UWInventoryModel lOInventory = UWModernUi.Inventory;
        // Without a session or inventory, there is nothing to fill in, so the face hides.
        pbShown = pbShown && lOSession != null && lOInventory != null;
        mOName.enabled = mOClass.enabled = mOGauges.enabled = pbShown;
        mOSleep.enabled = pbShown && lOSession.World.OffersCamp;
        mOTrack.enabled = pbShown && lOSession.World.OffersTrack;
        // Hidden buttons get empty rects, so clicks on their old places miss.
        if (!pbShown)
        {
            mOSlots.Hide();
            foreach (RawImage lOPiece in mOFigure) lOPiece.enabled = false;
            mOSleepRect = mOTrackRect = Rect.zero;
            return;
        }
        float lfTop = pOPanel.yMax - ContentTop * s;
        // A font of 4.5 texels, at least 9: at scale 3 that is 14, with 15 for the name.
        int liFont = Mathf.Max(9, Mathf.RoundToInt(4.5f * s));
        // The sheet is bound only once the character has loaded; until then the name and class
        // keep their last text. The same sheet object is reused.
        if (lOSession.Character.IsLoaded)
        {
            mOSheet = lOSession.Character.BindSheet(mOSheet ?? new UWCharacterSheet(UWCharacterSheet.SpellingEnum.Readable));
            mOName.text = mOSheet.Name;
            mOClass.text = mOSheet.LevelWithClass;
        }
        fText(mOName, pOPanel.x, lfTop - 7f * s, OpenWidth * s, 7f * s, liFont + 1);
        fText(mOClass, pOPanel.x, lfTop - 13f * s, OpenWidth * s, 6f * s, liFont);
        float lfSlotsTop = lfTop - 16f * s;

        // The worn things in their slots round the figure.
        float lfSlot = SlotTexels * s;
        for (int i = 0; i < msLeftSlots.Length; i++)
        {
            // Row i's bottom sits i*19+17 texels below the slots' top: at scale 3, row 2 is 165
            // pixels down.
            mOSlots.Show(msLeftSlots[i], new Rect(pOPanel.x + ContentPad * s, lfSlotsTop - (i * RowTexels + SlotTexels) * s, lfSlot, lfSlot), lOInventory, s);
        }
        for (int i = 0; i < msRightSlots.Length; i++)
        {
            // The right column sits flush with the right pad.
            mOSlots.Show(msRightSlots[i], new Rect(pOPanel.x + (OpenWidth - ContentPad - SlotTexels) * s, lfSlotsTop - (i * RowTexels + SlotTexels) * s, lfSlot, lfSlot), lOInventory, s);
        }

        // The figure between the columns, its pieces over each other at one size.
        float lfFigureLeft = pOPanel.x + (ContentPad + SlotTexels + 2) * s;
        // The figure gets the width between the columns, with 2 texels of gap each side, and six
        // rows of height: 114 texels.
        float lfFigureWidth = (OpenWidth - 2 * (ContentPad + SlotTexels + 2)) * s;
        float lfFigureHeight = msRightSlots.Length * RowTexels * s;
        Texture2D lOBody = lOSession.Art.FigureTexture(UWModernFigurePiece.Body);
        // The body sets one fit for every piece, so they line up. A 40x100 body in a 60 by 114
        // space fits at min(1.8, 1.14), that is 1.14. Without a body the fit is 0 and every piece
        // is hidden.
        float lfFit = lOBody != null ? Mathf.Min(lfFigureWidth / (lOBody.width * Squeeze), lfFigureHeight / lOBody.height) : 0f;
        for (int i = 0; i < msPieces.Length; i++)
        {
            Texture2D lOPiece = lOSession.Art.FigureTexture(msPieces[i]);
            mOFigure[i].enabled = lOPiece != null && lOBody != null;
            if (!mOFigure[i].enabled) continue;
            mOFigure[i].texture = lOPiece;
            float lfWidth = lOPiece.width * Squeeze * lfFit, lfHeight = lOPiece.height * lfFit;
            // Each piece is centred across and hangs from the slots' top.
            UWUiKit.SetRect(mOFigure[i].rectTransform, lfFigureLeft + (lfFigureWidth - lfWidth) * 0.5f, lfSlotsTop - lfHeight, lfWidth, lfHeight);
        }

        // The gauges start 2 texels under the figure.
        float lfBelow = lfSlotsTop - lfFigureHeight - 2f * s;
        mOGauges.text = lOSession.Character.HitPoints + "/" + lOSession.Character.MaxHitPoints + "   "
            + lOSession.Character.Mana + "/" + lOSession.Character.MaxMana;
        fText(mOGauges, pOPanel.x, lfBelow - 7f * s, OpenWidth * s, 7f * s, liFont);
        // The buttons sit 16 texels lower, each taking half the padded width and 8 texels of
        // height.
        float lfButtons = lfBelow - 16f * s;
        float lfHalf = (OpenWidth - 2 * ContentPad) * 0.5f * s;
        mOSleepRect = mOSleep.enabled ? new Rect(pOPanel.x + ContentPad * s, lfButtons, lfHalf, 8f * s) : Rect.zero;
        mOTrackRect = mOTrack.enabled ? new Rect(pOPanel.x + ContentPad * s + lfHalf, lfButtons, lfHalf, 8f * s) : Rect.zero;
        bool lbCanSleep = lOSession.World.CanCamp;
        mOSleep.color = lbCanSleep ? UWModernPalette.Text : UWModernPalette.Grey;
        fText(mOSleep, mOSleepRect.x, mOSleepRect.y, mOSleepRect.width, mOSleepRect.height, liFont);
        fText(mOTrack, mOTrackRect.x, mOTrackRect.y, mOTrackRect.width, mOTrackRect.height, liFont);
    }

    private static void fText(Text pOText, float pfX, float pfY, float pfWidth, float pfHeight, int piSize)
    {
        pOText.fontSize = piSize;
        UWUiKit.SetRect(pOText.rectTransform, pfX, pfY, pfWidth, pfHeight);
    }

    private void fUpdateInput()
    {
        // While the layout is being edited or the pointer is taken, the panel neither peeks nor
        // takes clicks.
        if (!UWModernPointer.IsFree || !UWPointer.HasMouse || UWModernLayout.IsEditing)
        {
            mbPeek = false;
            return;
        }
        Vector2 lOPointer = UWPointer.Position;
        fUpdatePeek(lOPointer);
        // A click blocked by the help window still counts when that help stands in this panel.
        if (!UWMouseButtons.LeftPressed || UWMouseButtons.IsBlockedByHelp && !HoldsHelp)
        {
            return;
        }
        // The order of checks is chrome first, then tabs, then Sleep and Track, so a click never
        // does two things.
        if (fClickChrome(lOPointer))
        {
            return;
        }
        int liTab = fTabAt(lOPointer);
        if (liTab >= 0)
        {
            fSetTab((TabEnum)liTab);
            return;
        }
        IUWModernSession lOSession = UWModernUi.Session;
        if (lOSession == null)
        {
            return;
        }
        if (mOSleepRect.Contains(lOPointer))
        {
            lOSession.World.Camp();
        }
        else if (mOTrackRect.Contains(lOPointer))
        {
            lOSession.World.Track();
        }
    }

    // The help window opens with the Help tab out, and shuts when the tab goes.
    private void fSetTab(TabEnum peTab)
    {
        // The help window is touched only when the Help tab is involved now or was before the
        // change.
        bool lbWasHelp = Tab == TabEnum.Help;
        Tab = peTab;
        bool lbHelp = mbOpen && peTab == TabEnum.Help;
        // The help window is looked for on the panel's own object.
        UWHelpWindow lOHelp = GetComponent<UWHelpWindow>();
        if (lOHelp != null && (lbHelp || lbWasHelp))
        {
            lOHelp.SetOpenFromPanel(lbHelp);
        }
    }

    private void fBuild()
    {
        mOCanvas = UWUiKit.CreateOverlayCanvas(transform, "Modern character panel", UWUiSorting.ModernCharacterPanel);
        mORoot = (RectTransform)mOCanvas.transform;
        fBuildChrome(mORoot, new[] { "hud.panel.tab.character", "hud.panel.tab.help" }, "hud.panel.handle");
        fBuildChromeArt(UWModernUi.Data.Textures, UWModernUi.Filter);
        // The figure images are made before the slots and texts, so those draw over it.
        mOFigure = new RawImage[msPieces.Length];
        for (int i = 0; i < mOFigure.Length; i++)
        {
            mOFigure[i] = UWUiKit.CreateRawImage(mORoot, "Figure " + msPieces[i], false);
            UWPixelArtUI.Apply(mOFigure[i]);
        }
        mOSlots.Build(mORoot);
        mOName = UWUiKit.CreateText(mORoot, "Name", TextAnchor.MiddleCenter, UWModernPalette.LightText, UWModernUi.TextUi);
        mOClass = UWUiKit.CreateText(mORoot, "Class", TextAnchor.MiddleCenter, UWModernPalette.Dim, UWModernUi.TextUi);
        mOGauges = UWUiKit.CreateText(mORoot, "Gauges", TextAnchor.MiddleCenter, UWModernPalette.Text, UWModernUi.TextUi);
        mOSleep = UWUiKit.CreateText(mORoot, "Sleep", TextAnchor.MiddleCenter, UWModernPalette.Text, UWModernUi.TextUi);
        // The Sleep and Track labels are set once, here.
        mOSleep.text = UWText.T("hud.panel.sleep");
        mOTrack = UWUiKit.CreateText(mORoot, "Track", TextAnchor.MiddleCenter, UWModernPalette.Text, UWModernUi.TextUi);
        mOTrack.text = UWText.T("hud.panel.track");
    }

    /// <summary>The panel's key: the help key held opens the help in the panel, or goes back to
    /// the character.</summary>
    private sealed class Keys : UWHotkeyHost
    {
        private readonly UWModernPanel mOPanel;

        public Keys(UWModernPanel pOPanel)
        {
            mOPanel = pOPanel;
        }

        protected override UWControls Controls => UWControlScheme.SharedControls;

        public override bool Gate(UWHotkeyGate peGate, UWHotkeyRow pORow)
        {
            switch (peGate)
            {
                // Each gate reports the matching game state; any other gate is false.
                case UWHotkeyGate.MapVisible: return UWModernUi.IsMapOpen;
                case UWHotkeyGate.MenuOpen: return UWModernUi.IsMenuOpen;
                case UWHotkeyGate.KeysLocked: return UWControls.IsTextEntryActive;
                case UWHotkeyGate.HelpKeys: return UWHelpWindow.BlocksGameKeys;
                case UWHotkeyGate.SetupPanel: return UWSetupMenu.HasOpenPanel;
                default: return false;
            }
        }

        public override bool Run(UWHotkeyHandler peHandler)
        {
            // Only the help handler is taken; any other returns false.
            if (peHandler != UWHotkeyHandler.TogglePanelHelp)
            {
                return false;
            }
            // Flips between help and character, and opens the panel either way.
            mOPanel.Open(HoldsHelp ? TabEnum.Character : TabEnum.Help);
            return true;
        }
    }
}

/// <summary>The body slots a modern panel or page draws: each slot's stone, the worn thing's icon,
/// and where it stands for the pointer.</summary>
internal sealed class UWModernBodySlots
{
    private const float Squeeze = 0.8333333f;
    /// <summary>
    /// Eleven entries, one per body slot, indexed by the slot's value, so each value must be below
    /// 11.
    /// </summary>
    private readonly RawImage[] mOSlots = new RawImage[11];
    private readonly RawImage[] mOIcons = new RawImage[11];
    private readonly Rect[] mORects = new Rect[11];
    private readonly UWVersionedTexture mOArt = new UWVersionedTexture();

    public void Build(Transform pORoot)
    {
        for (int i = 0; i < mOSlots.Length; i++)
        {
            mOSlots[i] = UWUiKit.CreateRawImage(pORoot, "Body slot " + i, false);
            UWPixelArtUI.Apply(mOSlots[i]);
            mOIcons[i] = UWUiKit.CreateRawImage(pORoot, "Body icon " + i, false);
            UWIconPalette.ApplySmooth(mOIcons[i]);
        }
    }

    public void Show(UWArmorItemMap.BodySlot peSlot, Rect pORect, UWInventoryModel pOInventory, float pfScale)
    {
        // One slot stone texture serves every slot and is rebuilt only when its stamp changes.
        UWDataImport.Presentation.UWArtStamp lOStamp = UWVersionedTexture.Backs(17, 17, 3);
        if (!mOArt.IsCurrent(lOStamp))
        {
            mOArt.Set(lOStamp, UWModernHudArt.BuildPartSlot(UWModernLayout.ElementEnum.CharacterPanel, UWModernUi.Data.Textures, UWModernUi.Filter));
        }
        int i = (int)peSlot;
        mORects[i] = pORect;
        mOSlots[i].enabled = true;
        mOSlots[i].texture = mOArt.Texture;
        UWUiKit.SetRect(mOSlots[i].rectTransform, pORect.x, pORect.y, pORect.width, pORect.height);
        UWObject lOItem = pOInventory.GetEquipped(peSlot);
        // The worn thing's icon is preferred over its texture; an empty slot shows the stone
        // alone.
        UWTexture lOIcon = lOItem != null ? (lOItem.Icon ?? lOItem.Texture) : null;
        mOIcons[i].enabled = lOIcon != null;
        if (lOIcon == null) return;
        Texture2D lOTexture = UWIconCache.Texture(lOIcon, UWModernUi.Filter);
        mOIcons[i].texture = lOTexture;
        // The icon keeps its texel size times the scale, squeezed, and is centred on the slot.
        float lfWidth = lOTexture.width * Squeeze * pfScale, lfHeight = lOTexture.height * pfScale;
        UWUiKit.SetRect(mOIcons[i].rectTransform, pORect.center.x - lfWidth * 0.5f, pORect.center.y - lfHeight * 0.5f, lfWidth, lfHeight);
    }

    public void Hide()
    {
        for (int i = 0; i < mOSlots.Length; i++)
        {
            // The null checks let Hide run before Build.
            if (mOSlots[i] != null) mOSlots[i].enabled = false;
            if (mOIcons[i] != null) mOIcons[i].enabled = false;
            // Cleared rects keep TryGetAt from finding hidden slots.
            mORects[i] = Rect.zero;
        }
    }

    public bool TryGetAt(Vector2 pOPointer, out UWArmorItemMap.BodySlot peSlot)
    {
        // The first slot in index order that holds the point wins.
        for (int i = 0; i < mORects.Length; i++)
        {
            if (mORects[i].width > 0f && mORects[i].Contains(pOPointer))
            {
                peSlot = (UWArmorItemMap.BodySlot)i;
                return true;
            }
        }
        peSlot = default(UWArmorItemMap.BodySlot);
        return false;
    }

    public void Release()
    {
        // Only the shared stone art is released here.
        mOArt.Release();
    }
}
