namespace UWDataImport.UWData
{
    /// <summary>
    /// One trap kind's handler in the trap tables (UWTrapHandlerArray): true when it did its work.
    /// </summary>
    public delegate bool UWTrapHandler(UWObject pOTrap, UWObject pOTrigger, UWObject pOSwitchObject, IUWTrapHost pIHost);

    /// <summary>
    /// What a firing trap chain reaches beyond the level data: who set it off, the geometry and
    /// the bodies on it, the switches, and the engine's own effects (arrows, spells, the camera,
    /// conversations).
    /// </summary>
    public interface IUWTrapHost
    {
        IUWWorld World { get; }
        UWTrapFiring Firing { get; }
        /// <summary>True skips the create-object trap's chance roll.</summary>
        bool AlwaysFireCreateObjectTraps { get; }
        IUWScheduleHost Schedules { get; }

        void AdvanceLever(UWObject pOSwitchObject);
        void ToggleSwitchVisual(UWObject pOSwitchObject);
        void RebuildGeometry();
        void OnObjectHeightChanged(UWObject pOObject, int piOldZPos);
        void MoveCreaturesWithFloor(int piTileX, int piTileY, int piOldZPos, int piNewZPos);
        void SpawnPendingObjectsInTile(int piTileX, int piTileY);
        void StrikeTriggeringThing(int piDamage);
        void DamageTriggeringCreature(int piDamage);
        void ApplyWardDamage(int piDamage, int piWardMessage, int piFirstDirectionMessage);
        bool FireArrowTrap(UWObject pOTrap, int piTileX, int piTileY);
        bool FireSpellTrap(UWObject pOTrap, int piTileX, int piTileY, int piMajorClass, int piMinorClass);
        bool FireCameraTrap(UWObject pOTrap, int piTileX, int piTileY);
        int AngerRaceNearPlayer(int piOwner, int piTilesBack, int piTilesForward);
        void SleepByTrap(int piHow);
        bool BeginConversation(int piSlot);
        bool TalkTo(UWObject pONpcData);
        bool PlayVictory();
    }

    /// <summary>
    /// The trap hosts a game picks from when it fires a trigger itself: the one that reports
    /// through the message scroll, for a setter, and the one the interaction gives.
    /// </summary>
    public interface IUWTrapHosts
    {
        /// <summary>Null when there is no scroll to report to.</summary>
        IUWTrapHost IntoScroll(UWTrapRules.Setter peSetter);
        IUWTrapHost ThroughInteraction();
    }

    /// <summary>
    /// What the two games do differently with traps and triggers (UWTrapVariantUw1, UWTrapVariantUw2).
    /// </summary>
    public interface IUWTrapVariant
    {
        bool Bites(int piTrackSkill);
        bool SwapsLock(int piTrapOwner);
        bool IsMoveTrigger(int piObjectId);
        bool MaySetOff(UWObject pOTrigger, UWTrapRules.Setter peSetter);
        /// <summary>The trigger mode a door fires moving open or shut; negative for none.</summary>
        int DoorTriggerMode(bool pbOpening);
        int RestingThingPlateMode { get; }
        bool FireTriggersOfDestroyed(UWObject pOSwitch, UWObject pOTrigger, IUWTrapHosts pIHosts);
        bool FireTrapInTile(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost);
        int ChainTriggerIdMask { get; }
        bool IsTimerTrigger(int piObjectId);
    }
}
