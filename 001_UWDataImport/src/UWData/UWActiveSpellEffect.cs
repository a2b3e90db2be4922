namespace UWDataImport.UWData
{
    /// <summary>
    /// One lasting spell on the player: its class and effect (each below 16, as the player record
    /// packs them) and the stability left, counted down as it wears off.
    /// </summary>
    public readonly struct UWActiveSpellEffect
    {
        public readonly int MajorClass;
        public readonly int MinorClass;
        public readonly int Stability;

        public UWActiveSpellEffect(int piMajorClass, int piMinorClass, int piStability)
        {
            MajorClass = piMajorClass;
            MinorClass = piMinorClass;
            Stability = piStability;
        }
    }
}
