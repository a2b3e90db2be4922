using System;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The level loader's objects: finding a body by its object, and putting objects into the level
/// and taking them off through the level's edits, which the world view follows with the bodies.
/// </summary>
public partial class UWLevelLoader
{
    /// <summary>The step an object may climb onto a floor when it is checked to fit.</summary>
    public const int FitStep = 8;

    /// <summary>The tile a point of the world lies on.</summary>
    public UWTilePos WorldPositionToTile(Vector3 pOPosition)
    {
        return UWTileQueries.WorldToTile(pOPosition.x, pOPosition.z);
    }

    /// <summary>The floor's height (world units) under a point; 0 off the level.</summary>
    public float GetFloorHeightAt(Vector3 pOPosition)
    {
        UWTilePos lOAt = WorldPositionToTile(pOPosition);
        UWTile lOTile = CurrentLevel != null ? CurrentLevel.GetTile(lOAt.X, lOAt.Y) : null;
        return lOTile != null ? UWTileQueries.FloorHeightAt(lOTile, pOPosition.x, pOPosition.z, lOAt.X, lOAt.Y) : 0f;
    }

    /// <summary>A direction as an object's heading: the nearest eighth of a turn, 0 north.</summary>
    public static int HeadingFromDirection(Vector3 pODirection)
    {
        return UWHeadings.DegreesToEighth(Mathf.Atan2(pODirection.x, pODirection.z) * Mathf.Rad2Deg);
    }

    public bool TryGetEntity(UWObject pOData, out UWEntityInfo pOEntity)
    {
        return mOView.TryGetEntity(pOData, out pOEntity);
    }

    /// <summary>Every body of the level, those hidden too.</summary>
    public UWEntityInfo[] GetWorldEntities()
    {
        return mOView.GetWorldEntities();
    }

    /// <summary>An object's body follows its data again (place, count, look); false when it has none.</summary>
    public bool RedrawObject(UWObject pOObject)
    {
        return pOObject != null && mOView.Redraw(pOObject, pOObject.TileX, pOObject.TileY);
    }

    /// <summary>The objects a tile lists that have no body yet get theirs.</summary>
    public void SpawnPendingObjectsInTile(int piTileX, int piTileY)
    {
        UWTile lOTile = CurrentLevel != null ? CurrentLevel.GetTile(piTileX, piTileY) : null;
        if (lOTile != null)
        {
            mOView.SpawnTileObjects(piTileX, piTileY, lOTile);
        }
    }

    /// <summary>Takes an object off the level, its body with it; false when the level did not hold it.</summary>
    public bool RemoveObjectFromWorld(UWObject pOObject)
    {
        return mOEdit != null && mOEdit.Remove(pOObject);
    }

    /// <summary>Forgets an object the level no longer holds, so a save does not bring it back.</summary>
    public void ForgetObjectData(UWObject pOObject)
    {
        if (mOEdit != null)
        {
            mOEdit.Forget(pOObject);
        }
    }

    /// <summary>Moves an object's data to another tile's list (a creature walking on).</summary>
    public void MoveObjectData(UWObject pOObject, int piTileX, int piTileY)
    {
        if (mOEdit != null)
        {
            mOEdit.Move(pOObject, piTileX, piTileY);
        }
    }

    /// <summary>Whether an object of that id fits at a place (eighths) and height; a flier climbs any floor.</summary>
    public bool ObjectFitsAt(int piObjectId, int piX8, int piY8, int piZ, bool pbFlier = false, int piRange = FitStep)
    {
        UWMotionCore lOCore = new UWMotionCore(UWMotionHost.Ensure(this), mOData != null ? mOData.CommonObjectProperties : null);
        return lOCore.CheckIfItemFitsInTile(piObjectId, 0, piX8, piY8, piZ, false, pbFlier ? UWMotionCore.CeilingZ : piRange, out _, out _);
    }

    /// <summary>An object onto a tile at its own place in the tile and its own height.</summary>
    public bool SpawnObjectInTileAtTemplatePosition(UWObject pOObject, int piTileX, int piTileY)
    {
        return mOEdit != null && pOObject != null
            && mOEdit.Place(pOObject, piTileX, piTileY, pOObject.XPos, pOObject.YPos, pOObject.ZPos, true, UWWorldEdit.Arrival.Created) != UWWorldEdit.PlaceResult.Refused;
    }

    /// <summary>An object put back where it lay, at its old place in the tile's list.</summary>
    public bool PlaceRestingObject(UWObject pOObject, int piTileX, int piTileY, UWWorldEdit.Arrival peArrival, int piListIndex)
    {
        UWWorldEdit.Arrival leArrival = piListIndex >= 0 ? UWWorldEdit.Arrival.InPlace : peArrival;
        return mOEdit != null && pOObject != null
            && mOEdit.Place(pOObject, piTileX, piTileY, pOObject.XPos, pOObject.YPos, pOObject.ZPos, false, leArrival, piListIndex) != UWWorldEdit.PlaceResult.Refused;
    }

