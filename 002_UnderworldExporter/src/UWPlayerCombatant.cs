using UnityEngine;
using UWDataImport.UWData;

// The player character standing as the attack services' defender: protection reads for the
// hit check, and the critical hit's wear on the defender's items. The inventory and the
// interaction are resolved per use - they are scene state that comes and goes.
public sealed class UWPlayerCombatant : IUWAttackDefender
{
    private readonly UWCharacter mOCharacter;

    public UWPlayerCombatant(UWCharacter pOCharacter)
    {
        mOCharacter = pOCharacter;
    }

    public UWDefenderKind DefenderKind { get { return UWDefenderKind.Player; } }
    /// <summary>
    /// These read the character given at construction; only IsArmourMetalAt and OnCriticalHit
    /// resolve scene state.
    /// </summary>
    public int Defence { get { return mOCharacter.DefenceCheck; } }
    public int ProtectionAt(int piPart) { return mOCharacter.GetProtectionAt(piPart); }
    public int ArmourAt(int piPart) { return mOCharacter.GetArmourAt(piPart); }

    public bool IsArmourMetalAt(int piPart)
    {
        UWInventory oInventory = UWScene.Inventory;
        if (oInventory == null)
        {
            return false;
        }
        // Part 0 is head, 1 chest, 2 hand; any other value, negative included, is legs.
        UWArmorItemMap.BodySlot eSlot = piPart == 0 ? UWArmorItemMap.BodySlot.Head
            : piPart == 1 ? UWArmorItemMap.BodySlot.Chest
            : piPart == 2 ? UWArmorItemMap.BodySlot.Hand
            : UWArmorItemMap.BodySlot.Legs;
        UWObject oEquipped = oInventory.GetEquipped(eSlot);
        // No item counts as not metal; any item that is not leather counts as metal.
        return oEquipped != null && !UWCritterCombat.IsLeatherArmour((int)oEquipped.ID);
    }

    public void OnCriticalHit(int piPart)
    {
        Interaction oInteraction = UWScene.Interaction;
        // Without an interaction the hit wears nothing.
        if (oInteraction != null)
        {
            oInteraction.WearOnCriticalHit(piPart);
        }
    }
}
