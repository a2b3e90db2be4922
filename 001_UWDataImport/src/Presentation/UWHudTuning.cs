using UWDataImport.UWData;

namespace UWDataImport.Presentation;

/// <summary>Colours the HUD builders paint with where the game's pictures give none.</summary>
public static class UWHudTuning
{
  public static class Slot
  {
    /// <summary>The dark of a slot's hollow, where an item sits.</summary>
    public static readonly UWColor32 Hollow = new UWColor32(24, 18, 12, 255);
  }
}
