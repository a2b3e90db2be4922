using System;
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;
using UnderworldRevisited.Build;
//=============================================================================
//
//   UWWorld - The play-side surface API: anything a mod or script can do to a
//   level, exposed as methods, property reads and content lists.
//
//=============================================================================
public sealed class UWWorld : MonoBehaviour, IUWWorld
{
   //============================ FIELDS ==============================

   UWLevelLoader mOLoader;
   UWPlayerAvatar mOPlayer;
   UWPresentation mOPresentation;
   UWCreatureWorld mOCreatures;
   Bodies mOBodies;
   DoorList mODoors;

   //============================ METHODS =============================

   /// <summary>
   /// The world of this loader's scene, creating it on first use.
   /// </summary>
   public static UWWorld Of(UWLevelLoader pOLoader)
   {
      // A null loader yields no world. Otherwise the UWWorld component sits on the loader's own
      // GameObject and is added only once.
      if (pOLoader == null)
      {
         return null;
      }
      UWWorld lOWorld = pOLoader.GetComponent<UWWorld>();
      if (lOWorld == null)
      {
         lOWorld = pOLoader.gameObject.AddComponent<UWWorld>();
      }
      return lOWorld;
   }

   public UWLevelLoader Loader // Loader: the machinery itself.
   {
      get
      {
         // The lookup repeats on every read until a UWLevelLoader is found, then stays cached.
         if (mOLoader == null)
         {
            mOLoader = GetComponent<UWLevelLoader>();
         }
         return mOLoader;
      }
   }
   public DataImport Data // Data: every lump of this installation - levels, art, sounds, strings.
   {
      get { return Loader != null ? Loader.UWDataImporter : null; }
   }
   public UWGameSession Session // Session: the current game session.
   {
      get { return UWGameSession.Current; }
   }
   public UWLevel Level // Level: live; the level in the world.
   {
      get { return Loader != null ? Loader.CurrentLevel : null; }
   }
   public int LevelIndex // LevelIndex: live; the index of the level in the world.
   {
      get { return Loader != null ? Loader.CurrentLevelIndex : 0; }
   }
   public int LevelCount => Loader != null ? Loader.LevelCount : 0; // LevelCount: how many levels the loader knows.
   public UWTileQueries Tiles // Tiles: live; the tile queries.
   {
      get { return Loader != null ? Loader.TileQueries : null; }
   }
   public IUWPresentation Presentation // Presentation: live; the presentation-only edits.
   {
      // This is created on first read and reused afterwards. Each world holds one instance.
      get { return mOPresentation ?? (mOPresentation = new UWPresentation(this)); }
   }
   public IUWPlayerAvatar Player => Avatar; // Player: the same avatar as Avatar, under the hook surface's own name.
   public UWPlayerAvatar Avatar // Avatar: live; the single player body of the running level.
   {
      // Player and Avatar both return this one cached instance.
      get { return mOPlayer ?? (mOPlayer = new UWPlayerAvatar(this)); }
   }
   public UWCreatureWorld Creatures // Creatures: the critter surface's entry point.
   {
      get { return mOCreatures ?? (mOCreatures = new UWCreatureWorld(this)); }
   }
   public void TravelTo(int piLevelIndex, int piTileX, int piTileY) // TravelTo: a normal level change through the travel system.
   {
      if (Loader != null)
      {
         Loader.TravelTo(piLevelIndex, piTileX, piTileY);
      }
   }
   public void TeleportTo(int piLevelIndex, int piTileX, int piTileY) // TeleportTo: an instant move to any level and tile.
   {
      if (Loader != null)
      {
         Loader.TeleportTo(piLevelIndex, piTileX, piTileY);
      }
   }

