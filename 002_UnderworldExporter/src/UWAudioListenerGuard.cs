using UnityEngine;

/// UNITY AUDIO SYSTEM (LOST SOUND): with zero AudioListeners the AudioManager goes fully dormant - even
/// PlayOneShot/clip.Play become no-ops (only Start does queue, and then plays nothing either). The UW
/// scene scripts attach or reuse an AudioListener, but a second GameObject (e.g. the inventory light
/// ray) also carries one AND has no active camera, leaving those listeners permanently inactive. Fallback
/// guarantee: if no enabled + active listener exists, one is added to a camera (ideally the game camera).
/// Only a guarantee, never a source of double listeners.
public static class UWAudioListenerGuard
{
    /// @param pOFallback  object to receive a listener if no camera exists either and nothing is active
    public static void Ensure(GameObject pOFallback)
    {
        foreach (var lOListener in Object.FindObjectsByType<AudioListener>())
        {
            // An enabled listener on an inactive object hears nothing, so both checks must pass.
            // Any one such listener ends the search, and no second listener is added.
            if (lOListener.enabled && lOListener.gameObject.activeInHierarchy)
            {
                return;
            }
        }

        var lCamera = Camera.main;
        // Camera.main takes precedence over the fallback object.
        var lTarget = lCamera != null ? lCamera.gameObject : pOFallback;

        // With no camera and no fallback, nothing is attached and playback stays silent.
        if (lTarget == null)
        {
            return;
        }

        lTarget.AddComponent<AudioListener>();
        Debug.Log("UWAudioListenerGuard: no active AudioListener found - attached one to '" + lTarget.name + "', otherwise everything stays silent.");
    }
}
