/*
 * Names the levels the game singles out as 0-based numbers, each tagged with the UWRule key of the
 * class that reads it.
 */
namespace UWDataImport.UWData
{
    // The levels the game singles out: the new-game levels, the levels the special traps name and where the
    // level-specific aids are active.
    public sealed class UWRulesLevels
    {
        /// <summary>
        /// It has no initializer, so it is 0, which is the first level of the second game.
        /// </summary>
        [UWRule(typeof(UWCreaturePass), "LevelUw2",
            "Ultima Underworld II: the level where the aid 'walk through peaceful people' works, the castle (0-based).", Minimum = 0)]
        public int PassPeacefulUw2;
        /// <summary>
        /// Levels are counted from 0, so 1 is the second level and Void's 8 is the ninth.
        /// </summary>
        [UWRule(typeof(UWLevelIds), "NewMoonstone", "The level a new game's moonstone lies on (0-based).", Minimum = 0)]
        public int NewMoonstone = 1;
        [UWRule(typeof(UWLevelIds), "CupOfWonder", "The level of the Cup of Wonder, where the mandolin's melody and the shrine's direction point (0-based).", Minimum = 0)]
        public int CupOfWonder = 2;
        [UWRule(typeof(UWLevelIds), "Bullfrog", "The level of the bullfrog puzzle; its trap says so on any other (0-based).", Minimum = 0)]
        public int Bullfrog = 3;
        [UWRule(typeof(UWLevelIds), "Lair", "Tybal's lair, where his orb holds the mana back (0-based).", Minimum = 0)]
        public int Lair = 6;
        [UWRule(typeof(UWLevelIds), "Volcano", "The volcano's level, where a talisman burns in its lava (0-based).", Minimum = 0)]
        public int Volcano = 7;
        [UWRule(typeof(UWLevelIds), "Void", "The Ethereal Void: no magic, no sleep, drawn unlit, nothing comes to rest (0-based).", Minimum = 0)]
        public int Void = 8;
    }
}
