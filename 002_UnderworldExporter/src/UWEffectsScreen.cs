using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

using UWDataImport;
using UWData = UWDataImport.UWData;
using UnderworldRevisited;

/// <summary>
/// The settings window for how the scene looks: switches, sliders and choices for the effects, with "All on" and
/// "All off" buttons that set every row at once. Changes are applied straight away and saved when the window closes.
/// </summary>
public sealed class UWEffectsScreen
{
	/// <summary>
	/// One row of this page: its label key, what kind of control it is, how far a slider runs, and how to read its
	/// value from the effect values and write it back.
	/// </summary>
	private class Row
	{
		public string LabelId;
		public KindEnum Kind;
		public float Min;
		public float Max;
		public Func<UWGraphicsDetail.EffectValues, float> Get;
		public Action<UWGraphicsDetail.EffectValues, float> Set;
		/// <summary>True where the row does nothing while palette colours are shown, so it is disabled then.</summary>
		public bool RemasteredOnly;
		/// <summary>
		/// The value "All on" gives this row (NaN, the default, takes it from the shipped values).
		/// </summary>
		public float AllOn = Single.NaN;
		/// <summary>The value "All off" gives this row (NaN, the default, takes it from the shipped values with effects off).</summary>
		public float AllOff = Single.NaN;
	}

	/// <summary>What kind of control a row is.</summary>
	private enum KindEnum
	{
		Toggle,
		Slider,
		Steps,
		Tonemapping,
		/// <summary>The colour of the grime along the walls.</summary>
		GrimeTone,
		/// <summary>The colour of the lights.</summary>
		LightTone,
		/// <summary>How the textures are drawn.</summary>
		TextureLook
	}

	private static readonly UWSliderColumns SliderColumns = new UWSliderColumns(
		0f, 200f, 210f, 300f, 0f, 80f, 80f);

	/// <summary>The columns of a row that offers one of several named choices.</summary>
	private static readonly UWChoiceColumns ChoiceColumns = new UWChoiceColumns(0f, 200f, 210f, 210f);
	/// <summary>
	/// Where the window's top left is; NaN until it is first placed, and kept from one opening to the next.
	/// </summary>
	private static Vector2 msOAt = new Vector2(Single.NaN, Single.NaN);

	/// <summary>How a slider's number is written.</summary>
	private static readonly Func<float, string> msWhole = (float pfValue) => Mathf.RoundToInt(pfValue).ToString();
	/// <summary>
	/// The invariant culture keeps a dot as the decimal mark in every locale.
	/// </summary>
	private static readonly Func<float, string> msTwoDecimals = (float pfValue) => pfValue.ToString("0.00", CultureInfo.InvariantCulture);
	private static readonly Func<float, string> msThreeDecimals = (float pfValue) => pfValue.ToString("0.000", CultureInfo.InvariantCulture);

	/// <summary>Every row's height and the distance from one row to the next.</summary>
	private const float RowHeight = 26f;
	private const float RowAdvance = 27f;

	/// <summary>
	/// The slider positions, out of 89, that <see cref="Describe"/> tries on every slider.
	/// </summary>
	private static readonly int[] DescribePixels = { 0, 1, 33, 44, 89 };
	/// <summary>
	/// True while the pointer's left button from the click that opened this screen is still held.
	/// </summary>
	private bool mbWaitRelease;
	/// <summary>The window's least width.</summary>
	private const float WindowWidth = 600f;
	/// <summary>The height of the title bar, by which the window is dragged.</summary>
	private const float TitleRow = 44f;
	/// <summary>Where the rows begin, below the window's top edge.</summary>
	private const float RowsTop = 50f;
	private const float BottomMargin = 16f;
	private const float MinHeight = 120f;
	/// <summary>The widest the "All on" and "All off" buttons get.</summary>
	private const float ButtonWidth = 70f;

	/// <summary>The rows of this screen as the page drawer draws them.</summary>
	private UWSetupPage mOPage;
	/// <summary>The language the page's words are in, so a change of that rebuilds them.</summary>
	private int miPageLanguage;
	/// <summary>How far the rows are scrolled.</summary>
	private UnityEngine.Vector2 mOScroll;

	public bool IsOpen { get; private set; }

