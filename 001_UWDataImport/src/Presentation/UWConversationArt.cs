/*
 * Builds conversation-screen art (header strip, parchment, answer scroll) and HUD frame cut-outs
 * (gem stand, rune hollow) from loaded pictures. Each Build method fetches the CONV texture at
 * index 0 or the main frame picture and hands it to the matching Compose method, which does the
 * pixel work and can be called directly with pictures already in hand. Parchment pieces are
 * cropped, stripped of text, glyph or pillar pixels, have border-connected edge black cleared, and
 * are then resized to a requested row count by keeping fixed rims and repeating the middle row.
 * Every field is const or readonly, so calls share no mutable state and may run in any order.
 */
using System;
using UWDataImport.UWData;

namespace UWDataImport.Presentation
{
  public static class UWConversationArtBuilder
  {
    //  Art for the conversation background, from the original
    //  dialog screen.
    public static readonly UWRectInt ConversationHeader = UWClassicLayout.Conversation.Header;
    public static readonly UWRectInt ConversationParchment = UWClassicLayout.Conversation.Parchment;
    /// <summary>
    /// Inclusive row ranges of the top and bottom rollers inside the parchment band; the roller
    /// pass recognises the top roller by its start row being 0.
    /// </summary>
    static readonly (int piFrom, int piTo)[] msRollerRows = new[] { (0, 9), (80, 86) };
    static readonly UWColor32 ParchmentColour = new UWColor32(140, 104, 84, 0xff);
    static readonly UWRectInt msParchmentText = new UWRectInt(56, 52, 163, 79);
    static readonly UWColor32 NamePlateColour = new UWColor32(72, 40, 12, 0xff);
    static readonly UWRectInt[] msPortraitPlaces = new[] {
      new UWRectInt(45, 11, 34, 34), new UWRectInt(197, 11, 34, 34) };
    /// <summary>
    /// ParchmentSide is the width of each roller-end column block, ChainBottom the last chain row
    /// of the top strip, UpperWoodTop the first top-roller row where wood counts, and ParchmentRim
    /// the rows kept verbatim at each end when resizing.
    /// </summary>
    const int ParchmentSide = 10, ChainBottom = 7, UpperWoodTop = 3, ParchmentRim = 14;

    public static UWPicture BuildHeader(UWTextures pOTextures)
    { return ComposeHeader(UWPicture.From(pOTextures.GetTextureByType(UWTexture.TextureTypes.CONV, 0))); }

    public static UWPicture ComposeHeader(UWPicture pOConv)
    {
      UWPicture aOHeader = pOConv.Crop(ConversationHeader);

      //  The name plate, picked by the pixel's colour alone.
      for (int nY = 1; nY <= 7; nY++)
        for (int nX = 0; nX < aOHeader.Width; nX++)
        {
          UWColor32 sOP = aOHeader.Get(nX, nY);
          if (sOP.A > 0 && sOP.R == 140 && sOP.G == 140 && sOP.B == 168) aOHeader.Set(nX, nY, NamePlateColour);
        }
      // Portrait places are in screen coordinates, so the header origin is subtracted to make them
      // header-local before they are blacked out.
      foreach (UWRectInt sOPlace in msPortraitPlaces)
        UWPixelOps.Fill(aOHeader, new UWRectInt(sOPlace.X - ConversationHeader.X, sOPlace.Y - ConversationHeader.Y, sOPlace.Width, sOPlace.Height), UWPixelOps.Black);

      fClearEdgeBlack(aOHeader);
      return aOHeader;
    }

    public static UWPicture BuildParchment(UWTextures pOTextures, int piRows,
      bool pbKnobRollers = false)
    { return ComposeParchment(UWPicture.From(pOTextures.GetTextureByType(UWTexture.TextureTypes.CONV, 0)),
        pbKnobRollers ? UWMainFrame.Picture(pOTextures) : null, piRows, pbKnobRollers); }

