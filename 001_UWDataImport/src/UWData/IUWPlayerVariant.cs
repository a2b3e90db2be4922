namespace UWDataImport.UWData
{
    /// <summary>
    /// Where the two games' player rules differ: the tick, experience, sleep and trap targets.
    /// </summary>
    public interface IUWPlayerVariant
    {
        // Player ticks in one long cycle (the light sources burn down once per cycle).
        int LongCycleTicks { get; }

        // The general string that announces a new level.
        int LevelUpString { get; }

        // Real seconds between two player ticks.
        int TickSeconds { get; }

        int ExplorationWeight(int piDungeonLevel);

        bool HasOrbLair { get; }

        UWExperienceGateEnum ExperienceGate(UWRulesExperience pORules, int piExperience, int piGain);

        int ExperienceGain(int piGain, int piDungeonLevel, int piCharacterLevel);

        bool MaySleepAt(UWRules pORules, int piDungeonLevel);

        bool IsHeldAwake { get; }

        int CampLine(int piHow);

        bool PassingOutKills { get; }

        bool HasGaramonDreams { get; }

        int TrapDetectTarget();

        int TrapDisarmTarget();

        bool MayRestoreMana(int piDungeonLevel, int piTileX);
    }
}
