using System;
using UWDataImport.UWData;

//NON-PLATFORM
namespace UWDataImport.Presentation;

/// <summary>
/// Turns image pixels into what an upload wants: RGBA, bottom-up,
/// <c>width * 4</c> bytes per row.
///
/// <para>Transparency either:</para>
/// <list type="bullet">
/// <item><description><c>Clear</c> -- a pixel with alpha 0 becomes 0,0,0,0
/// and is not filtered.</description></item>
/// <item><description><c>Keep</c> -- every pixel is filtered and keeps its
/// colour and alpha.</description></item>
/// </list>
/// </summary>
public static class UWUploadPixels
{
  public enum TransparentEnum
  {
    Keep,
    Clear
  }

  /// <summary>RGBA.</summary>
  public const int BytesPerPixel = 4;

  /// <summary>
  /// Top-down colours to bottom-up RGBA: R, G, B, A, through the filter when
  /// it is active.
  /// </summary>
  public static byte[] FromColours(UWColor32[] pyTopDown, int piWidth, int piHeight,
                                   UWColourFilter pOFilter, TransparentEnum peTransparent)
  {
    byte[] lyBytes = new byte[piWidth * piHeight * BytesPerPixel];
    // A null filter means no filtering.
    bool lbFiltering = pOFilter?.IsActive == true;

    int liOut = 0;
    // Output row 0 is the input's last row.
    for (int liY = piHeight - 1; liY >= 0; liY--)
    {
      int liSource = liY * piWidth;
      for (int liX = 0; liX < piWidth; liX++)
      {
        UWColor32 lOColor = pyTopDown[liSource + liX];
        byte lbR = lOColor.R;
        byte lbG = lOColor.G;
        byte lbB = lOColor.B;
        byte lbA = lOColor.A;

        // Cleared pixels bypass the filter, so it cannot tint a pixel that draws nothing.
        if (peTransparent == TransparentEnum.Clear && lbA == 0)
        {
          lbR = 0; lbG = 0; lbB = 0;
        }
        else if (lbFiltering)
        {
          pOFilter.Apply(ref lbR, ref lbG, ref lbB);
        }

        lyBytes[liOut++] = lbR;
        lyBytes[liOut++] = lbG;
        lyBytes[liOut++] = lbB;
        lyBytes[liOut++] = lbA;
      }
    }

    return lyBytes;
  }

  /// <summary>
  /// A picture whole, with <b>alpha zero cleared</b>.
  /// </summary>
  public static byte[] FromPicture(UWPicture pOPicture, UWColourFilter pOFilter)
  {
    return FromColours(pOPicture.Pixels, pOPicture.Width, pOPicture.Height, pOFilter,
                       TransparentEnum.Clear);
  }

  /// <summary>
  /// A picture whole, with the transparency handling chosen by the caller.
  /// </summary>
  public static byte[] FromPicture(UWPicture pOPicture, UWColourFilter pOFilter,
                                   TransparentEnum peTransparent)
  {
    return FromColours(pOPicture.Pixels, pOPicture.Width, pOPicture.Height, pOFilter,
                       peTransparent);
  }

  /// <summary>
  /// A texture whole, its colours and alpha kept as decoded.
  /// </summary>
  public static byte[] FromTexture(UWTexture pOTexture, UWColourFilter pOFilter)
  {
    return FromColours(pOTexture.GetUWColor32(), pOTexture.Width, pOTexture.Height,
                       pOFilter, TransparentEnum.Keep);
  }

