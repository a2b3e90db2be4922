using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The first game's creatures whose death the story marks: when Tybal dies, the move triggers
    /// of his prison go with him. The second game's are UWSpecialDeathsUw2.
    /// </summary>
    public static class UWSpecialDeaths
    {
        public enum Stage
        {
            /// <summary>About to die: false refuses the death.</summary>
            Dying,
            Dead
        }

        public static bool HasSpecialDeath(int piWhoAmI)
        {
            return piWhoAmI == UWTybalOrbRules.TybalWhoAmI;
        }

        /// <summary>What the death does; true lets it happen (every first-game death does).</summary>
        public static bool Apply(int piWhoAmI, Stage peStage, IUWWorld pIWorld, UWCreatureRef pOCreature)
        {
            if (peStage != Stage.Dead || !HasSpecialDeath(piWhoAmI) || pIWorld == null || pIWorld.Level == null)
            {
                return true;
            }

            UWRulesStory.TyballPrisonRules lOPrison = pIWorld.Session != null
                ? pIWorld.Session.Rules.Story.TyballPrison
                : new UWRulesStory.TyballPrisonRules();
            UWTile lOTile = pIWorld.Level.GetTile(lOPrison.TileX, lOPrison.TileY);
            if (lOTile == null)
            {
                return true;
            }

            foreach (UWObject lOTrigger in new List<UWObject>(lOTile.ObjectsInTile))
            {
                if (lOTrigger != null && lOTrigger.ID == UWTrapRules.MoveTriggerId)
                {
                    pIWorld.Remove(lOTrigger);
                }
            }

            return true;
        }
    }
}
