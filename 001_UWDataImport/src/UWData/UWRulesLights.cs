namespace UWDataImport.UWData
{
    // The light: the oil flask's fuel (UWObjectMechanics) and the lights burning during a sleep
    // (UWSleepRules), and what glows in the world - the object ids, the light the palette shines them with
    // and whether they burn with open fire (UWLightSourceTable). The moonstone's level belongs to the
    // game's levels (UWRulesLevels).
    public sealed class UWRulesLights
    {
        /// <summary>
        /// 32 of 63 is about half a full light.
        /// </summary>
        [UWRule(typeof(UWObjectMechanics), "OilFlaskFill", "Fuel (quality points, 63 full) a flask of oil gives a lantern or a torch.", Minimum = 0)]
        public int OilFlaskFill = 32;
        /// <summary>
        /// An eight-hour sleep counts 8 * 180 = 1440 ticks of burning.
        /// </summary>
        [UWRule(typeof(UWSleepRules), "SleepTicksPerHour", "Player ticks a sleeping hour counts for the carried lights' burning.", Minimum = 0)]
        public int SleepTicksPerHour = 180;

        public readonly SourceRules Sources = new SourceRules();

        public sealed class SourceRules
        {
            /// <summary>
            /// Ids, PaletteLightLevel and OpenFire are read by index together: entry 2 of each
            /// belongs to the same light. A file must give all nine numbers of each list. Moving an
            /// id to another place means moving its light level and fire flag the same way.
            /// </summary>
            [UWRule(typeof(UWLightSourceTable), "OriginalIds",
                "The object ids that glow: torch, candle, lantern, campfire, fire elemental, glowing stone, mushroom, orb, orb stone (9 numbers).", Minimum = 0)]
            public int[] Ids = (int[])UWLightSourceTable.OriginalIds.Clone();
            [UWRule(typeof(UWLightSourceTable), "OriginalPaletteLightLevels",
                "Palette mode: the light level each of them shines with, in the order of ids (9 numbers, 0-7).", Minimum = 0)]
            public int[] PaletteLightLevel = (int[])UWLightSourceTable.OriginalPaletteLightLevels.Clone();
            [UWRule(typeof(UWLightSourceTable), "OriginalOpenFire",
                "1 for open fire, 0 for a steady light, in the order of ids (9 numbers).", Minimum = 0)]
            public int[] OpenFire = (int[])UWLightSourceTable.OriginalOpenFire.Clone();
        }
    }
}
