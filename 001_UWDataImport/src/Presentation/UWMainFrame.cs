/*
 * Decodes the MAIN texture into one picture and caches it behind a lock, decoding again only when
 * the texture object itself changes; when the game layout says the frame covers the whole screen,
 * every pixel's alpha is forced to 255 at decode time. Callers share that one instance, so a
 * change to its pixels is seen by every later caller. The remaining members are fixed coordinates,
 * sizes and rectangles in that picture's pixel space, each tagged with how it was obtained, for
 * other builders to crop from.
 */
using UWDataImport.UWData;

namespace UWDataImport.Presentation
{
    /// <summary>
    /// The main frame picture from MAIN.BYT and the measured rectangles and
    /// positions cut from it.
    /// </summary>
    public static class UWMainFrame
    {
        /// <summary>
        /// The texture the cached picture came from; it is compared by reference, so a different
        /// texture object triggers a fresh decode even if its contents match.
        /// </summary>
        private static UWTexture msOSource;
        /// <summary>
        /// Null until the first call to Picture.
        /// </summary>
        private static UWPicture msOPicture;

        /// <summary>MAIN.BYT decoded once, shared by every builder; made fully
        /// opaque when the frame fills the whole screen.</summary>
        public static UWPicture Picture(UWTextures pOTextures)
        {
            // The texture lookup runs outside the lock; only the cache check and decode are
            // guarded.
            UWTexture lOTexture = pOTextures.GetTextureByType(UWTexture.TextureTypes.MAIN, 0);
            lock (msOLock)
            {
                // Rebuild when nothing is cached yet or the texture is not the one the cache was
                // built from.
                if (msOPicture == null || !object.ReferenceEquals(msOSource, lOTexture))
                {
                    msOPicture = UWPicture.From(lOTexture); msOSource = lOTexture;
                    // The layout is consulted only while decoding, so a layout change for the same
                    // texture object keeps the earlier alpha handling.
                    if (UWGameProfiles.LayoutOf(pOTextures).FrameIsWholeScreen)
                    {
                        for (int lIndex = 0; lIndex < msOPicture.Pixels.Length; lIndex++)
                        {
                            msOPicture.Pixels[lIndex].A = 255;
                        }
                    }
                }
                // Returns the cached instance itself, not a copy.
                return msOPicture;
            }
        }
        /// <summary>
        /// Declared after Picture, but as a static initialiser it is set before any call to it.
        /// </summary>
        private static readonly object msOLock = new object();

        [UWClassicLayout.Measured("MAIN.BYT")]
        public static readonly UWRectInt SlotCircle = new UWRectInt(298, 81, 17, 17);

        /// <summary>
        /// Rectangles here are x, y, width, height; this one starts at GemStandX and GemStandY, so
        /// those constants must move together with it.
        /// </summary>
        [UWClassicLayout.UserTuned("2026-10-10, painted by the user")]
        public static readonly UWRectInt GemStand = new UWRectInt(1, 139, 37, 19);

        [UWClassicLayout.Derived("UWClassicLayout.Flasks.Top")]
        public const int ShelfTop = 125;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int ShelfBottom = 166;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int ShelfLeftX0 = 237;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int ShelfLeftX1 = 272;
        [UWClassicLayout.Derived("UWClassicLayout.Flasks.ManaLeft")]
        public const int ShelfRightX0 = 284;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int ShelfRightX1 = 318;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int ChainRows = 15;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int GemWidth = 31;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int GemHeight = 12;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int PedestalRows = 6;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int ShelfDitherRows = 26;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int GemStandX = 1;
        [UWClassicLayout.Derived("UWClassicLayout.PowerGem.Top")]
        public const int GemStandY = 139;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int StoneMiddleX = 35;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int StoneMiddleWidth = 12;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int StoneCapWidth = 6;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int StoneBandRows = 11;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int KnobRollerLeftX = 1;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int KnobRollerRightX = 310;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int KnobRollerTop = 189;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int KnobRollerRows = 9;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int KnobRollerOutlineTop = 190;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int KnobUpperTop = 167;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int KnobUpperRows = 8;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int CompassMaskX = 107;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int CompassDiscTopRow = 156;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int PaperdollWidenLeft = 3;
        [UWClassicLayout.Measured("MAIN.BYT")]
        public const int PaperdollWidenRight = 74;

        /// <summary>
        /// Spans x 237 to 317 and y 147 to 165, so its left edge is ShelfLeftX0, its right edge
        /// sits just before ShelfRightX1 (318) and its bottom edge sits just before ShelfBottom
        /// (147 + 19 = 166).
        /// </summary>
        [UWClassicLayout.Measured("MAIN.BYT")]
        public static readonly UWRectInt StoneLedge = new UWRectInt(237, 147, 81, 19);
        [UWClassicLayout.UserTuned("2026-10-10, painted by the user")]
        public static readonly UWRectInt CompassDisc = new UWRectInt(107, 131, 63, 36);

        /// <summary>
        /// Rows differ in length, and the second row is empty.
        /// </summary>
        [UWClassicLayout.UserTuned("2026-10-10")]
        public static readonly int[][] ClassicWideSources = new int[][] { new int[] { 72, 83, 194, 204 }, new int[0], new int[] { 56, 104 }, new int[] { 40, 110, 170, 230 } };

        /// <summary>One row per circle, as <c>(x, y, rx, ry)</c>.</summary>
        [UWClassicLayout.Measured("MAIN.BYT")]
        public static readonly float[,] PageCircles =
        {
            {  16.5f, 13.5f, 7.5f, 1.8f },
            {  65.5f, 13.5f, 7.5f, 1.8f },
            {  13.5f, 35.5f, 7.5f, 1.8f },
            {  67.5f, 35.5f, 7.5f, 1.8f },
            {  25.5f, 51.5f, 1.8f, 0.9f },
            {  56.5f, 51.5f, 1.8f, 0.9f },
        };

        /// <summary>
        /// Like the other rectangles, these are cropped straight from Picture, so they must lie
        /// inside the MAIN texture's bounds.
        /// </summary>
        [UWClassicLayout.UserTuned("2026-10-09")]
        public static readonly UWRectInt MarbleSource = new UWRectInt(82, 135, 22, 22)
        ;
        [UWClassicLayout.UserTuned("2026-10-09")]
        public static readonly UWRectInt StoneSource = new UWRectInt(104, 136, 68, 18)
        ;
        [UWClassicLayout.UserTuned("2026-10-09")]
        public static readonly UWRectInt BronzeSource = new UWRectInt(240, 12, 74, 100)
        ;
    }
}
