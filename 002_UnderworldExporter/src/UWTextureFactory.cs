using System.Collections.Generic;

using UnderworldRevisited.Build;

using UnityEngine;

using UWDataImport;
using UWDataImport.Presentation;
using UWDataImport.UWData;

/// <summary>
/// Bridges the game's format-level texture decoding (UWDataImport.UWData —
/// no Unity API there) and Unity's Texture2D. Consumers go through here, so
/// the accessibility colour vision comes along with everything.
/// </summary>
public static class UWTextureFactory
{
    /// <summary>
    /// RGBA8 bytes to a Texture2D that keeps the bytes. pbLinear is for data
    /// that must not be sRGB-decoded.
    /// </summary>
    public static Texture2D Upload(byte[] pyRgba, int piWidth, int piHeight, FilterMode peFilter, TextureWrapMode peWrap, string psName, bool pbLinear = false)
    {
        Texture2D lOTexture = new Texture2D(piWidth, piHeight, TextureFormat.RGBA32, false, pbLinear) { name = psName };
        lOTexture.filterMode = peFilter;
        lOTexture.wrapMode = peWrap;
        lOTexture.SetPixelData(pyRgba, 0);
        // Kept readable: Reupload's SetPixelData and ApplyMask's GetPixels32 both need the CPU
        // copy these textures keep.
        lOTexture.Apply(updateMipmaps: false, makeNoLongerReadable: false);
        return lOTexture;
    }

    /// <summary>
    /// Replaces the pixels of a Texture2D already built and handed out.
    /// </summary>
    public static void Reupload(Texture2D pOTexture, byte[] pyRgba)
    {
        // pyRgba must hold width × height × 4 bytes in the layout Upload used; FollowColourHelp
        // checks the size before calling this.
        pOTexture.SetPixelData(pyRgba, 0);
        pOTexture.Apply(updateMipmaps: false, makeNoLongerReadable: false);
    }

    public static Texture2D FromPicture(UWPicture pOPicture, FilterMode peFilter, string psName)
    {
        // The result is not followed, so FollowColourHelp never re-tints it and it keeps the
        // filter in force when it was made.
        return Upload(UWUploadPixels.FromPicture(pOPicture, UWColourVision.Filter), pOPicture.Width, pOPicture.Height, peFilter, TextureWrapMode.Clamp, psName);
    }

    /// <summary>
    /// Like FromPicture, but the caller picks the wrap mode and the picture's
    /// colours are kept; the colour-vision filter still applies.
    /// </summary>
    public static Texture2D FromPictureKeepingColours(UWPicture pOPicture, FilterMode peFilter, TextureWrapMode peWrap, string psName)
    {
        return Upload(
            UWUploadPixels.FromPicture(pOPicture, UWColourVision.Filter, UWUploadPixels.TransparentEnum.Keep),
            pOPicture.Width, pOPicture.Height, peFilter, peWrap, psName);
    }

    /// <summary>
    /// A texture through the colour-vision filter. The result is followed, so
    /// FollowColourHelp can re-tint it later.
    /// </summary>
    public static Texture2D FromTexture(UWTexture pOTexture, FilterMode peFilter, string psName, TextureWrapMode peWrap = TextureWrapMode.Repeat)
    {
        return fFollow(Upload(UWUploadPixels.FromTexture(pOTexture, UWColourVision.Filter), pOTexture.Width, pOTexture.Height, peFilter, peWrap, psName), pOTexture);
    }

    /// <summary>
    /// Every texture the colour-vision helper tints has to be findable later.
    /// </summary>
    private static Texture2D fFollow(Texture2D pOTexture, UWTexture pOSource)
    {
        msFollowing.Add(new FollowEntry { Texture = pOTexture, Source = pOSource });
        // Destroyed textures stay listed until the count reaches msiPruneAt. For example, 256
        // entries pruned to 100 give a next limit of 256 (the floor), and a prune leaving 300 sets
        // it to 600.
        if (msFollowing.Count >= msiPruneAt)
        {
            msFollowing.RemoveAll(lOEntry => lOEntry.Texture == null);
            // A floor after each prune keeps the scan amortised.
            msiPruneAt = Mathf.Max(256, msFollowing.Count * 2);
        }
        return pOTexture;
    }

