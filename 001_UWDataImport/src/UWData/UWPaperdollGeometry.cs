using UWDataImport.Presentation;

namespace UWDataImport.UWData {

  /// <summary>On-screen placement of everything the paperdoll is made from.</summary>
  /// <remarks>
  ///   The two games draw this panel at different places, using different slot tables and a
  ///   different cell grid. Every question about where something sits on the panel is answered here.
  /// </remarks>
  public sealed class UWPaperdollGeometry {

    /// <summary>Slot indices in the two table arrays.</summary>
    /// <remarks>The same numbers in both games; only the x/y tables differ.</remarks>
    public const int Helmet = 0;
    public const int Gloves = 1;
    public const int Legs = 2;
    public const int Chest = 3;
    public const int Boots = 4;
    /// <summary>
    /// Not a slot: the count of the five slots above, and the length of ArmourX, ArmourY and
    /// ArmourOrder in both games.
    /// </summary>
    public const int ArmourPieces = 5;
    private const int IconSlotCount = 6;

    /// <summary>Whether this geometry reads UW2's display table rather than UW1's fixed layout.</summary>
    public bool UsesDisplayTable {
      get;
      private set;
    }
    /// <summary>Whether every pixel of the slot pictures should be drawn.</summary>
    public bool PicturesOpaque {
      get;
      private set;
    }

    /// <summary>The place the page is printed at, in screen pixels - this panel's frame's origin.</summary>
    /// <remarks>One rectangle, because the four fields always move together.</remarks>
    public UWRectInt Page {
      get;
      private set;
    }
    /// <summary>The page's width in cells.</summary>
    public int PageWidth {
      get;
      private set;
    }

    /// <summary>How far the shaped cells are displaced right of the page's edge.</summary>
    public int Shift {
      get;
      private set;
    }

    /// <summary>The body picture's left edge and top.</summary>
    public int BodyX {
      get;
      private set;
    }
    /// <summary>
    /// Top row of the body picture, in Win32 rows counted down from the screen's top.
    /// </summary>
    public int BodyY {
      get;
      private set;
    }

    /// <summary>Every armour slot's left edge, and its top.</summary>
    public int[] ArmourX {
      get;
      private set;
    }

    /// <summary>
    /// Indexed by the slot constants above, Helmet through Boots.
    /// </summary>
    public int[] ArmourY {
      get;
      private set;
    }

    /// <summary>The body-table index of each armour slot.</summary>
    public int[] ArmourOrder {
      get;
      private set;
    }

    /// <summary>Where the figure's vertical axis falls, which is not where the body picture's left edge is.</summary>
    public float FigureAxisX {
      get;
      private set;
    }
    /// <summary>
    /// In the order of UWPaperdollLayout.IconSlots in both games, since UW2's copy is rebuilt index
    /// for index.
    /// </summary>
    public UWPaperdollLayout.IconSlot[] IconSlots {
      get;
      private set;
    }
    /// <summary>
    /// Zero for UW2, whose ring rectangles come straight from its display table.
    /// </summary>
    public float RingIconYOffset {
      get;
      private set;
    }

    /// <summary>The footer button's top row, in picture rows (panel-local).</summary>
    public int FootButtonTop {
      get;
      private set;
    }

    /// <summary>The page's frame: where its rows 0 and 0 sit, in screen pixels.</summary>
    public int PanelLeft {
      get;
      private set;
    }
    public int PanelTop {
      get;
      private set;
    }

    /// <summary>The eight backpack cells, screen-space Win32 top-left rectangles.</summary>
    public UWRectInt[] BackpackBoxes {
      get;
      private set;
    }

    /// <summary>Centre of each backpack cell, in screen-space Win32 coordinates.</summary>
    public float[] BackpackCentreX {
      get;
      private set;
    }

    /// <summary>
    /// Win32 row of each cell's centre, for cells 0 to 7.
    /// </summary>
    public float[] BackpackCentreRow {
      get;
      private set;
    }

