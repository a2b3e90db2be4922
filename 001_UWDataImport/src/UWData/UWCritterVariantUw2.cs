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
        // The creatures that UWSpecialDeathsUw2.Check gives a case of their own; the plain one
        // (whoami 3) only ends its check there.
        private static readonly int[] StoryWhoAmIs =
        {
            UWSpecialDeathsUw2.AltaraWhoAmI, UWSpecialDeathsUw2.MokpoWhoAmI, UWSpecialDeathsUw2.MystellWhoAmI,
            UWSpecialDeathsUw2.BliySkupWhoAmI, UWSpecialDeathsUw2.HordlingGuardWhoAmI, UWSpecialDeathsUw2.FreemisWhoAmI,
            UWSpecialDeathsUw2.ZariaWhoAmI, UWSpecialDeathsUw2.DorstagWhoAmI, UWSpecialDeathsUw2.BlogWhoAmI,
            UWSpecialDeathsUw2.BishopWhoAmI, UWSpecialDeathsUw2.RelkWhoAmI, UWSpecialDeathsUw2.UmbriaWhoAmI,
            UWSpecialDeathsUw2.LothWhoAmI, UWSpecialDeathsUw2.GothaWhoAmI, UWSpecialDeathsUw2.ListenerWhoAmI,
            UWSpecialDeathsUw2.KrilnerWhoAmI, UWSpecialDeathsUw2.FissifWhoAmI, UWSpecialDeathsUw2.PattersonWhoAmI,
            UWSpecialDeathsUw2.NelsonWhoAmI, UWSpecialDeathsUw2.ToryWhoAmI, UWSpecialDeathsUw2.CountedWhoAmI
        };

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

        public bool HasStoryDeath(int piWhoAmI)
        {
            return Array.IndexOf(StoryWhoAmIs, piWhoAmI) >= 0;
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
