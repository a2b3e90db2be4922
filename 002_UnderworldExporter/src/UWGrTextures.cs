using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;
using UWDataImport.Presentation;

/// <summary>
/// Cache of the textures UW has in GR files, uploaded to the GPU for display.
/// </summary>
public static class UWGrTextures
{
    public enum ModeEnum
    {
        /// <summary>Served through UWIconCache.</summary>
        Icon,
        /// <summary>Rendered as a picture.</summary>
        Picture,
        /// <summary>The texture's own colours.</summary>
        Colours,
        /// <summary>As Picture but with index 0 transparent.</summary>
        ZeroClear,
        /// <summary>As Picture but drawn opaque.</summary>
        Opaque,
    }

    /// <summary>
    /// Palettes the Entries were built against.
    /// </summary>
    static UWDataImport.UWData.UWPalettes msPalettes;

    /// <summary>
    /// The texture record a request reads, or null when there is nothing to show.
    /// </summary>
    public static UWDataImport.UWData.UWTexture Source(UWDataImport.UWData.UWTextures pOData, UWDataImport.UWData.UWTexture.TextureTypes peType, int piIndex)
    {
        if (pOData == null) return null;
        UWDataImport.UWData.UWTexture vOTexture;
        // Any failure in the lookup counts as nothing to show, the same as a missing or zero-sized
        // texture.
        try { vOTexture = pOData.GetTextureByType(peType, piIndex); } catch { return null; }
        if (vOTexture == null || vOTexture.Width <= 0 || vOTexture.Height <= 0) return null;
        return vOTexture;
    }

    public static Texture2D Get(UWDataImport.UWData.UWTextures pOData, UWDataImport.UWData.UWTexture.TextureTypes peType,
        int piIndex, FilterMode peFilter, ModeEnum peMode)
    {
        // One texture, one cache. The key is the texture record plus the filter and the
        // rendering mode.
        UWDataImport.UWData.UWTexture vOSource = Source(pOData, peType, piIndex);
        if (vOSource == null) return null;

        // Icon requests skip this cache, including the palette check and the colour-version
        // tracking.
        if (peMode == ModeEnum.Icon)
        {
            return UWIconCache.Texture(vOSource, peFilter);
        }

        // Must run before the lookup: a source from another palette set empties the cache, so a
        // texture built against old palettes is never handed back.
        fForgetOtherData(vOSource);
        var vOKey = (vOSource, peFilter, peMode);
        int viColourVersion = UWColourVision.Version;
        // A destroyed Texture2D compares equal to null, so such an entry falls through and is
        // uploaded again under the same key.
        if (msEntries.TryGetValue(vOKey, out Entry vOEntry) && vOEntry.Texture != null)
        {
            if (vOEntry.ColourVersion != viColourVersion)
            {
                // The colour mode changed since this was uploaded;
                // rewrite the existing texture in place rather than reallocating.
                UWTextureFactory.Reupload(vOEntry.Texture, fPixels(vOSource, peMode));
                vOEntry.ColourVersion = viColourVersion;
            }
            return vOEntry.Texture;
        }

        Texture2D vOTexture = UWTextureFactory.Upload(fPixels(vOSource, peMode), vOSource.Width, vOSource.Height, peFilter, TextureWrapMode.Clamp,
            "UWGrTextures " + peType + " " + piIndex + " " + peMode);
        msEntries[vOKey] = new Entry { Texture = vOTexture, ColourVersion = viColourVersion };
        return vOTexture;
    }

    /// <summary>
    /// The same texture as a sprite, through the icon cache.
    /// </summary>
    public static Sprite IconSprite(UWDataImport.UWData.UWTextures pOData, UWDataImport.UWData.UWTexture.TextureTypes peType,
        int piIndex, FilterMode peFilter)
    {
        return UWIconCache.Sprite(Source(pOData, peType, piIndex), peFilter);
    }

    /// <summary>
    /// What each mode feeds UWTextureFactory.Upload.
    /// </summary>
    static byte[] fPixels(UWDataImport.UWData.UWTexture pOSource, ModeEnum peMode)
    {
        if (peMode == ModeEnum.ZeroClear) return UWUploadPixels.FromPicture(UWDataImport.UWData.UWPicture.FromZeroClear(pOSource), UWColourVision.Filter);
        if (peMode == ModeEnum.Opaque) return UWUploadPixels.FromPicture(UWDataImport.UWData.UWPicture.FromOpaque(pOSource), UWColourVision.Filter);
        // Colours lands here. Icon never reaches this method.
        if (peMode != ModeEnum.Picture) return UWUploadPixels.FromTexture(pOSource, UWColourVision.Filter);
        return UWUploadPixels.FromPicture(UWDataImport.UWData.UWPicture.From(pOSource), UWColourVision.Filter);
    }

    /// <summary>
    /// Drops every cached texture when a texture built from another palette set arrives.
    /// </summary>
    static void fForgetOtherData(UWDataImport.UWData.UWTexture pOSource)
    {
        // The first call, with no palettes recorded yet, finds an empty cache and only records the
        // new palette set.
        if (pOSource.Palettes == msPalettes) return;

        foreach (Entry vOEntry in msEntries.Values)
        {
            if (vOEntry.Texture != null) Object.Destroy(vOEntry.Texture);
        }
        msEntries.Clear();
        msPalettes = pOSource.Palettes;
    }

    /// <summary>
    /// Clears the static state when the game starts without a domain reload, so no entries survive
    /// from a previous run.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void fReset()
    {
        msEntries.Clear();
        msPalettes = null;
    }

    sealed class Entry
    {
        public Texture2D Texture;
        public int ColourVersion;
    }

    static readonly Dictionary<(UWDataImport.UWData.UWTexture, FilterMode, ModeEnum), Entry> msEntries
        = new Dictionary<(UWDataImport.UWData.UWTexture, FilterMode, ModeEnum), Entry>();
}