    /// <summary>An object onto the nearest tile within piRange of the one asked for that holds it, at its own place in the tile.</summary>
    public bool PutAtTemplatePosition(UWObject pOObject, int piTileX, int piTileY, int piRange)
    {
        UWLevel lOLevel = CurrentLevel;
        if (lOLevel == null || pOObject == null)
        {
            return false;
        }
        float lfHeight = UWUnits.ZPosToWorld(pOObject.ZPos);
        bool lbFound = UWArrivalRules.FindGoodXAndY(piTileX, piTileY,
            (piX, piY) => lOLevel.GetTile(piX, piY) != null ? lOLevel.GetTile(piX, piY).TileType : UWTile.TileTypeEnum.solid,
            (piX, piY) => Math.Abs(piX - piTileX) <= piRange && Math.Abs(piY - piTileY) <= piRange
                && UWPlacement.FitsAtEighths(lOLevel, (piX << 3) + pOObject.XPos, (piY << 3) + pOObject.YPos, lfHeight),
            null, out int liX, out int liY);
        return lbFound && SpawnObjectInTileAtTemplatePosition(pOObject, liX, liY);
    }

    /// <summary>A new object of that id onto a tile's middle, on its floor.</summary>
    public bool SpawnObjectById(int piObjectId, int piTileX, int piTileY, UWWorldEdit.Arrival peArrival, int piQuantity)
    {
        return SpawnObjectById(piObjectId, piTileX, piTileY, piQuantity, UWObjectFactory.Unset, null, peArrival);
    }

    /// <summary>
    /// A new object of that id onto a tile: at a point of the world when one is given (its floor
    /// when the point's height is 0), else in the tile's middle on its floor. It may be set up
    /// before it arrives, and take the list place of an object it replaces.
    /// </summary>
    public bool SpawnObjectById(int piObjectId, int piTileX, int piTileY, int piQuantity, int piQuality,
        Vector3? spawnPosition = null, UWWorldEdit.Arrival arrival = UWWorldEdit.Arrival.Created,
        Action<UWObject> configure = null, int editSlotToReuse = -1)
    {
        UWObject lOObject = UWObjectFactory.Create(piObjectId, mOData, piQuantity, piQuality);
        if (lOObject == null || mOEdit == null)
        {
            return false;
        }
        configure?.Invoke(lOObject);
        int liX8 = (piTileX << 3) + UWObjectFactory.DefaultFinePosition;
        int liY8 = (piTileY << 3) + UWObjectFactory.DefaultFinePosition;
        float lfHeight = 0f;
        if (spawnPosition.HasValue)
        {
            liX8 = UWTileQueries.WorldToEighths(spawnPosition.Value.x);
            liY8 = UWTileQueries.WorldToEighths(spawnPosition.Value.z);
            lfHeight = spawnPosition.Value.y;
        }
        int liZ = lfHeight > 0f ? UWUnits.WorldToZPos(lfHeight) : fFloorZPosAt(liX8, liY8);
        UWWorldEdit.Arrival leArrival = editSlotToReuse >= 0 ? UWWorldEdit.Arrival.InPlace : arrival;
        return mOEdit.Place(lOObject, piTileX, piTileY, liX8 & 7, liY8 & 7, liZ, true, leArrival, editSlotToReuse) != UWWorldEdit.PlaceResult.Refused;
    }

    /// <summary>
    /// An object let fall around a point: the nearest free spot within the radius (eighths) where
    /// it fits, away from world containers when asked; at the given height when asked, else on the
    /// floor; into the fallback tile's middle when no spot is free. False when nothing took it.
    /// </summary>
    public bool SpawnScatteredAround(UWObject pOObject, Vector3 pOCentre, int piRadius, UWTilePos pOFallbackTile,
        bool pbAvoidWorldContainers, bool pbStayCentred, bool pbCanSink = false, bool pbAtHeight = false, int piZ = 0)
    {
        if (pOObject == null || mOEdit == null || CurrentLevel == null)
        {
            return false;
        }
        int liCentreX = UWTileQueries.WorldToEighths(pOCentre.x);
        int liCentreY = UWTileQueries.WorldToEighths(pOCentre.z);
        float lfHeight = pbAtHeight ? UWUnits.ZPosToWorld(piZ) : Mathf.Max(pOCentre.y, GetFloorHeightAt(pOCentre));
        int liRadius = UWPlacement.PlacementRadius(mOQueries, pOObject.ID);
        int liX, liY;
        if (!UWPlacement.TryScatter(mOQueries, liCentreX, liCentreY, piRadius, liRadius, lfHeight,
            pbAvoidWorldContainers ? (Func<int, int, bool>)fHoldsNoContainer : null, out liX, out liY, pbStayCentred))
        {
            liX = (pOFallbackTile.X << 3) + 3;
            liY = (pOFallbackTile.Y << 3) + 3;
        }
        int liZ = pbAtHeight ? piZ : fFloorZPosAt(liX, liY);
        return mOEdit.Place(pOObject, liX >> 3, liY >> 3, liX & 7, liY & 7, liZ, pbCanSink, UWWorldEdit.Arrival.Landed) != UWWorldEdit.PlaceResult.Refused;
    }

