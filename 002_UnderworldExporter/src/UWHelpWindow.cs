using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UWDataImport.Presentation;
using UWData = UWDataImport.UWData;


/// <summary>
/// The toggleable help overlay: a tabbed panel drawn on top of the game.
///
/// Its tabs are built in Awake, and the one in front is remembered in the
/// user settings.
/// </summary>
public class UWHelpWindow : MonoBehaviour
{
    /// <summary>
    /// True while a player is typing into a help box, so the game
    /// stops reading the keys that are meant for the words.
    /// </summary>
    public static bool IsTyping { get; private set; }


    // The screen's height in guide units.
    private const float CanvasHeight = 200f;
    private const int TabsPerRow = 4;

    private UWHelpTab[] mOTabs;
    private UWHelpTab mOActive;
    private UWHelpManualTab mOManual;

    // What the tabs are drawn with.
    private UWHelpContext mOContext;
    private UWKitRows mOKit;
    private UWHelpKitFlow mOKitFlow;

    // Set when the overlay stepped back for a covering screen and should open again
    // once that screen is gone.
    private static bool msbReopenPending;

    private const string ReadingHold = "help reading";

    private Rect mOPanelOnScreen;
    private HelpKeys mOKeys;
    private static bool msbSwallowUntilReleased;

    private const float TabHeight = 28f;


    /// <summary>
    /// Settles the overlay with the level that is about to show.
    /// </summary>
    public static void RestoreAfterLoad()
    {
        // Opens without the fade only when the wish is saved as open and nothing covers the game;
        // this also drops any earlier pending reopen.
        if (UWUserSettings.HelpOpen && !fIsCovered())
        {
            UWHelpLayout.OpenAtOnce();
            msbReopenPending = false;
            return;
        }

        // In every other case the overlay starts shut, even when the saved wish is open.
        UWHelpLayout.CloseAtOnce();

        // The ask outlives the level it was made on, so that a help window found open
        // above a picture is opened once the picture is gone.
        msbReopenPending = UWUserSettings.HelpOpen;
    }


    /// <summary>
    /// True while a screen menu or the intro is covering the game.
    /// </summary>
    private static bool fIsCovered()
    {
        UWIntroPlayer lPlayer = UWScene.IntroPlayer;

        return UWScreenUi.IsScreenMenuOpen || (lPlayer != null && lPlayer.IsPlaying);
    }


    /// <summary>
    /// True while a tab's reading overlay is up (a note being read, a marked
    /// square being named).
    /// </summary>
    public static bool IsReading { get; private set; }

    /// <summary>
    /// True while the help window is typing or reading, so other handlers leave
    /// the keys alone.
    /// </summary>
    public static bool BlocksGameKeys
    {
        get { return IsTyping || IsReading; }
    }


    private void Update()
    {
        UWHelpLayout.Tick(Time.unscaledDeltaTime);

        // A covering screen closes the overlay without touching the saved wish, so the next branch
        // can bring it back.
        if (UWHelpLayout.IsOpen && fIsCovered())
        {
            fSetOpen(false, false);

            // Remembered rather than forgotten, so that the help window shows again
            // once the picture is gone.
            msbReopenPending = UWUserSettings.HelpOpen;
        }
        else if (msbReopenPending && !fIsCovered())
        {
            msbReopenPending = false;

            // The wish is checked again, because the player may have shut help in the meantime.
            if (UWUserSettings.HelpOpen && !UWHelpLayout.IsOpen)
            {
                fSetOpen(true, false);
            }
        }

        // Runs before the mouse block is worked out, so a swallow that ends this frame frees the
        // world's mouse in the same frame.
        fUpdateSwallow();

        // The world ignores the mouse while help is reading, while a click is being
        // swallowed, or while the pointer is over the panel.
        UWMouseButtons.IsBlockedByHelp = IsReading || msbSwallowUntilReleased
            || (UWHelpLayout.Blend > 0f && fIsMouseOverPanel());

        // No hotkeys are routed while typing or reading, so the help toggle cannot fire from the
        // keys meant for the words.
        if (BlocksGameKeys)
        {
            return;
        }

        if (mOKeys == null)
        {
            mOKeys = new HelpKeys(this);
        }

        // Without a control scheme and its controls there is no table to read; routing is tried
        // again next frame.
        if (mOKeys.Scheme != null && mOKeys.Scheme.Controls != null)
        {
            UWData.UWHotkeys.Route(UWData.UWHotkeySite.Help, mOKeys);
        }
    }


