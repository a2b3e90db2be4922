/*
 * Each frame LateUpdate decides whether the panel may show at all; if it may not, it hides the
 * canvas and zeroes the panel, handle, pin and tab rects, and otherwise it builds the canvas once,
 * then lays out and reads input. Layout writes the hit rects (rune cells, the shelf's spell, spell
 * rows) that fUpdateInput tests against the pointer in the same frame, so layout must run first.
 * mbOpen is shared with the docked base, which slides, peeks and pins the panel, and a pinned
 * setting keeps it out. Rune pictures are cached per object index for the panel's life.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The rune panel docked at the left edge: on its Runes tab the rune bag's stones (the ones owned
/// bright), a click putting one on the shelf and the spell the shelf makes under them, a click on it
/// casting; on its Spells tab the spells the runes owned make, up to the player's circle, a click
/// casting one. It slides out from its grab bar, peeks, and stays out when pinned.
/// </summary>
public sealed class UWModernRunePanel : UWModernDockedPanel
{
    /// <summary>
    /// Sizes below are in texels; layout multiplies each by miScale to reach screen pixels.
    /// </summary>
    private const int OpenWidth = 110;
    private const int MostHeight = 200;
    private const int ContentTop = 14;
    private const int Columns = 6;
    private const int CellTexels = 16;
    private const int RowTexels = 9;
    /// <summary>
    /// Pictures keep their height but are drawn at this fraction of their width, so a 16-texel-wide
    /// rune shows about 13.3 texels wide.
    /// </summary>
    private const float Squeeze = 0.8333333f;

    public static UWModernRunePanel Instance { get; private set; }

    /// <summary>
    /// Read from the user settings on every access, so a change takes effect on the next frame.
    /// </summary>
    public static bool Pinned => UWUserSettingsTable.ModernRunesPinned.Read(UWUserSettings.Data);

    /// <summary>The panel as it stands out; empty while shut.</summary>
    public Rect ScreenRect => mbOpen && mbShownNow ? mOPanelRect : Rect.zero;

    public override bool IsClosable => mbOpen && !Pinned;

    /// <summary>
    /// 0 is the Runes tab and 1 the Spells tab, in the order fBuild passes the tab labels.
    /// </summary>
    private int miTab;
    /// <summary>
    /// Recomputed at the start of every LateUpdate.
    /// </summary>
    private bool mbShownNow;
    private RawImage[] mORunes;
    /// <summary>
    /// Only owned runes get a cell here; the rest stay zero, so fUpdateInput's width test skips
    /// them.
    /// </summary>
    private readonly Rect[] mORuneRects = new Rect[UWRunicMagic.RuneCount];
    private Text mOTitle;
    private Text mOInfo;
    private RawImage mOSpellIcon;
    private Text mOSpellText;
    /// <summary>
    /// Zero unless the Runes tab shows with a non-empty shelf.
    /// </summary>
    private Rect mOSpellRect;
    /// <summary>
    /// The row and icon pools only grow; rows past the current spell count are disabled, not
    /// destroyed.
    /// </summary>
    private readonly List<Text> mOSpellRows = new List<Text>();
    private readonly List<RawImage> mOSpellIcons = new List<RawImage>();
    /// <summary>
    /// Rebuilt every frame, pairing each drawn row's rect with the sequence a click on it casts.
    /// </summary>
    private readonly List<KeyValuePair<Rect, int>> mOSpellRowRects = new List<KeyValuePair<Rect, int>>();

    /// <summary>
    /// Only the flag changes; fLayout glides the panel towards it over the following frames.
    /// </summary>
    public void Open()
    {
        mbOpen = true;
    }

    public override void Close()
    {
        mbOpen = false;
    }

    protected override bool DockedLeft => true;
    protected override UWModernLayout.ElementEnum Element => UWModernLayout.ElementEnum.RunePanel;
    protected override bool IsPinned => Pinned;

    protected override void fSetPinnedSetting(bool pbPinned)
    {
        UWUserSettingsTable.ModernRunesPinned.Write(UWUserSettings.Data, pbPinned);
        UWUserSettings.Save();
    }

    protected override bool fIsShown() => mbShownNow;

    protected override void fOpenByClick()
    {
        Open();
    }

    /// <summary>
    /// The canvas is not made here; LateUpdate builds it the first time the panel may show.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        fDestroyChromeArt();
    }

    private void LateUpdate()
    {
        mOScheme = UWModernHud.Instance != null ? UWModernHud.Instance.Scheme : null;
        // Any one condition failing hides the panel for this frame.
        mbShownNow = UWModernUi.IsShowingOrTalking && UWModernUi.Data != null && UWModernUi.Has(UWModernPartEnum.RunePanel)
            && !UWModernClassicFrame.IsActive && !UWInterfaceHide.IsHidden && UWModernUi.Session.Magic.IsReady;
        if (!mbShownNow)
        {
            // Zeroed rects make ScreenRect and the chrome's hit tests find nothing while hidden.
            if (mOCanvas != null) mOCanvas.enabled = false;
            mOPanelRect = mOHandleRect = mOPinRect = Rect.zero;
            mOTabRects[0] = mOTabRects[1] = Rect.zero;
            return;
        }
        // Built once; later frames reuse the canvas and only enable it.
        if (mOCanvas == null)
        {
            fBuild();
            // A pinned panel stands out from the start.
            mbOpen = mbOpen || Pinned;
        }
        mOCanvas.enabled = true;
        // The toggle key only counts while the HUD takes input.
        if (UWModernUi.HudTakesInput && UWInput.Performed(UWAct.ModernRunes))
        {
            if (mbOpen) Close(); else Open();
        }
        // Layout before input, so clicks are tested against this frame's rects.
        fLayout(UWModernUi.Session.Magic);
        fUpdateInput(UWModernUi.Session.Magic);
    }

    private void fLayout(IUWModernMagic pOMagic)
    {
        miScale = UWModernUi.PixelScale * UWModernLayout.Scale(Element);
        float s = miScale;
        bool lbPlaced = UWModernLayout.IsPlaced(Element);
        // Height in texels is the screen height over the scale less both top margins, held between
        // 120 and MostHeight, so a tall screen stops at 200 and a short one is raised to 120.
        int liHeight = Mathf.Clamp(Mathf.FloorToInt(Screen.height / s) - 2 * TopMargin, 120, MostHeight);
        float lfWidth = OpenWidth * s;
        // A panel placed by the layout snaps fully out or in; a docked one glides towards the
        // base's target by one slide step per frame.
        mfShown = lbPlaced ? (mbOpen ? lfWidth : 0f) : fGlide(mfShown, fTargetShown(lfWidth, false), fTakeSlideStep(), 0.5f);
        float lfTop = fTopLimit(0f, lfWidth, s);
        // Docked left, the panel comes out from behind the left edge.
        Rect lORect = new Rect(mfShown - lfWidth, lfTop - liHeight * s, lfWidth, liHeight * s);
        if (lbPlaced)
        {
            // A placed panel takes its position from the layout and reports its rect only while
            // open.
            lORect = UWModernLayout.Place(Element, new Rect(0f, lfTop - liHeight * s, lfWidth, liHeight * s));
            if (mbOpen) UWModernLayout.Report(Element, lORect);
        }
        // Keeps only the part on screen: with lfWidth 440 and mfShown 200 the rect starts at -240,
        // so it becomes x 0, width 200; under half a pixel counts as shut.
        mOPanelRect = mfShown > 0.5f ? new Rect(Mathf.Max(0f, lORect.x), lORect.y, Mathf.Min(mfShown, lfWidth), lORect.height) : Rect.zero;
        fLayoutBack(OpenWidth, liHeight, lORect.x, lORect.y);
        // The grab bar hangs on the panel's right edge, centred on its height.
        Rect lOHandle = new Rect(lORect.xMax, lORect.y + (liHeight - HandleHeight) * 0.5f * s, HandleWidth * s, HandleHeight * s);
        fLayoutHandle(lOHandle, Pinned, lbPlaced);
        // Both tabs lay out every frame; the inactive one gets false and hides its pieces.
        bool lbRow = fLayoutTabRow(lORect.x, lORect.yMax - TabHeaderHeight * s, OpenWidth, miTab, Pinned);
        fLayoutRunes(lbRow && miTab == 0, lORect, pOMagic);
        fLayoutSpells(lbRow && miTab == 1, lORect, pOMagic);
    }

    private void fLayoutRunes(bool pbShown, Rect pOPanel, IUWModernMagic pOMagic)
    {
        float s = miScale;
        int liFont = Mathf.Max(9, Mathf.RoundToInt(4.5f * s));
        float lfTop = pOPanel.yMax - ContentTop * s;
        int liOwned = 0;
        for (int i = 0; i < mORunes.Length; i++)
        {
            // A rune counts as owned only inside the game's rune count and when the bag has it.
            bool lbOwned = i < pOMagic.RuneCount && pOMagic.HasRune(i);
            if (lbOwned) liOwned++;
            // Pictures load for every rune in range, owned or not; unowned ones are drawn at
            // quarter alpha.
            Texture2D lORune = pbShown && i < pOMagic.RuneCount ? fObjectPicture(pOMagic.RuneObject(i)) : null;
            mORunes[i].enabled = lORune != null;
            mORuneRects[i] = Rect.zero;
            if (lORune == null) continue;
            // Six to a row: rune 7 falls in column 1 of row 1.
            int liColumn = i % Columns, liRow = i / Columns;
            // Rows run downward 12 texels below the content top, each 16 texels high; cells are 15
            // texels, leaving a one-texel gap.
            Rect lOCell = new Rect(pOPanel.x + (ContentPad + liColumn * CellTexels) * s, lfTop - (12 + (liRow + 1) * CellTexels) * s,
                (CellTexels - 1) * s, (CellTexels - 1) * s);
            mORuneRects[i] = lbOwned ? lOCell : Rect.zero;
            mORunes[i].texture = lORune;
            mORunes[i].color = lbOwned ? Color.white : new Color(1f, 1f, 1f, 0.25f);
            float lfWidth = lORune.width * Squeeze * s, lfHeight = lORune.height * s;
            UWUiKit.SetRect(mORunes[i].rectTransform, lOCell.center.x - lfWidth * 0.5f, lOCell.center.y - lfHeight * 0.5f, lfWidth, lfHeight);
        }
        // The icon and shelf spell rect are reset first, so only the shelf branches below bring
        // them back.
        mOTitle.enabled = mOInfo.enabled = mOSpellText.enabled = pbShown;
        mOSpellIcon.enabled = false;
        mOSpellRect = Rect.zero;
        if (!pbShown)
        {
            return;
        }
        mOTitle.text = UWText.T("hud.runes.title") + "  " + UWText.F("hud.runes.owned", liOwned, pOMagic.RuneCount);
        fText(mOTitle, pOPanel.x + ContentPad * s, lfTop - 10f * s, (OpenWidth - 2 * ContentPad) * s, 8f * s, liFont);
        // The shelf area starts below room for four rows of runes.
        float lfShelfTop = lfTop - (14 + 4 * CellTexels) * s;
        IReadOnlyList<int> lOShelf = pOMagic.Shelf;
        if (lOShelf == null || lOShelf.Count == 0)
        {
            mOInfo.text = UWText.T("hud.runes.none_chosen");
            mOSpellText.text = UWText.T("hud.runes.click_runes");
        }
        else
        {
            // Only the shelf's first three runes count; empty places are filled with NoRune.
            int liSequence = UWRunicMagic.GetSequence(lOShelf[0], lOShelf.Count > 1 ? lOShelf[1] : UWRunicMagic.NoRune,
                lOShelf.Count > 2 ? lOShelf[2] : UWRunicMagic.NoRune);
            mOInfo.text = fRuneWords(pOMagic, lOShelf);
            if (UWRunicMagic.TryGetSpell(liSequence, out UWRunicMagic.Spell lOSpell))
            {
                // A spell at index 13 is in circle 13/6+1 = 3 and costs three times ManaPerCircle.
                int liCircle = fCircle(lOSpell);
                string lsCircle = UWText.F("hud.runes.circle", liCircle, liCircle * UWRunicMagic.ManaPerCircle);
                // A spell above the player's circle shows that notice in place of its circle and
                // mana.
                mOSpellText.text = fSpellName(lOSpell) + "\n" + (liCircle > pOMagic.Circle ? UWText.T("hud.runes.above_circle") : lsCircle)
                    + "\n" + UWText.T("hud.runes.drag_or_cast");
                fShowSpellIcon(pOMagic.SpellPicture(liSequence), pOPanel.x + ContentPad * s, lfShelfTop - 26f * s, s);
            }
            else
            {
                mOSpellText.text = UWText.T("hud.runes.not_a_spell") + "\n" + UWText.T("hud.runes.try_cast");
            }
            // Set for any non-empty shelf, so a click casts the shelf even when its runes make no
            // listed spell.
            mOSpellRect = new Rect(pOPanel.x + ContentPad * s, lfShelfTop - 30f * s, (OpenWidth - 2 * ContentPad) * s, 22f * s);
        }
        fText(mOInfo, pOPanel.x + ContentPad * s, lfShelfTop - 8f * s, (OpenWidth - 2 * ContentPad) * s, 8f * s, liFont);
        fText(mOSpellText, pOPanel.x + (ContentPad + 20) * s, lfShelfTop - 34f * s, (OpenWidth - 2 * ContentPad - 20) * s, 26f * s, liFont);
    }

    private void fLayoutSpells(bool pbShown, Rect pOPanel, IUWModernMagic pOMagic)
    {
        float s = miScale;
        mOSpellRowRects.Clear();
        // The castable list is only worked out while the Spells tab shows.
        List<UWRunicMagic.Spell> lOSpells = pbShown ? fCastable(pOMagic) : new List<UWRunicMagic.Spell>();
        int liFont = Mathf.Max(9, Mathf.RoundToInt(4.2f * s));
        float lfTop = pOPanel.yMax - ContentTop * s;
        if (pbShown)
        {
            mOTitle.enabled = true;
            mOTitle.text = UWText.T("hud.spells.title") + "  " + UWText.F("hud.spells.up_to_circle", pOMagic.Circle);
            fText(mOTitle, pOPanel.x + ContentPad * s, lfTop - 10f * s, (OpenWidth - 2 * ContentPad) * s, 8f * s, liFont + 1);
        }
        while (mOSpellRows.Count < lOSpells.Count)
        {
            mOSpellRows.Add(UWUiKit.CreateText(mORoot, "Spell row", TextAnchor.MiddleLeft, UWModernPalette.Text, UWModernUi.TextUi));
            RawImage lOIcon = UWUiKit.CreateRawImage(mORoot, "Spell row icon", false);
            UWIconPalette.ApplySmooth(lOIcon);
            mOSpellIcons.Add(lOIcon);
        }
        // Rows that fit under the title: if 170 texels are left, 170/9 floored gives 18 rows;
        // spells past that are neither drawn nor clickable.
        int liRows = Mathf.Max(0, Mathf.FloorToInt((pOPanel.height / s - ContentTop - 14 - ContentPad) / RowTexels));
        for (int i = 0; i < mOSpellRows.Count; i++)
        {
            // Icons are switched off each frame and come back only for a row with a picture.
            bool lbShown = i < lOSpells.Count && i < liRows;
            mOSpellRows[i].enabled = lbShown;
            mOSpellIcons[i].enabled = false;
            if (!lbShown) continue;
            UWRunicMagic.Spell lOSpell = lOSpells[i];
            Rect lORow = new Rect(pOPanel.x + ContentPad * s, lfTop - (14 + (i + 1) * RowTexels) * s, (OpenWidth - 2 * ContentPad) * s, (RowTexels - 1) * s);
            mOSpellRowRects.Add(new KeyValuePair<Rect, int>(lORow, lOSpell.Sequence));
            mOSpellRows[i].text = fSpellName(lOSpell);
            // Text starts 10 texels in, leaving room for the icon at the row's left.
            fText(mOSpellRows[i], lORow.x + 10f * s, lORow.y, lORow.width - 10f * s, lORow.height, liFont);
            UWTexture lOPicture = pOMagic.SpellPicture(lOSpell.Sequence);
            if (lOPicture != null)
            {
                Texture2D lOTexture = UWIconCache.Texture(lOPicture, UWModernUi.Filter);
                mOSpellIcons[i].texture = lOTexture;
                mOSpellIcons[i].enabled = true;
                float lfSize = lORow.height;
                UWUiKit.SetRect(mOSpellIcons[i].rectTransform, lORow.x, lORow.y, lfSize * Squeeze, lfSize);
            }
        }
    }

    // The spells whose runes are all in the bag, up to the player's circle, in circle order.
    private static List<UWRunicMagic.Spell> fCastable(IUWModernMagic pOMagic)
    {
        List<UWRunicMagic.Spell> lOSpells = new List<UWRunicMagic.Spell>();
        // The current game's spell list when a session and game exist, otherwise the first game's.
        IReadOnlyList<UWRunicMagic.Spell> lOAll = UWGameSession.Current != null && UWGameSession.Current.Game != null
            ? UWGameSession.Current.Game.Magic.Spells : UWRunicMagic.FirstGameSpells;
        foreach (UWRunicMagic.Spell lOSpell in lOAll)
        {
            // Spells with a negative index are left out, as are those above the player's circle or
            // lacking a rune in the bag.
            if (lOSpell.Index >= 0 && fCircle(lOSpell) <= pOMagic.Circle && pOMagic.HasRunes(lOSpell.Sequence))
            {
                lOSpells.Add(lOSpell);
            }
        }
        return lOSpells;
    }

    // Six places to a circle: the place over six is the circle less one.
    private static int fCircle(UWRunicMagic.Spell pOSpell)
    {
        // A negative index would be clamped to 0, giving circle 1.
        return Mathf.Max(0, pOSpell.Index) / 6 + 1;
    }

    private static string fSpellName(UWRunicMagic.Spell pOSpell)
    {
        UWDataImport.DataImport lOData = UWModernUi.Data;
        try
        {
            // The name's place in string block 6 is the major class in the high four bits and the
            // minor class below, plus one: major 2, minor 3 gives 35+1 = 36; a blank name falls
            // through.
            string lsName = lOData.Strings.Blocks[6].Strings[((pOSpell.MajorClass << 4) | pOSpell.MinorClass) + 1].Trim();
            if (lsName.Length > 0) return UWText.Capitalised(lsName);
        }
        catch
        {
            // A missing block or entry leaves the spell unnamed below.
        }
        // Any spell without a readable, non-blank name shows the not-a-spell text.
        return UWText.T("hud.runes.not_a_spell");
    }

    // The shelf's runes as their names, one after another.
    private static string fRuneWords(IUWModernMagic pOMagic, IReadOnlyList<int> pOShelf)
    {
        UWDataImport.DataImport lOData = UWModernUi.Data;
        List<string> lOWords = new List<string>();
        foreach (int liRune in pOShelf)
        {
            string lsName = lOData != null ? UWText.ObjectName(lOData, pOMagic.RuneObject(liRune), false, false) : null;
            // Without import data or a name, the rune's number stands in.
            lOWords.Add(string.IsNullOrEmpty(lsName) ? liRune.ToString() : UWText.Capitalised(lsName));
        }
        return string.Join(" ", lOWords);
    }

    private void fShowSpellIcon(UWTexture pOPicture, float pfX, float pfY, float pfScale)
    {
        // Leaves the icon off, as fLayoutRunes reset it.
        if (pOPicture == null)
        {
            return;
        }
        Texture2D lOTexture = UWIconCache.Texture(pOPicture, UWModernUi.Filter);
        mOSpellIcon.texture = lOTexture;
        mOSpellIcon.enabled = true;
        UWUiKit.SetRect(mOSpellIcon.rectTransform, pfX, pfY, lOTexture.width * Squeeze * pfScale, lOTexture.height * pfScale);
    }

    /// <summary>
    /// Null results are stored too, so a missing picture is looked up only once; entries are never
    /// removed.
    /// </summary>
    private readonly Dictionary<int, Texture2D> mOObjectPictures = new Dictionary<int, Texture2D>();

    private Texture2D fObjectPicture(int piObject)
    {
        if (!mOObjectPictures.TryGetValue(piObject, out Texture2D lOTexture))
        {
            UWTexture lOPicture = UWModernUi.Data.Textures.Find(UWTexture.TextureTypes.OBJECTS, piObject);
            lOTexture = lOPicture != null ? UWIconCache.Texture(lOPicture, UWModernUi.Filter) : null;
            mOObjectPictures[piObject] = lOTexture;
        }
        return lOTexture;
    }

    private static void fText(Text pOText, float pfX, float pfY, float pfWidth, float pfHeight, int piSize)
    {
        pOText.fontSize = piSize;
        UWUiKit.SetRect(pOText.rectTransform, pfX, pfY, pfWidth, pfHeight);
    }

    private void fUpdateInput(IUWModernMagic pOMagic)
    {
        // Clicks and peeking need a free pointer with a mouse, no layout editing and no help under
        // the pointer; peek is cleared otherwise.
        if (!UWModernPointer.IsFree || !UWPointer.HasMouse || UWModernLayout.IsEditing || UWModernUi.IsHelpUnderPointer)
        {
            mbPeek = false;
            return;
        }
        Vector2 lOPointer = UWPointer.Position;
        fUpdatePeek(lOPointer);
        bool lbLeft = UWMouseButtons.LeftPressed, lbRight = UWMouseButtons.RightPressed;
        if (!lbLeft && !lbRight)
        {
            return;
        }
        // The chrome (handle, pin) takes a left click before anything else.
        if (lbLeft && fClickChrome(lOPointer))
        {
            return;
        }
        int liTab = fTabAt(lOPointer);
        // Tab switching works before the open check below.
        if (lbLeft && liTab >= 0)
        {
            miTab = liTab;
            return;
        }
        // A shut panel, or magic taken by another input, ignores rune and spell clicks.
        if (!mbOpen || pOMagic.IsHeldByAnotherInput)
        {
            return;
        }
        for (int i = 0; i < mORuneRects.Length; i++)
        {
            // Zero-width rects are unowned or hidden runes; a left click adds the rune to the
            // shelf, a right click looks at it.
            if (mORuneRects[i].width > 0f && mORuneRects[i].Contains(lOPointer))
            {
                if (lbLeft) pOMagic.AddToShelf(i); else pOMagic.LookAtRune(i);
                return;
            }
        }
        // A zero rect never contains the pointer, so this only fires when the shelf spell was laid
        // out this frame.
        if (lbLeft && mOSpellRect.Contains(lOPointer))
        {
            pOMagic.CastShelf();
            return;
        }
        if (lbLeft)
        {
            // These rows exist only when the Spells tab showed this frame.
            foreach (KeyValuePair<Rect, int> lORow in mOSpellRowRects)
            {
                if (lORow.Key.Contains(lOPointer))
                {
                    pOMagic.CastSequence(lORow.Value);
                    return;
                }
            }
        }
    }

    private void fBuild()
    {
        mOCanvas = UWUiKit.CreateOverlayCanvas(transform, "Modern rune panel", UWUiSorting.ModernRunePanel);
        mORoot = (RectTransform)mOCanvas.transform;
        // The tab label order fixes miTab's meaning: Runes 0, Spells 1.
        fBuildChrome(mORoot, new[] { "hud.runes.tab.runes", "hud.runes.tab.spells" }, "hud.runes.handle");
        fBuildChromeArt(UWModernUi.Data.Textures, UWModernUi.Filter);
        // One image per rune, made once and repositioned by fLayoutRunes each frame.
        mORunes = new RawImage[UWRunicMagic.RuneCount];
        for (int i = 0; i < mORunes.Length; i++)
        {
            mORunes[i] = UWUiKit.CreateRawImage(mORoot, "Rune " + i, false);
            UWIconPalette.ApplySmooth(mORunes[i]);
        }
        mOTitle = UWUiKit.CreateText(mORoot, "Title", TextAnchor.MiddleLeft, UWModernPalette.LightText, UWModernUi.TextUi);
        mOInfo = UWUiKit.CreateText(mORoot, "Shelf", TextAnchor.MiddleLeft, UWModernPalette.RunesText, UWModernUi.TextUi);
        mOSpellIcon = UWUiKit.CreateRawImage(mORoot, "Shelf spell", false);
        UWIconPalette.ApplySmooth(mOSpellIcon);
        mOSpellText = UWUiKit.CreateText(mORoot, "Shelf spell text", TextAnchor.UpperLeft, UWModernPalette.Text, UWModernUi.TextUi);
    }
}
