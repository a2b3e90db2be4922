/*
 * Builds, caches and publishes the palette textures the shaders sample. A static Raw set follows
 * the last DataImport passed to EnsureRaw, which publishes it as shader globals. Each instance
 * owns a Shown set with colour help, plus shade, rotation, hallucination and monochrome tables.
 * Textures are created lazily, and the colour-help caches are keyed on UWColourVision.Version, so
 * a mode change drops and rebuilds them. Each texture this code destroys is first passed to
 * UWShaderGlobals.Invalidate.
 */
using UWDataImport;
using UnityEngine;
// Palette tables for the shaders. Raw holds the stock files' tables;
// Shown holds the colour-help tables, dropped and rebuilt when the
// colour-vision mode changes.
public sealed class UWPaletteCommon
{
    // One texture set with the shader ids it is published under.
    public sealed class TableSet
    {
        public readonly bool ColourHelp;
        public readonly int ColoursId;
        public readonly int LightEffectId;
        public readonly int InverseLookupId;
        public readonly int XferColoursId;
        public Texture2D Colours { get; private set; }
        public Texture2D LightEffect { get; private set; }
        public Texture3D InverseLookup { get; private set; }
        public Texture2D XferColours { get; private set; }
        public TableSet(bool pbColourHelp, int piColoursId, int piLightEffectId,
            int piInverseLookupId, int piXferColoursId)
        {
            ColourHelp = pbColourHelp;
            ColoursId = piColoursId;
            LightEffectId = piLightEffectId;
            InverseLookupId = piInverseLookupId;
            XferColoursId = piXferColoursId;
        }
        /// <summary>
        /// Builds only while Colours is null, so a null result from the factory is retried on the
        /// next call; the colour-help set takes palette 0 through ColourTable, and the raw set
        /// takes RawPalettes.
        /// </summary>
        public void EnsureColours(DataImport pOData)
        {
            if (Colours == null)
            {
                Colours = ColourHelp
                    ? UWTextureFactory.ColourTable(pOData, 0, false)
                    : UWTextureFactory.RawPalettes(pOData);
            }
        }
        public void EnsureLightEffect(DataImport pOData)
        {
            if (LightEffect == null)
            {
                LightEffect = UWTextureFactory.LightTableEffect(pOData, ColourHelp);
            }
        }
        /// <summary>
        /// The two xfer textures are checked separately, so one that failed is rebuilt without
        /// touching the other.
        /// </summary>
        public void EnsureXfer(DataImport pOData)
        {
            if (InverseLookup == null)
            {
                InverseLookup = UWTextureFactory.InverseLookup(pOData, ColourHelp);
            }
            if (XferColours == null)
            {
                XferColours = UWTextureFactory.XferColours(pOData, ColourHelp);
            }
        }
        /// <summary>
        /// True only when both xfer textures exist; the colours and the light effect are not part
        /// of this test.
        /// </summary>
        public bool HasXfer
        {
            get { return InverseLookup != null && XferColours != null; }
        }
        // The colour tables, dropped and rebuilt when the mode changes.
        public void DropColourHelpTables()
        {
            Colours = fDestroy(Colours);
            InverseLookup = fDestroy(InverseLookup);
            XferColours = fDestroy(XferColours);
        }
        // The light effect table is dropped on its own.
        public void DropLightEffect()
        {
            LightEffect = fDestroy(LightEffect);
        }
        public void DestroyAll()
        {
            DropColourHelpTables();
            LightEffect = fDestroy(LightEffect);
        }
        /// <summary>
        /// Returns null so callers clear the property in the same assignment; a null texture is
        /// skipped.
        /// </summary>
        private static T fDestroy<T>(T pOTexture) where T : Texture
        {
            if (pOTexture != null)
            {
                UWShaderGlobals.Invalidate(pOTexture);
                Object.Destroy(pOTexture);
            }
            return null;
        }
    }

