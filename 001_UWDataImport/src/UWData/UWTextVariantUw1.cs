using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// UW1's places in its message block - the indices the games' code uses for the texts
    /// that get pieces pasted into them. General messages keep their own ids.
    /// </summary>
    public sealed class UWTextVariantUw1 : IUWTextVariant
    {
        public int GeneralMessage(int piFirstGameId)
        {
            // UW1 is the numbering the general message ids are given in, so each id maps to
            // itself.
            return piFirstGameId;
        }

        /// <summary>
        /// This gives the repair result ranges 141-142 and 144-146.
        /// </summary>
        public int CannotRepairMessage { get { return 143; } }
        public int RepairEstimatePrefix { get { return 217; } }
        public int RepairEstimateInfix { get { return 218; } }
        public int RepairEstimateSuffix { get { return 219; } }
        public int FirstRepairDifficultyWord { get { return 220; } }
        public int TheftMessageBase { get { return 226; } }
        public int LevelUpMessage { get { return 148; } }
        public int FirstTasteMessage { get { return 173; } }
        public int ShrineAdvancedGreatlyMessage { get { return 29; } }
        public int ShrineAdvancedMessage { get { return 30; } }

        private IReadOnlyList<UWTextFragments.Use> mOUses;

        public IReadOnlyList<UWTextFragments.Use> FragmentUses
        {
            // Built on first read and cached. Build gives every use the game Uw1.
            get { return mOUses ?? (mOUses = UWTextFragments.Build(UWGame.Uw1, this)); }
        }
    }
}
