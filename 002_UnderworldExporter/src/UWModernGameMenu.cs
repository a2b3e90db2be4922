using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections.Generic;

using UWDataImport;
using UWDataImport.UWData;
using UWDataImport.Presentation;

/// In-game pause menu.
///
/// While the menu is open, it holds the control scheme's UI-modal hold and the game clock's
/// hold, both named "modern menu".  Moving between its pages keeps both holds, and closing
/// the menu releases them.
public class UWModernGameMenu
{
    /// <summary>
    /// Layout means the menu is still open and holding, but the layout editor draws instead of a
    /// menu page.
    /// </summary>
    public enum PageEnum
    {
        Closed,
        Main,
        Save,
        SaveName,
        Load,
        Detail,
        Layout,
    }

    public PageEnum Page { get { return mePage; } }

    /// Whether the HUD's menu is on the page where a save-game's name is typed.
    public static bool IsTypingName
    {
        get
        {
            // A static check that is false whenever there is no HUD or no menu.
            return UWModernHud.Instance != null && UWModernHud.Instance.Menu != null
                && UWModernHud.Instance.Menu.mePage == PageEnum.SaveName;
        }
    }

    public bool IsOpen { get { return mePage != PageEnum.Closed; } }

    /// Whether a menu page is drawn: the menu is open and not handed to the layout editor.
    public bool ShowsMenuPage { get { return mePage != PageEnum.Closed && mePage != PageEnum.Layout; } }

    private readonly UWModernHud mOHud;

    private PageEnum mePage = PageEnum.Closed;

    private string msSaveName = string.Empty;
    private int miSaveSlot;
    private bool mbFocusName;

    // The page the key nav was last arranged for: a new page activates the key nav afresh.
    private PageEnum meKeyNavPage = PageEnum.Closed;

    // The entries of the drawn page, gathered each LateUpdate in screen pixels, Y up, and
    // handed to the pad stepper that StepByPad drives.
    private readonly UWPadEntryStepper mOMenuStepper = new UWPadEntryStepper();
    private readonly List<Rect> mOEntryRects = new List<Rect>();
    private readonly List<Rect> mOEntryRectsDrawing = new List<Rect>();

    // The GUI scale the page was last laid out with, used to turn entry rects into
    // screen pixels.
    private float mfMenuScale = 1f;

    // The top-left of the page's entry area.
    private Vector2 mOAreaAt;

    // How far down the entry area the next entry goes.
    private float mfKitY;

    // The page the stepper was last opened for.
    private PageEnum meSteppedPage = PageEnum.Closed;

    // The kit the pages are drawn with; built on first need in LateUpdate.
    private UWKitRows mOKit;

    private const string NameField = "UWModernSaveName";

    /// Pause-the-clock hold of this menu (UWGameClock).
    private const string MenuClockHold = "modern menu";

    // UI-modal hold of this menu (UWControlScheme).
    private const string MenuModalHold = "modern menu";

    // The scheme the menu's own hold is on (UWControlScheme.HoldUiModal): the HUD's copy
    // when there is one, else the shared one.
    private UWControlScheme mOScheme
    {
        // A HUD without its own scheme falls back to the shared one.
        get { return mOHud.Scheme != null ? mOHud.Scheme : UWControlScheme.Shared; }
    }

    // Panel geometry: at least 332px wide, widened to the longest localised line.
    private const float AreaWidth = 332f;
    /// <summary>
    /// The panel is 24px wider than the entry area on each side, matching the 24px x inset of
    /// mOAreaAt.
    /// </summary>
    private const float PanelSides = 48f;
    private const float ButtonPadding = 12f;
    private const float PresetIndent = 28f;
    private const float ClassicGap = 6f;
    /// <summary>
    /// The entry area's height is used to put Quit at the panel's foot. 18 top inset + 524 leaves
    /// 18px below Quit in the 560px panel.
    /// </summary>
    private const float AreaHeight = 524f;

