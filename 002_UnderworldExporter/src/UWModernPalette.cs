/*
 * Keeps fixed, read-only colours that other interface code reads directly, and a helper that
 * derives a copy of any colour with a different alpha, so the fields themselves are never altered.
 */
using UnityEngine;

/// <summary>
/// Colour values shared by the modern interface's surfaces.
/// </summary>
public static class UWModernPalette {
    public static readonly Color Gold = new Color(0.925f, 0.77f, 0.44f, 1.0f);          // #ECC470
    /// <summary>
    /// The three-argument constructor leaves alpha at 1, so these entries are as opaque as the ones
    /// that pass 1.0f explicitly.
    /// </summary>
    public static readonly Color Text = new Color(0.94f, 0.87f, 0.71f);
    public static readonly Color Dim = new Color(0.78f, 0.71f, 0.57f);
    public static readonly Color Rule = new Color(0.47f, 0.28f, 0.12f, 1.0f);
    public static readonly Color LightText = new Color(1.0f, 0.92f, 0.69f, 1.0f);      // #FFEBB0
    public static readonly Color HudText = new Color(0.86f, 0.86f, 0.84f, 1.0f);
    public static readonly Color Outline = new Color(0.16f, 0.09f, 0.04f, 0.9f);
    public static readonly Color Accent = new Color(0.8f, 0.64f, 0.34f, 1.0f);         // #CCA357
    public static readonly Color Grey = new Color(0.55f, 0.5f, 0.42f);
    public static readonly Color RunesText = new Color(0.77f, 0.84f, 1.0f);
    public static readonly Color BadgeFill = new Color(0.18f, 0.094f, 0.035f, 1.0f);
    public static readonly Color InputFill = new Color(0.1f, 0.06f, 0.03f, 0.85f);
    /// <summary>
    /// Color is a struct, so the parameter is a copy: setting its alpha leaves the caller's value
    /// and the shared fields untouched, and only the altered copy is returned.
    /// </summary>
    public static Color WithAlpha(Color pOColour, float pfAlpha) {
        pOColour.a = pfAlpha;
        return pOColour;
    }
}