  /// <summary>
  /// A texture whole, every pixel opaque but, when
  /// <paramref name="pbZeroClear"/> is set, those of palette index 0, which
  /// get alpha 0. Their colour is left as it is.
  /// </summary>
  public static byte[] FromTextureWhole(UWTexture pOTexture, UWColourFilter pOFilter, bool pbZeroClear)
  {
    // Alpha is overwritten below; the colours stay as decoded and filtered, even where index 0
    // clears.
    byte[] lyBytes = FromTexture(pOTexture, pOFilter);
    byte[] lyIndices = pOTexture.PaletteIndices;
    int liWidth = pOTexture.Width;
    int liHeight = pOTexture.Height;

    for (int liY = 0; liY < liHeight; liY++)
    {
      for (int liX = 0; liX < liWidth; liX++)
      {
        int liSource = liY * liWidth + liX;
        // No index array, or a short one, leaves the uncovered pixels opaque.
        bool lbClear = pbZeroClear && lyIndices != null && liSource < lyIndices.Length &&
                       lyIndices[liSource] == 0;
        // Flipped: top-down row y lands at bottom-up row height - 1 - y.
        lyBytes[((liHeight - 1 - liY) * liWidth + liX) * BytesPerPixel + 3] =
          lbClear ? (byte)0 : (byte)255;
      }
    }

    return lyBytes;
  }

  /// <summary>
  /// A texture whole with <b>palette index 0</b> transparent black and every
  /// other pixel opaque.
  ///
  /// Keyed on the index, not on the colour: a real graphic can contain black
  /// and must not erase itself.
  /// </summary>
  public static byte[] FromIndexZeroKeyed(UWTexture pOTexture, UWColourFilter pOFilter)
  {
    UWColor32[] lyColours = pOTexture.GetUWColor32();
    byte[] lyIndices = pOTexture.PaletteIndices;
    int liWidth = pOTexture.Width;
    int liHeight = pOTexture.Height;
    // Fresh zeros, so every skipped pixel is transparent black.
    byte[] lyBytes = new byte[liWidth * liHeight * BytesPerPixel];
    bool lbFiltering = pOFilter?.IsActive == true;

    for (int liY = 0; liY < liHeight; liY++)
    {
      // liY counts output rows bottom-up, so it reads the mirrored source row.
      int liSourceRow = (liHeight - 1 - liY) * liWidth;
      int liTargetRow = liY * liWidth;
      for (int liX = 0; liX < liWidth; liX++)
      {
        int liSource = liSourceRow + liX;
        // Pixels beyond the colours and index-0 pixels stay clear and are never filtered.
        if (liSource >= lyColours.Length ||
            (lyIndices != null && liSource < lyIndices.Length && lyIndices[liSource] == 0))
        {
          continue;
        }

        byte lbR = lyColours[liSource].R;
        byte lbG = lyColours[liSource].G;
        byte lbB = lyColours[liSource].B;
        if (lbFiltering)
        {
          pOFilter.Apply(ref lbR, ref lbG, ref lbB);
        }

        int liTarget = (liTargetRow + liX) * BytesPerPixel;
        lyBytes[liTarget] = lbR;
        lyBytes[liTarget + 1] = lbG;
        lyBytes[liTarget + 2] = lbB;
        lyBytes[liTarget + 3] = 255;
      }
    }

    return lyBytes;
  }

  // ----- Icons: raw palette indices, the palette applied when drawn -----
  //
  // R carries the palette index and A is 255 where the icon draws; every
  // other pixel stays transparent black.

  /// <summary>
  /// The texture whole, bottom-up: the main palette index in R, alpha 255
  /// wherever that index is not 0.
  /// </summary>
  public static byte[] IconIndicesZeroClear(UWTexture pOTexture)
  {
    byte[] lyIndices = pOTexture.GetMainPaletteIndices();
    int liWidth = pOTexture.Width;
    int liHeight = pOTexture.Height;
    byte[] lyBytes = new byte[liWidth * liHeight * BytesPerPixel];

    int liOut = 0;
    for (int liY = liHeight - 1; liY >= 0; liY--)
    {
      for (int liX = 0; liX < liWidth; liX++)
      {
        int liSource = liY * liWidth + liX;
        // A missing or short index array reads as 0, which leaves the pixel clear.
        byte lbIndex = lyIndices != null && liSource < lyIndices.Length ? lyIndices[liSource] : (byte)0;
        // Index 0 cannot be told apart from clear, so it is always clear here.
        if (lbIndex != 0)
        {
          //R carries the index; G and B stay 0.
          lyBytes[liOut] = lbIndex;
          lyBytes[liOut + 3] = 255;
        }
        //else stays clear: a transparent black border.
        liOut += BytesPerPixel;
      }
    }

    return lyBytes;
  }

