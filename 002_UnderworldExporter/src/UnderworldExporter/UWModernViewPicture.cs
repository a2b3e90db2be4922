/*
 * Shows the current view picture from the session art in a leather frame centred on the screen.
 * The canvas, frame and picture images are created on the first update that has a sprite, and they
 * are hidden when there is none. The frame texture is rebuilt only when its size stamp is not
 * current. Frame and picture sizes share the same horizontal squeeze, so the border stays even.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnderworldExporter
{
    public class UWModernViewPicture : UWModernPart
    {
        private Canvas mOPictureCanvas;
        private RawImage mOPictureFrame;
        private Image mOPicture;
        private readonly UWVersionedTexture mOPictureFrameTexture = new UWVersionedTexture();

        private const int PictureBorder = 3;

        public UWModernViewPicture(UWModernHud pOHud)
            : base(pOHud)
        {
        }

        /// <summary>
        /// Kept from Build so the canvas can be made later, on the first update that has a picture.
        /// </summary>
        private Transform mORoot;

        public override void Build(Transform pORoot)
        {
            mORoot = pORoot;
        }

        protected override void fUpdate()
        {
            Sprite loSprite = mOSession != null ? mOSession.Art.ViewPicture : null;
            // With no sprite, the canvas is disabled if it exists, and nothing is created.
            if (loSprite == null)
            {
                if (mOPictureCanvas != null)
                    mOPictureCanvas.enabled = false;
                return;
            }

            // This runs once: later updates reuse these objects and only resize them.
            if (mOPictureCanvas == null)
            {
                mOPictureCanvas = UWUiKit.CreateLayerCanvas(mORoot, "View picture", UWUiSorting.ModernViewPicture);
                UWUiKit.Stretch((RectTransform)mOPictureCanvas.transform);

                mOPictureFrame = UWUiKit.CreateRawImage(mOPictureCanvas.transform, "Leather",
                                                        Vector2.zero, Vector2.zero, false);
                UWPixelArtUI.Apply(mOPictureFrame);
                mOPictureFrame.enabled = true;

                mOPicture = UWUiKit.CreateImage(mOPictureCanvas.transform, "Picture",
                                                Vector2.zero, Vector2.zero, Color.white);
            }

            mOPictureCanvas.enabled = true;
            float lfScale = miPixelScale;
            Vector2 loSize = loSprite.rect.size;

            // Frame: original border sizes, in ORIGINAL pixels
            int liFrameWidth = Mathf.RoundToInt(loSize.x * 0.8333333f)
                               + (PictureBorder + 1) + PictureBorder + PictureBorder * 2;
            // The frame adds 3 + 1 + 3 + 6 = 13 art pixels to each dimension. E.g. a 120 by 80
            // sprite becomes round(99.99999) = 100 wide, giving a 113 by 93 frame.
            int liFrameHeight = Mathf.RoundToInt(loSize.y)
                                + PictureBorder + (PictureBorder + 1) + PictureBorder * 2;

            // The frame image's texture is assigned only when a rebuild happens, so an unchanged
            // size keeps the earlier texture.
            UWDataImport.Presentation.UWArtStamp loFrameStamp = UWVersionedTexture.Colours(liFrameWidth, liFrameHeight, 0);
            if (!mOPictureFrameTexture.IsCurrent(loFrameStamp))
                mOPictureFrame.texture = mOPictureFrameTexture.Set(loFrameStamp,
                    UWModernHudArt.BuildLeather(UWModernUi.Data.Textures, liFrameWidth, liFrameHeight, UWModernUi.Filter, 0));

            // Centred across, at 55% of the screen height
            float lfFrameW = liFrameWidth * lfScale;
            float lfFrameH = liFrameHeight * lfScale;
            // Rounding keeps the frame on whole screen pixels. E.g. a 113 by 93 frame at scale 4
            // on a 1920 by 1080 screen is 452 by 372. That puts its left edge at 734 and its top
            // at 594 - 186 = 408.
            float lfFrameLeft = Mathf.Round((Screen.width - lfFrameW) * 0.5f);
            float lfFrameTop = Mathf.Round(Screen.height * 0.55f - lfFrameH * 0.5f);

            RectTransform loFrameTransform = (RectTransform)mOPictureFrame.transform;
            loFrameTransform.anchoredPosition = new Vector2(lfFrameLeft, lfFrameTop);
            loFrameTransform.sizeDelta = new Vector2(lfFrameW, lfFrameH);

            // Picture: one original pixel from the border
            mOPicture.sprite = loSprite;
            RectTransform loPictureTransform = (RectTransform)mOPicture.transform;
            // The picture is offset 2 * 3 + 1 = 7 scaled pixels inside the frame. Its width uses
            // the same 0.8333333 squeeze as the frame, so the 13 extra frame pixels hold the
            // leather border around it.
            loPictureTransform.anchoredPosition = new Vector2(
                lfFrameLeft + (PictureBorder * 2 + 1) * lfScale,
                lfFrameTop + (PictureBorder * 2 + 1) * lfScale);
            loPictureTransform.sizeDelta = new Vector2(loSize.x * 0.8333333f, loSize.y) * lfScale;
        }
    }
}
