using UnityEngine;
using UWEngine;

// The UW2 menu arrow from the imported pointer image, scaled by whole UI steps.
// Pixels whose stored palette index is the transparent index (0) stay
// transparent; every other pixel is drawn opaque.
public static class UWMenuPointerUw2
{
    private const int PointerPicture = 0;

    private static Texture2D msOScaled;
    private static UWDataImport.DataImport msOData;
    private static int miScale;
    private static int miColourVersion = -1;
    /// <summary>
    /// Starts far in the past so IsActive is false before the first Apply.
    /// </summary>
    private static int miAppliedFrame = -100;

    /// <summary>
    /// True on the frame Apply last set the picture and on the one after, so it lapses once Apply
    /// stops being called.
    /// </summary>
    public static bool IsActive { get { return Time.frameCount - miAppliedFrame <= 1; } }

    // Rebuilds the scaled picture whenever the data, the UI scale or the
    // colour vision changes, then hands it to the pointer centred.
    public static void Apply(UWDataImport.DataImport pOData)
    {
        if (pOData == null) return;
        // Whole steps only and never below 1, so a UI scale of 2.7 gives 2 and 0.5 gives 1.
        int iScale = Mathf.Max(1, Mathf.FloorToInt(UWUiFit.Scale));
        if (msOScaled == null || msOData != pOData || miScale != iScale || miColourVersion != UWColourVision.Version)
        {
            fRelease();
            msOData = pOData;
            miScale = iScale;
            miColourVersion = UWColourVision.Version;
            msOScaled = fBuild(pOData, iScale);
        }
        // A failed build leaves no picture, and since msOScaled stays null, every later call tries
        // to rebuild.
        if (msOScaled == null) return;
        miAppliedFrame = Time.frameCount;
        UWPointer.SetPicture(msOScaled, new Vector2(msOScaled.width * 0.5f, msOScaled.height * 0.5f));
    }

    // Index-driven, but coloured through UWUploadPixels like every other
    // sprite, so the tint and the grayscale/blue vision apply uniformly.
    private static Texture2D fBuild(UWDataImport.DataImport pOData, int piScale)
    {
        var pOEntry = pOData.Textures != null
            ? pOData.Textures.GetTextureByType(UWDataImport.UWData.UWTexture.TextureTypes.MenuPointer, 0)
            : null;
        if (pOEntry == null || pOEntry.PaletteIndices == null || pOEntry.Width <= 0 || pOEntry.Height <= 0) return null;

        // Once through UWUploadPixels, like every other sprite, so the tint and
        // vision apply; transparency is then restored from the real indices.
        var pRgba = UWDataImport.Presentation.UWUploadPixels.FromTexture(pOEntry, UWColourVision.Filter);
        var pIndices = pOEntry.PaletteIndices;
        int iW = pOEntry.Width, iH = pOEntry.Height;

        var pColours = new Color32[iW * piScale * iH * piScale];
        for (int py = 0; py < iH * piScale; py++)
        {
            int iSrcY = py / piScale;
            for (int px = 0; px < iW * piScale; px++)
            {
                int iSrcX = px / piScale;
                int iS = (iSrcY * iW + iSrcX) * 4;
                // The index rows run opposite to the RGBA rows: with iH = 16, source row 0 reads
                // index row 15.
                int iFile = (iH - 1 - iSrcY) * iW + iSrcX;     // raw rows
                // Indices beyond the end of the array count as opaque.
                bool bTransparent = iFile < pIndices.Length && pIndices[iFile] == 0;
                pColours[py * iW * piScale + px] = new Color32(pRgba[iS], pRgba[iS + 1], pRgba[iS + 2], bTransparent ? (byte)0 : (byte)255);
            }
        }
        return UWTextureFactory.FromColours(pColours, iW * piScale, iH * piScale, FilterMode.Point, TextureWrapMode.Clamp, "UW2 menu pointer");
    }

    private static void fRelease()
    {
        if (msOScaled == null) return;
        UWPointer.ReleasePicture(msOScaled);
        Object.Destroy(msOScaled);
        msOScaled = null;
    }
}
