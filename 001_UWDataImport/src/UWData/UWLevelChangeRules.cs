namespace UWDataImport.UWData;

/// <summary>
/// Level-crossing bookkeeping for the edited level's object slots.
/// </summary>
public static class UWLevelChangeRules
{
    /// <summary>
    /// Releases all effect slots and returns the slots of the carried objects.
    /// </summary>
    public static void Leave(UWWorldEdit pOEdit, System.Collections.Generic.IList<UWObject> pOCarriedChain)
    {
        if (pOEdit is null)
        {
            return;
        }
        // Effect slots are released before the carried objects' slots are returned.
        pOEdit.ReleaseAllEffectSlots();
        if (pOCarriedChain is not null)
        {
            UWCarriedSlots.ReturnSlots(pOEdit.Level, pOCarriedChain);
        }
    }

    public static int Arrive(UWWorldEdit pOEdit, System.Collections.Generic.IList<UWObject> pOCarriedChain, int piCarriedObjects, int piPlayerTileX, int piPlayerTileY)
    {
        if (pOEdit is null || pOEdit.Level is null)
        {
            return 0;
        }
        // Carried objects get their slots before room is made for the inventory. Returns 0 when
        // there is no edit or level.
        UWCarriedSlots.TakeSlots(pOEdit.Level, pOCarriedChain);
        return pOEdit.MakeRoomForInventory(piCarriedObjects, piPlayerTileX, piPlayerTileY);
    }
}
