using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The classic interface's fit to the window: the 320x200 frame as large as the window holds it
/// (its columns as wide as the pixel aspect makes them), and the canvas that scale gives.
/// </summary>
public static class UWUiFit
{
    public const float FrameWidth = 320f;
    public const float FrameHeight = 200f;

    /// <summary>Screen pixels per canvas unit.</summary>
    public static float Scale
    {
        get
        {
            float lfByHeight = Screen.height / FrameHeight;
            float lfByWidth = Screen.width / (FrameWidth * UWClassicScreen.HorizontalPixelFactor);
            return Mathf.Max(0.0001f, Mathf.Min(lfByHeight, lfByWidth));
        }
    }

    /// <summary>The canvas's width in units: the whole window, the frame and its margins.</summary>
    public static float CanvasWidth
    {
        get { return Screen.width / Scale; }
    }

    public static float CanvasHeight
    {
        get { return Screen.height / Scale; }
    }

    /// <summary>The pixels below the frame: half the height the frame leaves.</summary>
    public static float BottomMarginPixels
    {
        get { return Mathf.Max(0f, (CanvasHeight - FrameHeight) / 2f) * Scale; }
    }

    /// <summary>Sets a classic canvas's scaler to the fit.</summary>
    public static void Apply(CanvasScaler pOScaler)
    {
        if (pOScaler == null) return;
        pOScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        pOScaler.scaleFactor = Scale;
    }
}