    // The panel width fitted to the longest string (fFitArea).
    private float mfAreaWidth = AreaWidth;

    // The headings and controls a page is sized for: localised ones may run longer than
    // any entry, so every page's titles and controls are checked.
    private static readonly string[] msTitleIds = new string[]
    {
        "menu.title", "menu.save_game", "menu.restore_game", "menu.detail.title",
    };

    private static readonly string[] msButtonIds = new string[]
    {
        "menu.resume", "menu.save_game", "menu.restore_game", "menu.edit_layout",
        "menu.quit", "menu.back", "menu.save", "menu.cancel",
    };

    private static readonly string[] msPresetIds = new string[]
    {
        "menu.preset.classic_modular", "menu.preset.modern", "menu.preset.customize",
    };

    private static readonly string[] msClassicWidthIds = new string[]
    {
        "menu.preset.wide", "menu.preset.4by3",
    };

    private static readonly string[] msDetailIds = new string[]
    {
        "menu.detail.low", "menu.detail.medium", "menu.detail.high", "menu.detail.custom",
    };

    public UWModernGameMenu(UWModernHud pOHud)
    {
        mOHud = pOHud;
    }

    public void ToggleMenu()
    {
        // On the layout page the editor is asked to leave, and then returns to the main page.
        if (mePage == PageEnum.Layout && UWModernLayoutEditor.Instance != null)
        {
            // The page stays Layout, and the holds stay taken, until the editor agrees to leave
            // and runs this callback.
            UWModernLayoutEditor.Instance.RequestLeave(
                () => { mePage = PageEnum.Main; });
            return;
        }

        if (mePage == PageEnum.Closed)
            OpenMenu(PageEnum.Main);
        else if (mePage == PageEnum.Main)
            CloseMenu();
        else
            mePage = PageEnum.Main;
    }

    public void OpenMenu(PageEnum pePage)
    {
        // Opening the Closed page is the same as closing the menu.
        if (pePage == PageEnum.Closed)
        {
            CloseMenu();
            return;
        }

        // Capability: a modern game without the part has no menu to open.
        if (!UWModernUi.Has(UWModernPartEnum.GameMenu))
            return;

        // Only opening the menu can be refused and takes the holds.  Moving between menu
        // pages keeps the holds the open menu already has.
        if (mePage == PageEnum.Closed)
        {
            // A refusal returns before any hold is taken, so a refused open leaves nothing to
            // release.
            if (UWModernUi.Session != null && UWModernUi.Session.World.RefusesMenu())
                return;

            // The UI-modal hold blocks the frame player (released in CloseMenu).
            if (mOScheme != null) mOScheme.HoldUiModal(MenuModalHold);

            // The game clock stands still while the menu is open.
            UWGameClock.Hold(MenuClockHold);
        }

        // When the menu is already open, this only changes page and keeps the holds it already
        // has.
        mePage = pePage;
    }

    public void CloseMenu()
    {
        // Key nav is reset so that the next opening starts from nothing.
        if (mOKit != null) mOKit.KeyNav.Reset();
        mePage = PageEnum.Closed;
        ReleaseHolds();
    }

    public void Dispose()
    {
        if (mOKit != null) mOKit.Dispose();
    }

    /// Releases the menu's UI-modal and clock holds without changing the page.
    public void ReleaseHolds()
    {
        if (mOScheme != null) mOScheme.ReleaseUiModal(MenuModalHold);
        UWGameClock.Release(MenuClockHold);
    }

    private void fSave()
    {
        // The name is trimmed of surrounding spaces before writing. The result is taken before the
        // menu closes and is reported only after the holds are released.
        string lsResult = UWModernUi.Session.World.WriteSave(miSaveSlot, msSaveName.Trim());
        CloseMenu();
        UWModernUi.Session.World.ReportSave(lsResult);
    }

