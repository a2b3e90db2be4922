using UnityEngine;

/// <summary>
/// How far the pointer travels before a press is dragged rather than clicked - the rule is the
/// shared click arithmetic's, taken in game pixels, with the screen the engine was measured on
/// standing in for the monitor the viewport is fitted to.  Modern play uses a fixed screen
/// distance instead.
/// </summary>
public static class UWDragDistance
{
	/// <summary>The drag threshold in screen pixels for Modern play.</summary>
	public const float ModernPixels = 6f;

	/// <summary>Whether the travel between two screen positions is past the drag threshold.</summary>
	public static bool Crossed(Vector2 pOFrom, Vector2 pOTo)
	{
		// The Modern threshold is inclusive: exactly 6 screen pixels counts as a drag.
		if (UWControlScheme.IsModern) { return Vector2.Distance(pOFrom, pOTo) >= ModernPixels; }

		// Both scales are floored so a zero scale never divides by zero.
		float lfScreenScale = Mathf.Max(0.0001f, UWUiFit.Scale);
		float lfBoxScale = Mathf.Max(0.0001f, lfScreenScale * UWClassicScreen.HorizontalPixelFactor);
		// This converts travel to game pixels. Example: with Scale 3 and HorizontalPixelFactor
		// 1.2, 36 screen pixels across is 10 game pixels, and 36 down is 12.
		return UWDataImport.UWData.UWClickRules.IsDrag((pOTo.x - pOFrom.x) / lfBoxScale, (pOTo.y - pOFrom.y) / lfScreenScale);
	}
}
