/*
 * Tests the game rules for casting, homing darts, the rune tablet, locks, item use, trap chains,
 * shrines, jail time and sleep by calling the rules directly, with no engine scene. Each test that
 * calls fSession first makes a new first-game session current and replaces the random source with
 * FixedRandom, so results depend only on the draws given. The rules get their hosts either from
 * small hand-written classes (Caster, TrapHost) that count what was asked of them, or from Fake<T>
 * proxies answered from a table by member name. fWorld sends the scroll's general messages and
 * player sounds into one list of ints, with sounds negated, so a test can check both and their
 * order. Levels come from a second-game level block with records written into static slots, and
 * strings from a Huffman file built by fStrings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UWDataImport;
using UWDataImport.UWData;
using Xunit;

namespace UnderworldExporter.Tests
{
    // Magic, traps and use: a spell cast with runes, keys and picks on locks and things
    // used on things, a trap chain set off by its trigger, a mantra at a shrine and
    // a night's rest, and the refusals and edges of the rules under them.
    public class MagicTrapsTests
    {
        // Draws the given numbers in turn (scaled draws: value * range / 32768).
        private sealed class FixedRandom : IUWRandom
        {
            /// <summary>
            /// The draws given, used in turn and reused from the start once they run out.
            /// </summary>
            private readonly int[] miDraws;
            /// <summary>
            /// Index of the next draw; the modulo in Next wraps it around the array.
            /// </summary>
            private int miAt;
            public FixedRandom(params int[] piDraws) { miDraws = piDraws; }
            /// <summary>
            /// Scales a draw over 0..32767 into the range: with draw 30000 and range 6, 30000 * 6 /
            /// 32768 = 5; with range 100 it gives 91. The long keeps the product from overflowing,
            /// and Math.Max makes a range of zero or less act as 1, so the result is then 0. Draw 0
            /// always gives 0.
            /// </summary>
            public int Next(int piMaxExclusive) { return (int)((long)miDraws[miAt++ % miDraws.Length] * Math.Max(1, piMaxExclusive) / 32768); }
            /// <summary>
            /// Offsets the scaled draw by the minimum: Next(3, 9) with draw 30000 is 3 + 30000 * 6
            /// / 32768 = 8.
            /// </summary>
            public int Next(int piMin, int piMaxExclusive) { return piMin + Next(piMaxExclusive - piMin); }
            /// <summary>
            /// Fixed at one half and takes no draw, so it does not move the sequence that Next
            /// uses.
            /// </summary>
            public double NextDouble() { return 0.5; }
        }

        // An interface answered from a table by member name; any other member gives its type's default.
        public class Fake<T> : DispatchProxy where T : class
        {
            /// <summary>
            /// Keyed by the member name, with property getters keyed without their get_ prefix;
            /// each function gets the call's arguments and returns the call's result. Entries can
            /// be added after Make, because the table is read at call time.
            /// </summary>
            public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
            /// <summary>
            /// Every call in order, as Name(arg,arg) joined from each argument's ToString; tests
            /// search it by prefix, such as MovePlayer or StrikeTile.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// DispatchProxy.Create returns an object that is itself a Fake&lt;T&gt;, so the cast
            /// through object gives the caller the table behind the same proxy that the code under
            /// test receives.
            /// </summary>
            public static T Make(out Fake<T> pOFake)
            {
                T lOProxy = Create<T, Fake<T>>();
                pOFake = (Fake<T>)(object)lOProxy;
                return lOProxy;
            }

            protected override object Invoke(MethodInfo pOMethod, object[] paArgs)
            {
                // Getters answer under the property name; setters keep their set_ prefix, so an
                // answer for a property never catches its setter.
                string lsName = pOMethod.Name.StartsWith("get_") ? pOMethod.Name.Substring(4) : pOMethod.Name;
                // A call with no arguments can pass a null array; it is logged as empty
                // parentheses.
                Calls.Add(lsName + "(" + string.Join(",", paArgs ?? new object[0]) + ")");
                if (Answers.TryGetValue(lsName, out Func<object[], object> lfAnswer))
                {
                    return lfAnswer(paArgs);
                }

                // With no answer, a value-type result is its default (0, false or an all-default
                // struct), and a reference or void result is null. A world fake therefore reports
                // 0 creatures from FindCreatures until a test answers it.
                return pOMethod.ReturnType.IsValueType && pOMethod.ReturnType != typeof(void) ? Activator.CreateInstance(pOMethod.ReturnType) : null;
            }
        }

        // The player as a caster, counting what the spell did to him.
        private sealed class Caster : IUWSpellHost
        {
            public IUWWorld World { get; set; }
            /// <summary>
            /// Every cast comes from the player; magic is never blocked and the player can always
            /// act.
            /// </summary>
            public UWCastContext Cast => UWCastContext.ThePlayer;
            public DataImport Data => null;
            public bool IsMagicBlocked => false;
            public bool HasPlayer => true;
            public bool CanAct => true;
            /// <summary>
            /// Level, mana, casting skill and ticks are set by each test, and the rules read them
            /// at cast time.
            /// </summary>
            public int PlayerLevel { get; set; }
            public int PlayerMana { get; set; }
            public int PlayerCastingSkill { get; set; }
            public long GameTicks { get; set; }
            /// <summary>
            /// Sum of every heal; HealFully sets int.MaxValue so a full heal stands out from any
            /// dice total.
            /// </summary>
            public int Healed;
            /// <summary>
            /// Only the last active spell is kept, as major class, minor class and stability.
            /// </summary>
            public (int Major, int Minor, int Stability) Added;
            /// <summary>
            /// Subtracts with no floor, so a test sees exactly what the rules charged.
            /// </summary>
            public void SpendMana(int piAmount) { PlayerMana -= piAmount; }
            public void RestoreManaFromSpell(int piMinorClass) { }
            public void Heal(int piAmount) { Healed += piAmount; }
            public void HealFully() { Healed = int.MaxValue; }
            /// <summary>
            /// Records the spell and always reports success, so an active spell is never refused
            /// for lack of room.
            /// </summary>
            public bool TryAddActiveSpell(int piMajorClass, int piMinorClass, int piStability) { Added = (piMajorClass, piMinorClass, piStability); return true; }
            public void BouncePlayerUp() { }
            public void BeginRoamingSightWithoutSpell() { }
            public void CurePoison() { }
            public void StartHallucination() { }
            public void PlaySpellSound() { }
            public void PlaySpellFailureSound() { }
            public void RefreshSpellIcons() { }
            public void BeginProjectileSpell(int piProjectileId, int piDamage, int piSpeed, int piManaCost) { }
            public void BeginTargetSpell(int piMajorClass, int piMinorClass, int piManaCost = 0) { }
            public void FirePendingSpell() { }
            public void Armageddon() { }
            public bool FireLookTrigger(UWObject pOObject, int piSearchSkill) { return false; }
        }

        // A trap chain's host set off by a creature, counting the blows it asks for.
        private sealed class TrapHost : IUWTrapHost
        {
            public IUWWorld World { get; set; }
            public UWTrapFiring Firing => new UWTrapFiring(true, false);
            /// <summary>
            /// Create-object traps always fire, and there is no schedule host.
            /// </summary>
            public bool AlwaysFireCreateObjectTraps => true;
            public IUWScheduleHost Schedules => null;
            /// <summary>
            /// Sum of the damage that the chain asks to deal to the creature that set it off; no
            /// other effect is counted.
            /// </summary>
            public int CreatureDamage;
            public void AdvanceLever(UWObject pOSwitchObject) { }
            public void ToggleSwitchVisual(UWObject pOSwitchObject) { }
            public void RebuildGeometry() { }
            public void OnObjectHeightChanged(UWObject pOObject, int piOldZPos) { }
            public void MoveCreaturesWithFloor(int piTileX, int piTileY, int piOldZPos, int piNewZPos) { }
            public void SpawnPendingObjectsInTile(int piTileX, int piTileY) { }
            public void StrikeTriggeringThing(int piDamage) { }
            public void DamageTriggeringCreature(int piDamage) { CreatureDamage += piDamage; }
            public void ApplyWardDamage(int piDamage, int piWardMessage, int piFirstDirectionMessage) { }
            public bool FireArrowTrap(UWObject pOTrap, int piTileX, int piTileY) { return false; }
            public bool FireSpellTrap(UWObject pOTrap, int piTileX, int piTileY, int piMajorClass, int piMinorClass) { return false; }
            public bool FireCameraTrap(UWObject pOTrap, int piTileX, int piTileY) { return false; }
            public int AngerRaceNearPlayer(int piOwner, int piTilesBack, int piTilesForward) { return 0; }
            public void SleepByTrap(int piHow) { }
            public bool BeginConversation(int piSlot) { return false; }
            public bool TalkTo(UWObject pONpcData) { return false; }
            public bool PlayVictory() { return false; }
        }

        private static UWGameSession fSession(int piDraw)
        {
            // A new first-game session, made current before the rules read it, so quirks,
            // variables and the trap log from an earlier test are not carried over.
            UWGameSession lOSession = new UWGameSession(UWGameProfiles.Uw1, 7);
            UWGameSession.MakeCurrent(lOSession);
            // The one draw repeats for every roll: 30000 sits near the top of each range, and 0
            // always gives the lowest value.
            UWRandom.Use(new FixedRandom(piDraw));
            return lOSession;
        }

        // A world on the session whose scroll keeps the general messages and sounds it is given.
        private static IUWWorld fWorld(UWGameSession pOSession, UWLevel pOLevel, List<int> pOSaid, out Fake<IUWWorld> pOFake)
        {
            // The scroll fake: AddGeneralMessage adds its index as a positive number and
            // PlaySoundAtPlayer adds its sound as a negative one, so sound 21 appears as -21.
            IUWPresentation lIPresentation = Fake<IUWPresentation>.Make(out Fake<IUWPresentation> lOScroll);
            lOScroll.Answers["AddGeneralMessage"] = a => { pOSaid.Add((int)a[0]); return null; };
            lOScroll.Answers["PlaySoundAtPlayer"] = a => { pOSaid.Add(-(int)a[0]); return null; };
            IUWPlayerAvatar lIPlayer = Fake<IUWPlayerAvatar>.Make(out Fake<IUWPlayerAvatar> lOPlayer);
            // The player stands in tile 10, 10; the spells that look ahead of him start from here.
            lOPlayer.Answers["FeetSpot"] = a => new UWSpot(new UWTilePos(10, 10), 3, 3, 16);
            IUWWorld lIWorld = Fake<IUWWorld>.Make(out pOFake);
            // The world answers only its session, level, presentation and player; every other
            // member falls back to the defaults of Fake<T>.
            pOFake.Answers["Session"] = a => pOSession;
            pOFake.Answers["Level"] = a => pOLevel;
            pOFake.Answers["Presentation"] = a => lIPresentation;
            pOFake.Answers["Player"] = a => lIPlayer;
            return lIWorld;
        }

        private static UWPlayerVitals fVitals(int piSkillPoints, int piHunger, int piHitPoints)
        {
            // A fixed new character, so only the skill points, hunger and hit points vary between
            // tests.
            UWPlayerData.NewCharacter lOCharacter = new UWPlayerData.NewCharacter
            {
                Name = "Ann", Strength = 20, Dexterity = 15, Intelligence = 14, Attack = 8, Defense = 6, MaxVitality = 34, MaxMana = 6
            };
            UWPlayerFile lOFile = UWPlayerRecordUw2.NewCharacter(lOCharacter);
            // Writes the skill points byte straight into the record; values above 255 wrap under
            // the byte cast.
            lOFile.Record[UWPlayerRecordUw2.SkillPointsOffset] = (byte)piSkillPoints;
            // Sets hunger and hit points and keeps the record's own mana.
            UWPlayerRecordUw2.SetConversationValues(lOFile, piHunger, piHitPoints, UWPlayerRecordUw2.Mana(lOFile), 0);
            UWPlayerVitals lOVitals = new UWPlayerVitals(null);
            // Vitals are built from the second-game record through the same import a loaded save
            // uses.
            lOVitals.Initialise(null, UWPlayerVitals.StartValues.Default, UWPlayerData.FromSecondGame(lOFile));
            return lOVitals;
        }

        [Fact]
        public void RunesCastAHealAndALightThatPayTheirCirclesAndSetThePause()
        {
            // Draw 30000 for every roll, at the top of each range.
            UWGameSession lOSession = fSession(30000);
            List<int> lOSaid = new List<int>();
            Caster lOCaster = new Caster { World = fWorld(lOSession, null, lOSaid, out _), PlayerLevel = 8, PlayerMana = 20, PlayerCastingSkill = 20, GameTicks = 500 };

            // In Mani: the heal of circle four, three mana a circle, four dice of healing.
            Assert.True(UWSpellCasting.CastRunes((int)UWPlayerData.Rune.In, (int)UWPlayerData.Rune.Mani, UWRunicMagic.NoRune, lOCaster));
            // Circle four at three mana a circle leaves 20 - 12 = 8.
            Assert.Equal(20 - 4 * 3, lOCaster.PlayerMana);
            // Four dice of one to six give between 4 and 24.
            Assert.InRange(lOCaster.Healed, 4, 24);
            Assert.Equal(500, lOSession.Quirks.LastCastTicks);
            // With circle four and level eight, the expression is 64 + 4 * 0 = 64 ticks.
            Assert.Equal(64 + 4 * (2 * 4 - 8), lOSession.Quirks.CastDelayTicks);

            // In Lor, once the pause is over: a lasting light of the long stability's dice.
            lOCaster.GameTicks = 600;
            Assert.True(UWSpellCasting.CastRunes((int)UWPlayerData.Rune.In, (int)UWPlayerData.Rune.Lor, UWRunicMagic.NoRune, lOCaster));
            // The light goes through TryAddActiveSpell as major 0, minor 3.
            Assert.Equal((0, 3), (lOCaster.Added.Major, lOCaster.Added.Minor));
            // Its stability is a dice roll plus 24, between 27 and 84.
            Assert.InRange(lOCaster.Added.Stability, 3 + 24, 60 + 24);
            // A successful cast adds neither a message nor a sound.
            Assert.Empty(lOSaid);
        }

        [Fact]
        public void AHomingDartAimsDownAtACreatureBelowAndSeeksOnlyAroundItsTile()
        {
            // A level dart (slope 16) at height 64 in tile 10,10, flying along +Y; a creature 48 lower one tile ahead.
            int liBodyX = 10;
            // The creature is 48 below the dart's height of 64.
            UWMotionBody lOBody = new UWMotionBody { Index = 5, IsCreature = true, ZPos = 16 };
            IUWMotionWorld lIWorld = Fake<IUWMotionWorld>.Make(out Fake<IUWMotionWorld> lOWorld);
            // Fills the list passed as the third argument only for tile (liBodyX, 11). liBodyX is
            // read when the call is made, so moving it later moves the creature.
            lOWorld.Answers["GetBodiesInTile"] = a => { if ((int)a[0] == liBodyX && (int)a[1] == 11) ((List<UWMotionBody>)a[2]).Add(lOBody); return null; };
            UWMobileRecord lODart = new UWMobileRecord { TileX = 10, TileY = 10, ZPos = 64, VzField = 16, Slot = 1, Hp = 10 };

            // Steer reads the dart's tile and height, looks for a creature and blends its slope.
            UWHomingDartRules.Steer(lODart, lIWorld, null);
            // The target asks for slope 16 - 48 / 24 = 14; this close the old and the target slope count equally.
            Assert.Equal(15, lODart.VzField);
            // Two tiles aside lies past the window of the tile and its neighbours.
            liBodyX = 12;
            // With the creature in column 12, two tiles over, no target is found.
            Assert.False(UWHomingDartRules.FindTarget(lODart, lIWorld, 80, 80, out _, out _, out _, out _));
        }

        [Fact]
        public void ATabletClickTakesTheRuneUnderItAndNoneOnTheEdgePastTheLastColumn()
        {
            // Uw1 page point x 30, row 80: column 1 of the bottom row, rune 21.
            Assert.Equal(21, UWRuneTabletGeometry.Uw1.RuneCellAt(30f, 80f, r => true));
            // The right edge of the hit box lies past the fourth column: no rune, not the next row's first.
            Assert.Equal(-1, UWRuneTabletGeometry.Uw1.RuneCellAt(79f, 70f, r => true));
            // The second game's tablet has the same edge: x 80 on that row falls on no rune.
            Assert.Equal(-1, UWRuneTabletGeometry.Uw2.RuneCellAt(80f, 70f, r => true));
        }

        [Fact]
        public void CastingIsRefusedTooSoonAboveTheCirclesWithoutManaAndForRunesThatSpellNothing()
        {
            UWGameSession lOSession = fSession(30000);
            List<int> lOSaid = new List<int>();
            // A third-level character with ample mana and skill, at tick 50.
            Caster lOCaster = new Caster { World = fWorld(lOSession, null, lOSaid, out _), PlayerLevel = 3, PlayerMana = 20, PlayerCastingSkill = 20, GameTicks = 50 };
            // A 100-tick pause is set, so the cast at tick 50 comes too soon.
            lOSession.Quirks.CastDelayTicks = 100;
            int liFail = UWGameProfiles.Uw1.Magic.FailStringBase;

            // Refused for coming too soon: the only trace is sound 21, stored as -21, with no
            // message.
            Assert.False(UWSpellCasting.CastRunes(8, 12, 23, lOCaster));
            Assert.Equal(new[] { -21 }, lOSaid);
            // Tick 200 is past the pause, so the next refusals come from the rules themselves.
            lOCaster.GameTicks = 200;
            // Circle four is beyond a third-level character's second.
            Assert.False(UWSpellCasting.CastRunes(8, 12, 24, lOCaster));
            // Runes 0, 0, 0 make no spell.
            Assert.False(UWSpellCasting.CastRunes(0, 0, 0, lOCaster));
            lOCaster.PlayerMana = 2;
            // Two mana is too little for this spell, which passed its other checks.
            Assert.False(UWSpellCasting.CastRunes(8, 12, 23, lOCaster));
            // The positive entries are the messages of the three refusals after the pause, in
            // order: the fail base plus each reason's offset.
            Assert.Equal(new[] { liFail + UWSpellCasting.CircleTooHighFail, liFail + UWSpellCasting.NotASpellFail, liFail + UWSpellCasting.NotEnoughManaFail },
                lOSaid.Where(s => s > 0));
            // Refused casts spend no mana.
            Assert.Equal(2, lOCaster.PlayerMana);

            // The modern panels ask the same questions without casting.
            Assert.Equal(UWSpellCasting.CastCheckEnum.CanCast, UWSpellCasting.CanCast(UWRunicMagic.GetSequence(8, 12, 23), 3, 3, null));
            Assert.Equal(UWSpellCasting.CastCheckEnum.NotEnoughMana, UWSpellCasting.CanCast(UWRunicMagic.GetSequence(8, 12, 23), 3, 2, null));
            Assert.Equal(UWSpellCasting.CastCheckEnum.CircleTooHigh, UWSpellCasting.CanCast(UWRunicMagic.GetSequence(8, 12, 24), 3, 20, null));
            Assert.Equal(UWSpellCasting.CastCheckEnum.NoSuchSpell, UWSpellCasting.CanCast(0, 3, 20, null));
            // Three of rune 24 are reported as insufficient runes, not as a missing spell.
            Assert.Equal(UWSpellCasting.CastCheckEnum.InsufficientRunes, UWSpellCasting.CanCast(UWRunicMagic.GetSequence(24, 24, 24), 3, 20, null));
            // CircleOf maps 1 to circle 1 and 16 to circle 8.
            Assert.Equal(1, UWSpellCasting.CircleOf(1));
            Assert.Equal(8, UWSpellCasting.CircleOf(16));
        }

        // The second game's player as a caster, answered from a table.
        public interface IUw2Caster : IUWSpellHost, IUWSpellHostUw2 { }

        [Fact]
        public void PortalRefusesATileMoreThanTwoStepsAboveThePlayer()
        {
            UWGameSession lOSession = fSession(30000);
            List<int> lOSaid = new List<int>();
            // An empty second-game level block, whose tiles the test edits.
            UWLevel lOLevel = fLevel();
            IUWWorld lIWorld = fWorld(lOSession, lOLevel, lOSaid, out _);
            IUw2Caster lICaster = Fake<IUw2Caster>.Make(out Fake<IUw2Caster> lOCaster);
            lOCaster.Answers["World"] = a => lIWorld;
            lOCaster.Answers["Cast"] = a => UWCastContext.ThePlayer;
            lOCaster.Answers["HasPlayer"] = a => true;
            // The player always fits, so only the floor height decides the portal.
            lOCaster.Answers["PlayerFitsAt"] = a => true;
            // The tile the portal would use, at portal distance ahead of the player in tile 10,
            // 10.
            UWTilePos lOAhead = UWAreaSpellRules.GetCentreTile(lICaster, UWExtraSpellRulesUw2.PortalDistance);
            UWTile lOTarget = lOLevel.GetTile(lOAhead.X, lOAhead.Y);

            // The player's feet are at ZPos 16, step 2: a floor at step 5 is out of reach, one at 4 is not.
            lOTarget.FloorHeight = 5 << 4;
            // Cast returns true even when no place is found: the refusal shows only as the
            // no-space message and the absent move.
            Assert.True(UWExtraSpellRulesUw2.Cast(UWExtraSpellRulesUw2.PortalSpell, 0, lICaster));
            Assert.DoesNotContain(lOCaster.Calls, c => c.StartsWith("MovePlayer"));
            Assert.Equal(new[] { UWExtraSpellRulesUw2.NoSuitableSpaceString }, lOSaid);
            // 4 << 4 is 64, step 4, two steps above the player, so the move goes ahead.
            lOTarget.FloorHeight = 4 << 4;
            Assert.True(UWExtraSpellRulesUw2.Cast(UWExtraSpellRulesUw2.PortalSpell, 0, lICaster));
            Assert.Contains(lOCaster.Calls, c => c.StartsWith("MovePlayer"));
        }

        // Area sheet lightning's runes ask for random squares (the minor's type bits 1); when every
        // roll picks, its twelve bolts strike the open squares ahead.
        [Fact]
        public void AreaSheetLightningStrikesTwelveRandomSquares()
        {
            // Draw 0 makes every scaled roll 0, so every random pick of a square succeeds.
            UWGameSession lOSession = fSession(0);
            UWLevel lOLevel = fLevel();
            // Every tile of the 64 by 64 level is open, so each picked square can be struck.
            for (int liX = 0; liX < 64; liX++)
            {
                for (int liY = 0; liY < 64; liY++)
                {
                    lOLevel.GetTile(liX, liY).TileType = UWTile.TileTypeEnum.open;
                }
            }
            IUWWorld lIWorld = fWorld(lOSession, lOLevel, new List<int>(), out Fake<IUWWorld> lOWorld);
            IUw2Caster lICaster = Fake<IUw2Caster>.Make(out Fake<IUw2Caster> lOCaster);
            lOCaster.Answers["World"] = a => lIWorld;
            lOCaster.Answers["Cast"] = a => UWCastContext.ThePlayer;
            lOCaster.Answers["HasPlayer"] = a => true;

            // 1 << 6 puts the type bits 1 above the minor class, which asks for random squares.
            Assert.True(UWAreaSpellRulesUw2.Cast(1 << 6 | UWAreaSpellRulesUw2.SheetLightningMinor, lICaster));
            // Each bolt is one StrikeTile call on the world fake.
            Assert.Equal(12, lOWorld.Calls.Count(c => c.StartsWith("StrikeTile")));
        }

        [Fact]
        public void EnchantingAScrollThatCastsOnUseIsRefusedAndTheScrollIsKept()
        {
            fSession(30000);
            // A scroll holding a spell object whose flags make it cast on use.
            UWObject lOScroll = new UWObject(0x130);
            lOScroll.SetContents(new List<UWObject> { new UWObject(UWObjectIds.SpellObject)
            {
                // The quantity holds a special link rather than a count, so the rules read it as
                // the spell.
                HasQuantity = true, Quantity = (ushort)(UWObjectMechanics.SpecialLink + (3 << 4) + 1),
                Flags = UWObjectMechanics.CastOnUseFlag, Quality = 5
            } });

            // The outcome is checked first: a scroll that casts on use cannot be enchanted.
            Assert.Equal(UWEnchantSpellRulesUw2.OutcomeEnum.CannotEnchant,
                UWEnchantSpellRulesUw2.Enchant(lOScroll, null, 10, 20, null, out UWObject lOGone));
            // No object is taken, so the scroll and its spell stay.
            Assert.Null(lOGone);
        }

        [Fact]
        public void AKeyTurnsItsDoorsLockBothWaysAndTheWrongKeyOrAnOpenDoorIsRefused()
        {
            fSession(30000);
            // A locked lock of quality 5; its ZPos holds 3 shifted left by three.
            UWObject lOLock = new UWObject(UWLockRules.LockObjectId) { Quality = 5, ZPos = 3 << 3, Flags = UWLockRules.LockedFlag };
            UWObject lODoor = new UWObject(320);
            lODoor.SetContents(new List<UWObject> { lOLock });
            UWLockState lOState = new UWLockState();
            int liChanged = 0;
            lOState.Changed += () => liChanged++;
            // Reads the lock out of the door's contents into the state.
            lOState.EnsureResolved(lODoor, new List<UWObject> { null });
            // The key's owner 5 matches the lock id, which comes from the lock's quality 5.
            UWObject lOKey = new UWObject(258) { Owner = 5 };

            Assert.True(lOState.IsLocked);
            Assert.Equal(5, lOState.LockId);
            // A key with owner 4 is refused and the lock stays as it was.
            Assert.Equal(UWLockRules.WrongKeyMessage, UWLockRules.ToggleWithKey(lOState, null, null, false, new UWObject(258) { Owner = 4 }));
            Assert.Equal(UWLockRules.UnlockingMessage, UWLockRules.ToggleWithKey(lOState, null, null, false, lOKey));
            Assert.False(lOState.IsLocked);
            // With the door open (the fourth argument true), locking is refused.
            Assert.Equal(UWLockRules.OpenCannotLockMessage, UWLockRules.ToggleWithKey(lOState, null, null, true, lOKey));
            Assert.Equal(UWLockRules.LockingMessage, UWLockRules.ToggleWithKey(lOState, null, null, false, lOKey));
            Assert.True(lOState.IsLocked);
            // Changed fired once for the unlock and once for the lock; refusals did not fire it.
            Assert.Equal(2, liChanged);
            // A null state means no lock.
            Assert.Equal(UWLockRules.NoLockMessage, UWLockRules.ToggleWithKey(null, null, null, false, lOKey));
            lOState.RemoveLock();
            Assert.False(lOState.HasLock);
        }

        [Fact]
        public void APickOpensAChestsLockThatGivesAndLeavesAnUnpickableOneShut()
        {
            fSession(30000);
            // No quality here: a chest's lock is found in its contents and opened by strength, not
            // by a key.
            UWObject lOLock = new UWObject(UWLockRules.LockObjectId) { ZPos = 3 << 3, Flags = UWLockRules.LockedFlag };
            UWObject lOChest = new UWObject(128);
            lOChest.SetContents(new List<UWObject> { lOLock });

            Assert.Same(lOLock, UWLockRules.FindLoadedLock(lOChest));
            // The first unlock turns the lock, and the second finds it already open.
            Assert.Equal(UWLockRules.Outcome.Unlocked, UWLockRules.Unlock(null, lOChest, lOLock, false, -20, null));
            Assert.Equal(UWLockRules.Outcome.NotLocked, UWLockRules.Unlock(null, lOChest, lOLock, false, -20, null));
            // The spell's strength opens what it unlocks.
            UWLockRules.SetLocked(lOLock, true);
            // The spell's strength does more than unlock: the chest is opened too.
            Assert.Equal(UWLockRules.Outcome.Opened, UWLockRules.Unlock(null, lOChest, lOLock, false, -UWLockRules.SpellSkill, null));
            // Unpickable shifted left by three marks the lock as one that nothing opens.
            lOLock.ZPos = UWLockRules.Unpickable << 3;
            UWLockRules.SetLocked(lOLock, true);
            // Even strength 30 has no effect, and the lock stays shut.
            Assert.Equal(UWLockRules.Outcome.NoEffect, UWLockRules.Unlock(null, lOChest, lOLock, false, -30, null));
            Assert.True(UWLockRules.IsLockLocked(lOLock));
            // A chest with no lock inside reports NoLock.
            Assert.Equal(UWLockRules.Outcome.NoLock, UWLockRules.Unlock(null, new UWObject(128), null, false, -30, null));
            // The first game's lockpick on a lock that gives.
            lOLock.ZPos = 1 << 3;
            UWLockRules.PickResult lResult = UWLockRules.PickLock(null, lOChest, lOLock, 30);
            Assert.True(lResult.Unlocked);
            Assert.Equal(UWLockRulesUw2.PickSucceededString, lResult.MessageIndex);
        }

        [Fact]
        public void OilFillsALanternAndASpikeHoldsAShutDoorUntilAHardBlow()
        {
            fSession(30000);
            // A lantern with 0x10 of fuel.
            UWObject lOLantern = new UWObject(UWObjectIds.Lantern) { Quality = 0x10 };
            UWItemApplications.Result lOil = UWItemApplications.ApplyOil(lOLantern, null);
            Assert.True(lOil.Handled && lOil.ItemUsed && lOil.TargetChanged);
            // Oil adds 0x20, taking 0x10 to 0x30, and the oil is used.
            Assert.Equal(0x30, lOLantern.Quality);
            // Oil on object 4 is not handled at all.
            Assert.False(UWItemApplications.ApplyOil(new UWObject(4), null).Handled);

            UWObject lODoor = new UWObject(320);
            // With false the spike is not used; with true it is, and a second spike only says the
            // door is already spiked.
            Assert.False(UWItemApplications.SpikeDoor(lODoor, false).ItemUsed);
            Assert.True(UWItemApplications.SpikeDoor(lODoor, true).ItemUsed);
            Assert.Equal(UWItemApplications.AlreadySpikedMessage, UWItemApplications.SpikeDoor(lODoor, true).MessageIndex);
            // A small blow leaves the spike in place; the break damage removes it, so the next
            // blow finds none.
            Assert.True(UWItemApplications.TryDamageDoorSpike(lODoor, true, 3));
            Assert.True(UWItemApplications.TryDamageDoorSpike(lODoor, true, UWItemApplications.SpikeBreakDamage));
            Assert.False(UWItemApplications.TryDamageDoorSpike(lODoor, true, 3));

            // A lit light goes out and lights again; a spent one only says so.
            List<int> lOSaid = new List<int>();
            // Lighting adds LitLightOffset to the id and putting the light out takes it away;
            // neither says anything.
            UWItemUse.ToggleLight(lOLantern, null, null, lOSaid.Add, null);
            Assert.Equal(UWObjectIds.Lantern + UWObjectIds.LitLightOffset, lOLantern.ID);
            UWItemUse.ToggleLight(lOLantern, null, null, lOSaid.Add, null);
            Assert.Equal(UWObjectIds.Lantern, lOLantern.ID);
            // Quality 0 is a spent light.
            lOLantern.Quality = 0;
            UWItemUse.ToggleLight(lOLantern, null, null, lOSaid.Add, null);
            Assert.Equal(UWObjectIds.Lantern, lOLantern.ID);
            // Only the spent light added a message.
            Assert.Equal(new[] { UWGameProfiles.Uw1.Objects.LightUsedUpString }, lOSaid);
        }

        [Fact]
        public void TheAnvilFromThePackWaitsForACarriedThingAndRepairsIt()
        {
            fSession(30000);
            // The anvil, object 215, waits for a carried thing as its target.
            UWObject lOAnvil = new UWObject(215);
            // The pack starts a use mode only for an item whose target kind is not None.
            Assert.Equal(UWItemTargetRules.TargetKind.Carried, UWItemTargetRules.Classify(lOAnvil, null));
            Assert.Equal(UWItemTargetRules.Action.Repair, UWItemTargetRules.OnTarget(lOAnvil, UWItemTargetRules.TargetSort.Carried));
        }

        // A second-game level block with records put in static slots: (slot, id, quantity link, the rest).
        private static UWLevel fLevel(params (int Slot, int Id, int Link, Action<UWObject> Set)[] paRecords)
        {
            // A zeroed block, so every slot not written is empty.
            byte[] lyBlock = new byte[UWLevArkFile.Uw2BlockSize];
            foreach ((int Slot, int Id, int Link, Action<UWObject> Set) lRecord in paRecords)
            {
                UWObject lORecord = new UWObject((ushort)lRecord.Id);
                lRecord.Set?.Invoke(lORecord);
                // Static slots start at 256, eight bytes each, after 256 records of 27 bytes from
                // 0x4000. Slot 300 lands at 0x4000 + 6912 + 352 = 23648; a slot below 256 would
                // give a negative offset.
                UWObjectRecordCodec.Write(lyBlock, 0x4000 + 256 * 27 + (lRecord.Slot - 256) * 8, lORecord, lRecord.Id, 0, lRecord.Link);
            }

            // Level 1 of the block, laid out as a second-game block.
            return new UWLevel(1, lyBlock, null, null, UWLevArkFile.Uw2);
        }

        [Fact]
        public void AUseTriggerSetsOffItsChainUntilAFailedCheckAndGoesAfterOneShot()
        {
            UWGameSession lOSession = fSession(30000);
            // The chain links trigger 300 to 301, then 302, then 303: set variable 5 to 7, check
            // that variable 5 is 7, then deal 4 damage.
            UWLevel lOLevel = fLevel(
                (300, UWTrapRules.UseTriggerId, 301, null),
                (301, UWTrapRules.SetVariableTrapId, 302, o => { o.ZPos = 5; o.Heading = 2; o.Quality = 7; }),
                (302, UWTrapRules.CheckVariableTrapId, 303, o => { o.ZPos = 5; o.Quality = 7; }),
                (303, UWTrapRules.DamageTrapId, 0, o => { o.Quality = 4; o.HasQuantity = true; }));
            TrapHost lOHost = new TrapHost { World = fWorld(lOSession, lOLevel, new List<int>(), out _) };
            UWObject lOTrigger = lOLevel.Masterlist[300];

            // The first firing runs the whole chain.
            Assert.True(UWTrapRules.FireTraps(lOTrigger, null, lOHost));
            Assert.Equal(7, UWGameVariables.Get(5));
            Assert.Equal(4, lOHost.CreatureDamage);
            // The run left three entries in the session's trap log, all for built traps.
            Assert.Equal(3, lOSession.Diagnostics.TrapLog.Count);
            Assert.DoesNotContain(lOSession.Diagnostics.TrapLog, e => e.NotBuilt);

            // A check that no longer holds ends the chain before the damage.
            lOLevel.Masterlist[302].Quality = 9;
            Assert.True(UWTrapRules.FireTraps(lOTrigger, null, lOHost));
            Assert.Equal(4, lOHost.CreatureDamage);

            // Once taken away after its one use, the trigger sets nothing off.
            UWTrapChainRemoval.AfterOneShotTrigger(lOTrigger, lOLevel.Masterlist[301], lOLevel, UWGameProfiles.Uw1.Traps);
            Assert.False(UWTrapRules.FireTraps(lOTrigger, null, lOHost));
            // A creature can no longer set off the trigger, while the player still can.
            Assert.False(UWTrapRules.MaySetOff(lOTrigger, UWTrapRules.Setter.Creature));
            Assert.True(UWTrapRules.MaySetOff(lOTrigger, UWTrapRules.Setter.Player));
        }

        [Fact]
        public void AnInventoryClickCastsAWaitingTargetSpellOnTheItemAndTakesTheClickOrLosesTheSpellAndLeavesIt()
        {
            // A door-strengthening spell waits for a target.
            UWPendingSpellState lOState = new UWPendingSpellState();
            lOState.BeginTarget(UWRunicMagic.MagicClassWord, UWMiscSpellRules.StrengthenDoorSpell);
            // On an item the spell is cast (UWPendingSpell) and the click is spent: the bag press ends,
            // and the classic inventory does not take the same click as well.
            UWPendingSpellState.InventoryClickOutcome leOnItem = lOState.ResolveInventoryClick(
                UWPendingSpellState.InventoryPolicy.PickItemOrCancel, true, out int liMinor, out int liMajor);
            // On an item the click is consumed and the waiting spell's classes come out.
            Assert.Equal(UWPendingSpellState.InventoryClickOutcome.Consumed, leOnItem);
            Assert.Equal((UWMiscSpellRules.StrengthenDoorSpell, UWRunicMagic.MagicClassWord), (liMinor, liMajor));

            // Empty-handed, the classic way loses the spell and leaves the click to the inventory;
            // the modern way keeps it waiting.
            lOState.BeginTarget(UWRunicMagic.MagicClassWord, UWMiscSpellRules.StrengthenDoorSpell);
            // The modern policy keeps the spell waiting when the click is empty-handed.
            Assert.Equal(UWPendingSpellState.InventoryClickOutcome.KeepsWaiting,
                lOState.ResolveInventoryClick(UWPendingSpellState.InventoryPolicy.Resolve, false, out _, out _));
            Assert.True(lOState.IsTargetSpellPending);
            // The classic policy drops the spell and keeps the inventory open for the click.
            Assert.Equal(UWPendingSpellState.InventoryClickOutcome.DoneKeepInventoryOpen,
                lOState.ResolveInventoryClick(UWPendingSpellState.InventoryPolicy.PickItemOrCancel, false, out _, out _));
            Assert.False(lOState.IsTargeting);
        }

        [Fact]
        public void TimeInJailSendsTheSecondGamesCreaturesHomeButNotThoseWithAStoryDeath()
        {
            // A second-game session with no fSession call, so the random source is not replaced
            // here.
            UWGameSession.MakeCurrent(new UWGameSession(UWGameProfiles.Uw2, 7));
            UWLevel lOLevel = fLevel();
            // Every tile is open, so a creature can be placed anywhere, including at home.
            foreach (UWTile lOTile in lOLevel.TileData)
            {
                lOTile.TileType = UWTile.TileTypeEnum.open;
            }
            // The edit works on this level; the second query source gives null.
            UWWorldEdit lOEdit = new UWWorldEdit(new UWTileQueries(() => lOLevel, () => null));
            // A guard at 10, 10 with home 30, 30.
            UWNpc lOGuard = new UWNpc(70) { HitPoints = 20, NPCXHome = 30, NPCYHome = 30 };
            // Mokpo has a story death, so time in jail must leave him where he stands.
            UWNpc lOMokpo = new UWNpc(70) { HitPoints = 20, NPCXHome = 30, NPCYHome = 31, NPCwhoami = UWSpecialDeathsUw2.MokpoWhoAmI };
            lOEdit.AddAtHead(lOGuard, 10, 10);
            lOEdit.AddAtHead(lOMokpo, 10, 11);
            IUWCreatureTimeHost lIHost = Fake<IUWCreatureTimeHost>.Make(out Fake<IUWCreatureTimeHost> lOHost);
            // The player far off at 50, 50, away from both creatures.
            lOHost.Answers["PlayerSpot"] = a => new UWSpot(new UWTilePos(50, 50), 3, 3, 16);

            // One creature went home, and none were removed from the level.
            Assert.Equal(1, UWLevelExit.PassTime(lOEdit, lIHost, out int liRemoved, UWGameProfiles.Uw2));
            Assert.Equal(0, liRemoved);
            Assert.Equal((30, 30), (lOGuard.TileX, lOGuard.TileY));
            Assert.Equal((10, 11), (lOMokpo.TileX, lOMokpo.TileY));
        }

        // A strings file (the Huffman tree and blocks the reader takes), each string after the block's empty first.
        private static UWStrings fStrings(params (int Block, string[] Strings)[] paBlocks)
        {
            // Every distinct character plus the | end marker becomes a leaf, so the marker always
            // has a code.
            string lsAll = string.Concat(paBlocks.SelectMany(b => b.Strings)) + "|";
            // Leaves carry 0xFF as both children; the byte format keeps that value to mark a leaf.
            List<(int Symbol, int Left, int Right)> lONodes = lsAll.Distinct().Select(c => ((int)c, 0xFF, 0xFF)).ToList();
            List<int> lOOpen = Enumerable.Range(0, lONodes.Count).ToList();
            // Pairs the two oldest open nodes under a new parent until one is left, which becomes
            // the root; this ignores how often each character appears.
            while (lOOpen.Count > 1)
            {
                lONodes.Add((0, lOOpen[0], lOOpen[1]));
                lOOpen.RemoveRange(0, 2);
                lOOpen.Add(lONodes.Count - 1);
            }

            // Each child's parent index; the root's entry stays 0.
            int[] liParent = new int[lONodes.Count];
            for (int i = 0; i < lONodes.Count; i++)
                if (lONodes[i].Left != 0xFF) { liParent[lONodes[i].Left] = i; liParent[lONodes[i].Right] = i; }
            Dictionary<char, string> lOCodes = new Dictionary<char, string>();
            for (int i = 0; i < lONodes.Count; i++)
            {
                string lsCode = string.Empty;
                // Walks from a leaf up to the root, prepending 1 for a right child and 0 for a
                // left one. With leaves a, b and |: node 3 joins a and b, root 4 joins | and 3, so
                // a is 10, b is 11 and | is 0.
                for (int n = i; lONodes[i].Left == 0xFF && n != lONodes.Count - 1; n = liParent[n]) lsCode = (lONodes[liParent[n]].Right == n ? "1" : "0") + lsCode;
                if (lONodes[i].Left == 0xFF) lOCodes[(char)lONodes[i].Symbol] = lsCode;
            }

            // A node count, then four bytes a node (symbol, parent, left, right); the byte casts
            // limit the tree to 255 nodes.
            List<byte> lOFile = new List<byte>(BitConverter.GetBytes((ushort)lONodes.Count));
            for (int i = 0; i < lONodes.Count; i++)
                lOFile.AddRange(new[] { (byte)lONodes[i].Symbol, (byte)liParent[i], (byte)lONodes[i].Left, (byte)lONodes[i].Right });
            // A block count, then a six-byte directory entry a block (the block number and a
            // four-byte file offset), filled in as each block is written.
            lOFile.AddRange(BitConverter.GetBytes((ushort)paBlocks.Length));
            int liDirectory = lOFile.Count;
            lOFile.AddRange(new byte[paBlocks.Length * 6]);
            for (int b = 0; b < paBlocks.Length; b++)
            {
                byte[] lyEntry = BitConverter.GetBytes((ushort)paBlocks[b].Block).Concat(BitConverter.GetBytes(lOFile.Count)).ToArray();
                for (int i = 0; i < 6; i++) lOFile[liDirectory + b * 6 + i] = lyEntry[i];
                List<byte> lOData = new List<byte>();
                List<ushort> lOOffsets = new List<ushort>();
                foreach (string lsString in paBlocks[b].Strings)
                {
                    lOOffsets.Add((ushort)lOData.Count);
                    // Each string ends with the | marker; its bits are packed eight to a byte, the
                    // first bit highest, with the last byte padded with zeros.
                    string lsBits = string.Concat((lsString + "|").Select(c => lOCodes[c]));
                    for (int i = 0; i < lsBits.Length; i += 8)
                        lOData.Add(Convert.ToByte(lsBits.Substring(i, Math.Min(8, lsBits.Length - i)).PadRight(8, '0'), 2));
                }

                // Each block holds its string count, then each string's offset within the block
                // data, then the data.
                lOFile.AddRange(BitConverter.GetBytes((short)lOOffsets.Count));
                foreach (ushort lnOffset in lOOffsets) lOFile.AddRange(BitConverter.GetBytes(lnOffset));
                lOFile.AddRange(lOData);
            }

            return new UWStrings(lOFile.ToArray());
        }

        [Fact]
        public void AMantraAtTheShrineSpendsASkillPointOnItsSkillOrOneOfItsGroup()
        {
            fSession(30000);
            // Block 2: the skill names from 32, the mantras from 52; block 1: the raise messages.
            string[] lsWords = Enumerable.Range(1, UWShrineRules.FirstMantraString + UWShrineRules.MantraCount)
                .Select(i => i >= UWShrineRules.FirstMantraString ? "mantra" + (i - UWShrineRules.FirstMantraString)
                    : i >= 32 ? "skill" + (i - 32) : "w").ToArray();
            // Each message ends with a space, so a skill name can follow it directly.
            string[] lsMessages = Enumerable.Range(1, 40).Select(i => "line" + i + " ").ToArray();
            UWStrings lOStrings = fStrings((1, lsMessages), (2, lsWords));
            // Two skill points, full hunger at 200 and 30 hit points.
            UWPlayerVitals lOVitals = fVitals(2, 200, 30);
            List<int> lOSaid = new List<int>();
            List<string> lOLines = new List<string>();
            int liSword = lOVitals.GetSkillByNumber(3);
            // A fresh knowledge store, so only this test's chants are known.
            UWKnowledge.Current = new UWKnowledge();

            // Spaces and capitals around the mantra are ignored.
            UWShrineRules.Chant(" MANTRA3 ", lOVitals, lOStrings, UWGameProfiles.Uw1.Texts, lOSaid.Add, lOLines.Add, null);
            // The skill rises by two to four, at the cost of one point.
            Assert.InRange(lOVitals.GetSkillByNumber(3), liSword + 2, liSword + 4);
            Assert.Equal(1, lOVitals.SkillPoints);
            // The raise message followed by the skill's name and a full stop.
            Assert.Equal("line29 skill3.", lOLines.Single());
            Assert.True(UWKnowledge.Current.KnowsMantra(3, out _));

            // Skills 0 to 6 form the combat group, so the group mantra raises their sum.
            int liCombat = Enumerable.Range(0, 7).Sum(lOVitals.GetSkillByNumber);
            UWShrineRules.Chant("mantra" + UWShrineRules.CombatMantra, lOVitals, lOStrings, UWGameProfiles.Uw1.Texts, lOSaid.Add, lOLines.Add, null);
            Assert.True(Enumerable.Range(0, 7).Sum(lOVitals.GetSkillByNumber) > liCombat);
            Assert.Equal(0, lOVitals.SkillPoints);

            // With no points left the mantra is not ready, and words that are not a mantra are
            // refused.
            UWShrineRules.Chant("mantra4", lOVitals, lOStrings, UWGameProfiles.Uw1.Texts, lOSaid.Add, lOLines.Add, null);
            UWShrineRules.Chant("ort wis", lOVitals, lOStrings, UWGameProfiles.Uw1.Texts, lOSaid.Add, lOLines.Add, null);
            Assert.Equal(new[] { UWShrineRules.NotReadyMessage, UWShrineRules.NotAMantraMessage }, lOSaid);
            // Skill 3 is in no group.
            Assert.False(UWShrineRules.TryGetGroup(3, out _, out _, out _));
        }

        [Fact]
        public void ANightsSleepRestsThePlayerButNotWithAnEnemyNear()
        {
            UWGameSession lOSession = fSession(30000);
            List<int> lOSaid = new List<int>();
            // No level is needed to sleep, and the world reports no creatures until FindCreatures
            // is answered.
            IUWWorld lIWorld = fWorld(lOSession, null, lOSaid, out Fake<IUWWorld> lOWorld);
            // No skill points, full hunger and 10 hit points, so both rest and hunger can be seen
            // to change.
            UWPlayerVitals lOVitals = fVitals(0, 200, 10);

            // The player falls asleep and wakes rested with more hit points and less hunger.
            Assert.True(UWSleepRules.Sleep(lOVitals, 1, lIWorld, false, true, false));
            Assert.True(lOVitals.CurrentHP > 10);
            Assert.True(lOVitals.Hunger < 200);
            Assert.Equal(new[] { UWSleepRules.AsleepMessage, UWSleepRules.RestedMessage }, lOSaid);

            // A hostile creature about keeps the player awake.
            lOWorld.Answers["FindCreatures"] = a =>
            {
                // A creature one tile from the player with attitude 0, added to the list passed as
                // the third argument; the answer returns a count of 1.
                UWNpc lONpc = new UWNpc(70);
                ((List<UWCreatureRef>)a[2]).Add(new UWCreatureRef(lONpc, new UWCritterRecord(lONpc) { Attitude = 0 }, new UWTilePos(11, 10), false));
                return 1;
            };
            lOSaid.Clear();
            // The enemy nearby stops the sleep, and only the warning is said.
            Assert.False(UWSleepRules.Sleep(lOVitals, 1, lIWorld, false, true, false));
            Assert.Equal(new[] { UWSleepRules.EnemiesNearMessage }, lOSaid);
        }
    }
}
