using UnityEngine;

/// <summary>
/// The view a camera trap shows: for a few seconds a second camera looks out from the trap's
/// place, over the main camera's picture, then gives the view back.
/// </summary>
public sealed class UWRemoteCamera : MonoBehaviour
{
    /// <summary>The remote view once a trap has shown it; null before.</summary>
    public static UWRemoteCamera Current { get; private set; }

    public Camera ViewCamera { get; private set; }

    private float mfUntil;

    /// <summary>The view is on the screen.</summary>
    public bool IsActive => ViewCamera != null && ViewCamera.enabled;

    /// <summary>Shows the view from pOPoint, facing pfHeading degrees, for pfSeconds of game time; false when there is no main camera to cover.</summary>
    public static bool Show(Vector3 pOPoint, float pfHeading, float pfSeconds)
    {
        Camera lOMain = Camera.main;
        if (lOMain == null)
        {
            return false;
        }
        if (Current == null)
        {
            GameObject lOObject = new GameObject("Remote camera");
            Current = lOObject.AddComponent<UWRemoteCamera>();
            Current.ViewCamera = lOObject.AddComponent<Camera>();
        }
        Camera lOView = Current.ViewCamera;
        lOView.transform.position = pOPoint;
        lOView.transform.rotation = Quaternion.Euler(0f, pfHeading, 0f);
        lOView.fieldOfView = lOMain.fieldOfView;
        lOView.rect = lOMain.rect;
        lOView.depth = lOMain.depth + 1f;
        lOView.enabled = true;
        Current.mfUntil = Time.time + pfSeconds;
        return true;
    }

    private void Update()
    {
        if (!IsActive)
        {
            return;
        }
        if (Time.time >= mfUntil)
        {
            ViewCamera.enabled = false;
            return;
        }
        // The main camera's rect follows the window and the interface; the view keeps to it.
        Camera lOMain = Camera.main;
        if (lOMain != null) ViewCamera.rect = lOMain.rect;
    }

    private void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }
}
