using System;
using System.Collections.Generic;
using System.Globalization;

namespace UWDataImport.UWData
{
  /// <summary>
  /// Extends one picture of the game with pixels of a mod's picture, and finds, strips and counts
  /// what a painted picture has over the original.
  /// </summary>
  public static class UWPictureExtension
  {
    /// <summary>No shifts - what every picture here has until its folder says otherwise.</summary>
    public static readonly Shifts NoShifts = new Shifts();

    /// <summary>The index of the colour a picture draws nothing with - the first fully clear one of its palette; -1 when it has none.</summary>
    public static int TransparentIndex(UWTexture pOPicture)
    {
      // Only the first clear entry is used, even when the palette has several.
      UWColor32[] lyPalette = pOPicture.PaletteColours();

      for (int liIndex = 0; liIndex < lyPalette.Length; liIndex++)
      {
        if (lyPalette[liIndex].A == 0) return liIndex;
      }

      return -1;
    }

    /// <summary>Extends pOOriginal with extra pixels.</summary>
    /// <param name="pOOriginal">The picture of the game.</param>
    /// <param name="pyPack">One ARGB value per pixel, row major.</param>
    /// <param name="piWidth">How wide pyPack is.</param>
    /// <param name="piHeight">How tall it is.</param>
    /// <param name="piLeft">Where the game's pixels start within pyPack.  Negative, the new pixels hang out right of the old ones.</param>
    /// <param name="piTop">How far down they start.  Negative, the new pixels hang out below the old ones.</param>
    /// <returns>The new picture with the new pixels; null, when it has a problem (psProblem says which).</returns>
    public static UWExtendedPicture Compose(UWTexture pOOriginal,
                                            UWColor32[] pyPack,
                                            int piWidth,
                                            int piHeight,
                                            int piLeft,
                                            int piTop,
                                            out string psProblem)
    {
      psProblem = null;

      if (pOOriginal == null || pOOriginal.PaletteIndices == null)
      {
        psProblem = "no original picture";
        return null;
      }

      // The pack has to hold exactly width × height pixels, since every pixel below is found by
      // row × width + column. A zero or negative size is refused too.
      if (pyPack == null || piWidth <= 0 || piHeight <= 0 || pyPack.Length != piWidth * piHeight)
      {
        psProblem = "the picture's size does not match its pixels";
        return null;
      }

      // The transparent index fills every part of the enlarged picture that neither the old nor
      // the new pixels cover, so a palette without one cannot be extended.
      int liTransparent = TransparentIndex(pOOriginal);

      if (liTransparent < 0)
      {
        psProblem = "the original's palette has no transparent colour";
        return null;
      }

      UWColor32[] lyPalette = pOOriginal.PaletteColours();
      // Every pack pixel is mapped to the original's palette here, once, rather than inside the
      // loops.
      byte[] lyNew = UWPicturePack.ToIndices(pOOriginal, pyPack);

      int liOldWidth = pOOriginal.Width;
      int liOldHeight = pOOriginal.Height;

      //  The new picture: the old one over the new pixels, enlarged where they go outside it.

      long llWidth = Math.Max((long) piWidth, (long) piLeft + liOldWidth) - Math.Min(0L, piLeft);
      // Both sizes are taken in long so that a far shift cannot wrap before the check below. With
      // a pack 40 wide, an original 20 wide and piLeft 10, the width is max(40, 30) - 0 = 40. With
      // piLeft -5 it is max(40, 15) + 5 = 45, and the pack sits 5 to the right of the original.
      long llHeight = Math.Max((long) piHeight, (long) piTop + liOldHeight) - Math.Min(0L, piTop);

      // Width and height each fit an int once the first two tests pass, so their product cannot
      // overflow a long. The third test keeps the pixel array within an int's count.
      if (llWidth > int.MaxValue || llHeight > int.MaxValue || llWidth * llHeight > int.MaxValue)
      {
        psProblem = "the picture's shift makes it too large";
        return null;
      }

      // liLeft and liTop are 0 or negative: how far the pack is pushed right and down in the new
      // picture.
      int liLeft = Math.Min(0, piLeft);
      int liTop = Math.Min(0, piTop);
      int liWidth = (int) llWidth;
      int liHeight = (int) llHeight;

      byte[] lyPixels = new byte[liWidth * liHeight];

      // Everything starts transparent, so the corners that only the enlargement adds draw nothing.
      for (int liIndex = 0; liIndex < lyPixels.Length; liIndex++)
      {
        lyPixels[liIndex] = (byte)liTransparent;
      }

      for (int liY = 0; liY < piHeight; liY++)
      {
        for (int liX = 0; liX < piWidth; liX++)
        {
          int liSource = liY * piWidth + liX;

          // Pixels under half opacity stay transparent, by the same 128 threshold ToIndices uses.
          if (pyPack[liSource].A >= 128)
          {
            lyPixels[(liY - liTop) * liWidth + (liX - liLeft)] = lyNew[liSource];
          }
        }
      }

      // Where the original lies in the new picture, never negative: piLeft 10 gives 10, and piLeft
      // -5 gives 0.
      int liOldLeft = piLeft - liLeft;
      int liOldTop = piTop - liTop;

      // The original is drawn after the pack, so its coloured pixels win wherever both have one. A
      // mod can only add pixels around or behind them.
      for (int liY = 0; liY < liOldHeight; liY++)
      {
        for (int liX = 0; liX < liOldWidth; liX++)
        {
          int liOldIndex = liY * liOldWidth + liX;

          // Stops at the end of a PaletteIndices shorter than width × height. The break leaves
          // only this row, but every later row breaks at once too.
          if (liOldIndex >= pOOriginal.PaletteIndices.Length) break;

          byte lbIndex = pOOriginal.PaletteIndices[liOldIndex];

          // Clear pixels and indices beyond the palette keep whatever the pack put there.
          if (lbIndex >= lyPalette.Length || lyPalette[lbIndex].A == 0) continue;

          lyPixels[(liY + liOldTop) * liWidth + liX + liOldLeft] = lbIndex;
        }
      }

      // The size is set afterwards to match the liWidth × liHeight pixel array.
      UWTexture lOPicture = pOOriginal.WithPixels(lyPixels);

      lOPicture.Width = liWidth;
      lOPicture.Height = liHeight;

      // Left and Top say where the original now lies, so the extended picture can be lined up with
      // the old one.
      return new UWExtendedPicture()
             {
               Picture = lOPicture,
               Left = liOldLeft,
               Top = liOldTop
             };
    }