   public void TeleportSecondGame(UWTeleportUw2.Target pOTarget) // TeleportSecondGame: a second-game teleport, only when the destination has room.
   {
      // When the destination has no room, nothing happens and the caller is not told.
      if (Loader != null && Loader.Uw2TeleportHasRoom(pOTarget))
      {
         Loader.Uw2Teleport(pOTarget, true);
      }
   }
   public bool RedrawObject(UWObject pOObject) // RedrawObject: apply a data change on the spot.
   {
      return Loader != null && Loader.RedrawObject(pOObject);
   }
   public void SetObjectHidden(UWObject pOObject, bool pbHidden) // SetObjectHidden: mark an object hidden and show or hide its body.
   {
      if (pOObject == null)
      {
         return;
      }
      // The data flag is set even when the object has no live body. Only a spawned body gets its
      // active state changed.
      pOObject.IsHidden = pbHidden;
      if (Loader != null && Loader.TryGetEntity(pOObject, out UWEntityInfo loInfo) && loInfo != null)
      {
         loInfo.gameObject.SetActive(!pbHidden);
      }
   }
   public int FindCreatures(UWTileArea pOArea, UWCreatureFilter peFilter, List<UWCreatureRef> pOInto) // FindCreatures: read-only creature search, no allocation.
   {
      // The caller's list is cleared first, so any earlier contents are lost. The return value
      // always equals the list's count.
      pOInto.Clear();
      IReadOnlyList<UWCritter> lOActive = UWCritter.Active;
      for (int liIndex = 0; liIndex < lOActive.Count; liIndex++)
      {
         UWCritter lOCritter = lOActive[liIndex];
         // Null slots in the active list are skipped, not reported.
         if (lOCritter == null)
         {
            continue;
         }
         UWCreatureRef lORef = RefOf(lOCritter);
         if (UWCreatureSearch.Matches(ref lORef, pOArea, peFilter))
         {
            pOInto.Add(lORef);
         }
      }
      return pOInto.Count;
   }