    /// <summary>
    /// Static, so every instance shares one raw set, which EnsureRaw rebuilds whenever a different
    /// DataImport arrives.
    /// </summary>
    public static TableSet Raw { get; } = new TableSet(false,
        UWShaderIds.RemasterPalettes, UWShaderIds.RemasterLightEffect,
        UWShaderIds.RemasterInverseLookup, UWShaderIds.RemasterXferColours);
    public readonly TableSet Shown = new TableSet(true,
        UWShaderIds.ColourTable, UWShaderIds.LightEffectTable,
        UWShaderIds.InverseLookup, UWShaderIds.XferColours);
    public Texture2D ShadeTable { get; private set; }
    public Texture2D RotationTable { get; private set; }
    /// <summary>
    /// Colour-vision version that Shown's colour tables were built under; it is -1 before the first
    /// build.
    /// </summary>
    private int miColourVisionVersion = -1;
    // Which game's raw files the cached Raw textures came from.
    private static DataImport msORawData;
    // Builds the tables drawn with; true once colours, shade and rotation
    // tables exist.
    public bool EnsureTables(DataImport pOData, bool pbDiagonalStretch)
    {
        // Only checked while a colour table exists; dropping also frees the xfer textures, which
        // EnsureXfer rebuilds below.
        if (Shown.Colours != null && miColourVisionVersion != UWColourVision.Version)
        {
            // The colour-vision mode changed since these were built.
            Shown.DropColourHelpTables();
        }
        if (Shown.Colours == null)
        {
            Shown.EnsureColours(pOData);
            // Recorded even if the build returned null; the null Colours then forces another
            // attempt on the next call.
            miColourVisionVersion = UWColourVision.Version;
        }
        Shown.EnsureXfer(pOData);
        if (ShadeTable == null)
        {
            // pbDiagonalStretch only matters on this first build; later calls with another value
            // keep the existing table.
            ShadeTable = UWTextureFactory.ShadeTable(pOData, pbDiagonalStretch);
        }
        if (RotationTable == null)
        {
            RotationTable = UWTextureFactory.RotationTable(pOData.GameData.Profile.Game);
        }
        // The xfer textures are built above but are not required for a true result.
        return Shown.Colours != null && ShadeTable != null && RotationTable != null;
    }
    // Builds the raw tables once per data set and publishes them to the
    // shaders.
    public static bool EnsureRaw(DataImport pOData)
    {
        if (pOData == null) { return false; }
        // Switching to another DataImport destroys all four raw textures before they are rebuilt
        // from it.
        if (msORawData != pOData)
        {
            Raw.DestroyAll();
            msORawData = pOData;
        }
        Raw.EnsureColours(pOData);
        Raw.EnsureLightEffect(pOData);
        Raw.EnsureXfer(pOData);
        // Each texture is published only when it exists, so a failed build publishes nothing for
        // that id.
        if (Raw.Colours != null)
        {
            UWShaderGlobals.SetTexture(Raw.ColoursId, Raw.Colours);
        }
        if (Raw.LightEffect != null)
        {
            UWShaderGlobals.SetTexture(Raw.LightEffectId, Raw.LightEffect);
        }
        if (Raw.InverseLookup != null)
        {
            UWShaderGlobals.SetTexture(Raw.InverseLookupId, Raw.InverseLookup);
        }
        if (Raw.XferColours != null)
        {
            UWShaderGlobals.SetTexture(Raw.XferColoursId, Raw.XferColours);
        }
        // So true means the xfer pair exists, not that the colours or the light effect were built.
        return Raw.HasXfer;
    }
    // The colour table of the current hallucination palette, if any.
    public Texture2D HallucinationTable { private set; get; }
    public Texture2D ShownColours { get { return HallucinationTable != null ? HallucinationTable : Shown.Colours; } }
    public int HallucinationEffect { get { return mOHallucination.Effect; } }
    public int HallucinationPalette { get { return mOHallucination.Palette; } }
    private readonly UWHallucinationState mOHallucination = new UWHallucinationState();
    private int miHallucinationVision = -1;
    public void FollowHallucination(int piHallucination, DataImport pOData,
        bool pbFirstIsScramble = false)
    {
        // A mode change rebuilds the light effect and also forces the hallucination table rebuild
        // below, even when the hallucination state is unchanged.
        bool lbModeChanged = miHallucinationVision != UWColourVision.Version;
        if (lbModeChanged)
        {
            miHallucinationVision = UWColourVision.Version;
            // The light effect table follows the mode, so it is rebuilt.
            Shown.DropLightEffect();
        }
        if (mOHallucination.Update(piHallucination, pbFirstIsScramble) || lbModeChanged)
        {
            if (HallucinationTable != null)
            {
                UWShaderGlobals.Invalidate(HallucinationTable);
                Object.Destroy(HallucinationTable);
                HallucinationTable = null;
            }
            // Only effect 1 with a nonzero palette gets its own colour table; effect 1 with
            // palette 0, or effect 2, leaves HallucinationTable null, so ShownColours falls back
            // to Shown.Colours.
            if (mOHallucination.Effect == 1
                && mOHallucination.Palette != 0 && pOData != null)
            {
                HallucinationTable = UWTextureFactory.ColourTable(pOData, mOHallucination.Palette, false);
            }
            fApplyHallucinationGlobals(pOData);
        }
        if (!mbHallucinationGlobalsSet)
        {
            // Publish the globals at least once, even while nothing changes.
            mbHallucinationGlobalsSet = true;
            fApplyHallucinationGlobals(pOData);
        }
    }
    private bool mbHallucinationGlobalsSet;
    private void fApplyHallucinationGlobals(DataImport pOData)
    {
        // Puts mask indices 4 and 3 into x and y; z is 1 only for effect 0, and w is always 0.
        int[] leScramble = mOHallucination.ScrambleMasks;
        bool lbGain = mOHallucination.Effect == 0;
        UWShaderGlobals.SetVector(UWShaderIds.Scramble,
            new Vector4(leScramble[4], leScramble[3], lbGain ? 1f : 0f, 0f));
        if (pOData != null && pOData.Textures != null)
        {
            UWShaderGlobals.SetFloat(UWShaderIds.WallSlices,
                pOData.Textures.GetTexturesByType(
                    UWDataImport.UWData.UWTexture.TextureTypes.Wall).Count);
            UWShaderGlobals.SetFloat(UWShaderIds.FloorSlices,
                pOData.Textures.GetTexturesByType(
                    UWDataImport.UWData.UWTexture.TextureTypes.Floor).Count);
        }
        // Rebuilds the light effect table here after FollowHallucination dropped it on a mode
        // change, then publishes it.
        if (pOData != null) { Shown.EnsureLightEffect(pOData); }
        if (Shown.LightEffect != null)
        {
            UWShaderGlobals.SetTexture(Shown.LightEffectId, Shown.LightEffect);
        }
        // The effect selects which globals are live: effect 2 turns on the light effect flag,
        // effect 1 publishes its palette, and any other effect sets both to 0.
        UWShaderGlobals.SetFloat(UWShaderIds.LightEffect,
            mOHallucination.Effect == 2 ? 1f : 0f);
        UWShaderGlobals.SetFloat(UWShaderIds.HallucinationPalette,
            mOHallucination.Effect == 1 ? mOHallucination.Palette : 0f);
    }

    private Texture2D mOMonochromeTable;
    private int miMonochromePalette = -1;
    private int miMonochromeVision = -1;
    // Rebuilt only when the hallucination palette or the colour-vision mode
    // changes.
    public Texture2D GetMonochromeTable(DataImport pOData)
    {
        // The key is 0 unless effect 1 is active: effect 1 with palette 3 gives 3, while effect 2
        // with palette 3 gives 0.
        int piPalette = mOHallucination.Effect == 1 ? mOHallucination.Palette : 0;
        if (mOMonochromeTable != null && miMonochromePalette == piPalette
            && miMonochromeVision == UWColourVision.Version)
        {
            return mOMonochromeTable;
        }
        if (mOMonochromeTable != null)
        {
            UWShaderGlobals.Invalidate(mOMonochromeTable);
            Object.Destroy(mOMonochromeTable);
        }
        // With no data the table is null; the cache check needs a table, so the next call tries
        // again.
        mOMonochromeTable = pOData != null
            ? UWTextureFactory.ColourTable(pOData, piPalette, true)
            : null;
        miMonochromePalette = piPalette;
        miMonochromeVision = UWColourVision.Version;
        return mOMonochromeTable;
    }
}
