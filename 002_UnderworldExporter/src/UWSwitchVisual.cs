using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// How a wall switch or lever looks while the level runs: a pressed button sits into the wall,
/// a lever stands at its step. What changed is written back to the switch's object when the
/// world is saved (UWWorldSync).
/// </summary>
public sealed class UWSwitchVisual : MonoBehaviour
{
    /// <summary>How far a pressed button sits in, in world units.</summary>
    private const float PressDepth = 0.02f;
    /// <summary>A lever's turn per step.</summary>
    private const float LeverStepDegrees = 45f;
    /// <summary>Switch ids 0x170..0x17F; the ones 8 higher are set.</summary>
    private const int SwitchClassMask = 0x1F0;
    private const int SwitchClassBase = 0x170;
    private const int SwitchOnBit = 0x08;

    private Vector3 mORestPosition;
    private Quaternion mORestRotation;
    private int miStep;

    public bool IsPressed { get; private set; }

    /// <summary>Changed since the level was loaded.</summary>
    public bool WasToggled { get; private set; }

    private void Awake()
    {
        mORestPosition = transform.localPosition;
        mORestRotation = transform.localRotation;
        UWEntityInfo lOInfo = GetComponentInParent<UWEntityInfo>();
        UWObject lOData = lOInfo != null ? lOInfo.ObjectData : null;
        // A switch loaded set shows pressed from the start, and its rest is the pressed place.
        IsPressed = lOData != null && (lOData.ID & SwitchClassMask) == SwitchClassBase && (lOData.ID & SwitchOnBit) != 0;
        if (IsPressed)
        {
            mORestPosition += transform.localRotation * Vector3.forward * PressDepth;
        }
    }

    /// <summary>A button or switch pressed: it goes in, or comes out again.</summary>
    public void Toggle()
    {
        IsPressed = !IsPressed;
        WasToggled = true;
        fShow();
    }

    /// <summary>A lever moved to the step (0..7); any step but the first counts as set.</summary>
    public void Advance(int piStep)
    {
        miStep = piStep & 7;
        IsPressed = miStep != 0;
        WasToggled = true;
        fShow();
    }

    private void fShow()
    {
        transform.localRotation = mORestRotation * Quaternion.Euler(0f, 0f, miStep * LeverStepDegrees);
        transform.localPosition = mORestPosition - mORestRotation * Vector3.forward * (IsPressed && miStep == 0 ? PressDepth : 0f);
    }
}
