using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An animated object's picture: its billboard steps through the frames in a loop, on game time.
/// Disabled, it keeps the frame it shows.
/// </summary>
public sealed class UWAnimatedBillboard : MonoBehaviour
{
    /// <summary>An effect's length in ticks is also its frames: four to the second.</summary>
    public const float DefaultFramesPerSecond = 4f;

    /// <summary>The pictures each animated object has in the animation art, one run after another.</summary>
    public const int FramesPerAnimation = 5;

    private readonly List<Texture2D> mOFrames = new List<Texture2D>();
    private float mfFramesPerSecond = DefaultFramesPerSecond;
    private float mfStartedAt;
    private int miStartFrame;
    private int miShown = -1;

    public void SetFrames(List<Texture2D> pOFrames, float pfFramesPerSecond)
    {
        mOFrames.Clear();
        if (pOFrames != null) mOFrames.AddRange(pOFrames);
        mfFramesPerSecond = pfFramesPerSecond;
        StartAt(0);
    }

    /// <summary>Runs the animation from a frame now.</summary>
    public void StartAt(int piFrame)
    {
        miStartFrame = piFrame;
        mfStartedAt = Time.time;
        miShown = -1;
        fShow(piFrame);
    }

    private void Update()
    {
        fShow(miStartFrame + Mathf.FloorToInt((Time.time - mfStartedAt) * mfFramesPerSecond));
    }

    private void fShow(int piFrame)
    {
        if (mOFrames.Count == 0)
        {
            return;
        }
        int liFrame = ((piFrame % mOFrames.Count) + mOFrames.Count) % mOFrames.Count;
        if (liFrame == miShown)
        {
            return;
        }
        MeshRenderer lORenderer = GetComponent<MeshRenderer>();
        if (lORenderer == null || lORenderer.sharedMaterial == null)
        {
            return;
        }
        lORenderer.sharedMaterial.mainTexture = mOFrames[liFrame];
        miShown = liFrame;
    }
}
