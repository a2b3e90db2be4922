using System;

namespace UWDataImport.UWData
{
    /// <summary>Where a dropped or spilled thing lands: a spot that fits, near the point it falls at.</summary>
    public static class UWScatterRules
    {
        /// <summary>Random tries before the spots are searched ring by ring from the centre.</summary>
        public const int RandomTries = 8;

        /// <summary>
        /// A spot within piRadius eighths of the centre (a square) for which pFFits holds: a few
        /// random spots first, then each ring outward from the centre; with pbStayCentered the
        /// rings alone, so the nearest spot wins. False when none fits.
        /// </summary>
        public static bool TryPickSpot(int piCentreX, int piCentreY, int piRadius, Func<int, int, bool> pFFits,
            out int piX, out int piY, bool pbStayCentered = false)
        {
            int liRadius = Math.Max(0, piRadius);
            for (int liTry = 0; !pbStayCentered && liTry < RandomTries; liTry++)
            {
                piX = piCentreX + UWRandom.Next(-liRadius, liRadius + 1);
                piY = piCentreY + UWRandom.Next(-liRadius, liRadius + 1);
                if (pFFits(piX, piY))
                {
                    return true;
                }
            }
            for (int liRing = 0; liRing <= liRadius; liRing++)
            {
                for (piY = piCentreY - liRing; piY <= piCentreY + liRing; piY++)
                {
                    for (piX = piCentreX - liRing; piX <= piCentreX + liRing; piX++)
                    {
                        if (Math.Max(Math.Abs(piX - piCentreX), Math.Abs(piY - piCentreY)) == liRing && pFFits(piX, piY))
                        {
                            return true;
                        }
                    }
                }
            }
            piX = piCentreX;
            piY = piCentreY;
            return false;
        }
    }
}