    /// <summary>Where the weight is printed (screen-space Win32).</summary>
    public float WeightCentreX {
      get;
      private set;
    }

    public float WeightCentreRow {
      get;
      private set;
    }

    /// <summary>The weight's colour index into the panel palette.</summary>
    /// <remarks>-1 means the fixed colour is used - see <see cref="FixedWeightColour" />.</remarks>
    public int WeightColourIndex {
      get;
      private set;
    }

    /// <summary>The weight's colour where it does not come from the palette.</summary>
    public UWColor32 FixedWeightColour {
      get;
      private set;
    }

    /// <summary>The back picture the held page is drawn over.</summary>
    public int BagBackPicture {
      get;
      private set;
    }

    public int BagBackLeft {
      get;
      private set;
    }

    public int BagBackTop {
      get;
      private set;
    }
    /// <summary>Where the held page's own icon is drawn.</summary>
    public int BagIconLeft {
      get;
      private set;
    }

    public int BagIconBottom {
      get;
      private set;
    }

    /// <summary>The scroll arrows' two pictures and their bottom row.</summary>
    public int UpArrowPicture {
      get;
      private set;
    }

    public int DownArrowPicture {
      get;
      private set;
    }

    public int ArrowBottom {
      get;
      private set;
    }

    /// <summary>Such an arrow's left edge, where the two games do different kinds of thing.</summary>
    /// <remarks>
    ///   UW1 places the arrows from a fixed right edge, the up arrow left of the down arrow with a
    ///   small gap; UW2 reads each arrow's left edge from its display table.
    /// </remarks>
    public int ArrowLeft(bool pbUp, int piUpWidth, int piDownWidth) {
      if (UsesDisplayTable) {
        // Display 21 is the up arrow and 22 the down arrow, the same pair fUw2Spot maps to the
        // scroll spots. The widths are not used on this path.
        return UWClassicLayoutUw2.Inventory.PictureX[pbUp ? 21 : 22];
      }
      // Example: with both arrows 8 wide, the down arrow starts at 314 - 8 = 306 and the up arrow
      // at 314 - 8 - 3 - 8 = 295.
      return pbUp ? Uw1ArrowsRight - piDownWidth - Uw1ArrowGap - piUpWidth : Uw1ArrowsRight - piDownWidth;
    }


    /// <summary>This game's weight colour, resolved at draw time.</summary>
    public UWColor32 WeightColour(UWPalettes pOPalettes) {
      if (WeightColourIndex < 0) {
        return FixedWeightColour;
      }
      // Palette 0 is taken as the panel palette. With no palettes, or no palette 0, the fixed
      // colour stands in rather than failing.
      UWPalette panel = pOPalettes != null ? pOPalettes.GetPalette(0) : null;
      if (panel == null) {
        return FixedWeightColour;
      }
      UWColor32 color = panel.GetUWColor(WeightColourIndex);
      // Forced opaque, so the printed weight never picks up the palette entry's alpha.
      color.A = 255;
      return color;
    }

    /// <summary>Which spot a screen position is on: Win32's y is flipped, and UW2's columns are display indices.</summary>
    /// <returns><c>None</c> when the position is on no spot at all.</returns>
    public UWClickRules.InventorySpot SpotAt(int piX, int piRow) {
      // The hit tables count y up from the bottom of a 200-row screen: row 0 becomes y 199 and row
      // 199 becomes y 0.
      int y = 199 - piRow;
      if (!UsesDisplayTable) {
        return UWClickRules.InventorySpotAt(piX, y);
      }
      // Display 0 is never a spot. Displays are tried in order and the first hit wins, so where
      // boxes overlap the lower display number takes the click.
      for (int display = 1; display <= 22; display++) {
        // All four edges are inclusive.
        if (piX >= UWClassicLayoutUw2.Inventory.HitLeft[display] && piX <= UWClassicLayoutUw2.Inventory.HitRight[display] && y >= UWClassicLayoutUw2.Inventory.HitBottom[display] && y <= UWClassicLayoutUw2.Inventory.HitTop[display]) {
          return fUw2Spot(display);
        }
      }
      return UWClickRules.InventorySpot.None;
    }

