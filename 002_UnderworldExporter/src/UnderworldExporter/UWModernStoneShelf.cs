/*
 * Draws the stone shelf on the modern HUD. It works out a shelf width from Classic Plus or the
 * user setting, clamped to what the screen can hold. It rebuilds the shelf texture only when that
 * width's stamp is not current. It then places the image through the layout, which may move the
 * proposed slot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnderworldExporter
{
    public class UWModernStoneShelf : UWModernPart
    {
        private RawImage mOStoneShelf;

        public const int StoneShelfDefaultWidth = 81;

        /// <summary>
        /// While Classic Plus is active, it decides the width. Otherwise a positive user setting is
        /// used, and zero or below falls back to 81.
        /// </summary>
        public static int StoneShelfWidth
        {
            get
            {
                if (UWModernClassicPlus.IsActive)
                    return UWModernClassicPlus.StoneShelfWidth;
                return UWUserSettings.ModernStoneShelfWidth > 0
                    ? UWUserSettings.ModernStoneShelfWidth
                    : StoneShelfDefaultWidth;
            }
        }

        /// <summary>
        /// This is the screen width divided by the shelf's on-screen size per art pixel, rounded up
        /// and never under 24. The 0.01 floor keeps the division off zero. E.g. a 1920 screen at
        /// pixel scale 3 and layout scale 1 gives 1920 / 2.5 = 768.
        /// </summary>
        public static int StoneShelfMaxWidth
        {
            get
            {
                return Mathf.Max(24,
                    Mathf.CeilToInt(Screen.width
                        / Mathf.Max(0.01f, UWModernUi.PixelScale
                            * UWModernLayout.Scale(UWModernLayout.ElementEnum.StoneShelf)
                            * 0.8333333f)));
            }
        }

        private readonly UWVersionedTexture mOStoneShelfTexture = new UWVersionedTexture();

        public UWModernStoneShelf(UWModernHud pOHud)
            : base(pOHud)
        {
        }

        public override void Build(Transform pORoot)
        {
            mOStoneShelf = UWUiKit.CreateRawImage(pORoot, "Stone shelf", new Vector2(0.0f, 0.0f), new Vector2(0.0f, 0.0f), false);
            UWPixelArtUI.Apply(mOStoneShelf);
        }

        protected override void fUpdate()
        {
            if (!UWModernLayout.IsStoneShelfShown)
            {
                mOStoneShelf.enabled = false;
                return;
            }

            // The width is held between 24 and the screen limit. The stamp built from that width
            // keys the cached texture, so the art is rebuilt only when the stamp is not current.
            int liStoneShelfWidth = Mathf.Clamp(StoneShelfWidth, 24, StoneShelfMaxWidth);
            UWDataImport.Presentation.UWArtStamp loStoneShelfStamp = UWVersionedTexture.Colours(liStoneShelfWidth, 0, 0);
            if (!mOStoneShelfTexture.IsCurrent(loStoneShelfStamp))
                mOStoneShelfTexture.Set(loStoneShelfStamp,
                    UWModernHudArt.BuildStoneShelf(UWModernUi.Data.Textures, liStoneShelfWidth, UWModernUi.Filter));
            Texture2D loStoneShelfTexture = mOStoneShelfTexture.Texture;

            float lfScale = fScaleOf(UWModernLayout.ElementEnum.StoneShelf);
            // Width gets the same 0.8333333 squeeze used in the max-width sum; height keeps the
            // full scale. The proposal sits 4 scaled pixels from the left at 35% of screen height.
            // The returned slot is what is applied.
            float lfWidth = loStoneShelfTexture.width * lfScale * 0.8333333f;
            float lfHeight = loStoneShelfTexture.height * lfScale;
            Rect loSlot = fPlaceAndReport(UWModernLayout.ElementEnum.StoneShelf,
                new Rect(4.0f * miPixelScale, Screen.height * 0.35f, lfWidth, lfHeight));

            mOStoneShelf.texture = loStoneShelfTexture;
            mOStoneShelf.enabled = true;
            mOStoneShelf.rectTransform.anchoredPosition = loSlot.position;
            mOStoneShelf.rectTransform.sizeDelta = loSlot.size;
        }
    }
}