    /// <summary>
    /// Brings the map tab to the front.
    /// </summary>
    internal void ShowMapTab()
    {
        // Index 1 is the map only because Awake places the tabs in Id order.
        fShow(mOTabs[1]);
    }


    /// <summary>
    /// Brings one tab to the front.
    /// </summary>
    private void fShow(UWHelpTab pOTab)
    {
        // Showing the tab that is already in front skips OnHidden but still calls OnShown.
        if (mOActive != pOTab)
        {
            mOActive.OnHidden();
        }

        mOKit?.LetGoOfArea();

        mOActive = pOTab;
        pOTab.OnShown();

        int lId = (int)pOTab.Id;

        // Settings are written only when the tab changes, not on every click.
        if (UWUserSettings.HelpTab != lId)
        {
            UWUserSettings.HelpTab = lId;
            UWUserSettings.Save();
        }
    }


    /// <summary>
    /// Shuts the overlay from its own close button, and remembers the wish.
    /// </summary>
    internal void CloseByPlayer()
    {
        fSetOpen(false, true);
    }


    /// <summary>
    /// Opens or shuts the overlay from a panel's toggle, and remembers the wish.
    /// A toggle that already stands as asked is left alone, so the choice is not
    /// written twice.
    /// </summary>
    internal void SetOpenFromPanel(bool pbOpen)
    {
        // Acts when either the layout or the saved wish differs from the ask, so a shown state
        // that drifted from the saved one is set right.
        if (UWHelpLayout.IsOpen != pbOpen || UWUserSettings.HelpOpen != pbOpen)
        {
            fSetOpen(pbOpen, true);
        }
    }


    /// <summary>
    /// Rules how the overlay stands, filing the wish and closing everything
    /// that reads over the game while it is down.
    /// </summary>
    /// <param name="pbByPlayer">A player's actual choice, as against the overlay
    /// stepping back from something it cannot share the screen with.</param>
    private void fSetOpen(bool pbOpen, bool pbByPlayer)
    {
        UWHelpLayout.SetOpen(pbOpen);

        // Only a player's choice reaches the settings. Clearing the pending reopen stops a later
        // uncovering from overriding that choice.
        if (pbByPlayer && UWUserSettings.HelpOpen != pbOpen)
        {
            UWUserSettings.HelpOpen = pbOpen;
            msbReopenPending = false;
            UWUserSettings.Save();
        }

        // A shut overlay can neither type nor read, so both flags and the hold are dropped here.
        if (!pbOpen)
        {
            IsTyping = false;
            SetReading(false);
            mOActive.OnHidden();
            mOKit?.LetGoOfArea();
        }
    }


    /// <summary>
    /// Raises or drops the reading overlay and the UI hold that goes with it.
    /// A drop caused by a click keeps the hold, swallowing that click until
    /// every mouse button has been released.
    /// </summary>
    /// <param name="pbByClick">True when the close is a click's own doing.</param>
    internal static void SetReading(bool pbReading, bool pbByClick = false)
    {
        // Repeating the current state does nothing, so the UI hold is never raised or dropped
        // twice.
        if (IsReading == pbReading)
        {
            return;
        }

        IsReading = pbReading;

        // The reading flag drops now, but the hold stays up until fUpdateSwallow sees every button
        // released.
        if (!pbReading && pbByClick)
        {
            // The hold is released once the click's buttons are up.
            msbSwallowUntilReleased = true;
            return;
        }

        fSetReadingHold(pbReading);
    }


    private static void fSetReadingHold(bool pbHold)
    {
        UWControlScheme lrScheme = UWScene.ControlScheme;

        if (lrScheme != null)
        {
            lrScheme.SetUiModal(ReadingHold, pbHold);
        }
    }