    /// <summary>Mirrors a picture's pixels around their vertical axis.</summary>
    /// <param name="piLeft">Where the original's pixels start, within pyPack.</param>
    /// <param name="piOriginalWidth">How wide the original is.</param>
    /// <param name="piMirroredLeft">Returns where the original's pixels start in the mirrored pixels.</param>
    public static UWColor32[] Mirror(UWColor32[] pyPack,
                                     int piWidth,
                                     int piHeight,
                                     int piLeft,
                                     int piOriginalWidth,
                                     out int piMirroredLeft)
    {
      // The result has pyPack's length, and width × height is expected to match it.
      UWColor32[] lyPack = new UWColor32[pyPack.Length];

      for (int liY = 0; liY < piHeight; liY++)
      {
        for (int liX = 0; liX < piWidth; liX++)
        {
          // Each row is reversed: column x takes column width - 1 - x.
          lyPack[liY * piWidth + liX] = pyPack[liY * piWidth + (piWidth - 1 - liX)];
        }
      }

      // The original's span flips with its row. In a pack 40 wide, with piLeft 5 and an original
      // 20 wide, it spanned columns 5 to 24. After the mirror it spans 15 to 34, and 40 - 5 - 20 =
      // 15.
      piMirroredLeft = piWidth - piLeft - piOriginalWidth;

      return lyPack;
    }

