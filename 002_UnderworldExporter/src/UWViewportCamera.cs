using UnityEngine;

/// <summary>
/// Where the main camera draws: inside the classic screen's view window, or over the whole window
/// when the modern interface shows no classic screen.
/// </summary>
public sealed class UWViewportCamera
{
    private static readonly Rect FullScreen = new Rect(0f, 0f, 1f, 1f);

    private readonly UWGameUI mOUi;
    private Camera mOCamera;

    public UWViewportCamera(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    public void Attach(Camera pOCamera)
    {
        mOCamera = pOCamera;
    }

    /// <summary>Fits the camera to the view window (pbClassic) or to the whole window, each frame, as the window may have changed.</summary>
    public void Apply(bool pbClassic)
    {
        if (mOCamera == null || Screen.width <= 0 || Screen.height <= 0)
        {
            return;
        }

        Rect lORect = FullScreen;
        if (pbClassic)
        {
            // The game area is in screen pixels, y up, as the camera's rect counts.
            Rect lOArea = mOUi.ClassicScreen.GameAreaRect;
            lORect = new Rect(lOArea.x / Screen.width, lOArea.y / Screen.height, lOArea.width / Screen.width, lOArea.height / Screen.height);
        }
        if (mOCamera.rect != lORect)
        {
            mOCamera.rect = lORect;
        }
    }
}
