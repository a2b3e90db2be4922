/*
 * Holds the menu's state fields and its Unity lifecycle. Awake builds the row drawer and the
 * pages. Update handles the first run and any pending folder apply. LateUpdate rebuilds the pages
 * on a language change and draws the bar and the one open panel between Begin and End. fHeight,
 * fDialogOnScreen and fDrawPageScrolled size panels from the content height measured on the
 * previous frame, kept in mfContentHeight, with meContentOf naming the panel it belongs to.
 */
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>The menu's state, its start and end, and the frame's drawing of the bar and the open panel.</summary>
public partial class UWSetupMenu
{
    /// <summary>
    /// One page per panel or tab, all replaced together by fBuildPages.
    /// </summary>
    private UWSetupPage mOColoursPage;
    private UWSetupPage mOControlsTabsPage;
    private UWSetupPage mOKeyboardPage;
    private UWSetupPage mOGamepadPage;
    private UWSetupPage mODebugKeysPage;
    private UWSetupPage mOMotionPage;
    private UWSetupPage mODisplayPage;
    private UWSetupPage mOSoundPage;
    private UWSetupPage mOPaletteEffectsPage;
    private UWSetupPage mOFolderPage;
    private UWSetupPage mOGraphicsPage;
    private UWSetupPage mOGamePage;
    private UWSetupPage mOGameplayPage;
    private UWSetupPage mOInterfacePage;

    /// <summary>The display mode and resolution the Display panel shows.</summary>
    private UWDisplayMode.ModeEnum meShownMode;
    private Vector2Int mOShownSize;

    private const float ToggleIndent = 24f;
    /// <summary>
    /// Static, so the answer survives menu instances being destroyed and created again.
    /// </summary>
    private static string msPortableAnswer;
    private const float FolderLineAdvance = 36f;
    private const int OwnEffectsTextOnly = 8;
    private const float EffectStep = 0.5f;
    private const float BarHeight = 30f;
    private float mfBarEnd;
    private float mfBarRowTop;

    /// <summary>How near the top of the window the mouse shows the bar.</summary>
    private const float RevealZone = 6f;

    /// <summary>
    /// Set only by EnsureForMainMenu; the first run's instance leaves it alone.
    /// </summary>
    private static UWSetupMenu msMainMenuInstance;
    private UWKitRows mOKitRows;
    private UWSetupPageDrawer mOKitPages;
    /// <summary>
    /// All panel drawing goes through these two; Awake points them at the kit rows and pages.
    /// </summary>
    private IUWRows mOPassRows;
    private UWSetupPageDrawer mOPassPages;
    private DataImport mOData;
    private bool mbBarShown;
    private bool mbFirstRun;
    private DialogEnum meOpenDialog;
    private Vector2 mOScroll;
    /// <summary>
    /// Set by the Use button; the apply runs in the next Update, outside drawing.
    /// </summary>
    private bool mbApplyPending;
    /// <summary>
    /// The language version the pages were built in; a different value makes LateUpdate rebuild
    /// them.
    /// </summary>
    private int miPagesLanguage;
    private UWKeyBindings.Entry mOListeningFor;
    private Vector2 mOControlsScroll;
    private int miControlsNeededKey;
    private float mfKeyboardContent;
    private const float TabScrollBar = 20f;
    private bool mbFolderOfSecondGame;
    private const int MaxFoundFolders = 5;
    /// <summary>
    /// The panel that mfContentHeight was measured for; a height measured for another panel is not
    /// used.
    /// </summary>
    private DialogEnum meContentOf;
    private float mfContentHeight;
    private const float ScreenMargin = 8f;
    private const float ScrollBarRoom = 16f;
    private Vector2 mOPageScroll;
    private Vector2 mOMotionScroll;
    private float mfMotionContentHeight;
    private Vector2 mODisplayScroll;
    /// <summary>
    /// NaN marks a window that has not been placed yet; it is placed on its first drawn frame.
    /// </summary>
    private Vector2 mOPaletteDialogAt = new Vector2(float.NaN, float.NaN);
    private Vector2 mOGraphicsDialogAt = new Vector2(float.NaN, float.NaN);