    /// <summary>
    /// Whether the painted pixels still show the original's picture somewhere - and where.
    ///
    /// Searches every place the original can lie in the painted pixels and returns the first one that
    /// matches it completely or, when none does, the one with the fewest differing pixels - as long as
    /// no more than a twentieth of the original's coloured pixels differ.
    /// </summary>
    /// <param name="pyPainted">The painted pixels; null, when there are none.</param>
    /// <param name="piWidth">How wide they are.</param>
    /// <param name="piHeight">How tall they are.</param>
    /// <param name="piLeft">Returns where the original's picture lies in it.</param>
    /// <param name="piTop">Returns where the original's picture lies in it.</param>
    /// <param name="piChanged">Returns how many pixels differ there - 0 when it is found untouched.</param>
    public static bool TryFindOriginal(UWTexture pOOriginal,
                                       UWColor32[] pyPainted,
                                       int piWidth,
                                       int piHeight,
                                       out int piLeft,
                                       out int piTop,
                                       out int piChanged)
    {
      piLeft = 0;
      piTop = 0;
      piChanged = 0;

      int liWidth = pOOriginal.Width;
      int liHeight = pOOriginal.Height;

      // The original has to fit inside the painted pixels for any place to exist.
      if (pyPainted == null || liWidth > piWidth || liHeight > piHeight) return false;

      UWColor32[] lyPalette = pOOriginal.PaletteColours();
      // The painted pixels are rounded to the original's palette first. A slightly changed colour
      // therefore still matches when it rounds to the same colour.
      byte[] lyIndices = UWPicturePack.ToIndices(pOOriginal, pyPainted);

      //  Only the coloured pixels decide - the transparent ones may lie over anything.

      List<int> lyColoured = new List<int>();

      // Positions are row-major indices into the original, and PaletteIndices can cut the list
      // short.
      for (int liIndex = 0; liIndex < liWidth * liHeight && liIndex < pOOriginal.PaletteIndices.Length; liIndex++)
      {
        if (lyPalette[pOOriginal.PaletteIndices[liIndex]].A != 0) lyColoured.Add(liIndex);
      }

      // An original with no coloured pixel would match everywhere, so it is reported as not found.
      if (lyColoured.Count == 0) return false;

      // This is integer division: 100 coloured pixels allow 5 differing ones, 39 allow 1, and
      // fewer than 20 must match exactly.
      int liAllowed = lyColoured.Count / 20;
      int liBestChanged = int.MaxValue;

      // Places are tried row by row from the top, left to right within a row, so among equal
      // counts the first such place is kept.
      for (int liTop = 0; liTop <= piHeight - liHeight; liTop++)
      {
        for (int liLeft = 0; liLeft <= piWidth - liWidth; liLeft++)
        {
          int liChanged = 0;

          foreach (int liIndex in lyColoured)
          {
            int liX = liIndex % liWidth;
            // This is row liIndex / liWidth and column liIndex % liWidth of the original, moved by
            // the place being tried.
            int liTarget = (liIndex / liWidth + liTop) * piWidth + liX + liLeft;

            // A painted pixel under half opacity counts as changed. Colours compare by red, green
            // and blue only, so two palette entries with the same colour are equal.
            if (pyPainted[liTarget].A < 128 || !fSameColour(lyPalette[lyIndices[liTarget]], lyPalette[pOOriginal.PaletteIndices[liIndex]]))
            {
              // Past the allowance, this place can no longer qualify.
              if (++liChanged > liAllowed) break;

              // Once the count equals the best so far it cannot beat it, because only a strictly
              // smaller count replaces the best.
              if (liChanged >= liBestChanged) break;
            }
          }

          if (liChanged <= liAllowed && liChanged < liBestChanged)
          {
            liBestChanged = liChanged;
            piLeft = liLeft;
            piTop = liTop;

            // An untouched place ends the search at once.
            if (liBestChanged == 0)
            {
              piChanged = 0;
              return true;
            }
          }
        }
      }

      // When no place is within the allowance, the result is 0 changed and false.
      piChanged = liBestChanged == int.MaxValue ? 0 : liBestChanged;

      return liBestChanged != int.MaxValue;
    }

