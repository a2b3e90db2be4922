using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gives an icon graphic the material that reads its texture as palette indices (red holds the
/// index, alpha whether it draws; UWUploadPixels.IconIndices) and colours them through the
/// palette and colour tables in force, point-sampled (UW/IconPalette) or, for icons drawn at
/// their own size in the modern interface, smoothed (UW/IconPaletteSmooth).
/// </summary>
public static class UWIconPalette
{
    private const string ShaderName = "UW/IconPalette";
    private const string SmoothShaderName = "UW/IconPaletteSmooth";
    private const string MissingShader = "icons show their raw indices.";
    private static Material msOMaterial;
    private static Material msOSmooth;

    public static void Apply(Graphic pOGraphic)
    {
        UWPixelArtUI.ApplyShader(pOGraphic, ref msOMaterial, ShaderName, "UW Icon Palette (UI)", MissingShader);
    }

    public static void ApplySmooth(Graphic pOGraphic)
    {
        UWPixelArtUI.ApplyShader(pOGraphic, ref msOSmooth, SmoothShaderName, "UW Icon Palette Smooth (UI)", MissingShader);
    }
}
