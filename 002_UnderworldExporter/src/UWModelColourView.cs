using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;
using System;
using System.Collections.Generic;

/*  UWModelColourView.cs
 *  PURPOSE: Drives a 3D model's painted colour from colour integers read per key. When a key's colour changes, each register bound to that key has its UV1 row repointed at the new colour and its colour refreshed from palette 0 (through the light levels when the row carries a light value). The palette itself is never edited.
 */

/// <summary>The model repainter: holds the model's mesh, its register keys (in mesh palette order, -1 per register not painted), the palette data, and a colour reader.</summary>
public sealed class UWModelColourView : MonoBehaviour
{
	private Mesh          mOMesh;
	private int[]         maKeys;
	private List<Vector2> mOPaletteData;
	private List<Color32> mOColors;
	private DataImport    mOData;
	private Func<int, int> mOColourOf;

	/// <summary>The frame clock the colour properties live against: ~256 a second (Time.time seconds).</summary>
	public static long GameTime
	{
		get
		{
			// The cast truncates toward zero. Example: at Time.time 2.5 seconds this gives 640.
			return (long)(Time.time * 256f);
		}
	}

	/// <summary>Wires the repainter to its model: its mesh, the key per register, the palette row per register, the data, and the colour reader.</summary>
	public void Init(Mesh pOMesh, List<int> pOKeys, List<Vector2> pOPaletteData, DataImport pOData, Func<int, int> pOColourOf)
	{
		mOMesh        = pOMesh;
		maKeys        = pOKeys.ToArray();
		mOPaletteData = new List<Vector2>(pOPaletteData);
		mOColors      = new List<Color32>();
		// Colours are copied once here and edited in place on repaint. A mesh without vertex
		// colours leaves this list empty, and colour refresh is then skipped.
		mOMesh.GetColors(mOColors);
		mOData        = pOData;
		mOColourOf    = pOColourOf;
	}

	private readonly Dictionary<int, int> mOPainted = new Dictionary<int, int>();

	/// <summary>Repaints when any key's colour changed since the last frame. A key not yet painted (absent from the dictionary) is a definite repaint.</summary>
	private void Update()
	{
		if (mOMesh == null || maKeys == null || mOColourOf == null)
		{
			return;
		}
		bool lbRepaint = false;
		foreach (int liKey in maKeys)
		{
			// Negative keys mark registers that are never painted.
			if (liKey >= 0)
			{
				int liColour = mOColourOf(liKey);
				int liPainted;
				// An absent key counts as changed, so the first frame with any non-negative key
				// repaints.
				if (!this.mOPainted.TryGetValue(liKey, out liPainted) || liPainted != liColour)
				{
					// Every changed key is recorded before the single repaint, so one frame never
					// repaints twice.
					this.mOPainted[liKey] = liColour;
					lbRepaint = true;
				}
			}
		}
		if (lbRepaint)
		{
			this.fRepaint();
		}
	}

	/// <summary>Repoints each painted register's UV1 row at its current colour (keeping the row's light value), refreshes its colour from palette 0, then writes UVs and colours back to the mesh.</summary>
	private void fRepaint()
	{
		UWPalette loPalette = mOData != null ? mOData.Palettes.GetPalette(0) : null;
		// Stops at the shorter of the key array and the palette rows.
		for (int liIndex = 0; liIndex < maKeys.Length && liIndex < mOPaletteData.Count; liIndex++)
		{
			int liKey    = maKeys[liIndex];
			int liColour;
			if (liKey >= 0 && this.mOPainted.TryGetValue(liKey, out liColour) && liColour >= 0)
			{
				// The row's y holds light plus one. Example: y 4 gives light 3 and is rewritten as
				// (colour, 4); y 0 or 1 gives light 0 and is rewritten with y 1.
				int liLight = Mathf.Max(0, (int)mOPaletteData[liIndex].y - 1);
				mOPaletteData[liIndex] = new Vector2(liColour, liLight + 1);
				if (loPalette != null && liIndex < mOColors.Count)
				{
					// Light 0 reads the palette straight at the colour index; any other light goes
					// through the light-level remap first.
					int       liShade = liLight > 0 && mOData.LightLevels != null ? mOData.LightLevels.Remap(liLight, liColour) : liColour;
					UWColor32 loPost  = loPalette.GetUWColor(liShade);
					this.mOColors[liIndex] = new Color32(loPost.R, loPost.G, loPost.B, 255);
				}
			}
		}
		mOMesh.SetUVs(1, mOPaletteData);
		// Colours are written only when there is one per register.
		if (this.mOColors.Count == maKeys.Length)
		{
			mOMesh.SetColors(this.mOColors);
		}
	}
}