	public UWEffectsScreen()
	{
		mORows = new List<Row>();
		// The rows act on whatever the custom values are at the time they are used.
		mFValues = () => UWGraphicsDetail.CustomValues;
		fAddToggle("effects.torch_and_fire_lights", v => v.TorchLights, (v, b) => v.TorchLights = b);
		fAddToggle("effects.torch_shadows", v => v.TorchShadows, (v, b) => v.TorchShadows = b);
		fAddRow("effects.shadow_brightness", KindEnum.Slider, 0f, 1f, v => v.ShadowBrightness, (v, f) => v.ShadowBrightness = f);
		// The setting is a whole number, so the slider's value is rounded.
		fAddRow("effects.shadows_at_once", KindEnum.Steps, 0f, 8f, v => v.MaxShadowLights, (v, f) => v.MaxShadowLights = Mathf.RoundToInt(f));
		fAddToggle("effects.lava_lights", v => v.LavaLights, (v, b) => v.LavaLights = b);
		fAddRow("effects.light_brightness", KindEnum.Slider, 0f, 3f, v => v.LightBrightness, (v, f) => v.LightBrightness = f);
		fAddRow("effects.relief", KindEnum.Slider, 0f, 4f, v => v.NormalStrength, (v, f) => v.NormalStrength = f);
		fAddRow("effects.shine", KindEnum.Slider, 0f, 2f, v => v.SpecularStrength, (v, f) => v.SpecularStrength = f);
		// This marks the row just added, so it must come straight after that row's fAddRow.
		mORows[mORows.Count - 1].RemasteredOnly = true;
		fAddRow("effects.wall_depth", KindEnum.Slider, 0f, 0.2f, v => v.ParallaxDepth, (v, f) => v.ParallaxDepth = f);
		fAddRow("effects.relief_shadows", KindEnum.Slider, 0f, 1f, v => v.SelfShadow, (v, f) => v.SelfShadow = f);
		fAddRow("effects.dark_joints", KindEnum.Slider, 0f, 1f, v => v.Cavity, (v, f) => v.Cavity = f);
		fAddRow("effects.lava_glow", KindEnum.Slider, 0f, 4f, v => v.EmissiveStrength, (v, f) => v.EmissiveStrength = f);
		fAddRow("effects.bloom", KindEnum.Slider, 0f, 3f, v => v.BloomIntensity, (v, f) => v.BloomIntensity = f);
		mORows[mORows.Count - 1].RemasteredOnly = true;
		fAddToggle("effects.ambient_occlusion", v => v.AmbientOcclusion, (v, b) => v.AmbientOcclusion = b);
		// The tonemapping enum is stored as 0 to 2, and the row's Max gives that many choices less
		// one.
		fAddRow("effects.tonemapping", KindEnum.Tonemapping, 0f, 2f, v => (float)v.Tonemapping, (v, f) => v.Tonemapping = (UnderworldRevisited.UWSettings.RemasterTonemappingEnum)Mathf.RoundToInt(f));
		mORows[mORows.Count - 1].RemasteredOnly = true;
		fAddRow("effects.sprite_glow", KindEnum.Slider, 0f, 3f, v => v.SpriteGlow, (v, f) => v.SpriteGlow = f);
		fAddRow("effects.fire_flicker", KindEnum.Slider, 0f, 0.8f, v => v.FireFlicker, (v, f) => v.FireFlicker = f);
		fAddRow("effects.sparks", KindEnum.Slider, 0f, 3f, v => v.FireSparks, (v, f) => v.FireSparks = f);
		fAddRow("effects.smoke", KindEnum.Slider, 0f, 1f, v => v.FireSmoke, (v, f) => v.FireSmoke = f);
		fAddRow("effects.dust", KindEnum.Slider, 0f, 3f, v => v.Dust, (v, f) => v.Dust = f);
		fAddRow("effects.ground_shadows", KindEnum.Slider, 0f, 1f, v => v.GroundShadow, (v, f) => v.GroundShadow = f);
		// Grime lives in the user settings, not the effect values. The setter rounds to halves, so
		// 2.3 gives 2.5.
		fAddRow("effects.grime_along_the_walls", KindEnum.Slider, 0f, 6f, v => UWUserSettings.PaletteGrime, (v, f) => UWUserSettings.PaletteGrime = Mathf.Round(f * 2f) / 2f);
		// The shipped values hold no grime to copy from, so both presets are set here.
		mORows[mORows.Count - 1].AllOn = 3f;
		mORows[mORows.Count - 1].AllOff = 0f;
		fAddRow("effects.grime_colour", KindEnum.GrimeTone, 0f, 3f, v => UWUserSettings.PaletteGrimeTone, (v, f) => UWUserSettings.PaletteGrimeTone = Mathf.RoundToInt(f));
		fAddRow("effects.ambient_light", KindEnum.Slider, 0f, 3f, v => UWUserSettings.AmbientLight, (v, f) => UWUserSettings.AmbientLight = f);
		fAddRow("effects.ice_relief", KindEnum.Slider, 0f, 1f, v => UWUserSettings.IceRelief, (v, f) => UWUserSettings.IceRelief = f);
		// This goes through fSetTextureLook so a loaded level redraws with the new look.
		fAddRow("effects.textures", KindEnum.TextureLook, 0f, 2f, v => (int)UWUserSettings.TextureLook, (v, f) => fSetTextureLook(Mathf.RoundToInt(f)));
		mORows[mORows.Count - 1].RemasteredOnly = true;
		fAddRow("effects.light_colour", KindEnum.LightTone, 0f, 2f, v => UWUserSettings.LightTone, (v, f) => UWUserSettings.LightTone = Mathf.RoundToInt(f));
		mORows[mORows.Count - 1].RemasteredOnly = true;

		mOPage = fBuildPage();
		// Draw compares against this to know when the language has changed.
		miPageLanguage = UWData.UWText.LanguageVersion;
	}

