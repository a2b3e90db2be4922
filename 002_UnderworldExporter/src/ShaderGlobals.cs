using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnderworldRevisited;
using UnityEngine;
using UnityEngine.Rendering.Universal;


/// <summary>
/// One point where this game's <c>_UW…</c> globals are written to <see cref="Shader"/>, 
/// and where their values are read back. Every setter writes through here instead of calling 
/// <see cref="Shader.SetGlobalFloat(int, float)"/> / <see cref="Shader.SetGlobalVector(int, Vector4)"/> / 
/// <see cref="Shader.SetGlobalVectorArray(int, Vector4[])"/> / <see cref="Shader.SetGlobalTexture(int, Texture)"/> 
/// itself.
/// <para>
/// A repeated write of the same value costs one dictionary lookup, and an output change 
/// that did not go through here is observable through <see cref="AppendStale"/>.
/// </para>
/// </summary>
public static class UWShaderGlobals
{
	// -------------------------------------------- statics, private

	private static readonly Dictionary<int, float> msFloats = new Dictionary<int, float>();
	/// <summary>
	/// The cache holds the last value written per id, not the value Shader currently has. The two
	/// only drift apart when something writes the global without going through here, which
	/// AppendStale reports.
	/// </summary>
	private static readonly Dictionary<int, Vector4> msVectors = new Dictionary<int, Vector4>();
	private static readonly Dictionary<int, Texture> msTextures = new Dictionary<int, Texture>();
	private static readonly Dictionary<int, Vector4[]> msVectorArrays = new Dictionary<int, Vector4[]>();
	/// <summary>
	/// Holds the keys to remove in Invalidate(Texture). A dictionary cannot be changed while it is
	/// being enumerated, so keys are gathered first and removed after. The list is reused, so each
	/// call allocates nothing new.
	/// </summary>
	private static readonly List<int> msScratch = new List<int>();

	// -------------------------------------------- functions, public

