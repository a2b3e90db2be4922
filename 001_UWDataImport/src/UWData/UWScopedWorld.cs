/*
 * Wraps an IUWWorld so that reading Presentation gives a chosen IUWPresentation, while every other
 * property and method passes straight to the wrapped world and returns its result unchanged.
 * Instances come only from With, which hands back the given world itself when it is null or
 * already has that presentation, and otherwise wraps the innermost world, so wrappers never nest.
 * Level, session, tiles and every action belong to the wrapped world, so a change made through one
 * wrapper is the same change seen through the world and through any other wrapper of it.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    /// An IUWWorld as another instance sees it, with a different IUWPresentation in place of the
    /// world's own.
    /// </summary>
    public sealed class UWScopedWorld : IUWWorld
    {
        /// <summary>
        /// Never itself a UWScopedWorld: the constructor is private and With unwraps one before
        /// building, so each forwarded call reaches the real world in one step.
        /// </summary>
        private readonly IUWWorld mOInner;
        /// <summary>
        /// Returned as is. With stores whatever presentation it is given, including null when the
        /// inner world's own is not null.
        /// </summary>
        private readonly IUWPresentation mOPresentation;

        /// <summary>
        /// Data, Session, Level, LevelIndex, LevelCount and Tiles are read live from the inner
        /// world on every access and never cached here.
        /// </summary>
        public DataImport Data
        {
            get { return mOInner.Data; }
        }

        public UWGameSession Session
        {
            get { return mOInner.Session; }
        }

        public UWLevel Level
        {
            get { return mOInner.Level; }
        }

        public int LevelIndex
        {
            get { return mOInner.LevelIndex; }
        }

        public int LevelCount
        {
            get { return mOInner.LevelCount; }
        }

        public UWTileQueries Tiles
        {
            get { return mOInner.Tiles; }
        }

        /// <summary>The scoped instance's own, which is the whole of what this type is for.</summary>
        public IUWPresentation Presentation
        {
            get { return mOPresentation; }
        }

        /// <summary>
        /// The world's own underneath; this instance's over it, without adding a layer that could
        /// wrap another.
        /// </summary>
        public static IUWWorld With(IUWWorld pOInner, IUWPresentation pOPresentation)
        {
            // Presentations are compared by reference, so With(world, world.Presentation) hands
            // back world itself, and With(null, p) gives null.
            if (pOInner == null || pOInner.Presentation == pOPresentation)
            {
                return pOInner;
            }

            // Re-scoping a wrapper replaces its presentation instead of stacking: With(With(w, a),
            // b) yields one wrapper over w showing b. With(With(w, a), w.Presentation) still
            // yields a wrapper rather than w, because the check above compared against a.
            UWScopedWorld lOScoped = pOInner as UWScopedWorld;
            return new UWScopedWorld(lOScoped != null ? lOScoped.mOInner : pOInner, pOPresentation);
        }

        private UWScopedWorld(IUWWorld pOInner, IUWPresentation pOPresentation)
        {
            mOInner = pOInner;
            mOPresentation = pOPresentation;
        }

        /// <summary>
        /// Player and Doors come from the inner world unwrapped.
        /// </summary>
        public IUWPlayerAvatar Player
        {
            get { return mOInner.Player; }
        }

        public IUWDoors Doors
        {
            get { return mOInner.Doors; }
        }

        /// <summary>
        /// Travel and teleports act on the shared world, so Level and LevelIndex read through this
        /// wrapper afterwards show the new level.
        /// </summary>
        public void TravelTo(int piLevelIndex, int piTileX, int piTileY)
        {
            mOInner.TravelTo(piLevelIndex, piTileX, piTileY);
        }

        public void TeleportTo(int piLevelIndex, int piTileX, int piTileY)
        {
            mOInner.TeleportTo(piLevelIndex, piTileX, piTileY);
        }

        public void TeleportSecondGame(UWTeleportUw2.Target pOTarget)
        {
            mOInner.TeleportSecondGame(pOTarget);
        }

        /// <summary>
        /// Hiding and redrawing act on the inner world's objects; the wrapper keeps no state beyond
        /// its two fields.
        /// </summary>
        public void SetObjectHidden(UWObject pOObject, bool pbHidden)
        {
            mOInner.SetObjectHidden(pOObject, pbHidden);
        }

        public bool RedrawObject(UWObject pOObject)
        {
            return mOInner.RedrawObject(pOObject);
        }

        /// <summary>
        /// The inner world fills the caller's list; this wrapper neither clears it nor changes the
        /// returned count.
        /// </summary>
        public int FindCreatures(UWTileArea pOArea, UWCreatureFilter peFilter, System.Collections.Generic.List<UWCreatureRef> pOInto)
        {
            return mOInner.FindCreatures(pOArea, peFilter, pOInto);
        }

        public void Damage(UWDamageTarget pOTarget, UWBlow pOBlow)
        {
            mOInner.Damage(pOTarget, pOBlow);
        }

        public bool Remove(UWObject pOObject)
        {
            return mOInner.Remove(pOObject);
        }

        public bool GiveToHand(UWObject pOItem, bool pbPreferBags)
        {
            return mOInner.GiveToHand(pOItem, pbPreferBags);
        }

        public void TalkTo(UWCreatureRef pOCreature)
        {
            mOInner.TalkTo(pOCreature);
        }

        /// <summary>
        /// Spawning and placing pass tile and range through as given, leaving any checks to the
        /// inner world.
        /// </summary>
        public bool Spawn(UWObject pOObject, UWTilePos pOTile)
        {
            return mOInner.Spawn(pOObject, pOTile);
        }

        public bool PutAt(UWObject pOObject, UWTilePos pOTile, int piRange)
        {
            return mOInner.PutAt(pOObject, pOTile, piRange);
        }

        public bool SpawnNewObject(int piObjectId, UWTilePos pOTile, int piQuantity, UWWorldEdit.Arrival peArrival)
        {
            return mOInner.SpawnNewObject(piObjectId, pOTile, piQuantity, peArrival);
        }

        public void DropAtPlayer(UWObject pOItem)
        {
            mOInner.DropAtPlayer(pOItem);
        }

        public void DropAroundPlayer(UWObject pOItem)
        {
            mOInner.DropAroundPlayer(pOItem);
        }

        public bool DropAtCreature(UWObject pOItem, UWNpc pONpc)
        {
            return mOInner.DropAtCreature(pOItem, pONpc);
        }

        public bool DropObjectAt(UWObject pOObject, float pfWorldX, float pfWorldZ)
        {
            return mOInner.DropObjectAt(pOObject, pfWorldX, pfWorldZ);
        }

        public bool SpawnWardRune(int piTileX, int piTileY)
        {
            return mOInner.SpawnWardRune(piTileX, piTileY);
        }

        public bool DropBoulder(int piObjectId, int piTileX, int piTileY)
        {
            return mOInner.DropBoulder(piObjectId, piTileX, piTileY);
        }

        public bool DropThing(UWObject pOObject, int piTileX, int piTileY)
        {
            return mOInner.DropThing(pOObject, piTileX, piTileY);
        }

        public bool CanPlace(int piItemId, int piX8, int piY8, int piZ, bool pbFlier, int piRange)
        {
            return mOInner.CanPlace(piItemId, piX8, piY8, piZ, pbFlier, piRange);
        }

        public bool LaunchSatellite(int piX8, int piY8, int piZ, int piHeading, int piSpeedByte, int piOwner)
        {
            return mOInner.LaunchSatellite(piX8, piY8, piZ, piHeading, piSpeedByte, piOwner);
        }

        public UWTargetSpellRules.Result ConfuseCreature(UWObject pOCreature)
        {
            return mOInner.ConfuseCreature(pOCreature);
        }

        public UWTargetSpellRules.Result CastTargetSpellOnCreature(UWObject pOCreature, int piMinorClass)
        {
            return mOInner.CastTargetSpellOnCreature(pOCreature, piMinorClass);
        }

        public bool SetCreatureGoal(UWObject pOCreature, int piGoal, int piGTarg, int piAttitude)
        {
            return mOInner.SetCreatureGoal(pOCreature, piGoal, piGTarg, piAttitude);
        }

        public UWTargetSpellRules.Result HitCreatureGoal(UWObject pOCreature, int piGoal, int piGTarg, int piAttitude)
        {
            return mOInner.HitCreatureGoal(pOCreature, piGoal, piGTarg, piAttitude);
        }

        public int CreatureHitPoints(UWObject pOCreature)
        {
            return mOInner.CreatureHitPoints(pOCreature);
        }

        /// <summary>
        /// A call made through an IUWWorld reference takes its piEighths default from the
        /// interface's declaration; this 7 applies only to calls made on a UWScopedWorld variable.
        /// </summary>
        public void ShowEffectAtCreature(UWObject pOCreature, int piEffectObjectId, float pfSeconds, int piEighths = 7)
        {
            mOInner.ShowEffectAtCreature(pOCreature, piEffectObjectId, pfSeconds, piEighths);
        }

        public void StrikeTile(UWTilePos pOTile, int piDiceCount, int piDiceRange, int piDamageType, int piAttacker)
        {
            mOInner.StrikeTile(pOTile, piDiceCount, piDiceRange, piDamageType, piAttacker);
        }

        public int CreatureTravelRange(UWCreatureRef pOCreature)
        {
            return mOInner.CreatureTravelRange(pOCreature);
        }

        public bool TryGetCreaturePath(UWCreatureRef pOCreature, UWTilePos pOTo, int piToHeight, System.Collections.Generic.List<UWTilePos> pOPath)
        {
            return mOInner.TryGetCreaturePath(pOCreature, pOTo, piToHeight, pOPath);
        }

        public bool PlaceCreature(UWCreatureRef pOCreature, UWTilePos pOTile, int piSubX, int piSubY)
        {
            return mOInner.PlaceCreature(pOCreature, pOTile, piSubX, piSubY);
        }

        public bool TeleportCreature(UWObject pOCreature, UWTilePos pOTile, int piSubX, int piSubY, int piZPos)
        {
            return mOInner.TeleportCreature(pOCreature, pOTile, piSubX, piSubY, piZPos);
        }

        public bool KillCreature(UWObject pOCreature)
        {
            return mOInner.KillCreature(pOCreature);
        }

        public IUWScheduleHost Schedules
        {
            get { return mOInner.Schedules; }
        }

        /// <summary>
        /// Respawn and garbage collection run on the shared world, and the counts they return come
        /// back untouched.
        /// </summary>
        public int RunRespawn(bool pbAnyDistance)
        {
            return mOInner.RunRespawn(pbAnyDistance);
        }

        public void LetTimePassForCreatures()
        {
            mOInner.LetTimePassForCreatures();
        }

        public int CollectGarbage(int piRange, int piLimit)
        {
            return mOInner.CollectGarbage(piRange, piLimit);
        }
    }
}
