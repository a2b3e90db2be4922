/*
 * Draws the play-view HUD on its own overlay canvas and drives every part from LateUpdate. The
 * canvas is built on the first frame the view is clear to show it. Update handles input first: it
 * steps the game menu by gamepad, decides whether the hide-interface toggle may be used, and ticks
 * the pointer and HUD input. LateUpdate then closes the menu when play stops or a screen covers
 * it. It hides the canvas in those cases and while talking; otherwise it switches each part's
 * group on or off by its part switch and updates the parts at the current pixel scale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnderworldExporter;

/// <summary>The modern HUD: builds its parts and shows each one as its switch allows.</summary>
public class UWModernHud : MonoBehaviour
{
    /// <summary>
    /// Cleared in OnDestroy only if it still points at this object, so destroying an older HUD does
    /// not wipe a newer one's registration.
    /// </summary>
    public static UWModernHud Instance { get; private set; }

    public UWModernGameMenu Menu { get; private set; }
    public bool IsOpen { get { return Menu != null && Menu.IsOpen; } }

    internal UWControlScheme Scheme { get { return mOScheme; } }
    private UWControlScheme mOScheme;
    private UnityEngine.Canvas mOCanvas;
    private UWModernWeaponView mOWeapon;
    private UWModernStoneShelf mOStoneShelf;
    private UWModernPartBacks mOBacks;
    private UWModernMessageBox mOMessages;
    private UWModernVitals mOVitals;
    private UWModernRuneHollow mORuneHollow;
    private UWModernActiveSpells mOSpells;
    private UWModernHeadingStrip mOHeading;
    private UWModernCompass mOCompass;
    private UWModernStatsPage mOStats;
    private UWModernInventoryPage mOInventoryPage;   // shown while talking too
    private UWModernScroll mOScroll;
    private UWModernClassicFrame mOClassicFrame;
    private UWModernCrosshair mOCrosshair;
    private UWModernViewPicture mOPicture;
    private UWModernHudInput mOInput;

    /// <summary>The weapon view's scale.</summary>
    [SerializeField] private float mfWeaponScale = 0.8f;
    /// <summary>
    /// Starts at -1 so that the first fApplyPixelScale call finds a different value and sends the
    /// scale to the parts.
    /// </summary>
    private float miPixelScale = -1f;

    /// <summary>
    /// A list of pairs rather than a map, so one part switch can own several groups: Vitals owns
    /// the shelf and the flasks, and Messages owns the message box and the scroll.
    /// </summary>
    private readonly List<KeyValuePair<UWModernPartEnum, GameObject>> mOGroups =
        new List<KeyValuePair<UWModernPartEnum, GameObject>>();

    /// <summary>A part's own group, named in the hierarchy, with its panel to show or hide.</summary>
    private Transform fGroup(Transform pORoot, string psName, UWModernPartEnum pePart)
    {
        RectTransform iGroup = UWUiKit.CreateStretchedGroup(pORoot, psName);
        mOGroups.Add(new KeyValuePair<UWModernPartEnum, GameObject>(pePart, iGroup.gameObject));
        return iGroup;
    }

    private static bool fHas(UWModernPartEnum pePart) { return UWModernUi.Has(pePart); }

    /// <summary>Showing over the play view: active, with a session and data, nothing covering it, no conversation open.</summary>
    public bool IsShowing
    {
        get { return UWModernUi.IsActive && UWModernUi.Session != null && UWModernUi.Data != null && !fIsCovered() && !UWModernUi.IsConversationOpen; }
    }

    /// <summary>In a conversation, with nothing covering the view.</summary>
    public bool IsTalking
    {
        get
        {
            return UWModernUi.IsActive && UWModernUi.Session != null && UWModernUi.Data != null && !fIsCovered() && UWModernUi.IsConversationOpen;
        }
    }

    public float LeftColumnBottom
    {
        get
        {
            if (mOMessages == null) { return 0f; }
            return mOMessages.LeftColumnBottom;
        }
    }

    private void Awake()
    {
        Instance = this;
        // The menu is made in Awake, so Update, LateUpdate and OnDestroy call it without a null
        // check.
        Menu = new UWModernGameMenu(this);
    }

    private void OnDestroy()
    {
        if (Instance == this) { Instance = null; }
        Menu.ReleaseHolds();
        Menu.Dispose();
        if (mOVitals != null) { mOVitals.Release(); }
        if (mOScroll != null) { mOScroll.Release(); }
    }

    private void Start()
    {
        mOScheme = GetComponentInParent<UWControlScheme>();
    }

    /// <summary>Another screen over the picture - a screen menu, the intro, or the map.</summary>
    private bool fIsCovered()
    {
        UWIntroPlayer iIntroPlayer = UWScene.IntroPlayer;
        return UWScreenUi.IsScreenMenuOpen
            || (iIntroPlayer != null && iIntroPlayer.IsPlaying)
            || UWModernUi.IsMapOpen;
    }

    private void Update()
    {
        Menu.StepByPad();
        // True only when nothing else owns the screen or keyboard: no classic frame, menu,
        // covering screen, conversation, free pointer, layout editing or text entry, and none of
        // the five listed input contexts; a missing session does not block it.
        bool bShow = UWModernUi.IsActive && !UWModernClassicFrame.IsActive && !IsOpen && !fIsCovered() && !UWModernUi.IsConversationOpen
            && !UWModernPointer.IsFree && !UWModernLayout.IsEditing && !UWControls.IsTextEntryActive && (UWInput.Contexts & (UWInput.Context.Menus | UWInput.Context.Book | UWInput.Context.Automap | UWInput.Context.Phone | UWInput.Context.DataApp)) == 0
            && (UWModernUi.Session == null || !UWModernUi.Session.Messages.IsPromptActive);   // a typed answer owns the keyboard
        UWInterfaceHide.Release(!bShow);
        // The toggle is read only while bShow holds, so the same key pressed in a menu or while
        // typing leaves the HUD as it is.
        if (bShow && UWInput.Performed(UWDataImport.UWData.UWAct.HideInterface)) { UWInterfaceHide.Toggle(); }

        if (fHas(UWModernPartEnum.HudPointer)) { UWModernPointer.Tick(IsShowing && !IsOpen && !UWControls.IsTextEntryActive); }
        if (mOInput != null && fHas(UWModernPartEnum.HudInput)) { mOInput.Update(); }
    }

    private void LateUpdate()
    {
        bool bPlaying = UWModernUi.IsActive && UWModernUi.Session != null && UWModernUi.Data != null;

        if (IsOpen && (!bPlaying || fIsCovered())) { Menu.CloseMenu(); }   // a covering screen closes the menu too

        Menu.LateUpdate();

        // Any of these leaves the HUD invisible for the frame, and fBuild waits until a frame
        // passes this test.
        if (!bPlaying || fIsCovered() || UWModernUi.IsConversationOpen || UWInterfaceHide.IsHidden)
        {
            if (mOCanvas != null) { mOCanvas.enabled = false; }   // the picture stays clear
            // The inventory page and classic frame sit under this object, not the canvas, so
            // disabling the canvas does not hide them and they are handled here.
            // UWModernUi.PixelScale is read directly because miPixelScale is not refreshed while
            // the HUD is off.
            if (mOInventoryPage != null)
            {
                if (IsTalking && fHas(UWModernPartEnum.CharacterPage)) { mOInventoryPage.Update(UWModernUi.PixelScale); }
                else { mOInventoryPage.Hide(); }
            }
            if (mOClassicFrame != null) { mOClassicFrame.Tick(IsTalking && fHas(UWModernPartEnum.ClassicFrame)); }
            return;
        }

        // From here on, mOCanvas is set and every part exists, which the unguarded calls below
        // rely on.
        if (mOCanvas == null) { fBuild(); }
        mOCanvas.enabled = true;
        fApplyPixelScale();

        foreach (KeyValuePair<UWModernPartEnum, GameObject> iPair in mOGroups)
        {
            bool bVisible = fHas(iPair.Key);
            if (iPair.Value.activeSelf != bVisible) { iPair.Value.SetActive(bVisible); }
        }

        if (mOClassicFrame != null) { mOClassicFrame.Tick(fHas(UWModernPartEnum.ClassicFrame)); }

        mOWeapon.WeaponScale = mfWeaponScale;
        if (fHas(UWModernPartEnum.Weapon)) { mOWeapon.Update(miPixelScale); }
        if (fHas(UWModernPartEnum.Vitals)) { mOVitals.Update(miPixelScale); }
        if (fHas(UWModernPartEnum.ActiveSpells)) { mOSpells.Update(miPixelScale); }
        if (fHas(UWModernPartEnum.Heading)) { mOHeading.Update(miPixelScale); }
        // The compass updates after the heading strip, so the strip's check of the compass width
        // reads the rect from the compass's previous update.
        fUpdateCompass();
        if (fHas(UWModernPartEnum.RuneHollow)) { mORuneHollow.Update(miPixelScale); }
        if (mOStats != null) { if (fHas(UWModernPartEnum.StatsPage)) { mOStats.Update(miPixelScale); } else { mOStats.Hide(); } }
        if (mOInventoryPage != null) { if (fHas(UWModernPartEnum.CharacterPage)) { mOInventoryPage.Update(miPixelScale); } else { mOInventoryPage.Hide(); } }
        if (fHas(UWModernPartEnum.Messages)) { mOMessages.Update(miPixelScale); }
        if (fHas(UWModernPartEnum.StoneShelf)) { mOStoneShelf.Update(miPixelScale); }
        if (fHas(UWModernPartEnum.Backs)) { mOBacks.Update(miPixelScale); }
        if (fHas(UWModernPartEnum.ViewPicture)) { mOPicture.Update(miPixelScale); }
        if (fHas(UWModernPartEnum.Crosshair)) { mOCrosshair.Update(miPixelScale); }
    }

    private void fBuild()
    {
        // Build order below sets sibling order under the canvas, and Unity UI draws later siblings
        // on top, so the crosshair and view picture cover the weapon.
        mOCanvas = UWUiKit.CreateOverlayCanvas(transform, "Modern HUD", UWUiSorting.ModernHud);
        Transform iRoot = mOCanvas.transform;

        // All parts are created before any is built because constructors take their neighbours:
        // the scroll goes to the messages, the messages to the backs, the compass to the heading
        // and rune hollow, and the heading to the rune hollow.
        mOCompass = new UWModernCompass();
        mOScroll = new UWModernScroll();
        mOWeapon = new UWModernWeaponView(this);
        mOStoneShelf = new UWModernStoneShelf(this);
        mOMessages = new UWModernMessageBox(this, mOScroll);
        mOBacks = new UWModernPartBacks(this, mOMessages);
        mOVitals = new UWModernVitals(this);
        mOHeading = new UWModernHeadingStrip(this, mOCompass);
        mORuneHollow = new UWModernRuneHollow(this, mOCompass, mOHeading);
        mOSpells = new UWModernActiveSpells(this);
        mOCrosshair = new UWModernCrosshair(this);
        mOPicture = new UWModernViewPicture(this);

        mOWeapon.Build(fGroup(iRoot, "Weapon part", UWModernPartEnum.Weapon));
        mOStoneShelf.Build(fGroup(iRoot, "Stone shelf part", UWModernPartEnum.StoneShelf));
        mOBacks.Build(fGroup(iRoot, "Backs part", UWModernPartEnum.Backs));
        mOMessages.Build(fGroup(iRoot, "Messages part", UWModernPartEnum.Messages));
        mOVitals.Build(fGroup(iRoot, "Vitals shelf part", UWModernPartEnum.Vitals));
        mORuneHollow.Build(fGroup(iRoot, "Rune hollow part", UWModernPartEnum.RuneHollow));
        mOVitals.BuildFlasks(fGroup(iRoot, "Vitals flasks part", UWModernPartEnum.Vitals));
        mOHeading.Build(fGroup(iRoot, "Heading part", UWModernPartEnum.Heading));
        mOCompass.Build(fGroup(iRoot, "Compass part", UWModernPartEnum.Compass));
        mOSpells.Build(fGroup(iRoot, "Active spells part", UWModernPartEnum.ActiveSpells));
        mOStats = new UWModernStatsPage();
        mOStats.Build(fGroup(iRoot, "Stats page part", UWModernPartEnum.StatsPage));
        mOInventoryPage = new UWModernInventoryPage();
        // Built on this object's transform, outside the canvas, so it can stay visible while the
        // canvas is off during a conversation.
        mOInventoryPage.Build(transform);
        // The scroll's group is keyed to Messages, so the messages switch shows or hides both.
        mOScroll.Build(fGroup(iRoot, "Scroll part", UWModernPartEnum.Messages));
        GameObject iClassicFrameObject = new GameObject("Classic wide");
        iClassicFrameObject.transform.SetParent(transform, false);
        mOClassicFrame = iClassicFrameObject.AddComponent<UWModernClassicFrame>();
        mOClassicFrame.Init();
        mOCrosshair.Build(fGroup(iRoot, "Crosshair part", UWModernPartEnum.Crosshair));
        mOPicture.Build(fGroup(iRoot, "View picture part", UWModernPartEnum.ViewPicture));
        mOInput = new UWModernHudInput(this, mOSpells, mOHeading, mOCompass, mORuneHollow, mOStats);
    }

    private void fApplyPixelScale()
    {
        float pfPixelScale = UWModernUi.PixelScale;
        // Exact compare: the parts are told only when the scale changes, e.g. from -1 to 2 on the
        // first shown frame, and not again until UWModernUi.PixelScale moves.
        if (pfPixelScale == miPixelScale) { return; }
        miPixelScale = pfPixelScale;

        mOMessages.OnPixelScale(pfPixelScale);
        mOVitals.OnPixelScale(pfPixelScale);
        mOHeading.OnPixelScale(pfPixelScale);
        mOCrosshair.OnPixelScale(pfPixelScale);
        mOSpells.OnPixelScale(pfPixelScale);
    }

    private void fUpdateCompass()
    {
        if (mOCompass == null) { return; }
        // AfterCompass reads the compass rect, so it must follow the compass update.
        if (fHas(UWModernPartEnum.Compass)) { mOCompass.Update(miPixelScale); }
        if (fHas(UWModernPartEnum.Heading)) { mOHeading.AfterCompass(); }
    }

    /// <summary>Whether a screen point lies over any of the HUD's own parts: the active spells, heading, compass, rune hollow, stats page and inventory page.</summary>
    public bool IsOverParts(Vector2 pOPointer)
    {
        // Each part is null-checked because this can be asked before fBuild has run; a spell index
        // below 0 means no spell is under the pointer.
        return (mOSpells != null && mOSpells.SpellAt(pOPointer) >= 0)
            || (mOHeading != null && mOHeading.ScreenRect.Contains(pOPointer))
            || (mOCompass != null && mOCompass.ScreenRect.Contains(pOPointer))
            || (mORuneHollow != null && mORuneHollow.ScreenRect.Contains(pOPointer))
            || (mOStats != null && mOStats.ScreenRect.Contains(pOPointer))
            || (mOInventoryPage != null && mOInventoryPage.Contains(pOPointer));
    }
}