    /// <summary>UW2's display -> the inventory spot: 12-19 the backpack cells, 20 the container icon, 21/22 the scroll arrows.</summary>
    private static UWClickRules.InventorySpot fUw2Spot(int piDisplay) {
      // The cast keeps the display number itself, so InventorySpot's backpack cells must hold the
      // values 12 to 19.
      if (piDisplay >= Uw2FirstBackpackDisplay && piDisplay < 20) {
        return (UWClickRules.InventorySpot)(Uw2FirstBackpackDisplay + (piDisplay - Uw2FirstBackpackDisplay));
      }
      if (piDisplay == 20) {
        return UWClickRules.InventorySpot.ContainerIcon;
      }
      if (piDisplay == 21) {
        return UWClickRules.InventorySpot.ScrollLeft;
      }
      if (piDisplay == 22) {
        return UWClickRules.InventorySpot.ScrollRight;
      }
      // Displays 1 to 11 go through the savegame slot to a body slot, then to the spot that owns
      // it. A display with no body slot, or no spot for it, gives None. The loop relies on Helmet
      // to CrownAmulet being one contiguous run.
      UWArmorItemMap.BodySlot? slot = UWInventoryModel.FromSavegameSlot(UWClassicLayoutUw2.Inventory.DisplayToSlot[piDisplay]);
      for (UWClickRules.InventorySpot spot = UWClickRules.InventorySpot.Helmet; spot <= UWClickRules.InventorySpot.CrownAmulet; spot++) {
        if (slot.HasValue && UWClickRules.BodySlotOf(spot) == slot) {
          return spot;
        }
      }
      return UWClickRules.InventorySpot.None;
    }

    /// <summary>A page column, as the screen's: UW1's is page-local, UW2's is one of its own column indices.</summary>
    public int ColumnToScreen(int piColumn) {
      if (!UsesDisplayTable) {
        return UWPaperdollBuilder.PageColumnToMain(piColumn);
      }
      // The column is clamped to the page, then offset. Example: with Page.X 235 and width 79,
      // column -3 gives 235 and column 100 gives 313.
      return Page.X + System.Math.Min(System.Math.Max(piColumn, 0), Page.Width - 1);
    }

    /// <summary>Which body slot is on screen at a position, in this game's own screen.</summary>
    /// <remarks>Raw screen space, not page-local - a null where nothing is.</remarks>
    public UWArmorItemMap.BodySlot? SlotAt(int piX, int piRow) {
      // Win32's y is flipped.
      int y = 199 - piRow;
      if (!UsesDisplayTable) {
        return UWClickRules.BodySlotOf(UWClickRules.InventorySpotAt(piX, y));
      }
      // Only displays 1 to 11 are body slots. Backpack cells, the container icon and the arrows
      // never yield one, and display 0 is skipped.
      for (int display = 1; display < Uw2FirstBackpackDisplay; display++) {
        if (piX >= UWClassicLayoutUw2.Inventory.HitLeft[display] && piX <= UWClassicLayoutUw2.Inventory.HitRight[display] && y >= UWClassicLayoutUw2.Inventory.HitBottom[display] && y <= UWClassicLayoutUw2.Inventory.HitTop[display]) {
          return UWInventoryModel.FromSavegameSlot(UWClassicLayoutUw2.Inventory.DisplayToSlot[display]);
        }
      }
      return null;
    }

    /// <summary>The paperdoll geometry of the game the textures belong to.</summary>
    public static UWPaperdollGeometry Of(UWTextures pOTextures) {
      return UWGameProfiles.LayoutOf(pOTextures).Paperdoll;
    }

