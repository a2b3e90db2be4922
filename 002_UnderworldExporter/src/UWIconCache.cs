/*
 * Caches icon textures and sprites built from UWTexture data, keyed by source and filter mode.
 * Texture builds on a miss, and Sprite calls Texture first so the entry it reads exists. A request
 * whose palettes differ from the last ones seen destroys every cached object first.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

public static class UWIconCache {
    struct Entry {
        public Texture2D Texture;
        public Sprite Sprite;
    }

    /// <summary>
    /// Entry is a struct, so lookups return copies and every change must be written back into the
    /// dictionary.
    /// </summary>
    static readonly Dictionary<(UWTexture source, FilterMode filterMode), Entry> msEntries = new();
    static UWPalettes msPalettes;

    public static Texture2D Texture(UWTexture pOSource, FilterMode peFilter) {
        if (pOSource == null) return null;
        fForgetOtherData(pOSource);

        var lKey = (pOSource, peFilter);
        if (msEntries.TryGetValue(lKey, out Entry lEntry) && lEntry.Texture != null) {
            return lEntry.Texture;
        }

        Texture2D lImage = UWIconTextureBuilder.Build(pOSource, peFilter);
        lEntry.Texture = lImage;
        // A newly built texture drops any sprite made from an earlier one.
        lEntry.Sprite = null;
        msEntries[lKey] = lEntry;
        return lImage;
    }

    public static Sprite Sprite(UWTexture pOSource, FilterMode peFilter) {
        var lImage = Texture(pOSource, peFilter);
        if (lImage == null) return null;

        var lKey = (pOSource, peFilter);
        // The key is present because Texture has just stored it.
        Entry lEntry = msEntries[lKey];
        if (lEntry.Sprite == null) {
            // Pivot at the centre, one pixel per unit: a 16x16 texture gives a sprite 16 units
            // wide.
            lEntry.Sprite = UnityEngine.Sprite.Create(
                lImage,
                new Rect(0f, 0f, lImage.width, lImage.height),
                new Vector2(0.5f, 0.5f),
                1f);
            msEntries[lKey] = lEntry;
        }
        return lEntry.Sprite;
    }

    static void fClear() {
        foreach (var lEntry in msEntries.Values) {
            if (lEntry.Sprite != null) {
                Object.Destroy(lEntry.Sprite);
            }
            if (lEntry.Texture != null) {
                Object.Destroy(lEntry.Texture);
            }
        }
        msEntries.Clear();
        msPalettes = null;
    }

    static void fForgetOtherData(UWTexture pOSource) {
        if (pOSource.Palettes == msPalettes) {
            return;
        }
        if (msPalettes != null) {
            // Previously cached textures were built with other palettes.
            fClear();
        }
        msPalettes = pOSource.Palettes;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void fReset() {
        // Resets static state at subsystem registration without destroying the cached objects.
        msEntries.Clear();
        msPalettes = null;
    }
}
