using UnityEngine;
using UWDataImport.Presentation;

/// <summary>
/// A built texture kept with the stamp it was built for; a new stamp means it is built again
/// and the old one destroyed. Colours stamps follow the colour help; Backs stamps are for the
/// backdrops, built from the pictures the same way, in a stamp space of their own.
/// </summary>
public sealed class UWVersionedTexture
{
    private readonly UWStampedSlot<Texture2D> mOSlot = new UWStampedSlot<Texture2D>(fDestroy, fIsAlive);

    /// <summary>The texture held; null before the first Set or after Release.</summary>
    public Texture2D Texture => mOSlot.Art;

    public bool IsCurrent(UWArtStamp pOStamp) => mOSlot.IsCurrent(pOStamp);

    /// <summary>Holds pOTexture for the stamp, destroying the texture it replaces.</summary>
    public Texture2D Set(UWArtStamp pOStamp, Texture2D pOTexture) => mOSlot.Set(pOStamp, pOTexture);

    public void Release() => mOSlot.Release();

    /// <summary>A stamp of art made through the colour help, with up to three values of its own.</summary>
    public static UWArtStamp Colours(int piA = 0, int piB = 0, int piC = 0)
    {
        return new UWArtStamp(UWColourVision.Version, piA, piB, piC);
    }

    /// <summary>A backdrop's stamp: never equal to a Colours stamp.</summary>
    public static UWArtStamp Backs(int piA, int piB, int piC)
    {
        return new UWArtStamp(-1 - UWColourVision.Version, piA, piB, piC);
    }

    internal static void fDestroy(Texture2D pOTexture)
    {
        if (pOTexture != null) Object.Destroy(pOTexture);
    }

    // A destroyed texture compares equal to null.
    internal static bool fIsAlive(Texture2D pOTexture)
    {
        return pOTexture != null;
    }
}
