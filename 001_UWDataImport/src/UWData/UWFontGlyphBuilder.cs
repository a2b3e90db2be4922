using System.Collections.Generic;

namespace UWDataImport.UWData;

/// <summary>
/// Synthesises the glyphs the original UW1 font has never drawn.
/// Every diacritic is a copy of the font's own dot (or of the narrowest stem of the I),
/// placed over the base letter; the sharp s comes from fixed pixel rows per font type.
/// </summary>
public static class UWFontGlyphBuilder {

  /// <summary>
  /// The German letters this builder adds: a, o and u with two dots, A, O and U
  /// with two dots, and the sharp s.
  /// </summary>
  public static readonly char[] Characters = {'ä', 'ö', 'ü', 'Ä', 'Ö', 'Ü', 'ß'};

  private static readonly char[] msUmlauts = {'ä', 'ö', 'ü', 'Ä', 'Ö', 'Ü'};
  private static readonly char[] msBases = {'a', 'o', 'u', 'A', 'O', 'U'};

  public const char SharpS = 'ß';

  /// <summary>
  /// The pixel rows of the sharp s for each font type; '#' is ink, '.' is blank.
  /// The number of rows must match the font's height.
  /// </summary>
  private static readonly Dictionary<UWFonts.FontType, string[]> msSharpS = new() {
    {UWFonts.FontType.Normal, new[] {
      ".##..",
      "#..#.",
      "#.#..",
      "#..#.",
      "#.##.",
      "....."}},
    {UWFonts.FontType.Italic, new[] {
      "..##.",
      ".#..#",
      ".#.#.",
      "#...#",
      "#.##.",
      ".....",
      "....."}},
    {UWFonts.FontType.Big, new[] {
      ".####....",
      "##..##...",
      "##...##..",
      "##...##..",
      "##..##...",
      "##.##....",
      "##..##...",
      "##...##..",
      "##....##.",
      "##....##.",
      "##.####..",
      ".........",
      ".........",
      ".........",
      "........."}},
    {UWFonts.FontType.CharacterGeneration, new[] {
      "........",
      "..###...",
      ".##..#..",
      ".##..#..",
      ".##.##..",
      ".##..##.",
      ".##..##.",
      "##.##...",
      "........",
      "........"}}
  };

  /// <summary>
  /// Adds the six umlauts and the sharp s to the font. Returns how many were added.
  /// </summary>
  public static int AddGerman(UWFont pOFont, UWFonts.FontType peType) {
    if (pOFont == null || !pOFont.IsLoaded)
      return 0;

    int liAdded = 0;
    for (int i = 0; i < msUmlauts.Length; i++) {

      UWFont.Glyph loGlyph;
      // A glyph is counted only when it was built and AddGlyph returned true.
      if (TryBuildUmlaut(pOFont, msBases[i], out loGlyph) && pOFont.AddGlyph(msUmlauts[i], loGlyph))
        liAdded++;
    }

    UWFont.Glyph loSharpS;
    if (TryBuildSharpS(pOFont, peType, out loSharpS) && pOFont.AddGlyph(SharpS, loSharpS))
      liAdded++;

    return liAdded;
  }

  public static bool TryBuildSharpS(UWFont pOFont, UWFonts.FontType peType, out UWFont.Glyph pOGlyph) {

    pOGlyph = default;
    // This needs an inked a, a pattern for the type, and exactly one pattern row per font row.
    if (pOFont == null || !pOFont.IsLoaded || !fHasInk(pOFont, 'a') ||
        !msSharpS.TryGetValue(peType, out string[] lyRows) || lyRows.Length != pOFont.Height)
      return false;

    // The width comes from the first row; a row of any other length throws below.
    int liWidth = lyRows[0].Length;
    byte[] lyPixels = new byte[liWidth * pOFont.Height];
    for (int y = 0; y < lyRows.Length; y++) {

      if (lyRows[y].Length != liWidth)
        throw new System.InvalidOperationException("UWFontGlyphBuilder: the sharp s of " + peType + " has rows of different lengths");

      for (int x = 0; x < liWidth; x++)
        lyPixels[y * liWidth + x] = (byte)(lyRows[y][x] == '#' ? 1 : 0);
    }

    pOGlyph = new UWFont.Glyph { Width = liWidth, Pixels = lyPixels };
    return true;
  }

