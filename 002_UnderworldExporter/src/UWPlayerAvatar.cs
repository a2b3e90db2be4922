/*
 * Answers the simulation's questions about the player by forwarding each one to whatever scene
 * objects exist at that moment: the view transform for position and facing, the movement component
 * for motion and jumps, the terrain poll, and the inventory and vitals. The only stored state is
 * the world, which is used solely for floor height. The second game world reads its own screen and
 * vitals objects instead of the scene's character and inventory. With no body, positions come back
 * as Nowhere or zero and commands do nothing, so no call order is required.
 */
using UnityEngine;
using UWDataImport.UWData;

// The player's body seen from the simulation: read from the main camera, or from the
// character without one. Resolved afresh on each read - nothing in it lives across a
// scene load.
public sealed class UWPlayerAvatar : IUWPlayerAvatar
{
    private readonly UWWorld mOWorld;

    internal UWPlayerAvatar(UWWorld pOWorld)
    {
        mOWorld = pOWorld;
    }

    /// <summary>
    /// The main camera wins over the character. The result is null only when neither exists, and
    /// every member checks for that.
    /// </summary>
    private static Transform fView
    {
        get
        {
            Camera oCamera = Camera.main;
            if (oCamera != null) return oCamera.transform;
            UWCharacter oCharacter = UWScene.Character;
            return oCharacter != null ? oCharacter.transform : null;
        }
    }

    public bool HasBody { get { return fView != null; } }

    /// <summary>
    /// The spot's horizontal place is the view's position, but its height is the world's floor
    /// height there, not the view's own height.
    /// </summary>
    public UWSpot FloorSpot
    {
        get
        {
            Transform oView = fView;
            if (oView == null || mOWorld == null)
            {
                return UWSpot.Nowhere;
            }
            Vector3 oFeet = oView.position;
            return UWWorld.SpotAt(oFeet, mOWorld.FloorZPosAt(oFeet));
        }
    }

    public UWSpot FeetSpot
    {
        get
        {
            Vector3 oFeet;
            if (!TryGetFeetPoint(out oFeet))
            {
                return UWSpot.Nowhere;
            }
            // The original height is shifted right by three bits, which divides by eight and
            // rounds down: 67 becomes 8.
            return UWWorld.SpotAt(oFeet, UWUnits.WorldHeightToOriginal(oFeet.y) >> 3);
        }
    }

    public bool TryGetFeetPoint(out Vector3 pOFeet)
    {
        Transform oView = fView;
        // The feet are derived from the view by the throw code. Without a view the point is zero
        // and the method returns false.
        pOFeet = oView != null ? UWPlayerThrow.GetFeet(oView) : Vector3.zero;
        return oView != null;
    }

    public void GetEyePosition(out float pfX, out float pfZ)
    {
        Transform oView = fView;
        pfX = oView != null ? oView.position.x : 0f;
        pfZ = oView != null ? oView.position.z : 0f;
    }

    public void GetViewDirection(out float pfX, out float pfZ)
    {
        Transform oView = fView;
        Vector3 oForward = oView != null ? new Vector3(oView.forward.x, 0f, oView.forward.z) : Vector3.zero;
        // A view looking almost straight up or down flattens to a vector of length 0.01 or less.
        // That vector and the viewless zero vector both fall back to world forward, which avoids
        // normalizing near zero and gives (0, 1).
        if (oForward.sqrMagnitude <= 0.0001f) oForward = Vector3.forward;
        oForward.Normalize();
        pfX = oForward.x;
        pfZ = oForward.z;
    }

    public float ViewYawDegrees
    {
        get
        {
            Transform oView = fView;
            // This is Unity's yaw, which lies in the range 0 to 360.
            return oView != null ? oView.eulerAngles.y : 0f;
        }
    }

    private static UWPlayerMovement fMovement()
    {
        UWCharacter oCharacter = UWScene.Character;
        // The movement component is searched from the character up through its parents, and is
        // null without a character.
        return oCharacter != null ? oCharacter.GetComponentInParent<UWPlayerMovement>() : null;
    }

