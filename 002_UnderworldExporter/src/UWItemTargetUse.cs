/*
 * Applies an item used on a target, either a carried inventory item or a world entity, and spends
 * the item when the result says so. Apply sends the item to OnCarried when a carried target is
 * given or the rules say the item takes one; otherwise it sends the item to OnWorld with the
 * entity found at the world point, and OnCrosshair feeds OnWorld from the crosshair. OnWorld first
 * requires the target to be reachable, then asks UWItemTargetRules for an Action from the item and
 * the target's sort, and passes it to fApplyToWorld; a false result there produces the refusal
 * message. The action helpers get a result from UWItemApplications or UWLockRules, then post its
 * message, consume the item and change the world or inventory as that result reports.
 */
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// Item-on-target side effects: locks, oil and repair, spikes, rocks, the orb and bones.
/// The rule half (requirements, post-use state) stays in the UWDataImport.UWData item and
/// lock rules; this layer applies the result to the world or a carried item and spends
/// the used item.
/// </summary>
public static class UWItemTargetUse
{
    /// <summary>
    /// The return value tells whether use mode is kept, and only the carried route can return true;
    /// the world route returns false even when an action was applied. A non-null carried target
    /// wins even for items whose rules don't take carried targets. An item that takes carried
    /// targets goes to OnCarried even with a null target, which then returns false.
    /// </summary>
    public static bool Apply(Interaction pOInteraction, UWObject pOItem, UWObject pOCarriedTarget, Vector2? pOWorldPoint = null)
    {
        if (pOInteraction == null || pOItem == null)
        {
            return false;
        }

        if (pOCarriedTarget != null || UWItemTargetRules.TakesCarriedTarget(pOItem.ID))
        {
            return OnCarried(pOInteraction, pOItem, pOCarriedTarget);
        }

        // Without a point nothing happens and false is returned; TryGetEntityAt may give null,
        // which OnWorld ignores.
        if (pOWorldPoint.HasValue)
        {
            OnWorld(pOInteraction, pOItem, pOInteraction.TryGetEntityAt(pOWorldPoint.Value, pOItem));
        }

        return false;
    }

    public static void OnCrosshair(Interaction pOInteraction, UWObject pOItem)
    {
        // Does nothing while a spell is being targeted.
        if (pOInteraction == null || pOItem == null || pOInteraction.IsSpellTargeting)
        {
            return;
        }

        OnWorld(pOInteraction, pOItem, pOInteraction.TryGetEntityAtCrosshair(pOItem));
    }

    public static void OnWorld(Interaction pOInteraction, UWObject pOItem, UWEntityInfo pOTarget)
    {
        if (pOInteraction == null || pOItem == null || pOTarget == null)
        {
            return;
        }
        // When TryReachTarget fails, the method returns silently, without the refusal message; 95
        // is passed through as given.
        if (!pOInteraction.TryReachTarget(pOTarget, pOItem, 95))
        {
            return;
        }

        // Item ID 216 calls the character's OnStatusPassDue before the action is chosen, whatever
        // that action turns out to be.
        if (pOItem.ID == 216)
        {
            UWScene.Character?.OnStatusPassDue();
        }

        // A target without object data gets ID -1, so SortOf classifies it from -1 and the door
        // flag.
        int dDataId = pOTarget.ObjectData?.ID ?? -1;
        UWItemTargetRules.Action dActionToTake = UWItemTargetRules.OnTarget(pOItem,
            UWItemTargetRules.SortOf(dDataId, pOTarget.IsDoor));

        if (!fApplyToWorld(pOInteraction, pOItem, pOTarget, dActionToTake))
        {
            fRefuse(pOInteraction, pOItem);
        }
    }

