using System;
using System.Collections.Generic;
using System.Reflection;

namespace UWDataImport.UWData
{
	// The game's rules: every constant the game's labelled rules read, in
	// one table. There are two of each constant:
	//
	//  - the ORIGINAL RULES, built by CreateOriginal or by a game profile;
	//  - the CURRENT RULES, UWGameSession.Current.Rules, which the game reads
	//    while it runs.
	//
	// The classes group the constants: the skill check's dice, the player's
	// attack and damage, the creatures' behaviour.
	public sealed class UWRules
	{
		/// <summary>
		/// The groups are readonly, so the field path an entry records always leads to the same
		/// objects of a given instance.
		/// </summary>
		public readonly UWRulesCombat Combat = new UWRulesCombat();
		public readonly UWRulesMagic Magic = new UWRulesMagic();
		public readonly UWRulesExperience Experience = new UWRulesExperience();
		public readonly UWRulesVitals Vitals = new UWRulesVitals();
		public readonly UWRulesSleep Sleep = new UWRulesSleep();
		public readonly UWRulesCritter Critter = new UWRulesCritter();
		public readonly UWRulesRespawn Respawn = new UWRulesRespawn();
		public readonly UWRulesMotion Motion = new UWRulesMotion();
		public readonly UWRulesTrade Trade = new UWRulesTrade();
		public readonly UWRulesInventory Inventory = new UWRulesInventory();

		public readonly UWRulesLights Lights = new UWRulesLights();

		public readonly UWRulesQuirks Quirks = new UWRulesQuirks();
		public readonly UWRulesDeviations Deviations = new UWRulesDeviations();
		public readonly UWRulesStory Story = new UWRulesStory();
		public readonly UWRulesLevels Levels = new UWRulesLevels();

		// A fresh instance with the original values.
		public static UWRules CreateOriginal()
		{
			// The field initialisers are the original values, so a new instance holds them.
			return new UWRules();
		}

		// By game: the game's original rules.
		public static UWRules CreateOriginal(IUWGameProfile pOGame)
		{
			// A null game throws ArgumentNullException.
			return (pOGame ?? throw new ArgumentNullException(nameof(pOGame), "name the game")).CreateOriginalRules();
		}

		// The rules the running game follows: the active session's current
		// rules.
		public static UWRules Current
		{
			// This is read on every access, so it follows whichever session is active at the time.
			get { return UWGameSession.Current.Rules; }
		}

		// Reflection over the structure, so every rule constant is indexed
		// without a second list kept in step by hand. Built once, on first
		// access.
		public static IReadOnlyList<UWRuleEntry> Entries
		{
			get
			{
				if (msEntries == null)
				{
					List<UWRuleEntry> lOEntries = new List<UWRuleEntry>();
					fCollect(typeof(UWRules), string.Empty, new List<FieldInfo>(), lOEntries);
					// GetFields returns fields in no fixed order, so the ordinal sort fixes the
					// order of Entries. "critter.chargeTable" comes before "critter.corpse.chance"
					// because 'h' precedes 'o'.
					lOEntries.Sort(
						delegate(UWRuleEntry pOA, UWRuleEntry pOB)
						{
							return string.CompareOrdinal(pOA.Key, pOB.Key);
						});
					msEntries = lOEntries;
				}
				return msEntries;
			}
		}

		// The entry of a key ("combat.damage.minimumBase"), or nothing.
		public static UWRuleEntry Find(string psKey)
		{
			// This is a linear search, and a null or unknown key gives null. Keys compare
			// case-sensitively, as the sort does.
			foreach (UWRuleEntry lOEntry in Entries)
			{
				if (string.Equals(lOEntry.Key, psKey, StringComparison.Ordinal))
				{
					return lOEntry;
				}
			}
			return null;
		}