  /// <summary>
  /// Builds an umlaut from its base letter. When there is no room above the letter for the
  /// dots and a blank row, rows of the letter are dropped - repeated rows first, otherwise
  /// the rows that differ least from their neighbours.
  /// </summary>
  public static bool TryBuildUmlaut(UWFont pOFont, char pcBase, out UWFont.Glyph pOGlyph) {

    pOGlyph = default;
    UWFont.Glyph loBase;
    // Because the base letter has ink, the top and bottom rows below are never -1.
    if (pOFont == null || !pOFont.IsLoaded || !pOFont.TryGetGlyph(pcBase, out loBase) || !fHasInk(loBase))
      return false;

    byte[][] lyBase = fRows(loBase, pOFont.Height);
    int liTop = fTopRow(lyBase);
    // This is the inked height: top 2 and bottom 8 give 7. The drop limits are a third and a half
    // of it.
    int liStem = fBottomRow(lyBase) - liTop + 1;
    byte[][] lyDot = fDot(pOFont);
    int liDotRows = lyDot.Length;

    // There is room for the dots plus one blank row, so the letter is used unchanged.
    if (liTop >= liDotRows + 1)
      return fCompose(lyBase, loBase.Width, lyDot, 1, out pOGlyph) >= 0;

    byte[][] lyDropped;
    // Repeated rows are dropped only when the rows needed for the dots plus a blank row are at
    // most a third of the inked height. For example, a one-row dot, top row 0 and seven inked rows
    // need 2 rows against a limit of 7 / 3 = 2.
    if ((lyDropped = fDropRepeated(lyBase, liDotRows + 1 - liTop, liStem / 3)) != null)
      return fCompose(lyDropped, loBase.Width, lyDot, 1, out pOGlyph) >= 0;

    byte[][] lyShaped;
    // There are fewer blank rows than the dot is tall. If adding the gap row would exceed the
    // third, only the dots' own rows are freed. Otherwise repeated rows are already ruled out, so
    // the closest-matching rows go and the gap is kept.
    if (liTop < liDotRows) {
      if (liDotRows + 1 - liTop > liStem / 3)
        lyShaped = fDropRepeated(lyBase, liDotRows - liTop, liStem / 3) ?? fDropNearest(lyBase, liDotRows - liTop, liStem / 3);
      else
        return fCompose(fDropNearest(lyBase, liDotRows + 1 - liTop, liStem / 3), loBase.Width, lyDot, 1, out pOGlyph) >= 0;
    } else {
      // There are exactly as many blank rows as the dot is tall, so the dots go on with no gap and
      // the letter stays whole.
      lyShaped = lyBase;
    }
    // With gap 0 the count is the dot ink landing on letter ink. A dot foot of two inked pixels
    // gives a limit of 4, so two touching pixels trigger the retry.
    int liClean = fCompose(lyShaped, loBase.Width, lyDot, 0, out pOGlyph);

    // When the dots touch too much of the letter's ink, try once more with a blank row
    // between them, allowing more repeated rows to be dropped.
    if (liClean * 2 >= fFootPixels(lyDot))
      if ((lyDropped = fDropRepeated(lyBase, liDotRows + 1 - liTop, liStem / 2)) != null)
        fCompose(lyDropped, loBase.Width, lyDot, 1, out pOGlyph);

    // This returns true even when the dots still touch the letter. A failed retry leaves the
    // gap-free glyph in place.
    return true;
  }

