namespace UWDataImport.UWData
{
    /// <summary>
    /// All an attack resolution asks of whoever is struck: what it is, its defence, and what it
    /// wears on the body part the blow was rolled on (0 head, 1 chest, 2 hands, 3 legs).
    /// </summary>
    public interface IUWAttackDefender
    {
        UWDefenderKind DefenderKind { get; }
        int Defence { get; }
        int ProtectionAt(int piPart);
        int ArmourAt(int piPart);
        bool IsArmourMetalAt(int piPart);
        void OnCriticalHit(int piPart);
    }
}
