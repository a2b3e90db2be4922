using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Letting go of the thing on the pointer over the view: in its upper part the thing is thrown
/// the way the pointer aims, lower down it is set down in front of the player. Also where the
/// player's feet are under the view, and the view's pixels as the pointer and the aim read them
/// (the first game's view is 172 x 113, the second's missile window 208 x 128, y from the bottom).
/// </summary>
public static class UWPlayerThrow
{
    public const int ViewWidth = 172;
    public const int ViewHeight = 113;
    public const int ViewWidthUw2 = 208;
    public const int ViewHeightUw2 = 128;

    /// <summary>The share of the view's height from the bottom below which a thing is set down, not thrown.</summary>
    public const float SetDownShare = 0.4f;

    /// <summary>The speed byte a thrown thing leaves the hand with.</summary>
    public const int ThrowSpeed = 12;

    /// <summary>How far ahead of the feet a thing is set down (world units).</summary>
    public const float SetDownAhead = UWUnits.TileWorldSize * 0.5f;

    /// <summary>The feet under a view: the player's place when the view is the player's, else straight below it on the floor.</summary>
    public static Vector3 GetFeet(Transform pOView)
    {
        if (pOView == null)
        {
            return Vector3.zero;
        }
        UWPlayerMovement lOMovement = pOView.GetComponentInParent<UWPlayerMovement>();
        if (lOMovement != null)
        {
            return lOMovement.transform.position;
        }
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        Vector3 lOAt = pOView.position;
        return new Vector3(lOAt.x, lOLoader != null ? lOLoader.GetFloorHeightAt(lOAt) : lOAt.y, lOAt.z);
    }

    /// <summary>The heading byte (256 a turn, 0 north) a body faces.</summary>
    public static int GetPlayerHeading(Transform pOBody)
    {
        return pOBody != null ? UWHeadings.DegreesToHeadingByte(pOBody.eulerAngles.y) : 0;
    }

    /// <summary>A screen point as a pixel of the first game's view, clamped to it.</summary>
    public static void GetPointerInView(UWGameUI pOUi, Vector2 pOScreen, out int piX, out int piY)
    {
        piX = Mathf.Clamp(Mathf.FloorToInt(pOUi.ClassicScreen.GetHorizontalFractionInGameArea(pOScreen) * ViewWidth), 0, ViewWidth - 1);
        piY = Mathf.Clamp(Mathf.FloorToInt(pOUi.ClassicScreen.GetVerticalFractionInGameArea(pOScreen) * ViewHeight), 0, ViewHeight - 1);
    }

    /// <summary>A screen point as a pixel of the view, when the view is the whole screen.</summary>
    public static void GetPointerInFullScreenView(Vector2 pOScreen, out int piX, out int piY)
    {
        piX = Mathf.Clamp(Mathf.FloorToInt(pOScreen.x / Mathf.Max(1, Screen.width) * ViewWidth), 0, ViewWidth - 1);
        piY = Mathf.Clamp(Mathf.FloorToInt(pOScreen.y / Mathf.Max(1, Screen.height) * ViewHeight), 0, ViewHeight - 1);
    }

    /// <summary>The heading and pitch through a pixel of the first game's view.</summary>
    public static void GetMissileAim(int piX, int piY, Transform pOView, out int piHeading, out int piPitch)
    {
        fAimThrough((piX + 0.5f) / ViewWidth, (piY + 0.5f) / ViewHeight, pOView, out piHeading, out piPitch);
    }

    /// <summary>The heading and pitch through a pixel of the second game's missile window.</summary>
    public static void GetMissileAimUw2(int piX, int piY, Transform pOView, out int piHeading, out int piPitch)
    {
        fAimThrough((piX + 0.5f) / ViewWidthUw2, (piY + 0.5f) / ViewHeightUw2, pOView, out piHeading, out piPitch);
    }

    private static void fAimThrough(float pfAcross, float pfUp, Transform pOView, out int piHeading, out int piPitch)
    {
        Camera lOCamera = pOView != null ? pOView.GetComponent<Camera>() : null;
        Vector3 lODirection = lOCamera != null ? lOCamera.ViewportPointToRay(new Vector3(pfAcross, pfUp, 0f)).direction
            : (pOView != null ? pOView.forward : Vector3.forward);
        UWMissiles.AimFromDirection(lODirection, ThrowSpeed, out piHeading, out piPitch);
    }

    /// <summary>The pointer's thing let go at a screen point over the first game's view.</summary>
    public static bool TryDropOrThrow(Vector2 pOScreen, Transform pOCamera, UWInventory pOInventory, UWLevelLoader pOLoader, UWGameUI pOUi, Interaction pOInteraction)
    {
        if (pOCamera == null || pOUi == null)
        {
            return false;
        }
        GetPointerInView(pOUi, pOScreen, out int liX, out int liY);
        return TryDropOrThrowAtView(liX, liY, pOCamera, pOInventory, pOLoader, pOInteraction);
    }

