using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// A single owner for UW1/UW2 item reach: distance first, then terrain.
/// Everything here works in eighths and the games' native height units rather than in metres.
/// </summary>
public static class UWReachMeasure
{
    public enum Result
    {
        Reached,
        OutOfRange,
        Blocked
    }

    /// <summary>
    /// The full oracle: distance first, then terrain. The feet position is converted to grid
    /// integers before measuring.
    /// </summary>
    public static Result Measure(UWLevelLoader pOLoader, Vector3 pOFeet, int piTargetX, int piTargetY, int piTargetZ, int piDistanceSquared, bool pbUsingPole, int piSwimLowering, bool pbTerrain = true)
    {
        return Measure(pOLoader,
                       UWTileQueries.WorldToEighths(pOFeet.x), UWTileQueries.WorldToEighths(pOFeet.z), UWUnits.WorldToZPos(pOFeet.y),
                       piTargetX, piTargetY, piTargetZ,
                       piDistanceSquared, pbUsingPole, piSwimLowering, pbTerrain);
    }

    /// <summary>
    /// The same oracle against explicit integers.
    /// </summary>
    public static Result Measure(UWLevelLoader pOLoader,
                                 int piPlayerX, int piPlayerY, int piPlayerZ,
                                 int piTargetX, int piTargetY, int piTargetZ,
                                 int piDistanceSquared, bool pbUsingPole, int piSwimLowering, bool pbTerrain = true)
    {
        // Swim lowering drops only the eye for the distance check; the terrain walk below still
        // gets the unlowered Z.
        if (!UWReachRules.CanReach(piPlayerX, piPlayerY, piPlayerZ - piSwimLowering, piTargetX, piTargetY, piTargetZ, piDistanceSquared, pbUsingPole))
        {
            return Result.OutOfRange;
        }
        // Callers can skip terrain and rely on distance alone.
        if (!pbTerrain)
        {
            return Result.Reached;
        }

        return IsBlockedByTerrain(pOLoader, piPlayerX, piPlayerY, piPlayerZ, piTargetX, piTargetY, piTargetZ, piDistanceSquared, pbUsingPole) ? Result.Blocked : Result.Reached;
    }

    /// <summary>
    /// The terrain step on its own. The walk itself lives in UWReachRules; this supplies it with
    /// floor heights, terrain classes and footbridge heights from the current level.
    /// </summary>
    public static bool IsBlockedByTerrain(UWLevelLoader pOLoader,
                                          int piPlayerX, int piPlayerY, int piPlayerZ,
                                          int piTargetX, int piTargetY, int piTargetZ,
                                          int piDistanceSquared, bool pbUsingPole)
    {
        UWLevel lOLevel = pOLoader != null ? pOLoader.CurrentLevel : null;
        if (lOLevel == null)
        {
            // With no level loaded nothing blocks, so Measure reports Reached once distance
            // passes.
            return false;
        }
        UWTerrain lOTerrain = pOLoader.UWDataImporter != null ? pOLoader.UWDataImporter.Terrain : null;

        // Shifting by 3 turns eighths into tile indices, for example 37 >> 3 = tile 4, while
        // heights stay in native Z units.
        return UWReachRules.IsBlockedByTerrain(
            piPlayerX >> 3, piPlayerY >> 3, piPlayerZ,
            piTargetX >> 3, piTargetY >> 3, piTargetZ,
            piDistanceSquared, pbUsingPole,
            (piX, piY) =>
            {
                UWTile lOTile = lOLevel.GetTile(piX, piY);
                // The upper nibble of FloorHeight is the height, 0 to 15, so 0x5A gives 5; a
                // missing tile reads as height 0.
                return lOTile != null ? (lOTile.FloorHeight >> 4) & 0xf : 0;
            },
            (piX, piY) => TerrainClassAt(lOTerrain, lOLevel.GetTile(piX, piY)),
            (piX, piY) =>
            {
                var lOTile = lOLevel.GetTile(piX, piY);
                if (lOTile == null || lOTile.ObjectsInTile == null)
                {
                    return -1;
                }
                // -1 means no qualifying object; when several objects with ID 356 share a tile,
                // the highest ZPos wins.
                int liBridgeZ = -1;
                foreach (var lOObject in lOTile.ObjectsInTile)
                {
                    if (lOObject == null || lOObject.ID != 356)
                    {
                        continue;
                    }
                    if (lOObject.ZPos > liBridgeZ)
                    {
                        liBridgeZ = lOObject.ZPos;
                    }
                }
                return liBridgeZ;
            });
    }

    public static int TerrainClassAt(UWTerrain pOTerrain, UWTile pOTile)
    {
        if (pOTile == null || pOTerrain == null)
        {
            return 0;
        }
        if (pOTerrain.Uw2 != null)
        {
            return pOTerrain.Uw2.Class(pOTile.TextureFloor);
        }
        // The UW2 table takes precedence; otherwise the class is the upper nibble of the low byte,
        // so 0x2B3 gives 11.
        return ((int)pOTerrain.GetFloorTerrain(pOTile.TextureFloor) & 0xff) >> 4;
    }

    /// <summary>
    /// The target as integer grid positions. This reads the object's own tile and sub-tile offsets
    /// where it has object data outside major class 1, and falls back to the transform otherwise.
    /// </summary>
    public static void TargetGrid(UWEntityInfo pOTarget, out int piX, out int piY, out int piZ)
    {
        UWObject lOData = pOTarget != null ? pOTarget.ObjectData : null;
        // Objects without data or in major class 1 fall back to the transform below.
        if (lOData != null && UWObjectIds.Major(lOData.ID) != 1)
        {
            TargetGrid(lOData, out piX, out piY, out piZ);
            return;
        }

        // A null target is measured from the world origin.
        Vector3 lOPosition = pOTarget != null ? pOTarget.transform.position : Vector3.zero;
        piX = UWTileQueries.WorldToEighths(lOPosition.x);
        piY = UWTileQueries.WorldToEighths(lOPosition.z);
        piZ = UWUnits.WorldToZPos(lOPosition.y);
    }

    public static void TargetGrid(UWObject pOData, out int piX, out int piY, out int piZ)
    {
        piX = UWReachRules.ToEighths(pOData.TileX, pOData.XPos);
        piY = UWReachRules.ToEighths(pOData.TileY, pOData.YPos);
        piZ = pOData.ZPos;
    }

    /// <summary>
    /// The drop in eye height while swimming, derived from the player's swim counter.
    /// </summary>
    public static int SwimLoweringUw2()
    {
        UWPlayerTerrain lOTerrain = UWScene.PlayerTerrain;
        // Without player terrain there is no lowering.
        return lOTerrain != null ? UWReachRules.SwimLowering(lOTerrain.SwimCounter) : 0;
    }
}