    private void fLoad(int piSlot)
    {
        // A missing save reports the problem and keeps the restore page open.
        if (!UWModernUi.Session.World.HasSave(piSlot))
        {
            UWModernUi.Session.World.ReportNoSave();
            return;
        }

        // The holds are released before the load starts.
        CloseMenu();
        UWModernUi.Session.World.LoadSave(piSlot);
    }

    private void fQuitToMainMenu()
    {
        // The holds are released before leaving for the title screen.
        CloseMenu();
        UWModernUi.Session.World.QuitToMainMenu();
    }

    // ---- The interface by the pad ----------------------------------------------------

    /// Steps the pad's cursor across the entries the page recorded last LateUpdate.  A new
    /// page reopens the stepper.  The stepper does nothing while the menu is closed, while
    /// the layout editor has the menu, or while a setup panel is open.
    public void StepByPad()
    {
        if (!IsOpen || mePage == PageEnum.Layout || UWSetupMenu.HasOpenPanel)
        {
            // Resetting to Closed means that coming back to the same page later reopens the
            // stepper.
            meSteppedPage = PageEnum.Closed;
            return;
        }

        // On the first frame of a new page, mOEntryRects may still hold the previous page's
        // entries. That frame only reopens the stepper and does not step.
        if (meSteppedPage != mePage)
        {
            meSteppedPage = mePage;
            mOMenuStepper.Opened();
            return;
        }

        mOMenuStepper.Update(mOEntryRects, default(Rect));
    }

    /// The widest string among pIds at pOLook plus pfRoom, in screen pixels.
    private float fWidest(string[] psIds, in UWKitRows.HelpLook pOLook, float pfRoom)
    {
        // An empty id list measures 0, so it never widens the panel.
        float lfWidest = 0f;
        foreach (string lsId in psIds)
            lfWidest = Mathf.Max(
                lfWidest, mOKit.HelpTextWidth(UWText.T(lsId), in pOLook) + pfRoom);
        return lfWidest;
    }

    /// Everything that claims room for itself is measured.  A localised string that is
    /// longer than an entry makes the panel wider.  The width is whatever the longest line
    /// needs, but no more than the kit's own width less the margins on either side.
    private void fFitArea()
    {
        UWKitRows.HelpLook lOTitleLook = KitLook(22, UWGuiTheme.Accent,
                                                 TextAnchor.MiddleCenter, true);
        UWKitRows.HelpLook lOControlLook = KitLook(16, UWGuiTheme.Text,
                                                   TextAnchor.MiddleCenter);

        // Buttons need a padding on each side of their text.
        const float lfControlsRoom = ButtonPadding * 2f;
        float lfWidest = Mathf.Max(
            fWidest(msTitleIds, lOTitleLook, 0f),
            fWidest(msButtonIds, lOControlLook, lfControlsRoom));

        // The preset rows are indented.  The classic row holds a label and two buttons.
        lfWidest = Mathf.Max(
            lfWidest, fWidest(msPresetIds, lOControlLook, lfControlsRoom + PresetIndent));
        // The classic row needs the indent, the label, a padding, and two width buttons, each
        // followed by a ClassicGap. This mirrors how fKitClassic lays out its rects.
        lfWidest = Mathf.Max(lfWidest,
            PresetIndent + mOKit.HelpTextWidth(UWText.T("menu.preset.classic"), in lOControlLook)
            + ButtonPadding + 2f * (fWidest(msClassicWidthIds, lOControlLook, lfControlsRoom) + ClassicGap));

        lfWidest = Mathf.Max(lfWidest, fWidest(msDetailIds, lOControlLook, lfControlsRoom));

        // The upper bound is never below AreaWidth, so a narrow kit still gets the 332px minimum.
        // For example, with a kit width of 380, 380 - 48 - 16 = 316 is raised to 332.
        mfAreaWidth = Mathf.Clamp(
            lfWidest, AreaWidth, Mathf.Max(AreaWidth, mOKit.Width - PanelSides - 16f));
    }

