using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>
/// Roaming sight: the view leaves the body and flies where the player steers it (the movement
/// keys, or in the second game the pointer held on a third of the view), while the body stands
/// still. It ends when its spell does (Stop); Escape ends a sight that began without a spell,
/// and any sight where the interface lets Escape end it, ending the spell with it.
/// </summary>
public sealed class UWRoamingSight : MonoBehaviour
{
    /// <summary>Reads the third of the view the pointer steers by: column 0 turns left, 2 right; row 0 flies on, 2 back.</summary>
    public delegate bool CellReader(out int piColumn, out int piRow);

    private const string InputHold = "roaming sight";

    /// <summary>Tiles a second the sight flies, and degrees a second it turns.</summary>
    private const float TilesPerSecond = 2f;
    private const float DegreesPerSecond = 90f;

    private static int msiRunning;
    private static int msiEscapedFrame = -1;

    private bool mbRunning;
    private bool mbWithoutSpell;
    private Transform mOView;
    private Transform mOViewParent;
    private Vector3 mOViewLocalPosition;
    private Quaternion mOViewLocalRotation;
    private Vector3 mOPosition;
    private float mfHeading;

    /// <summary>A roaming sight flies somewhere.</summary>
    public static bool IsAnyRunning => msiRunning > 0;

    /// <summary>Escape ended a roaming sight this frame, so the same press does nothing else.</summary>
    public static bool EndedByEscapeThisFrame => msiEscapedFrame == Time.frameCount;

    /// <summary>Ends the spell when Escape ends the sight.</summary>
    public Action SpellEnder { get; set; }

    /// <summary>Where the pointer steers; none reads no pointer.</summary>
    public CellReader PointerCell { get; set; }

    /// <summary>Takes the main camera from where the body sees, at pOFrom facing pfHeading degrees; a sight already flying flies on.</summary>
    public void Begin(Vector3 pOFrom, float pfHeading, bool pbWithoutSpell)
    {
        mbWithoutSpell = pbWithoutSpell;
        if (mbRunning)
        {
            return;
        }
        Camera lOCamera = Camera.main;
        if (lOCamera == null)
        {
            return;
        }
        mOView = lOCamera.transform;
        mOViewParent = mOView.parent;
        mOViewLocalPosition = mOView.localPosition;
        mOViewLocalRotation = mOView.localRotation;
        mOPosition = new Vector3(pOFrom.x, mOView.position.y, pOFrom.z);
        mfHeading = pfHeading;
        mOView.SetParent(null, true);
        mbRunning = true;
        msiRunning++;
        UWControlScheme.Shared?.HoldInput(InputHold);
        fPlaceView();
    }

    /// <summary>Gives the camera back to the body.</summary>
    public void Stop()
    {
        if (!mbRunning)
        {
            return;
        }
        mbRunning = false;
        msiRunning--;
        UWControlScheme.Shared?.ReleaseInput(InputHold);
        if (mOView != null)
        {
            mOView.SetParent(mOViewParent, false);
            mOView.localPosition = mOViewLocalPosition;
            mOView.localRotation = mOViewLocalRotation;
        }
        mOView = null;
    }

    private void OnDisable()
    {
        Stop();
    }

    private void Update()
    {
        if (!mbRunning)
        {
            return;
        }
        if (mOView == null)
        {
            Stop();
            return;
        }
        Keyboard lOKeys = Keyboard.current;
        if (lOKeys != null && lOKeys.escapeKey.wasPressedThisFrame
            && (mbWithoutSpell || UWControlScheme.Ui.Policy.RoamingSightEndsOnEscape))
        {
            msiEscapedFrame = Time.frameCount;
            Stop();
            if (!mbWithoutSpell)
            {
                SpellEnder?.Invoke();
            }
            return;
        }

        float lfTurn = 0f;
        float lfAhead = 0f;
        float lfRise = 0f;
        UWControls lOControls = UWControlScheme.SharedControls;
        if (lOControls != null && !UWControls.IsTextEntryActive)
        {
            Vector2 lOMove = lOControls.Player.Move.ReadValue<Vector2>();
            lfAhead = lOMove.y;
            lfTurn = Mathf.Clamp(lOControls.Player.Turn.ReadValue<float>() + lOMove.x, -1f, 1f);
            lfRise = lOControls.Player.HoverHeight.ReadValue<float>();
        }
        if (PointerCell != null && PointerCell(out int liColumn, out int liRow))
        {
            lfTurn = liColumn - 1;
            lfAhead = 1 - liRow;
        }

        float lfSeconds = Time.deltaTime;
        mfHeading += lfTurn * DegreesPerSecond * lfSeconds;
        float lfStep = TilesPerSecond * UWUnits.TileWorldSize * lfSeconds;
        mOPosition += Quaternion.Euler(0f, mfHeading, 0f) * new Vector3(0f, lfRise, lfAhead) * lfStep;
        // The sight stays over the map.
        float lfEdge = UWUnits.TileWorldSize * 64f;
        mOPosition.x = Mathf.Clamp(mOPosition.x, 0f, lfEdge);
        mOPosition.z = Mathf.Clamp(mOPosition.z, 0f, lfEdge);
        fPlaceView();
    }

    private void fPlaceView()
    {
        mOView.position = mOPosition;
        mOView.rotation = Quaternion.Euler(0f, mfHeading, 0f);
    }
}
