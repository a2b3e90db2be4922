using UWDataImport.UWData;

/// <summary>
/// The player as the combat code reads a creature's row: the defence a blow is checked against,
/// and which things in the shield hand count as worn there.
/// </summary>
public static class UWPlayerCritterRow
{
    // The shields follow the rings and close the armour class (ids 59 to 63).
    public const int FirstShieldId = UWArmorItemMap.LastRingId + 1;
    public const int LastShieldId = 63;

    /// <summary>The Defense skill plus half the skill of the weapon in hand: 10 and 15 give 17.</summary>
    public static int GetDefence(int piDefence, int piWeaponSkill)
    {
        return piDefence + piWeaponSkill / 2;
    }

    /// <summary>Only a shield works from the shield hand; anything else held there does not.</summary>
    public static bool IsWornInShieldHand(int piItemId)
    {
        return piItemId >= FirstShieldId && piItemId <= LastShieldId;
    }
}
