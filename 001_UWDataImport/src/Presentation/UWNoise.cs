namespace UWDataImport.Presentation;

using System;
using UWDataImport.UWData;

/// <summary>Deterministic hashed and smoothed noise for the HUD art.</summary>
public static class UWNoise
{
    public const int GrainLayer = 99;

    /// <summary>Three integers in, one value in [0, 1) out, the same on every run.</summary>
    public static float Hash(int piX, int piY, int piLayer)
    {
        // Relies on unchecked int arithmetic: the products and the multiply below wrap on
        // overflow, and in a checked context they would throw instead.
        var iHash = piX * 73856093 ^ piY * 19349663 ^ piLayer * 83492791;
        // The uint cast makes the shift logical, so the sign bit is not smeared down and negative
        // hashes mix the same way as positive ones.
        iHash ^= (int)((uint)iHash >> 13);
        iHash *= 1540483477;
        iHash ^= (int)((uint)iHash >> 15);
        // Keeps the low 24 bits so the value fits a float exactly; the largest is 16777215 /
        // 16777216, so 1.0 is never returned.
        return ((uint)iHash & 0xFFFFFF) / 16777216f;
    }

    /// <summary>One stream's value at a fractional co-ordinate: the four cells around it, blended with smoothed weights.</summary>
    public static float Smooth(int piLayer, float pfX, float pfY)
    {
        // Math.Floor rather than a cast, so negative co-ordinates fall to the cell below: -0.5
        // gives cell -1 and fraction 0.5, keeping the fraction in [0, 1).
        var iX0 = (int)Math.Floor(pfX);
        var iY0 = (int)Math.Floor(pfY);
        var fTx = fSmoothStep(pfX - iX0);
        var fTy = fSmoothStep(pfY - iY0);

        var fTop = fLerp(Hash(iX0, iY0, piLayer), Hash(iX0 + 1, iY0, piLayer), fTx);
        var fBottom = fLerp(Hash(iX0, iY0 + 1, piLayer), Hash(iX0 + 1, iY0 + 1, piLayer), fTx);
        return fLerp(fTop, fBottom, fTy);
    }

    /// <remarks>
    ///   Three octaves, summed in a fixed order so the result is the same on every platform.
    /// </remarks>
    public static float Clouds(int piX, int piY, int piLayer)
    {
        var fNoise = 0f;
        for (var iOctave = 0; iOctave < CloudCells.Length; iOctave++)
        {
            // Octave i reads layer piLayer + i, so two callers whose layers differ by 1 or 2 share
            // streams. The weights sum to 1, so the result stays in [0, 1).
            fNoise += CloudWeights[iOctave] * Smooth(piLayer + iOctave, piX / CloudCells[iOctave], piY / CloudCells[iOctave]);
        }

        return fNoise;
    }

    private static readonly float[] CloudCells = { 24f, 10f, 4f };
    private static readonly float[] CloudWeights = { 0.55f, 0.3f, 0.15f };
    private static float fSmoothStep(float pfT) => pfT * pfT * (3f - 2f * pfT);

    private static float fLerp(float pfA, float pfB, float pfT) => pfA + (pfB - pfA) * UWMath.Clamp(pfT, 0f, 1f);
}