    public static bool OnCarried(Interaction pOInteraction, UWObject pOItem, UWObject pOTarget)
    {
        if (pOInteraction == null || pOItem == null || pOTarget == null)
        {
            return false;
        }

        // The carried route always uses TargetSort.Carried, so the action depends only on the
        // item; actions absent from the switch do nothing here, but their KeepsUseMode answer is
        // still returned.
        UWItemTargetRules.Action dAction = UWItemTargetRules.OnTarget(pOItem, UWItemTargetRules.TargetSort.Carried);
        switch (dAction)
        {
            case UWItemTargetRules.Action.Repair:
                pOInteraction.TryRepairItem(pOTarget);
                break;
            case UWItemTargetRules.Action.Oil:
                // Message 178 is shown when oiling wasn't handled or when the inventory or game
                // data is missing.
                if (!fTryOilItem(pOInteraction, pOTarget, pOItem))
                {
                    pOInteraction.AddGeneralMessage(178);
                }
                break;
            case UWItemTargetRules.Action.NoEffect:
                pOInteraction.AddGeneralMessage(133);
                break;
            case UWItemTargetRules.Action.PoleOnCarried:
                // Runs the status hook, then shows message 159; the target itself is left
                // untouched.
                UWScene.Character?.OnStatusPassDue();
                pOInteraction.AddGeneralMessage(159);
                break;
            case UWItemTargetRules.Action.Spike:
                // SpikeDoor is called with the door flag false, and only the message index of its
                // result is used.
                pOInteraction.AddGeneralMessage(
                    UWItemApplications.SpikeDoor(pOTarget, false).MessageIndex);
                break;
            case UWItemTargetRules.Action.PickLock:
                // A carried item has no door lock, so that argument is null and the item itself
                // serves as the container whose loaded lock is looked up.
                fPickLock(pOInteraction, null, pOTarget, UWLockRules.FindLoadedLock(pOTarget));
                break;
            case UWItemTargetRules.Action.ToggleLock:
                // Openness comes from IsOpenForKey, since a carried item has no UWDoor in its
                // parents.
                fToggleLock(pOInteraction, null, pOTarget,
                    UWLockRules.FindLoadedLock(pOTarget),
                    UWLockRules.IsOpenForKey(pOTarget), pOItem);
                break;
        }

        return UWItemTargetRules.KeepsUseMode(dAction);
    }

    private static void fRefuse(Interaction pOInteraction, UWObject pOItem)
    {
        // Builds item-specific refusal text from the game data and the item ID.
        pOInteraction.AddMessage(UWItemMessages.CannotBeUsedOnThat(
            pOInteraction.GameData, pOItem.ID));
    }

    /// <summary>
    /// True means handled, even when nothing visible happened (Ignore). False makes the
    /// caller show the refusal message.
    /// </summary>
    private static bool fApplyToWorld(Interaction pOInteraction, UWObject pOItem, UWEntityInfo pOTarget, UWItemTargetRules.Action peAction)
    {
        switch (peAction)
        {
            case UWItemTargetRules.Action.Ignore:
                return true;
            case UWItemTargetRules.Action.FireSwitch:
                // A target that isn't a switch still counts as handled: it shows message 159
                // instead of the refusal, and only a real switch gets message 158 and a trigger
                // fire.
                if (pOTarget.ObjectData == null || pOTarget.ObjectData.GetCategory() != UWObject.ObjectCategoryEnum.Switch)
                {
                    pOInteraction.AddGeneralMessage(159);
                    return true;
                }
                pOInteraction.AddGeneralMessage(158);
                UWTriggerSystem.TryFireSwitch(pOTarget.ObjectData, pOInteraction.LevelLoader, pOInteraction);
                return true;
            case UWItemTargetRules.Action.PickLock:
                // Lock picking and key toggling report handled even when their helper returns
                // early, so the refusal message never appears for them.
                fTryPickLock(pOInteraction, pOTarget, pOItem);
                return true;
            case UWItemTargetRules.Action.KeyOfInfinity:
                return fTryKeyOfInfinity(pOInteraction, pOTarget, pOItem);
            case UWItemTargetRules.Action.Bones:
                return UWEndgame.UseBones(pOItem, pOTarget, pOInteraction, pOInteraction.Inventory, UWScene.LevelLoader);
            case UWItemTargetRules.Action.Spike:
                return fTrySpikeDoor(pOInteraction, pOTarget, pOItem);
            case UWItemTargetRules.Action.BreakRock:
                return fTryBreakRock(pOInteraction, pOTarget);
            case UWItemTargetRules.Action.OrbRock:
                return fTryUseOrbRock(pOInteraction, pOTarget, pOItem);
            case UWItemTargetRules.Action.ToggleLock:
                fTryToggleDoorLockWithKey(pOInteraction, pOTarget, pOItem);
                return true;
            // Any other action, such as Repair, Oil or NoEffect, returns false, so the caller
            // shows the refusal message.
            default:
                return false;
        }
    }

