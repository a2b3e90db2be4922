/*
 * Xunit tests that drive creature combat and behaviour through a session made current for each
 * test. A player's blow goes through attack resolution and blow routing to a creature actor, and a
 * creature brain reacts to hearing, wounds and death. Other tests check the damage and armour
 * formulas, the record's round trip through the NPC save codec, the class-table read, the creature
 * clock and the respawn roll. The nested View, Bodies and Host classes record what the code under
 * test calls back, and the tests assert on those records. A second class loads a save into the
 * engine's one scene and checks melee contact and the world picker, tearing the scene down in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameData;
using UnityEngine;
using UnityEngine.Host;
using UWDataImport;
using UWDataImport.UWData;
using Xunit;
using static UnderworldExporter.Tests.SceneRun;

namespace UnderworldExporter.Tests
{
    // Fights and creatures: a blow through the combat code to a creature's brain, the
    // brain's decisions, the damage and armour rules, the creature's record and the respawn roll.
    [Collection("Session")]
    public class CreatureCombatTests
    {
        /// <summary>
        /// The Host resolves this index to its player, and the player's own blows carry it as the
        /// attacker, so GTarg, BlowTarget and the alarm checks all compare against it.
        /// </summary>
        private const int PlayerIndex = 1;

        /// <summary>
        /// Builds a UW1 session from the given seed and makes it current, because static rule calls
        /// such as UWRespawnRules.RollOpportunity and UWCritterCombat.HalveOnEasy read the current
        /// session's rules, as the tests that change Rules and then call them show.
        /// </summary>
        private static UWGameSession fSession(int piSeed)
        {
            UWGameSession lOSession = new UWGameSession(UWGameProfiles.Uw1, piSeed);
            UWGameSession.MakeCurrent(lOSession);
            return lOSession;
        }

        // A creature's 48-byte row: vitality 30, hearing and sight 8, pursuit speed 8, the given
        // morale and armour, one attack of score 10 and damage 6.
        private static byte[] fRow(int piMorale, int piArmour)
        {
            // Every byte not set below stays zero, and the caller may overwrite more, as the
            // kill-experience test does with byte 38.
            byte[] lyRow = new byte[UWObjectClassProperties.Critter.RecordSize];
            lyRow[4] = 30;
            lyRow[12] = 16;
            // Morale 255 keeps a creature fighting, while morale 0 makes it withdraw once wounded
            // in the coward test.
            lyRow[13] = (byte)piMorale;
            lyRow[14] = 4;
            lyRow[16] = 8;
            lyRow[17] = 8;
            lyRow[20] = 8;
            lyRow[21] = 4;
            // Bytes 25 to 28 all get the same armour value, so ArmourOf on any of those parts,
            // such as part 2, returns it.
            for (int i = 0; i < 4; i++) lyRow[25 + i] = (byte)piArmour;
            lyRow[29] = 10;
            lyRow[30] = 6;
            lyRow[31] = 1;
            return lyRow;
        }

        private static UWNpc fNpc(int piHitPoints, int piGoal, int piAttitude)
        {
            // The hit points, goal and attitude are written through a UWCritterRecord over this
            // NPC. Callers then wrap the returned NPC in a new record and read the same values,
            // which shows the record stores into the NPC rather than into itself.
            UWNpc lONpc = new UWNpc(70) { TileX = 10, TileY = 10, XPos = 4, YPos = 4, ZPos = 0 };
            UWCritterRecord lORecord = new UWCritterRecord(lONpc);
            lORecord.HitPoints = piHitPoints;
            lORecord.Goal = piGoal;
            lORecord.Attitude = piAttitude;
            lORecord.Interval = 1;
            return lONpc;
        }

        [Fact]
        public void PlayersBlowLandsOnACreatureThroughTheRoutingAndTurnsItOnThePlayer()
        {
            UWGameSession lOSession = fSession(11);
            UWNpc lONpc = fNpc(30, UWCritterBrain.GoalWander, 2);
            // Morale 255 and armour 2, so the blow below loses two points to armour and the
            // creature turns to fight rather than flee.
            UWObjectClassProperties.Critter lOStats = new UWObjectClassProperties.Critter(fRow(255, 2), 0);
            View lOView = new View();
            UWCreatureActor lOActor = new UWCreatureActor(lONpc, lOStats, true, null, lOView, new UWHealth(30), lOSession);

            UWAttackerStats lOPlayer = new UWAttackerStats(PlayerIndex, 20, 6, UWCombat.NeutralCharge, 0, 1, false);
            UWAttackOutcome lOOutcome = UWAttackResolution.Resolve(in lOPlayer, lOActor, 1);
            // The Bodies are bound to the actor, so a routed creature blow reaches DamageBody and
            // from there the actor's TakeBlow.
            Bodies lOBodies = new Bodies(lOActor);
            // The creature target uses the actor's own Index, and Land delivers the blow only if
            // Bodies.CreatureTakesBlows reports that the actor takes blows.
            UWBlowRouting.Land(lOBodies, UWDamageTarget.Creature(lOActor.Index), lOOutcome.Blow);

            Assert.True(lOOutcome.Hit);
            // The creature's own armour comes off what was rolled.
            Assert.Equal(Math.Max(0, lOOutcome.Rolled - 2), lOOutcome.Damage);
            // Damage is taken straight off the record: a roll of 7 less armour 2 deals 5 and
            // leaves 25 of 30.
            Assert.Equal(30 - lOOutcome.Damage, lOActor.Record.HitPoints);
            // The blow changes the creature's attitude from 2 to 0, the value the hostile-creature
            // test starts from, and makes the player its goal target.
            Assert.Equal(0, lOActor.Attitude);
            Assert.Equal(UWCritterBrain.GoalAttack, lOActor.Goal);
            Assert.Equal(PlayerIndex, lOActor.Record.GTarg);
        }

        [Fact]
        public void HostileCreatureHearsThePlayerClosesAndStrikesWithItsCharge()
        {
            UWGameSession lOSession = fSession(3);
            UWCritterRecord lORecord = new UWCritterRecord(fNpc(30, UWCritterBrain.GoalWander, 0));
            // The 5 passed here is the value the coward test later finds in the session's
            // CritterAlarm.
            UWCritterBrain lOBrain = new UWCritterBrain(lORecord, new UWObjectClassProperties.Critter(fRow(255, 0), 0), 5, lOSession, 32, new int[16]);
            // Positions are in eighths of a tile (the Host derives tiles with >> 3), so the player
            // stands six eighths east of the creature.
            Host lOHost = new Host(lORecord.X + 6, lORecord.Y);

            // A single update hears the player, sets the attack goal and target, and asks for
            // music once; swing music is not counted.
            lOBrain.Update(lOHost);
            Assert.Equal(UWCritterBrain.GoalAttack, lORecord.Goal);
            Assert.Equal(PlayerIndex, lORecord.GTarg);
            Assert.Equal(1, lOHost.MusicRequests);

            // Capped at 200 updates so a creature that never closes fails the assertion instead of
            // hanging the test.
            for (int i = 0; i < 200 && lOHost.Blows == 0; i++)
            {
                lOBrain.Update(lOHost);
            }
            Assert.Equal(1, lOHost.Blows);
            Assert.Equal(PlayerIndex, lOHost.BlowTarget);
            // The charge of the blow must be one of the values in the session's charge table.
            Assert.Contains(lOHost.BlowCharge, lOSession.Rules.Critter.ChargeTable);
            // The charge is spent by the blow.
            Assert.Equal(0, lORecord.ChargeIndex);
        }

        [Fact]
        public void WoundedCowardFleesAndTheLastBlowKillsUnlessASpecialDeathRefuses()
        {
            UWGameSession lOSession = fSession(5);
            UWCritterRecord lORecord = new UWCritterRecord(fNpc(30, UWCritterBrain.GoalWander, 2));
            // Morale 0 with attitude 2, and the player 20 eighths away, out of reach, so the
            // brain's reaction comes from the damage alone.
            UWCritterBrain lOBrain = new UWCritterBrain(lORecord, new UWObjectClassProperties.Critter(fRow(0, 0), 0), 5, lOSession, 32, new int[16]);
            Host lOHost = new Host(lORecord.X + 20, lORecord.Y);

            // A 27-point wound leaves 3 of 30 hit points, which sends this coward into withdrawal
            // and raises the session alarm with its index.
            lOBrain.OnDamaged(lOHost, PlayerIndex, 27);
            Assert.Equal(UWCritterBrain.GoalWithdraw, lORecord.Goal);
            Assert.Equal(5, lOSession.CritterAlarm.Index);

            // With VetoDeath returning true, a 10-point blow on 3 hit points leaves the creature
            // at 1 and starts no death.
            lOHost.Veto = true;
            lOBrain.OnDamaged(lOHost, PlayerIndex, 10);
            Assert.Equal(1, lORecord.HitPoints);
            Assert.Equal(0, lOHost.DeathsStarted);

            lOHost.Veto = false;
            // Once the veto is cleared, the same blow starts the death, and the player as attacker
            // makes it a kill by the player.
            lOBrain.OnDamaged(lOHost, PlayerIndex, 10);
            Assert.Equal(1, lOHost.DeathsStarted);
            Assert.True(lOHost.KilledByPlayer);
            UWCritterBrain.Motion lOMotion = default;
            // The dying creature is updated until its motion reports removal (at most ten times),
            // and the Host must then see exactly one finished death.
            for (int i = 0; i < 10 && !lOMotion.Removed; i++)
            {
                lOMotion = lOBrain.Update(lOHost);
            }
            Assert.True(lOMotion.Removed);
            Assert.Equal(1, lOHost.DeathsFinished);
        }

        [Fact]
        public void TheBlowsCellLiesItsReachAheadAndTheKillCountsItsExperience()
        {
            fSession(7);
            // The fist's strike cell (radius 1) lies radius + 3 eighths ahead: east, and north-east.
            Assert.Equal(new UWTilePos(272, 260), UWAreaSpellRules.MoveAlong(new UWTilePos(268, 260), 64, 4));
            Assert.Equal(new UWTilePos(271, 263), UWAreaSpellRules.MoveAlong(new UWTilePos(268, 260), 32, 4));

            // Four times the creature's value and two dice of it, though no one listens for the award.
            UWPlayerVitals lOVitals = new UWPlayerVitals(null);
            byte[] lyRow = fRow(0, 0);
            // Byte 38 holds the value the award is built from: 4 × 15 = 60, and two dice of up to
            // 15 add 2 to 30, so the total lies between 62 and 90.
            lyRow[38] = 15;
            lOVitals.AwardKillExperience(new UWObjectClassProperties.Critter(lyRow, 0), false, 1);
            Assert.InRange(lOVitals.Experience, 62, 90);
        }

        [Fact]
        public void DamageAndArmourRulesHoldAtTheirEdges()
        {
            UWGameSession lOSession = fSession(1);
            // Armour never takes damage below zero: 5 against 5 gives 0, 6 against 5 gives 1.
            Assert.Equal(0, UWCritterCombat.SubtractArmour(5, 5));
            Assert.Equal(1, UWCritterCombat.SubtractArmour(6, 5));
            // These results fit damage × charge / 128: 10 × 64 / 128 = 5 and 10 × 192 / 128 = 15.
            Assert.Equal(5, UWCritterCombat.ScaleByCharge(10, 64, 0));
            // A blow from the flank keeps at least the neutral charge.
            Assert.Equal(10, UWCritterCombat.ScaleByCharge(10, 64, 2));
            Assert.Equal(15, UWCritterCombat.ScaleByCharge(10, 192, 0));

            UWObjectClassProperties.Critter lOStats = new UWObjectClassProperties.Critter(fRow(0, 6), 0);
            // Every armour byte in the row is 6. Part 1 with the flag true reports 10, the missile
            // body part with it false reports the plain 6, and part -1 reports 0.
            Assert.Equal(10, UWCritterCombat.GetCreatureArmour(lOStats, 1, true));
            Assert.Equal(6, UWCritterCombat.GetCreatureArmour(lOStats, UWCritterCombat.GetMissileBodyPart(1), false));
            Assert.Equal(0, UWCritterCombat.GetCreatureArmour(lOStats, -1, false));

            // Given the range passed as the last two arguments, a strike near the top of 32 picks
            // part 0, one around the middle picks part 1, and one below zero picks part 3.
            Assert.Equal(0, UWArmourProtection.PickBodyPart(0, 32, 30, 40));
            Assert.Equal(1, UWArmourProtection.PickBodyPart(0, 32, 18, 22));
            Assert.Equal(3, UWArmourProtection.PickBodyPart(0, 32, -10, -6));

            // Halving 9 rounds down to 4. Clearing EasyHalvesDamage on the current session's rules
            // then leaves the 9 untouched, a change that is one reason each test builds its own
            // session.
            Assert.Equal(4, UWCritterCombat.HalveOnEasy(9, true));
            lOSession.Rules.Critter.EasyHalvesDamage = false;
            Assert.Equal(9, UWCritterCombat.HalveOnEasy(9, true));

            Assert.Equal(UWDamageTypes.PlainFire, (int)UWDamageType.Fire);
            // A flank value of 3 against 3 gives a bonus of 4, while 3 against 7 gives none.
            Assert.Equal(4, UWCritterRules.GetFlankingBonus(3, 3));
            Assert.Equal(0, UWCritterRules.GetFlankingBonus(3, 7));
        }

        [Fact]
        public void BlowsAreRoutedByTargetAndOnlyACreatureAttackerIsReported()
        {
            fSession(1);
            // With no actor, CreatureTakesBlows is false, so a creature target never reaches
            // DamageBody, which would otherwise dereference the null actor.
            Bodies lOBodies = new Bodies(null);
            // A creature's blow of 7 from attacker 12 damages the player and also reports who
            // struck, while the trap's 3 damages the player without a struck-by report.
            UWBlowRouting.Land(lOBodies, UWDamageTarget.ThePlayer, UWBlow.CreatureBlow(7, 12));
            UWBlowRouting.Land(lOBodies, UWDamageTarget.ThePlayer, UWBlow.Trap(3, UWDamageTypes.Physical));
            UWBlowRouting.Land(lOBodies, UWDamageTarget.Creature(9), UWBlow.PlayerBlow(4));
            UWBlowRouting.Land(lOBodies, UWDamageTarget.InFlight(2), UWBlow.PlayerBlow(4));
            // A default target leaves every list unchanged, so only the two player hits and the
            // in-flight index show up below.
            UWBlowRouting.Land(lOBodies, default(UWDamageTarget), UWBlow.PlayerBlow(4));

            Assert.Equal(new[] { 7, 3 }, lOBodies.PlayerDamage.ToArray());
            Assert.Equal(new[] { 12 }, lOBodies.StruckBy.ToArray());
            Assert.Equal(UWDamageSource.CreatureBlow, lOBodies.PlayerSources[0]);
            Assert.Equal(UWDamageSource.Trap, lOBodies.PlayerSources[1]);
            // The creature takes no blows, so nothing reaches its body.
            Assert.Empty(lOBodies.BodyDamage);
            Assert.Equal(2, lOBodies.InFlight);
        }

        [Fact]
        public void RecordChangesLandInTheNpcAndSurviveTheSavedRecord()
        {
            UWNpc lONpc = fNpc(30, 0, 3);
            UWCritterRecord lORecord = new UWCritterRecord(lONpc);
            // Setting a new goal also stores its target, read back as GTarg 200.
            lORecord.SetNewGoal(UWCritterBrain.GoalAttack, 200);
            lORecord.IsStrong = true;
            lORecord.DueSlot = 9;
            lORecord.HomeX = 33;
            lORecord.FullFacing = 0xA5;
            lORecord.ChargeIndex = 12;
            lORecord.AttitudeLocked = true;

            // One record-sized buffer: the NPC is written into it at offset 0 and read back into a
            // fresh NPC of the same item id.
            byte[] lySaved = new byte[UWNpcRecordCodec.ByteCount];
            UWNpcRecordCodec.Write(lySaved, 0, lONpc);
            // The fresh NPC gets the original's Heading directly, not through the codec.
            UWNpc lOLoaded = new UWNpc(70) { Heading = lONpc.Heading };
            UWNpcRecordCodec.Read(lySaved, 0, lOLoaded);
            UWCritterRecord lOBack = new UWCritterRecord(lOLoaded);

            Assert.Equal(UWCritterBrain.GoalAttack, lOBack.Goal);
            Assert.Equal(200, lOBack.GTarg);
            Assert.True(lOBack.IsStrong);
            Assert.Equal(9, lOBack.DueSlot);
            Assert.Equal(33, lOBack.HomeX);
            Assert.Equal(0xA5, lOBack.FullFacing);
            Assert.Equal(12, lOBack.ChargeIndex);
            Assert.True(lOBack.AttitudeLocked);
            Assert.Equal(3, lOBack.Attitude);
        }

        [Fact]
        public void CreatureRowIsReadFromTheClassTablesAndClockCatchesUpOnlyEightSlots()
        {
            // The buffer ends at the container table's offset, so the critter table, which starts
            // at CritterTableOffset, must fit before it or Array.Copy throws.
            byte[] lyFile = new byte[UWObjectClassProperties.ContainerTableOffset];
            byte[] lyRow = fRow(90, 3);
            // The row goes into slot 6, so it is found under FirstCreature + 6.
            Array.Copy(lyRow, 0, lyFile, UWObjectClassProperties.CritterTableOffset + 6 * UWObjectClassProperties.Critter.RecordSize, lyRow.Length);
            UWObjectClassProperties lOTables = new UWObjectClassProperties(lyFile);

            Assert.True(lOTables.TryGetCritter(UWObjectIds.FirstCreature + 6, out UWObjectClassProperties.Critter lOCritter));
            Assert.Equal(30, lOCritter.Vitality);
            Assert.Equal(90, lOCritter.Morale);
            Assert.Equal(3, lOCritter.ArmourOf(2));
            // An id past LastCreature returns false instead of reading beyond the table.
            Assert.False(lOTables.TryGetCritter(UWObjectIds.LastCreature + 1, out lOCritter));

            UWCritterClock lOClock = new UWCritterClock(0, 0);
            // Nine ticks from slot 0: slot 2 counts as due then but slot 1 does not.
            for (int i = 0; i < 9; i++) lOClock.Tick();
            Assert.True(lOClock.IsDue(2));
            Assert.False(lOClock.IsDue(1));
            // Slot 15 wraps round to 0.
            Assert.Equal(0, UWCritterClock.NextSlot(15));
        }

        [Fact]
        public void RespawnOpportunityFollowsTheRulesInForce()
        {
            UWGameSession lOSession = fSession(9);
            // With a chance of one in one, every roll succeeds.
            lOSession.Rules.Respawn.ChanceInN = 1;
            for (int i = 0; i < 5; i++) Assert.True(UWRespawnRules.RollOpportunity());

            lOSession.Rules.Respawn.ChanceInN = 1000;
            int liCalls = 0;
            for (int i = 0; i < 50; i++) if (UWRespawnRules.RollOpportunity()) liCalls++;
            // At one in a thousand, fewer than five successes in fifty rolls is required; it is
            // asserted as a bound, not an exact count.
            Assert.True(liCalls < 5);
        }

        // The scene's side of a creature, kept to what the actor asks.
        private sealed class View : ICreatureView
        {
            /// <summary>
            /// Every member is a no-op or returns a fixed value, so nothing the actor calls here
            /// affects the assertions.
            /// </summary>
            public UWDamageTarget DamageTarget => UWDamageTarget.Creature(0);
            public UWCreatureRef Ref => default;
            public void MarkDestroyed() { }
            public void PlaySound(int piSound) { }
            public void PlayMissSound() { }
            public void PlayStruckSound(in UWAttackOutcome pOOutcome) { }
            public void ShowHitEffect(int piPart, int piDamage, int piMissileZ = 0) { }
            public void ShowDrowning() { }
            public void CompleteDeath() { }
            public void PlaceBody(int piInterval) { }
            public void SetBodyNow() { }
            public void ShowMotion(UWCritterBrain.Motion pOMotion) { }
            public void Trace(string psFormat, params object[] pOArguments) { }
            public void Event(string psFormat, params object[] pOArguments) { }
        }

        // The world's bodies: a creature's blow goes to the actor as the scene's damageable sends it.
        private sealed class Bodies : IUWBlowBodies
        {
            private readonly UWCreatureActor mOActor;
            public readonly List<int> PlayerDamage = new List<int>();
            public readonly List<UWDamageSource> PlayerSources = new List<UWDamageSource>();
            public readonly List<int> StruckBy = new List<int>();
            public readonly List<int> BodyDamage = new List<int>();
            /// <summary>
            /// Stays -1 until a blow strikes a thing in flight, when it takes that flight index.
            /// </summary>
            public int InFlight = -1;

            public Bodies(UWCreatureActor pOActor) { mOActor = pOActor; }
            /// <summary>
            /// This gate decides whether Land calls DamageBody, and it is false whenever no actor
            /// was given.
            /// </summary>
            public bool CreatureTakesBlows(UWDamageTarget pOTarget) => mOActor != null && mOActor.TakesBlows;
            public void DamageBody(UWDamageTarget pOTarget, int piDamage, int piDamageType, int piAttacker)
            {
                BodyDamage.Add(piDamage);
                // Forwards to the actor just as the scene's damageable does, so hit points,
                // attitude and goal change as in play.
                mOActor.TakeBlow(piDamage, piAttacker);
            }
            public void PlayerStruckBy(int piAttacker) { StruckBy.Add(piAttacker); }
            public void DamagePlayer(UWDamageRequest pORequest) { PlayerDamage.Add(pORequest.Amount); PlayerSources.Add(pORequest.Source); }
            public void StrikeThingInFlight(int piFlightIndex, int piDamage, int piDamageType) { InFlight = piFlightIndex; }
        }

        // A world of one open floor with the player standing still on it.
        private sealed class Host : ICritterHost
        {
            private readonly CritterTarget mOPlayer;
            public int Blows, BlowTarget, BlowCharge, MusicRequests, DeathsStarted, DeathsFinished;
            public bool Veto, KilledByPlayer;

            public Host(int piPlayerX, int piPlayerY)
            {
                // The player is placed where asked, with its tile taken from the eighths (>> 3),
                // and gets fixed height, loudness, visibility and hit points for the brain to
                // read.
                mOPlayer = new CritterTarget
                {
                    Exists = true, Index = PlayerIndex, IsPlayer = true, IsCreature = true, X = piPlayerX, Y = piPlayerY,
                    TileX = piPlayerX >> 3, TileY = piPlayerY >> 3, ObjectHeight = 32, Loudness = 8, Visibility = 15, HitPoints = 30,
                };
            }

            /// <summary>
            /// Motion, floor level and magic checks do nothing, so the brain's decisions are all
            /// the test sees.
            /// </summary>
            public StepResult RunMotion() => default;
            public int FloorLevelAt(int piTileX, int piTileY) => 0;
            public bool IsMagicBlockedAt(int piTileX, int piTileY) => false;
            public int DungeonLevel => 1;
            public bool TybalOrbStands => false;
            /// <summary>
            /// Only the player index resolves, and any other index gives an empty target.
            /// </summary>
            public CritterTarget GetObject(int piIndex) => piIndex == PlayerIndex ? mOPlayer : default;
            public UWTilePos ViewTile => new UWTilePos(mOPlayer.TileX, mOPlayer.TileY);
            public bool HasLineOfSight(int piX0, int piY0, int piZ0, int piX1, int piY1, int piZ1) => true;
            public bool IsStraightLineClear(int piToTileX, int piToTileY) => true;
            /// <summary>
            /// Pathfinding always fails here, while sight and straight lines are always clear.
            /// </summary>
            public bool TryFindPath(int piFromX, int piFromY, int piFromHeight, int piToTileX, int piToTileY, int piToHeight, int piRangeBudget, List<UWTilePos> pOSquares, List<bool> pOJumps) => false;
            public bool Teleport(int piTileX, int piTileY) => false;
            public bool UseDoor(int piDoorIndex) => true;
            public void PickDoor(int piDoorIndex, int piSkill) { }
            public void BashDoor(int piDoorIndex, int piDamage) { }
            public void OnSwingStarted(int piAttack) { }
            /// <summary>
            /// Counts the blows and keeps the last target and charge for the closing assertions.
            /// </summary>
            public void OnBlow(int piTargetIndex, int piAttack, int piCharge, int piSwingType, int piFlank) { Blows++; BlowTarget = piTargetIndex; BlowCharge = piCharge; }
            public void OnMissileLaunched(int piAmmoIndex, int piPitch) { }
            public void OnSpellCast(int piSpellIndex, int piPitch) { }
            public void OnTalk() { }
            public void PlaySound(int piSound) { }
            /// <summary>
            /// Only non-swing music is counted, so the one request checked is the alarm on hearing
            /// the player.
            /// </summary>
            public void PlayMusic(int piTheme, bool pbSwing) { if (!pbSwing) MusicRequests++; }
            public void OnDrowned() { }
            public void OnDeathStarted(bool pbByPlayer) { DeathsStarted++; KilledByPlayer = pbByPlayer; }
            /// <summary>
            /// The coward test switches this flag to refuse and then allow the death.
            /// </summary>
            public bool VetoDeath() => Veto;
            public void OnDeathFinished() { DeathsFinished++; }
        }
    }

    // The world picker over the stand-in save's first room, as the game spawned it: the eye's level
    // ray meets the shut door it is aimed along (the closet's, west), and a ray at the storekeeper's
    // picture names him. One engine scene per process, so this runs in the scene tests' collection.
    [Collection("Test collection for UnderworldExporter.Tests.SceneTests")]
    public class CreaturePickTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own temp folder with a unique name, deleted with all its contents
        /// in Dispose.
        /// </summary>
        private readonly string msRoot = Path.Combine(Path.GetTempPath(), "uw-pick-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The scene, the start and the game clocks are released before the folder is deleted.
            Engine.UnloadScene();
            UWGameStart.ForgetStart();
            UWGameClock.ReleaseAll();
            Directory.Delete(msRoot, true);
        }

        [Fact]
        public void ACreatureSwingingAwayFromTheDoorBehindItDoesNotBashThatDoor()
        {
            StandInData.Folders lOFolders = WriteStandIn(msRoot);
            LoadSave(lOFolders.Uw1Save);

            // The storekeeper stands half a tile east of the closet's shut door and swings east, into the room.
            UWDoor lODoor = UnityEngine.Object.FindObjectsByType<UWEntityInfo>()
                .Single(pO => pO.IsDoor && pO.ObjectData.TileX == StandInLevels.ClosetDoorX).GetComponent<UWDoor>();
            UWCritter lOKeeper = UnityEngine.Object.FindObjectsByType<UWCritter>().Single(pO => pO.Record.Npc.ID == StandInObjects.Storekeeper);
            // The door centre is converted to eighths, and the extra 4 eighths place the keeper
            // half a tile east of it.
            int liX = UWTileQueries.WorldToEighths(lODoor.Centre.x) + 4, liY = UWTileQueries.WorldToEighths(lODoor.Centre.z);
            // Each coordinate splits into tile (>> 3) and fine position (& 7); 332 eighths, for
            // example, gives tile 41 and fine 4.
            lOKeeper.Record.TileX = liX >> 3; lOKeeper.Record.FineX = liX & 7;
            lOKeeper.Record.TileY = liY >> 3; lOKeeper.Record.FineY = liY & 7;
            // Facing 2 points east, away from the door, and facing 6 below points west towards it.
            lOKeeper.Record.SetFacing(2);
            // The scene body is moved to the record at once, so the contact search sees the new
            // place.
            lOKeeper.SetBodyNow();

            UWMeleeContact lOContact = UWScene.World.Creatures.FindMeleeDefender(lOKeeper.Actor);
            // Swinging away, the contact must be anything but the door.
            Assert.NotEqual(UWMeleeContactKind.Object, lOContact.Kind);
            // Turned west to face it, the swing bashes the door.
            lOKeeper.Record.SetFacing(6);
            Assert.Equal(UWMeleeContactKind.Object, UWScene.World.Creatures.FindMeleeDefender(lOKeeper.Actor).Kind);
        }

        [Fact]
        public void TheEyesLevelRayNamesTheShutDoorAheadAndARayAtTheStorekeeperNamesHim()
        {
            StandInData.Folders lOFolders = WriteStandIn(msRoot);
            LoadSave(lOFolders.Uw1Save);

            Vector3 lOEye = Camera.main.transform.position;
            UWEntityInfo[] laBodies = UnityEngine.Object.FindObjectsByType<UWEntityInfo>();
            UWEntityInfo lODoor = laBodies.Single(pO => pO.IsDoor && pO.ObjectData.TileX == StandInLevels.ClosetDoorX);
            Vector3 lOAlong = lODoor.transform.position - lOEye;
            // Zeroing y keeps the ray at eye level, aimed along the floor towards the door.
            lOAlong.y = 0f;
            UWWorldPicker.Measurement lODoorRay = UWWorldPicker.Measure(new Ray(lOEye, lOAlong));
            // The door must be the frontmost thing the ray measures, and it must be shut.
            Assert.Same(lODoor, lODoorRay.Frontmost);
            Assert.True(lODoor.GetComponent<UWDoor>().IsClosed);

            UWEntityInfo lOKeeper = laBodies.Single(pO => pO.ObjectData.ID == StandInObjects.Storekeeper);
            // The ray aims 8 units above the keeper's position, at his picture, and must name him
            // frontmost.
            Vector3 lOPicture = lOKeeper.transform.position + Vector3.up * 8f;
            Assert.Same(lOKeeper, UWWorldPicker.Measure(new Ray(lOEye, lOPicture - lOEye)).Frontmost);
        }
    }
}
