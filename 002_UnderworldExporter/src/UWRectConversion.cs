using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Screen rectangles between the engine's Rect and the library's whole-pixel UWRectInt, so the
/// rules that place windows (UWBagPlacement) never see the engine.
/// </summary>
public static class UWRectConversion
{
    /// <summary>The rect in whole pixels: each edge rounded to the nearest pixel.</summary>
    public static UWRectInt ToUW(Rect pORect)
    {
        // The edges are rounded, not the size, so two rects that touch still touch.
        int liX = Mathf.RoundToInt(pORect.xMin);
        int liY = Mathf.RoundToInt(pORect.yMin);
        return new UWRectInt(liX, liY, Mathf.RoundToInt(pORect.xMax) - liX, Mathf.RoundToInt(pORect.yMax) - liY);
    }

    public static Rect ToUnity(UWRectInt pORect)
    {
        return new Rect(pORect.X, pORect.Y, pORect.Width, pORect.Height);
    }
}
