using System;
using UnderworldRevisited;
using UnderworldRevisited.Build;
using UnderworldRevisited.Graphics;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UWDataImport.UWData;

/// <summary>
/// The level renderer.
///
/// The single author of everything that decides how a level looks: the
/// active path, the colour tables, the camera flags and the occlusion pass.
///
/// [UWPaletteRenderPath] owns the classic path, [UWRemasterRenderPath] the
/// remastered one, [UWPaletteCommon] the tables both read, and this class is
/// what is left: choosing between them, keeping those views agreeing, and the
/// things that do not belong to either path.
/// </summary>
public sealed class UWRenderPathHost : MonoBehaviour
{
    /// <summary>Ordered 4x4 matrix instead of checkerboard. Finer gradation,
    /// but grainy instead of checkered - for comparison only.</summary>
    [Tooltip("Ordered 4x4 matrix instead of checkerboard. Finer gradation, but grainy instead of checkered - for comparison only.")]
    [SerializeField] private bool mbOrderedMatrix;
    [Tooltip("Use intermediate steps between two tile distances. Off gives hard rings - for comparison only.")]
    [SerializeField] private bool mbInterpolateLevels = true;

    /// <summary>
    /// Noise in place of rounding between levels.
    /// </summary>
    [Tooltip("Dither intermediate steps instead of rounding. Gives the textures the rougher tone of the original.")]
    [SerializeField] private bool mbDither = true;

    /// <summary>
    /// Cell size of the dither pattern in screen pixels. 0 calculates it from
    /// the window height, one original pixel.
    /// </summary>
    [Tooltip("Cell size of the dither pattern in screen pixels. 0 = calculate from the window height (one original pixel).")]
    [SerializeField] private float mfDitherScale;

    /// <summary>
    /// The reference applies the 45-degree shift as sqrt(2) x distance; off
    /// matches the original better.
    /// </summary>
    [Tooltip("Stretch the distance by the square root of two before shading, as in the reference. Off matches the original better.")]
    [SerializeField] private bool mbDiagonalStretch;

    /// <summary>
    /// The instance that woke last; cleared when it is destroyed.
    /// </summary>
    public static UWRenderPathHost Current { get; private set; }

    /// <summary>The path asked for by the settings. Works before any
    /// component exists.</summary>
    public static UWSettings.RenderModeEnum Mode =>
        Current != null ? Current.meMode : fWantedMode();

    /// <summary>
    /// True while an instance exists and its palette path is applied.
    /// </summary>
    public static bool IsPaletteApplied =>
        Current != null && Current.mOPalette != null && Current.mOPalette.IsApplied;

    /// <summary>
    /// The tables load asynchronously, so this goes false while any of them
    /// is still missing; set each Update.
    /// </summary>
    public bool TablesReady { get; private set; }

    /// <summary>The one body of tables and vision state; exposed for the
    /// loader and the effects that read the colours.</summary>
    public UWPaletteCommon Common => mOCommon;

    public UWLevelLoader LevelLoader
    {
        get
        {
            // Unity's overloaded null check makes a destroyed component be looked up again.
            if (mOLevelLoader == null) mOLevelLoader = GetComponent<UWLevelLoader>();
            return mOLevelLoader;
        }
    }

    public UWLighting Lighting
    {
        get
        {
            if (mOLighting == null) mOLighting = GetComponent<UWLighting>();
            return mOLighting;
        }
    }

    public static event Action<UWSettings.RenderModeEnum> OnChanged;

    // Stops a pointer retained across play sessions reading as live after the
    // instance is destroyed.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void fReset()
    {
        // Event subscribers are dropped as well, so handlers from an earlier play session are
        // never called.
        Current   = null;
        OnChanged = null;
    }

    private readonly UWPaletteCommon     mOCommon = new UWPaletteCommon();
    private readonly UWCameraDataSlot    mOMainCameraData = new UWCameraDataSlot();
    private readonly UWCameraDataSlot    mORemoteCameraData = new UWCameraDataSlot();

    private UWSettings.RenderModeEnum meMode;
    private UWPaletteRenderPath       mOPalette;
    private UWRemasterRenderPath      mORemaster;
    private UWLevelLoader             mOLevelLoader;
    private UWLighting                mOLighting;

    private void Awake()
    {
        // The instance that woke last wins. OnDestroy clears Current only when it still points
        // here, so an older instance going away does not unset a newer one.
        Current = this;
        mOPalette   = new UWPaletteRenderPath(this);
        mORemaster  = new UWRemasterRenderPath(this);
        // Only the mode is chosen here; nothing is activated. The palette path is started by
        // TryStart in Update.
        meMode      = fWantedMode();
    }

