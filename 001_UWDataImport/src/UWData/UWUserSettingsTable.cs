/*
 * Builds one static table of preference definitions over UWUserData. Each field pairs a key with a
 * getter and setter lambda, a value kind, a normalization rule with its bounds, fallback or choice
 * list, and, through the factories, a store (User or Layout). Field initializers create the
 * definitions in text order, and All then gathers them. The static constructor afterwards
 * decorates those same objects with label, hint and choice text ids, display formats, and
 * EnabledWhen/VisibleWhen predicates that read other settings. Callers reach definitions through
 * the named fields, All, InStore or Find, and use ReadSwitch, WriteSwitch and SwitchIndex for
 * on/off values so they need not know whether a switch is stored as a bool or an int.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
	public static class UWUserSettingsTable
	{
		/// <summary>
		/// Shared choice ids for the two outline switches. Index 0 is "off" and index 1 is "on",
		/// which lines up with SwitchIndex returning 0 for an uninverted false and 1 for true.
		/// </summary>
		private static readonly string[] msOffOn = new[] { "off", "on" };
		/// <summary>
		/// Choice ids shared by the three motion-effect modes. Index 2 is "smooth", which is the
		/// value fMode's VisibleWhen tests for. The factory fMode's fallback of 1 lands on
		/// "original".
		/// </summary>
		private static readonly string[] msModes = new[] { "off", "original", "smooth" };

		/// <summary>
		/// Mouse-look speed runs 0.05..2.00 in 0.05 steps. The same step is reused by
		/// StickLookSpeed and PointerSpeed, which have their own bounds below.
		/// </summary>
		public const float MinMouseLookSpeed = 0.05f;
		public const float MaxMouseLookSpeed = 2.00f;
		public const float MouseLookSpeedStep = 0.05f;
		/// <summary>
		/// Pointer speed bounds 0.25..4.00, used only by PointerSpeed together with
		/// MouseLookSpeedStep.
		/// </summary>
		public const float MinPointerSpeed = 0.25f;
		public const float MaxPointerSpeed = 4.00f;
		/// <summary>
		/// Stick look speed bounds 0.25..2.00, used by StickLookSpeed.
		/// </summary>
		public const float MinStickLookSpeed = 0.25f;
		public const float MaxStickLookSpeed = 2.00f;
		/// <summary>
		/// Upper clamp for both stick deadzones, whose lower bound is 0. The 0.01 step is also
		/// borrowed as EasyMovementInterval's step.
		/// </summary>
		public const float MaxStickDeadzone = 0.50f;
		public const float StickDeadzoneStep = 0.01f;
		/// <summary>
		/// Lower bound for every strength built by fStrength, which clamps to 0.1..1 in 0.05 steps.
		/// EasyMovementInterval also takes it as its Min.
		/// </summary>
		public const float MinHeadBobStrength = 0.1f;
		public const float HeadBobStrengthStep = 0.05f;
		/// <summary>
		/// Step for both volume sliders, which clamp to 0..1, giving 21 positions from 0 to 1.
		/// </summary>
		public const float VolumeStep = 0.05f;
		/// <summary>
		/// Upper clamp of MusicDevice, so values 0..2 map onto the three choice ids adlib, gm and
		/// mt32.
		/// </summary>
		public const int MaxMusicDevice = 2;
		/// <summary>
		/// With a minimum of 0 this allows two values, matching the two choice ids "plain" and
		/// "stone" attached to WindowTheme.
		/// </summary>
		public const int MaxWindowTheme = 1;
		/// <summary>
		/// Likewise two values, matching "gradient" and "clouds" on WindowBackground.
		/// </summary>
		public const int MaxWindowBackground = 1;

		/// <summary>
		/// Must stay above OriginalFrameTicks. Static initializers run in text order, so if this
		/// were declared below, fTicks would receive null as its choice list. The labels in
		/// fDescribeMotion are derived from this array in the same index order.
		/// </summary>
		public static readonly int[] OriginalFrameChoices = new[] { 4, 8, 12, 16 };
		/// <summary>
		/// Shared by SmoothRampTicks and ModernRampTicks. The order 16, 8, 4, 0 matches the literal
		/// choice ids "16", "8", "4", "0", so choice index i names the value at index i.
		/// </summary>
		public static readonly int[] SmoothRampChoices = new[] { 16, 8, 4, 0 };
		/// <summary>
		/// 8 appears in both tick lists, so snapping an off-list value always lands on a listed
		/// choice in either list.
		/// </summary>
		public const int TicksFallback = 8;
		/// <summary>
		/// Unset marker given to InterfacePreset, TextureLook, ControlScheme and DisplayMode. The
		/// first two also supply a WhenUnset computation.
		/// </summary>
		public const int NotChosen = -1;

		/// <summary>
		/// Both install paths use the text factory with NullIsEmpty and the User store.
		/// GogInstallPathUw2 is placed last in All rather than beside this one, so All and InStore
		/// list it at the end.
		/// </summary>
		public static readonly UWTextSettingDef GogInstallPath = fText(
			"GogInstallPath", d => d.GogInstallPath, (d, v) => d.GogInstallPath = v,
			UWSettingNormalize.NullIsEmpty, UWSettingStore.User);
		public static readonly UWTextSettingDef GogInstallPathUw2 = fText(
			"GogInstallPathUw2", d => d.GogInstallPathUw2, (d, v) => d.GogInstallPathUw2 = v,
			UWSettingNormalize.NullIsEmpty, UWSettingStore.User);

		//	User-defined key rebindings, a list.
		public static readonly UWListSettingDef KeyBindings = new UWListSettingDef(
			"KeyBindings", d => d.KeyBindings, (d, v) => d.KeyBindings = v)
				{ Normalize = UWSettingNormalize.NullIsNewList };

		//	Colour-deficiency assist (mode 0 off, 1 red, 2 green, 3 blue) and the
		//	filter's three knobs.
		public static readonly UWIntSettingDef ColourMode = fInt(
			"ColourMode", UWSettingKind.Choice, d => d.ColourMode, (d, v) => d.ColourMode = v, UWSettingStore.User);
		/// <summary>
		/// The colour filter knobs go through fFloat, which sets no Normalize and no Store, so
		/// these defs keep the type's own defaults. fDescribeSetup later gives each the TwoDecimals
		/// format.
		/// </summary>
		public static readonly UWFloatSettingDef ColourStrength = fFloat(
			"ColourStrength", d => d.ColourStrength, (d, v) => d.ColourStrength = v);
		public static readonly UWFloatSettingDef ColourBrightness = fFloat(
			"ColourBrightness", d => d.ColourBrightness, (d, v) => d.ColourBrightness = v);
		public static readonly UWFloatSettingDef ColourContrast = fFloat(
			"ColourContrast", d => d.ColourContrast, (d, v) => d.ColourContrast = v);
		public static readonly UWBoolSettingDef MarkPoison = fBool(
			"MarkPoison", d => d.MarkPoison, (d, v) => d.MarkPoison = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef ManualAttributes = fBool(
			"ManualAttributes", d => d.ManualAttributes, (d, v) => d.ManualAttributes = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef FixOriginalBugs = fBool(
			"FixOriginalBugs", d => d.FixOriginalBugs, (d, v) => d.FixOriginalBugs = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef RemoveExploits = fBool(
			"RemoveExploits", d => d.RemoveExploits, (d, v) => d.RemoveExploits = v, UWSettingStore.User);
		/// <summary>
		/// Three-way choice limited to 0..2 with fallback 0. fDescribeSetup names the values off,
		/// learned and all. No Store is passed, so the type default applies.
		/// </summary>
		public static readonly UWIntSettingDef LizardWords = new UWIntSettingDef(
			"LizardWords", UWSettingKind.Choice, d => d.LizardWords, (d, v) => d.LizardWords = v)
				{ Normalize = UWSettingNormalize.InRangeOrFallback, Min = 0, Max = 2, Fallback = 0 };
		public static readonly UWBoolSettingDef ModernFont = fBool(
			"ModernFont", d => d.ModernFont, (d, v) => d.ModernFont = v, UWSettingStore.User);
		public static readonly UWTextSettingDef ModernFontLanguage = fText(
			"ModernFontLanguage", d => d.ModernFontLanguage, (d, v) => d.ModernFontLanguage = v,
			UWSettingNormalize.None, UWSettingStore.User);
		/// <summary>
		/// Same 0..2, fallback 0 shape as LizardWords. Its choice ids are off, highest and fixed.
		/// </summary>
		public static readonly UWIntSettingDef SkillRaises = new UWIntSettingDef(
			"SkillRaises", UWSettingKind.Choice, d => d.SkillRaises, (d, v) => d.SkillRaises = v)
				{ Normalize = UWSettingNormalize.InRangeOrFallback, Min = 0, Max = 2, Fallback = 0 };
		/// <summary>
		/// Same 0..2, fallback 0 shape. Its choice ids are off, half and full.
		/// </summary>
		public static readonly UWIntSettingDef IceGrip = new UWIntSettingDef(
			"IceGrip", UWSettingKind.Choice, d => d.IceGrip, (d, v) => d.IceGrip = v)
				{ Normalize = UWSettingNormalize.InRangeOrFallback, Min = 0, Max = 2, Fallback = 0 };
		public static readonly UWBoolSettingDef PassPeaceful = fBool(
			"PassPeaceful", d => d.PassPeaceful, (d, v) => d.PassPeaceful = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef KnowledgeShowAll = fBool(
			"KnowledgeShowAll", d => d.KnowledgeShowAll, (d, v) => d.KnowledgeShowAll = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef HelpOpen = fBool(
			"HelpOpen", d => d.HelpOpen, (d, v) => d.HelpOpen = v, UWSettingStore.User);
		public static readonly UWIntSettingDef HelpTab = fInt(
			"HelpTab", UWSettingKind.Choice, d => d.HelpTab, (d, v) => d.HelpTab = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef CluebookConfirmed = fBool(
			"CluebookConfirmed", d => d.CluebookConfirmed, (d, v) => d.CluebookConfirmed = v, UWSettingStore.User);
		public static readonly UWIntSettingDef HelpMapSpan = fInt(
			"HelpMapSpan", UWSettingKind.Int, d => d.HelpMapSpan, (d, v) => d.HelpMapSpan = v, UWSettingStore.User);
		public static readonly UWIntSettingDef MinimapZoom = fInt(
			"MinimapZoom", UWSettingKind.Int, d => d.MinimapZoom, (d, v) => d.MinimapZoom = v, UWSettingStore.User);
		/// <summary>
		/// Layout store. Its choices "up" and "turns" mean false reads as index 0, "up".
		/// </summary>
		public static readonly UWBoolSettingDef MinimapTurns = fBool(
			"MinimapTurns", d => d.MinimapTurns, (d, v) => d.MinimapTurns = v, UWSettingStore.Layout);
		/// <summary>
		/// Layout store, formatted as WholePercent in fDescribeLayout.
		/// </summary>
		public static readonly UWIntSettingDef ModernUiPercent = fInt(
			"ModernUiPercent", UWSettingKind.Int, d => d.ModernUiPercent, (d, v) => d.ModernUiPercent = v,
			UWSettingStore.Layout);
		public static readonly UWIntSettingDef ConversationTextPercent = fInt(
			"ConversationTextPercent", UWSettingKind.Int, d => d.ConversationTextPercent,
			(d, v) => d.ConversationTextPercent = v, UWSettingStore.Layout);
		public static readonly UWTextSettingDef ModernLayout = fText(
			"ModernLayout", d => d.ModernLayout, (d, v) => d.ModernLayout = v,
			UWSettingNormalize.None, UWSettingStore.Layout);
		/// <summary>
		/// When the stored value equals NotChosen, WhenUnset derives one from two raw data fields.
		/// Empty ModernLayout with the minimap not hidden gives 0. Any layout text, or a hidden
		/// minimap, gives 1.
		/// </summary>
		public static readonly UWIntSettingDef InterfacePreset = new UWIntSettingDef(
			"InterfacePreset", UWSettingKind.Choice, d => d.InterfacePreset, (d, v) => d.InterfacePreset = v)
				{ Normalize = UWSettingNormalize.UnsetIsComputed, Unset = NotChosen,
					WhenUnset = d => string.IsNullOrEmpty(d.ModernLayout) && !d.MinimapHidden ? 0 : 1 };
		/// <summary>
		/// LayoutGame and OtherGameLayout live in the User store, unlike ModernLayout and the other
		/// panel switches, which are in the Layout store.
		/// </summary>
		public static readonly UWIntSettingDef LayoutGame = fInt(
			"LayoutGame", UWSettingKind.Int, d => d.LayoutGame, (d, v) => d.LayoutGame = v, UWSettingStore.User);
		public static readonly UWTextSettingDef OtherGameLayout = fText(
			"OtherGameLayout", d => d.OtherGameLayout, (d, v) => d.OtherGameLayout = v,
			UWSettingNormalize.None, UWSettingStore.User);
		public static readonly UWBoolSettingDef ClassicWide4By3 = fBool(
			"ClassicWide4By3", d => d.ClassicWide4By3, (d, v) => d.ClassicWide4By3 = v, UWSettingStore.User);
		/// <summary>
		/// No Invert here. With the choice ids "on" and "off", a false value reads as index 0 "on"
		/// and true as index 1 "off".
		/// </summary>
		public static readonly UWBoolSettingDef MinimapHidden = fBool(
			"MinimapHidden", d => d.MinimapHidden, (d, v) => d.MinimapHidden = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ActionBarHidden = fBool(
			"ActionBarHidden", d => d.ActionBarHidden, (d, v) => d.ActionBarHidden = v, UWSettingStore.Layout);
		/// <summary>
		/// Described through fShown, which sets Invert. A stored true then gives SwitchIndex 0,
		/// labelled "on".
		/// </summary>
		public static readonly UWBoolSettingDef ModernCompass = fBool(
			"ModernCompass", d => d.ModernCompass, (d, v) => d.ModernCompass = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernCompassDisc = fBool(
			"ModernCompassDisc", d => d.ModernCompassDisc, (d, v) => d.ModernCompassDisc = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernCompassOutline = fBool(
			"ModernCompassOutline", d => d.ModernCompassOutline, (d, v) => d.ModernCompassOutline = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernScroll = fBool(
			"ModernScroll", d => d.ModernScroll, (d, v) => d.ModernScroll = v, UWSettingStore.Layout);
		public static readonly UWTextSettingDef ModernBacks = fText(
			"ModernBacks", d => d.ModernBacks, (d, v) => d.ModernBacks = v,
			UWSettingNormalize.None, UWSettingStore.Layout);
		public static readonly UWIntSettingDef ModernScrollLines = fInt(
			"ModernScrollLines", UWSettingKind.Int, d => d.ModernScrollLines, (d, v) => d.ModernScrollLines = v,
			UWSettingStore.Layout);
		public static readonly UWIntSettingDef ModernScrollWidth = fInt(
			"ModernScrollWidth", UWSettingKind.Int, d => d.ModernScrollWidth, (d, v) => d.ModernScrollWidth = v,
			UWSettingStore.Layout);
		public static readonly UWIntSettingDef ModernMessageLines = fInt(
			"ModernMessageLines", UWSettingKind.Int, d => d.ModernMessageLines, (d, v) => d.ModernMessageLines = v,
			UWSettingStore.Layout);
		public static readonly UWIntSettingDef ModernMessageFade = fInt(
			"ModernMessageFade", UWSettingKind.Int, d => d.ModernMessageFade, (d, v) => d.ModernMessageFade = v,
			UWSettingStore.Layout);
		/// <summary>
		/// User store although it sits among layout entries. Its choices are modern (0) and
		/// original (1).
		/// </summary>
		public static readonly UWIntSettingDef InterfaceFont = fInt(
			"InterfaceFont", UWSettingKind.Choice, d => d.InterfaceFont, (d, v) => d.InterfaceFont = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef ModernGemApart = fBool(
			"ModernGemApart", d => d.ModernGemApart, (d, v) => d.ModernGemApart = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernStoneShelf = fBool(
			"ModernStoneShelf", d => d.ModernStoneShelf, (d, v) => d.ModernStoneShelf = v, UWSettingStore.Layout);
		public static readonly UWIntSettingDef ModernStoneShelfWidth = fInt(
			"ModernStoneShelfWidth", UWSettingKind.Int, d => d.ModernStoneShelfWidth, (d, v) => d.ModernStoneShelfWidth = v,
			UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernFlasksApart = fBool(
			"ModernFlasksApart", d => d.ModernFlasksApart, (d, v) => d.ModernFlasksApart = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernRuneHollow = fBool(
			"ModernRuneHollow", d => d.ModernRuneHollow, (d, v) => d.ModernRuneHollow = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernRuneHollowOutline = fBool(
			"ModernRuneHollowOutline", d => d.ModernRuneHollowOutline, (d, v) => d.ModernRuneHollowOutline = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernSpellHollow = fBool(
			"ModernSpellHollow", d => d.ModernSpellHollow, (d, v) => d.ModernSpellHollow = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernRuneTablet = fBool(
			"ModernRuneTablet", d => d.ModernRuneTablet, (d, v) => d.ModernRuneTablet = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernStatsPanel = fBool(
			"ModernStatsPanel", d => d.ModernStatsPanel, (d, v) => d.ModernStatsPanel = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernCharacterPage = fBool(
			"ModernCharacterPage", d => d.ModernCharacterPage, (d, v) => d.ModernCharacterPage = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernConversationOriginal = fBool(
			"ModernConversationOriginal", d => d.ModernConversationOriginal,
			(d, v) => d.ModernConversationOriginal = v, UWSettingStore.Layout);
		public static readonly UWBoolSettingDef ModernConversationNoOutline = fBool(
			"ModernConversationNoOutline", d => d.ModernConversationNoOutline,
			(d, v) => d.ModernConversationNoOutline = v, UWSettingStore.Layout);
		/// <summary>
		/// User store, although the neighbouring Modern entries mostly use the Layout store.
		/// </summary>
		public static readonly UWBoolSettingDef ModernPointerHold = fBool(
			"ModernPointerHold", d => d.ModernPointerHold, (d, v) => d.ModernPointerHold = v, UWSettingStore.User);
		/// <summary>
		/// NotPositiveIsFallback with Fallback 1, bounds 0.05..2.00 and step 0.05. fDescribeSetup
		/// formats it as Percent.
		/// </summary>
		public static readonly UWFloatSettingDef MouseLookSpeed = new UWFloatSettingDef(
			"MouseLookSpeed", d => d.MouseLookSpeed, (d, v) => d.MouseLookSpeed = v)
				{ Normalize = UWSettingNormalize.NotPositiveIsFallback,
					Min = MinMouseLookSpeed, Max = MaxMouseLookSpeed, Fallback = 1f, Step = MouseLookSpeedStep };
		public static readonly UWBoolSettingDef MouseInvertY = fBool(
			"MouseInvertY", d => d.MouseInvertY, (d, v) => d.MouseInvertY = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef AutoKey = fBool(
			"AutoKey", d => d.AutoKey, (d, v) => d.AutoKey = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef FreeOpensCharacter = fBool(
			"FreeOpensCharacter", d => d.FreeOpensCharacter, (d, v) => d.FreeOpensCharacter = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef FreeOpensRunes = fBool(
			"FreeOpensRunes", d => d.FreeOpensRunes, (d, v) => d.FreeOpensRunes = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef FreeOpensBags = fBool(
			"FreeOpensBags", d => d.FreeOpensBags, (d, v) => d.FreeOpensBags = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef WalkSlowToggle = fBool(
			"WalkSlowToggle", d => d.WalkSlowToggle, (d, v) => d.WalkSlowToggle = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef DebugKeys = fBool(
			"DebugKeys", d => d.DebugKeys, (d, v) => d.DebugKeys = v, UWSettingStore.User);
		public static readonly UWIntSettingDef GamepadButtonStyle = fInt(
			"GamepadButtonStyle", UWSettingKind.Choice, d => d.GamepadButtonStyle,
			(d, v) => d.GamepadButtonStyle = v, UWSettingStore.User);
		/// <summary>
		/// Uses its own 0.25..2.00 bounds but borrows MouseLookSpeedStep (0.05) as its step, with
		/// fallback 1.
		/// </summary>
		public static readonly UWFloatSettingDef StickLookSpeed = new UWFloatSettingDef(
			"StickLookSpeed", d => d.StickLookSpeed, (d, v) => d.StickLookSpeed = v)
				{ Normalize = UWSettingNormalize.NotPositiveIsFallback,
					Min = MinStickLookSpeed, Max = MaxStickLookSpeed, Fallback = 1f, Step = MouseLookSpeedStep };
		public static readonly UWBoolSettingDef GamepadSwapSticks = fBool(
			"GamepadSwapSticks", d => d.GamepadSwapSticks, (d, v) => d.GamepadSwapSticks = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef StickInvertY = fBool(
			"StickInvertY", d => d.StickInvertY, (d, v) => d.StickInvertY = v, UWSettingStore.User);
		//	Stick deadzones, each stick its own, clamped to 0..MaxStickDeadzone.
		public static readonly UWFloatSettingDef LeftStickDeadzone = fClamped(
			"LeftStickDeadzone", d => d.LeftStickDeadzone, (d, v) => d.LeftStickDeadzone = v,
			0f, MaxStickDeadzone, StickDeadzoneStep);
		public static readonly UWBoolSettingDef GamepadButtonHints = fBool(
			"GamepadButtonHints", d => d.GamepadButtonHints, (d, v) => d.GamepadButtonHints = v, UWSettingStore.User);
		/// <summary>
		/// Built exactly like LeftStickDeadzone, clamped to 0..0.5 in 0.01 steps, so the two sticks
		/// are tuned independently.
		/// </summary>
		public static readonly UWFloatSettingDef RightStickDeadzone = fClamped(
			"RightStickDeadzone", d => d.RightStickDeadzone, (d, v) => d.RightStickDeadzone = v,
			0f, MaxStickDeadzone, StickDeadzoneStep);
		public static readonly UWBoolSettingDef ModernPanelPinned = fBool(
			"ModernPanelPinned", d => d.ModernPanelPinned, (d, v) => d.ModernPanelPinned = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef ModernRunesPinned = fBool(
			"ModernRunesPinned", d => d.ModernRunesPinned, (d, v) => d.ModernRunesPinned = v, UWSettingStore.User);
		/// <summary>
		/// Only Unset = NotChosen is set, with no Normalize and no WhenUnset, unlike
		/// InterfacePreset and TextureLook. Its choices are original (0) and modern (1).
		/// </summary>
		public static readonly UWIntSettingDef ControlScheme = new UWIntSettingDef(
			"ControlScheme", UWSettingKind.Choice, d => d.ControlScheme, (d, v) => d.ControlScheme = v)
				{ Unset = NotChosen };
		/// <summary>
		/// Bounds 0.1..0.5, fallback 0.25 and step 0.01 come from the head-bob and deadzone
		/// constants. The Milliseconds format is attached in fDescribeSetup.
		/// </summary>
		public static readonly UWFloatSettingDef EasyMovementInterval = new UWFloatSettingDef(
			"EasyMovementInterval", d => d.EasyMovementInterval, (d, v) => d.EasyMovementInterval = v)
				{ Normalize = UWSettingNormalize.NotPositiveIsFallback,
					Min = MinHeadBobStrength, Max = 0.5f, Fallback = 0.25f,
					Step = StickDeadzoneStep };
		public static readonly UWBoolSettingDef ShowOpeningSequence = fBool(
			"ShowOpeningSequence", d => d.ShowOpeningSequence, (d, v) => d.ShowOpeningSequence = v, UWSettingStore.User);
		//	Subtitles over the cutscenes, auto, off, on.
		public static readonly UWIntSettingDef CutsceneSubtitles = new UWIntSettingDef(
			"CutsceneSubtitles", UWSettingKind.Choice, d => d.CutsceneSubtitles, (d, v) => d.CutsceneSubtitles = v)
				{ Normalize = UWSettingNormalize.InRangeOrFallback, Min = 0, Max = 2, Fallback = 0 };
		public static readonly UWBoolSettingDef RunInBackground = fBool(
			"RunInBackground", d => d.RunInBackground, (d, v) => d.RunInBackground = v, UWSettingStore.User);
		//	Whether launch checks for a newer build at all.
		public static readonly UWBoolSettingDef CheckForUpdates = fBool(
			"CheckForUpdates", d => d.CheckForUpdates, (d, v) => d.CheckForUpdates = v, UWSettingStore.User);

		public static readonly UWBoolSettingDef DisplayAs4By3 = fBool(
			"DisplayAs4By3", d => d.DisplayAs4By3, (d, v) => d.DisplayAs4By3 = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef ClassicWidescreen = fBool(
			"ClassicWidescreen", d => d.ClassicWidescreen, (d, v) => d.ClassicWidescreen = v, UWSettingStore.User);
		//	Horizontal FOV in degrees.
		public static readonly UWFloatSettingDef ViewAngle = fFloat(
			"ViewAngle", d => d.ViewAngle, (d, v) => d.ViewAngle = v);
		//	Display-only brightness.
		public static readonly UWFloatSettingDef ViewGamma = fFloat(
			"ViewGamma", d => d.ViewGamma, (d, v) => d.ViewGamma = v);
		//	Run the 3D view at the game's own framebuffer resolution; false = the surface's.
		public static readonly UWBoolSettingDef OriginalWorldResolution = fBool(
			"OriginalWorldResolution", d => d.OriginalWorldResolution, (d, v) => d.OriginalWorldResolution = v,
			UWSettingStore.User);
		//	Per-class texture scaling.
		public static readonly UWBoolSettingDef XbrTextures = fBool(
			"XbrTextures", d => d.XbrTextures, (d, v) => d.XbrTextures = v, UWSettingStore.User);
		/// <summary>
		/// TextureLook's WhenUnset reads the XbrTextures and XbrSprites data fields directly, not
		/// these defs, so declaration order between them does not matter.
		/// </summary>
		public static readonly UWBoolSettingDef XbrSprites = fBool(
			"XbrSprites", d => d.XbrSprites, (d, v) => d.XbrSprites = v, UWSettingStore.User);
		//	What the texture scaling renders, 0 pixels, 1 smooth, 2 xbr. An unset preference
		//	is derived from the two xbr switches.
		public static readonly UWIntSettingDef TextureLook = new UWIntSettingDef(
			"TextureLook", UWSettingKind.Choice, d => d.TextureLook, (d, v) => d.TextureLook = v)
				{ Normalize = UWSettingNormalize.UnsetIsComputed, Unset = NotChosen,
					WhenUnset = d => UWTextureLook.FromXbrSwitches(d.XbrTextures, d.XbrSprites) };


		//	Integral render scale for the original-resolution path.
		public static readonly UWIntSettingDef OriginalWorldResolutionFactor = fInt(
			"OriginalWorldResolutionFactor", UWSettingKind.Int, d => d.OriginalWorldResolutionFactor,
			(d, v) => d.OriginalWorldResolutionFactor = v, UWSettingStore.User);
		//	Palette-field fractions 0..1.
		public static readonly UWFloatSettingDef PaletteAmbientOcclusion = fFloat(
			"PaletteAmbientOcclusion", d => d.PaletteAmbientOcclusion, (d, v) => d.PaletteAmbientOcclusion = v);
		public static readonly UWBoolSettingDef PaletteLightSources = fBool(
			"PaletteLightSources", d => d.PaletteLightSources, (d, v) => d.PaletteLightSources = v, UWSettingStore.User);
		public static readonly UWBoolSettingDef PaletteGlow = fBool(
			"PaletteGlow", d => d.PaletteGlow, (d, v) => d.PaletteGlow = v, UWSettingStore.User);
		public static readonly UWFloatSettingDef PaletteGrime = fFloat(
			"PaletteGrime", d => d.PaletteGrime, (d, v) => d.PaletteGrime = v);
		public static readonly UWFloatSettingDef AmbientLight = fFloat(
			"AmbientLight", d => d.AmbientLight, (d, v) => d.AmbientLight = v);
		/// <summary>
		/// Clamped to 0..1 with no Step set, and shown with the Percent format.
		/// </summary>
		public static readonly UWFloatSettingDef IceRelief = new UWFloatSettingDef(
			"IceRelief", d => d.IceRelief, (d, v) => d.IceRelief = v)
				{ Normalize = UWSettingNormalize.Clamp, Min = 0f, Max = 1f};
		/// <summary>
		/// Choice ids warm, cool and white name values 0..2. No Normalize is set.
		/// </summary>
		public static readonly UWIntSettingDef LightTone = fInt(
			"LightTone", UWSettingKind.Choice, d => d.LightTone, (d, v) => d.LightTone = v, UWSettingStore.User);
		/// <summary>
		/// Choice ids none, dirt, moss and soot name values 0..3.
		/// </summary>
		public static readonly UWIntSettingDef PaletteGrimeTone = fInt(
			"PaletteGrimeTone", UWSettingKind.Choice, d => d.PaletteGrimeTone, (d, v) => d.PaletteGrimeTone = v, UWSettingStore.User);
		public static readonly UWFloatSettingDef PaletteGroundShadows = fFloat(
			"PaletteGroundShadows", d => d.PaletteGroundShadows, (d, v) => d.PaletteGroundShadows = v);
		public static readonly UWFloatSettingDef PaletteCavity = fFloat(
			"PaletteCavity", d => d.PaletteCavity, (d, v) => d.PaletteCavity = v);
		public static readonly UWFloatSettingDef PaletteDepth = fFloat(
			"PaletteDepth", d => d.PaletteDepth, (d, v) => d.PaletteDepth = v);
		/// <summary>
		/// Has a hint but is left out of the ShadeSteps loop in fDescribeSetup, so it gets no
		/// Format.
		/// </summary>
		public static readonly UWFloatSettingDef PaletteDitherCell = fFloat(
			"PaletteDitherCell", d => d.PaletteDitherCell, (d, v) => d.PaletteDitherCell = v);

		//	0 = window, 1 = borderless.
		public static readonly UWIntSettingDef DisplayMode = new UWIntSettingDef(
			"DisplayMode", UWSettingKind.Choice, d => d.DisplayMode, (d, v) => d.DisplayMode = v)
				{ Unset = NotChosen};

		//	The client size last requested.
		public static readonly UWIntSettingDef ResolutionWidth = fInt(
			"ResolutionWidth", UWSettingKind.Int, d => d.ResolutionWidth, (d, v) => d.ResolutionWidth = v, UWSettingStore.User);
		public static readonly UWIntSettingDef ResolutionHeight = fInt(
			"ResolutionHeight", UWSettingKind.Int, d => d.ResolutionHeight, (d, v) => d.ResolutionHeight = v, UWSettingStore.User);

		public static readonly UWBoolSettingDef VSync = fBool(
			"VSync", d => d.VSync, (d, v) => d.VSync = v, UWSettingStore.User);
		/// <summary>
		/// OneOfOrFallback against UWFrameRateRules.Limits with fallback 144. fDescribeSetup
		/// attaches five choice ids, ending with "none".
		/// </summary>
		public static readonly UWIntSettingDef FrameRateLimit = new UWIntSettingDef(
			"FrameRateLimit", UWSettingKind.Choice, d => d.FrameRateLimit, (d, v) => d.FrameRateLimit = v)
				{ Normalize = UWSettingNormalize.OneOfOrFallback, Choices = UWFrameRateRules.Limits, Fallback = 144};
		/// <summary>
		/// The factory fMode gives a 0..2 range with fallback 1. The other fMode overload later
		/// pairs this mode with HeadBobStrength.
		/// </summary>
		public static readonly UWIntSettingDef HeadBobMode = fMode(
			"HeadBobMode", d => d.HeadBobMode, (d, v) => d.HeadBobMode = v);
		/// <summary>
		/// fStrength clamps it to 0.1..1 in 0.05 steps. It is visible only while HeadBobMode reads
		/// 2.
		/// </summary>
		public static readonly UWFloatSettingDef HeadBobStrength = fStrength(
			"HeadBobStrength", d => d.HeadBobStrength, (d, v) => d.HeadBobStrength = v);
		public static readonly UWIntSettingDef WeaponJitterMode = fMode(
			"WeaponJitterMode", d => d.WeaponJitterMode, (d, v) => d.WeaponJitterMode = v);
		public static readonly UWFloatSettingDef WeaponJitterStrength = fStrength(
			"WeaponJitterStrength", d => d.WeaponJitterStrength, (d, v) => d.WeaponJitterStrength = v);
		public static readonly UWIntSettingDef SwimViewMode = fMode(
			"SwimViewMode", d => d.SwimViewMode, (d, v) => d.SwimViewMode = v);
		public static readonly UWFloatSettingDef SwimViewStrength = fStrength(
			"SwimViewStrength", d => d.SwimViewStrength, (d, v) => d.SwimViewStrength = v);
		/// <summary>
		/// These constants follow the choice id order original, smooth, modern, which is the order
		/// the predicates in fDescribeMotion compare against.
		/// </summary>
		public const int MotionOriginal = 0;
		public const int MotionSmooth = 1;
		public const int MotionModern = 2;
		/// <summary>
		/// 0..2 with fallback MotionSmooth. For example, a stored 5 falls back to 1.
		/// </summary>
		public static readonly UWIntSettingDef MotionSmoothing = new UWIntSettingDef(
			"MotionSmoothing", UWSettingKind.Choice, d => d.MotionSmoothing, (d, v) => d.MotionSmoothing = v)
				{ Normalize = UWSettingNormalize.InRangeOrFallback, Min = 0, Max = 2, Fallback = MotionSmooth };
		/// <summary>
		/// An int-backed switch of Bool kind with NonZeroIsOn. ReadSwitch and WriteSwitch reach it
		/// through the UWIntSettingDef branch.
		/// </summary>
		public static readonly UWIntSettingDef MotionViewStepped = fSwitch(
			"MotionViewStepped", d => d.MotionViewStepped, (d, v) => d.MotionViewStepped = v);
		/// <summary>
		/// OneOfOrFallback over OriginalFrameChoices. An off-list value such as 10 becomes
		/// TicksFallback, 8.
		/// </summary>
		public static readonly UWIntSettingDef OriginalFrameTicks = fTicks(
			"OriginalFrameTicks", d => d.OriginalFrameTicks, (d, v) => d.OriginalFrameTicks = v, OriginalFrameChoices);
		public static readonly UWIntSettingDef SmoothRampTicks = fTicks(
			"SmoothRampTicks", d => d.SmoothRampTicks, (d, v) => d.SmoothRampTicks = v, SmoothRampChoices);
		/// <summary>
		/// Shares the list of choices with SmoothRampTicks but stores its own field, so each motion
		/// mode keeps its own ramp.
		/// </summary>
		public static readonly UWIntSettingDef ModernRampTicks = fTicks(
			"ModernRampTicks", d => d.ModernRampTicks, (d, v) => d.ModernRampTicks = v, SmoothRampChoices);
		public static readonly UWBoolSettingDef MusicEnabled = fBool(
			"MusicEnabled", d => d.MusicEnabled, (d, v) => d.MusicEnabled = v, UWSettingStore.User);
		/// <summary>
		/// Clamped to 0..1 in 0.05 steps. fDescribeSetup enables it only while MusicEnabled reads
		/// true.
		/// </summary>
		public static readonly UWFloatSettingDef MusicVolume = fClamped(
			"MusicVolume", d => d.MusicVolume, (d, v) => d.MusicVolume = v, 0f, 1f, VolumeStep);
		public static readonly UWBoolSettingDef SoundEnabled = fBool(
			"SoundEnabled", d => d.SoundEnabled, (d, v) => d.SoundEnabled = v, UWSettingStore.User);
		public static readonly UWFloatSettingDef SoundVolume = fClamped(
			"SoundVolume", d => d.SoundVolume, (d, v) => d.SoundVolume = v, 0f, 1f, VolumeStep);
		//	0 = AdLib, 1 = General MIDI, 2 = MT-32.
		public static readonly UWIntSettingDef MusicDevice = new UWIntSettingDef(
			"MusicDevice", UWSettingKind.Choice, d => d.MusicDevice, (d, v) => d.MusicDevice = v)
				{ Normalize = UWSettingNormalize.Clamp, Min = 0, Max = MaxMusicDevice};
		//	The user's own MT-32 ROM set.
		public static readonly UWTextSettingDef Mt32RomPath = fText(
			"Mt32RomPath", d => d.Mt32RomPath, (d, v) => d.Mt32RomPath = v,
			UWSettingNormalize.NullIsEmpty, UWSettingStore.User);
		public static readonly UWBoolSettingDef MusicRecordings = fBool(
			"MusicRecordings", d => d.MusicRecordings, (d, v) => d.MusicRecordings = v, UWSettingStore.User);
		/// <summary>
		/// Text def with NullIsEmpty in the User store. It receives no label in the describe
		/// methods.
		/// </summary>
		public static readonly UWTextSettingDef DebugFolded = fText(
			"DebugFolded", d => d.DebugFolded, (d, v) => d.DebugFolded = v,
			UWSettingNormalize.NullIsEmpty, UWSettingStore.User);

		//	Pointer sensitivity, a multiplier on how far a unit of
		//	hand movement carries the cursor.
		public static readonly UWFloatSettingDef PointerSpeed = new UWFloatSettingDef(
			"PointerSpeed", d => d.PointerSpeed, (d, v) => d.PointerSpeed = v)
				{ Normalize = UWSettingNormalize.NotPositiveIsFallback,
					Min = MinPointerSpeed, Max = MaxPointerSpeed, Fallback = 1f, Step = MouseLookSpeedStep};
		/// <summary>
		/// Range 0..1 with fallback 1, "stone". WindowBackground is enabled only when this reads
		/// other than 0.
		/// </summary>
		public static readonly UWIntSettingDef WindowTheme = new UWIntSettingDef(
			"WindowTheme", UWSettingKind.Choice, d => d.WindowTheme, (d, v) => d.WindowTheme = v)
				{ Normalize = UWSettingNormalize.InRangeOrFallback, Min = 0, Max = MaxWindowTheme, Fallback = 1};
		/// <summary>
		/// Range 0..1 with fallback 0, "gradient".
		/// </summary>
		public static readonly UWIntSettingDef WindowBackground = new UWIntSettingDef(
			"WindowBackground", UWSettingKind.Choice, d => d.WindowBackground, (d, v) => d.WindowBackground = v)
				{ Normalize = UWSettingNormalize.InRangeOrFallback, Min = 0, Max = MaxWindowBackground, Fallback = 0};
		public static readonly UWTextSettingDef Language = fText(
			"Language", d => d.Language, (d, v) => d.Language = v, UWSettingNormalize.NullIsEmpty, UWSettingStore.User);
		//	Which game the next run opens.
		public static readonly UWTextSettingDef Game = fText(
			"Game", d => d.Game, (d, v) => d.Game = v, UWSettingNormalize.NullIsEmpty, UWSettingStore.User);
		//	Where save games are written: empty keeps the default; otherwise
		//	"automatic", "cloudsaves" or "installation".
		public static readonly UWTextSettingDef SaveFolder = fText(
			"SaveFolder", d => d.SaveFolder, (d, v) => d.SaveFolder = v, UWSettingNormalize.NullIsEmpty, UWSettingStore.User);
		//	Every preference.
		public static readonly UWSettingDef[] All = new UWSettingDef[]
		{
			GogInstallPath, KeyBindings,
			ColourMode, ColourStrength, ColourBrightness, ColourContrast, MarkPoison,
			ManualAttributes, FixOriginalBugs, RemoveExploits, KnowledgeShowAll,
			LizardWords, ModernFont, ModernFontLanguage,
			SkillRaises, IceGrip, PassPeaceful,
			HelpOpen, HelpTab, CluebookConfirmed,
			HelpMapSpan, MinimapZoom, MinimapTurns, ModernUiPercent, ConversationTextPercent, ModernLayout,
			InterfacePreset, LayoutGame, OtherGameLayout, ClassicWide4By3, MinimapHidden, ActionBarHidden, ModernCompass, ModernCompassDisc, ModernCompassOutline,
			ModernScroll, ModernBacks, ModernScrollLines, ModernScrollWidth, ModernMessageLines, ModernMessageFade, InterfaceFont,
			ModernGemApart, ModernStoneShelf, ModernStoneShelfWidth, ModernFlasksApart, ModernRuneHollow, ModernRuneHollowOutline,
			ModernSpellHollow, ModernRuneTablet, ModernStatsPanel, ModernCharacterPage,
			ModernConversationOriginal, ModernConversationNoOutline, ModernPointerHold,
			MouseLookSpeed, MouseInvertY, WalkSlowToggle, AutoKey, FreeOpensCharacter, FreeOpensRunes, FreeOpensBags, DebugKeys,
			GamepadButtonStyle, StickLookSpeed, GamepadSwapSticks, StickInvertY, LeftStickDeadzone,
			GamepadButtonHints, RightStickDeadzone, ModernPanelPinned, ModernRunesPinned,
			ControlScheme, EasyMovementInterval, ShowOpeningSequence, CutsceneSubtitles,
			RunInBackground, CheckForUpdates,
			DisplayAs4By3, ClassicWidescreen, ViewAngle, ViewGamma, OriginalWorldResolution, XbrTextures, XbrSprites, TextureLook, OriginalWorldResolutionFactor,
			PaletteAmbientOcclusion, PaletteLightSources, PaletteGlow, PaletteGrime,
			PaletteGrimeTone, AmbientLight, IceRelief, LightTone,
			PaletteGroundShadows, PaletteCavity, PaletteDepth, PaletteDitherCell,
			DisplayMode, ResolutionWidth, ResolutionHeight, VSync, FrameRateLimit, HeadBobMode,
			HeadBobStrength, WeaponJitterMode, WeaponJitterStrength, SwimViewMode, SwimViewStrength,
			MotionSmoothing, MotionViewStepped, OriginalFrameTicks, SmoothRampTicks, ModernRampTicks,
			MusicEnabled, MusicVolume, SoundEnabled, SoundVolume, MusicDevice,
			Mt32RomPath, MusicRecordings, DebugFolded,
			PointerSpeed, WindowTheme, WindowBackground, Language, Game, SaveFolder, GogInstallPathUw2
		};

		/// <summary>
		/// Runs after every static field initializer, including All, so each describe method finds
		/// its defs already built. C# guarantees it runs once, before any static member is first
		/// used.
		/// </summary>
		static UWUserSettingsTable()
		{
			fDescribeSetup();
			fDescribeMotion();
			fDescribeLayout();
		}

		//	A switch reads through its definition: a bool def, or an int switch.
		//	SwitchIndex applies the definition's Invert.
		public static bool ReadSwitch(UWSettingDef pODef, UWUserData pOData)
		{
			// Bool defs read directly. Any other def type is cast to UWIntSettingDef, and a def of
			// a third type makes that cast throw InvalidCastException.
			if (pODef is UWBoolSettingDef bool_def)
				return bool_def.Read(pOData);
			return ((UWIntSettingDef) pODef).ReadOn(pOData);
		}
		/// <summary>
		/// Mirrors ReadSwitch. A bool def stores the value itself, and an int switch goes through
		/// WriteOn.
		/// </summary>
		public static void WriteSwitch(UWSettingDef pODef, UWUserData pOData, bool pbOn)
		{
			if (pODef is UWBoolSettingDef bool_def)
				bool_def.Write(pOData, pbOn);
			else
				((UWIntSettingDef) pODef).WriteOn(pOData, pbOn);
		}
		/// <summary>
		/// XORs the read value with Invert. For example, a fShown def with Invert true that reads
		/// true gives 0, while an uninverted false also gives 0.
		/// </summary>
		public static int SwitchIndex(UWSettingDef pODef, UWUserData pOData)
			=> ReadSwitch(pODef, pOData) != pODef.Invert ? 1 : 0;

		/// <summary>
		/// Label overload, told apart from the factory fText by its first parameter type. For
		/// ColourMode the label is "setting.ColourMode", and with pbHint the hint is
		/// "setting.ColourMode.hint".
		/// </summary>
		private static void fText(UWSettingDef pODef, bool pbHint = false)
		{
			pODef.LabelId = "setting." + pODef.Key;
			if (pbHint)
				pODef.HintId = "setting." + pODef.Key + ".hint";
		}
		/// <summary>
		/// Replaces any earlier ChoiceIds with a new array of the same length as paIds. For
		/// example, LizardWords with "learned" gives "setting.LizardWords.choice.learned".
		/// </summary>
		private static void fChoices(UWSettingDef pODef, string[] paIds)
		{
			pODef.ChoiceIds = new string[paIds.Length];
			for (int i = 0; i < paIds.Length; i++)
				pODef.ChoiceIds[i] = "setting." + pODef.Key + ".choice." + paIds[i];
		}

		/// <summary>
		/// Attaches text ids, formats and dependent-enable predicates to the game, input, gamepad,
		/// display, audio and rendering defs.
		/// </summary>
		private static void fDescribeSetup()
		{
			//	Game and input.
			fText(GogInstallPath);
			fText(GogInstallPathUw2);
			fText(ControlScheme);
			// Index 0 "original" and 1 "modern". NotChosen (-1) has no choice id.
			fChoices(ControlScheme, new[] { "original", "modern" });
			fText(ShowOpeningSequence);
			fText(CutsceneSubtitles, true);
			fChoices(CutsceneSubtitles, new[] { "auto", "off", "on" });
			fText(RunInBackground);
			fText(CheckForUpdates, true);
			fText(ManualAttributes);
			fText(FixOriginalBugs, true);
			fText(RemoveExploits, true);
			fText(KnowledgeShowAll, true);
			fText(LizardWords, true);
			fChoices(LizardWords, new[] { "off", "learned", "all" });
			fText(SkillRaises, true);
			fChoices(SkillRaises, new[] { "off", "highest", "fixed" });
			fText(IceGrip, true);
			fChoices(IceGrip, new[] { "off", "half", "full" });
			fText(PassPeaceful, true);
			fText(Language, true);
			fText(Game, true);
			// Choice ids are attached to a text def here. Only the ids are built, and the stored
			// value stays text.
			fChoices(Game, new[] { "uw1", "uw2" });
			fText(SaveFolder, true);
			fChoices(SaveFolder, new[] { "automatic", "cloudsaves", "installation" });

			fText(ColourMode);
			fChoices(ColourMode, new[] { "off", "red", "green", "blue" });
			fText(WindowTheme, true);
			fChoices(WindowTheme, new[] { "plain", "stone" });
			fText(WindowBackground);
			fChoices(WindowBackground, new[] { "gradient", "clouds" });
			//	The theme's own background choice reads as a dependent one.
			WindowBackground.EnabledWhen = d => WindowTheme.Read(d) != 0;
			fText(ColourStrength);
			// fText never touches Format, so whether Format is set before or after the label call
			// does not matter.
			ColourStrength.Format = UWSettingFormat.TwoDecimals;
			fText(ColourBrightness);
			ColourBrightness.Format = UWSettingFormat.TwoDecimals;
			fText(ColourContrast);
			ColourContrast.Format = UWSettingFormat.TwoDecimals;
			fText(MarkPoison, true);

			// The 0.1..0.5 range is formatted in milliseconds rather than as a raw fraction.
			fText(EasyMovementInterval);
			EasyMovementInterval.Format = UWSettingFormat.Milliseconds;
			fText(MouseLookSpeed);
			MouseLookSpeed.Format = UWSettingFormat.Percent;
			fText(MouseInvertY);
			fText(PointerSpeed, true);
			PointerSpeed.Format = UWSettingFormat.Percent;
			fText(WalkSlowToggle);
			fText(AutoKey, true);
			fText(ModernFont, true);
			fText(ModernPointerHold, true);
			fText(FreeOpensCharacter, true);
			fText(FreeOpensRunes);
			fText(FreeOpensBags);
			fText(DebugKeys, true);
			//	Gamepad.
			fText(GamepadButtonStyle);
			// Four ids cover indexes 0..3. GamepadButtonStyle has no Normalize rule in its
			// definition.
			fChoices(GamepadButtonStyle, new[] { "xbox", "playstation", "nintendo", "steamdeck" });
			fText(StickLookSpeed);
			StickLookSpeed.Format = UWSettingFormat.Percent;
			fText(GamepadSwapSticks);
			fText(StickInvertY);
			fText(GamepadButtonHints);
			fText(LeftStickDeadzone);
			LeftStickDeadzone.Format = UWSettingFormat.Percent;
			fText(RightStickDeadzone);
			RightStickDeadzone.Format = UWSettingFormat.Percent;

			fText(DisplayMode);
			fChoices(DisplayMode, new[] { "window", "borderless" });
			fText(VSync);
			fText(FrameRateLimit, true);
			// The five ids are in ascending order with "none" last.
			fChoices(FrameRateLimit, new[] { "30", "60", "120", "144", "none" });

			fText(MusicEnabled);
			fText(MusicVolume);
			MusicVolume.Format = UWSettingFormat.Percent;
			// Each volume def is enabled through its own on/off def, read at evaluation time.
			MusicVolume.EnabledWhen = d => MusicEnabled.Read(d);
			fText(SoundEnabled);
			fText(SoundVolume);
			SoundVolume.Format = UWSettingFormat.Percent;
			SoundVolume.EnabledWhen = d => SoundEnabled.Read(d);
			fText(MusicDevice, true);
			fChoices(MusicDevice, new[] { "adlib", "gm", "mt32" });
			fText(MusicRecordings, true);

			fText(ClassicWidescreen);
			fText(ViewAngle);
			ViewAngle.Format = UWSettingFormat.Degrees;
			fText(ViewGamma, true);
			ViewGamma.Format = UWSettingFormat.TwoDecimals;
			fText(TextureLook, true);
			fChoices(TextureLook, new[] { "pixels", "smooth", "xbr" });
			fText(OriginalWorldResolution);
			fText(OriginalWorldResolutionFactor);
			// The factor gets the Factor format, and the existing VisibleWhen below hides it
			// unless OriginalWorldResolution reads true.
			OriginalWorldResolutionFactor.Format = UWSettingFormat.Factor;
			//	The factor is only read while the original-resolution path owns the renders.
			OriginalWorldResolutionFactor.VisibleWhen = d => OriginalWorldResolution.Read(d);
			fText(PaletteAmbientOcclusion, true);
			fText(PaletteGrime, true);
			fText(PaletteGrimeTone);
			fChoices(PaletteGrimeTone, new[] { "none", "dirt", "moss", "soot" });
			fText(PaletteDepth, true);
			fText(PaletteCavity, true);
			fText(PaletteGroundShadows, true);
			fText(PaletteGlow);
			fText(PaletteLightSources, true);
			fText(PaletteDitherCell, true);
			fText(AmbientLight, true);
			AmbientLight.Format = UWSettingFormat.Percent;
			fText(IceRelief, true);
			IceRelief.Format = UWSettingFormat.Percent;
			fText(LightTone, true);
			fChoices(LightTone, new[] { "warm", "cool", "white" });
			//	Shade-step counts.
			foreach (UWFloatSettingDef pODef in new[] {
				PaletteAmbientOcclusion, PaletteGrime, PaletteDepth,
				PaletteCavity, PaletteGroundShadows })
			{
				// None of these five had a Format set earlier in this method, so ShadeSteps is
				// their only format.
				pODef.Format = UWSettingFormat.ShadeSteps;
			}
		}

		/// <summary>
		/// Ties the ramp and frame-pacing defs to MotionSmoothing through predicates, then builds
		/// the three mode/strength pairs.
		/// </summary>
		private static void fDescribeMotion()
		{
			fText(MotionSmoothing, true);
			fChoices(MotionSmoothing, new[] { "original", "smooth", "modern" });
			//	Per-mode pacing: each mode keeps its own rate.
			fText(SmoothRampTicks, true);
			fChoices(SmoothRampTicks, new[] { "16", "8", "4", "0" });
			// With original selected (0), this ramp stays visible but disabled. With smooth (1) it
			// is visible and enabled. With modern (2) it is hidden.
			SmoothRampTicks.EnabledWhen = d => MotionSmoothing.Read(d) == MotionSmooth;
			SmoothRampTicks.VisibleWhen = d => MotionSmoothing.Read(d) != MotionModern;
			fText(ModernRampTicks, true);
			fChoices(ModernRampTicks, new[] { "16", "8", "4", "0" });
			// Visible only in modern mode, so at most one of the two smooth-ramp rows is visible
			// at a time.
			ModernRampTicks.VisibleWhen = d => MotionSmoothing.Read(d) == MotionModern;
			fText(MotionViewStepped, true);
			fChoices(MotionViewStepped, new[] { "even", "stepped" });
			// Enabled only while MotionSmoothing.ReadOn returns false.
			MotionViewStepped.EnabledWhen = d => !MotionSmoothing.ReadOn(d);
			// Integer division truncates, so 4, 8, 12 and 16 ticks give labels "64", "32", "21"
			// and "16", one per entry of OriginalFrameChoices in the same order.
			string[] picOriginalRampLabels = Array.ConvertAll(OriginalFrameChoices,
				piTicks => (256 / piTicks).ToString());	//	4..16 ticks a render is 64..16 fps.
			fText(OriginalFrameTicks, true);
			fChoices(OriginalFrameTicks, picOriginalRampLabels);
			OriginalFrameTicks.EnabledWhen = d => !MotionSmoothing.ReadOn(d);
			// Each pair ties a strength slider's visibility to its own mode def, not to a shared
			// one.
			fMode(HeadBobMode, HeadBobStrength);
			fMode(WeaponJitterMode, WeaponJitterStrength);
			fMode(SwimViewMode, SwimViewStrength);
		}
		/// <summary>
		/// Describing overload, told apart from the factory fMode by its parameters. The
		/// VisibleWhen lambda captures pOMode, so each strength watches only its own mode.
		/// </summary>
		private static void fMode(UWIntSettingDef pOMode, UWFloatSettingDef pOStrength)
		{
			fText(pOMode);
			fChoices(pOMode, msModes);
			fText(pOStrength);
			pOStrength.Format = UWSettingFormat.Percent;
			//	Strength shows only while its mode is smooth.
			pOStrength.VisibleWhen = d => pOMode.Read(d) == 2;
		}

		/// <summary>
		/// Adds labels, choice ids and number formats to the Layout-store panel settings.
		/// ModernCompass, ModernCharacterPage, ModernStatsPanel, ModernRuneTablet, ModernRuneHollow
		/// and ModernStoneShelf go through fShown and so also become inverted.
		/// </summary>
		private static void fDescribeLayout()
		{
			fText(ModernUiPercent);
			ModernUiPercent.Format = UWSettingFormat.WholePercent;
			fText(InterfaceFont, true);
			fChoices(InterfaceFont, new[] { "modern", "original" });
			fText(MinimapHidden);
			// Not inverted. Hidden false gives index 0, "on".
			fChoices(MinimapHidden, new[] { "on", "off" });
			fText(ActionBarHidden);
			fChoices(ActionBarHidden, new[] { "on", "off" });
			fText(MinimapTurns);
			fChoices(MinimapTurns, new[] { "up", "turns" });
			// fShown both labels the def and sets Invert, so it replaces a plain fText call.
			fShown(ModernCompass);
			fText(ModernCompassDisc);
			fChoices(ModernCompassDisc, new[] { "cross", "disc" });
			fText(ModernCompassOutline);
			// Reuses the shared off/on ids, so false is "off".
			fChoices(ModernCompassOutline, msOffOn);
			fText(ModernGemApart);
			fChoices(ModernGemApart, new[] { "shelf", "apart" });
			fText(ModernFlasksApart);
			fChoices(ModernFlasksApart, new[] { "shelf", "apart" });
			fText(ModernConversationOriginal);
			fChoices(ModernConversationOriginal, new[] { "modern", "original" });
			fText(ModernConversationNoOutline);
			fChoices(ModernConversationNoOutline, new[] { "on", "off" });
			fText(ConversationTextPercent);
			ConversationTextPercent.Format = UWSettingFormat.WholePercent;
			fShown(ModernCharacterPage);
			fShown(ModernStatsPanel);
			fShown(ModernRuneTablet);
			fShown(ModernRuneHollow);
			fText(ModernRuneHollowOutline);
			fChoices(ModernRuneHollowOutline, msOffOn);
			fText(ModernSpellHollow);
			fChoices(ModernSpellHollow, new[] { "row", "hollow" });
			fShown(ModernStoneShelf);
			fText(ModernStoneShelfWidth);
			ModernStoneShelfWidth.Format = UWSettingFormat.Number;
			fText(ModernScroll);
			fChoices(ModernScroll, new[] { "modern", "scroll" });
			fText(ModernScrollLines);
			ModernScrollLines.Format = UWSettingFormat.Number;
			fText(ModernScrollWidth);
			ModernScrollWidth.Format = UWSettingFormat.Number;
			fText(ModernMessageLines);
			ModernMessageLines.Format = UWSettingFormat.Number;
			// Only a label is attached, with no Format, unlike the neighbouring line counts.
			fText(ModernMessageFade);
		}

		//	A shown/hidden component: its switch reads inverted.
		private static void fShown(UWBoolSettingDef pODef)
		{
			// The choice ids are "on" then "off". With Invert set, a stored true gives SwitchIndex
			// 0, "on", and false gives 1, "off".
			fText(pODef);
			fChoices(pODef, new[] { "on", "off" });
			pODef.Invert = true;
		}

		/// <summary>
		/// Builds a new array on each call by filtering All on Store. Defs created without an
		/// explicit Store keep the type default and are matched by that value.
		/// </summary>
		public static UWSettingDef[] InStore(UWSettingStore peStore)
		{
			//	All's order.
			List<UWSettingDef> oList = new List<UWSettingDef>();
			foreach (UWSettingDef pODef in All)
			{
				// An exact enum comparison, so each def lands in at most one store's result.
				if (pODef.Store == peStore)
					oList.Add(pODef);
			}
			return oList.ToArray();
		}
		/// <summary>
		/// Linear scan over All using ordinal, case-sensitive string equality. It returns the first
		/// match, or null when no key matches, including for a null key.
		/// </summary>
		public static UWSettingDef Find(string psKey)
		{
			foreach (UWSettingDef pODef in All)
			{
				if (pODef.Key == psKey)
					return pODef;
			}
			return null;
		}
	//----------	Typed constructors ----------
	private static UWBoolSettingDef fBool(string psKey, Func<UWUserData, bool> pFGet, Action<UWUserData, bool> pFSet,
		UWSettingStore peStore = UWSettingStore.User)
		=> new UWBoolSettingDef(psKey, pFGet, pFSet) { Store = peStore };
	/// <summary>
	/// Like fBool, defaults to the User store. The caller chooses Int or Choice kind, and no
	/// Normalize is set.
	/// </summary>
	private static UWIntSettingDef fInt(string psKey, UWSettingKind peKind, Func<UWUserData, int> pFGet,
		Action<UWUserData, int> pFSet, UWSettingStore peStore = UWSettingStore.User)
		=> new UWIntSettingDef(psKey, peKind, pFGet, pFSet) { Store = peStore };
	/// <summary>
	/// Sets neither Store nor Normalize, so defs made here keep the type defaults for both.
	/// </summary>
	private static UWFloatSettingDef fFloat(string psKey, Func<UWUserData, float> pFGet, Action<UWUserData, float> pFSet)
		=> new UWFloatSettingDef(psKey, pFGet, pFSet);
	/// <summary>
	/// Clamp rule with explicit bounds and step, and no Store set. Used for the deadzones, the
	/// volumes and, through fStrength, the strengths.
	/// </summary>
	private static UWFloatSettingDef fClamped(string psKey, Func<UWUserData, float> pFGet, Action<UWUserData, float> pFSet,
		float pfMin, float pfMax, float pfStep)
		=> new UWFloatSettingDef(psKey, pFGet, pFSet)
			{ Normalize = UWSettingNormalize.Clamp, Min = pfMin, Max = pfMax, Step = pfStep };
	/// <summary>
	/// Factory overload that creates the def. The two-argument fText above only labels an existing
	/// one. The caller picks the text normalization, and the store defaults to User.
	/// </summary>
	private static UWTextSettingDef fText(string psKey, Func<UWUserData, string> pFGet, Action<UWUserData, string> pFSet,
		UWSettingNormalize peNormalize, UWSettingStore peStore = UWSettingStore.User)
		=> new UWTextSettingDef(psKey, pFGet, pFSet) { Normalize = peNormalize, Store = peStore };
	/// <summary>
	/// A three-way Choice with range 0..2 and fallback 1. For example, a stored 7 reads back as 1,
	/// "original", in msModes order.
	/// </summary>
	private static UWIntSettingDef fMode(string psKey, Func<UWUserData, int> pFGet, Action<UWUserData, int> pFSet)
		=> new UWIntSettingDef(psKey, UWSettingKind.Choice, pFGet, pFSet)
			{ Normalize = UWSettingNormalize.InRangeOrFallback, Min = 0,
				Max = 2, Fallback = 1};
	/// <summary>
	/// Clamps to 0.1..1 in 0.05 steps. For example, 0.03 becomes 0.1 and 1.4 becomes 1.
	/// </summary>
	private static UWFloatSettingDef fStrength(string psKey, Func<UWUserData, float> pFGet, Action<UWUserData, float> pFSet)
		=> fClamped(psKey, pFGet, pFSet, MinHeadBobStrength, 1f, HeadBobStrengthStep);
	/// <summary>
	/// Int-backed Bool kind with NonZeroIsOn and no Store set. MotionViewStepped is built with it.
	/// </summary>
	private static UWIntSettingDef fSwitch(string psKey, Func<UWUserData, int> pFGet, Action<UWUserData, int> pFSet)
		=> new UWIntSettingDef(psKey, UWSettingKind.Bool, pFGet, pFSet)
			{ Normalize = UWSettingNormalize.NonZeroIsOn };
	//	Frame ramps store ticks of the original clock; an off-list value
	//	snaps to TicksFallback.
	private static UWIntSettingDef fTicks(string psKey, Func<UWUserData, int> pFGet,
		Action<UWUserData, int> pFSet, int[] piChoices)
		=> new UWIntSettingDef(psKey, UWSettingKind.Choice, pFGet, pFSet)
			{ Normalize = UWSettingNormalize.OneOfOrFallback, Choices = piChoices, Fallback = TicksFallback};
	}
}
