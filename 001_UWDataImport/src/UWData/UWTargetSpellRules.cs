namespace UWDataImport.UWData
{
    public static class UWTargetSpellRules
    {
        /// <summary>
        /// The poison slash damage of object properties unused[10]: five d4.
        /// </summary>
        public const int PoisonDiceCount = 5;
        public const int PoisonDieRange = 4;
        public const int PoisonDamageType = 19;

        public static int RollPoisonDamage()
        {
            // Dice and sides are read from UWRules.Current at each roll.
            return UWRandom.RollDice(UWRules.Current.Magic.Poison.Dice, UWRules.Current.Magic.Poison.Sides);
        }

        /// <summary>
        /// HitCritterGoal draws the spell effect only for Shown.
        /// </summary>
        public enum Result
        {
            Missed,
            Spent,
            Shown,
            // The names other callers give a spell that took nothing.
            NoEffect = Missed,
            NothingHappens = Missed,
            Unknown = Missed
        }
    }
}
