/*
 * Tracks the player's swim counter and lava damage timing. Entering water sets the counter to 96
 * and leaving clears it. SwimCheck then raises the counter on failed skill checks and returns
 * damage once it passes the rules' drown limit. TickLava runs a private tick clock and counts the
 * damage rolls that fall due at a fixed interval. It caps the catch-up at 64 ticks. SecondsToTicks
 * converts seconds at 256 ticks per second.
 */
using System;

namespace UWDataImport.UWData
{
public sealed class UWPlayerTerrainRules
{
	public const int SwimCounterOnEntering = 96;
	public const int SwimCounterCheckThreshold = 80;
	public const int SwimCounterRiseLimit = 140;
	public const int SwimCounterDrownThreshold = 120;
	public const int LavaBacklogTicks = 64;
	public const int LavaRollTicks = 8;
	public const int LavaHitOneIn = 5;
	public const int LavaHitDamage = 1;

	private bool mbWasSwimming;
	
	private long mlLavaNow;
	private long mlNextLavaRoll;
	private bool mbLavaRunning;

	public int SwimCounter
	{
		get;
		private set;
	}

	public void LoadSwimCounter(int piCounter)
	{
		// The mask keeps the counter within 0..255. A nonzero counter counts as already swimming,
		// so the next UpdateSwimming(true) keeps the loaded value.
		this.SwimCounter = (piCounter & 255);
		this.mbWasSwimming = (this.SwimCounter > 0);
	}

	public void UpdateSwimming(bool pbSwimming)
	{
		// Only a change between dry and swimming resets the counter, so staying in water keeps
		// what has built up.
		if (pbSwimming == this.mbWasSwimming)
		{
			return;
		}
		this.SwimCounter = (pbSwimming ? SwimCounterOnEntering : 0);
		this.mbWasSwimming = pbSwimming;
	}

	public int SwimCheck(int piSkill, int piLoad)
	{
		if (this.SwimCounter <= SwimCounterCheckThreshold)
		{
			return 0;
		}
		UWRulesVitals.SwimRules swim = UWRules.Current.Vitals.Swim;
		UWSkillCheck.ResultEnum resultEnum = UWSkillCheck.Check(piSkill, piLoad);
		if (!UWSkillCheck.IsSuccess(resultEnum) && this.SwimCounter < swim.RiseBelow)
		{
			// Addition binds before the mask, so the sum wraps within a byte. A worse check result
			// gives a larger first dice argument.
			this.SwimCounter = (this.SwimCounter + UWRandom.RollDice(3 - (int)resultEnum, 4) & 255);
		}
		if (this.SwimCounter <= swim.DrownAbove)
		{
			return 0;
		}
		// This is a second, separate skill check. A result value of 2 means no damage, and a
		// result of 0 rolls RollDice(2, 4).
		int liShortfall = 2 - (int)UWSkillCheck.Check(piSkill, piLoad);
		if (liShortfall == 0)
		{
			return 0;
		}
		return UWRandom.RollDice(2, liShortfall + 2);
	}

	public int TickLava(int piPitTicks, bool pbOnLava, bool pbDragonSkinBoots, int piIntervalTicks, double pdChance)
	{
		// Negative elapsed time is dropped. The clock advances even off lava, so schedule
		// comparisons stay current.
		this.mlLavaNow += (long)Math.Max(0, piPitTicks);
		if (!pbOnLava || UWGameSession.Current.Game.Motion.LavaSpares(pbDragonSkinBoots))
		{
			this.mbLavaRunning = false;
			return 0;
		}
		// The schedule restarts on a fresh entry onto lava, or when the pending roll is over 64
		// ticks stale, so a long gap cannot release a burst of hits.
		if (!this.mbLavaRunning || this.mlNextLavaRoll < this.mlLavaNow - LavaBacklogTicks)
		{
			this.mlNextLavaRoll = this.mlLavaNow;
		}
		this.mbLavaRunning = true;
		int liInterval = Math.Max(1, piIntervalTicks);
		int liHits = 0;
		// There is one roll per elapsed interval. For example, with interval 8, now 100 and next
		// 84, the loop rolls at 84, 92 and 100, and the next roll is at 108.
		while (this.mlLavaNow >= this.mlNextLavaRoll)
		{
			this.mlNextLavaRoll += (long)liInterval;
			if (UWRandom.NextDouble() < pdChance)
			{
				liHits++;
			}
		}
		return liHits;
	}

	public static int SecondsToTicks(float pfSeconds)
	{
		// For example, 0.5 seconds gives 128 ticks, and tiny values still give at least 1.
		return Math.Max(1, UWRounding.HalfToEven(pfSeconds * 256f));
	}
}
}
