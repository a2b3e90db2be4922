using System;

namespace UWDataImport.UWData
{
    // The first game's creatures: one fight theme, and the special deaths of UWSpecialDeaths.
    public sealed class UWCritterVariantUw1 : IUWCritterVariant
    {
        private const int FightTheme = 6;

        public int CombatTheme { get { return FightTheme; } }

        public bool KeepsPlayingTheme(int piTheme, int piCurrentTheme, bool pbSwing)
        {
            // A theme already playing is never restarted; every other request changes it.
            return piTheme == piCurrentTheme;
        }

        public bool HasSpecialDeath(int piWhoAmI)
        {
            return UWSpecialDeaths.HasSpecialDeath(piWhoAmI);
        }

        public bool HasStoryDeath(int piWhoAmI)
        {
            return UWSpecialDeaths.HasSpecialDeath(piWhoAmI);
        }

        public bool ApplySpecialDeath(UWCreatureRef pOCreature, UWSpecialDeaths.Stage peStage, IUWWorld pIWorld, out Action pfAfterTalk)
        {
            // The first game's deaths start no talk of their own.
            pfAfterTalk = null;
            int liWhoAmI = pOCreature.Record != null ? pOCreature.Record.WhoAmI : 0;
            return UWSpecialDeaths.Apply(liWhoAmI, peStage, pIWorld, pOCreature);
        }
    }
}
