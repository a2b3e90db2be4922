using UnityEngine;
using UnityEngine.UI;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// The modern compass at the bottom centre: the session's compass at the heading's step, on the
/// classic screen's stone disc with its three move arrows when the disc is switched on.
/// </summary>
public sealed class UWModernCompass : IUWModernPart
{
    private const float BottomMargin = 4f;
    private const float Squeeze = 0.8333333f;

    private RawImage mODisc;
    private RawImage mOCompass;
    private RawImage mOGem;
    private readonly UWVersionedTexture mODiscArt = new UWVersionedTexture();
    private Texture2D mOCompassTexture;
    private int miCompassKey = -1;
    private Rect mODiscRect;
    private float mfScale;

    public Rect ScreenRect { get; private set; }

    public void Build(Transform pORoot)
    {
        mODisc = UWUiKit.CreateRawImage(pORoot, "Compass disc", false);
        UWPixelArtUI.Apply(mODisc);
        mOCompass = UWUiKit.CreateRawImage(pORoot, "Compass", false);
        UWPixelArtUI.Apply(mOCompass);
        mOGem = UWUiKit.CreateRawImage(pORoot, "Compass gem", false);
        UWPixelArtUI.ApplyOriginal(mOGem);
    }

    public void Update(float pfPixelScale)
    {
        IUWModernSession lOSession = UWModernUi.Session;
        bool lbShown = lOSession != null && UWModernUi.Data != null && !UWModernClassicFrame.IsActive
            && UWUserSettingsTable.ModernCompass.Read(UWUserSettings.Data);
        if (!lbShown)
        {
            fHide();
            return;
        }
        bool lbDisc = UWUserSettingsTable.ModernCompassDisc.Read(UWUserSettings.Data);
        int liStep = lOSession.World.CompassStep;
        int liKey = liStep * 2 + (lbDisc ? 1 : 0);
        if (liKey != miCompassKey || mOCompassTexture == null)
        {
            // The session hands over a new texture each time; the old one is ours to let go.
            if (mOCompassTexture != null) Object.Destroy(mOCompassTexture);
            mOCompassTexture = lOSession.Art.Compass(liStep, lbDisc);
            miCompassKey = liKey;
        }
        if (mOCompassTexture == null)
        {
            fHide();
            return;
        }

        mfScale = pfPixelScale * UWModernLayout.Scale(UWModernLayout.ElementEnum.Compass);
        Texture2D lODisc = null;
        if (lbDisc)
        {
            bool lbOutline = UWUserSettingsTable.ModernCompassOutline.Read(UWUserSettings.Data);
            UWArtStamp lOStamp = UWVersionedTexture.Colours(lbOutline ? 1 : 0, 0, 0);
            if (!mODiscArt.IsCurrent(lOStamp))
            {
                UWPicture lOPicture = UWHudArt.BuildCompassDisc(UWModernUi.Data.Textures, lbOutline);
                mODiscArt.Set(lOStamp, lOPicture != null ? UWTextureFactory.FromPicture(lOPicture, UWModernUi.Filter, "Modern compass disc") : null);
            }
            lODisc = mODiscArt.Texture;
        }

        // The disc is the element's box when shown, else the compass itself.
        Texture2D lOBox = lODisc ?? mOCompassTexture;
        float lfWidth = lOBox.width * mfScale * Squeeze;
        float lfHeight = lOBox.height * mfScale;
        Rect lORect = UWModernLayout.Place(UWModernLayout.ElementEnum.Compass,
            new Rect(Mathf.Round((Screen.width - lfWidth) * 0.5f), BottomMargin * pfPixelScale, lfWidth, lfHeight));
        UWModernLayout.Report(UWModernLayout.ElementEnum.Compass, lORect);
        ScreenRect = lORect;
        mODiscRect = lODisc != null ? lORect : Rect.zero;

        mODisc.enabled = lODisc != null;
        if (lODisc != null)
        {
            mODisc.texture = lODisc;
            UWUiKit.SetRect(mODisc.rectTransform, lORect.x, lORect.y, lORect.width, lORect.height);
        }
        mOCompass.texture = mOCompassTexture;
        mOCompass.enabled = true;
        float lfCompassWidth = mOCompassTexture.width * mfScale * Squeeze;
        float lfCompassHeight = mOCompassTexture.height * mfScale;
        if (lODisc != null)
        {
            // On the disc the compass keeps its classic place: both stand on the old screen, the
            // disc's corner at CompassDisc, the compass's at the Compass corner.
            float lfLeft = (UWClassicLayout.Compass.Left - UWCompassDiscBuilder.CompassDiscX) * mfScale * Squeeze;
            float lfTop = (UWClassicLayout.Compass.Top - UWCompassDiscBuilder.CompassDiscY) * mfScale;
            UWUiKit.SetRect(mOCompass.rectTransform, lORect.x + lfLeft, lORect.yMax - lfTop - lfCompassHeight, lfCompassWidth, lfCompassHeight);
        }
        else
        {
            UWUiKit.SetRect(mOCompass.rectTransform, lORect.x, lORect.y, lfCompassWidth, lfCompassHeight);
        }
        fShowGem(lOSession, UWModernLayout.IsGemInCompass ? lORect : Rect.zero);
    }

    // The power gem in the compass's middle, when it stands there.
    private void fShowGem(IUWModernSession pOSession, Rect pORect)
    {
        Texture2D lOGem = pORect.width > 0f ? pOSession.Art.PowerGem : null;
        mOGem.enabled = lOGem != null;
        if (lOGem == null) return;
        mOGem.texture = lOGem;
        float lfWidth = lOGem.width * mfScale * Squeeze, lfHeight = lOGem.height * mfScale;
        UWUiKit.SetRect(mOGem.rectTransform, pORect.center.x - lfWidth * 0.5f, pORect.center.y - lfHeight * 0.5f, lfWidth, lfHeight);
    }

    /// <summary>The move arrow under the point (0 turn left, 1 forward, 2 turn right), or -1; the
    /// arrows are on the disc alone.</summary>
    public int ArrowAt(Vector2 pOPointer)
    {
        if (mODiscRect.width <= 0f || !mODiscRect.Contains(pOPointer) || mfScale <= 0f)
        {
            return -1;
        }
        int liX = Mathf.FloorToInt((pOPointer.x - mODiscRect.x) / (mfScale * Squeeze));
        int liY = Mathf.FloorToInt((mODiscRect.yMax - pOPointer.y) / mfScale);
        return UWHudArt.CompassDiscArrowAt(liX, liY);
    }

    private void fHide()
    {
        ScreenRect = Rect.zero;
        mODiscRect = Rect.zero;
        if (mODisc != null) mODisc.enabled = false;
        if (mOCompass != null) mOCompass.enabled = false;
        if (mOGem != null) mOGem.enabled = false;
    }
}
