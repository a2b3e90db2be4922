using System;
using System.Collections.Generic;
using UnityEngine;
using UnderworldRevisited.Build;
using UWDataImport.UWData;

/// <summary>The standing world's APPEARANCE: it spawns each object a level's tiles hold, keeps the data-to-scene registry, and
/// re-renders from the level's edit events - a new strike (clear-and-respawn), one object gone, or a placement.</summary>
public sealed class UWWorldView
{
    private readonly Transform mOObjectRoot;
    private readonly Func<UWObjectSpawner> mFSpawner;
    private readonly Action<GameObject> mOApplyRenderMode;
    private UWWorldEdit mOEdit;
    /// <summary>
    /// Maps each data object to its scene entity; entries can outlive a destroyed visual.
    /// </summary>
    private readonly Dictionary<UWObject, UWEntityInfo> mEntityByData = new Dictionary<UWObject, UWEntityInfo>();

    public UWWorldView(Transform pOObjectRoot, Func<UWObjectSpawner> pFSpawner, Action<GameObject> pOApplyRenderMode)
    {
        mOObjectRoot = pOObjectRoot;
        mFSpawner = pFSpawner;
        mOApplyRenderMode = pOApplyRenderMode;
    }

    public Transform ObjectRoot { get { return mOObjectRoot; } }

    public void Attach(UWWorldEdit pOEdit)
    {
        // Detaching first keeps handlers from being subscribed twice or left on the old edit.
        Detach();
        mOEdit = pOEdit;
        if (mOEdit == null) return;
        mOEdit.ObjectPlaced += fOnPlaced;
        mOEdit.ObjectRemoved += fOnRemoved;
        mOEdit.LevelCleared += fOnCleared;
    }

    public void Detach()
    {
        if (mOEdit == null) return;
        mOEdit.ObjectPlaced -= fOnPlaced;
        mOEdit.ObjectRemoved -= fOnRemoved;
        mOEdit.LevelCleared -= fOnCleared;
        mOEdit = null;
    }

    public void RebuildRegistry()
    {
        // Rescans every child, inactive ones included; a later entity with the same data wins.
        mEntityByData.Clear();
        if (mOObjectRoot == null) return;
        foreach (UWEntityInfo loEntity in mOObjectRoot.GetComponentsInChildren<UWEntityInfo>(true))
            if (loEntity.ObjectData != null) mEntityByData[loEntity.ObjectData] = loEntity;
    }

    public bool TryGetEntity(UWObject pOData, out UWEntityInfo pOEntity)
    {
        // Null data is answered here because a dictionary lookup throws on a null key.
        if (pOData != null) return mEntityByData.TryGetValue(pOData, out pOEntity);
        pOEntity = null;
        return false;
    }

    public bool Holds(UWObject pOData)
    {
        UWEntityInfo loEntity;
        // An entry whose entity Unity has already destroyed compares equal to null and so is not
        // held.
        return TryGetEntity(pOData, out loEntity) && loEntity != null;
    }

    public UWEntityInfo[] GetWorldEntities()
    {
        return mOObjectRoot != null ? mOObjectRoot.GetComponentsInChildren<UWEntityInfo>(true) : new UWEntityInfo[0];
    }

    private void fRegister(Transform pOSpawned)
    {
        if (pOSpawned == null) return;
        foreach (UWEntityInfo loEntity in pOSpawned.GetComponentsInChildren<UWEntityInfo>(true))
            if (loEntity.ObjectData != null) mEntityByData[loEntity.ObjectData] = loEntity;
    }

    /// <summary>Applies the scene's render mode to everything spawned after position piChildCountBefore.</summary>
    public void ApplyRenderModeFrom(int piChildCountBefore)
    {
        if (mOObjectRoot == null || mOApplyRenderMode == null) return;
        // Relies on the spawner appending new children at the end of the root.
        for (int liChild = piChildCountBefore; liChild < mOObjectRoot.childCount; liChild++) mOApplyRenderMode(mOObjectRoot.GetChild(liChild).gameObject);
    }

