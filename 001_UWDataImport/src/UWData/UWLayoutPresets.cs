using System.Collections.Generic;

namespace UWDataImport.UWData;

/// <summary>The layout presets the Options menu offers: Custom, the modern one, and the classic one.</summary>
public static class UWLayoutPresets
{
		/// <summary>The classic layouts, one per game. The classic one is what the modular build's own Options worksheet
		/// carries: the compass 0.5:1:0:-4:100, the log 0.5:0:-57.3:40:100, the minimap 0:0:0:6:80, every tablet an offset
		/// of its own. Underworld 2's own is its own play panel's arrangement instead (rule 7).</summary>
		public const string ClassicModularLayout = "2:0.5:1:0:-4:100;3:0.5:0:-57.3:40:100;4:0:0:0:6:80;"
				+ "10:0.5:0:-0.12:5.9:100;11:0.5:0:45.42:5.73:100;12:0:0:0:0:100;14:1:0:-100.3:5.7:100;"
				+ "15:1:0:-75.4:6:100;16:1:0:-127.6:5.7:100;17:0:0.5:-3.3:-35:100;18:1:0:0:0:100;19:1:0.5:-0.13:36:100;";
		/// <summary>
		/// The same element numbers as the first game's string, each an element number followed by
		/// five values and ended by ';'.
		/// </summary>
		public const string ClassicModularLayoutUw2 = "2:0.5:1:0:-4:100;3:0.5:0:-66.8:1.5:100;4:0:0:0:0:100;"
				+ "10:0.5:0:0.11:-5.79:100;11:0.5:0:45.42:5.73:100;12:0:0:0:0:100;14:1:0:-93.75:0.25:100;"
				+ "15:1:0:-67.41:-1.19:100;16:0.5:0:66.54:0.5:100;17:0:0.5:0:-31.99:100;18:1:0:0:0:100;19:1:0.5:6.77:39.83:100;";

		/// <summary>
		/// Every game other than Uw2 gets the first game's layout.
		/// </summary>
		public static string ClassicModularLayoutOf(UWGame peGame) { return peGame == UWGame.Uw2 ? ClassicModularLayoutUw2 : UWLayoutPresets.ClassicModularLayout; }
		/// <summary>The classic log's line count and text line width, 0 the layout's own - Underworld 2's own classic
		/// column has its own wrap width (rule 5).</summary>
		public const int ClassicModularScrollLines = 5;
		public const int ClassicModularScrollWidth = 0;
		/// <summary>
		/// Only Uw2 differs here; the first game keeps the layout's own width.
		/// </summary>
		public const int ClassicModularScrollWidthUw2 = -48;
		public static int ClassicModularScrollWidthOf(UWGame peGame) { return peGame == UWGame.Uw2 ? ClassicModularScrollWidthUw2 : UWLayoutPresets.ClassicModularScrollWidth; }

		/// <summary>The three presets in order, one text per Options row.</summary>
		public static readonly string[] StartIds = { "layout.preset.custom", "layout.preset.modern", "layout.preset.classicmodular" };
		/// <summary>
		/// Looked up through UWText.T on every read, so the names follow the current language.
		/// </summary>
		public static string[] StartNames { get { return System.Array.ConvertAll(StartIds, UWText.T); } }

		/// <summary>The settings each preset says. Custom says none - it is what the player has left the layout as, the
		/// thing the preset row reports when nothing was just applied.</summary>
		public static readonly System.Collections.Generic.IReadOnlyDictionary<UWLayoutStart, System.Collections.Generic.KeyValuePair<UWSettingDef, object>[]> Values
				= new Dictionary<UWLayoutStart, System.Collections.Generic.KeyValuePair<UWSettingDef, object>[]>
				{
						{ UWLayoutStart.Custom, new System.Collections.Generic.KeyValuePair<UWSettingDef, object>[0] },
						{ UWLayoutStart.Modern, fStart(false) },
						{ UWLayoutStart.ClassicModular, fStart(true) },
				};

