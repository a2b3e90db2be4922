using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws the pointer's picture while the game holds the pointer: the system cursor is hidden then,
/// so the picture goes on its own canvas above everything, its hotspot on the pointer. Made once,
/// it outlives scene loads as the pointer's own state does.
/// </summary>
public sealed class UWPointerPicture : MonoBehaviour
{
    private static UWPointerPicture msOInstance;
    private RawImage mOImage;

    public static void Ensure()
    {
        if (msOInstance != null) return;
        GameObject lOObject = new GameObject("UW Pointer Picture");
        DontDestroyOnLoad(lOObject);
        msOInstance = lOObject.AddComponent<UWPointerPicture>();
    }

    private void Awake()
    {
        Canvas lOCanvas = UWUiKit.CreateOverlayCanvas(transform, "Pointer Canvas", UWUiSorting.Pointer);
        mOImage = UWUiKit.CreateRawImage(lOCanvas.transform, "Pointer", UWUiKit.BottomLeft, UWUiKit.TopLeft);
    }

    /// <summary>After every script's Update, so this frame's picture and position are drawn.</summary>
    private void LateUpdate()
    {
        mOImage.enabled = UWPointer.IsDrawn;
        if (!mOImage.enabled) return;
        Texture2D lOPicture = UWPointer.Picture;
        mOImage.texture = lOPicture;
        mOImage.rectTransform.sizeDelta = new Vector2(lOPicture.width, lOPicture.height);
        // The hotspot counts down from the picture's top left, the pointer up from the screen's
        // bottom left.
        mOImage.rectTransform.anchoredPosition = UWPointer.Position + new Vector2(-UWPointer.Hotspot.x, UWPointer.Hotspot.y);
    }
}
