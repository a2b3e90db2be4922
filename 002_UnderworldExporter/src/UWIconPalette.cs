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
    private static Material msOMaterial;
    private static Material msOSmooth;

    public static void Apply(Graphic pOGraphic)
    {
        fApply(pOGraphic, ref msOMaterial, ShaderName, "UW Icon Palette (UI)");
    }

    public static void ApplySmooth(Graphic pOGraphic)
    {
        fApply(pOGraphic, ref msOSmooth, SmoothShaderName, "UW Icon Palette Smooth (UI)");
    }

    private static void fApply(Graphic pOGraphic, ref Material pOMaterial, string psShader, string psName)
    {
        if (pOGraphic == null) return;
        if (pOMaterial == null)
        {
            Shader lOShader = Shader.Find(psShader);
            if (lOShader == null)
            {
                Debug.LogWarning("UI: shader " + psShader + " not found - icons show their raw indices.");
                return;
            }
            pOMaterial = new Material(lOShader) { name = psName };
        }
        if (pOGraphic.material != pOMaterial) pOGraphic.material = pOMaterial;
    }
}
