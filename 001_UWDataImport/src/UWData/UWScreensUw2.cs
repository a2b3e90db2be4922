using System.IO;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The fullscreen 320x200 pictures of uw2 - the main menu among them.
  /// Every screen is an Image256 in BYT.ARK, lit by its own palette.
  /// The ordinal is the block's: Automap 0, CharacterCreation 1, Conversation 2, GameScreen 4, MainMenu 5, OriginLogo 6, LookingGlassLogo 7, EndOfGame 8, EndOfGameSecond 9.
  /// </summary>
  public static class UWScreensUw2
  {
    /// <summary>
    /// Each value is cast straight to the block number read from BYT.ARK, so it must match the
    /// archive's block order; block 3 has no entry.
    /// </summary>
    public enum ScreenEnum { Automap = 0, CharacterCreation = 1, Conversation = 2, GameScreen = 4, MainMenu = 5, OriginLogo = 6, LookingGlassLogo = 7, EndOfGame = 8, EndOfGameSecond = 9 }

    public const string ArchiveName = "BYT.ARK";
    public const int ScreenWidth = 320;
    public const int ScreenHeight = 200;
    public const int MainMenuBlock = 5;
    public const int MainMenuPalette = 2;
    public const int CurrentPalette = 0;

    /// <summary>
    /// Conversation, GameScreen, EndOfGameSecond and any unlisted value all fall through to palette
    /// 0.
    /// </summary>
    public static int PaletteOf (ScreenEnum peScreen)
    {
      switch (peScreen)
      {
        case ScreenEnum.Automap: return 1;
        case ScreenEnum.CharacterCreation: return 3;
        case ScreenEnum.MainMenu: return 2;
        case ScreenEnum.OriginLogo: return 5;
        case ScreenEnum.LookingGlassLogo: return 6;
        case ScreenEnum.EndOfGame: return 7;
        default: return 0;
      }
    }

    /// <summary>One of the game's own screens, lit with its own palette.</summary>
    public static UWPicture Screen (string psDataPath, ScreenEnum peScreen)
    {
      string sArkPath = Path.Combine (psDataPath ?? string.Empty, ArchiveName);
      // A missing archive answers null rather than throwing.
      if (!File.Exists (sArkPath)) return null;
      byte[] oIndices = UWArk.Read (sArkPath, UWArk.LayoutEnum.Uw2).ReadBlock ((int) peScreen);
      // A block shorter than 320 * 200 = 64000 indices answers null; only the first 64000 indices
      // of a longer block are used.
      if (oIndices.Length < ScreenWidth * ScreenHeight) return null;
      return FromIndices (oIndices, new UWPalettes (psDataPath).GetPalette (PaletteOf (peScreen)));
    }

    /// <summary>The main menu screen.</summary>
    public static UWPicture MainMenu (string psDataPath)
    {
      return Screen (psDataPath, ScreenEnum.MainMenu);
    }

    /// <summary>Indices plus palette, fully opaque.</summary>
    public static UWPicture FromIndices (byte[] pyIndices, UWPalette pOPalette)
    {
      UWPicture oPicture = new UWPicture (ScreenWidth, ScreenHeight);
      // Needs at least 64000 indices, or the loop throws IndexOutOfRangeException.
      for (int iPixel = 0; iPixel < ScreenWidth * ScreenHeight; iPixel++)
      {
        UWColor32 oColor = pOPalette.GetUWColor (pyIndices[iPixel]);
        // Alpha is forced to 255, so any alpha the palette gives an index is dropped.
        oPicture.Pixels[iPixel] = new UWColor32 (oColor.R, oColor.G, oColor.B, 255);
      }
      return oPicture;
    }
  }
}
