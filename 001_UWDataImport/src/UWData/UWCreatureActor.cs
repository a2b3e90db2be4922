/*
 * Runs one level NPC as a live creature. The constructor wraps the NPC in a UWCritterRecord and a
 * UWCritterBrain, and RunDueUpdates drives the brain once per due clock slot. The brain calls back
 * through the ICritterHost members for motion, paths, doors, blows, missiles, spells, music and
 * death. Those members send world effects to the creature world or IUWWorld and visible effects to
 * the view. The record is the state they all share. The death state moves from its zero value to
 * Dying in fCommitDeath and then to Removed in OnDeathFinished. Route queries must call
 * fPrepareRoute first so the cached route and traverse are set for this creature.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
	public sealed class UWCreatureActor : global::UWDataImport.UWData.ICritterHost, global::UWDataImport.UWData.IUWAttackDefender
	{
		public const bool FollowerLandsWhereItCanStand = true;

		public const bool UnpushableNpcsApplied = true;

		public static readonly int[] UnpushableNpcs = new int[1] { 23 };

		/// <summary>
		/// IsAggressive compares the record's attitude with this value.
		/// </summary>
		private const int HostileAttitude = 0;

		private const int WanderGoal = 2;

		private const int GoalWithdraw = 6;

		private const int GoalParalysed = 7;

		/// <summary>
		/// Masterlist index 1 is the player, not an object. fGetObject snapshots the player for it,
		/// and TakeBlow's trace names the player for it.
		/// </summary>
		private const int PlayerIndex = 1;

		/// <summary>
		/// Caps how many brain updates one RunDueUpdates call can run, so a creature far behind the
		/// clock catches up over several calls.
		/// </summary>
		private const int MaxUpdatesPerFrame = 8;

		/// <summary>
		/// GetOwnSize uses this radius and the height below when the common object properties have
		/// no entry for the NPC's ID.
		/// </summary>
		private const int FallbackCritterRadius = 2;

		private const int FallbackCritterHeight = 32;

		/// <summary>
		/// Ammunition index i maps to object id 16 + i. fMissileVelocities reads 16 ids starting
		/// here, and OnMissileLaunched adds the same base.
		/// </summary>
		private const int FirstAmmunitionObjectId = 16;

		private const int AmbushPathRange = 0;

		private readonly ICreatureWorld mIWorld;

		private readonly ICreatureView mIView;

		private readonly ICritterServices mIServices;

		private readonly UWHealth mOHealth;

		private readonly UWObjectClassProperties.Critter mOStats;

		/// <summary>
		/// Every read of mOStats is behind this flag. When it is false, the derived values fall
		/// back to zero, false or the land motion kind.
		/// </summary>
		private readonly bool mbHasStats;

		private readonly bool mbFlying;

		private readonly bool mbSwimming;

		private readonly UWNpc mONpc;

		/// <summary>
		/// The working copy that the brain and UWCreatureMotion change. RefreshFromData copies NPC
		/// values into it when they differ.
		/// </summary>
		private readonly UWCritterRecord mORecord;

		private readonly UWCritterBrain mOBrain;

		/// <summary>
		/// The NPC's position in the level masterlist, fixed at construction. It is 0 with no level
		/// or no source NPC, and Math.Max turns IndexOf's -1 into 0.
		/// </summary>
		private readonly int miIndex;

		/// <summary>
		/// Reset to default at the start of each RunMotion, so it holds only the most recent step's
		/// flags.
		/// </summary>
		private StepResult mOLastStep;

		private UWCreatureDeathState meDeath;

		/// <summary>
		/// Kept in the range 0..2 from brain animations or swing callbacks.
		/// </summary>
		private int miAttackIndex;

		private int miShotsFired;

		/// <summary>
		/// The spawn coordinates are captured once, after the record exists. HasMoved compares
		/// against them.
		/// </summary>
		private readonly int miSpawnTileX;

		private readonly int miSpawnTileY;

		private readonly int miSpawnFineX;

		private readonly int miSpawnFineY;

		private readonly int miSpawnZPos;

		/// <summary>
		/// Set by fPrepareRoute. They are valid only after it has returned true.
		/// </summary>
		private UWTileRoute mORoute;

		private UWTileTraverse mOTraverse;

		public bool IsLoadedDying { get; }

		public int Index => miIndex;

		public UWCritterRecord Record => mORecord;

		public UWNpc Npc => mONpc;

		public UWCritterBrain Brain => mOBrain;

		public ICreatureView View => mIView;

		public UWObjectClassProperties.Critter Stats => mOStats;

		public bool HasStats => mbHasStats;

		public bool IsFlying => mbFlying;

		public bool IsSwimming => mbSwimming;

		public bool IsRemoved => meDeath == UWCreatureDeathState.Removed;

		/// <summary>
		/// Same as IsInTileList. A Dying creature still takes blows; only Removed stops them.
		/// </summary>
		public bool TakesBlows => IsInTileList;

		public bool IsInTileList => !IsRemoved;

		public UWCreatureDeathState DeathState => meDeath;

		public StepResult LastStep => mOLastStep;

		public int ShotsFired => miShotsFired;

		public int AttackIndex => miAttackIndex;

		public bool IsAggressive => mORecord.Attitude == HostileAttitude;

		public int Attitude => mORecord.Attitude;

		public int Goal => mORecord.Goal;

		public bool IsAttitudeLocked => mORecord.AttitudeLocked;

		public bool IsTybal => mORecord.WhoAmI == 231;

		/// <summary>
		/// True in both Dying and Removed.
		/// </summary>
		public bool IsDead => meDeath != UWCreatureDeathState.Living;

		public int TravelRange
		{
			get
			{
				if (!mbHasStats)
				{
					return 0;
				}
				return mOStats.TravelRange;
			}
		}

		public bool IsAlly => mORecord.IsAlly;

		public int TableVitality
		{
			get
			{
				if (!mbHasStats)
				{
					return 0;
				}
				return mOStats.Vitality;
			}
		}

		public bool WearsWeaponOnCriticalFailure
		{
			get
			{
				if (!mbHasStats)
				{
					return false;
				}
				return UWEquipmentWear.WearsWeaponOnCriticalFailure(mOStats);
			}
		}

		/// <summary>
		/// True as soon as any one of tile, fine position or z differs from the spawn snapshot.
		/// </summary>
		public bool HasMoved
		{
			get
			{
				if (mORecord.TileX == miSpawnTileX && mORecord.TileY == miSpawnTileY && mORecord.FineX == miSpawnFineX && mORecord.FineY == miSpawnFineY)
				{
					return mORecord.ZPos != miSpawnZPos;
				}
				return true;
			}
		}

		/// <summary>
		/// The order matters here. The record must exist before the index, brain and spawn
		/// snapshot, and health must be bound before a loaded-dying creature is committed to death.
		/// </summary>
		public UWCreatureActor(UWNpc pONpc, UWObjectClassProperties.Critter pOStats, bool pbHasStats, ICreatureWorld pIWorld, ICreatureView pIView, UWHealth pOHealth, ICritterServices pIServices)
		{
			mOStats = pOStats;
			mbHasStats = pbHasStats;
			mIWorld = pIWorld;
			mIView = pIView;
			mOHealth = pOHealth;
			mIServices = pIServices;
			mbFlying = pbHasStats && pOStats.IsFlier;
			mbSwimming = pbHasStats && pOStats.IsSwimmer;
			UWNpc uWNpc = pONpc;
			// Without a source NPC a fresh one is made, so mONpc and the record are never null.
			// miIndex then stays 0.
			if (pONpc == null)
			{
				uWNpc = new UWNpc((ushort)(pbHasStats ? 64 : 0));
			}
			mONpc = uWNpc;
			mORecord = new UWCritterRecord(mONpc);
			mORecord.HasPath = false;
			UWLevel uWLevel = fLevel();
			miIndex = ((uWLevel == null || pONpc == null) ? 0 : Math.Max(0, uWLevel.Masterlist.IndexOf(pONpc)));
			// The brain's height comes from common object properties through the world's data, or
			// the 32 fallback when there is no world.
			GetOwnSize(out var _, out var liHeight);
			mOBrain = new UWCritterBrain(mORecord, pOStats, miIndex, pIServices, liHeight, fMissileVelocities());
			mOBrain.GoalChanged += fOnGoalChanged;
			miSpawnTileX = mORecord.TileX;
			miSpawnTileY = mORecord.TileY;
			miSpawnFineX = mORecord.FineX;
			miSpawnFineY = mORecord.FineY;
			miSpawnZPos = mORecord.ZPos;
			// A loaded NPC with 0 hit points and animation 12 is already dying. It goes straight
			// to the Dying state and its view is marked destroyed.
			IsLoadedDying = pONpc != null && mORecord.HitPoints == 0 && mORecord.Animation == 12;
			if (mOHealth != null)
			{
				mOHealth.KeepHitPointsIn(mORecord);
			}
			if (IsLoadedDying)
			{
				fCommitDeath("loaded dying");
			}
		}

		/// <summary>
		/// Returns -1 for a dead creature without touching attitude. Otherwise it lowers the
		/// attitude by the theft rule and returns the new value.
		/// </summary>
		public int Anger()
		{
			if (IsDead)
			{
				return -1;
			}
			mORecord.Attitude = UWCritterRules.LowerAttitudeForTheft(mORecord.Attitude);
			fTrace("angered: attitude {0}", mORecord.Attitude);
			return mORecord.Attitude;
		}

		/// <summary>
		/// Only fields that differ are written. Hit points are copied only when the NPC's are
		/// positive, so a zero in the NPC data cannot zero a live record.
		/// </summary>
		public void RefreshFromData()
		{
			if (mORecord.Attitude != mONpc.NPCAttitude)
			{
				mORecord.Attitude = mONpc.NPCAttitude;
			}
			if (mORecord.Goal != mONpc.NPCGoal)
			{
				mORecord.Goal = mONpc.NPCGoal;
			}
			if (mORecord.GTarg != mONpc.NPCGTarg)
			{
				mORecord.GTarg = mONpc.NPCGTarg;
			}
			if (mORecord.IsAlly != mONpc.NPCIsAlly)
			{
				mORecord.IsAlly = mONpc.NPCIsAlly;
			}
			if (mONpc.HitPoints > 0 && mORecord.HitPoints != mONpc.HitPoints)
			{
				mORecord.HitPoints = mONpc.HitPoints;
			}
			fTrace("refreshed from data: goal {0} gtarg {1} attitude {2}", mORecord.Goal, mORecord.GTarg, mORecord.Attitude);
		}

		/// <summary>
		/// Each pass runs one brain update while the record's due slot is due. Animations 1 to 3
		/// become attack indices 0 to 2; for example, animation 2 gives attack 1.
		/// </summary>
		public void RunDueUpdates(UWCritterClock pOClock)
		{
			if (IsRemoved || pOClock == null)
			{
				return;
			}
			for (int i = 0; i < MaxUpdatesPerFrame && pOClock.IsDue(mORecord.DueSlot); i++)
			{
				int dueSlot = mORecord.DueSlot;
				UWCritterBrain.Motion motion = mOBrain.Update(this);
				if (!motion.Culled && motion.Animation >= 1 && motion.Animation <= 3)
				{
					miAttackIndex = motion.Animation - 1;
				}
				mIView.ShowMotion(motion);
				// Once the motion says the creature was removed, no further updates run for it.
				if (motion.Removed)
				{
					break;
				}
				// The slot advances only when the brain left it unchanged and the motion was not
				// culled. A culled motion keeps the slot due, so the loop may repeat it up to the
				// cap.
				if (mORecord.DueSlot == dueSlot && !motion.Culled)
				{
					mORecord.DueSlot = UWCritterClock.NextSlot(dueSlot);
				}
			}
		}

		/// <summary>
		/// Called by the brain to move the creature one step. With no world or motion engine it
		/// returns an empty step.
		/// </summary>
		StepResult global::UWDataImport.UWData.ICritterHost.RunMotion()
		{
			mOLastStep = default(StepResult);
			if (IsRemoved || mIWorld == null)
			{
				return mOLastStep;
			}
			UWCreatureMotion motion = mIWorld.Motion;
			if (motion == null)
			{
				return mOLastStep;
			}
			// Read before Step because Step may change it. PlaceBody is given the pre-step
			// interval.
			int interval = mORecord.Interval;
			mOLastStep = motion.Step(mORecord, miIndex, fMotionKind());
			// The step reports a static-object index. It is turned into a masterlist index here,
			// or 0 when the object is not found.
			if (mOLastStep.HitObject && mIWorld.TryGetStaticObject(mOLastStep.HitObjectIndex, out var lOObject))
			{
				mOLastStep.HitObjectIndex = ((lOObject != null) ? fIndexOf(lOObject) : 0);
			}
			// Keeps the world's tile lists in sync with the record's new tile.
			if (mOLastStep.TileChanged)
			{
				mIWorld.MoveObjectData(mONpc, mORecord.TileX, mORecord.TileY);
			}
			if (mOLastStep.LavaBurn)
			{
				fDamage(mIView.DamageTarget, UWBlow.Lava());
			}
			if (mOLastStep.Collided)
			{
				// The trace names either a closed door or the hit object's index, with nothing for
				// the door when the object case applies.
				object lOCollidedWith = ((!mOLastStep.HitClosedDoor) ? (mOLastStep.HitObject ? (" with object " + mOLastStep.HitObjectIndex) : "") : ", closed door");
				string lsDeflected = (mOLastStep.HeadingDeflected ? (", deflected to " + mORecord.FineHeading) : "");
				string lsStuck = (mOLastStep.Stuck ? ", stuck" : "");
				string lsDrowned = (mOLastStep.Drowned ? ", drowned" : "");
				string lsCeiling = (mOLastStep.TouchedCeiling ? ", ceiling" : "");
				fTrace("step: collided{0}{1}{2}{3}{4}", lOCollidedWith, lsDeflected, lsStuck, lsDrowned, lsCeiling);
			}
			mIView.PlaceBody(interval);
			return mOLastStep;
		}

		private UWCreatureMotion.Kind fMotionKind()
		{
			if (!mbHasStats)
			{
				return UWCreatureMotion.Kind.Land;
			}
			return UWCreatureMotion.KindOf(mOStats);
		}

		/// <summary>
		/// Floor heights are stored 16 to a level. For example, a FloorHeight of 96 gives floor
		/// level 6, and 0 is returned off the map.
		/// </summary>
		int global::UWDataImport.UWData.ICritterHost.FloorLevelAt(int piTileX, int piTileY)
		{
			UWTile uWTile = fGetTileAt(piTileX, piTileY);
			if (uWTile == null)
			{
				return 0;
			}
			return uWTile.FloorHeight >> 4;
		}

		bool global::UWDataImport.UWData.ICritterHost.IsMagicBlockedAt(int piTileX, int piTileY)
		{
			IUWWorld world = World;
			if (world != null)
			{
				return UWEndgameRules.IsAntiMagicTile(world.Level, new UWTilePos(piTileX, piTileY));
			}
			return false;
		}

		/// <summary>
		/// Counts levels from 1, so 0 means there is no world.
		/// </summary>
		int global::UWDataImport.UWData.ICritterHost.DungeonLevel
		{
			get
			{
				if (World != null)
				{
					return World.LevelIndex + 1;
				}
				return 0;
			}
		}

		bool global::UWDataImport.UWData.ICritterHost.TybalOrbStands
		{
			get
			{
				if (World != null)
				{
					return UWTybalOrbRules.OrbStands(World.LevelIndex);
				}
				return false;
			}
		}

		CritterTarget global::UWDataImport.UWData.ICritterHost.GetObject(int piIndex)
		{
			return fGetObject(piIndex);
		}

		/// <summary>
		/// Index 1 reads a player snapshot from the world. Every other index goes through
		/// fSnapshotObject.
		/// </summary>
		private CritterTarget fGetObject(int piIndex)
		{
			if (piIndex == PlayerIndex)
			{
				if (mIWorld == null)
				{
					return default(CritterTarget);
				}
				return mIWorld.SnapshotPlayer();
			}
			return fSnapshotObject(piIndex);
		}

		/// <summary>
		/// Without a world the view tile is a fixed negative position.
		/// </summary>
		UWTilePos global::UWDataImport.UWData.ICritterHost.ViewTile
		{
			get
			{
				if (mIWorld == null)
				{
					return new UWTilePos(-100, -100);
				}
				return mIWorld.ViewTile;
			}
		}

		/// <summary>
		/// With no world, fObjectAt returns null, so the later mIWorld.ActorOf call is only reached
		/// when a world exists.
		/// </summary>
		private CritterTarget fSnapshotObject(int piIndex)
		{
			CritterTarget result = default(CritterTarget);
			UWObject uWObject = fObjectAt(piIndex);
			if (uWObject == null)
			{
				return result;
			}
			// Creatures with an actor are read from their live record, and a dead one reports 0
			// hit points.
			UWCreatureActor uWCreatureActor = mIWorld.ActorOf(uWObject);
			if (uWCreatureActor != null)
			{
				UWCritterRecord record = uWCreatureActor.mORecord;
				result.Exists = !uWCreatureActor.IsRemoved;
				result.Index = piIndex;
				result.IsCreature = true;
				result.ItemId = record.ItemId;
				result.X = record.X;
				result.Y = record.Y;
				result.ZPos = record.ZPos;
				result.TileX = record.TileX;
				result.TileY = record.TileY;
				result.FacingEighth = record.FacingEighth;
				result.HitPoints = (uWCreatureActor.IsDead ? 0 : record.HitPoints);
				result.Goal = record.Goal;
				result.IsAlly = record.IsAlly;
				uWCreatureActor.GetOwnSize(out var _, out var liHeight);
				result.ObjectHeight = liHeight;
				if (uWCreatureActor.mbHasStats)
				{
					result.Loudness = uWCreatureActor.mOStats.LoudnessAsTarget;
					result.Visibility = uWCreatureActor.mOStats.VisibilityAsTarget;
					result.Kind = uWCreatureActor.mOStats.GeneralType;
				}
				return result;
			}
			// Other objects are read from raw object fields. For example, tile X 5 with XPos 3
			// gives X = 5 * 8 + 3 = 43.
			result.Exists = true;
			result.Index = piIndex;
			// The low 9 bits of ID give the item id. The low 7 bits of ZPos and the low 3 bits of
			// Heading are kept the same way below.
			result.ItemId = uWObject.ID & 0x1FF;
			result.IsCreature = UWObjectIds.IsCreature(uWObject.ID);
			result.TileX = uWObject.TileX;
			result.TileY = uWObject.TileY;
			result.X = (uWObject.TileX << 3) + (uWObject.XPos & 7);
			result.Y = (uWObject.TileY << 3) + (uWObject.YPos & 7);
			result.ZPos = uWObject.ZPos & 0x7F;
			result.FacingEighth = uWObject.Heading & 7;
			result.HitPoints = 0;
			return result;
		}

		/// <summary>
		/// Index 0 or below, or past the end of the masterlist, gives null.
		/// </summary>
		private UWObject fObjectAt(int piIndex)
		{
			UWLevel uWLevel = fLevel();
			if (uWLevel == null || piIndex <= 0)
			{
				return null;
			}
			List<UWObject> masterlist = uWLevel.Masterlist;
			if (masterlist == null || piIndex >= masterlist.Count)
			{
				return null;
			}
			return masterlist[piIndex];
		}

		/// <summary>
		/// Returns 0 for a null object, no level, or an object missing from the masterlist.
		/// </summary>
		private int fIndexOf(UWObject pOObject)
		{
			UWLevel uWLevel = fLevel();
			if (pOObject == null || uWLevel == null)
			{
				return 0;
			}
			int liIndex = uWLevel.Masterlist.IndexOf(pOObject);
			if (liIndex >= 0)
			{
				return liIndex;
			}
			return 0;
		}

		bool global::UWDataImport.UWData.ICritterHost.HasLineOfSight(int piX0, int piY0, int piZ0, int piX1, int piY1, int piZ1)
		{
			return fHasLineOfSight(piX0, piY0, piZ0, piX1, piY1, piZ1);
		}

		private bool fHasLineOfSight(int piX0, int piY0, int piZ0, int piX1, int piY1, int piZ1)
		{
			UWLevel uWLevel = fLevel();
			if (uWLevel == null)
			{
				return false;
			}
			return UWTilePath.TestBetweenPoints(uWLevel.TileData, piX0, piY0, piZ0, piX1, piY1, piZ1);
		}

		/// <summary>
		/// The start height is the tile's floor level, or the record's FloorLevel when the tile is
		/// missing. Only a line result of 1 counts as clear.
		/// </summary>
		bool global::UWDataImport.UWData.ICritterHost.IsStraightLineClear(int piToTileX, int piToTileY)
		{
			if (!fPrepareRoute())
			{
				return false;
			}
			UWTile uWTile = fGetTileAt(mORecord.TileX, mORecord.TileY);
			int liStartHeight = ((uWTile != null) ? (uWTile.FloorHeight >> 4) : mORecord.FloorLevel);
			int liLineResult = mORoute.StraightLine(mORecord.TileX, mORecord.TileY, piToTileX, piToTileY, liStartHeight, mOTraverse.Triple);
			return liLineResult == 1;
		}

		/// <summary>
		/// Configures the shared traverse for this creature's motion kind, its height and bit 0x20
		/// of stats row byte 10. It must run before every use of mORoute or mOTraverse.
		/// </summary>
		private bool fPrepareRoute()
		{
			UWTileTraverse uWTileTraverse = ((mIWorld != null) ? mIWorld.Traverse : null);
			if (uWTileTraverse == null)
			{
				return false;
			}
			mORoute = mIWorld.Route;
			mOTraverse = uWTileTraverse;
			GetOwnSize(out var _, out var liHeight);
			mOTraverse.SetCreature(fMotionKind(), liHeight, mbHasStats && (mOStats.RowByte(10) & 0x20) != 0);
			return true;
		}

		/// <summary>
		/// The output lists are cleared first, so every false return leaves them empty. A route of
		/// fewer than 2 tiles holds no step beyond the start, so it is rejected.
		/// </summary>
		bool global::UWDataImport.UWData.ICritterHost.TryFindPath(int piFromX, int piFromY, int piFromHeight, int piToTileX, int piToTileY, int piToHeight, int piRangeBudget, List<UWTilePos> pOSquares, List<bool> pOJumps)
		{
			pOSquares.Clear();
			pOJumps.Clear();
			if (!fPrepareRoute())
			{
				return false;
			}
			if (!mORoute.FindPath(piFromX, piFromY, piFromHeight, piToTileX, piToTileY, piToHeight, piRangeBudget, mOTraverse.Triple))
			{
				return false;
			}
			if (mORoute.Tiles.Count < 2)
			{
				return false;
			}
			pOSquares.AddRange(mORoute.Tiles);
			pOJumps.AddRange(mORoute.Jumps);
			return true;
		}

		/// <summary>
		/// With the landing rule on, a solid tile is refused. So is a tile whose water state does
		/// not match a non-flier's swimming; for example, a swimmer cannot be put on a dry floor.
		/// </summary>
		bool global::UWDataImport.UWData.ICritterHost.Teleport(int piTileX, int piTileY)
		{
			UWTile uWTile = fGetTileAt(piTileX, piTileY);
			if (uWTile == null)
			{
				return false;
			}
			if (mIServices.Rules.Deviations.FollowerLandsWhereItCanStand)
			{
				if (uWTile.TileType == TileTypes.SOLID_SOLID)
				{
					return false;
				}
				if (!mbFlying && mbSwimming != fIsWater(uWTile))
				{
					return false;
				}
			}
			// Lands at fine 4/4 on the floor. For example, FloorHeight 96 gives level 6 and z 48.
			fRelocate(piTileX, piTileY, 4, 4, (uWTile.FloorHeight >> 4) << 3);
			fTrace("teleported to {0}/{1}", piTileX, piTileY);
			return true;
		}

		/// <summary>
		/// With the deviation on, a positive WhoAmI listed in the story's UnpushableNpcs is refused
		/// a push. Everything else, including a null rules object, takes pushes.
		/// </summary>
		public static bool TakesPush(UWRules pORules, int piWhoAmI)
		{
			if (pORules != null && pORules.Deviations.UnpushableNpcs && piWhoAmI > 0)
			{
				return Array.IndexOf(pORules.Story.UnpushableNpcs, piWhoAmI) < 0;
			}
			return true;
		}

		/// <summary>
		/// Writes the new position into the record, moves the object in the world's tile lists,
		/// then snaps the view body to it.
		/// </summary>
		private void fRelocate(int piTileX, int piTileY, int piFineX, int piFineY, int piZPos)
		{
			mORecord.TileX = piTileX;
			mORecord.TileY = piTileY;
			mORecord.FineX = piFineX;
			mORecord.FineY = piFineY;
			mORecord.ZPos = piZPos;
			if (mIWorld != null)
			{
				mIWorld.MoveObjectData(mONpc, piTileX, piTileY);
			}
			mIView.SetBodyNow();
		}

		private IUWDoor fDoorAt(int piDoorIndex)
		{
			UWObject uWObject = fObjectAt(piDoorIndex);
			IUWDoors iUWDoors = ((uWObject != null && World != null) ? World.Doors : null);
			if (iUWDoors == null)
			{
				return null;
			}
			return iUWDoors.Find(uWObject);
		}

		/// <summary>
		/// An open door counts as success with no action. A closed door is toggled only when the
		/// door rules give Toggle for its spike and lock state, and the result is whether it ended
		/// up open.
		/// </summary>
		bool global::UWDataImport.UWData.ICritterHost.UseDoor(int piDoorIndex)
		{
			IUWDoor iUWDoor = fDoorAt(piDoorIndex);
			if (iUWDoor == null)
			{
				return false;
			}
			if (!iUWDoor.IsClosed)
			{
				return true;
			}
			bool lbSpiked = iUWDoor.Data != null && UWObjectMechanics.IsDoorSpiked(iUWDoor.Data);
			if (UWDoorRules.Use(true, lbSpiked, iUWDoor.LockState.IsLocked, false, false) != UWDoorRules.UseOutcome.Toggle)
			{
				return false;
			}
			iUWDoor.Toggle(UWTrapRules.Setter.Creature);
			fTrace("opened door {0}", piDoorIndex);
			return !iUWDoor.IsClosed;
		}

		/// <summary>
		/// Only locked doors are tried. The creature's skill is passed negated, and the outcome is
		/// only traced.
		/// </summary>
		void global::UWDataImport.UWData.ICritterHost.PickDoor(int piDoorIndex, int piSkill)
		{
			IUWDoor iUWDoor = fDoorAt(piDoorIndex);
			if (iUWDoor != null && iUWDoor.LockState.IsLocked)
			{
				bool lbUnlocked = UWLockRules.Unlock(iUWDoor.LockState, null, null, !iUWDoor.IsClosed, -piSkill, null) == UWLockRules.Outcome.Unlocked;
				fTrace("picks door {0}: {1}", piDoorIndex, lbUnlocked ? "unlocked" : "failed");
			}
		}

		/// <summary>
		/// Contacts whose kind is the zero value are skipped. The display gets the damage shifted
		/// left by 2 (3 becomes 12), while the world damage uses the raw value.
		/// </summary>
		void global::UWDataImport.UWData.ICritterHost.BashDoor(int piDoorIndex, int piDamage)
		{
			UWObject lOObject = fObjectAt(piDoorIndex);
			if (lOObject != null && mIWorld != null)
			{
				UWMeleeContact lOContact = mIWorld.DoorContact(lOObject);
				if (lOContact.Kind != 0)
				{
					fTrace("bashes door {0} for {1}", piDoorIndex, piDamage);
					mIWorld.ShowDoorBashed(in lOContact, piDamage << 2);
					fDamage(lOContact.Target, UWBlow.CreatureBlow(piDamage, miIndex));
				}
			}
		}

		/// <summary>
		/// One velocity per ammunition id from 16 to 31. Every entry is 15 when no object
		/// properties are loaded.
		/// </summary>
		private int[] fMissileVelocities()
		{
			int[] laVelocities = new int[16];
			DataImport dataImport = fData();
			for (int i = 0; i < laVelocities.Length; i++)
			{
				laVelocities[i] = ((dataImport == null || dataImport.ObjectProperties == null) ? 15 : dataImport.ObjectProperties.GetRangedSpeed(FirstAmmunitionObjectId + i));
			}
			return laVelocities;
		}

		void global::UWDataImport.UWData.ICritterHost.OnSwingStarted(int piAttack)
		{
			miAttackIndex = Math.Clamp(piAttack, 0, 2);
			fEvent("swing {0} started", piAttack);
		}

		/// <summary>
		/// Looks up whatever is in reach from the world and dispatches on its kind. The default
		/// branch covers contacts that are not an object, player, creature or nothing.
		/// </summary>
		void global::UWDataImport.UWData.ICritterHost.OnBlow(int piTargetIndex, int piAttack, int piCharge, int piSwingType, int piFlank)
		{
			miAttackIndex = Math.Clamp(piAttack, 0, 2);
			UWMeleeContact uWMeleeContact = ((mIWorld != null) ? mIWorld.FindMeleeDefender(this) : UWMeleeContact.Nothing);
			switch (uWMeleeContact.Kind)
			{
			case UWMeleeContactKind.Object:
				fStrikeObject(in uWMeleeContact, piAttack, piCharge, piFlank);
				break;
			case UWMeleeContactKind.Nothing:
				fEvent("blow {0}: nothing in reach", piAttack);
				mIView.PlayMissSound();
				break;
			case UWMeleeContactKind.Player:
				fStrikePlayer(piAttack, piCharge, piFlank);
				break;
			case UWMeleeContactKind.Creature:
				fStrikeCreature(uWMeleeContact.Creature, piAttack, piCharge, piFlank);
				break;
			default:
				fEvent("blow {0}: hits the world at {1}", piAttack, uWMeleeContact.Name);
				mIWorld.ShowBlowOnWorld(this, in uWMeleeContact);
				mIView.PlayMissSound();
				break;
			}
		}

		/// <summary>
		/// Resolves against the generic object defender. Damage is applied only when the contact
		/// takes blows; otherwise only the effect is shown.
		/// </summary>
		private void fStrikeObject(in UWMeleeContact pOContact, int piAttack, int piCharge, int piFlank)
		{
			UWAttackerStats lOAttacker = fGetAttacker(piAttack, piCharge, piFlank);
			UWAttackOutcome uWAttackOutcome = UWAttackResolution.Resolve(in lOAttacker, UWAttackResolution.ObjectDefender, -1);
			fEvent("blow {0}: hits {1} for {2}", piAttack, pOContact.Name ?? "an object", uWAttackOutcome.Rolled);
			mIWorld.ShowBlowOnObject(this, in pOContact, uWAttackOutcome.HitVolume);
			if (pOContact.TakesBlows)
			{
				fDamage(pOContact.Target, uWAttackOutcome.Blow);
			}
		}

		private UWAttackerStats fGetAttacker(int piAttack, int piCharge, int piFlank)
		{
			return UWAttackerStats.Creature(mOStats, mbHasStats, piAttack, mbHasStats && mORecord.IsStrong, miIndex, piCharge, piFlank);
		}

		/// <summary>
		/// The attacker's body runs from the record's z up by piOwnHeight, and the defender from
		/// feet to top. These feed the hit resolution along with the strength flag.
		/// </summary>
		private UWAttackOutcome fStrikeBody(int piAttack, int piCharge, int piFlank, int piOwnHeight, IUWAttackDefender pIDefender, int piDefenderFeet, int piDefenderTop, out UWAttackerStats pOAttacker)
		{
			return UWAttackResolution.CreatureBlow(mOStats, mbHasStats, piAttack, mbHasStats && mORecord.IsStrong, miIndex, piCharge, piFlank, mORecord.ZPos, piOwnHeight, pIDefender, piDefenderFeet, piDefenderTop, out pOAttacker);
		}

		/// <summary>
		/// Returns quietly when the world has no player defender. A miss still passes the outcome's
		/// blow to fDamage, but only a hit can poison.
		/// </summary>
		private void fStrikePlayer(int piAttack, int piCharge, int piFlank)
		{
			if (!mIWorld.TryGetPlayerAsDefender(out var lIDefender, out var liFeet, out var liTop))
			{
				return;
			}
			GetOwnSize(out var _, out var liHeight);
			UWAttackOutcome uWAttackOutcome = fStrikeBody(piAttack, piCharge, piFlank, liHeight, lIDefender, liFeet, liFeet + liTop, out var lOAttacker);
			int part = uWAttackOutcome.Part;
			if (!uWAttackOutcome.Hit)
			{
				fEvent("blow {0} {1} (score {2} + flank {3} vs defence {4})", piAttack, (uWAttackOutcome.Result == UWSkillCheck.ResultEnum.CriticalFailure) ? "missed badly" : "missed", lOAttacker.Score, piFlank, lIDefender.Defence);
				mIWorld.ShowBlowOnPlayer(in uWAttackOutcome);
				fDamage(UWDamageTarget.ThePlayer, uWAttackOutcome.Blow);
				return;
			}
			mIWorld.ShowBlowOnPlayer(in uWAttackOutcome);
			fEvent("blow {0} {1} part {2} for {3} before the armour (charge {4}, flank {5})", piAttack, uWAttackOutcome.Critical ? "critical" : "hit", part, uWAttackOutcome.Rolled, piCharge, piFlank);
			fDamage(UWDamageTarget.ThePlayer, uWAttackOutcome.Blow);
			fTryPoisonPlayer(in lOAttacker, in uWAttackOutcome);
		}

		/// <summary>
		/// Removed creatures and creatures without health are skipped. Creatures on the same ally
		/// side are spared by the resolution rule before any roll.
		/// </summary>
		private void fStrikeCreature(UWCreatureActor pOOther, int piAttack, int piCharge, int piFlank)
		{
			if (pOOther == null || pOOther.mOHealth == null || !pOOther.TakesBlows)
			{
				return;
			}
			int liOtherIndex = pOOther.miIndex;
			if (UWAttackResolution.SparesSameSide(false, UWDefenderKind.Creature, mORecord.IsAlly, pOOther.mORecord.IsAlly))
			{
				fEvent("blow {0} refused: same side as {1}", piAttack, liOtherIndex);
				return;
			}
			GetOwnSize(out var _, out var liHeight);
			pOOther.GetOwnSize(out var _, out var liOtherHeight);
			UWAttackOutcome uWAttackOutcome = fStrikeBody(piAttack, piCharge, piFlank, liHeight, pOOther, pOOther.mORecord.ZPos, pOOther.mORecord.ZPos + liOtherHeight, out var lOAttacker);
			int part = uWAttackOutcome.Part;
			UWSkillCheck.ResultEnum result = uWAttackOutcome.Result;
			pOOther.mIView.PlayStruckSound(in uWAttackOutcome);
			fEvent("blow {0} at creature {1}: {2} part {3} for {4}", piAttack, liOtherIndex, result, part, uWAttackOutcome.Damage);
			fDamage(pOOther.mIView.DamageTarget, uWAttackOutcome.Blow);
			if (uWAttackOutcome.LeavesTrace)
			{
				pOOther.mIView.ShowHitEffect(part, uWAttackOutcome.Damage);
			}
		}

		/// <summary>
		/// A negative result from PoisonNibble means no poison is applied.
		/// </summary>
		private void fTryPoisonPlayer(in UWAttackerStats pOAttacker, in UWAttackOutcome pOOutcome)
		{
			IUWPlayerAvatar iUWPlayerAvatar = ((World != null) ? World.Player : null);
			UWPlayerVitals vitals = iUWPlayerAvatar?.Vitals;
			if (vitals == null)
			{
				return;
			}
			int liPoison = UWAttackResolution.PoisonNibble(in pOAttacker, in pOOutcome, vitals.Poison, iUWPlayerAvatar.DamageTypeProof);
			if (liPoison >= 0)
			{
				fEvent("poisons the player with {0}", liPoison);
				vitals.ApplyPoison(liPoison);
			}
		}

		UWDefenderKind global::UWDataImport.UWData.IUWAttackDefender.DefenderKind => UWDefenderKind.Creature;

		/// <summary>
		/// Uses the stats' defense power when stats exist, otherwise the health's defence, or 0.
		/// </summary>
		int global::UWDataImport.UWData.IUWAttackDefender.Defence
		{
			get
			{
				if (!mbHasStats)
				{
					if (mOHealth == null)
					{
						return 0;
					}
					return mOHealth.Defence;
				}
				return mOStats.DefensePower;
			}
		}

		int global::UWDataImport.UWData.IUWAttackDefender.ProtectionAt(int piPart)
		{
			return 0;
		}

		/// <summary>
		/// A negative part asks for the overall armour from health. Any other part reads per-part
		/// armour from the stats.
		/// </summary>
		int global::UWDataImport.UWData.IUWAttackDefender.ArmourAt(int piPart)
		{
			if (piPart < 0)
			{
				if (mOHealth == null)
				{
					return 0;
				}
				return mOHealth.Armour;
			}
			return GetArmourOfPart(piPart);
		}

		bool global::UWDataImport.UWData.IUWAttackDefender.IsArmourMetalAt(int piPart)
		{
			return false;
		}

		void global::UWDataImport.UWData.IUWAttackDefender.OnCriticalHit(int piPart)
		{
		}

		public int PickPartHitBy(int piProbeBottom, int piProbeTop)
		{
			return fPickPartHitBy(piProbeBottom, piProbeTop);
		}

		/// <summary>
		/// The body part is chosen by where the attacker's z band falls on this creature's band
		/// from ZPos to ZPos + height.
		/// </summary>
		private int fPickPartHitBy(int piAttackerFeet, int piAttackerTop)
		{
			GetOwnSize(out var _, out var liHeight);
			return UWArmourProtection.PickBodyPart(mORecord.ZPos, mORecord.ZPos + liHeight, piAttackerFeet, piAttackerTop);
		}

		public int GetArmourOfPart(int piPart)
		{
			if (!mbHasStats)
			{
				return 0;
			}
			return UWCritterCombat.GetCreatureArmour(mOStats, piPart, mORecord.IsStrong);
		}

		public int PickMissilePart(int piMissileZ, int piMissileTop)
		{
			return UWCritterCombat.GetMissileBodyPart(fPickPartHitBy(piMissileZ, piMissileTop));
		}

		/// <summary>
		/// A missile is made only while the goal target still exists, using damage type 64.
		/// </summary>
		void global::UWDataImport.UWData.ICritterHost.OnMissileLaunched(int piAmmoIndex, int piPitch)
		{
			fEvent("missile {0} launched, pitch {1}", piAmmoIndex, piPitch);
			CritterTarget critterTarget = fGetObject(mORecord.GTarg);
			if (critterTarget.Exists)
			{
				fLaunchProjectile(FirstAmmunitionObjectId + piAmmoIndex, 64, piPitch);
			}
		}

		/// <summary>
		/// Builds a cast context at the creature's current spot and facing. The host's callback
		/// captures piPitch so spell missiles fly at the same pitch.
		/// </summary>
		void global::UWDataImport.UWData.ICritterHost.OnSpellCast(int piSpellIndex, int piPitch)
		{
			fEvent("spell {0} cast, pitch {1}", piSpellIndex, piPitch);
			IUWWorld world = World;
			if (world != null && world.Level != null && world.Data != null)
			{
				UWCastContext lOContext = UWCastContext.Creature(Index, new UWSpot(new UWTilePos(mORecord.TileX, mORecord.TileY), mORecord.FineX, mORecord.FineY, mORecord.ZPos), mORecord.FullFacing);
				UWCreatureSpellHost lOHost = new UWCreatureSpellHost(world, lOContext, delegate(int piProjectile)
				{
					fReleaseSpellMissile(piProjectile, piPitch);
				});
				if (!UWSpellCasting.CastSpell(piSpellIndex, lOHost))
				{
					fEvent("spell {0}: did not take (no magic here)", piSpellIndex);
				}
			}
		}

		private void fReleaseSpellMissile(int piProjectile, int piPitch)
		{
			CritterTarget critterTarget = fGetObject(mORecord.GTarg);
			if (critterTarget.Exists)
			{
				DataImport dataImport = fData();
				// The launch sound comes from the game session's combat rules, or 10 without a
				// session.
				fLaunchProjectile(piProjectile, UWRunicMagic.GetProjectileDamageType(piProjectile, dataImport?.ObjectProperties), piPitch, (UWGameSession.Current != null) ? UWGameSession.Current.Game.Combat.SpellMissileLaunchSound(piProjectile) : 10);
			}
		}

		/// <summary>
		/// Nothing is launched without object properties. The shot count rises only when the world
		/// actually made the missile.
		/// </summary>
		private void fLaunchProjectile(int piObjectId, int piDamageType, int piPitch, int piLaunchSound = 10)
		{
			DataImport dataImport = fData();
			if (dataImport != null && dataImport.ObjectProperties != null)
			{
				int rangedDamage = dataImport.ObjectProperties.GetRangedDamage(piObjectId);
				int liImpactId = UWRunicMagic.GetProjectileImpactId(piObjectId);
				if (!mIWorld.LaunchMissile(this, piObjectId, piPitch, rangedDamage, piDamageType, liImpactId, piLaunchSound))
				{
					fEvent("missile {0}: no room at the start, none made", piObjectId);
				}
				else
				{
					miShotsFired++;
				}
			}
		}

		void global::UWDataImport.UWData.ICritterHost.OnTalk()
		{
			Talk();
		}

		public void Talk()
		{
			if (mIWorld != null && mIWorld.CanTalk)
			{
				fEvent("talks");
				mIWorld.Talk(mONpc);
			}
		}

		void global::UWDataImport.UWData.ICritterHost.PlaySound(int piSound)
		{
			mIView.PlaySound(piSound);
		}

		/// <summary>
		/// The theme changes only when the session's critter rules say the current one should not
		/// keep playing. Combat music is marked whenever a world exists.
		/// </summary>
		void global::UWDataImport.UWData.ICritterHost.PlayMusic(int piTheme, bool pbSwing)
		{
			if (mIWorld != null && !UWGameSession.Current.Game.Critter.KeepsPlayingTheme(piTheme, mIWorld.MusicTheme, pbSwing) && World != null)
			{
				World.Presentation.ChangeMusicTheme(piTheme);
			}
			mIWorld?.MarkCombatMusic();
		}

		void global::UWDataImport.UWData.ICritterHost.OnDrowned()
		{
			fEvent("drowned");
			mIView.ShowDrowning();
		}

		/// <summary>
		/// Any state other than the zero value means death already began, so repeat calls do
		/// nothing. Kill experience goes to the player only for kills by the player, and only when
		/// stats and a player exist.
		/// </summary>
		void global::UWDataImport.UWData.ICritterHost.OnDeathStarted(bool pbByPlayer)
		{
			if (meDeath != 0)
			{
				fTrace("death started again while {0}: ignored", meDeath);
				return;
			}
			fEvent("dying{0}", pbByPlayer ? " by the player" : "");
			// The experience award is told the dungeon level counted from 1.
			UWPlayerVitals uWPlayerVitals = (pbByPlayer && mbHasStats && mIWorld != null && mIWorld.HasPlayer && World != null) ? World.Player.Vitals : null;
			if (uWPlayerVitals != null)
			{
				uWPlayerVitals.AwardKillExperience(mOStats, mORecord.IsStrong, World.LevelIndex + 1);
			}
			fCommitDeath(null);
			mIView.ShowMotion(new UWCritterBrain.Motion(mORecord, bFacingChanged: false, bDied: false));
		}

		/// <summary>
		/// Returns true, which refuses the death, only for NPCs with a special death whose dying
		/// stage declines. Any follow-up action is still scheduled.
		/// </summary>
		bool global::UWDataImport.UWData.ICritterHost.VetoDeath()
		{
			int nPCwhoami = mONpc.NPCwhoami;
			if (!fHasSpecialDeath(nPCwhoami))
			{
				return false;
			}
			bool lbRefused = !fSpecialDeath(UWSpecialDeaths.Stage.Dying, out Action lfAfterTalk);
			if (lbRefused)
			{
				fEvent("death refused (whoami {0})", nPCwhoami);
			}
			fAfterConversation(lfAfterTalk);
			return lbRefused;
		}

		/// <summary>
		/// The game session's critter rules are preferred. Without a session the static
		/// special-death table applies and no follow-up action is returned.
		/// </summary>
		private bool fSpecialDeath(UWSpecialDeaths.Stage peStage, out Action pfAfterTalk)
		{
			if (UWGameSession.Current != null)
			{
				return UWGameSession.Current.Game.Critter.ApplySpecialDeath(mIView.Ref, peStage, World, out pfAfterTalk);
			}
			pfAfterTalk = null;
			return UWSpecialDeaths.Apply(mONpc.NPCwhoami, peStage, World, mIView.Ref);
		}

		/// <summary>
		/// With a session the action waits until after the current conversation. Without one it
		/// runs at once, and null is ignored.
		/// </summary>
		private static void fAfterConversation(Action pfAction)
		{
			if (pfAction != null)
			{
				if (UWGameSession.Current != null)
				{
					UWGameSession.Current.Schedule.AfterConversation(pfAction);
				}
				else
				{
					pfAction();
				}
			}
		}

		private Action fApplySpecialDeath()
		{
			if (!fHasSpecialDeath(mONpc.NPCwhoami))
			{
				return null;
			}
			fSpecialDeath(UWSpecialDeaths.Stage.Dead, out var lfAfterTalk);
			return lfAfterTalk;
		}

		private static bool fHasSpecialDeath(int piWhoami)
		{
			if (UWGameSession.Current == null)
			{
				return UWSpecialDeaths.HasSpecialDeath(piWhoami);
			}
			return UWGameSession.Current.Game.Critter.HasSpecialDeath(piWhoami);
		}

		/// <summary>
		/// Removed is set before the special death runs, so a second call returns early. Without a
		/// prior death start, the creature is committed to dying first.
		/// </summary>
		void global::UWDataImport.UWData.ICritterHost.OnDeathFinished()
		{
			if (meDeath == UWCreatureDeathState.Removed)
			{
				fTrace("death finished again: ignored");
				return;
			}
			fEvent("death finished");
			if (meDeath == UWCreatureDeathState.Living)
			{
				fCommitDeath("at the end");
			}
			meDeath = UWCreatureDeathState.Removed;
			Action lfAfterTalk = fApplySpecialDeath();
			// When the special death needs a conversation, CompleteDeath waits until the follow-up
			// action has run.
			if (lfAfterTalk != null)
			{
				fEvent("death held for a conversation");
				fAfterConversation(delegate
				{
					lfAfterTalk();
					mIView.CompleteDeath();
				});
			}
			else
			{
				mIView.CompleteDeath();
			}
		}

		/// <summary>
		/// Used both at load and at death. It marks the view destroyed even when there is no reason
		/// to trace.
		/// </summary>
		private void fCommitDeath(string psWhy)
		{
			meDeath = UWCreatureDeathState.Dying;
			if (psWhy != null)
			{
				fTrace("death committed {0}", psWhy);
			}
			mIView.MarkDestroyed();
		}

		private void fOnGoalChanged(int piOldGoal, int piNewGoal, int piGTarg)
		{
			fTrace("goal {0} -> {1} (gtarg {2})", piOldGoal, piNewGoal, piGTarg);
		}

		/// <summary>
		/// Negative damage is clamped to 0. The traced hit points are only a projection, because
		/// the brain's OnDamaged applies the damage.
		/// </summary>
		public void TakeBlow(int piDamage, int piAttacker)
		{
			int liDamage = Math.Max(0, piDamage);
			fTrace("damaged {0} by {1} (hp {2})", liDamage, (piAttacker == PlayerIndex) ? "the player" : piAttacker.ToString(), Math.Max(0, mORecord.HitPoints - liDamage));
			mOBrain.OnDamaged(this, piAttacker, liDamage);
		}

		private void fDamage(UWDamageTarget pOTarget, UWBlow pOBlow)
		{
			IUWWorld world = World;
			if (world != null)
			{
				world.Damage(pOTarget, pOBlow);
			}
		}

		/// <summary>
		/// Applies goal 2 with target 1 and attitude 1 through HitCritterGoal.
		/// </summary>
		public UWTargetSpellRules.Result Confuse()
		{
			return HitCritterGoal(2, 1, 1, "confusion", "confused");
		}

		/// <summary>
		/// Returns Missed without health, Spent when the creature resists, and Shown once the goal
		/// and attitude are applied.
		/// </summary>
		public UWTargetSpellRules.Result HitCritterGoal(int piGoal, int piGTarg, int piAttitude, string psSpell, string psTrace = null)
		{
			if (mOHealth == null)
			{
				return UWTargetSpellRules.Result.Missed;
			}
			if (!fPassesSpellResistance(psSpell))
			{
				return UWTargetSpellRules.Result.Spent;
			}
			fTrace(psTrace ?? ("goal " + piGoal + " by a spell"));
			fApplySpellGoal(piGoal, piGTarg, piAttitude);
			return UWTargetSpellRules.Result.Shown;
		}

		/// <summary>
		/// A negative value leaves that field unchanged. For example, Flee passes attitude -1, so
		/// the attitude stays. A negative target keeps the current GTarg.
		/// </summary>
		private void fApplySpellGoal(int piGoal, int piGTarg, int piAttitude)
		{
			if (piGoal >= 0)
			{
				mORecord.SetNewGoal(piGoal, (piGTarg >= 0) ? piGTarg : mORecord.GTarg);
			}
			if (piAttitude >= 0)
			{
				mORecord.Attitude = piAttitude;
			}
		}

		/// <summary>
		/// The creature resists when scaling its resistances by 1/3 gives 0.
		/// </summary>
		private bool fPassesSpellResistance(string psSpell)
		{
			if (UWDamageTypes.Scale(mOHealth.Resistances, 1, 3) == 0)
			{
				fTrace("resists the {0} spell", psSpell);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Switching sides resets the goal to 2 with target 0. A creature that is already an ally
		/// keeps its current goal.
		/// </summary>
		public UWTargetSpellRules.Result Befriend()
		{
			if (mOHealth == null)
			{
				return UWTargetSpellRules.Result.Missed;
			}
			if (!fPassesSpellResistance("ally"))
			{
				return UWTargetSpellRules.Result.Spent;
			}
			fTrace("befriended");
			if (!mORecord.IsAlly)
			{
				mORecord.SetNewGoal(2, 0);
			}
			mORecord.IsAlly = true;
			mORecord.Attitude = 3;
			return UWTargetSpellRules.Result.Shown;
		}

		public UWTargetSpellRules.Result Paralyse()
		{
			return HitCritterGoal(7, 1, 1, "paralysis", "paralysed");
		}

		public int CurrentHitPoints
		{
			get
			{
				if (mOHealth == null)
				{
					return 0;
				}
				return mOHealth.CurrentHealth;
			}
		}

		/// <summary>
		/// Unlike HitCritterGoal there is no resistance check here, but dead creatures are refused.
		/// </summary>
		public bool SetGoalBySpell(int piGoal, int piGTarg, int piAttitude)
		{
			if (mOHealth == null || IsDead)
			{
				return false;
			}
			if (piGoal >= 0)
			{
				fTrace("goal " + piGoal + " by a spell");
			}
			fApplySpellGoal(piGoal, piGTarg, piAttitude);
			return true;
		}

		/// <summary>
		/// Fear needs a player to flee from. Without one it reports Missed before any resistance
		/// check.
		/// </summary>
		public UWTargetSpellRules.Result Flee()
		{
			if (mIWorld == null || !mIWorld.HasPlayer)
			{
				return UWTargetSpellRules.Result.Missed;
			}
			return HitCritterGoal(6, 1, -1, "fear", "flees (spell)");
		}

		public void WeakenByBrokenOrb()
		{
			if (mOHealth != null && !IsDead)
			{
				mOHealth.SetCurrentHealth(UWTybalOrbRules.WeakenedHitPoints(mOHealth.CurrentHealth));
				mORecord.NoLevelExitHealing = true;
				fTrace("weakened by the broken orb: {0} hit points", mORecord.HitPoints);
			}
		}

		/// <summary>
		/// Searches from the record's tile and floor level with range budget 0. Unlike TryFindPath,
		/// a single-tile route is accepted.
		/// </summary>
		public bool TryGetPathTo(UWTilePos pOTo, int piToHeight, List<UWTilePos> pOPath)
		{
			pOPath.Clear();
			if (!fPrepareRoute())
			{
				return false;
			}
			if (!mORoute.FindPath(mORecord.TileX, mORecord.TileY, mORecord.FloorLevel, pOTo.X, pOTo.Y, piToHeight, 0, mOTraverse.Triple))
			{
				return false;
			}
			pOPath.AddRange(mORoute.Tiles);
			return true;
		}

		/// <summary>
		/// Always applies the stand checks, whatever the landing deviation says. Sub-positions keep
		/// only their low 3 bits, so 9 becomes 1, and z is set on the floor.
		/// </summary>
		public bool PlaceAtSpot(UWTilePos pOTile, int piSubX, int piSubY)
		{
			UWTile uWTile = fGetTileAt(pOTile.X, pOTile.Y);
			if (uWTile == null || uWTile.TileType == TileTypes.SOLID_SOLID)
			{
				return false;
			}
			if (!mbFlying && mbSwimming != fIsWater(uWTile))
			{
				return false;
			}
			fRelocate(pOTile.X, pOTile.Y, piSubX & 7, piSubY & 7, (uWTile.FloorHeight >> 4) << 3);
			fTrace("set down by the sleep ambush on {0}/{1} at {2}/{3}", pOTile.X, pOTile.Y, piSubX, piSubY);
			return true;
		}

		/// <summary>
		/// Refuses a creature that is already dead or already in animation 12. It sets the dying
		/// record values, commits the death, then finishes it at once; the finish sees Dying and
		/// does not commit again.
		/// </summary>
		public bool KillOutright()
		{
			if (IsDead || mORecord.Animation == 12)
			{
				return false;
			}
			if (fHasSpecialDeath(mONpc.NPCwhoami))
			{
				fSpecialDeath(UWSpecialDeaths.Stage.Dying, out Action lfAfterTalk);
				fAfterConversation(lfAfterTalk);
			}
			mORecord.HitPoints = 0;
			mORecord.Animation = 12;
			mORecord.Frame = 3;
			mORecord.Interval = 1;
			fTrace("killed outright by a schedule");
			fCommitDeath("by instant_kill");
			((global::UWDataImport.UWData.ICritterHost)this).OnDeathFinished();
			return true;
		}

		/// <summary>
		/// Puts the creature down with no tile checks and clears the brain's awareness flags so it
		/// starts fresh at the new spot.
		/// </summary>
		public bool TeleportTo(UWTilePos pOTile, int piSubX, int piSubY, int piZPos)
		{
			if (IsDead)
			{
				return false;
			}
			fRelocate(pOTile.X, pOTile.Y, piSubX & 7, piSubY & 7, piZPos);
			mORecord.TargetConfirmed = false;
			mORecord.HeardSomething = false;
			mORecord.MadeStand = false;
			mORecord.Relentless = false;
			fTrace("teleported by a conversation to {0}/{1} at {2}/{3}, z {4}", pOTile.X, pOTile.Y, piSubX, piSubY, piZPos);
			return true;
		}

		public void FollowRecord()
		{
			if (mOHealth != null && !IsDead)
			{
				mIView.SetBodyNow();
				fTrace("time passed: tile {0}/{1}, facing {2}, hp {3}", mORecord.TileX, mORecord.TileY, mORecord.FacingEighth, mORecord.HitPoints);
			}
		}

		/// <summary>
		/// Checks sight range first, using 8 without stats. It then traces a line from eye height
		/// (ZPos + height) to the theft point, and returns false with no level.
		/// </summary>
		public bool CanSeeTheftAt(int piX8, int piY8, int piZ)
		{
			if (fLevel() == null)
			{
				return false;
			}
			int liSightRange = (mbHasStats ? mOStats.SightRange : 8);
			if (!UWCritterRules.IsWithinTheftSight(mORecord.X - piX8, mORecord.Y - piY8, liSightRange))
			{
				fTrace("theft at {0}/{1} z {2}: out of sight range {3} (from {4}/{5})", piX8, piY8, piZ, liSightRange, mORecord.X, mORecord.Y);
				return false;
			}
			GetOwnSize(out var _, out var liHeight);
			bool lbSees = fHasLineOfSight(mORecord.X, mORecord.Y, mORecord.ZPos + liHeight, piX8, piY8, piZ);
			fTrace("theft at {0}/{1} z {2}: {3} (from {4}/{5} z {6})", piX8, piY8, piZ, lbSees ? "sees it" : "line blocked", mORecord.X, mORecord.Y, mORecord.ZPos + liHeight);
			return lbSees;
		}

		/// <summary>
		/// Removed creatures and NPCs exempt under TakesPush are left alone.
		/// </summary>
		public void Push(int piHeading, int piSpeed, int piVz)
		{
			if (!IsRemoved && TakesPush(mIServices.Rules, mORecord.WhoAmI))
			{
				UWCreatureMotion.Push(mORecord, piHeading, piSpeed, piVz);
				fTrace("pushed: heading {0}, speed {1}", mORecord.FineHeading, mORecord.Speed);
			}
		}

		private IUWWorld World
		{
			get
			{
				if (mIWorld == null)
				{
					return null;
				}
				return mIWorld.World;
			}
		}

		private DataImport fData()
		{
			IUWWorld world = World;
			if (world == null)
			{
				return null;
			}
			return world.Data;
		}

		private UWLevel fLevel()
		{
			IUWWorld world = World;
			if (world == null)
			{
				return null;
			}
			return world.Level;
		}

		/// <summary>
		/// Returns null with no level or no tile data. Callers treat null as "nothing here".
		/// </summary>
		private UWTile fGetTileAt(int piTileX, int piTileY)
		{
			UWLevel uWLevel = fLevel();
			if (uWLevel == null || uWLevel.TileData == null)
			{
				return null;
			}
			return uWLevel.GetTile(piTileX, piTileY);
		}

		/// <summary>
		/// A tile counts as water only when terrain data exists and classifies its floor texture as
		/// water.
		/// </summary>
		private bool fIsWater(UWTile pOTileData)
		{
			DataImport dataImport = fData();
			if (pOTileData == null || dataImport == null)
			{
				return false;
			}
			UWTerrain terrain = dataImport.Terrain;
			if (terrain != null)
			{
				return terrain.IsWaterFloor(pOTileData.TextureFloor);
			}
			return false;
		}

		/// <summary>
		/// Starts from the fallbacks and overrides both values only when the common properties have
		/// an entry for the NPC's ID.
		/// </summary>
		public void GetOwnSize(out int piRadius, out int piHeight)
		{
			piRadius = FallbackCritterRadius;
			piHeight = FallbackCritterHeight;
			DataImport dataImport = fData();
			UWCommonObjectProperties uWCommonObjectProperties = ((dataImport != null) ? dataImport.CommonObjectProperties : null);
			if (uWCommonObjectProperties != null && uWCommonObjectProperties.TryGet(mONpc.ID, out var lOEntry))
			{
				piRadius = lOEntry.Radius;
				piHeight = lOEntry.Height;
			}
		}

		/// <summary>
		/// Trace messages and event messages both go to the view.
		/// </summary>
		private void fTrace(string psFormat, params object[] pOArguments)
		{
			mIView.Trace(psFormat, pOArguments);
		}

		private void fEvent(string psFormat, params object[] pOArguments)
		{
			mIView.Event(psFormat, pOArguments);
		}
	}
}