    public static UWPicture ComposeParchment(UWPicture pOConv, UWPicture pOMain, int piRows,
      bool pbKnobRollers = false)
    {
      // The copy keeps the caller's picture untouched; the text area is painted over with plain
      // parchment colour so old text does not show.
      UWPicture aOFull = UWPixelOps.Copy(pOConv);
      UWPixelOps.Fill(aOFull, msParchmentText, ParchmentColour);
      UWPicture aOBand = aOFull.Crop(ConversationParchment);
      // The band is edited in place below, so this untouched copy is what the roller pass reads to
      // restore cleared end pixels.
      UWPicture aOTones = UWPixelOps.Copy(aOBand);

      for (int nY = 0; nY < aOBand.Height; nY++)
        for (int nX = 0; nX < aOBand.Width; nX++)
        {
          UWColor32 sOP = aOBand.Get(nX, nY);
          bool bOSideColumn = nX < ParchmentSide || nX >= (aOBand.Width - ParchmentSide);
          // A pixel whose three channels are equal and above 20 is taken as a grey glyph pixel and
          // cleared along with the side columns.
          bool bOGlyphGrey = sOP.A > 0 && sOP.R == sOP.G && sOP.G == sOP.B && sOP.R > 20;
          if (bOSideColumn || bOGlyphGrey) aOBand.Set(nX, nY, UWPixelOps.Transparent);
        }
      fClearEdgeBlack(aOBand);

      // Restores roller ends in the side columns only: a pixel comes back if it is wood (in the
      // top roller only from row 3 down) or, in top rows 0 to 7, chain.
      foreach (var (nTop, nBottom) in msRollerRows)
        for (int nY = nTop; nY <= nBottom; nY++)
          for (int nX = 0; nX < aOBand.Width; nX++)
          {
            if (nX >= ParchmentSide && nX < (aOBand.Width - ParchmentSide)) continue;
            UWColor32 sOCorner = aOTones.Get(nX, nY);
            bool bOTopStrip = nTop == 0 && nY <= ChainBottom;
            bool bOCorner = ((nTop != 0 || nY >= UpperWoodTop) && UWPixelRules.IsWood(sOCorner))
              || (bOTopStrip && UWPixelRules.IsChain(sOCorner));
            // An edge-black pixel is also kept when a 4-neighbour inside the same roller's rows
            // passes the same wood or chain test, so the dark rim next to the wood survives.
            if (!bOCorner && UWPixelRules.IsEdgeBlack(sOCorner))
              for (int nSide = 0; nSide < 4 && !bOCorner; nSide++)
              {
                int nLX = nX + (nSide == 0 ? -1 : nSide == 1 ? 1 : 0),
                  nLY = nY + (nSide == 2 ? -1 : nSide == 3 ? 1 : 0);
                bOCorner = nLX >= 0 && nLY >= nTop && nLX < aOBand.Width && nLY <= nBottom
                  && (((nTop != 0 || nLY >= UpperWoodTop) && UWPixelRules.IsWood(aOTones.Get(nLX, nLY)))
                    || (nTop == 0 && nLY <= ChainBottom && UWPixelRules.IsChain(aOTones.Get(nLX, nLY))));
              }
            if (bOCorner) aOBand.Set(nX, nY, UWPixelOps.Opaque(sOCorner));
          }

      // Snapshot taken so the outline tests read the band as it was before any black is added.
      UWPicture aOEnds = UWPixelOps.Copy(aOBand);
      UWPixelOps.Outline(aOBand, (nX, nY) => ((nY >= msRollerRows[0].Item1 && nY <= msRollerRows[0].Item2)
          || (nY >= msRollerRows[1].Item1 && nY <= msRollerRows[1].Item2))
          && (nX < ParchmentSide || nX >= (aOEnds.Width - ParchmentSide)) && aOEnds.Get(nX, nY).A == 0,
        (nX, nY) => nX >= 0 && nY >= 0 && nX < aOEnds.Width && nY < aOEnds.Height
          && (nX < ParchmentSide || nX >= (aOEnds.Width - ParchmentSide)) && UWPixelRules.IsColoured(aOEnds.Get(nX, nY)),
        UWPixelOps.Black);
      // At least 29 rows, which is 2 × ParchmentRim + 1, so the middle row always exists between
      // the two rims.
      int nParchment = Math.Max(29, piRows);

      // The band is returned as is only when the height already matches and no knob rollers are
      // wanted.
      if (nParchment == aOBand.Height && !pbKnobRollers) return aOBand;
      UWPicture aOCut = new UWPicture(aOBand.Width, nParchment);
      int nMiddle = aOBand.Height / 2;
      for (int nY = 0; nY < nParchment; nY++)
      {
        // With band height H and 40 requested rows: rows 0–13 copy 0–13, rows 26–39 copy H−14 to
        // H−1, and rows 14–25 all repeat row H/2; a shorter request drops middle rows instead.
        int nSource = nY < ParchmentRim ? nY : (nY >= nParchment - ParchmentRim) ? aOBand.Height - (nParchment - nY) : nMiddle;
        for (int nX = 0; nX < aOBand.Width; nX++)
          aOCut.Set(nX, nY, aOBand.Get(nX, nSource));
      }
      if (pbKnobRollers)
      {
        // The top rollers clear the side columns of rows 0–13 and paste 8 main-frame rows from
        // 167; the bottom rollers start at the bottom roller's offset from the band's end, clear
        // to the last row and paste 9 rows from 189.
        fLayKnobRollers(pOMain, aOCut, 0, 0, 13, 167, 8);
        fLayKnobRollers(pOMain, aOCut, nParchment - (aOBand.Height - msRollerRows[1].Item1) - 1,
          nParchment - (aOBand.Height - msRollerRows[1].Item1) - 1, nParchment - 1, 189, 9);
      }
      return aOCut;
    }

