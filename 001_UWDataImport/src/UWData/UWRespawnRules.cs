namespace UWDataImport.UWData
{
    /// <summary>
    /// When the wandering monsters come: the anchors of the respawn rules (UWRulesRespawn) and
    /// the five-minute block's roll.
    /// </summary>
    public static class UWRespawnRules
    {
        // The five-minute block calls the wandering monsters with one chance in this.
        public const int Chance = 4;
        // A creation trap fires only this many tiles or more from the player.
        public const int PlayerNearTiles = 8;

        /// <summary>The five-minute block's roll: true with one chance in the rules' number.</summary>
        public static bool RollOpportunity()
        {
            return UWRandom.Next(UWRules.Current.Respawn.ChanceInN) == 0;
        }
    }
}
