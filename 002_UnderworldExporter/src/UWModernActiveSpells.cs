/*
 * Shows up to three active-spell icons near the bottom-right of the screen, either as a free strip
 * or inside a framed hollow picture, with a hover tip naming one spell. Each update runs in a
 * fixed order. First, icon textures are rebuilt, but only when the magic source's
 * ActiveSpellVersion changes. Then the icons are placed: the hollow is tried first, and the strip
 * is the fallback. Both placement paths write each icon's screen rectangle into mOSpellRects,
 * which SpellAt hit-tests. HoveredSpell, set by callers, chooses the tip text, and a pixel-scale
 * change resets the cached version.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

public class UWModernActiveSpells : UWModernPart
{
    private RawImage[] mOSpellIcons;
    private Texture2D[] mOSpellTextures;
    /// <summary>
    /// Holds one screen rectangle per icon slot, rewritten by whichever placement path ran last.
    /// Rect.zero marks a slot with no icon, and SpellAt skips such slots by their zero width.
    /// </summary>
    private readonly Rect[] mOSpellRects = new Rect[3];
    private Text mOSpellTip;
    /// <summary>
    /// Holds the slot index whose spell text the tip shows. Any negative value gives an empty
    /// string, which hides the tip.
    /// </summary>
    public int HoveredSpell { get; set; } = -1;
    /// <summary>
    /// Holds the ActiveSpellVersion the icons were last built for. Setting it to -1 makes the next
    /// comparison fail and forces a rebuild, unless the source itself reports -1.
    /// </summary>
    private int miSpellVersion = -1;

    /// <summary>
    /// Caches the hollow frame texture under an art stamp that encodes only the outline setting.
    /// The frame is therefore rebuilt only when that setting changes.
    /// </summary>
    private readonly UWVersionedTexture mOHollowArt = new UWVersionedTexture();

    private RawImage mOHollow;

    public UWModernActiveSpells(UWModernHud pOHud) : base(pOHud)
    {
    }

    public override void Build(Transform pORoot)
    {
        // The hollow starts hidden. fPlaceInHollow enables it, and fPlaceSpells disables it
        // whenever the strip layout is used.
        mOHollow = UWUiKit.CreateRawImage(pORoot, "Spell hollow", Vector2.zero, Vector2.zero);
        UWPixelArtUI.Apply(mOHollow);
        mOHollow.enabled = false;
        mOSpellIcons = new RawImage[3];
        mOSpellTextures = new Texture2D[3];
        for (int i = 0; i < mOSpellIcons.Length; i++)
        {
            mOSpellIcons[i] = UWUiKit.CreateRawImage(pORoot, "Spell " + i, Vector2.zero, Vector2.zero);
        }
        // The tip gets its own canvas, sorted by ModernSpellTip and stretched over the whole root
        // by 0..1 anchors and zero offsets. fPlaceTip clamps the tip against this parent's full
        // width.
        RectTransform spellHoverLayer = (RectTransform)UWUiKit.CreateLayerCanvas(pORoot, "Spell hover layer", UWUiSorting.ModernSpellTip).transform;
        spellHoverLayer.anchorMin = Vector2.zero;
        spellHoverLayer.anchorMax = Vector2.one;
        spellHoverLayer.offsetMin = Vector2.zero;
        spellHoverLayer.offsetMax = Vector2.zero;
        mOSpellTip = UWUiKit.CreateText(
            spellHoverLayer,
            "Spell hover",
            Vector2.zero,
            new Vector2(1f, 1f),
            TextAnchor.UpperRight,
            UWModernPalette.HudText,
            mOSession.TextUi,
            UWUiKit.HudText);
    }

    public override void OnPixelScale(float pfPixelScale)
    {
        base.OnPixelScale(pfPixelScale);
        // Resetting the version forces the icon textures to be rebuilt on the next update.
        miSpellVersion = -1;
    }

    protected override void fUpdate()
    {
        // The rebuild must run before placement, because placement reads mOSpellTextures and the
        // icons' enabled flags that fUpdateSpells sets.
        fUpdateSpells();
        fPlaceSpells();
    }

    private void fUpdateSpells()
    {
        IUWModernMagic magic = mOSession.Magic;
        if (miSpellVersion == magic.ActiveSpellVersion)
        {
            return;
        }
        miSpellVersion = magic.ActiveSpellVersion;
        for (int i = 0; i < mOSpellIcons.Length; i++)
        {
            RawImage icon = mOSpellIcons[i];
            // Each slot is cleared first. A slot beyond ActiveSpellCount, or one with a negative
            // picture index, therefore ends with no texture and a disabled icon.
            mOSpellTextures[i] = null;
            UWTexture art = null;
            if (i < magic.ActiveSpellCount)
            {
                int picture = magic.ActiveSpellPicture(i);
                if (picture >= 0)
                {
                    art = mOSession.Data.Textures.GetTextureByType(
                        UWTexture.TextureTypes.SpellPictures, picture);
                }
            }
            if (art == null)
            {
                icon.enabled = false;
                continue;
            }
            UWIconPalette.ApplySmooth(icon);
            // The texture is kept per slot so that placement can size the icon from its pixel
            // width and height.
            mOSpellTextures[i] = UWIconCache.Texture(art, mOSession.Filter);
            icon.texture = mOSpellTextures[i];
            icon.enabled = true;
        }
    }

    /// <summary>
    /// Right-aligns the strip at the screen edge minus a 4-pixel inset, then pulls it left of the
    /// minimap and, when needed, left of the open drawer. Each icon adds (texture width × 0.8333333
    /// + 3) × scale. For example, two 12-pixel-wide icons at scale 2 add 26 each, so the strip is
    /// 52 wide; removing the trailing gap gives a content width of 46.
    /// </summary>
    private void fPlaceSpells()
    {
        // Placement stops here only if the hollow is enabled in the layout and its art could be
        // built. Otherwise the strip path below runs.
        if (UWModernLayout.IsSpellHollowShown && fPlaceInHollow())
        {
            return;
        }
        mOHollow.enabled = false;
        float fScale = fScaleOf(UWModernLayout.ElementEnum.Spells);
        float fInset = 4f * miPixelScale;
        float fRight = Screen.width - fInset;
        UWModernMinimap minimap = UWModernMinimap.Instance;
        UWModernPanel panel = UWModernPanel.Instance;
        if (minimap != null && minimap.ScreenRect.width > 0f)
        {
            fRight = Mathf.Min(fRight, minimap.ScreenRect.xMin - fInset);
        }
        float fBottom = Screen.height - fInset;
        Rect drawerRect = panel != null ? panel.OpenRect : Rect.zero;
        // The drawer counts as overlapping only while it is open (width above zero). The test is
        // whether its yMax plus a 12-pixel margin passes fBottom − 17 × scale. In that case the
        // right edge moves left of both the drawer and panel.LeftEdge.
        if (drawerRect.width > 0f
            && drawerRect.yMax + 12f * miPixelScale > fBottom - 17f * fScale)
        {
            fRight = Mathf.Min(fRight, Mathf.Min(drawerRect.xMin, panel.LeftEdge) - fInset);
        }
        float fX = fRight;
        float fStripWidth = 0f;
        for (int i = 0; i < mOSpellIcons.Length; i++)
        {
            if (!mOSpellIcons[i].enabled || mOSpellTextures[i] == null)
                continue;
            fStripWidth += (mOSpellTextures[i].width * 0.8333333f + 3f) * fScale;
        }
        float fContentHeight = 17f * fScale;
        // With no icons, the content width is 60 × scale in layout-editing mode, so the element
        // can still be placed. Otherwise it is zero, and placing and reporting are skipped.
        float fContentWidth = fStripWidth > 0f ? fStripWidth - 3f * fScale
            : (UWModernLayout.IsEditing ? 60f * fScale : 0f);
        if (fContentWidth > 0f)
        {
            Rect fallback = new Rect(
                fRight - fContentWidth, fBottom - fContentHeight, fContentWidth, fContentHeight);
            // The layout may move the frame. Its xMax and yMax then anchor the icons and the tip.
            Rect frame = UWModernLayout.Place(UWModernLayout.ElementEnum.Spells, fallback);
            fRight = frame.xMax;
            fBottom = frame.yMax;
            UWModernLayout.Report(UWModernLayout.ElementEnum.Spells, frame);
        }
        // The strip width counted one gap after every icon, so one gap is added back to find the
        // first icon's x. The result is rounded to a whole pixel.
        fX = Mathf.Round(fRight - fStripWidth + 3f * fScale);
        for (int i = 0; i < mOSpellIcons.Length; i++)
        {
            RawImage icon = mOSpellIcons[i];
            Texture2D texture = mOSpellTextures[i];
            if (!icon.enabled || texture == null)
            {
                mOSpellRects[i] = Rect.zero;
                continue;
            }
            float fIconWidth = texture.width * fScale * 0.8333333f;
            float fIconHeight = texture.height * fScale;
            Rect fGlyph = new Rect(fX, fBottom - fIconHeight, fIconWidth, fIconHeight);
            // A classic frame can supply a fixed rectangle that replaces the computed one. The x
            // cursor still advances by the computed width either way.
            if (UWModernClassicFrame.TryGetSpellIcon(i, texture.width, texture.height, out Rect fStamp))
                fGlyph = fStamp;
            mOSpellRects[i] = fGlyph;
            icon.rectTransform.anchoredPosition = fGlyph.position;
            icon.rectTransform.sizeDelta = fGlyph.size;
            fX += (texture.width * 0.8333333f + 3f) * fScale;
        }
        string sSpell = HoveredSpell >= 0 ? mOSession.Magic.ActiveSpellText(HoveredSpell) : string.Empty;
        mOSpellTip.enabled = !string.IsNullOrEmpty(sSpell);
        mOSpellTip.text = sSpell;
        mOSpellTip.fontSize = fFontOf(UWModernLayout.ElementEnum.Spells);
        fPlaceTip(fRight, fBottom, fBottom - fContentHeight, 2f * fScale);
    }

    /// <summary>
    /// Makes the tip box two font sizes tall. The box sits at pfBottom − gap with upper-right
    /// alignment, unless that would put its lower edge below zero; then it moves to pfTop + gap +
    /// box height with lower-right alignment.
    /// </summary>
    private void fPlaceTip(float pfRight, float pfTop, float pfBottom, float pfGap)
    {
        RectTransform box = (RectTransform)mOSpellTip.transform;
        float fBoxHeight = FontSize * 2f;
        bool bBelow = pfBottom - pfGap - fBoxHeight < 0f;
        // Fonts are applied before preferredWidth is read, so the text is measured with its
        // current settings.
        UWUiFonts.ApplyNow(mOSpellTip);
        RectTransform bounds = box.parent as RectTransform;
        float fNaturalWidth = mOSpellTip.preferredWidth;
        float fShownRight = pfRight;
        if (bounds != null && fNaturalWidth > 0f)
        {
            // Clamps the right edge to at least natural width + gap and at most parent width −
            // gap. For example, natural width 100, gap 4, parent 800 and pfRight 50 give
            // min(max(50, 104), max(104, 796)) = 104.
            fShownRight = Mathf.Min(
                Mathf.Max(pfRight, fNaturalWidth + pfGap),
                Mathf.Max(fNaturalWidth + pfGap, bounds.rect.width - pfGap));
        }
        mOSpellTip.alignment = bBelow ? TextAnchor.LowerRight : TextAnchor.UpperRight;
        box.anchoredPosition = new Vector2(
            fShownRight,
            bBelow ? pfTop + pfGap + fBoxHeight : pfBottom - pfGap);
        box.sizeDelta = new Vector2(600f, fBoxHeight);
    }

    /// <summary>
    /// Returns false without placing anything when no hollow texture is available, so fPlaceSpells
    /// falls back to the strip. Horizontal sizes use scale × 0.8333333, and vertical sizes use
    /// scale alone.
    /// </summary>
    private bool fPlaceInHollow()
    {
        bool bOutline = UWModernClassicPlus.RuneHollowOutline;
        UWArtStamp fArt = UWVersionedTexture.Colours(bOutline ? 1 : 0, 0, 0);
        if (!mOHollowArt.IsCurrent(fArt))
        {
            UWPicture frameCut = UWFrameCutBuilder.BuildSpellHollow(
                mOSession.Data.Textures, bOutline);
            mOHollowArt.Set(fArt, frameCut != null
                ? UWTextureFactory.FromPicture(frameCut, mOSession.Filter,
                    "UWModernActiveSpells hollow") : null);
        }
        Texture2D hollow = mOHollowArt.Texture;
        if (hollow == null)
        {
            return false;
        }
        // With the outline drawn, icon offsets shift by one source pixel on both axes.
        int iBorder = bOutline ? 1 : 0;
        float fScale = fScaleOf(UWModernLayout.ElementEnum.Spells);
        float fSceneStretch = fScale * 0.8333333f;
        float fInset = 4f * miPixelScale;
        float fWidth = hollow.width * fSceneStretch, fHeight = hollow.height * fScale;
        float fRight = Screen.width - fInset;
        UWModernMinimap minimap = UWModernMinimap.Instance;
        if (minimap != null && minimap.ScreenRect.width > 0f)
        {
            fRight = Mathf.Min(fRight, minimap.ScreenRect.xMin - fInset);
        }
        Rect frame = UWModernLayout.Place(UWModernLayout.ElementEnum.Spells,
            new Rect(fRight - fWidth, Screen.height - fInset - fHeight, fWidth, fHeight));
        UWModernLayout.Report(UWModernLayout.ElementEnum.Spells, frame);
        mOHollow.texture = hollow;
        mOHollow.enabled = true;
        mOHollow.rectTransform.anchoredPosition = frame.position;
        mOHollow.rectTransform.sizeDelta = frame.size;
        int col = 0, line = 0;
        for (int i = 0; i < mOSpellIcons.Length; i++)
        {
            RawImage icon = mOSpellIcons[i];
            Texture2D texture = mOSpellTextures[i];
            // Slots at or beyond the SpellX table length are treated as empty.
            if (!icon.enabled || texture == null || i >= UWClassicLayoutUw2.Runes.SpellX.Length)
            {
                mOSpellRects[i] = Rect.zero;
                continue;
            }
            UWFrameCutBuilder.SpellHollowIcon(i, out col, out line);
            Rect fGlyph = new Rect(
                frame.x + (iBorder + col) * fSceneStretch,
                frame.yMax - (iBorder + line + texture.height) * fScale,
                texture.width * fSceneStretch,
                texture.height * fScale);
            mOSpellRects[i] = fGlyph;
            icon.rectTransform.anchoredPosition = fGlyph.position;
            icon.rectTransform.sizeDelta = fGlyph.size;
        }
        string sSpell = HoveredSpell >= 0 ? mOSession.Magic.ActiveSpellText(HoveredSpell) : string.Empty;
        mOSpellTip.enabled = !string.IsNullOrEmpty(sSpell);
        mOSpellTip.text = sSpell;
        mOSpellTip.fontSize = fFontOf(UWModernLayout.ElementEnum.Spells);
        fPlaceTip(frame.xMax, frame.yMax, frame.y, 2f * fScale);
        return true;
    }

    /// <summary>
    /// Returns the lowest slot whose rectangle from the last placement has positive width and
    /// contains the pointer. Returns -1 when no slot matches.
    /// </summary>
    public int SpellAt(Vector2 pOPointer)
    {
        for (int i = 0; i < mOSpellRects.Length; i++)
        {
            if (mOSpellRects[i].width > 0f && mOSpellRects[i].Contains(pOPointer))
                return i;
        }
        return -1;
    }
}
