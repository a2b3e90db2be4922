/*
 * Holds the rune-magic numbers as mutable fields: the mana per circle at the top level and eight
 * nested rule objects, one for each casting step or spell family. Each field carries the UWRule
 * key under which the named class reads it. The nested objects are readonly references, so their
 * fields are changed in place. Fields marked Minimum = 0 accept zero from rules.json but nothing
 * below it; the bonuses, the cast delay and the backfire floor set no minimum here.
 */
namespace UWDataImport.UWData
{
    // Rune magic: what a spell costs and how strongly it works - the mana per circle (UWRunicMagic), the
    // casting check, the pause after a cast and the duration classes (UWSpellCasting), the backfire damage
    // (UWDamagePipeline), the area and damage spells (UWAreaSpellRules, UWTargetSpellRules, UWMiscSpellRules).
    public sealed class UWRulesMagic
    {
        /// <summary>
        /// At 3, circle 1 costs 3 mana and circle 5 costs 15.
        /// </summary>
        [UWRule(typeof(UWRunicMagic), "ManaPerCircle",
            "Mana a rune spell costs per circle (circle 1 costs this, circle 8 eight times it).", Minimum = 0)]
        public int ManaPerCircle = 3;

        public readonly CastingCheckRules CastingCheck = new CastingCheckRules();
        public readonly CastDelayRules CastDelay = new CastDelayRules();
        public readonly DurationRules Duration = new DurationRules();
        public readonly BackfireRules Backfire = new BackfireRules();
        public readonly FlameWindRules FlameWind = new FlameWindRules();
        public readonly SheetLightningRules SheetLightning = new SheetLightningRules();
        public readonly AreaHitsRules AreaHits = new AreaHitsRules();
        public readonly PoisonRules Poison = new PoisonRules();
        public readonly TremorRules Tremor = new TremorRules();

        public sealed class CastingCheckRules
        {
            [UWRule(typeof(UWSpellCasting), "CastingCheckBonus", "Added to the Casting skill for the casting check.")]
            public int Bonus = 5;
            /// <summary>
            /// With the defaults, a circle 4 spell has a target of 8, against which Casting + 5 is
            /// checked.
            /// </summary>
            [UWRule(typeof(UWSpellCasting), "CastingCheckPerCircle", "The casting check's target per circle of the spell.")]
            public int PerCircle = 2;
        }

        public sealed class CastDelayRules
        {
            [UWRule(typeof(UWSpellCasting), "CastDelayBase", "The pause after a cast, in 1/256 seconds, before the circle's share.")]
            public int Base = 64;
            /// <summary>
            /// The pause is Base + PerStep * (2 * circle - level): circle 3 at level 4 is two
            /// steps, 64 + 8 = 72, which is 72/256 of a second.
            /// </summary>
            [UWRule(typeof(UWSpellCasting), "CastDelayPerStep", "The pause's share per step of (2 * circle - level).")]
            public int PerStep = 4;
        }

        public sealed class DurationRules
        {
            /// <summary>
            /// Each duration class is a count of dice, their sides and a bonus in ticks: long is 3
            /// dice of 20 plus 24, and medium is 2 dice of 8 plus 6.
            /// </summary>
            [UWRule(typeof(UWSpellCasting), "LongStabilityDice", "Long spells (Light, Night Vision, ...): this many dice.", Minimum = 0)]
            public int LongDice = 3;
            [UWRule(typeof(UWSpellCasting), "LongStabilitySides", "Long spells: the sides of each die.", Minimum = 0)]
            public int LongSides = 20;
            [UWRule(typeof(UWSpellCasting), "LongStabilityBonus", "Long spells: ticks added to the dice.")]
            public int LongBonus = 24;
            [UWRule(typeof(UWSpellCasting), "MediumStabilityDice", "Medium spells (Thick Skin, ...): this many dice.", Minimum = 0)]
            public int MediumDice = 2;
            [UWRule(typeof(UWSpellCasting), "MediumStabilitySides", "Medium spells: the sides of each die.", Minimum = 0)]
            public int MediumSides = 8;
            [UWRule(typeof(UWSpellCasting), "MediumStabilityBonus", "Medium spells: ticks added to the dice.")]
            public int MediumBonus = 6;
            /// <summary>
            /// The short class has no bonus field, so its duration is the two dice of three sides
            /// alone.
            /// </summary>
            [UWRule(typeof(UWSpellCasting), "ShortStabilityDice", "Short spells: this many dice.", Minimum = 0)]
            public int ShortDice = 2;
            [UWRule(typeof(UWSpellCasting), "ShortStabilitySides", "Short spells: the sides of each die.", Minimum = 0)]
            public int ShortSides = 3;
        }

