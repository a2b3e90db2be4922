namespace UWDataImport.UWData
{
  /// <summary>
  /// The UW1 automap page drawn into a 192 by 192 RGBA block: the map's tiles over the
  /// blank parchment, then the player mark. This class is the page's arithmetic without
  /// windows, so it can be tested where no window opens; the bitmap belongs to the caller.
  /// </summary>
  public static class UWAutomapView
  {
    public const int TileSize = 3;            //  A square tile is 3x3 pixels.
    public const int TilesPerAxis = 64;
    public const int BlockSize = 192;         //  192 by 192.
    public const int BlockLeft = 7;           //  The block's offset within the
    public const int BlockTop = 4;            //  320 by 200 parchment picture.
    public const int BufferLength = 192 * 192 * 4;  //  The RGBA block.

    //  A hash of the seed, the level, the tile and the use, reduced to 0..0x7FFF.
    public static int Random ( uint puSeed, int piLevelIndex, int piX, int piY,
                               UWAutomapPainter.RandomUse peUse )
    {
      // The same seed, level, tile and use always give the same value, so a repaint with one seed
      // repeats the same picture.
      int tMix = (int) puSeed ^ ( piLevelIndex + 1 ) * 83492791
               ^ piX * 73856093 ^ piY * 19349663 ^ ( (int) peUse + 1 ) * -2048144777;
      int tH1 = ( tMix ^ (int) ( (uint) tMix >> 13 ) ) * 1540483477;
      return ( tH1 ^ (int) ( (uint) tH1 >> 15 ) ) & 0x7FFF;
    }

    //  A seed from the tick count, fresh each time the page is shown.
    public static uint SeedFrom ( int piTickCount )
    {
      // unchecked lets the product wrap instead of throwing in a checked build.
      return unchecked ( (uint) ( piTickCount * -1640531535 ) );
    }

    //  The map's tiles first, then the player mark.
    public static void Compose ( byte[] pyRgba, DataImport pOData, int piLevelIndex, uint puSeed,
                                 UWColourFilter pOFilter, bool pbMark, int piMarkX, int piMarkY )
    {
      // Pixels left alone stay all zero, so the parchment shows through as transparent.
      System.Array.Clear ( pyRgba, 0, pyRgba.Length );
      UWLevel tLevel = pOData != null && pOData.Levels != null
                     && piLevelIndex >= 0 && piLevelIndex < pOData.Levels.Count
                   ? pOData.Levels[piLevelIndex] : null;
      UWTexture tParchment;
      // The parchment must hold the full 320 by 200 picture, since PaintTiles indexes it across
      // that range.
      if ( tLevel != null && tLevel.AutomapTiles != null
           && pOData.Textures.BitmapFiles.TryGetValue ( UWTexture.TextureTypes.BLNKMAP, out tParchment )
           && tParchment != null && tParchment.PaletteIndices != null
           && tParchment.PaletteIndices.Length >= 320 * 200 )
      {
        PaintTiles ( pyRgba, tParchment.PaletteIndices, tParchment.Palettes.GetPalette ( tParchment.MainPaletteIndex ),
                     tLevel.AutomapTiles, ( piX, piY, peUse ) => Random ( puSeed, piLevelIndex, piX, piY, peUse ),
                     pOFilter, pOData.GameData.Profile.Game );
      }
      // The mark goes on after the tiles so it sits on top.
      if ( !pbMark )
        return;
      if ( !DrawPlayerMark ( pyRgba, piMarkX, piMarkY, pOData ) )
        DrawHandMadeMark ( pyRgba, piMarkX, piMarkY );      //  No hand art: a drawn mark.
    }

    //  Paints the map over a copy of the parchment and writes each pixel that differs
    //  from the blank parchment into the block. Colour filters apply to the drawn map
    //  only - the player mark is not filtered.
    public static void PaintTiles ( byte[] pyRgba, byte[] pyParchment, UWPalette pOPalette,
                                    byte[] pyAutomap, System.Func < int, int, UWAutomapPainter.RandomUse, int > pFRandom,
                                    UWColourFilter pOFilter, UWGame peGame )
    {
      // The untouched parchment is still needed for the comparison below.
      byte[] tImage = (byte[]) pyParchment.Clone();     //  Repaints from parchment, not from RGBA.
      UWAutomapPainter.Paint ( tImage, pyAutomap, pFRandom, peGame );
      bool bFilter = pOFilter != null && pOFilter.IsActive;
      for ( int tY = 0; tY < BlockSize; tY++ )
      {
        // Picture rows run opposite to block rows: block row 0 reads picture row 195, and block
        // row 191 reads row 4.
        int tRowBase = ( ( 199 - ( tY + BlockTop ) ) * 320 );
        for ( int tX = 0; tX < BlockSize; tX++ )
        {
          int tIndex = tRowBase + tX + BlockLeft;
          byte tPaletteIndex = tImage[tIndex];
          // Only changed pixels are written, so the rest keep whatever the block held.
          if ( tPaletteIndex == pyParchment[tIndex] )
            continue;                             //  Same colour as the blank: nothing to paint.
          UWColor32 tColour = pOPalette.GetUWColor ( tPaletteIndex );
          byte r = tColour.R, g = tColour.G, b = tColour.B;
          if ( bFilter )
            pOFilter.Apply ( ref r, ref g, ref b );
          fSetPixel ( pyRgba, tX, tY, r, g, b );
        }
      }
    }

    //  The player mark drawn from the hand picture, BUTTONS 63, in palette 1.
    public static bool DrawPlayerMark ( byte[] pyRgba, int piTileX, int piTileY, DataImport pOData )
    {
      UWTexture tHand = pOData != null && pOData.Textures != null
                      ? pOData.Textures.GetTextureByType ( UWTexture.TextureTypes.BUTTONS, 63 ) : null;
      if ( tHand == null || tHand.Width <= 0 || tHand.Height <= 0 )
        return false;
      byte[] pyIndices = tHand.GetMainPaletteIndices();
      if ( pyIndices == null || pyIndices.Length < tHand.Width * tHand.Height || pOData.Palettes == null )
        return false;
      UWPalette tPalette = pOData.Palettes.GetPalette ( 1 );
      if ( tPalette == null )
        return false;
      DrawMarkPicture ( pyRgba, piTileX, piTileY, pyIndices, tHand.Width, tHand.Height, tPalette );
      return true;
    }

    public static void DrawMarkPicture ( byte[] pyRgba, int piTileX, int piTileY,
                                         byte[] pyIndices, int piWidth, int piHeight,
                                         UWPalette pOPalette )
    {
      // Drawing starts at the tile's corner in block pixels. Any part that falls off the block is
      // dropped by fSetPixel.
      int tLeft = piTileX * TileSize + 1 - 1;
      int tTop  = piTileY * TileSize;
      for ( int tRow = 0; tRow < piHeight; tRow++ )         //  Source row 0 is the picture's top.
        for ( int tCol = 0; tCol < piWidth; tCol++ )
        {
          int tIndex = tRow * piWidth + tCol;
          if ( pyIndices[tIndex] == 0 )
            continue;                             //  Index 0 is transparent.
          byte[] tColour = pOPalette.GetRGB ( pyIndices[tIndex] );
          // Source row 0 goes to the highest block row, tTop + piHeight - 1.
          fSetPixel ( pyRgba, tLeft + tCol, tTop + ( piHeight - 1 - tRow ), tColour[0], tColour[1], tColour[2] );
        }
    }

    //  A few pixels when the hand art is absent: yellow with a dark pencil line.
    public static void DrawHandMadeMark ( byte[] pyRgba, int piTileX, int piTileY )
    {
      UWColor32 tYellow = new UWColor32 ( 230, 180, 60, 255 ), tPencil = new UWColor32 ( 40, 25, 15, 255 );
      UWColor32 tFingerLight = new UWColor32 ( 200, 200, 205, 255 ), tFingerDark = new UWColor32 ( 140, 140, 145, 255 );
      int tLeft = piTileX * TileSize, tTop = piTileY * TileSize + TileSize - 1;
      for ( int i = 0; i < TileSize; i++ )
      {
        fSetPixel ( pyRgba, tLeft + i + 1, tTop + 1 - 1, tPencil );
        fSetPixel ( pyRgba, tLeft + 1 + 1, tTop + i - 1, tPencil );
      }
      fSetPixel ( pyRgba, tLeft + 1 + 1, tTop - 2, tPencil );
      fSetPixel ( pyRgba, tLeft + 1 + 1, tTop - 3, tPencil );
      for ( int i = 0; i < TileSize; i++ )
      {
        // Yellow goes on after the pencil and covers it where both meet, at (tLeft + 2, tTop + 1).
        fSetPixel ( pyRgba, tLeft + i, tTop + 1, tYellow );
        fSetPixel ( pyRgba, tLeft + 1, tTop + i, tYellow );
      }
      fSetPixel ( pyRgba, tLeft + 1, tTop - 1, tFingerLight );
      fSetPixel ( pyRgba, tLeft + 1, tTop - 2, tFingerDark );
    }

    //  Map column -> world tile X, map row -> world tile Y: tile (0,0) at the bottom left.
    public static void PlayerPixel ( int piTileX, int piTileY, out float pfX, out float pfY )
    {
      // This is the tile's centre in the 320 by 200 picture, with y counted down from the top:
      // tile (10, 20) is at (38.5, 134.5).
      pfX = BlockLeft + piTileX * TileSize + 1.5f;
      pfY = BlockTop  + ( TilesPerAxis - piTileY ) * TileSize - 1.5f;
    }

    private static void fSetPixel ( byte[] pyRgba, int piX, int piY, byte pyRed, byte pyGreen, byte pyBlue )
    {
      // Points off the block are dropped.
      if ( piX < 0 || piY < 0 || piX >= BlockSize || piY >= BlockSize )
        return;
      int tIndex = ( piY * BlockSize + piX ) * 4;
      pyRgba[tIndex]     = pyRed;
      pyRgba[tIndex + 1] = pyGreen;
      pyRgba[tIndex + 2] = pyBlue;
      // Every written pixel is opaque.
      pyRgba[tIndex + 3] = byte.MaxValue;
    }

    private static void fSetPixel ( byte[] pyRgba, int piX, int piY, UWColor32 pOColour )
    {
      fSetPixel ( pyRgba, piX, piY, pOColour.R, pOColour.G, pOColour.B );
    }
  }
}