    private enum DialogEnum
    {
        None,
        Folder,
        Controls,
        Colours,
        Sound,
        Motion,
        Display,
        PaletteEffects,
        Game,
        Graphics,
        Gameplay,
        Interface,
        Mods,
        RemasteredEffects,
    }

    private void Awake()
    {
        mOKitRows = new UWKitRows(transform, 400);
        mOKitRows.TypesAnyText = true;
        mOKitPages = new UWSetupPageDrawer(mOKitRows);
        // The row drawer and page drawer are created once and disposed in OnDestroy.
        mOPassRows = mOKitRows;
        mOPassPages = mOKitPages;
        fBuildPages();
        // The pages are built before the language version is recorded, so the first LateUpdate
        // rebuilds them only if the language changes.
        miPagesLanguage = UWText.LanguageVersion;
    }

    private void OnDestroy()
    {
        // The static flags are cleared only by the registered bar or a first run window, so
        // destroying another instance leaves the live bar's flags alone.
        if (msMainMenuInstance == this || mbFirstRun)
        {
            if (msMainMenuInstance == this) msMainMenuInstance = null;
            IsCapturingInput = false;
            HasOpenPanel = false;
        }
        // The effects window and the preview textures are released even for an unregistered
        // instance.
        mOEffects.Close();
        fClearFlaskPreview();
        if (mOKitRows != null) mOKitRows.Dispose();
    }

    /// <summary>The first run window, shown until a usable game folder is found.</summary>
    public static void ShowFirstRun()
    {
        GameObject lObject = new GameObject("Setup Menu");
        UWSetupMenu lMenu = lObject.AddComponent<UWSetupMenu>();
        // The first run's instance is not stored in msMainMenuInstance; it opens the first game's
        // folder browser at once.
        lMenu.mbFirstRun = true;
        lMenu.fOpenFolderDialog(false);
    }

    private void Update()
    {
        if (mbFirstRun)
        {
            // On the first run, the pointer is kept shown and free, and input is always claimed.
            UWPointer.IsShown = true;
            UWPointer.IsLookLocked = false;
            IsCapturingInput = true;
            HasOpenPanel = true;
        }
        else fUpdateOverMainMenu();
        if (!mbApplyPending) return;
        // The flag is cleared before the apply, so a failed check runs once and is not tried again
        // on every frame.
        mbApplyPending = false;
        fApplyFolder();
    }

    /// <summary>The bar is drawn on the first run, or while shown where the menu bar is accepted or the game's menu is open.</summary>
    private bool fBarDrawn()
    {
        // && binds tighter than ||: the first run always draws; otherwise the bar must be shown
        // and the menu bar accepted or the game's menu open.
        return mbFirstRun || mbBarShown && (UWMainMenu.AcceptsMenuBar || fInGameMenuOpen());
    }

    private void LateUpdate()
    {
        if (miPagesLanguage != UWText.LanguageVersion)
        {
            miPagesLanguage = UWText.LanguageVersion;
            // Rebuilding here picks up the new language's text for every page before anything is
            // drawn.
            fBuildPages();
        }
        fCloseEffectsWhenGone();
        bool lbDrawn = fBarDrawn();
        // Begin runs on every frame, even when nothing is drawn; the keys drive it while key
        // navigation is on or on the first run.
        mOKitRows.Begin(lbDrawn, mOKitRows.KeyNav.IsActive || mbFirstRun, mbFirstRun, UWDebugTools.IsTyping);
        if (!lbDrawn) return;
        float lfWidth = mOKitRows.Width;
        // The first run's backdrop is drawn under the bar and the folder window.
        if (mbFirstRun) fDrawFirstRunGround(mOKitRows, lfWidth);
        fDrawBar(mOKitRows, lfWidth);
        fDrawOpenDialog(lfWidth);
        mOKitRows.End();
    }