  /// <summary>
  /// Pastes two dots above the letter's top row, piGap rows above it. Returns how many
  /// dot pixels touch the letter's top row when the dots sit directly on it, otherwise 0.
  /// </summary>
  private static int fCompose(byte[][] pyRows, int piBaseWidth, byte[][] pyDot, int piGap, out UWFont.Glyph pOGlyph) {

    int liRows = pyRows.Length;
    int liTop = fTopRow(pyRows);
    int liDotRows = pyDot.Length;
    int liDotWidth = pyDot[0].Length;
    // This is clamped at 0 when too few rows were freed, because fDropNearest may drop fewer. The
    // dots then overlap the letter's upper rows and no touch count is taken.
    int liDotTop = System.Math.Max(0, liTop - piGap - liDotRows);

    fExtent(pyRows[liTop], out int liLeft, out int liRight);
    // The span of the top row together with the row below it.
    int liFirstLeft = liLeft, liFirstRight = liRight;
    // If the row below the top is blank, the combined span equals the top row's span.
    if (liTop + 1 < liRows && fExtent(pyRows[liTop + 1], out int liFootLeft, out int liFootRight)) {
      liFirstLeft = System.Math.Min(liLeft, liFootLeft);
      liFirstRight = System.Math.Max(liRight, liFootRight);
    }

    // The top row alone is used when it is wide enough for two dots with a gap between them.
    bool llSpread = liRight - liLeft + 1 >= 2 * liDotWidth + 1;
    // A dot of width 1 needs a top row at least 3 columns wide for the top row to be used alone.
    // Narrower tops use the span of the first two rows, and the other span becomes the alternative
    // below.
    fPlaceDots(llSpread ? liLeft : liFirstLeft, llSpread ? liRight : liFirstRight,
               liDotWidth, out int liFirst, out int liSecond);
    int liTouches = 0;
    // This holds only when the dots end exactly at the top row, that is, with gap 0 and no
    // clamping.
    if (liDotTop + liDotRows == liTop) {
      // The dots sit directly on the letter: take whichever of the two spans touches less ink.
      fPlaceDots(llSpread ? liFirstLeft : liLeft, llSpread ? liFirstRight : liRight,
                 liDotWidth, out int liLastLeft, out int liLastRight);
      liTouches = fTouches(pyRows[liTop], pyDot, liFirst, liSecond);
      int liLastTouches = fTouches(pyRows[liTop], pyDot, liLastLeft, liLastRight);
      // The alternative must touch strictly less, so on a tie the first placement stays.
      if (liLastTouches < liTouches) {
        liFirst = liLastLeft;
        liSecond = liLastRight;
        liTouches = liLastTouches;
      }
    }

    // fPlaceDots may push the second dot past the span, widening the glyph. With span 0..1 and dot
    // width 1, the dots land at 0 and 2, so the width is at least 3. Added columns stay blank.
    int liOutWidth = System.Math.Max(piBaseWidth, liSecond + liDotWidth);
    byte[] lyPixels = new byte[liOutWidth * liRows];
    for (int y = 0; y < liRows; y++)
      for (int x = 0; x < piBaseWidth; x++)
        lyPixels[y * liOutWidth + x] = pyRows[y][x];

    foreach (int liX in new[] {liFirst, liSecond})
      for (int dy = 0; dy < liDotRows; dy++)
        for (int dx = 0; dx < liDotWidth; dx++)
          if (pyDot[dy][dx] != 0 && liDotTop + dy < liRows && liX + dx >= 0)
            lyPixels[(liDotTop + dy) * liOutWidth + liX + dx] = 1;

    pOGlyph = new UWFont.Glyph { Width = liOutWidth, Pixels = lyPixels };
    return liTouches;
  }

  /// <summary>The dot's own surface: what the arrangement's touch count is measured against.</summary>
  private static int fFootPixels(byte[][] pyDot) {

    // Each inked pixel of the dot's bottom row counts twice, once per dot, so two inked pixels
    // give 4.
    int liPixels = 0;
    foreach (byte lcPixel in pyDot[pyDot.Length - 1])
      if (lcPixel != 0)
        liPixels += 2;

    return liPixels;
  }

  /// <summary>
  /// Places the two dots at the edges of the span, keeping at least one blank column
  /// between them.
  /// </summary>
  private static void fPlaceDots(int piLeft, int piRight, int piDotWidth, out int piFirst, out int piSecond) {

    piFirst = piLeft;
    piSecond = piRight - piDotWidth + 1;
    // Move the dots one column inwards when the span is wide enough.
    if (piRight - piLeft + 1 >= 2 * piDotWidth + 4) {
      // With span 0..7 and dot width 2 (8 >= 8), the dots start at 1 and 5 instead of 0 and 6.
      piFirst++;
      piSecond--;
    }

    // The second dot's left edge must be at least piDotWidth + 1 columns from the first, leaving
    // one blank column. It is moved right to get this, even past the span.
    if (piSecond - piFirst < piDotWidth + 1)
      piSecond = piFirst + piDotWidth + 1;
  }

  /// <summary>The dot's ink that lands on the letter's own ink - the arrangements are compared on it.</summary>
  private static int fTouches(byte[] pyRow, byte[][] pyDot, int piFirst, int piSecond) {

    int liTouches = 0;
    // Only the dot's bottom row is compared, against the letter's top row. Columns outside that
    // row count as no contact.
    byte[] lyDotRow = pyDot[pyDot.Length - 1];
    foreach (int liX in new[] {piFirst, piSecond})
      for (int dx = 0; dx < lyDotRow.Length; dx++)
        if (lyDotRow[dx] != 0 && liX + dx >= 0 && liX + dx < pyRow.Length && pyRow[liX + dx] != 0)
          liTouches++;

    return liTouches;
  }

