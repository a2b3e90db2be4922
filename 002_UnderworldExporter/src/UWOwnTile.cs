using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Tiles with a deck of their own above the floor (a bridge's plane): where each deck lies, for
/// picking what a deck hides. Each rebuild of the door and bridge planes starts a generation;
/// a plane unregisters only from the generation it was set in.
/// </summary>
public static class UWOwnTile {
    private static readonly Dictionary<Vector2Int, float> msDecks = new Dictionary<Vector2Int, float>();

    public static int DoorPlanesGeneration { get; private set; }

    /// <summary>A new build of the planes: the decks of the old one are forgotten.</summary>
    public static void BeginGeneration() {
        DoorPlanesGeneration++;
        msDecks.Clear();
    }

    /// <summary>A bridge's deck over a tile, at a world height.</summary>
    public static void RegisterBridge(int piTileX, int piTileZ, float pfDeckY) {
        msDecks[new Vector2Int(piTileX, piTileZ)] = pfDeckY;
    }

    public static void UnregisterBridge(int piTileX, int piTileZ, int piGeneration) {
        if (piGeneration == DoorPlanesGeneration) msDecks.Remove(new Vector2Int(piTileX, piTileZ));
    }

    /// <summary>The tile a world point lies over.</summary>
    public static Vector2Int TileOf(Vector3 pOPosition) {
        UWTilePos lOTile = UWTileQueries.WorldToTile(pOPosition.x, pOPosition.z);
        return new Vector2Int(lOTile.X, lOTile.Y);
    }

    /// <summary>The deck's world height over the point's tile; false where there is none.</summary>
    public static bool TryGetDeck(Vector3 pOPosition, out float pfDeckY) {
        return msDecks.TryGetValue(TileOf(pOPosition), out pfDeckY);
    }
}
