/*
 * Runs one creature's behaviour for one update. Update first plays out a death, then idles the
 * creature when it is far from both the view and the player, then either carries on a swing, shot
 * or cast already under way or checks the alarm and dispatches on the goal. Each goal handler sets
 * only facing, animation, speed and goal fields on the record, and a nonzero speed then makes
 * fStep drive the body through the host and react to what it hit. Between updates the state lives
 * in the record, in miPendingAttack and in the shared path slots, which are taken and freed only
 * through the owner checks in fFindPath and fReleasePath.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One creature's mind, run once each time its slot falls due: it senses the player, keeps to
    /// its goal, fights, flees, walks and dies, and says what its body should show. The goals:
    /// 0 stand, 1 go home, 2 wander, 3 follow, 4 stand by, 5 attack, 6 withdraw, 7 paralysed,
    /// 8 keep home and talk, 9 stand and fight. Everything it changes is in its record; the
    /// world answers through the host and the rules in force through the services.
    /// </summary>
    public sealed class UWCritterBrain
    {
        /// <summary>
        /// Goal numbers stored in the record's Goal; fThink dispatches on them, and any other value
        /// falls through to wandering.
        /// </summary>
        public const int GoalStand = 0;
        public const int GoalGoHome = 1;
        public const int GoalWander = 2;
        public const int GoalFollow = 3;
        public const int GoalStandBy = 4;
        public const int GoalAttack = 5;
        public const int GoalWithdraw = 6;
        public const int GoalParalysed = 7;
        public const int GoalKeepHome = 8;
        public const int GoalStandAndFight = 9;

        /// <summary>
        /// Animation numbers written to the record. A melee swing shows as its attack index plus
        /// one, so the attacks appear as animations 1 and up, between Ready and Shoot.
        /// </summary>
        public const int AnimationReady = 0;
        public const int AnimationShoot = 5;
        public const int AnimationTurn = 7;
        public const int AnimationDeath = 12;
        public const int AnimationCast = 13;
        public const int AnimationIdle = 32;
        public const int AnimationWalk = 44;

        /// <summary>
        /// The player is looked up as object 1 wherever a target index is compared or fetched;
        /// attitude 0 counts as hostile throughout.
        /// </summary>
        private const int PlayerIndex = 1;
        private const int HostileAttitude = 0;
        // The frame of a swing, a shot or a cast on which it strikes, and its last frame.
        private const int StrikeFrame = 2;
        private const int LastSwingFrame = 3;
        private const int ReleaseFrame = 1;
        private const int LastDeathFrame = 3;
        private const int WalkFrames = 4;
        // A paralysis wears off after this many updates.
        private const int ParalysisUpdates = 15;
        /// <summary>
        /// Cap for the melee charge counter. ChargeIndex also serves as the paralysis counter in
        /// fParalysed.
        /// </summary>
        private const int LastChargeIndex = 15;
        // Pitches are five bits around level.
        private const int LevelPitch = 16;
        /// <summary>
        /// Positions in the record are in eighths of a tile, so tile 5 spans eighths 40 to 47.
        /// </summary>
        private const int EighthsPerTile = 8;
        // How far a creature backs off or side-steps, as a heading turn.
        private const int SideStepTurn = 64;
        private const int AvoidTurn = 32;

        /// <summary>
        /// The record is the creature's whole persistent state; this brain reads and writes it on
        /// every call.
        /// </summary>
        private readonly UWCritterRecord mORecord;
        private readonly UWObjectClassProperties.Critter mOStats;
        private readonly int miIndex;
        private readonly ICritterServices mIServices;
        /// <summary>
        /// Body height in the same units as ZPos; half of it is used as the shot origin and all of
        /// it as eye level.
        /// </summary>
        private readonly int miHeight;
        private readonly int[] miMissileVelocities;
        /// <summary>
        /// Scratch lists that TryFindPath fills and Store then receives; they are reused for every
        /// search.
        /// </summary>
        private readonly List<UWTilePos> mOSquares = new List<UWTilePos>();
        private readonly List<bool> mOJumps = new List<bool>();

        /// <summary>
        /// -1 when nothing is pending. It holds the attack index during a swing, the spell during a
        /// cast and the ammunition during a shot, until the blow lands or the animation ends. It
        /// lives only in this object, not in the record.
        /// </summary>
        private int miPendingAttack = -1;

        /// <summary>Raised with the old goal, the new goal and the new target.</summary>
        public event Action<int, int, int> GoalChanged;

        /// <summary>
        /// A null velocity table becomes empty, so every ammunition lookup in fTryRanged falls back
        /// to velocity 0.
        /// </summary>
        public UWCritterBrain(UWCritterRecord pORecord, UWObjectClassProperties.Critter pOStats, int piIndex, ICritterServices pIServices, int piHeight, int[] piMissileVelocities)
        {
            mORecord = pORecord;
            mOStats = pOStats;
            miIndex = piIndex;
            mIServices = pIServices;
            miHeight = piHeight;
            miMissileVelocities = piMissileVelocities ?? new int[0];
        }

        /// <summary>What one update leaves the body to show.</summary>
        public readonly struct Motion
        {
            public readonly int Animation;
            public readonly int Frame;
            // The creature was too far from anyone to act.
            public readonly bool Culled;
            // The creature has left the world; no further update may run.
            public readonly bool Removed;
            public readonly bool FacingChanged;
            public readonly bool Died;

            /// <summary>
            /// The ordinary result, neither culled nor removed; Update uses it for a live creature
            /// and fDie for each dying frame.
            /// </summary>
            public Motion(UWCritterRecord pORecord, bool bFacingChanged, bool bDied)
            {
                Animation = pORecord.Animation;
                Frame = pORecord.Frame;
                Culled = false;
                Removed = false;
                FacingChanged = bFacingChanged;
                Died = bDied;
            }

            private Motion(UWCritterRecord pORecord, bool pbCulled, bool pbRemoved, bool pbDied)
            {
                Animation = pORecord.Animation;
                Frame = pORecord.Frame;
                Culled = pbCulled;
                Removed = pbRemoved;
                FacingChanged = false;
                Died = pbDied;
            }

            /// <summary>
            /// A culled result carries the record's unchanged animation and frame.
            /// </summary>
            public static Motion CulledOf(UWCritterRecord pORecord) => new Motion(pORecord, true, false, false);

            /// <summary>
            /// A removed creature also reports Died, so the caller sees the death on the same
            /// update the body goes.
            /// </summary>
            public static Motion RemovedOf(UWCritterRecord pORecord) => new Motion(pORecord, false, true, true);
        }

        private UWRulesCritter fRules => mIServices.Rules.Critter;

        /// <summary>
        /// A range of 1 or less returns 0 without drawing, so fOneIn(1) and fOneIn(0) always
        /// succeed.
        /// </summary>
        private int fRoll(int piRange) => piRange <= 1 ? 0 : mIServices.Random.Next(piRange);

        // One chance in piChance.
        private bool fOneIn(int piChance) => fRoll(piChance) == 0;

        /// <summary>One update of the creature: death, the cull, the senses, the goal, the step.</summary>
        public Motion Update(ICritterHost pIHost)
        {
            // Once the death animation is set, nothing else runs; every later update only advances
            // it.
            if (mORecord.Animation == AnimationDeath)
            {
                return fDie(pIHost);
            }
            // The player is fetched once and passed by reference to every handler, so all
            // decisions in this update see the same snapshot.
            CritterTarget lOPlayer = pIHost.GetObject(PlayerIndex);
            if (fIsCulled(pIHost, in lOPlayer))
            {
                // The slot moves on here, so a frozen creature is not asked again this frame.
                mORecord.DueSlot = UWCritterClock.NextSlot(mORecord.DueSlot);
                return Motion.CulledOf(mORecord);
            }
            // Facing before thinking, compared at the end to report FacingChanged.
            int liFacing = mORecord.FullFacing;
            // Speed is cleared each update, so the body moves only if a handler calls fWalk this
            // time.
            mORecord.Speed = 0;
            // While an action is under way, senses, the alarm and the goal are skipped until
            // fContinueAction ends it.
            if (miPendingAttack >= 0 || mORecord.Animation == AnimationShoot || mORecord.Animation == AnimationCast)
            {
                fContinueAction(pIHost);
            }
            else
            {
                fHearAlarm();
                fThink(pIHost, in lOPlayer);
            }
            // A walk animation left without speed drops to idle, so a stopped creature is not
            // drawn walking.
            if (mORecord.Speed > 0)
            {
                fStep(pIHost);
            }
            else if (mORecord.Animation == AnimationWalk)
            {
                mORecord.Animation = AnimationIdle;
                mORecord.Frame = 0;
            }
            // With an interval above 1 the due slot is pushed further ahead; at interval 1 it is
            // left unchanged here.
            if (mORecord.Interval > 1)
            {
                mORecord.DueSlot = UWCritterClock.SlotAfter(mORecord.DueSlot, mORecord.Interval);
            }
            return new Motion(mORecord, mORecord.FullFacing != liFacing, false);
        }

        /// <summary>
        /// A blow lands: the hit points go, the creature turns on its attacker and cries the alarm,
        /// and may lose its nerve. At no hit points it dies unless a special death refuses.
        /// </summary>
        public void OnDamaged(ICritterHost pIHost, int piAttacker, int piDamage)
        {
            // Blows on a dying creature are ignored, so death cannot start twice.
            if (mORecord.Animation == AnimationDeath)
            {
                return;
            }
            // Hit points may go below zero here; they are only reset by the death or the veto
            // below.
            mORecord.HitPoints = mORecord.HitPoints - piDamage;
            // An attacker of 0 or less keeps the previous attacker on record.
            if (piAttacker > 0)
            {
                mORecord.Attacker = piAttacker;
            }
            if (mORecord.HitPoints <= 0)
            {
                if (pIHost.VetoDeath())
                {
                    // The special death keeps it alive; it is left with at least one hit point.
                    if (mORecord.HitPoints <= 0)
                    {
                        mORecord.HitPoints = 1;
                    }
                    return;
                }
                // The death counts as the player's only when the killing blow came from object 1.
                fStartDeath(pIHost, piAttacker == PlayerIndex);
                return;
            }
            // The player's blow turns a non-ally hostile unless its attitude is locked, and raises
            // the alarm with its general type, tile and clock, which kin pick up in fHearAlarm.
            if (piAttacker == PlayerIndex && !mORecord.IsAlly)
            {
                if (!mORecord.AttitudeLocked)
                {
                    mORecord.Attitude = HostileAttitude;
                }
                mIServices.Alarm.Raise(miIndex, mOStats.GeneralType, mORecord.TileX, mORecord.TileY, mIServices.Clock);
            }
            // A paralysed creature cannot answer; one struck by itself or by nobody has no one to answer.
            if (mORecord.Goal == GoalParalysed || piAttacker <= 0 || piAttacker == miIndex)
            {
                return;
            }
            // The morale check is made only for a real attacker other than itself and only when
            // not paralysed.
            if (fLosesNerve())
            {
                fSetGoal(GoalWithdraw, piAttacker);
                return;
            }
            // Nothing is retargeted when it is already attacking this attacker; the combat music
            // starts only when it was not already attacking.
            if (mORecord.Goal != GoalAttack || mORecord.GTarg != piAttacker)
            {
                if (piAttacker == PlayerIndex && mORecord.Goal != GoalAttack)
                {
                    pIHost.PlayMusic(mIServices.Game.Critter.CombatTheme, false);
                }
                // A creature holding its ground with goal 9 keeps goal 9 and only changes target.
                fSetGoal(mORecord.Goal == GoalStandAndFight ? GoalStandAndFight : GoalAttack, piAttacker);
            }
            mORecord.TargetConfirmed = true;
        }

        // The morale check: the share of hit points left and a roll against what morale holds.
        private bool fLosesNerve()
        {
            // A creature that has made a stand keeps its nerve until fSetGoal moves it off the
            // attack goal.
            if (mORecord.MadeStand)
            {
                return false;
            }
            // At least 1, so a zero vitality cannot divide by zero.
            int liVitality = Math.Max(1, mOStats.Vitality);
            // With 10 of 40 vitality this is 10 * 8 / 40 = 2 plus the roll; with morale 63 the bar
            // is (255 - 63) >> 5 = 6, so it loses nerve when the roll is below 4.
            int liTerm = mORecord.HitPoints * 8 / liVitality + fRoll(fRules.Sense.MoraleRoll);
            return liTerm < (255 - mOStats.Morale) >> 5;
        }

        /// <summary>
        /// Clearing the pending attack and the path frees the shared slot and keeps a half-played
        /// swing from landing after death.
        /// </summary>
        private void fStartDeath(ICritterHost pIHost, bool pbByPlayer)
        {
            mORecord.HitPoints = 0;
            mORecord.Animation = AnimationDeath;
            mORecord.Frame = 0;
            mORecord.Speed = 0;
            miPendingAttack = -1;
            fReleasePath();
            pIHost.OnDeathStarted(pbByPlayer);
        }

        // The death runs its frames; after the last the creature leaves the world.
        private Motion fDie(ICritterHost pIHost)
        {
            // Frames run 0 to 3, one per update; the update after frame 3 finishes the death, four
            // updates after it started.
            if (mORecord.Frame < LastDeathFrame)
            {
                mORecord.Frame = mORecord.Frame + 1;
                return new Motion(mORecord, false, true);
            }
            pIHost.OnDeathFinished();
            return Motion.RemovedOf(mORecord);
        }

        // Far from the player and from where the player looks, a creature waits.
        private bool fIsCulled(ICritterHost pIHost, in CritterTarget pOPlayer)
        {
            // Both distances are squared tile distances. A missing player counts as far, so the
            // creature then waits whenever it is far from the view tile.
            int liFar = fRules.Sense.FarTilesSquared;
            UWTilePos lOView = pIHost.ViewTile;
            bool lbFarFromView = fSquare(lOView.X - mORecord.TileX, lOView.Y - mORecord.TileY) > liFar;
            bool lbFarFromPlayer = !pOPlayer.Exists || fSquare(pOPlayer.TileX - mORecord.TileX, pOPlayer.TileY - mORecord.TileY) > liFar;
            return lbFarFromView && lbFarFromPlayer;
        }

        // Kin of a creature the player attacked take up its fight.
        private void fHearAlarm()
        {
            UWCritterAlarm lOAlarm = mIServices.Alarm;
            // Allies, creatures with a locked attitude, and those already attacking or paralysed
            // ignore the cry.
            if (lOAlarm == null || mORecord.IsAlly || mORecord.AttitudeLocked || mORecord.Goal == GoalAttack || mORecord.Goal == GoalParalysed
                || !lOAlarm.Calls(miIndex, mOStats.GeneralType, mORecord.TileX, mORecord.TileY, mIServices.Clock))
            {
                return;
            }
            mORecord.Attitude = HostileAttitude;
            fSetGoal(GoalAttack, PlayerIndex);
        }

        private void fThink(ICritterHost pIHost, in CritterTarget pOPlayer)
        {
            switch (mORecord.Goal)
            {
                case GoalGoHome:
                    fGoHome(pIHost, in pOPlayer);
                    break;
                case GoalWander:
                    fWander(pIHost, in pOPlayer);
                    break;
                case GoalFollow:
                    fFollow(pIHost);
                    break;
                case GoalAttack:
                case GoalStandAndFight:
                    fFight(pIHost);
                    break;
                case GoalWithdraw:
                    fWithdraw(pIHost, in pOPlayer);
                    break;
                case GoalParalysed:
                    fParalysed();
                    break;
                case GoalKeepHome:
                    fKeepHome(pIHost, in pOPlayer);
                    break;
                case GoalStand:
                case GoalStandBy:
                    fStand(pIHost, in pOPlayer);
                    break;
                default:
                    fWander(pIHost, in pOPlayer);
                    break;
            }
        }

        // ---- senses ----

        /// <summary>
        /// Whether the creature perceives a target: heard within its hearing range (its noise
        /// range scaled by the target's loudness over 8), or seen within its sight range (scaled by
        /// the target's visibility over 15) ahead of it with a clear line.
        /// </summary>
        private bool fPerceives(ICritterHost pIHost, in CritterTarget pOTarget)
        {
            if (!pOTarget.Exists)
            {
                return false;
            }
            // Hearing and sight compare against this squared tile distance.
            int liTiles2 = fSquare(pOTarget.TileX - mORecord.TileX, pOTarget.TileY - mORecord.TileY);
            // Loudness 8 gives the full noise range: noise range 6 at loudness 4 hears 3 tiles,
            // and the test then needs 9 / HearingDivisor to exceed the squared distance.
            int liHearing = mOStats.NoiseRange * pOTarget.Loudness / 8;
            if (liHearing * liHearing / fRules.Sense.HearingDivisor > liTiles2)
            {
                mORecord.HeardSomething = true;
                return true;
            }
            // Visibility 15 gives the full sight range; lower values shrink it proportionally.
            int liSight = mOStats.SightRange * pOTarget.Visibility / 15;
            // Sight also needs the target within a quarter turn either side of the facing and a
            // clear line from eye height to the top of the target.
            if (liSight * liSight < liTiles2 || !fIsAhead(pOTarget.X, pOTarget.Y))
            {
                return false;
            }
            return pIHost.HasLineOfSight(mORecord.X, mORecord.Y, mORecord.ZPos + miHeight, pOTarget.X, pOTarget.Y, pOTarget.ZPos + pOTarget.ObjectHeight);
        }

        // A target is lost at the hearing range squared times the lost multiplier.
        private bool fHasLost(in CritterTarget pOTarget)
        {
            int liTiles2 = fSquare(pOTarget.TileX - mORecord.TileX, pOTarget.TileY - mORecord.TileY);
            // The larger of the two ranges sets the leash: range 5 with multiplier 4 loses a
            // target at 100 squared tiles, ten tiles away.
            int liRange = Math.Max(mOStats.NoiseRange, mOStats.SightRange);
            return liTiles2 >= liRange * liRange * fRules.Sense.LostMultiplier;
        }

        private bool fIsAhead(int piX, int piY)
        {
            // The turn is taken modulo 256, so 0 to 64 is to one side and 192 to 255 the other,
            // half a circle in all.
            int liTurn = (fHeadingTo(piX, piY) - mORecord.FullFacing) & 0xFF;
            return liTurn <= 64 || liTurn >= 192;
        }

        // A hostile creature that perceives the player takes it on.
        private bool fNoticePlayer(ICritterHost pIHost, in CritterTarget pOPlayer)
        {
            // A player with no hit points is not noticed, and passive kinds never notice.
            if (mORecord.Attitude != HostileAttitude || mORecord.IsAlly || mOStats.IsPassive || pOPlayer.HitPoints <= 0
                || !fPerceives(pIHost, in pOPlayer))
            {
                return false;
            }
            fSetGoal(GoalAttack, PlayerIndex);
            mORecord.TargetConfirmed = true;
            pIHost.PlayMusic(mIServices.Game.Critter.CombatTheme, false);
            return true;
        }

        // ---- goals ----

        private void fStand(ICritterHost pIHost, in CritterTarget pOPlayer)
        {
            // Idle is shown first; the turns below change only the facing, never the heading the
            // body moves along.
            fShow(AnimationIdle);
            // A standing creature searches when its initiative wins the roll.
            if (fRoll(fRules.Sense.InitiativeRoll) < mOStats.Initiative && fNoticePlayer(pIHost, in pOPlayer))
            {
                return;
            }
            // The near test is in squared eighths, not tiles, so the player is faced only when
            // quite close.
            if (pOPlayer.Exists && fDistance2(pOPlayer.X, pOPlayer.Y) < fRules.Sense.ReactToPlayerDistanceSquared)
            {
                fFace(fHeadingTo(pOPlayer.X, pOPlayer.Y));
            }
            else if (fRoll(fRules.Wander.IdleTurnRoll) < mOStats.Restlessness)
            {
                fFace(fRoll(256));
                fShow(AnimationTurn);
            }
        }

        private void fWander(ICritterHost pIHost, in CritterTarget pOPlayer)
        {
            if (fNoticePlayer(pIHost, in pOPlayer))
            {
                return;
            }
            UWRulesCritter.WanderRules lORules = fRules.Wander;
            // A hostile creature sometimes stands in place of wandering, which also gives it
            // another chance to notice the player.
            if (mORecord.Attitude == HostileAttitude && fOneIn(lORules.HostileStandChance))
            {
                fStand(pIHost, in pOPlayer);
                return;
            }
            if (pOPlayer.Exists && fDistance2(pOPlayer.X, pOPlayer.Y) < fRules.Sense.ReactToPlayerDistanceSquared)
            {
                fFace(fHeadingTo(pOPlayer.X, pOPlayer.Y));
                fShow(AnimationIdle);
                return;
            }
            // The restlessness roll decides between wandering and standing; a restlessness of 0
            // always stands.
            if (fRoll(lORules.RestlessnessRoll) >= mOStats.Restlessness)
            {
                fStand(pIHost, in pOPlayer);
                return;
            }
            int liHeading = mORecord.FineHeading;
            // A blocked creature, or one losing the deflect roll, turns an eighth of a circle (32
            // of 256) either way and clears Blocked.
            if (mORecord.Blocked || fRoll(lORules.DeflectRoll) < mOStats.Restlessness + lORules.DeflectBonus)
            {
                liHeading = (liHeading + (fRoll(2) == 0 ? AvoidTurn : -AvoidTurn)) & 0xFF;
                mORecord.Blocked = false;
            }
            liHeading = fAvoid(liHeading, in pOPlayer, lORules.AvoidPlayerEighths);
            fWalk(liHeading, mOStats.WanderSpeed);
        }

        private void fGoHome(ICritterHost pIHost, in CritterTarget pOPlayer)
        {
            if (fNoticePlayer(pIHost, in pOPlayer))
            {
                return;
            }
            // On its home tile it returns to its reserve goal, or to standing.
            if (mORecord.TileX == mORecord.HomeX && mORecord.TileY == mORecord.HomeY)
            {
                fResume(GoalStand);
                fShow(AnimationIdle);
                return;
            }
            fApproachTile(pIHost, mORecord.HomeX, mORecord.HomeY, pIHost.FloorLevelAt(mORecord.HomeX, mORecord.HomeY), mOStats.WanderSpeed);
        }

        private void fKeepHome(ICritterHost pIHost, in CritterTarget pOPlayer)
        {
            int liRange = mOStats.TravelRange;
            // The leash is in squared tiles. With a travel range of 0 the bound is 0, so any step
            // off the home tile sends it back.
            if (fSquare(mORecord.HomeX - mORecord.TileX, mORecord.HomeY - mORecord.TileY) > fRules.Leash.HomeRangeFactor * liRange * liRange)
            {
                fApproachTile(pIHost, mORecord.HomeX, mORecord.HomeY, pIHost.FloorLevelAt(mORecord.HomeX, mORecord.HomeY), mOStats.WanderSpeed);
                return;
            }
            fShow(AnimationIdle);
            if (!pOPlayer.Exists)
            {
                return;
            }
            UWRulesCritter.TalkRules lORules = fRules.Talk;
            int liDistance2 = fDistance2(pOPlayer.X, pOPlayer.Y);
            // TargetConfirmed serves here as the greeted flag, cleared once the player is out of
            // turning distance.
            if (liDistance2 >= lORules.TurnDistanceSquared)
            {
                // Out of reach the greeting is forgotten, so the next approach is greeted again.
                mORecord.TargetConfirmed = false;
                return;
            }
            fFace(fHeadingTo(pOPlayer.X, pOPlayer.Y));
            // It speaks once, when the player comes near and faces it.
            bool lbFaced = (((fHeadingFrom(pOPlayer.X, pOPlayer.Y) >> 5) - pOPlayer.FacingEighth + 1) & 7) <= 2;
            // Talk needs a non-hostile creature, the player within the closer talk distance and
            // facing it, and no greeting yet.
            if (liDistance2 < lORules.DistanceSquared && lbFaced && !mORecord.TargetConfirmed && mORecord.Attitude != HostileAttitude)
            {
                mORecord.TargetConfirmed = true;
                pIHost.OnTalk();
            }
        }

        private void fFollow(ICritterHost pIHost)
        {
            CritterTarget lOTarget = pIHost.GetObject(mORecord.GTarg);
            // A vanished leader drops the creature into wandering with no target.
            if (!lOTarget.Exists)
            {
                fSetGoal(GoalWander, 0);
                return;
            }
            UWRulesCritter.FollowRules lORules = fRules.Follow;
            int liTiles2 = fSquare(lOTarget.TileX - mORecord.TileX, lOTarget.TileY - mORecord.TileY);
            if (liTiles2 <= lORules.NearTilesSquared)
            {
                // Close by it stays and now and then swings for show.
                fFace(fHeadingTo(lOTarget.X, lOTarget.Y));
                // Animation 1 is shown with no attack pending, so no blow follows, and the next
                // near update shows ready again.
                fShow(fOneIn(fRules.Melee.StartChance) ? 1 : AnimationReady);
                return;
            }
            // Past the teleport distance the follower is moved rather than walked.
            if (liTiles2 > lORules.TeleportTilesSquared)
            {
                fTeleportNear(pIHost, in lOTarget, lORules.TeleportShortTiles);
                return;
            }
            // Following uses the full speed stat, while going home uses the wander speed.
            fApproachTile(pIHost, lOTarget.TileX, lOTarget.TileY, lOTarget.FloorLevel, mOStats.Speed);
        }

        // A follower left far behind is set down on the line to its target, some tiles short.
        private void fTeleportNear(ICritterHost pIHost, in CritterTarget pOTarget, int piShortTiles)
        {
            // Offset from the target to the creature in tiles; it is only called beyond the
            // teleport distance, so the length below is nonzero.
            int liDX = mORecord.TileX - pOTarget.TileX;
            int liDY = mORecord.TileY - pOTarget.TileY;
            double ldLength = Math.Sqrt(fSquare(liDX, liDY));
            // The offset is scaled to the short length: from (12, 5) with 3 short tiles the length
            // is 13 and the creature lands at target plus (3, 1).
            int liX = pOTarget.TileX + (int)Math.Round(liDX * piShortTiles / ldLength);
            int liY = pOTarget.TileY + (int)Math.Round(liDY * piShortTiles / ldLength);
            // If that tile is refused, it is set onto the target's own tile.
            if (!pIHost.Teleport(liX, liY))
            {
                pIHost.Teleport(pOTarget.TileX, pOTarget.TileY);
            }
            // The position jumped, so any path held is dropped and its slot freed.
            fReleasePath();
        }

        private void fParalysed()
        {
            fShow(AnimationIdle);
            // The spell wears off after a while; a hostile creature then goes for the player.
            mORecord.ChargeIndex = mORecord.ChargeIndex + 1;
            if (mORecord.ChargeIndex >= ParalysisUpdates)
            {
                mORecord.ChargeIndex = 0;
                fSetGoal(mORecord.Attitude == HostileAttitude ? GoalAttack : GoalWander, mORecord.Attitude == HostileAttitude ? PlayerIndex : 0);
            }
        }

        private void fWithdraw(ICritterHost pIHost, in CritterTarget pOPlayer)
        {
            // The target of a withdraw is the foe it flees from; once that foe is missing or out
            // of the lost range it wanders.
            CritterTarget lOFrom = pIHost.GetObject(mORecord.GTarg);
            if (!lOFrom.Exists || fHasLost(in lOFrom))
            {
                fSetGoal(GoalWander, 0);
                return;
            }
            UWRulesCritter.WithdrawRules lORules = fRules.Withdraw;
            int liTiles2 = fSquare(lOFrom.TileX - mORecord.TileX, lOFrom.TileY - mORecord.TileY);
            // Near its foe it may turn and make a stand; its morale decides.
            if (liTiles2 <= lORules.NearTilesSquared && Math.Abs(lOFrom.ZPos - mORecord.ZPos) <= lORules.NearHeight
                && fRoll(lORules.StandRoll) < mOStats.Morale / 8)
            {
                fMakeStand(mORecord.GTarg);
                return;
            }
            // A blocked creature with its foe close is cornered and fights.
            if (mORecord.Blocked && liTiles2 <= lORules.CorneredTilesSquared)
            {
                fMakeStand(mORecord.GTarg);
                return;
            }
            // The heading points straight away from the foe before the same deflection that
            // wandering uses.
            int liHeading = fHeadingFrom(lOFrom.X, lOFrom.Y);
            UWRulesCritter.WanderRules lOWander = fRules.Wander;
            if (mORecord.Blocked || fRoll(lOWander.DeflectRoll) < mOStats.Restlessness + lOWander.DeflectBonus)
            {
                liHeading = (liHeading + (fRoll(2) == 0 ? AvoidTurn : -AvoidTurn)) & 0xFF;
                mORecord.Blocked = false;
            }
            liHeading = fAvoid(liHeading, in pOPlayer, lORules.AvoidPlayerEighths);
            // Close to the foe it flees at full speed, farther off at wander speed.
            fWalk(liHeading, liTiles2 < lORules.FleeFastTilesSquared ? mOStats.Speed : mOStats.WanderSpeed);
        }

        private void fMakeStand(int piFoe)
        {
            // Set before the goal change; fSetGoal clears it only for goals other than attack, so
            // it survives.
            mORecord.MadeStand = true;
            fSetGoal(GoalAttack, piFoe);
            mORecord.TargetConfirmed = true;
        }

        /// <summary>
        /// Goal 5 closes in and fights; goal 9 holds its ground and strikes what comes within
        /// reach. A caster casts from its stand-off, a shooter shoots from range.
        /// </summary>
        private void fFight(ICritterHost pIHost)
        {
            CritterTarget lOTarget = pIHost.GetObject(mORecord.GTarg);
            bool lbStand = mORecord.Goal == GoalStandAndFight;
            // A relentless creature keeps fighting however far the target gets; otherwise the lost
            // range ends the fight.
            if (!lOTarget.Exists || lOTarget.HitPoints <= 0 || (!mORecord.Relentless && fHasLost(in lOTarget)))
            {
                fResume(GoalWander);
                return;
            }
            int liDistance2 = fDistance2(lOTarget.X, lOTarget.Y);
            int liTiles2 = fSquare(lOTarget.TileX - mORecord.TileX, lOTarget.TileY - mORecord.TileY);
            UWRulesCritter.LeashRules lOLeash = fRules.Leash;
            int liRange = mOStats.TravelRange;
            // A charging creature with a travel range turns home when the target is beyond the
            // leash distance in squared eighths and the creature is beyond the range factor from
            // home in squared tiles.
            if (!lbStand && liRange > 0 && liDistance2 > lOLeash.TargetDistanceSquared
                && fSquare(mORecord.HomeX - mORecord.TileX, mORecord.HomeY - mORecord.TileY) > lOLeash.RangeFactor * liRange * liRange)
            {
                fSetGoal(GoalGoHome, 0);
                return;
            }
            // The facing is set to the target before any branch, so even a retreat below keeps
            // facing it.
            fFace(fHeadingTo(lOTarget.X, lOTarget.Y));
            UWRulesCritter.MeleeRules lOMelee = fRules.Melee;
            // Fliers ignore floor levels; others must be within HeightLevels floors of the target
            // to strike.
            bool lbLevel = mOStats.IsFlier || Math.Abs(lOTarget.FloorLevel - mORecord.FloorLevel) < lOMelee.HeightLevels;
            if (lbStand)
            {
                fShow(AnimationReady);
                if (liDistance2 < lOMelee.StandReachSquared && lbLevel)
                {
                    fTryStartSwing(pIHost);
                }
                else if (liTiles2 > lOMelee.HoldGroundTilesSquared || !fTryRanged(pIHost, in lOTarget, liTiles2))
                {
                    mORecord.Speed = 0;
                }
                return;
            }
            if (liDistance2 < lOMelee.DistanceSquared && lbLevel)
            {
                fShow(AnimationReady);
                // Too close: one time in SideStepChance it steps a quarter turn (64) aside,
                // otherwise it steps straight back, still facing its foe.
                if (liDistance2 < lOMelee.BackOffDistanceSquared)
                {
                    // Too close: a side-step now and then, else a step back.
                    int liAway = fOneIn(lOMelee.SideStepChance)
                        ? (mORecord.FullFacing + (fRoll(2) == 0 ? SideStepTurn : -SideStepTurn)) & 0xFF
                        : (mORecord.FullFacing + 128) & 0xFF;
                    fWalk(liAway, mOStats.WanderSpeed);
                    fShow(AnimationReady);
                }
                else if (liDistance2 > lOMelee.CircleDistanceSquared)
                {
                    fWalk(mORecord.FullFacing, mOStats.WanderSpeed);
                }
                // A swing is rolled on every melee update, even while stepping.
                fTryStartSwing(pIHost);
                return;
            }
            if (fTryRanged(pIHost, in lOTarget, liTiles2))
            {
                return;
            }
            // A blocked creature waits until it wins the BlockedClearChance roll before it tries
            // to move again.
            if (mORecord.Blocked && !fOneIn(fRules.Wander.BlockedClearChance))
            {
                fShow(AnimationReady);
                return;
            }
            mORecord.Blocked = false;
            // A moved target is searched for again now and then.
            if (mORecord.HasPath && (mORecord.DestinationX != lOTarget.TileX || mORecord.DestinationY != lOTarget.TileY)
                && fOneIn(fRules.Sense.ReSearchChance))
            {
                fReleasePath();
            }
            fApproachTile(pIHost, lOTarget.TileX, lOTarget.TileY, lOTarget.FloorLevel, mOStats.Speed);
        }

        // In reach: a swing starts with one chance in the start chance, else the charge builds.
        private void fTryStartSwing(ICritterHost pIHost)
        {
            // Each failed start raises the charge by one up to 15; a landed blow resets it, so a
            // longer wait hits from further along the charge table.
            if (!fOneIn(fRules.Melee.StartChance))
            {
                mORecord.ChargeIndex = Math.Min(LastChargeIndex, mORecord.ChargeIndex + 1);
                return;
            }
            miPendingAttack = fPickAttack();
            mORecord.Animation = miPendingAttack + 1;
            mORecord.Frame = 0;
            mORecord.Speed = 0;
            pIHost.OnSwingStarted(miPendingAttack);
        }

        // One of the three attacks, each as likely as its chance; none weighted means the first.
        private int fPickAttack()
        {
            // With chances 50, 30 and 20 the total is 100; a roll of 65 leaves 15 after the first,
            // then -15 after the second, picking attack 1.
            int liTotal = 0;
            for (int i = 0; i < UWObjectClassProperties.Critter.AttackCount; i++)
            {
                liTotal += mOStats.AttackChance(i);
            }
            if (liTotal <= 0)
            {
                return 0;
            }
            int liRoll = fRoll(liTotal);
            for (int i = 0; i < UWObjectClassProperties.Critter.AttackCount; i++)
            {
                liRoll -= mOStats.AttackChance(i);
                if (liRoll < 0)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// A caster within its stand-off casts: the third spell by its power, the first two up
        /// close. A shooter within range shoots when its dexterity wins the roll.
        /// </summary>
        private bool fTryRanged(ICritterHost pIHost, in CritterTarget pOTarget, int piTiles2)
        {
            // Ranged attacks aim the line at the target's middle, unlike perception, which looks
            // at its top.
            bool lbClear = pIHost.HasLineOfSight(mORecord.X, mORecord.Y, mORecord.ZPos + miHeight, pOTarget.X, pOTarget.Y, pOTarget.ZPos + pOTarget.ObjectHeight / 2);
            // Casting needs the creature's own tile to allow magic.
            if (mOStats.IsCaster && lbClear && !pIHost.IsMagicBlockedAt(mORecord.TileX, mORecord.TileY))
            {
                UWRulesCritter.SpellRules lORules = fRules.Spell;
                // When the host's TybalOrbStands is set, the OrbMageStandTiles stand-off applies.
                int liStand = pIHost.TybalOrbStands ? lORules.OrbMageStandTiles : lORules.StandTiles;
                if (piTiles2 <= liStand * liStand)
                {
                    int liSpell = -1;
                    int liPower = mOStats.SpellSkill;
                    // The third spell is cast when its roll falls under the spell skill;
                    // otherwise, if close enough, one of the first two, chosen by PrimaryChance.
                    if (fRoll(lORules.ThirdRoll) < liPower)
                    {
                        liSpell = mOStats.Spell(2);
                    }
                    else if (piTiles2 < lORules.NearTilesSquared && fRoll(lORules.FirstSecondRoll) < liPower)
                    {
                        liSpell = mOStats.Spell(fRoll(lORules.PrimaryRoll) < lORules.PrimaryChance ? 0 : 1);
                    }
                    fShow(AnimationReady);
                    // A spell of 0 or less casts nothing, yet the method still returns true, so a
                    // caster within its stand-off neither shoots nor walks this update.
                    if (liSpell > 0)
                    {
                        miPendingAttack = liSpell;
                        mORecord.Pitch = fPitchTo(in pOTarget, 0);
                        mORecord.Animation = AnimationCast;
                        mORecord.Frame = 0;
                    }
                    return true;
                }
            }
            int liAmmunition = mOStats.Ammunition;
            UWRulesCritter.MissileRules lOMissile = fRules.Missile;
            // A negative ammunition value means no shot; the dexterity roll passes on equal.
            if (liAmmunition >= 0 && lbClear && piTiles2 < lOMissile.TilesSquared && fRoll(lOMissile.DexterityRoll) <= mOStats.Dexterity)
            {
                miPendingAttack = liAmmunition;
                // A slow or unknown missile changes the lob: velocity 0 adds nothing.
                mORecord.Pitch = fPitchTo(in pOTarget, liAmmunition < miMissileVelocities.Length ? miMissileVelocities[liAmmunition] : 0);
                mORecord.Animation = AnimationShoot;
                mORecord.Frame = 0;
                return true;
            }
            return false;
        }

        // A swing, shot or cast under way plays its frames and strikes on its frame.
        private void fContinueAction(ICritterHost pIHost)
        {
            int liAnimation = mORecord.Animation;
            // The frame is advanced first, so the first update after the start is frame 1.
            int liFrame = mORecord.Frame + 1;
            mORecord.Frame = liFrame;
            if (liAnimation == AnimationShoot || liAnimation == AnimationCast)
            {
                // A shot or cast is released on frame 1 and returns to ready once the frame passes
                // 2.
                if (liFrame == ReleaseFrame && miPendingAttack >= 0)
                {
                    if (liAnimation == AnimationShoot)
                    {
                        pIHost.OnMissileLaunched(miPendingAttack, mORecord.Pitch);
                    }
                    else
                    {
                        pIHost.OnSpellCast(miPendingAttack, mORecord.Pitch);
                    }
                    miPendingAttack = -1;
                }
                else if (liFrame > StrikeFrame)
                {
                    miPendingAttack = -1;
                    fShow(AnimationReady);
                }
                return;
            }
            // A swing lands on frame 2 against the current target, with the charge looked up by
            // the clamped index and a flanking bonus from both facing eighths.
            if (liFrame == StrikeFrame && miPendingAttack >= 0)
            {
                CritterTarget lOTarget = pIHost.GetObject(mORecord.GTarg);
                int liCharge = fRules.ChargeTable[Math.Clamp(mORecord.ChargeIndex, 0, fRules.ChargeTable.Length - 1)];
                int liFlank = lOTarget.Exists ? UWCritterRules.GetFlankingBonus(mORecord.FacingEighth, lOTarget.FacingEighth) : 0;
                pIHost.OnBlow(mORecord.GTarg, miPendingAttack, liCharge, miPendingAttack % 3, liFlank);
                if (mORecord.GTarg == PlayerIndex)
                {
                    pIHost.PlayMusic(mIServices.Game.Critter.CombatTheme, true);
                }
                mORecord.ChargeIndex = 0;
            }
            // The swing ends after frame 3, or at once if the creature has been paralysed
            // meanwhile.
            if (liFrame > LastSwingFrame || mORecord.Goal == GoalParalysed)
            {
                miPendingAttack = -1;
                fShow(AnimationReady);
            }
        }

        // ---- walking ----

        /// <summary>
        /// Heads for a tile: straight when the line is clear, else along a path kept in the
        /// hunters' path slots, found within the creature's travel range.
        /// </summary>
        private void fApproachTile(ICritterHost pIHost, int piTileX, int piTileY, int piFloorLevel, int piSpeed)
        {
            // The centre of a tile in eighths: tile 5 gives 5 * 8 + 4 = 44.
            int liCentreX = piTileX * EighthsPerTile + EighthsPerTile / 2;
            int liCentreY = piTileY * EighthsPerTile + EighthsPerTile / 2;
            // On the target tile it walks to the centre and no path is kept.
            if (mORecord.TileX == piTileX && mORecord.TileY == piTileY)
            {
                fReleasePath();
                fWalk(fHeadingTo(liCentreX, liCentreY), piSpeed);
                return;
            }
            UWCritterPathSlots lOSlots = mIServices.PathSlots;
            // A slot now owned by another creature is forgotten without being freed.
            if (mORecord.HasPath && !lOSlots.IsOwner(mORecord.PathSlot, miIndex))
            {
                mORecord.HasPath = false;
            }
            if (!mORecord.HasPath)
            {
                // The straight-line test is made only when no path is held; if it passes, no path
                // is sought and the creature walks at the tile centre.
                mORecord.StraightLineKnown = pIHost.IsStraightLineClear(piTileX, piTileY);
                if (!mORecord.StraightLineKnown)
                {
                    fFindPath(pIHost, piTileX, piTileY, piFloorLevel);
                }
            }
            if (mORecord.HasPath)
            {
                UWCritterPath lOPath = lOSlots[mORecord.PathSlot];
                // On reaching the current square it advances; when nothing is left the path is
                // released and it heads for the target tile's centre.
                if (UWCritterPath.CloseToSquare(lOPath.JumpStep, mORecord.TileX, mORecord.TileY, mORecord.FineX, mORecord.FineY, lOPath.X, lOPath.Y)
                    && !lOPath.Advance())
                {
                    fReleasePath();
                }
                else
                {
                    // Otherwise it steers for the centre of the path's current square.
                    liCentreX = lOPath.X * EighthsPerTile + EighthsPerTile / 2;
                    liCentreY = lOPath.Y * EighthsPerTile + EighthsPerTile / 2;
                }
            }
            fWalk(fHeadingTo(liCentreX, liCentreY), piSpeed);
        }

        private void fFindPath(ICritterHost pIHost, int piTileX, int piTileY, int piFloorLevel)
        {
            UWCritterPathSlots lOSlots = mIServices.PathSlots;
            int liSlot;
            // Without a free slot or a found path nothing is stored, and fApproachTile walks
            // straight at the target tile.
            if (!lOSlots.TryFindFree(out liSlot)
                || !pIHost.TryFindPath(mORecord.TileX, mORecord.TileY, mORecord.FloorLevel, piTileX, piTileY, piFloorLevel, mOStats.TravelRange, mOSquares, mOJumps))
            {
                return;
            }
            // The slot is taken before the squares are stored and advanced once, and the
            // destination is kept so fFight can see when the target has moved.
            lOSlots.Take(liSlot, miIndex);
            lOSlots[liSlot].Store(mOSquares, mOJumps);
            lOSlots[liSlot].Advance();
            mORecord.PathSlot = liSlot;
            mORecord.HasPath = true;
            mORecord.DestinationX = piTileX;
            mORecord.DestinationY = piTileY;
            mORecord.DestinationHeight = piFloorLevel;
        }

        private void fReleasePath()
        {
            // The slot is freed only while this creature still owns it, so a slot passed to
            // another creature is left alone.
            if (mORecord.HasPath && mIServices.PathSlots.IsOwner(mORecord.PathSlot, miIndex))
            {
                mIServices.PathSlots.Free(mORecord.PathSlot);
            }
            mORecord.HasPath = false;
        }

        private void fWalk(int piHeading, int piSpeed)
        {
            mORecord.FineHeading = piHeading & 0xFF;
            // Speed is at least 1, so a zero speed stat still moves the body.
            mORecord.Speed = Math.Max(1, piSpeed);
            // The ready animation is kept while walking, so a fighter steps without leaving its
            // stance.
            if (mORecord.Animation != AnimationWalk && mORecord.Animation != AnimationReady)
            {
                mORecord.Animation = AnimationWalk;
                mORecord.Frame = 0;
            }
        }

        // The body moves; what it ran into is answered here.
        private void fStep(ICritterHost pIHost)
        {
            int liAnimation = mORecord.Animation;
            if (liAnimation == AnimationWalk)
            {
                // Walk frames cycle 0 to 3, one per update.
                mORecord.Frame = (mORecord.Frame + 1) % WalkFrames;
            }
            // In the ready stance the facing stays on the foe while the body moves along its own
            // heading.
            if (liAnimation != AnimationReady)
            {
                fFace(mORecord.FineHeading);
            }
            StepResult lOStep = pIHost.RunMotion();
            // Drowning is reported to the host and starts a death not credited to the player.
            if (lOStep.Drowned)
            {
                pIHost.OnDrowned();
                fStartDeath(pIHost, false);
                return;
            }
            if (lOStep.HitClosedDoor)
            {
                fMeetDoor(pIHost, lOStep.HitObjectIndex);
            }
            else if (lOStep.Collided && !lOStep.HeadingDeflected)
            {
                mORecord.Blocked = true;
                fReleasePath();
            }
        }

        /// <summary>
        /// A closed door in the way: a friendly creature opens it; a hostile one now and then
        /// gives up, else opens it, picks its lock or bashes it.
        /// </summary>
        private void fMeetDoor(ICritterHost pIHost, int piDoor)
        {
            UWRulesCritter.DoorRules lORules = fRules.Door;
            // A hostile creature gives up one time in TryChance and counts as blocked.
            if (mORecord.Attitude == HostileAttitude && fOneIn(lORules.TryChance))
            {
                mORecord.Blocked = true;
                fReleasePath();
                return;
            }
            if (pIHost.UseDoor(piDoor))
            {
                return;
            }
            mORecord.Blocked = true;
            // A creature that cannot use the door picks the lock, except one time in
            // LockpickChance, when it has door skill; otherwise it bashes one time in BashChance
            // with its first attack's rolled damage.
            if (mOStats.DoorSkill > 0 && !fOneIn(lORules.LockpickChance))
            {
                pIHost.PickDoor(piDoor, mOStats.DoorSkill);
            }
            else if (fOneIn(lORules.BashChance))
            {
                pIHost.BashDoor(piDoor, UWCritterCombat.RollDamage(mOStats.AttackDamage(0)));
            }
        }

        // ---- helpers ----

        private void fSetGoal(int piGoal, int piGTarg)
        {
            int liOld = mORecord.Goal;
            // Setting the same goal and target does nothing, so the path and MadeStand survive.
            if (liOld == piGoal && mORecord.GTarg == piGTarg)
            {
                return;
            }
            // The path is freed before the record takes the new goal, since it was found for the
            // old target.
            fReleasePath();
            mORecord.SetNewGoal(piGoal, piGTarg);
            if (piGoal != GoalAttack)
            {
                mORecord.MadeStand = false;
            }
            GoalChanged?.Invoke(liOld, piGoal, piGTarg);
        }

        // Back to the goal kept in reserve when it needs no target, else to piDefault.
        private void fResume(int piDefault)
        {
            int liBackup = mORecord.BackupGoal;
            // Only reserve goals that need no target are resumed; any other falls to the given
            // default, and the target is cleared either way.
            bool lbTargetless = liBackup == GoalStand || liBackup == GoalWander || liBackup == GoalStandBy || liBackup == GoalKeepHome;
            fSetGoal(lbTargetless ? liBackup : piDefault, 0);
        }

        private void fShow(int piAnimation)
        {
            // The frame resets only on a change, so repeated calls do not restart the animation.
            if (mORecord.Animation != piAnimation)
            {
                mORecord.Animation = piAnimation;
                mORecord.Frame = 0;
            }
        }

        private void fFace(int piHeading)
        {
            // Only the facing changes; the heading that moves the body is set by fWalk.
            mORecord.FullFacing = piHeading & 0xFF;
        }

        // A heading bends away from the player within a reach of eighths.
        private int fAvoid(int piHeading, in CritterTarget pOPlayer, int piEighths)
        {
            if (!pOPlayer.Exists || fDistance2(pOPlayer.X, pOPlayer.Y) >= piEighths * piEighths)
            {
                return piHeading;
            }
            // Within a quarter turn on one side of the player's direction the heading turns 32
            // further away, within a quarter on the other side 32 the other way: heading 10 with
            // the player at 0 becomes 42.
            int liTurn = (piHeading - fHeadingTo(pOPlayer.X, pOPlayer.Y)) & 0xFF;
            if (liTurn < 64)
            {
                return (piHeading + AvoidTurn) & 0xFF;
            }
            return liTurn > 192 ? (piHeading - AvoidTurn) & 0xFF : piHeading;
        }

        // The pitch of a shot at a target: the rise over the distance, steeper for a slow missile.
        private int fPitchTo(in CritterTarget pOTarget, int piVelocity)
        {
            // Distance in eighths, at least 1 so the division below cannot fail.
            int liDistance = Math.Max(1, (int)Math.Sqrt(fDistance2(pOTarget.X, pOTarget.Y)));
            int liRise = (pOTarget.ZPos + pOTarget.ObjectHeight / 2) - (mORecord.ZPos + miHeight / 2);
            // Distance 40, rise 8 and velocity 10 give 16 + 8 / 40 + 40 / 10 = 20, clamped into
            // the pitch field.
            int liLob = piVelocity > 0 ? liDistance / piVelocity : 0;
            return Math.Clamp(LevelPitch + liRise / liDistance + liLob, 0, UWNpcRecordCodec.PitchMask);
        }

        private int fHeadingTo(int piX, int piY)
        {
            return fHeadingOf(piX - mORecord.X, piY - mORecord.Y);
        }

        private int fHeadingFrom(int piX, int piY)
        {
            return fHeadingOf(mORecord.X - piX, mORecord.Y - piY);
        }

        private int fDistance2(int piX, int piY)
        {
            return fSquare(piX - mORecord.X, piY - mORecord.Y);
        }

        private static int fSquare(int piDX, int piDY)
        {
            return piDX * piDX + piDY * piDY;
        }

        // The heading byte of an offset: 0 along +y, 64 along +x (UWHeadings' direction).
        private static int fHeadingOf(int piDX, int piDY)
        {
            if (piDX == 0 && piDY == 0)
            {
                return 0;
            }
            // Atan2 of (x, y) gives 0 along +y; the offset (1, 0) gives 64, (0, -1) gives 128 and
            // (-1, 0) gives -64, masked to 192.
            return (int)Math.Round(Math.Atan2(piDX, piDY) * 128.0 / Math.PI) & 0xFF;
        }
    }
}
