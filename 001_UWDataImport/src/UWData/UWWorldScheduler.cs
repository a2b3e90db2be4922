using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{

//
// The world's own clock and the tasks waiting on it
//
// Time is kept in engine ticks; delays can be asked for in table units of TicksPerUnit ticks. Everything is
// run from this one clock, so nothing runs while the world is not allowed to advance, and each pass only
// runs what was queued before that pass began.
//
public sealed class UWWorldScheduler
{
	//
	// Engine ticks to a table unit
	//
	public const int TicksPerUnit = 16;

	//
	// The time on it
	//
	public long Now
	{
		get;
		private set;
	}

	//
	// The same time in the table units anything waiting is quoted in
	//
	public long NowUnits
	{
		get
		{
			// Integer division truncates, so 47 ticks is 2 units.
			return Now / TicksPerUnit;
		}
	}

	//
	// How many things are scheduled and not yet run
	//
	public int Pending
	{
		get
		{
			return mOTimed.Count + mOAfterConversation.Count;
		}
	}

	//
	// How many regularly repeated steps are still running
	//
	public int RunningSteps
	{
		get
		{
			return mOPerFrame.Count;
		}
	}

	//
	// Something to do once some number of time units have gone past
	//
	public void After (int piUnits, Action pAction)
	{
		// Negative units count as 0. The multiplication is done in long, so a large count does not
		// overflow an int. For example, 3 units is 48 ticks.
		AfterTicks (Math.Max (0, piUnits) * (long)TicksPerUnit, pAction);
	}

	//
	// Something to do once some number of ticks have gone past
	//
	public void AfterTicks (long plTicks, Action pAction)
	{
		if (pAction == null)
			return;

		// Order comes from one counter shared by all three queues. It breaks ties between equal
		// due times and sets what a pass may run.
		mOTimed.Add (new Timed { Due = Now + Math.Max (0, plTicks), Order = mlNextOrder++, Action = pAction });
	}

	//
	// Something to do once the current conversation (if any) has finished
	//
	public void AfterConversation (Action pAction)
	{
		if (pAction != null)
			mOAfterConversation.Add (new Waiting { Order = mlNextOrder++, Action = pAction });
	}

	//
	// Something which is repeated every time the world advances, for as long as it returns true
	//
	public void EveryAdvance (Func<bool> pFStep)
	{
		if (pFStep != null)
			mOPerFrame.Add (new Step { Order = mlNextOrder++, Run = pFStep });
	}

	//
	// Brings it forward by the same game time the engine's own is brought forward by
	//
	// Called with the number of clock ticks from the clock pit, once per window return, so the two only
	// diverge over the length of one frame rather than over however long they have been apart.
	//
	public void Advance (int piPitTicks, bool pbWorldRuns)
	{
		// Taken before anything runs, so anything queued by an action run in this pass gets an
		// order at or above the stamp and waits.
		mlAdvanceStamp = mlNextOrder;

		if (!pbWorldRuns)
		{
			//
			// While the world is held, what was waiting before this pass is armed, so it runs as soon as the
			// world runs again.
			//
			foreach (Waiting oWaiting in mOAfterConversation)
			{
				if (oWaiting.Order < mlAdvanceStamp)
					oWaiting.Armed = true;
			}

			return;
		}

		// Negative ticks do not move the clock back.
		Now += Math.Max (0, piPitTicks);

		// Timed actions run first, then those waiting on a conversation, then the repeated steps.
		fRunTimed ();
		fRunAfterConversation ();
		fRunPerFrame ();
	}

	//
	// Forgets everything waiting
	//
	// For a change of level, where what was waiting to happen on the one being left has no tile to happen on
	//
	public void Clear ()
	{
		mOTimed.Clear ();
		mOAfterConversation.Clear ();
		mOPerFrame.Clear ();
	}

	//
	// Runs each thing whose time has come, in the order they are due, by that being checked afresh each time
	// something is taken
	//
	// * Taking one action out of the collection before going on to the next, to check whether some action
	//	taken since the start has changed what is due.
	//
	private void fRunTimed ()
	{
		while (true)
		{
			int liDue = -1;

			for (int liIndex = 0; liIndex < mOTimed.Count; liIndex++)
			{
				Timed oTimed = mOTimed[liIndex];

				//
				// Only what was queued before this pass began is run in it.
				//
				if (oTimed.Due <= Now && oTimed.Order < mlAdvanceStamp)
				{
					// Picks the earliest due time and, on a tie, the earliest queued. The list is
					// rescanned after each run because an action may add, remove or clear entries.
					if (liDue < 0 || oTimed.Due < mOTimed[liDue].Due || (oTimed.Due == mOTimed[liDue].Due && oTimed.Order < mOTimed[liDue].Order))
						liDue = liIndex;
				}
			}

			if (liDue < 0)
				return;

			Action oAction = mOTimed[liDue].Action;
			// Removed before it runs, so an action that throws or re-enters the scheduler is not
			// run a second time.
			mOTimed.RemoveAt (liDue);

			oAction ();
		}
	}

	//
	// Runs what waited for a conversation, once it has been armed
	//
	private void fRunAfterConversation ()
	{
		// A snapshot, because actions may change the list while it is being walked.
		foreach (Waiting oWaiting in mOAfterConversation.ToArray ())
		{
			if (oWaiting.Order >= mlAdvanceStamp || !mOAfterConversation.Contains (oWaiting))
				continue;

			// Running takes two passes: one that arms and one that runs, and the arming pass may
			// be a held one.
			if (!oWaiting.Armed)
			{
				oWaiting.Armed = true;
				continue;
			}

			mOAfterConversation.Remove (oWaiting);
			oWaiting.Action ();
		}
	}

	//
	// Runs each repeated step once
	//
	private void fRunPerFrame ()
	{
		foreach (Step oStep in mOPerFrame.ToArray ())
		{
			if (oStep.Order >= mlAdvanceStamp || !mOPerFrame.Contains (oStep))
				continue;

			//
			// A step returns false when done. One queued during this pass waits for the next.
			//
			if (!oStep.Run ())
				mOPerFrame.Remove (oStep);
		}
	}

	//
	// The order the next queued thing gets
	//
	private long mlNextOrder;

	//
	// The order at which the current pass began
	//
	private long mlAdvanceStamp;

	private readonly List<Timed> mOTimed = new List<Timed> ();

	private readonly List<Waiting> mOAfterConversation = new List<Waiting> ();

	private readonly List<Step> mOPerFrame = new List<Step> ();

	private struct Timed
	{
		public long Due;
		public long Order;
		public Action Action;
	}

	/// <summary>
	/// A class rather than a struct, so setting Armed through a foreach variable changes the stored
	/// entry.
	/// </summary>
	private sealed class Waiting
	{
		public long Order;
		public bool Armed;
		public Action Action;
	}

	private sealed class Step
	{
		public long Order;
		public Func<bool> Run;
	}
}

}
