using System;
using UWDataImport.UWData;

//NON-PLATFORM
namespace UWDataImport.Presentation;

/// <summary>
/// Texture synthesis: grows the unknown pixels of a picture row by row from a
/// source picture. Each pixel is taken at random from among the source columns
/// whose known neighbourhood matches best.
/// </summary>
public static class UWTextureSynth
{
  /// <summary>How many of the best candidates one is picked from at random.</summary>
  public const int Best = 3;

  /// <summary>Keeps the <see cref="Best"/> lowest costs as they are found, lowest first.</summary>
  public static void PickBest3(long[] plCosts, int[] piCandidates, ref int piFound,
                               long plCost, int piCandidate)
  {
    // Only the first Best slots hold entries, though piFound counts every candidate offered.
    int liKeep = Math.Min(piFound, Best);

    // Insertion from the back: larger costs shift down one slot and the last one falls off. Equal
    // costs stay ahead, so an earlier candidate wins a tie. With [5, 9, 12] and cost 7 the slots
    // become [5, 7, 9].
    while (liKeep > 0 && plCosts[liKeep - 1] > plCost)
    {
      if (liKeep < Best)
      {
        plCosts    [liKeep] = plCosts    [liKeep - 1];
        piCandidates[liKeep] = piCandidates[liKeep - 1];
      }

      liKeep--;
    }

    if (liKeep < Best)
    {
      plCosts    [liKeep] = plCost;
      piCandidates[liKeep] = piCandidate;
    }

    piFound++;
  }

  /// <summary>Which of the found candidates to use.</summary>
  public static int PickOne(int[] piCandidates, int piFound, UWSeededRandom pORandom)
  {
    // Chooses among at most the three lowest; callers only call this with piFound above 0.
    return piCandidates[pORandom.Below(Math.Min(piFound, Best))];
  }

  /// <summary>
  /// The cost of growing this pixel from this source pixel: the colour
  /// distance over the known, usable neighbours up to two pixels away each
  /// way, per compared pixel. False, without a cost, when fewer than
  /// <paramref name="piMinCompared"/> pixels could be compared.
  /// </summary>
  public static bool MatchCost(UWPicture pOTarget, UWMask pOKnown,
                               int piX, int piY, int piTop, int piBottom,
                               UWPicture pOSource, UWMask pOUsable, int piUsableTop,
                               int piSourceX, int piSourceY, int piMinCompared,
                               out long plCost)
  {
    long llCost     = 0;
    int  liCompared = 0;

    for (int liDy = -2; liDy <= 2; liDy++)
    {
      int  liTargetY = piY       + liDy;
      // Mask rows start at piUsableTop, while the source picture is read at its own row.
      int  liSourceY = piSourceY + liDy - piUsableTop;

      // Target rows outside piTop..piBottom and rows beyond the usable mask are not compared.
      if (liTargetY < piTop || liTargetY >= piBottom || liSourceY < 0 || liSourceY >= pOUsable.Height)
      {
        continue;
      }

      for (int liDx = -2; liDx <= 2; liDx++)
      {
        int liTargetX = piX       + liDx;
        int liSourceX = piSourceX + liDx;

        if (liDx == 0 && liDy == 0)
        {
          continue;
        }

        if (liTargetX < 0 || liTargetX >= pOTarget.Width || liSourceX < 0 ||
            liSourceX >= pOUsable.Width)
        {
          continue;
        }

        if (!pOKnown[liTargetX, liTargetY])
        {
          continue;
        }

        if (!pOUsable[liSourceX, liSourceY])
        {
          continue;
        }

        llCost += UWPixelRules.Distance(pOTarget.Get(liTargetX, liTargetY),
                                        pOSource.Get(liSourceX, piSourceY + liDy));
        liCompared++;
      }
    }

    // Too few comparisons give no cost at all, so a candidate with little overlap cannot win on a
    // near-empty sum. Scaled by 24, the most neighbours a 5x5 window holds: 600 over 12 pixels is
    // 1200.
    if (liCompared < piMinCompared)
    {
      plCost = 0;
      return false;
    }

    //Per compared pixel, so a candidate that makes more matches does not win
    //for making more.
    plCost = llCost * 24 / liCompared;
    return true;
  }

  /// <summary>
  /// Grows the columns from <paramref name="piX0"/> up to
  /// <paramref name="piX1"/>, each from the bottom row up, out of the source
  /// columns in <paramref name="piColumns"/> that share the target column's
  /// parity. Every visited pixel becomes known, whether it was matched or not.
  /// </summary>
  public static void GrowFrom(UWPicture pOTarget, UWMask pOKnown,
                              int piX0, int piX1, int piRow0, int piRow1,
                              int piTop, int piBottom,
                              UWPicture pOSource, UWMask pOUsable, int piUsableTop,
                              int[] piColumns, int piMinCompared, UWSeededRandom pORandom)
  {
    long[] llCost       = new long[Best];
    int[]  liCandidate  = new int[Best];

    for (int liX = piX0; liX < piX1; liX++)
    {
      // Bottom up, so the pixel below is already known when the one above it is grown.
      for (int liY = piRow1 - 1; liY >= piRow0; liY--)
      {
        int liFound = 0;

        //Column parity preserved.
        foreach (int liSourceX in piColumns)
        {
          // The low bit of the difference tests parity for negative values too.
          if (((liSourceX - liX) & 1) != 0)
          {
            continue;
          }

          if (!pOUsable[liSourceX, liY - piUsableTop])
          {
            continue;
          }

          if (!MatchCost(pOTarget, pOKnown, liX, liY, piTop, piBottom,
                         pOSource, pOUsable, piUsableTop, liSourceX, liY,
                         piMinCompared, out long llCost2))
          {
            continue;
          }

          PickBest3(llCost, liCandidate, ref liFound, llCost2, liSourceX);
        }

        // With no candidate the pixel keeps its colour.
        if (liFound > 0)
        {
          pOTarget.Set(liX, liY, pOSource.Get(PickOne(liCandidate, liFound, pORandom), liY));
        }

        // Marked known even when unmatched, so later pixels compare against it.
        pOKnown[liX, liY] = true;
      }
    }
  }
}
