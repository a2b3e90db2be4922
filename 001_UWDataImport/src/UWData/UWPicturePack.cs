using System;
using System.Collections.Generic;
using System.Globalization;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The names of picture files (&lt;stem&gt;_&lt;index&gt;.png, &lt;stem&gt;.png for a screen, with a two-digit
  /// uppercase-hex index) and the mapping of their pixels onto a picture's palette.
  /// </summary>
  public static class UWPicturePack
  {
    /// <summary>The name of the pictures folder in a mod.</summary>
    public const string FolderName = "pictures";

    /// <summary>The pictures that are whole screens.</summary>
    private static readonly HashSet<UWTexture.TextureTypes> msScreens = new HashSet<UWTexture.TextureTypes>
    {
      UWTexture.TextureTypes.BLNKMAP,
      UWTexture.TextureTypes.CHARGEN,
      UWTexture.TextureTypes.CONV,
      UWTexture.TextureTypes.MAIN,
      UWTexture.TextureTypes.OPSCR,
      UWTexture.TextureTypes.PRES1,
      UWTexture.TextureTypes.PRES2,
      UWTexture.TextureTypes.WIN1,
      UWTexture.TextureTypes.WIN2,
    };

    /// <summary>Whether a picture is a whole screen.</summary>
    public static bool IsScreen(UWTexture.TextureTypes peType)
    {
      return msScreens.Contains(peType);
    }

    /// <summary>The stem of a picture's file name - 3DWIN for THRREDWIN.</summary>
    public static string Stem(UWTexture.TextureTypes peType)
    {
      return peType == UWTexture.TextureTypes.THRREDWIN ? "3DWIN" : peType.ToString();
    }

    /// <summary>The file name of a picture.</summary>
    public static string FileName(UWTexture.TextureTypes peType, int piIndex)
    {
      // X2 pads to at least two digits: 26 gives _1A, and 300 gives _12C.
      return IsScreen(peType) ? Stem(peType) + ".png" : Stem(peType) + "_" + piIndex.ToString("X2") + ".png";
    }

    /// <summary>Which picture a file name is - a name that is none of the game's pictures is no picture.</summary>
    public static bool TryParse(string psFileName, out UWTexture.TextureTypes peType, out int piIndex)
    {
      peType = UWTexture.TextureTypes.THRREDWIN;
      piIndex = 0;

      if (string.IsNullOrEmpty(psFileName) || !psFileName.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) return false;

      string lsStem = psFileName.Substring(0, psFileName.Length - 4).ToUpperInvariant();
      // The last underscore splits the name, and only when something precedes it.
      int liSeparator = lsStem.LastIndexOf('_');

      if (liSeparator > 0 && int.TryParse(lsStem.Substring(liSeparator + 1), NumberStyles.HexNumber, null, out piIndex))
      {
        lsStem = lsStem.Substring(0, liSeparator);
      }
      else
      {
        // -1 marks a name without an index.
        piIndex = -1;
      }

      if (lsStem == "3DWIN") lsStem = UWTexture.TextureTypes.THRREDWIN.ToString();

      // Exact spelling only: numbers and comma lists that Enum.TryParse would take are turned
      // away.
      if (!Enum.TryParse(lsStem, false, out peType) || lsStem != peType.ToString()) return false;

      if (IsScreen(peType))
      {
        // A screen has no index and a non-screen needs one. A screen reports index 0.
        if (piIndex >= 0) return false;

        piIndex = 0;
        return true;
      }

      return piIndex >= 0;
    }

    /// <summary>
    /// The palette indices for ARGB pixels: the picture's transparent colour for a pixel that is
    /// mostly clear, and the closest opaque colour of its palette otherwise.
    /// </summary>
    public static byte[] ToIndices(UWTexture pOPicture, UWColor32[] pyPixels)
    {
      UWColor32[] lyPalette = pOPicture.PaletteColours();
      byte[] lyIndices = new byte[pyPixels.Length];
      Dictionary<int, byte> lyNearest = new Dictionary<int, byte>();
      int liTransparent = -1;

      // The first clear entry is the transparent colour.
      for (int liIndex = 0; liIndex < lyPalette.Length && liTransparent < 0; liIndex++)
      {
        if (lyPalette[liIndex].A == 0) liTransparent = liIndex;
      }

      for (int liIndex = 0; liIndex < pyPixels.Length; liIndex++)
      {
        UWColor32 lOColour = pyPixels[liIndex];

        // When the palette has no clear entry, mostly clear pixels are matched by colour like the
        // rest.
        if (lOColour.A < 128 && liTransparent >= 0)
        {
          lyIndices[liIndex] = (byte) liTransparent;
          continue;
        }

        int liKey = lOColour.R << 16 | lOColour.G << 8 | lOColour.B;

        // Each distinct colour searches the palette only once.
        if (!lyNearest.TryGetValue(liKey, out byte lbNearest))
        {
          int liBest = int.MaxValue;

          for (int liEntry = 0; liEntry < lyPalette.Length; liEntry++)
          {
            // Clear entries are never chosen as the nearest colour.
            if (lyPalette[liEntry].A == 0) continue;

            int liRed = lyPalette[liEntry].R - lOColour.R;
            int liGreen = lyPalette[liEntry].G - lOColour.G;
            int liBlue = lyPalette[liEntry].B - lOColour.B;
            // The squared distance is at most 3 × 255² = 195075, well within an int.
            int liDistance = liRed * liRed + liGreen * liGreen + liBlue * liBlue;

            // The comparison is strict, so ties go to the lowest index. With no opaque entry, the
            // result stays 0.
            if (liDistance < liBest)
            {
              liBest = liDistance;
              lbNearest = (byte) liEntry;
            }
          }

          lyNearest[liKey] = lbNearest;
        }

        lyIndices[liIndex] = lbNearest;
      }

      return lyIndices;
    }

    /// <summary>Reads the width and height from a PNG file's header.</summary>
    public static bool TryReadPngSize(byte[] pyData, out int piWidth, out int piHeight)
    {
      piWidth = 0;
      piHeight = 0;

      byte[] lySignature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };

      // The 24 bytes hold the 8-byte signature, the first chunk's length and type, and the width
      // and height.
      if (pyData == null || pyData.Length < 24) return false;

      for (int liIndex = 0; liIndex < lySignature.Length; liIndex++)
      {
        if (pyData[liIndex] != lySignature[liIndex]) return false;
      }

      //  The first chunk has to be IHDR.
      if (pyData[12] != 73 || pyData[13] != 72 || pyData[14] != 68 || pyData[15] != 82) return false;

      // The value is big-endian. One with its top bit set comes out negative and is refused below.
      piWidth = pyData[16] << 24 | pyData[17] << 16 | pyData[18] << 8 | pyData[19];
      piHeight = pyData[20] << 24 | pyData[21] << 16 | pyData[22] << 8 | pyData[23];

      return piWidth > 0 && piHeight > 0;
    }
  }
}