	public static void SetFloat(int piId, float pfValue)
	{
		float lfCached;

		// The first write to an id always goes through, because TryGetValue fails. After that,
		// only a value with different bits goes through.
		if (msFloats.TryGetValue(piId, out lfCached) && fSame(lfCached, pfValue))
		{
			return;
		}
		msFloats[piId] = pfValue;
		Shader.SetGlobalFloat(piId, pfValue);
	}
	public static void SetVector(int piId, Vector4 pOValue)
	{
		Vector4 lOCached;

		// Compares the four components bit by bit, with the same rule as the float overload.
		if (msVectors.TryGetValue(piId, out lOCached) && fSame(lOCached, pOValue))
		{
			return;
		}
		msVectors[piId] = pOValue;
		Shader.SetGlobalVector(piId, pOValue);
	}
	public static void SetTexture(int piId, Texture pOValue)
	{
		Texture lOCached;

		// Compares references, not Unity's == for objects. That operator treats a destroyed
		// texture as null, which would let clearing a destroyed binding be skipped.
		if (msTextures.TryGetValue(piId, out lOCached) && ReferenceEquals(lOCached, pOValue))
		{
			return;
		}
		msTextures[piId] = pOValue;
		Shader.SetGlobalTexture(piId, pOValue);
	}
	/// <summary>
	/// Sets a <see cref="Vector4"/> array global. The entry stores a copy of the values, so 
	/// the caller is free to reuse its array between calls. A null array is ignored.
	/// </summary>
	public static void SetVectorArray(int piId, Vector4[] pOValues)
	{
		Vector4[] lOCached;

		if (pOValues == null)
		{
			return;
		}
		msVectorArrays.TryGetValue(piId, out lOCached);
		// The lengths must match before fSame is called. fSame indexes the second array by the
		// first one's length.
		if (lOCached != null && lOCached.Length == pOValues.Length && fSame(lOCached, pOValues))
		{
			return;
		}
		// The cached array is reallocated only when the length changes. Otherwise the new values
		// are copied into the existing array, so repeated writes of one length allocate nothing.
		if (lOCached == null || lOCached.Length != pOValues.Length)
		{
			lOCached = new Vector4[pOValues.Length];
			msVectorArrays[piId] = lOCached;
		}
		// The cache keeps its own copy, so a caller changing its array later cannot make the cache
		// agree with values that were never written.
		Array.Copy(pOValues, lOCached, pOValues.Length);
		Shader.SetGlobalVectorArray(piId, pOValues);
	}
	/// <summary>Binds no texture to piId.</summary>
	public static void ClearTexture(int piId)
	{
		SetTexture(piId, null);
	}
	/// <summary>
	/// Zeroes a vector array global recorded here, keeping its length. Does nothing when 
	/// piId was never set or is already all zero.
	/// </summary>
	public static void ClearVectorArray(int piId)
	{
		Vector4[] lOCached;
		bool lbAllZero;

		if (!msVectorArrays.TryGetValue(piId, out lOCached))
		{
			return;
		}
		lbAllZero = true;
		// Stops at the first non-zero entry. An empty array counts as all zero.
		for (int liAt = 0; lbAllZero && liAt < lOCached.Length; liAt++)
		{
			lbAllZero = fSame(lOCached[liAt], Vector4.zero);
		}
		if (lbAllZero)
		{
			return;
		}
		Array.Clear(lOCached, 0, lOCached.Length);
		// Writes the cached array, now zeroed, so the global keeps the length it was first set
		// with.
		Shader.SetGlobalVectorArray(piId, lOCached);
	}
	/// <summary>
	/// Drops every write recorded for piId, so the next setter call writes through 
	/// unconditionally.
	/// </summary>
	public static void Invalidate(int piId)
	{ 
		msFloats.Remove(piId);
		msVectors.Remove(piId);
		msTextures.Remove(piId);
		msVectorArrays.Remove(piId);
	}
	/// <summary>Drops every texture write recorded with pOTexture, so those globals write through again.</summary>
	public static void Invalidate(Texture pOTexture)
	{
		// ReferenceEquals lets a destroyed texture still be dropped from the cache, because
		// Unity's == would report it as null and return early.
		if (ReferenceEquals(pOTexture, null))
		{
			return;
		}
		msScratch.Clear();
		foreach (KeyValuePair<int, Texture> Item in msTextures)
		{
			if (ReferenceEquals(Item.Value, pOTexture))
			{
				msScratch.Add(Item.Key);
			}
		}
		foreach (int Id in msScratch)
		{
			msTextures.Remove(Id);
		}
	}
	/// <summary>Drops every recorded write, so every global writes through again.</summary>
	public static void InvalidateAll()
	{
		msFloats.Clear();
		msVectors.Clear();
		msTextures.Clear();
		msVectorArrays.Clear();
	}
	/// <summary>
	/// Appends a line for every global whose actual value on <see cref="Shader"/> 
	/// differs from what was recorded here, and returns how many there were. On a clean run 
	/// this returns 0: an output change that did not go through this class is exactly a stale 
	/// line. <see cref="UWShaderGlobalsDump"/> is the caller.
	/// </summary>
	public static int AppendStale(StringBuilder pOText)
	{
		int liStale;
		float ActualFloat;
		Vector4 ActualVector;
		Texture ActualTexture;
		Vector4[] ActualArray;
		bool ArraySame;

		liStale = 0;
		foreach (KeyValuePair<int, float> Item in msFloats)
		{
			ActualFloat = Shader.GetGlobalFloat(Item.Key);
			if (!fSame(ActualFloat, Item.Value))
			{
				// "R" formatting round-trips, so two floats that differ only in their last bit
				// print as different strings.
				liStale += fAppendStale(pOText, Item.Key, Item.Value.ToString("R"), ActualFloat.ToString("R"));
			}
		}
		foreach (KeyValuePair<int, Vector4> Item in msVectors)
		{
			ActualVector = Shader.GetGlobalVector(Item.Key);
			if (!fSame(ActualVector, Item.Value))
			{
				liStale += fAppendStale(pOText, Item.Key, Item.Value.ToString("R"), ActualVector.ToString("R"));
			}
		}
		foreach (KeyValuePair<int, Texture> Item in msTextures)
		{
			ActualTexture = Shader.GetGlobalTexture(Item.Key);
			if (ActualTexture != Item.Value)
			{
				liStale += fAppendStale(pOText, Item.Key, fTextureName(Item.Value), fTextureName(ActualTexture));
			}
		}
		foreach (KeyValuePair<int, Vector4[]> Item in msVectorArrays)
		{
			ActualArray = Shader.GetGlobalVectorArray(Item.Key);
			// The global that is read back may be longer than what was recorded. Only the recorded
			// prefix is compared.
			ArraySame = ActualArray != null && ActualArray.Length >= Item.Value.Length;
			for (int liAt = 0; ArraySame && liAt < Item.Value.Length; liAt++)
			{
				ArraySame = fSame(ActualArray[liAt], Item.Value[liAt]);
			}
			if (!ArraySame)
			{
				liStale += fAppendStale(pOText, Item.Key, "vectors[" + Item.Value.Length + "]", ActualArray != null ? "vectors[" + ActualArray.Length + "], other values" : "none");
			}
		}
		return liStale;
	}

