/*
 * Answers each IUWTrapVariant question with fixed UW1 rules. The chance of a bite ignores tracking
 * skill, locks are always swapped, one id counts as a move trigger, the door and resting-plate
 * modes are -1, and no id is a timer trigger. Setting off and firing are handed to the shared
 * UWTrapRules.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    ///   The UW1 trap rules.
    /// </summary>
    public sealed class UWTrapVariantUw1 : IUWTrapVariant
    {
        public const int BiteOneIn = 5;
        public bool Bites(int piTrackSkill)
        {
            // One roll in BiteOneIn. The skill argument plays no part: a bite happens only when
            // UWRandom.Next returns 0.
            return UWRandom.Next(BiteOneIn) == 0;
        }

        public bool SwapsLock(int piTrapOwner)
        {
            return true;
        }

        public bool IsMoveTrigger(int piObjectId)
        {
            return piObjectId == 0x1A0;
        }

        public bool MaySetOff(UWObject pOTrigger, UWTrapRules.Setter peSetter)
        {
            return UWTrapRules.MaySetOff(pOTrigger, peSetter);
        }

        public int DoorTriggerMode(bool pbOpening)
        {
            return -1;
        }

        public int RestingThingPlateMode
        {
            get { return -1; }
        }

        public bool FireTriggersOfDestroyed(UWObject pOSwitch, UWObject pOTrigger, IUWTrapHosts pIHosts)
        {
            // The trap fires through the host that pIHosts.ThroughInteraction supplies.
            return UWTrapRules.FireTraps(pOTrigger, pOSwitch, pIHosts.ThroughInteraction());
        }

        public bool FireTrapInTile(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            return UWTrapRules.FireTrapInTile(pOTrap, piTileX, piTileY, pIHost);
        }

        public int ChainTriggerIdMask
        {
            get { return 0x1F0; }
        }

        public bool IsTimerTrigger(int piObjectId)
        {
            return false;
        }
    }
}
