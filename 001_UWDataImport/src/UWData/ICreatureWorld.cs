namespace UWDataImport.UWData
{
    /// <summary>
    /// The scene's side of all creatures: motion and routes, who stands in a blow's way, the
    /// player as a defender and as a target, missiles, talk and music. UWCreatureWorld is the
    /// scene's implementation.
    /// </summary>
    public interface ICreatureWorld
    {
        IUWWorld World { get; }
        UWCreatureMotion Motion { get; }
        UWTileRoute Route { get; }
        UWTileTraverse Traverse { get; }
        bool TryGetStaticObject(int piIndex, out UWObject pOObject);
        void MoveObjectData(UWNpc pONpc, int piTileX, int piTileY);
        UWCreatureActor ActorOf(UWObject pOObject);
        bool HasPlayer { get; }
        CritterTarget SnapshotPlayer();
        UWTilePos ViewTile { get; }
        bool TryGetPlayerAsDefender(out IUWAttackDefender pIDefender, out int piFeetZ, out int piBodyHeightZ);
        UWMeleeContact FindMeleeDefender(UWCreatureActor pOAttacker);
        UWMeleeContact DoorContact(UWObject pODoorData);
        void ShowBlowOnPlayer(in UWAttackOutcome pOOutcome);
        void ShowBlowOnObject(UWCreatureActor pOAttacker, in UWMeleeContact pOContact, int piVolume);
        void ShowBlowOnWorld(UWCreatureActor pOAttacker, in UWMeleeContact pOContact);
        void ShowDoorBashed(in UWMeleeContact pOContact, int piVolume);
        bool LaunchMissile(UWCreatureActor pOLauncher, int piObjectId, int piPitch, int piBaseDamage, int piDamageType, int piImpactId, int piLaunchSound = 10);
        bool CanTalk { get; }
        void Talk(UWNpc pONpc);
        int MusicTheme { get; }
        void MarkCombatMusic();
    }
}