  /// <summary>
  /// The diacritic is the font's full stop, cut to its ink. Without one, a single row as
  /// wide as the narrowest run of ink in the I is used.
  /// </summary>
  private static byte[][] fDot(UWFont pOFont) {

    if (pOFont.TryGetGlyph('.', out UWFont.Glyph loDot) && fHasInk(loDot)) {

      byte[][] lyDotRows = fRows(loDot, pOFont.Height);
      int liFirst = fTopRow(lyDotRows), liLast = fBottomRow(lyDotRows);
      int liLeft = int.MaxValue, liRight = -1;
      for (int y = liFirst; y <= liLast; y++)
        if (fExtent(lyDotRows[y], out int liRowLeft, out int liRowRight)) {
          liLeft = System.Math.Min(liLeft, liRowLeft);
          liRight = System.Math.Max(liRight, liRowRight);
        }

      byte[][] lyDot = new byte[liLast - liFirst + 1][];
      for (int i = 0; i < lyDot.Length; i++) {
        lyDot[i] = new byte[liRight - liLeft + 1];
        System.Array.Copy(lyDotRows[liFirst + i], liLeft, lyDot[i], 0, lyDot[i].Length);
      }
      return lyDot;
    }

    // The narrowest run of ink in any row of the I.
    int liWidth = int.MaxValue;
    if (pOFont.TryGetGlyph('I', out UWFont.Glyph loI) && fHasInk(loI))
      foreach (byte[] lyRow in fRows(loI, pOFont.Height)) {

        int liRun = 0;
        // The loop runs up to x == Length so that a run reaching the right edge is also closed.
        for (int x = 0; x <= lyRow.Length; x++)
          if (x < lyRow.Length && lyRow[x] != 0)
            liRun++;
          else {
            if (liRun > 0)
              liWidth = System.Math.Min(liWidth, liRun);
            liRun = 0;
          }
      }

    // If there is no inked I, a single-pixel dot is used.
    byte[] lyStem = new byte[liWidth == int.MaxValue ? 1 : liWidth];
    for (int x = 0; x < lyStem.Length; x++)
      lyStem[x] = 1;
    return new[] {lyStem};
  }

  /// <summary>
  /// Drops piCount rows from the letter, each time a row of the longest run of identical
  /// rows. Null when more rows are asked for than piMost, or when no row repeats.
  /// </summary>
  private static byte[][] fDropRepeated(byte[][] pyRows, int piCount, int piMost) {
    // This is checked before any row is dropped, so a count over piMost gives null and never a
    // partial result.
    if (piCount > piMost)
      return null;

    byte[][] lyRows = pyRows;
    for (int step = 0; step < piCount; step++) {

      // The bounds are recomputed each step, because every drop shifts the rows above down by one.
      int liTop = fTopRow(lyRows), liBottom = fBottomRow(lyRows);
      int liDropped = -1, liCount = 0;
      for (int y = liTop + 1; y <= liBottom; y++)
        if (fSame(lyRows[y], lyRows[y - 1])) {
          int liFirst = y - 1, liLast = y;
          while (liFirst > liTop && fSame(lyRows[liFirst - 1], lyRows[y]))
            liFirst--;
          while (liLast < liBottom && fSame(lyRows[liLast + 1], lyRows[y]))
            liLast++;
          // Only a strictly longer run wins, so among equal runs the topmost is used. Dropping one
          // copy keeps the letter's shape.
          if (liLast - liFirst + 1 > liCount) {
            liCount = liLast - liFirst + 1;
            liDropped = y;
          }
        }

      // A single step that finds no repeated row discards the rows already dropped.
      if (liDropped < 0)
        return null;
      lyRows = fDropRow(lyRows, liDropped);
    }

    return lyRows;
  }

