using UnityEngine;

/// <summary>
/// The view's shake - a quake, a blow, being drunk: the camera jumps up and down by a few units
/// for a number of rounds (the original's frames, RoundsPerSecond to a second), and is put back
/// where it was when the rounds are over. Sits on the main camera.
/// </summary>
public sealed class UWScreenShake : MonoBehaviour
{
    /// <summary>The original's frames, in which a shake's length is counted.</summary>
    public const float RoundsPerSecond = 18f;

    /// <summary>How far one step of strength moves the view, in world units (a height step is 2).</summary>
    public const float UnitsPerStrength = 1.5f;

    /// <summary>The rounds a blow shakes for, at any strength.</summary>
    public const int DamageRounds = 6;

    private float mfLeft;
    private int miStrength;
    private Vector3 mOApplied;

    /// <summary>The main camera's shake, added on first use; null without a camera.</summary>
    public static UWScreenShake Ensure()
    {
        Camera lOCamera = Camera.main;
        if (lOCamera == null)
        {
            return null;
        }
        UWScreenShake lOShake = lOCamera.GetComponent<UWScreenShake>();
        return lOShake != null ? lOShake : lOCamera.gameObject.AddComponent<UWScreenShake>();
    }

    /// <summary>A blow's shake, as strong as the blow's level.</summary>
    public static void ShakeOnDamage(int piLevel)
    {
        UWScreenShake lOShake = Ensure();
        if (lOShake != null && piLevel > 0)
        {
            lOShake.Shake(piLevel, DamageRounds);
        }
    }

    public bool IsShaking
    {
        get { return mfLeft > 0f; }
    }

    /// <summary>Shakes for piRounds at piStrength; a stronger or longer shake under way is kept.</summary>
    public void Shake(int piStrength, int piRounds)
    {
        miStrength = Mathf.Max(miStrength, piStrength);
        mfLeft = Mathf.Max(mfLeft, piRounds / RoundsPerSecond);
    }

    private void Update()
    {
        // The last frame's jolt comes off before anything moves the camera this frame.
        fTakeBack();
    }

    private void LateUpdate()
    {
        if (mfLeft <= 0f)
        {
            return;
        }
        mfLeft -= Time.deltaTime;
        if (mfLeft <= 0f)
        {
            miStrength = 0;
            return;
        }
        mOApplied = new Vector3(0f, Random.Range(-1f, 1f) * miStrength * UnitsPerStrength, 0f);
        transform.localPosition += mOApplied;
    }

    private void OnDisable()
    {
        fTakeBack();
    }

    private void fTakeBack()
    {
        transform.localPosition -= mOApplied;
        mOApplied = Vector3.zero;
    }
}