    /// The look of a help line: size, colour, anchor, bold and wrapping.
    private static UWKitRows.HelpLook KitLook(int piSize, Color pOColour,
                                              TextAnchor peAnchor,
                                              bool pbBold = false, bool pbWraps = false)
    {
        return new UWKitRows.HelpLook
        {
            Size = piSize, Colour = pOColour, Anchor = peAnchor,
            Bold = pbBold, Wraps = pbWraps,
        };
    }

    // ---- UI ------------------------------------------------------------------

    /// Draws the open menu page with the kit and records its entries for the pad stepper.
    public void LateUpdate()
    {
        bool lbOpen = mePage != PageEnum.Closed && mePage != PageEnum.Layout
                      && !UWSetupMenu.HasOpenPanel;

        // The kit is created the first time the menu is open.
        if (mOKit == null)
        {
            // No kit is built until the menu is first shown. A menu that is never opened costs
            // nothing here.
            if (!lbOpen) return;
            mOKit = new UWKitRows(mOHud.transform, 350,
                                  UWRowLookEnum.GameMenu);
        }

        if (!lbOpen)
        {
            // The name field keeps its focus request for when the page is drawn again.
            if (mePage == PageEnum.SaveName && mOKit.FieldHasKeys(NameField))
                mbFocusName = true;
            // Begin still runs on frames when nothing is drawn, with every flag false, once the
            // kit exists.
            mOKit.Begin(false, false, false, false);
            return;
        }

        mOKit.Begin(
            true,
            !UWSetupMenu.KeyNavActive,
            true,
            UWDebugTools.IsTyping);

        // A new page is a new menu: the key nav activates afresh on it.
        if (mePage != meKeyNavPage)
        {
            meKeyNavPage = mePage;
            // Activate runs only when key nav is already active. It restarts key nav on the new
            // page without switching it on for mouse users.
            if (mOKit.KeyNav.IsActive) mOKit.KeyNav.Activate();
        }

        float lfScale = UWGuiTheme.Scale;

        // The panel is sized to fit the longest string in the current translation.
        fFitArea();
        float lfWidth = mfAreaWidth + PanelSides;

        // The panel is centred horizontally, 90px from the top and 560px tall.
        Rect lORect = new Rect((mOKit.Width - lfWidth) * 0.5f, 90f,
                               lfWidth, 560f);
        mOKit.Ground(lORect, UWWindowGroundEnum.Classic);

        // The entry area is inset 24px from the left and 18px from the top of the panel.
        mOAreaAt = new Vector2(lORect.x + 24f, lORect.y + 18f);
        mfMenuScale = lfScale;
        // Entry positions and recorded rects start afresh on every frame.
        mfKitY = 0f;
        mOEntryRectsDrawing.Clear();

        switch (mePage)
        {
            case PageEnum.Main:     fKitMain(); break;
            case PageEnum.Save:     fKitSaveSlots(true); break;
            case PageEnum.SaveName: fKitSaveName(); break;
            case PageEnum.Load:     fKitSaveSlots(false); break;
            case PageEnum.Detail:   fKitDetail(); break;
        }

        mOKit.End();

        // This frame's recorded rects go to the movement phase's stepper.
        mOEntryRects.Clear();
        // Entries are gathered in a separate list during drawing and copied only after End. The
        // stepper therefore always sees one whole frame's entries, never a page that is half
        // drawn.
        mOEntryRects.AddRange(mOEntryRectsDrawing);
    }

    /// The next entry's rect, further down the entry area.
    private Rect fKitNext(float pfSpace, float pfHeight, float pfIndent = 0f)
    {
        // The space goes above the entry and the height below it, so the next entry starts just
        // under this one.
        mfKitY += pfSpace;
        Rect lORect = new Rect(mOAreaAt.x + pfIndent, mOAreaAt.y + mfKitY,
                               mfAreaWidth - pfIndent, pfHeight);
        mfKitY += pfHeight;
        return lORect;
    }

