using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The silver seed planted grows the silver tree where the player stands, and the player comes
/// back to life there (UWGameFlags.SilverTreeLevel); used again, the tree gives its seed back.
/// </summary>
public static class UWSilverTree
{
    /// <summary>"The seed sprouts into a tree."</summary>
    private const int PlantedMessage = 12;
    /// <summary>"The seed cannot grow here."</summary>
    private const int CannotPlantMessage = 13;
    /// <summary>"You pick the tree's seed."</summary>
    private const int TakenMessage = 14;

    /// <summary>Plants a carried seed at the player's tile; false when there is no seed to plant.</summary>
    public static bool TryPlant(UWLevelLoader pOLoader, Transform pOOwner, Interaction pOInteraction)
    {
        UWWorld lOWorld = UWWorld.Of(pOLoader);
        UWInventory lOInventory = pOInteraction != null ? pOInteraction.Inventory : UWScene.Inventory;
        UWObject lOSeed = lOInventory != null && lOInventory.Model != null ? fFind(lOInventory.Model, UWObjectIds.SilverSeed) : null;
        if (lOWorld == null || lOSeed == null || pOLoader.CurrentLevel == null)
        {
            return false;
        }

        UWSpot lOFeet = lOWorld.Player.FeetSpot;
        UWTile lOTile = lOFeet.IsOnMap ? pOLoader.CurrentLevel.GetTile(lOFeet.Tile.X, lOFeet.Tile.Y) : null;
        if (lOTile == null || lOTile.TileType != UWTile.TileTypeEnum.open
            || !lOWorld.SpawnNewObject(UWObjectIds.SilverTree, lOFeet.Tile, 0, UWWorldEdit.Arrival.Created))
        {
            fSay(pOInteraction, CannotPlantMessage);
            return true;
        }

        lOInventory.RemoveItem(lOSeed);
        lOInventory.NotifyChanged();
        UWGameFlags.SilverTreeLevel = pOLoader.CurrentLevelIndex + 1;
        fSay(pOInteraction, PlantedMessage);
        return true;
    }

    /// <summary>Uses the tree: it goes, its seed goes into the pack.</summary>
    public static bool TryTakeTree(UWLevelLoader pOLoader, UWObject pOTree, UWInventory pOInventory, Interaction pOInteraction)
    {
        if (pOLoader == null || pOTree == null || pOTree.ID != UWObjectIds.SilverTree || pOInventory == null)
        {
            return false;
        }

        UWObject lOSeed = UWObjectFactory.Create(UWObjectIds.SilverSeed, pOLoader.UWDataImporter);
        if (lOSeed == null || !pOInventory.TryStoreAnywhere(lOSeed))
        {
            return false;
        }

        pOLoader.RemoveObjectFromWorld(pOTree);
        pOInventory.NotifyChanged();
        UWGameFlags.SilverTreeLevel = 0;
        fSay(pOInteraction, TakenMessage);
        return true;
    }

    private static UWObject fFind(UWInventoryModel pOModel, int piId)
    {
        foreach (UWObject lOItem in pOModel.EnumerateAll())
        {
            if (lOItem != null && lOItem.ID == piId)
            {
                return lOItem;
            }
        }

        return null;
    }

    private static void fSay(Interaction pOInteraction, int piMessage)
    {
        if (pOInteraction != null)
        {
            pOInteraction.AddGeneralMessage(piMessage);
        }
    }
}