    private static UWRectInt[] fUw1BackpackBoxes() {
      UWRectInt[] lOBoxes = new UWRectInt[8];
      for (int lnCell = 0; lnCell < lOBoxes.Length; lnCell++) {
        UWClickRules.Area lOArea = UWClickRules.BackpackArea(lnCell);
        // The area bounds are inclusive and count y upwards, so the top row is 199 - Y1. Example:
        // X0 240, X1 257, Y0 100, Y1 117 gives (240, 82, 18, 18).
        lOBoxes[lnCell] = new UWRectInt(lOArea.X0, 199 - lOArea.Y1, lOArea.X1 + 1 - lOArea.X0, lOArea.Y1 + 1 - lOArea.Y0);
      }
      return lOBoxes;
    }

    private static float[] fUw1BackpackCentres(bool pbX) {
      float[] lafCentres = new float[8];
      for (int lnCell = 0; lnCell < lafCentres.Length; lnCell++) {
        UWClickRules.Area lOArea = UWClickRules.BackpackArea(lnCell);
        // Only cell 6's x centre is moved one pixel left; its row centre is untouched.
        float lfNudge = lnCell == 6 ? 1f : 0f;
        // X is the midpoint of the inclusive span, and the row is flipped from the y midpoint.
        // Example: X0 240, X1 257 gives 249; Y0 100, Y1 117 gives 199.5 - 108.5 = 91.
        lafCentres[lnCell] = pbX ? (lOArea.X0 + lOArea.X1 + 1) * 0.5f - lfNudge : 199.5f - (lOArea.Y0 + lOArea.Y1) * 0.5f;
      }
      return lafCentres;
    }

    [UWClassicLayout.Measured("UW2 PANELS.GR 0")]
    public const int Uw2PageRows = 71;
    [UWClassicLayout.UserTuned("2026-11-23, set by eye on a rendering")]
    public const int Uw2FootButtonTop = 53;
    /// <summary>
    /// Displays 12 to 19 are the backpack cells; every display below 12 is a body slot or the body
    /// picture.
    /// </summary>
    private const int Uw2FirstBackpackDisplay = 12;
    private const int Uw1BagBackPicture = 6;
    private const int Uw1BagBackLeft = 236;
    private const int Uw1BagBackTop = 80;
    private const int Uw1BagIconLeft = 241;
    private const int Uw1BagBottom = 80;
    [UWClassicLayout.Measured("UW2 FONT5X6P.SYS, its height")]
    public const int Uw2WeightFontRows = 6;
    /// <summary>
    /// Also UW2's up-arrow picture, alongside the down-arrow picture 28.
    /// </summary>
    private const int Uw1UpArrowPicture = 27;
    private const int Uw1ArrowsRight = 314;
    private const int Uw1ArrowGap = 3;
    /// <summary>
    /// 18 pixels right of UW1's body picture's left edge (BodyX 260).
    /// </summary>
    private const float Uw1FigureAxisX = 278f;
    private const int Uw1FootButtonTop = 60;

    /// <summary>UW2's page width in cells.</summary>
    [UWClassicLayout.Measured("UW2 PANELS.GR 0")]
    public const int Uw2PageWidth = 79;