    /// <summary>
    /// Clears the side columns over the given rows, then copies main-frame columns 1–10 to the left
    /// end and 310–319 to the right end, pasting only non-transparent pixels and skipping target
    /// rows outside the picture.
    /// </summary>
    static void fLayKnobRollers(UWPicture pOMain, UWPicture pOParchment,
      int piAt, int piClearFrom, int piClearTo, int piSourceTop, int piSourceRows)
    {
      UWPicture aOMain = pOMain;
      int nWidth = pOParchment.Width;
      for (int nY = Math.Max(0, piClearFrom); nY <= piClearTo && nY < pOParchment.Height; nY++)
        for (int nX = 0; nX < nWidth; nX++)
          if (nX < ParchmentSide || nX >= nWidth - ParchmentSide)
            pOParchment.Set(nX, nY, UWPixelOps.Transparent);
      for (int nR = 0; nR < piSourceRows; nR++)
      {
        int nY = piAt + nR;
        if (nY < 0 || nY >= pOParchment.Height) continue;
        for (int nX = 0; nX < ParchmentSide; nX++)
        {
          UWColor32 sOLeft = aOMain.Get(1 + nX, piSourceTop + nR),
            sORight = aOMain.Get(310 + nX, piSourceTop + nR);
          if (sOLeft.A > 0) pOParchment.Set(nX, nY, UWPixelOps.Opaque(sOLeft));
          if (sORight.A > 0) pOParchment.Set(nWidth - ParchmentSide + nX, nY, UWPixelOps.Opaque(sORight));
        }
      }
    }

    public static UWPicture PadAndOutline(UWPicture pOPicture, bool pbOutline)
    {
      // A 1-pixel transparent margin leaves room for an outline ring; aOShape keeps the
      // pre-outline state for the tests.
      UWPicture aOPadded = UWPixelOps.Pad(pOPicture, 1, 1, 1, 1);
      UWPicture aOShape = UWPixelOps.Copy(aOPadded);
      if (!pbOutline)
      {
        // Without an outline, edge-black pixels bordering transparency or the picture's edge are
        // turned transparent instead.
        UWPixelOps.Outline(aOPadded, (nX, nY) => aOShape.Get(nX, nY).A != 0 && UWPixelRules.IsEdgeBlack(aOShape.Get(nX, nY)),
          (nX, nY) => nX < 0 || nY < 0 || nX >= aOShape.Width || nY >= aOShape.Height || aOShape.Get(nX, nY).A == 0,
          UWPixelOps.Transparent);
        return aOPadded;
      }
      UWPixelOps.Outline(aOPadded, (nX, nY) => aOShape.Get(nX, nY).A == 0,
        (nX, nY) => nX >= 0 && nY >= 0 && nX < aOShape.Width && nY < aOShape.Height && UWPixelRules.IsColoured(aOShape.Get(nX, nY)),
        UWPixelOps.Black);
      return aOPadded;
    }