    /// <summary>
    /// Ends the swallowing of a click once no mouse button is held.
    /// </summary>
    private static void fUpdateSwallow()
    {
        if (!msbSwallowUntilReleased)
        {
            return;
        }

        // Without a mouse there is nothing to wait for, so the swallow ends on the next Update.
        if (UWPointer.HasMouse && (UWPointer.LeftHeld || UWPointer.RightHeld || UWPointer.MiddleHeld))
        {
            return;
        }

        msbSwallowUntilReleased = false;

        // Kept when a reading overlay has been opened again in the meantime.
        if (!IsReading)
        {
            fSetReadingHold(false);
        }
    }


    /// <summary>
    /// True while the pointer is over the panel's last drawn rectangle.
    /// </summary>
    private bool fIsMouseOverPanel()
    {
        if (!UWPointer.HasMouse)
        {
            return false;
        }

        Vector2 lOMouse = UWPointer.Position;

        // The pointer counts y up from the bottom, while the rect counts down from the top. With
        // Screen.height 1080, a pointer at y 1000 tests as 80.
        return mOPanelOnScreen.Contains(new Vector2(lOMouse.x, Screen.height - lOMouse.y));
    }


    /// <summary>
    /// The reading overlay takes the keyboard with it when it goes
    /// out of the world between scenes rather than closing in order.
    /// The swallowing is scene-held and goes the same way.
    /// </summary>
    private void OnDisable()
    {
        IsTyping = false;
        // Not by click, so the hold drops at once.
        SetReading(false);

        // A pending swallow still holds the UI hold, which SetReading no longer touches, so it is
        // dropped here.
        if (msbSwallowUntilReleased)
        {
            msbSwallowUntilReleased = false;
            fSetReadingHold(false);
        }

        // Otherwise the world would stay deaf to the mouse while this object is off.
        UWMouseButtons.IsBlockedByHelp = false;
        fHideKit();
    }


    private void OnDestroy()
    {
        if (mOKit != null)
        {
            mOKit.LetGoOfArea();
            mOKit.Dispose();
        }
    }


    /// <summary>
    /// Builds this window's tabs and brings the saved one to the front.
    /// </summary>
    private void Awake()
    {
        mOManual = new UWHelpManualTab();

        // The order must follow the tab Ids. ShowMapTab, the saved tab and the check below all
        // index by place.
        mOTabs = new UWHelpTab[]
        {
            new UWHelpStatsTab(),
            new UWHelpMapTab(),
            new UWHelpNotesTab(),
            new UWHelpSpellsTab(),
            new UWHelpMantrasTab(),
            mOManual,
            new UWHelpControlsTab()
        };

        mOContext = new UWHelpContext(this);
        mOKit = new UWKitRows(transform, 300);
        mOKitFlow = new UWHelpKitFlow(mOKit);

        // The tabs are read by their place, so a tab standing somewhere its Id does
        // not say is reported.
        for (int lI = 0; lI < mOTabs.Length; lI++)
        {
            if ((int)mOTabs[lI].Id != lI)
            {
                Debug.LogError("UWHelpWindow: the tab " + mOTabs[lI].TitleId + " stands at " + lI);
            }
        }

        // FromSaved turns the stored number into an Id, which is used as the index.
        mOActive = mOTabs[(int)UWData.UWHelpTabIds.FromSaved(UWUserSettings.HelpTab)];
    }