   /// <summary>
   /// This uses the same matching as FindCreatures, so both searches agree on which critters
   /// qualify.
   /// </summary>
   public int FindCritters(UWTileArea pOArea, UWCreatureFilter peFilter, List<UWCritter> pOInto) // FindCritters: the same read-only search, returning the live critter objects.
   {
      pOInto.Clear();
      IReadOnlyList<UWCritter> lOActive = UWCritter.Active;
      for (int liIndex = 0; liIndex < lOActive.Count; liIndex++)
      {
         UWCritter lOCritter = lOActive[liIndex];
         if (lOCritter == null)
         {
            continue;
         }
         UWCreatureRef lORef = RefOf(lOCritter);
         if (UWCreatureSearch.Matches(ref lORef, pOArea, peFilter))
         {
            pOInto.Add(lOCritter);
         }
      }
      return pOInto.Count;
   }
   public static UWCreatureRef RefOf(UWCritter pOCritter) // RefOf: one live critter as the common queryable type.
   {
      UWEntityInfo lOInfo = pOCritter.GetComponent<UWEntityInfo>();
      Vector3 lOPoint = pOCritter.transform.position;
      // The tile comes from world x and z. When the critter has no UWEntityInfo, the object data
      // is null while the record is still set.
      return new UWCreatureRef(lOInfo != null ? lOInfo.ObjectData : null, pOCritter.Record, UWTileQueries.WorldToTile(lOPoint.x, lOPoint.z), pOCritter.IsDead, pOCritter.Index);
   }
   public void Damage(UWDamageTarget pOTarget, UWBlow pOBlow) // Damage: how something is struck - the one gateway for mods, items and effects damaging anything.
   {
      // The bodies router is built on the first blow and shared by all later ones.
      UWBlowRouting.Land(mOBodies ?? (mOBodies = new Bodies(this)), pOTarget, pOBlow);
   }
   /// <summary>
   /// NoBody marks a target whose body was left out. fBodyOf returns null for it and does not look
   /// the body up by creature index or by object. A plain null Body would go on to that lookup.
   /// </summary>
   static readonly object NoBody = new object();
   public static UWDamageTarget TargetOf(UWCritter pOCritter, UWDamageable pOBody) // TargetOf: a critter, body optional - pass the body when the strike already found the struck sub-object; left out, the blow picks one.
   {
      // A null critter gives index 0. The body slot always holds either the given body or NoBody,
      // never null.
      return UWDamageTarget.Creature(pOCritter != null ? pOCritter.Index : 0, pOBody ?? NoBody);
   }
   public static UWDamageTarget TargetOf(UWDamageable pOBody) // TargetOf: a scene object's struck body.
   {
      // The object is always null here, so without a body fBodyOf resolves nothing for this
      // target.
      return UWDamageTarget.ObjectOf(null, pOBody ?? NoBody);
   }
   public IUWDoors Doors // Doors: every door in the world.
   {
      get { return mODoors ?? (mODoors = new DoorList(this)); }
   }
   public bool Remove(UWObject pOObject) // Remove: delete an object from the world.
   {
      return Loader != null && pOObject != null && Loader.RemoveObjectFromWorld(pOObject);
   }
   public bool GiveToHand(UWObject pOItem, bool pbPreferBags) // GiveToHand: put an item straight into the player's inventory, bags first when pbPreferBags is asked.
   {
      // The avatar's pack: the second game's screen holds its own, not the first game's on the camera.
      UWInventoryModel lOModel = Avatar.Inventory;
      return lOModel != null && UWInventory.GiveToPlayer(lOModel, pOItem, pbPreferBags);
   }
   public bool Spawn(UWObject pOObject, UWTilePos pOTile) // Spawn: put an object into the world at a tile, its object-list x/y and z untouched.
   {
      return Loader != null && Loader.SpawnObjectInTileAtTemplatePosition(pOObject, pOTile.X, pOTile.Y);
   }
   public bool PutAt(UWObject pOObject, UWTilePos pOTile, int piRange) // PutAt: put an object at a tile, searched within a range.
   {
      return Loader != null && Loader.PutAtTemplatePosition(pOObject, pOTile.X, pOTile.Y, piRange);
   }
   public bool SpawnNewObject(int piObjectId, UWTilePos pOTile, int piQuantity, UWWorldEdit.Arrival peArrival) // SpawnNewObject: create a fresh copy of an object template anywhere, with quantity and arrival choices.
   {
      return Loader != null && Loader.SpawnObjectById(piObjectId, pOTile.X, pOTile.Y, peArrival, piQuantity);
   }
   public void DropAtPlayer(UWObject pOItem) // DropAtPlayer: put an item on the floor, scattered around the centre of the player's tile.
   {
      UWLevelLoader lOLoader = Loader;
      if (lOLoader == null || pOItem == null)
      {
         return;
      }
      if (!Avatar.TryGetFeetPoint(out Vector3 lOPosition))
      {
         return;
      }
      UWTilePos lOTile = lOLoader.WorldPositionToTile(lOPosition);
      // Shifting left by 3 turns a tile index into eighths, so tile 5 becomes 40. The height stays
      // at the player's feet, not the floor.
      Vector3 lOAtTileCenter = new Vector3(UWUnits.EighthsToWorldAxis(lOTile.X << 3), lOPosition.y, UWUnits.EighthsToWorldAxis(lOTile.Y << 3));
      // This uses PlaceObjectRange (6). DropAroundPlayer and DropAtCreature use the smaller
      // BarterDropRadius (5) and other flags.
      lOLoader.SpawnScatteredAround(pOItem, lOAtTileCenter, UWWorld.PlaceObjectRange, lOTile, false, true, true, false, 0);
   }
   public void DropAroundPlayer(UWObject pOItem) // DropAroundPlayer: place an object scattered around the player's feet.
   {
      UWLevelLoader lOLoader = Loader;
      if (lOLoader == null || pOItem == null)
      {
         return;
      }
      if (!Avatar.TryGetFeetPoint(out Vector3 lOPosition))
      {
         return;
      }
      lOLoader.SpawnScatteredAround(pOItem, lOPosition, UWWorld.BarterDropRadius, lOLoader.WorldPositionToTile(lOPosition), false, false, false, false, 0);
   }
   public bool DropAtCreature(UWObject pOItem, UWNpc pONpc) // DropAtCreature: place an item near a creature - from its body, or its position in the level until it has a body of its own.
   {
      UWLevelLoader lOLoader = Loader;
      if (lOLoader == null || pOItem == null || pONpc == null)
      {
         return false;
      }
      // An NPC that has not spawned yet is placed from its stored tile and object data. A spawned
      // one is placed from its live transform.
      Vector3 lOCenter = lOLoader.TryGetEntity(pONpc, out UWEntityInfo lOInfo) && lOInfo != null
         ? lOInfo.transform.position
         : UWObjectSpawner.GetObjectWorldPosition(pONpc.TileX, pONpc.TileY, pONpc);
      return lOLoader.SpawnScatteredAround(pOItem, lOCenter, UWWorld.BarterDropRadius, lOLoader.WorldPositionToTile(lOCenter), false, false, false, false, 0);
   }
   public bool DropObjectAt(UWObject pOObject, float pfWorldX, float pfWorldZ) // DropObjectAt: let an object drop at a point.
   {
      return Loader != null && Loader.SpawnDroppedObject(pOObject, new Vector3(pfWorldX, 0f, pfWorldZ));
   }
   public bool SpawnWardRune(int piTileX, int piTileY) // SpawnWardRune: the ward rune for a trap tile.
   {
      return Loader != null && Loader.SpawnWardRune(piTileX, piTileY);
   }
   public bool DropBoulder(int piObjectId, int piTileX, int piTileY) // DropBoulder: drop a boulder onto a tile, unless it neither fits there nor survives the cull.
   {
      // A boulder is refused only when both tests agree: it does not fit, and the tile query culls
      // it. Either test alone lets it through. With no tile queries both tests are skipped and the
      // drop goes ahead. The probe point is eighth 3 inside the tile, so tile 10 probes at eighth
      // 83.
      if (Loader != null && Loader.TileQueries != null
         && !Loader.ObjectFitsAt(piObjectId, (piTileX << 3) + 3, (piTileY << 3) + 3, 110)
         && Loader.TileQueries.Culls(piObjectId, 1))
      {
         return false;
      }
      // This still reports false when there is no loader or when UWMissiles produced no boulder.
      return Loader != null && UWMissiles.Ensure(Loader).DropBoulder(piObjectId, piTileX, piTileY) != null;
   }
   public bool DropThing(UWObject pOObject, int piTileX, int piTileY) // DropThing: drop an object from a trap tile.
   {
      return Loader != null && pOObject != null && UWMissiles.Ensure(Loader).DropThing(pOObject, piTileX, piTileY) != null;
   }
   public bool CanPlace(int piItemId, int piX8, int piY8, int piZ, bool pbFlier, int piRange) // CanPlace: the game's fit check; true when no loader is live.
   {
      return Loader == null || Loader.ObjectFitsAt(piItemId, piX8, piY8, piZ, pbFlier, piRange);
   }
   public bool LaunchSatellite(int piX8, int piY8, int piZ, int piHeading, int piSpeedByte, int piOwner) // LaunchSatellite: send a satellite flying; the player's carries the current attack.
   {
      // Only owner 1 carries the current attack. Any other owner launches with null.
      return Loader != null && UWMissiles.Ensure(Loader).LaunchSatellite(piX8, piY8, piZ, piHeading, piSpeedByte, piOwner, piOwner == 1 ? UWAttackUw2.Current : null) != null;
   }
   UWEntityInfo fEntityOf(UWObject pOCreature) // fEntityOf: the live entity of a creature object, if spawned.
   {
      return Loader != null && pOCreature != null && Loader.TryGetEntity(pOCreature, out UWEntityInfo lOInfo) ? lOInfo : null;
   }
   public UWTargetSpellRules.Result ConfuseCreature(UWObject pOCreature) // ConfuseCreature: confuse a specific creature.
   {
      UWEntityInfo lOInfo = fEntityOf(pOCreature);
      // The critter may sit on the entity's own object or on any parent. Without a critter the
      // result is Unknown.
      UWCritter lOCritter = lOInfo != null ? lOInfo.GetComponentInParent<UWCritter>() : null;
      return lOCritter != null ? lOCritter.Confuse() : UWTargetSpellRules.Result.Unknown;
   }
   public UWTargetSpellRules.Result CastTargetSpellOnCreature(UWObject pOCreature, int piMinorClass) // CastTargetSpellOnCreature: the second-game creature spells, keyed on the touched object.
   {
      return UWTargetSpell.Cast(piMinorClass, fEntityOf(pOCreature));
   }
   public UWTargetSpellRules.Result HitCreatureGoal(UWObject pOCreature, int piGoal, int piGTarg, int piAttitude) // HitCreatureGoal: a goal spell arriving at a creature.
   {
      UWEntityInfo lOInfo = fEntityOf(pOCreature);
      UWCritter lOCritter = lOInfo != null ? lOInfo.GetComponentInParent<UWCritter>() : null;
      // This needs both a critter and its Actor. Missing either gives Unknown rather than false.
      return lOCritter != null && lOCritter.Actor != null ? lOCritter.Actor.HitCritterGoal(piGoal, piGTarg, piAttitude, "mind") : UWTargetSpellRules.Result.Unknown;
   }
   public bool SetCreatureGoal(UWObject pOCreature, int piGoal, int piGTarg, int piAttitude) // SetCreatureGoal: set goal, target and attitude by spell.
   {
      UWEntityInfo lOInfo = fEntityOf(pOCreature);
      UWCritter lOCritter = lOInfo != null ? lOInfo.GetComponentInParent<UWCritter>() : null;
      // Missing critter or Actor returns false, the same as a refused goal.
      return lOCritter != null && lOCritter.Actor != null && lOCritter.Actor.SetGoalBySpell(piGoal, piGTarg, piAttitude);
   }
   public int CreatureHitPoints(UWObject pOCreature) // CreatureHitPoints: the current hit points of a live creature, 0 when unknown.
   {
      UWEntityInfo lOInfo = fEntityOf(pOCreature);
      UWCritter lOCritter = lOInfo != null ? lOInfo.GetComponentInParent<UWCritter>() : null;
      // A dead or missing creature and one with 0 hit points read the same.
      return lOCritter != null && lOCritter.Actor != null ? lOCritter.Actor.CurrentHitPoints : 0;
   }
   public void ShowEffectAtCreature(UWObject pOCreature, int piEffectObjectId, float pfSeconds, int piEighths = 7) // ShowEffectAtCreature: a timed effect at a creature's height from its own data, or else at its body.
   {
      if (Loader == null || pOCreature == null)
      {
         return;
      }
      UWCommonObjectProperties lOCommon = Loader.UWDataImporter != null ? Loader.UWDataImporter.CommonObjectProperties : null;
      UWCommonObjectProperties.Entry lOEntry = default;
      // The creature's own height from the common object properties comes first. Only when no
      // entry exists does the effect fall back to the live body.
      if (pOCreature != null && lOCommon != null && lOCommon.TryGet(pOCreature.ID, ref lOEntry))
      {
         UWSpot lOSpot = new UWSpot(new UWTilePos(pOCreature.TileX, pOCreature.TileY), pOCreature.XPos, pOCreature.YPos,
            UWAreaSpellRules.CreatureEffectZPos(pOCreature.ZPos, lOEntry.Height, piEighths));
         Loader.SpawnEffectAt(piEffectObjectId, UWWorld.PointOf(lOSpot), pfSeconds);
         return;
      }
      // A creature with no entry and no spawned body shows nothing.
      UWEntityInfo loInfo = fEntityOf(pOCreature);
      if (loInfo == null)
      {
         return;
      }
      Collider lOCollider = loInfo.GetComponentInChildren<Collider>();
      // Without a collider the effect sits at the transform origin rather than the body's middle.
      Loader.SpawnEffectAt(piEffectObjectId, lOCollider != null ? lOCollider.bounds.center : loInfo.transform.position, pfSeconds);
   }
   public void StrikeTile(UWTilePos pOTile, int piDiceCount, int piDiceRange, int piDamageType, int piAttacker) // StrikeTile: a blow on a floor tile.
   {
      UWTileBlast.Strike(Loader, pOTile, piDiceCount, piDiceRange, piDamageType, piAttacker);
   }
   public void TalkTo(UWCreatureRef pOCreature) // TalkTo: the player speaks to a creature.
   {
      UWCritter lOCritter = CritterOf(pOCreature);
      if (lOCritter != null && lOCritter.Actor != null)
      {
         lOCritter.Actor.Talk();
      }
   }
   public static UWCritter CritterOf(UWCreatureRef pOCreature) // CritterOf: the live critter behind a reference, 'null' once it is gone.
   {
      // A reference without a record can never match, so it returns null before any lookup.
      if (pOCreature.Record == null)
      {
         return null;
      }
      // The index is tried first, but the critter found there counts only if its Record matches.
      // Another critter may sit at that index.
      UWCritter lOCritter = UWCritter.AtIndex(pOCreature.Index);
      if (lOCritter != null && lOCritter.Record == pOCreature.Record)
      {
         return lOCritter;
      }
      // The slow path scans every active critter for the same record. It returns the first match,
      // or null once the creature has left the active list.
      IReadOnlyList<UWCritter> lOActive = UWCritter.Active;
      for (int liIndex = 0; liIndex < lOActive.Count; liIndex++)
      {
         UWCritter lOOther = lOActive[liIndex];
         if (lOOther != null && lOOther.Record == pOCreature.Record)
         {
            return lOOther;
         }
      }
      return null;
   }
   public int CreatureTravelRange(UWCreatureRef pOCreature) // CreatureTravelRange: how far a creature may travel, 0 once the creature is gone.
   {
      UWCritter lOCritter = CritterOf(pOCreature);
      return lOCritter != null ? lOCritter.TravelRange : 0;
   }
   public bool TryGetCreaturePath(UWCreatureRef pOCreature, UWTilePos pOTo, int piToHeight, List<UWTilePos> pOPath) // TryGetCreaturePath: the creature's walk as a tile path, judged without moving anything.
   {
      UWCritter lOCritter = CritterOf(pOCreature);
      return lOCritter != null && lOCritter.TryGetPathTo(pOTo, piToHeight, pOPath);
   }
   public bool PlaceCreature(UWCreatureRef pOCreature, UWTilePos pOTile, int piSubX, int piSubY) // PlaceCreature: move a live creature to a tile and an eighth sub-position.
   {
      UWCritter lOCritter = CritterOf(pOCreature);
      return lOCritter != null && lOCritter.PlaceAtSpot(pOTile, piSubX, piSubY);
   }
   public bool KillCreature(UWObject pOCreature) // KillCreature: kill a live creature outright.
   {
      UWEntityInfo lOInfo = fEntityOf(pOCreature);
      UWCritter lOCritter = lOInfo != null ? lOInfo.GetComponentInParent<UWCritter>() : null;
      // This returns false when the creature is not spawned. It also returns false when
      // KillOutright refuses.
      return lOCritter != null && lOCritter.Actor != null && lOCritter.Actor.KillOutright();
   }
   public IUWScheduleHost Schedules => UWScheduleHostUw2.ForTraps(Loader); // Schedules: this level's timed trap things.
   public bool TeleportCreature(UWObject pOCreature, UWTilePos pOTile, int piSubX, int piSubY, int piZPos) // TeleportCreature: move a live creature anywhere.
   {
      UWEntityInfo lOInfo = fEntityOf(pOCreature);
      UWCritter lOCritter = lOInfo != null ? lOInfo.GetComponentInParent<UWCritter>() : null;
      // Only spawned creatures with an Actor can be teleported. Stored-only creatures return
      // false.
      return lOCritter != null && lOCritter.Actor != null && lOCritter.Actor.TeleportTo(pOTile, piSubX, piSubY, piZPos);
   }
   public int RunRespawn(bool pbAnyDistance) // RunRespawn: the respawn trigger sweep.
   {
      return UWTriggerSystem.RespawnCreatures(Loader, pbAnyDistance);
   }
   public void LetTimePassForCreatures() // LetTimePassForCreatures: let time pass for this level's creatures, sending them home or removing them.
   {
      UWLevelLoader lOLoader = Loader;
      if (lOLoader == null || lOLoader.CurrentLevel == null)
      {
         return;
      }
      // PassTime reports the creatures sent home as its result and the removed ones through
      // liRemoved.
      int liNow = UWDataImport.UWData.UWLevelExit.PassTime(lOLoader.WorldEdit, new NightCreatureHost(lOLoader, Player), out int liRemoved, UWGameSession.Current.Game);
      if (liNow > 0 || liRemoved > 0)
      {
         // This logs only when something changed.
         Debug.Log($"The night passed: {liNow} creatures sent home, {liRemoved} removed.");
      }
   }
   public int CollectGarbage(int piRange, int piLimit) // CollectGarbage: sweep dead creatures within a range, up to a limit.
   {
      UWLevelLoader lOLoader = Loader;
      // With no level loaded, nothing is swept and 0 is returned.
      return lOLoader != null && lOLoader.CurrentLevel != null ? lOLoader.WorldEdit.CollectGarbage(piRange, piLimit) : 0;
   }
   public static UWSpot SpotAt(Vector3 pOPoint, int piZPos) // SpotAt: the position for a point in the world, at a given height byte.
   {
      // The fine positions are the floored eighths within the tile on each axis. The height byte
      // is taken as given, not measured.
      return new UWSpot(UWTileQueries.WorldToTile(pOPoint.x, pOPoint.z),
         UWTileQueries.WorldToEighthFloor(pOPoint.x), UWTileQueries.WorldToEighthFloor(pOPoint.z), piZPos);
   }
   public static Vector3 PointOf(UWSpot pOSpot) // PointOf: where a spot stands in the world.
   {
      return new Vector3(
         UWUnits.SubTileToWorldAxis(pOSpot.Tile.X, pOSpot.FineX),
         UWUnits.ZPosToWorld(pOSpot.ZPos),
         UWUnits.SubTileToWorldAxis(pOSpot.Tile.Y, pOSpot.FineY));
   }
   public int FloorZPosAt(Vector3 pOPoint) // FloorZPosAt: the floor height byte at a point, 0 when no loader is live.
   {
      // The height byte is clamped to 0..127. A floor converting to 140 reads as 127, and one
      // below zero reads as 0.
      return Loader != null ? Mathf.Clamp(UWUnits.WorldToZPos(Loader.GetFloorHeightAt(pOPoint)), 0, 127) : 0;
   }

