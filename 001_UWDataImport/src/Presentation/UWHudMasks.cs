using System;
using UWDataImport.UWData;

namespace UWDataImport.Presentation;

/// <summary>
/// The shapes cut from the game screen's picture, as text masks placed on it: '.' is left out,
/// 'X' taken, and in the compass disc 'F' is grown from what is around it (the disc's lower rim,
/// which the picture hides). Each is drawn as the ellipse or stand that fills its place.
/// </summary>
public static class UWHudMasks
{
  /// <summary>The first game's compass disc under COMPASS.GR 0: rows from 26 on are its hidden rim.</summary>
  public static readonly UWMaskText CompassDisc = fEllipse(
    new UWRectInt(UWCompassDiscBuilder.CompassDiscX, UWCompassDiscBuilder.CompassDiscY, 62, 30), 26, false);

  /// <summary>The second game's recess the compass sits in.</summary>
  public static readonly UWMaskText CompassRecessUw2 = fEllipse(UWClassicLayoutUw2.CompassRecess.Place, int.MaxValue, false);

  /// <summary>The first game's gargoyle head, hanging from the top edge.</summary>
  public static readonly UWMaskText GargoyleHead = fEllipse(UWClassicLayout.Frame.GargoyleHead, int.MaxValue, true);

  /// <summary>The second game's gargoyle head.</summary>
  public static readonly UWMaskText GargoyleHeadUw2 = fEllipse(UWClassicLayoutUw2.GargoyleHead.Place, int.MaxValue, true);

  /// <summary>The stand the power gem sits on: narrowing from its top to its foot.</summary>
  public static readonly UWMaskText GemStand = fStand(new UWRectInt(UWFrameCutBuilder.GemStandX, UWFrameCutBuilder.GemStandY, 33, 18));

  /// <summary>The gargoyle head of the game the pictures are of.</summary>
  public static UWMaskText GargoyleHeadOf(UWTextures pOTextures)
  {
    return pOTextures != null && pOTextures.Game == UWDataImport.UWData.UWGame.Uw2 ? GargoyleHeadUw2 : GargoyleHead;
  }

  // An ellipse filling the place, or its lower half hanging from the top edge; rows from
  // piGrownFrom on are 'F'.
  private static UWMaskText fEllipse(UWRectInt pOPlace, int piGrownFrom, bool pbHanging)
  {
    string[] lsRows = new string[pOPlace.Height];
    double ldRadiusX = pOPlace.Width / 2.0;
    double ldRadiusY = pbHanging ? pOPlace.Height : pOPlace.Height / 2.0;
    double ldCentreY = pbHanging ? 0.0 : ldRadiusY;
    for (int liY = 0; liY < pOPlace.Height; liY++)
    {
      char[] lcRow = new char[pOPlace.Width];
      for (int liX = 0; liX < pOPlace.Width; liX++)
      {
        double ldX = (liX + 0.5 - ldRadiusX) / ldRadiusX;
        double ldY = (liY + 0.5 - ldCentreY) / ldRadiusY;
        bool lbInside = ldX * ldX + ldY * ldY <= 1.0;
        lcRow[liX] = !lbInside ? '.' : liY >= piGrownFrom ? 'F' : 'X';
      }
      lsRows[liY] = new string(lcRow);
    }
    return new UWMaskText(lsRows, ".XF", pOPlace);
  }

  // Full width at the top, a third of it at the foot.
  private static UWMaskText fStand(UWRectInt pOPlace)
  {
    string[] lsRows = new string[pOPlace.Height];
    for (int liY = 0; liY < pOPlace.Height; liY++)
    {
      double ldHalf = pOPlace.Width / 2.0 * (1.0 - 2.0 / 3.0 * liY / Math.Max(1, pOPlace.Height - 1));
      char[] lcRow = new char[pOPlace.Width];
      for (int liX = 0; liX < pOPlace.Width; liX++)
      {
        lcRow[liX] = Math.Abs(liX + 0.5 - pOPlace.Width / 2.0) <= ldHalf ? 'X' : '.';
      }
      lsRows[liY] = new string(lcRow);
    }
    return new UWMaskText(lsRows, ".X", pOPlace);
  }
}
