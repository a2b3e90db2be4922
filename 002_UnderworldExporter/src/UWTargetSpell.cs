using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// A target spell reaching what the player picked: the creature spells turn the creature's mind
/// (fear, friendship, stillness) or poison it; the thing spells find a trap, name an enchantment
/// or open a lock.
/// </summary>
public static class UWTargetSpell
{
    public const int FleeMinor = 1;
    public const int BefriendMinor = 3;
    public const int PoisonMinor = 4;
    public const int ParalyseMinor = 5;
    public const int RemoveTrapMinor = 10;
    public const int NameEnchantmentMinor = 11;
    public const int OpenMinor = 12;

    /// <summary>The player's attacker index, for a blow the player's spell deals.</summary>
    private const int PlayerAttacker = 1;

    /// <summary>What the spell of the effect did to the target; Missed when it took nothing.</summary>
    public static UWTargetSpellRules.Result Cast(int piMinor, UWEntityInfo pOTarget)
    {
        if (pOTarget == null)
        {
            return UWTargetSpellRules.Result.Missed;
        }

        switch (piMinor)
        {
            case RemoveTrapMinor:
                return UWScene.Interaction != null && UWScene.Interaction.TryRemoveTrapWithSpell(pOTarget)
                    ? UWTargetSpellRules.Result.Spent : UWTargetSpellRules.Result.Missed;
            case NameEnchantmentMinor:
                return pOTarget.ObjectData != null && UWScene.Interaction != null && UWScene.Interaction.IdentifyItem(pOTarget.ObjectData)
                    ? UWTargetSpellRules.Result.Spent : UWTargetSpellRules.Result.Missed;
            case OpenMinor:
                return fOpen(pOTarget);
        }

        UWCritter lOCritter = pOTarget.GetComponentInParent<UWCritter>();
        if (lOCritter == null || lOCritter.IsDead)
        {
            return UWTargetSpellRules.Result.Missed;
        }

        switch (piMinor)
        {
            case FleeMinor:
                return lOCritter.Flee();
            case BefriendMinor:
                return lOCritter.Befriend();
            case ParalyseMinor:
                return lOCritter.Paralyse();
            case PoisonMinor:
                UWWorld lOWorld = UWScene.World;
                if (lOWorld == null)
                {
                    return UWTargetSpellRules.Result.Missed;
                }

                lOWorld.Damage(UWWorld.TargetOf(lOCritter, null),
                    UWBlow.Blast(UWTargetSpellRules.RollPoisonDamage(), UWTargetSpellRules.PoisonDamageType, PlayerAttacker));
                return UWTargetSpellRules.Result.Shown;
            default:
                return UWTargetSpellRules.Result.Missed;
        }
    }

    /// <summary>The open spell on a door or chest: its lock gives as to a master's pick.</summary>
    private static UWTargetSpellRules.Result fOpen(UWEntityInfo pOTarget)
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWLockState lODoorLock;
        UWObject lOContainerLock;
        UWDoor.ResolveLockTarget(pOTarget, lOLoader != null ? lOLoader.CurrentLevel : null, out lODoorLock, out lOContainerLock);
        UWLockRules.Outcome leOutcome = UWLockRules.Unlock(lODoorLock, lOContainerLock != null ? pOTarget.ObjectData : null, lOContainerLock,
            false, -UWLockRules.SpellSkill, null);
        return leOutcome == UWLockRules.Outcome.Opened || leOutcome == UWLockRules.Outcome.Unlocked
            ? UWTargetSpellRules.Result.Spent : UWTargetSpellRules.Result.Missed;
    }
}
