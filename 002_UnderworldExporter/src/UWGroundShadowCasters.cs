using UnityEngine;
using UWDataImport.UWData;

// Which creatures and objects cast the ground shadow, and how broad it is.
//
// Who casts is decided per object by UWGroundShadowRule.Casts; the width is the
// object's own hit-box. The sprite itself is never touched.
public static class UWGroundShadowCasters
{
    public const string BillboardShaderName        = "UW/Billboard";
    public const string BillboardPaletteShaderName = "UW/BillboardPalette";

    // Width comes from the hit-box, so the shadow is as wide as the thing really
    // is, not as wide as its texture.
    // False where nothing casts, so the caller leaves the marker to look after itself.
    public static bool TryGetWidth(UWEntityInfo pOEntity, bool pbPaletteSprites, out float pfWidth)
    {
        // Every false return leaves the width at zero.
        pfWidth = 0f;
        if (pOEntity == null || pOEntity.ObjectData == null)
            return false;

        // The rule gets the object's ID and whether a UWProjectileFlight component is on it, so a
        // thrown or flying object can be judged apart from the same object lying still.
        if (!UWGroundShadowRule.Casts(pOEntity.ObjectData.ID, pOEntity.GetComponent<UWProjectileFlight>() != null))
            return false;

        // It has to be a sprite: a mesh of its own has no frame to measure.
        MeshRenderer lORenderer = pOEntity.GetComponent<MeshRenderer>();
        Shader lOShader = lORenderer != null && lORenderer.sharedMaterial != null ? lORenderer.sharedMaterial.shader : null;
        if (lOShader == null)
            return false;

        string lsShader = lOShader.name;
        // The palette billboard shader counts only when palette sprites are switched on. Any other
        // shader means no shadow.
        if (lsShader != BillboardShaderName && !(pbPaletteSprites && lsShader == BillboardPaletteShaderName))
            return false;

        BoxCollider lOBox = pOEntity.GetComponent<BoxCollider>();
        // A sprite without a BoxCollider still casts. The rule's fallback width is used and the
        // result is still true.
        pfWidth = lOBox != null ? UWGroundShadowRule.Width(true, lOBox.size.x, lOBox.size.z) : UWGroundShadowRule.Width(false, 0f, 0f);
        return true;
    }

}