	// -------------------------------------------- functions, private

	/// <summary>Drops every cached write, so the first setter call in a new play session writes through unconditionally.</summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void fResetCache()
	{
		InvalidateAll();
	}
	/// <summary>One line of a <see cref="AppendStale"/> report.</summary>
	private static int fAppendStale(StringBuilder pOText, int piId, string psCached, string psNow)
	{
		// An id that was not registered through UWShaderIds prints as its number.
		pOText.Append("stale in UWShaderGlobals: ").Append(UWShaderIds.GlobalName(piId) ?? piId.ToString()).Append(" cached ").Append(psCached).Append(", set ").Append(psNow).Append('\n');
		return 1;
	}
	/// <summary>A texture's quoted name, or none when nothing is bound.</summary>
	private static string fTextureName(Texture pOTexture)
	{
		return pOTexture == null ? "none" : "\"" + pOTexture.name + "\"";
	}
	/// <summary>Bit-exact float equality, so a write of 0 after a write of -0 still counts.</summary>
	private static bool fSame(float pfA, float pfB)
	{
		// Also makes a repeated NaN write count as the same value, which == never would.
		return BitConverter.SingleToInt32Bits(pfA) == BitConverter.SingleToInt32Bits(pfB);
	}
	private static bool fSame(Vector4 pOA, Vector4 pOB)
	{
		return fSame(pOA.x, pOB.x) && fSame(pOA.y, pOB.y) && fSame(pOA.z, pOB.z) && fSame(pOA.w, pOB.w);
	}
	/// <summary>Compares arrays of equal length.</summary>
	private static bool fSame(Vector4[] pOA, Vector4[] pOB)
	{
		for (int liAt = 0; liAt < pOA.Length; liAt++)
		{
			if (!fSame(pOA[liAt], pOB[liAt]))
			{
				return false;
			}
		}
		return true;
	}

}


/// <summary>
/// Dumps every named global this game declares, with what it is bound to, together with 
/// the level, camera, render settings, resource counts and the stale report of 
/// <see cref="UWShaderGlobals"/>, into one file in the user folder.
/// </summary>
public static class UWShaderGlobalsDump
{
	// -------------------------------------------- statics, private

	private static uint[] msCrcTable;

	// -------------------------------------------- functions, public

	/// <summary>
	/// Writes the dump and returns the file path, or null when nothing could be written.
	/// </summary>
	public static string Dump()
	{
		StringBuilder lOReport;
		List<string> Names;
		int liStale;

		lOReport = new StringBuilder();
		lOReport.Append("Underworld Revisited shader globals, ").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append('\n');
		fAppendWhere(lOReport);
		lOReport.Append('\n');
		Names = new List<string>(UWShaderIds.GlobalNames);
		// Ordinal sorting keeps the line order the same on every machine, whatever the culture.
		Names.Sort(StringComparer.Ordinal);
		foreach (string lsName in Names)
		{
			lOReport.Append(lsName).Append(" = ").Append(fDescribe(lsName)).Append('\n');
		}
		lOReport.Append('\n');
		fAppendResources(lOReport);
		// The stale report comes last, and its count is kept for the warning after the file is
		// written.
		liStale = UWShaderGlobals.AppendStale(lOReport);
		// Only writing the file is guarded. A failure logs a warning and returns null, and the
		// text built so far is discarded.
		try
		{
			string lsPath;

			lsPath = Path.Combine(UWUserFolder.Path, "shader-globals-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt");
			File.WriteAllText(lsPath, lOReport.ToString());
			Debug.Log("Shader globals written to " + lsPath);
			if (liStale > 0)
			{
				Debug.LogWarning(liStale + " shader globals differ from the cache of UWShaderGlobals, see " + lsPath);
			}
			if (UWScene.Interaction != null)
			{
				UWScene.Interaction.AddMessage("Shader globals written to " + Path.GetFileName(lsPath));
			}
			return lsPath;
		}
		catch (Exception StaticE)
		{
			Debug.LogWarning("Shader globals not written: " + StaticE.Message);
			return null;
		}
	}

