using System;
using System.Collections.Generic;
using UWDataImport.UWData;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The derived four-kind automap byte. Bits 0-3 hold the tile type; bits 4-7 hold kind
  /// and terrain, their order depending on the game: UW1 puts terrain in bits 4-5 and
  /// kind in bits 6-7, UW2 the reverse.
  /// </summary>
  public static class UWAutomapCode
  {
    public const int KindDoor = 1;
    public const int KindBridge = 2;
    public const int KindStairs = 3;

    //  The UW2 stairs marker: kind 3 when heading up, kind 4 when heading down.
    public const int Uw2StairsMarkUp = 3;
    public const int Uw2StairsMarkDown = 4;

    public static byte Compose ( int piType, int piKind, int piTerrain, UWGame peGame )
    {
      // Each field keeps only two bits, so a kind or terrain above 3 loses its high bits. Example:
      // type 5, kind 3, terrain 1 gives 0xD5 for UW1 and 0x75 for UW2.
      int tFields = peGame == UWGame.Uw1
        ? (piTerrain & 3) | ((piKind & 3) << 2)
        : (piKind & 3) | ((piTerrain & 3) << 2);
      return (byte)( ( tFields << 4 ) | ( piType & 15 ) );
    }

    public static int TileType ( int piByte )
    {
      return piByte & 15;
    }

    public static int Kind ( int piByte, UWGame peGame )
    {
      // This must mirror Compose's layout. Kind(0xD5, Uw1) and Kind(0x75, Uw2) both give 3.
      return peGame == UWGame.Uw1 ? ( piByte >> 6 ) & 3 : ( piByte >> 4 ) & 3;
    }

    public static int Terrain ( int piByte, UWGame peGame )
    {
      return peGame == UWGame.Uw1 ? ( piByte >> 4 ) & 3 : ( piByte >> 6 ) & 3;
    }
  }

  /// <summary>
  /// The UW2 automap screen's fixed click regions: the close panel, the erase panel, the
  /// two arrow heads, the gem disc, and any point on the page. The hit-testing is here,
  /// beside the constants it reads, and says nothing about what the clicks do.
  /// </summary>
  public static class UWAutomapScreenUw2
  {
    public const int LevelsAWorld = 8;
    public const int WorldCount = 9;
    public const int LevelCount = 80;

    //  Level 71 is the first scrap level; it has no map data.
    public const int FirstScrapLevel = 71;

    public enum ClickEnum
    {
      None = 0,
      Close = 1,      //  The close button.
      Erase = 2,      //  The erase button.
      Note = 3,       //  Anywhere else on the page opens the note editor.
      PreviousLevel = 4,
      NextLevel = 5,
      Gem = 6,        //  The disc; GemRegion tells the regions apart.
    }

    //  The panels are 68 wide; the gem's box spans x 253..304 and y 94..145.
    public static ClickEnum ClickAt ( int piX, int piY, out int piGem )
    {
      piGem = -1;
      // The tests run in order and the first match wins. Bounds are strict, so the close panel
      // takes x 253..319 and y 28..58.
      if ( piX > 252 && piX < 252 + 68 && piY > 27 && piY < 27 + 32 )
        return ClickEnum.Close;
      if ( piX > 252 && piX < 252 + 68 && piY > 59 && piY < 59 + 31 )
        return ClickEnum.Erase;
      if ( piX > 268 && piX < 268 + 52 && piY > 0 + 172 && piY < 0 + 172 + 27 )
        return ClickEnum.PreviousLevel;
      if ( piX > 268 && piX < 268 + 52 && piY > 0 && piY < 0 + 27 )
        return ClickEnum.NextLevel;
      if ( piX > 252 && piX < 252 + 53 && piY > 93 && piY < 93 + 53 )
      {
        int tRegion = GemRegion ( piX, piY );
        // Regions 6 and 7 swap numbers here; every other region, 0 included, passes through.
        piGem = ( tRegion & 6 ) == 6 ? 13 - tRegion : tRegion;
        return ClickEnum.Gem;
      }
      // Whatever no panel took lands here, including negative y and x beyond 319.
      if ( piX >= 0 && piY <= 199 )
        return ClickEnum.Note;
      return ClickEnum.None;
    }

    //  Shifting X by +3 and Y by +1 makes the comparisons with zero midway.
    public static int GemRegion ( int piX, int piY )
    {
      // This is the disc's centre. A click at (278, 140) gives tX 3 and tY 22, steep enough for
      // region 1.
      int tX  = piX - 278 + 3;
      int tY  = piY - 119 + 1;

      int tRegion;
      // Odd regions 1, 3, 5 and 7 are the arms along the axes; the diagonal branch only yields 2,
      // 4, 6 or 8.
      if ( Math.Abs ( tY ) > Math.Abs ( tX ) * 2 )
        tRegion = tY > 0 ? 1 : 5;
      else if ( Math.Abs ( tX ) > Math.Abs ( tY ) + 9 )
        tRegion = tX > 0 ? 3 : 7;
      else
        tRegion = ( 4 - ( fOctant ( tX, tY ) >> 1 ) & 3 ) * 2 + 2;

      // The hub is a 31-pixel square for the arms and a diamond of radius 21 for the diagonals. A
      // point inside it gets region 0.
      if ( ( tRegion & 1 ) != 0 )
      {
        if ( Math.Abs ( tX ) <= 15 && Math.Abs ( tY ) <= 15 )
          tRegion = 0;
      }
      else if ( Math.Abs ( tX ) + Math.Abs ( tY ) <= 21 )
        tRegion = 0;

      return tRegion;
    }

    //  The forty-five-degree octant of a point.
    private static int fOctant ( int piX, int piY )
    {
      if ( piY > 0 )
        return Math.Abs ( piX ) < piY ? ( piX < 0 ? 1 : 0 ) + 1
                                      : ( piX < 0 ? 1 : 0 ) * 3;
      return Math.Abs ( piX ) < -piY ? ( piX > 0 ? 1 : 0 ) + 5
                                     : ( piX > 0 ? 1 : 0 ) * 3 + 4;
    }

    //  The arrows stop at the ends of a world.
    public static int Previous ( int piLevel )
    {
      // Levels count from 1, eight to a world, so 1, 9, 17... come first and 8, 16, 24... last.
      // Previous(9) stays 9 and Next(16) stays 16.
      return ( piLevel & 7 ) == 1 ? piLevel : piLevel - 1;
    }

    public static int Next ( int piLevel )
    {
      return ( piLevel & 7 ) == 0 ? piLevel : piLevel + 1;
    }

    public static int InWorld ( int piLevel, int piWorld )
    {
      // The place within the world is kept: level 3 in world 2 gives 19.
      return ( ( piLevel - 1 ) & 7 ) + ( piWorld << 3 ) + 1;
    }

    public static bool HasMap ( int piLevel )
    {
      // Levels 1..79 have a map, except the scrap level 71.
      return piLevel >= 1 && piLevel < LevelCount && piLevel != FirstScrapLevel;
    }

    public static int FacetOf ( int piLevel )
    {
      int tWorld = ( piLevel - 1 ) / 8;
      // World 0 maps to facet 8 and every later world to one less than its number; level 10 is
      // world 1, facet 0.
      return tWorld == 0 ? 8 : tWorld - 1;
    }

    //  The gem's disc numbers 1..8.
    public static int NumberInWorld ( int piLevel )
    {
      return ( ( piLevel - 1 ) & 7 ) + 1;
    }
  }

  /// <summary>
  /// The UW2 automap state's reading of the save record: byte 248 is the automap's
  /// opening level, offset 98 bit 4 records that the automap is on, and offset 761 keeps
  /// that flag while the player is in the void world. The sections, the note codes and
  /// the copy of a scrap's map.
  /// </summary>
  public static class UWAutomapStateUw2
  {
    public const int VoidWorld = 8;

    //  The middle section: the circle around the map's centre.
    public const int MiddleSectionSquared = 81;
    public const int MapMiddle = 32;
    public const int ExperienceDivisor = 20;

    //  Note positions: pixels from the map's left and bottom edges, three a tile.
    public const int NoteTileLeft = 10;
    public const int NoteTileBottom = 7;
    public const int PixelsATile = 3;

    //  The automap byte's low nibble holds the tile type.
    private const int TypeMask = 15;
    private const int LastTile = 63;
    private const int RowShift = 6;

    public static bool IsOn ( UWPlayerFile pOFile )
    {
      // A null file counts as on.
      return pOFile == null || ( pOFile.Record[98] & 16 ) != 0;
    }

    public static void TurnOn ( UWPlayerFile pOFile )
    {
      if ( pOFile != null )
        fSetOn ( pOFile, true );
    }

    private static void fSetOn ( UWPlayerFile pOFile, bool pbOn )
    {
      byte [] tRecord = pOFile.Record;
      tRecord[98] = (byte) ( pbOn ? tRecord[98] | 16 : tRecord[98] & ~16 );
    }

    //  The level the automap opens at. A negative byte marks a level set by a scrap;
    //  this open takes it and stores it back plainly.
    public static int OpeningLevel ( UWPlayerFile pOFile, int piPlayerLevel )
    {
      if ( pOFile == null )
        return piPlayerLevel;
      int tSaved = pOFile.Record[248];
      // When the automap is on, the player's level wins over the stored one. A scrap mark, checked
      // next, overrides both.
      int tLevel = IsOn ( pOFile ) ? piPlayerLevel : tSaved;
      if ( ( tSaved & 0x80 ) != 0 )  //  Negative: the level whose map the scrap opens at.
      {
        // This undoes OpenOnScrap: level 5 is stored as 250, and ~250 & 0xff gives 5 again.
        // Storing it back plainly means only the first open after a scrap takes the scrap's level.
        tLevel = ~tSaved & 0xff;
        pOFile.Record[248] = (byte) tLevel;
      }
      return tLevel;
    }

    //  Stores the level shown when the map is left.
    public static void LeaveMap ( UWPlayerFile pOFile, int piLevel )
    {
      if ( pOFile != null )
        pOFile.Record[248] = (byte) piLevel;
    }

    //  Marks the next opening to show the scrap's level.
    public static void OpenOnScrap ( UWPlayerFile pOFile, int piLevel )
    {
      if ( pOFile != null )
        pOFile.Record[248] = (byte) ~piLevel;
    }

    //  A trap turns the automap off, remembering the player's level if it was on.
    public static void StopByTrap ( UWPlayerFile pOFile, int piPlayerLevel )
    {
      if ( pOFile == null )
        return;
      // The level is recorded before the flag clears, since IsOn reads that flag.
      if ( IsOn ( pOFile ) )
        pOFile.Record[248] = (byte) piPlayerLevel;
      fSetOn ( pOFile, false );
    }

    //  Leaving the void world restores the flag from 761; entering it files the flag
    //  under 761 and turns the automap off.
    public static void ChangeLevel ( UWPlayerFile pOFile, int piFromLevel, int piToLevel )
    {
      if ( pOFile == null )
        return;
      // The restore runs before the filing, so a move within the void world refiles the same flag
      // and leaves the automap off.
      if ( ( piFromLevel - 1 ) / UWAutomapScreenUw2.LevelsAWorld == VoidWorld )
        fSetOn ( pOFile, UWBinary.ReadU16 ( pOFile.Record, 761 ) != 0 );
      if ( ( piToLevel - 1 ) / UWAutomapScreenUw2.LevelsAWorld == VoidWorld )
      {
        UWBinary.Write16 ( pOFile.Record, 761, IsOn ( pOFile ) ? 1 : 0 );
        fSetOn ( pOFile, false );
      }
    }

    //  Entering a tile with a non-zero type below the note codes turns the automap on.
    public static void EnterTile ( UWPlayerFile pOFile, byte pyAutomapByte )
    {
      int tType = pyAutomapByte & TypeMask;
      // Types 10..15 are note forms and never turn the automap on; neither does type 0.
      if ( pOFile != null && !IsOn ( pOFile ) && tType != 0 && tType < NoteTileLeft )
        fSetOn ( pOFile, true );
    }

    //  The section of a point relative to the map's middle: 0 for the middle circle,
    //  else one of seven parts around it.
    public static int Section ( int piX, int piY )
    {
      int tOffset = 0;
      // The circle has radius 9, and a point on its edge counts as middle.
      if ( piX * piX + piY * piY <= MiddleSectionSquared )
        return 0;
      // The lower half is turned by half a circle and the left part by a quarter, adding 28 and
      // 14, so the offset runs 0..56. Outside the circle the divisor below is never zero.
      if ( piY < 0 )
      {
        piY = -piY;
        piX = -piX;
        tOffset = 28;
      }
      if ( piX < 0 )
      {
        int tFold = piY;
        piY = -piX;
        piX = tFold;
        tOffset += 14;
      }
      if ( piY < piX )
        tOffset += piY * 7 / piX;
      else
        tOffset += 14 - piX * 7 / piY;
      // (10, 0) gives 1, (0, 10) gives 2, (-10, 0) gives 4 and (0, -10) gives 6. A result of 8 is
      // held at 7.
      tOffset = tOffset / 8 + 1;
      return tOffset <= 7 ? tOffset : 7;
    }

    //  The scrap's map as shown: the tile types of the sections not in piSections are
    //  rewritten to their note forms; 6..9 share one.
    public static byte[] ScrapShown ( byte[] pyScrapMap, int piSections )
    {
      byte [] tShown = (byte[]) pyScrapMap.Clone();
      // Row 0 and column 0 keep the scrap's bytes unchanged.
      for ( int tRow = LastTile; tRow >= 1; tRow-- )        //  Block 0 never draws it.
      {
        for ( int tCol = 1; tCol <= LastTile; tCol++ )
        {
          // Bit n of piSections stands for section n, with bit 0 for the middle circle.
          if ( ( piSections >> Section ( tCol - MapMiddle, tRow - MapMiddle ) & 1 ) != 0 )
            continue;
          int tIndex = ( tRow << RowShift ) + tCol;
          int tTile  = tShown[tIndex] & TypeMask;
          // Type 0 also becomes note form 10, while types 10..15 stay as they are.
          if ( tTile >= 6 && tTile <= 9 )
            tTile = 11;
          else if ( tTile <= 5 )
            tTile += NoteTileLeft;
          tShown[tIndex] = (byte) ( ( tShown[tIndex] & ~TypeMask ) | tTile );   //  Kind and terrain ride in the upper nibble.
        }
      }
      return tShown;
    }

    //  Copies the scrap's tiles where the level's map has none, or where the level
    //  only has a note form, and the notes that lie in the given sections. Returns the
    //  experience earned.
    public static int CopyScrap ( byte[] pyScrapMap, IList < UWLevel.MapNote > pOScrapNotes,
                                  int piSections, int piLevel, byte[] pyLevelMap,
                                  IList < UWLevel.MapNote > pOLevelNotes )
    {
      byte [] tShown = ScrapShown ( pyScrapMap, piSections );
      int tPoints = 0;
      for ( int tRow = LastTile; tRow >= 1; tRow-- )
      {
        // Columns run only to 62 here, so column 63 is never copied.
        for ( int tCol = 1; tCol < LastTile; tCol++ )
        {
          int tIndex = ( tRow << RowShift ) + tCol;
          int tBest  = tShown[tIndex] & TypeMask;
          // Both maps must hold 64 by 64 bytes; the highest index reached is 63 * 64 + 62.
          int tSeen  = pyLevelMap[tIndex] & TypeMask;
          //  The scrap's tile where the player has none, or where the player only has
          //  a note form and the scrap has a plain tile.
          if ( tBest != 0 && ( tSeen == 0 || ( tBest < NoteTileLeft && tSeen >= NoteTileLeft ) ) )
          {
            // Each copied tile earns piLevel / 8 plus one, and the sum is divided at the end.
            // Example: 100 tiles on level 20 earn 300 points, which gives 15 experience.
            tPoints += piLevel / UWAutomapScreenUw2.LevelsAWorld + 1;
            // The level's map is changed in place.
            pyLevelMap[tIndex] = tShown[tIndex];
          }
        }
      }
      foreach ( UWLevel.MapNote tNote in pOScrapNotes )
      {
        // This turns pixels into tiles: a note at X 106 lies in column 32, the middle.
        int tX = ( tNote.X - NoteTileLeft ) / PixelsATile;
        int tY = ( tNote.Y - NoteTileBottom ) / PixelsATile;
        int tSection = Section ( tX - MapMiddle, tY - MapMiddle );
        // Notes in the given sections are added while CanAddNote allows; the rest are skipped.
        if ( ( piSections >> tSection & 1 ) != 0 && UWMapNoteRules.CanAddNote ( pOLevelNotes.Count ) )
          pOLevelNotes.Add ( tNote );
      }
      return tPoints / ExperienceDivisor;
    }
  }
}