    /// <summary>
    /// Throws away the pixels that duplicate the original's coloured pixels, so that what is left can be
    /// composed with the same picture, and crops what is left to the original and the remaining pixels.
    /// </summary>
    /// <param name="pyPainted">The whole extended picture, row major.</param>
    /// <param name="piWidth">How wide it is.</param>
    /// <param name="piHeight">How tall it is.</param>
    /// <param name="piLeft">Where the original's picture lies in it - TryFindOriginal's.</param>
    /// <param name="piTop">Where it lies.</param>
    /// <param name="piNewWidth">Returns how wide the stripped picture is.</param>
    /// <param name="piNewHeight">Returns how tall it is.</param>
    /// <param name="piNewLeft">Returns where the original's picture lies in it.</param>
    /// <param name="piNewTop">Returns where the original's picture lies in it.</param>
    /// <param name="piNewPixels">Returns how many pixels were left.</param>
    /// <returns>The stripped picture's pixels, row major; null, when nothing was added at all.</returns>
    public static UWColor32[] Strip(UWTexture pOOriginal,
                                    UWColor32[] pyPainted,
                                    int piWidth,
                                    int piHeight,
                                    int piLeft,
                                    int piTop,
                                    out int piNewWidth,
                                    out int piNewHeight,
                                    out int piNewLeft,
                                    out int piNewTop,
                                    out int piNewPixels)
    {
      UWColor32[] lyPalette = pOOriginal.PaletteColours();
      int liOldWidth = pOOriginal.Width;
      int liOldHeight = pOOriginal.Height;

      // The bounds start as the original's rectangle. The stripped picture therefore always
      // contains the whole original, and piNewLeft and piNewTop are never negative.
      int liLeft = piLeft;
      int liTop = piTop;
      int liRight = piLeft + liOldWidth - 1;
      int liBottom = piTop + liOldHeight - 1;

      // A true entry marks a pixel that goes into the stripped picture.
      bool[] lyRemove = new bool[pyPainted.Length];

      piNewPixels = 0;

      for (int liY = 0; liY < piHeight; liY++)
      {
        for (int liX = 0; liX < piWidth; liX++)
        {
          int liIndex = liY * piWidth + liX;

          // Pixels under half opacity draw nothing when composed, so they are neither kept nor
          // counted.
          if (pyPainted[liIndex].A < 128) continue;

          int liOldX = liX - piLeft;
          int liOldY = liY - piTop;

          // Pixels over the original's coloured pixels are dropped whatever their colour, because
          // Compose draws the original over them anyway. Pixels over its clear ones stay, since
          // there they show.
          bool lbDuplicated = liOldX >= 0 &&
                              liOldY >= 0 &&
                              liOldX < liOldWidth &&
                              liOldY < liOldHeight &&
                              lyPalette[pOOriginal.PaletteIndices[liOldY * liOldWidth + liOldX]].A != 0;

          if (lbDuplicated) continue;

          lyRemove[liIndex] = true;
          piNewPixels++;

          if (liX < liLeft) liLeft = liX;
          if (liY < liTop) liTop = liY;
          if (liX > liRight) liRight = liX;
          if (liY > liBottom) liBottom = liY;
        }
      }

      // For example, an original 20 × 10 at (10, 5) and one kept pixel at (3, 40) give bounds 3 to
      // 29 and 5 to 40. That makes 27 × 36, with the original at (7, 0).
      piNewWidth = liRight - liLeft + 1;
      piNewHeight = liBottom - liTop + 1;
      piNewLeft = piLeft - liLeft;
      piNewTop = piTop - liTop;

      // The sizes and offsets are set even when null is returned.
      if (piNewPixels == 0) return null;

      UWColor32[] lyStripped = new UWColor32[piNewWidth * piNewHeight];

      for (int liY = 0; liY < piNewHeight; liY++)
      {
        for (int liX = 0; liX < piNewWidth; liX++)
        {
          // Dropped and ignored pixels keep the array's default value.
          int liSource = (liY + liTop) * piWidth + liX + liLeft;

          if (lyRemove[liSource])
          {
            lyStripped[liY * piNewWidth + liX] = pyPainted[liSource];
          }
        }
      }

      return lyStripped;
    }

    /// <summary>How many pixels of pyPack are coloured but are no colour of the original's palette.</summary>
    public static int CountOutsidePalette(UWTexture pOOriginal, UWColor32[] pyPack)
    {
      HashSet<int> lyColours = new HashSet<int>();

      foreach (UWColor32 liColour in pOOriginal.PaletteColours())
      {
        // Clear palette entries are left out. Colours compare as red, green and blue packed in one
        // int, with alpha ignored.
        if (liColour.A != 0) lyColours.Add(liColour.R << 16 | liColour.G << 8 | liColour.B);
      }

      int liCount = 0;

      foreach (UWColor32 liColour in pyPack)
      {
        // Only pixels at least half opaque count, as in Compose.
        if (liColour.A >= 128 && !lyColours.Contains(liColour.R << 16 | liColour.G << 8 | liColour.B)) liCount++;
      }

      return liCount;
    }

    /// <summary>How many pixels of pyPack lie over pixels the original's picture has (how much it covers of the picture).</summary>
    public static int CountOverlap(UWTexture pOOriginal, UWColor32[] pyPack, int piWidth, int piHeight, int piLeft, int piTop)
    {
      UWColor32[] lyPalette = pOOriginal.PaletteColours();

      int liCount = 0;

      for (int liY = 0; liY < pOOriginal.Height; liY++)
      {
        for (int liX = 0; liX < pOOriginal.Width; liX++)
        {
          int liNewX = liX + piLeft;
          int liNewY = liY + piTop;

          // piLeft and piTop place the original within the pack, and the parts of it outside the
          // pack are not counted.
          if (liNewX < 0 || liNewY < 0 || liNewX >= piWidth || liNewY >= piHeight) continue;

          if (pyPack[liNewY * piWidth + liNewX].A < 128) continue;

          // A pixel counts only where the pack pixel is at least half opaque and the original's
          // pixel is coloured.
          if (lyPalette[pOOriginal.PaletteIndices[liY * pOOriginal.Width + liX]].A != 0) liCount++;
        }
      }

      return liCount;
    }