		/// <summary>
		/// Walks public instance fields depth first, so the static cache and properties never
		/// become keys. A key is each field name with its first letter lowered, joined by dots.
		/// pOPath holds the group fields from UWRules down to the current type, and fields of any
		/// other kind are skipped.
		/// </summary>
		private static void fCollect(
			Type pOType, string psPrefix, List<FieldInfo> pOPath,
			List<UWRuleEntry> pOInto)
		{
			foreach (FieldInfo lOField in pOType.GetFields(
				BindingFlags.Public | BindingFlags.Instance))
			{
				// Two names that differ only in the case of their first letter would share a key,
				// and Find returns the first.
				string lsKey = psPrefix
					+ char.ToLowerInvariant(lOField.Name[0])
					+ lOField.Name.Substring(1);
				// This is tested before IsClass because int[] is also a class and would otherwise
				// be descended into.
				if (UWRuleEntry.IsRuleType(lOField.FieldType))
				{
					// ToArray copies the path, so the removal below leaves the entry's path alone.
					pOInto.Add(new UWRuleEntry(lsKey, pOPath.ToArray(), lOField));
				}
				else if (lOField.FieldType.IsClass)
				{
					pOPath.Add(lOField);
					fCollect(lOField.FieldType, lsKey + ".", pOPath, pOInto);
					// Popping restores the path for the next sibling.
					pOPath.RemoveAt(pOPath.Count - 1);
				}
			}
		}

		private static List<UWRuleEntry> msEntries;
	}

	// The combat rules: skill checks and the player's attack and damage.
	public sealed class UWRulesCombat
	{
		public readonly SkillCheckRules SkillCheck = new SkillCheckRules();
		public readonly PlayerRules Player = new PlayerRules();
		public readonly DamageRules Damage = new DamageRules();

		/// <summary>
		/// There is no initialiser, so this starts false.
		/// </summary>
		[UWRule(typeof(UWArmourProtection), nameof(UWArmourProtection.ResistBlowsAddsArmourOriginal),
			"Resist Blows adds its value to the armour of all four body parts (the"
			+ " original writes it where nothing reads it).")]
		public bool ResistBlowsAddsArmour;

		/// <summary>
		/// With rollRange 31 the roll is 0 to 30: critical failure 0 to 2, failure 3 to 15, success
		/// 16 to 28, critical success 29 and 30. Each band can come up only while the thresholds
		/// ascend and stay below rollRange.
		/// </summary>
		public sealed class SkillCheckRules
		{
			// The skill check's die: the roll is 0 to this minus one.
			[UWRule(typeof(UWSkillCheck), nameof(UWSkillCheck.RollRange),
				"The skill check's die: the roll is 0 to this minus one.", Minimum = 1)]
			public int RollRange = 31;

			// The outcomes: critical failure is 0 to
			// criticalFailureAtMost, plain failure to failureAtMost,
			// success to successAtMost, critical success above.
			[UWRule(typeof(UWSkillCheck), nameof(UWSkillCheck.CriticalFailureAtMost),
				"A score up to this is a critical failure (a backfire, a broken lock pick).")]
			public int CriticalFailureAtMost = 2;

			[UWRule(typeof(UWSkillCheck), nameof(UWSkillCheck.FailureAtMost),
				"A score up to this is a failure; above it the check passes.")]
			public int FailureAtMost = 15;

			[UWRule(typeof(UWSkillCheck), nameof(UWSkillCheck.SuccessAtMost),
				"A score up to this is a success; above it a critical success.")]
			public int SuccessAtMost = 28;
		}

		/// <summary>
		/// Attack skill 20 and Dexterity 21 give 20 / 2 + 21 / 7 = 13, or 20 on easy.
		/// </summary>
		public sealed class PlayerRules
		{
			// The attack score: skill divided by this, dexterity
			// divided by this, easy difficulty bonus.
			[UWRule(typeof(UWPlayerAttack), nameof(UWPlayerAttack.AttackScoreDivisor),
				"The attack score takes the Attack skill divided by this.", Minimum = 1)]
			public int AttackDivisor = 2;

			[UWRule(typeof(UWPlayerAttack), nameof(UWPlayerAttack.DexterityScoreDivisor),
				"The attack score takes Dexterity divided by this.", Minimum = 1)]
			public int DexterityDivisor = 7;

			[UWRule(typeof(UWPlayerAttack), nameof(UWPlayerAttack.EasyDifficultyAttackBonus),
				"What the easy difficulty adds to the player's attack score.")]
			public int EasyAttackBonus = 7;

			// The Missile check when shooting.
			[UWRule(typeof(UWPlayerAttack), nameof(UWPlayerAttack.MissileSkillTarget),
				"The target of the Missile check when shooting.")]
			public int MissileTarget = 10;

