using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The dungeon's textures as texture arrays for the level shaders: every wall texture, then
/// every floor texture, one slice each at the walls' size (smaller floors are enlarged by
/// repeating pixels). The index array holds the palette indices; the normal array the slopes of
/// a height taken from each pixel's brightness, for the bump of the remastered look.
/// </summary>
public static class UWTextureArrayBuilder
{
    /// <summary>
    /// A slice whose colours turn with the palette rotation (water, lava): its normal map for
    /// each rotation step, in step order.
    /// </summary>
    public sealed class AnimatedSlice
    {
        public int Slice;
        public List<Texture2D> States = new List<Texture2D>();
    }

    public static Texture2DArray BuildIndexed(DataImport pOData)
    {
        List<UWTexture> lOSlices = fSlices(pOData, out int liSide);
        Texture2DArray lOArray = new Texture2DArray(liSide, liSide, System.Math.Max(1, lOSlices.Count), TextureFormat.R8, false)
        {
            name = "UW index array",
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Repeat
        };
        for (int liSlice = 0; liSlice < lOSlices.Count; liSlice++)
        {
            lOArray.SetPixelData(fBottomUp(fIndices(lOSlices[liSlice], liSide), liSide), 0, liSlice);
        }
        lOArray.Apply(false, false);
        return lOArray;
    }

    public static Texture2DArray BuildNormals(DataImport pOData, float pfHeightStrength)
    {
        List<UWTexture> lOSlices = fSlices(pOData, out int liSide);
        UWPalette lOPalette = pOData.Palettes.GetPalette(0);
        Texture2DArray lOArray = new Texture2DArray(liSide, liSide, System.Math.Max(1, lOSlices.Count), TextureFormat.RGBA32, false)
        {
            name = "UW normal array",
            filterMode = FilterMode.Bilinear,
            wrapMode = TextureWrapMode.Repeat
        };
        for (int liSlice = 0; liSlice < lOSlices.Count; liSlice++)
        {
            byte[] lyIndices = fIndices(lOSlices[liSlice], liSide);
            lOArray.SetPixelData(Normals(lyIndices, liSide, lOPalette, pfHeightStrength, pOData.GameData.Profile.Game, 0), 0, liSlice);
        }
        lOArray.Apply(false, false);
        return lOArray;
    }

    /// <summary>The slices with colours that turn, each with a normal map per rotation step.</summary>
    public static List<AnimatedSlice> BuildAnimatedNormals(DataImport pOData, float pfHeightStrength)
    {
        List<AnimatedSlice> lOAnimated = new List<AnimatedSlice>();
        List<UWTexture> lOSlices = fSlices(pOData, out int liSide);
        UWPalette lOPalette = pOData.Palettes.GetPalette(0);
        UWDataImport.UWData.UWGame leGame = pOData.GameData.Profile.Game;
        for (int liSlice = 0; liSlice < lOSlices.Count; liSlice++)
        {
            byte[] lyIndices = fIndices(lOSlices[liSlice], liSide);
            if (!fTurns(lyIndices, leGame)) continue;
            AnimatedSlice lOSlice = new AnimatedSlice { Slice = liSlice };
            for (int liStep = 0; liStep < UWLookupTables.RotationStepCount; liStep++)
            {
                Texture2D lOState = new Texture2D(liSide, liSide, TextureFormat.RGBA32, false)
                {
                    name = "UW animated normal " + liSlice + " " + liStep,
                    wrapMode = TextureWrapMode.Repeat
                };
                lOState.SetPixelData(Normals(lyIndices, liSide, lOPalette, pfHeightStrength, leGame, liStep), 0);
                lOState.Apply(false, false);
                lOSlice.States.Add(lOState);
            }
            lOAnimated.Add(lOSlice);
        }
        return lOAnimated;
    }

    /// <summary>One texel per slice, 255 where the slice is an ice texture, else 0.</summary>
    public static Texture2D BuildIceSliceTable(DataImport pOData)
    {
        int liWalls = pOData.Textures.GetTexturesByType(UWTexture.TextureTypes.WALL).Count;
        List<UWTexture> lOSlices = fSlices(pOData, out int liSide);
        byte[] lyTable = new byte[System.Math.Max(1, lOSlices.Count)];
        UWTerrain lOTerrain = pOData.GameData.Terrain;
        for (int liSlice = 0; liSlice < lOSlices.Count && lOTerrain != null; liSlice++)
        {
            UWTerrain.TerrainType leType = liSlice < liWalls
                ? lOTerrain.GetWallTerrain(liSlice) : lOTerrain.GetFloorTerrain(liSlice - liWalls);
            // Only the class counts, as for water.
            if (((int)leType & 0xF0) == (int)UWTerrain.TerrainType.Ice) lyTable[liSlice] = 255;
        }
        Texture2D lOTable = new Texture2D(lyTable.Length, 1, TextureFormat.R8, false, true)
        {
            name = "UW ice slices",
            filterMode = FilterMode.Point,
            wrapMode = TextureWrapMode.Clamp
        };
        lOTable.SetPixelData(lyTable, 0);
        lOTable.Apply(false, false);
        return lOTable;
    }

