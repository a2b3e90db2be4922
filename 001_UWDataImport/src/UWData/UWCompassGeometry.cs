using UWDataImport.Presentation;

namespace UWDataImport.UWData
{
    //
    // The geometry of the compass, selected with the same key the reel and the
    // lighting are (UWGameProfiles.LayoutOf), in which the dial's two games
    // most disagree (US source/Compass.md:65-71, 430-434; Check Points
    // Catalog/UW2.md:2088-2098).
    //
    public sealed class UWCompassGeometry
    {
        /// <summary>
        /// US version 1: the disc has art of its own, with arrows and no gem
        /// (US source/Compass.md:65-71).
        /// </summary>
        public static readonly UWCompassGeometry Uw1 = new UWCompassGeometry
        {
            DiscIsRecess = false,
            HasArrows = true,
            HasGem = false,
            IsFreedOnDisc = true,
        };

        //
        // US version 2: the disc has no art of its own and is a dark recess
        // with a rim, drawn at the compass box and rotated about its own
        // centre; the cross has art with the gem as a separate piece, and
        // there are no arrows (US source/Compass.md:430-434;
        // US notes/Check Points Catalog/UW2.md:2088-2098).
        //
        public static readonly UWCompassGeometry Uw2 = new UWCompassGeometry
        {
            DiscIsRecess = true,
            HasArrows = false,
            HasGem = true,
            IsFreedOnDisc = false,
        };

        /// <summary>
        /// Set only by the two initialisers above, so each shared instance is fixed once built.
        /// </summary>
        public bool DiscIsRecess { get; private set; }
        public bool HasArrows { get; private set; }
        public bool HasGem { get; private set; }
        public bool IsFreedOnDisc { get; private set; }

        //
        // Where the cross sits on the disc.  Version 2's cross anchors over
        // the recess at IDB (83,144) (US source/Compass.md:432); version 1's
        // lies six pixels in from the disc's left edge.
        //
        public void CrossOnDisc(UWTextures pOTextures, out int piX, out int piY)
        {
            // Version 1's offset is constant, and the textures are not consulted.
            if (!DiscIsRecess)
            {
                piX = 6;
                piY = 0;
                return;
            }
            UWRectInt oBox =
                Presentation.UWCompassDiscBuilder.Uw2CompassBox(pOTextures);
            // The cross takes the box minus its anchor: a box at (90,150) puts it at (7,6).
            piX = oBox.X - 83;
            piY = oBox.Y - 144;
        }

        //
        // Where the gem sits on the cross: version 2's gem anchors at IDB
        // (113,151) (US source/Compass.md:432; US notes/Check Points
        // Catalog/UW2.md "Compass geometry"). Version 1 has no gem.
        //
        public void GemOnCross(UWTextures pOTextures, out int piX, out int piY)
        {
            piX = 0;
            piY = 0;
            // Without a gem, the offset stays at (0,0).
            if (!HasGem) return;

            UWRectInt oBox =
                Presentation.UWCompassDiscBuilder.Uw2CompassBox(pOTextures);
            // Here the sign is the other way round, anchor minus box: the same box at (90,150)
            // gives (23,1).
            piX = 113 - oBox.X;
            piY = 151 - oBox.Y;
        }

        /// <summary>
        /// The geometry of the selected game (UWGameProfiles.LayoutOf's
        /// Compass).
        /// </summary>
        public static UWCompassGeometry Of(UWTextures pOTextures)
        {
            return UWGameProfiles.LayoutOf(pOTextures).Compass;
        }
    }
}
