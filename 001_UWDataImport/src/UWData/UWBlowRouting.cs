namespace UWDataImport.UWData
{
    /// <summary>What the world's bodies do with a blow that reaches them.</summary>
    public interface IUWBlowBodies
    {
        // Whether the target's body takes blows now (a dying creature does not).
        bool CreatureTakesBlows(UWDamageTarget pOTarget);
        void DamageBody(UWDamageTarget pOTarget, int piDamage, int piDamageType, int piAttacker);
        void PlayerStruckBy(int piAttacker);
        void DamagePlayer(UWDamageRequest pORequest);
        void StrikeThingInFlight(int piFlightIndex, int piDamage, int piDamageType);
    }

    /// <summary>
    /// Sends a blow to whoever it is aimed at: the player through the damage pipeline (and who
    /// struck is told), a creature or an object to its body while it takes blows, a thing in
    /// flight to the flying things.
    /// </summary>
    public static class UWBlowRouting
    {
        private const int PlayerIndex = 1;

        public static void Land(IUWBlowBodies pIBodies, UWDamageTarget pOTarget, UWBlow pOBlow)
        {
            switch (pOTarget.Kind)
            {
                case UWDamageTargetKind.Player:
                    // The player striking himself is told of no attacker.
                    if (pOBlow.Attacker > PlayerIndex)
                    {
                        pIBodies.PlayerStruckBy(pOBlow.Attacker);
                    }
                    pIBodies.DamagePlayer(pOBlow.PlayerRequest);
                    break;
                case UWDamageTargetKind.Creature:
                case UWDamageTargetKind.Object:
                    if (pIBodies.CreatureTakesBlows(pOTarget))
                    {
                        pIBodies.DamageBody(pOTarget, pOBlow.Damage, pOBlow.DamageType, pOBlow.Attacker);
                    }
                    break;
                case UWDamageTargetKind.InFlight:
                    pIBodies.StrikeThingInFlight(pOTarget.Index, pOBlow.Damage, pOBlow.DamageType);
                    break;
            }
        }
    }
}
