using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps a canvas's CanvasScaler fitted to the screen: applied before other
/// components wake, and again every frame.
/// </summary>
[DefaultExecutionOrder( -200 )]
[RequireComponent( typeof( CanvasScaler ) )]
public class UWFitCanvas : MonoBehaviour
{
    private CanvasScaler mOScaler;

    /// <summary>
    /// With execution order -200 this runs before components on the default order read the canvas
    /// size.
    /// </summary>
    private void Awake()
    {
        mOScaler = GetComponent<CanvasScaler>();
        UWUiFit.Apply( mOScaler );
    }

    /// <summary>
    /// Applied every frame so resolution and window size changes take effect without an event.
    /// </summary>
    private void Update()
    {
        UWUiFit.Apply( mOScaler );
    }
}
