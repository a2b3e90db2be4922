/*
 * Gives rules and mods one contract for a running level: reads come through the properties, and
 * actions through methods that take objects, creature references or tile positions. Many methods
 * report with a bool, the creature spell calls with a UWTargetSpellRules.Result, and the searches
 * return an int. Most placement works on tiles, but DropObjectAt takes world coordinates.
 */
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A live level as the rules and mods act on it: the data, session, level and tiles it runs
    /// on, where its output is shown, and the travel, objects, creatures and damage it can be
    /// asked for. UWWorld is the running game's; UWScopedWorld shows another's output.
    /// </summary>
    public interface IUWWorld
    {
        DataImport Data { get; }
        UWGameSession Session { get; }
        UWLevel Level { get; }
        int LevelIndex { get; }
        int LevelCount { get; }
        UWTileQueries Tiles { get; }
        IUWPresentation Presentation { get; }
        IUWPlayerAvatar Player { get; }
        IUWDoors Doors { get; }
        void TravelTo(int piLevelIndex, int piTileX, int piTileY);
        void TeleportTo(int piLevelIndex, int piTileX, int piTileY);
        void TeleportSecondGame(UWTeleportUw2.Target pOTarget);
        void SetObjectHidden(UWObject pOObject, bool pbHidden);
        bool RedrawObject(UWObject pOObject);
        /// <summary>
        /// Matches go into pOInto, a list the caller supplies and owns, so one list can serve
        /// repeated searches; peFilter narrows what counts within pOArea.
        /// </summary>
        int FindCreatures(UWTileArea pOArea, UWCreatureFilter peFilter, List<UWCreatureRef> pOInto);
        void Damage(UWDamageTarget pOTarget, UWBlow pOBlow);
        bool Remove(UWObject pOObject);
        bool GiveToHand(UWObject pOItem, bool pbPreferBags);
        void TalkTo(UWCreatureRef pOCreature);
        bool Spawn(UWObject pOObject, UWTilePos pOTile);
        bool PutAt(UWObject pOObject, UWTilePos pOTile, int piRange);
        /// <summary>
        /// Unlike Spawn, which places an existing UWObject, this makes a new object from an id and
        /// a quantity, with peArrival saying how it arrives.
        /// </summary>
        bool SpawnNewObject(int piObjectId, UWTilePos pOTile, int piQuantity, UWWorldEdit.Arrival peArrival);
        void DropAtPlayer(UWObject pOItem);
        void DropAroundPlayer(UWObject pOItem);
        bool DropAtCreature(UWObject pOItem, UWNpc pONpc);
        bool DropObjectAt(UWObject pOObject, float pfWorldX, float pfWorldZ);
        bool SpawnWardRune(int piTileX, int piTileY);
        bool DropBoulder(int piObjectId, int piTileX, int piTileY);
        bool DropThing(UWObject pOObject, int piTileX, int piTileY);
        /// <summary>
        /// It asks by item id, so placement can be checked before any object exists; pbFlier and
        /// piRange go with the position.
        /// </summary>
        bool CanPlace(int piItemId, int piX8, int piY8, int piZ, bool pbFlier, int piRange);
        bool LaunchSatellite(int piX8, int piY8, int piZ, int piHeading, int piSpeedByte, int piOwner);
        /// <summary>
        /// These three return a UWTargetSpellRules.Result rather than a bool, so callers read the
        /// spell's outcome through that type.
        /// </summary>
        UWTargetSpellRules.Result ConfuseCreature(UWObject pOCreature);
        UWTargetSpellRules.Result CastTargetSpellOnCreature(UWObject pOCreature, int piMinorClass);
        bool SetCreatureGoal(UWObject pOCreature, int piGoal, int piGTarg, int piAttitude);
        UWTargetSpellRules.Result HitCreatureGoal(UWObject pOCreature, int piGoal, int piGTarg, int piAttitude);
        int CreatureHitPoints(UWObject pOCreature);
        /// <summary>
        /// When piEighths is omitted it is 7.
        /// </summary>
        void ShowEffectAtCreature(UWObject pOCreature, int piEffectObjectId, float pfSeconds, int piEighths = 7);
        void StrikeTile(UWTilePos pOTile, int piDiceCount, int piDiceRange, int piDamageType, int piAttacker);
        int CreatureTravelRange(UWCreatureRef pOCreature);
        /// <summary>
        /// The bool tells whether a path was found; the tiles go into the caller's pOPath list.
        /// </summary>
        bool TryGetCreaturePath(UWCreatureRef pOCreature, UWTilePos pOTo, int piToHeight, List<UWTilePos> pOPath);
        bool PlaceCreature(UWCreatureRef pOCreature, UWTilePos pOTile, int piSubX, int piSubY);
        bool TeleportCreature(UWObject pOCreature, UWTilePos pOTile, int piSubX, int piSubY, int piZPos);
        bool KillCreature(UWObject pOCreature);
        /// <summary>
        /// The same kind of schedule host that IUWTrapHost offers.
        /// </summary>
        IUWScheduleHost Schedules { get; }
        int RunRespawn(bool pbAnyDistance);
        void LetTimePassForCreatures();
        int CollectGarbage(int piRange, int piLimit);
    }
}
