namespace UWDataImport.UWData
{
    /// <summary>
    /// Doubles a picture's size per pass with the 2xBR rule: each pixel becomes four, and a
    /// corner of the four is blended halfway toward the neighbour across an edge when the colour
    /// differences (weighted like luma and chroma, alpha counted as well) say that corner lies on
    /// a line running through it. Pixels are 0xAABBGGRR. A sprite with clear pixels keeps its
    /// outline: a corner never mixes a clear colour with a drawn one, it takes one or the other.
    /// </summary>
    public static class UWXbrScaler
    {
        public static uint[] ScaleSpriteKeepingTranslucent(uint[] pyPixels, int piWidth, int piHeight, int piPasses, bool pbSolid)
        {
            uint[] lyPixels = pyPixels;
            int liWidth = piWidth, liHeight = piHeight;
            for (int liPass = 0; liPass < piPasses; liPass++)
            {
                lyPixels = fScale2(lyPixels, liWidth, liHeight, pbSolid);
                liWidth *= 2;
                liHeight *= 2;
            }
            return lyPixels;
        }

        private static uint[] fScale2(uint[] pyIn, int piWidth, int piHeight, bool pbSolid)
        {
            uint[] lyOut = new uint[piWidth * piHeight * 4];
            int liOutWidth = piWidth * 2;
            for (int liY = 0; liY < piHeight; liY++)
            {
                for (int liX = 0; liX < piWidth; liX++)
                {
                    uint luE = fAt(pyIn, piWidth, piHeight, liX, liY);
                    // The four output pixels, each worked out by turning the neighbourhood so
                    // that the corner in question is the bottom right.
                    for (int liCorner = 0; liCorner < 4; liCorner++)
                    {
                        int liDx = liCorner == 1 || liCorner == 3 ? 1 : -1;
                        int liDy = liCorner >= 2 ? 1 : -1;
                        uint luPixel = fCorner(pyIn, piWidth, piHeight, liX, liY, liDx, liDy, luE, pbSolid);
                        int liOutX = liX * 2 + (liDx > 0 ? 1 : 0);
                        int liOutY = liY * 2 + (liDy > 0 ? 1 : 0);
                        lyOut[liOutY * liOutWidth + liOutX] = luPixel;
                    }
                }
            }
            return lyOut;
        }

        // The corner toward (dx, dy): F is the neighbour across x, H across y, I the diagonal.
        private static uint fCorner(uint[] pyIn, int piWidth, int piHeight, int piX, int piY, int piDx, int piDy, uint puE, bool pbSolid)
        {
            uint luF = fAt(pyIn, piWidth, piHeight, piX + piDx, piY);
            uint luH = fAt(pyIn, piWidth, piHeight, piX, piY + piDy);
            uint luI = fAt(pyIn, piWidth, piHeight, piX + piDx, piY + piDy);
            uint luC = fAt(pyIn, piWidth, piHeight, piX + piDx, piY - piDy);
            uint luG = fAt(pyIn, piWidth, piHeight, piX - piDx, piY + piDy);
            uint luB = fAt(pyIn, piWidth, piHeight, piX, piY - piDy);
            uint luD = fAt(pyIn, piWidth, piHeight, piX - piDx, piY);
            uint luF4 = fAt(pyIn, piWidth, piHeight, piX + 2 * piDx, piY);
            uint luI4 = fAt(pyIn, piWidth, piHeight, piX + 2 * piDx, piY + piDy);
            uint luH5 = fAt(pyIn, piWidth, piHeight, piX, piY + 2 * piDy);
            uint luI5 = fAt(pyIn, piWidth, piHeight, piX + piDx, piY + 2 * piDy);

            int liAcross = fDiff(puE, luC) + fDiff(puE, luG) + fDiff(luI, luF4) + fDiff(luI, luH5) + 4 * fDiff(luH, luF);
            int liAlong = fDiff(luH, luD) + fDiff(luH, luI5) + fDiff(luF, luI4) + fDiff(luF, luB) + 4 * fDiff(puE, luI);
            if (liAcross >= liAlong) return puE;
            uint luNew = fDiff(puE, luF) <= fDiff(puE, luH) ? luF : luH;
            if (!pbSolid && ((puE >> 24) == 0) != ((luNew >> 24) == 0))
            {
                // Half a clear pixel would fade the outline: the nearer in alpha wins instead.
                return (luNew >> 24) >= 128 ? luNew : puE;
            }
            return fBlend(puE, luNew);
        }

        // Off the picture, the nearest edge pixel.
        private static uint fAt(uint[] pyIn, int piWidth, int piHeight, int piX, int piY)
        {
            int liX = piX < 0 ? 0 : piX >= piWidth ? piWidth - 1 : piX;
            int liY = piY < 0 ? 0 : piY >= piHeight ? piHeight - 1 : piY;
            return pyIn[liY * piWidth + liX];
        }

        private static int fDiff(uint puA, uint puB)
        {
            int liR = (int)(puA & 0xFF) - (int)(puB & 0xFF);
            int liG = (int)((puA >> 8) & 0xFF) - (int)((puB >> 8) & 0xFF);
            int liB = (int)((puA >> 16) & 0xFF) - (int)((puB >> 16) & 0xFF);
            int liA = (int)(puA >> 24) - (int)(puB >> 24);
            // Luma, then the two chroma differences, as xBR weighs them.
            int liY = System.Math.Abs(299 * liR + 587 * liG + 114 * liB) / 1000;
            int liU = System.Math.Abs(-169 * liR - 331 * liG + 500 * liB) / 1000;
            int liV = System.Math.Abs(500 * liR - 419 * liG - 81 * liB) / 1000;
            return 48 * liY + 7 * liU + 6 * liV + 8 * System.Math.Abs(liA);
        }

        private static uint fBlend(uint puA, uint puB)
        {
            uint luOut = 0;
            for (int liShift = 0; liShift < 32; liShift += 8)
            {
                uint luChannel = (((puA >> liShift) & 0xFF) + ((puB >> liShift) & 0xFF) + 1) / 2;
                luOut |= luChannel << liShift;
            }
            return luOut;
        }
    }
}
