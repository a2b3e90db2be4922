namespace UWDataImport.Presentation;

using System;
using System.Collections.Generic;
using UWDataImport.UWData;

/// <summary>
/// A per-pixel yes/no over a picture.
/// </summary>
public sealed class UWMask
{
    public readonly int Width;
    public readonly int Height;

    public readonly bool[] Bits;

    /// <summary>An empty mask: <paramref name="piWidth"/> by <paramref name="piHeight"/> pixels, nothing set.</summary>
    public UWMask(int piWidth, int piHeight)
        : this(piWidth, piHeight, new bool[Math.Max(0, piWidth) * Math.Max(0, piHeight)])
    {
    }

    /// <summary>
    /// Bits is kept as given, not copied; its length must be Width * Height, which is not checked
    /// here.
    /// </summary>
    public UWMask(int piWidth, int piHeight, bool[] pbBits)
    {
        Width = Math.Max(0, piWidth);
        Height = Math.Max(0, piHeight);
        Bits = pbBits;
    }

    /// <summary>
    /// No bounds test: an x outside 0..Width-1 reads the neighbouring row. Use IsSet for
    /// coordinates that may fall off the edge.
    /// </summary>
    public bool this[int piX, int piY]
    {
        get { return Bits[piY * Width + piX]; }
        set { Bits[piY * Width + piX] = value; }
    }

    /// <summary>True inside the mask, whatever it says there.</summary>
    public bool Contains(int piX, int piY)
    {
        return piX >= 0 && piY >= 0 && piX < Width && piY < Height;
    }

    /// <summary>True when the pixel is inside the mask and set; false just off its edge.</summary>
    public bool IsSet(int piX, int piY)
    {
        return Contains(piX, piY) && Bits[piY * Width + piX];
    }

    /// <summary>True for every pixel of <paramref name="pOPicture"/> that <paramref name="pORule"/> accepts.</summary>
    public static UWMask Where(UWPicture pOPicture, Func<UWColor32, bool> pORule)
    {
        var oMask = new UWMask(pOPicture.Width, pOPicture.Height);
        // Indexes Bits and Pixels alike, so the picture's pixels must be row-major with Width *
        // Height entries.
        for (var iI = 0; iI < oMask.Bits.Length; iI++)
        {
            oMask.Bits[iI] = pORule(pOPicture.Pixels[iI]);
        }

        return oMask;
    }

    /// <summary>
    /// Flood the accepted pixels out of the seeds: a pixel is taken when the rule accepts
    /// it and one of its four neighbours already is. <paramref name="pOPasses"/> sees the
    /// coordinates, so a rule can look at the pixel's neighbours.
    /// </summary>
    public static UWMask Flood(int piWidth, int piHeight, IEnumerable<int> pOSeeds, Func<int, int, bool> pOPasses)
    {
        var oMask = new UWMask(piWidth, piHeight);
        var oQueue = new Queue<int>();

        foreach (var iSeed in pOSeeds)
        {
            if (oMask.Bits[iSeed])
            {
                continue;
            }

            // Seeds are set without asking pOPasses, so a seed is always in the result even if the
            // rule would reject it. A repeated seed is skipped above.
            oMask.Bits[iSeed] = true;
            oQueue.Enqueue(iSeed);
        }

        while (oQueue.Count > 0)
        {
            var iIndex = oQueue.Dequeue();
            var iX = iIndex % oMask.Width;
            var iY = iIndex / oMask.Width;

            for (var iDirection = 0; iDirection < 4; iDirection++)
            {
                var iNx = iX + (iDirection == 0 ? 1 : iDirection == 1 ? -1 : 0);
                var iNy = iY + (iDirection == 2 ? 1 : iDirection == 3 ? -1 : 0);

                // The bounds test comes first, so pOPasses only ever sees in-frame coordinates. A
                // rejected pixel may be asked again from another neighbour, so the rule must give
                // the same answer each time.
                if (!oMask.Contains(iNx, iNy) || oMask.Bits[iNy * oMask.Width + iNx] || !pOPasses(iNx, iNy))
                {
                    continue;
                }

                oMask.Bits[iNy * oMask.Width + iNx] = true;
                oQueue.Enqueue(iNy * oMask.Width + iNx);
            }
        }

        return oMask;
    }

