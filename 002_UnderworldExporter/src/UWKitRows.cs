/*
 * Immediate-mode drawing kit on a Unity UI overlay canvas, rebuilt each frame between Begin and
 * End. Every draw call claims the next pooled slot (a RectTransform with an optional fill, picture
 * and label) and updates only the properties that changed. End hides the slots left over. Controls
 * get ids in drawing order, and a press makes one control captive until it is released. Clip
 * layers nest under scrolls, windows and fields, and shift coordinates into each clipping group.
 * Text measures are cached per scale and language, and the focused row's drawn position feeds the
 * next frame's scroll reveal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The kit's actual painting: its look, how things are sized, and the drawing itself.
/// It serves the game's Setup windows and the layout editor's windows, each in its own look.
/// </summary>
public sealed class UWKitRows : IUWRows
{
    /// <summary>
    /// Spacing between the two slider arrow buttons' left edges. Each arrow is 26 wide, so the
    /// buttons sit 4 units apart.
    /// </summary>
    private const float ArrowPitch = 30f;

    /// <summary>
    /// Side of a slider arrow button. Rebind also uses it as the key button's height and as the
    /// minimum label height in RebindHeight.
    /// </summary>
    private const float ArrowSize = 26f;

    /// <summary>
    /// Slider bar's top edge below the row's top.
    /// </summary>
    private const float SliderDrop = 8f;

    private const float SliderHeight = 20f;

    /// <summary>
    /// Nominal width of the Done button, handed to FitWidth so a longer translation can widen it.
    /// </summary>
    private const float DoneWidth = 110f;

    private const float DoneHeight = 30f;

    /// <summary>
    /// The Done button's right edge sits this far inside the dialog's right edge, and its top this
    /// far above the bottom edge.
    /// </summary>
    private const float DoneRightGap = 20f;

    private const float DoneFromBottom = 46f;

    /// <summary>
    /// The track's centre beneath its bar's top edge.
    /// </summary>
    private const float GrooveCentre = 6f;

    /// <summary>
    /// Groove thickness, centred GrooveCentre below the bar's top, so the groove spans 4 to 8 units
    /// down.
    /// </summary>
    private const float GrooveHeight = 4f;

    /// <summary>
    /// The thumb is centred on the groove, so a 16-tall thumb on a groove centred at 6 starts 2
    /// units above the bar's top.
    /// </summary>
    private const float ThumbWidth = 10f;

    private const float ThumbHeight = 16f;

    /// <summary>
    /// Outer square of a tick box. Its background is a 12-unit square inset by one unit, which
    /// leaves a one-unit border.
    /// </summary>
    private const float ToggleBox = 14f;

    /// <summary>
    /// Where a toggle's text starts, one unit past the 14-unit box.
    /// </summary>
    private const float ToggleTextLeft = 15f;

    /// <summary>
    /// Width of a scroll's track strip, drawn inside the view's right edge.
    /// </summary>
    private const float ScrollBarWidth = 15f;

    /// <summary>
    /// Units scrolled per wheel notch. One notch is 120 wheel units, and any smaller turn still
    /// counts as one notch.
    /// </summary>
    private const float WheelStep = 20f;

    /// <summary>
    /// A disabled control's alpha.
    /// </summary>
    private const float DisabledAlpha = 0.5f;

    /// <summary>
    /// Size and spacing of the small picture drawn at the left of a bar choice, and the padding on
    /// both sides. BarChoiceWidth adds them up.
    /// </summary>
    private const float BarPictureWidth = 18f;

    private const float BarPictureHeight = 13f;

    private const float BarPictureGap = 6f;

    private const float BarChoicePadding = 10f;

    /// <summary>
    /// When either help cache holds more than this many entries, both are cleared on the next
    /// measure.
    /// </summary>
    private const int HelpMeasuresKept = 4096;

    /// <summary>
    /// The width a TextArea gives up for the scroll bar once its wrapped text overruns the view.
    /// </summary>
    public const float ScrollBarRoom = 15f;

    /// <summary>
    /// Held-key repeat timing for the text area. The same 0.4 is also the caret's lit time in each
    /// 0.8-second blink cycle.
    /// </summary>
    private const float AreaRepeatDelay = 0.4f;

    private const float AreaRepeatEvery = 0.05f;

    /// <summary>
    /// Chosen at construction. It picks the font, text sizes and heading style.
    /// </summary>
    private readonly UWRowLookEnum meLook;

    /// <summary>
    /// Shared by every kit. The built-in font is loaded once, on the first LetterGrid request.
    /// </summary>
    private static Font msOSkinFont;

    /// <summary>
    /// The canvas objects are created on the first shown Begin by fEnsureCanvas, and stay null
    /// until then.
    /// </summary>
    private readonly Transform mOOwner;
    private readonly int miSortingOrder;
    private Canvas mOCanvas;
    private CanvasScaler mOScaler;
    private RectTransform mORoot;
    private CanvasGroup mOGroup;

    /// <summary>
    /// How far the canvas is scaled this frame.
    /// </summary>
    private float mfScale = 1f;

    /// <summary>
    /// Pool of pieces, reused in drawing order each frame. A slot keeps what it showed last frame
    /// until it is overwritten.
    /// </summary>
    private readonly List<Slot> mOSlots = new List<Slot>();

    /// <summary>
    /// The clip boundaries in force while drawing, one per nesting depth.
    /// </summary>
    private readonly List<Layer> mOLayers = new List<Layer>();

    /// <summary>
    /// Index of the next slot to hand out this frame. Slots at or after it are hidden by End.
    /// </summary>
    private int miSlot;

    /// <summary>
    /// The nesting depth of the clip boundaries.
    /// </summary>
    private int miLayer;

    /// <summary>
    /// True only between a shown Begin and its End. FocusField does nothing outside that window.
    /// </summary>
    private bool mbDrawing;

    /// <summary>
    /// This frame's read of the pointer: where it is, whether it is pressed, released or
    /// still down, and how far the wheel moved.
    /// </summary>
    private bool mbPointer;

    /// <summary>
    /// Pointer position in canvas units, measured from the canvas's top left.
    /// </summary>
    private Vector2 mOPointer;

    /// <summary>
    /// Left button pressed this frame, released this frame, and still held. All three are cleared
    /// when the pointer is not over the window.
    /// </summary>
    private bool mbDown;

    private bool mbUp;

    /// <summary>
    /// Keeps the pointer from the kit's controls for the rest of this frame.
    /// </summary>
    public bool PointerWithheld
    {
        // Reset to false by every Begin.
        get;
        set;
    }

    private bool mbHeld;
    private float mfWheel;

    /// <summary>
    /// Control ids, handed out in drawing order and restarted every frame.
    /// </summary>
    private int miNextId;

    /// <summary>
    /// The control which holds the pointer: from the frame a click lands on it, until the
    /// click ends.
    /// </summary>
    private int miActive;

    /// <summary>
    /// Whether the captive control was drawn this frame.
    /// </summary>
    private int miActiveSeen;

    /// <summary>
    /// Where the pointer sat within a control when a drag took it.
    /// </summary>
    private Vector2 mODragOffset;

    /// <summary>
    /// Whether the focus moved onto a row this frame, cleared once that row is drawn.
    /// </summary>
    private bool mbRevealFocus;

    /// <summary>
    /// The scrolls numbered across this frame.
    /// </summary>
    private int miScrollCount;

    /// <summary>
    /// The bounds the reveal fits, measured within the enclosing scroll.
    /// </summary>
    private float mfRevealTop;

    private float mfRevealBottom;

    /// <summary>
    /// And whether the focus row is outside every scroll.
    /// </summary>
    private bool mbRevealOutside;
    private Rect mORevealOutside;

    /// <summary>
    /// The last row the focus was seen on.
    /// </summary>
    private int miSeenFocus = -1;

    /// <summary>
    /// The scroll asked to reveal the focus row this frame, and the one to apply it in.
    /// </summary>
    private int miRevealScroll = -1;

    /// <summary>
    /// Last frame's reveal request, carried into this frame. BeginScroll applies it to the scroll
    /// whose ordinal matches, then clears it.
    /// </summary>
    private int miApplyScroll = -1;

    /// <summary>
    /// The display size of a row's text.
    /// </summary>
    private int TextSize
    {
        get
        {
            // Row text is 15 in the editor look and 16 in every other look.
            return IsEditor ? 15 : 16;
        }
    }

    private Look HeadingLook
    {
        get
        {
            // The editor's headings are small and in the accent colour. Other looks use larger
            // text in the plain text colour.
            return IsEditor ? fLook(16, mOPalette.Accent, TextAnchor.MiddleLeft, 0f)
                : fLook(20, mOPalette.Text, TextAnchor.MiddleLeft, 0f);
        }
    }

    /// <summary>
    /// The theme's colours, read once a frame so everything one frame draws agrees.
    /// </summary>
    private UWGuiTheme.Palette mOPalette = UWGuiTheme.Plain;

    /// <summary>
    /// Keyboard navigation among focusable controls. Begin and End bracket it once per frame.
    /// </summary>
    public readonly UWKitKeyNav KeyNav = new UWKitKeyNav();

    /// <summary>
    /// Measures of row text: widths keyed by text and size, heights keyed by text, size and wrap
    /// width rounded to a whole unit. Both are cleared when the scale or language changes.
    /// </summary>
    private readonly TextGenerator mOGenerator = new TextGenerator();
    private readonly Dictionary<(string, int), float> mOWidths = new Dictionary<(string, int), float>();
    private readonly Dictionary<(string, int, int), float> mOHeights = new Dictionary<(string, int, int), float>();

    /// <summary>
    /// The text language whose strings the measures above were taken in.
    /// </summary>
    private int miLanguage = -1;

    /// <summary>
    /// The edit state of the focused one-line field. Only one field per kit can hold it at a time.
    /// </summary>
    private readonly UWTextLine mOLine = new UWTextLine();

    /// <summary>
    /// Help text's measures, cached by text and look.
    /// </summary>
    private readonly Dictionary<(string, int, bool, bool), float> mOHelpWidths = new Dictionary<(string, int, bool, bool), float>();

    /// <summary>
    /// Heights also carry the rounded wrap width in the key, or 0 when the look does not wrap.
    /// </summary>
    private readonly Dictionary<(string, int, bool, bool, int), float> mOHelpHeights = new Dictionary<(string, int, bool, bool, int), float>();

    /// <summary>
    /// Starts at -1 so the first help measure always resets the cache.
    /// </summary>
    private float mfHelpScale = -1f;

    /// <summary>
    /// The language the help cache is measured in.
    /// </summary>
    private int miHelpLanguage = -1;

    /// <summary>
    /// The edit state of the focused multi-line area.
    /// </summary>
    private readonly UWTextArea mOArea = new UWTextArea();

    /// <summary>
    /// The area's own repeating-key timing.
    /// </summary>
    private readonly UWRepeat mOAreaRepeat = new UWRepeat(AreaRepeatDelay, AreaRepeatEvery, UWRepeat.RuleEnum.FromNow);

    /// <summary>
    /// Holds the area's last layout, reused while its text, wrap width and scale are unchanged.
    /// </summary>
    private readonly TextGenerator mOAreaGenerator = new TextGenerator();
    private string msAreaGenerated;
    private float mfAreaGeneratedWidth = -1f;
    private float mfAreaGeneratedScale = -1f;

    /// <summary>
    /// Cleared by callers to dim controls and ignore their clicks. Begin sets it back to true.
    /// </summary>
    private bool mbEnabled = true;

    /// <summary>
    /// The field that escape released this frame, kept until End so EscapeIn can still answer for
    /// it.
    /// </summary>
    private string msEscapedField;

    /// <summary>
    /// Copied into the line's AnyText each time a field takes the keyboard.
    /// </summary>
    public bool TypesAnyText
    {
        get;
        set;
    }

    /// <summary>
    /// The tick drawn in a checked tick box, built on demand.
    /// </summary>
    private static Texture2D msOCheck;

    /// <summary>
    /// UV rectangle that shows a texture whole and untiled.
    /// </summary>
    private static readonly Rect FullPicture = new Rect(0f, 0f, 1f, 1f);

    /// <summary>
    /// Name of the field holding the keyboard, or null. Names are compared as strings, so two
    /// fields with the same name share focus.
    /// </summary>
    private string msFocusField;

    private readonly UWTextEntry mOEntry;

    /// <summary>
    /// The text this kit returned for the focused field last frame. When the caller hands back
    /// something else, the line is reset to it.
    /// </summary>
    private string msLastGiven;

    /// <summary>
    /// When the field took focus, which sets the caret's blink phase.
    /// </summary>
    private float mfFocusedAt;
    private bool mbEnter;
    private bool mbEscape;
    private bool mbFieldDrawn;
    private bool mbFieldHit;

    /// <summary>
    /// The kit whose field or area has the keyboard.
    /// </summary>
    private static UWKitRows msOTyping;

    /// <summary>
    /// When set, it is used instead of the theme's current palette on every Begin.
    /// </summary>
    public UWGuiTheme.Palette FixedPalette
    {
        get;
        set;
    }

    /// <summary>
    /// The area's text entry, created on first focus, plus the area's focus, last returned text,
    /// blink start, tab request and a flag asking the next draw to scroll the caret into view.
    /// </summary>
    private UWTextEntry mOAreaEntry;
    private string msAreaFocus;
    private string msAreaLastGiven;
    private float mfAreaFocusedAt;
    private bool mbAreaTab;
    private bool mbAreaCaretMoved;

    /// <summary>
    /// Uses the Setup look.
    /// </summary>
    public UWKitRows(Transform pOOwner, int piSortingOrder)
        : this(pOOwner, piSortingOrder, UWRowLookEnum.Setup)
    {
    }

    public UWKitRows(Transform pOOwner, int piSortingOrder, UWRowLookEnum peLook)
    {
        mOOwner = pOOwner;
        miSortingOrder = piSortingOrder;
        meLook = peLook;
        // Typed characters go into the line only while a field has focus, and the line decides
        // which characters it accepts.
        mOEntry = new UWTextEntry(fOnCharacter, c => mOLine.Takes(c));
    }

    private bool IsEditor
    {
        get
        {
            return meLook == UWRowLookEnum.LayoutEditor;
        }
    }

    /// <summary>
    /// Which font the pieces are drawn in.
    /// </summary>
    private Font PieceFont
    {
        get
        {
            // The game menu and the letter grid have fonts of their own. Every other look uses the
            // interface font.
            switch (meLook)
            {
                case UWRowLookEnum.GameMenu:
                    return UWInterfaceFont.ModernOrInterface;
                case UWRowLookEnum.LetterGrid:
                    if (msOSkinFont == null)
                    {
                        msOSkinFont = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                        // The fallback font is registered once for the built-in font, when that
                        // font is first loaded.
                        UWFallbackFont.Follow(msOSkinFont);
                    }
                    return msOSkinFont;
                default:
                    return UWInterfaceFont.Font;
            }
        }
    }

    /// <summary>
    /// Plain row text, left aligned, in the look's size.
    /// </summary>
    private Look RowLook
    {
        get
        {
            return fLook(TextSize, mOPalette.Text, TextAnchor.MiddleLeft, 0f);
        }
    }

    private Look ValueLook
    {
        get
        {
            return fLook(TextSize, mOPalette.Text, TextAnchor.MiddleCenter, 0f);
        }
    }

    /// <summary>
    /// Help text: wrapped, smaller in the editor.
    /// </summary>
    private Look fDimLook(Color pOColour)
    {
        // Help text wraps in both looks. The editor uses 13-point text anchored at the top left,
        // the others 15-point text centred vertically.
        return IsEditor ? fLook(13, pOColour, TextAnchor.UpperLeft, 0f, true)
            : fLook(15, pOColour, TextAnchor.MiddleLeft, 0f, true);
    }

    /// <summary>
    /// The same 15-point wrapped look whatever the kit's look, used for accent and error info
    /// lines.
    /// </summary>
    private static Look fSetupDimLook(Color pOColour)
    {
        return fLook(15, pOColour, TextAnchor.MiddleLeft, 0f, true);
    }

    /// <summary>
    /// How a label is drawn. Rich stays false unless a caller sets it after fLook.
    /// </summary>
    private struct Look
    {
        public int Size;
        public Color Colour;
        public TextAnchor Anchor;
        public float Padding;
        public bool Wraps;
        public bool Rich;
    }

    /// <summary>
    /// Look for help text and buttons. Callers can choose bold and rich text, which Look cannot.
    /// </summary>
    public struct HelpLook
    {
        public int Size;
        public Color Colour;
        public TextAnchor Anchor;
        public bool Wraps;
        public bool Bold;
        public bool Rich;
    }

    private static Look fLook(int piSize, Color pOColour, TextAnchor peAnchor, float pfPadding = 0f, bool pbWraps = false)
    {
        return new Look
        {
            Size = piSize,
            Colour = pOColour,
            Anchor = peAnchor,
            Padding = pfPadding,
            Wraps = pbWraps
        };
    }

    /// <summary>
    /// One pooled piece. Fill, Picture, Label and Inside are created only when a draw first needs
    /// them.
    /// </summary>
    private sealed class Slot
    {
        public RectTransform Rect;
        public Image Fill;
        public RawImage Picture;
        public Text Label;
        public RectTransform Inside;
        /// <summary>
        /// NaN never equals a number, so the first fSetLabel always writes the padding offsets.
        /// </summary>
        public float LabelPadding = float.NaN;

        /// <summary>
        /// The transform the slot is currently parented under, so SetParent runs only when the clip
        /// group changes.
        /// </summary>
        public Transform Parent;
        public bool Shown;
        /// <summary>
        /// NaN x makes the first comparison in fSlot unequal, so a new slot's position and size are
        /// always written once.
        /// </summary>
        public Rect At = new Rect(float.NaN, 0f, 0f, 0f);
    }

    /// <summary>
    /// One boundary of the clip in force: the group pieces are moved under, the shifts
    /// into its space, the clip rectangle, and the scroll it belongs to.
    /// </summary>
    private sealed class Layer
    {
        /// <summary>
        /// The clipping group a slot is moved under while this layer is in force.
        /// </summary>
        public Transform Parent;

        /// <summary>
        /// Moves into this group's space from the space the drawing is given in.
        /// </summary>
        public Vector2 ToParent;

        /// <summary>
        /// Moves from this group's drawing space to the root's.
        /// </summary>
        public Vector2 ToRoot;
        /// <summary>
        /// This layer's visible rectangle in root coordinates, the intersection of all enclosing
        /// clips.
        /// </summary>
        public Rect Clip;

        /// <summary>
        /// Sibling index the next slot under this parent gets, which keeps drawing order equal to
        /// stacking order.
        /// </summary>
        public int NextSibling;

        /// <summary>
        /// Depth index of the enclosing scroll's layer, or -1 when no scroll encloses this layer.
        /// </summary>
        public int ScrollLayer = -1;

        /// <summary>
        /// Which scroll of the frame encloses this layer, counted in BeginScroll order.
        /// </summary>
        public int ScrollOrdinal = -1;
    }

    /// <summary>
    /// Whether any kit has the keyboard.
    /// </summary>
    public static bool IsTyping
    {
        get
        {
            // The static owner is cleared only by the kit that set it, when its field or area lets
            // go.
            return msOTyping != null;
        }
    }

    /// <summary>
    /// The width of the canvas's drawing space.
    /// </summary>
    public float Width
    {
        get
        {
            // Screen pixels divided by the scale. For example, 1920 pixels at scale 1.5 give 1280
            // units.
            return Screen.width / mfScale;
        }
    }

    /// <summary>
    /// Starts a frame. When not shown, it hides the canvas, releases any field and clears the
    /// captive control. Otherwise it refreshes the palette, scale, pointer, typing keys, key
    /// navigation and reveal state, then resets the slot, layer and id counters.
    /// </summary>
    public void Begin(bool pbShown, bool pbTakesKeys, bool pbArrowActivates, bool pbKeysElsewhere)
    {
        mbDrawing = pbShown;
        if (!pbShown)
        {
            if (mOCanvas != null && mOCanvas.enabled)
            {
                mOCanvas.enabled = false;
            }
            // A hidden kit must not keep a field's keyboard or a captive control into the next
            // shown frame.
            fLetGoOfField();
            miActive = 0;
            return;
        }
        fEnsureCanvas();
        if (!mOCanvas.enabled)
        {
            mOCanvas.enabled = true;
        }
        // One read a frame, before anything is drawn with it.
        mOPalette = FixedPalette ?? UWGuiTheme.Current;
        // ... and the size the canvas has become.
        float fNow = UWGuiTheme.Scale;
        // Widths are measured in scaled pixels and then divided back, so cached values from
        // another scale are dropped.
        if (fNow != mfScale)
        {
            mfScale = fNow;
            mOWidths.Clear();
            mOHeights.Clear();
        }
        if (mOScaler.scaleFactor != mfScale)
        {
            mOScaler.scaleFactor = mfScale;
        }
        // The root keeps a fixed 720-unit height, and its width follows the screen.
        Vector2 sizeNow = new Vector2(Width, 720f);
        if (mORoot.sizeDelta != sizeNow)
        {
            mORoot.sizeDelta = sizeNow;
        }
        // Measurements of the current text language's strings only.
        if (miLanguage != UWText.LanguageVersion)
        {
            miLanguage = UWText.LanguageVersion;
            mOWidths.Clear();
            mOHeights.Clear();
        }
        fReadPointer();
        fReadTyping();
        // Key navigation is off while any kit is typing or while keys are handled elsewhere.
        KeyNav.Begin(pbTakesKeys && !IsTyping && !pbKeysElsewhere, pbArrowActivates);
        // Runs before any control is drawn, because controls report the focused row's position
        // while they draw.
        fBeginReveal();
        miSlot = 0;
        miLayer = 0;
        miNextId = 0;
        miActiveSeen = 0;
        mbEnabled = true;
        PointerWithheld = false;
        mbFieldDrawn = false;
        mbFieldHit = false;
        Layer oRoot = fLayerAt(0);
        oRoot.Parent = mORoot;
        oRoot.ToParent = Vector2.zero;
        oRoot.ToRoot = Vector2.zero;
        // A clip covering everything. Quartering the min and halving the max keeps x + width
        // finite: -Max/4 + Max/2 = Max/4.
        oRoot.Clip = new Rect(float.MinValue / 4f, float.MinValue / 4f, float.MaxValue / 2f, float.MaxValue / 2f);
        oRoot.NextSibling = 0;
        oRoot.ScrollLayer = -1;
        oRoot.ScrollOrdinal = -1;
    }

    public bool Enabled
    {
        get
        {
            return mbEnabled;
        }
        set
        {
            mbEnabled = value;
        }
    }

    /// <summary>
    /// Ends a frame: hides unused slots, releases the captive control and the field when needed,
    /// and clears one-frame keys. It does nothing if Begin was not shown.
    /// </summary>
    public void End()
    {
        if (!mbDrawing)
        {
            return;
        }

        // Slots past this frame's count are deactivated rather than destroyed, so later frames can
        // reuse them.
        for (int i = miSlot; i < mOSlots.Count; i++)
        {
            Slot oSlot = mOSlots[i];
            if (oSlot.Shown)
            {
                oSlot.Rect.gameObject.SetActive(false);
                oSlot.Shown = false;
            }
        }

        // The captive control lets go when it was not drawn or the press ended.
        if (miActive != 0 && (miActiveSeen != miActive || !mbHeld))
        {
            miActive = 0;
        }

        // A field lets go when it was not drawn, or a click landed elsewhere.
        if (msFocusField != null && (!mbFieldDrawn || mbDown && !mbFieldHit))
        {
            fLetGoOfField();
        }

        // Enter and esc last for exactly one frame.
        mbEnter = false;
        mbEscape = false;
        msEscapedField = null;
        KeyNav.End();

        mbDrawing = false;
    }

    /// <summary>
    /// A kit that stops being drawn must not keep the keyboard.
    /// </summary>
    public void Dispose()
    {
        fLetGoOfField();
    }

    /// <summary>
    /// Builds the overlay canvas at the constructor's sorting order and a top-left root group for
    /// the pieces, once.
    /// </summary>
    private void fEnsureCanvas()
    {
        if (mOCanvas != null)
        {
            return;
        }
        mOCanvas = UWUiKit.CreateOverlayCanvas(mOOwner, "Kit Windows Canvas", miSortingOrder);
        mOScaler = mOCanvas.GetComponent<CanvasScaler>();
        mORoot = UWUiKit.CreateGroup(mOCanvas.transform, "Rows", UWUiKit.TopLeft);
        mORoot.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// The clip boundary at a depth, created on first use and reused after.
    /// </summary>
    private Layer fLayerAt(int piAt)
    {
        while (mOLayers.Count <= piAt)
        {
            mOLayers.Add(new Layer());
        }
        return mOLayers[piAt];
    }

    /// <summary>
    /// Reads this frame's pointer state. Every flag is cleared first, so a pointer not over the
    /// window leaves all of them false.
    /// </summary>
    private void fReadPointer()
    {
        mbDown = false;
        mbUp = false;
        mbHeld = false;
        mfWheel = 0f;

        Vector2 oScreen;
        mbPointer = UWModernUi.WindowTakesPointer(out oScreen);
        if (!mbPointer)
        {
            return;
        }

        // From the canvas's top left, in the canvas's own scale.
        mOPointer = new Vector2(oScreen.x / mfScale, (Screen.height - oScreen.y) / mfScale);

        mbDown = UWPointer.LeftPressed;
        mbUp = UWPointer.LeftReleased;
        mbHeld = UWPointer.LeftHeld;

        mfWheel = UWPointer.Scroll.y;
    }

    private bool PointerOn
    {
        get
        {
            // False once DropPointer or PointerWithheld has taken the pointer for the rest of the
            // frame.
            return mbPointer && !PointerWithheld;
        }
    }

    /// <summary>
    /// Hands out a control's id and tells whether the pointer is over it, clicked it or holds it.
    /// </summary>
    private int fControl(Rect pORect, out bool pbOver, out bool pbClicked, out bool pbHolding)
    {
        int iId = ++miNextId;
        Layer oLayer = mOLayers[miLayer];
        pbOver = PointerOn
                 && oLayer.Clip.Contains(mOPointer)
                 && new Rect(pORect.position + oLayer.ToRoot, pORect.size).Contains(mOPointer);

        // Disabled controls cannot become captive, so they never report a click.
        if (mbEnabled && mbDown && miActive == 0 && pbOver)
        {
            miActive = iId;
        }

        // End compares this with miActive to release a captive control that was not drawn this
        // frame.
        if (miActive == iId)
        {
            miActiveSeen = iId;
        }

        pbClicked = mbEnabled && miActive == iId && mbUp && pbOver;
        pbHolding = miActive == iId && (mbHeld || mbUp);
        return iId;
    }

    /// <summary>
    /// While another control is captive, the hover highlight is suppressed everywhere else.
    /// </summary>
    private bool fHover(int piId, bool pbOver)
    {
        return mbEnabled && pbOver && (miActive == 0 || miActive == piId);
    }

    private Vector2 PointerHere
    {
        get
        {
            // The pointer moved into the current layer's drawing space, for example content
            // coordinates inside a scroll.
            return mOPointer - mOLayers[miLayer].ToRoot;
        }
    }

    /// <summary>
    /// Claims the next pooled slot, parents it under the current clip group, orders it after
    /// earlier pieces there, shows it and positions it. Each property is written only when it
    /// differs, so unchanged frames touch little of the UI.
    /// </summary>
    private Slot fSlot(Rect pORect)
    {
        Slot oSlot;
        if (miSlot < mOSlots.Count)
        {
            oSlot = mOSlots[miSlot];
        }
        else
        {
            oSlot = new Slot
            {
                Rect = UWUiKit.CreateGroup(mORoot, "Piece", UWUiKit.TopLeft),
                Parent = mORoot,
                Shown = true
            };
            mOSlots.Add(oSlot);
        }
        miSlot++;

        // The slot is moved under the clipping group in force and ordered after its
        // predecessors there.
        Layer oLayer = mOLayers[miLayer];
        if (oSlot.Parent != oLayer.Parent)
        {
            oSlot.Rect.SetParent(oLayer.Parent, false);
            oSlot.Parent = oLayer.Parent;
        }
        // Each layer counts its own siblings, so pieces drawn after a nested clip ends still stack
        // above it.
        int iSibling = oLayer.NextSibling++;
        if (oSlot.Rect.GetSiblingIndex() != iSibling)
        {
            oSlot.Rect.SetSiblingIndex(iSibling);
        }
        if (!oSlot.Shown)
        {
            oSlot.Rect.gameObject.SetActive(true);
            oSlot.Shown = true;
        }

        // Moved into the parent group's space. The y is negated because anchored positions grow
        // upward while drawing coordinates grow downward.
        Rect oAt = new Rect(pORect.position + oLayer.ToParent, pORect.size);
        if (oAt != oSlot.At)
        {
            oSlot.At = oAt;
            oSlot.Rect.anchoredPosition = new Vector2(oAt.x, -oAt.y);
            oSlot.Rect.sizeDelta = oAt.size;
        }
        return oSlot;
    }

    private Color fTint(Color pOColour)
    {
        if (!mbEnabled)
        {
            // Disabled pieces keep their colour at half alpha. For example, an alpha of 0.8
            // becomes 0.4.
            return new Color(pOColour.r, pOColour.g, pOColour.b, pOColour.a * DisabledAlpha);
        }
        return pOColour;
    }

    /// <summary>
    /// The fill image is created only when first turned on, and placed first so the picture and
    /// label draw over it.
    /// </summary>
    private static void fSetFill(Slot pOSlot, bool pbOn, Color pOColour)
    {
        if (pOSlot.Fill == null)
        {
            if (!pbOn)
            {
                return;
            }
            pOSlot.Fill = UWUiKit.CreateImage(pOSlot.Rect, "Fill", UWUiKit.TopLeft, UWUiKit.TopLeft, pOColour);
            UWUiKit.Stretch(pOSlot.Fill.rectTransform);
            pOSlot.Fill.rectTransform.SetAsFirstSibling();
        }
        if (pOSlot.Fill.enabled != pbOn)
        {
            pOSlot.Fill.enabled = pbOn;
        }
        if (pbOn && pOSlot.Fill.color != pOColour)
        {
            pOSlot.Fill.color = pOColour;
        }
    }

    /// <summary>
    /// Shows the whole texture once.
    /// </summary>
    private static void fSetPicture(Slot pOSlot, Texture pOTexture, Color pOColour)
    {
        fSetPicture(pOSlot, pOTexture, pOColour, FullPicture);
    }

    private static void fSetPicture(Slot pOSlot, Texture pOTexture, Color pOColour, Rect pOUv)
    {
        // A null texture hides the picture. It is created lazily, like the fill.
        bool bOn = pOTexture != null;

        if (pOSlot.Picture == null)
        {
            if (!bOn)
            {
                return;
            }
            pOSlot.Picture = UWUiKit.CreateRawImage(pOSlot.Rect, "Picture", UWUiKit.TopLeft, UWUiKit.TopLeft, true);
            UWUiKit.Stretch(pOSlot.Picture.rectTransform);
        }
        if (pOSlot.Picture.enabled != bOn)
        {
            pOSlot.Picture.enabled = bOn;
        }
        if (!bOn)
        {
            return;
        }
        if (pOSlot.Picture.texture != pOTexture)
        {
            pOSlot.Picture.texture = pOTexture;
        }
        if (pOSlot.Picture.color != pOColour)
        {
            pOSlot.Picture.color = pOColour;
        }
        if (pOSlot.Picture.uvRect != pOUv)
        {
            pOSlot.Picture.uvRect = pOUv;
        }
    }

    /// <summary>
    /// A null or empty text hides the label without creating one. The font is chosen only when the
    /// label is created, and every other property is written only when it changes.
    /// </summary>
    private void fSetLabel(Slot pOSlot, string psText, in Look pOLook)
    {
        bool bOn = !string.IsNullOrEmpty(psText);
        if (pOSlot.Label == null)
        {
            if (!bOn)
            {
                return;
            }
            UWUiKit.TextStyle oStyle = default;
            oStyle.Font = UWUiKit.TextFontEnum.Interface;
            oStyle.Effect = UWUiKit.TextEffectEnum.None;
            oStyle.KeepsItsFont = true;
            pOSlot.Label = UWUiKit.CreateText(pOSlot.Rect, "Text", UWUiKit.TopLeft, UWUiKit.TopLeft, pOLook.Anchor, pOLook.Colour, null, oStyle);
            // Visible rich tags are not part of game text.
            pOSlot.Label.supportRichText = false;
            UWUiKit.Stretch(pOSlot.Label.rectTransform);

            if (pOSlot.Label.font != PieceFont)
            {
                pOSlot.Label.font = PieceFont;
            }
        }
        Text oText = pOSlot.Label;
        if (oText.enabled != bOn)
        {
            oText.enabled = bOn;
        }
        if (!bOn)
        {
            return;
        }
        if (oText.supportRichText != pOLook.Rich)
        {
            oText.supportRichText = pOLook.Rich;
        }
        if (oText.text != psText)
        {
            oText.text = psText;
        }
        if (oText.fontSize != pOLook.Size)
        {
            oText.fontSize = pOLook.Size;
        }
        Color oColour = fTint(pOLook.Colour);
        if (oText.color != oColour)
        {
            oText.color = oColour;
        }
        if (oText.alignment != pOLook.Anchor)
        {
            oText.alignment = pOLook.Anchor;
        }
        // Non-wrapping labels overflow sideways instead of being cut.
        HorizontalWrapMode oWrap = pOLook.Wraps ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow;
        if (oText.horizontalOverflow != oWrap)
        {
            oText.horizontalOverflow = oWrap;
        }

        // Padding insets the text from both side edges. For example, a padding of 10 leaves a
        // 100-wide slot with 80 units of text.
        if (pOSlot.LabelPadding != pOLook.Padding)
        {
            pOSlot.LabelPadding = pOLook.Padding;
            oText.rectTransform.offsetMin = new Vector2(pOLook.Padding, 0f);
            oText.rectTransform.offsetMax = new Vector2(-pOLook.Padding, 0f);
        }
    }

    /// <summary>
    /// A plain rectangle of one colour.
    /// </summary>
    private void fFill(Rect pORect, Color pOColour)
    {
        Slot oSlot = fSlot(pORect);
        fSetFill(oSlot, true, fTint(pOColour));
        fSetPicture(oSlot, null, Color.white);
        fSetLabel(oSlot, null, default);
    }

    /// <summary>
    /// Words in a rectangle, on a ground of their own or none.
    /// </summary>
    private void fText(Rect pORect, string psText, in Look pOLook, bool pbGround = false, Color pOGround = default)
    {
        Slot oSlot = fSlot(pORect);
        fSetFill(oSlot, pbGround, fTint(pOGround));
        fSetPicture(oSlot, null, Color.white);
        fSetLabel(oSlot, psText, pOLook);
    }

    /// <summary>
    /// The keyboard focus marker: a two-pixel ring, with a soft outer ring where the theme has one.
    /// </summary>
    private void fFocusFrame(Rect pORect)
    {
        Color oRing = mOPalette.Focus;
        Color oGlow = mOPalette.FocusGlow;
        bool bWas = mbEnabled;
        mbEnabled = true;

        if (oGlow.a > 0f)
        {
            Rect oGlowBox = new Rect(pORect.x - 2f, pORect.y - 2f, pORect.width + 4f, pORect.height + 4f);
            fFill(new Rect(oGlowBox.x, oGlowBox.y, oGlowBox.width, 2f), oGlow);
            fFill(new Rect(oGlowBox.x, oGlowBox.yMax - 2f, oGlowBox.width, 2f), oGlow);
            fFill(new Rect(oGlowBox.x, pORect.y, 2f, pORect.height), oGlow);
            fFill(new Rect(oGlowBox.xMax - 2f, pORect.y, 2f, pORect.height), oGlow);
        }

        fFill(new Rect(pORect.x, pORect.y, pORect.width, 2f), oRing);
        fFill(new Rect(pORect.x, pORect.yMax - 2f, pORect.width, 2f), oRing);
        fFill(new Rect(pORect.x, pORect.y, 2f, pORect.height), oRing);
        fFill(new Rect(pORect.xMax - 2f, pORect.y, 2f, pORect.height), oRing);
        mbEnabled = bWas;
    }

    /// <summary>
    /// A focusable control's keyboard entry: whether it has the focus and was activated.
    /// </summary>
    private bool fEntry(Rect pORect, out bool pbFocused)
    {
        bool bActivated = KeyNav.Entry(out pbFocused);
        if (pbFocused)
        {
            fFocusDrawn(pORect);
        }
        return bActivated && mbEnabled;
    }

    /// <summary>
    /// The reveal's setup before any drawing: whether the focus row is to be scrolled into view.
    /// </summary>
    private void fBeginReveal()
    {
        int iFocus = KeyNav.Focus;
        miApplyScroll = miRevealScroll;
        miRevealScroll = -1;
        miScrollCount = 0;
        mbRevealOutside = false;

        // A focus of -1 means no focused row, so nothing is revealed.
        mbRevealFocus = iFocus >= 0 && (iFocus != miSeenFocus || KeyNav.Slides);
        miSeenFocus = iFocus;
    }

    /// <summary>
    /// Records where the focus row was drawn, within its enclosing scroll or, with none, the window.
    /// </summary>
    private void fFocusDrawn(Rect pORect)
    {
        if (!mbRevealFocus)
        {
            return;
        }
        mbRevealFocus = false;
        Layer oLayer = mOLayers[miLayer];
        Rect oAt = new Rect(pORect.position + oLayer.ToRoot, pORect.size);
        if (oLayer.ScrollLayer < 0)
        {
            mbRevealOutside = true;
            mORevealOutside = oAt;
            return;
        }
        // The scroll layer's ToRoot.y is the view's top minus its offset, so subtracting it gives
        // the row's place in the content.
        float fShift = mOLayers[oLayer.ScrollLayer].ToRoot.y;
        miRevealScroll = oLayer.ScrollOrdinal;
        mfRevealTop = oAt.yMin - fShift - 2f;
        mfRevealBottom = oAt.yMax - fShift + 2f;
    }

    /// <summary>
    /// The focus row to reveal outside every scroll, for the window's own scroll to answer.
    /// </summary>
    public bool FocusToReveal(out Rect pORect)
    {
        pORect = mORevealOutside;
        bool bOutside = mbRevealOutside;
        mbRevealOutside = false;
        return bOutside;
    }

    /// <summary>
    /// Pushes a clip layer. A slot with a clip area is drawn for the view, and later pieces go
    /// under it. Drawing coordinates minus the origin and the scroll become the group's space. The
    /// new clip is the intersection with the enclosing clip. The layer inherits the enclosing
    /// scroll, which BeginScroll then overrides.
    /// </summary>
    private void fBeginClip(Rect pOView, Vector2 pOOrigin, Vector2 pOScroll)
    {
        Layer oOwn = mOLayers[miLayer];

        Slot oView = fSlot(pOView);
        fSetFill(oView, false, Color.clear);
        fSetPicture(oView, null, Color.white);
        fSetLabel(oView, null, default);
        if (oView.Inside == null)
        {
            oView.Inside = UWUiKit.CreateClipArea(oView.Rect, "Inside", UWUiKit.TopLeft);
            UWUiKit.Stretch(oView.Inside);
        }

        Rect oRect = new Rect(pOView.position + oOwn.ToRoot, pOView.size);
        Layer oNext = fLayerAt(++miLayer);
        oNext.Parent = oView.Inside;
        // A scroll passes a zero origin, so its content starts at 0,0. BeginClipArea passes the
        // view's position, so callers keep drawing in outer coordinates.
        oNext.ToParent = -pOOrigin - pOScroll;
        oNext.ToRoot = oRect.position - pOOrigin - pOScroll;
        oNext.Clip = fIntersect(oOwn.Clip, oRect);
        oNext.NextSibling = 0;

        oNext.ScrollLayer = oOwn.ScrollLayer;
        oNext.ScrollOrdinal = oOwn.ScrollOrdinal;
    }

    /// <summary>
    /// Never pops the root layer, so an extra End call cannot underflow the stack.
    /// </summary>
    private void fEndClip()
    {
        if (miLayer > 0)
        {
            miLayer--;
        }
    }

    /// <summary>
    /// Intersects two rectangles, clamping max to min so disjoint ones give an empty rectangle
    /// rather than a negative size.
    /// </summary>
    private static Rect fIntersect(Rect pOA, Rect pOB)
    {
        float x = Mathf.Max(pOA.xMin, pOB.xMin);
        float y = Mathf.Max(pOA.yMin, pOB.yMin);
        return Rect.MinMaxRect(x, y, Mathf.Max(x, Mathf.Min(pOA.xMax, pOB.xMax)), Mathf.Max(y, Mathf.Min(pOA.yMax, pOB.yMax)));
    }

    /// <summary>
    /// Generator settings in scaled pixels. A wrap width of 0 or less turns wrapping off. Height
    /// overflows freely so preferred height covers every line.
    /// </summary>
    private TextGenerationSettings fSettings(int piSize, float pfWrapWidth, bool pbRich = false)
    {
        bool bWraps = pfWrapWidth > 0f;
        return new TextGenerationSettings
        {
            font = PieceFont,
            fontSize = piSize,
            fontStyle = FontStyle.Normal,
            lineSpacing = 1f,
            richText = pbRich,
            scaleFactor = mfScale,
            color = Color.white,
            textAnchor = TextAnchor.UpperLeft,
            alignByGeometry = false,
            resizeTextForBestFit = false,
            updateBounds = false,
            verticalOverflow = VerticalWrapMode.Overflow,
            horizontalOverflow = bWraps ? HorizontalWrapMode.Wrap : HorizontalWrapMode.Overflow,
            generationExtents = new Vector2(bWraps ? pfWrapWidth : 0f, 0f),
            pivot = Vector2.zero,
            generateOutOfBounds = true
        };
    }

    /// <summary>
    /// Empty text measures 0 and is not cached. For example, 150 scaled pixels at scale 1.5 give
    /// 100 units.
    /// </summary>
    private float fTextWidth(string psText, int piSize)
    {
        if (string.IsNullOrEmpty(psText))
        {
            return 0f;
        }
        float fWidth;
        if (mOWidths.TryGetValue((psText, piSize), out fWidth))
        {
            return fWidth;
        }
        fWidth = mOGenerator.GetPreferredWidth(psText, fSettings(piSize, 0f)) / mfScale;
        mOWidths[(psText, piSize)] = fWidth;
        return fWidth;
    }

    /// <summary>
    /// Empty text is measured as a space, so it still takes one line's height. A prefix character
    /// separates rich and plain measures of the same string in the cache.
    /// </summary>
    private float fTextHeight(string psText, int piSize, float pfWidth, bool pbRich = false)
    {
        string sText = string.IsNullOrEmpty(psText) ? " " : psText;
        int iWidth = Mathf.RoundToInt(pfWidth);
        string sKey = pbRich ? "\u0001" + sText : sText;
        float fHeight;
        if (mOHeights.TryGetValue((sKey, piSize, iWidth), out fHeight))
        {
            return fHeight;
        }
        // The wrap width is at least 1, so a zero width still wraps instead of turning wrapping
        // off.
        fHeight = mOGenerator.GetPreferredHeight(sText, fSettings(piSize, Mathf.Max(1f, pfWidth), pbRich)) / mfScale;
        mOHeights[(sKey, piSize, iWidth)] = fHeight;
        return fHeight;
    }

    /// <summary>
    /// Draws wrapped text from the top left and returns its measured height, so callers can stack
    /// paragraphs.
    /// </summary>
    public float Paragraph(float pfLeft, float pfTop, float pfWidth, string psText, bool pbRich)
    {
        Look oLook = fLook(TextSize, mOPalette.Text, TextAnchor.UpperLeft, 0f, true);
        oLook.Rich = pbRich;
        float fHeight = fTextHeight(psText, oLook.Size, pfWidth, pbRich);
        fText(new Rect(pfLeft, pfTop, pfWidth, fHeight), psText, oLook);
        return fHeight;
    }

    public float ParagraphHeight(string psText, float pfWidth, bool pbRich)
    {
        return fTextHeight(psText, TextSize, pfWidth, pbRich);
    }

    public bool SizesByText
    {
        get
        {
            // Tells callers that widths here come from measured text.
            return true;
        }
    }

    public float TextWidth(string psText, UWRowInfoEnum peLook)
    {
        return fTextWidth(psText, fInfoLook(peLook).Size);
    }

    public float TextHeight(string psText, UWRowInfoEnum peLook, float pfWidth)
    {
        Look oLook = fInfoLook(peLook);
        if (!oLook.Wraps)
        {
            // A very wide wrap width effectively gives the unwrapped height, so non-wrapping looks
            // ignore the caller's width.
            return fTextHeight(psText, oLook.Size, 10000f);
        }
        return fTextHeight(psText, oLook.Size, pfWidth);
    }

    /// <summary>
    /// The toggle's box and gap plus its text.
    /// </summary>
    public float ToggleWidth(string psText)
    {
        return ToggleTextLeft + fTextWidth(psText, TextSize);
    }

    public float FitWidth(string psText, float pfNominal)
    {
        return UWRowSizing.Fit(fTextWidth(psText, TextSize), pfNominal);
    }

    public float LabelWidth(string psText)
    {
        return fTextWidth(psText, TextSize);
    }

    /// <summary>
    /// Centred and capped 40 units narrower than the screen. For example, a screen of 1000 with a
    /// maximum of 1200 gives a width of 960 at x 20.
    /// </summary>
    public Rect Dialog(float pfScreenWidth, float pfMaxWidth, float pfTop, float pfHeight)
    {
        float fWidth = Mathf.Min(pfMaxWidth, pfScreenWidth - 40f);
        Rect oDialog = new Rect((pfScreenWidth - fWidth) / 2f, pfTop, fWidth, pfHeight);
        Frame(oDialog);
        return oDialog;
    }

    public void Frame(Rect pORect)
    {
        Ground(pORect, UWWindowGroundEnum.Window);
    }

    /// <summary>
    /// Flat palettes fill one colour. Carved palettes layer either clouds with light or a gradient,
    /// add a grain tile, and bevel every ground except the screen's.
    /// </summary>
    public void Ground(Rect pORect, UWWindowGroundEnum peGround)
    {
        Color oColour = mOPalette.GroundColour(peGround);
        if (!mOPalette.IsCarved)
        {
            fFill(pORect, oColour);
            return;
        }
        UWGuiTheme.GroundPictures oPictures = UWGuiTheme.PicturesOf(mOPalette);
        // The pictures keep their own colours and take only the ground colour's alpha.
        Color oTint = new Color(1f, 1f, 1f, oColour.a);
        if (UWGuiTheme.Ground == UWWindowBackgroundEnum.Clouds)
        {
            // Clouds repeat every 512 units. The UVs tile across and down, starting at -down so
            // the tiling anchors to the top edge.
            float fTile = 512f;
            float fAcross = pORect.width / fTile;
            float fDown = pORect.height / fTile;
            fPicture(pORect, oPictures.Clouds, oTint, new Rect(0f, -fDown, fAcross, fDown));
            fPicture(pORect, oPictures.Light, oTint, FullPicture);
        }
        else
        {
            fPicture(pORect, oPictures.Gradient, oTint, FullPicture);
        }
        // The grain tile spans 128 screen pixels whatever the scale. For example, at scale 2 it
        // repeats every 64 units.
        float fGrain = 128f / mfScale;
        fPicture(pORect, oPictures.Grain, oTint, new Rect(0f, 0f, pORect.width / fGrain, pORect.height / fGrain));
        if (peGround != UWWindowGroundEnum.Screen)
        {
            fEdges(pORect, mOPalette.Theme.EdgeWidth, false);
        }
    }

    private void fPicture(Rect pORect, Texture pOTexture, Color pOColour, Rect pOUv)
    {
        Slot oSlot = fSlot(pORect);
        fSetFill(oSlot, false, Color.clear);
        fSetPicture(oSlot, pOTexture, fTint(pOColour), pOUv);
        fSetLabel(oSlot, null, default);
    }

    /// <summary>
    /// A raised or sunk bevel: light on the top and left, shadow on the bottom and right.
    /// </summary>
    private void fEdges(Rect pORect, float pfWidth, bool pbSunk)
    {
        Color oNear = pbSunk ? mOPalette.EdgeShadow : mOPalette.EdgeLight;
        Color oFar = pbSunk ? mOPalette.EdgeLight : mOPalette.EdgeShadow;
        float fWidth = Mathf.Min(pfWidth, Mathf.Min(pORect.width, pORect.height) / 2f);
        fFill(new Rect(pORect.x, pORect.y, pORect.width, fWidth), oNear);
        fFill(new Rect(pORect.x, pORect.y + fWidth, fWidth, pORect.height - fWidth), oNear);
        fFill(new Rect(pORect.x + fWidth, pORect.yMax - fWidth, pORect.width - fWidth, fWidth), oFar);
        fFill(new Rect(pORect.xMax - fWidth, pORect.y + fWidth, fWidth, pORect.height - 2f * fWidth), oFar);
    }

    public void ScreenGround(Rect pORect)
    {
        Ground(pORect, UWWindowGroundEnum.Screen);
    }

    public void Title(Rect pORect, string psText)
    {
        if (IsEditor)
        {
            // In the editor the title sits on the bar colour with 10 units of padding.
            fText(pORect, psText, fLook(16, mOPalette.Accent, TextAnchor.MiddleLeft, 10f), true, mOPalette.Bar);
            return;
        }
        fText(pORect, psText, HeadingLook);
    }

    public bool Done(Rect pODialog)
    {
        // Sized to the translated label and anchored to the dialog's bottom right.
        string sText = UWText.T("setup.done");
        float fWidth = FitWidth(sText, DoneWidth);
        return Action(new Rect(pODialog.xMax - DoneRightGap - fWidth, pODialog.yMax - DoneFromBottom, fWidth, DoneHeight), sText);
    }

    /// <summary>
    /// Draws dim wrapped text and returns its height.
    /// </summary>
    public float Hint(float pfLeft, float pfTop, float pfWidth, string psText)
    {
        Look oLook = fDimLook(mOPalette.DimText);
        float fHeight = fTextHeight(psText, oLook.Size, pfWidth);
        fText(new Rect(pfLeft, pfTop, pfWidth, fHeight), psText, oLook);
        return fHeight;
    }

    /// <summary>
    /// A carved separator is a shadow line with a lighter one just below it.
    /// </summary>
    public void Separator(Rect pORect)
    {
        if (!mOPalette.IsCarved)
        {
            fFill(pORect, mOPalette.Separator);
            return;
        }
        fFill(pORect, mOPalette.EdgeShadow);
        fFill(new Rect(pORect.x, pORect.yMax, pORect.width, pORect.height), mOPalette.Separator);
    }

    public void Picture(Rect pORect, Texture pOTexture)
    {
        Slot oSlot = fSlot(pORect);
        fSetFill(oSlot, false, Color.clear);
        fSetPicture(oSlot, pOTexture, fTint(Color.white));
        fSetLabel(oSlot, null, default);
    }

    /// <summary>
    /// Opens a vertical scroll over a view: clamps the offset, applies a reveal and the wheel,
    /// draws the bar when the content overruns, and clips what follows to the view.
    /// </summary>
    public Vector2 BeginScroll(Rect pOView, Vector2 pOScroll, Rect pOContent)
    {
        // No scrolling when the content fits. For example, content 800 in a 200 view allows
        // offsets up to 600.
        float fMax = Mathf.Max(0f, pOContent.height - pOView.height);
        Vector2 oScroll = new Vector2(0f, Mathf.Clamp(pOScroll.y, 0f, fMax));
        Layer oOwn = mOLayers[miLayer];
        int iOrdinal = miScrollCount++;
        if (iOrdinal == miApplyScroll)
        {
            miApplyScroll = -1;
            oScroll.y = UWKeyNavRules.RevealScroll(oScroll.y, pOView.height, mfRevealTop, mfRevealBottom, fMax);
        }
        if (PointerOn
            && oOwn.Clip.Contains(mOPointer)
            && new Rect(pOView.position + oOwn.ToRoot, pOView.size).Contains(mOPointer)
            && Mathf.Abs(mfWheel) > 0.01f
            && fMax > 0f)
        {
            // Positive wheel values scroll up. For example, a 240 turn is two notches, 40 units.
            float fNotches = Mathf.Max(1f, Mathf.Abs(mfWheel) / 120f);
            oScroll.y = Mathf.Clamp(oScroll.y - Mathf.Sign(mfWheel) * fNotches * WheelStep, 0f, fMax);
        }
        if (fMax > 0f)
        {
            Rect oTrack = new Rect(pOView.xMax - ScrollBarWidth, pOView.y, ScrollBarWidth, pOView.height);
            // Thumb length is proportional, with a 20-unit minimum. For example, view 200 and
            // content 800 give a thumb of 50 and 150 units of travel, so an offset of 300 out of
            // 600 puts the thumb 75 down.
            float fThumb = Mathf.Max(20f, pOView.height * pOView.height / pOContent.height);
            float fTravel = Mathf.Max(1f, oTrack.height - fThumb);
            Rect oThumb = new Rect(oTrack.x + 2f, oTrack.y + oScroll.y / fMax * fTravel, 11f, fThumb);
            bool bOver, bClicked, bHolding;
            int iId = fControl(oTrack, out bOver, out bClicked, out bHolding);
            // On the press frame, a press on the thumb keeps its grip point. A press elsewhere on
            // the track centres the thumb on the pointer.
            if (miActive == iId && mbDown)
            {
                mODragOffset = new Vector2(0f, oThumb.Contains(PointerHere) ? PointerHere.y - oThumb.y : fThumb / 2f);
            }
            if (bHolding)
            {
                oScroll.y = Mathf.Clamp((PointerHere.y - mODragOffset.y - oTrack.y) / fTravel * fMax, 0f, fMax);
                oThumb.y = oTrack.y + oScroll.y / fMax * fTravel;
            }
            fFill(oTrack, mOPalette.Background);
            fFill(oThumb, bHolding || fHover(iId, bOver) ? mOPalette.ButtonHover : mOPalette.Separator);
        }
        // The track is drawn before the clip, so it sits outside the clipped content.
        fBeginClip(pOView, Vector2.zero, oScroll);
        // Marks the new layer as this scroll, so fFocusDrawn finds its shift and ordinal for rows
        // drawn inside it.
        Layer oInner = mOLayers[miLayer];
        oInner.ScrollLayer = miLayer;
        oInner.ScrollOrdinal = iOrdinal;
        return oScroll;
    }

    public void EndScroll()
    {
        fEndClip();
    }

    /// <summary>
    /// Returns the handle's new position, clamped to the bounds. The press frame only records the
    /// grab offset and keeps the position, and the release frame still applies the final position.
    /// </summary>
    public Vector2 Drag(Rect pOHandle, Vector2 pOAt, Vector2 pOMin, Vector2 pOMax)
    {
        bool bOver, bClicked, bHolding;
        int iId = fControl(pOHandle, out bOver, out bClicked, out bHolding);
        if (miActive == iId && mbDown)
        {
            mODragOffset = PointerHere - pOAt;
        }
        if (!bHolding || mbDown)
        {
            return pOAt;
        }
        Vector2 oAt = PointerHere - mODragOffset;
        return new Vector2(Mathf.Clamp(oAt.x, pOMin.x, pOMax.x), Mathf.Clamp(oAt.y, pOMin.y, pOMax.y));
    }

    public void Label(Rect pORect, string psText)
    {
        fText(pORect, psText, RowLook);
    }

    /// <summary>
    /// A non-wrapping look too wide for its rectangle is wrapped anyway, its first line kept where
    /// the single line would have been centred.
    /// </summary>
    public void Info(Rect pORect, string psText, UWRowInfoEnum peLook)
    {
        Look oLook = fInfoLook(peLook);
        if (oLook.Wraps || pORect.width <= 0f || fTextWidth(psText, oLook.Size) <= pORect.width)
        {
            fText(pORect, psText, oLook);
            return;
        }
        // Too wide for one line: wrapped, its first line where the single line would sit.
        float fLine = fTextHeight("Ay", oLook.Size, 10000f);
        float fHeight = fTextHeight(psText, oLook.Size, pORect.width);
        oLook.Anchor = TextAnchor.UpperLeft;
        oLook.Wraps = true;
        fText(new Rect(pORect.x, pORect.y + (pORect.height - fLine) / 2f, pORect.width, fHeight), psText, oLook);
    }

    /// <summary>
    /// Maps an info kind to its look. Unknown kinds fall back to the row look.
    /// </summary>
    private Look fInfoLook(UWRowInfoEnum peLook)
    {
        switch (peLook)
        {
            case UWRowInfoEnum.Heading:
                return HeadingLook;
            case UWRowInfoEnum.Dim:
                return fDimLook(mOPalette.DimText);
            case UWRowInfoEnum.Accent:
                return fSetupDimLook(mOPalette.Accent);
            case UWRowInfoEnum.Error:
                return fSetupDimLook(mOPalette.Error);
            default:
                return RowLook;
        }
    }

    public bool Action(Rect pORect, string psText)
    {
        return fFaced(pORect, psText, mOPalette.Text);
    }

    /// <summary>
    /// A push-button: its face, pressed look, bevel and focus ring.
    /// </summary>
    private bool fFaced(Rect pORect, string psText, Color pOText)
    {
        bool bOver, bClicked, bHolding, bFocused;
        int iId = fControl(pORect, out bOver, out bClicked, out bHolding);
        bool bActivated = fEntry(pORect, out bFocused);
        bool bPressed = bHolding && bOver;
        // A pressed look needs the pointer still over the button, so dragging off shows the
        // resting colours.
        Color oGround = bPressed ? mOPalette.Accent : fHover(iId, bOver) ? mOPalette.ButtonHover : mOPalette.Hover;
        fText(pORect, psText, fLook(TextSize, bPressed ? mOPalette.Background : pOText, TextAnchor.MiddleCenter, 0f), true, oGround);
        if (mOPalette.IsCarved)
        {
            fEdges(pORect, 1f, bPressed);
        }
        if (bFocused)
        {
            fFocusFrame(pORect);
        }
        return bClicked || bActivated;
    }

    /// <summary>
    /// A list row. The current one is drawn in the accent colour.
    /// </summary>
    public bool Item(Rect pORect, string psText, bool pbCurrent = false)
    {
        return fListRow(pORect, psText, pbCurrent ? mOPalette.Accent : mOPalette.Text, TextAnchor.MiddleLeft, 10f);
    }

    public void RowHighlight(Rect pORect)
    {
        Color oColour = mOPalette.Accent;
        // The accent colour at 18% of its alpha.
        oColour.a *= 0.18f;
        fFill(pORect, oColour);
    }

    /// <summary>
    /// Current rows take the accent. Otherwise error rows use the error colour, dim rows faded dim
    /// text, and accent rows the accent.
    /// </summary>
    public bool ItemTinted(Rect pORect, string psText, bool pbCurrent, UWRowInfoEnum peLook)
    {
        Color oFaint = mOPalette.DimText;
        oFaint.a *= 0.5f;
        Color oText;
        if (pbCurrent)
        {
            oText = mOPalette.Accent;
        }
        else if (peLook == UWRowInfoEnum.Error)
        {
            oText = mOPalette.Error;
        }
        else if (peLook == UWRowInfoEnum.Dim)
        {
            oText = oFaint;
        }
        else
        {
            oText = peLook == UWRowInfoEnum.Accent ? mOPalette.Accent : mOPalette.Text;
        }
        return fListRow(pORect, psText, oText, TextAnchor.MiddleLeft, 10f);
    }

    /// <summary>
    /// A text row that shows the hover ground only under the pointer, with a focus ring when
    /// keyboard-focused.
    /// </summary>
    private bool fListRow(Rect pORect, string psText, Color pOText, TextAnchor peAnchor, float pfPadding)
    {
        bool bOver, bClicked, bHolding, bFocused;
        int iId = fControl(pORect, out bOver, out bClicked, out bHolding);
        bool bActivated = fEntry(pORect, out bFocused);
        bool bHover = fHover(iId, bOver);
        fText(pORect, psText, fLook(TextSize, pOText, peAnchor, pfPadding), bHover, mOPalette.Hover);
        if (bFocused)
        {
            fFocusFrame(pORect);
        }
        return bClicked || bActivated;
    }

    /// <summary>
    /// Returns the flipped value when clicked or activated, otherwise the value given.
    /// </summary>
    public bool Toggle(Rect pORect, bool pbValue, string psText)
    {
        bool bOver, bClicked, bHolding, bFocused;
        int iId = fControl(pORect, out bOver, out bClicked, out bHolding);
        bool bActivated = fEntry(pORect, out bFocused);
        bool bHover = fHover(iId, bOver);
        float fTop = pORect.y + (pORect.height - ToggleBox) / 2f;
        Rect oBox = new Rect(pORect.x, fTop, ToggleBox, ToggleBox);
        fFill(oBox, bHover ? mOPalette.ButtonHover : mOPalette.Separator);
        fFill(new Rect(oBox.x + 1f, oBox.y + 1f, 12f, 12f), mOPalette.Background);
        if (pbValue)
        {
            // The tick texture, tinted with the text colour, inside the box's inner square.
            Slot oCheck = fSlot(new Rect(oBox.x + 1f, oBox.y + 1f, 12f, 12f));
            fSetFill(oCheck, false, Color.clear);
            fSetPicture(oCheck, CheckTexture, fTint(mOPalette.Text));
            fSetLabel(oCheck, null, default);
        }
        Rect oLabel = new Rect(pORect.x + ToggleTextLeft, pORect.y, Mathf.Max(0f, pORect.width - ToggleTextLeft), pORect.height);
        fText(oLabel, psText, fLabelLook(psText, pORect.width - ToggleTextLeft, pORect.height));
        if (bFocused)
        {
            fFocusFrame(pORect);
        }
        return bClicked || bActivated ? !pbValue : pbValue;
    }

    /// <summary>
    /// A label's look: wrapped where it is too wide for one line and its lines fit the height.
    /// </summary>
    private Look fLabelLook(string psText, float pfWidth, float pfHeight)
    {
        if (fTextWidth(psText, TextSize) > pfWidth && fTextHeight(psText, TextSize, pfWidth) <= pfHeight + 0.5f)
        {
            return fLook(TextSize, mOPalette.Text, TextAnchor.MiddleLeft, 0f, true);
        }
        return RowLook;
    }

    /// <summary>
    /// Text that fits keeps the row height. Otherwise the wrapped height, rounded up, sets a taller
    /// row.
    /// </summary>
    private float fLabelHeight(string psText, float pfWidth, float pfRow)
    {
        if (!(fTextWidth(psText, TextSize) > pfWidth))
        {
            return pfRow;
        }
        return Mathf.Max(pfRow, Mathf.Ceil(fTextHeight(psText, TextSize, pfWidth)));
    }

    public float ToggleHeight(float pfWidth, string psText, float pfRow)
    {
        return fLabelHeight(psText, pfWidth - ToggleTextLeft, pfRow);
    }

    /// <summary>
    /// Counts the lines Choices will lay the same labels over. Each label's width includes the gap.
    /// </summary>
    public int ChoiceLines(float pfWidth, string[] psChoices, float pfGap)
    {
        int iCount = psChoices.Length;
        float[] aWidths = new float[iCount];
        for (int i = 0; i < iCount; i++)
        {
            aWidths[i] = fTextWidth(psChoices[i], TextSize) + pfGap;
        }
        return UWRowSizing.SegmentLines(pfWidth, aWidths, new float[iCount], new int[iCount]);
    }

    /// <summary>
    /// Lays choices out on lines, one row height apiece. Bit i of piEnabled enables choice i (-1
    /// enables all), and bit i of piTextOnly draws it as plain text. Returns the clicked index or
    /// -1, so clicking the current choice also returns its index.
    /// </summary>
    public int Choices(Rect pOArea, string[] psChoices, int piCurrent, float pfGap = 0f, bool pbFaced = false, int piEnabled = -1, int piTextOnly = 0)
    {
        int iCount = psChoices.Length;
        float[] aWidths = new float[iCount];
        float[] aSpans = new float[iCount];
        for (int i = 0; i < iCount; i++)
        {
            aWidths[i] = fTextWidth(psChoices[i], TextSize) + pfGap;
        }
        int[] aLines = new int[iCount];
        UWRowSizing.SegmentLines(pOArea.width, aWidths, aSpans, aLines);
        bool bWas = mbEnabled;
        float fX = pOArea.x;
        int iPicked = -1;
        for (int i = 0; i < iCount; i++)
        {
            if (piEnabled != -1)
            {
                mbEnabled = bWas && (piEnabled & 1 << i) != 0;
            }
            if (i > 0 && aLines[i] != aLines[i - 1])
            {
                fX = pOArea.x;
            }
            // Each cell's width leaves the trailing gap empty.
            Rect oCell = new Rect(fX, pOArea.y + aLines[i] * pOArea.height, aSpans[i] - pfGap, pOArea.height);
            if ((piTextOnly & 1 << i) != 0)
            {
                fText(oCell, psChoices[i], fLook(TextSize, i == piCurrent ? mOPalette.Accent : mOPalette.DimText, TextAnchor.MiddleLeft, 10f));
            }
            else
            {
                bool bPicked = i == piCurrent
                    ? fListRow(oCell, psChoices[i], mOPalette.Accent, TextAnchor.MiddleLeft, 10f)
                    : pbFaced
                        ? fFaced(oCell, psChoices[i], mOPalette.Text)
                        : fListRow(oCell, psChoices[i], mOPalette.Text, TextAnchor.MiddleLeft, 10f);
                if (bPicked)
                {
                    iPicked = i;
                }
            }
            mbEnabled = bWas;
            fX += aSpans[i];
        }
        return iPicked;
    }

    public int ChoiceRow(Rect pORow, in UWChoiceColumns pOColumns, string psLabel, string[] psChoices, int piCurrent, int piTextOnly = 0)
    {
        fText(new Rect(pORow.x + pOColumns.LabelLeft, pORow.y, pOColumns.LabelWidth, pORow.height), psLabel, RowLook);
        return Choices(new Rect(pORow.x + pOColumns.ChoicesLeft, pORow.y, pORow.width - pOColumns.ChoicesLess, pORow.height), psChoices, piCurrent, 0f, false, -1, piTextOnly);
    }

    /// <summary>
    /// The dragged value is rounded to the step. The arrows then step from the value passed in, not
    /// the dragged one, and key input overrides both. For example, with step 0.25 a drag to 0.6
    /// rounds to 0.5.
    /// </summary>
    public float Slider(Rect pORow, in UWSliderColumns pOColumns, string psLabel, float pfValue, float pfMin, float pfMax, float pfStep, bool pbClamp, Func<float, string> pFFormat)
    {
        if (psLabel != null)
        {
            fText(new Rect(pORow.x + pOColumns.LabelLeft, pORow.y, pOColumns.LabelWidth, pORow.height), psLabel, RowLook);
        }
        int iSlide;
        float fValue = fSliderBar(new Rect(pORow.x + pOColumns.SliderLeft, pORow.y + SliderDrop, pORow.width - pOColumns.SliderLess, SliderHeight), pfValue, pfMin, pfMax, pORow, out iSlide);
        if (pfStep > 0f)
        {
            fValue = Mathf.Round(fValue / pfStep) * pfStep;
        }
        if (pOColumns.ArrowsAt > 0f)
        {
            int iStep = 0;
            if (Action(new Rect(pORow.x + pORow.width - pOColumns.ArrowsAt, pORow.y, ArrowSize, ArrowSize), "<"))
            {
                iStep = -1;
            }
            if (Action(new Rect(pORow.x + pORow.width - (pOColumns.ArrowsAt - ArrowPitch), pORow.y, ArrowSize, ArrowSize), ">"))
            {
                iStep = 1;
            }
            if (iStep != 0)
            {
                fValue = iStep < 0 ? pfValue - pfStep : pfValue + pfStep;
            }
        }
        if (iSlide != 0 && mbEnabled)
        {
            // Keys act only while enabled, unlike the arrow buttons, which fire only when their
            // own click lands.
            fValue = UWKeyNavRules.SliderKeyValue(pfValue, iSlide, pfStep, pfMin, pfMax);
        }
        if (pbClamp)
        {
            fValue = Mathf.Clamp(fValue, pfMin, pfMax);
        }
        fText(new Rect(pORow.x + pORow.width - pOColumns.ValueAt, pORow.y, pOColumns.ValueWidth, pORow.height), pFFormat(fValue), RowLook);
        return fValue;
    }

    /// <summary>
    /// The slider's groove and thumb; dragging the thumb sets the value.
    /// </summary>
    private float fSliderBar(Rect pORect, float pfValue, float pfMin, float pfMax, Rect pORow, out int piSlide)
    {
        bool bOver, bClicked, bHolding, bFocused;
        int iId = fControl(pORect, out bOver, out bClicked, out bHolding);
        piSlide = KeyNav.SliderEntry(out bFocused);
        if (bFocused)
        {
            // The reveal uses the whole row, not just the bar, so the label is scrolled into view
            // too.
            fFocusDrawn(pORow);
        }
        float fRange = pfMax - pfMin;
        float fTravel = Mathf.Max(1f, pORect.width - ThumbWidth);
        float fValue = pfValue;
        if (bHolding && mbEnabled && Mathf.Abs(fRange) > 0f)
        {
            float fAt = Mathf.Clamp01((PointerHere.x - pORect.x - ThumbWidth / 2f) / fTravel);
            fValue = pfMin + fAt * fRange;
        }
        float fShown = Mathf.Abs(fRange) > 0f ? Mathf.Clamp01((fValue - pfMin) / fRange) : 0f;
        float fGroove = pORect.y + GrooveCentre;
        fFill(new Rect(pORect.x, fGroove - GrooveHeight / 2f, pORect.width, GrooveHeight), mOPalette.Separator);
        fFill(new Rect(pORect.x + fShown * fTravel, fGroove - ThumbHeight / 2f, ThumbWidth, ThumbHeight), bHolding || fHover(iId, bOver) ? mOPalette.Text : mOPalette.Thumb);
        if (bFocused)
        {
            fFocusFrame(pORect);
        }
        return fValue;
    }

    /// <summary>
    /// Returns -1, 0 or +1. Each button is enabled by its own flag, and Enabled is left true
    /// afterwards whatever it was before.
    /// </summary>
    public int Stepper(Rect pORow, float pfLabelWidth, float pfButtonWidth, string psLabel, string psValue, bool pbCanDown, bool pbCanUp)
    {
        float fRest = pORow.width - pfLabelWidth;
        float fLeft = pORow.x + pfLabelWidth;
        int iStep = 0;
        fText(new Rect(pORow.x, pORow.y, pfLabelWidth, pORow.height), psLabel, RowLook);
        mbEnabled = pbCanDown;
        if (Action(new Rect(fLeft, pORow.y, pfButtonWidth, pORow.height), "-"))
        {
            iStep = -1;
        }
        mbEnabled = pbCanUp;
        if (Action(new Rect(fLeft + fRest - pfButtonWidth, pORow.y, pfButtonWidth, pORow.height), "+"))
        {
            iStep = 1;
        }
        mbEnabled = true;
        fText(new Rect(fLeft + pfButtonWidth, pORow.y, fRest - 2f * pfButtonWidth, pORow.height), psValue, ValueLook);
        return iStep;
    }

    /// <summary>
    /// The label gets what the key button and margins leave. For example, width 600 with a key that
    /// fits 160 leaves 420, or 380 with a pad glyph.
    /// </summary>
    private float fRebindLabelWidth(float pfWidth, string psKey, bool pbPad)
    {
        return pfWidth - (pbPad ? 220f : 180f) - (FitWidth(psKey, 160f) - 160f);
    }

    public float RebindHeight(float pfWidth, string psLabel, string psKey, bool pbPad, float pfRow)
    {
        float fExtra = pfRow - ArrowSize;
        return fLabelHeight(psLabel, fRebindLabelWidth(pfWidth, psKey, pbPad), ArrowSize) + fExtra;
    }

    public bool Rebind(Rect pORow, string psLabel, string psKey, Texture2D pOGlyph, bool pbPad)
    {
        // How far the key text pushes the button wider than 160, which also pushes the button and
        // glyph left.
        float fExtra = FitWidth(psKey, 160f) - 160f;
        float fLabel = fRebindLabelWidth(pORow.width, psKey, pbPad);
        if (!pbPad)
        {
            float fHeight = pORow.height - 2f;
            fText(new Rect(pORow.x + 6f, pORow.y, fLabel, fHeight), psLabel, fLabelLook(psLabel, fLabel, fHeight));
            return Action(new Rect(pORow.x + pORow.width - 170f - fExtra, pORow.y, 160f + fExtra, ArrowSize), psKey);
        }
        float fPadHeight = pORow.height - 6f;
        fText(new Rect(pORow.x + 6f, pORow.y + 4f, fLabel, fPadHeight), psLabel, fLabelLook(psLabel, fLabel, fPadHeight));
        if (pOGlyph != null)
        {
            Picture(new Rect(pORow.x + pORow.width - 206f - fExtra, pORow.y, 32f, 32f), pOGlyph);
        }
        return Action(new Rect(pORow.x + pORow.width - 170f - fExtra, pORow.y + 3f, 160f + fExtra, ArrowSize), psKey);
    }

    /// <summary>
    /// An unchosen segment is an ordinary button. The chosen one is a flat accent block with no
    /// focus or activation, though its click is still reported.
    /// </summary>
    private bool fSegment(Rect pORect, string psText, bool pbOn)
    {
        if (!pbOn)
        {
            return fFaced(pORect, psText, mOPalette.Text);
        }
        bool bOver, bClicked, bHolding;
        fControl(pORect, out bOver, out bClicked, out bHolding);
        fText(pORect, psText, fLook(TextSize, mOPalette.Background, TextAnchor.MiddleCenter, 0f), true, mOPalette.Accent);
        return bClicked;
    }

    /// <summary>
    /// Returns the clicked segment other than the chosen one, or the chosen one if none was
    /// clicked.
    /// </summary>
    public int Segments(Rect pORect, int piChosen, string[] psNames)
    {
        float[] aWidths = new float[psNames.Length];
        float[] aSpans = new float[psNames.Length];
        for (int i = 0; i < psNames.Length; i++)
        {
            aWidths[i] = fTextWidth(psNames[i], TextSize);
        }
        UWRowSizing.SpreadWidths(pORect.width, aWidths, aSpans);
        float fX = pORect.x;
        int iChosen = piChosen;
        for (int i = 0; i < psNames.Length; i++)
        {
            if (fSegment(new Rect(fX, pORect.y, aSpans[i], pORect.height), psNames[i], i == piChosen) && i != piChosen)
            {
                iChosen = i;
            }
            fX += aSpans[i];
        }
        return iChosen;
    }

    /// <summary>
    /// Like Segments but with SegmentWidths, and a click on the current segment also returns its
    /// index.
    /// </summary>
    public int Toolbar(Rect pORect, int piCurrent, string[] psChoices)
    {
        int iCount = psChoices.Length;
        float[] aWidths = new float[iCount];
        float[] aSpans = new float[iCount];
        for (int i = 0; i < iCount; i++)
        {
            aWidths[i] = fTextWidth(psChoices[i], TextSize);
        }
        UWRowSizing.SegmentWidths(pORect.width, aWidths, aSpans);
        float fX = pORect.x;
        int iCurrent = piCurrent;
        for (int i = 0; i < iCount; i++)
        {
            if (fSegment(new Rect(fX, pORect.y, aSpans[i], pORect.height), psChoices[i], i == piCurrent))
            {
                iCurrent = i;
            }
            fX += aSpans[i];
        }
        return iCurrent;
    }

    /// <summary>
    /// Each cell has a border frame, 2 units when chosen, and its picture inset inside it. The
    /// control is registered after drawing. Only a click on a different cell while enabled returns
    /// its index.
    /// </summary>
    public int Samples(float pfX, float pfY, float pfEach, float pfHeight, Texture2D[] paPictures, int piChosen, bool pbEnabled)
    {
        Color oTint = pbEnabled ? Color.white : new Color(1f, 1f, 1f, 0.35f);
        int iPicked = -1;
        for (int i = 0; i < paPictures.Length; i++)
        {
            Rect oCell = new Rect(pfX + i * pfEach + 3f, pfY + 2f, pfEach - 6f, pfHeight - 4f);
            bool bChosen = i == piChosen;
            float fBorder = bChosen ? 2f : 1f;
            Slot oFrame = fSlot(oCell);
            // The tint multiplies the border colour, so disabled samples fade to 35% alpha.
            fSetFill(oFrame, true, (bChosen && pbEnabled ? mOPalette.Accent : mOPalette.Separator) * oTint);
            fSetPicture(oFrame, null, Color.white);
            fSetLabel(oFrame, null, default);
            if (paPictures[i] != null)
            {
                Slot oPicture = fSlot(new Rect(oCell.x + fBorder, oCell.y + fBorder, oCell.width - 2f * fBorder, oCell.height - 2f * fBorder));
                fSetFill(oPicture, false, Color.clear);
                fSetPicture(oPicture, paPictures[i], oTint);
                fSetLabel(oPicture, null, default);
            }
            bool bOver, bClicked, bHolding;
            fControl(oCell, out bOver, out bClicked, out bHolding);
            if (bClicked && pbEnabled && !bChosen)
            {
                iPicked = i;
            }
        }
        return iPicked;
    }

    /// <summary>
    /// Clips what follows to the window without shifting coordinates. Pair it with EndWindow.
    /// </summary>
    public void BeginWindow(Rect pOWindow)
    {
        fBeginClip(pOWindow, Vector2.zero, Vector2.zero);
    }

    public void EndWindow()
    {
        fEndClip();
    }

    public void Bar(Rect pORect)
    {
        Ground(pORect, UWWindowGroundEnum.Bar);
    }

    /// <summary>
    /// An open item keeps the hover ground under its row.
    /// </summary>
    public bool BarItem(Rect pORect, string psText, bool pbOpen)
    {
        if (pbOpen)
        {
            fFill(pORect, mOPalette.Hover);
        }
        return fListRow(pORect, psText, mOPalette.Text, TextAnchor.MiddleCenter, 0f);
    }

    /// <summary>
    /// Chosen or hovered choices get the hover ground. The picture and text use the accent when
    /// chosen. Positions are rounded so the one-unit picture strokes stay crisp.
    /// </summary>
    public bool BarChoice(Rect pORect, string psText, bool pbChosen, UWBarPictureEnum pePicture)
    {
        bool bOver, bClicked, bHolding, bFocused;
        int iId = fControl(pORect, out bOver, out bClicked, out bHolding);
        bool bActivated = fEntry(pORect, out bFocused);
        bool bHover = fHover(iId, bOver);
        if (pbChosen || bHover)
        {
            fFill(pORect, mOPalette.Hover);
        }
        Color oInk = pbChosen ? mOPalette.Accent : mOPalette.Text;
        Rect oPicture = new Rect(Mathf.Round(pORect.x + BarChoicePadding), Mathf.Round(pORect.y + (pORect.height - BarPictureHeight) / 2f), BarPictureWidth, BarPictureHeight);
        fBarPicture(oPicture, pePicture, oInk);
        float fLeft = oPicture.xMax + BarPictureGap;
        fText(new Rect(fLeft, pORect.y, Mathf.Max(0f, pORect.xMax - BarChoicePadding - fLeft), pORect.height), psText, fLook(TextSize, oInk, TextAnchor.MiddleLeft, 0f));
        if (bFocused)
        {
            fFocusFrame(pORect);
        }
        return bClicked || bActivated;
    }

    /// <summary>
    /// Padding, picture, gap and padding, plus the text rounded up and 2 spare units. For example,
    /// text of 40.3 gives 10 + 18 + 6 + 10 + 41 + 2 = 87.
    /// </summary>
    public float BarChoiceWidth(string psText)
    {
        return BarChoicePadding + BarPictureWidth + BarPictureGap + BarChoicePadding + Mathf.Ceil(fTextWidth(psText, TextSize)) + 2f;
    }

    /// <summary>
    /// A bar choice's small picture: a framed window, or corner marks around a centre cross.
    /// </summary>
    private void fBarPicture(Rect pORect, UWBarPictureEnum pePicture, Color pOInk)
    {
        float x = pORect.x;
        float y = pORect.y;
        float w = pORect.width;
        float h = pORect.height;
        if (pePicture == UWBarPictureEnum.ClassicScreen)
        {
            fFill(pORect, pOInk);
            fFill(new Rect(x + 3f, y + 2f, w - 8f, h - 6f), mOPalette.Background);
            return;
        }
        fFill(pORect, mOPalette.Background);
        fFill(new Rect(x, y, 4f, 1f), pOInk);
        fFill(new Rect(x, y, 1f, 4f), pOInk);
        fFill(new Rect(x + w - 4f, y, 4f, 1f), pOInk);
        fFill(new Rect(x + w - 1f, y, 1f, 4f), pOInk);
        fFill(new Rect(x, y + h - 1f, 4f, 1f), pOInk);
        fFill(new Rect(x, y + h - 4f, 1f, 4f), pOInk);
        fFill(new Rect(x + w - 4f, y + h - 1f, 4f, 1f), pOInk);
        fFill(new Rect(x + w - 1f, y + h - 4f, 1f, 4f), pOInk);
        fFill(new Rect(x + Mathf.Floor(w / 2f), y + Mathf.Floor(h / 2f) - 1f, 1f, 3f), pOInk);
        fFill(new Rect(x + Mathf.Floor(w / 2f) - 1f, y + Mathf.Floor(h / 2f), 3f, 1f), pOInk);
    }

    public void Backdrop(Rect pORect)
    {
        fFill(pORect, mOPalette.Background);
    }

    public void BigTitle(Rect pORect, string psText)
    {
        fText(pORect, psText, fLook(40, mOPalette.Accent, TextAnchor.MiddleCenter, 0f));
    }

    /// <summary>
    /// Ignored while no field has focus.
    /// </summary>
    private void fOnCharacter(char pcChar)
    {
        if (msFocusField != null)
        {
            mOLine.Insert(pcChar);
        }
    }

    /// <summary>
    /// The focused field's editing keys for this frame.
    /// </summary>
    private void fReadTyping()
    {
        mbEnter = false;
        mbEscape = false;
        msEscapedField = null;
        if (msFocusField == null)
        {
            return;
        }
        Keyboard oKeyboard = Keyboard.current;
        if (UWTextEntry.BackspacePressed)
        {
            mOLine.Backspace();
        }
        if (oKeyboard != null)
        {
            if (oKeyboard.deleteKey.wasPressedThisFrame)
            {
                mOLine.Delete();
            }
            if (oKeyboard.leftArrowKey.wasPressedThisFrame)
            {
                mOLine.Left();
            }
            if (oKeyboard.rightArrowKey.wasPressedThisFrame)
            {
                mOLine.Right();
            }
            if (oKeyboard.homeKey.wasPressedThisFrame)
            {
                mOLine.Home();
            }
            if (oKeyboard.endKey.wasPressedThisFrame)
            {
                mOLine.End();
            }
            fPaste(oKeyboard);
        }
        mOEntry.ReadKeys();
        mbEnter = UWTextEntry.EnterPressed;
        mbEscape = UWBack.Takes(UWBackOwner.KitTextField);
        if (mbEscape)
        {
            msEscapedField = msFocusField;
            fLetGoOfField();
        }
    }

    /// <summary>
    /// Loads the text into the line, records it as last given, starts the blink, and makes this kit
    /// the typing owner.
    /// </summary>
    private void fTakeField(string psName, string psText, int piMaxLength)
    {
        msFocusField = psName;
        mOLine.AnyText = TypesAnyText;
        mOLine.Set(psText, piMaxLength);
        msLastGiven = mOLine.Text;
        mfFocusedAt = Time.unscaledTime;
        mOEntry.Begin();
        msOTyping = this;
    }

    /// <summary>
    /// Clears the field even if none was focused. The static owner is cleared only if it was this
    /// kit.
    /// </summary>
    private void fLetGoOfField()
    {
        msFocusField = null;
        mOEntry.End();
        if (ReferenceEquals(msOTyping, this))
        {
            msOTyping = null;
        }
    }

    /// <summary>
    /// A one-line text field: takes the keyboard on a click, scrolls its text to keep the
    /// caret visible, and returns the edited text.
    /// </summary>
    public string TextField(Rect pORect, string psName, string psText, int piMaxLength = 0)
    {
        bool bOver, bClicked, bHolding;
        int iId = fControl(pORect, out bOver, out bClicked, out bHolding);
        // Marks the field as hit, so End does not treat this frame's press as a click elsewhere.
        if (mbEnabled && mbDown && bOver && miActive == iId)
        {
            mbFieldHit = true;
            if (msFocusField != psName)
            {
                fTakeField(psName, psText, piMaxLength);
            }
        }
        bool bFocused = msFocusField == psName;
        if (bFocused)
        {
            mbFieldDrawn = true;
            // The caller changed the text since last frame, so the line starts over from it.
            if (psText != msLastGiven)
            {
                mOLine.Set(psText, piMaxLength);
            }
        }
        string sText = bFocused ? mOLine.Text : (psText ?? string.Empty);
        float fPad = 8f;
        float fInner = Mathf.Max(0f, pORect.width - 2f * fPad);
        float fCaret = bFocused ? fTextWidth(sText.Substring(0, mOLine.Caret), TextSize) : 0f;
        float fWhole = fTextWidth(sText, TextSize);
        float fShift = bFocused ? Mathf.Max(0f, fCaret + 2f - fInner) : 0f;
        fFill(pORect, mOPalette.Background);
        Rect oView = new Rect(pORect.x + fPad, pORect.y, fInner, pORect.height);
        fBeginClip(oView, oView.position, new Vector2(fShift, 0f));
        // The text rectangle is at least the text's own width plus 4, so long text is never cut
        // before the clip.
        fText(new Rect(pORect.x + fPad, pORect.y, Mathf.Max(fInner, fWhole + 4f), pORect.height), sText, RowLook);
        // The caret is lit for the first 0.4 of every 0.8 seconds counted from focus.
        bool bFlash = (Time.unscaledTime - mfFocusedAt) % 0.8f < AreaRepeatDelay;
        if (bFocused && bFlash)
        {
            fFill(new Rect(pORect.x + fPad + fCaret, pORect.y + 4f, 1.5f, pORect.height - 8f), mOPalette.Text);
        }
        fEndClip();
        if (bFocused)
        {
            msLastGiven = sText;
        }
        return sText;
    }

    /// <summary>
    /// Gives a field the keyboard from code, only while a frame is being drawn. A null text becomes
    /// empty.
    /// </summary>
    public void FocusField(string psName, string psText, int piMaxLength = 0)
    {
        if (mbDrawing && msFocusField != psName)
        {
            fTakeField(psName, psText ?? string.Empty, piMaxLength);
        }
    }

    public bool FieldHasKeys(string psName)
    {
        return msFocusField == psName;
    }

    /// <summary>
    /// True once per Enter press, and only for the focused field.
    /// </summary>
    public bool EnterIn(string psName)
    {
        if (!mbEnter || msFocusField != psName)
        {
            return false;
        }
        mbEnter = false;
        return true;
    }

    /// <summary>
    /// True once, and only for the field that escape released this frame.
    /// </summary>
    public bool EscapeIn(string psName)
    {
        if (!mbEscape || msEscapedField != psName)
        {
            return false;
        }
        mbEscape = false;
        msEscapedField = null;
        return true;
    }

    /// <summary>
    /// The tick: two anti-aliased strokes drawn into a small texture once.
    /// </summary>
    private static Texture2D CheckTexture
    {
        get
        {
            if (msOCheck != null)
            {
                return msOCheck;
            }
            Texture2D oCheck = new Texture2D(24, 24, TextureFormat.RGBA32, false)
            {
                name = "UWKitRows check"
            };
            oCheck.filterMode = FilterMode.Bilinear;
            msOCheck = oCheck;
            Vector2 oStart = new Vector2(5f, 12f);
            Vector2 oCorner = new Vector2(10f, 6.5f);
            Vector2 oEnd = new Vector2(19f, 18f);
            for (int y = 0; y < 24; y++)
            {
                for (int x = 0; x < 24; x++)
                {
                    Vector2 oPoint = new Vector2(x + 0.5f, y + 0.5f);
                    float fDistanceToStroke = Mathf.Min(fDistance(oPoint, oStart, oCorner), fDistance(oPoint, oCorner, oEnd));
                    float fAlpha = Mathf.Clamp01(2.4f - fDistanceToStroke);
                    msOCheck.SetPixel(x, y, new Color(1f, 1f, 1f, fAlpha));
                }
            }
            msOCheck.Apply();
            return msOCheck;
        }
    }

    /// <summary>
    /// A point's distance from a line segment.
    /// </summary>
    private static float fDistance(Vector2 pOPoint, Vector2 pOA, Vector2 pOB)
    {
        Vector2 oLine = pOB - pOA;
        float fAlong = Mathf.Clamp01(Vector2.Dot(pOPoint - pOA, oLine) / oLine.sqrMagnitude);
        return Vector2.Distance(pOPoint, pOA + oLine * fAlong);
    }

    /// <summary>
    /// Ctrl+V or Shift+Insert inserts the system clipboard into the line.
    /// </summary>
    private void fPaste(Keyboard pOKeyboard)
    {
        if (pOKeyboard.ctrlKey.isPressed && pOKeyboard.vKey.wasPressedThisFrame
            || pOKeyboard.shiftKey.isPressed && pOKeyboard.insertKey.wasPressedThisFrame)
        {
            mOLine.InsertText(GUIUtility.systemCopyBuffer);
        }
    }

    /// <summary>
    /// Fades the whole canvas. The group is added on first use and neither blocks nor takes
    /// raycasts. Before the canvas exists the call does nothing.
    /// </summary>
    public void SetAlpha(float pfAlpha)
    {
        if (mOCanvas == null)
        {
            return;
        }
        if (mOGroup == null)
        {
            mOGroup = mOCanvas.gameObject.AddComponent<CanvasGroup>();
            mOGroup.interactable = false;
            mOGroup.blocksRaycasts = false;
        }
        if (mOGroup.alpha != pfAlpha)
        {
            mOGroup.alpha = pfAlpha;
        }
    }

    /// <summary>
    /// Takes the pointer away for the rest of this frame. The next Begin reads it again.
    /// </summary>
    public void DropPointer()
    {
        mbPointer = false;
        mbDown = false;
        mbUp = false;
        mbHeld = false;
        mfWheel = 0f;
    }

    /// <summary>
    /// Clips to the view while callers keep drawing in outer coordinates. Pair it with EndClipArea.
    /// </summary>
    public void BeginClipArea(Rect pOView)
    {
        fBeginClip(pOView, pOView.position, Vector2.zero);
    }

    public void EndClipArea()
    {
        fEndClip();
    }

    public void Fill(Rect pORect, Color pOColour)
    {
        fFill(pORect, pOColour);
    }

    /// <summary>
    /// Uses the text area's repeat timer, so a held key fires on press and then repeats after the
    /// delay.
    /// </summary>
    public bool KeyWithRepeat(Key peKey)
    {
        Keyboard oKeyboard = Keyboard.current;
        return oKeyboard != null && fAreaKey(oKeyboard, peKey);
    }

    /// <summary>
    /// Clears both help caches when the scale or language changed, or when either grew past its
    /// limit.
    /// </summary>
    private void fCheckHelpMeasures()
    {
        if (mfHelpScale != mfScale || miHelpLanguage != UWText.LanguageVersion
            || mOHelpWidths.Count > HelpMeasuresKept || mOHelpHeights.Count > HelpMeasuresKept)
        {
            mfHelpScale = mfScale;
            miHelpLanguage = UWText.LanguageVersion;
            mOHelpWidths.Clear();
            mOHelpHeights.Clear();
        }
    }

    /// <summary>
    /// Row settings with the help look's bold and rich flags.
    /// </summary>
    private TextGenerationSettings fHelpSettings(in HelpLook pOLook, float pfWrapWidth)
    {
        TextGenerationSettings oSettings = fSettings(pOLook.Size, pfWrapWidth, false);
        oSettings.fontStyle = pOLook.Bold ? FontStyle.Bold : FontStyle.Normal;
        oSettings.richText = pOLook.Rich;
        return oSettings;
    }

    public float HelpTextWidth(string psText, in HelpLook pOLook)
    {
        if (string.IsNullOrEmpty(psText))
        {
            return 0f;
        }
        fCheckHelpMeasures();
        var oKey = (psText, pOLook.Size, pOLook.Bold, pOLook.Rich);
        if (mOHelpWidths.TryGetValue(oKey, out float fWidth))
        {
            return fWidth;
        }
        fWidth = mOGenerator.GetPreferredWidth(psText, fHelpSettings(pOLook, 0f)) / mfScale;
        mOHelpWidths[oKey] = fWidth;
        return fWidth;
    }

    /// <summary>
    /// Non-wrapping looks key on width 0 and measure unwrapped, so one entry serves every width.
    /// </summary>
    public float HelpTextHeight(string psText, in HelpLook pOLook, float pfWidth)
    {
        string sText = string.IsNullOrEmpty(psText) ? " " : psText;
        fCheckHelpMeasures();
        int iWidth = pOLook.Wraps ? Mathf.RoundToInt(pfWidth) : 0;
        var oKey = (sText, pOLook.Size, pOLook.Bold, pOLook.Rich, iWidth);
        if (mOHelpHeights.TryGetValue(oKey, out float fHeight))
        {
            return fHeight;
        }
        fHeight = mOGenerator.GetPreferredHeight(sText, fHelpSettings(pOLook, pOLook.Wraps ? Mathf.Max(1f, pfWidth) : 0f)) / mfScale;
        mOHelpHeights[oKey] = fHeight;
        return fHeight;
    }

    public void HelpText(Rect pORect, string psText, in HelpLook pOLook)
    {
        Slot oSlot = fSlot(pORect);
        fSetFill(oSlot, false, Color.clear);
        fSetPicture(oSlot, null, Color.white);
        fSetHelpLabel(oSlot, psText, pOLook);
    }

    /// <summary>
    /// Applies the common label properties, then rich text and bold. Without text no label may
    /// exist, so it returns early.
    /// </summary>
    private void fSetHelpLabel(Slot pOSlot, string psText, in HelpLook pOLook)
    {
        fSetLabel(pOSlot, psText, fLook(pOLook.Size, pOLook.Colour, pOLook.Anchor, 0f, pOLook.Wraps));
        Text oText = pOSlot.Label;
        if (oText == null)
        {
            return;
        }
        if (oText.supportRichText != pOLook.Rich)
        {
            oText.supportRichText = pOLook.Rich;
        }
        FontStyle oStyle = pOLook.Bold ? FontStyle.Bold : FontStyle.Normal;
        if (oText.fontStyle != oStyle)
        {
            oText.fontStyle = oStyle;
        }
    }

    /// <summary>A help button in the help's own colours, as the help flow draws its buttons.</summary>
    public bool HelpButton(Rect pORect, string psText, in HelpLook pOLook)
    {
        return HelpButton(pORect, psText, in pOLook, UWGuiTheme.Panel, UWGuiTheme.Hover, UWGuiTheme.Text);
    }

    /// <summary>
    /// Lit on hover, or while pressed with the pointer still over it. It has no keyboard focus, so
    /// only clicks return true.
    /// </summary>
    public bool HelpButton(Rect pORect, string psText, in HelpLook pOLook, Color pOGround, Color pOHoverGround, Color pOHoverText)
    {
        bool bOver, bClicked, bHolding;
        int iId = fControl(pORect, out bOver, out bClicked, out bHolding);
        bool bLit = fHover(iId, bOver) || bHolding && bOver;
        Slot pOSlot = fSlot(pORect);
        HelpLook oLook = pOLook;
        if (bLit)
        {
            oLook.Colour = pOHoverText;
        }
        fSetFill(pOSlot, true, fTint(bLit ? pOHoverGround : pOGround));
        fSetPicture(pOSlot, null, Color.white);
        fSetHelpLabel(pOSlot, psText, oLook);
        return bClicked;
    }

    /// <summary>
    /// A menu button: its text, or a picture with its text beside it, centred together.
    /// </summary>
    public bool MenuButton(Rect pORect, string psText, Texture2D pOPicture, in HelpLook pOLook, Color pOGround, Color pOHoverGround, Color pOHoverText)
    {
        bool bOver, bClicked, bHolding, bFocused;
        int iId = fControl(pORect, out bOver, out bClicked, out bHolding);
        bool bActivated = fEntry(pORect, out bFocused);
        bool bLit = fHover(iId, bOver) || bHolding && bOver;
        HelpLook oLook = pOLook;
        Slot oSlot = fSlot(pORect);
        if (bLit)
        {
            oLook.Colour = pOHoverText;
        }
        fSetFill(oSlot, true, fTint(bLit ? pOHoverGround : pOGround));
        fSetPicture(oSlot, null, Color.white);
        if (pOPicture == null)
        {
            fSetHelpLabel(oSlot, psText, oLook);
        }
        else
        {
            // Hides the slot's own label, since the text is drawn as a separate piece beside the
            // picture.
            fSetHelpLabel(oSlot, null, oLook);
            float fPictureHeight = Mathf.Min(pOPicture.height, pORect.height);
            float fPictureWidth = pOPicture.width * fPictureHeight / Mathf.Max(1, pOPicture.height);
            float fLabelWidth = HelpTextWidth(psText, oLook);
            float fLeft = pORect.center.x - (fPictureWidth + fLabelWidth) / 2f;
            Picture(new Rect(fLeft, pORect.center.y - fPictureHeight / 2f, fPictureWidth, fPictureHeight), pOPicture);
            oLook.Anchor = TextAnchor.MiddleLeft;
            HelpText(new Rect(fLeft + fPictureWidth, pORect.y, fLabelWidth + 2f, pORect.height), psText, oLook);
        }
        if (mOPalette.IsCarved)
        {
            fEdges(pORect, 1f, bHolding && bOver);
        }
        if (bFocused)
        {
            fFocusFrame(pORect);
        }
        return bClicked || bActivated;
    }

    /// <summary>
    /// True on the frame a press lands on this rectangle and makes it captive.
    /// </summary>
    public bool PressedIn(Rect pORect)
    {
        bool bOver, bClicked, bHolding;
        int iId = fControl(pORect, out bOver, out bClicked, out bHolding);
        return mbEnabled && mbDown && bOver && miActive == iId;
    }

    /// <summary>
    /// This frame's wheel turn over a rectangle, taken so nothing else uses it.
    /// </summary>
    public float WheelIn(Rect pORect)
    {
        Layer oLayer = mOLayers[miLayer];
        bool bOver = PointerOn
                     && oLayer.Clip.Contains(mOPointer)
                     && new Rect(pORect.position + oLayer.ToRoot, pORect.size).Contains(mOPointer);
        if (!mbEnabled || !bOver || Mathf.Abs(mfWheel) < 0.01f)
        {
            return 0f;
        }
        float fTurn = mfWheel;
        mfWheel = 0f;
        return fTurn;
    }

    public bool AreaHasKeys
    {
        get
        {
            return msAreaFocus != null;
        }
    }

    /// <summary>
    /// Inserted characters that the area accepts ask the next draw to reveal the caret.
    /// </summary>
    private void fOnAreaCharacter(char pcChar)
    {
        if (msAreaFocus != null && mOArea.Insert(pcChar))
        {
            mbAreaCaretMoved = true;
        }
    }

    /// <summary>
    /// Creates the area's entry on first use, loads the text, resets key repeats and makes this kit
    /// the typing owner.
    /// </summary>
    private void fTakeArea(string psName, string psText)
    {
        mOAreaEntry ??= new UWTextEntry(fOnAreaCharacter, UWTextArea.IsTypeable);
        msAreaFocus = psName;
        mOArea.Set(psText);
        msAreaLastGiven = mOArea.Text;
        mfAreaFocusedAt = Time.unscaledTime;
        mOAreaRepeat.Reset();
        mOAreaEntry.Begin();
        msOTyping = this;
    }

    /// <summary>
    /// The static owner is kept while this kit's one-line field still has focus.
    /// </summary>
    public void LetGoOfArea()
    {
        if (msAreaFocus == null)
        {
            return;
        }
        msAreaFocus = null;
        mOAreaEntry?.End();
        if (ReferenceEquals(msOTyping, this) && msFocusField == null)
        {
            msOTyping = null;
        }
    }

    /// <summary>
    /// Returns the tab request once. Any non-null name gets it.
    /// </summary>
    public bool TabIn(string psName)
    {
        if (!mbAreaTab || psName == null)
        {
            return false;
        }
        mbAreaTab = false;
        return true;
    }

    /// <summary>
    /// Whether a key acts this frame, with the area's repeat while it is held.
    /// </summary>
    private bool fAreaKey(Keyboard pOKeyboard, Key peKey)
    {
        var oKey = pOKeyboard[peKey];
        return mOAreaRepeat.Tick((int)peKey, oKey.wasPressedThisFrame, oKey.isPressed, Time.unscaledTime);
    }

    /// <summary>
    /// Reads the area's keys once per draw. Tab without alt or shift leaves the area and raises the
    /// tab request. With a modifier, tab is swallowed and nothing else is read. Escape leaves the
    /// area too.
    /// </summary>
    private void fReadAreaKeys(out int piVertical, out bool pbHome, out bool pbEnd)
    {
        piVertical = 0;
        pbHome = false;
        pbEnd = false;
        Keyboard oKeyboard = Keyboard.current;
        if (oKeyboard == null)
        {
            return;
        }
        if (oKeyboard.tabKey.wasPressedThisFrame)
        {
            if (!oKeyboard.altKey.isPressed && !oKeyboard.shiftKey.isPressed)
            {
                mbAreaTab = true;
                LetGoOfArea();
            }
            return;
        }
        if (UWBack.Takes(UWBackOwner.KitTextField))
        {
            LetGoOfArea();
            return;
        }
        bool bChanged = false;
        if (fAreaKey(oKeyboard, Key.Backspace))
        {
            bChanged |= mOArea.Backspace();
        }
        if (fAreaKey(oKeyboard, Key.Delete))
        {
            bChanged |= mOArea.Delete();
        }
        if (fAreaKey(oKeyboard, Key.Enter) || fAreaKey(oKeyboard, Key.NumpadEnter))
        {
            mOArea.NewLine();
            bChanged = true;
        }
        if (oKeyboard.ctrlKey.isPressed && oKeyboard.vKey.wasPressedThisFrame)
        {
            bChanged |= mOArea.Paste(GUIUtility.systemCopyBuffer) > 0;
        }
        if (fAreaKey(oKeyboard, Key.LeftArrow))
        {
            mOArea.Left();
            bChanged = true;
        }
        if (fAreaKey(oKeyboard, Key.RightArrow))
        {
            mOArea.Right();
            bChanged = true;
        }
        if (fAreaKey(oKeyboard, Key.UpArrow))
        {
            piVertical = -1;
        }
        if (fAreaKey(oKeyboard, Key.DownArrow))
        {
            piVertical = 1;
        }
        pbHome = oKeyboard.homeKey.wasPressedThisFrame;
        pbEnd = oKeyboard.endKey.wasPressedThisFrame;
        mOAreaEntry.ReadKeys();
        // Any edit or caret move asks for the caret to be scrolled into view.
        if ((bChanged || piVertical != 0 || pbHome || pbEnd))
        {
            mbAreaCaretMoved = true;
        }
    }

    /// <summary>
    /// Re-lays out the area only when its text, its width or the scale moves.
    /// </summary>
    private void fGenerateArea(string psText, in HelpLook pOLook, float pfWidth)
    {
        if (psText == msAreaGenerated && pfWidth == mfAreaGeneratedWidth
            && mfScale == mfAreaGeneratedScale)
        {
            return;
        }
        TextGenerationSettings oSettings = fHelpSettings(pOLook, Mathf.Max(1f, pfWidth));
        oSettings.textAnchor = TextAnchor.UpperLeft;
        oSettings.pivot = new Vector2(0f, 1f);
        mOAreaGenerator.Populate(string.IsNullOrEmpty(psText) ? " " : psText, oSettings);
        msAreaGenerated = psText;
        mfAreaGeneratedWidth = pfWidth;
        mfAreaGeneratedScale = mfScale;
    }

    /// <summary>
    /// Which of the area's lines a caret at this character sits on: the last whose
    /// first character is not past it.
    /// </summary>
    private int fAreaLineOf(int piAt)
    {
        IList<UILineInfo> oLines = mOAreaGenerator.lines;
        int iLine = 0;
        for (int i = 1; i < oLines.Count; i++)
        {
            if (oLines[i].startCharIdx > piAt)
            {
                break;
            }
            iLine = i;
        }
        return iLine;
    }

    /// <summary>
    /// The characters a line covers.
    /// </summary>
    private void fAreaLineSpan(int piLine, int piLength, out int piFirst, out int piLast)
    {
        IList<UILineInfo> oLines = mOAreaGenerator.lines;
        piFirst = Mathf.Clamp(oLines[piLine].startCharIdx, 0, piLength);
        piLast = piLine + 1 < oLines.Count
            ? Mathf.Clamp(oLines[piLine + 1].startCharIdx - 1, piFirst, piLength)
            : piLength;
    }

    /// <summary>
    /// The caret's x at a character, in the window's units.
    /// </summary>
    private float fAreaX(int piAt)
    {
        IList<UICharInfo> oChars = mOAreaGenerator.characters;
        return oChars.Count == 0
            ? 0f
            : oChars[Mathf.Clamp(piAt, 0, oChars.Count - 1)].cursorPos.x / mfScale;
    }

    /// <summary>
    /// The generated text's height in window units.
    /// </summary>
    private float fAreaTextHeight()
    {
        int iCount = mOAreaGenerator.lines.Count;
        if (iCount == 0)
        {
            return 0f;
        }
        fAreaLineBox(iCount - 1, out float fTop, out float fHeight);
        return fTop + fHeight;
    }

    /// <summary>
    /// A line's top edge, from the first line's, and its height in window units.
    /// </summary>
    private void fAreaLineBox(int piLine, out float pfTop, out float pfHeight)
    {
        IList<UILineInfo> oLines = mOAreaGenerator.lines;
        if (oLines.Count == 0)
        {
            pfTop = 0f;
            pfHeight = 0f;
            return;
        }
        pfTop = (oLines[0].topY - oLines[piLine].topY) / mfScale;
        pfHeight = oLines[piLine].height / mfScale;
    }

    /// <summary>
    /// The caret position on a line nearest to an x.
    /// </summary>
    private int fAreaNearest(int piLine, float pfX, int piLength)
    {
        fAreaLineSpan(piLine, piLength, out int iFirst, out int iLast);
        int iAt = iFirst;
        float fBest = float.MaxValue;
        for (int i = iFirst; i <= iLast; i++)
        {
            float f = Mathf.Abs(fAreaX(i) - pfX);
            if (f < fBest)
            {
                fBest = f;
                iAt = i;
            }
        }
        return iAt;
    }

    /// <summary>
    /// A multi-line text area: wrapped text in a view that scrolls when it overruns,
    /// with a caret moved by keys and clicks.
    /// </summary>
    public string TextArea(Rect pOView, string psName, string psText, in HelpLook pOLook, float pfPadding, ref Vector2 pOScroll)
    {
        bool bWas = msAreaFocus == psName;
        int iVertical = 0;
        mbAreaTab = false;
        bool bHome = false, bEnd = false;
        if (bWas)
        {
            if (psText != msAreaLastGiven)
            {
                mOArea.Set(psText);
            }
            fReadAreaKeys(out iVertical, out bHome, out bEnd);
            // The keys may have released the area, for example on tab or escape.
            bWas = msAreaFocus == psName;
        }
        string sText = bWas ? mOArea.Text : (psText ?? string.Empty);
        float fWidth = pOView.width - 2f * pfPadding;
        fGenerateArea(sText, pOLook, fWidth);
        float fText = fAreaTextHeight();
        if (fText + 2f * pfPadding > pOView.height)
        {
            // The text needs the scroll bar: the band narrows to leave it room.
            fWidth = pOView.width - ScrollBarRoom - 2f * pfPadding;
            fGenerateArea(sText, pOLook, fWidth);
            fText = fAreaTextHeight();
        }
        // The content is at least the view's height, so short text still fills the view.
        float fHeight = Mathf.Max(pOView.height, fText + 2f * pfPadding);
        float fContent = fWidth + 2f * pfPadding;
        if (bWas)
        {
            int iLength = sText.Length;
            int iHome = fAreaLineOf(mOArea.Caret);
            if (iVertical != 0)
            {
                // Moving up from the first line goes to the start of the text, and down from the
                // last line to its end.
                int iLine = iHome + iVertical;
                if (iLine < 0)
                {
                    mOArea.MoveTo(0);
                }
                else if (iLine >= mOAreaGenerator.lines.Count)
                {
                    mOArea.MoveTo(iLength);
                }
                else
                {
                    // Keeps the caret's horizontal position when changing lines.
                    mOArea.MoveTo(fAreaNearest(iLine, fAreaX(mOArea.Caret), iLength));
                }
            }
            fAreaLineSpan(fAreaLineOf(mOArea.Caret), iLength, out int iFirst, out int iLast);
            if (bHome)
            {
                mOArea.MoveTo(iFirst);
            }
            else if (bEnd)
            {
                mOArea.MoveTo(iLast);
            }
        }

        fFill(pOView, mOPalette.Background);
        // Adjusts the offset before BeginScroll, which then clamps it.
        if (bWas && mbAreaCaretMoved)
        {
            fAreaLineBox(fAreaLineOf(mOArea.Caret), out float fTop, out float fLine);
            float fAt = pfPadding + fTop;
            if (fAt < pOScroll.y)
            {
                pOScroll.y = fAt;
            }
            else if (fAt + fLine > pOScroll.y + pOView.height)
            {
                pOScroll.y = fAt + fLine - pOView.height;
            }
            mbAreaCaretMoved = false;
        }
        Layer oOwn = mOLayers[miLayer];
        // A press anywhere over the view, including its scroll bar, keeps the focus. Only presses
        // outside let go.
        bool bWheel = PointerOn
                      && oOwn.Clip.Contains(mOPointer)
                      && new Rect(pOView.position + oOwn.ToRoot, pOView.size).Contains(mOPointer);
        pOScroll = BeginScroll(pOView, pOScroll, new Rect(0f, 0f, fContent, fHeight));
        Rect oArea = new Rect(0f, 0f, fContent, fHeight);
        bool bHeld, bClicked, bInside;
        // One control covers the whole content inside the scroll, so a press lands in content
        // coordinates.
        int iId = fControl(oArea, out bInside, out bClicked, out bHeld);
        if (mbEnabled && mbDown && bInside && miActive == iId)
        {
            // A click takes the keyboard and puts the caret at the nearest character.
            if (!bWas)
            {
                fTakeArea(psName, sText);
                bWas = true;
            }
            // The press in text coordinates. The first line whose bottom lies below it wins, and
            // presses below all lines go to the last.
            Vector2 oPress = PointerHere - new Vector2(pfPadding, pfPadding);
            int iCount = mOAreaGenerator.lines.Count;
            int iLine = Mathf.Max(0, iCount - 1);
            for (int i = 0; i < iCount; i++)
            {
                fAreaLineBox(i, out float fTop, out float fLine);
                if (oPress.y < fTop + fLine)
                {
                    iLine = i;
                    break;
                }
            }
            if (iCount > 0)
            {
                mOArea.MoveTo(fAreaNearest(iLine, oPress.x, sText.Length));
            }
            mfAreaFocusedAt = Time.unscaledTime;
        }
        else if (bWas && mbDown && !bWheel)
        {
            LetGoOfArea();
            bWas = false;
        }
        HelpLook oText = pOLook;
        oText.Wraps = true;
        oText.Anchor = TextAnchor.UpperLeft;
        // The text block fills the content minus padding, so its rectangle never shrinks below the
        // view.
        HelpText(new Rect(pfPadding, pfPadding, fWidth, Mathf.Max(fText, fHeight - 2f * pfPadding)), sText, oText);

        // The blinking caret.
        bool bFlash = (Time.unscaledTime - mfAreaFocusedAt) % 0.8f < AreaRepeatDelay;
        if (bWas && bFlash)
        {
            fAreaLineBox(fAreaLineOf(mOArea.Caret), out float fTop, out float fLine);
            fFill(new Rect(pfPadding + fAreaX(mOArea.Caret), pfPadding + fTop, 1.5f, fLine), mOPalette.Text);
        }

        EndScroll();
        if (bWas)
        {
            msAreaLastGiven = sText;
        }
        return sText;
    }

    /// <summary>
    /// Interface calls forward to the public methods with the same arguments.
    /// </summary>
    int IUWRows.ChoiceRow(Rect pORow, in UWChoiceColumns pOColumns, string psLabel, string[] psChoices, int piCurrent, int piTextOnly)
    {
        return ChoiceRow(pORow, pOColumns, psLabel, psChoices, piCurrent, piTextOnly);
    }

    float IUWRows.Slider(Rect pORow, in UWSliderColumns pOColumns, string psLabel, float pfValue, float pfMin, float pfMax, float pfStep, bool pbClamp, Func<float, string> pFFormat)
    {
        return Slider(pORow, pOColumns, psLabel, pfValue, pfMin, pfMax, pfStep, pbClamp, pFFormat);
    }
}
