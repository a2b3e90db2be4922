using UnityEngine;

// Scales the HUD frame horizontally by the classic screen's pixel-aspect factor.
// Children's values are unchanged; this holds only the frame's horizontal pixel-aspect factor.
public class UWPixelAspectFrame : MonoBehaviour
{
    private void LateUpdate()
    {
        float fFactor = UWClassicScreen.HorizontalPixelFactor;
        // Checked every frame so a changed factor is followed, but the scale is written only when
        // it differs.
        if (!Mathf.Approximately(transform.localScale.x, fFactor))
        {
            transform.localScale = new Vector3(fFactor, 1f, 1f);
        }
    }
}
