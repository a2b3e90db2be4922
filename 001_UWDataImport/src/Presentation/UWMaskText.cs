namespace UWDataImport.Presentation;

using System;
using UWDataImport.UWData;

/// <summary>
/// A mask written as text, one character per pixel, placed on the frame.
/// </summary>
public sealed class UWMaskText
{
    public readonly int Width;
    public readonly int Height;

    /// <summary>Where the picture lands.</summary>
    public readonly UWRectInt Place;

    private readonly string[] msRows;

    /// <param name="psRows">
    ///   The picture, one character per pixel, top of the picture first.
    ///   <paramref name="psLegend"/> holds the characters the picture may use: every other
    ///   character is an error and is thrown naming itself.
    /// </param>
    public UWMaskText(string[] psRows, string psLegend, UWRectInt pOPlace)
    {
        if (psRows == null || psRows.Length == 0)
        {
            throw new ArgumentException("a text mask needs rows");
        }

        for (var iY = 0; iY < psRows.Length; iY++)
        {
            // Every row must match the first row's length, so the grid is rectangular.
            if (psRows[iY].Length != psRows[0].Length)
            {
                throw new ArgumentException($"text mask row {iY} is {psRows[iY].Length} long, not {psRows[0].Length}");
            }

            foreach (var cChar in psRows[iY])
            {
                if (psLegend.IndexOf(cChar) < 0)
                {
                    throw new ArgumentException($"text mask row {iY} has '{cChar}', not in \"{psLegend}\"");
                }
            }
        }

        // The place's size must equal the grid, so every text pixel maps to exactly one place
        // pixel.
        if (pOPlace.Width != psRows[0].Length || pOPlace.Height != psRows.Length)
        {
            throw new ArgumentException($"text mask is {psRows[0].Length} x {psRows.Length}, its place {pOPlace.Width} x {pOPlace.Height}");
        }

        Width = psRows[0].Length;
        Height = psRows.Length;
        Place = pOPlace;
        // The array is held, not copied, so a caller changing it afterwards changes the mask.
        msRows = psRows;
    }

    public char At(int piX, int piY) => msRows[piY][piX];

    public bool Is(int piX, int piY, char pcWhat) => msRows[piY][piX] == pcWhat;

    public UWMask Where(char pcWhat)
    {
        // The mask is in the text's own coordinates, starting at 0,0, not in Place.
        var oMask = new UWMask(Width, Height);
        for (var iY = 0; iY < Height; iY++)
        {
            for (var iX = 0; iX < Width; iX++)
            {
                oMask[iX, iY] = msRows[iY][iX] == pcWhat;
            }
        }

        return oMask;
    }
}
