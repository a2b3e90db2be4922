namespace UWDataImport.UWData {

  /// <summary>
  ///   Where the paperdoll's clothing is drawn, in one agreed place.
  /// </summary>
  public static class UWPaperdollLayout {

    /// <summary>The body the pieces are laid over.</summary>
    public const int BodyX = 260;
    public const int BodyY = 11;

    /// <summary>Where each worn piece is drawn.</summary>
    public const int HelmetX = 267;
    /// <summary>
    /// One row above BodyY, so the helmet starts a pixel higher than the body picture.
    /// </summary>
    public const int HelmetY = 10;

    /// <summary>
    /// Declared in a different order from the slot constants; UWPaperdollGeometry.Uw1 arranges them
    /// Helmet, Gloves, Legs, Chest, Boots.
    /// </summary>
    public const int GlovesX = 261;
    public const int GlovesY = 42;

    public const int ChestX = 262;
    public const int ChestY = 22;

    public const int LegsX = 268;
    public const int LegsY = 24;

    public const int BootsX = 266;
    public const int BootsY = 66;

    /// <summary>
    ///   An ICON node's drawn size, in pixels.
    /// </summary>
    public const float RingIconSize = 16f;

    /// <summary>
    ///   How far the two ring icons are dropped, in pixels.
    /// </summary>
    public const float RingIconYOffset = 0.8f;

    /// <summary>
    /// Which slot each of the six icon rectangles belongs to, and where it is drawn.
    /// </summary>
    public readonly struct IconSlot {
      public readonly UWArmorItemMap.BodySlot Slot;
      public readonly float X;
      public readonly float Y;
      public readonly float Size;
      public IconSlot(UWArmorItemMap.BodySlot peSlot, float pfX, float pfY, float pfSize) { Slot = peSlot; X = pfX; Y = pfY; Size = pfSize; }
      /// <summary>
      /// Lets an entry be taken apart as var (slot, x, y, size).
      /// </summary>
      public void Deconstruct(out UWArmorItemMap.BodySlot peSlot, out float pfX, out float pfY, out float pfSize) {
        peSlot = Slot;
        pfX = X;
        pfY = Y;
        pfSize = Size;
      }
    }
    /// <summary>
    /// Rings come first, then the hand slots. UW2's geometry keeps this order index for index, so
    /// reordering here reorders both games.
    /// </summary>
    public static readonly IconSlot[] IconSlots = new[] {
      new IconSlot(UWArmorItemMap.BodySlot.LeftRing, 291.03f, 56.9f, 4f),
      new IconSlot(UWArmorItemMap.BodySlot.RightRing, 260f, 56.9f, 4f),
      new IconSlot(UWArmorItemMap.BodySlot.RightHandSlot, 242f, 34.82566f, 16f),
      new IconSlot(UWArmorItemMap.BodySlot.LeftHandSlot, 296f, 34.826f, 16f),
      new IconSlot(UWArmorItemMap.BodySlot.LeftOffHandSlot, 294f, 12.792999f, 16f),
      new IconSlot(UWArmorItemMap.BodySlot.RightOffHandSlot, 244.9f, 12.793f, 16f)
    };
  }
}
