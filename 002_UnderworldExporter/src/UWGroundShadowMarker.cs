using UnityEngine;
using UWDataImport.UWData;

// Marks a game object whose drop-shadow will be created after the level is loaded.
// The marker says only how wide the shadow is.
public class UWGroundShadowMarker : MonoBehaviour
{
    /// <summary>
    /// The shadow's width. It stays zero until something assigns it.
    /// </summary>
    public float Width;
}