  /// <summary>
  /// Drops up to piCount (at most piMost) inner rows from the letter, each time the row that
  /// differs least from one of its neighbours, preferring rows near the letter's middle.
  /// </summary>
  private static byte[][] fDropNearest(byte[][] pyRows, int piCount, int piMost) {
    byte[][] lyRows = pyRows;
    // This may drop fewer than piCount rows: it is capped at piMost and stops once no inner row is
    // left.
    for (int step = 0; step < System.Math.Min(piCount, piMost); step++) {

      int liTop = fTopRow(lyRows), liBottom = fBottomRow(lyRows);
      int liDropped = -1, liDifference = int.MaxValue, liLevel = int.MaxValue;
      // The top and bottom inked rows are never dropped.
      for (int y = liTop + 1; y < liBottom; y++) {

        int liLocal = System.Math.Min(fDifference(lyRows[y], lyRows[y - 1]),
                                      fDifference(lyRows[y], lyRows[y + 1]));
        // This is twice the distance from the inked middle, kept as a whole number. Top 2 and
        // bottom 8 give 0 at row 5 and 2 at rows 4 and 6.
        int liVerticalLevel = System.Math.Abs(2 * y - (liTop + liBottom));
        // When both measures tie, the upper row wins.
        if (liLocal < liDifference || liLocal == liDifference && liVerticalLevel < liLevel) {
          liDropped = y;
          liDifference = liLocal;
          liLevel = liVerticalLevel;
        }
      }

      if (liDropped < 0)
        break;
      lyRows = fDropRow(lyRows, liDropped);
    }

    return lyRows;
  }

  /// <summary>
  /// Removes the given row: the rows above it move down by one and the top row becomes
  /// blank. Rows are copied across, so the letter's width is untouched.
  /// </summary>
  private static byte[][] fDropRow(byte[][] pyRows, int piRow) {

    byte[][] lyRows = new byte[pyRows.Length][];
    lyRows[0] = new byte[pyRows[0].Length];
    // Callers pass a row below the inked top, so piRow is at least 1. The same row arrays are
    // placed into the new outer array.
    for (int y = 1; y <= piRow; y++)
      lyRows[y] = pyRows[y - 1];
    for (int y = piRow + 1; y < pyRows.Length; y++)
      lyRows[y] = pyRows[y];

    return lyRows;
  }

  /// <summary>
  /// Pixels must hold Width * piHeight bytes, row after row; fewer makes Array.Copy throw.
  /// </summary>
  private static byte[][] fRows(UWFont.Glyph pOGlyph, int piHeight) {

    byte[][] lyRows = new byte[piHeight][];
    for (int y = 0; y < piHeight; y++) {
      lyRows[y] = new byte[pOGlyph.Width];
      System.Array.Copy(pOGlyph.Pixels, y * pOGlyph.Width, lyRows[y], 0, pOGlyph.Width);
    }

    return lyRows;
  }

  private static bool fHasInk(UWFont pOFont, char pcChar) {
    return pOFont.TryGetGlyph(pcChar, out UWFont.Glyph loGlyph) && fHasInk(loGlyph);
  }

  private static bool fHasInk(UWFont.Glyph pOGlyph) {

    if (pOGlyph.Width <= 0 || pOGlyph.Pixels == null)
      return false;
    foreach (byte lcPixel in pOGlyph.Pixels)
      if (lcPixel != 0)
        return true;

    return false;
  }

  /// <summary>
  /// This returns -1 for a blank glyph; callers only pass rows that have ink.
  /// </summary>
  private static int fTopRow(byte[][] pyRows) {

    for (int y = 0; y < pyRows.Length; y++)
      if (fExtent(pyRows[y], out _, out _))
        return y;
    return -1;
  }

  private static int fBottomRow(byte[][] pyRows) {

    for (int y = pyRows.Length - 1; y >= 0; y--)
      if (fExtent(pyRows[y], out _, out _))
        return y;
    return -1;
  }

  /// <returns>The row's first and last inked column, or false when the row is clear.</returns>
  private static bool fExtent(byte[] pyRow, out int piLeft, out int piRight) {

    piLeft = -1;
    piRight = -1;
    for (int x = 0; x < pyRow.Length; x++)
      if (pyRow[x] != 0) {
        if (piLeft < 0)
          piLeft = x;
        piRight = x;
      }

    return piLeft >= 0;
  }

  private static bool fSame(byte[] pyA, byte[] pyB) {
    return fDifference(pyA, pyB) == 0;
  }

  /// <returns>How many pixels of two row images disagree.</returns>
  private static int fDifference(byte[] pyA, byte[] pyB) {

    int liCount = 0;
    for (int x = 0; x < pyA.Length; x++)
      if ((pyA[x] != 0) != (pyB[x] != 0))
        liCount++;

    return liCount;
  }
}
