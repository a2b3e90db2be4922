/*
 * Cuts the 17x17 quick-use slot from a frame picture and clears everything outside a circle of
 * radius 9. For the ring, it also gives the inner hollow the Hollow colour and clears the mid
 * tones, optionally recolouring what remains from a carve list. BuildCircle and BuildRing hand the
 * work to the game's layout; ComposeRing runs ComposeCircle first, then sorts each pixel by its
 * distance from the centre and its luma.
 */
using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport.Presentation
{
    // The inventory's round quick-use slot, 17x17, cut from the frame.
    public static class UWSlotBuilder
    {
        // UW2 gives the slot its own picture.
        private const int Uw2PagePicture = 0;
        public const int SlotSize = 17;
        /// <summary>
        /// The UW2 slot comes from PANELS image 0 rather than the main frame.
        /// </summary>
        internal static UWPicture Uw2Page(UWTextures pOTextures) { return UWPicture.From(pOTextures.GetTextureByType(UWTexture.TextureTypes.PANELS, Uw2PagePicture)); }

        public static UWPicture BuildCircle(UWTextures pOTextures) { return UWGameProfiles.LayoutOf(pOTextures).BuildSlotCircle(pOTextures); }

        public static UWPicture ComposeCircle(UWPicture pOMain) { return ComposeCircle(pOMain, UWMainFrame.SlotCircle); }

        public static UWPicture ComposeCircle(UWPicture pOMain, UWRectInt pOPlace)
        {
            var loOut = pOMain.Crop(pOPlace);
            // The centre is 8 for 17 pixels; e.g. corner (0, 0) lies 128 away squared, past 81,
            // and is cleared, while (0, 8) at 64 stays.
            float lfCentre = (SlotSize - 1) / 2f;
            for (int liY = 0; liY < loOut.Height; liY++)
            {
                for (int liX = 0; liX < loOut.Width; liX++)
                {
                    float lfX = liX - lfCentre, lfY = liY - lfCentre;
                    if ((lfX * lfX + lfY * lfY) > 81f)
                    {
                        // Past the circle's edge: bare.
                        loOut.Set(liX, liY, UWPixelOps.Transparent);
                    }
                }
            }

            return loOut;
        }

        // The ring of the slot: the circle with its hollow middle and its
        // middle tones taken out, the darkest and lightest tones optionally
        // recoloured.
        public static UWPicture BuildRing(UWTextures pOTextures, List<UWColor32> pOCarve = null) { return UWGameProfiles.LayoutOf(pOTextures).BuildSlotRing(pOTextures, pOCarve); }

        public static UWPicture BuildRingUw2(UWTextures pOTextures, List<UWColor32> pOCarve)
        {
            // UW2 thresholds: luma 20 and 0x5A (90) split dark, middle and light.
            return ComposeRing(Uw2Page(pOTextures), Uw2Circle, 20f, 0x5A, pOCarve);
        }

        public static UWPicture ComposeRing(UWPicture pOMain, List<UWColor32> pOCarve = null) { return ComposeRing(pOMain, UWMainFrame.SlotCircle, 60f, 76f, pOCarve); }

        public static UWPicture ComposeRing(UWPicture pOMain, UWRectInt pOPlace, float pfDarkLuma, float pfLightLuma, List<UWColor32> pOCarve = null)
        {
            var loOut = ComposeCircle(pOMain, pOPlace);
            float lfCentre = (SlotSize - 1) / 2f;
            for (int liY = 0; liY < loOut.Height; liY++)
            {
                for (int liX = 0; liX < loOut.Width; liX++)
                {
                    float lfX = liX - lfCentre, lfY = liY - lfCentre;
                    var loColour = loOut.Get(liX, liY);
                    float lfLuma = UWPixelRules.Luma(loColour);
                    // Within radius 5.5 of the centre, e.g. (8, 3) at 25, is the shaft and takes
                    // the Hollow colour.
                    bool lbShaft = lfX * lfX + lfY * lfY < 30.25f;
                    if (loColour.A <= 0 || lbShaft || (lfLuma > pfDarkLuma && lfLuma < pfLightLuma))
                    {
                        loOut.Set(liX, liY, lbShaft ? UWHudTuning.Slot.Hollow : UWPixelOps.Transparent);
                    }
                    else if (pOCarve != null && pOCarve.Count > 0)
                    {
                        // With the defaults 60 and 76, luma 50 takes the first carve colour and 80
                        // takes the last; 70 was already cleared above.
                        loOut.Set(liX, liY, lfLuma <= pfDarkLuma ? pOCarve[0] : pOCarve[^1]);
                    }
                }
            }

            return loOut;
        }

        // Where the circle sits on UW2's slot picture.
        [UWClassicLayout.Measured("UW2 PANELS.GR 0")]
        public static readonly UWRectInt Uw2Circle = new UWRectInt(7, 4, SlotSize, SlotSize);
    }
}