    public static UWPicture BuildHeaderUw2(UWTextures pOTextures)
    { return ComposeHeaderUw2(UWPicture.FromOpaque(pOTextures.GetTextureByType(UWTexture.TextureTypes.CONV, 0))); }

    public static UWPicture ComposeHeaderUw2(UWPicture pOScreen)
    { return pOScreen.Crop(UWClassicLayoutUw2.Conversation.Header); }

    public static UWPicture BuildParchmentUw2(UWTextures pOTextures, int piRows)
    { return ComposeParchmentUw2(UWPicture.FromOpaque(pOTextures.GetTextureByType(UWTexture.TextureTypes.CONV, 0)), piRows); }

    /// <summary>
    /// The UW2 parchment comes straight from the screen crop and keeps 6 rim rows when resized.
    /// </summary>
    public static UWPicture ComposeParchmentUw2(UWPicture pOScreen, int piRows)
    {
      UWPicture aOFull = pOScreen.Crop(UWClassicLayoutUw2.Conversation.Parchment);
      fClearPillarEdge(aOFull);
      fClearEdgeBlack(aOFull);
      return fRows(aOFull, piRows, 6);
    }

    public static UWPicture BuildAnswersUw2(UWTextures pOTextures, int piWidth, int piRows = -1)
    { return ComposeAnswersUw2(UWPicture.FromOpaque(pOTextures.GetTextureByType(UWTexture.TextureTypes.CONV, 0)), piWidth, piRows); }

    public static UWPicture ComposeAnswersUw2(UWPicture pOScreen, int piWidth, int piRows = -1)
    {
      // ParchmentSide doubles here as the rim row count for the vertical resize.
      UWPicture aOFull = fRows(pOScreen.Crop(UWClassicLayoutUw2.Conversation.AnswersScroll),
        piRows > 0 ? piRows : UWClassicLayoutUw2.Conversation.AnswersScroll.Height,
        ParchmentSide);
      int nGlow = 40;
      int nWidth = Math.Max(2 * nGlow, piWidth);
      int nExtra = aOFull.Width - nWidth;
      UWPicture aOCut = new UWPicture(nWidth, aOFull.Height);
      for (int nY = 0; nY < aOFull.Height; nY++)
        for (int nX = 0; nX < nWidth; nX++)
        {
          // The first 40 columns are kept and the rest come from the right end. With full width
          // 100: a width of 60 gives column 45 ← 85; a width of 120 repeats column 40 for columns
          // 40–59, then column 60 ← 40 and column 119 ← 99.
          int nSource = nX < nGlow ? nX
            : (nExtra >= 0 ? nX + nExtra
              : (nX < nGlow - nExtra ? nGlow : nX + nExtra));
          aOCut.Set(nX, nY, aOFull.Get(nSource, nY));
        }
      fClearPillarEdge(aOCut);
      fClearEdgeBlack(aOCut);
      return aOCut;
    }

    static void fClearPillarEdge(UWPicture pOPicture)
    {
      for (int nY = 0; nY < pOPicture.Height; nY++)
        for (int nX = 0; nX < pOPicture.Width; nX++)
        {
          UWColor32 sOP = pOPicture.Get(nX, nY);
          // Pixels bluer than they are red and brighter than a channel sum of 8 are cleared as
          // pillar edge.
          if (sOP.B > sOP.R && sOP.R + sOP.G + sOP.B > 8) pOPicture.Set(nX, nY, UWPixelOps.Transparent);
        }
    }

    // Cycled the same way the parchment's own rows are.
    static UWPicture fRows(UWPicture pOFull, int piRows, int piRim)
    {
      // At least 2 × rim + 1 rows; when the height already matches, the same picture object is
      // returned rather than a copy.
      int nRows = Math.Max(2 * piRim + 1, piRows);
      if (nRows == pOFull.Height) return pOFull;
      UWPicture aOCut = new UWPicture(pOFull.Width, nRows);
      int nMiddle = pOFull.Height / 2;
      for (int nY = 0; nY < nRows; nY++)
      {
        int nSource = nY < piRim ? nY : (nY >= nRows - piRim ? pOFull.Height - (nRows - nY) : nMiddle);
        for (int nX = 0; nX < pOFull.Width; nX++)
          aOCut.Set(nX, nY, pOFull.Get(nX, nSource));
      }
      return aOCut;
    }