	private readonly List<Row> mORows;
	/// <summary>The values the rows read and write; may give null.</summary>
	private Func<UWGraphicsDetail.EffectValues> mFValues;

	/// <summary>Sets the texture look and has the loaded level, if any, apply it.</summary>
	private static void fSetTextureLook(int piLook)
	{
		UWUserSettings.TextureLook = UWData.UWTextureLook.Of(piLook);
		// With no level loaded, the choice is only stored.
		if (UWScene.LevelLoader != null)
		{
			UWScene.LevelLoader.ApplyTextureLook();
		}
	}

	private void fAddRow(string psLabelId, KindEnum peKind, float pfMin, float pfMax,
		Func<UWGraphicsDetail.EffectValues, float> pOGet, Action<UWGraphicsDetail.EffectValues, float> pOSet)
	{
		mORows.Add(new Row
		{
			LabelId = psLabelId,
			Kind = peKind,
			Min = pfMin,
			Max = pfMax,
			Get = pOGet,
			Set = pOSet
		});
	}

	private void fAddToggle(string psLabelId,
		Func<UWGraphicsDetail.EffectValues, bool> pOGet, Action<UWGraphicsDetail.EffectValues, bool> pOSet)
	{
		fAddRow(psLabelId, KindEnum.Toggle, 0f, 1f,
			(UWGraphicsDetail.EffectValues v) => pOGet(v) ? 1f : 0f,
			(UWGraphicsDetail.EffectValues v, float f) => pOSet(v, f >= 0.5f));
	}

