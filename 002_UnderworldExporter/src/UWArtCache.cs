using System;
using UnityEngine;
using UWDataImport.Presentation;

/// <summary>
/// A cache of built <see cref="Texture2D"/>s keyed by <typeparamref name="TKey"/>.
/// Entries are tied to a <see cref="UWArtStamp"/> and are rebuilt once it moves on. Backed by a
/// <see cref="UWStampedCache{TKey,TValue}"/> that destroys textures it drops and checks whether a texture is still alive.
/// </summary>
public sealed class UWArtCache<TKey>
{
    /// <summary>
    /// The destroy and alive functions are passed in once here. No member of this class destroys a
    /// texture itself, so dropped textures are freed only through the backing cache.
    /// </summary>
    private readonly UWStampedCache<TKey, Texture2D> mOCache =
        new UWStampedCache<TKey, Texture2D>(UWVersionedTexture.fDestroy, UWVersionedTexture.fIsAlive);

    public int Count { get { return mOCache.Count; } }

    /// <summary>
    /// Whether a cached texture is held for <paramref name="pOKey"/> at <paramref name="pOStamp"/>. On true,
    /// <paramref name="pOTexture"/> is that texture. Forwards to <see cref="UWStampedCache{TKey,TValue}.TryGet"/>.
    /// </summary>
    public bool TryGet(TKey pOKey, UWArtStamp pOStamp, out Texture2D pOTexture)
    {
        return mOCache.TryGet(pOKey, pOStamp, out pOTexture);
    }

    /// <summary>
    /// Store <paramref name="pOTexture"/> for <paramref name="pOKey"/> at <paramref name="pOStamp"/>.
    /// Forwards to <see cref="UWStampedCache{TKey,TValue}.Set"/>.
    /// </summary>
    public Texture2D Set(TKey pOKey, UWArtStamp pOStamp, Texture2D pOTexture)
    {
        return mOCache.Set(pOKey, pOStamp, pOTexture);
    }

    /// <summary>
    /// Return the texture for <paramref name="pOKey"/> at <paramref name="pOStamp"/>, built through
    /// <paramref name="pOBuild"/> where needed. Forwards to <see cref="UWStampedCache{TKey,TValue}.Get"/>.
    /// </summary>
    public Texture2D Get(TKey pOKey, UWArtStamp pOStamp, Func<Texture2D> pOBuild)
    {
        return mOCache.Get(pOKey, pOStamp, pOBuild);
    }

    /// <summary>
    /// Release every cached texture. Forwards to <see cref="UWStampedCache{TKey,TValue}.ReleaseAll"/>.
    /// </summary>
    public void ReleaseAll()
    {
        // Texture memory is not reclaimed by garbage collection alone, so release before dropping
        // this cache or the built textures stay allocated.
        mOCache.ReleaseAll();
    }
}
