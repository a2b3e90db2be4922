using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The body of a thing in flight (a missile, a thrown item, a spell's projectile): it follows
/// the mobile record the missiles move, and marks the body as flying, so a swing's reach and the
/// ground shadows tell it from the same thing lying still.
/// </summary>
public sealed class UWProjectileFlight : MonoBehaviour
{
    /// <summary>The record that flies; its tile, fine position and height place the body.</summary>
    public UWMobileRecord Record;

    private void LateUpdate()
    {
        if (Record == null)
        {
            return;
        }
        transform.position = UWWorld.PointOf(new UWSpot(new UWTilePos(Record.TileX, Record.TileY), Record.XPos, Record.YPos, Record.ZPos));
    }
}