	/// <summary>
	/// Builds the page's rows from this screen's rows: switches, choice rows and sliders, each reading and writing
	/// the current values.
	/// </summary>
	private UWSetupPage fBuildPage()
	{
		var oPage = new UWSetupPage("effects");
		foreach (Row oRow in mORows)
		{
			// The lambdas below capture this local, so each page row keeps reading and writing its
			// own Row.
			Row oThis = oRow;
			var oRowEntry = new UWSetupRow
			{
				Id = "effects.row",
				Text = UWData.UWText.T(oRow.LabelId),
				Height = RowHeight,
				Advance = RowAdvance,
				OnChange = fChanged
			};
			if (oRow.RemasteredOnly)
			{
				oRowEntry.EnabledWhen = () => UWGraphicsDetail.Mode != UWGraphicsDetail.ModeEnum.PaletteColours;
			}

			switch (oRow.Kind)
			{
				case KindEnum.Toggle:
					oRowEntry.Kind = UWSetupRow.KindEnum.Toggle;
					oRowEntry.GetOn = () => oThis.Get(mFValues()) >= 0.5f;
					oRowEntry.SetOn = (pbOn) => oThis.Set(mFValues(), pbOn ? 1f : 0f);
					break;
				case KindEnum.Tonemapping:
				case KindEnum.GrimeTone:
				case KindEnum.LightTone:
				case KindEnum.TextureLook:
					oRowEntry.Kind = UWSetupRow.KindEnum.ChoiceRow;
					oRowEntry.ChoiceColumns = ChoiceColumns;
					// A choice row offers the whole numbers 0 to Max, so a Max of 3 gives four
					// choices. This assumes its Min is 0.
					oRowEntry.Choices = new string[(int)oRow.Max + 1];
					for (int i = 0; i < oRowEntry.Choices.Length; i++)
					{
						oRowEntry.Choices[i] = fValueText(oRow, i);
					}
					oRowEntry.GetIndex = () => Mathf.RoundToInt(oThis.Get(mFValues()));
					oRowEntry.Choose = (piValue) => oThis.Set(mFValues(), piValue);
					break;
				default:
					oRowEntry.Kind = UWSetupRow.KindEnum.Slider;
					oRowEntry.SliderColumns = SliderColumns;
					oRowEntry.Min = oRow.Min;
					oRowEntry.Max = oRow.Max;
					// Steps move by whole numbers, rows with preset values by halves, the rest freely.
					oRowEntry.Step = oRow.Kind == KindEnum.Steps ? 1f : Single.IsNaN(oRow.AllOn) ? 0f : 0.5f;
					// Ranges below 0.5 show three decimals, so wall depth reads 0.125. Every other
					// slider shows two.
					oRowEntry.FormatWith = oRow.Kind == KindEnum.Steps ? msWhole : oRow.Max < 0.5f ? msThreeDecimals : msTwoDecimals;
					oRowEntry.Get = () => oThis.Get(mFValues());
					oRowEntry.Set = (pfValue) => oThis.Set(mFValues(), pfValue);
					break;
			}

			oPage.Add(oRowEntry);
		}

		return oPage;
	}

	/// <summary>Applies any change of this page straight away.</summary>
	private static void fChanged()
	{
		UWGraphicsDetail.ApplyCustom();
	}

	/// <summary>The text a row shows for one of its values.</summary>
	private static string fValueText(Row pORow, float pfValue)
	{
		switch (pORow.Kind)
		{
			case KindEnum.Toggle:
				return pfValue >= 0.5f ? UWData.UWText.T("effects.on") : UWData.UWText.T("effects.off");
			case KindEnum.Tonemapping:
				return fTonemappingName(Mathf.RoundToInt(pfValue));
			case KindEnum.GrimeTone:
				return fToneName(Mathf.RoundToInt(pfValue));
			case KindEnum.LightTone:
				return fLightToneName(Mathf.RoundToInt(pfValue));
			case KindEnum.TextureLook:
				return fTextureLookName(Mathf.RoundToInt(pfValue));
			case KindEnum.Steps:
				return msWhole(pfValue);
			default:
				return pORow.Max < 0.5f ? msThreeDecimals(pfValue) : msTwoDecimals(pfValue);
		}
	}

	/// <summary>The name of a grime colour.</summary>
	private static string fToneName(int piValue)
	{
		switch (piValue)
		{
			case 1:
				return UWData.UWText.T("effects.tone.dirt");
			case 2:
				return UWData.UWText.T("effects.tone.moss");
			case 3:
				return UWData.UWText.T("effects.tone.soot");
			default:
				return UWData.UWText.T("effects.tone.none");
		}
	}

	private static string fLightToneName(int piValue)
	{
		switch (piValue)
		{
			case 1:
				return UWData.UWText.T("effects.light.cool");
			case 2:
				return UWData.UWText.T("effects.light.white");
			default:
				return UWData.UWText.T("effects.light.warm");
		}
	}

	private static string fTextureLookName(int piValue)
	{
		switch (UWData.UWTextureLook.Of(piValue))
		{
			case UWData.UWTextureLookEnum.Smooth:
				return UWData.UWText.T("effects.textures.smooth");
			case UWData.UWTextureLookEnum.Xbr:
				return UWData.UWText.T("effects.textures.xbr");
			default:
				return UWData.UWText.T("effects.textures.pixels");
		}
	}

