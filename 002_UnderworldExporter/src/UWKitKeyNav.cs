using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport;
using UWData = UWDataImport.UWData;

/// <summary>
/// Keyboard focus for a dialog's entries. Up/Down moves focus over the
/// entries drawn in the previous frame, wrapping at both ends; Left/Right
/// steps a focused slider; Enter, numpad Enter or Space presses the focused
/// entry. Held arrows repeat through <seealso cref="UWData.UWRepeat"/>.
/// <para>Each dialog owns one and calls <see cref="Begin"/> then
/// <see cref="End"/> around its draw, and <see cref="Reset"/> on closing.</para></summary>
public sealed class UWKitKeyNav
{
	public const float FocusFrame = 2f;

	private const float RepeatDelay = 0.4f, RepeatEvery = 0.06f;
	private int miFocus = -1, miCount, miLastTotal;
	private bool mbPress, mbFollowNew;
	private int miCountAtPress;
	private readonly UWData.UWRepeat mORepeat = new UWData.UWRepeat(
		RepeatDelay, RepeatEvery, UWData.UWRepeat.RuleEnum.FromNow);
	private const int KeyUp = 1, KeyDown = 2, KeyLeft = 3, KeyRight = 4;
	private int miSlide;
	private bool mbHeldSlides, mbFocusOnSlider, mbFocusOnSliderNow;

	public bool IsActive => miFocus >= 0;
	/// <summary>Index of the focused entry, or -1 for none.</summary>
	public int Focus => miFocus;
	/// <summary>Slider nudge this frame, if any.</summary>
	public bool Slides => miSlide != 0;

	/// <summary>First entry focused.</summary>
	public void Activate()
	{
		miFocus = 0;
		mbPress = false;
		mbFollowNew = false;
		mbFocusOnSlider = false;
	}

	/// <summary>Back to default (no keyboard).</summary>
	public void Reset()
	{
		miFocus = -1;
		mbPress = false;
		mbFollowNew = false;
		mbFocusOnSlider = false;
	}

	/// <summary>Start of a draw. Without keys or a keyboard, nothing is
	/// sampled; otherwise the arrow of this frame moves focus (wrapping over the
	/// previous frame's count) or steps a focused slider, and Enter, numpad
	/// Enter or Space presses the focused entry.</summary>
	public void Begin( bool pbTakesKeys, bool pbArrowActivates )
	{
		// Begin does not yet know this frame's count, so Up/Down wraps over the last frame's
		// total.
		miCount = 0;
		mbPress = false;
		miSlide = 0;
		mbFocusOnSliderNow = false;

		Keyboard voKeyboard = Keyboard.current;
		if ( !pbTakesKeys || voKeyboard == null )
		{
			// The repeat is cleared so an arrow held meanwhile does not fire once keys return.
			mORepeat.Reset();
			return;
		}
		bool vbPressed = false;
		int viArrow = fArrow( voKeyboard, out vbPressed );
		if ( viArrow != 0 )
		{
			bool vbHorizontal = viArrow == KeyLeft || viArrow == KeyRight;
			int viDirection = viArrow == KeyUp || viArrow == KeyLeft ? -1 : 1;
			// Slide or move is decided only on a fresh press, so the repeats of a held arrow keep
			// doing the same thing even after focus changes.
			if ( vbPressed )
				mbHeldSlides = vbHorizontal && miFocus >= 0 && mbFocusOnSlider;

			if ( vbHorizontal && mbHeldSlides )
			{
				miSlide = viDirection;
			}
			else
			{
				if ( miFocus < 0 )
				{
					if ( pbArrowActivates )
						miFocus = viDirection > 0 ? 0 : Mathf.Max( 0, miLastTotal - 1 );
				}
				else if ( miLastTotal > 0 )
					miFocus = ( miFocus + viDirection + miLastTotal ) % miLastTotal;
				mbFollowNew = false;
			}
		}

		if ( miFocus >= 0 && (
			voKeyboard.enterKey.wasPressedThisFrame
			|| voKeyboard.numpadEnterKey.wasPressedThisFrame
			|| voKeyboard.spaceKey.wasPressedThisFrame ) )
			mbPress = true;
	}

