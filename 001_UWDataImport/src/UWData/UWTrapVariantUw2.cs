/*
 * Answers each IUWTrapVariant question with UW2 rules. Most answers come from UWTrapRulesUw2,
 * which tells trigger kinds apart by ModeOf: mode 0 is a move trigger and mode 10 is a timer
 * trigger. Doors and resting things get their own modes, 8 or 9 and 6.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    ///   The UW2 trap rules.
    /// </summary>
    public sealed class UWTrapVariantUw2 : IUWTrapVariant
    {
        public bool Bites(int piTrackSkill)
        {
            // Higher tracking skill allows more rolls. For example, skill 9 gives (9 + 7) / 8 = 2,
            // so rolls 0 to 2 bite, while skill 0 gives 0, so only a roll of 0 bites.
            return UWRandom.Next(5) <= (piTrackSkill + 7) / 8;
        }

        public bool SwapsLock(int piTrapOwner)
        {
            return piTrapOwner != 0;
        }

        public bool IsMoveTrigger(int piObjectId)
        {
            return UWTrapRulesUw2.IsTrigger(piObjectId) && UWTrapRulesUw2.ModeOf(piObjectId) == 0;
        }

        public bool MaySetOff(UWObject pOTrigger, UWTrapRules.Setter peSetter)
        {
            return UWTrapRulesUw2.MaySetOff(pOTrigger, peSetter);
        }

        public int DoorTriggerMode(bool pbOpening)
        {
            return pbOpening ? 8 : 9;
        }

        public int RestingThingPlateMode
        {
            get { return 6; }
        }

        public bool FireTriggersOfDestroyed(UWObject pOSwitch, UWObject pOTrigger, IUWTrapHosts pIHosts)
        {
            // When IntoScroll gives no host, nothing is used and the result is false.
            IUWTrapHost oHost = pIHosts.IntoScroll(UWTrapRules.Setter.Player);
            return oHost != null
                && UWTrapRulesUw2.UseTrigger(pOSwitch, pOTrigger, 4, oHost, 0);
        }

        public bool FireTrapInTile(UWObject pOTrap, int piTileX, int piTileY, IUWTrapHost pIHost)
        {
            return UWTrapRulesUw2.FireWanderingTrap(pOTrap, piTileX, piTileY, pIHost);
        }

        public int ChainTriggerIdMask
        {
            // Keeps one bit fewer than the UW1 mask 0x1F0, since bit 4 is cleared.
            get { return 0x1E0; }
        }

        public bool IsTimerTrigger(int piObjectId)
        {
            return UWTrapRulesUw2.ModeOf(piObjectId) == 10;
        }
    }
}
