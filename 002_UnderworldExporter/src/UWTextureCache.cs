using System.Collections.Generic;

using UnderworldRevisited.Build;

using UnityEngine;

using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The World's data-derived textures, keyed by the DataImport they were built
/// from, so repeated requests for the same world return the arrays and tables
/// already built instead of building new copies.
/// </summary>
public static class UWTextureCache
{
    private static DataImport msOData;

    private static Texture2DArray msOIndexArray;
    private static Texture2DArray msONormalArray;
    private static float msfNormalStrength;
    private static List<UWTextureArrayBuilder.AnimatedSlice> msOAnimatedNormals;
    private static Texture2D msOMaterialLookup;
    private static Texture2D msOIceSliceTable;
    private static UWGame meMaterialLookupGame;

    /// <summary>
    /// The normal array currently held, whatever DataImport built it.
    /// </summary>
    public static Texture2DArray CurrentNormalArray => msONormalArray;

    /// <summary>
    /// The normal array's animated slices, built alongside the array itself.
    /// </summary>
    public static List<UWTextureArrayBuilder.AnimatedSlice> CurrentAnimatedNormals => msOAnimatedNormals;

    /// <summary>
    /// Drops the cached references when the subsystems are registered, so a
    /// stale handle reads as a miss, never as a reused one.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void fReset()
    {
        msOData = null;
        msOIndexArray = null;
        msONormalArray = null;
        msOAnimatedNormals = null;
        msfNormalStrength = 0f;
        msOMaterialLookup = null;
        msOIceSliceTable = null;
    }

    /// <summary>
    /// The index array, built at most once per DataImport.
    /// </summary>
    public static Texture2DArray GetIndexArray(DataImport pOData)
    {
        if (pOData == null)
        {
            return null;
        }

        // This must run before the null test: a new DataImport destroys and clears the arrays, so
        // the old world's array is never returned.
        fFollowData(pOData);
        if (msOIndexArray == null)
        {
            msOIndexArray = UWTextureArrayBuilder.BuildIndexed(pOData);
        }

        return msOIndexArray;
    }

    /// <summary>
    /// The normal array. Normals are keyed by DataImport AND the height
    /// strength: a different strength is another build.
    /// </summary>
    public static Texture2DArray GetNormalArray(DataImport pOData, float pfHeightStrength)
    {
        if (pOData == null)
        {
            return null;
        }

        fFollowData(pOData);
        // Strengths equal within Mathf.Approximately count as the same build; any other strength
        // destroys and rebuilds both the array and its animated slices.
        if (msONormalArray != null && Mathf.Approximately(msfNormalStrength, pfHeightStrength))
        {
            return msONormalArray;
        }

        fDestroy(ref msONormalArray);
        float lfStart = Time.realtimeSinceStartup;
        msONormalArray = UWTextureArrayBuilder.BuildNormals(pOData, pfHeightStrength);
        msfNormalStrength = pfHeightStrength;
        // The animated normals are keyed by the same two things.
        fDestroyAnimatedNormals();
        // The animated slices are replaced together with the array, so both come from the same
        // DataImport and strength.
        msOAnimatedNormals = UWTextureArrayBuilder.BuildAnimatedNormals(pOData, pfHeightStrength);
        Debug.Log($"Texture cache: built normals from {msONormalArray.depth} textures in {(Time.realtimeSinceStartup - lfStart) * 1000f:0} ms.");
        return msONormalArray;
    }

    /// <summary>
    /// True while pOArray is the normal array this cache currently holds for
    /// this exact DataImport AND height strength.
    /// </summary>
    public static bool IsCurrentNormalArray(Texture2DArray pOArray, DataImport pOData, float pfHeightStrength)
    {
        // A destroyed or replaced array reads false, since every rebuild destroys the old array
        // and stores a new one.
        return pOArray != null && pOArray == msONormalArray
            && ReferenceEquals(pOData, msOData) && Mathf.Approximately(msfNormalStrength, pfHeightStrength);
    }

    /// <summary>
    /// The ice slice table, built at most once per DataImport.
    /// </summary>
    public static Texture2D GetIceSliceTable(DataImport pOData)
    {
        if (pOData == null)
        {
            return null;
        }

        fFollowData(pOData);
        if (msOIceSliceTable == null)
        {
            msOIceSliceTable = UWTextureArrayBuilder.BuildIceSliceTable(pOData);
        }

        return msOIceSliceTable;
    }

    /// <summary>
    /// The material lookup table, rebuilt only when the game changes.
    /// </summary>
    public static Texture2D GetMaterialLookup(UWGame peGame)
    {
        // Keyed only by game: a new DataImport does not rebuild this table, as fFollowData leaves
        // it alone.
        if (msOMaterialLookup == null || meMaterialLookupGame != peGame)
        {
            if (msOMaterialLookup != null)
            {
                Object.Destroy(msOMaterialLookup);
            }

            msOMaterialLookup = UWTextureFactory.MaterialLookup(peGame);
            meMaterialLookupGame = peGame;
        }

        return msOMaterialLookup;
    }

    private static void fFollowData(DataImport pOData)
    {
        // Identity, not equality: a second DataImport instance for the same files still clears
        // every cached array and table.
        if (ReferenceEquals(pOData, msOData))
        {
            return;
        }

        // A different DataImport instance is a different world.
        fDestroy(ref msOIndexArray);
        fDestroy(ref msONormalArray);
        fDestroyAnimatedNormals();
        // The ice table is a Texture2D, so it is destroyed here directly rather than through
        // fDestroy.
        if (msOIceSliceTable != null)
        {
            Object.Destroy(msOIceSliceTable);
        }

        msOIceSliceTable = null;
        msOData = pOData;
    }

    private static void fDestroyAnimatedNormals()
    {
        if (msOAnimatedNormals != null)
        {
            foreach (UWTextureArrayBuilder.AnimatedSlice lOAnimated in msOAnimatedNormals)
            {
                foreach (Texture2D lOState in lOAnimated.States)
                {
                    if (lOState != null)
                    {
                        Object.Destroy(lOState);
                    }
                }
            }
        }

        msOAnimatedNormals = null;
    }

    private static void fDestroy(ref Texture2DArray pOArray)
    {
        if (pOArray != null)
        {
            // UWShaderGlobals is told of the array while it still exists, before it is destroyed.
            UWShaderGlobals.Invalidate(pOArray);
            Object.Destroy(pOArray);
        }

        // Cleared through ref so the caller's field reads as a miss and the next request rebuilds.
        pOArray = null;
    }
}