    /// <summary>
    /// The pointer's thing let go at a pixel of the view: thrown from the upper part, set down in
    /// front from the lower. False when it stays on the pointer (no room).
    /// </summary>
    public static bool TryDropOrThrowAtView(int piX, int piY, Transform pOView, UWInventory pOInventory, UWLevelLoader pOLoader, Interaction pOInteraction)
    {
        UWObject lOItem = pOInventory != null ? pOInventory.CursorItem : null;
        if (lOItem == null || pOLoader == null || pOView == null)
        {
            return false;
        }
        DataImport lOData = pOLoader.UWDataImporter;
        bool lbDone;
        if (piY >= ViewHeight * SetDownShare)
        {
            GetMissileAim(piX, piY, pOView, out int liHeading, out int liPitch);
            int liDamage = pOInteraction != null ? pOInteraction.GetThrownMissileBaseDamage(lOItem.ID) : 0;
            int liType = pOInteraction != null ? pOInteraction.GetThrownMissileDamageType(lOItem.ID) : 0;
            lbDone = UWMissiles.Ensure(pOLoader).LaunchFromPlayer(lOItem, lOItem.ID, liHeading, liPitch, ThrowSpeed,
                Mathf.Max(0, liDamage), liType, -1, pOInteraction, lOItem.Quality, -1) != null;
        }
        else
        {
            lbDone = TryFindDropSpot(lOItem, pOView, pOLoader, out Vector3 lOSpot)
                && pOLoader.SpawnDroppedObject(lOItem, lOSpot, true, UWLevelLoader.HeadingFromDirection(pOView.forward));
        }
        if (!lbDone)
        {
            if (pOInteraction != null) pOInteraction.AddGeneralMessage(UWGameSession.Current.Game.Combat.NoRoomToFireString);
            return false;
        }
        if (lOData != null) UWObjectMechanics.ExtinguishInWorld(lOItem, lOData.Textures);
        pOInventory.TakeCursorItem();
        pOInventory.ApplyCarriedLight();
        UWMoonstoneRules.OnPutIntoWorld(lOItem, pOLoader.CurrentLevelIndex + 1);
        return true;
    }

    /// <summary>The second game's throw: from the upper part of the missile window only; false keeps the thing for setting down.</summary>
    public static bool TryThrowUw2(UWObject pOItem, int piX, int piY, Transform pOView, UWLevelLoader pOLoader, UWAttackUw2 pOAttack)
    {
        if (pOItem == null || pOLoader == null || pOView == null || piY < ViewHeightUw2 * SetDownShare)
        {
            return false;
        }
        GetMissileAimUw2(piX, piY, pOView, out int liHeading, out int liPitch);
        int liDamage = pOAttack != null ? pOAttack.GetThrownMissileBaseDamage(pOItem.ID) : 0;
        int liType = pOAttack != null ? pOAttack.GetThrownMissileDamageType(pOItem.ID) : 0;
        return UWMissiles.Ensure(pOLoader).LaunchFromPlayer(pOItem, pOItem.ID, liHeading, liPitch, ThrowSpeed,
            Mathf.Max(0, liDamage), liType, -1, pOAttack, pOItem.Quality, -1) != null;
    }

    /// <summary>
    /// Where a thing is set down: ahead of the feet where the floor is open and no higher than a
    /// step over them, else at the feet. False when neither holds it.
    /// </summary>
    public static bool TryFindDropSpot(UWObject pOItem, Transform pOView, UWLevelLoader pOLoader, out Vector3 pOSpot)
    {
        Vector3 lOFeet = GetFeet(pOView);
        Vector3 lOAhead = new Vector3(pOView.forward.x, 0f, pOView.forward.z);
        lOAhead = lOAhead.sqrMagnitude > 0f ? lOAhead.normalized : Vector3.forward;
        foreach (float lfAhead in new[] { SetDownAhead, 0f })
        {
            Vector3 lOTry = lOFeet + lOAhead * lfAhead;
            UWLevel lOLevel = pOLoader != null ? pOLoader.CurrentLevel : null;
            if (lOLevel != null && UWPlacement.FitsAtEighths(lOLevel, UWTileQueries.WorldToEighths(lOTry.x), UWTileQueries.WorldToEighths(lOTry.z),
                lOFeet.y + UWUnits.ZPosToWorld(UWEasyMovement.DropAllowanceZPos)))
            {
                pOSpot = new Vector3(lOTry.x, 0f, lOTry.z);
                return true;
            }
        }
        pOSpot = lOFeet;
        return false;
    }
}
