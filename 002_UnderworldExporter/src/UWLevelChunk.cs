using UnityEngine;

/// <summary>
/// Marker on a piece of level geometry: which level it was built for and which tile each of
/// its triangles belongs to, so a hit on it can name the floor, wall or ceiling struck.
/// </summary>
public class UWLevelChunk : MonoBehaviour {
    private int[] miTileOfTriangle = new int[0];

    /// <summary>The level's index, from 0.</summary>
    public int LevelIndex { get; private set; }

    /// <summary>Set by whoever builds the mesh: the tile index (row-major, 0..4095) of each triangle, -1 for none.</summary>
    public void Bind(int piLevelIndex, int[] piTileOfTriangle) {
        LevelIndex = piLevelIndex;
        miTileOfTriangle = piTileOfTriangle ?? new int[0];
    }

    /// <summary>The tile a triangle of the mesh belongs to; -1 when it belongs to none.</summary>
    public int GetTileIndex(int piTriangle) {
        return piTriangle >= 0 && piTriangle < miTileOfTriangle.Length ? miTileOfTriangle[piTriangle] : -1;
    }
}