    private void OnDestroy()
    {
        mOPalette.Dispose();
        mORemaster.Dispose();
        UWViewGamma.Dispose();
        // Switches the occlusion feature off so it does not stay on after the host is gone. If the
        // feature was never searched for, the search happens here.
        fSetOcclusion(false);
        if (Current == this) Current = null;
    }

    private static UWSettings.RenderModeEnum fWantedMode()
    {
        UWSettings oSettings = UWSettings.Instance;
        // A missing settings object means Palette. Any mode other than Palette counts as
        // Remastered.
        return oSettings != null && oSettings.RenderMode != UWSettings.RenderModeEnum.Palette
            ? UWSettings.RenderModeEnum.Remastered
            : UWSettings.RenderModeEnum.Palette;
    }

    /// <summary>
    /// Asks from anywhere; ends up in [fSwitch] on the level's instance,
    /// which is added to the level object if it does not exist yet.
    /// </summary>
    public static void Switch(UWSettings.RenderModeEnum peMode)
    {
        UWRenderPathHost oHost = Current;
        if (oHost == null)
        {
            UnityEngine.GameObject oLevel = UWScene.LevelObject;
            // With no level object the request is dropped without notice.
            if (oLevel == null) return;
            oHost = oLevel.GetComponent<UWRenderPathHost>();
            // A newly added component runs Awake, which sets meMode from the settings, so fSwitch
            // may see no change and only retry the palette path.
            if (oHost == null) oHost = oLevel.AddComponent<UWRenderPathHost>();
        }
        oHost.fSwitch(peMode);
    }

    /// <summary>
    /// One path at a time: the palette path for the classic look, the
    /// remastered path for everything else.
    /// </summary>
    private IUWRenderPath fPath(UWSettings.RenderModeEnum peMode)
        => peMode == UWSettings.RenderModeEnum.Palette ? (IUWRenderPath)mOPalette : mORemaster;

    private void fSwitch(UWSettings.RenderModeEnum peMode)
    {
        if (peMode == meMode)
        {
            // Same path: retry a palette activation that has not applied yet.
            if (peMode == UWSettings.RenderModeEnum.Palette && !mOPalette.IsApplied)
                mOPalette.Activate();
            return;
        }

        // The old path has to be resolved before meMode is overwritten. OnChanged fires only after
        // the new path has been activated.
        IUWRenderPath oOld = fPath(meMode);
        meMode = peMode;
        oOld.Deactivate();
        fPath(peMode).Activate();
        OnChanged?.Invoke(peMode);
    }

    /// <summary>
    /// One frame's logic. The path is re-read here because the settings can
    /// flip it outside any level step.
    /// </summary>
    private void Update()
    {
        UWSettings.RenderModeEnum oWanted = fWantedMode();
        // A change made in the settings is picked up here at the latest one frame later.
        if (oWanted != meMode) fSwitch(oWanted);
        else if (meMode == UWSettings.RenderModeEnum.Palette) mOPalette.TryStart();

        // Recomputed every frame. The palette tick and the common tick wait for the tables, but
        // the remastered tick runs even without them.
        TablesReady = EnsureTables();
        if (TablesReady)
        {
            if (meMode == UWSettings.RenderModeEnum.Palette) mOPalette.Tick();
            fTickCommon();
        }
        if (meMode == UWSettings.RenderModeEnum.Remastered) mORemaster.Tick();
    }

    /// <summary>
    /// After every Update, so the cameras render with this frame's flags.
    /// </summary>
    private void LateUpdate()
    {
        UWPaletteEffects.ApplyShared();

        IUWRenderPath oPath = fPath(meMode);
        oPath.LateTick();

        // Runs before fApplyCameraFlags, which reads UWViewGamma.ForcesPostProcessing.
        UWViewGamma.Tick(transform);

        fApplyCameraFlags(oPath);

        // The occlusion pass follows what the active path asks for.
        fSetOcclusion(oPath.WantsOcclusion);
    }

    /// <summary>
    /// Loads the colour tables, the index array and the palette material;
    /// false while any of them is missing.
    /// </summary>
    public bool EnsureTables()
    {
        UWLevelLoader oLoader = LevelLoader;
        if (oLoader == null || oLoader.UWDataImporter == null) return false;
        // Both loads run before the result is checked, so each can make progress in the same
        // frame. The material is tried only once both are present.
        bool bCommon = mOCommon.EnsureTables(oLoader.UWDataImporter, mbDiagonalStretch);
        bool bIndex  = mOPalette.EnsureIndexArray(oLoader.UWDataImporter);
        if (!bCommon || !bIndex) return false;
        return mOPalette.EnsureMaterial();
    }

    // ----- per-frame state, read by the camera rig --------------------------

    /// <summary>The lighting reports full brightness.</summary>
    public bool FullBright
    {
        get { UWLighting l = Lighting; return l != null && l.IsBright; }
    }