    static void fClearEdgeBlack(UWPicture pOPicture)
    {
      // The flood starts at the border and spreads only through transparent or edge-black pixels,
      // so black enclosed by colour is left alone.
      UWMask aORim = UWMask.FloodFromBorder(pOPicture, lOColour => lOColour.A == 0 || UWPixelRules.IsEdgeBlack(lOColour));
      UWPixelOps.Clear(pOPicture, aORim);
      UWPixelOps.MakeOpaque(pOPicture, aORim);
    }
  }

  public static class UWFrameCutBuilder
  {
    public const int GemStandX = 1, GemStandY = 139;
    public const int RuneHollowX = 173, RuneHollowY = 136;
    public const int RuneHollowRuneX = 3, RuneHollowRuneY = 2, RuneHollowPitch = 15;

    public static readonly UWRectInt RuneHollowUw1 = new UWRectInt(173, 136, 49, 19);

    public static UWPicture BuildGemStand(UWTextures pOTextures, out int piGemX, out int piGemY)
    { return ComposeGemStand(UWMainFrame.Picture(pOTextures), out piGemX, out piGemY); }

    public static UWPicture ComposeGemStand(UWPicture pOMain,
      out int piGemX, out int piGemY)
    {
      UWMaskText aOMask = UWHudMasks.GemStand;
      UWPicture aOPicture = pOMain.Crop(aOMask.Place);
      UWPixelOps.MakeOpaque(aOPicture);
      // Pixels marked '.' in the mask text are cleared after the crop is made opaque.
      UWPixelOps.Clear(aOPicture, aOMask.Where('.'));
      // The gem offsets are crop-local, taken as screen point (4, GemStandY) minus the crop
      // origin.
      piGemX = 4 - aOMask.Place.X;
      piGemY = GemStandY - aOMask.Place.Y;
      return aOPicture;
    }

    public static UWPicture BuildRuneHollow(UWTextures pOTextures, bool pbOutline)
    { return ComposeRuneHollow(UWMainFrame.Picture(pOTextures), pbOutline, RuneHollowOf(pOTextures)); }

    public static UWPicture ComposeRuneHollow(UWPicture pOMain, bool pbOutline)
    { return ComposeRuneHollow(pOMain, pbOutline, RuneHollowUw1); }

    /// <summary>
    /// The rune hollow rectangle comes from the layout the game profile picks for this texture set.
    /// </summary>
    public static UWRectInt RuneHollowOf(UWTextures pOTextures)
    { return UWGameProfiles.LayoutOf(pOTextures).RuneHollow; }

    public static UWPicture BuildSpellHollow(UWTextures pOTextures, bool pbOutline)
    { return ComposeRuneHollow(UWMainFrame.Picture(pOTextures), pbOutline, UWClassicLayoutUw2.SpellHollow.Place); }

    public static UWPicture ComposeRuneHollow(UWPicture pOMain, bool pbOutline, UWRectInt pOPlace)
    {
      UWPicture aOHollow = pOMain.Crop(pOPlace);
      UWPixelOps.MakeOpaque(aOHollow);
      if (!pbOutline) return aOHollow;
      // The outlined version is 2 pixels wider and taller, filled black, with the hollow laid at
      // (1, 1), leaving a 1-pixel black frame.
      UWPicture aOOutlined = new UWPicture(aOHollow.Width + 2, aOHollow.Height + 2);
      UWPixelOps.Fill(aOOutlined, UWPixelOps.Black);
      aOOutlined.Overlay(aOHollow, 1, 1);
      return aOOutlined;
    }

    public static void SpellHollowIcon(int piSlot, out int piX, out int piY)
    { piX = UWClassicLayoutUw2.Runes.SpellX[piSlot] - 16; piY = -4; }

    public static void RuneHollowRunes(UWTextures pOTextures, out int piX, out int piY, out int piPitch)
    { UWGameProfiles.LayoutOf(pOTextures).RuneHollowRunes(out piX, out piY, out piPitch); }
  }
}
