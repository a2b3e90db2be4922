namespace UWDataImport.UWData {
    // The barred stripe's palette indices, recoloured through the light levels.
    public static class UWPortcullisLook {
        public const int FirstGameBase = 104;

        // the stripe's levels, remapped from a base index
        public static readonly int[] StripeLevels = { 3, 5, 6, 8, 9 };
        public static int[] StripeIndices(int piBase, UWLightLevels pOLevels) {
            int[] laIndices = new int[StripeLevels.Length];
            for (int liRow = 0; liRow < StripeLevels.Length; liRow++) {
                // With no levels, every stripe row gets the base index itself.
                laIndices[liRow] = pOLevels != null ? pOLevels.Remap(StripeLevels[liRow], piBase) : piBase;
            }
            return laIndices;
        }
    }
}