   //============================ NESTS ===============================

   // Bodies: routes blows to creature and object bodies and to the player.
   sealed class Bodies : IUWBlowBodies
   {
      readonly UWWorld mOWorld;
      public Bodies(UWWorld pOWorld) { mOWorld = pOWorld; }
      UWDamageable fBodyOf(UWDamageTarget pOTarget)
      {
         if (pOTarget.Body is UWDamageable lOBody)
         {
            return lOBody;
         }
         // This check must stay after the UWDamageable test and before the creature-index lookup.
         // Moving it later would send an "unset" body down the index or object lookup.
         if (ReferenceEquals(pOTarget.Body, NoBody))
         {
            return null;
         }
         if (pOTarget.Kind == UWDamageTargetKind.Creature)
         {
            UWCritter lOCritter = UWCritter.AtIndex(pOTarget.Index);
            return lOCritter != null ? lOCritter.Damageable : null;
         }
         UWLevelLoader lOLoader = mOWorld.Loader;
         // Object targets resolve through the spawned entity, searching it and its parents for the
         // damageable.
         return pOTarget.Object != null && lOLoader != null && lOLoader.TryGetEntity(pOTarget.Object, out UWEntityInfo lOInfo) && lOInfo != null
            ? lOInfo.GetComponentInParent<UWDamageable>() : null;
      }
      public bool CreatureTakesBlows(UWDamageTarget pOTarget)
      {
         UWDamageable lOBody = fBodyOf(pOTarget);
         return lOBody != null && lOBody.TakesBlows;
      }
      public void DamageBody(UWDamageTarget pOTarget, int piDamage, int piDamageType, int piAttacker)
      {
         UWDamageable lOBody = fBodyOf(pOTarget);
         if (lOBody != null)
         {
            lOBody.ApplyDamage(piDamage, piDamageType, piAttacker);
         }
      }
      public void PlayerStruckBy(int piAttacker)
      {
         // Only the second game records who struck last. In the first game this call does nothing.
         if (UWGameRun.IsSecondGame && UWGameSession.Current != null)
         {
            UWDeathRulesUw2.SetPlayerLastHit(UWGameSession.Current.PlayerFileUw2, piAttacker);
         }
      }
      public void DamagePlayer(UWDamageRequest pORequest) // DamagePlayer: one blow against the player - the active run's own pipeline, each game over its own vitals.
      {
         // In the second game the blow never reaches the first-game character. With no vitals
         // present it is dropped.
         if (UWGameRun.IsSecondGame)
         {
            if (UWVitalsUw2.Current != null)
            {
               UWDamagePipeline.Apply(UWVitalsUw2.Current.Vitals, ref pORequest);
            }
            return;
         }
         UWCharacter lOCharacter = UWScene.Character;
         if (lOCharacter != null)
         {
            lOCharacter.Damage(pORequest);
         }
      }

