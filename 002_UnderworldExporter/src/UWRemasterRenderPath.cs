/*
 * Drives the remastered look each frame. It decides whether the raw-palette transfer is usable and
 * sets shader globals. On the loader's dungeon material it binds cached normal, index,
 * material-lookup and ice-slice textures and enables the _UW_REMASTER keyword, rebinding when the
 * material or cached normal array changes. It keeps a lazily built global post-processing volume
 * in step with the settings and the colour-vision state. It also ticks, clears and disposes its
 * owned features. Deactivate undoes the keyword, hides the volume and resets the globals that Tick
 * sets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnderworldRevisited;

/// <summary>Remastered render profile: palette-indexed dungeon textures enhanced with per-pixel normal mapping (bump),
/// per-material lighting (specular) and emissive/fullbright surfaces, plus the colour-vision matrix.</summary>
public sealed class UWRemasterRenderPath : IUWRenderPath
{
    private const float VolumePriority = 1000.0f; // High priority so our exposure / tonemap overrides win over other volumes.

    /// <summary>
    /// Supplies the level loader, table readiness, shared palette state and the transform that
    /// parents the volume.
    /// </summary>
    private readonly UWRenderPathHost mOHost;
    /// <summary>
    /// Kept so Tick can ask the texture cache whether the bound normal array still matches the
    /// current importer and height strength.
    /// </summary>
    private Texture2DArray mONormalArray;
    private Texture2DArray mOIndexArray;
    private Texture2D mOMaterialLut;
    /// <summary>
    /// Material that carries the keyword; fRemove disables it on this material even if the loader
    /// has since switched to another one.
    /// </summary>
    private Material mOAppliedMaterial;
    /// <summary>
    /// True only between a completed fApply and the next fRemove.
    /// </summary>
    private bool mbApplied;
    /// <summary>
    /// Pair used by fPushMaterialValues to skip pushing when neither the material nor the settings
    /// revision has changed.
    /// </summary>
    private Material mOPushedMaterial;
    private int miPushedRevision;

    /// <summary>
    /// These four volume references are null until fEnsureVolume first runs, which needs a tick
    /// that has a dungeon material.
    /// </summary>
    private Volume mOVolume;
    private Bloom mOBloom;
    private Tonemapping mOTonemapping;
    /// <summary>
    /// Recomputed every Tick and reported through WantsSceneColour.
    /// </summary>
    private bool mbXfer;

    // Colour-vision volume components, hoisted as fields to skip GetComponent lookups every frame.
    private ChannelMixer mOChannelMixer;
    private ColorAdjustments mOColourAdjustments;

    // Features owned by the remastered look: each is a self-contained module with its own toggle and lifecycle.
    private readonly List<IUWRemasterFeature> mOFeatures = new List<IUWRemasterFeature>();

    /// <summary>
    /// Features are ticked in insertion order, lights before ground shadows.
    /// </summary>
    public UWRemasterRenderPath(UWRenderPathHost pOHost)
    {
        mOHost = pOHost;
        mOFeatures.Add(new UWRemasterLights(pOHost));
        mOFeatures.Add(new UWRemasterGroundShadows(pOHost));
    }

    public UWSettings.RenderModeEnum Mode => UWSettings.RenderModeEnum.Remastered;
    public bool IsApplied => mbApplied;
    public bool WantsSceneColour => mbXfer;
    public bool WantsSceneDepth => false;
    public bool WantsPostProcessing => mbApplied;
    public bool WantsOcclusion => mbApplied && UWSettings.Instance != null && UWSettings.Instance.RemasterAmbientOcclusion;

    /// <summary>
    /// Nothing happens here; Tick does all binding once a loader, settings and a material exist.
    /// </summary>
    public void Activate()
    {
    }

    /// <summary>
    /// The keyword and volume are removed first, then feature state is cleared, then the globals
    /// this path set are reset.
    /// </summary>
    public void Deactivate()
    {
        if (mbApplied)
        {
            fRemove();
        }
        foreach (IUWRemasterFeature lOFeature in mOFeatures)
        {
            lOFeature.Clear();
        }
        mbXfer = false;
        UWShaderGlobals.SetFloat(UWShaderIds.RemasterXfer, 0.0f);
        // Restore the blocky sprite filter to its original state for the classic look.
        UWShaderGlobals.SetFloat(UWShaderIds.SpriteFilter, 0.0f);
        // Unbinds the global raw-palette textures.
        UWShaderGlobals.ClearTexture(UWPaletteCommon.Raw.ColoursId);
        UWShaderGlobals.ClearTexture(UWPaletteCommon.Raw.LightEffectId);
        UWShaderGlobals.ClearTexture(UWPaletteCommon.Raw.InverseLookupId);
        UWShaderGlobals.ClearTexture(UWPaletteCommon.Raw.XferColoursId);
    }

    public void Tick()
    {
        UWLevelLoader lOLoader = mOHost.LevelLoader;
        UWSettings lOSettings = UWSettings.Instance;
        if (lOLoader == null || lOSettings == null)
        {
            return;
        }

        // Short-circuit order means EnsureRaw is only attempted once the tables are ready. Any
        // hallucination table turns the transfer off.
        mbXfer = mOHost.TablesReady && UWPaletteCommon.EnsureRaw(lOLoader.UWDataImporter)
            && mOHost.Common.HallucinationTable == null;
        UWShaderGlobals.SetFloat(UWShaderIds.RemasterXfer, mbXfer ? 1.0f : 0.0f);
        UWShaderGlobals.SetFloat(UWShaderIds.Demaster, lOSettings.RemasterDemaster ? 1.0f : 0.0f);
        UWShaderGlobals.SetFloat(UWShaderIds.SpriteFilter, UWLevelLoader.SpriteFilter);

        Material lOMaterial = lOLoader.DungeonMaterial;
        if (lOMaterial != null)
        {
            // Rebinds on first use, when the loader hands out a different material (for example
            // after a level change), or when the normal array is stale.
            if (!mbApplied || lOMaterial != mOAppliedMaterial || !UWTextureCache.IsCurrentNormalArray(mONormalArray, lOLoader.UWDataImporter, lOSettings.RemasterHeightStrength))
            {
                // fApply returns early without setting mbApplied when there is no importer, so the
                // next tick retries.
                fApply(lOMaterial, lOSettings);
            }
            fPushMaterialValues(lOMaterial, lOSettings);
            // Written every frame, outside the revision check, because the value comes from user
            // settings rather than the revisioned UWSettings.
            lOMaterial.SetFloat(UWShaderIds.IceRelief, UWUserSettings.IceRelief);

            // Only reached with a material present; without one the volume keeps its last state.
            fUpdatePostProcessing(lOSettings);
        }

        // Let each enhancement feature push its per-frame values (level data, settings) to the shared material.
        foreach (IUWRemasterFeature lOFeature in mOFeatures)
        {
            // Runs even when there is no dungeon material.
            lOFeature.Tick(lOSettings);
        }
    }
    public void LateTick(){ }
    public void OnLevelBuilt(){ }
    public void OnObjectSpawned(GameObject pOSpawned){ }

    /// <summary>
    /// Returning null means this path never substitutes materials.
    /// </summary>
    public Material GetMaterial(Material pOSource) => null;

    /// <summary>Caches the tile normal + index arrays, binds them to the shared dungeon material and enables the remastered keyword. Lights and ground-shadow data are pushed per frame by their respective features.</summary>
    private void fApply(Material pOMaterial, UWSettings pOSettings)
    {
        UWLevelLoader lOLoader = mOHost.LevelLoader;
        if (lOLoader.UWDataImporter == null)
        {
            return;
        }
        // The normal array depends on height strength, which is why the staleness test in Tick
        // also takes that value.
        mONormalArray = UWTextureCache.GetNormalArray(lOLoader.UWDataImporter, pOSettings.RemasterHeightStrength);
        mOIndexArray = UWTextureCache.GetIndexArray(lOLoader.UWDataImporter);
        mOMaterialLut = UWTextureCache.GetMaterialLookup(lOLoader.UWDataImporter.GameData.Profile.Game);

        pOMaterial.SetTexture(UWShaderIds.NormalArray, mONormalArray);
        pOMaterial.SetTexture(UWShaderIds.IndexArray, mOIndexArray);
        pOMaterial.SetTexture(UWShaderIds.MaterialLut, mOMaterialLut);
        pOMaterial.SetTexture(UWShaderIds.IceSliceTable, UWTextureCache.GetIceSliceTable(lOLoader.UWDataImporter));

        // Recorded after binding so that mbApplied is only set once every texture is in place.
        pOMaterial.EnableKeyword("_UW_REMASTER");
        mOAppliedMaterial = pOMaterial;
        mbApplied = true;
    }

    private void fRemove()
    {
        // The volume is only hidden, not destroyed; fUpdatePostProcessing reactivates it on a
        // later tick.
        if (mOAppliedMaterial != null)
        {
            mOAppliedMaterial.DisableKeyword("_UW_REMASTER");
        }
        if (mOVolume != null)
        {
            mOVolume.gameObject.SetActive(false);
        }
        mOAppliedMaterial = null;
        mbApplied = false;
    }

    private void fPushMaterialValues(Material pOMaterial, UWSettings pOSettings)
    {
        // For example, if revision 7 was already pushed to this material, all sixteen SetFloat
        // calls are skipped until settings move to revision 8 or the material changes.
        if (pOMaterial == mOPushedMaterial && pOSettings.Revision == miPushedRevision)
        {
            return;
        }
        mOPushedMaterial = pOMaterial;
        miPushedRevision = pOSettings.Revision;
        pOMaterial.SetFloat(UWShaderIds.NormalStrength, pOSettings.RemasterNormalStrength);
        pOMaterial.SetFloat(UWShaderIds.SpecularStrength, pOSettings.RemasterSpecularStrength);
        pOMaterial.SetFloat(UWShaderIds.SpecularPower, pOSettings.RemasterSpecularPower);
        pOMaterial.SetFloat(UWShaderIds.EmissiveStrength, pOSettings.RemasterEmissiveStrength);
        pOMaterial.SetFloat(UWShaderIds.Roughness, pOSettings.RemasterRoughness);
        pOMaterial.SetFloat(UWShaderIds.SpecularBase, pOSettings.RemasterSpecularBase);
        pOMaterial.SetFloat(UWShaderIds.WrapLighting, pOSettings.RemasterWrapLighting);
        pOMaterial.SetFloat(UWShaderIds.ParallaxDepth, pOSettings.RemasterParallaxDepth);
        pOMaterial.SetFloat(UWShaderIds.ParallaxLevels, pOSettings.RemasterParallaxLevels);
        pOMaterial.SetFloat(UWShaderIds.ParallaxSteps, pOSettings.RemasterParallaxSteps);
        pOMaterial.SetFloat(UWShaderIds.SelfShadowStrength, pOSettings.RemasterSelfShadow);
        pOMaterial.SetFloat(UWShaderIds.SelfShadowDepth, pOSettings.RemasterSelfShadowDepth);
        pOMaterial.SetFloat(UWShaderIds.SelfShadowReach, pOSettings.RemasterSelfShadowReach);
        pOMaterial.SetFloat(UWShaderIds.SelfShadowSoftness, pOSettings.RemasterSelfShadowSoftness);
        pOMaterial.SetFloat(UWShaderIds.CavityStrength, pOSettings.RemasterCavity);
        // The shader receives -1 when inverted and +1 otherwise, rather than a boolean.
        pOMaterial.SetFloat(UWShaderIds.ParallaxSign, pOSettings.RemasterParallaxInvert ? -1.0f : 1.0f);
    }

    private void fUpdatePostProcessing(UWSettings pOSettings)
    {
        fEnsureVolume();
        if (mOVolume == null)
        {
            return;
        }
        mOVolume.gameObject.SetActive(true);

        if (mOBloom != null)
        {
            // Bloom is enabled only for a positive intensity outside Demaster. Its parameters are
            // still written while it is disabled.
            mOBloom.active = pOSettings.RemasterBloomIntensity > 0.0f && !pOSettings.RemasterDemaster;
            mOBloom.intensity.value = pOSettings.RemasterBloomIntensity;
            mOBloom.threshold.value = pOSettings.RemasterBloomThreshold;
            mOBloom.scatter.value = pOSettings.RemasterBloomScatter;
        }

        if (mOTonemapping != null)
        {
            mOTonemapping.active = pOSettings.RemasterTonemapping != UWSettings.RemasterTonemappingEnum.Off && !pOSettings.RemasterDemaster;
            // Any mode other than Aces, Off included, maps to Neutral. The mode has no effect
            // while the component is inactive.
            mOTonemapping.mode.value = pOSettings.RemasterTonemapping == UWSettings.RemasterTonemappingEnum.Aces ? TonemappingMode.ACES : TonemappingMode.Neutral;
        }

        fUpdateColourVision(pOSettings.RemasterDemaster);
    }

    /// <summary>Drives the volume's ChannelMixer and ColorAdjustments components with the current colour-vision
    /// matrix / night-vision state. Layered on top of the tonemap + bloom volume.</summary>
    private void fUpdateColourVision(bool pbDemaster)
    {
        // The matrix is read as nine row-major entries, output channel times three plus input
        // channel. The mixer works in percent, so an identity matrix gives 100 on the diagonal and
        // 0 elsewhere.
        float[] lOMatrix = UWColourVision.Filter.Matrix;
        if (mOChannelMixer != null)
        {
            mOChannelMixer.active = UWColourVision.Filter.HasMatrix && !pbDemaster;
            mOChannelMixer.redOutRedIn.value = lOMatrix[0] * 100.0f;
            mOChannelMixer.redOutGreenIn.value = lOMatrix[1] * 100.0f;
            mOChannelMixer.redOutBlueIn.value = lOMatrix[2] * 100.0f;
            mOChannelMixer.greenOutRedIn.value = lOMatrix[3] * 100.0f;
            mOChannelMixer.greenOutGreenIn.value = lOMatrix[4] * 100.0f;
            mOChannelMixer.greenOutBlueIn.value = lOMatrix[5] * 100.0f;
            mOChannelMixer.blueOutRedIn.value = lOMatrix[6] * 100.0f;
            mOChannelMixer.blueOutGreenIn.value = lOMatrix[7] * 100.0f;
            mOChannelMixer.blueOutBlueIn.value = lOMatrix[8] * 100.0f;
        }

        if (mOColourAdjustments != null)
        {
            // The 0.05 floor keeps the logarithm finite. A brightness of 2.0 gives +1 stop and 0.5
            // gives -1, while 0 is clamped to about -4.32 stops.
            float lfBrightness = Mathf.Max(0.05f, UWColourVision.Brightness);
            bool lbNightVision = fIsNightVision();
            mOColourAdjustments.active = (UWColourVision.IsActive || lbNightVision) && !pbDemaster;
            mOColourAdjustments.postExposure.value = Mathf.Log(lfBrightness, 2.0f); // Photographic stops for HDR.
            // A contrast of 1.0 maps to 0 and 1.5 maps to 50. The result is held within the
            // component's ±100 range.
            mOColourAdjustments.contrast.value = Mathf.Clamp((UWColourVision.Contrast - 1.0f) * 100.0f, -100.0f, 100.0f);
            // Night vision is a single greyscale.
            mOColourAdjustments.saturation.value = lbNightVision ? -100.0f : 0.0f;
        }
    }
    /// <summary>
    /// A light level of exactly 5 counts as night vision. With no lighting object present the
    /// result is false.
    /// </summary>
    private static bool fIsNightVision()
    {
        UWLighting lOLighting = UWScene.Lighting;
        return lOLighting != null && lOLighting.LightLevel == 5;
    }

    /// <summary>Creates the remastered-only volume that carries Tonemapping, Bloom and the colour-vision components.</summary>
    private void fEnsureVolume()
    {
        if (mOVolume != null)
        {
            return;
        }
        GameObject lOVolumeObject = new GameObject("UW Remastered Volume");
        // Parenting to the host ties the volume's lifetime and active state to the host object.
        lOVolumeObject.transform.SetParent(mOHost.transform, false);
        mOVolume = lOVolumeObject.AddComponent<Volume>();
        mOVolume.isGlobal = true;
        mOVolume.priority = VolumePriority;
        // The profile is created in code rather than loaded as an asset, so Dispose destroys it
        // explicitly.
        mOVolume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        mOVolume.profile.name = "UW Remastered";
        // Passing true marks every parameter of each added component as overridden, so this
        // volume's values take effect.
        mOBloom = mOVolume.profile.Add<Bloom>(true);
        mOTonemapping = mOVolume.profile.Add<Tonemapping>(true);
        mOChannelMixer = mOVolume.profile.Add<ChannelMixer>(true);
        mOColourAdjustments = mOVolume.profile.Add<ColorAdjustments>(true);
    }

    /// <summary>
    /// Features are disposed before the runtime-created profile is destroyed.
    /// </summary>
    public void Dispose()
    {
        foreach (IUWRemasterFeature lOFeature in mOFeatures)
        {
            lOFeature.Dispose();
        }
        if (mOVolume != null && mOVolume.profile != null)
        {
            Object.Destroy(mOVolume.profile);
        }
    }
}
