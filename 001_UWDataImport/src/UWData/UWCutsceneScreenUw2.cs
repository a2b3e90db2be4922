using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The screen a cutscene draws into. A virtual picture larger than the screen pans into view,
    /// with a stationary subtitle bar below the split, a text overlay and a 256-colour palette.
    /// </summary>
    public sealed class UWCutsceneScreenUw2
    {
        /// <summary>The fixed logical size of a cutscene screen.</summary>
        public const int ScreenWidth = 320;
        public const int ScreenHeight = 200;

        /// <summary>A full 256-colour palette, three bytes red, then green, then blue.</summary>
        public const int PaletteBytes = 768;

        /// <summary>The split value that means there is no subtitle bar.</summary>
        public const int NoSplit = -1;

        /// <summary>
        /// The virtual screen a wide cutscene pans across.
        /// </summary>
        public int VirtualWidth { get; private set; } = ScreenWidth;
        public int VirtualHeight { get; private set; } = ScreenHeight;

        /// <summary>
        /// 320 by 200 at one byte a pixel, the size a fresh screen pans over until SetVirtualScreen
        /// resizes it.
        /// </summary>
        private byte[] myVirtual = new byte[64000];

        /// <summary>
        /// The split line: above it the picture scrolls and below it is the stationary subtitle bar.
        /// <see cref="NoSplit"/> is none.
        /// </summary>
        public int VgaSplit { get; private set; } = NoSplit;

        /// <summary>
        /// Empty until SetVirtualScreen is given a split, so Put and Get find no bar rows to write
        /// or read.
        /// </summary>
        private byte[] myBar = new byte[0];

        /// <summary>The split line the subtitle bar is filled from.</summary>
        public int SplitY { get; set; } = NoSplit;

        /// <summary>The point focused on the virtual screen.</summary>
        public int FocusX { get; private set; }
        /// <summary>
        /// With the default height of 200, a focus of 199 gives ViewTop 200 - 1 - 199 = 0, the top
        /// of the virtual screen.
        /// </summary>
        public int FocusY { get; private set; } = 199;

        /// <summary>
        /// The width is never below 320 and the height never below 1. The buffer is replaced only
        /// when its size changes, so a same-sized screen keeps its old pixels. A negative split
        /// means no bar, and SplitY is reset to match.
        /// </summary>
        public void SetVirtualScreen( int piWidth, int piHeight, int piSplit )
        {
            VirtualWidth = Math.Max( ScreenWidth, piWidth );
            VirtualHeight = Math.Max( 1, piHeight );
            if (myVirtual.Length != VirtualWidth * VirtualHeight) {
                myVirtual = new byte[VirtualWidth * VirtualHeight];
            }
            VgaSplit = piSplit < 0 ? NoSplit : piSplit;
            SplitY = VgaSplit;

            // The bar is the rows below the scrolling view.
            int lnRows = VgaSplit == NoSplit ? 0 : (VgaSplit + 1);
            // For example, a split of 24 gives 25 bar rows, 8000 bytes.
            if (myBar.Length != ScreenWidth * lnRows) myBar = new byte[ScreenWidth * lnRows];
        }

        public void Focus( int piX, int piY )
        {
            FocusX = piX;
            FocusY = piY;
        }

        /// <summary>The rows of the picture above the split, where it scrolls.</summary>
        public int ViewRows
        {
            get {
                // A split of 24 leaves 200 - 25 = 175 scrolling rows.
                return VgaSplit == NoSplit ? ScreenHeight : ScreenHeight - (VgaSplit + 1);
            }
        }

        /// <summary>The rows of the picture above the split line.</summary>
        public int PictureRows
        {
            get {
                // Reads SplitY rather than VgaSplit. With NoSplit (-1) this gives all 200 rows.
                return ScreenHeight - (SplitY + 1);
            }
        }

        public int ViewLeft
        {
            get {
                // Clamped so the 320 wide view stays inside the picture. At width 640 a focus of
                // 500 gives 320.
                return Math.Max( 0, Math.Min( FocusX, VirtualWidth - ScreenWidth ) );
            }
        }
        public int ViewTop
        {
            get {
                // FocusY counts up from the bottom. With height 400 and 175 view rows, focus 399
                // gives 0 and focus 0 gives min(399, 225) = 225.
                return Math.Max( 0, Math.Min( VirtualHeight - 1 - FocusY, VirtualHeight - ViewRows ) );
            }
        }

        /// <summary>The current palette, three bytes red, then green, then blue.</summary>
        public byte[] Shown { get; }= new byte[PaletteBytes];

        /// <summary>
        /// A second screen for the subtitle text.
        /// </summary>
        public byte[] Overlay { get; } = new byte[64000];

        /// <summary>
        /// When set, pixels that are put land on the overlay and not on the picture.
        /// </summary>
        public bool TextOverlay { get; set; }

        /// <summary>The palette as it was loaded, before any fade.</summary>
        public byte[] Unfaded { get; } = new byte[PaletteBytes];

        public UWCutsceneScreenUw2()
        {
        }

        /// <summary>Clears the whole picture, the subtitle bar and the overlay.</summary>
        public void Clear()
        {
            Array.Clear( myVirtual, 0, myVirtual.Length );
            Array.Clear( myBar, 0, myBar.Length );
            ClearOverlay();
        }

        /// <summary>
        /// Draws a picture back into the virtual screen, cropping one that is too big and leaving
        /// the rest of the screen as drawn.
        /// </summary>
        public void DrawBack( int piX, int piY, byte[] pyPicture )
        {
            if (pyPicture == null) return;
            // The picture's y counts up from the bottom of the virtual screen
            int lnAdd = VirtualHeight - 1 - piY;
            for (int row = 0; row < ScreenHeight; row++) {
                int v = lnAdd + row;
                if (v < 0 || v >= VirtualHeight) continue;
                for (int col = 0; col < ScreenWidth; col++) {
                    int h = piX + col, i = row * ScreenWidth + col;
                    // The picture is read as 320 wide rows. Pixels past its end, or off the
                    // virtual screen, are skipped.
                    if (h < 0 || h >= VirtualWidth || i >= pyPicture.Length) continue;
                    myVirtual[v * VirtualWidth + h] = pyPicture[i];
                }
            }
        }

        /// <summary>A single pixel of the picture, at its drawn position.</summary>
        public void Put( int piX, int piY, byte pyPixel )
        {
            // Positions off the 320 by 200 screen are dropped without error.
            if (piX < 0 || piX >= ScreenWidth || piY < 0 || piY >= ScreenHeight) return;
            if (TextOverlay) {
                Overlay[piY * ScreenWidth + piX] = pyPixel;
                return;
            }
            // Rows from ViewRows down belong to the stationary bar, whose row 0 is screen row
            // ViewRows.
            if (piY >= ViewRows) {
                int i = (piY - ViewRows) * ScreenWidth + piX;
                if (i < myBar.Length) myBar[i] = pyPixel;
                return;
            }
            int h = ViewLeft + piX, v = ViewTop + piY;
            if (h < VirtualWidth && v < VirtualHeight) {
                myVirtual[v * VirtualWidth + h] = pyPixel;
            }
        }

        /// <summary>The pixel shown at a drawn position, 0 when there is none.</summary>
        public byte Get( int piX, int piY )
        {
            if (piY >= ViewRows) {
                int i = (piY - ViewRows) * ScreenWidth + piX;
                return i < myBar.Length ? myBar[i] : (byte)0;
            }
            int h = ViewLeft + piX, v = ViewTop + piY;
            return h < VirtualWidth && v < VirtualHeight ? myVirtual[v * VirtualWidth + h] : (byte)0;
        }

        /// <summary>Fills the rows between two screen rows with a palette colour.</summary>
        public void Fill( int piTop, int piBottom, byte pyColour )
        {
            // Both rows are inclusive and are clamped to 0..199.
            for (int y = Math.Max( 0, piTop ); y <= Math.Min( 199, piBottom ); y++)
            for (int x = 0; x < ScreenWidth; x++) Put( x, y, pyColour );
        }

        /// <summary>Fills the subtitle bar, every row from the split down.</summary>
        public void FillBar( byte pyColour )
        {
            if (SplitY == NoSplit) return;
            // The overlay is switched off so the fill reaches the bar rather than the overlay,
            // then restored.
            bool lvOverlay = TextOverlay;
            TextOverlay = false;
            // A split of 24 fills rows 175 to 199.
            Fill( ScreenHeight - 1 - SplitY, ScreenHeight - 1, pyColour );
            TextOverlay = lvOverlay;
        }

        /// <summary>Takes the overlay off.</summary>
        public void ClearOverlay()
        {
            Array.Clear( Overlay, 0, Overlay.Length );
        }

        /// <summary>
        /// Copies the picture into the screen the viewer shows, 320 by 200 one byte a pixel.
        /// </summary>
        public void Compose( byte[] pyTarget )
        {
            for (int y = 0; y < ScreenHeight; y++)
            for (int x = 0; x < ScreenWidth; x++) {
                pyTarget [y * ScreenWidth + x] = Get( x, y );
            }
        }

        /// <summary>Sets the palette from a 768 byte block.</summary>
        public void SetPalette( byte[] pyPalette )
        {
            // Needs at least 768 bytes, or Array.Copy throws.
            Array.Copy( pyPalette, Shown, PaletteBytes );
        }

        /// <summary>Sets part of the palette from a 768 byte block.</summary>
        public void SetPaletteRange( byte[] pyPalette, int piFirst, int piCount )
        {
            // Colours are turned into byte offsets, three per colour, with the end clamped to 768.
            // Colour 16 with a count of 16 covers bytes 48 to 95.
            int lnFrom = Math.Max( 0, piFirst ) * 3, lnTo = Math.Min( PaletteBytes, (piFirst + piCount) * 3 );
            for (int i = lnFrom; i < lnTo; i++) Shown [i] = pyPalette [i];
        }

        /// <summary>Rotates a range of palette colours, each moving down one place and the first going to the end.</summary>
        public void RotateDown( int piFirst, int piCount )
        {
            // Fewer than two colours, or a range running outside the palette, leaves it unchanged.
            if (piCount < 2 || piFirst < 0 || (piFirst + piCount) * 3 > PaletteBytes) return;
            int lnAt = piFirst * 3;
            // The first colour is saved before the shift overwrites it.
            byte r = Shown [lnAt], g = Shown [lnAt + 1], b = Shown [lnAt + 2];
            for (int i = 0; i < piCount - 1; i++, lnAt += 3) {
                Shown [lnAt] = Shown [lnAt + 3];
                Shown [lnAt + 1] = Shown [lnAt + 4];
                Shown [lnAt + 2] = Shown [lnAt + 5];
            }
            // lnAt now points at the last colour of the range.
            Shown [lnAt] = r;
            Shown [lnAt + 1] = g;
            Shown [lnAt + 2] = b;
        }
    }
}
