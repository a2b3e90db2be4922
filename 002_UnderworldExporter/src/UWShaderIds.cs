/*
 * Resolves shader property names to integer ids once, in static readonly fields, and holds the
 * keyword strings the shaders test. Ids in the shared-globals section go through fGlobal, which
 * also records each name in a list and in an id-to-name map. UWShaderGlobalsDump walks that list
 * to describe every global, and UWShaderGlobals.AppendStale uses the map to name stale entries.
 * Per-instance and material ids call Shader.PropertyToID directly and are never registered, so
 * neither the dump nor the stale report knows their names. All ids are fixed once the class's
 * static initializers have run.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Interned shader property identifiers. <see cref="Shader.PropertyToID(string)"/> hashes a string 
/// on every call, so each id is resolved once here. Globals are also registered by name, 
/// for <see cref="GlobalNames"/> and <see cref="GlobalName"/>.
/// </summary>
public static class UWShaderIds
{

    // -------------------------------------------- keywords

    public const string OwnTileKeyword = "_UW_OWN_TILE";

    /// <summary>
    /// Keywords are matched by exact string, so each constant has to match the keyword declared in
    /// the shaders character for character, leading underscore or not.
    /// </summary>
    public const string RemasterKeyword = "_UW_REMASTER";

    public const string PixelSmoothKeyword = "UW_PIXEL_SMOOTH";

    // -------------------------------------------- statics, public

    /// <summary>Every global by name, in registration order, for the dump.</summary>
    public static IReadOnlyList<string> GlobalNames
	{
		// The live list is handed out, typed read-only. Dump copies it into its own List before
		// sorting, so the registration order kept here is never changed.
		get { return msGlobalNames; }
	}

	/// <summary>The name a global id was interned from, or null for an unknown or non-global id. For the dump.</summary>
	public static string GlobalName(int piId)
	{
		string lsName;

		// A null result is expected for any id made outside fGlobal. AppendStale then falls back
		// to printing the number, e.g. a stale per-instance id shows as its integer, not its name.
		return msNames.TryGetValue(piId, out lsName) ? lsName : null;
	}

    // -------------------------------------------- statics, private

    private static readonly List<string> msGlobalNames = new List<string>();
    /// <summary>
    /// Static field initializers run in textual order. These two collections must stay above every
    /// field initialized through fGlobal; moved below, fGlobal would run while they are still null
    /// and the type initializer would throw.
    /// </summary>
    private static readonly Dictionary<int, string> msNames = new Dictionary<int, string>();

    /// <summary>Interns a global by name and registers it for <see cref="GlobalNames"/> and <see cref="GlobalName"/>.</summary>
    private static int fGlobal(string psName)
	{
		int liId;

		// Shader.PropertyToID returns the same id for the same name throughout a session, so the
		// cached value stays valid for every later SetGlobal and GetGlobal call.
		liId = Shader.PropertyToID(psName);
		// The list does not reject repeats. Registering one name twice would print it twice in the
		// dump, although the map below would still hold a single entry for it.
		msGlobalNames.Add(psName);
		// Indexer assignment rather than Add, so a repeated name overwrites its own identical
		// entry instead of throwing during static initialization.
		msNames[liId] = psName;
		return liId;
	}

    // -------------------------------------------- ids, catalogue shared globals

    public static readonly int ColourTable = fGlobal("_UWColourTable");

    public static readonly int WorldColourTable = fGlobal("_UWWorldColourTable");

    public static readonly int ShadeTable = fGlobal("_UWShadeTable");

    public static readonly int RotationTable = fGlobal("_UWRotationTable");

    public static readonly int LightLevel = fGlobal("_UWLightLevel");

    public static readonly int RotationStep = fGlobal("_UWRotationStep");

    public static readonly int RotationStepCount = fGlobal("_UWRotationStepCount");

    /// <summary>
    /// Each fGlobal call appends to msGlobalNames, so this section's declaration order is the order
    /// GlobalNames reports, before the dump sorts it.
    /// </summary>
    public static readonly int SecondGameRotation = fGlobal("_UWSecondGameRotation");

    public static readonly int TileSpacing = fGlobal("_UWTileSpacing");

    public static readonly int InterpolateLevels = fGlobal("_UWInterpolateLevels");

    public static readonly int Dither = fGlobal("_UWDither");

    public static readonly int DitherPattern = fGlobal("_UWDitherPattern");

    public static readonly int DitherScale = fGlobal("_UWDitherScale");

    public static readonly int ShadeFormula = fGlobal("_UWShadeFormula");

    public static readonly int SightCut = fGlobal("_UWSightCut");

    public static readonly int ViewScale = fGlobal("_UWViewScale");

    public static readonly int Demaster = fGlobal("_UWDemaster");

    public static readonly int FullBright = fGlobal("_UWFullBright");

    public static readonly int InverseLookup = fGlobal("_UWInverseLookup");

    public static readonly int XferColours = fGlobal("_UWXferColours");

    public static readonly int UiHallucination = fGlobal("_UWUiHallucination");

    public static readonly int XferReady = fGlobal("_UWXferReady");

    public static readonly int Scramble = fGlobal("_UWScramble");

    public static readonly int WallSlices = fGlobal("_UWWallSlices");

    public static readonly int FloorSlices = fGlobal("_UWFloorSlices");

    /// <summary>
    /// Texture, float, vector and vector-array globals share one registry. The dump finds out which
    /// kind each name is only by reading it back, not from anything recorded here.
    /// </summary>
    public static readonly int LightEffectTable = fGlobal("_UWLightEffectTable");

    public static readonly int LightEffect = fGlobal("_UWLightEffect");

    public static readonly int HallucinationPalette = fGlobal("_UWHallucinationPalette");

    public static readonly int RemasterXfer = fGlobal("_UWRemasterXfer");

    public static readonly int SpriteFilter = fGlobal("_UWSpriteFilter");

    public static readonly int RemasterPalettes = fGlobal("_UWRemasterPalettes");

    public static readonly int RemasterLightEffect = fGlobal("_UWRemasterLightEffect");

    public static readonly int RemasterInverseLookup = fGlobal("_UWRemasterInverseLookup");

    public static readonly int RemasterXferColours = fGlobal("_UWRemasterXferColours");

    public static readonly int PaletteAO = fGlobal("_UWPaletteAO");

    public static readonly int PaletteLights = fGlobal("_UWPaletteLights");

    public static readonly int PaletteLightMap = fGlobal("_UWPaletteLightMap");

    public static readonly int PaletteGrime = fGlobal("_UWPaletteGrime");

    public static readonly int GrimeTint = fGlobal("_UWGrimeTint");

    public static readonly int GrimeTintTable = fGlobal("_UWGrimeTintTable");

    public static readonly int GrimeToneColour = fGlobal("_UWGrimeToneColour");

    public static readonly int PaletteRelief = fGlobal("_UWPaletteRelief");

    public static readonly int PaletteCavity = fGlobal("_UWPaletteCavity");

    public static readonly int PaletteNormalArray = fGlobal("_UWPaletteNormalArray");

    public static readonly int PaletteDepth = fGlobal("_UWPaletteDepth");

    public static readonly int PaletteParallax = fGlobal("_UWPaletteParallax");

    public static readonly int PaletteSelfShadow = fGlobal("_UWPaletteSelfShadow");

    public static readonly int PaletteGlow = fGlobal("_UWPaletteGlow");

    public static readonly int PaletteShadows = fGlobal("_UWPaletteShadows");

    public static readonly int PaletteShadowCount = fGlobal("_UWPaletteShadowCount");

    public static readonly int PaletteShadowStrength = fGlobal("_UWPaletteShadowStrength");

    public static readonly int SweepMask = fGlobal("_UWSweepMask");

    public static readonly int SweepMaskReady = fGlobal("_UWSweepMaskReady");

    public static readonly int OwnTileSize = fGlobal("_UWOwnTileSize");

    public static readonly int OwnTileCeilingY = fGlobal("_UWOwnTileCeilingY");

    public static readonly int FloorHeights = fGlobal("_UWFloorHeights");

    public static readonly int FloorHeightsReady = fGlobal("_UWFloorHeightsReady");

    public static readonly int DoorPlanes = fGlobal("_UWDoorPlanes");

    public static readonly int DoorPlanesReady = fGlobal("_UWDoorPlanesReady");

    /// <summary>
    /// This is the last id registered through fGlobal. A new shared global belongs in this section
    /// and must use fGlobal, or it is left out of the dump and reported by number when stale.
    /// </summary>
    public static readonly int ModelOrder = fGlobal("_UWModelOrder");

    // -------------------------------------------- ids, per instance and bound here

    public static readonly int OwnTile = Shader.PropertyToID("_OwnTile");

    /// <summary>
    /// From here on, ids skip fGlobal. They are meant for per-object or per-material values, so
    /// GlobalName returns null for each of them.
    /// </summary>
    public static readonly int BigRadius = Shader.PropertyToID("_BigRadius");

    public static readonly int KeyBonus = Shader.PropertyToID("_KeyBonus");

    public static readonly int ChainIndex = Shader.PropertyToID("_ChainIndex");

    public static readonly int ModelFloorY = Shader.PropertyToID("_UWModelFloorY");

    public static readonly int TieBias = Shader.PropertyToID("_UWTieBias");

    public static readonly int VertexIndex = Shader.PropertyToID("_UWVertexIndex");

    public static readonly int SpriteGlow = Shader.PropertyToID("_SpriteGlow");

    public static readonly int GlowThreshold = Shader.PropertyToID("_GlowThreshold");

    public static readonly int GlowSprite = Shader.PropertyToID("_UWGlowSprite");

    // -------------------------------------------- ids, material parameters

    public static readonly int MainTex = Shader.PropertyToID("_MainTex");
    
    /// <summary>
    /// Material parameter ids are set on individual materials, not as globals. The dump, which
    /// reads only registered global names, never lists them.
    /// </summary>
    public static readonly int IndexTex = Shader.PropertyToID("_IndexTex");
    
    public static readonly int TexArray = Shader.PropertyToID("_TexArray");
    
    public static readonly int SwatchColours = Shader.PropertyToID("_SwatchColours");
    
    public static readonly int SwatchBase = Shader.PropertyToID("_SwatchBase");
    
    public static readonly int IndexArray = Shader.PropertyToID("_IndexArray");
    
    public static readonly int NormalArray = Shader.PropertyToID("_NormalArray");
    
    public static readonly int MaterialLut = Shader.PropertyToID("_MaterialLut");

    public static readonly int IceSliceTable = Shader.PropertyToID("_IceSliceTable");

    public static readonly int IceRelief = Shader.PropertyToID("_IceRelief");

    /// <summary>
    /// Cull, SrcBlend, DstBlend and ZWrite are render-state properties. Only the integer id is
    /// cached here; whatever values a shader accepts for them is decided where they are set.
    /// </summary>
    public static readonly int Cull = Shader.PropertyToID("_Cull");

    public static readonly int Cutoff = Shader.PropertyToID("_Cutoff");

    public static readonly int DepthBias = Shader.PropertyToID("_DepthBias"); 

    public static readonly int SrcBlend = Shader.PropertyToID("_SrcBlend");

    public static readonly int DstBlend = Shader.PropertyToID("_DstBlend");

    public static readonly int ZWrite = Shader.PropertyToID("_ZWrite");
    
    public static readonly int AmbientFloor = Shader.PropertyToID("_AmbientFloor");

    public static readonly int PointLightCap = Shader.PropertyToID("_PointLightCap");

    public static readonly int NormalStrength = Shader.PropertyToID("_NormalStrength");

    public static readonly int SpecularStrength = Shader.PropertyToID("_SpecularStrength");

    public static readonly int SpecularPower = Shader.PropertyToID("_SpecularPower");

    public static readonly int EmissiveStrength = Shader.PropertyToID("_EmissiveStrength");

    public static readonly int Roughness = Shader.PropertyToID("_Roughness");

    public static readonly int SpecularBase = Shader.PropertyToID("_SpecularBase");

    public static readonly int WrapLighting = Shader.PropertyToID("_WrapLighting");

    public static readonly int ParallaxDepth = Shader.PropertyToID("_ParallaxDepth");

    /// <summary>
    /// Interning these parameter ids alongside the others means a material update only passes an
    /// int and does not hash the name again.
    /// </summary>
    public static readonly int ParallaxLevels = Shader.PropertyToID("_ParallaxLevels");

    public static readonly int ParallaxSteps = Shader.PropertyToID("_ParallaxSteps");

    public static readonly int ParallaxSign = Shader.PropertyToID("_ParallaxSign");

    public static readonly int SelfShadowStrength = Shader.PropertyToID("_SelfShadowStrength");

    public static readonly int SelfShadowDepth = Shader.PropertyToID("_SelfShadowDepth");

    public static readonly int SelfShadowReach = Shader.PropertyToID("_SelfShadowReach");

    public static readonly int SelfShadowSoftness = Shader.PropertyToID("_SelfShadowSoftness");

    public static readonly int CavityStrength = Shader.PropertyToID("_CavityStrength");

    public static readonly int Intensity = Shader.PropertyToID("_Intensity");

    public static readonly int Additive = Shader.PropertyToID("_Additive");

    public static readonly int Lit = Shader.PropertyToID("_Lit");

    public static readonly int Softness = Shader.PropertyToID("_Softness");

    /// <summary>
    /// Adding a parameter below this point only needs a new Shader.PropertyToID field. Nothing else
    /// in this class has to change, since material ids take no part in the name registry.
    /// </summary>
    public static readonly int Strength = Shader.PropertyToID("_Strength");
    
}