    /// <summary>
    /// Works out where the overlay stands this frame, in GUI units. False when the
    /// panel that holds it has no area to give.
    /// </summary>
    private bool fPlace(out float pfClipX, out float pfAreaX, out float pfAreaWidth,
        out float pfAreaTop, out float pfAreaHeight)
    {
        // Pixels per guide unit is the one thing the height fixes.
        float lfScale = Screen.height / CanvasHeight;

        // The screen's width in guide units.
        float lfCanvasWidth = Screen.width / lfScale;

        // Set before any early return, because out parameters must be assigned on every path.
        pfClipX = 0f;
        pfAreaX = 0f;
        pfAreaWidth = 0f;

        UWHelpLayout.OpenLayout(lfCanvasWidth, out _, out float lfX, out float lfWidth);

        UWControlScheme lrScheme = UWScene.ControlScheme;
        bool               lbBeside = UWHelpLayout.FitsBeside(lfCanvasWidth);
        float              lfGUI    = UWGuiTheme.Scale;

        pfAreaTop    = 0f;
        // These defaults are in GUI units and hold unless a modern panel gives its own area.
        pfAreaHeight = 720f;

        if (lrScheme != null && UWControlScheme.Ui.Policy.HelpOverPicture)
        {
            // Over the picture, the panel takes the right-hand side of the screen.
            lfWidth = Mathf.Min(120.00001f, lfCanvasWidth * 0.45f);
            lfX = lfCanvasWidth - lfWidth;
            lbBeside = false;

            // Beside the classic frame, the panel starts at the frame's right edge.
            if (UWModernClassicFrame.HelpBeside)
            {
                lfX = UWModernClassicFrame.RightEdge / lfScale;
                lfWidth = Mathf.Min(lfCanvasWidth - lfX, 120.00001f);
            }

            // A modern panel that holds help gives its own area.
            if (UWModernPanel.HoldsHelp)
            {
                // With no area from the panel, LateUpdate hides the kit and clears the typing and
                // reading state.
                if (!UWModernPanel.Instance.TryGetHelpArea(out Rect lORect))
                {
                    return false;
                }

                lfX = lORect.x / lfScale;
                lfWidth = lORect.width / lfScale;
                // The panel's rect counts up from the bottom in pixels, so it is flipped and
                // divided by the GUI scale, not the guide scale.
                pfAreaTop = (Screen.height - lORect.yMax) / lfGUI;
                pfAreaHeight = lORect.height / lfGUI;
            }
        }

        // By default the clip starts at the panel's own left edge.
        float lfSlack = lfX;

        if (lbBeside)
        {
            // Beside the picture, the clip starts where the frame ends.
            lfSlack = Mathf.Clamp(UWHelpLayout.FrameRightEdge(lfCanvasWidth, UWClassicScreen.HorizontalPixelFactor),
                                  lfX, lfX + lfWidth);
        }

        // Guide units become pixels, then GUI units. With a height of 1080 (scale 5.4) and a GUI
        // scale of 2, x 235.6 becomes about 636.
        pfClipX      = lfSlack * lfScale / lfGUI;
        pfAreaX      = lfX * lfScale / lfGUI;
        pfAreaWidth  = lfWidth * lfScale / lfGUI;

        return true;
    }


    private void fNotDrawn()
    {
        IsTyping = false;
        mOPanelOnScreen = Rect.zero;
        SetReading(false);
    }


