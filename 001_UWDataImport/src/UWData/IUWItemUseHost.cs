namespace UWDataImport.UWData
{
    /// <summary>
    /// The engine's side of using a carried thing (UWItemUse): the message scroll, the screen's
    /// flash, the curse, the spells a thing casts, the wands' wait, sleep, the seed, instruments and
    /// fishing. The running game's is UWItemUseHost.
    /// </summary>
    public interface IUWItemUseHost
    {
        void AddGeneralMessage(int piIndex);
        void AddMessage(string psMessage);
        void CursePlayer(int piDice);
        void FlashWindow(int piPaletteColour, float pfSeconds);
        /// <summary>Casts spell piSpellIndex of the spell list, as a thing casts it; false when refused.</summary>
        bool CastSpellFromObject(int piSpellIndex);
        bool CastSpellByClass(int piMajorClass, int piMinorClass);
        bool IsWandCoolingDown { get; }
        void StartWandCooldown();
        void PlayMagicItemRefused();
        bool TrySleep();
        void SleepPassedOut();
        bool TryPlantSeed();
        bool IsInstrument(int piObjectId);
        bool PlayInstrument(UWObject pOItem);
        bool TryFish();
    }
}
