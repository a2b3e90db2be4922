using System;

namespace UWDataImport.UWData
{
    // How the original 320x200 screen maps onto the window: a scale per original
    // pixel (wider across by PixelFactor), margins, and Extra columns for a
    // widened frame.
    public readonly struct UWClassicGeometry
    {
        public readonly float Scale;
        public readonly float PixelFactor;
        public readonly float LeftMarginPixels;
        public readonly float BottomMarginPixels;
        public readonly int Extra;

        public UWClassicGeometry(float pfScale, float pfPixelFactor, float pfLeftMarginPixels,
            float pfBottomMarginPixels, int piExtra)
        {
            Scale = pfScale;
            PixelFactor = pfPixelFactor;
            LeftMarginPixels = pfLeftMarginPixels;
            BottomMarginPixels = pfBottomMarginPixels;
            Extra = piExtra;
        }

        // Screen pixels across one original column.
        public float ScaleX => Scale * PixelFactor;

        // The frame's width in original columns.
        public int FrameColumns => 320 + Extra;

        // Which pixel of the original screen a point is over, and whether it lies
        // on the frame.
        public bool TryGetOriginalPoint(float pfScreenX, float pfScreenY, out int piX, out int piY)
        {
            // Screen Y grows upward from the bottom margin, so lfOriginalY counts rows up from the
            // bottom. With Scale 3 and PixelFactor 1.2, x 370 past a 10-pixel margin gives 360 /
            // 3.6 = column 100.
            float lfOriginalX = (pfScreenX - LeftMarginPixels) / ScaleX;
            float lfOriginalY = (pfScreenY - BottomMarginPixels) / Scale;

            // Floor is used because a cast rounds toward zero and would report -0.5 as row 0.
            // OriginalColumn takes a row counted from the top, hence 199 - piY.
            piY = (int)Math.Floor(lfOriginalY);
            piX = OriginalColumn((int)Math.Floor(lfOriginalX), 199 - piY);

            // The outputs are set even for a point off the frame; only a true result makes them
            // meaningful.
            return piX >= 0 && lfOriginalX >= 0
                && lfOriginalX < FrameColumns && lfOriginalY >= 0 && lfOriginalY < 200;
        }

        public bool IsPointerInOriginalArea(float pfScreenX, float pfScreenY, UWClickRules.Area pOArea,
            out int piX, out int piY)
        {
            piX = 0;
            piY = 0;
            bool lbResult = TryGetOriginalPoint(pfScreenX, pfScreenY, out int liX, out int liY);
            if (!lbResult || !pOArea.Contains(liX, liY))
            {
                return false;
            }

            // These are offsets from the area's X0 and Y0. Both stay 0 when the result is false.
            piX = liX - pOArea.X0;
            piY = liY - pOArea.Y0;
            return true;
        }

        public int OriginalColumn(int piX, int piRow)
        {
            return OriginalColumn(piX, piRow, Extra);
        }

        // The original column a point is over, for a frame widened by piExtra
        // columns.
        public static int OriginalColumn(int piX, int piRow, int piExtra)
        {
            return UWClassicWideGeometry.Uw1.OriginalColumn(piX, piRow, piExtra);
        }

        // The screen rectangle of a picture, given its top-left corner and size
        // on the original canvas.
        public (float X, float Y, float Width, float Height) UiPictureScreenRect(
            float pfCornerX, float pfCornerY, float pfWidth, float pfHeight)
        {
            // The canvas corner counts rows from the top, while the screen counts from the bottom.
            // A 100-row picture at row 19 starts 200 - 19 - 100 = 81 rows up.
            return (LeftMarginPixels + pfCornerX * ScaleX,
                    BottomMarginPixels + (200 - pfCornerY - pfHeight) * Scale,
                    pfWidth * ScaleX,
                    pfHeight * Scale);
        }

        // Where a picture over the viewport sits on the original canvas: centred
        // in the 177 columns from column 50, at row 19.
        public static (float X, float Y) ViewportPictureCorner(float pfWidth, float pfHeight)
        {
            // A 100-wide picture gives 50 + floor(38.5) = 88. Flooring puts the odd leftover
            // column on the right.
            return (50 + (float)Math.Floor((177 - pfWidth) * 0.5), 19);
        }

        public (float X, float Y, float Width, float Height) ViewportPictureScreenRect(
            float pfWidth, float pfHeight)
        {
            (float X, float Y) loCorner = ViewportPictureCorner(pfWidth, pfHeight);
            // A widened frame widens the viewport by Extra columns, so the picture moves right by
            // half of them, rounded down: Extra 5 gives 2.
            return UiPictureScreenRect(loCorner.X + Extra / 2, loCorner.Y, pfWidth, pfHeight);
        }

        // The viewport's box on screen.
        public float GameAreaLeft => LeftMarginPixels + 50 * ScaleX;
        /// <summary>
        /// Extra widens only the right edge; the left edge, top and bottom stay fixed.
        /// </summary>
        public float GameAreaRight => LeftMarginPixels + (226 + Extra) * ScaleX;
        public float GameAreaTop => BottomMarginPixels + 183 * Scale;
        public float GameAreaBottom => BottomMarginPixels + 62 * Scale;

        // Strictly inside the viewport's box; IsInGameAreaOrOnBorder counts its
        // edges too.
        public bool IsInGameArea(float pfScreenX, float pfScreenY)
        {
            return pfScreenX > GameAreaLeft && pfScreenX < GameAreaRight
                && pfScreenY > GameAreaBottom && pfScreenY < GameAreaTop;
        }

        public bool IsInGameAreaOrOnBorder(float pfScreenX, float pfScreenY)
        {
            return pfScreenX >= GameAreaLeft && pfScreenX <= GameAreaRight
                && pfScreenY >= GameAreaBottom && pfScreenY <= GameAreaTop;
        }

        // The part of the viewport a press moves in: two columns in from its
        // sides, two rows down from its top and six up from its bottom.
        public float MovementAreaLeft => LeftMarginPixels + 52 * ScaleX;
        public float MovementAreaRight => LeftMarginPixels + (224 + Extra) * ScaleX;
        public float MovementAreaTop => BottomMarginPixels + 181 * Scale;
        public float MovementAreaBottom => BottomMarginPixels + 68 * Scale;

        public bool IsInMovementAreaOrOnBorder(float pfScreenX, float pfScreenY)
        {
            return pfScreenX >= MovementAreaLeft && pfScreenX <= MovementAreaRight
                && pfScreenY >= MovementAreaBottom && pfScreenY <= MovementAreaTop;
        }

        // How far across the viewport a point is: 0 at its bottom edge, 1 at its
        // top, clamped to that range. A zero-height viewport gives 0.
        public float VerticalFractionInGameArea(float pfScreenY)
        {
            float lfArea = GameAreaTop - GameAreaBottom;
            return lfArea > 0 ? fClamp01((pfScreenY - GameAreaBottom) / lfArea) : 0;
        }

        public float HorizontalFractionInGameArea(float pfScreenX)
        {
            // This is 0 at the left edge and 1 at the right, clamped to that range. A zero-width
            // viewport gives 0.
            float lfArea = GameAreaRight - GameAreaLeft;
            return lfArea > 0 ? fClamp01((pfScreenX - GameAreaLeft) / lfArea) : 0;
        }

        private static float fClamp01(float pfValue)
        {
            if (pfValue < 0)
            {
                return 0;
            }

            return pfValue > 1 ? 1 : pfValue;
        }
    }
}