    /// <summary>UW1's paperdoll placement.</summary>
    public static readonly UWPaperdollGeometry Uw1 = new UWPaperdollGeometry {
      Page = UWClassicLayout.Paperdoll.Page,
      PageWidth = 86,
      Shift = 2,
      BodyX = UWPaperdollLayout.BodyX,
      BodyY = UWPaperdollLayout.BodyY,
      ArmourX = new[] { UWPaperdollLayout.HelmetX, UWPaperdollLayout.GlovesX, UWPaperdollLayout.LegsX, UWPaperdollLayout.ChestX, UWPaperdollLayout.BootsX },
      ArmourY = new[] { UWPaperdollLayout.HelmetY, UWPaperdollLayout.GlovesY, UWPaperdollLayout.LegsY, UWPaperdollLayout.ChestY, UWPaperdollLayout.BootsY },
      // Identity: the fixed order IS the body-table index here.
      ArmourOrder = new[] { 0, 1, 2, 3, 4 },
      FigureAxisX = Uw1FigureAxisX,
      IconSlots = UWPaperdollLayout.IconSlots,
      RingIconYOffset = UWPaperdollLayout.RingIconYOffset,
      FootButtonTop = Uw1FootButtonTop,
      PanelLeft = 236,
      PanelTop = 7,
      BackpackBoxes = fUw1BackpackBoxes(),
      BackpackCentreX = fUw1BackpackCentres(true),
      BackpackCentreRow = fUw1BackpackCentres(false),
      WeightCentreX = 305,
      WeightCentreRow = 62,
      WeightColourIndex = -1,
      FixedWeightColour = UWClassicLayout.Backpack.WeightColour,
      BagBackPicture = Uw1BagBackPicture,
      BagBackLeft = Uw1BagBackLeft,
      BagBackTop = Uw1BagBackTop,
      BagIconLeft = Uw1BagIconLeft,
      BagIconBottom = Uw1BagBottom,
      UpArrowPicture = Uw1UpArrowPicture,
      DownArrowPicture = 28,
      ArrowBottom = 80
    };

    private static int fUw2X(int piDisplay) {
      return UWClassicLayoutUw2.Inventory.PictureX[piDisplay];
    }

    /// <summary>
    /// PictureY counts up from the bottom, so this yields the picture's top as a Win32 row. Callers
    /// add PictureHeight to reach its bottom.
    /// </summary>
    private static int fUw2Y(int piDisplay) {
      return 199 - UWClassicLayoutUw2.Inventory.PictureY[piDisplay];
    }

