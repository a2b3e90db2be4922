using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Where the player looks: up and down by the look keys (and the pad's look stick), and, in the
/// modern interface, with the mouse - its sideways moves turning the player through the motion's
/// turn, its other moves tilting the view. A swing sways the view to one side and back (a spell's
/// or a blow's). Sits on the player; tilts the camera under it.
/// </summary>
public sealed class UWPlayerLook : MonoBehaviour
{
    /// <summary>How far the view tilts up or down, in degrees.</summary>
    public const float PitchLimit = 60f;

    /// <summary>Degrees a second the look keys tilt by.</summary>
    public const float KeyPitchSpeed = 60f;

    /// <summary>Degrees of turn per pixel of mouse at look speed 1.</summary>
    public const float MouseDegreesPerPixel = 0.15f;

    /// <summary>Degrees one step of a swing sways the view by, and how fast it comes back.</summary>
    public const float SwingDegreesPerStep = 6f;
    public const float SwingReturnPerSecond = 30f;

    private float mfPitch;
    private float mfSwing;
    private Camera mOCamera;
    private UWControlScheme mOScheme;
    private UWPlayerMovement mOMovement;

    /// <summary>The view's tilt, degrees up.</summary>
    public float Pitch => mfPitch;

    /// <summary>Sways the view piSteps to the right (to the left when negative); it comes back by itself.</summary>
    public void Swing(int piSteps)
    {
        mfSwing = Mathf.Clamp(mfSwing + piSteps * SwingDegreesPerStep, -90f, 90f);
    }

    private void Start()
    {
        mOCamera = GetComponentInChildren<Camera>();
        mOScheme = GetComponent<UWControlScheme>();
        mOMovement = GetComponent<UWPlayerMovement>();
    }

    private void Update()
    {
        UWControls lOControls = mOScheme != null ? mOScheme.Controls : null;
        bool lbInWorld = lOControls != null && mOMovement != null && mOMovement.Motion != null && !mOScheme.IsWorldInputBlocked
            && !UWScreenUi.IsScreenMenuOpen && !UnderworldExporter.UWModernUi.IsMenuOpen;
        // A free modern pointer (UWModernPointer.Free) leaves the mouse to the windows.
        bool lbMouseLook = lbInWorld && UWControlScheme.IsModern && !UWModernPointer.IsFree;
        UWPointer.IsLookLocked = lbMouseLook;
        if (lbInWorld)
        {
            fReadKeys(lOControls);
        }
        if (lbMouseLook && UWPointer.IsCaptured)
        {
            fReadMouse();
        }
        mfSwing = Mathf.MoveTowards(mfSwing, 0f, SwingReturnPerSecond * Time.deltaTime);
        if (mOCamera != null)
        {
            mOCamera.transform.localRotation = Quaternion.Euler(-mfPitch, mfSwing, mOMovement != null ? mOMovement.ViewBank : 0f);
        }
    }

    private void fReadKeys(UWControls pOControls)
    {
        UnityEngine.InputSystem.InputAction lOUp = pOControls.FindAction(UWActionTable.PlayerMap, "LookUp");
        UnityEngine.InputSystem.InputAction lODown = pOControls.FindAction(UWActionTable.PlayerMap, "LookDown");
        UnityEngine.InputSystem.InputAction lOReset = pOControls.FindAction(UWActionTable.PlayerMap, "LookReset");
        float lfTilt = (lOUp != null && lOUp.IsPressed() ? 1f : 0f) - (lODown != null && lODown.IsPressed() ? 1f : 0f);
        if (!UWGamepadPointer.IsDriving)
        {
            float lfStick = pOControls.Player.LookStick.ReadValue<Vector2>().y;
            lfTilt += UWUserSettingsTable.StickInvertY.Read(UWUserSettings.Data) ? -lfStick : lfStick;
        }
        mfPitch = Mathf.Clamp(mfPitch + Mathf.Clamp(lfTilt, -1f, 1f) * KeyPitchSpeed * Time.deltaTime, -PitchLimit, PitchLimit);
        if (lOReset != null && lOReset.WasPressedThisFrame())
        {
            mfPitch = 0f;
        }
    }

    /// <summary>The mouse's move: its tilt straight onto the view, its turn into the motion's next step.</summary>
    private void fReadMouse()
    {
        Vector2 lODelta = UWPointer.Delta * UWUserSettingsTable.MouseLookSpeed.Read(UWUserSettings.Data) * MouseDegreesPerPixel;
        float lfRise = UWUserSettingsTable.MouseInvertY.Read(UWUserSettings.Data) ? -lODelta.y : lODelta.y;
        mfPitch = Mathf.Clamp(mfPitch + lfRise, -PitchLimit, PitchLimit);
        // The turn a step makes is ticks * TurnStep * (input / 4) / 4 (UWPlayerMotion), so the
        // input that turns by the mouse's degrees over this frame's ticks is worked back from it.
        float lfTicks = Mathf.Max(1f, Time.deltaTime * UWMotionStepper.TicksPerSecond);
        float lfAngle = lODelta.x * UWEasyMovement.Circle / 360f;
        int liTurnStep = Mathf.Max(1, UWRules.Current.Motion.TurnStep);
        mOMovement.Motion.TurnInput += Mathf.RoundToInt(lfAngle * 16f / (lfTicks * liTurnStep));
    }
}
