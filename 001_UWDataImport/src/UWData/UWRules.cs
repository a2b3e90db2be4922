using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Movement: the player's speeds, the turn and the speed ramp, the jump and the impact of a fall.
    /// </summary>
    public sealed class UWRulesMotion
    {
        /// <summary>Horizontal speed itself.</summary>
        public readonly SpeedRules Speed = new SpeedRules();

        /// <summary>How fast the turn keys turn the view.</summary>
        [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.TurnStep),
            "How fast the turn keys turn the view: (ticks * this) * (turn input / 4) / 4 per frame.",
            Minimum = 0)]
        public int TurnStep = 15;

        /// <summary>The start and stop ramp.</summary>
        [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.FullMotionWeight),
            "The speed change one frame may make (the start and stop ramp), less above half the carrying capacity.",
            Minimum = 1)]
        public int MotionWeight = 96;

        /// <summary>What the jump keys do.</summary>
        public readonly JumpRules Jump = new JumpRules();

        /// <summary>What a hard landing does.</summary>
        public readonly ImpactRules Impact = new ImpactRules();

        /// <summary>The speeds.</summary>
        public sealed class SpeedRules
        {
            /// <summary>An upper bound for the forward speed.</summary>
            public const int MaxForward = 1170;

            /// <summary>A run's forward speed.</summary>
            [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.BaseForwardSpeed),
                "The full forward speed of the run, before the motion state's share.",
                Minimum = 0, Maximum = MaxForward)]
            public int Forward = 940;

            /// <summary>The sideways speed.</summary>
            [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.BaseSlideSpeed),
                "The sideways speed, before the motion state's share.",
                Minimum = 0)]
            public int Slide = 235;

            /// <summary>Walking backwards.</summary>
            [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.BaseBackSpeed),
                "The backwards speed, before the motion state's share.",
                Minimum = 0)]
            public int Back = 188;

            /// <summary>
            /// The state's share of the speeds, in tenths, indexed by motion state.
            /// </summary>
            [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.SpeedRatio),
                "Tenths of the speeds by motion state: normal, swimming, lava, (unused), levitating, flying, slow falling (7 numbers).",
                Minimum = 0, Maximum = 10)]
            public int[] TenthsByState = (int[]) UWPlayerMotion.SpeedRatio.Clone();

            /// <summary>The flying up or down.</summary>
            [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.FlySpeed),
                "The vertical speed of flying up or down.",
                Minimum = 0)]
            public int Fly = 141;
        }

        /// <summary>The jump's speed and gravity.</summary>
        public sealed class JumpRules
        {
            /// <summary>The take-off speed of a jump.</summary>
            [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.JumpSpeed),
                "The vertical speed a jump takes off with.",
                Minimum = 0)]
            public int Speed = 611;

            /// <summary>The per-tick pull of a jump.</summary>
            [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.JumpGravity),
                "The gravity of a jump, per tick (negative pulls down).")]
            public int Gravity = -4;

            /// <summary>The pull under the Leap spell.</summary>
            [UWRule(typeof(UWPlayerMotion), nameof(UWPlayerMotion.LeapGravity),
                "The gravity of a jump under the Leap spell.")]
            public int LeapGravity = -2;
        }

        /// <summary>What a hard landing does.</summary>
        public sealed class ImpactRules
        {
            /// <summary>The Acrobat check's target per point of impact.</summary>
            [UWRule(typeof(UWImpactRules), nameof(UWImpactRules.AcrobatCheckFactor),
                "The Acrobat check's target is the impact value times this.")]
            public int AcrobatCheckFactor = 2;

            /// <summary>An Acrobat this much takes the whole impact away.</summary>
            [UWRule(typeof(UWImpactRules), nameof(UWImpactRules.AcrobatFull),
                "An Acrobat of this much takes the whole impact away on a passed check.",
                Minimum = 1)]
            public int AcrobatFull = 30;

            /// <summary>The impact above which a fall hurts.</summary>
            [UWRule(typeof(UWImpactRules), nameof(UWImpactRules.DamageThreshold),
                "An impact value above this hurts the player by that value.")]
            public int DamageThreshold = 3;
        }
    }

    /// <summary>
    /// Quirks of the original that can be switched off.
    /// </summary>
    public sealed class UWRulesQuirks
    {
        /// <summary>
        /// Toughness on a ring or a shield goes twice onto the body and not onto the hands.
        /// </summary>
        [UWRule(typeof(UWArmourProtection), nameof(UWArmourProtection.ToughnessTwiceOnBody),
            "Toughness on a ring or a shield goes twice onto the body and not onto the hands (false: once to each).")]
        public bool ToughnessTwiceOnBody = true;

        /// <summary>A lit taper put into the world stays lit.</summary>
        [UWRule(typeof(UWObjectMechanics), nameof(UWObjectMechanics.LitTaperStaysLit),
            "A lit taper put into the world stays lit (false: it goes out like the other lights).")]
        public bool LitTaperStaysLit = true;

        /// <summary>
        /// One lava-proof flier makes every flier count lava as costly terrain once it has moved.
        /// </summary>
        [UWRule(typeof(UWCreatureMotion), nameof(UWCreatureMotion.LavaProofSpreadsToKind),
            "Once a lava-proof flier has moved, every flier counts lava as costly terrain on its paths for the rest of the game (false: the handlers stay as at the start).")]
        public bool LavaProofSpreadsToKind = true;

        /// <summary>
        /// A group mantra spends the skill point even when no skill rose.
        /// </summary>
        [UWRule(typeof(UWShrineRules), nameof(UWShrineRules.GroupMantraSpendsPointRegardless),
            "A group mantra spends the skill point even when no skill rose (false: the point is kept).")]
        public bool GroupMantraSpendsPointRegardless = true;
    }

    /// <summary>
    /// Respawn and wandering monsters.
    /// </summary>
    public sealed class UWRulesRespawn
    {
        /// <summary>The five-minute block's respawn chance.</summary>
        [UWRule(typeof(UWRespawnRules), nameof(UWRespawnRules.Chance),
            "The five-minute block calls the wandering monsters with one chance in this.",
            Minimum = 1)]
        public int ChanceInN = 4;

        /// <summary>The player's distance a creation trap keeps free, in tiles.</summary>
        [UWRule(typeof(UWRespawnRules), nameof(UWRespawnRules.PlayerNearTiles),
            "A creation trap fires only this many tiles or more from the player on one axis (not while sleeping).",
            Minimum = 0)]
        public int PlayerNearTiles = 8;

        /// <summary>
        /// The creature template's crowd check: a template does not make another while one
        /// it made is within this many tiles back ...
        /// </summary>
        [UWRule(typeof(UWTrapRules), nameof(UWTrapRules.CrowdTilesBack),
            "A creature template makes nothing while a creature it made is within this many tiles back ...",
            Minimum = 0)]
        public int CrowdTilesBack = 4;

        /// <summary>... or this many forward.</summary>
        [UWRule(typeof(UWTrapRules), nameof(UWTrapRules.CrowdTilesForward),
            "... or this many tiles forward of it, on both axes.",
            Minimum = 0)]
        public int CrowdTilesForward = 5;
    }

    /// <summary>
    /// Sleep: the hours of a night, what it gives and costs, and the ambush.
    /// </summary>
    public sealed class UWRulesSleep
    {
        /// <summary>The hours of a night, rolled when one begins.</summary>
        public readonly HoursRules Hours = new HoursRules();

        /// <summary>What a night gives.</summary>
        public readonly RecoveryRules Recovery = new RecoveryRules();

        /// <summary>The night's hunger.</summary>
        public readonly HungerRules Hunger = new HungerRules();

        /// <summary>What a night takes off the player.</summary>
        public readonly ReliefRules Relief = new ReliefRules();

        /// <summary>The ambush.</summary>
        public readonly AmbushRules Ambush = new AmbushRules();

        /// <summary>Damage a night on an empty stomach does (and it heals nothing).</summary>
        [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.StarvingDamage),
            "Damage a night on an empty stomach does (and it heals nothing).")]
        public int StarvingDamage = 2;

        /// <summary>Chance in ten that an open door shuts in the night.</summary>
        [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.DoorClosesInTen),
            "The chance in ten that an open door of the level shuts in the night.")]
        public int DoorClosesInTen = 3;

        /// <summary>How near a hostile creature must be to keep the player from sleeping at all.</summary>
        [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.HostileCheckTileRadius),
            "Tiles around the player searched for a hostile creature before sleeping.",
            Minimum = 0)]
        public int HostileCheckTileRadius = 2;

        /// <summary>The hours of a night, rolled when one begins.</summary>
        public sealed class HoursRules
        {
            /// <summary>Hours slept before an ambush can come.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.FirstHoursBase),
                "Hours slept before an ambush can come, before the roll.")]
            public int FirstBase = 2;

            /// <summary>The roll on those hours.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.FirstHoursRoll),
                "Hours before an ambush: plus 0 to this minus one.",
                Minimum = 1)]
            public int FirstRoll = 5;

            /// <summary>Hours of an undisturbed night.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.TotalHoursBase),
                "Hours of an undisturbed night in all, before the roll.")]
            public int TotalBase = 7;

            /// <summary>The roll on those hours.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.TotalHoursRoll),
                "Hours of a night: plus 0 to this minus one.",
                Minimum = 1)]
            public int TotalRoll = 4;

            /// <summary>Below this many hit points the night is longer.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.WoundedBelowHitPoints),
                "Below this many hit points the night is longer.")]
            public int WoundedBelow = 10;

            /// <summary>The extra hours a wounded player's night has.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.WoundedExtraHoursBase),
                "Extra hours for the wounded, before the roll.")]
            public int WoundedExtraBase = 1;

            /// <summary>The roll on the extra hours.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.WoundedExtraHoursRoll),
                "Extra hours for the wounded: plus 0 to this minus one.",
                Minimum = 1)]
            public int WoundedExtraRoll = 2;
        }

        /// <summary>The restoratives a night gives.</summary>
        public sealed class RecoveryRules
        {
            /// <summary>A night's recovery before the fatigue's half.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.RecoveryBase),
                "A night's recovery before the fatigue's half.")]
            public int Base = 2;

            /// <summary>A night's recovery at most.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.RecoveryMost),
                "A night's recovery at most.")]
            public int Most = 5;

            /// <summary>The flat mana a night gives.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.SleepFlatMana),
                "Mana every night gives before its share.")]
            public int FlatMana = 6;

            /// <summary>The hunger above which a night is comfortable.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.WellFedHunger),
                "Above this hunger (255 full) a night in the bedroll is comfortable.")]
            public int WellFedHunger = 64;
        }

        /// <summary>The hunger a night costs.</summary>
        public sealed class HungerRules
        {
            /// <summary>Hunger lost per full night.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.NightHungerBase),
                "Hunger a full night costs, before the roll.")]
            public int NightBase = 24;

            /// <summary>The roll on it.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.NightHungerRoll),
                "Hunger a full night costs: plus 0 to this minus one.",
                Minimum = 1)]
            public int NightRoll = 32;

            /// <summary>The interrupted night's base hunger.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.InterruptedHungerBase),
                "Hunger an interrupted night costs, before the roll.")]
            public int InterruptedBase = 12;

            /// <summary>The roll on it.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.InterruptedHungerRoll),
                "Hunger an interrupted night costs: plus 0 to this minus one.",
                Minimum = 1)]
            public int InterruptedRoll = 16;
        }

        /// <summary>What a night takes off the player.</summary>
        public sealed class ReliefRules
        {
            /// <summary>Intoxication a full night removes.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.SleepIntoxicationRelief),
                "Intoxication a full night removes.")]
            public int Intoxication = 32;

            /// <summary>Intoxication an interrupted night removes.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.InterruptedSleepIntoxicationRelief),
                "Intoxication an interrupted night removes.")]
            public int InterruptedIntoxication = 16;

            /// <summary>Fatigue an interrupted night removes.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.InterruptedFatigueRelief),
                "Fatigue an interrupted night removes.")]
            public int InterruptedFatigue = 32;
        }

        /// <summary>The ambush's ground.</summary>
        public sealed class AmbushRules
        {
            /// <summary>The tile radius an ambusher is searched within.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.AmbushTileRadius),
                "Tiles around the sleeper searched for an ambusher.",
                Minimum = 0)]
            public int TileRadius = 8;

            /// <summary>The path an ambusher needs to the sleeper.</summary>
            [UWRule(typeof(UWSleepRules), nameof(UWSleepRules.AmbushMinSteps),
                "An ambusher needs a path of at least this many steps (and is set down two before the sleeper).",
                Minimum = 2)]
            public int MinSteps = 2;
        }
    }

    /// <summary>
    /// The story's set pieces, quest places and puzzles.
    /// </summary>
    public sealed class UWRulesStory
    {
        /// <summary>
        /// The conversation the talking door's trap starts.
        /// </summary>
        [UWRule(typeof(UWObjectMechanics), nameof(UWObjectMechanics.TalkingDoorConversationSlot),
            "The conversation a_do trap 42 starts - the talking door.",
            Minimum = 0)]
        public int TalkingDoorConversation = 25;

        /// <summary>
        /// The conversation of the creature the conversation trap talks to.
        /// </summary>
        [UWRule(typeof(UWTrapRules), nameof(UWTrapRules.ConversationTrapWhoAmI),
            "a_do trap 50 talks to the first active creature with this conversation (the troll guard of level 7).",
            Minimum = 0)]
        public int ConversationTrapWhoAmI = 216;

        /// <summary>
        /// The conversations of creatures that take no push.
        /// </summary>
        [UWRule(typeof(UWCreatureActor), nameof(UWCreatureActor.UnpushableNpcs),
            "Conversations (whoami) of creatures that take no push while deviations.unpushableNpcs is on: Judy.",
            Minimum = 0)]
        public int[] UnpushableNpcs = (int[]) UWCreatureActor.UnpushableNpcs.Clone();

        /// <summary>The emerald puzzle.</summary>
        public readonly EmeraldRules Emerald = new EmeraldRules();

        /// <summary>The Cup of Wonder.</summary>
        public readonly CupRules Cup = new CupRules();

        /// <summary>The bullfrog puzzle's tiles and game variables.</summary>
        public readonly BullfrogRules Bullfrog = new BullfrogRules();

        /// <summary>The tile of Tybal's prison.</summary>
        public readonly TyballPrisonRules TyballPrison = new TyballPrisonRules();

        /// <summary>The volcano.</summary>
        public readonly VolcanoRules Volcano = new VolcanoRules();

        /// <summary>The burial trigger.</summary>
        public readonly BurialTriggerRules BurialTrigger = new BurialTriggerRules();

        /// <summary>The Void's landing.</summary>
        public readonly VoidLandingRules VoidLanding = new VoidLandingRules();

        /// <summary>A new game's start.</summary>
        public readonly StartRules Start = new StartRules();

        /// <summary>The emerald puzzle.</summary>
        public sealed class EmeraldRules
        {
            /// <summary>The emerald.</summary>
            [UWRule(typeof(UWObjectMechanics), nameof(UWObjectMechanics.EmeraldObjectId),
                "The object the emerald puzzle looks for.",
                Minimum = 0)]
            public int ObjectId = 167;

            /// <summary>How many tiles diagonally from its trap the puzzle looks.</summary>
            [UWRule(typeof(UWObjectMechanics), nameof(UWObjectMechanics.EmeraldPuzzleOffset),
                "The emerald puzzle looks this many tiles diagonally from its trap.",
                Minimum = 1)]
            public int Offset = 4;
        }

        /// <summary>The Cup of Wonder's tile.</summary>
        public sealed class CupRules
        {
            /// <summary>Its tile.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.CupTileX), "The Cup of Wonder's tile, X.", Minimum = 0)]
            public int TileX = 24;

            /// <summary>Its tile, Y.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.CupTileY), "The Cup of Wonder's tile, Y.", Minimum = 0)]
            public int TileY = 45;
        }

        /// <summary>The tile of Tybal's prison.</summary>
        public sealed class TyballPrisonRules
        {
            /// <summary>The prison's tile.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.TyballPrisonTileX),
                "The tile of Tybal's prison, X: its move triggers go with him.",
                Minimum = 0)]
            public int TileX = 23;

            /// <summary>The prison's tile, Y.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.TyballPrisonTileY),
                "The tile of Tybal's prison, Y.",
                Minimum = 0)]
            public int TileY = 56;
        }

        /// <summary>The burial trigger's tile.</summary>
        public sealed class BurialTriggerRules
        {
            /// <summary>The trigger tile.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.BurialTriggerTileX),
                "The tile of the trigger the burial fires, X.",
                Minimum = 0)]
            public int TileX = 54;

            /// <summary>The trigger tile, Y.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.BurialTriggerTileY),
                "The tile of the trigger the burial fires, Y.",
                Minimum = 0)]
            public int TileY = 52;
        }

        /// <summary>The Void's moongate landing.</summary>
        public sealed class VoidLandingRules
        {
            /// <summary>The landing tile.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.VoidTileX),
                "The tile the moongate puts the player down on in the Void, X.",
                Minimum = 0)]
            public int TileX = 27;

            /// <summary>The landing tile, Y.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.VoidTileY),
                "The tile the moongate puts the player down on in the Void, Y.",
                Minimum = 0)]
            public int TileY = 23;
        }

        /// <summary>The start of a new game.</summary>
        public sealed class StartRules
        {
            /// <summary>The start tile on the first level.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.StartTileX),
                "A new character's start tile on the first level, X.",
                Minimum = 0)]
            public int TileX = 32;

            /// <summary>The start tile, Y.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.StartTileY),
                "A new character's start tile, Y.",
                Minimum = 0)]
            public int TileY = 2;
        }

        /// <summary>The bullfrog puzzle.</summary>
        public sealed class BullfrogRules
        {
            /// <summary>The bullfrog field's first tile on both axes.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.BullfrogGridOrigin),
                "The bullfrog field's first tile on both axes.",
                Minimum = 0)]
            public int GridOrigin = 48;

            /// <summary>The game variable of the chosen X position.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.BullfrogVarX),
                "The game variable of the bullfrog puzzle's X choice.",
                Minimum = 0)]
            public int VarX = 24;

            /// <summary>The game variable of the chosen Y position.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.BullfrogVarY),
                "The game variable of its Y choice.",
                Minimum = 0)]
            public int VarY = 25;

            /// <summary>The game variable of the remaining tries.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.BullfrogVarRetries),
                "The game variable of its remaining tries.",
                Minimum = 0)]
            public int VarRetries = 26;

            /// <summary>The tries a new game starts with.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.BullfrogRetriesAtStart),
                "The tries a new game starts with.",
                Minimum = 0)]
            public int RetriesAtStart = 53;

            /// <summary>The tries the puzzle's reset gives.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.BullfrogRetriesOnReset),
                "The tries the puzzle's reset gives.",
                Minimum = 0)]
            public int RetriesOnReset = 63;
        }

        /// <summary>The volcano.</summary>
        public sealed class VolcanoRules
        {
            /// <summary>The volcano's tile, the same on both axes.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.VolcanoCentre),
                "The volcano's centre tile, the same on both axes.",
                Minimum = 0)]
            public int Centre = 32;

            /// <summary>The tile distance around the volcano a talisman burns in.</summary>
            [UWRule(typeof(UWQuestPlaces), nameof(UWQuestPlaces.VolcanoRadius),
                "A talisman burns within this many tiles of the centre (Manhattan distance).",
                Minimum = 0)]
            public int Radius = 6;
        }
    }

    /// <summary>
    /// Trading and the judgement of an offer.
    /// </summary>
    public sealed class UWRulesTrade
    {
        /// <summary>The partner's threshold.</summary>
        public readonly ThresholdRules Threshold = new ThresholdRules();

        /// <summary>The partner's patience.</summary>
        public readonly PatienceRules Patience = new PatienceRules();

        /// <summary>The partner's appraisal of his own goods.</summary>
        public readonly AppraisalRules Appraisal = new AppraisalRules();

        /// <summary>How the partner lays out his goods.</summary>
        public readonly LayoutRules Layout = new LayoutRules();

        /// <summary>The demand rolls.</summary>
        public readonly DemandRules Demand = new DemandRules();

        /// <summary>The player's judgement of an offer.</summary>
        public readonly JudgementRules Judgement = new JudgementRules();

        /// <summary>The Lore check.</summary>
        public readonly LoreRules Lore = new LoreRules();

        /// <summary>The partner's threshold.</summary>
        public sealed class ThresholdRules
        {
            /// <summary>What a creature row's trade value adds to the threshold.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.ThresholdPerPoint),
                "The partner's threshold: his creature row's trade value times this.")]
            public int PerPoint = 6;

            /// <summary>The low end of the threshold's random move.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.ThresholdNoiseLow),
                "The threshold is moved by at least this many percent (negative: down).")]
            public int NoiseLow = -25;

            /// <summary>The other end of the threshold's moving.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.ThresholdNoiseHigh),
                "The threshold is moved by at most this many percent.")]
            public int NoiseHigh = 25;

            /// <summary>What the player's Charm takes off the threshold.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.ThresholdCharmFactor),
                "The player's Charm times this comes off the threshold.")]
            public int CharmFactor = 2;
        }

        /// <summary>The partner's patience.</summary>
        public sealed class PatienceRules
        {
            /// <summary>The low end of his patience's random move.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.PatienceNoiseLow),
                "The partner's patience is moved by at least this many percent (negative: down).")]
            public int NoiseLow = -20;

            /// <summary>
            /// This is the high end of the patience's random move. With the defaults the move lies
            /// between -20 and +100 percent, so a patience of 10 ends roughly between 8 and 20
            /// before Charm is added.
            /// </summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.PatienceNoiseHigh),
                "The partner's patience is moved by at most this many percent.")]
            public int NoiseHigh = 100;

            /// <summary>The divisor on the player's Charm that adds to the patience.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.PatienceCharmDivisor),
                "The player's Charm divided by this adds to the patience.",
                Minimum = 1)]
            public int CharmDivisor = 2;

            /// <summary>What an offer that is worse than the last one costs.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.InsultPatienceCost),
                "Patience an offer worse than the last one costs.")]
            public int InsultCost = 2;

            /// <summary>What a better offer that is still too little costs.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.TooLittlePatienceCost),
                "Patience a better offer that is still too little costs.")]
            public int TooLittleCost = 1;
        }

        /// <summary>The partner's appraisal of his goods.</summary>
        public sealed class AppraisalRules
        {
            /// <summary>The appraisal's base level.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.AppraisalBase),
                "The partner's appraisal: this minus his creature row's appraisal value, times perPoint percent off.")]
            public int Base = 15;

            /// <summary>What one of the creature row's appraisal points moves it.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.AppraisalPerPoint),
                "The partner's appraisal: see base.")]
            public int PerPoint = 6;

            /// <summary>The low end of the appraisal's error.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.AppraisalNoiseLow),
                "The appraisal's error is moved by at least this many percent (negative: down).")]
            public int NoiseLow = -25;

            /// <summary>
            /// This is the high end of the appraisal's error. With the defaults the error is moved
            /// between -25 and +50 percent, so an error of 20 ends roughly between 15 and 30.
            /// </summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.AppraisalNoiseHigh),
                "The appraisal's error is moved by at most this many percent.")]
            public int NoiseHigh = 50;
        }

        /// <summary>The partner's layout.</summary>
        public sealed class LayoutRules
        {
            /// <summary>How many of his items the partner looks at.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.BarterLookLimit),
                "The partner looks at this many of his items at most when he lays out his goods.",
                Minimum = 0)]
            public int LookLimit = 40;

            /// <summary>The roll once the four slots are full.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.BarterOverflowRoll),
                "With his four slots full, a roll of 0 to this minus one decides about the next item.",
                Minimum = 1)]
            public int OverflowRoll = 8;

            /// <summary>A roll below this passes the item over.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.BarterOverflowSkipBelow),
                "... and a roll below this passes the item over.")]
            public int OverflowSkipBelow = 5;
        }

        /// <summary>The demand rolls.</summary>
        public sealed class DemandRules
        {
            /// <summary>The divisor on the player's Charm.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.DemandCharmDivisor),
                "A demand: the player's Charm divided by this adds to his score.",
                Minimum = 1)]
            public int CharmDivisor = 6;

            /// <summary>What a drawn weapon adds.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.DemandWeaponBonus),
                "A demand: what a drawn weapon adds to the player's score.")]
            public int WeaponBonus = 1;

            /// <summary>The divisor on the demanded goods' value.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.DemandGoodsDivisor),
                "A demand: the demanded goods' value divided by this adds to the partner's score.",
                Minimum = 1)]
            public int GoodsDivisor = 10;
        }

        /// <summary>The judgement of an offer.</summary>
        public sealed class JudgementRules
        {
            /// <summary>The player's appraisal's error before his Appraise skill.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.JudgementAccuracyBase),
                "The player's appraisal is off by up to this many percent, before his Appraise skill.")]
            public int AccuracyBase = 50;

            /// <summary>What the Appraise skill takes off the error.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.JudgementAppraiseNumerator),
                "The Appraise skill times this, divided by appraiseDenominator, comes off the error.")]
            public int AppraiseNumerator = 45;

            /// <summary>And its divisor.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.JudgementAppraiseDenominator),
                "See appraiseNumerator.",
                Minimum = 1)]
            public int AppraiseDenominator = 30;

            /// <summary>The evaluations the verdicts start above.</summary>
            [UWRule(typeof(UWConversationTrade), nameof(UWConversationTrade.miJudgementVerdictAbove),
                "The evaluations (in percent) the verdicts start above, best first (8 numbers; below all, the ninth).")]
            public int[] VerdictAbove = (int[]) UWConversationTrade.miJudgementVerdictAbove.Clone();
        }

        /// <summary>The Lore check's targets.</summary>
        public sealed class LoreRules
        {
            /// <summary>The target for a good on the player's side.</summary>
            [UWRule(typeof(UWLoreCheck), nameof(UWLoreCheck.OwnTradeTarget),
                "The Lore check's target for a good on the player's side of the trade.")]
            public int OwnTarget = 15;

            /// <summary>The target for a good on the partner's side.</summary>
            [UWRule(typeof(UWLoreCheck), nameof(UWLoreCheck.PartnerTradeTarget),
                "The Lore check's target for a good on the partner's side of the trade.")]
            public int PartnerTarget = 20;
        }
    }

    /// <summary>
    /// Vitality: hunger, healing, mana, meals, drink, poison, lava, swimming and the Void.
    /// </summary>
    public sealed class UWRulesVitals
    {
        /// <summary>Hunger.</summary>
        public readonly HungerRules Hunger = new HungerRules();

        /// <summary>Natural healing.</summary>
        public readonly HealingRules Healing = new HealingRules();

        /// <summary>Natural mana regeneration.</summary>
        public readonly ManaRegenerationRules ManaRegeneration = new ManaRegenerationRules();

        /// <summary>A meal's healing.</summary>
        public readonly MealRules Meal = new MealRules();

        /// <summary>Sip and shaking.</summary>
        public readonly DrinkRules Drink = new DrinkRules();

        /// <summary>Poisonous toadstools.</summary>
        public readonly ToadstoolRules Toadstool = new ToadstoolRules();

        /// <summary>Worn regeneration artifacts.</summary>
        public readonly WornRegenerationRules WornRegeneration = new WornRegenerationRules();

        /// <summary>Lava.</summary>
        public readonly LavaRules Lava = new LavaRules();

        /// <summary>Swimming and drowning.</summary>
        public readonly SwimRules Swim = new SwimRules();

        /// <summary>The Void's ticks.</summary>
        public readonly VoidRules Void = new VoidRules();

        /// <summary>Hunger.</summary>
        public sealed class HungerRules
        {
            /// <summary>Hunger lost every five minutes before the roll.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.HungerPerBlockBase),
                "Hunger lost every five minutes before the roll.")]
            public int PerBlockBase = 3;

            /// <summary>The roll on it.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.HungerPerBlockRoll),
                "Hunger lost every five minutes: plus 0 to this minus one.",
                Minimum = 1)]
            public int PerBlockRoll = 4;
        }

        /// <summary>Natural healing.</summary>
        public sealed class HealingRules
        {
            /// <summary>The target of the healing check.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.NaturalHealingDifficulty),
                "The target of the five minutes' healing check on Strength.")]
            public int Difficulty = 15;
        }

        /// <summary>Natural mana regeneration.</summary>
        public sealed class ManaRegenerationRules
        {
            /// <summary>The target of the mana check.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.ManaRegenerationDifficulty),
                "The target of the minute's mana check on the Mana skill.")]
            public int Difficulty = 10;
        }

        /// <summary>A meal's healing.</summary>
        public sealed class MealRules
        {
            /// <summary>
            /// This caps the hit points one meal heals, whatever the time since the last one. With
            /// eight blocks per point, 64 five-minute blocks already reach the cap of 8, and a
            /// longer wait heals no more.
            /// </summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.MaxMealHeal),
                "The most hit points a meal heals.")]
            public int MaxHeal = 8;

            /// <summary>The five-minute blocks per healed point.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.MealHealBlocksPerPoint),
                "A meal heals one point per this many five-minute blocks since the last.",
                Minimum = 1)]
            public int BlocksPerPoint = 8;
        }

        /// <summary>Sip and shaking.</summary>
        public sealed class DrinkRules
        {
            /// <summary>Hit points a critically successful sip gives.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.DrinkHealAmount),
                "Hit points a critically successful sip gives.")]
            public int HealAmount = 2;

            /// <summary>The shaking after waking from passing out.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.DrinkShakeBase),
                "The shaking after waking from passing out, before intoxication / 6.")]
            public int ShakeBase = 10;
        }

        /// <summary>Poisonous toadstools.</summary>
        public sealed class ToadstoolRules
        {
            /// <summary>The poison a toadstool gives.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.ToadstoolPoison),
                "A weaker poison becomes this when a toadstool is eaten.")]
            public int Poison = 4;

            /// <summary>The poison below which a toadstool raises it by two.</summary>
            [UWRule(typeof(UWPlayerVitals), nameof(UWPlayerVitals.ToadstoolPoisonLimit),
                "A poison below this rises by two when a toadstool is eaten.")]
            public int PoisonLimit = 13;
        }

        /// <summary>Worn regeneration's tick.</summary>
        public sealed class WornRegenerationRules
        {
            /// <summary>Points given every player tick.</summary>
            [UWRule(typeof(UWWornRegeneration), nameof(UWWornRegeneration.Amount),
                "Points a worn Regeneration or Mana Regeneration gives every player tick (21 seconds).")]
            public int Amount = 1;
        }

        /// <summary>Lava.</summary>
        public sealed class LavaRules
        {
            /// <summary>PIT ticks between two lava rolls.</summary>
            [UWRule(typeof(UWPlayerTerrainRules), nameof(UWPlayerTerrainRules.LavaRollTicks),
                "PIT ticks (256 a second) between two lava rolls; the original rolls once per frame.",
                Minimum = 1)]
            public int RollTicks = 8;

            /// <summary>A lava roll hits with one chance in this.</summary>
            [UWRule(typeof(UWPlayerTerrainRules), nameof(UWPlayerTerrainRules.LavaHitOneIn),
                "A lava roll hits with one chance in this.",
                Minimum = 1)]
            public int ChanceInN = 5;

            /// <summary>A lava hit is a fire burn.</summary>
            [UWRule(typeof(UWPlayerTerrainRules), nameof(UWPlayerTerrainRules.LavaHitDamage),
                "Fire damage of one lava hit.",
                Minimum = 0)]
            public int Damage = 1;
        }

        /// <summary>Swimming and drowning.</summary>
        public sealed class SwimRules
        {
            /// <summary>The swim counter below which a failed check sinks the swimmer further.</summary>
            [UWRule(typeof(UWPlayerTerrainRules), nameof(UWPlayerTerrainRules.SwimCounterRiseLimit),
                "A failed swim check sinks the swimmer further only while the swim counter is below this.")]
            public int RiseBelow = 140;

            /// <summary>The swim counter above which the swimmer can drown.</summary>
            [UWRule(typeof(UWPlayerTerrainRules), nameof(UWPlayerTerrainRules.SwimCounterDrownThreshold),
                "Above this swim counter a second check can drown the swimmer.")]
            public int DrownAbove = 120;
        }

        /// <summary>The Void's ticks.</summary>
        public sealed class VoidRules
        {
            /// <summary>
            /// With 32 ticks a second, each at one chance in 32, an effect comes about once a
            /// second on average. Setting this to 0 turns the Void's ticks off.
            /// </summary>
            [UWRule(typeof(UWVoidRules), nameof(UWVoidRules.TicksPerSecond),
                "The Void's game ticks per second, each with one chance in 32 for an effect; 0 for none.",
                Minimum = 0)]
            public int TicksPerSecond = 32;
        }
    }

    /// <summary>
    /// The flame and stasis runes of the second game: the flame rune bursts into fire damage,
    /// the stasis rune stuns the creature on it or paralyses the player.
    /// </summary>
    public static class UWRuneRulesUw2
    {
        /// <summary>The flame rune's item ID.</summary>
        public const int FlameRuneId = 414;

        /// <summary>The stasis rune's item ID.</summary>
        public const int StasisRuneId = 415;

        /// <summary>The flame's damage dice.</summary>
        public const int FlameDice = 3;

        /// <summary>Their sides.</summary>
        public const int FlameSides = 4;

        /// <summary>The bonus on the roll.</summary>
        public const int FlameBonus = 4;

        /// <summary>The burst is fire.</summary>
        public const int FlameDamageType = 8;

        /// <summary>
        /// The message shown when the player is paralysed.
        /// </summary>
        public const int StiffenString = 356;

        /// <summary>The explosion effect shown by the flame rune.</summary>
        public const int ExplosionId = 450;

        public const int PlacedAbove = 12;

        /// <summary>
        /// Whether the ID is one of the two runes.
        /// </summary>
        public static bool IsRune(int piObjectId)
        {
            // Only the flame and stasis IDs count. Every other ID, including negative ones, is
            // false, and Touch then does nothing.
            return piObjectId == FlameRuneId || piObjectId == StasisRuneId;
        }

        /// <summary>
        /// The player's paralysis from the stasis rune: the roll's low four bits plus four.
        /// </summary>
        public static int PlayerParalysis(int piRandom)
        {
            // The mask keeps the result 4 to 19 for any int, negatives included, because the low
            // four bits are always 0 to 15. For example, 0x2B keeps 11, giving 15.
            return (piRandom & 0xf) + 4;
        }

        /// <summary>
        /// A creature's hold time from the stasis rune: (roll of 64 &lt;&lt; 2) + 64.
        /// </summary>
        public static int CreatureHoldTime(int piRandom)
        {
            // The result is always 64 to 316 in steps of four for any int, since the mask keeps 0
            // to 63. For example, a low six-bit value of 10 gives (10 << 2) + 64 = 104.
            return ((piRandom & 63) << 2) + 64;
        }

        /// <summary>
        /// Something touching a rune: the flame rune bursts, the stasis rune stuns the creature
        /// or paralyses the player; the rune is removed either way.
        /// </summary>
        public static void Touch(UWObject pORune, UWObject pOCreature, IUWSpellHost pIHost)
        {
            // A null rune, host or world, or an object that is not one of the two runes, returns
            // at once. Nothing is rolled and the object stays in the world. A null creature is
            // allowed here and means the player.
            if (pORune == null || pIHost == null || pIHost.World == null || !IsRune(pORune.ID))
            {
                // Nothing is removed on this path, so the caller still owns the object.
                return;
            }

            // The flame rune returns here because fFlame removes the rune itself. Falling through
            // would also spend a random roll meant for the stasis rune and remove the rune a
            // second time.
            if (pORune.ID == FlameRuneId)
            {
                fFlame(pORune, pOCreature, pIHost);
                return;
            }

            // One roll serves both stasis outcomes. Each helper masks it, so only its low six
            // (creature) or four (player) bits matter.
            int liRandom = UWRandom.Next(1 << 15);
            // A creature passed in always wins over the player. A null creature is what makes the
            // rune act on the player.
            if (pOCreature != null)
            {
                // The hold time is always 64 to 316. The other two arguments are passed through as
                // they stand.
                UWTargetSpellRulesUw2.HitCritterGoal(pOCreature, pIHost,
                    15, 1, CreatureHoldTime(liRandom));
            }
            else if (pIHost.HasPlayer && (pIHost as IUWSpellHostUw2) != null)
            {
                // The paralysis needs the second-game host's record. If the host has a player but
                // is not an IUWSpellHostUw2, the player is neither paralysed nor told, but the
                // rune below is still removed.
                UWPlayerRecordUw2.SetParalysis(((IUWSpellHostUw2) pIHost).Record,
                    PlayerParalysis(liRandom));
                // The message goes out only when the paralysis was actually set on the record.
                pIHost.World.Presentation.AddGeneralMessage(StiffenString);
            }

            // The stasis rune is removed on every path past the guard. That includes touching it
            // with a null creature when the host has no player, so the rune is used up even when
            // nobody was held.
            pIHost.World.Remove(pORune);
        }

        /// <summary>
        /// The flame rune: fire damage to the creature on it or to the player, then the
        /// explosion and its scattered flames.
        /// </summary>
        private static void fFlame(UWObject pORune, UWObject pOCreature, IUWSpellHost pIHost)
        {
            // The damage is rolled once, before the target is known, so the creature and the
            // player take the same kind of amount. Three four-sided dice plus four gives 7 to 16.
            int liDamage = UWRandom.RollDice(FlameDice, FlameSides) + FlameBonus;
            // The tile is taken from the rune before it is removed. The explosion and all the
            // scattered flames are placed on this one tile.
            UWTilePos loTile = new UWTilePos(pORune.TileX, pORune.TileY);
            // World is non-null here because fFlame is only reached through Touch's guard.
            IUWPresentation loPresentation = pIHost.World.Presentation;
            // A creature given but not found on the level gets no damage, and the player is not
            // hit in its place. The explosion still shows and the rune still goes.
            if (pOCreature != null)
            {
                // The level can be null. The index then stays -1 and the damage is skipped.
                UWLevel loLevel = UWSpellCasting.LevelOf(pIHost);
                // A creature is damaged by its index among the level's mobiles, so one not listed
                // there cannot be hit.
                int liIndex = loLevel != null ? UWAreaWalk.MobileIndexOf(loLevel, pOCreature) : -1;
                // A negative index means not found. The damage is skipped without an error.
                if (liIndex >= 0)
                {
                    // The creature takes a trap blow of the fire type, with no attacker passed.
                    pIHost.World.Damage(UWDamageTarget.Creature(liIndex, null),
                        UWBlow.Trap(liDamage, FlameDamageType));
                }
            }
            else if (pIHost.HasPlayer)
            {
                // The player is hit only when no creature was passed and the host has a player.
                // Otherwise the burst is visual only.
                pIHost.World.Damage(UWDamageTarget.ThePlayer,
                    UWBlow.ToPlayer(UWDamageRequest.Plain(liDamage, FlameDamageType)));
            }

            // The explosion shows whether or not anything was damaged. Its length is four ticks,
            // turned into seconds, and it starts at frame 0.
            loPresentation.ShowEffect(ExplosionId,
                new UWSpot(loTile, pORune.XPos, pORune.YPos, pORune.ZPos),
                UWExplosionRules.LengthToSeconds(4), 0);
            // The flames are scattered from the rune's fine position but keep the rune's tile.
            // Their own fine offsets give the spread.
            foreach (UWExplosionRules.Flame loFlame in UWExplosionRules.ScatterFlames(ExplosionId,
                pORune.XPos, pORune.YPos, pORune.ZPos))
            {
                // Each flame keeps its own length and start frame, so they do not all play in step
                // with the explosion.
                loPresentation.ShowEffect(loFlame.ObjectId,
                    new UWSpot(loTile, loFlame.FineX, loFlame.FineY, loFlame.ZPos),
                    UWExplosionRules.LengthToSeconds(loFlame.LengthTicks), loFlame.StartFrame);
            }

            // Removal comes last, after every effect has read the rune's tile and position.
            pIHost.World.Remove(pORune);
        }
    }
}
