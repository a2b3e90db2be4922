using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UWDataImport.UWData;

/// <summary>
/// The full screens drawn on the original's 320 x 200 (the map, character creation, the main
/// menu): their canvas and frame, pictures placed in its pixels, text in the game's fonts and the
/// palette's colours. Also the covers over everything: the black loading cover that stays up
/// across a scene reload, and the flash and the night's black over the view.
/// </summary>
public static class UWScreenUi
{
    /// <summary>Above every screen and menu.</summary>
    public const int CoverSortingOrder = 1000;

    /// <summary>Over the view, under the menus.</summary>
    public const int ViewCoverSortingOrder = 290;

    /// <summary>How long the night's black takes to come and to go.</summary>
    public const float NightFadeSeconds = 0.3f;

    private static readonly List<Canvas> msOScreens = new List<Canvas>();
    private static Cover msOLoading;
    private static Cover msOView;

    /// <summary>Whether one of the full screens is up.</summary>
    public static bool IsScreenMenuOpen
    {
        get
        {
            msOScreens.RemoveAll(lO => lO == null);
            foreach (Canvas lOCanvas in msOScreens)
            {
                if (lOCanvas.gameObject.activeInHierarchy && lOCanvas.enabled) return true;
            }
            return false;
        }
    }

    /// <summary>
    /// A full screen's canvas over black, and in it the 320 x 200 frame its pictures are placed in
    /// (pixels from the top left).
    /// </summary>
    public static Canvas CreateCanvas(Transform pOParent, string psName, int piSortingOrder, out RectTransform pOFrame)
    {
        Canvas lOCanvas = UWUiKit.CreateClassicCanvas(pOParent, psName, piSortingOrder);
        UWUiKit.CreateBackdrop(lOCanvas.transform, "Black", Color.black);
        pOFrame = UWUiKit.CreateClassicFrame(lOCanvas.transform, "Frame");
        msOScreens.Add(lOCanvas);
        return lOCanvas;
    }

    /// <summary>Puts an image's top left corner at a pixel of its frame.</summary>
    public static void Place(RawImage pOImage, int piLeft, int piTop)
    {
        RectTransform lORect = pOImage.rectTransform;
        lORect.anchorMin = UWUiKit.TopLeft;
        lORect.anchorMax = UWUiKit.TopLeft;
        lORect.pivot = UWUiKit.TopLeft;
        lORect.anchoredPosition = new Vector2(piLeft, -piTop);
    }

    /// <summary>Shows a picture at its own size; no picture hides the image.</summary>
    public static void SetTexture(RawImage pOImage, Texture2D pOTexture)
    {
        if (pOImage == null) return;
        pOImage.texture = pOTexture;
        pOImage.enabled = pOTexture != null;
        if (pOTexture != null)
        {
            pOImage.rectTransform.sizeDelta = new Vector2(pOTexture.width, pOTexture.height);
        }
    }

    /// <summary>One line of text in the game's font, drawn into the image at its pixel size.</summary>
    public static void SetText(RawImage pOImage, UWFont pOFont, string psText, Color32 pOColour, int piWidth, bool pbCentred)
    {
        UWTextLabel.Get(pOImage).SetLine(pOFont, psText, piWidth, pOColour, pbCentred, FilterMode.Point, FontStyle.Normal, 0f);
    }

    /// <summary>Where an image stands on the screen, in screen pixels; empty while it is not shown.</summary>
    public static Rect ScreenRectOf(RawImage pOImage)
    {
        if (pOImage == null || !pOImage.isActiveAndEnabled) return Rect.zero;
        Vector3[] laCorners = new Vector3[4];
        pOImage.rectTransform.GetWorldCorners(laCorners);
        return Rect.MinMaxRect(laCorners[0].x, laCorners[0].y, laCorners[2].x, laCorners[2].y);
    }

    /// <summary>A colour of one of the game's palettes.</summary>
    public static Color32 GetColour(UWPalettes pOPalettes, int piPalette, int piIndex)
    {
        return UWUiKit.Colour(pOPalettes.GetPalette(piPalette).GetUWColor(piIndex & 0xFF));
    }

    /// <summary>A picture of the game's files as a texture; null when there is none.</summary>
    public static Texture2D BuildTexture(UWTextures pOTextures, UWTexture.TextureTypes peType, int piIndex, FilterMode peFilter, bool pbZeroClear)
    {
        UWTexture lOTexture = pOTextures != null ? pOTextures.Find(peType, piIndex) : null;
        return BuildTexture(lOTexture, peFilter, pbZeroClear);
    }

    /// <summary>
    /// A picture as a texture, every pixel opaque but those of index 0 when pbZeroClear is set and
    /// those of piClearIndex (a background drawn in a colour of its own).
    /// </summary>
    public static Texture2D BuildTexture(UWTexture pOTexture, FilterMode peFilter, bool pbZeroClear, int piClearIndex = -1)
    {
        if (pOTexture == null || pOTexture.Width <= 0 || pOTexture.Height <= 0) return null;
        byte[] lyRgba = UWDataImport.Presentation.UWUploadPixels.FromTextureWhole(pOTexture, UWColourVision.Filter, pbZeroClear);
        byte[] lyIndices = pOTexture.PaletteIndices;
        if (piClearIndex >= 0 && lyIndices != null)
        {
            int liWidth = pOTexture.Width;
            int liHeight = pOTexture.Height;
            for (int liAt = 0; liAt < lyIndices.Length && liAt < liWidth * liHeight; liAt++)
            {
                if (lyIndices[liAt] != piClearIndex) continue;
                // The indices run top down, the pixels bottom up.
                int liRow = liHeight - 1 - liAt / liWidth;
                lyRgba[(liRow * liWidth + liAt % liWidth) * 4 + 3] = 0;
            }
        }
        return UWTextureFactory.Upload(lyRgba, pOTexture.Width, pOTexture.Height, peFilter, TextureWrapMode.Clamp,
            "Screen " + pOTexture.TextureType + " " + pOTexture.Index);
    }