    /// <summary>
    /// Draws the overlay through the kit once the window has been measured: the
    /// ground, the tab bar and the active tab's body, with the reading overlay
    /// on top while it is up.
    /// </summary>
    private void LateUpdate()
    {
        if (mOKit == null)
        {
            return;
        }

        // A zero height would make the guide scale zero and the canvas width a division by zero.
        if (UWHelpLayout.Blend <= 0f || Screen.height <= 0
            || !fPlace(out float lfClipX, out float lfAreaX, out float lfAreaWidth, out float lfAreaTop, out float lfAreaHeight))
        {
            fHideKit();
            fNotDrawn();
            return;
        }

        float lfGUI = UWGuiTheme.Scale;

        mOKit.Begin(true, false, false, false);

        // While a setup or modern menu takes the input, the kit lets go of the pointer.
        if (UWSetupMenu.IsCapturingInput || UWModernUi.IsMenuOpen)
        {
            mOKit.DropPointer();
        }

        mOKit.SetAlpha(UWHelpLayout.Blend);

        // Remembered for the pointer test in Update.
        mOPanelOnScreen = new Rect(lfClipX * lfGUI, lfAreaTop * lfGUI,
            (lfAreaX + lfAreaWidth - lfClipX) * lfGUI, lfAreaHeight * lfGUI);
        mOContext.Scale = lfGUI;
        mOContext.ClipPixels = lfClipX * lfGUI;

        // The reading overlay disables the rows behind it.
        mOKit.Enabled = !IsReading;

        // The first clip area is paired with the second EndClipArea below.
        mOKit.BeginClipArea(new Rect(lfClipX, lfAreaTop, lfAreaX + lfAreaWidth - lfClipX, lfAreaHeight));

        mOKit.Ground(new Rect(lfAreaX, lfAreaTop, lfAreaWidth, lfAreaHeight), UWWindowGroundEnum.Help);

        // There is a 12-unit margin on each side, so 24 comes off the width and the height.
        Rect lOInner = new Rect(lfAreaX + 12f, lfAreaTop + 12f,
            lfAreaWidth - 24f, lfAreaHeight - 24f);

        mOKit.BeginClipArea(lOInner);

        // This leaves a 10-unit gap under the last tab row.
        float lfY = fDrawKitTabs(lOInner) + 10f;

        // The max stops a negative body height when the tab rows fill the inner area.
        Rect           lOBody = new Rect(lOInner.x, lfY, lOInner.width, Mathf.Max(0f, lOInner.yMax - lfY));
        UWHelpTab lrTab  = mOActive;

        // Only the notes tab keeps the kit's hold on an area across frames.
        if (lrTab.Id != UWData.UWHelpTabId.Notes)
        {
            mOKit.LetGoOfArea();
        }

        if (lrTab.Scrolls)
        {
            float lfContent   = lrTab.KitContentHeight;
            // This uses last frame's content height, so a tab whose content grows shows its
            // scrollbar one frame late.
            bool  lbScrollbar = lfContent > lOBody.height;

            lrTab.Scroll = mOKit.BeginScroll(lOBody, lrTab.Scroll,
                new Rect(0f, 0f, lOBody.width, lfContent));

            // 15 units are held back for the scrollbar only when one is needed.
            mOKitFlow.Begin(0f, 0f, lOBody.width - (lbScrollbar ? 15f : 0f), lOBody.height);
            lrTab.DrawKit(mOContext, mOKitFlow);

            // Kept for the next frame's scroll extent.
            lrTab.KitContentHeight = mOKitFlow.Y;

            mOKit.EndScroll();
        }
        else
        {
            // The fourth value is the bottom edge. Inside the scroll view it equals the height,
            // because that view starts at 0.
            mOKitFlow.Begin(lOBody.x, lOBody.y, lOBody.width, lOBody.yMax);
            lrTab.DrawKit(mOContext, mOKitFlow);
        }

        // Set after drawing, so Update and BlocksGameKeys act on it from the next frame.
        IsTyping = lrTab.CapturesKeys && !IsReading;

        // This closes the inner clip; the next line closes the outer one.
        mOKit.EndClipArea();
        mOKit.EndClipArea();

        // Enabled again before the reading overlay is drawn, so that overlay takes input.
        mOKit.Enabled = true;

        if (IsReading)
        {
            // Drawn after both clip areas are closed, so it is not cut to the panel.
            mOManual.DrawReadingKit(mOContext, mOKit);
        }

        mOKit.End();
    }


    /// <summary>
    /// Lets the kit know the overlay is not drawn, so a window left open when the help
    /// closes by another road does not stay answered.
    /// </summary>
    private void fHideKit()
    {
        if (mOKit == null)
        {
            return;
        }

        mOKit.LetGoOfArea();
        // A begin that draws nothing tells the kit the overlay is gone for this frame.
        mOKit.Begin(false, false, false, false);
    }


