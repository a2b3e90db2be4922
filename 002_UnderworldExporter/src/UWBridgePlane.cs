using UnityEngine;

// Marker on a bridge's plane: when it is destroyed it unregisters its tile, for the
// door-plane generation it was set in.
public class UWBridgePlane : MonoBehaviour {
    private int miTileX;
    private int miTileZ;
    private int miGeneration;

    public void Set(int piTileX, int piTileZ) {
        miTileX = piTileX;
        miTileZ = piTileZ;
        // The generation is stored here, so OnDestroy unregisters with the generation this tile
        // was set in, not the current one.
        miGeneration = UWOwnTile.DoorPlanesGeneration;
    }

    private void OnDestroy() {
        UWOwnTile.UnregisterBridge(miTileX, miTileZ, miGeneration);
    }
}