	private static string fTonemappingName(int piValue)
	{
		switch ((UnderworldRevisited.UWSettings.RemasterTonemappingEnum)piValue)
		{
			case UnderworldRevisited.UWSettings.RemasterTonemappingEnum.Neutral:
				return UWData.UWText.T("effects.tonemapping.neutral");
			case UnderworldRevisited.UWSettings.RemasterTonemappingEnum.Aces:
				return "ACES";
			default:
				return UWData.UWText.T("effects.tonemapping.off");
		}
	}

	/// <summary>
	/// "All on" and "All off": each row takes its own preset value where it has one, otherwise the shipped value
	/// ("All on") or the shipped values with the effects off ("All off"); the colour and texture choices are left alone.
	/// </summary>
	private void fAll(bool pbOn, UWGraphicsDetail.EffectValues pOValues, UWGraphicsDetail.EffectValues pOShipped)
	{
		// The value each row takes is read from here: the shipped values themselves for All on,
		// their effects-off form for All off.
		UWGraphicsDetail.EffectValues oOff = pbOn ? pOShipped : pOShipped.AllOff();
		foreach (Row oRow in mORows)
		{
			var fAim = pbOn ? oRow.AllOn : oRow.AllOff;
			// NaN means the row has no preset of its own.
			if (!Single.IsNaN(fAim))
			{
				oRow.Set(pOValues, fAim);
			}
			else if (
				oRow.Kind != KindEnum.GrimeTone &&
				oRow.Kind != KindEnum.LightTone &&
				oRow.Kind != KindEnum.TextureLook)
			{
				// Tonemapping is not excluded here, so it follows the shipped values.
				oRow.Set(pOValues, oRow.Get(oOff));
			}
		}
	}

	public void Open()
	{
		// The scroll resets only when opening from closed; opening again while already open keeps
		// it.
		if (!IsOpen)
		{
			mOScroll = Vector2.zero;
		}
		IsOpen = true;
		// The click that opened the window must not also press a row.
		mbWaitRelease = true;
	}

	public void Close()
	{
		// Closing an already closed window does not save again.
		if (!IsOpen)
		{
			return;
		}
		IsOpen = false;
		UWGraphicsDetail.Save();
		UWUserSettings.Save();
	}

