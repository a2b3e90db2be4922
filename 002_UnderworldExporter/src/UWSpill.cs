using System.Collections.Generic;
using UnityEngine;

using UWDataImport;
using UWDataImport.UWData;


// Empties a container onto the ground: its contents are scattered around a point on the level.
public static class UWSpill
{
    // Unlinks each spilled object from the container, scatters it around the centre (falling
    // back to the given tile), keeps hidden objects that are not NPCs hidden, empties the
    // container and returns how many objects were spilled.
    public static int Apply(UWLevelLoader pOLoader, UWObject pOContainer, List<UWObject> pOSpilled,
                            Vector3 pOCentre, UWTilePos pOFallbackTile, bool pbAvoidWorldContainers)
    {
        // Any missing argument spills nothing and returns 0; pOSpilled must not hold null entries.
        if (pOLoader == null || pOContainer == null || pOContainer.Contents == null || pOSpilled == null)
            return 0;

        foreach (UWObject lOObj in pOSpilled)
        {
            // Each object is cut loose from its chain before it is placed on the level.
            lOObj.Link = 0;
            pOLoader.SpawnScatteredAround(lOObj, pOCentre, 6, pOFallbackTile, pbAvoidWorldContainers, false);

            // A hidden object that is not an NPC stays out of sight after the spill.
            UWEntityInfo lOInfo;
            if (lOObj.IsHidden
                && !(lOObj is UWNpc)
                && pOLoader.TryGetEntity(lOObj, out lOInfo)
                && lOInfo != null)
            {
                lOInfo.gameObject.SetActive(false);
            }
        }

        pOContainer.Contents.Clear();
        // A container whose Quantity is a real count keeps it; otherwise the field is zeroed along
        // with the contents.
        if (!pOContainer.HasQuantity)
            pOContainer.Quantity = 0;

        return pOSpilled.Count;
    }
}