        public sealed class BackfireRules
        {
            [UWRule(typeof(UWDamagePipeline), "BackfireDieSides", "The sides of each backfire die.", Minimum = 0)]
            public int DieSides = 8;
            /// <summary>
            /// With a floor of 3, a target at 10 hit points loses at most 7 to a backfire, and one
            /// at 3 or fewer loses nothing.
            /// </summary>
            [UWRule(typeof(UWDamagePipeline), "BackfireFloor",
                "A backfire brings nobody below this many hit points, and does nothing at or below it.")]
            public int Floor = 3;
        }

        public sealed class FlameWindRules
        {
            /// <summary>
            /// Flame Wind rolls ten dice of six sides, against Sheet Lightning's six dice of five
            /// sides.
            /// </summary>
            [UWRule(typeof(UWAreaSpellRules), "FlameDiceCount", "Flame Wind damage: this many dice.", Minimum = 0)]
            public int Dice = 10;
            [UWRule(typeof(UWAreaSpellRules), "FlameDiceRange", "Flame Wind damage: the sides of each die.", Minimum = 0)]
            public int Sides = 6;
        }

        public sealed class SheetLightningRules
        {
            [UWRule(typeof(UWAreaSpellRules), "LightningDiceCount", "Sheet Lightning damage: this many dice.", Minimum = 0)]
            public int Dice = 6;
            [UWRule(typeof(UWAreaSpellRules), "LightningDiceRange", "Sheet Lightning damage: the sides of each die.", Minimum = 0)]
            public int Sides = 5;
        }

        public sealed class AreaHitsRules
        {
            /// <summary>
            /// Counts objects, not damage: three dice of four sides decide how many things one area
            /// spell reaches.
            /// </summary>
            [UWRule(typeof(UWAreaSpellRules), "HitDiceCount", "Objects an area spell reaches: this many dice.", Minimum = 0)]
            public int Dice = 3;
            [UWRule(typeof(UWAreaSpellRules), "HitDiceRange", "Objects an area spell reaches: the sides of each die.", Minimum = 0)]
            public int Sides = 4;
        }

        public sealed class PoisonRules
        {
            /// <summary>
            /// Five dice of four sides for the Poison spell's damage.
            /// </summary>
            [UWRule(typeof(UWTargetSpellRules), "PoisonDiceCount", "Poison spell damage: this many dice.", Minimum = 0)]
            public int Dice = 5;
            [UWRule(typeof(UWTargetSpellRules), "PoisonDieRange", "Poison spell damage: the sides of each die.", Minimum = 0)]
            public int Sides = 4;
        }

        public sealed class TremorRules
        {
            /// <summary>
            /// Counts boulders, not damage: eight dice of three sides for a Tremor.
            /// </summary>
            [UWRule(typeof(UWMiscSpellRules), "TremorDiceCount", "Tremor boulders: this many dice.", Minimum = 0)]
            public int Dice = 8;
            [UWRule(typeof(UWMiscSpellRules), "TremorDieSides", "Tremor boulders: the sides of each die.", Minimum = 0)]
            public int Sides = 3;
        }
    }
}