    private static UWPaperdollGeometry fBuildUw2() {
      int[] lnArmourX = new int[ArmourPieces];
      int[] lnArmourY = new int[ArmourPieces];
      int[] lnArmourYFallbackOrder = new int[ArmourPieces];
      // Index is the slot order; msUw2ArmourDisplays supplies the display for each slot.
      for (int lnOrder = 0; lnOrder < ArmourPieces; lnOrder++) {
        lnArmourX[lnOrder] = fUw2X(msUw2ArmourDisplays[lnOrder]);
        lnArmourY[lnOrder] = fUw2Y(msUw2ArmourDisplays[lnOrder]);
      }
      // For each entry of the table's own ArmourDisplays, this stores its position in
      // msUw2ArmourDisplays. A display absent from that array gives -1 through Array.IndexOf.
      for (int lnDisplay = 0; lnDisplay < ArmourPieces; lnDisplay++) {
        lnArmourYFallbackOrder[lnDisplay] = System.Array.IndexOf(msUw2ArmourDisplays, UWClassicLayoutUw2.Inventory.ArmourDisplays[lnDisplay]);
      }

      // Rebuilt in UW1's order. Each entry takes its rectangle from whichever of displays 6 to 11
      // maps to the same body slot, with the picture width as its size. With no match the entry
      // stays default; with several, the last wins.
      UWPaperdollLayout.IconSlot[] lOIconSlots = new UWPaperdollLayout.IconSlot[UWPaperdollLayout.IconSlots.Length];
      for (int lnIndex = 0; lnIndex < lOIconSlots.Length; lnIndex++) {
        UWArmorItemMap.BodySlot lOSlot = UWPaperdollLayout.IconSlots[lnIndex].Slot;
        for (int lnDisplay = 6; lnDisplay < Uw2FirstBackpackDisplay; lnDisplay++) {
          if (UWInventoryModel.FromSavegameSlot(UWClassicLayoutUw2.Inventory.DisplayToSlot[lnDisplay]) == lOSlot) {
            lOIconSlots[lnIndex] = new UWPaperdollLayout.IconSlot(lOSlot, fUw2X(lnDisplay), fUw2Y(lnDisplay), UWClassicLayoutUw2.Inventory.PictureWidth[lnDisplay]);
          }
        }
      }

      UWRectInt[] llOBackpackBoxes = new UWRectInt[8];
      float[] llfBackpackCentreX = new float[8];
      float[] llfBackpackCentreRow = new float[8];
      for (int lnCell = 0; lnCell < llOBackpackBoxes.Length; lnCell++) {
        int lnDisplay = Uw2FirstBackpackDisplay + lnCell;
        // Top-left rectangle from the spot's extremes.
        llOBackpackBoxes[lnCell] = new UWRectInt(UWClassicLayoutUw2.Inventory.HitLeft[lnDisplay], 199 - UWClassicLayoutUw2.Inventory.HitTop[lnDisplay],
          UWClassicLayoutUw2.Inventory.HitRight[lnDisplay] - UWClassicLayoutUw2.Inventory.HitLeft[lnDisplay] + 1, UWClassicLayoutUw2.Inventory.HitTop[lnDisplay] - UWClassicLayoutUw2.Inventory.HitBottom[lnDisplay] + 1);
        // Centres come from the picture rectangle and the boxes from the hit rectangle, so a
        // centre need not be the box's middle.
        llfBackpackCentreX[lnCell] = fUw2X(lnDisplay) + UWClassicLayoutUw2.Inventory.PictureWidth[lnDisplay] / 2f;
        llfBackpackCentreRow[lnCell] = fUw2Y(lnDisplay) + UWClassicLayoutUw2.Inventory.PictureHeight[lnDisplay] / 2f;
      }

      return new UWPaperdollGeometry {
        UsesDisplayTable = true,
        PicturesOpaque = true,
        // Measured off PANELS.GR 0.
        Page = new UWRectInt(235, 7, Uw2PageWidth, Uw2PageRows),
        PageWidth = Uw2PageWidth,
        Shift = 0,
        BodyX = fUw2X(0),
        BodyY = fUw2Y(0),
        ArmourX = lnArmourX,
        ArmourY = lnArmourY,
        ArmourOrder = lnArmourYFallbackOrder,
        FigureAxisX = fUw2X(0) + UWClassicLayoutUw2.Inventory.PictureWidth[0] / 2f,
        IconSlots = lOIconSlots,
        RingIconYOffset = 0f,
        FootButtonTop = Uw2FootButtonTop,
        PanelLeft = 235,
        PanelTop = 7,
        BackpackBoxes = llOBackpackBoxes,
        BackpackCentreX = llfBackpackCentreX,
        BackpackCentreRow = llfBackpackCentreRow,
        WeightCentreX = 305,
        WeightCentreRow = 59,
        WeightColourIndex = 136,
        FixedWeightColour = UWClassicLayout.Backpack.WeightColour,
        BagBackPicture = 6,
        BagBackLeft = 238,
        BagBackTop = 77,
        BagIconLeft = fUw2X(20),
        BagIconBottom = fUw2Y(20) + UWClassicLayoutUw2.Inventory.PictureHeight[20],
        UpArrowPicture = Uw1UpArrowPicture,
        DownArrowPicture = 28,
        ArrowBottom = fUw2Y(21) + UWClassicLayoutUw2.Inventory.PictureHeight[21]
      };
    }

    /// <summary>UW2's display for each armour slot, in slot order.</summary>
    private static readonly int[] msUw2ArmourDisplays = { 2, 4, 1, 3, 5 };

    /// <summary>
    /// Must stay below msUw2ArmourDisplays: static initializers run in textual order, and above it
    /// fBuildUw2 would find that array still null.
    /// </summary>
    public static readonly UWPaperdollGeometry Uw2 = fBuildUw2();

  }
}
