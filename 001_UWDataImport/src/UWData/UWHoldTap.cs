namespace UWDataImport.UWData;

///<summary>One control that does two things, told apart by how long it is held.</summary>
///<remarks><para>Which one a press is is not known until the hold is, so the press cannot be
///acted on the moment it lands.</para>
///<para>What follows the hold differs by the policy. With UseKey the press is kept until the
///control comes back up, and a tap is only reported once it is seen to be released. With
///PadButton a hold ends the press at once. In both, a press is not counted twice: once a hold
///has been taken, the same press does nothing more.</para></remarks>
public sealed class UWHoldTap
{
	///<summary>This build's hold time.</summary>
	public readonly float HoldSeconds;

	///<summary>What a press means by which control it is.</summary>
	///<remarks><para>EndsOnHold is whether a hold ends the press at once.</para>
	///<para>TapNeedsRelease is whether a tap may be told of at once or only once the control is
	///seen to have come back up.</para></remarks>
	private readonly Policy mOPolicy;

	private float mfPressedAt;

	private float mfLastNow;

	public UWHoldTap(float pfHoldSeconds, Policy pOPolicy)
	{
		HoldSeconds = pfHoldSeconds;
		// A null policy gets the pad-button behaviour.
		mOPolicy = pOPolicy ?? PadButton;
	}

	public bool IsPressed { get; private set; }

	///<summary>Whether a hold has been reported for the current press - so that the same press is
	///said to have happened once.</summary>
	public bool HoldDone { get; private set; }

	///<summary>How long the control has been held, as of the last step that saw it.</summary>
	///<remarks>-1 while nothing is pressed. A control that has been pressed but not seen again is
	///held for none of its length yet.</remarks>
	public float HeldSeconds => IsPressed ? mfLastNow - mfPressedAt : -1f;

	///<summary>Records a press and starts its hold time afresh.</summary>
	public void Press(float pfNow)
	{
		IsPressed = true;
		// Cleared so that the new press can report its own hold.
		HoldDone = false;
		mfPressedAt = pfNow;
		mfLastNow = pfNow;
	}

	///<summary>Gives up on the press that is being held, without saying anything about it.</summary>
	public void Cancel() => IsPressed = false;

	///<summary>Reports the current press once, either as a hold or as a tap.</summary>
	///<param name="pbDown">Whether the control is still down this step.</param>
	///<param name="pbReleased">Whether it was seen to come back up this step.</param>
	///<param name="pfNow">The clock's time for this step.</param>
	public ResultEnum Update(bool pbDown, bool pbReleased, float pfNow)
	{
		if (!IsPressed) return ResultEnum.None;
		// Stamped before any early return, so HeldSeconds covers this step even when nothing is
		// reported.
		mfLastNow = pfNow;

		if (pbDown)
		{
			// Example: with a hold time of 0.5 and a press at 2.0, a step at 2.4 reports nothing
			// and one at 2.5 reports the hold. Later steps of the same press report nothing again.
			if (HoldDone || pfNow - mfPressedAt < HoldSeconds) return ResultEnum.None;

			HoldDone = true;

			// Under UseKey the press stays open after a hold, and the step that ends it returns
			// None because HoldDone is set.
			if (mOPolicy.EndsOnHold) IsPressed = false;

			return ResultEnum.Hold;
		}

		// Any step that sees the control up ends the press, whatever it reports.
		IsPressed = false;

		//A control that keeps the press until it is seen coming back up says nothing while it
		//is not, so a press the control is not being read back by again is dropped rather than
		//acted on as a tap.
		if (HoldDone || mOPolicy.TapNeedsRelease && !pbReleased) return ResultEnum.None;

		return ResultEnum.Tap;
	}

	///<summary>The policy this build takes for a key that means nothing but itself.</summary>
	public static readonly Policy UseKey = new() { EndsOnHold = false, TapNeedsRelease = true };

	///<summary>The policy this build takes for a pad button.</summary>
	public static readonly Policy PadButton = new() { EndsOnHold = true, TapNeedsRelease = false };

	///<summary>What a press means by which control it is.</summary>
	public sealed class Policy
	{
		public bool EndsOnHold;

		public bool TapNeedsRelease;
	}

	public enum ResultEnum
	{
		None,
		Hold,
		Tap,
	}
}
