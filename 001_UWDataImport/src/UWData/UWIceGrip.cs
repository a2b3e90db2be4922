/*
 * Blends a current heading and speed toward a second heading and speed, treating each as a
 * velocity vector. The weight comes from a strength that `Strength` picks for a grip mode. The
 * current mode is read from a caller-supplied delegate, and is Off when that delegate is unset.
 */
using System;

namespace UWDataImport.UWData;

public static class UWIceGrip
{
  public const int HalfStrength = 4;

  private const int TurnCircle  = 64;
  private const int HeadingFull = 65536;

  public static Func<UWIceGripEnum> ModeSource { get; set; }

  public static UWIceGripEnum Mode => ModeSource?.Invoke() ?? UWIceGripEnum.Off;
  public static bool AsGround => Mode == UWIceGripEnum.Full;

  public static void Blend(int piHeading, int piSpeed,
                           int piHeading2, int piSpeed2, int piStrength,
                           out int piOutHeading, out int piOutSpeed)
  {
    if (piStrength <= 0)
    {
      piOutHeading = piHeading;
      piOutSpeed   = piSpeed;
      return;
    }
    // Strength is capped at 64, so 32 blends halfway and 64 or more gives exactly the second
    // vector.
    double lfAmount = Math.Min(piStrength, TurnCircle) / (double)TurnCircle;
    // Headings use 65536 units per full turn, so 16384 is a quarter turn; sine gives x and cosine
    // gives y, so heading 0 points along +y.
    double lfInput  = piHeading  * Math.PI * 2.0 / HeadingFull;
    double lfOutput = piHeading2 * Math.PI * 2.0 / HeadingFull;

    double lfAx = Math.Sin(lfInput)  * piSpeed;
    double lfAy = Math.Cos(lfInput)  * piSpeed;
    double lfBx = Math.Sin(lfOutput) * piSpeed2;
    double lfBy = Math.Cos(lfOutput) * piSpeed2;

    double lfX = lfAx + (lfBx - lfAx) * lfAmount;
    double lfY = lfAy + (lfBy - lfAy) * lfAmount;

    piOutSpeed   = (int)Math.Round(Math.Sqrt(lfX * lfX + lfY * lfY));
    // Atan2 can return a negative angle, and masking wraps it, e.g. -16384 becomes 49152. A zero
    // result speed has no direction, so the input heading is kept.
    piOutHeading = piOutSpeed > 0 ? (int)Math.Round(Math.Atan2(lfX, lfY)
                                                    * HeadingFull
                                                    / (Math.PI * 2.0))
                                      & (HeadingFull - 1)
                                  : piHeading;
  }

  /// <summary>
  /// Half raises the strength to at least 4, Full forces a complete switch to the second vector,
  /// and other modes keep the original.
  /// </summary>
  public static int Strength(int piOriginal, UWIceGripEnum peMode) =>
    peMode switch
    {
      UWIceGripEnum.Half => Math.Max(piOriginal, HalfStrength),
      UWIceGripEnum.Full => TurnCircle,
      _                  => piOriginal,
    };

}
