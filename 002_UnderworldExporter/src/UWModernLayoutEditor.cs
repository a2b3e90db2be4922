/*
 * Runs the layout editor from LateUpdate while the modern menu is on its Layout page and the
 * modern interface is active. On entering it records the saved layout and backdrop strings and the
 * preset, and frees the pointer; on leaving it re-locks the pointer if it freed it. Each frame it
 * draws either the keep-or-discard dialog, when a leave callback is pending, or the settings
 * window together with drag handling. Drags write new rects and sizes straight into the layout
 * settings. fIsDirty compares against the recorded strings, and the dialog either saves and
 * records again or writes the recorded values back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The layout editor ("Customize"), open while the modern menu is on its Layout page: the parts are
/// outlined where they stand and dragged to a new place; the one chosen shows its settings (shown,
/// size, where the gem and flasks stand, what it stands on) in the editor's window. Leaving with
/// changes asks whether to keep them.
/// </summary>
public sealed class UWModernLayoutEditor : MonoBehaviour
{
    /// <summary>
    /// Window sizes are in kit units; the settings window is Pad × 2 + Row × 9 = 272 tall.
    /// </summary>
    private const float WindowWidth = 300f;
    private const float Row = 28f;
    private const float Pad = 10f;
    /// <summary>
    /// Size limits and step, in percent; e.g. 240% stepped up once gives 250, after which the
    /// increase button is disabled.
    /// </summary>
    private const int MinScale = 50, MaxScale = 250, ScaleStep = 10;
    private const int PointerSize = 15;

    /// <summary>
    /// Segment labels for the backdrop choice; their order matches the 0/1/2 shape index used by
    /// fDrawPart.
    /// </summary>
    private static readonly string[] msShapeIds = { "editor.back.none", "editor.back.default", "editor.back.rect" };

    public static UWModernLayoutEditor Instance { get; private set; }

    /// <summary>The editor asks whether to keep its changes, and waits for the answer.</summary>
    public static bool IsAskingLeave => Instance != null && Instance.mOLeave != null;

    /// <summary>The modern menu stands on its Layout page: the parts are being placed.</summary>
    public bool IsEditing
    {
        get
        {
            UWModernHud lOHud = UWModernHud.Instance;
            // Each link in the chain is null-checked, so a missing hud or menu reads as not
            // editing.
            return lOHud != null && lOHud.Menu != null && lOHud.Menu.Page == UWModernGameMenu.PageEnum.Layout;
        }
    }

    /// <summary>The move pointer, while a part is under the pointer or being dragged; else null.</summary>
    public Texture2D PointerPicture { get; private set; }

    private UWKitRows mOKit;
    /// <summary>
    /// Built the first time it is needed and destroyed in OnDestroy.
    /// </summary>
    private Texture2D mOMovePointer;
    private bool mbWasEditing;
    /// <summary>
    /// True only when the editor freed the pointer itself, so it re-locks only a pointer it
    /// unlocked.
    /// </summary>
    private bool mbFreedPointer;
    private bool mbSnap = true;
    /// <summary>
    /// The part shown in the window; meDragging is the part being moved, kept only while the left
    /// button stays held.
    /// </summary>
    private UWModernLayout.ElementEnum? meChosen;
    private UWModernLayout.ElementEnum? meDragging;
    /// <summary>
    /// Pointer offset from the part's corner at the moment of the press, so the part does not jump
    /// to the pointer.
    /// </summary>
    private Vector2 mODragOffset;
    private Rect mODragRect;
    /// <summary>
    /// Settings strings and preset at entry or at the last save; fIsDirty compares the two strings,
    /// and discarding writes all three back.
    /// </summary>
    private string msLayoutBefore;
    private string msBacksBefore;
    private int miPresetBefore;
    /// <summary>
    /// Non-null while the keep-or-discard dialog is up; the callback runs after the player chooses
    /// save or discard.
    /// </summary>
    private Action mOLeave;
    /// <summary>
    /// The window rect in kit units from this frame's draw; fDragParts, which runs after it, tests
    /// the pointer against it.
    /// </summary>
    private Rect mOWindowRect;

    /// <summary>Asks to leave the editor: at once without changes, else after the player chose.</summary>
    public void RequestLeave(Action pOLeave)
    {
        // When nothing has changed, the callback runs at once and no question is asked.
        if (!fIsDirty())
        {
            pOLeave?.Invoke();
            return;
        }
        // A null callback becomes a no-op so the dialog still opens, because IsAskingLeave tests
        // for non-null.
        mOLeave = pOLeave ?? (() => { });
    }

    private void Awake()
    {
        Instance = this;
        mOKit = new UWKitRows(transform, UWUiSorting.LayoutEditorWindow);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        mOKit.Dispose();
        if (mOMovePointer != null) Destroy(mOMovePointer);
    }

    private void LateUpdate()
    {
        // Editing also requires the modern interface to be active, so switching it off counts as
        // leaving the editor.
        bool lbEditing = IsEditing && UWModernUi.IsActive;
        // Enter and exit run once on each change, before anything is drawn this frame.
        if (lbEditing != mbWasEditing)
        {
            if (lbEditing) fEnter(); else fExit();
            mbWasEditing = lbEditing;
        }
        // Cleared every frame; fDragParts sets it again while a part is under the pointer or being
        // dragged.
        PointerPicture = null;
        mOKit.Begin(lbEditing, lbEditing, true, false);
        if (lbEditing)
        {
            // While the question is pending, the dialog replaces both the window and dragging.
            if (mOLeave != null)
            {
                fDrawAsk();
            }
            else
            {
                fDrawWindow();
                fDragParts();
            }
        }
        // Called whether or not the editor is active, pairing with the Begin above.
        mOKit.End();
    }

    private void fEnter()
    {
        // A null setting reads as empty, so an unset value compares equal to one later reset to
        // empty.
        msLayoutBefore = UWUserSettingsTable.ModernLayout.Read(UWUserSettings.Data) ?? string.Empty;
        msBacksBefore = UWUserSettingsTable.ModernBacks.Read(UWUserSettings.Data) ?? string.Empty;
        miPresetBefore = UWUserSettings.InterfacePreset;
        meChosen = null;
        meDragging = null;
        // Records whether the pointer was locked, so that fExit knows whether to lock it again.
        mbFreedPointer = !UWModernPointer.IsFree;
        if (mbFreedPointer) UWModernPointer.Free(false);
    }

    private void fExit()
    {
        meChosen = null;
        meDragging = null;
        mOLeave = null;
        // Re-locks only when the editor freed the pointer and HoldToLook is off.
        if (mbFreedPointer && !UWModernPointer.HoldToLook) UWModernPointer.Lock();
        mbFreedPointer = false;
    }

    private bool fIsDirty()
    {
        // Only the layout and backdrop strings count, so a preset change alone does not make the
        // editor dirty; outside editing it is never dirty.
        return IsEditing
            && ((UWUserSettingsTable.ModernLayout.Read(UWUserSettings.Data) ?? string.Empty) != msLayoutBefore
                || (UWUserSettingsTable.ModernBacks.Read(UWUserSettings.Data) ?? string.Empty) != msBacksBefore);
    }

    // ---- the editor's window ---------------------------------------------------------------

    private void fDrawWindow()
    {
        float lfHeight = Pad * 2f + Row * 9f;
        // The window is right-aligned with a Pad gap from the kit's edge.
        float lfX = mOKit.Width - WindowWidth - Pad;
        Rect lOWindow = new Rect(lfX, Pad, WindowWidth, lfHeight);
        mOWindowRect = lOWindow;
        mOKit.Ground(lOWindow, UWWindowGroundEnum.Window);
        mOKit.Frame(lOWindow);
        float lfY = lOWindow.y + Pad;
        float lfLeft = lOWindow.x + Pad;
        float lfInner = WindowWidth - 2f * Pad;
        mOKit.Title(new Rect(lfLeft, lfY, lfInner, Row), UWText.T("editor.title"));
        lfY += Row;
        mbSnap = mOKit.Toggle(new Rect(lfLeft, lfY, lfInner, Row), mbSnap, UWText.T("editor.snap"));
        lfY += Row;
        if (meChosen == null)
        {
            mOKit.Info(new Rect(lfLeft, lfY, lfInner, Row), UWText.T("editor.no_selection"), UWRowInfoEnum.Dim);
            mOKit.Info(new Rect(lfLeft, lfY + Row, lfInner, Row), UWText.T("editor.overview_hint"), UWRowInfoEnum.Dim);
        }
        else
        {
            fDrawPart(meChosen.Value, lfLeft, lfY, lfInner);
        }
        // The buttons sit on the window's bottom row whatever the part section used; each is (280
        // - 10) / 2 = 135 wide.
        lfY = lOWindow.yMax - Pad - Row;
        float lfButton = (lfInner - Pad) * 0.5f;
        if (mOKit.Action(new Rect(lfLeft, lfY, lfButton, Row), UWText.T("editor.reset_all")))
        {
            // Reset all empties both strings and marks the preset Custom; if either string was
            // non-empty before, leaving will then ask.
            UWUserSettingsTable.ModernLayout.Write(UWUserSettings.Data, string.Empty);
            UWUserSettingsTable.ModernBacks.Write(UWUserSettings.Data, string.Empty);
            UWUserSettings.InterfacePreset = (int)UWModernLayout.PresetEnum.Custom;
        }
        if (mOKit.Action(new Rect(lfLeft + lfButton + Pad, lfY, lfButton, Row), UWText.T("editor.done")))
        {
            fDone();
        }
    }

    private void fDrawPart(UWModernLayout.ElementEnum peElement, float pfLeft, float pfY, float pfWidth)
    {
        mOKit.Label(new Rect(pfLeft, pfY, pfWidth, Row), UWText.T(PartTextId(peElement)));
        pfY += Row;
        // Parts without a show setting get no toggle row.
        UWBoolSettingDef lOShow = ShowSetting(peElement, out bool lbInverted);
        if (lOShow != null)
        {
            // An inverted setting stores "hidden": e.g. ActionBarHidden true reads as not shown,
            // and ticking the toggle writes true != true, which is false.
            bool lbShown = lOShow.Read(UWUserSettings.Data) != lbInverted;
            bool lbNow = mOKit.Toggle(new Rect(pfLeft, pfY, pfWidth, Row), lbShown, UWText.T("editor.show"));
            if (lbNow != lbShown) lOShow.Write(UWUserSettings.Data, lbNow != lbInverted);
            pfY += Row;
        }
        int liScale = Mathf.RoundToInt(UWModernLayout.Scale(peElement) * 100f);
        int liStep = mOKit.Stepper(new Rect(pfLeft, pfY, pfWidth, Row), pfWidth * 0.45f, 28f, UWText.T("editor.size"),
            liScale + "%", liScale > MinScale, liScale < MaxScale);
        // Resizing needs the part's current rect; a part without one ignores the stepper.
        if (liStep != 0 && UWModernLayout.TryGetRect(peElement, out Rect lORect))
        {
            // The new size is clamped; e.g. 100% stepped down once gives 90, and 50% cannot go
            // lower.
            UWModernLayout.PlaceAt(peElement, lORect, Mathf.Clamp(liScale + liStep * ScaleStep, MinScale, MaxScale));
        }
        pfY += Row;
        // Only the gem, the two flasks and the vitals get the row that chooses where they stand.
        if (peElement == UWModernLayout.ElementEnum.PowerGem || peElement == UWModernLayout.ElementEnum.HealthFlask
            || peElement == UWModernLayout.ElementEnum.ManaFlask || peElement == UWModernLayout.ElementEnum.Vitals)
        {
            pfY = fDrawStands(peElement, pfLeft, pfY, pfWidth);
        }
        UWModernBacks.Back lOBack = UWModernBacks.Get(peElement);
        // Shape index 0 is none, 1 is the part's default shape, and 2 is any other shape.
        int liShape = lOBack.Shape == UWBackdropArt.ShapeEnum.None ? 0 : lOBack.Shape == UWModernBacks.Default(peElement).Shape ? 1 : 2;
        mOKit.Label(new Rect(pfLeft, pfY, pfWidth * 0.3f, Row), UWText.T("editor.back"));
        string[] lsShapes = Array.ConvertAll(msShapeIds, UWText.T);
        int liNew = mOKit.Segments(new Rect(pfLeft + pfWidth * 0.3f, pfY, pfWidth * 0.7f, Row), liShape, lsShapes);
        if (liNew != liShape)
        {
            UWBackdropArt.ShapeEnum leDefault = UWModernBacks.Default(peElement).Shape;
            // Choice 2 picks Leather when the default is Stone, and Stone otherwise.
            UWBackdropArt.ShapeEnum leShape = liNew == 0 ? UWBackdropArt.ShapeEnum.None
                : liNew == 1 ? leDefault
                : leDefault == UWBackdropArt.ShapeEnum.Stone ? UWBackdropArt.ShapeEnum.Leather : UWBackdropArt.ShapeEnum.Stone;
            UWModernBacks.Set(peElement, leShape, null);
        }
        pfY += Row;
        if (mOKit.Action(new Rect(pfLeft, pfY, pfWidth, Row), UWText.T("editor.reset_part")))
        {
            // Resets only this part's place and backdrop shape.
            UWModernLayout.Unplace(peElement);
            UWModernBacks.Set(peElement, UWModernBacks.Default(peElement).Shape, null);
        }
    }

    // Where the gem stands (apart, on the shelf, in the compass) and whether the flasks stand apart.
    private float fDrawStands(UWModernLayout.ElementEnum peElement, float pfLeft, float pfY, float pfWidth)
    {
        mOKit.Label(new Rect(pfLeft, pfY, pfWidth * 0.3f, Row), UWText.T("editor.stands"));
        Rect lOChoices = new Rect(pfLeft + pfWidth * 0.3f, pfY, pfWidth * 0.7f, Row);
        if (peElement == UWModernLayout.ElementEnum.PowerGem)
        {
            string[] lsChoices = { UWText.T("editor.stands.apart"), UWText.T("editor.stands.on_shelf"), UWText.T("editor.stands.in_compass") };
            // When reading, in-compass takes precedence over apart.
            int liNow = UWModernLayout.IsGemInCompass ? 2 : UWModernLayout.IsGemApart ? 0 : 1;
            int liNew = mOKit.Segments(lOChoices, liNow, lsChoices);
            if (liNew != liNow)
            {
                // Apart is written true for both apart and in-compass; only on-shelf writes false.
                UWUserSettingsTable.ModernGemApart.Write(UWUserSettings.Data, liNew != 1);
                // Putting the gem in the compass turns the compass on and turns off
                // ModernCompassDisc, the movement arrows' show setting; taking it apart while the
                // compass shows turns that setting back on.
                if (liNew == 2)
                {
                    UWUserSettingsTable.ModernCompass.Write(UWUserSettings.Data, true);
                    UWUserSettingsTable.ModernCompassDisc.Write(UWUserSettings.Data, false);
                }
                else if (liNew == 0 && UWUserSettingsTable.ModernCompass.Read(UWUserSettings.Data))
                {
                    UWUserSettingsTable.ModernCompassDisc.Write(UWUserSettings.Data, true);
                }
            }
        }
        else
        {
            string[] lsChoices = { UWText.T("editor.stands.apart"), UWText.T("editor.stands.on_shelf") };
            // For the flasks and vitals, choice 0 is apart and 1 is on the shelf.
            int liNow = UWModernLayout.IsFlasksApart ? 0 : 1;
            int liNew = mOKit.Segments(lOChoices, liNow, lsChoices);
            if (liNew != liNow) UWUserSettingsTable.ModernFlasksApart.Write(UWUserSettings.Data, liNew == 0);
        }
        return pfY + Row;
    }

    // ---- moving the parts ------------------------------------------------------------------

    private void fDragParts()
    {
        // Without a mouse, no part is picked, outlined or dragged, though the window still draws.
        if (!UWPointer.HasMouse)
        {
            return;
        }
        Vector2 lOPointer = UWPointer.Position;
        float lfScale = UWGuiTheme.Scale;
        // Converts the kit rect to screen pixels by scaling up and flipping y; e.g. scale 2,
        // screen height 1080, window y 10 and height 272 give y = 1080 - 282 × 2 = 516.
        Rect lOWindow = new Rect(mOWindowRect.x * lfScale, Screen.height - mOWindowRect.yMax * lfScale, mOWindowRect.width * lfScale, mOWindowRect.height * lfScale);
        bool lbOverWindow = lOWindow.Contains(lOPointer);
        // Over the window nothing counts as under the pointer, so clicks there never pick a part.
        UWModernLayout.ElementEnum? leUnder = lbOverWindow ? null : PartAt(lOPointer);
        if (meDragging != null)
        {
            // Releasing the left button ends the drag.
            if (!UWMouseButtons.LeftHeld)
            {
                meDragging = null;
            }
            else
            {
                // Keeps the size captured when the drag began and moves the rect by the grab
                // offset.
                Rect lORect = new Rect(lOPointer - mODragOffset, mODragRect.size);
                if (mbSnap)
                {
                    // The grid is four scaled pixels; e.g. at pixel scale 2 the grid is 8, so x
                    // 101 rounds to 13 × 8 = 104.
                    float lfGrid = 4f * UWModernUi.PixelScale;
                    lORect.x = Mathf.Round(lORect.x / lfGrid) * lfGrid;
                    lORect.y = Mathf.Round(lORect.y / lfGrid) * lfGrid;
                }
                // The part keeps its current size while it moves.
                UWModernLayout.PlaceAt(meDragging.Value, lORect, Mathf.RoundToInt(UWModernLayout.Scale(meDragging.Value) * 100f));
            }
        }
        else if (UWMouseButtons.LeftPressed && !lbOverWindow)
        {
            // A press on empty space clears the choice.
            meChosen = leUnder;
            // Dragging starts only if the pressed part has a rect.
            if (leUnder != null && UWModernLayout.TryGetRect(leUnder.Value, out Rect lORect))
            {
                meDragging = leUnder;
                mODragRect = lORect;
                mODragOffset = lOPointer - lORect.position;
            }
        }
        // The parts' outlines, the chosen one in the accent.
        foreach (UWModernLayout.ElementEnum leElement in Enum.GetValues(typeof(UWModernLayout.ElementEnum)))
        {
            if (!UWModernLayout.TryGetRect(leElement, out Rect lORect)) continue;
            // The inverse of the window conversion: screen pixels back to kit units with y
            // flipped.
            Rect lOKit = new Rect(lORect.x / lfScale, (Screen.height - lORect.yMax) / lfScale, lORect.width / lfScale, lORect.height / lfScale);
            bool lbChosen = meChosen == leElement;
            // The chosen part is drawn in the accent colour, the part under the pointer at 0.8
            // alpha, and all others at 0.35.
            Color lOColour = lbChosen ? UWModernPalette.Accent : new Color(1f, 1f, 1f, leUnder == leElement ? 0.8f : 0.35f);
            fOutline(lOKit, lOColour);
        }
        if (leUnder != null || meDragging != null)
        {
            // Built on first use and then reused.
            PointerPicture = mOMovePointer ?? (mOMovePointer = fBuildMovePointer());
        }
    }

    private void fOutline(Rect pORect, Color pOColour)
    {
        // Four fills one unit thick, laid along the inside of the rect's edges.
        mOKit.Fill(new Rect(pORect.x, pORect.y, pORect.width, 1f), pOColour);
        mOKit.Fill(new Rect(pORect.x, pORect.yMax - 1f, pORect.width, 1f), pOColour);
        mOKit.Fill(new Rect(pORect.x, pORect.y, 1f, pORect.height), pOColour);
        mOKit.Fill(new Rect(pORect.xMax - 1f, pORect.y, 1f, pORect.height), pOColour);
    }

    /// <summary>The smallest drawn part under the point.</summary>
    public static UWModernLayout.ElementEnum? PartAt(Vector2 pOPointer)
    {
        UWModernLayout.ElementEnum? leFound = null;
        float lfArea = float.MaxValue;
        foreach (UWModernLayout.ElementEnum leElement in Enum.GetValues(typeof(UWModernLayout.ElementEnum)))
        {
            // Strict less-than keeps the earlier element when areas are equal; e.g. a point inside
            // both a 100×50 bar (5000) and a 40×40 gem (1600) picks the gem.
            if (UWModernLayout.TryGetRect(leElement, out Rect lORect) && lORect.Contains(pOPointer) && lORect.width * lORect.height < lfArea)
            {
                leFound = leElement;
                lfArea = lORect.width * lORect.height;
            }
        }
        return leFound;
    }

    // ---- leaving ---------------------------------------------------------------------------

    private void fDone()
    {
        UWModernGameMenu lOMenu = UWModernHud.Instance != null ? UWModernHud.Instance.Menu : null;
        // The menu is captured now, and the callback opens its main page once leaving goes ahead,
        // either at once or after the dialog.
        RequestLeave(() => { if (lOMenu != null) lOMenu.OpenMenu(UWModernGameMenu.PageEnum.Main); });
    }

    private void fDrawAsk()
    {
        // The dialog is three rows and three pads tall: 30 + 84 = 114.
        float lfHeight = Pad * 3f + Row * 3f;
        Rect lOBox = mOKit.Dialog(mOKit.Width, 420f, (720f - lfHeight) * 0.5f, lfHeight);
        mOKit.Ground(lOBox, UWWindowGroundEnum.Window);
        mOKit.Frame(lOBox);
        mOKit.Title(new Rect(lOBox.x + Pad, lOBox.y + Pad, lOBox.width - 2f * Pad, Row), UWText.T("editor.ask.title"));
        mOKit.Paragraph(lOBox.x + Pad, lOBox.y + Pad + Row, lOBox.width - 2f * Pad, UWText.T("editor.ask.text"), false);
        // Three equal buttons, with a pad at each side and between them.
        float lfButton = (lOBox.width - 4f * Pad) / 3f;
        float lfY = lOBox.yMax - Pad - Row;
        // Kept in a local because each button clears mOLeave before running the callback.
        Action lOLeave = mOLeave;
        if (mOKit.Action(new Rect(lOBox.x + Pad, lfY, lfButton, Row), UWText.T("editor.ask.save")))
        {
            mOLeave = null;
            // Saves, then records the saved state so later checks compare against it.
            UWUserSettings.Save();
            fRemember();
            lOLeave();
        }
        else if (mOKit.Action(new Rect(lOBox.x + 2f * Pad + lfButton, lfY, lfButton, Row), UWText.T("editor.ask.discard")))
        {
            mOLeave = null;
            // Discarding writes back the strings and preset recorded at entry or at the last save.
            UWUserSettingsTable.ModernLayout.Write(UWUserSettings.Data, msLayoutBefore);
            UWUserSettingsTable.ModernBacks.Write(UWUserSettings.Data, msBacksBefore);
            UWUserSettings.InterfacePreset = miPresetBefore;
            lOLeave();
        }
        else if (mOKit.Action(new Rect(lOBox.x + 3f * Pad + 2f * lfButton, lfY, lfButton, Row), UWText.T("editor.ask.back")))
        {
            // Back only closes the dialog; the edits stay, and the callback is dropped.
            mOLeave = null;
        }
    }

    // The layout kept is the one to compare against from now on.
    private void fRemember()
    {
        msLayoutBefore = UWUserSettingsTable.ModernLayout.Read(UWUserSettings.Data) ?? string.Empty;
        msBacksBefore = UWUserSettingsTable.ModernBacks.Read(UWUserSettings.Data) ?? string.Empty;
        miPresetBefore = UWUserSettings.InterfacePreset;
    }

    /// <summary>The text id of a part's name.</summary>
    public static string PartTextId(UWModernLayout.ElementEnum peElement)
    {
        // Any element not listed, including CharacterPage, falls to the default id.
        switch (peElement)
        {
            case UWModernLayout.ElementEnum.ActionBar: return "editor.part.action_bar";
            case UWModernLayout.ElementEnum.Spells: return "editor.part.active_spells";
            case UWModernLayout.ElementEnum.Heading: return "editor.part.heading";
            case UWModernLayout.ElementEnum.Messages: return "editor.part.messages";
            case UWModernLayout.ElementEnum.Minimap: return "editor.part.minimap";
            case UWModernLayout.ElementEnum.Vitals: return "editor.part.vitals";
            case UWModernLayout.ElementEnum.Bags: return "editor.part.bags";
            case UWModernLayout.ElementEnum.CharacterPanel: return "editor.part.character_panel";
            case UWModernLayout.ElementEnum.RunePanel: return "editor.part.rune_panel";
            case UWModernLayout.ElementEnum.Conversation: return "editor.part.conversation";
            case UWModernLayout.ElementEnum.Compass: return "editor.part.compass";
            case UWModernLayout.ElementEnum.PowerGem: return "editor.part.power_gem";
            case UWModernLayout.ElementEnum.StoneShelf: return "editor.part.stone_shelf";
            case UWModernLayout.ElementEnum.MovementArrows: return "editor.part.movement_arrows";
            case UWModernLayout.ElementEnum.HealthFlask: return "editor.part.vitality_flask";
            case UWModernLayout.ElementEnum.ManaFlask: return "editor.part.mana_flask";
            case UWModernLayout.ElementEnum.RuneHollow: return "editor.part.rune_hollow";
            case UWModernLayout.ElementEnum.RuneTablet: return "editor.part.rune_tablet";
            case UWModernLayout.ElementEnum.StatsPanel: return "editor.part.stats_panel";
            default: return "editor.part.character_page";
        }
    }

    /// <summary>The setting that shows a part, if it has one; pbInverted when the setting hides it.</summary>
    public static UWBoolSettingDef ShowSetting(UWModernLayout.ElementEnum peElement, out bool pbInverted)
    {
        pbInverted = false;
        switch (peElement)
        {
            // These two settings store "hidden", so the caller inverts them.
            case UWModernLayout.ElementEnum.ActionBar: pbInverted = true; return UWUserSettingsTable.ActionBarHidden;
            case UWModernLayout.ElementEnum.Minimap: pbInverted = true; return UWUserSettingsTable.MinimapHidden;
            case UWModernLayout.ElementEnum.Compass: return UWUserSettingsTable.ModernCompass;
            case UWModernLayout.ElementEnum.MovementArrows: return UWUserSettingsTable.ModernCompassDisc;
            case UWModernLayout.ElementEnum.StoneShelf: return UWUserSettingsTable.ModernStoneShelf;
            case UWModernLayout.ElementEnum.RuneHollow: return UWUserSettingsTable.ModernRuneHollow;
            case UWModernLayout.ElementEnum.RuneTablet: return UWUserSettingsTable.ModernRuneTablet;
            case UWModernLayout.ElementEnum.StatsPanel: return UWUserSettingsTable.ModernStatsPanel;
            case UWModernLayout.ElementEnum.CharacterPage: return UWUserSettingsTable.ModernCharacterPage;
            case UWModernLayout.ElementEnum.Messages: return UWUserSettingsTable.ModernScroll;
            default: return null;
        }
    }

    // A small cross of four arrow heads, the move pointer.
    private static Texture2D fBuildMovePointer()
    {
        // Pixels that are never set keep Color32's default of all zeros, which is transparent.
        Color32[] lOPixels = new Color32[PointerSize * PointerSize];
        // For a size of 15, the middle is 7.
        int liMid = PointerSize / 2;
        Color32 lOInk = new Color32(255, 255, 255, 255), lOEdge = new Color32(0, 0, 0, 255);
        for (int liY = 0; liY < PointerSize; liY++)
        {
            for (int liX = 0; liX < PointerSize; liX++)
            {
                int liFromX = Mathf.Abs(liX - liMid), liFromY = Mathf.Abs(liY - liMid);
                // The bars of the cross, and at each end a head two pixels wider.
                bool lbBar = liFromX == 0 || liFromY == 0;
                // Marks edge pixels beside the bar near each end; e.g. 5 rows from the centre the
                // head covers columns within 2 of the bar, and 6 rows out, within 1.
                bool lbHead = (liFromY >= liMid - 2 && liFromX <= liMid - liFromY + 0) || (liFromX >= liMid - 2 && liFromY <= liMid - liFromX + 0);
                if (lbBar || lbHead) lOPixels[liY * PointerSize + liX] = lbBar ? lOInk : lOEdge;
            }
        }
        // Point filtering keeps the small cross sharp when it is scaled.
        return UWTextureFactory.FromColours(lOPixels, PointerSize, PointerSize, FilterMode.Point, TextureWrapMode.Clamp, "Layout move pointer");
    }
}
