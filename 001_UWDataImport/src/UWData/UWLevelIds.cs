namespace UWDataImport.UWData
{
    /// <summary>
    /// Stable UW level ids (the 1-based AWorld / GameLevel numbers). Shared by UW1 and UW2: the data-land
    /// placer and the LoD migration lookups are both keyed by these — the single place they're defined.
    /// </summary>
    public static class UWLevelIds
    {
        /// <summary>Old-style AWorld → GameLevel number (1..). 1=New Moonstone, 2=Cup of Wonder,
        /// 3=Bullfrog, 6=Lair, 7=Volcano, 8=Void.</summary>
        public static int Number(int piIndex) => piIndex + 1;

        public const int NewMoonstone = 1;
        public const int CupOfWonder = 2;
        public const int Bullfrog = 3;
        /// <summary>
        /// Levels 4 and 5 have no named constant here. The numbering still counts them, which is
        /// why Lair is 6.
        /// </summary>
        public const int Lair = 6;
        public const int Volcano = 7;
        public const int Void = 8;
    }
}