    /// <summary>Hallucination step, from the common tables.</summary>
    public int HallucinationEffect => mOCommon.HallucinationEffect;

    /// <summary>The hallucinated palette, from the common tables.</summary>
    public int HallucinationPalette => mOCommon.HallucinationPalette;

    /// <summary>
    /// The tick body both paths share: hallucination, shade globals, the
    /// world colour table and the transfer globals.
    /// </summary>
    private void fTickCommon()
    {
        UWLevelLoader oLoader = LevelLoader;
        UWLighting    oLighting = Lighting;
        bool          bPaletteApplied = mOPalette.IsApplied;

        // No lighting component means light level 0. Missing settings give 4 rotation steps per
        // second.
        int nLightLevel = oLighting != null ? oLighting.LightLevel : 0;
        float fSteps = UWSettings.Instance != null ? UWSettings.Instance.PaletteRotationStepsPerSecond : 4f;

        UWDataImport.DataImport oImport = oLoader != null ? oLoader.UWDataImporter : null;
        UWPlayerVitals oVitals = UWPlayerAvatar.CurrentVitals;
        // No vitals means no hallucination.
        int nHallucination = oVitals != null ? oVitals.Hallucination : 0;
        mOCommon.FollowHallucination(nHallucination, oImport, UWGameRun.IsSecondGameWorld);

        UWShadePalette.ApplyGlobals(
            mOCommon.ShownColours, mOCommon.ShadeTable, mOCommon.RotationTable,
            nLightLevel, UWFlicker.RotationStep(Time.time, fSteps),
            mbInterpolateLevels, mbDither, mbOrderedMatrix, mfDitherScale > 0f ? mfDitherScale : UWShadePalette.GetDitherCell(),
            (FullBright || fIsUnlitLevel()) && bPaletteApplied);

        // Set on unlit levels while the palette path is applied and not at full brightness.
        UWShaderGlobals.SetFloat(UWShaderIds.SightCut, fIsUnlitLevel() && bPaletteApplied && !FullBright ? 1f : 0f);

        UWDataImport.UWData.UWShades.Entry oShade = default;
        // The shade formula and view scale are set only when an entry exists for this light level.
        // Otherwise the globals keep their earlier values.
        if (oImport != null && oImport.Shades != null && oImport.Shades.TryGet(nLightLevel, ref oShade))
        {
            UWShaderGlobals.SetVector(UWShaderIds.ShadeFormula, new Vector4(
                oShade.Shading, oShade.DistanceBeforeShading, oShade.StartingLightLevel, oShade.ViewingDistance));
            UWShaderGlobals.SetVector(UWShaderIds.ViewScale, new Vector4(0.7887268f, 0.76293945f, 0f, 0f));
        }

        Texture2D rWorldTable = mOCommon.ShownColours;
        // At light level 5 the monochrome table replaces the world table, unless full brightness
        // is on with the palette path applied. A missing monochrome table falls back to the shown
        // colours.
        if (nLightLevel == 5 && !(FullBright && bPaletteApplied))
        {
            Texture2D rMono = mOCommon.GetMonochromeTable(oImport);
            if (rMono != null) rWorldTable = rMono;
        }
        UWShaderGlobals.SetTexture(UWShaderIds.WorldColourTable, rWorldTable);

        UWShadePalette.ApplyXferGlobals(
            mOCommon.Shown.InverseLookup,
            mOCommon.Shown.XferColours,
            mOPalette.WantsSceneColour);

        // The UI swap follows only while both the hallucination table and the inverse lookup
        // exist.
        UWUiPaletteSwap.Follow(mOCommon.HallucinationTable != null && mOCommon.Shown.InverseLookup != null);
    }

    /// <summary>
    /// Whether the current level is unlit: one of the listed levels in UW2,
    /// the void level otherwise.
    /// </summary>
    private bool fIsUnlitLevel()
    {
        UWLevelLoader oLoader = LevelLoader;
        if (oLoader == null) return false;
        // The UW2 list is indexed from 1, hence the +1. The other game compares the zero-based
        // index with the void level directly.
        return UWSettings.Game.Game == UWDataImport.UWData.UWGame.UW2
            ? UWDarknessUw2.IsUnlitLevel(oLoader.CurrentLevelIndex + 1)
            : oLoader.CurrentLevelIndex == UWRules.Current.Levels.Void;
    }

    private bool mbCameraPostProcessing;
    private bool mbCameraKnown;

