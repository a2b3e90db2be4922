/*
 * Converts between screen pixels and the classic layout measured in original VGA pixels. Each
 * query builds a new UWClassicGeometry from the current UI scale, horizontal pixel factor,
 * letterbox margin, bottom margin and wide-frame extra, then delegates to it. As a result, answers
 * follow window and setting changes without any cached state.
 */
using UnityEngine;

// Classic screen geometry in original VGA pixels.
public sealed class UWClassicScreen
{
    readonly UWGameUI mOUi;
    public UWClassicScreen(UWGameUI pOUi) { mOUi = pOUi; }
    public const float VgaPixelAspectCorrection = 0.8333333f;
    /// <summary>
    /// The factor is derived from 0.8333333 when display aspect correction is on, and from 1
    /// otherwise.
    /// </summary>
    public static float HorizontalPixelFactor => UWHelpLayout.PixelFactor(UWDisplayAspect.Enabled ? VgaPixelAspectCorrection : 1f);
    internal float scale => UWUiFit.Scale;
    internal float scaleX => scale * HorizontalPixelFactor;
    internal float fGetLetterboxMarginRefUnits()
    {
        // Before the canvas root and game frame exist, the margin is 0.
        if (mOUi.mCanvasRoot == null || mOUi.mGameFrame == null) return 0f;
        float lfCanvas = UWUiFit.CanvasWidth;
        // The margin is half the canvas width left beside the frame at the horizontal factor, plus
        // the frame shift, clamped at 0. Canvas 400 with frame 320 at factor 1 gives 40 plus
        // shift. At factor 0.8333 the frame takes 266.67 and the margin is 66.67 plus shift.
        return Mathf.Max(0f, (lfCanvas - mOUi.mGameFrame.sizeDelta.x * HorizontalPixelFactor) / 2f + UWHelpLayout.FrameShift(lfCanvas));
    }
    /// <summary>
    /// The reference-unit margin is converted to pixels by multiplying by the UI scale.
    /// </summary>
    internal float fGetLetterboxMarginPixels() => fGetLetterboxMarginRefUnits() * scale;

    public UWDataImport.UWData.UWClassicGeometry Current =>
        new UWDataImport.UWData.UWClassicGeometry(scale, HorizontalPixelFactor, fGetLetterboxMarginPixels(), UWUiFit.BottomMarginPixels, UWClassicWide.Extra);

    public bool TryGetOriginalPoint(Vector2 pOScreen, out int piX, out int piY)
        => Current.TryGetOriginalPoint(pOScreen.x, pOScreen.y, out piX, out piY);

    public bool IsPointerInOriginalArea(Vector2 pOScreen, UWDataImport.UWData.UWClickRules.Area pOArea, out int piX, out int piY)
        => Current.IsPointerInOriginalArea(pOScreen.x, pOScreen.y, pOArea, out piX, out piY);

    public Rect GetViewportPictureScreenRect(Vector2 pOSize)
        => fRect(Current.ViewportPictureScreenRect(pOSize.x, pOSize.y));

    public static Vector2 GetViewportPictureCorner(Vector2 pOSize)
    {
        var lOCorner = UWDataImport.UWData.UWClassicGeometry.ViewportPictureCorner(pOSize.x, pOSize.y);
        return new Vector2(lOCorner.Item1, lOCorner.Item2);
    }

    public Rect GetUiPictureScreenRect(Vector2 pOCorner, Vector2 pOSize)
        => fRect(Current.UiPictureScreenRect(pOCorner.x, pOCorner.y, pOSize.x, pOSize.y));

    static Rect fRect((float MinX, float MinY, float Width, float Height) pORect)
        => new Rect(pORect.MinX, pORect.MinY, pORect.Width, pORect.Height);

    internal float GameAreaLeft => Current.GameAreaLeft;
    internal float GameAreaRight => Current.GameAreaRight;
    internal float GameAreaTop => Current.GameAreaTop;
    internal float GameAreaBottom => Current.GameAreaBottom;
    public Rect GameAreaRect
    {
        get
        {
            // A single geometry snapshot is used, so all four edges come from the same settings.
            var lOGeometry = Current;
            return Rect.MinMaxRect(lOGeometry.GameAreaLeft, lOGeometry.GameAreaBottom, lOGeometry.GameAreaRight, lOGeometry.GameAreaTop);
        }
    }
    public Rect MovementAreaRect
    {
        get
        {
            var lOGeometry = Current;
            return Rect.MinMaxRect(lOGeometry.MovementAreaLeft, lOGeometry.MovementAreaBottom, lOGeometry.MovementAreaRight, lOGeometry.MovementAreaTop);
        }
    }
    public bool IsScreenPositionInGameArea(Vector2 pOScreenPos)
        => Current.IsInGameArea(pOScreenPos.x, pOScreenPos.y);
    public float GetVerticalFractionInGameArea(Vector2 pOScreenPos)
        => Current.VerticalFractionInGameArea(pOScreenPos.y);
    public float GetHorizontalFractionInGameArea(Vector2 pOScreenPos)
        => Current.HorizontalFractionInGameArea(pOScreenPos.x);

    /// <summary>
    /// This is the y of a zero-size picture placed at original point (0, 169), which is that layout
    /// point's screen height.
    /// </summary>
    public float MessageLogTopScreenY => GetUiPictureScreenRect(new Vector2(0f, 169f), Vector2.zero).y;
}