	// -------------------------------------------- functions, private

	private static void fAppendWhere(StringBuilder pOText)
	{
		UWLevelLoader OALevels;
		Camera OACamera;

		OALevels = UWScene.LevelLoader;
		OACamera = Camera.main;
		// The level is shown one-based, so CurrentLevelIndex 0 prints "level = 1".
		pOText.Append("level = ").Append(OALevels != null ? (OALevels.CurrentLevelIndex + 1).ToString() : "none").Append('\n');
		if (OACamera != null)
		{
			Vector3 Pos;
			Vector3 Angles;
			UniversalAdditionalCameraData OACameraData;

			Pos = OACamera.transform.position;
			Angles = OACamera.transform.eulerAngles;
			pOText.Append("camera = ").Append(fVector(Pos)).Append(" angles ").Append(fVector(Angles)).Append('\n');
			OACameraData = OACamera.GetComponent<UniversalAdditionalCameraData>();
			if (OACameraData != null)
			{
				pOText.Append("camera flags = colour ").Append(OACameraData.requiresColorOption).Append(", depth ").Append(OACameraData.requiresDepthOption).Append(", post ").Append(OACameraData.renderPostProcessing).Append('\n');
			}
		}
		pOText.Append("render mode = ").Append(UnderworldRevisited.UWSettings.Instance != null ? UnderworldRevisited.UWSettings.Instance.RenderMode.ToString() : "?").Append(", detail ").Append(UWGraphicsDetail.CurrentLevel).Append(", palette active ").Append(UWRenderPathHost.IsPaletteApplied).Append('\n');
		pOText.Append("screen = ").Append(Screen.width).Append('x').Append(Screen.height).Append('\n');
	}
	/// <summary>Describes a global by what it reads back as: texture, vector array, float array, vector 
	/// or float. An unbound global reads back as a zero float.</summary>
	private static string fDescribe(string psName)
	{
		// The order of these checks decides the kind reported. A global bound as a texture is
		// never described as a number.
		Texture OATexture = Shader.GetGlobalTexture(psName);
		if (OATexture != null)
		{
			return fTexture(OATexture);
		}
		Vector4[] Vectors = Shader.GetGlobalVectorArray(psName);
		if (Vectors != null && Vectors.Length > 0)
		{
			int liNonZero = 0;
			System.Text.StringBuilder Sample = new System.Text.StringBuilder("vectors[" + Vectors.Length + "]");

			foreach (Vector4 Item in Vectors)
			{
				if (Item != Vector4.zero)
				{
					liNonZero++;
					// Every non-zero vector is counted, but only the first 8 are printed. For
					// example, 20 non-zero entries show 8 vectors and "(20 non-zero)".
					if (liNonZero <= 8)
					{
						Sample.Append(' ').Append(fVector(Item));
					}
				}
			}
			return Sample.Append(" (").Append(liNonZero).Append(" non-zero)").ToString();
		}
		float[] lfValues = Shader.GetGlobalFloatArray(psName);
		if (lfValues != null && lfValues.Length > 0)
		{
			return "floats[" + lfValues.Length + "] " + string.Join(" ", Array.ConvertAll(lfValues, delegate(float pfAt) { return pfAt.ToString("R"); }));
		}
		Vector4 Scalar = Shader.GetGlobalVector(psName);
		// x is ignored here, so a vector with only x set prints as a float of that x.
		if (Scalar.y != 0 || Scalar.z != 0 || Scalar.w != 0)
		{
			return "vector " + fVector(Scalar);
		}
		return "float " + Shader.GetGlobalFloat(psName).ToString("R");
	}
	private static string fTexture(Texture pOTexture)
	{
		StringBuilder OA;
		// Initialised to null because it is only assigned inside an else-if condition, and it is
		// read again for the checksum below.
		Texture2D OA2D = null;
		Texture3D OA3D;
		Texture2DArray OATexArray;
		RenderTexture OARenderTexture;

		OA = new StringBuilder();
		OA.Append(pOTexture.GetType().Name).Append(' ').Append(pOTexture.width).Append('x').Append(pOTexture.height);
		OA3D = pOTexture as Texture3D;
		if (OA3D != null)
		{
			OA.Append('x').Append(OA3D.depth).Append(' ').Append(OA3D.format);
		}
		else if ((OA2D = pOTexture as Texture2D) != null)
		{
			OA.Append(' ').Append(OA2D.format);
		}
		else if ((OATexArray = pOTexture as Texture2DArray) != null)
		{
			OA.Append(" slices ").Append(OATexArray.depth).Append(' ').Append(OATexArray.format);
		}
		else if ((OARenderTexture = pOTexture as RenderTexture) != null)
		{
			OA.Append(' ').Append(OARenderTexture.format);
		}
		OA.Append(" filter ").Append(pOTexture.filterMode).Append(" wrap ").Append(pOTexture.wrapMode);
		OA.Append(" \"").Append(pOTexture.name).Append('"');
		// Reading pixels can throw. The exception is noted in the line so the rest of the dump is
		// still written.
		try
		{
			if (OA2D != null && OA2D.isReadable)
			{
				OA.Append(" crc ").Append(fCrc32(OA2D.GetRawTextureData<byte>().ToArray()).ToString("X8"));
			}
			else if (OA3D != null && OA3D.isReadable)
			{
				// Only mip level 0 goes into the checksum.
				OA.Append(" crc ").Append(fCrc32(OA3D.GetPixelData<byte>(0).ToArray()).ToString("X8"));
			}
		}
		catch (Exception StaticE)
		{
			OA.Append(" (pixels not readable: ").Append(StaticE.GetType().Name).Append(')');
		}
		return OA.ToString();
	}
	private static void fAppendResources(StringBuilder pOText)
	{
		// FindObjectsOfTypeAll also counts loaded assets and hidden objects, not only those in the
		// open scenes.
		pOText.Append("textures = ").Append(Resources.FindObjectsOfTypeAll<Texture2D>().Length).Append('\n');
		pOText.Append("render textures = ").Append(Resources.FindObjectsOfTypeAll<RenderTexture>().Length).Append('\n');
		pOText.Append("meshes = ").Append(Resources.FindObjectsOfTypeAll<Mesh>().Length).Append('\n');
		pOText.Append("materials = ").Append(Resources.FindObjectsOfTypeAll<Material>().Length).Append('\n');
		pOText.Append("sprites = ").Append(Resources.FindObjectsOfTypeAll<Sprite>().Length).Append('\n');
	}
	private static string fVector(Vector4 pOVector)
	{
		return string.Format("({0:R}, {1:R}, {2:R}, {3:R})", pOVector.x, pOVector.y, pOVector.z, pOVector.w);
	}
	private static string fVector(Vector3 pOVector)
	{
		return string.Format("({0:R}, {1:R}, {2:R})", pOVector.x, pOVector.y, pOVector.z);
	}
	/// <summary>Reflected CRC-32 (zlib polynomial 0xEDB88320), table built on first use.</summary>
	private static uint fCrc32(byte[] pyBytes)
	{
		uint luCrc;

		if (msCrcTable == null)
		{
			msCrcTable = new uint[256];
			for (uint luEntry = 0; luEntry < 256; luEntry++)
			{
				uint Crc = luEntry;

				for (int J = 0; J < 8; J++)
				{
					Crc = (Crc & 1) != 0 ? 0xEDB88320 ^ (Crc >> 1) : Crc >> 1;
				}
				msCrcTable[luEntry] = Crc;
			}
		}
		// The register starts at all ones and is inverted at the end. For example, an empty input
		// returns 0, and the ASCII bytes "123456789" return CBF43926.
		luCrc = 0xFFFFFFFF;
		foreach (byte lyByte in pyBytes)
		{
			luCrc = msCrcTable[(luCrc ^ lyByte) & 0xFF] ^ (luCrc >> 8);
		}
		return luCrc ^ 0xFFFFFFFF;
	}

}
