/*
 * Draws the compass heading and a watched foe's eyes, name and health state on a metal strip that
 * widens to fit the foe's text. Each update first writes the heading text and a box around it. The
 * strip pass then replaces that box with the strip's placed rect, or with an empty rect in the
 * classic frame, where only the eyes are shown in the frame's own spot. The strip's opening eases
 * over a quarter second of unscaled time, and its texture is built from the game's art for each
 * width and cached. The HUD calls AfterCompass after the compass updates, to hide the heading text
 * while the compass takes room.
 */
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;
using Art = UWDataImport.Presentation.UWHudArt;

/// <summary>
///     The heading strip at the bottom centre: the compass heading on its
///     metal, and, while a foe is watched, its eyes, name and state on a
///     strip that opens to fit them.
/// </summary>
public class UWModernHeadingStrip : UWModernPart
{
    /// <summary>
    /// Shares its index with msFoeStates: the clamped foe group picks both the colour and the state
    /// text.
    /// </summary>
    private static readonly Color[] msFoeColours =
    {
        new Color32(120, 210, 110, 255),
        new Color32(230, 200, 90, 255),
        new Color32(230, 90, 70, 255)
    };

    private static readonly string[] msFoeStates =
    {
        "hud.foe.healthy",
        "hud.foe.wounded",
        "hud.foe.critical"
    };

    /// <summary>
    /// Half the open strip's width in art units, from 46 to 100; it is re-measured only when the
    /// strip is fully shut and a foe is lit.
    /// </summary>
    private int miStripOpenHalf = 46;
    private readonly UWArtCache<int> mOStripTextures = new UWArtCache<int>();

    private UnityEngine.UI.Text mOHeading, mOFoeName, mOFoeState;
    private UnityEngine.UI.RawImage mOStrip, mOStripEyes;
    private UWModernFoeEyes mOEyes;

    /// <summary>The strip's opening, 0 shut .. 1 open.</summary>
    private float mfStripOpen;
    private const float FoeFromCentre = 14f;
    private const float StripSeconds = 0.25f;

    public bool IsHovered { get; set; }
    private readonly UWModernCompass mOCompass;

    /// <summary>
    /// Sixteen points clockwise from north, indexed directly by World.CompassStep, which must
    /// therefore lie from 0 to 15.
    /// </summary>
    private static readonly string[] msHeadings =
    { "hud.heading.n", "hud.heading.nne", "hud.heading.ne", "hud.heading.ene",
      "hud.heading.e", "hud.heading.ese", "hud.heading.se", "hud.heading.sse",
      "hud.heading.s", "hud.heading.ssw", "hud.heading.sw", "hud.heading.wsw",
      "hud.heading.w", "hud.heading.wnw", "hud.heading.nw", "hud.heading.nnw" };

    public UWModernHeadingStrip(UWModernHud pOHud, UWModernCompass pOCompass) : base(pOHud) { mOCompass = pOCompass; }

