/*
 * Decides whether a liquid swallows an item by comparing its culling priority, raised by quantity,
 * against a range rolled as RangeBase plus UWRandom.Next(RangeDice). AlwaysSwallows and
 * NeverSwallows give the bounds that hold whatever the roll, taking the largest roll as RangeBase
 * + RangeDice - 1, which is 12.
 */
namespace UWDataImport.UWData
{
    public static class UWLiquidCulling
    {
        public const int RangeBase = 10;

        public const int ThrownIntoWaterTests = 2;

        public const int RangeDice = 3;

        public const int SecondChanceDice = 10;

        public const int LavaProofQualityClass = 3;
        public const int FireResistanceBit = 8;


        public static bool SecondChanceCouldSave(int piRange)
            => SecondChanceDice - 1 >= piRange;

        public static int RollRange()
            => RangeBase + UWRandom.Next(RangeDice);

        public static bool Swallows(int piCullingPriority, int piQuantity, int piRange)
        {
            // Every two extra items add one: priority 9 with quantity 4 gives 9 + 3/2 = 10,
            // swallowed at range 10 or more.
            int liQuantityBonus = piQuantity > 1 ? piQuantity - 1 : 0;
            return piCullingPriority + liQuantityBonus / 2 <= piRange;
        }

        public static bool SparedByLava(int piQualityClass, int piResistances)
            => piQualityClass == LavaProofQualityClass
               || (piResistances & FireResistanceBit) != 0;

        public static bool AlwaysSwallows(int piCullingPriority)
            => piCullingPriority <= RangeBase;

        public static bool NeverSwallows(int piCullingPriority)
            => piCullingPriority > RangeBase + RangeDice - 1;
    }
}