			// Milliseconds of a swing per charge step while the button
			// is held.
			[UWRule(typeof(UWPlayerAttackState), nameof(UWPlayerAttackState.ChargeStepMilliseconds),
				"Milliseconds per charge step of a held swing after the wind-up; each adds the weapon's speed, up to 100.",
					Minimum = 1)]
			public int ChargeStepMilliseconds = 72;
		}

		/// <summary>
		/// Strength 18 and Unarmed 10 give an unarmed base of 4 + 18 / 6 + 10 * 2 / 5 = 11. A
		/// weapon value of 5 gives an armed base of 5 + 18 / 9 = 7.
		/// </summary>
		public sealed class DamageRules
		{
			/// <summary>
			/// A base of 1 becomes 2 before the dice.
			/// </summary>
			[UWRule(typeof(UWCombat), nameof(UWCombat.MinimumBaseDamage),
				"A base below this is raised to it before the dice.")]
			public int MinimumBase = 2;

			// The base: unarmed four plus strength over six plus
			// unarmed skill times two over five; armed weapon value
			// plus strength over nine.
			[UWRule(typeof(UWCombat), nameof(UWCombat.UnarmedBaseDamage),
				"Unarmed base: this plus strength / unarmedStrengthDivisor plus a share"
					+ " of the Unarmed skill.")]
			public int UnarmedBase = 4;

			[UWRule(typeof(UWCombat), nameof(UWCombat.UnarmedStrengthDivisor),
				"Unarmed base: strength divided by this.", Minimum = 1)]
			public int UnarmedStrengthDivisor = 6;

			[UWRule(typeof(UWCombat), nameof(UWCombat.UnarmedSkillNumerator),
				"Unarmed base: the Unarmed skill times this, divided by unarmedSkillDenominator.")]
			public int UnarmedSkillNumerator = 2;

			[UWRule(typeof(UWCombat), nameof(UWCombat.UnarmedSkillDenominator),
				"Unarmed base: see unarmedSkillNumerator.", Minimum = 1)]
			public int UnarmedSkillDenominator = 5;

			[UWRule(typeof(UWCombat), nameof(UWCombat.ArmedStrengthDivisor),
				"Armed base: strength divided by this, plus the weapon's value.", Minimum = 1)]
			public int ArmedStrengthDivisor = 9;
		}
	}

	// The critter rules: the creatures' behaviour and the combat status
	// effects.
	public sealed class UWRulesCritter
	{
		/// <summary>
		/// Each group is a nested class, so its fields get keys such as "critter.strong.toHitBase".
		/// </summary>
		public readonly StrongRules Strong = new StrongRules();
		public readonly CorpseRules Corpse = new CorpseRules();
		public readonly MeleeRules Melee = new MeleeRules();
		public readonly SenseRules Sense = new SenseRules();
		public readonly WanderRules Wander = new WanderRules();
		public readonly DoorRules Door = new DoorRules();
		public readonly WithdrawRules Withdraw = new WithdrawRules();
		public readonly LeashRules Leash = new LeashRules();
		public readonly FollowRules Follow = new FollowRules();
		public readonly TalkRules Talk = new TalkRules();
		public readonly SpellRules Spell = new SpellRules();
		public readonly MissileRules Missile = new MissileRules();
		public readonly NoiseRules Noise = new NoiseRules();

