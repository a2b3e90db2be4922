/*
 * Lays out the vitals panel: a shelf image with the health flask, mana flask and power gem on it,
 * plus value labels such as "12/30" under each flask. Each update first refreshes the shelf art
 * and masks whenever the gem mode changes, then handles flask clicks, then computes the shelf rect
 * and places the flasks, gem and labels from the shelf layout. When the flasks are apart, each
 * flask is placed as its own layout element with its own label. The gem can sit on the shelf,
 * stand apart on an optional stand, or be hidden here while shown with the compass. Horizontal
 * extents are scaled by a further 0.8333333 throughout, and vertical ones are not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The shelf behind the vitals flasks and power gem, their values, and clicks on the flasks.</summary>
public class UWModernVitals : UWModernPart
{
    /// <summary>
    /// Gap in art pixels, multiplied by the element scale for the shelf and by miPixelScale for the
    /// apart gem.
    /// </summary>
    public const int ShelfMargin = 4;

    public UWModernVitals(UWModernHud pOHud) : base(pOHud) { }

    private RawImage mOHealthFlask;
    private RawImage mOManaFlask;
    private RawImage mOPowerGem;
    private RawImage mOShelf;
    private UWModernHudArt.ShelfLayout mOShelfLayout;
    /// <summary>
    /// Shelf texture, tagged with the gem-mode key built in fEnsureArt so it can tell when a
    /// rebuild is due.
    /// </summary>
    private readonly UWVersionedTexture mOShelfArt = new UWVersionedTexture();
    /// <summary>
    /// Masked copies made with the free-flask mask, kept apart from mOKeyed because one source
    /// sprite can be masked with both masks.
    /// </summary>
    private readonly Dictionary<Texture2D, Texture2D> mOKeyedFree = new Dictionary<Texture2D, Texture2D>();
    private readonly Dictionary<Texture2D, Texture2D> mOKeyed = new Dictionary<Texture2D, Texture2D>();
    /// <summary>
    /// Masks and layout values come from the last BuildVitalsArt call and are replaced together
    /// whenever the gem mode changes.
    /// </summary>
    private bool[] mbFlaskMask;
    private bool[] mbGemMask;
    private bool[] mbFreeFlaskMask;

    // Stand support for the apart gem.
    private RawImage mOGemStand;
    private Texture2D mOGemStandTexture;
    /// <summary>
    /// Art-pixel position of the gem on the stand texture, applied the same way as shelf positions
    /// in fPlaceOnShelf.
    /// </summary>
    private Vector2Int mOGemOnStand;
    /// <summary>
    /// Snapshot of the layout gem mode, taken only when fEnsureArt rebuilds the art.
    /// </summary>
    private bool mbGemApart;
    private bool mbGemInCompass;

    private Text mOHealthText;
    private Text mOManaText;

    public override void Build(Transform pORoot)
    {
        // The stand is only enabled when the gem is apart and a stand texture exists.
        mOShelf = UWUiKit.CreateRawImage(pORoot, "Shelf", Vector2.zero, Vector2.zero);
        mOGemStand = UWUiKit.CreateRawImage(pORoot, "Power gem stand", Vector2.zero, Vector2.zero);
        UWPixelArtUI.Apply(mOGemStand);
    }

    /// <summary>
    /// Creates the flasks, the power gem and the value labels under the given root.
    /// </summary>
    public void BuildFlasks(Transform pORoot)
    {
        // Created after Build, which must run first because mOShelf is configured below. Within
        // one parent, Unity UI draws later siblings on top.
        mOHealthFlask = UWUiKit.CreateRawImage(pORoot, "Vitality", Vector2.zero, Vector2.zero);
        mOPowerGem = UWUiKit.CreateRawImage(pORoot, "Power gem", Vector2.zero, Vector2.zero);
        mOManaFlask = UWUiKit.CreateRawImage(pORoot, "Mana", Vector2.zero, Vector2.zero);
        UWPixelArtUI.Apply(mOShelf);
        UWPixelArtUI.ApplyOriginal(mOHealthFlask);
        UWPixelArtUI.ApplyOriginal(mOPowerGem);
        UWPixelArtUI.ApplyOriginal(mOManaFlask);

        // Numbers alongside the flask levels.
        mOHealthText = UWUiKit.CreateText(pORoot, "Vitality value", Vector2.zero, new Vector2(0.5f, 0f),
            TextAnchor.LowerCenter, UWModernPalette.HudText,
            mOSession.TextUi, UWUiKit.HudText);
        mOManaText = UWUiKit.CreateText(pORoot, "Mana value", Vector2.zero, new Vector2(0.5f, 0f),
            TextAnchor.LowerCenter, UWModernPalette.HudText,
            mOSession.TextUi, UWUiKit.HudText);
    }

    /// <summary>
    /// The labels are created in BuildFlasks, so this relies on BuildFlasks having run before any
    /// pixel-scale change.
    /// </summary>
    public override void OnPixelScale(float pfPixelScale)
    {
        base.OnPixelScale(pfPixelScale);
        int liFont = FontSize;
        mOHealthText.fontSize = liFont;
        mOManaText.fontSize = liFont;
    }

    /// <summary>Frees the shelf and keyed textures.</summary>
    public void Release()
    {
        // Masked textures are owned by this class. Unmasked sources are never stored in the
        // caches, so they are not destroyed here.
        mOShelfArt.Release();
        foreach (Texture2D loTexture in mOKeyed.Values) UnityEngine.Object.Destroy(loTexture);
        foreach (Texture2D loTexture in mOKeyedFree.Values) UnityEngine.Object.Destroy(loTexture);
    }

    protected override void fUpdate()
    {
        // Art and masks are refreshed before anything reads mOShelfLayout. The click test uses the
        // image rects left by the previous frame's placement.
        fEnsureArt();
        fClickFlask();
        float lfScale = fScaleOf(UWModernLayout.ElementEnum.Vitals);
        // For example, a scale of 2 gives an 8-unit margin.
        float lfMargin = ShelfMargin * lfScale;
        UWModernHudArt.ShelfLayout loLayout = mOShelfLayout;

        // The default rect leaves room for the value labels under the shelf.
        int liFont = fFontOf(UWModernLayout.ElementEnum.Vitals);
        float lfFloor = liFont * 1.5f;
        // Example: a 100×40 layout at scale 2 with font 12 gives 166.67 wide and (41×2)+18 = 100
        // high. The extra row plus 1.5 font heights hold the labels.
        Rect loDefault = new Rect(lfMargin, lfMargin, loLayout.Width * lfScale * 0.8333333f,
            (loLayout.Height + 1) * lfScale + lfFloor);

        // Sit just to the right of the rune panel when the two would overlap.
        UWModernRunePanel loRunes = UWModernRunePanel.Instance;
        // A zero-width rune rect is treated as not laid out yet. Only x moves, so the shelf keeps
        // its vertical position.
        if (loRunes != null && loRunes.ScreenRect.width > 0f && loRunes.ScreenRect.Overlaps(loDefault))
        {
            loDefault.x = Mathf.Round(loRunes.ScreenRect.xMax + lfMargin);
        }

        // The layout may replace the default with a user-placed rect. Everything below works from
        // its position.
        Rect loRect = UWModernLayout.Place(UWModernLayout.ElementEnum.Vitals, loDefault);
        Vector2 loOrigin = loRect.position;

        // The shelf reports its bounds only while the flasks sit on it.
        bool lbApart = UWModernLayout.IsFlasksApart;
        // The default rect is still computed while apart, because it supplies the base positions
        // for the apart flasks.
        if (!lbApart) UWModernLayout.Report(UWModernLayout.ElementEnum.Vitals, loRect);
        mOShelf.texture = mOShelfArt.Texture;
        // The shelf image excludes the label floor and the extra row, so it is smaller than the
        // reported rect.
        mOShelf.enabled = mOShelfArt.Texture != null && !lbApart;
        RectTransform loSelfRect = (RectTransform)mOShelf.transform;
        loSelfRect.anchoredPosition = loOrigin;
        loSelfRect.sizeDelta = new Vector2(loLayout.Width * lfScale * 0.8333333f,
            loLayout.Height * lfScale);

        // Apart defaults put each flask at its shelf x offset on the shelf's top row.
        // fUpdateFlaskApart then lets the layout override them.
        if (lbApart)
        {
            // Each flask is placed and sized as its own element.
            fUpdateFlaskApart(UWModernLayout.ElementEnum.HealthFlask, mOHealthFlask,
                mOSession.Art.HealthFlask, mOHealthText,
                mOSession.Character.HitPoints + "/" + mOSession.Character.MaxHitPoints,
                new Vector2(loOrigin.x + loLayout.HealthFlask.x * lfScale * 0.8333333f, loOrigin.y));
            fUpdateFlaskApart(UWModernLayout.ElementEnum.ManaFlask, mOManaFlask,
                mOSession.Art.ManaFlask, mOManaText,
                mOSession.Character.Mana + "/" + mOSession.Character.MaxMana,
                new Vector2(loOrigin.x + loLayout.ManaFlask.x * lfScale * 0.8333333f, loOrigin.y));
        }
        else
        {
            // On the shelf, both flasks share the shelf flask mask and the default cache.
            fPlaceOnShelf(mOHealthFlask, fKeyed(mOSession.Art.HealthFlask, mbFlaskMask),
                loLayout.HealthFlask, loOrigin, lfScale);
            fPlaceOnShelf(mOManaFlask, fKeyed(mOSession.Art.ManaFlask, mbFlaskMask),
                loLayout.ManaFlask, loOrigin, lfScale);
        }

        // The gem mode comes from the snapshot taken in fEnsureArt, not from the live layout
        // flags.
        if (mbGemInCompass)
        {
            // The gem is shown with the compass; nothing belongs in this panel.
            mOGemStand.enabled = false;
            mOPowerGem.enabled = false;
        }
        else if (mbGemApart)
        {
            fUpdateGemStand(loRect);
        }
        else
        {
            mOGemStand.enabled = false;
            fPlaceOnShelf(mOPowerGem, fKeyed(mOSession.Art.PowerGem, mbGemMask),
                loLayout.Gem, loOrigin, lfScale);
        }

        // Apart, each flask has already placed its own value.
        if (lbApart) return;
        // Re-enabled every frame, because the apart path may have disabled them. Unlike the apart
        // path, the shelf labels are not hidden in classic view.
        mOHealthText.enabled = true;
        mOManaText.enabled = true;
        mOHealthText.fontSize = liFont;
        mOManaText.fontSize = liFont;
        // The labels sit one scaled row below the shelf image, inside the floor reserved in the
        // default rect.
        float lfTextY = loOrigin.y + (loLayout.Height + 1) * lfScale;
        // Centred on the flask: x 10 with width 16 at scale 2 gives (10+8)×2×0.8333 = 30 past the
        // origin. A missing texture counts as width 0.
        float lfHealthX = loOrigin.x + (loLayout.HealthFlask.x + fWidth(mOSession.Art.HealthFlask) * 0.5f) * lfScale * 0.8333333f;
        float lfManaX = loOrigin.x + (loLayout.ManaFlask.x + fWidth(mOSession.Art.ManaFlask) * 0.5f) * lfScale * 0.8333333f;
        mOHealthText.text = mOSession.Character.HitPoints + "/" + mOSession.Character.MaxHitPoints;
        mOManaText.text = mOSession.Character.Mana + "/" + mOSession.Character.MaxMana;
        ((RectTransform)mOHealthText.transform).anchoredPosition = new Vector2(lfHealthX, lfTextY);
        ((RectTransform)mOHealthText.transform).sizeDelta = new Vector2(120f, mOHealthText.fontSize * 1.5f);
        ((RectTransform)mOManaText.transform).anchoredPosition = new Vector2(lfManaX, lfTextY);
        ((RectTransform)mOManaText.transform).sizeDelta = new Vector2(120f, mOManaText.fontSize * 1.5f);
    }

    /// <summary>A click on a flask describes it, when the pointer is free and nothing is
    /// held on the cursor.</summary>
    private void fClickFlask()
    {
        // Clicks are ignored unless the pointer is free, a mouse exists, and no menu, text entry,
        // held panel or missing session is in the way.
        if (mOScheme == null || !mOScheme.IsPointerFree || !UWPointer.HasMouse
            || UWModernUi.IsMenuOpen || UWControls.IsTextEntryActive || UWModernPointer.PanelsHeld
            || UWModernUi.Session == null)
        {
            return;
        }

        UWControls loControls = mOScheme.Controls;
        if (loControls == null) return;
        if (!loControls.Player.CursorDrag.WasPressedThisFrame()) return;
        if (UWModernUi.Inventory != null && UWModernUi.Inventory.CursorItem != null) return; // drops/swaps take priority
        Vector2 loPointer = UWPointer.Position;
        if (UWModernBags.Instance != null && UWModernBags.Instance.IsOverWindow(loPointer)) return;

        // If the rects overlap, the health flask is tested first and wins.
        if (fIsOver(mOHealthFlask, loPointer))
        {
            mOSession.Character.DescribeFlask(UWDataImport.UWData.UWClickRules.FlaskPart.Brim);
        }
        else if (fIsOver(mOManaFlask, loPointer))
        {
            mOSession.Character.DescribeFlask(UWDataImport.UWData.UWClickRules.FlaskPart.Column);
        }
    }

    /// <summary>Whether the pointer lies inside an enabled image's rect.</summary>
    private static bool fIsOver(RawImage pOImage, Vector2 pOPointer)
    {
        // A disabled image never counts, so hidden flasks, for example when apart with no texture,
        // take no clicks.
        return pOImage != null && pOImage.enabled && pOImage.isActiveAndEnabled
            && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)pOImage.transform,
                pOPointer, null);
    }

    /// <summary>
    /// An apart flask: placed as its own element with its free-flask mask, its value
    /// shown above it.
    /// </summary>
    private void fUpdateFlaskApart(UWModernLayout.ElementEnum peElement, RawImage pOImage,
        Texture2D pOSource, Text pOText, string psValue, Vector2 pODefault)
    {
        // A missing source returns null, which hides both the flask and its label.
        Texture2D loTexture = fKeyed(pOSource, mbFreeFlaskMask, mOKeyedFree);
        if (loTexture == null)
        {
            pOImage.enabled = false;
            pOText.enabled = false;
            return;
        }
        float lfScale = fScaleOf(peElement);
        int liFont = fFontOf(peElement);
        float lfWidth = loTexture.width * lfScale * 0.8333333f;
        float lfHeight = loTexture.height * lfScale;

        // The reported rect includes room for the label: for example, a 20-high texture at scale 2
        // with font 12 gives 40 + 2 + 18 = 60.
        Rect loRect = fPlaceAndReport(peElement, new Rect(pODefault.x, pODefault.y, lfWidth, lfHeight + lfScale + liFont * 1.5f));
        pOImage.texture = loTexture;
        pOImage.enabled = true;
        RectTransform loRectT = (RectTransform)pOImage.transform;
        loRectT.anchoredPosition = loRect.position;
        loRectT.sizeDelta = new Vector2(lfWidth, lfHeight);

        pOText.enabled = !UWModernClassicFrame.IsActive; // hidden in classic view
        pOText.fontSize = liFont;
        pOText.text = psValue;
        ((RectTransform)pOText.transform).anchoredPosition =
            new Vector2(loRect.center.x, loRect.y + lfHeight + lfScale);
        ((RectTransform)pOText.transform).sizeDelta = new Vector2(120f, liFont * 1.5f);
    }

    /// <summary>
    /// The apart gem on its stand, placed beside the vitals. Without a stand texture the gem
    /// is placed alone.
    /// </summary>
    private void fUpdateGemStand(Rect pOVitals)
    {
        // With no stand texture, the gem falls back to the standalone placement.
        if (mOGemStandTexture == null)
        {
            fUpdateGemAlone(pOVitals);
            return;
        }
        float lfScale = fScaleOf(UWModernLayout.ElementEnum.PowerGem);
        // Uses miPixelScale rather than the gem's element scale, so the gap is independent of the
        // gem's own scale.
        float lfX = pOVitals.xMax + ShelfMargin * miPixelScale;
        float lfWidth = mOGemStandTexture.width * lfScale * 0.8333333f;
        float lfHeight = mOGemStandTexture.height * lfScale;
        // The stand, not the gem, is placed and reported as the PowerGem element, so its rect is
        // what the user can move.
        Rect loRect = fPlaceAndReport(UWModernLayout.ElementEnum.PowerGem, new Rect(lfX, pOVitals.y, lfWidth, lfHeight));
        mOGemStand.texture = mOGemStandTexture;
        mOGemStand.enabled = true;
        RectTransform loStandRect = (RectTransform)mOGemStand.transform;
        loStandRect.anchoredPosition = loRect.position;
        loStandRect.sizeDelta = loRect.size;

        // The stand stays visible even when there is no gem texture.
        Texture2D loTexture = fKeyed(mOSession.Art.PowerGem, mbGemMask);
        if (loTexture == null)
        {
            mOPowerGem.enabled = false;
            return;
        }
        mOPowerGem.texture = loTexture;
        mOPowerGem.enabled = true;
        RectTransform loRectT = (RectTransform)mOPowerGem.transform;
        // Same convention as fPlaceOnShelf, but with the stand's height: a 30-high stand, gem y 4
        // and 10-high gem at scale 2 give (30−4−10)×2 = 32 below the stand top.
        loRectT.anchoredPosition = new Vector2(
            loRect.x + mOGemOnStand.x * lfScale * 0.8333333f,
            loRect.y + (mOGemStandTexture.height - mOGemOnStand.y - loTexture.height) * lfScale);
        loRectT.sizeDelta = new Vector2(loTexture.width * lfScale * 0.8333333f, loTexture.height * lfScale);
    }

    /// <summary>The apart gem with no stand: at its own size, immediately beside the
    /// vitals.</summary>
    private void fUpdateGemAlone(Rect pOVitals)
    {
        mOGemStand.enabled = false;
        // The stand is hidden here, so it never shows without being placed.
        Texture2D loTexture = fKeyed(mOSession.Art.PowerGem, mbGemMask);
        if (loTexture == null)
        {
            mOPowerGem.enabled = false;
            return;
        }
        float lfScale = fScaleOf(UWModernLayout.ElementEnum.PowerGem);
        // Defaults to the right of the vitals rect at the gem's own scaled size. The layout may
        // override this.
        Rect loRect = fPlaceAndReport(UWModernLayout.ElementEnum.PowerGem, new Rect(
            pOVitals.xMax + ShelfMargin * miPixelScale, pOVitals.y,
            loTexture.width * lfScale * 0.8333333f, loTexture.height * lfScale));
        mOPowerGem.texture = loTexture;
        mOPowerGem.enabled = true;
        RectTransform loRectT = (RectTransform)mOPowerGem.transform;
        loRectT.anchoredPosition = loRect.position;
        loRectT.sizeDelta = loRect.size;
    }

    private void fEnsureArt()
    {
        // The key is 0–3, apart adding 1 and in-compass adding 2, so each of the four combinations
        // gets distinct shelf art.
        bool lbApart = UWModernLayout.IsGemApart;
        bool lbInCompass = UWModernLayout.IsGemInCompass;

        // The shelf art is rebuilt, with the stand and masks, whenever the gem mode changes.
        if (mOShelfArt.IsCurrent(UWVersionedTexture.Colours((lbApart ? 1 : 0) + (lbInCompass ? 2 : 0))))
        {
            return;
        }
        // Any change in the key falls through to a full rebuild.
        mbGemApart = lbApart;
        mbGemInCompass = lbInCompass;
        // Old masked textures are destroyed and dropped because they were made with masks that are
        // about to be replaced.
        if (mOGemStandTexture != null) UnityEngine.Object.Destroy(mOGemStandTexture);
        foreach (Texture2D loTexture in mOKeyed.Values) UnityEngine.Object.Destroy(loTexture);
        mOKeyed.Clear();
        foreach (Texture2D loTexture in mOKeyedFree.Values) UnityEngine.Object.Destroy(loTexture);
        mOKeyedFree.Clear();
        // The art builder only receives whether the gem is off the shelf. Apart and in-compass
        // both pass true.
        UWModernVitalsArt loArt = mOSession.Art.BuildVitalsArt(mbGemApart || mbGemInCompass);
        // Stored under the same key IsCurrent checks, so the next call returns early until the
        // mode changes again.
        mOShelfArt.Set(UWVersionedTexture.Colours((lbApart ? 1 : 0) + (lbInCompass ? 2 : 0)), loArt.Shelf);
        mOShelfLayout = loArt.Layout;
        mOGemStandTexture = loArt.GemStand;
        mOGemOnStand = loArt.GemOnStand;
        mbFlaskMask = loArt.FlaskMask;
        mbFreeFlaskMask = loArt.FreeFlaskMask;
        mbGemMask = loArt.GemMask;
    }

    /// <summary>Each sprite masked once and cached (UWTextureFactory applies the mask).</summary>
    private Texture2D fKeyed(Texture2D pOSource, bool[] pbMask,
        Dictionary<Texture2D, Texture2D> pOCache = null)
    {
        // With a null mask the source is returned unchanged and uncached, and callers draw the
        // original sprite.
        if (pOSource == null) return null;
        if (pbMask == null) return pOSource;
        // Callers that pass no cache share mOKeyed. The apart flasks pass mOKeyedFree.
        Dictionary<Texture2D, Texture2D> loCache = pOCache ?? mOKeyed;
        if (loCache.TryGetValue(pOSource, out Texture2D loKeyed) && loKeyed != null) return loKeyed;
        // Bounded: clear past budget.
        if (loCache.Count > 256)
        {
            // Checked only on a cache miss: once more than 256 entries exist, every cached texture
            // is destroyed and the cache starts over before the new entry is added.
            foreach (Texture2D loTexture in loCache.Values) UnityEngine.Object.Destroy(loTexture);
            loCache.Clear();
        }
        // The result is keyed by source texture only, so the same source must always use the same
        // mask within one cache.
        loKeyed = UWTextureFactory.ApplyMask(pOSource, pbMask);
        loCache[pOSource] = loKeyed;
        return loKeyed;
    }

    private void fPlaceOnShelf(RawImage pOImage, Texture2D pOTexture, Vector2Int pOAt, Vector2 pOOrigin, float liScale)
    {
        if (pOTexture == null)
        {
            pOImage.enabled = false;
            return;
        }
        pOImage.texture = pOTexture;
        pOImage.enabled = true;
        // y counts from the shelf's far edge: layout height 40, sprite y 5 and 20-high texture at
        // scale 2 give (40−5−20)×2 = 30 from the origin.
        RectTransform loRect = (RectTransform)pOImage.transform;
        loRect.anchoredPosition = new Vector2(
            pOOrigin.x + pOAt.x * liScale * 0.8333333f,
            pOOrigin.y + (mOShelfLayout.Height - pOAt.y - pOTexture.height) * liScale);
        loRect.sizeDelta = new Vector2(pOTexture.width * liScale * 0.8333333f,
            pOTexture.height * liScale);
    }

    /// <summary>
    /// Returns 0 for a null texture, so label positioning does not throw when a flask sprite is
    /// missing.
    /// </summary>
    private static float fWidth(Texture2D pOTexture) => pOTexture != null ? pOTexture.width : 0;
}
