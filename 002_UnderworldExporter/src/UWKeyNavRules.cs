using UnityEngine;

/// <summary>The keyboard navigator's arithmetic: bringing the focus into view, and a key's step on a slider.</summary>
public static class UWKeyNavRules
{
    /// <summary>The scroll that shows the span [top, bottom] of the content in a view this high; the least move, kept in 0..max.</summary>
    public static float RevealScroll(float pfScroll, float pfView, float pfTop, float pfBottom, float pfMax)
    {
        float lfScroll = pfScroll;
        if (pfBottom > lfScroll + pfView) lfScroll = pfBottom - pfView;
        // The top wins over the bottom for a span taller than the view.
        if (pfTop < lfScroll) lfScroll = pfTop;
        return Mathf.Clamp(lfScroll, 0f, Mathf.Max(0f, pfMax));
    }

    /// <summary>How far to move a span [min, max] to lie within [low, high]; its low edge wins when it does not fit.</summary>
    public static float RevealShift(float pfMin, float pfMax, float pfLow, float pfHigh)
    {
        if (pfMin < pfLow) return pfLow - pfMin;
        if (pfMax > pfHigh) return Mathf.Max(pfHigh - pfMax, pfLow - pfMin);
        return 0f;
    }

    /// <summary>A slider's value after a key's step (piSlide -1 or 1): one step, or a hundredth of the range without one, on the step's grid, in range.</summary>
    public static float SliderKeyValue(float pfValue, int piSlide, float pfStep, float pfMin, float pfMax)
    {
        float lfStep = pfStep > 0f ? pfStep : (pfMax - pfMin) / 100f;
        if (lfStep <= 0f) return pfValue;
        float lfValue = pfValue + piSlide * lfStep;
        if (pfStep > 0f) lfValue = pfMin + Mathf.Round((lfValue - pfMin) / lfStep) * lfStep;
        return Mathf.Clamp(lfValue, Mathf.Min(pfMin, pfMax), Mathf.Max(pfMin, pfMax));
    }
}