  /// <summary>
  /// The texture whole, bottom-up: the main palette index in R, alpha 255
  /// wherever the pixel draws. When the texture's zero is clear, its own
  /// palette indices decide that (non-zero draws); otherwise its colours'
  /// alpha does.
  /// </summary>
  public static byte[] IconIndices(UWTexture pOTexture)
  {
    UWColor32[] lyColours = pOTexture.GetUWColor32();
    byte[] lyIndices = pOTexture.GetMainPaletteIndices();
    // The mask comes from PaletteIndices while R takes the main palette indices; the two arrays
    // can differ.
    byte[] lyMaskCheck = pOTexture.ZeroIsClear ? pOTexture.PaletteIndices : null;
    int liWidth = pOTexture.Width;
    int liHeight = pOTexture.Height;
    byte[] lyBytes = new byte[liWidth * liHeight * BytesPerPixel];

    int liOut = 0;
    for (int liY = liHeight - 1; liY >= 0; liY--)
    {
      for (int liX = 0; liX < liWidth; liX++)
      {
        int liSource = liY * liWidth + liX;
        bool lbWrites = lyMaskCheck != null
                          ? liSource < lyMaskCheck.Length && lyMaskCheck[liSource] != 0
                          : lyColours[liSource].A != 0;
        if (lbWrites)
        {
          lyBytes[liOut] = lyIndices != null && liSource < lyIndices.Length
                             ? lyIndices[liSource] : (byte)0;
          lyBytes[liOut + 3] = 255;
        }
        //else stays clear: a transparent black border.
        liOut += BytesPerPixel;
      }
    }

    return lyBytes;
  }

  // ----- Moving and masking rows of an upload -----

  /// <summary>
  /// A copy of a bottom-up picture moved down by <paramref name="piRows"/>
  /// rows; an unchanged copy when there is nothing to move.
  /// </summary>
  public static byte[] MoveDown(byte[] pyBottomUp, int piWidth, int piHeight, int piRows)
  {
    // Always a new array, even when nothing moves, so the caller may change it freely.
    byte[] lyMoved = new byte[pyBottomUp.Length];

    if (piRows <= 0)
    {
      Array.Copy(pyBottomUp, lyMoved, pyBottomUp.Length);
      return lyMoved;
    }

    int liRowLength = piWidth * BytesPerPixel;
    // Bottom-up, so output row y takes input row y + piRows. Height 4, 1 row: output rows 0..2
    // from input rows 1..3, row 3 cleared. piRows at or above the height clears everything.
    for (int liY = 0; liY < piHeight - piRows; liY++)
    {
      Array.Copy(pyBottomUp, (liY + piRows) * liRowLength, lyMoved, liY * liRowLength, liRowLength);
    }
    //The top piRows stay cleared.
    return lyMoved;
  }

  /// <summary>
  /// A copy of a bottom-up picture with every pixel cleared to transparent
  /// black whose flag in the top-down <paramref name="pbKeepTopDown"/> is
  /// false. A missing or mis-sized mask keeps every pixel.
  /// </summary>
  public static byte[] Keep(byte[] pyBottomUp, int piWidth, int piHeight, bool[] pbKeepTopDown)
  {
    // Cloned, so the input is never changed.
    byte[] lyKept = (byte[])pyBottomUp.Clone();
    if (pbKeepTopDown == null || pbKeepTopDown.Length != piWidth * piHeight)
    {
      return lyKept;
    }

    for (int liY = 0; liY < piHeight; liY++)
    {
      // The mask is top-down, the bytes bottom-up.
      int liTopIndex = (piHeight - 1 - liY) * piWidth;
      for (int liX = 0; liX < piWidth; liX++)
      {
        if (!pbKeepTopDown[liTopIndex + liX])
        {
          Array.Clear(lyKept, (liY * piWidth + liX) * BytesPerPixel, BytesPerPixel);
        }
      }
    }
    return lyKept;
  }
}