    /// <summary>A picture of the game's files with index 0 clear, at point filtering.</summary>
    public static Texture2D BuildPicture(UWTextures pOTextures, UWTexture.TextureTypes peType, int piIndex)
    {
        return BuildTexture(pOTextures, peType, piIndex, FilterMode.Point, true);
    }

    /// <summary>An object's picture, as the pack shows it.</summary>
    public static Texture2D BuildObjectPicture(UWTextures pOTextures, int piObjectId)
    {
        return BuildPicture(pOTextures, UWTexture.TextureTypes.OBJECTS, piObjectId);
    }

    // ---- the loading cover ----

    public static bool IsLoadingCoverShown
    {
        get { return msOLoading != null && msOLoading.gameObject.activeSelf; }
    }

    /// <summary>Raises the black cover over the whole screen; it stays up across a scene reload.</summary>
    public static void ShowLoadingCover()
    {
        SetLoadingCoverAlpha(1f);
    }

    public static void HideLoadingCover()
    {
        if (msOLoading != null)
        {
            msOLoading.gameObject.SetActive(false);
        }
    }

    /// <summary>The cover at a strength between clear (0) and black (1); it stays up while above 0.</summary>
    public static void SetLoadingCoverAlpha(float pfAlpha)
    {
        float lfAlpha = Mathf.Clamp01(pfAlpha);
        if (lfAlpha <= 0f)
        {
            HideLoadingCover();
            return;
        }
        if (msOLoading == null)
        {
            msOLoading = fMakeCover("UW Loading Cover", CoverSortingOrder, true);
        }
        msOLoading.gameObject.SetActive(true);
        msOLoading.Image.color = new Color(0f, 0f, 0f, lfAlpha);
    }

    // ---- the flash and the night over the view ----

    /// <summary>Fills the view with a palette colour for a while; a new flash takes the rest of the old one's time.</summary>
    public static void Flash(UWDataImport.DataImport pOData, int piPaletteColour, float pfSeconds)
    {
        if (pfSeconds <= 0f || pOData == null || pOData.Palettes == null) return;
        Cover lOView = fViewCover();
        lOView.Begin(GetColour(pOData.Palettes, 0, piPaletteColour), pfSeconds, 0f);
    }

    /// <summary>Blacks the view out for a while, fading in and out.</summary>
    public static void ShowNightBlack(float pfSeconds)
    {
        Cover lOView = fViewCover();
        lOView.Begin(Color.black, pfSeconds + 2f * NightFadeSeconds, NightFadeSeconds);
    }

    private static Cover fViewCover()
    {
        if (msOView == null)
        {
            msOView = fMakeCover("UW View Cover", ViewCoverSortingOrder, false);
        }
        return msOView;
    }

    private static Cover fMakeCover(string psName, int piSortingOrder, bool pbKept)
    {
        GameObject lORoot = new GameObject(psName);
        if (pbKept)
        {
            Object.DontDestroyOnLoad(lORoot);
        }
        Canvas lOCanvas = UWUiKit.CreateOverlayCanvas(lORoot.transform, psName, piSortingOrder);
        Image lOImage = UWUiKit.CreateBackdrop(lOCanvas.transform, "Cover", Color.black);
        Cover lOCover = lORoot.AddComponent<Cover>();
        lOCover.Image = lOImage;
        lOCover.FollowsView = !pbKept;
        lORoot.SetActive(pbKept);
        return lOCover;
    }

    /// <summary>A cover's clock: a timed colour over the view, faded at both ends.</summary>
    public sealed class Cover : MonoBehaviour
    {
        public Image Image;
        public bool FollowsView;
        private Color mOColour;
        private float mfTotal;
        private float mfLeft;
        private float mfFade;

        public void Begin(Color pOColour, float pfSeconds, float pfFade)
        {
            mOColour = pOColour;
            mfTotal = pfSeconds;
            mfLeft = pfSeconds;
            mfFade = pfFade;
            gameObject.SetActive(true);
            fApply();
        }

        private void Update()
        {
            if (!FollowsView || mfTotal <= 0f) return;
            mfLeft -= Time.unscaledDeltaTime;
            if (mfLeft <= 0f)
            {
                mfTotal = 0f;
                gameObject.SetActive(false);
                return;
            }
            fApply();
        }

        private void fApply()
        {
            // Over the view only: the classic frame keeps its look around it.
            Camera lOCamera = Camera.main;
            RectTransform lORect = Image.rectTransform;
            Rect lOView = lOCamera != null ? lOCamera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height);
            lORect.anchorMin = Vector2.zero;
            lORect.anchorMax = Vector2.zero;
            lORect.pivot = Vector2.zero;
            lORect.anchoredPosition = lOView.position;
            lORect.sizeDelta = lOView.size;
            float lfAlpha = mfFade > 0f ? Mathf.Clamp01(Mathf.Min(mfLeft, mfTotal - mfLeft) / mfFade) : 1f;
            Image.color = new Color(mOColour.r, mOColour.g, mOColour.b, lfAlpha);
        }
    }
}