	/// <summary>
	/// Draws the window; true when the player has pressed Done.
	/// </summary>
	public bool Draw(UWKitRows pORows, UWSetupPageDrawer pOPages, float pfScreenWidth, float pfTop)
	{
		// The left button may still be held from the click that opened this screen; the rows ignore the pointer
		// until it is let go.
		if (mbWaitRelease && !UWPointer.LeftHeld && !UWPointer.LeftReleased)
		{
			// A release in this same frame still counts as part of the opening click, so the wait
			// ends only on a later frame.
			mbWaitRelease = false;
		}
		pORows.PointerWithheld = mbWaitRelease;

		// Labels and choice texts are read when the page is built, so a change of language
		// rebuilds it.
		if (miPageLanguage != UWData.UWText.LanguageVersion)
		{
			miPageLanguage = UWData.UWText.LanguageVersion;
			mOPage = fBuildPage();
		}

		// When there are no values, only the title and Done are drawn.
		UWGraphicsDetail.EffectValues oValues = mFValues();

		string sTitle = UWData.UWText.T(UWGraphicsDetail.Mode == UWGraphicsDetail.ModeEnum.PaletteColours ? "effects.title.colours" : "effects.title");
		string sAll = UWData.UWText.T("effects.all");
		string sOnWord = UWData.UWText.T("effects.on");
		string sOffWord = UWData.UWText.T("effects.off");
		string sDone = UWData.UWText.T("setup.done");

		float fTitleWidth = pORows.TextWidth(sTitle, UWRowInfoEnum.Heading);
		float fAllWidth = pORows.LabelWidth(sAll);
		float fOnWidth = pORows.FitWidth(sOnWord, ButtonWidth);
		float fOffWidth = pORows.FitWidth(sOffWord, ButtonWidth);
		float fDoneWidth = pORows.FitWidth(sDone, 110f);
		// The title bar needs its text and buttons plus the fixed gaps, which add up to 104.
		float fTitleRow = 20f + fTitleWidth + 30f + fAllWidth + 8f + fOnWidth + 6f + fOffWidth + 20f + fDoneWidth + 20f;

		// At least the usual window width, wide enough for the rows and the title bar, and never wider than the screen.
		float fWidth = Mathf.Min(Mathf.Max(WindowWidth, Mathf.Max(
			pOPages.InnerNeeded(mOPage) + 56f, fTitleRow)), pfScreenWidth - 40f);

		float fContentHeight = fContentHeightOf();
		float fHeight = RowsTop + fContentHeight + BottomMargin;

		// The window is first placed centred, just below the top; after that it stays where the player dragged it.
		if (float.IsNaN(msOAt.x))
		{
			msOAt = new Vector2((pfScreenWidth - fWidth) / 2f, pfTop + 8f);
		}

		// The x range keeps the whole width on screen: a 1280 screen and a 600 window allow x from
		// 0 to 680. y runs from pfTop to at least pfTop.
		Vector2 oMax = new Vector2(Mathf.Max(0f, pfScreenWidth - fWidth), Mathf.Max(pfTop, 592f));
		// The position is clamped again every frame, so a smaller screen or a wider window never
		// leaves it off screen.
		msOAt = new Vector2(Mathf.Clamp(msOAt.x, 0f, oMax.x), Mathf.Clamp(msOAt.y, pfTop, oMax.y));

		// The buttons are laid out right to left from the window's right edge, with Done last on
		// the right.
		float fDoneX = fWidth - 20f - fDoneWidth;
		float fOffX = fDoneX - 20f - fOffWidth;
		float fOnX = fOffX - 6f - fOnWidth;
		float fLabelX = fOnX - 8f - fAllWidth;

		// The title bar left of the buttons drags the window.
		msOAt = pORows.Drag(
			new Rect(msOAt.x, msOAt.y, Mathf.Max(0f, fLabelX - 10f), TitleRow),
			msOAt, new Vector2(0f, pfTop), oMax);

		// The least height is 120 and the bottom edge is at most 712. The y limit of 592 in oMax
		// is 712 less 120, so the least height always fits.
		float fHeightShown = Mathf.Clamp(fHeight, MinHeight, 712f - msOAt.y);

		Rect oRect = new Rect(msOAt.x, msOAt.y, fWidth, fHeightShown);

		float fRowY = oRect.y + 14f;
		bool bDone = false;

		pORows.Frame(oRect);

		pORows.Title(new Rect(oRect.x + 20f, fRowY, fTitleWidth + 10f, RowHeight), sTitle);

		if (oValues != null)
		{
			pORows.Label(
				new Rect(oRect.x + fLabelX, fRowY, fAllWidth + 4f, RowHeight),
				sAll);
			if (pORows.Action(new Rect(oRect.x + fOnX, fRowY - 2f, fOnWidth, 30f), sOnWord))
			{
				fPressAll(true, oValues);
			}
			if (pORows.Action(new Rect(oRect.x + fOffX, fRowY - 2f, fOffWidth, 30f), sOffWord))
			{
				fPressAll(false, oValues);
			}
		}

		if (pORows.Action(new Rect(oRect.x + fDoneX, fRowY - 2f, fDoneWidth, 30f), sDone))
		{
			bDone = true;
		}

		if (oValues != null)
		{
			Rect oListRect = new Rect(oRect.x, oRect.y + RowsTop, oRect.width,
				oRect.height - RowsTop - BottomMargin);
			mOScroll = pORows.BeginScroll(oListRect, mOScroll,
				new Rect(0f, 0f, oListRect.width - 20f, Mathf.Max(oListRect.height, fContentHeight)));
			// The 56 taken off matches the 56 added to the page's needed width above.
			pOPages.Draw(mOPage, 20f, 0f, oRect.width - 56f);
			pORows.EndScroll();
		}
		// Withholding the pointer applies only while these rows draw, so it is cleared before
		// returning.
		pORows.PointerWithheld = false;
		return bDone;
	}

	/// <summary>The rows' total height.</summary>
	private float fContentHeightOf()
	{
		float fContent = 0f;
		foreach (UWSetupRow oEntry in mOPage.Rows)
		{
			fContent += oEntry.Advance;
		}
		return fContent;
	}

