using System;

namespace UWDataImport.UWData
{
	/// <summary>Head motion while walking, standing-still jitter, and weapon view jitter.</summary>
	public static class UWHeadBobRules
	{
		public enum ModeEnum { Off, Original, Smooth }

		/// <summary>The bob phase wraps at 256.</summary>
		public const int PhaseRange = 256;

		/// <summary>The smallest bob factor while walking.</summary>
		public const int MinFactor = 2;

		public const int OriginalBaseSpeed = 940;

		public const int JitterLevelStep = 799;

		public const float WeaponRollsPerSecond = 20f;

		public const float WeaponSmoothRollsPerSecond = 6f;

		public const float WeaponSmoothGlidePerSecond = 12f;
		public const float StandingFraction = 0.02f;

		/// <summary>
		/// Sixteen entries, one per 16 phase steps; the second half repeats the first, so a full
		/// phase cycle holds two bobs.
		/// </summary>
		private static readonly int[] miBobTable = { 1, 3, 4, 3, 1, -3, 0, 0, 1, 3, 4, 3, 1, -3, 0, 0 };

		/// <summary>Advances the phase by the seconds walked and wraps it.</summary>
		public static float AdvancePhase(float pfPhase, float pfSeconds)
		{
			// One second walked is one full cycle; e.g. phase 250 plus 0.1 s gives 275.6, wrapped
			// to 19.6.
			return (pfPhase + pfSeconds * PhaseRange) % PhaseRange;
		}

		/// <summary>The original bob: the table entry for the phase times a factor that grows with
		/// the speed; nothing at a quarter of full speed or below.</summary>
		public static int GetOffset(float pfPhase, float pfSpeed, float pfFullSpeed)
		{
			if (pfFullSpeed <= 0.0f || pfSpeed <= pfFullSpeed / 4.0f) return 0;
			if (pfSpeed > pfFullSpeed) pfSpeed = pfFullSpeed;
			// Example with full speed 10: speed 10 gives 10*4/5-1 = 7, speed 5 gives 3, speed 3
			// gives 1, which is raised to MinFactor.
			int liFactor = (int)(pfSpeed * 4.0f / (pfFullSpeed / 2.0f)) - 1;
			if (liFactor < MinFactor) liFactor = MinFactor;
			// Example: phase 40 gives entry 2, which is 4, so the offset is 4 times the factor.
			return miBobTable[((int)pfPhase >> 4) & 15] * liFactor;
		}

		/// <summary>The Smooth bob: the same table and factor, with a Catmull-Rom interpolation
		/// between the entries around the phase.</summary>
		public static float GetSmoothOffset(float pfPhase, float pfSpeed, float pfFullSpeed)
		{
			if (pfFullSpeed <= 0.0f || pfSpeed <= pfFullSpeed / 4.0f) return 0.0f;
			if (pfSpeed > pfFullSpeed) pfSpeed = pfFullSpeed;
			// The factor is not truncated here, so the Smooth bob grows steadily with speed
			// instead of in whole steps.
			float lfFactor = pfSpeed * 4.0f / (pfFullSpeed / 2.0f) - 1.0f;
			if (lfFactor < MinFactor) lfFactor = MinFactor;

			float lfScaled = pfPhase / 16.0f;
			int liIndex = (int)Math.Floor(lfScaled);
			float lfFraction = lfScaled - liIndex;
			// The & 15 wraps the indices, so the entry before index 0 is entry 15.
			float lfPrevious = miBobTable[(liIndex - 1) & 15];
			float lfCurrent = miBobTable[liIndex & 15];
			float lfNext = miBobTable[(liIndex + 1) & 15];
			float lfAfterNext = miBobTable[(liIndex + 2) & 15];
			float lfT2 = lfFraction * lfFraction;
			float lfT3 = lfT2 * lfFraction;
			// At fraction 0 this is the current entry times the factor; the curve passes through
			// every table entry.
			return 0.5f * (2.0f * lfCurrent + (lfNext - lfPrevious) * lfFraction
				+ (2.0f * lfPrevious - 5.0f * lfCurrent + 4.0f * lfNext - lfAfterNext) * lfT2
				+ (3.0f * lfCurrent - lfPrevious - 3.0f * lfNext + lfAfterNext) * lfT3) * lfFactor;
		}

		/// <summary>The jitter level for how fast the avatar is moving, as a fraction of the normal walking
		/// speed: 0 while standing still.</summary>
		public static int GetWeaponJitterLevel(float pfFractionOfNormalSpeed)
		{
			if (pfFractionOfNormalSpeed <= 0.0f) return 0;
			// Example: full speed gives 940*2/799+1 = 3, half speed gives 2, and any slower
			// movement gives at least 1.
			int liSpeed = (int)(pfFractionOfNormalSpeed * OriginalBaseSpeed);
			return liSpeed * 2 / JitterLevelStep + 1;
		}

		/// <summary>How many table positions the jitter cycles through at each level: none at level 0,
		/// -1 for the full table above level 2.</summary>
		public static int GetWeaponJitterRange(int piLevel)
		{
			// Levels above 2 return -1, which stands for the whole table.
			switch (piLevel)
			{
				case 0: return 0;
				case 1: return 5;
				case 2: return 10;
			}
			return -1;
		}
	}
}
