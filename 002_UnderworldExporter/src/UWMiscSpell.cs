using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The word spells (class 11) that wait for a target: Strengthen Door on a door, and what such a
/// spell does to a carried thing.
/// </summary>
public static class UWMiscSpell
{
    /// <summary>"Nothing happens".</summary>
    public const int NothingHappensMessage = 272;
    /// <summary>"The door is strengthened".</summary>
    private const int StrengthenedMessage = 271;
    /// <summary>A strengthened lock's difficulty: the hardest a pick can still open.</summary>
    private const int StrengthenedDifficulty = UWLockRules.Unpickable - 1;

    /// <summary>The spell of the effect on the picked world thing.</summary>
    public static void CastOnTarget(int piMinor, UWEntityInfo pOTarget, Interaction pOInteraction, UWLevelLoader pOLoader)
    {
        if (pOInteraction == null)
        {
            return;
        }

        UWDoor lODoor = pOTarget != null ? pOTarget.GetComponentInParent<UWDoor>() : null;
        if (piMinor != UWMiscSpellRules.StrengthenDoorSpell || lODoor == null || lODoor.Data == null)
        {
            pOInteraction.AddGeneralMessage(NothingHappensMessage);
            return;
        }

        // The door takes no more wear, and its lock gives to only the best of picks.
        lODoor.Data.Quality = UWObjectIds.MaxQuality;
        UWObject lOLock = lODoor.LockState.LockObject;
        if (lOLock != null && UWLockRules.DifficultyOf(lOLock) < StrengthenedDifficulty)
        {
            lOLock.ZPos = (lOLock.ZPos & 7) | (StrengthenedDifficulty << 3);
        }

        lODoor.WriteStateToData();
        pOInteraction.AddGeneralMessage(StrengthenedMessage);
    }

    /// <summary>A targeted word spell on a carried thing: none of them acts on one.</summary>
    public static void CastOnItem(int piMinor, UWObject pOItem, Interaction pOInteraction)
    {
        if (pOInteraction != null && pOItem != null)
        {
            pOInteraction.AddGeneralMessage(NothingHappensMessage);
        }
    }
}