    private static bool fTrySpikeDoor(Interaction pOInteraction, UWEntityInfo pOTarget, UWObject pOSpike)
    {
        if (pOTarget == null || pOTarget.ObjectData == null)
        {
            return false;
        }
        // The closed flag is true when the target is a door and either no UWDoor is found in its
        // parents or that door is closed; for a non-door target it is always false.
        UWDoor dDoorOnTarget = pOTarget.IsDoor ? pOTarget.GetComponentInParent<UWDoor>() : null;
        UWItemApplications.Result dResult = UWItemApplications.SpikeDoor(pOTarget.ObjectData,
            pOTarget.IsDoor && (dDoorOnTarget == null || dDoorOnTarget.IsClosed));
        // Negative indices are skipped, so a result can carry no message.
        if (dResult.MessageIndex >= 0)
        {
            pOInteraction.AddGeneralMessage(dResult.MessageIndex);
        }
        if (dResult.ItemUsed && pOInteraction.Inventory != null)
        {
            // One spike is consumed, and only when the result reports it used.
            pOInteraction.Inventory.TryConsumeOne(pOSpike);
        }
        // True is returned even when the spike had no effect, so a target with object data never
        // gets the refusal.
        return true;
    }

    private static bool fTryUseOrbRock(Interaction pOInteraction, UWEntityInfo pOTarget, UWObject pORock)
    {
        if (pOTarget == null || pOTarget.ObjectData == null || pOInteraction.LevelLoader == null)
        {
            return false;
        }
        UWItemApplications.Result dResult = UWItemApplications.UseOrbRock(pOTarget.ObjectData);
        // The orb is broken only when the target changed, and the rock is removed with RemoveItem
        // instead of TryConsumeOne.
        if (dResult.TargetChanged)
        {
            fBreakOrb(pOInteraction.LevelLoader, pOTarget);
        }
        if (dResult.ItemUsed && pOInteraction.Inventory != null && pORock != null)
        {
            pOInteraction.Inventory.RemoveItem(pORock);
        }
        // The message is posted whatever the outcome.
        pOInteraction.AddGeneralMessage(dResult.MessageIndex);
        return true;
    }

    public static void SmashOrb(Interaction pOInteraction, UWEntityInfo pOOrb)
    {
        // Breaks the orb without spending any item; the message appears only when the orb actually
        // changed, and once OrbDestroyed is set, later calls return at once.
        if (pOInteraction == null || pOOrb == null || pOOrb.ObjectData == null
            || pOInteraction.LevelLoader == null || UWGameFlags.OrbDestroyed)
        {
            return;
        }
        UWItemApplications.Result dResult = UWItemApplications.UseOrbRock(pOOrb.ObjectData);
        if (!dResult.TargetChanged)
        {
            return;
        }
        fBreakOrb(pOInteraction.LevelLoader, pOOrb);
        pOInteraction.AddGeneralMessage(dResult.MessageIndex);
    }

    private static void fBreakOrb(UWLevelLoader pOLevelLoader, UWEntityInfo pOOrb)
    {
        // The same flag is checked here because fTryUseOrbRock reaches this method without the
        // check in SmashOrb.
        if (UWGameFlags.OrbDestroyed)
        {
            return;
        }
        // The position is captured before the orb is removed, and effect 452 is spawned there.
        Vector3 dOrbPosition = pOOrb.transform.position;
        pOLevelLoader.RemoveObjectFromWorld(pOOrb.ObjectData);
        pOLevelLoader.SpawnEffectAt(452, dOrbPosition, 0.6f, 0f, 0);
        if (UWScene.Character != null)
        {
            UWTybalOrbRules.OnOrbDestroyed(UWScene.Character.Vitals);
        }
        System.Collections.Generic.List<UWCritter> dCritters = new System.Collections.Generic.List<UWCritter>();
        // Searches the whole level with no creature filter, then weakens every critter flagged
        // IsTybal.
        UWWorld.Of(pOLevelLoader).FindCritters(UWTileArea.WholeLevel, UWCreatureFilter.Any, dCritters);
        for (int i = 0; i < dCritters.Count; i++)
        {
            if (dCritters[i].IsTybal)
            {
                dCritters[i].WeakenByBrokenOrb();
            }
        }
    }