	private void fPressAll(bool pbOn, UWGraphicsDetail.EffectValues pOValues)
	{
		UWGraphicsDetail.EffectValues oShipped = UWGraphicsDetail.ShippedValues;
		// Without shipped values there is nothing to take rows from, so the press does nothing.
		if (oShipped == null)
		{
			return;
		}
		fAll(pbOn, pOValues, oShipped);
		// The change is applied once, after every row is set.
		fChanged();
	}

	/// <summary>
	/// A text report of this screen: every row's words, kind and range, what each of its settings changes when tried
	/// on a copy of the shipped values, and what "All on" and "All off" change.
	/// </summary>
	public static string Describe(UWGraphicsDetail.EffectValues pOShipped)
	{
		// A fresh screen whose page rows call mFValues at use time, so replacing the field below
		// makes every row read and write oValues instead of the custom values.
		var oScreen = new UWEffectsScreen();
		var oText = new StringBuilder();
		// The user settings the rows write are kept here and put back once the report is done.
		var fKeptGrime = UWUserSettings.PaletteGrime;
		var fKeptAmbient = UWUserSettings.AmbientLight;
		var fKeptIce = UWUserSettings.IceRelief;

		UWGraphicsDetail.EffectValues oValues = null;
		// Rows backed by the user settings (grime, grime colour, ambient light, ice relief,
		// textures, light colour) ignore the values given and write the real user settings even
		// here.
		oScreen.mFValues = () => oValues;

		for (int i = 0; i < oScreen.mORows.Count; i++)
		{
			Row oRow = oScreen.mORows[i];
			// The page has one entry per row, in the same order, so the same index pairs them.
			UWSetupRow oEntry = oScreen.mOPage.Rows[i];
			// Every row starts from its own fresh copy of the shipped values, so one row's report
			// does not carry into the next.
			oValues = pOShipped.Copy();

			oText.Append(oEntry.Text)
				.Append(" | ").Append(fKindName(oEntry))
				.Append(" | ")
				.Append(fNumber(oEntry.Kind == UWSetupRow.KindEnum.Slider ? oEntry.Min : 0f))
				.Append(" to ")
				.Append(fNumber(oEntry.Kind == UWSetupRow.KindEnum.Slider
					? oEntry.Max
					: (oEntry.Kind == UWSetupRow.KindEnum.Toggle ? 1f : oEntry.Choices.Length - 1)))
				.Append('\n');

			switch (oEntry.Kind)
			{
				case UWSetupRow.KindEnum.Toggle:
					// Two presses flip the switch and flip it back.
					for (int i2 = 0; i2 < 2; i2++)
					{
						string sBefore = DescribeValues(oValues);
						oEntry.SetOn(!oEntry.GetOn());
						oEntry.OnChange();
						fDescribeChange(oText, "  press", sBefore, oValues, fValueText(oRow, oEntry.GetOn() ? 1f : 0f));
					}
					break;
				case UWSetupRow.KindEnum.Slider:
					// The slider at a few positions out of 89, rounded to its step as the slider does.
					foreach (int iPixel in DescribePixels)
					{
						string sBefore = DescribeValues(oValues);
						float fWas = oEntry.Get();
						// A bar position turned into a value as the slider would. For example,
						// 44/89 on a 0 to 3 row gives about 1.483, and a step of 0.5 rounds that
						// to 1.5.
						float fCall = oEntry.Min + iPixel / 89f * (oEntry.Max - oEntry.Min);
						if (oEntry.Step > 0f)
						{
							fCall = Mathf.Round(fCall / oEntry.Step) * oEntry.Step;
						}
						// The value is set only when its shown text would change, matching what
						// the page drawer does.
						if (UWSetupPageDrawer.IsChanged(oEntry.Format, fWas, fCall))
						{
							oEntry.Set(fCall);
							oEntry.OnChange();
						}
						fDescribeChange(oText, "  bar " + iPixel + "/89", sBefore, oValues,
							oEntry.FormatWith(oEntry.Get()));
					}
					break;
				default:
					for (int i2 = 0; i2 < oEntry.Choices.Length; i2++)
					{
						string sBefore = DescribeValues(oValues);
						// Each press moves to the next choice and wraps, so after Length presses
						// the row is back where it began.
						oEntry.Choose((oEntry.GetIndex() + 1) % oEntry.Choices.Length);
						oEntry.OnChange();
						fDescribeChange(oText, "  press", sBefore, oValues, oEntry.Choices[oEntry.GetIndex()]);
					}
					break;
			}
		}

		foreach (bool bOn in new[] {true, false})
		{
			// All on starts from the effects-off values with two fields moved, and All off starts
			// from the shipped values, so each shows what it changes.
			oValues = bOn ? pOShipped.AllOff() : pOShipped.Copy();
			if (bOn)
			{
				oValues.MaxShadowLights = 1;
				oValues.LightBrightness = 2.5f;
			}
			string sBefore = DescribeValues(oValues);
			oScreen.fAll(bOn, oValues, pOShipped);
			fDescribeChange(oText, bOn ? "All on" : "All off", sBefore, oValues, null);
		}

		UWUserSettings.PaletteGrime = fKeptGrime;
		UWUserSettings.AmbientLight = fKeptAmbient;
		UWUserSettings.IceRelief = fKeptIce;
		fChanged();

		return oText.ToString();
	}