    /// <summary>
    /// Lays the tab bar down in groups of up to four, breaking a group into further
    /// rows where its names would not fit, and builds each tab's switch through the
    /// kit's own text buttons. Returns the y below the last row.
    /// </summary>
    private float fDrawKitTabs(Rect pOInner)
    {
        UWKitRows.HelpLook lOLook = UWHelpKitFlow.ButtonLook(14);
        float            lfY   = pOInner.y;

        // Seven tabs make two groups, 0–3 and 4–6; a group never borrows tabs from the next.
        for (int liGroup = 0; liGroup < mOTabs.Length; liGroup += TabsPerRow)
        {
            int liEnd = Mathf.Min(liGroup + TabsPerRow, mOTabs.Length);
            int liFirst = liGroup;

            while (liFirst < liEnd)
            {
                int liCount = liEnd - liFirst;

                // Drops tabs from the row until their names fit.
                while (liCount > 1 && fTabsWidth(liFirst, liCount, in lOLook) > pOInner.width)
                {
                    liCount--;
                }

                // Natural widths leave out the 20-unit padding that fTabsWidth adds, and the row
                // sizing shares out the space.
                float[] lfNaturalWidths = new float[liCount];
                float[] lfCellWidths = new float[liCount];

                for (int liTab = 0; liTab < liCount; liTab++)
                {
                    lfNaturalWidths[liTab] = mOKit.HelpTextWidth(UWData.UWText.T(mOTabs[liFirst + liTab].TitleId), in lOLook);
                }

                UWData.UWRowSizing.SegmentWidths(pOInner.width, lfNaturalWidths, lfCellWidths);

                float lfX = pOInner.x;

                for (int liTab = 0; liTab < liCount; liTab++)
                {
                    UWHelpTab lrTab = mOTabs[liFirst + liTab];
                    bool            lbActive = lrTab == mOActive;
                    UWKitRows.HelpLook lOTab   = lOLook;

                    lOTab.Colour = lbActive ? UWGuiTheme.Accent : UWGuiTheme.Text;

                    if (mOKit.HelpButton(new Rect(lfX, lfY, lfCellWidths[liTab], TabHeight),
                                    UWData.UWText.T(lrTab.TitleId), in lOTab,
                                    lbActive ? UWGuiTheme.Hover : UWGuiTheme.Panel, UWGuiTheme.Hover,
                                    lbActive ? UWGuiTheme.Accent : UWGuiTheme.Text))
                    {
                        // The area is let go before the switch, as fShow also does.
                        mOKit.LetGoOfArea();
                        fShow(lrTab);
                    }

                    lfX += lfCellWidths[liTab];
                }

                lfY += TabHeight;
                liFirst += liCount;
            }
        }

        return lfY;
    }


    /// <summary>
    /// The width a run of tab names would take laid side by side in the kit's own
    /// text, with their padding.
    /// </summary>
    private float fTabsWidth(int piFirst, int piCount, in UWKitRows.HelpLook pOLook)
    {
        float lfWidth = 0f;

        for (int liTab = piFirst; liTab < piFirst + piCount; liTab++)
        {
            // Each name gets 20 units of padding. Three names of 60 need 240.
            lfWidth += mOKit.HelpTextWidth(UWData.UWText.T(mOTabs[liTab].TitleId), in pOLook) + 20f;
        }

        return lfWidth;
    }


    /// <summary>
    /// The help window's hotkey host: answers the help site's gates and toggles
    /// the overlay.
    /// </summary>
    private sealed class HelpKeys : UWHotkeyHost
    {
        private readonly UWHelpWindow mOHelp;

        public HelpKeys(UWHelpWindow pOHelp) { mOHelp = pOHelp; }

        public UWControlScheme Scheme
        {
            get { return UWScene.ControlScheme; }
        }

        protected override UWControls Controls
        {
            get { return Scheme != null ? Scheme.Controls : null; }
        }

        /// <summary>
        /// Gates that every host shares are answered in UWHotkeyHost before this is asked; unknown
        /// gates answer false.
        /// </summary>
        public override bool Gate(UWData.UWHotkeyGate peGate, UWData.UWHotkeyRow pORow)
        {
            switch (peGate)
            {
                case UWData.UWHotkeyGate.GameKeysBlocked:     return UWHelpWindow.BlocksGameKeys;
                case UWData.UWHotkeyGate.FrameOpen:           return Scheme != null && UWModernPanel.HoldsHelp;
                case UWData.UWHotkeyGate.TextEntryActive:     return UWControls.IsTextEntryActive;
                case UWData.UWHotkeyGate.SetupPanelOpen:      return UWSetupMenu.HasOpenPanel;
                case UWData.UWHotkeyGate.SceneCovered:        return UWHelpWindow.fIsCovered();
                default:                                      return false;
            }
        }

        public override bool Run(UWData.UWHotkeyHandler peHandler)
        {
            if (peHandler != UWData.UWHotkeyHandler.HelpToggle)
            {
                return false;
            }

            // A hotkey toggle counts as the player's choice, so the wish is saved.
            mOHelp.fSetOpen(!UWHelpLayout.IsOpen, true);
            return true;
        }
    }
}