    /// <summary>
    /// Drops destroyed or sourceless entries, then re-tints every followed
    /// texture whose dimensions still match its source.
    /// </summary>
    public static void FollowColourHelp()
    {
        // Unity's == null is also true for destroyed textures, so this drops textures destroyed
        // elsewhere as well as entries whose source is gone.
        msFollowing.RemoveAll(lOEntry => lOEntry.Texture == null || lOEntry.Source == null);
        foreach (FollowEntry lOEntry in msFollowing)
        {
            // Reupload writes source-sized bytes, so a texture whose size no longer matches its
            // source keeps its old pixels.
            if (lOEntry.Texture.width == lOEntry.Source.Width && lOEntry.Texture.height == lOEntry.Source.Height)
            {
                Reupload(lOEntry.Texture, UWUploadPixels.FromTexture(lOEntry.Source, UWColourVision.Filter));
            }
        }
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void fResetFollowing()
    {
        // Static state can survive into the next play session when the domain is not reloaded, so
        // the list and the limit start fresh here.
        msFollowing.Clear();
        msiPruneAt = 256;
    }

    /// <summary>
    /// A texture's pixels as Color32s, through the colour-vision filter.
    /// </summary>
    public static Color32[] Colours(UWTexture pOTexture)
    {
        return ToColours(UWUploadPixels.FromTexture(pOTexture, UWColourVision.Filter));
    }

    /// <summary>
    /// A texture's palette indices as a linear, repeating texture.
    /// </summary>
    public static Texture2D FromIndices(UWTexture pOTexture, FilterMode peFilter, string psName)
    {
        // Linear, so the palette index bytes come back unchanged instead of sRGB-decoded.
        return Upload(UWUploadPixels.IconIndices(pOTexture), pOTexture.Width, pOTexture.Height, peFilter, TextureWrapMode.Repeat, psName, pbLinear: true);
    }

    /// <summary>
    /// CPU colours (Texture2D.GetPixels32's bottom-up layout) to a Texture2D.
    /// </summary>
    public static Texture2D FromColours(Color32[] pyBottomUp, int piWidth, int piHeight, FilterMode peFilter, TextureWrapMode peWrap, string psName)
    {
        // sRGB, and SetPixels32 expects the bottom row first, as GetPixels32 returns it.
        Texture2D lOTexture = new Texture2D(piWidth, piHeight, TextureFormat.RGBA32, false) { name = psName };
        lOTexture.filterMode = peFilter;
        lOTexture.wrapMode = peWrap;
        lOTexture.SetPixels32(pyBottomUp);
        lOTexture.Apply(updateMipmaps: false, makeNoLongerReadable: false);
        return lOTexture;
    }

    /// <summary>
    /// A copy of pOSource with only the pixels pbKeepTopDown marks kept.
    /// </summary>
    public static Texture2D ApplyMask(Texture2D pOSource, bool[] pbKeepTopDown)
    {
        int liWidth = pOSource.width;
        int liHeight = pOSource.height;
        // pOSource must be readable for GetPixels32; textures from Upload and FromColours are.
        byte[] lySource = ToBytes(pOSource.GetPixels32());
        return Upload(UWUploadPixels.Keep(lySource, liWidth, liHeight, pbKeepTopDown), liWidth, liHeight, pOSource.filterMode, TextureWrapMode.Clamp, "UWModernHudArt keyed", false);
    }

    /// <summary>
    /// 256x16 colour ramps (row = shade 0..15). pbMonochrome asks for the
    /// monochrome variant.
    /// </summary>
    public static Texture2D ColourTable(DataImport pOData, int piPalette = 0, bool pbMonochrome = false)
    {
        byte[] lyTable = UWLookupTables.ColourTable(pOData, piPalette, pbMonochrome, UWColourVision.Filter, out bool lbLuminance);
        // The name follows lbLuminance, which the lookup sets, not pbMonochrome.
        return lyTable == null ? null : fColourTable(lbLuminance ? "UWColourTable (mono)" : "UWColourTable", 256, 16, lyTable);
    }

    public static Texture2D ShadeTable(DataImport pOData, bool pbDiagonalStretch = false)
    {
        byte[] lyTable = UWLookupTables.ShadeTable(pOData, pbDiagonalStretch);
        return lyTable == null ? null : fIndexTable("UWShadeTable", 16, 8, TextureFormat.R8, lyTable);
    }

    public static Texture2D RotationTable(UWGame peGame)
    {
        // The height follows RotationStepCount, and the bytes must fill 256 × that many RGBA
        // texels.
        return fIndexTable("UWRotationTable", 256, UWLookupTables.RotationStepCount, TextureFormat.RGBA32, UWLookupTables.RotationTable(peGame));
    }

    /// <summary>
    /// The 64x64x64 inverse colour lookup, one byte per cell, point-sampled.
    /// null when the data has no table.
    /// </summary>
    public static Texture3D InverseLookup(DataImport pOData, bool pbColourHelp = true)
    {
        byte[] lyTable = UWLookupTables.InverseLookup(pOData, pbColourHelp ? UWColourVision.Filter : null);
        if (lyTable == null)
        {
            return null;
        }

        // 64 × 64 × 64 cells of one R8 byte each, so the table must be 262,144 bytes. Point
        // filtering means neighbouring cells are never blended.
        Texture3D lOTexture = new Texture3D(64, 64, 64, TextureFormat.R8, false) { name = pbColourHelp ? "UWInverseLookup" : "UWInverseLookup (raw)" };
        lOTexture.filterMode = FilterMode.Point;
        lOTexture.wrapMode = TextureWrapMode.Clamp;
        lOTexture.SetPixelData(lyTable, 0);
        // Made non-readable after upload, so the CPU copy is freed and these pixels cannot be
        // rewritten later.
        lOTexture.Apply(updateMipmaps: false, makeNoLongerReadable: true);
        return lOTexture;
    }

    /// <summary>
    /// 256 columns, one row per transparency table.
    /// </summary>
    public static Texture2D XferColours(DataImport pOData, bool pbColourHelp = true)
    {
        byte[] lyTable = UWLookupTables.XferColours(pOData, pbColourHelp ? UWColourVision.Filter : null);
        return lyTable == null ? null : fColourTable(pbColourHelp ? "UWXferColours" : "UWXferColours (raw)", 256, UWTransparencyTables.Count, lyTable);
    }

    /// <summary>
    /// 256 columns; the row count follows the table's length.
    /// </summary>
    public static Texture2D LightTableEffect(DataImport pOData, bool pbColourHelp = true)
    {
        byte[] lyTable = UWLookupTables.LightTableEffect(pOData, pbColourHelp ? UWColourVision.Filter : null);
        // One row is 256 RGBA texels, or 1,024 bytes, so a 4,096-byte table gives 4 rows.
        return lyTable == null ? null : fColourTable(pbColourHelp ? "UWLightTableEffect" : "UWLightTableEffect (raw)", 256, lyTable.Length / (256 * 4), lyTable);
    }

    /// <summary>
    /// 256x8 raw-palette table.
    /// </summary>
    public static Texture2D RawPalettes(DataImport pOData)
    {
        byte[] lyTable = UWLookupTables.RawPalettes(pOData);
        return lyTable == null ? null : fColourTable("UWRawPalettes", 256, 8, lyTable);
    }

    /// <summary>
    /// 256x4 grime tint indices for one palette.
    /// </summary>
    public static Texture2D GrimeTintTable(UWPalette pOPalette, UWGame peGame)
    {
        return fIndexTable("UW Grime Tint", 256, 4, TextureFormat.R8, UWLookupTables.GrimeTint(pOPalette, peGame));
    }

    public static Texture2D MaterialLookup(UWGame peGame)
    {
        return fIndexTable("UWSurfaces", 256, 1, TextureFormat.RGBA32, UWLookupTables.MaterialLookup(peGame));
    }

    /// <summary>
    /// Byte-sampled colour table (sRGB-decoded on sample).
    /// </summary>
    private static Texture2D fColourTable(string psName, int piWidth, int piHeight, byte[] pyRgba)
    {
        // Not linear, so colour bytes are sRGB-decoded on sample, unlike the index tables.
        return fTable(psName, piWidth, piHeight, TextureFormat.RGBA32, pbLinear: false, pyRgba);
    }

    /// <summary>
    /// Index bytes over a LINEAR format, so they are read back unchanged.
    /// </summary>
    private static Texture2D fIndexTable(string psName, int piWidth, int piHeight, TextureFormat peFormat, byte[] pyBytes)
    {
        return fTable(psName, piWidth, piHeight, peFormat, pbLinear: true, pyBytes);
    }

    private static Texture2D fTable(string psName, int piWidth, int piHeight, TextureFormat peFormat, bool pbLinear, byte[] pyBytes)
    {
        Texture2D lOTable = new Texture2D(piWidth, piHeight, peFormat, false, pbLinear) { name = psName };
        // With Point and Clamp, a lookup reads exactly one entry and an edge coordinate never
        // wraps to the other side.
        lOTable.filterMode = FilterMode.Point;
        lOTable.wrapMode = TextureWrapMode.Clamp;
        lOTable.SetPixelData(pyBytes, 0);
        lOTable.Apply(updateMipmaps: false, makeNoLongerReadable: false);
        return lOTable;
    }

    public static Color32[] ToColours(byte[] pyRgba)
    {
        // Four bytes per colour; trailing bytes short of a whole colour are ignored.
        Color32[] lyColours = new Color32[pyRgba.Length / 4];
        int liIndex = 0;
        int liSource = 0;
        while (liIndex < lyColours.Length)
        {
            lyColours[liIndex] = new Color32(pyRgba[liSource], pyRgba[liSource + 1], pyRgba[liSource + 2], pyRgba[liSource + 3]);
            liIndex++;
            liSource += 4;
        }
        return lyColours;
    }

    public static byte[] ToBytes(Color32[] pyColours)
    {
        byte[] lyRgba = new byte[pyColours.Length * 4];
        int liIndex = 0;
        int liTarget = 0;
        while (liIndex < pyColours.Length)
        {
            lyRgba[liTarget] = pyColours[liIndex].r;
            lyRgba[liTarget + 1] = pyColours[liIndex].g;
            lyRgba[liTarget + 2] = pyColours[liIndex].b;
            lyRgba[liTarget + 3] = pyColours[liIndex].a;
            liIndex++;
            liTarget += 4;
        }
        return lyRgba;
    }

    /// <summary>
    /// Every texture FromTexture made, with the source it was decoded from.
    /// </summary>
    private static readonly List<FollowEntry> msFollowing = new List<FollowEntry>();

    /// <summary>
    /// The list size at which destroyed textures are pruned.
    /// </summary>
    private static int msiPruneAt = 256;

    private sealed class FollowEntry
    {
        public Texture2D Texture;

        public UWTexture Source;
    }
}
