namespace UWDataImport.UWData
{
    /// <summary>
    /// The tiles and game variables the story's set pieces name, as the original has them; the
    /// running values are the rules' (UWRulesStory).
    /// </summary>
    public static class UWQuestPlaces
    {
        public const int CupTileX = 24;
        public const int CupTileY = 45;
        public const int TyballPrisonTileX = 23;
        public const int TyballPrisonTileY = 56;
        public const int BurialTriggerTileX = 54;
        public const int BurialTriggerTileY = 52;
        public const int VoidTileX = 27;
        public const int VoidTileY = 23;
        public const int StartTileX = 32;
        public const int StartTileY = 2;
        public const int BullfrogGridOrigin = 48;
        public const int BullfrogVarX = 24;
        public const int BullfrogVarY = 25;
        public const int BullfrogVarRetries = 26;
        public const int BullfrogRetriesAtStart = 53;
        public const int BullfrogRetriesOnReset = 63;
        public const int VolcanoCentre = 32;
        public const int VolcanoRadius = 6;
    }
}