    private void fKitTitle(string psText)
    {
        mOKit.HelpText(fKitNext(0f, 40f), psText,
                       KitLook(22, UWGuiTheme.Accent, TextAnchor.MiddleCenter, true));
    }

    /// One entry, with the current one drawn in the accent colour.
    private bool fKitButton(Rect pORect, string psText,
                            Texture2D pOPicture = null, bool pbCurrent = false)
    {
        bool lbClicked = mOKit.MenuButton(pORect, psText, pOPicture,
            KitLook(16, pbCurrent ? UWGuiTheme.Accent : UWGuiTheme.Text,
                    TextAnchor.MiddleCenter),
            UWGuiTheme.Panel, UWGuiTheme.Hover, UWGuiTheme.Accent);

        fKitRecord(pORect);
        return lbClicked;
    }

    private bool fKitButton(string psText, Texture2D pOPicture = null)
    {
        return fKitButton(fKitNext(6f, 38f), psText, pOPicture);
    }

    /// Records an entry's rect for the pad stepper, in screen pixels with Y up.
    private void fKitRecord(Rect pORect)
    {
        // GUI rects are laid out with Y down and before scaling, while the stepper works in screen
        // pixels with Y up, so the bottom edge is flipped against the screen height. For example,
        // at scale 2 on a 1080-pixel screen, y 100 and height 38 give yMax 138, which is 276 px
        // from the top, so the rect's y becomes 804.
        mOEntryRectsDrawing.Add(new Rect(pORect.x * mfMenuScale,
                           UnityEngine.Screen.height - pORect.yMax * mfMenuScale,
                           pORect.width * mfMenuScale,
                           pORect.height * mfMenuScale));
    }

    private bool fKitPreset(string psText, UWModernLayout.PresetEnum pePreset,
                          UWModernLayout.PresetEnum peCurrent, bool pbBuilt)
    {
        bool lb = mOKit.Enabled;
        // Enabled is saved and restored so that disabling a preset the session cannot build does
        // not carry over to later entries.
        mOKit.Enabled = lb && pbBuilt;
        bool lbClicked = fKitButton(fKitNext(4f, 30f, PresetIndent), psText, null,
                                    pePreset == peCurrent);
        mOKit.Enabled = lb;
        // Clicking the preset that is already current does not choose it again.
        if (lbClicked && pePreset != peCurrent) UWModernLayout.ChoosePreset(pePreset);
        return lbClicked;
    }

    /// Classic's row: its label beside the Wide / 4:3 buttons.
    private void fKitClassic(UWModernLayout.PresetEnum peCurrent, bool pbBuilt)
    {
        Rect lORow = fKitNext(4f, 30f, PresetIndent);
        bool lb = mOKit.Enabled;
        UWKitRows.HelpLook lOLook = KitLook(16, UWGuiTheme.Text, TextAnchor.MiddleCenter);
        // A room of 24 is two ButtonPaddings, the same room fFitArea gives these buttons.
        float size = fWidest(msClassicWidthIds, lOLook, 24f);

        bool lbCurrent = peCurrent == UWModernLayout.PresetEnum.Classic;
        // When ClassicWide4By3 is true the 4:3 button is marked, and when it is false the Wide
        // button is marked.
        bool lbWide = UWUserSettings.ClassicWide4By3;

        // The label starts one padding in and stops short of the two buttons and their gaps.
        Rect lOMain = new Rect(lORow.x + ButtonPadding, lORow.y,
                               lORow.width - (size + ClassicGap) * 2f, lORow.height);
        mOKit.HelpText(lOMain, UWText.T("menu.preset.classic"),
            lOLook = KitLook(16, lbCurrent ? UWGuiTheme.Accent : UWGuiTheme.Text,
                             TextAnchor.MiddleLeft));

        // Wide sits left of 4:3, one ClassicGap apart, and both are flush with the row's right
        // edge.
        Rect lOWide = new Rect(lORow.xMax - 2f * size - ClassicGap, lORow.y,
                               size, lORow.height);
        Rect lO4By3 = new Rect(lORow.xMax - size, lORow.y, size, lORow.height);

        mOKit.Enabled = lb && pbBuilt;
        if (fKitButton(lOWide, UWText.T("menu.preset.wide"), null,
                       lbCurrent && !lbWide))
            fChooseClassic(false);
        if (fKitButton(lO4By3, UWText.T("menu.preset.4by3"), null,
                       lbCurrent && lbWide))
            fChooseClassic(true);
        mOKit.Enabled = lb;
    }

