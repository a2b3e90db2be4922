using UnityEngine;

/*  UWHelpFlowText.cs
 *  PURPOSE: Shared building blocks for the help text: the accented inline run (a <color> tag over the theme accent) and the accented definition term, plus the help layout sizes.
 */

public static class UWHelpFlowText
{
	/// <summary>Edge of a rune icon beside its text.</summary>
	public const  float RuneIconSize   = 22f;

	/// <summary>Gap between a rune icon and its word.</summary>
	public const float RuneTextGap = 8f;

	/// <summary>The controls page's control-word column width.</summary>
	public const float ControlsKeyWidth = 130f;

	/// <summary>The controls page's control glyph edge.</summary>
	public const float ControlsGlyphSize = 32f;

	/// <summary>Accent inline colouring: a <color> tag over the theme accent (UWGuiTheme.AccentHex).</summary>
	/// <returns>The text wrapped in a <color> tag.</returns>
	public static string Accent(string psValue)
	{
		// The value goes in as is, so rich-text tags inside it stay live. AccentHex must lack its
		// '#', since one is added here.
		return "<color=#" + UWGuiTheme.AccentHex + ">" + psValue + "</color>";
	}

	/// <summary>One definition term: the accented key in bold.</summary>
	/// <returns>The styled term.</returns>
	public static string Keys(string psKeys)
	{
		// Bold sits inside the colour tag, and the closing tags are in reverse order to keep them
		// nested.
		return "<color=#" + UWGuiTheme.AccentHex + "><b>" + psKeys + "</b></color>";
	}
}