		/// <summary>Make a preset the layout, a setting at a time, and leave the player free afterwards: each is a setting
		/// the Options rows move alone from there. A game other than the first gets its own classic layout and log width,
		/// and the gem not apart.</summary>
		public static void Apply(UWLayoutStart peStart, UWUserData pOData, UWGame peGame)
		{
			// Custom has an empty list and sets nothing. A start value missing from Values throws.
			foreach (System.Collections.Generic.KeyValuePair<UWSettingDef, object> lKvp in UWLayoutPresets.Values[peStart])
				lKvp.Key.SetRaw(pOData, lKvp.Value);
			// Must come after the loop, or the shared classic values would overwrite these three.
			if (peStart == UWLayoutStart.ClassicModular && peGame != UWGame.Uw1)
			{
				UWUserSettingsTable.ModernLayout.SetRaw(pOData, UWLayoutPresets.ClassicModularLayoutOf(peGame));
				UWUserSettingsTable.ModernScrollWidth.SetRaw(pOData, UWLayoutPresets.ClassicModularScrollWidthOf(peGame));
				// The shared classic preset sets this true; this game's own arrangement turns it
				// off.
				UWUserSettingsTable.ModernGemApart.SetRaw(pOData, false);
			}
		}

		/// <summary>
		/// Modern sets every listed switch false with an empty layout, and classic sets them true.
		/// Both set message lines to 0.
		/// </summary>
		private static System.Collections.Generic.KeyValuePair<UWSettingDef, object>[] fStart(bool pbClassic)
		{
			List<System.Collections.Generic.KeyValuePair<UWSettingDef, object>> lOValues = new List<System.Collections.Generic.KeyValuePair<UWSettingDef, object>>
			{
					fValue(UWUserSettingsTable.ModernLayout, pbClassic == true ? UWLayoutPresets.ClassicModularLayout : string.Empty),
					fValue(UWUserSettingsTable.ModernCompass, pbClassic),
					fValue(UWUserSettingsTable.ModernCompassDisc, pbClassic),
					fValue(UWUserSettingsTable.ModernScroll, pbClassic),
					fValue(UWUserSettingsTable.ModernGemApart, pbClassic),
					fValue(UWUserSettingsTable.ModernFlasksApart, pbClassic),
					fValue(UWUserSettingsTable.ModernStoneShelf, pbClassic),
					fValue(UWUserSettingsTable.ModernRuneHollow, pbClassic),
					fValue(UWUserSettingsTable.ModernSpellHollow, pbClassic),
					fValue(UWUserSettingsTable.ModernRuneTablet, pbClassic),
					fValue(UWUserSettingsTable.ModernStatsPanel, pbClassic),
					fValue(UWUserSettingsTable.ModernCharacterPage, pbClassic),
					fValue(UWUserSettingsTable.ModernConversationOriginal, pbClassic),
					fValue(UWUserSettingsTable.MinimapHidden, pbClassic),
					fValue(UWUserSettingsTable.ActionBarHidden, pbClassic),
					fValue(UWUserSettingsTable.ModernMessageLines, 0),
			};
			// Modern leaves these six at whatever the player already had.
			if (pbClassic == true)
			{
				lOValues.Add(fValue(UWUserSettingsTable.ModernScrollLines, ClassicModularScrollLines));
				lOValues.Add(fValue(UWUserSettingsTable.ModernScrollWidth, ClassicModularScrollWidth));
				lOValues.Add(fValue(UWUserSettingsTable.ModernCompassOutline, true));
				lOValues.Add(fValue(UWUserSettingsTable.ModernRuneHollowOutline, true));
				lOValues.Add(fValue(UWUserSettingsTable.ModernConversationNoOutline, false));
				lOValues.Add(fValue(UWUserSettingsTable.ModernBacks, string.Empty));
			}
			return lOValues.ToArray();
		}

		private static System.Collections.Generic.KeyValuePair<UWSettingDef, object> fValue(UWSettingDef pODef, object pOValue)
		{
			return new System.Collections.Generic.KeyValuePair<UWSettingDef, object>(pODef, pOValue);
		}
}