    /// Whether the session can build the preset; any preset is allowed without a session.
    private static bool fSupports(UWModernLayout.PresetEnum pePreset)
    {
        return UWModernUi.Session == null || UWModernUi.Session.Supports(pePreset);
    }

    /// Chooses Classic at the given width.  The width is saved apart from the preset, and
    /// the preset is chosen only when it is not already current.
    private static void fChooseClassic(bool pb4By3)
    {
        // Settings are written only when the width actually changes.
        if (UWUserSettings.ClassicWide4By3 != pb4By3)
        {
            UWUserSettings.ClassicWide4By3 = pb4By3;
            UWUserSettings.Save();
        }

        if (UWModernLayout.Preset != UWModernLayout.PresetEnum.Classic)
            UWModernLayout.ChoosePreset(UWModernLayout.PresetEnum.Classic);
    }

    private void fKitMain()
    {
        fKitTitle(UWText.T("menu.title"));

        if (fKitButton(UWText.T("menu.resume"))) CloseMenu();

        if (fKitButton(UWText.T("menu.save_game")))
            // A session that refuses to save keeps the main page.
            if (UWModernUi.Session == null || !UWModernUi.Session.World.RefusesToSave())
                mePage = PageEnum.Save;
        if (fKitButton(UWText.T("menu.restore_game")))
            mePage = PageEnum.Load;
        if (fKitButton(UWText.T("menu.detail.title")))
            mePage = PageEnum.Detail;

        // Layout heading.
        UWKitRows.HelpLook lOHeadingLook = KitLook(16, UWGuiTheme.Accent, TextAnchor.MiddleLeft);
        mOKit.HelpText(fKitNext(10f, 24f), UWText.T("menu.edit_layout"),
                       in lOHeadingLook);

        // The layout presets, the current one marked.
        UWModernLayout.PresetEnum lePreset = UWModernLayout.Preset;
        fKitClassic(lePreset, fSupports(UWModernLayout.PresetEnum.Classic));
        fKitPreset(UWText.T("menu.preset.classic_modular"),
                   UWModernLayout.PresetEnum.ClassicPlus, lePreset,
                   fSupports(UWModernLayout.PresetEnum.ClassicPlus));
        fKitPreset(UWText.T("menu.preset.modern"),
                   UWModernLayout.PresetEnum.Modern, lePreset,
                   fSupports(UWModernLayout.PresetEnum.Modern));
        // Customize opens the layout page on any click, even when Custom is already current. It
        // needs both session support and the layout editor part.
        if (fKitPreset(UWText.T("menu.preset.customize"),
                       UWModernLayout.PresetEnum.Custom, lePreset,
                       fSupports(UWModernLayout.PresetEnum.Custom)
                       && UWModernUi.Has(UWModernPartEnum.LayoutEditor)))
            mePage = PageEnum.Layout;

        // Quit to Main Menu at the panel's foot.
        if (fKitButton(new Rect(mOAreaAt.x, mOAreaAt.y + AreaHeight - 38f,
                     mfAreaWidth, 38f), UWText.T("menu.quit")))
            fQuitToMainMenu();
    }