    /// <summary>Whether the tile of a spot (eighths) holds no container a thing could fall into.</summary>
    private bool fHoldsNoContainer(int piX8, int piY8)
    {
        UWTile lOTile = CurrentLevel != null ? CurrentLevel.GetTile(piX8 >> 3, piY8 >> 3) : null;
        return lOTile == null || !lOTile.ObjectsInTile.Exists(pO => pO != null && pO.GetCategory() == UWObject.ObjectCategoryEnum.Container);
    }

    /// <summary>An object let go at a point: onto its tile at that place, on the floor when the point's height is 0.</summary>
    public bool SpawnDroppedObject(UWObject pOObject, Vector3 pOPosition, bool pbSetOwner = false, int heading = -1)
    {
        if (pOObject == null || mOEdit == null)
        {
            return false;
        }
        if (pbSetOwner)
        {
            // What the player lets go belongs to nobody.
            pOObject.Owner = 0;
        }
        if (heading >= 0)
        {
            pOObject.Heading = (ushort)(heading & 7);
        }
        int liX8 = UWTileQueries.WorldToEighths(pOPosition.x);
        int liY8 = UWTileQueries.WorldToEighths(pOPosition.z);
        int liZ = pOPosition.y > 0f ? UWUnits.WorldToZPos(pOPosition.y) : fFloorZPosAt(liX8, liY8);
        return mOEdit.Place(pOObject, liX8 >> 3, liY8 >> 3, liX8 & 7, liY8 & 7, liZ, true, UWWorldEdit.Arrival.Landed) != UWWorldEdit.PlaceResult.Refused;
    }

    /// <summary>A ward on a tile: an unlinked move trigger, which the trap rules treat as the ward.</summary>
    public bool SpawnWardRune(int piTileX, int piTileY)
    {
        return SpawnObjectById(UWTrapRules.MoveTriggerId, piTileX, piTileY, 0, UWObjectFactory.Unset);
    }

    /// <summary>A timed effect (an animation object) at a point, drawn piDepthBias nearer the view, from a frame.</summary>
    public void SpawnEffectAt(int piObjectId, Vector3 pOAt, float pfSeconds, float pfDepthBias = 0f, int piStartFrame = 0)
    {
        UWObject lOEffect = UWObjectFactory.Create(piObjectId, mOData);
        if (lOEffect == null || mOEdit == null || !mOEdit.TryTakeEffectSlot(out int liToken))
        {
            return;
        }
        UWTilePos lOTile = WorldPositionToTile(pOAt);
        foreach (GameObject lOBody in mOView.SpawnUnlisted(lOEffect, lOTile.X, lOTile.Y, CurrentLevel.GetTile(lOTile.X, lOTile.Y), false))
        {
            Transform lOView = fView();
            lOBody.transform.position = lOView != null ? pOAt + (lOView.position - pOAt).normalized * pfDepthBias : pOAt;
            lOBody.AddComponent<UWEffectLifetime>().Hold(mOEdit, liToken);
            UWAnimatedBillboard lOBillboard = lOBody.GetComponent<UWAnimatedBillboard>();
            if (lOBillboard != null)
            {
                lOBillboard.StartAt(piStartFrame);
            }
            Destroy(lOBody, Mathf.Max(0f, pfSeconds));
        }
    }

    /// <summary>The texture look changed: every body of the level takes its pictures anew.</summary>
    public void ApplyTextureLook()
    {
        mOSpawner.ForgetPictures();
        foreach (UWEntityInfo lOEntity in GetWorldEntities())
        {
            if (lOEntity != null && lOEntity.ObjectData != null)
            {
                RedrawObject(lOEntity.ObjectData);
            }
        }
    }

    /// <summary>Armageddon: everything on the level goes.</summary>
    public void ApplyArmageddon()
    {
        if (mOEdit != null)
        {
            mOEdit.WipeAll();
        }
    }

    /// <summary>The floor's height step (ZPos) at a place in eighths; 0 off the level.</summary>
    private int fFloorZPosAt(int piX8, int piY8)
    {
        UWTile lOTile = CurrentLevel != null ? CurrentLevel.GetTile(piX8 >> 3, piY8 >> 3) : null;
        return lOTile != null
            ? UWUnits.WorldToZPos(UWTileQueries.FloorHeightAt(lOTile, UWUnits.EighthsToWorldAxis(piX8), UWUnits.EighthsToWorldAxis(piY8), piX8 >> 3, piY8 >> 3))
            : 0;
    }
}
