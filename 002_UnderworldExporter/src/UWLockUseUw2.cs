using UWDataImport.UWData;

////
/// @file UWLockUseUw2.cs
/// @brief Key and lockpick use for the second game over
/// `UWLockRulesUw2` / `UWLockRules`. It arms the "use on what?" cursor and
/// resolves the target to a door or container lock. It then applies the key
/// toggle or the pick attempt, fires the unlock trap trigger and consumes a
/// broken pick. Finally it shows the resulting message. A door tap with a
/// matching key goes through the same path.
///

public static class UWLockUseUw2
{
    // First key object id; keys and the lockpick span ids 0x100–0x10e.
    private const int FirstKeysId = 256;

    // Object id of the lockpick.
    private const int LockpickId = 257;

    // Message index returned by a key toggle that unlocks.
    private const int UnlockingMessage = 6;

    // Trap activation class fired on unlocking.
    private const int UnlockTrapClass = 11;

    // Sound effect played when a lock is picked.
    private const int PickedSound = 19;

    /// <summary>True for keys and lockpicks.</summary>
    public static bool IsKeyOrLockpick(UWObject pOItem)
    {
        // Accepts ids 256 through 270, because 256 + 15 = 271 is excluded.
        return pOItem != null && pOItem.ID >= FirstKeysId && pOItem.ID < FirstKeysId + 15;
    }

    /// <summary>
    /// Arms the use-on cursor with the key or lockpick handler.
    /// Returns false when <paramref name="pOItem"/> is not a key or pick.
    /// </summary>
    public static bool Begin(UWObject pOItem, UWDataImport.DataImport pOData, UWInventoryModel pOInventory)
    {
        UWAttackUw2 lOAttack = UWAttackUw2.Current;
        // Nothing is armed without an attack controller, so a false return also covers that case.
        if (lOAttack == null || !IsKeyOrLockpick(pOItem))
        {
            return false;
        }

        if (pOItem.ID == LockpickId)
        {
            // Only the pick handler captures the inventory, because only a pick can break and be
            // consumed.
            lOAttack.AskUseOn(pOItem, pOData, (pOTarget, pOEntity, pbCarried) => fPick(pOItem, pOTarget, pOEntity, pbCarried, pOInventory));
        }
        else
        {
            lOAttack.AskUseOn(pOItem, pOData, (pOTarget, pOEntity, pbCarried) => fKey(pOItem, pOTarget, pOEntity, pbCarried));
        }

        return true;
    }

    /// <summary>
    /// Splits the use-on target into the door path and the carried /
    /// container path (<see cref="UWDoor.ResolveLockTarget"/>).
    /// </summary>
    private static void fResolve(UWObject pOTarget, UWEntityInfo pOEntity, bool pbCarried, out UWLockState pODoorLock, out UWObject pOContainerLock, out UWDoor pODoor)
    {
        pODoorLock = null;
        pODoor = null;
        // A carried item, or one with no scene entity, can only be a container lock, so both door
        // outputs stay null.
        if (pbCarried || pOEntity == null)
        {
            pOContainerLock = UWLockRules.FindLoadedLock(pOTarget);
            return;
        }

        UWLevelLoader lOLoader = UWScene.LevelLoader;
        // With no loader, a null level is passed on.
        UWDoor.ResolveLockTarget(pOEntity, lOLoader != null ? lOLoader.CurrentLevel : null, out pODoorLock, out pOContainerLock);
        // The door component is read separately because fKey takes the open state from it.
        pODoor = pOEntity.GetComponentInParent<UWDoor>();
    }

    /// <summary>
    /// A key used on a target: toggles the lock through
    /// <see cref="UWLockRules.ToggleWithKey"/>, fires the unlock trap when it
    /// unlocks, and shows the resulting message.
    /// </summary>
    private static void fKey(UWObject pOKey, UWObject pOTarget, UWEntityInfo pOEntity, bool pbCarried)
    {
        UWAttackUw2 lOAttack = UWAttackUw2.Current;
        if (lOAttack == null || pOTarget == null)
        {
            return;
        }
        fResolve(pOTarget, pOEntity, pbCarried, out UWLockState lODoorLock, out UWObject lOContainerLock, out UWDoor lODoor);

        // Open state: a door's own state, otherwise the object's.
        bool lbWillOpen = lODoor != null ? !lODoor.IsClosed : UWLockRules.IsOpenForKey(pOTarget);
        // The target object goes in only when a container lock resolved. A negative result means
        // nothing changed and no message is shown.
        int liMessage = UWLockRules.ToggleWithKey(lODoorLock, lOContainerLock != null ? pOTarget : null, lOContainerLock, lbWillOpen, pOKey);
        if (liMessage < 0)
        {
            return;
        }

        // Only an unlock fires the trap, not a re-lock.
        if (liMessage == UnlockingMessage)
        {
            fUnlockTriggers(pOTarget);
        }
        lOAttack.AddGeneralMessage(liMessage);
    }

