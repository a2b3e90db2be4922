using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Fishing with the pole: there must be water ahead no higher than the player stands, a fish
/// bites as the game's track skill lets it (IUWTrapVariant.Bites), and the catch goes into the
/// pack.
/// </summary>
public static class UWFishing
{
    public const int FishId = 182;

    /// <summary>How far ahead the water is looked for, in tiles.</summary>
    private const float ReachTiles = 1f;

    /// <summary>Whether the tile the view looks at is water the player stands high enough over.</summary>
    public static bool CanFishAhead(UWLevelLoader pOLoader, Transform pOView)
    {
        UWLevel lOLevel = pOLoader != null ? pOLoader.CurrentLevel : null;
        DataImport lOData = pOLoader != null ? pOLoader.UWDataImporter : null;
        if (lOLevel == null || pOView == null || lOData == null || lOData.Terrain == null)
        {
            return false;
        }

        Vector3 lOForward = pOView.forward;
        lOForward.y = 0f;
        Vector3 lOAhead = pOView.position + lOForward.normalized * UWUnits.EighthsToWorldAxis(8) * ReachTiles;
        UWTilePos lOTilePos = pOLoader.WorldPositionToTile(lOAhead);
        UWTile lOTile = lOLevel.GetTile(lOTilePos.X, lOTilePos.Y);
        if (lOTile == null || !lOData.Terrain.IsWaterFloor(lOTile.TextureFloor))
        {
            return false;
        }

        // Heights in floor steps: the player's feet against the water's floor.
        int liPlayerSteps = UWUnits.WorldToZPos(pOLoader.GetFloorHeightAt(pOView.position)) >> 3;
        return UWFishingRules.WaterLowEnough(liPlayerSteps, lOTile.FloorHeight >> 4);
    }

    /// <summary>A freshly caught fish; null without game data.</summary>
    public static UWObject CreateFish(UWLevelLoader pOLoader)
    {
        return pOLoader != null ? UWObjectFactory.Create(FishId, pOLoader.UWDataImporter) : null;
    }

    /// <summary>The first game's cast of the pole: says how it went; true, the use is spent either way.</summary>
    public static bool TryFish(UWLevelLoader pOLoader, Transform pOOwner, UWInventory pOInventory, Interaction pOInteraction, int piSkill)
    {
        if (pOInteraction == null || pOInventory == null)
        {
            return false;
        }

        Transform lOView = Camera.main != null ? Camera.main.transform : pOOwner;
        if (!CanFishAhead(pOLoader, lOView))
        {
            pOInteraction.AddGeneralMessage(UWToolRulesUw2.FishNotThereString);
            return true;
        }

        if (!UWGameSession.Current.Game.Traps.Bites(piSkill))
        {
            pOInteraction.AddGeneralMessage(UWToolRulesUw2.FishNoLuckString);
            return true;
        }

        UWObject lOFish = CreateFish(pOLoader);
        if (lOFish == null || !pOInventory.TryStoreAnywhere(lOFish))
        {
            pOInteraction.AddGeneralMessage(UWToolRulesUw2.FishGetsAwayString);
            return true;
        }

        pOInventory.NotifyChanged();
        pOInteraction.AddGeneralMessage(UWToolRulesUw2.FishCaughtString);
        return true;
    }
}