    // These read the motion core's current state, falling back to the terrain poll without it.
    public bool IsSwimming
    {
        get
        {
            UWPlayerMovement oMovement = fMovement();
            if (oMovement != null && oMovement.UsesMotionCore)
            {
                return oMovement.Motion.CurrentState == UWPlayerMotion.State.Swimming;
            }
            UWPlayerTerrain oTerrain = UWScene.PlayerTerrain;
            return oTerrain != null && oTerrain.IsSwimming;
        }
    }

    public bool IsOnLava
    {
        get
        {
            UWPlayerMovement oMovement = fMovement();
            if (oMovement != null && oMovement.UsesMotionCore)
            {
                return oMovement.Motion.CurrentState == UWPlayerMotion.State.Lava;
            }
            UWPlayerTerrain oTerrain = UWScene.PlayerTerrain;
            return oTerrain != null && oTerrain.IsOnLava;
        }
    }

    public bool IsOnGround
    {
        get
        {
            UWPlayerMovement oMovement = fMovement();
            // With no movement component the player counts as on the ground.
            return oMovement == null || oMovement.IsWalkingOnGround;
        }
    }

    public UWInventoryModel Inventory
    {
        get
        {
            // If the second world has no current screen, this falls through to the scene's
            // inventory.
            if (UWGameRun.IsSecondGameWorld && UWGameScreenUw2.Current != null)
            {
                return UWGameScreenUw2.Current.Inventory;
            }
            UWInventory oInventory = UWScene.Inventory;
            return oInventory != null ? oInventory.Model : null;
        }
    }

    public UWPlayerVitals Vitals
    {
        get { return CurrentVitals; }
    }

    // The currently loaded game's vitals, resolved afresh on each call.
    public static UWPlayerVitals CurrentVitals
    {
        get
        {
            // Unlike Inventory, the second world never falls back to the character here; it
            // returns null when its vitals object is missing.
            if (UWGameRun.IsSecondGameWorld)
            {
                return UWVitalsUw2.Current != null ? UWVitalsUw2.Current.Vitals : null;
            }
            UWCharacter oCharacter = UWScene.Character;
            return oCharacter != null ? oCharacter.Vitals : null;
        }
    }

    public int DamageTypeProof
    {
        get
        {
            if (UWGameRun.IsSecondGameWorld)
            {
                // With no source, the proof value is 0.
                return UWVitalsUw2.Current != null ? UWVitalsUw2.Current.DamageTypeProof : 0;
            }
            UWCharacter oCharacter = UWScene.Character;
            return oCharacter != null ? oCharacter.DamageTypeProof : 0;
        }
    }

    public void BounceUp(int piIntensity)
    {
        UWPlayerMovement oMovement = fMovement();
        if (oMovement != null)
        {
            oMovement.BounceUp(piIntensity);
        }
    }

    public bool Jump(int piForce, bool pbStop, int piMinimum)
    {
        UWPlayerMovement oMovement = fMovement();
        return oMovement != null && oMovement.Jump(piForce, pbStop, piMinimum);
    }

    public void FollowFloor(int piOldZPos, int piNewZPos, bool pbSetHeight)
    {
        UWPlayerMovement oMovement = fMovement();
        if (oMovement != null)
        {
            oMovement.FollowFloor(piOldZPos, piNewZPos, pbSetHeight);
        }
    }

    public void LeaveCombatMode()
    {
        // The second world leaves the fight through its screen, and the first clears the
        // interaction's combat flag.
        if (UWGameRun.IsSecondGameWorld)
        {
            UWGameScreenUw2.LeaveFight();
        }
        else
        {
            Interaction oInteraction = UWScene.Interaction;
            if (oInteraction != null)
            {
                oInteraction.IsCombatModeActive = false;
            }
        }
    }
}
