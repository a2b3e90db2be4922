using System;

namespace UWDataImport.UWData
{
    // The second game's creatures: a swing never changes the theme that is playing, and every
    // death runs UWSpecialDeathsUw2, whose pit, race and count rules concern any creature.
    public sealed class UWCritterVariantUw2 : IUWCritterVariant
    {
        // The second game's first combat piece (its theme 6 is the victory piece).
        private const int FightTheme = UWMusicSelectorUw2.FirstCombat;
        // UWSpecialDeathsUw2.Check's modes: 0 while dying (the death can be undone), 1 once dead.
        private const int DyingMode = 0;
        private const int DeadMode = 1;

        public int CombatTheme { get { return FightTheme; } }

        public bool KeepsPlayingTheme(int piTheme, int piCurrentTheme, bool pbSwing)
        {
            // Only a first sighting changes the theme.
            return piTheme == piCurrentTheme || pbSwing;
        }

        public bool HasSpecialDeath(int piWhoAmI)
        {
            return true;
        }

        public bool ApplySpecialDeath(UWCreatureRef pOCreature, UWSpecialDeaths.Stage peStage, IUWWorld pIWorld, out Action pfAfterTalk)
        {
            pfAfterTalk = null;
            IUWScheduleHost lIHost = pIWorld != null ? pIWorld.Schedules : null;
            // Without a host nothing is applied and the death stands.
            if (lIHost == null)
            {
                return true;
            }
            return UWSpecialDeathsUw2.Check(pOCreature, peStage == UWSpecialDeaths.Stage.Dying ? DyingMode : DeadMode, lIHost, out pfAfterTalk);
        }
    }
}
