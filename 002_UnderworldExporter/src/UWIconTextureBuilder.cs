using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// Renders <see cref="UWTexture"/> pixel data into a Unity <see cref="Texture2D"/>.
/// </summary>
public static class UWIconTextureBuilder {
    /// <summary>
    /// UWIconCache keeps one result per source and filter mode, so this runs only on a cache miss.
    /// </summary>
    public static Texture2D Build(UWTexture pOSource, FilterMode peFilterMode) {
        return UWTextureFactory.FromIndices(pOSource, peFilterMode, "UWIconTextureBuilder icon");
    }
}