	/// <summary>The kind of a row, for the report.</summary>
	private static string fKindName(UWSetupRow pORow)
	{
		switch (pORow.Kind)
		{
			case UWSetupRow.KindEnum.Toggle:
				return "switch";
			case UWSetupRow.KindEnum.Slider:
				// Only a step of exactly 1 is reported as whole steps.
				return pORow.Step == 1f ? "whole steps" : "slider";
			default:
				return "choices";
		}
	}

	private static string fNumber(float pfValue)
	{
		// Up to six decimals with trailing zeros dropped, so 0.5 gives "0.5" and 2 gives "2".
		return pfValue.ToString("0.######", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Every field of the effect values, read by reflection, and the user settings the rows change, as name=value
	/// pairs separated by semicolons.
	/// </summary>
	private static string DescribeValues(UWGraphicsDetail.EffectValues pOValues)
	{
		var oText = new StringBuilder();
		// Only public fields are listed. The before and after strings come from the same call, so
		// their order matches.
		foreach (FieldInfo oField in typeof(UWGraphicsDetail.EffectValues).GetFields())
		{
			object oValue = oField.GetValue(pOValues);
			oText.Append(oField.Name).Append('=');
			// Floats go through fNumber so the text does not depend on the locale.
			oText.Append(oValue is float ? fNumber((float)oValue) : oValue.ToString());
			oText.Append(';');
		}
		oText.Append("PaletteGrime=").Append(fNumber(UWUserSettings.PaletteGrime)).Append(';');
		oText.Append("PaletteGrimeTone=").Append(UWUserSettings.PaletteGrimeTone).Append(';');
		oText.Append("AmbientLight=").Append(fNumber(UWUserSettings.AmbientLight)).Append(';');
		oText.Append("LightTone=").Append(UWUserSettings.LightTone).Append(';');
		return oText.ToString();
	}

	/// <summary>
	/// One step of the report: which values changed from <paramref name="psBefore"/>, and what the row shows.
	/// <paramref name="psShown"/> is the row's text, or null where there is none to show.
	/// </summary>
	private static void fDescribeChange(StringBuilder pOText, string psWhat, string psBefore,
		UWGraphicsDetail.EffectValues pOValues, string psShown)
	{
		string[] asBefore = psBefore.Split(';');
		string[] asAfter = DescribeValues(pOValues).Split(';');

		var oMoved = new List<string>();
		// Entries are compared by position. The trailing ';' leaves an empty last entry on both
		// sides, which always matches.
		for (int i = 0; i < asAfter.Length && i < asBefore.Length; i++)
		{
			if (asAfter[i] != asBefore[i])
			{
				oMoved.Add(asAfter[i]);
			}
		}
		pOText.Append(psWhat).Append(" -> ").Append(oMoved.Count == 0 ? "no change" : String.Join(", ", oMoved));
		if (psShown != null)
		{
			pOText.Append(" | shows \"").Append(psShown).Append('\"');
		}
		pOText.Append('\n');
	}
}