    /// <summary>
    /// A normal map, bottom row first, RGBA: the height of a pixel is its colour's brightness
    /// after piStep rotation steps, and the normal follows its slope to the neighbours (wrapping,
    /// as the texture repeats), steeper with pfStrength.
    /// </summary>
    public static byte[] Normals(byte[] pyIndices, int piSide, UWPalette pOPalette, float pfStrength, UWDataImport.UWData.UWGame peGame, int piStep)
    {
        float[] lfHeights = new float[pyIndices.Length];
        for (int liAt = 0; liAt < lfHeights.Length; liAt++)
        {
            UWColor32 lOColour = pOPalette.GetUWColor(UWPaletteRotation.GetSourceIndex(peGame, pyIndices[liAt], piStep));
            lfHeights[liAt] = (lOColour.R * 0.299f + lOColour.G * 0.587f + lOColour.B * 0.114f) / 255f;
        }
        byte[] lyNormals = new byte[pyIndices.Length * 4];
        for (int liY = 0; liY < piSide; liY++)
        {
            for (int liX = 0; liX < piSide; liX++)
            {
                float lfDx = fHeight(lfHeights, piSide, liX + 1, liY) - fHeight(lfHeights, piSide, liX - 1, liY);
                float lfDy = fHeight(lfHeights, piSide, liX, liY + 1) - fHeight(lfHeights, piSide, liX, liY - 1);
                Vector3 lONormal = new Vector3(-lfDx * pfStrength, lfDy * pfStrength, 1f).normalized;
                int liOut = ((piSide - 1 - liY) * piSide + liX) * 4;
                lyNormals[liOut] = (byte)Mathf.RoundToInt((lONormal.x * 0.5f + 0.5f) * 255f);
                lyNormals[liOut + 1] = (byte)Mathf.RoundToInt((lONormal.y * 0.5f + 0.5f) * 255f);
                lyNormals[liOut + 2] = (byte)Mathf.RoundToInt((lONormal.z * 0.5f + 0.5f) * 255f);
                lyNormals[liOut + 3] = 255;
            }
        }
        return lyNormals;
    }

    private static float fHeight(float[] pfHeights, int piSide, int piX, int piY)
    {
        int liX = (piX % piSide + piSide) % piSide;
        int liY = (piY % piSide + piSide) % piSide;
        return pfHeights[liY * piSide + liX];
    }

    private static bool fTurns(byte[] pyIndices, UWDataImport.UWData.UWGame peGame)
    {
        foreach (byte lyIndex in pyIndices)
        {
            if (UWPaletteRotation.IsWaterIndex(peGame, lyIndex) || UWPaletteRotation.IsLavaIndex(peGame, lyIndex)) return true;
        }
        return false;
    }

    // The walls then the floors; the side is the largest texture's.
    private static List<UWTexture> fSlices(DataImport pOData, out int piSide)
    {
        List<UWTexture> lOSlices = new List<UWTexture>(pOData.Textures.GetTexturesByType(UWTexture.TextureTypes.WALL));
        lOSlices.AddRange(pOData.Textures.GetTexturesByType(UWTexture.TextureTypes.FLOOR));
        piSide = 1;
        foreach (UWTexture lOTexture in lOSlices) piSide = System.Math.Max(piSide, System.Math.Max(lOTexture.Width, lOTexture.Height));
        return lOSlices;
    }

    // A texture's indices at the slice side, top row first, each pixel repeated to fill.
    private static byte[] fIndices(UWTexture pOTexture, int piSide)
    {
        byte[] lyOut = new byte[piSide * piSide];
        if (pOTexture.Width <= 0 || pOTexture.Height <= 0) return lyOut;
        byte[] lyIndices = pOTexture.GetMainPaletteIndices();
        for (int liY = 0; liY < piSide; liY++)
        {
            int liSourceY = liY * pOTexture.Height / piSide;
            for (int liX = 0; liX < piSide; liX++)
            {
                int liSource = liSourceY * pOTexture.Width + liX * pOTexture.Width / piSide;
                if (liSource < lyIndices.Length) lyOut[liY * piSide + liX] = lyIndices[liSource];
            }
        }
        return lyOut;
    }

    private static byte[] fBottomUp(byte[] pyTopDown, int piSide)
    {
        byte[] lyOut = new byte[pyTopDown.Length];
        for (int liY = 0; liY < piSide; liY++)
        {
            System.Array.Copy(pyTopDown, liY * piSide, lyOut, (piSide - 1 - liY) * piSide, piSide);
        }
        return lyOut;
    }
}