    /// <summary>
    /// Main camera and the active remote view: scene colour and depth
    /// follow the path, post-processing follows the path and whatever
    /// forces it.
    /// </summary>
    /// <remarks>
    /// The main camera's own post-processing setting is stored once rather
    /// than read back, because this runs every frame.
    /// </remarks>
    private void fApplyCameraFlags(IUWRenderPath pOPath)
    {
        bool bSceneColour = pOPath.WantsSceneColour;
        bool bSceneDepth  = pOPath.WantsSceneDepth;
        bool bForcePostprocessing = UWWorldResolution.ForcesPostProcessing ||
        UWViewGamma.ForcesPostProcessing;

        UniversalAdditionalCameraData oMainData = mOMainCameraData.Get(Camera.main);
        if (oMainData != null)
        {
            fRequireSceneColour(oMainData, bSceneColour, bSceneDepth);

            // Captured the first frame after the camera exists. Stored then rather than
            // read back, because reading it every frame would keep feeding back anything
            // written here.
            if (!mbCameraKnown)
            {
                // A post-processing setting that is already forced at capture time is stored as
                // off, so the forced state is not taken for the camera's own setting.
                mbCameraPostProcessing = oMainData.renderPostProcessing && !bForcePostprocessing;
                mbCameraKnown = true;
            }

            // On if the camera had it on, the path wants it, or something forces it.
            fSetPostProcessing(oMainData, (mbCameraPostProcessing || pOPath.WantsPostProcessing) || bForcePostprocessing);
        }

        if (UWRemoteCamera.Current != null)
        {
            // Get may return null. fRequireSceneColour and fSetPostProcessing both accept null.
            UniversalAdditionalCameraData oRemoteData = mORemoteCameraData.Get(UWRemoteCamera.Current.ViewCamera);
            fRequireSceneColour(oRemoteData, bSceneColour, bSceneDepth);

            // While forced, the remote view is on. On the first frame after the force ends, it
            // goes back to on only in remastered mode. Otherwise it is left alone.
            if (bForcePostprocessing)
                fSetPostProcessing(oRemoteData, true);
            else if (mbPostProcessingForced)
                // Released back to the remastered path's own choice.
                fSetPostProcessing(oRemoteData, meMode == UWSettings.RenderModeEnum.Remastered);
        }

        // Updated after the remote camera has been handled, so that branch sees the previous
        // frame's value.
        mbPostProcessingForced = bForcePostprocessing;
    }

    private bool mbPostProcessingForced;

    private static void fSetPostProcessing(UniversalAdditionalCameraData pOData, bool pbOn)
    {
        // Written only on a change, since this runs every frame.
        if (pOData != null && pOData.renderPostProcessing != pbOn)
            pOData.renderPostProcessing = pbOn;
    }

    /// <summary>
    /// Looks up the occlusion feature once, then switches it on or off to
    /// follow the path.
    /// </summary>
    private void fSetOcclusion(bool pbOn)
    {
        // Searched once per instance. If nothing is found, the warning is logged once and the
        // search is never retried.
        if (!mbSearchedOcclusion)
        {
            mbSearchedOcclusion = true;
            ScreenSpaceAmbientOcclusion[] oFound =
                Resources.FindObjectsOfTypeAll<ScreenSpaceAmbientOcclusion>();
            if (oFound != null && oFound.Length > 0)
                mOOcclusion = oFound[0];
            else
                Debug.LogWarning("Remastered: no occlusion feature found - run "
                    + "\"Underworld Revisited/Remastered/Set up URP\" once.");
        }
        if (mOOcclusion != null && mOOcclusion.isActive != pbOn)
            mOOcclusion.SetActive(pbOn);
    }

    private ScreenSpaceAmbientOcclusion mOOcclusion;
    private bool mbSearchedOcclusion;

    private static void fRequireSceneColour(
        UniversalAdditionalCameraData pOData,
        bool pbRequired, bool pbDepth)
    {
        if (pOData == null) return;
        // Not required means UsePipelineSettings, not Off, so the pipeline asset decides.
        CameraOverrideOption eColour = pbRequired ? CameraOverrideOption.On : CameraOverrideOption.UsePipelineSettings;
        if (pOData.requiresColorOption != eColour)
            pOData.requiresColorOption = eColour;
        CameraOverrideOption eDepth  = pbDepth    ? CameraOverrideOption.On : CameraOverrideOption.UsePipelineSettings;
        if (pOData.requiresDepthOption != eDepth)
            pOData.requiresDepthOption = eDepth;
    }

    /// <summary>
    /// Called after the level has built.
    /// </summary>
    public void OnLevelBuilt()
    {
        // Both paths get the built level, so the inactive one is ready when it is switched to.
        mOPalette.OnLevelBuilt();
        mORemaster.OnLevelBuilt();
    }

    /// <summary>
    /// Hands a spawned object to the active path.
    /// </summary>
    public void OnObjectSpawned(GameObject pOSpawned)
    {
        // Only the active path receives spawned objects.
        fPath(meMode).OnObjectSpawned(pOSpawned);
    }
}
