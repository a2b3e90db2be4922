/*
 * Small pixel helpers for the HUD sprites. Fill, Clear and both MakeOpaque overloads change the
 * picture handed to them, while Copy, MirrorTile and Pad return a new picture. Outline paints in
 * place from two caller-supplied coordinate tests, and TouchesAround does its eight-neighbour
 * check. Clear and the masked MakeOpaque index the mask by each pixel's flat index, so the mask's
 * Bits must be at least as long as the picture's Pixels.
 */
namespace UWDataImport.Presentation;

using System;
using UWDataImport.UWData;

/// <summary>
/// The hand work done to the HUD sprites: filling, clearing, tiling, padding and outlining.
/// </summary>
public static class UWPixelOps
{
    /// <summary>
    /// Transparent has every channel zero, including alpha, and Black differs from it only by full
    /// alpha.
    /// </summary>
    public static readonly UWColor32 Transparent = new UWColor32(0, 0, 0, 0);
    public static readonly UWColor32 Black = new UWColor32(0, 0, 0, 255);

    /// <summary>The same colour with its alpha forced to 255.</summary>
    public static UWColor32 Opaque(UWColor32 pOColour) => new UWColor32(pOColour.R, pOColour.G, pOColour.B, 255);

    public static UWPicture Copy(UWPicture pOPicture)
    {
        return pOPicture.Crop(new UWRectInt(0, 0, pOPicture.Width, pOPicture.Height));
    }

    public static void Fill(UWPicture pOPicture, UWColor32 pOColour)
    {
        for (var iI = 0; iI < pOPicture.Pixels.Length; iI++)
        {
            pOPicture.Pixels[iI] = pOColour;
        }
    }

    public static void Fill(UWPicture pOPicture, UWRectInt pORect, UWColor32 pOColour)
    {
        // Walks the rectangle through Set with no clipping here, so cells past the picture edge
        // are handled however Set handles them.
        for (var iY = pORect.Y; iY < pORect.Y + pORect.Height; iY++)
        {
            for (var iX = pORect.X; iX < pORect.X + pORect.Width; iX++)
            {
                pOPicture.Set(iX, iY, pOColour);
            }
        }
    }

    public static void Clear(UWPicture pOPicture, UWMask pOMask)
    {
        for (var iI = 0; iI < pOPicture.Pixels.Length; iI++)
        {
            if (pOMask.Bits[iI])
            {
                pOPicture.Pixels[iI] = Transparent;
            }
        }
    }

    /// <summary>The same picture with every pixel's alpha forced to 255, colours untouched.</summary>
    public static void MakeOpaque(UWPicture pOPicture)
    {
        for (var iI = 0; iI < pOPicture.Pixels.Length; iI++)
        {
            pOPicture.Pixels[iI] = Opaque(pOPicture.Pixels[iI]);
        }
    }

    /// <summary>As <see cref="MakeOpaque(UWPicture)"/>, sparing the pixels under <c>pOExcept</c>.</summary>
    public static void MakeOpaque(UWPicture pOPicture, UWMask pOExcept)
    {
        for (var iI = 0; iI < pOPicture.Pixels.Length; iI++)
        {
            if (!pOExcept.Bits[iI])
            {
                pOPicture.Pixels[iI] = Opaque(pOPicture.Pixels[iI]);
            }
        }
    }

    /// <summary>
    /// Tile a region and mirror every odd tile along the chosen axes.
    /// </summary>
    public static UWPicture MirrorTile(UWPicture pOSource, int piWidth, int piHeight, bool pbFlipX, bool pbFlipY)
    {
        // Negative sizes are clamped to an empty picture. Example: with pbFlipX, a 4-wide source
        // filling 10 columns reads source columns 0,1,2,3, then 3,2,1,0 for tile 1, then 0,1 for
        // tile 2.
        var oPicture = new UWPicture(Math.Max(0, piWidth), Math.Max(0, piHeight));

        for (var iY = 0; iY < oPicture.Height; iY++)
        {
            var iTileY = iY / pOSource.Height;
            var iSourceY = iY % pOSource.Height;
            // Only odd tiles are mirrored, so at each seam the edge row repeats instead of jumping
            // back to row 0.
            if (pbFlipY && (iTileY & 1) != 0)
            {
                iSourceY = pOSource.Height - 1 - iSourceY;
            }

            for (var iX = 0; iX < oPicture.Width; iX++)
            {
                var iTileX = iX / pOSource.Width;
                var iSourceX = iX % pOSource.Width;
                if (pbFlipX && (iTileX & 1) != 0)
                {
                    iSourceX = pOSource.Width - 1 - iSourceX;
                }

                oPicture.Set(iX, iY, pOSource.Get(iSourceX, iSourceY));
            }
        }

        return oPicture;
    }

    /// <summary>Surround a picture with transparency.</summary>
    public static UWPicture Pad(UWPicture pOPicture, int piLeft, int piTop, int piRight, int piBottom)
    {
        // The canvas grows by the four paddings and the source is overlaid at piLeft, piTop.
        // Example: a 10x8 picture padded 1,2,3,4 becomes 14x14, with the source starting at 1,2.
        var oPicture = new UWPicture(pOPicture.Width + piLeft + piRight, pOPicture.Height + piTop + piBottom);
        oPicture.Overlay(pOPicture, piLeft, piTop);
        return oPicture;
    }

    /// <summary>
    /// Paint every target pixel that has a <paramref name="pOTouches"/> pixel among its
    /// eight neighbours.
    /// </summary>
    public static void Outline(UWPicture pOPicture, Func<int, int, bool> pOTarget, Func<int, int, bool> pOTouches, UWColor32 pOColour)
    {
        for (var iY = 0; iY < pOPicture.Height; iY++)
        {
            for (var iX = 0; iX < pOPicture.Width; iX++)
            {
                // Tests and painting share one row-by-row pass over the same picture. If pOTouches
                // reads that picture, pixels painted earlier in the scan can count as touching for
                // later ones.
                if (!pOTarget(iX, iY) || !TouchesAround(iX, iY, pOTouches))
                {
                    continue;
                }

                pOPicture.Set(iX, iY, pOColour);
            }
        }
    }

    public static bool TouchesAround(int piX, int piY, Func<int, int, bool> pORule)
    {
        for (var iDy = -1; iDy <= 1; iDy++)
        for (var iDx = -1; iDx <= 1; iDx++)
        {
            // The centre is skipped, so a pixel never counts as touching itself.
            if (iDx == 0 && iDy == 0)
            {
                continue;
            }

            // Neighbours can fall outside the picture, and pORule receives them without any range
            // check, so it has to cope with out-of-range coordinates. The search stops at the
            // first neighbour that passes.
            if (pORule(piX + iDx, piY + iDy))
            {
                return true;
            }
        }

        return false;
    }
}
