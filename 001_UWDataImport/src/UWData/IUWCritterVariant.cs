using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// What the creatures of each game do differently: the fight music and the deaths that a
    /// story attaches to certain creatures.
    /// </summary>
    public interface IUWCritterVariant
    {
        // The theme a creature asks for when it takes up a fight with the player.
        int CombatTheme { get; }

        // Whether a request for a theme leaves the one now playing alone.
        bool KeepsPlayingTheme(int piTheme, int piCurrentTheme, bool pbSwing);

        bool HasSpecialDeath(int piWhoAmI);

        // Whether the story gives the creature a death of its own, so time passing away from the
        // player leaves it where it is.
        bool HasStoryDeath(int piWhoAmI);

        // Runs a stage of a creature's special death; false refuses the death. A talk started by
        // it hands back what to run once the talk is over.
        bool ApplySpecialDeath(UWCreatureRef pOCreature, UWSpecialDeaths.Stage peStage, IUWWorld pIWorld, out Action pfAfterTalk);
    }
}
