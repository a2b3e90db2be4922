//NON-PLATFORM
namespace UWDataImport.UWData;

/// <summary>
/// A target in the world: the player, a creature or an item, with its
/// position and state.
/// </summary>
public struct CritterTarget
{
  public bool Exists;
  public int Index;
  public bool IsPlayer;
  public bool IsCreature;
  public int ItemId;
  public int X;
  public int Y;
  /// <summary>
  /// Eight ZPos units per floor level: ZPos 20 is level 2; the arithmetic shift takes -1 to -1.
  /// </summary>
  public int ZPos;
  public int TileX;
  public int TileY;
  public int ObjectHeight;
  public int FacingEighth;
  public int Loudness;
  public int Visibility;
  public int HitPoints;
  public int Goal;
  public bool IsAlly;
  public int Kind;
  public bool WeaponDrawn;

  /// <summary>ZPos >> 3.</summary>
  public int FloorLevel { get { return ZPos >> 3; } }
}
