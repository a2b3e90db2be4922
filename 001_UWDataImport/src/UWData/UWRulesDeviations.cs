/*
 * Holds the switches for the places where play departs from the original on purpose. Each bool
 * carries a UWRule attribute that names the class reading it, its key and its meaning. Every
 * switch but DebrisLosesSpell starts true, so a fresh instance has the departures on and the
 * exploit left in. SetOriginalBugFixes and SetExploitFixes each write a group of fields at once,
 * so whichever runs last decides a field: a group switch or a direct assignment.
 * OrbManaAsideOnlyWhileOrbStands and FollowerLandsWhereItCanStand are in neither group and keep
 * whatever was set on them.
 */
namespace UWDataImport.UWData
{
    // Where this game deliberately deviates from the original. SetOriginalBugFixes and SetExploitFixes switch
    // the deviations of a Game option together.
    public sealed class UWRulesDeviations
    {
        /// <summary>
        /// It has no initializer, so it starts false and the debris keeps its spell until
        /// SetExploitFixes(true) or a direct assignment turns it on.
        /// </summary>
        [UWRule(typeof(UWObjectDamageRules), "DebrisLosesSpellApplied",
            "The debris of a destroyed potion or scroll drops the spell it carried (false: as the original, the pile casts it for ever). Set by the Game option Remove exploits of the original.")]
        public bool DebrisLosesSpell;

        /// <summary>
        /// Writes one value into six fields. Calling it with false after something has switched
        /// some of them on puts all six back off.
        /// </summary>
        public void SetOriginalBugFixes(bool pbOn)
        {
            ConversationPatches = pbOn;
            UnpushableNpcs = pbOn;
            TidyLeakedObjects = pbOn;
            GroundedFlightBouncesOnIce = pbOn;
            EveryEnterExitTrigger = pbOn;
            MisplacedObjectsMoved = pbOn;
        }

        /// <summary>
        /// The exploit group holds this one field only, so calling this is the same as assigning
        /// DebrisLosesSpell directly.
        /// </summary>
        public void SetExploitFixes(bool pbOn)
        {
            DebrisLosesSpell = pbOn;
        }

        // Conversations run with the fixes of the original's script bugs applied (UWConversationPatches).
        [UWRule(typeof(UWConversationPatches), "PatchesApplied",
            "Conversations run with Underworld Revisited's fixes of the original's script bugs (false: the scripts as shipped).")]
        public bool ConversationPatches = true;

        // The Tybal orb cap: mana held back on level 7.
        [UWRule(typeof(UWTybalOrbRules), "ManaAsideOnlyWhileOrbStands",
            "A new maximum of mana on level 7 is held back only while Tybal's orb stands (false: on level 7 always).")]
        public bool OrbManaAsideOnlyWhileOrbStands = true;

        [UWRule(typeof(UWCreatureActor), "FollowerLandsWhereItCanStand",
            "A follower that jumps to the player refuses a solid tile and the wrong medium (false: any tile of the map).")]
        public bool FollowerLandsWhereItCanStand = true;

        [UWRule(typeof(UWCreatureActor), "UnpushableNpcsApplied",
            "The creatures of story.unpushableNpcs (Judy) cannot be pushed over the edge of their ledge (false: as the original).")]
        public bool UnpushableNpcs = true;

        [UWRule(typeof(UWLevelWriter), "TidyLeakedObjectsApplied",
            "Saving frees the leaked copy of a stack split on a too heavy pickup in the original (false: the slot stays taken).")]
        public bool TidyLeakedObjects = true;

        [UWRule(typeof(UWPlayerMotion), "GroundedFlightBouncesOnIceApplied",
            "Standing on the second game's ice under Levitate or Fly the player bounces off walls as without the spell (false: as the original, he slides along them and sticks head-on). Set by the Game option Fix bugs of the original.")]
        public bool GroundedFlightBouncesOnIce = true;

        [UWRule(typeof(UWTrapRulesUw2), "EveryEnterExitTriggerApplied",
            "Every enter or exit trigger of a square goes off in the second game, not only the first of its list (false: as the original, the Guardian's speech in Killorn Keep and a meeting place of Miranda's never come). Set by the Game option Fix bugs of the original.")]
        public bool EveryEnterExitTrigger = true;

        [UWRule(typeof(UWPlacementFixes), "MisplacedObjectsMovedApplied",
            "Things the level data puts in the wrong place are drawn where they were meant to be, the second game's writing over the door on level 12 (false: as the original). Set by the Game option Fix bugs of the original.")]
        public bool MisplacedObjectsMoved = true;
    }
}
