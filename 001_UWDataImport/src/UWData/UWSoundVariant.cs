namespace UWDataImport.UWData
{
    /// <summary>
    /// The sound variant of Ultima Underworld 1, which plays every effect as recorded.
    /// </summary>
    public sealed class UWSoundVariantUw1 : IUWSoundVariant
    {
        public int PlayedEffect(int piEffect)
        {
            return piEffect;
        }
    }

    /// <summary>
    /// The sound variant of Ultima Underworld 2, which plays effect 90 as 1 and effect 91 as 2.
    /// </summary>
    public sealed class UWSoundVariantUw2 : IUWSoundVariant
    {
        public int PlayedEffect(int piEffect)
        {
            // Only 90 and 91 are replaced. Every other number, negatives included, passes through
            // unchanged.
            switch (piEffect)
            {
                case 90:
                    return 1;
                case 91:
                    return 2;
                default:
                    return piEffect;
            }
        }
    }
}