    private static bool fTryBreakRock(Interaction pOInteraction, UWEntityInfo pOTarget)
    {
        UWLevelLoader dLevelLoader = pOInteraction.LevelLoader;
        if (pOTarget == null || pOTarget.ObjectData == null || dLevelLoader == null)
        {
            return false;
        }

        UWObject dRock = pOTarget.ObjectData;
        // The rules decide from the rock's ID alone whether it breaks and into which pieces.
        UWItemApplications.RockResult dResult = UWItemApplications.BreakRock(dRock.ID);
        if (dResult.Broken)
        {
            UWTilePos dTilePos = new UWTilePos(dRock.TileX, dRock.TileY);
            Vector3 dPosition = pOTarget.transform.position;
            for (int i = 0; i < dResult.Pieces.Length; i++)
            {
                // Each piece is a clone of the rock with Link cleared, then given the piece's
                // object ID; a positive quantity is stored through a ushort cast, so a quantity of
                // 65536 would become 0.
                UWObject dPiece = UWObject.Clone(dRock, null);
                dPiece.Link = 0;
                UWObjectMechanics.SetObjectId(dPiece, dResult.Pieces[i].ObjectId, pOInteraction.GameData?.Textures);
                if (dResult.Pieces[i].Quantity > 0)
                {
                    dPiece.HasQuantity = true;
                    dPiece.Quantity = (ushort)dResult.Pieces[i].Quantity;
                }
                // Pieces are spawned around the rock's position and tile at its ZPos before the
                // rock itself is removed.
                dLevelLoader.SpawnScatteredAround(dPiece, dPosition, 6, dTilePos,
                    false, false, false, true, dRock.ZPos);
            }
            dLevelLoader.RemoveObjectFromWorld(dRock);
        }
        // The message is shown and true returned whether or not the rock broke.
        pOInteraction.AddGeneralMessage(dResult.MessageIndex);
        return true;
    }

    private static bool fTryOilItem(Interaction pOInteraction, UWObject pOTarget, UWObject pOFlask)
    {
        UWInventory dInventory = pOInteraction.Inventory;
        DataImport dDataImport = pOInteraction.GameData;
        if (pOTarget == null || dInventory == null || dDataImport == null)
        {
            return false;
        }

        UWItemApplications.Result dResult = UWItemApplications.ApplyOil(pOTarget, dDataImport);
        // When the result isn't handled, there is no message and no consumption, and false lets
        // OnCarried show message 178.
        if (!dResult.Handled)
        {
            return false;
        }

        if (dResult.MessageIndex >= 0)
        {
            pOInteraction.AddGeneralMessage(dResult.MessageIndex);
        }
        if (dResult.ItemUsed)
        {
            dInventory.TryConsumeOne(pOFlask);
        }
        // The inventory is notified only when the oiled target changed.
        if (dResult.TargetChanged)
        {
            dInventory.NotifyChanged();
        }
        return true;
    }