		// The charge table (per swing charge 0 to 15): a value, so an
		// edit replaces it in full.
		[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.ChargeTable),
			"A creature's damage multiplier over 128 by its swing charge 0 to 15, raised by each"
				+ " failed start roll (16 numbers).",
				Minimum = 0)]
		public int[] ChargeTable = (int[]) UWCritterRules.ChargeTable.Clone();

		// On the easy difficulty the damage of a blow or missile on
		// the player is halved.
		[UWRule(typeof(UWCritterCombat), nameof(UWCritterCombat.EasyHalvesDamage),
			"On the easy difficulty the damage of a blow or missile on the player is halved.")]
		public bool EasyHalvesDamage = true;

		/// <summary>
		/// The to-hit bonus runs from 7 to 12 and the damage bonus from 4 to 15. Armour 6 becomes 6
		/// * 5 / 3 = 10. The experience factor runs from 24 / 16 = 1.5 to 47 / 16, about 2.9.
		/// </summary>
		public sealed class StrongRules
		{
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StrongToHitBase),
				"A strong creature's bonus to its attack score, before the roll.")]
			public int ToHitBase = 7;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StrongToHitRoll),
				"A strong creature's attack score bonus: plus 0 to this minus one.", Minimum = 1)]
			public int ToHitRoll = 6;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StrongDamageBase),
				"A strong creature's bonus to its damage, before the roll.")]
			public int DamageBase = 4;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StrongDamageRoll),
				"A strong creature's damage bonus: plus 0 to this minus one.", Minimum = 1)]
			public int DamageRoll = 12;

			// Armour times five over three, and the experience
			// factor: 24 plus roll over 16.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StrongArmourNumerator),
				"A strong defender's armour times this, divided by armourDenominator.")]
			public int ArmourNumerator = 5;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StrongArmourDenominator),
				"A strong defender's armour: see armourNumerator.", Minimum = 1)]
			public int ArmourDenominator = 3;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StrongExperienceBase),
				"A strong creature's kill experience is times this plus the roll, over experienceDivisor.")]
			public int ExperienceBase = 24;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StrongExperienceRoll),
				"A strong creature's experience factor: plus 0 to this minus one.", Minimum = 1)]
			public int ExperienceRoll = 24;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StrongExperienceDivisor),
				"A strong creature's experience factor is divided by this.", Minimum = 1)]
			public int ExperienceDivisor = 16;
		}

		/// <summary>
		/// 7 of 16 rolls leave a corpse, about 44%.
		/// </summary>
		public sealed class CorpseRules
		{
			// A dead creature leaves its corpse when a roll of 0 to
			// roll minus one is below chance.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.CorpseChance),
				"A dead creature leaves its corpse when a roll of 0 to roll minus one is below this.")]
			public int Chance = 7;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.CorpseRoll),
				"The corpse's roll: 0 to this minus one.", Minimum = 1)]
			public int Roll = 16;
		}

		/// <summary>
		/// Distances are compared squared, so a reach of r eighths is stored as r * r. 49, 81, 100
		/// and 144 are 7, 9, 10 and 12 eighths. Backing off (7) sits inside circling (9), which
		/// sits inside melee (10).
		/// </summary>
		public sealed class MeleeRules
		{
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.MeleeDistanceSquared),
				"Goal 5 fights hand to hand below this squared distance in eighths (ten eighths).")]
			public int DistanceSquared = 100;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.MeleeHeightLevels),
				"Hand to hand needs a floor difference below this many height levels (fliers need none).")]
			public int HeightLevels = 4;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.MeleeStartChance),
				"In reach a creature starts a swing with one chance in this per update.", Minimum = 1)]
			public int StartChance = 4;

			// Side-stepping or backing off below this distance.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.MeleeBackOffDistanceSquared),
				"Closer than this squared distance in eighths the creature side-steps or backs off.")]
			public int BackOffDistanceSquared = 49;

			// Too close, one time in this is a side-step instead of
			// the backing off.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.SideStepChance),
				"Too close, one chance in this side-steps instead of backing off.", Minimum = 1)]
			public int SideStepChance = 4;

			// Up to this the creature circles or stands, beyond it
			// walks in; and the distance under which a goal 9 creature
			// strikes.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.MeleeCircleDistanceSquared),
				"Up to this squared distance in eighths the creature circles or stands; beyond it walks in.")]
			public int CircleDistanceSquared = 81;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StandMeleeReachSquared),
				"Goal 9 (stand and fight) strikes below this squared distance in eighths.")]
			public int StandReachSquared = 144;

			// The distance goal 9 faces and holds at.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.HoldGroundTilesSquared),
				"Goal 9 faces and holds within this squared distance in tiles.")]
			public int HoldGroundTilesSquared = 4;
		}

		/// <summary>
		/// With both values at 4 and a hearing range of 8, a target is heard below 64 / 4 = 16
		/// squared, a distance of 4 (half the range). It is lost at 64 * 4 = 256, a distance of 16
		/// (twice the range).
		/// </summary>
		public sealed class SenseRules
		{
			// The hearing test: the squared hearing range over this
			// against the squared distance.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.HearingDivisor),
				"A target is heard when the hearing range squared divided by this exceeds the squared distance.",
					Minimum = 1)]
			public int HearingDivisor = 4;

			// A target is lost at a squared distance of the hearing
			// range squared times this.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.LostMultiplier),
				"A target is lost at a squared distance of the hearing range squared times this.")]
			public int LostMultiplier = 4;

			/// <summary>
			/// 100 squared tiles is 10 tiles.
			/// </summary>
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.FarTileDistanceSquared),
				"Beyond this squared tile distance from the player and the view a creature is frozen.")]
			public int FarTilesSquared = 100;

			/// <summary>
			/// 144 is 12 eighths, a tile and a half.
			/// </summary>
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.ReactToPlayerDistanceSquared),
				"A wandering creature faces a player closer than this squared distance in eighths.")]
			public int ReactToPlayerDistanceSquared = 144;

			// Goal 5 searches again at a moved target with one time
			// in eight per update, and an unchanged search ends one
			// time in two.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.ReSearchChance),
				"Goal 5 searches its moved target again with one chance in this per update.", Minimum = 1)]
			public int ReSearchChance = 8;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.UnchangedCoin),
				"On an unchanged search one chance in this keeps the target or goes to look.", Minimum = 1)]
			public int UnchangedCoin = 2;

			// A standing creature turns at all when a roll of 0 to
			// sixteen minus one is below its initiative.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.InitiativeRoll),
				"A standing creature turns and searches by a roll of 0 to this minus one against its initiative.",
					Minimum = 1)]
			public int InitiativeRoll = 16;

			// The morale check: a roll of 0 to four minus one added
			// to the hit point term.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.MoraleRoll),
				"The morale check adds a roll of 0 to this minus one to the hit point term.", Minimum = 1)]
			public int MoraleRoll = 4;
		}

		/// <summary>
		/// A restlessness of 8 deflects on 16 of 64 rolls (25%). Standing, it turns on 8 of 128
		/// rolls.
		/// </summary>
		public sealed class WanderRules
		{
			// The creature keeps walking when a roll of 0 to sixteen
			// minus one is below its restlessness.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.RestlessnessRoll),
				"A walking creature keeps walking by a roll of 0 to this minus one against its restlessness.",
					Minimum = 1)]
			public int RestlessnessRoll = 16;

			// It deflects when a roll of 0 to sixty four minus one is
			// below its restlessness plus eight.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.WanderDeflectRoll),
				"A walking (or withdrawing) creature deflects when a roll of 0 to this minus one"
					+ " is below restlessness + deflectBonus.",
					Minimum = 1)]
			public int DeflectRoll = 64;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.WanderDeflectBonus),
				"Added to the restlessness for the deflection roll.")]
			public int DeflectBonus = 8;

			// A standing creature turns when a roll of 0 to 128 minus
			// one is below its restlessness.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.IdleTurnRoll),
				"A standing creature turns when a roll of 0 to this minus one is below its restlessness.",
					Minimum = 1)]
			public int IdleTurnRoll = 128;

			// The wander heading bends away from a player within ten
			// eighths.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.WanderAvoidPlayerEighths),
				"The wander heading bends away from a player within this many eighths of a tile.")]
			public int AvoidPlayerEighths = 10;

			// A hostile creature stands instead of wandering in one
			// update of two.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.HostileStandChance),
				"A hostile creature stands instead of wandering in one update of this many.", Minimum = 1)]
			public int HostileStandChance = 2;

			// A blocked creature resumes its approach with one
			// chance in eight per update.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.BlockedClearChance),
				"A blocked creature resumes its approach with one chance in this per update.", Minimum = 1)]
			public int BlockedClearChance = 8;
		}

		/// <summary>
		/// With 4, 2 and 4, three tries in four go ahead. With door skill, the lock is picked on
		/// half the rolls.
		/// </summary>
		public sealed class DoorRules
		{
			// A hostile creature gives up on a closed door with one
			// chance in four, else tries it.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.DoorTryChance),
				"A hostile creature gives up on a closed door with one chance in this, else tries it.", Minimum = 1)]
			public int TryChance = 4;

			// With door skill the lock is picked unless a roll of 0
			// to one is zero, else one time in four the door is
			// bashed.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.LockpickChance),
				"With door skill the lock is picked unless a roll of 0 to this minus one is zero.",
					Minimum = 1)]
			public int LockpickChance = 2;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.BashChance),
				"Otherwise one chance in this bashes the door.", Minimum = 1)]
			public int BashChance = 4;
		}

		/// <summary>
		/// Morale 128 stands on 128 / 8 = 16 of 256 rolls. 9 and 64 squared tiles are 3 and 8
		/// tiles.
		/// </summary>
		public sealed class WithdrawRules
		{
			// A fleeing creature this close (squared tiles) and this
			// near in height may turn and stand.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.WithdrawNearTilesSquared),
				"A fleeing creature this close (squared tiles) may turn and stand.")]
			public int NearTilesSquared = 3;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.WithdrawNearHeight),
				"... and within this height difference in zpos.")]
			public int NearHeight = 16;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.StandRoll),
				"Near, it stands when a roll of 0 to this minus one is below its morale / 8.", Minimum = 1)]
			public int StandRoll = 256;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.CorneredTilesSquared),
				"A fleeing creature blocked within this squared tile distance is cornered and fights.")]
			public int CorneredTilesSquared = 9;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.FleeFastTilesSquared),
				"Below this squared tile distance it flees at its pursuit speed, beyond at its wander speed.")]
			public int FleeFastTilesSquared = 64;

			// The fleeing heading bends away from a player within
			// 24 eighths.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.WithdrawAvoidPlayerEighths),
				"A fleeing creature's heading bends away from a player within this many eighths.")]
			public int AvoidPlayerEighths = 24;
		}

		/// <summary>
		/// A travel range of 3 squares to 9. Goal 5 walks back beyond 36 squared tiles, 6 tiles
		/// from home, and goal 8 beyond 9 squared tiles, 3 tiles. 256 in squared eighths is 2
		/// tiles.
		/// </summary>
		public sealed class LeashRules
		{
			// Goal 5 walks back only beyond this squared distance
			// from its target and beyond its squared travel range
			// times four from its home; goal 8 walks home beyond
			// times one.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.LeashTargetDistanceSquared),
				"The leash of goal 5 holds only beyond this squared distance in eighths to the target.")]
			public int TargetDistanceSquared = 256;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.LeashRangeFactor),
				"... when the squared tile distance from home exceeds this times the travel range squared.")]
			public int RangeFactor = 4;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.HomeRangeFactor),
				"Goal 8 walks home beyond this times the travel range squared (squared tiles).")]
			public int HomeRangeFactor = 1;
		}

		/// <summary>
		/// 64 squared tiles is 8 tiles, and the follower lands 4 tiles short.
		/// </summary>
		public sealed class FollowRules
		{
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.FollowNearTilesSquared),
				"A follower within this squared tile distance stays and swings for show.")]
			public int NearTilesSquared = 2;

			// Beyond this the creature is set down near the target,
			// this many tiles short of it.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.FollowTeleportTilesSquared),
				"A follower beyond this squared tile distance is set down near the target.")]
			public int TeleportTilesSquared = 64;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.FollowTeleportShortTiles),
				"... this many tiles short of the target.")]
			public int TeleportShortTiles = 4;
		}

		/// <summary>
		/// 400 and 144 are 20 and 12 eighths, so turning reaches farther than speech.
		/// </summary>
		public sealed class TalkRules
		{
			// The reaction in eighths of a tile: turning to the
			// target within twenty, speaking within twelve.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.TurnToTargetDistanceSquared),
				"Within this squared distance in eighths the creature turns to the player.")]
			public int TurnDistanceSquared = 400;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.TalkDistanceSquared),
				"Within this one it speaks, if the player faces it.")]
			public int DistanceSquared = 144;
		}

		/// <summary>
		/// A spell power of 64 casts the third spell on 64 of 256 rolls (25%) and spell 1 or 2 on
		/// 64 of 128 (50%). Spell 1 is chosen on 11 of 16 rolls. 64 squared tiles is 8 tiles.
		/// </summary>
		public sealed class SpellRules
		{
			// A magic user stops closing within four tiles and
			// casts from there.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.CasterStandTiles),
				"A magic user stops closing within this many tiles and casts from there.")]
			public int StandTiles = 4;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.OrbMageStandTiles),
				"The orb level's mages' stand-off in tiles while the orb stands.")]
			public int OrbMageStandTiles = 1;

			// Spell three is cast when a roll of 0 to 256 minus one
			// is below the spell power; spells one and two up close
			// (squared tiles), when a roll of 0 to 128 minus one is
			// below it.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.Spell3Roll),
				"The third spell is cast when a roll of 0 to this minus one is below the spell power.",
					Minimum = 1)]
			public int ThirdRoll = 256;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.CasterSpellTilesSquared),
				"Spells 1 and 2 need a squared tile distance below this.")]
			public int NearTilesSquared = 64;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.Spell12Roll),
				"Spell 1 or 2 is cast when a roll of 0 to this minus one is below the spell power.",
					Minimum = 1)]
			public int FirstSecondRoll = 128;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PrimarySpellRoll),
				"Spell 1 rather than 2: a roll of 0 to this minus one below primaryChance.", Minimum = 1)]
			public int PrimaryRoll = 16;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PrimarySpellChance),
				"Spell 1 rather than 2: see primaryRoll.")]
			public int PrimaryChance = 11;
		}

		/// <summary>
		/// 16 squared tiles is 4 tiles. Dexterity 20 shoots on 21 of 192 rolls, 0 to 20. Charge 128
		/// leaves the damage as it is, while 192 would raise it by half.
		/// </summary>
		public sealed class MissileRules
		{
			// A creature shoots only below this squared tile distance,
			// when a roll of 0 to 192 minus one is at most its
			// dexterity; the damage is scaled by a charge over 128.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.MissileTilesSquared),
				"A creature shoots only below this squared tile distance.")]
			public int TilesSquared = 16;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.MissileRoll),
				"It shoots when a roll of 0 to this minus one is at most its dexterity.",
					Minimum = 1)]
			public int DexterityRoll = 192;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.MissileCharge),
				"A missile's damage is scaled by this over 128, as a blow's by its charge.",
					Minimum = 0)]
			public int Charge = 128;
		}

		/// <summary>
		/// Sneak 15 gives noise 13 - 5 = 8 at rest and visibility 15 - 3 = 12. Moving at half speed
		/// adds 10 * 0.5 - 5 = 0; at a fifth, 2 - 5 = -3.
		/// </summary>
		public sealed class NoiseRules
		{
			// The player's noise at rest is 13 minus Sneak / 3, more
			// for moving; the visibility is 15 minus Sneak / 5.
			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PlayerNoiseBase),
				"The player's noise at rest: this minus Sneak / sneakDivisor.")]
			public int Base = 13;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PlayerNoiseSneakDivisor),
				"The noise takes the Sneak skill divided by this off.", Minimum = 1)]
			public int SneakDivisor = 3;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PlayerVisibilityBase),
				"The player's visibility: this minus Sneak / visibilitySneakDivisor (0 to 15).")]
			public int VisibilityBase = 15;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PlayerVisibilitySneakDivisor),
				"The visibility takes the Sneak skill divided by this off.", Minimum = 1)]
			public int VisibilitySneakDivisor = 5;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PlayerNoiseSpeedFactor),
				"Moving adds this times the share of the full speed being made.")]
			public int SpeedFactor = 10;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PlayerNoiseMovingOffset),
				"... and takes this off again, so creeping is quieter than standing.")]
			public int MovingOffset = 5;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PlayerNoiseWater),
				"Noise added in any motion state (swimming, levitating, flying ...).")]
			public int MotionState = 4;

			[UWRule(typeof(UWCritterRules), nameof(UWCritterRules.PlayerNoiseEasyMove),
				"Noise one step of the easy movement adds to the base.")]
			public int EasyMove = 4;
		}
	}

	/// <summary>
	/// Single use, so GetCustomAttribute in UWRuleEntry finds at most one. Divisors and roll sizes
	/// carry Minimum = 1, because a zero divisor or a roll of 0 to minus one has no meaning.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class UWRuleAttribute : Attribute
	{
		// The anchor is the type and field holding the rule's original
		// value.
		public UWRuleAttribute(Type pOAnchorType, string psAnchorName, string psMeaning)
		{
			// Each use passes the name through nameof, so it follows a renamed field.
			// GetAnchorValue looks the field up by this name.
			AnchorType = pOAnchorType;
			AnchorName = psAnchorName;
			Meaning = psMeaning;
		}

		public Type AnchorType { get; }

		public string AnchorName { get; }

		// The rule's meaning, for its label.
		public string Meaning { get; }

		// The smallest and the largest accepted value.
		public int Minimum { get; set; } = int.MinValue;

		/// <summary>
		/// Both bounds default to the full int range, which leaves the rule unbounded.
		/// </summary>
		public int Maximum { get; set; } = int.MaxValue;
	}

	// One rule constant in the table: its dotted key, its field and the
	// rule attribute with the meaning.
	public sealed class UWRuleEntry
	{
		/// <summary>
		/// pOPath lists the group fields from UWRules to the owner. For "combat.damage.minimumBase"
		/// that is Combat then Damage, with MinimumBase as pOField. Rule is null on a field without
		/// the attribute.
		/// </summary>
		public UWRuleEntry(string psKey, FieldInfo[] pOPath, FieldInfo pOField)
		{
			Key = psKey;
			mOPath = pOPath;
			Field = pOField;
			Rule = pOField.GetCustomAttribute<UWRuleAttribute>();
		}

		public string Key { get; }

		public FieldInfo Field { get; }

		public UWRuleAttribute Rule { get; }

		public Type ValueType
		{
			get { return Field.FieldType; }
		}

		/// <summary>
		/// Without the attribute, the meaning is empty, the bounds span all of int and there is no
		/// anchor.
		/// </summary>
		public string Meaning
		{
			get { return Rule == null ? string.Empty : Rule.Meaning; }
		}

		// The rule's bounds; an unattributed rule has none.
		public int Minimum
		{
			get { return Rule == null ? int.MinValue : Rule.Minimum; }
		}

		public int Maximum
		{
			get { return Rule == null ? int.MaxValue : Rule.Maximum; }
		}

		/// <summary>
		/// These are the only types a rule may have. fCollect descends into other classes and skips
		/// everything else.
		/// </summary>
		public static bool IsRuleType(Type pOType)
		{
			return pOType == typeof(int) || pOType == typeof(bool)
				|| pOType == typeof(int[]);
		}

		/// <summary>
		/// For a table this returns the array the rules hold, not a copy.
		/// </summary>
		public object GetValue(UWRules pORules)
		{
			return Field.GetValue(fOwner(pORules));
		}

		/// <summary>
		/// A value of a type other than the field's makes FieldInfo.SetValue throw
		/// ArgumentException.
		/// </summary>
		public void SetValue(UWRules pORules, object pOValue)
		{
			// A cloned table value, not the caller's array.
			if (pOValue is int[] lOTable)
			{
				pOValue = (int[]) lOTable.Clone();
			}
			Field.SetValue(fOwner(pORules), pOValue);
		}

		// The anchored original value (resolved by reflection), or nothing.
		public object GetAnchorValue()
		{
			if (Rule == null || Rule.AnchorType == null)
			{
				return null;
			}
			// FlattenHierarchy also finds a public static field declared on a base class.
			FieldInfo lOAnchor = Rule.AnchorType.GetField(
				Rule.AnchorName, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			if (lOAnchor == null)
			{
				return null;
			}
			// A const is read from its metadata and a static field from its current value. A
			// static array comes back as the shared array itself.
			return lOAnchor.IsLiteral ? lOAnchor.GetRawConstantValue()
				: lOAnchor.GetValue(null);
		}

		public string AnchorText
		{
			get
			{
				// This is the "Type.Field" text shown for the anchor, such as
				// "UWCombat.MinimumBaseDamage".
				return Rule == null || Rule.AnchorType == null
					? "(none)"
					: Rule.AnchorType.Name + "." + Rule.AnchorName;
			}
		}

		private object fOwner(UWRules pORules)
		{
			// The walk starts at the rules themselves, so an empty path makes the rules the owner.
			object lOOwner = pORules;
			foreach (FieldInfo lOField in mOPath)
			{
				lOOwner = lOField.GetValue(lOOwner);
			}
			return lOOwner;
		}

		private readonly FieldInfo[] mOPath;
	}
}
