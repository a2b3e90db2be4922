namespace UWDataImport.UWData {
    /// <summary>
    /// Whether a fishing rod may be cast here.
    ///
    /// The player's height must lie above the water's height less one, taken as an
    /// unsigned 16-bit value. Casting exactly level with the water is allowed; water
    /// at height 0 never allows it.
    /// </summary>
    public static class UWFishingRules {

        /// <summary>
        /// With water at 5, the player must be at 5 or above. Water at 0 wraps to 65535.
        /// </summary>
        public static bool WaterLowEnough(int piPlayerHeightSteps, int piWaterHeightSteps) {
            return piPlayerHeightSteps > (ushort) (piWaterHeightSteps - 1);
        }

    }
}
