/*
 * Measures the player's horizontal speed each frame and paces footstep sounds from how far the
 * player moved. Step and EasyStep share the toggle that alternates the two step effects and the
 * time before which no step plays. Stand and Step share the point the next move is measured from.
 * Step measures against its previous call, so it expects to be called every frame, with Stand
 * resetting the origin.
 */
using UnityEngine;

// The player's footsteps, paced by the player's horizontal speed.
// - the player's own smoothed horizontal speed is measured here as well.
public sealed class UWPlayerFootsteps
{
    /// <summary>
    /// Converts rule ticks to seconds: the easy-step pause of 100 ticks lasts about 0.39 s.
    /// </summary>
    private const float PitTicksPerSecond = 256f;
    private const float SpeedSmoothingSeconds = 0.1f;

    private Vector3 mOLastFramePosition;
    private bool mbHasLastFramePosition;
    private float mfNextStepTime;
    private bool mbStepToggle;
    private Vector3 mOLastStepPosition;
    private const float EasyStepPauseTicks = 100f;

    public float ActualHorizontalSpeed { get; private set; }
    public float SmoothedHorizontalSpeed { get; private set; }

    public void MeasureSpeed(Vector3 pOPosition, float pfNormalForwardSpeed)
    {
        Vector3 oPosition = pOPosition;
        // The first call with a positive frame time has no previous position and records speed 0,
        // while a frame time of zero keeps the last speed.
        if (mbHasLastFramePosition && Time.deltaTime > 0f)
        {
            Vector3 oMovedXZ = oPosition - mOLastFramePosition;
            oMovedXZ.y = 0f;
            ActualHorizontalSpeed = oMovedXZ.magnitude / Time.deltaTime;
        }
        else if (Time.deltaTime > 0f)
        {
            ActualHorizontalSpeed = 0f;
        }
        mOLastFramePosition = oPosition;
        mbHasLastFramePosition = true;

        if (Time.deltaTime > 0f)
        {
            // The target is capped at twice the normal forward speed, so a sudden jump in position
            // cannot spike the smoothed value.
            float fTarget = Mathf.Min(ActualHorizontalSpeed, pfNormalForwardSpeed * 2f);
            // The blend factor is 1 - exp(-dt / 0.1), so smoothing keeps the same pace at any
            // frame rate. At 60 fps it is about 0.154.
            SmoothedHorizontalSpeed = Mathf.Lerp(SmoothedHorizontalSpeed, fTarget, 1f - Mathf.Exp(-Time.deltaTime / SpeedSmoothingSeconds));
        }
    }

    public float MomentumFraction { get; private set; }

    public void Stand(Vector3 pOPosition)
    {
        MomentumFraction = 0f;
        mOLastStepPosition = pOPosition;
    }

    public void EasyStep(bool pbOnFoot)
    {
        if (!pbOnFoot) return;
        UWAudioService.PlayEffect(mbStepToggle ? 1 : 2, UWDataImport.UWData.UWFootstepRules.NoteOffset(0));
        mbStepToggle = !mbStepToggle;
        mfNextStepTime = Time.time + (EasyStepPauseTicks / PitTicksPerSecond);
    }

    public void Step(Vector3 pOPosition, float pfFullSpeed, bool pbOnFoot)
    {
        Vector3 oPosition = pOPosition;
        // The horizontal distance moved since the last step.
        Vector3 oMovedXZ = oPosition - mOLastStepPosition;
        mOLastStepPosition = oPosition;

        // Speeds are expressed in tiles per second at 64 units per tile. With a full speed of 128
        // and a move of 1.6 units in 1/60 s, the speed is 1.5 against 2, giving a momentum of
        // 0.75.
        float fFullSpeedPerSecond = pfFullSpeed / 64f;
        float fMovedMagnitude = new Vector3(oMovedXZ.x, 0f, oMovedXZ.z).magnitude;
        float fMovedSpeedPixels = Time.deltaTime > 0f ? fMovedMagnitude / Time.deltaTime : 0f;
        float fSpeedPerSecond = fMovedSpeedPixels / 64f;

        MomentumFraction = fFullSpeedPerSecond > 0f ? Mathf.Clamp01(fSpeedPerSecond / fFullSpeedPerSecond) : 0f;

        // A move of a whole tile or more in one frame plays no footstep.
        bool bBigStep = fMovedMagnitude >= 64f;
        // Each skipped case pushes the next step 0.2 s ahead, so walking that resumes does not
        // sound a step at once.
        if (!pbOnFoot || Time.deltaTime <= 0f || bBigStep)
        {
            mfNextStepTime = Time.time + 0.2f;
            return;
        }

        // Below 0.3 tiles per second counts as standing.
        if (fSpeedPerSecond < 0.3f)
        {
            mfNextStepTime = Time.time + 0.2f;
            return;
        }
        if (Time.time < mfNextStepTime) return;

        int iMomentum = UWDataImport.UWData.UWFootstepRules.Momentum(fSpeedPerSecond, fFullSpeedPerSecond);
        UWAudioService.PlayEffect(mbStepToggle ? 1 : 2, UWDataImport.UWData.UWFootstepRules.NoteOffset(iMomentum));
        mbStepToggle = !mbStepToggle;

        // Faster momentum picks its own interval, which sets when the next step may sound.
        int iIntervalTicks = UWDataImport.UWData.UWFootstepRules.IntervalTicks(iMomentum);
        mfNextStepTime = Time.time + (iIntervalTicks / PitTicksPerSecond);
    }
}
