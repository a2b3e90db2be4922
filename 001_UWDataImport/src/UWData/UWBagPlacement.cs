using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Where the modern interface puts its bag windows: the pack where the layout puts it, kept on
    /// the screen, and each open bag above it in a column at the pack's edge, a new column beside
    /// the last when the screen's top is reached, stepping past the side panel, the minimap and
    /// the action bar. Screen pixels, y counted up from the bottom; window sizes in art pixels.
    /// </summary>
    public static class UWBagPlacement
    {
        public sealed class Input
        {
            public int ScreenWidth;
            public int ScreenHeight;
            /// <summary>Screen pixels per art pixel of the bag windows.</summary>
            public float Scale;
            /// <summary>Screen pixels per art pixel of the margins and gaps.</summary>
            public float PixelScale;
            public UWRectInt Pack;
            /// <summary>Whether the player placed the pack himself.</summary>
            public bool PackPlaced;
            public int PackWindowHeight;
            public int WindowWidth;
            /// <summary>Each open bag's window height, in the order of the bags.</summary>
            public int[] BagHeights;
            /// <summary>The rectangles windows keep out of; an empty one is none.</summary>
            public UWRectInt Panel;
            public UWRectInt Minimap;
            public UWRectInt ActionBar;
            public int ScreenMargin;
            public int WindowGap;
            public int LoadBarRows;
        }

        /// <summary>One bag window: its right edge and its bottom.</summary>
        public struct Spot
        {
            public float Right;
            public float Bottom;
        }

        public sealed class Result
        {
            public UWRectInt Pack;
            public Spot[] Bags;
        }

        public static Result Place(Input pOInput)
        {
            float lfMargin = pOInput.ScreenMargin * pOInput.PixelScale;
            float lfGap = pOInput.WindowGap * pOInput.PixelScale;
            UWRectInt lOPack = fOnScreen(pOInput.Pack, pOInput.ScreenWidth, pOInput.ScreenHeight, (int)Math.Round(lfMargin));
            float lfWidth = pOInput.WindowWidth * pOInput.Scale;
            // A pack placed on the left half grows its columns to the right.
            bool lbRightward = pOInput.PackPlaced && lOPack.X + lOPack.Width / 2f < pOInput.ScreenWidth / 2f;
            float lfRight = lbRightward ? lOPack.X + lfWidth : lOPack.X + lOPack.Width;
            float lfColumnFoot = lOPack.Y;
            float lfY = lOPack.Y + lOPack.Height + lfGap;
            float lfTop = pOInput.ScreenHeight - lfMargin;
            int[] liyHeights = pOInput.BagHeights ?? new int[0];
            List<UWRectInt> lOKeepOut = new List<UWRectInt> { pOInput.Panel, pOInput.Minimap, pOInput.ActionBar };

            Spot[] lOSpots = new Spot[liyHeights.Length];
            for (int i = 0; i < liyHeights.Length; i++)
            {
                float lfHeight = liyHeights[i] * pOInput.Scale;
                // A few tries: each obstacle met moves the window above it or to the next column.
                for (int liTry = 0; liTry < 8; liTry++)
                {
                    if (lfY + lfHeight > lfTop && lfY > lfColumnFoot)
                    {
                        lfRight += lbRightward ? lfWidth + lfGap : -(lfWidth + lfGap);
                        lfY = lfColumnFoot;
                    }
                    UWRectInt? lOHit = fFirstOverlap(lOKeepOut, lfRight - lfWidth, lfY, lfWidth, lfHeight);
                    if (lOHit == null) break;
                    lfY = lOHit.Value.Y + lOHit.Value.Height + lfGap;
                }
                lOSpots[i] = new Spot { Right = lfRight, Bottom = lfY };
                lfY += lfHeight + lfGap;
            }
            return new Result { Pack = lOPack, Bags = lOSpots };
        }

        // The rect moved back inside the screen's margin where it sticks out.
        private static UWRectInt fOnScreen(UWRectInt pORect, int piWidth, int piHeight, int piMargin)
        {
            int liX = Math.Max(piMargin, Math.Min(pORect.X, piWidth - piMargin - pORect.Width));
            int liY = Math.Max(piMargin, Math.Min(pORect.Y, piHeight - piMargin - pORect.Height));
            return new UWRectInt(liX, liY, pORect.Width, pORect.Height);
        }

        private static UWRectInt? fFirstOverlap(List<UWRectInt> pOKeepOut, float pfX, float pfY, float pfWidth, float pfHeight)
        {
            foreach (UWRectInt lORect in pOKeepOut)
            {
                if (lORect.Width <= 0 || lORect.Height <= 0) continue;
                if (pfX < lORect.X + lORect.Width && pfX + pfWidth > lORect.X
                    && pfY < lORect.Y + lORect.Height && pfY + pfHeight > lORect.Y)
                {
                    return lORect;
                }
            }
            return null;
        }
    }
}
