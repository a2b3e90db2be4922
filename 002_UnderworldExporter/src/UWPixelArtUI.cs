using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gives an interface graphic drawn from the game's pixel art the material that keeps its pixels
/// crisp at any scale (UW/PixelArtUI), or, for the pictures that keep the original's own look
/// (the flasks and the gem), UW/PixelArtUIOriginal.
/// </summary>
public static class UWPixelArtUI
{
    private const string ShaderName = "UW/PixelArtUI";
    private const string OriginalShaderName = "UW/PixelArtUIOriginal";
    private const string MissingShader = "the picture keeps the default material.";
    private static Material msOMaterial;
    private static Material msOOriginal;

    public static void Apply(Graphic pOGraphic)
    {
        ApplyShader(pOGraphic, ref msOMaterial, ShaderName, "UW Pixel Art (UI)", MissingShader);
    }

    public static void ApplyOriginal(Graphic pOGraphic)
    {
        ApplyShader(pOGraphic, ref msOOriginal, OriginalShaderName, "UW Pixel Art Original (UI)", MissingShader);
    }

    // One material per look, shared by every graphic; a missing shader leaves the graphic as it is
    // and warns with psMissing. UWIconPalette's looks go through here too.
    internal static void ApplyShader(Graphic pOGraphic, ref Material pOMaterial, string psShader, string psName, string psMissing)
    {
        if (pOGraphic == null) return;
        if (pOMaterial == null)
        {
            Shader lOShader = Shader.Find(psShader);
            if (lOShader == null)
            {
                Debug.LogWarning("UI: shader " + psShader + " not found - " + psMissing);
                return;
            }
            pOMaterial = new Material(lOShader) { name = psName };
        }
        if (pOGraphic.material != pOMaterial) pOGraphic.material = pOMaterial;
    }
}
