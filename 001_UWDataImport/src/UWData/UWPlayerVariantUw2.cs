/*
 * Supplies player rules for the second game variant. Dungeon levels are grouped into worlds of
 * eight. Some answers read the live session's player record for the current level or pits state,
 * with fallbacks when there is no session. Experience is capped, halved with random rounding, and
 * reduced again for characters far above the current world.
 */
namespace UWDataImport.UWData
{
public sealed class UWPlayerVariantUw2 : IUWPlayerVariant
{
	public const int ExperienceCeiling = 524272;
	private const int LevelsPerWorld = 8;
	public const int CycleTicks = 30;
	public const int LevelUpMessage = 162;
	public const int TickLength = 20;
	private const int BedrollLine = 23;
	private const int BedLine = 24;
	public const int AcademyWorld = 5;
	public const int AcademyManaColumn = 25;

	public int LongCycleTicks
	{
		get
		{
			return CycleTicks;
		}
	}

	public int LevelUpString
	{
		get
		{
			return LevelUpMessage;
		}
	}

	public int TickSeconds
	{
		get
		{
			return TickLength;
		}
	}

	public int ExplorationWeight(int piDungeonLevel)
	{
		// For example, level 17 gives weight 3.
		return piDungeonLevel / 8 + 1;
	}

	public bool HasOrbLair
	{
		get
		{
			return false;
		}
	}

	public UWExperienceGateEnum ExperienceGate(UWRulesExperience pORules, int piExperience, int piGain)
	{
		// A gain that would pass the ceiling is dropped entirely. Gains past AwardCap still count,
		// but without levelling.
		if (piExperience + piGain > ExperienceCeiling)
		{
			return UWExperienceGateEnum.Ignore;
		}
		if (piExperience + piGain <= pORules.AwardCap)
		{
			return UWExperienceGateEnum.Count;
		}
		return UWExperienceGateEnum.CountWithoutLevels;
	}

	public int ExperienceGain(int piGain, int piDungeonLevel, int piCharacterLevel)
	{
		// A positive gain is halved with random rounding, so 7 becomes 3 or 4. Zero and negative
		// gains pass unchanged.
		int liGain = (piGain > 0) ? ((piGain + UWRandom.Next(2)) / 2) : piGain;
		// For example, level 12 is world 1, so the threshold is 4, and a level 5 character gets
		// liGain/2 + 1.
		if ((piDungeonLevel - 1) / LevelsPerWorld * 2 + 2 < piCharacterLevel)
		{
			return liGain / 2 + 1;
		}
		return liGain;
	}

	public bool MaySleepAt(UWRules pORules, int piDungeonLevel)
	{
		return true;
	}

	private static bool fIsInPits
	{
		get
		{
			return UWGameSession.Current != null && UWPlayerRecordUw2.IsInPits(UWGameSession.Current.PlayerFileUw2);
		}
	}

	public bool IsHeldAwake
	{
		get
		{
			return UWPlayerVariantUw2.fIsInPits;
		}
	}

	public int CampLine(int piHow)
	{
		switch (piHow)
		{
			case 2:
				return BedLine;
			case 1:
				return BedrollLine;
		}
		return 16;
	}

	public bool PassingOutKills
	{
		get
		{
			return UWPlayerVariantUw2.fIsInPits;
		}
	}

	public bool HasGaramonDreams
	{
		get
		{
			return false;
		}
	}

	public int TrapDetectTarget()
	{
		return UWObjectSpellRulesUw2.DetectTarget(UWPlayerVariantUw2.fDungeonLevel);
	}

	public int TrapDisarmTarget()
	{
		return UWObjectSpellRulesUw2.DisarmTarget(UWPlayerVariantUw2.fDungeonLevel);
	}

	private static int fDungeonLevel
	{
		get
		{
			// Falls back to level 1 when there is no session or player record.
			if (UWGameSession.Current == null || UWGameSession.Current.PlayerFileUw2 == null)
			{
				return 1;
			}
			return UWPlayerRecordUw2.Level(UWGameSession.Current.PlayerFileUw2);
		}
	}

	public bool MayRestoreMana(int piDungeonLevel, int piTileX)
	{
		if (piDungeonLevel <= 0)
		{
			return true;
		}
		int liLevelInWorld = (piDungeonLevel - 1) % LevelsPerWorld + 1;
		// Only world 5 (levels 41 to 48) restricts mana. Its first level is allowed, and so is its
		// eighth level at column 25 or beyond. For example, level 45 falls in the middle of that
		// world and is refused.
		return (piDungeonLevel - 1) / LevelsPerWorld != AcademyWorld || liLevelInWorld <= 1 || (liLevelInWorld >= LevelsPerWorld && piTileX >= AcademyManaColumn);
	}
}
}
