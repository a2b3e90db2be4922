using UWDataImport.UWData;
using UnityEngine;

/*
    What remains of a broken thing: the object is removed and its debris spawned in its place.
*/

public static class UWDebris
{
    const int PileClass = 4;

    public static void Remove(UWLevelLoader pOLoader, UWEntityInfo pOEntity, UWObject pOObject)
    {
        if (pOLoader == null || pOObject == null) return;

        if (!pOLoader.RemoveObjectFromWorld(pOObject) && pOEntity != null)
        {
            pOLoader.ForgetObjectData(pOObject);       // nothing to edit back in: the save must not bring it back
            Object.Destroy(pOEntity.gameObject);
        }
    }

    public static void ReplaceWithDebris(UWLevelLoader pOLoader, UWEntityInfo pOEntity, UWObject pOObject, UWTilePos pOTile, Vector3 pOPosition)
    {
        // Read before Remove, so the pile can take over the removed object's edit slot.
        int liSlot = (pOLoader != null && pOLoader.WorldEdit != null) ? pOLoader.WorldEdit.ListIndexOf(pOObject) : -1;

        Remove(pOLoader, pOEntity, pOObject);

        // Remove also returns quietly on a null loader, so check again before spawning.
        if (pOLoader == null) return;

        UWCommonObjectProperties lOCommon = (pOLoader.UWDataImporter != null) ? pOLoader.UWDataImporter.CommonObjectProperties : null;

        // The pile is placed at the object's x and z with y zero. The broken object's contents are
        // carried into it.
        pOLoader.SpawnObjectById(UWGameSession.Current.Game.Combat.DebrisOf((int)pOObject.ID, PileClass, pOLoader.UWDataImporter),
            pOTile.X, pOTile.Y, 0, UWGameSession.Current.Game.Combat.DebrisQuality,
            spawnPosition: new Vector3(pOPosition.x, 0f, pOPosition.z),
            arrival: UWWorldEdit.Arrival.Created,
            configure: (pOPile) => UWObjectDamageRules.CarryIntoPile(pOObject, pOPile, lOCommon),
            editSlotToReuse: liSlot);
    }
}
