/*
 * Decides on each frame whether the bar shows and whether the menu takes input. Also holds the
 * small open and close steps for panels and the effects window, the Colours panel with its flask
 * preview, and the Controls panel's key listening and width measure. fUpdateOverMainMenu sets the
 * static IsCapturingInput, HasOpenPanel and KeyNavActive flags that other code reads. Every panel
 * opening goes through fOpenDialog, so only one panel is open at a time.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnderworldRevisited;
using UWDataImport.UWData;

public partial class UWSetupMenu
{
    /// <summary>The mouse at the top of the window shows the bar; F10 turns the bar's keyboard driver on or off.</summary>
    private void fUpdateOverMainMenu()
    {
        bool lbGameMenuUp = fInGameMenuOpen();
        // Where the menu bar is not accepted and the game's own menu is not open, everything is
        // hidden and closed and the input flags are cleared.
        if (!UWMainMenu.AcceptsMenuBar && !lbGameMenuUp)
        {
            mbBarShown = false;
            meOpenDialog = DialogEnum.None;
            IsCapturingInput = false;
            HasOpenPanel = false;
            fLeaveKeyNav();
            return;
        }
        // While the effects window is open, a back press taken by the setup menu closes it.
        if (meOpenDialog == DialogEnum.RemasteredEffects && UWBack.Takes(UWBackOwner.SetupMenu)) meOpenDialog = DialogEnum.None;
        Keyboard lOKeyboard = Keyboard.current;
        // F10 does nothing over the second game's world unless its options are open or the driver is already on.
        bool lbCanTurnOn = UWGameRun.IsSecondGameWorld && !UWGameScreenUw2.IsOptionsOpen && !fKeyNavIsActive;
        // F10 is ignored while Shift is held, or while the second game's world blocks turning the
        // driver on.
        bool lbF10On = lOKeyboard != null && lOKeyboard.f10Key.wasPressedThisFrame && !UWControls.IsShiftHeld && !lbCanTurnOn;
        if (lbF10On)
        {
            // F10 toggles the driver: it turns it off if it is on, or shows the bar and turns it
            // on.
            if (fKeyNavIsActive) fLeaveKeyNav();
            else
            {
                mbBarShown = true;
                mOKitRows.KeyNav.Activate();
            }
        }
        else if (lOKeyboard != null && fKeyNavIsActive && UWBack.Takes(UWBackOwner.SetupKeyboard)) fLeaveKeyNav();
        // The static flag follows the driver, including when back turned it off above.
        KeyNavActive = fKeyNavIsActive;
        float lfScale = UWGuiTheme.Scale;
        // The mouse's distance from the top of the window in logical units: Screen.height minus
        // the pointer's y, divided by the GUI scale. On a 1440-high screen at scale 2 with y at
        // 1430, that is 5, inside the 6-high reveal zone. Without a mouse it is 720.
        float lfHeightY = UWPointer.HasMouse ? (Screen.height - UWPointer.Position.y) / lfScale : 720f;
        bool lbPanelOpen = meOpenDialog != DialogEnum.None;
        // The bar shows near the top or while the game's menu is up. It hides once the mouse is
        // below it, but not while a panel is open; key navigation always keeps it shown.
        if (lfHeightY <= RevealZone || lbGameMenuUp) mbBarShown = true;
        else if (!lbPanelOpen && lfHeightY > mfBarBottom) mbBarShown = false;
        if (fKeyNavIsActive) mbBarShown = true;
        // Input is taken while a panel is open, while key navigation is on, or while the shown bar
        // is under the mouse.
        IsCapturingInput = lbPanelOpen || fKeyNavIsActive || (mbBarShown && lfHeightY <= mfBarBottom);
        HasOpenPanel = lbPanelOpen;
    }

    private bool fKeyNavIsActive => mOKitRows.KeyNav.IsActive;

    private void fLeaveKeyNav()
    {
        // Resets the driver and clears the static flag at once, without waiting for the next
        // update.
        mOKitRows.KeyNav.Reset();
        KeyNavActive = false;
    }

    /// <summary>"Customize effects": the palette effects panel in Palette mode, otherwise the effects window with the effects set to Own.</summary>
    private void fOpenModeEffects()
    {
        if (UWGraphicsDetail.Mode == UWGraphicsDetail.ModeEnum.Palette) fOpenPaletteEffectsDialog();
        else
        {
            UWGraphicsDetail.SetEffects(UWGraphicsDetail.EffectsEnum.Own);
            fOpenEffectsWindow();
        }
    }

    public static void OpenEffectsWindow()
    {
        // Does nothing without a registered bar instance; the first run's window is never
        // registered.
        if (msMainMenuInstance != null) msMainMenuInstance.fOpenEffectsWindow();
    }

    private void fOpenEffectsWindow()
    {
        fOpenDialog(DialogEnum.RemasteredEffects);
        mOEffects.Open();
        // mbBarShown is set because nothing is drawn unless the bar is (see fBarDrawn).
        mbBarShown = true;
    }

    /// <summary>The effects window is closed once another panel, or none, is open.</summary>
    private void fCloseEffectsWhenGone()
    {
        if (mOEffects.IsOpen && meOpenDialog != DialogEnum.RemasteredEffects) mOEffects.Close();
    }

    private void fDrawRemasteredEffects(float pfWidth)
    {
        // The window's Draw returns true when it is to close.
        if (mOEffects.Draw(mOKitRows, mOKitPages, pfWidth, mfBarBottom)) meOpenDialog = DialogEnum.None;
    }

    private void fOpenColoursDialog()
    {
        fOpenDialog(DialogEnum.Colours);
    }

    private void fCloseDialogs()
    {
        meOpenDialog = DialogEnum.None;
    }

    private void fOpenDialog(DialogEnum peDialog)
    {
        // Clearing first leaves exactly one panel open after the new one is set.
        fCloseDialogs();
        meOpenDialog = peDialog;
    }

    private void fToggleDialog(DialogEnum peDialog)
    {
        // Pressing the item of the panel that is already open closes it.
        if (meOpenDialog == peDialog) { meOpenDialog = DialogEnum.None; return; }
        fOpenDialog(peDialog);
    }

    private void fDrawColoursDialog(float pfWidth)
    {
        // The panel leaves 110 below the page for the flask preview.
        Rect lORect = fDialogOnScreen(pfWidth, fMaxWidth(680f, mOPassPages.InnerNeeded(mOColoursPage) + ScrollBarRoom), 150f, 420f, 110f);
        float lfLeft = lORect.x + TabScrollBar;
        fDrawPageScrolled(lORect, mOColoursPage, 110f);
        // The preview's top is 102 above the panel's bottom: 16 and 20 of margin, plus 66.
        fDrawFlaskPreview(lfLeft, lORect.yMax - ScrollBarRoom - TabScrollBar - 66f);
        if (mOPassRows.Done(lORect)) meOpenDialog = DialogEnum.None;
    }

    /// <summary>The picture the first game's preview flasks are built over.</summary>
    private const int FlaskBackgroundIndex = 3;

    /// <summary>The preview flasks, built again when the colour settings or the poison mark change.</summary>
    private Texture2D[] mOFlaskPreview;
    /// <summary>The poison mark setting the preview was built with.</summary>
    private bool mbPreviewHatch;

    /// <summary>The three flasks as the colour settings show them, each with its name under it.</summary>
    private void fDrawFlaskPreview(float pfLeft, float pfTop)
    {
        // Nothing is drawn until the data is loaded: the second game needs its textures, the first
        // its flask set.
        bool lbUw2 = UWSettings.Game != null && UWSettings.Game.Game == UWGame.Uw2;
        if (mOData == null || (lbUw2 ? mOData.Textures == null : mOData.Flasks == null)) return;
        bool lbPoisonHatch = UWUserSettings.MarkPoison;
        // Rebuilt when there is no preview yet, when the colour settings' version has changed, or
        // when the poison mark setting has changed; otherwise the cached textures are reused.
        if (mOFlaskPreview == null || miPreviewVersion != UWColourVision.Version || mbPreviewHatch != lbPoisonHatch)
        {
            // The old textures are destroyed before new ones are made, so repeated rebuilds do not
            // pile up.
            fClearFlaskPreview();
            // The textures use the game's texture filter, or point filtering when there is no
            // settings instance.
            FilterMode lePixel = UWSettings.Instance != null ? UWSettings.Instance.TextureFilterMode : FilterMode.Point;
            mOFlaskPreview = new Texture2D[3];
            if (lbUw2)
            {
                // The slot order matches msFlaskNameIds (health, poisoned, mana); only the middle
                // flask gets the poison mark.
                mOFlaskPreview[0] = fFlaskPreviewUw2(0, false, lePixel);
                mOFlaskPreview[1] = fFlaskPreviewUw2(50, lbPoisonHatch, lePixel);
                mOFlaskPreview[2] = fFlaskPreviewUw2(25, false, lePixel);
            }
            else
            {
                mOFlaskPreview[0] = UWScreenUi.BuildTexture(mOData.Flasks.GetFlask(UWFlasks.FlaskTypeEnum.Full, 1f, false, -1), lePixel, true, FlaskBackgroundIndex);
                mOFlaskPreview[1] = UWScreenUi.BuildTexture(mOData.Flasks.GetFlask(UWFlasks.FlaskTypeEnum.Poisoned, 1f, lbPoisonHatch, -1), lePixel, true, FlaskBackgroundIndex);
                mOFlaskPreview[2] = UWScreenUi.BuildTexture(mOData.Flasks.GetFlask(UWFlasks.FlaskTypeEnum.Mana, 1f, false, -1), lePixel, true, FlaskBackgroundIndex);
            }
            // The version and the mark are recorded so the next frame can tell whether to rebuild.
            miPreviewVersion = UWColourVision.Version;
            mbPreviewHatch = lbPoisonHatch;
        }
        // The columns widen by what the longest name needs.
        string[] lONameIds = msFlaskNameIds;
        float lfExtra = 0f;
        if (mOPassRows.SizesByText)
        {
            // Every column widens by the largest extra any name needs beyond 76.
            foreach (string lsId in lONameIds) lfExtra = Mathf.Max(lfExtra, UWRowSizing.LabelShift(mOPassRows.TextWidth(UWText.T(lsId), UWRowInfoEnum.Dim), 76f));
        }
        for (int lnAt = 0; lnAt < mOFlaskPreview.Length; lnAt++)
        {
            Texture2D lOTexture = mOFlaskPreview[lnAt];
            // A flask that could not be built leaves its column empty.
            if (lOTexture == null) continue;
            // Columns are 80 apart plus the extra; each texture is drawn at twice its size, with
            // its name 2 below it.
            float lfColumnLeft = pfLeft + lnAt * (80f + lfExtra);
            mOPassRows.Picture(new Rect(lfColumnLeft, pfTop, lOTexture.width * 2f, lOTexture.height * 2f), lOTexture);
            mOPassRows.Info(new Rect(lfColumnLeft, pfTop + lOTexture.height * 2f + 2f, 76f + lfExtra, 22f), UWText.T(lONameIds[lnAt]), UWRowInfoEnum.Dim);
        }
    }

    private void fClearFlaskPreview()
    {
        // Safe to call with no preview yet; it leaves mOFlaskPreview null so the next draw
        // rebuilds.
        if (mOFlaskPreview == null) return;
        foreach (Texture2D lOTexture in mOFlaskPreview)
        {
            if (lOTexture != null) UnityEngine.Object.Destroy(lOTexture);
        }
        mOFlaskPreview = null;
    }

    /// <summary>One of the second game's flasks, laid over picture 12, with the colour filter applied.</summary>
    private Texture2D fFlaskPreviewUw2(int pnFirst, bool pbHatch, FilterMode peFilter)
    {
        UWTexture lOComposed = UWFlasksUw2.Compose(mOData.Textures, pnFirst, 12, pbHatch, -1);
        // When Compose returns null, no texture is made and the slot stays empty.
        if (lOComposed == null) return null;
        // The colour filter is applied while the image is turned into RGBA bytes.
        byte[] lRgba = UWFlasksUw2.ToRgba(lOComposed, UWColourVision.Filter);
        return UWTextureFactory.Upload(lRgba, lOComposed.Width, lOComposed.Height, peFilter, TextureWrapMode.Clamp, "UW2 flask preview " + pnFirst, false);
    }

    private void fSetColours(int pnMode, float pfStrength, float pfBrightness, float pfContrast)
    {
        // The int mode is cast to the colour filter's mode enum; the colour page's GetIndex casts
        // it back.
        UWColourVision.Set((UWColourFilter.ModeEnum)pnMode, pfStrength, pfBrightness, pfContrast);
    }

    private void fOpenControlsDialog()
    {
        fOpenDialog(DialogEnum.Controls);
        // Opening Controls clears any wait and notice, and -1 forces the width to be measured
        // again.
        mOListeningFor = null;
        msBindingNotice = string.Empty;
        mfControlsNeeded = -1f;
    }

    private void fListenFor(UWKeyBindings.Entry pOEntry)
    {
        mOListeningFor = pOEntry;
        msBindingNotice = string.Empty;
        // The callback gets the pressed key's path, or null when none was taken. The conflicting
        // entry is looked up before Set, so the notice names the entry that had the key.
        UWKeyBindings.Listen(psPath =>
        {
            mOListeningFor = null;
            if (psPath == null) return;
            UWKeyBindings.Entry lOTaken = UWKeyBindings.FindConflict(pOEntry, psPath);
            UWKeyBindings.Set(pOEntry, psPath);
            msBindingNotice = lOTaken == null ? string.Empty : UWText.F("setup.controls.conflict_key", lOTaken.Label);
        });
    }

    /// <summary>The Controls panel's inner width, measured again only when the language or the screen size changes.</summary>
    private float fControlsInnerNeeded()
    {
        IUWRows lORows = mOPassRows;
        // This is 0 when rows are not sized by text, so fMaxWidth falls back to its 680 base.
        if (!lORows.SizesByText) return 0f;
        // The cache key mixes the language version and the screen size; since * binds tighter than
        // ^, it is (version*397) ^ (width*31) ^ height.
        int lnKey = UWText.LanguageVersion * 397 ^ Screen.width * 31 ^ Screen.height;
        // -1 marks that nothing has been measured yet; fOpenControlsDialog sets it back to -1.
        if (mfControlsNeeded >= 0f && lnKey == miControlsNeededKey) return mfControlsNeeded;
        miControlsNeededKey = lnKey;
        mfControlsNeeded = fMeasureControlsInner(lORows);
        return mfControlsNeeded;
    }

    private float fMeasureControlsInner(IUWRows pORows)
    {
        IUWRows lORows = pORows;
        // Each rebind row: its label, the key box and what the wait sign needs beyond the box.
        float lfInner = Mathf.Max(mOPassPages.InnerNeeded(mOControlsTabsPage),
            Mathf.Max(mOPassPages.InnerNeeded(mOKeyboardPage), mOPassPages.InnerNeeded(mOGamepadPage)));
        // How much the wait text needs beyond a 160 box; 0 when it fits.
        float lfWait = lORows.FitWidth(UWText.T("setup.controls.press_key"), 160f) - 160f;
        float lfPadWait = lORows.FitWidth(UWText.T("setup.gamepad.press_button"), 160f) - 160f;
        foreach (UWKeyBindings.Entry lOEntry in UWKeyBindings.Entries)
            lfInner = Mathf.Max(lfInner, lORows.LabelWidth(lOEntry.Label) + 200f + lfWait);
        foreach (UWKeyBindings.Entry lOEntry in UWKeyBindings.DebugEntries)
            lfInner = Mathf.Max(lfInner, lORows.LabelWidth(lOEntry.Label) + 200f + lfWait);
        lfInner = Mathf.Max(lfInner, mOPassPages.InnerNeeded(mODebugKeysPage));
        foreach (UWKeyBindings.Entry lOEntry in UWKeyBindings.PadEntries)
            lfInner = Mathf.Max(lfInner, lORows.LabelWidth(lOEntry.Label) + 240f + lfPadWait);
        return lfInner;
    }

    /// <summary>The Controls panel starts just under the bar.</summary>
    private float fControlsTop => mfBarBottom + ScreenMargin;

    /// <summary>The Controls panel reaches down to the bottom of the logical screen.</summary>
    private float fControlsHeight => 712f - fControlsTop;
}