    /// <summary>Spawns the tile's unheld objects; returns the number spawned.</summary>
    public int SpawnTileObjects(int piTileX, int piTileZ, UWTile pOTile)
    {
        if (mOObjectRoot == null || pOTile == null || pOTile.ObjectsInTile == null) return 0;
        UWObjectSpawner loSpawner = mFSpawner();
        // A copy is enumerated, so changes to the tile's list while spawning cannot break the
        // loop.
        UWObject[] laObjects = pOTile.ObjectsInTile.ToArray();
        int liBefore = mOObjectRoot.childCount;
        int liSpawned = 0;
        foreach (UWObject loObject in laObjects)
            if (!Holds(loObject)) { loSpawner.SpawnSingleObject(piTileX, piTileZ, pOTile, loObject, mOObjectRoot); liSpawned++; }
        ApplyRenderModeFrom(liBefore);
        RebuildRegistry();
        return liSpawned;
    }

    /// <summary>Spawns an object that is not at a listed tile position; returns what was spawned, and optionally registers it
    /// as belonging to the world.</summary>
    public List<GameObject> SpawnUnlisted(UWObject pOObject, int piTileX, int piTileZ, UWTile pOTile, bool pbRegister)
    {
        var laSpawned = new List<GameObject>();
        if (mOObjectRoot == null || pOObject == null) return laSpawned;
        int liBefore = mOObjectRoot.childCount;
        mFSpawner().SpawnUnlistedObject(piTileX, piTileZ, pOTile, pOObject, mOObjectRoot);
        ApplyRenderModeFrom(liBefore);
        for (int liChild = liBefore; liChild < mOObjectRoot.childCount; liChild++) laSpawned.Add(mOObjectRoot.GetChild(liChild).gameObject);
        // Only the last new child is registered.
        if (pbRegister && laSpawned.Count > 0) fRegister(laSpawned[laSpawned.Count - 1].transform);
        return laSpawned;
    }

    /// <summary>Removes an object's visual and respawns it where its data now stands - the appearance follows a change of place,
    /// count, or position; returns false for an object holding no visual.</summary>
    public bool Redraw(UWObject pOObject, int piTileX, int piTileZ)
    {
        // Only objects with a live visual are redrawn; removal before placement leaves the
        // registry pointing at the new entity.
        if (pOObject == null || !TryGetEntity(pOObject, out UWEntityInfo loEntity) || loEntity == null) return false;
        fOnRemoved(pOObject);
        fOnPlaced(pOObject, piTileX, piTileZ);
        return true;
    }

    /// <summary>Spawns a placed object at its tile and registers it.</summary>
    private void fOnPlaced(UWObject pOObject, int piTileX, int piTileZ)
    {
        if (mOObjectRoot == null || mOEdit == null || mOEdit.Level == null) return;
        int liBefore = mOObjectRoot.childCount;
        mFSpawner().SpawnSingleObject(piTileX, piTileZ, mOEdit.Level.GetTile(piTileX, piTileZ), pOObject, mOObjectRoot);
        // The last child is taken as the spawned one; nothing is registered when no child was
        // added.
        Transform loSpawned = mOObjectRoot.childCount > liBefore ? mOObjectRoot.GetChild(mOObjectRoot.childCount - 1) : null;
        ApplyRenderModeFrom(liBefore);
        fRegister(loSpawned);
    }

    private void fOnRemoved(UWObject pOObject)
    {
        if (!TryGetEntity(pOObject, out UWEntityInfo loEntity)) return;
        // Destroy takes effect at the end of the frame, but the entry is dropped at once.
        if (loEntity != null) UnityEngine.Object.Destroy(loEntity.gameObject);
        mEntityByData.Remove(pOObject);
    }

    private void fOnCleared()
    {
        // Children are destroyed from last to first.
        if (mOObjectRoot != null) for (int liChild = mOObjectRoot.childCount - 1; liChild >= 0; liChild--) UnityEngine.Object.Destroy(mOObjectRoot.GetChild(liChild).gameObject);
        mEntityByData.Clear();
    }
}