    private static bool fTryKeyOfInfinity(Interaction pOInteraction, UWEntityInfo pOTarget, UWObject pOKey)
    {
        UWObject dDoor = pOTarget != null ? pOTarget.ObjectData : null;
        DataImport dDataImport = pOInteraction.GameData;
        // The key works only on object ID 366 when it has a texture whose wall terrain is
        // InfinityMachineSurface, with terrain data loaded. Any other case shows message 133 and
        // still returns true, so no refusal follows.
        if (dDoor == null || dDoor.ID != 366 || dDoor.Texture == null
            || dDataImport == null || dDataImport.Terrain == null || !dDataImport.Terrain.IsLoaded
            || dDataImport.Terrain.GetWallTerrain(dDoor.Texture.Index) != UWTerrain.TerrainType.InfinityMachineSurface)
        {
            pOInteraction.AddGeneralMessage(133);
            return true;
        }

        if (pOInteraction.Inventory != null)
        {
            // The key is consumed before the open trigger fires with the player as setter.
            pOInteraction.Inventory.TryConsumeOne(pOKey);
        }

        UWTriggerSystem.TryFireOpenTrigger(dDoor, pOInteraction.LevelLoader, pOInteraction, UWTrapRules.Setter.Player);
        return true;
    }

    private static void fTryPickLock(Interaction pOInteraction, UWEntityInfo pOTarget, UWObject pOLockpick)
    {
        UWLevelLoader dLevelLoader = pOInteraction.LevelLoader;
        if (pOTarget == null || pOLockpick == null || dLevelLoader == null || dLevelLoader.CurrentLevel == null)
        {
            return;
        }

        UWLockState dDoorLock;
        UWObject dContainer;
        // When ResolveLockTarget yields a container lock, the target's object is passed as the
        // container; otherwise only the door lock is used.
        UWDoor.ResolveLockTarget(pOTarget, dLevelLoader.CurrentLevel, out dDoorLock, out dContainer);
        fPickLock(pOInteraction, dDoorLock, dContainer != null ? pOTarget.ObjectData : null, dContainer);
    }

    private static void fPickLock(Interaction pOInteraction, UWLockState pODoorLock, UWObject pOContainer, UWObject pOContainerLock)
    {
        // Skill is LockPicking from the character's vitals, or 0 without a character; sound 19
        // plays only on unlock, while the message is always posted.
        UWLockRules.PickResult dResult = UWLockRules.PickLock(
            pODoorLock, pOContainer, pOContainerLock,
            pOInteraction.Character != null
                ? pOInteraction.Character.Vitals.GetSkill(UWPlayerData.Skill.LockPicking) : 0);
        if (dResult.Unlocked)
        {
            UWAudioService.PlayEffect(19, 0);
        }
        pOInteraction.AddGeneralMessage(dResult.MessageIndex);
    }

    /// <summary>Key on a container or door: unlock or lock it.</summary>
    private static void fTryToggleDoorLockWithKey(Interaction pOInteraction, UWEntityInfo pOTarget, UWObject pOKey)
    {
        // Items outside the Key category return silently, which fApplyToWorld still counts as
        // handled.
        if (pOTarget == null || pOKey == null || pOKey.GetCategory() != UWObject.ObjectCategoryEnum.Key)
        {
            return;
        }
        UWLevelLoader dLevelLoader = pOInteraction.LevelLoader;
        if (dLevelLoader == null || dLevelLoader.CurrentLevel == null)
        {
            return;
        }

        UWLockState dDoorLock;
        UWObject dContainer;
        UWDoor.ResolveLockTarget(pOTarget, dLevelLoader.CurrentLevel, out dDoorLock, out dContainer);
        UWDoor dDoor = pOTarget.GetComponentInParent<UWDoor>();
        // A UWDoor in the parents decides openness; without one, IsOpenForKey on the object data
        // is used.
        bool bTargetIsOpen = dDoor != null ? !dDoor.IsClosed : UWLockRules.IsOpenForKey(pOTarget.ObjectData);
        fToggleLock(pOInteraction, dDoorLock, dContainer != null ? pOTarget.ObjectData : null, dContainer,
            bTargetIsOpen, pOKey);
    }

    private static void fToggleLock(Interaction pOInteraction, UWLockState pODoorLock, UWObject pOContainer,
        UWObject pOContainerLock, bool pbTargetIsOpen, UWObject pOKey)
    {
        int dMessage = UWLockRules.ToggleWithKey(pODoorLock, pOContainer, pOContainerLock, pbTargetIsOpen, pOKey);
        // ToggleWithKey's negative results are not posted.
        if (dMessage >= 0)
        {
            pOInteraction.AddGeneralMessage(dMessage);
        }
    }
}