    public override void Build(Transform pORoot)
    {
        mOStrip = UWUiKit.CreateRawImage(pORoot, "Heading strip",
            new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), false);
        UWPixelArtUI.Apply(mOStrip);
        mOStripEyes = UWUiKit.CreateRawImage(pORoot, "Gargoyle eyes",
            new Vector2(0.5f, 1f), new Vector2(0f, 1f), false);
        UWPixelArtUI.Apply(mOStripEyes);
        mOFoeName = UWUiKit.CreateText(pORoot, "Foe", new Vector2(0.5f, 1f), new Vector2(0f, 1f),
            TextAnchor.MiddleLeft, UWModernPalette.HudText, UWModernUi.TextUi, UWUiKit.HudText);
        mOFoeState = UWUiKit.CreateText(pORoot, "Foe state", new Vector2(0.5f, 1f), new Vector2(0f, 1f),
            TextAnchor.MiddleLeft, UWModernPalette.HudText, UWModernUi.TextUi, UWUiKit.HudText);
        mOHeading = UWUiKit.CreateText(pORoot, "Heading", new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
            TextAnchor.MiddleCenter, UWModernPalette.HudText, UWModernUi.TextUi, UWUiKit.HudText);
    }

    public override void OnPixelScale(float pfPixelScale)
    {
        base.OnPixelScale(pfPixelScale);
        float iYOffset = 6f * pfPixelScale;
        int iFontSize = FontSize;

        mOHeading.fontSize = Mathf.RoundToInt(iFontSize * 1.1f);
        ((RectTransform) mOHeading.transform).anchoredPosition = new Vector2(0f, -iYOffset);
        ((RectTransform) mOHeading.transform).sizeDelta = new Vector2(400f, iFontSize * 2f);
    }

    protected override void fUpdate()
    {
        fUpdateHeading();
        fUpdateStrip();
    }

    public void AfterCompass()
    {
        // The heading text shows only while the compass takes no room.
        mOHeading.enabled = mOCompass.ScreenRect.width <= 0f;
    }

    // In the classic frame the strip is hidden, and the gargoyle eyes rest
    // in the frame's own place for them.
    private void fUpdateStripClassic()
    {
        mOStrip.enabled = false;
        mOHeading.enabled = false;
        mOFoeName.enabled = false;
        mOFoeState.enabled = false;
        // An empty rect keeps the heading out of the HUD's pointer test in the classic frame.
        ScreenRect = Rect.zero;

        mOEyes = mOSession.World.FoeEyes;
        Texture2D iPicture = mOEyes.IsLit ? mOEyes.Picture : null;
        mOStripEyes.enabled = iPicture != null;

        if (iPicture == null) { return; }

        Rect iRect = UWModernClassicFrame.EyesRect(iPicture.width, iPicture.height);
        RectTransform iRectTransform = (RectTransform) mOStripEyes.transform;

        mOStripEyes.texture = iPicture;
        mOStripEyes.color = new Color(1f, 1f, 1f, mOEyes.Alpha);
        // The frame's eye rect becomes an offset from the screen's horizontal centre and a
        // distance from the screen height, the same form fUpdateStrip uses for the strip.
        iRectTransform.anchoredPosition = new Vector2(iRect.x - Screen.width * 0.5f,
            -(Screen.height - iRect.yMax));
        iRectTransform.sizeDelta = iRect.size;
    }

    private void fUpdateHeading()
    {
        // With no main camera the heading keeps its last text and box, and the strip still updates
        // after it.
        if (Camera.main == null)
        {
            return;
        }

        int iStep = mOSession.World.CompassStep;
        mOHeading.text = UWText.T(msHeadings[iStep]);

        // At least two font sizes wide plus one font size of padding; e.g. at size 10 a short word
        // still gives a 30-wide box.
        float iBoxWidth = Mathf.Max(mOHeading.preferredWidth, FontSize * 2f) + FontSize;
        float iBoxHeight = FontSize * 1.8f;
        ScreenRect = new Rect((Screen.width - iBoxWidth) * 0.5f,
            Screen.height - 6f * miPixelScale - iBoxHeight,
            iBoxWidth, iBoxHeight);
        mOHeading.color = IsHovered ? UWModernPalette.Gold : UWModernPalette.HudText;
    }

    private void fUpdateStrip()
    {
        if (UWModernClassicFrame.IsActive)
        {
            fUpdateStripClassic();
            return;
        }

        mOEyes = mOSession.World.FoeEyes;
        bool bIsLit = mOEyes.IsLit;
        float fElementScale = UWModernLayout.Scale(UWModernLayout.ElementEnum.Heading);
        float fScale = miPixelScale * fElementScale;

        string sName = bIsLit ? mOEyes.Name : null;
        // Clamped so that any group outside 0 to 2 still picks a colour and state text.
        int iState = Mathf.Clamp(mOEyes.Group, 0, 2);
        mOFoeName.text = sName ?? string.Empty;
        mOFoeName.fontSize = Mathf.Max(9, Mathf.RoundToInt(FontSize * fElementScale));
        mOFoeState.text = UWText.T(msFoeStates[iState]);
        mOFoeState.fontSize = Mathf.Max(9, Mathf.RoundToInt(FontSize * 0.75f * fElementScale));
        mOHeading.fontSize = Mathf.RoundToInt(FontSize * 1.1f * fElementScale);

        // Measured only while fully shut, so the width does not jump during opening or closing.
        // Example: a longest line of 40 units gives 14 + 40 + 6 = 60, while 10 gives 30, which is
        // raised to 46.
        if (bIsLit && mfStripOpen <= 0f)   // the strip's width, from the longest line
        {
            float iLongest = Mathf.Max(mOFoeName.preferredWidth, mOFoeState.preferredWidth) / fScale;
            miStripOpenHalf = Mathf.Clamp(Mathf.CeilToInt(FoeFromCentre + iLongest + 6f), 46, 100);
        }

        // Unscaled time keeps it moving during a pause; going from shut to open takes
        // StripSeconds, 0.25 seconds.
        mfStripOpen = Mathf.MoveTowards(mfStripOpen, bIsLit ? 1f : 0f,
            Time.unscaledDeltaTime / StripSeconds);
        float fOpen = mfStripOpen * mfStripOpen * (3f - 2f * mfStripOpen); // smoothstep; endpoints exact
        // Eases from 44 when shut to twice miStripOpenHalf when open, e.g. 92 with the default 46.
        int iRecessHalfTexels = Mathf.RoundToInt(Mathf.Lerp(44f, 2f * miStripOpenHalf, fOpen));

        // Dividing by 0.8333333 multiplies by 1.2 and turns screen widths into art texels, which
        // the screen sizes below scale back. When shut, 44 gives 53 texels, and a half of 46 gives
        // 55 heading texels; the 52.8 passed below is 44 converted the same way.
        int iSideTexels = Mathf.RoundToInt(iRecessHalfTexels / 0.8333333f);
        int iHeadingTexels = Mathf.RoundToInt(miStripOpenHalf / 0.8333333f);
        bool bTallyWide = mOCompass != null && mOCompass.ScreenRect.width > 0f;
        int iBrandLeft = UWModernHudArt.BrandLeft(iSideTexels, iHeadingTexels);
        // With the compass shown, the brand slides from its centred place to its open place as
        // fOpen goes from 0 to 1.
        if (bTallyWide) { iBrandLeft = Mathf.RoundToInt(Mathf.Lerp((float) Art.BrandCentredLeft(iSideTexels), iBrandLeft, fOpen)); }
        // Packs the side width, heading width and compass flag; heading texels stay at most 120
        // here, below 1000, so each size pair gets its own key.
        int iCacheKey = (iSideTexels * 1000 + iHeadingTexels) * 2 + (bTallyWide ? 1 : 0);
        UWArtStamp iCast = UWVersionedTexture.Colours(0, 0, 0);
        // A strip is built only when this key and stamp miss the cache, so a steady strip reuses
        // one texture.
        if (!mOStripTextures.TryGet(iCacheKey, iCast, out Texture2D iStrip))
        {
            iStrip = mOStripTextures.Set(iCacheKey, iCast, bTallyWide
                ? UWModernHudArt.BuildHeadingStripWithBrandAt(
                    UWModernUi.Data.Textures, iSideTexels, iBrandLeft, UWModernUi.Filter)
                : UWModernHudArt.BuildHeadingStrip(
                    UWModernUi.Data.Textures, iSideTexels, iHeadingTexels, UWModernUi.Filter,
                    Mathf.RoundToInt(52.8f)));
        }

        float iBottomMargin = 4f * miPixelScale;
        float iStripHeight = 24f * fScale;
        float iStripWidth = iSideTexels * fScale * 0.8333333f;
        // Place may move the default centred rect; the centre offset and margin are then read back
        // from its result, so a moved strip carries the heading, eyes and labels with it.
        Rect iRect = UWModernLayout.Place(
            UWModernLayout.ElementEnum.Heading,
            new Rect((Screen.width - iStripWidth) * 0.5f, Screen.height - iBottomMargin - iStripHeight,
                iStripWidth, iStripHeight));
        float iLeft = Mathf.Round(iRect.center.x - Screen.width * 0.5f);
        iBottomMargin = Screen.height - iRect.yMax;
        UWModernLayout.Report(UWModernLayout.ElementEnum.Heading, iRect);

        mOStrip.texture = iStrip;
        mOStrip.enabled = true;
        ((RectTransform) mOStrip.transform).anchoredPosition = new Vector2(iLeft, -iBottomMargin);
        ((RectTransform) mOStrip.transform).sizeDelta = new Vector2(iStripWidth, iStripHeight);
        ((RectTransform) mOHeading.transform).anchoredPosition = new Vector2(iLeft, -iBottomMargin);
        ((RectTransform) mOHeading.transform).sizeDelta = new Vector2(
            44f * fScale, iStripHeight);

        ScreenRect = iRect;

        Texture2D iEyes = bIsLit ? mOEyes.Picture : null;
        int iLeftWing = iBrandLeft + 2;
        // The eyes show only while a lit foe has a picture and the brand's left wing, two texels
        // past iBrandLeft, is at least 4 texels in.
        mOStripEyes.enabled = iEyes != null && iLeftWing >= 4;
        if (mOStripEyes.enabled)
        {
            // The wing's texel offset from the strip centre is scaled like the strip width; the
            // eyes then drop by 3 texels plus their TopInHead.
            mOStripEyes.texture = iEyes;
            mOStripEyes.color = new Color(1f, 1f, 1f, mOEyes.Alpha);
            ((RectTransform) mOStripEyes.transform).anchoredPosition = new Vector2(
                iLeft + (iLeftWing - iSideTexels * 0.5f) * fScale * 0.8333333f,
                -iBottomMargin - (3 + mOEyes.TopInHead) * fScale);
            ((RectTransform) mOStripEyes.transform).sizeDelta =
                new Vector2(iEyes.width * fScale * 0.8333333f, iEyes.height * fScale);
        }

        // The labels fade in only over the last 15% of opening: at 0.925 open their alpha is 0.5
        // times the eyes' alpha, and below 0.85 they are hidden.
        float iNameAlpha = Mathf.InverseLerp(0.85f, 1f, mfStripOpen) * mOEyes.Alpha;
        float iLabelLeft = iLeft + FoeFromCentre * fScale;
        mOFoeName.enabled = iNameAlpha > 0f && !string.IsNullOrEmpty(sName);
        mOFoeState.enabled = mOFoeName.enabled;
        if (mOFoeName.enabled)
        {
            // Both labels span from 14 units out to the strip's half width, e.g. 32 units wide
            // with the default 46.
            mOFoeName.color = UWModernPalette.WithAlpha(UWModernPalette.Text, iNameAlpha);
            ((RectTransform) mOFoeName.transform).anchoredPosition = new Vector2(iLabelLeft, -iBottomMargin - 3f * fScale);
            ((RectTransform) mOFoeName.transform).sizeDelta = new Vector2((miStripOpenHalf - FoeFromCentre) * fScale, 9f * fScale);
            Color iStateColour = msFoeColours[iState];
            iStateColour.a = iNameAlpha;
            mOFoeState.color = iStateColour;
            ((RectTransform) mOFoeState.transform).anchoredPosition = new Vector2(iLabelLeft, -iBottomMargin - 12f * fScale);
            ((RectTransform) mOFoeState.transform).sizeDelta = new Vector2((miStripOpenHalf - FoeFromCentre) * fScale, 8f * fScale);
        }
    }
}