      public void StrikeThingInFlight(int piFlightIndex, int piDamage, int piDamageType) // StrikeThingInFlight: a blow against a thing in flight.
      {
         UWMissiles lOMissiles = UWMissiles.Ensure(mOWorld.Loader);
         // A null result from Ensure lets the blow pass without effect.
         if (lOMissiles != null)
         {
            lOMissiles.StrikeThing(piFlightIndex, piDamage, piDamageType);
         }
      }
   }

   //=========================== HOOK SURFACE ==========================

   // DoorList: bridges live doors to the door objects mods key on.
   sealed class DoorList : IUWDoors
   {
      readonly UWWorld mOWorld;
      public DoorList(UWWorld pOWorld) { mOWorld = pOWorld; }
      public IReadOnlyList<IUWDoor> All => UWDoor.All;
      public IUWDoor Find(UWObject pODoorData)
      {
         UWLevelLoader lOLoader = mOWorld.Loader;
         // Returns null when no level is loaded, when the door object has no live entity, or when
         // no UWDoor is found on it or its parents.
         if (lOLoader == null || lOLoader.CurrentLevel == null
            || !lOLoader.TryGetEntity(pODoorData, out UWEntityInfo lOInfo))
         {
            return null;
         }
         UWDoor lODoor = lOInfo.GetComponentInParent<UWDoor>();
         return lODoor != null ? (IUWDoor)lODoor : null;
      }
   }
   const int PlaceObjectRange = 6; // Scatter range for items dropped at the player.
   const int BarterDropRadius = 5; // Scatter range for items dropped around the player or a creature.