    private void fDrawOpenDialog(float pfWidth)
    {
        // Only the panel in meOpenDialog is drawn; None draws nothing beyond the bar.
        switch (meOpenDialog)
        {
            case DialogEnum.Folder: fDrawFolderDialog(pfWidth); return;
            case DialogEnum.Controls: fDrawControlsDialog(pfWidth); return;
            case DialogEnum.Colours: fDrawColoursDialog(pfWidth); return;
            case DialogEnum.Sound: fDrawSoundDialog(pfWidth); return;
            case DialogEnum.Motion: fDrawMotionDialog(pfWidth); return;
            case DialogEnum.Display: fDrawDisplayDialog(pfWidth); return;
            case DialogEnum.PaletteEffects: fDrawPaletteEffectsDialog(pfWidth); return;
            case DialogEnum.Game: fDrawGameDialog(pfWidth); return;
            case DialogEnum.Gameplay: fDrawGameplayDialog(pfWidth); return;
            case DialogEnum.Interface: fDrawInterfaceDialog(pfWidth); return;
            case DialogEnum.Mods: fDrawModsDialog(pfWidth); return;
            case DialogEnum.Graphics: fDrawGraphicsDialog(pfWidth); return;
            case DialogEnum.RemasteredEffects: fDrawRemasteredEffects(pfWidth); return;
            default: return;
        }
    }

    /// <summary>A panel's width: the given one, or wider when its content needs it.</summary>
    private static float fMaxWidth(float pfMaxWidth, float pfInnerNeeded)
    {
        // With a 680 base, content needing 700 gives 740 (700 + 40 of margin); content needing 600
        // keeps 680.
        return Mathf.Max(pfMaxWidth, pfInnerNeeded + 40f);
    }

    /// <summary>A panel's height: the given one, or taller when its content, measured last frame, needs it.</summary>
    private float fHeight(float pfHeight, float pfBelow)
    {
        // Last frame's height is used only when rows are sized by text and it was measured for
        // this same panel.
        if (!mOPassRows.SizesByText || meContentOf != meOpenDialog) return pfHeight;
        return Mathf.Max(pfHeight, mfContentHeight + pfBelow);
    }

    /// <summary>A panel placed at its top, or higher to keep it centred under the bar, and never past the screen's bottom.</summary>
    private Rect fDialogOnScreen(float pfWidth, float pfMaxWidth, float pfTop, float pfHeight, float pfBelow)
    {
        float lfBottom = 712f;
        float lfHeight = fHeight(pfHeight, pfBelow);
        float lfMinTop = mfBarBottom + ScreenMargin;
        // With the bar's bottom at 30, the minimum top is 38. A 450-high panel asked for at 150
        // centres at 38 + (712 - 38 - 450) / 2 = 150, so it stays there. A 700-high panel centres
        // at 25, is moved down to 38, and has its height cut to 674.
        float lfCentred = lfMinTop + (lfBottom - lfMinTop - lfHeight) * 0.5f;
        float lfTop = Mathf.Max(lfMinTop, Mathf.Min(pfTop, lfCentred));
        return mOPassRows.Dialog(pfWidth, pfMaxWidth, lfTop, Mathf.Min(lfHeight, lfBottom - lfTop));
    }

    /// <summary>Draws one page scrolled in the panel, leaving pfBelow free under it, and keeps its end for the next frame's size.</summary>
    private void fDrawPageScrolled(Rect pODialog, UWSetupPage pOPage, float pfBelow)
    {
        // Moving to another panel resets the scroll to the top and uses a content height of 0 for
        // that first frame.
        if (meContentOf != meOpenDialog) mOPageScroll = Vector2.zero;
        Rect lOList = new Rect(pODialog.x, pODialog.y, pODialog.width, pODialog.height - pfBelow);
        float lfContent = meContentOf == meOpenDialog ? mfContentHeight : 0f;
        mOPageScroll = mOPassRows.BeginScroll(lOList, mOPageScroll, new Rect(0f, 0f, lOList.width - TabScrollBar, Mathf.Max(lOList.height, lfContent)));
        // The page is drawn in scroll coordinates, 20 in and 16 down, narrower by the margin and
        // the scroll bar.
        float lfEnd = mOPassPages.Draw(pOPage, TabScrollBar, ScrollBarRoom, pODialog.width - 40f - ScrollBarRoom);
        mOPassRows.EndScroll();
        // The end kept here is what the next frame's fHeight and scroll content use.
        meContentOf = meOpenDialog;
        mfContentHeight = lfEnd;
    }
}
