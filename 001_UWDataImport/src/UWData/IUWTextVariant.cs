using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// One game's places in its message block (UWTextVariantUw1, UWTextVariantUw2): the
    /// indices of the texts that get pieces pasted into them. -1 where the game has none.
    /// </summary>
    public interface IUWTextVariant
    {
        // The game's own index of a general message numbered as the first game numbers it.
        int GeneralMessage(int piFirstGameId);
        int CannotRepairMessage { get; }
        int RepairEstimatePrefix { get; }
        int RepairEstimateInfix { get; }
        int RepairEstimateSuffix { get; }
        int FirstRepairDifficultyWord { get; }
        int TheftMessageBase { get; }
        int LevelUpMessage { get; }
        int FirstTasteMessage { get; }
        int ShrineAdvancedGreatlyMessage { get; }
        int ShrineAdvancedMessage { get; }
        IReadOnlyList<UWTextFragments.Use> FragmentUses { get; }
    }
}
