/*
 * Gathers the experience numbers into one mutable object: four top-level fields and three nested
 * rule objects for kills, maximum hit points and the skill-raise roll. Each field carries the
 * UWRule key under which its named class reads it. The arrays start as copies of the static
 * tables, so writing into them here leaves those tables as they were.
 */
namespace UWDataImport.UWData
{
    // How the game counts experience: the level table, the skill points, the cap, what killing something
    // awards, the maximum hit points and the roll of a skill raise. UWExperience, UWCritterRules, UWPlayerVitals.
    public sealed class UWRulesExperience
    {
        /// <summary>
        /// At 500, one point of the level table is 500 tenths, which is 50 experience, so a table
        /// entry of 3 stands for 150 experience.
        /// </summary>
        [UWRule(typeof(UWExperience), "PointsPerLevelUnit", "Experience (in tenths) per point of the level table.", Minimum = 1)]
        public int PointsPerLevelUnit = 500;
        [UWRule(typeof(UWExperience), "myLevelUpAt", "Points of the level table each level needs, levels 1 to 16 (16 numbers).", Minimum = 0)]
        public int[] LevelUpAt = (int[])UWExperience.myLevelUpAt.Clone();
        [UWRule(typeof(UWExperience), "ExperiencePerSkillPoint", "Experience (in tenths) per skill point, independent of the level.", Minimum = 1)]
        public int PerSkillPoint = 3000;
        /// <summary>
        /// 96000 tenths is 9600 experience.
        /// </summary>
        [UWRule(typeof(UWExperience), "AwardCap", "Whoever holds more experience (in tenths) than this gains nothing any more.")]
        public int AwardCap = 96000;

        public readonly KillRules Kill = new KillRules();
        public readonly MaxHealthRules MaxHealth = new MaxHealthRules();
        public readonly SkillRaiseRules SkillRaise = new SkillRaiseRules();

        public sealed class KillRules
        {
            [UWRule(typeof(UWCritterRules), "ExperienceFactor",
                "A kill yields this times the creature's experience value, plus two dice of it.")]
            public int Factor = 4;
        }

        public sealed class MaxHealthRules
        {
            [UWRule(typeof(UWExperience), "MaximumHealthBase", "Maximum hit points before strength and level.")]
            public int Base = 30;
            /// <summary>
            /// With the defaults, Strength 20 at level 5 gives 30 + 20 * 5 / 5 = 50 hit points.
            /// </summary>
            [UWRule(typeof(UWExperience), "MaximumHealthDivisor", "Maximum hit points: strength times level, divided by this.", Minimum = 1)]
            public int StrengthLevelDivisor = 5;
        }

        public sealed class SkillRaiseRules
        {
            [UWRule(typeof(UWPlayerVitals), "msSkillRollRange",
                "The extra point's roll range per governing attribute: Strength, Dexterity, Intelligence (3 numbers).", Minimum = 1)]
            public int[] ChanceRange = (int[])UWPlayerVitals.msSkillRollRange.Clone();
        }
    }
}