    private void fKitSaveSlots(bool pbSave)
    {
        fKitTitle(pbSave ? UWText.T("menu.save_game") : UWText.T("menu.restore_game"));

        // The four save slots.
        for (int liSlot = 1; liSlot <= 4; liSlot++)
        {
            string lsName = UWModernUi.Session.World.SaveSlotName(liSlot);
            string lsLabel = liSlot + ": " + lsName;
            // Only the clicked slot acts, but every slot is still drawn and recorded.
            if (!fKitButton(lsLabel)) continue;

            if (pbSave)
            {
                miSaveSlot = liSlot;
                // An existing save offers its own name for editing, and an empty slot starts
                // blank.
                msSaveName = UWModernUi.Session.World.HasSave(liSlot)
                           ? lsName
                           : string.Empty;
                mbFocusName = true;
                mePage = PageEnum.SaveName;
            }
            else
            {
                fLoad(liSlot);
            }
        }

        mfKitY += ButtonPadding;

        if (fKitButton(UWText.T("menu.back")))
            mePage = PageEnum.Main;
    }

    private void fKitSaveName()
    {
        fKitTitle(UWText.F("menu.save_slot_title", miSaveSlot));
        string lsNameOffer = UWText.T("menu.save_name");
        UWKitRows.HelpLook lOLook = KitLook(15, UWGuiTheme.Text, TextAnchor.MiddleLeft, false, true);
        mOKit.HelpText(fKitNext(0f, mOKit.HelpTextHeight(lsNameOffer, in lOLook, mfAreaWidth)),
                       lsNameOffer, in lOLook);

        // A pending focus request is applied once, here.
        if (mbFocusName)
        {
            // The focus request is applied once, before the field is drawn. It uses the same
            // 30-character cap as the field.
            mOKit.FocusField(NameField, msSaveName ?? string.Empty, 30);
            mbFocusName = false;
        }

        // The name field, capped at 30 characters.
        msSaveName = mOKit.TextField(fKitNext(0f, 36f), NameField,
                                     msSaveName ?? string.Empty, 30);

        // Enter saves.
        if (UWTextEntry.EnterPressed)
        {
            fSave();
            return;
        }

        // Back returns to the slot page.
        if (UWBack.Takes(UWBackOwner.ModernGameMenu))
        {
            mePage = PageEnum.Save;
            return;
        }

        if (fKitButton(UWText.T("menu.save")))
            fSave();
        if (fKitButton(UWText.T("menu.cancel")))
            mePage = PageEnum.Save;
    }

    private void fKitDetail()
    {
        fKitTitle(UWText.T("menu.detail.title"));

        foreach (UWGraphicsDetail.LevelEnum leLevel in new[]
            {
                UWGraphicsDetail.LevelEnum.Low, UWGraphicsDetail.LevelEnum.Medium,
                UWGraphicsDetail.LevelEnum.High,
            })
        {
            // The current level is marked with a leading "> ".
            string lsMark = leLevel == UWGraphicsDetail.CurrentLevel ? "> " : "";
            // The level's integer value picks its id from msDetailIds, so Low, Medium and High
            // must map to 0, 1 and 2.
            if (fKitButton(lsMark + UWText.T(msDetailIds[(int)leLevel])))
                UWGraphicsDetail.SetLevel(leLevel);
        }

        // Custom cannot be chosen here.  It is only marked when the level is VeryHigh.
        bool lbCustom = UWGraphicsDetail.CurrentLevel == UWGraphicsDetail.LevelEnum.VeryHigh;
        UWKitRows.HelpLook lOCustomLook = KitLook(16, lbCustom ? UWGuiTheme.Accent : UWGuiTheme.DimText, TextAnchor.MiddleCenter);
        // Entry 3 of msDetailIds is the custom label. It is drawn as text, so the pad stepper
        // never lands on it.
        mOKit.HelpText(fKitNext(6f, 38f), (lbCustom ? "> " : "")
                 + UWText.T(msDetailIds[3]),
                       in lOCustomLook);
        mfKitY += ButtonPadding;

        if (fKitButton(UWText.T("menu.back")))
            mePage = PageEnum.Main;
    }
}