    /// <summary>How many pixels are half-clear (neither fully clear nor fully opaque).</summary>
    public static int CountHalfClear(UWColor32[] pyPack)
    {
      int liCount = 0;

      foreach (UWColor32 liColour in pyPack)
      {
        // Alpha 1 to 254 marks the pixels that Compose's 128 threshold rounds to clear or opaque.
        if (liColour.A != 0 && liColour.A != 255) liCount++;
      }

      return liCount;
    }

    /// <summary>
    /// Alpha is not compared.
    /// </summary>
    private static bool fSameColour(UWColor32 pOA, UWColor32 pOB)
    {
      return pOA.R == pOB.R && pOA.G == pOB.G && pOA.B == pOB.B;
    }

    // ---------------------------------------------------------------------------------------------
    // The shifts a mod gives a picture (extend.json beside its pictures).
    // ---------------------------------------------------------------------------------------------

    /// <summary>Where the original lies in a mod's pictures - per picture, with an optional default.</summary>
    public sealed class Shifts
    {
      /// <summary>Whether a default exists.</summary>
      public bool HasDefault;
      public int DefaultLeft;
      public int DefaultTop;

      /// <summary>
      /// What a picture was moved by: its own shift when it has one, otherwise the grab point of its PNG
      /// when that has one, otherwise the default - or none.
      /// </summary>
      public (int, int) For(int piIndex, UWPngReader.Image pOImage)
      {
        (int, int) lyShift;

        if (Pictures.TryGetValue(piIndex, out lyShift)) return lyShift;

        if (pOImage != null && pOImage.HasGrab) return (pOImage.GrabX, pOImage.GrabY);

        return HasDefault ? (DefaultLeft, DefaultTop) : (0, 0);
      }

      /// <summary>The left and top per picture's index.</summary>
      public readonly Dictionary<int, (int, int)> Pictures = new Dictionary<int, (int, int)>();
    }

    /// <summary>Whether a name is the index of a picture: up to four hexadecimal digits.</summary>
    public static bool TryParseIndex(string psName, out int piIndex)
    {
      piIndex = -1;

      // At most four digits keep the index within 0 to 0xFFFF.
      if (string.IsNullOrEmpty(psName) || psName.Length > 4) return false;

      // AllowHexSpecifier takes neither a sign nor a "0x" prefix.
      return int.TryParse(psName, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out piIndex) && piIndex >= 0;
    }

    /// <summary>What a well-formed extend.json says.</summary>
    /// <returns>The shifts; null on a parse error (psError says where).</returns>
    public static Shifts ParseShifts(string psJson, out string psError)
    {
      Dictionary<string, object> lyRoot = UWJsonReader.TryParseObject(psJson, out psError);
      if (lyRoot == null) return null;

      Shifts lOShifts = new Shifts();

      Dictionary<string, object> lyDefault = UWJsonReader.GetObject(lyRoot, "default");

      if (lyDefault != null)
      {
        lOShifts.HasDefault = true;
        lOShifts.DefaultLeft = (int) UWJsonReader.GetNumber(lyDefault, "left", 0);
        lOShifts.DefaultTop = (int) UWJsonReader.GetNumber(lyDefault, "top", 0);
      }

      Dictionary<string, object> lyPictures = UWJsonReader.GetObject(lyRoot, "pictures");

      if (lyPictures != null)
      {
        foreach (KeyValuePair<string, object> lKeyValue in lyPictures)
        {
          if (!TryParseIndex(lKeyValue.Key, out int liIndex) ||
              !(lKeyValue.Value is Dictionary<string, object> lyShift))
          {
            // One bad key rejects the whole file.
            psError = "\"" + lKeyValue.Key + "\" is no picture number with left and top";
            return null;
          }

          // A missing left or top is 0. Keys such as "1" and "01" name the same picture and
          // overwrite each other.
          lOShifts.Pictures[liIndex] = ((int) UWJsonReader.GetNumber(lyShift, "left", 0),
                                        (int) UWJsonReader.GetNumber(lyShift, "top", 0));
        }
      }

      return lOShifts;
    }
  }
}
