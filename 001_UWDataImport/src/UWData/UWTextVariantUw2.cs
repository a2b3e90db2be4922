using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// UW2's places in its message block - the indices the games' code uses for the texts
    /// that get pieces pasted into them. UW1's general message ids map onto UW2's, and UW2
    /// has no shrine advancement messages (-1).
    /// </summary>
    public sealed class UWTextVariantUw2 : IUWTextVariant
    {
        private const int CannotBarterContainer = 202;
        private const int RunesOnly = 263;
        private const int DoesNotFit = 264;
        private const int NoPlaceToPut = 275;

        public int GeneralMessage(int piFirstGameId)
        {
            // Only these four UW1 ids have a UW2 counterpart. Any other id gives -1.
            switch (piFirstGameId)
            {
                case 187: return CannotBarterContainer;
                case 248: return RunesOnly;
                case 249: return DoesNotFit;
                case 259: return NoPlaceToPut;
                default: return -1;
            }
        }

        /// <summary>
        /// This gives the repair result ranges 155-156 and 158-160.
        /// </summary>
        public int CannotRepairMessage { get { return 157; } }
        public int RepairEstimatePrefix { get { return 232; } }
        public int RepairEstimateInfix { get { return 233; } }
        public int RepairEstimateSuffix { get { return 234; } }
        public int FirstRepairDifficultyWord { get { return 235; } }
        public int TheftMessageBase { get { return 241; } }
        public int LevelUpMessage { get { return 162; } }
        public int FirstTasteMessage { get { return 188; } }
        /// <summary>
        /// -1 makes Build leave out both shrine uses for UW2.
        /// </summary>
        public int ShrineAdvancedGreatlyMessage { get { return -1; } }
        public int ShrineAdvancedMessage { get { return -1; } }

        private IReadOnlyList<UWTextFragments.Use> mOUses;

        public IReadOnlyList<UWTextFragments.Use> FragmentUses
        {
            // Built on first read and cached. Build gives every use the game Uw2.
            get { return mOUses ?? (mOUses = UWTextFragments.Build(UWGame.Uw2, this)); }
        }
    }
}
