using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// Centres the whole block of glyphs in its Text on the Text's own rect, shifting
// every vertex by whole canvas units.
[RequireComponent(typeof(Text))]
public class UWCentredGlyph : BaseMeshEffect {
    // Found once rather than per call.
    private Text mOText;

    public override void ModifyMesh(VertexHelper pOHelper) {
        // There is nothing to shift when the mesh has no vertices.
        if (!IsActive() || pOHelper.currentVertCount == 0)
            return;
        if (mOText == null)
            mOText = GetComponent<Text>();
        TextGenerator lOGenerator = mOText != null ? mOText.cachedTextGenerator : null;
        if (lOGenerator == null || lOGenerator.vertexCount == 0)
            return;

        // The generator's vertices are in points; the helper's are in canvas
        // units, so convert before comparing.
        float lfUnitsPerPoint = mOText.pixelsPerUnit > 0f ? 1f / mOText.pixelsPerUnit : 1f;

        // Bounds over the generator's vertices.
        Vector2 lOMin = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 lOMax = new Vector2(float.MinValue, float.MinValue);

        foreach (UIVertex lVertex in lOGenerator.verts) {
            Vector2 lPosition = (Vector2)(lVertex.position * lfUnitsPerPoint);
            lOMin = Vector2.Min(lOMin, lPosition);
            lOMax = Vector2.Max(lOMax, lPosition);
        }

        // With no vertices read, min stays above max and there are no bounds to centre.
        if (lOMin.x > lOMax.x)
            return;

        // The shift is measured on the generator's bounds but applied to the helper's vertices.
        Vector2 lOShift = mOText.rectTransform.rect.center - (lOMin + lOMax) * 0.5f;
        // Whole canvas units.
        lOShift = new Vector2(Mathf.Floor(lOShift.x + 0.49f), Mathf.Floor(lOShift.y + 0.49f));
        if (lOShift == Vector2.zero)
            return;

        UIVertex lOVertex = new UIVertex();
        for (int liIndex = 0; liIndex < pOHelper.currentVertCount; liIndex++) {
            pOHelper.PopulateUIVertex(ref lOVertex, liIndex);
            lOVertex.position += (Vector3)lOShift;
            pOHelper.SetUIVertex(lOVertex, liIndex);
        }
    }
}
