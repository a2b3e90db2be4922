using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The experience levels: the level table, the skill points and the maximum hit points, all in
    /// the current rules (experience.*). Experience is counted in tenths.
    /// </summary>
    public static class UWExperience
    {
        public const int PointsPerLevelUnit = 500;
        public const int ExperiencePerSkillPoint = 3000;
        public const int AwardCap = 96000;
        public const int MaximumHealthBase = 30;
        public const int MaximumHealthDivisor = 5;
        public const int FirstLevel = 1;
        public const int ManaPerManaSkill = 3;

        /// <summary>
        /// Table points each level needs, levels 1 to 16; the last level is reached at the award
        /// cap (192 * 500 = 96000).
        /// </summary>
        public static readonly int[] myLevelUpAt = { 0, 1, 2, 3, 4, 6, 8, 12, 16, 24, 32, 48, 64, 96, 128, 192 };

        /// <summary>
        /// The level a total earns: level 5 from 2000 tenths (table 4) until 3000 (table 6).
        /// </summary>
        public static int LevelFor(int piExperience)
        {
            UWRulesExperience lORules = UWRules.Current.Experience;
            int liLevel = FirstLevel;
            for (int liAt = 1; liAt < lORules.LevelUpAt.Length; liAt++)
            {
                if ((long)lORules.LevelUpAt[liAt] * lORules.PointsPerLevelUnit > piExperience)
                {
                    break;
                }
                liLevel = liAt + 1;
            }
            return liLevel;
        }

        /// <summary>
        /// The total the level after this one needs, or -1 from the last level on.
        /// </summary>
        public static int GetNextLevelExperience(int piLevel)
        {
            UWRulesExperience lORules = UWRules.Current.Experience;
            // Level 1's next level is table entry 1; a level below 1 counts as level 1.
            int liAt = Math.Max(FirstLevel, piLevel);
            return liAt >= lORules.LevelUpAt.Length ? -1 : lORules.LevelUpAt[liAt] * lORules.PointsPerLevelUnit;
        }

        /// <summary>
        /// Skill points a total has earned in all; a player holds the earned ones not yet spent.
        /// </summary>
        public static int SkillPointsEarned(int piExperience)
        {
            return Math.Max(0, piExperience) / UWRules.Current.Experience.PerSkillPoint;
        }

        /// <summary>
        /// Strength 20 at level 5 gives 30 + 20 * 5 / 5 = 50.
        /// </summary>
        public static int MaximumHealth(int piStrength, int piLevel)
        {
            UWRulesExperience.MaxHealthRules lORules = UWRules.Current.Experience.MaxHealth;
            return lORules.Base + piStrength * piLevel / lORules.StrengthLevelDivisor;
        }

        /// <summary>The mana a Mana skill holds: skill 10 holds 30.</summary>
        public static int MaximumMana(int piManaSkill)
        {
            return Math.Min(255, Math.Max(0, piManaSkill) * ManaPerManaSkill);
        }
    }
}
