namespace UWDataImport.Presentation;

using UWDataImport.UWData;

/// <summary>
/// The colour tests every stage of the HUD art shares.
/// </summary>
public static class UWPixelRules
{
    /// <summary>Pure-black cutoff on <c>r + g + b</c>.</summary>
    public const int PureBlackSum = 10;
    /// <summary>Dark-edge cutoff on <c>r + g + b</c>.</summary>
    public const int EdgeBlackSum = 16;
    /// <summary>Outline cutoff on <c>r + g + b</c>.</summary>
    public const int OutlineBlackSum = 30;

    /// <summary>
    /// The BT.601 luma weights; the result runs from 0 to 255.
    /// </summary>
    public static float Luma(UWColor32 pOColour) => 0.299f * pOColour.R + 0.587f * pOColour.G + 0.114f * pOColour.B;

    public static int Sum(UWColor32 pOColour) => pOColour.R + pOColour.G + pOColour.B;

    /// <summary>The same colour byte for byte, including its alpha.</summary>
    public static bool Same(UWColor32 pOA, UWColor32 pOB) => pOA.R == pOB.R && pOA.G == pOB.G && pOA.B == pOB.B && pOA.A == pOB.A;

    public static bool SameRgb(UWColor32 pOA, UWColor32 pOB) => pOA.R == pOB.R && pOA.G == pOB.G && pOA.B == pOB.B;

    public static long Distance(UWColor32 pOA, UWColor32 pOB)
    {
        var iR = (long)pOA.R - pOB.R;
        var iG = (long)pOA.G - pOB.G;
        var iB = (long)pOA.B - pOB.B;
        return iR * iR + iG * iG + iB * iB;
    }

    /// <summary>Visible and <c>r+g+b below 10</c>.</summary>
    public static bool IsPureBlack(UWColor32 pOColour) => pOColour.A > 0 && Sum(pOColour) < PureBlackSum;

    /// <summary>Any pixel dark overall, by <see cref="EdgeBlackSum"/>.</summary>
    public static bool IsEdgeBlack(UWColor32 pOColour) => Sum(pOColour) < EdgeBlackSum;

    /// <summary>Any pixel dark overall, by <see cref="OutlineBlackSum"/>.</summary>
    public static bool IsOutlineBlack(UWColor32 pOColour) => Sum(pOColour) < OutlineBlackSum;

    /// <summary>Anything on screen that is not background: not transparent, not dark.</summary>
    public static bool IsColoured(UWColor32 pOColour) => pOColour.A > 0 && !(Sum(pOColour) < EdgeBlackSum);

    /// <summary>Transparent, or a dark grey with no extra blue on top.</summary>
    public static bool IsBackdrop(UWColor32 pOColour)
    {
        // B - R may be negative, so blue below red still passes: (20,20,27) is backdrop,
        // (20,20,29) is not. Alpha 0 passes whatever the colour.
        return pOColour.A == 0 || (pOColour.R == pOColour.G && pOColour.R <= 28 && pOColour.B - pOColour.R <= 8);
    }

    /// <summary>
    /// No alpha test, so a transparent pixel can still count as rust.
    /// </summary>
    public static bool IsRust(UWColor32 pOColour) => pOColour.R > pOColour.B + 12 && pOColour.R > pOColour.G + 4;
    public static bool IsChain(UWColor32 pOColour)
    {
        return pOColour.A > 0 && pOColour.B > pOColour.R && pOColour.G >= pOColour.R
            && pOColour.G - pOColour.R <= 20 && pOColour.R + pOColour.G + pOColour.B > 100;
    }

    public static bool IsWood(UWColor32 pOColour)
    {
        // Reuses PureBlackSum as a margin: red must exceed blue by more than 10.
        return pOColour.A > 0 && pOColour.R - pOColour.B > PureBlackSum && pOColour.R >= pOColour.G && pOColour.R + pOColour.G + pOColour.B > 40;
    }
}