    /// <summary>
    /// A lockpick used on a target: runs <see cref="UWLockRulesUw2.PickLock"/>
    /// with the lockpicking skill and dexterity, fires the unlock trap and
    /// plays the pick sound when picked, consumes a broken pick, and shows
    /// the resulting message.
    /// </summary>
    private static void fPick(UWObject pOPick, UWObject pOTarget, UWEntityInfo pOEntity, bool pbCarried, UWInventoryModel pOInventory)
    {
        UWAttackUw2 lOAttack = UWAttackUw2.Current;
        // Without vitals there is no skill or dexterity to roll with, so nothing happens and the
        // pick is never consumed.
        UWPlayerVitals lOVitals = UWVitalsUw2.Current != null ? UWVitalsUw2.Current.Vitals : null;
        if (lOAttack == null || pOTarget == null || lOVitals == null)
        {
            return;
        }
        fResolve(pOTarget, pOEntity, pbCarried, out UWLockState lODoorLock, out UWObject lOContainerLock, out UWDoor lODoor);

        UWLockRules.PickResult lResult = UWLockRulesUw2.PickLock(
            lODoorLock,
            lOContainerLock != null ? pOTarget : null,
            lOContainerLock,
            lOVitals.GetSkill(UWPlayerData.Skill.Lockpicking),
            lOVitals.Dexterity);

        if (lResult.Unlocked)
        {
            fUnlockTriggers(pOTarget);
            UWAudioService.PlayEffect(PickedSound, 0);
        }

        // A broken pick is consumed only when the inventory is known. One is taken from a stack,
        // otherwise the whole item is removed.
        if (lResult.Broke && pOInventory != null)
        {
            if (UWStackRules.TryTakeOne(pOPick))
            {
                pOInventory.NotifyChanged();
            }
            else
            {
                pOInventory.RemoveItem(pOPick);
            }
        }

        // The message is shown whatever the outcome, including a plain failed attempt.
        lOAttack.AddGeneralMessage(lResult.MessageIndex);
    }

    /// <summary>
    /// The first carried key that matches the closed, locked door's
    /// <see cref="UWDoor.LockId"/>.
    /// </summary>
    public static UWObject KeyAtHand(UWDoor pODoor, UWInventoryModel pOInventory, UWLevelLoader pOLoader)
    {
        // An open or unlocked door yields no key, so the tap goes on to normal door use.
        if (pODoor == null || !pODoor.IsClosed || !pODoor.IsLocked || pOInventory == null || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return null;
        }

        return UWObjectMechanics.FindMatchingKey(pOInventory.Backpack, pODoor.LockId, pOLoader.CurrentLevel.Masterlist);
    }

    /// <summary>
    /// Unlocks a door with the given key and fires the unlock trap.
    /// Returns true only when the key unlocked it.
    /// </summary>
    public static bool UnlockDoorWithKey(UWObject pOKey, UWDoor pODoor)
    {
        if (pOKey == null || pODoor == null)
        {
            return false;
        }

        // The open state is the inverse of IsClosed. Any result other than the unlocking message
        // returns false, including a re-lock.
        if (UWLockRules.ToggleWithKey(pODoor.LockState, null, null, !pODoor.IsClosed, pOKey) != UnlockingMessage)
        {
            return false;
        }
        // A door with no object data unlocks without firing the trap.
        if (pODoor.Data != null)
        {
            fUnlockTriggers(pODoor.Data);
        }
        return true;
    }

    /// <summary>
    /// Checks the unlock trap activation class at the target's own tile.
    /// </summary>
    private static void fUnlockTriggers(UWObject pOTarget)
    {
        // The trap check uses the target's own tile coordinates.
        UWTriggerSystem.CheckTrapUw2(pOTarget, UnlockTrapClass, pOTarget.TileX, pOTarget.TileY,
            UWScene.LevelLoader);
    }
}