   /// <summary>The creature side of letting time pass: removing creatures from the level and
   /// bringing changed creatures in line with their records.</summary>
   sealed class NightCreatureHost : IUWCreatureTimeHost
   {
      readonly UWLevelLoader mOLoader;
      readonly IUWPlayerAvatar mOPlayer;
      public NightCreatureHost(UWLevelLoader pOLoader, IUWPlayerAvatar pOPlayer)
      {
         mOLoader = pOLoader;
         mOPlayer = pOPlayer;
      }
      public UWSpot PlayerSpot => mOPlayer != null ? mOPlayer.FeetSpot : UWSpot.Nowhere;
      public void RemoveCreature(UWNpc pONpc)
      {
         // The live body is hidden before the record leaves the level. A creature that never
         // spawned is just removed from the data.
         if (mOLoader.TryGetEntity(pONpc, out UWEntityInfo lOInfo) && lOInfo != null)
         {
            lOInfo.gameObject.SetActive(false);
         }
         UWLevelExit.RemoveFromLevel(mOLoader.WorldEdit, pONpc);
      }
      public void CreatureChanged(UWNpc pONpc)
      {
         if (mOLoader.TryGetEntity(pONpc, out UWEntityInfo lOInfo) && lOInfo != null)
         {
            // Unlike the lookups above, which search parents, this needs the critter on the same
            // object as its entity info.
            UWCritter lOCritter = lOInfo.GetComponent<UWCritter>();
            if (lOCritter != null)
            {
               lOCritter.FollowRecord();
            }
         }
      }
   }

}