	/// <summary>The arrow for this frame: the one just pressed (checked
	/// Down, Right, Up, Left), else the held arrow when its repeat fires;
	/// 0 for none.</summary>
	private int fArrow( Keyboard pOKeyboard, out bool pbPressed )
	{
		// Unscaled time lets repeats run while time scale is zero.
		float vfNow = Time.unscaledTime;
		int viPressedKind = pOKeyboard.downArrowKey.wasPressedThisFrame
			? KeyDown : pOKeyboard.rightArrowKey.wasPressedThisFrame
			? KeyRight : pOKeyboard.upArrowKey.wasPressedThisFrame
			? KeyUp : pOKeyboard.leftArrowKey.wasPressedThisFrame
			? KeyLeft : 0;
		pbPressed = viPressedKind != 0;
		if ( pbPressed )
		{
			mORepeat.Tick( viPressedKind, true, true, vfNow );
			return viPressedKind;
		}
		int viHeldKind = mORepeat.Held;
		if ( viHeldKind == 0 )
			return 0;
		if ( !mORepeat.Tick( viHeldKind, false, fIsDown( pOKeyboard, viHeldKind ), vfNow ) )
			return 0;
		return viHeldKind;
	}

	private static bool fIsDown( Keyboard pOKeyboard, int piKey )
	{
		switch ( piKey )
		{
			case KeyUp: return pOKeyboard.upArrowKey.isPressed;
			case KeyDown: return pOKeyboard.downArrowKey.isPressed;
			case KeyLeft: return pOKeyboard.leftArrowKey.isPressed;
			default: return pOKeyboard.rightArrowKey.isPressed;
		}
	}

	/// <summary>Whether the next entry, as drawn after <c>pbFocused</c> is read,
	/// is focused; on a press while it is, answers true.</summary>
	public bool Entry( out bool pbFocused )
	{
		int viSlot = miCount++;
		pbFocused = viSlot == miFocus;
		if ( !pbFocused || !mbPress )
			return false;
		mbPress = false;
		mbFollowNew = true;
		miCountAtPress = miLastTotal;
		return true;
	}

	/// <summary>The next control is a slider: when focused, returns this
	/// frame's step (-1/+1, or 0) and swallows any press.</summary>
	public int SliderEntry( out bool pbFocused )
	{
		int viSlot = miCount++;
		pbFocused = viSlot == miFocus;
		if ( !pbFocused )
			return 0;
		mbFocusOnSliderNow = true;
		mbPress = false;
		int viStep = miSlide;
		miSlide = 0;
		return viStep;
	}

	/// <summary>End of a draw: after a press, focus follows to the first entry
	/// added beyond the previous count; focus is kept within the drawn entries,
	/// and the count is kept for the next frame.</summary>
	public void End()
	{
		int viCount = miCount;
		int viFocusOnEntry = miFocus;
		// No entry took the press because focus was past the drawn entries, so it is handled as a
		// press that adds entries.
		if ( mbPress && miFocus >= miCount )
		{
			mbFollowNew = true;
			miCountAtPress = miLastTotal;
		}
		mbPress = false;
		if ( mbFollowNew && viCount > miCountAtPress )
		{
			mbFollowNew = false;
			// The first entry added after the press has the index of the previous count: 4
			// entries, then 6 drawn, puts focus on 4.
			miFocus = miCountAtPress;
		}
		// With nothing drawn, focus stays as it is.
		if ( miFocus >= viCount && viCount > 0 )
			miFocus = viCount - 1;
		// The slider flag holds only if End left focus where it was, so Left/Right never slides an
		// entry that has just gained focus.
		mbFocusOnSlider = mbFocusOnSliderNow && miFocus == viFocusOnEntry;
		miLastTotal = viCount;
	}
}
