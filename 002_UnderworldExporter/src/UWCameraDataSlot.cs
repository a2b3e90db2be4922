using UnityEngine;
using UnityEngine.Rendering.Universal;

// The camera's UniversalAdditionalCameraData, fetched ONCE per camera rather than
// with a GetComponent every frame.
public sealed class UWCameraDataSlot {
    private Camera mOCamera;
    private UniversalAdditionalCameraData mOData;

    // Null for a null camera. A different camera fetches again; a null data fetches
    // again.
    public UniversalAdditionalCameraData Get(Camera pOCamera) {
        // A null camera gives null and keeps the cached pair.
        if (pOCamera == null)
            return null;
        // Fetches again when the camera changes or when the cached data is missing or destroyed,
        // since Unity's == treats destroyed objects as null.
        if (pOCamera != mOCamera || mOData == null) {
            mOCamera = pOCamera;
            mOData = pOCamera.GetComponent<UniversalAdditionalCameraData>();
        }
        return mOData;
    }
}
