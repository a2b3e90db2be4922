/*
 * Lazily builds one material from the weapon UI shader on first use and shares it among every
 * graphic passed in. If the shader is missing, the error is logged once and further lookups stop,
 * leaving each graphic's material as it was.
 */
using UnityEngine;
using UnityEngine.UI;

// Applies the UW/WeaponUI shader to a weapon UI graphic.
public static class UWWeaponFilterUI
{
    private const string ShaderName = "UW/WeaponUI";
    private static Material mOMaterial;
    private static bool mbMissing;

    public static void Apply(Graphic pOGraphic)
    {
        if (pOGraphic == null) return;

        if (mOMaterial == null && !mbMissing)
        {
            Shader oShader = Shader.Find(ShaderName);
            if (oShader == null)
            {
                Debug.LogError("UI: shader " + ShaderName + " not found - the weapon stays in the original's pixels.");
                mbMissing = true;
                return;
            }
            mOMaterial = new Material(oShader);
            mOMaterial.name = "UW Weapon (UI)";
        }

        // The material is only assigned when it differs, so repeated calls do not reset it.
        if (mOMaterial != null && pOGraphic.material != mOMaterial)
        {
            pOGraphic.material = mOMaterial;
        }
    }
}
