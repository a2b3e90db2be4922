/*
 * Wraps another trap host and passes world access, lever and switch changes, geometry rebuilds,
 * object movement, spawning, trap firing, schedules and conversations straight through to it. Only
 * three things differ: the firing mode is the one given at construction, the plate tile is held
 * locally, and every request to damage the triggering thing is dropped.
 */
namespace UWDataImport.UWData
{
    //  An IUWTrapHost that forwards to another host, firing traps as given (by default as the
    //  player) and dealing no damage to the thing that triggered them.
    public sealed class UWTrapHostAsPlayer : IUWTrapHost
    {
        /// <summary>
        /// Receives every forwarded call; the wrapper adds nothing before or after them.
        /// </summary>
        private readonly IUWTrapHost mIInner;
        private readonly UWTrapFiring mOFiring;

        /// <summary>
        /// Chains to the two-argument constructor with UWTrapFiring.ByPlayer, so traps count as
        /// fired by the player.
        /// </summary>
        public UWTrapHostAsPlayer(IUWTrapHost pIInner)
            : this(pIInner, UWTrapFiring.ByPlayer)
        {
        }

        //  `pOFiring` is how traps fired through this host count as fired.
        public UWTrapHostAsPlayer(IUWTrapHost pIInner, UWTrapFiring pOFiring)
        {
            mIInner = pIInner;
            mOFiring = pOFiring;
        }

        /// <summary>
        /// Stored on this wrapper only and never passed to or read from the inner host.
        /// </summary>
        public UWTile PlateTile { get; set; }

        public IUWWorld World { get { return mIInner.World; } }
        /// <summary>
        /// Reports the mode chosen at construction, not the inner host's, while World and the other
        /// members still come from the inner host.
        /// </summary>
        public UWTrapFiring Firing { get { return mOFiring; } }
        public bool AlwaysFireCreateObjectTraps { get { return mIInner.AlwaysFireCreateObjectTraps; } }

        public void AdvanceLever(UWObject pOSwitchObject) { mIInner.AdvanceLever(pOSwitchObject); }
        public void ToggleSwitchVisual(UWObject pOSwitchObject) { mIInner.ToggleSwitchVisual(pOSwitchObject); }
        public void RebuildGeometry() { mIInner.RebuildGeometry(); }
        public void OnObjectHeightChanged(UWObject pOObject, int piOldZPos) { mIInner.OnObjectHeightChanged(pOObject, piOldZPos); }
        public void MoveCreaturesWithFloor(int piTileX, int piTileY, int piOldZPos, int piNewZPos) { mIInner.MoveCreaturesWithFloor(piTileX, piTileY, piOldZPos, piNewZPos); }
        public void SpawnPendingObjectsInTile(int piTileX, int piTileY) { mIInner.SpawnPendingObjectsInTile(piTileX, piTileY); }
        /// <summary>
        /// These three damage members have empty bodies, so damage requests never reach the inner
        /// host.
        /// </summary>
        public void StrikeTriggeringThing(int piDamage) { }
        public void DamageTriggeringCreature(int piDamage) { }
        public void ApplyWardDamage(int piDamage, int piWardMessage, int piFirstDirectionMessage) { }
        /// <summary>
        /// The inner host's result for each trap firing is returned unchanged.
        /// </summary>
        public bool FireArrowTrap(UWObject pOTrap, int piTileX, int piTileY) { return mIInner.FireArrowTrap(pOTrap, piTileX, piTileY); }
        public bool FireSpellTrap(UWObject pOTrap, int piTileX, int piTileY, int piMajorClass, int piMinorClass) { return mIInner.FireSpellTrap(pOTrap, piTileX, piTileY, piMajorClass, piMinorClass); }
        public bool FireCameraTrap(UWObject pOTrap, int piTileX, int piTileY) { return mIInner.FireCameraTrap(pOTrap, piTileX, piTileY); }
        public int AngerRaceNearPlayer(int piOwner, int piTilesBack, int piTilesForward) { return mIInner.AngerRaceNearPlayer(piOwner, piTilesBack, piTilesForward); }
        public void SleepByTrap(int piHow) { mIInner.SleepByTrap(piHow); }

        public IUWScheduleHost Schedules { get { return mIInner.Schedules; } }

        public bool BeginConversation(int piSlot) { return mIInner.BeginConversation(piSlot); }
        public bool TalkTo(UWObject pONpcData) { return mIInner.TalkTo(pONpcData); }
        public bool PlayVictory() { return mIInner.PlayVictory(); }
    }
}
