/*
 * Holds the carrying capacity and the reach limits as mutable fields, each tagged with the UWRule
 * key of the class that reads it; the reach values sit in one nested object.
 */
namespace UWDataImport.UWData
{
    // What the hand reaches and how much the player carries: the carrying capacity per point of Strength
    // (UWPlayerData), the reach of the look, the use and the take (UWReachRules).
    public sealed class UWRulesInventory
    {
        /// <summary>
        /// At 20, Strength 15 gives 300 tenths, which is 30 stones.
        /// </summary>
        [UWRule(typeof(UWPlayerData), "WeightPerStrength",
            "Carrying capacity (tenths of a stone) per point of Strength, given to a new character; a save keeps its own.")]
        public int CarryPerStrength = 20;

        public readonly ReachRules Reach = new ReachRules();

        public sealed class ReachRules
        {
            /// <summary>
            /// The distance is compared squared, so 144 stands for 12 eighths of a tile.
            /// </summary>
            [UWRule(typeof(UWReachRules), "UseDistanceSquared",
                "The bare hand's reach for using and taking, squared, in eighths of a tile (144: one and a half tiles).", Minimum = 1)]
            public int UseDistanceSquared = 144;
            /// <summary>
            /// 400 is 20 eighths, two and a half tiles.
            /// </summary>
            [UWRule(typeof(UWReachRules), "PoleDistanceSquared",
                "The reach with a pole in hand, squared, in eighths of a tile.", Minimum = 1)]
            public int PoleDistanceSquared = 400;
            [UWRule(typeof(UWReachRules), "LookDetailDistanceSquared",
                "Within this squared distance a look at a fixed thing shows its picture.", Minimum = 1)]
            public int LookDetailDistanceSquared = 72;
            /// <summary>
            /// At 8 steps per floor level, 24 reaches three levels up; Below, at 12, reaches one
            /// and a half levels down.
            /// </summary>
            [UWRule(typeof(UWReachRules), "ReachAbove",
                "How far above the feet a thing may be, in height steps (8 to a floor level).", Minimum = 0)]
            public int Above = 24;
            [UWRule(typeof(UWReachRules), "ReachBelow", "How far below the feet a thing may be, in height steps.", Minimum = 0)]
            public int Below = 12;
        }
    }
}