    /// <summary>Flood with <paramref name="pORule"/> from the picture's border: the accepted pixels connected to the frame.</summary>
    public static UWMask FloodFromBorder(UWPicture pOPicture, Func<UWColor32, bool> pORule)
    {
        var iWidth = pOPicture.Width;
        var iHeight = pOPicture.Height;
        var aiSeeds = new List<int>();

        for (var iY = 0; iY < iHeight; iY++)
        {
            for (var iX = 0; iX < iWidth; iX++)
            {
                // Only frame pixels seed; in a picture one pixel wide or high, every pixel is a
                // frame pixel.
                if (iX != 0 && iY != 0 && iX != iWidth - 1 && iY != iHeight - 1)
                {
                    continue;
                }

                if (pORule(pOPicture.Get(iX, iY))) aiSeeds.Add(iY * iWidth + iX);
            }
        }

        return Flood(iWidth, iHeight, aiSeeds, (iX, iY) => pORule(pOPicture.Get(iX, iY)));
    }

    /// <summary>How many of the eight pixels around <paramref name="piX"/>,<paramref name="piY"/> are set, corners included.</summary>
    public int CountAround(int piX, int piY)
    {
        var oCount = 0;
        for (var iDy = -1; iDy <= 1; iDy++)
        for (var iDx = -1; iDx <= 1; iDx++)
        {
            if (iDx == 0 && iDy == 0) continue;
            // Off-edge neighbours count as unset, so a corner pixel can reach at most 3 and an
            // edge pixel at most 5.
            if (IsSet(piX + iDx, piY + iDy)) oCount++;
        }

        return oCount;
    }

    public bool AnyAround(int piX, int piY) => CountAround(piX, piY) > 0;

    /// <summary>
    /// Keep the biggest blob of set pixels, erasing every detached island.
    /// <paramref name="pbEightConnected"/> links diagonal touches as one blob.
    /// </summary>
    public UWMask Largest(bool pbEightConnected)
    {
        var oBest = new UWMask(Width, Height);
        var abSeen = new bool[Bits.Length];
        var aiBlob = new List<int>();
        var oQueue = new Queue<int>();
        var iBestSize = 0;

        for (var iStart = 0; iStart < Bits.Length; iStart++)
        {
            if (!Bits[iStart] || abSeen[iStart])
            {
                continue;
            }

            aiBlob.Clear();
            abSeen[iStart] = true;
            oQueue.Enqueue(iStart);

            while (oQueue.Count > 0)
            {
                var iIndex = oQueue.Dequeue();
                var iX = iIndex % Width;
                var iY = iIndex / Width;
                aiBlob.Add(iIndex);

                for (var iDy = -1; iDy <= 1; iDy++)
                for (var iDx = -1; iDx <= 1; iDx++)
                {
                    if ((iDx == 0 && iDy == 0) || (!pbEightConnected && iDx != 0 && iDy != 0) || !IsSet(iX + iDx, iY + iDy))
                    {
                        continue;
                    }

                    var iNeighbour = (iY + iDy) * Width + iX + iDx;
                    if (abSeen[iNeighbour])
                    {
                        continue;
                    }

                    abSeen[iNeighbour] = true;
                    oQueue.Enqueue(iNeighbour);
                }
            }

            // Strictly greater: on a tie the blob met first in row-major order stays. An empty
            // mask gives an empty result.
            if (aiBlob.Count <= iBestSize)
            {
                continue;
            }

            iBestSize = aiBlob.Count;
            // The previous best is wiped before the new blob is written, so only one blob is ever
            // set.
            Array.Clear(oBest.Bits, 0, oBest.Bits.Length);
            foreach (var iIndex in aiBlob)
            {
                oBest.Bits[iIndex] = true;
            }
        }

        return oBest;
    }

    /// <summary>
    /// The set pixels whose four neighbours are all in: the mask with its edge taken off.
    /// The outermost band (x/y 0 and Width-1/Height-1) always erodes away.
    /// </summary>
    public UWMask Eroded()
    {
        var oEroded = new UWMask(Width, Height);
        // Width or Height below 3 runs no rows, so the result is all clear.
        for (var iY = 1; iY < Height - 1; iY++)
        for (var iX = 1; iX < Width - 1; iX++)
        {
            var iIndex = iY * Width + iX;
            oEroded.Bits[iIndex] = Bits[iIndex] && Bits[iIndex - 1] && Bits[iIndex + 1] && Bits[iIndex - Width] && Bits[iIndex + Width];
        }

        return oEroded;
    }
}
