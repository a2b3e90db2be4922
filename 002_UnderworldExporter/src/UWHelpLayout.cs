using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Where the help window stands against the classic 320 by 200 picture, in guide units (the
/// screen's height is 200 of them): the panel takes the right-hand side, and the picture slides
/// left to make room when the two fit side by side, as far as its left margin allows. Opening and
/// closing blend over a quarter of a second; the picture's shift and the panel's alpha follow the
/// blend.
/// </summary>
public static class UWHelpLayout
{
    /// <summary>The panel's width, at most, and the share of the screen it may take.</summary>
    public const float PanelWidth = 120f;
    public const float PanelShare = 0.45f;
    /// <summary>Seconds an opening or closing takes.</summary>
    public const float BlendSeconds = 0.25f;
    /// <summary>The narrowest the picture's pixels are squeezed to make room.</summary>
    public const float MinSqueeze = 0.75f;
    private const float FrameWidth = 320f;

    private static bool msbOpen;
    private static float msfBlend;

    /// <summary>Whether help is open or opening.</summary>
    public static bool IsOpen
    {
        get { return msbOpen; }
    }

    /// <summary>How far open, 0 shut to 1 open.</summary>
    public static float Blend
    {
        get { return msfBlend; }
    }

    public static void SetOpen(bool pbOpen)
    {
        msbOpen = pbOpen;
    }

    public static void OpenAtOnce()
    {
        msbOpen = true;
        msfBlend = 1f;
    }

    public static void CloseAtOnce()
    {
        msbOpen = false;
        msfBlend = 0f;
    }

    /// <summary>Moves the blend toward open or shut.</summary>
    public static void Tick(float pfSeconds)
    {
        msfBlend = Mathf.MoveTowards(msfBlend, msbOpen ? 1f : 0f, pfSeconds / BlendSeconds);
    }

    /// <summary>The panel fully open: the picture's shift, the panel's left edge and its width.</summary>
    public static void OpenLayout(float pfCanvasWidth, out float pfShift, out float pfX, out float pfWidth)
    {
        pfWidth = Mathf.Min(PanelWidth, pfCanvasWidth * PanelShare);
        pfX = pfCanvasWidth - pfWidth;
        pfShift = -fShiftNeeded(pfCanvasWidth, fFrameWidth(UWClassicScreen.HorizontalPixelFactor), pfWidth);
    }

    /// <summary>Whether the picture and the open panel fit side by side.</summary>
    public static bool FitsBeside(float pfCanvasWidth)
    {
        return fFits(pfCanvasWidth, fFrameWidth(UWClassicScreen.HorizontalPixelFactor));
    }

    /// <summary>How far left the centred picture stands now, blend included (zero or less).</summary>
    public static float FrameShift(float pfCanvasWidth)
    {
        if (msfBlend <= 0f) return 0f;
        float lfFrame = fFrameWidth(UWClassicScreen.HorizontalPixelFactor);
        float lfWidth = Mathf.Min(PanelWidth, pfCanvasWidth * PanelShare);
        return -msfBlend * fShiftNeeded(pfCanvasWidth, lfFrame, lfWidth);
    }

    /// <summary>The shifted picture's right edge, at this pixel factor.</summary>
    public static float FrameRightEdge(float pfCanvasWidth, float pfPixelFactor)
    {
        return (pfCanvasWidth + fFrameWidth(pfPixelFactor)) / 2f + FrameShift(pfCanvasWidth);
    }

    /// <summary>
    /// The picture's horizontal pixel factor: the one asked for, or, while help opens and the
    /// picture would not fit beside it, narrowed with the blend until the two fit, never below
    /// three quarters of the asked one. A widened picture fills the screen anyway, and help lies
    /// over it.
    /// </summary>
    public static float PixelFactor(float pfFactor)
    {
        if (msfBlend <= 0f || (UWUserSettings.Data != null && UWUserSettingsTable.ClassicWidescreen.Read(UWUserSettings.Data)))
        {
            return pfFactor;
        }
        // The canvas at the asked factor: UWUiFit's own would ask this factor again.
        float lfScale = Mathf.Max(0.0001f, Mathf.Min(Screen.height / 200f, Screen.width / (FrameWidth * pfFactor)));
        float lfCanvas = Screen.width / lfScale;
        float lfRoom = lfCanvas - Mathf.Min(PanelWidth, lfCanvas * PanelShare);
        float lfFitting = lfRoom / FrameWidth;
        if (lfFitting >= pfFactor) return pfFactor;
        return Mathf.Lerp(pfFactor, Mathf.Max(lfFitting, pfFactor * MinSqueeze), msfBlend);
    }

    private static float fFrameWidth(float pfFactor)
    {
        return (FrameWidth + Mathf.Max(0, UWClassicWide.Extra)) * pfFactor;
    }

    private static bool fFits(float pfCanvasWidth, float pfFrame)
    {
        return pfFrame + Mathf.Min(PanelWidth, pfCanvasWidth * PanelShare) <= pfCanvasWidth;
    }

    // The shift that clears the panel, never more than the picture's left margin; none when the
    // two cannot fit side by side (the panel then lies over the picture).
    private static float fShiftNeeded(float pfCanvasWidth, float pfFrame, float pfPanel)
    {
        if (!fFits(pfCanvasWidth, pfFrame)) return 0f;
        float lfMargin = (pfCanvasWidth - pfFrame) / 2f;
        return Mathf.Clamp(pfPanel - lfMargin, 0f, lfMargin);
    }
}
