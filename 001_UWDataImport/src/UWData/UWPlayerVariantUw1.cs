/*
 * Provides fixed player rules for the first game variant through IUWPlayerVariant. These cover
 * timing constants, experience gating and reduction, and sleep limits. They also fix trap targets
 * at 8 and allow mana restoration anywhere.
 */
namespace UWDataImport.UWData
{
public sealed class UWPlayerVariantUw1 : IUWPlayerVariant
{
	public const int TrapCheckDifficulty = 8;
	public const int LevelUpMessage = 148;

	public int LongCycleTicks
	{
		get
		{
			return 24;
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
			return 21;
		}
	}

	public int ExplorationWeight(int piDungeonLevel)
	{
		return piDungeonLevel;
	}

	public bool HasOrbLair
	{
		get
		{
			return true;
		}
	}

	public UWExperienceGateEnum ExperienceGate(UWRulesExperience pORules, int piExperience, int piGain)
	{
		// Only the current total is checked against AwardCap, and the size of the gain is ignored.
		if (piExperience <= pORules.AwardCap)
		{
			return UWExperienceGateEnum.Count;
		}
		return UWExperienceGateEnum.Ignore;
	}

	public int ExperienceGain(int piGain, int piDungeonLevel, int piCharacterLevel)
	{
		// For example, on dungeon level 3 a character above level 8 gets 1 + gain/2, so a gain of
		// 10 becomes 6.
		if ((piDungeonLevel << 1) + 2 < piCharacterLevel)
		{
			return 1 + piGain / 2;
		}
		return piGain;
	}

	public bool MaySleepAt(UWRules pORules, int piDungeonLevel)
	{
		// Sleep is refused only on the level that the rules name as the void.
		return piDungeonLevel != UWLevelIds.Number(pORules.Levels.Void);
	}

	public bool IsHeldAwake
	{
		get
		{
			return false;
		}
	}

	public int CampLine(int piHow)
	{
		// The camp line is the same for every value of piHow.
		return 16;
	}

	public bool PassingOutKills
	{
		get
		{
			return false;
		}
	}

	public bool HasGaramonDreams
	{
		get
		{
			return true;
		}
	}

	public int TrapDetectTarget()
	{
		return 8;
	}

	public int TrapDisarmTarget()
	{
		return 8;
	}

	public bool MayRestoreMana(int piDungeonLevel, int piTileX)
	{
		return true;
	}
}
}
