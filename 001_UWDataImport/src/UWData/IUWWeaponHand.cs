namespace UWDataImport.UWData
{
    /// <summary>What the weapon swing reads of the hand that holds it each tick.</summary>
    public interface IUWWeaponHand
    {
        bool IsCombatModeActive { get; }
        bool IsAttacking { get; }
        // The charge of the swing being held, 0..1.
        float AttackCharge { get; }
        bool IsRangedTargeting { get; }
    }
}
