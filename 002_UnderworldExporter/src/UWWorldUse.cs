/*
 * Handles the player's Use and talk actions on world objects. UseTarget first checks sight for
 * creatures and reach for other targets, then routes the target. Doors go to the door logic and
 * their switch. Everything else tries conversation, then a trigger-first gate, then a per-kind
 * effect chosen by UWWorldUseRules.Classify, and finally a verbatim description. Non-creature,
 * non-door targets then get a chance to cast their enchantment. All state is reached through the
 * Interaction given to the constructor, and the three accessors read its data, loader and
 * inventory afresh on every call.
 */
using UnityEngine;
using UnderworldRevisited.Build;
using UWDataImport.UWData;
using UWData = UWDataImport.UWData;

public sealed class UWWorldUse
{
    private readonly Interaction mOInteraction;
    /// <summary>
    /// NoResponseStringIndex indexes string block 7, the block AddConversationBlockMessage reads.
    /// GenericConversationBase is the first slot of the generic conversations that
    /// GetConversationSlot derives from actor ids.
    /// </summary>
    private const int NoResponseStringIndex = 2, GenericConversationBase = 256;

    public UWWorldUse(Interaction pOInteraction) { mOInteraction = pOInteraction; }

    private UWDataImport.DataImport fData() { return mOInteraction.GameData; }
    private UWLevelLoader         fLoader() { return mOInteraction.LevelLoader; }
    private UWInventory        fInventory() { return mOInteraction.Inventory; }

    /// <summary>
    /// Keys are used automatically only when both the control-scheme policy and the user setting
    /// allow it.
    /// </summary>
    public static bool KeyUsedAutomatically => UWControlScheme.Ui.Policy.KeyUsedAutomatically && UWUserSettings.AutoKey;

    public static UWData.UWObject KeyAtHand(UWDoor pODoor, UWInventory pOInventory, UWLevelLoader pOLoader)
    {
        // Yields null unless the door is closed and locked and an inventory and current level
        // exist. The search matches the backpack against the door's LockId, using the level
        // masterlist.
        if (pODoor == null || !pODoor.IsClosed || !pODoor.IsLocked || pOInventory == null || pOLoader == null
            || pOLoader.CurrentLevel == null) return null;
        return UWData.UWObjectMechanics.FindMatchingKey(pOInventory.Backpack, pODoor.LockId, pOLoader.CurrentLevel.Masterlist);
    }

    /// <summary>Press-Use on a world object, dispatching to one of the per-kind use-procedures.</summary>
    public void UseTarget(UWEntityInfo pOTarget)
    {
        // A null target is still logged, with name "none" and Id -1.
        if (mOInteraction.LogUseAttempts) UnityEngine.Debug.Log(string.Format("[Use] Target={0} Id={1} IsDoor={2}", pOTarget == null ? "none" : pOTarget.name, pOTarget != null && pOTarget.ObjectData != null ? pOTarget.ObjectData.ID : -1, pOTarget != null && pOTarget.IsDoor));
        // Creatures only need to be within sight. Other non-null targets must be reachable with
        // the limit 186. A null target skips both checks.
        bool lbCreature = Interaction.IsCreatureEntity(pOTarget);
        if (lbCreature)
        {
            if (!mOInteraction.IsWithinSight(pOTarget.transform.position)) return;
        }
        else if (pOTarget != null && !mOInteraction.TryReachTarget(pOTarget, null, 186)) return;
        // The door's switch is fired after fTryUseDoor whatever the door outcome, including when
        // the door stayed locked or spiked.
        if (pOTarget?.IsDoor == true) { fTryUseDoor(pOTarget); UWTriggerSystem.TryFireSwitch(pOTarget.ObjectData, fLoader(), mOInteraction); }
        else if (!TalkTo(pOTarget))
        {
            // gates (lits, special objects) fire ON use; plain objects fire only when their verbs fail
            if (pOTarget != null && pOTarget.ObjectData != null && UWWorldUseRules.UseTriggerFiresFirst(pOTarget.ObjectData.ID, pOTarget.ObjectData.GetCategory())
                && UWTriggerSystem.TryFireSwitch(pOTarget.ObjectData, fLoader(), mOInteraction))
            {
                // the gate did its work and no longer speaks to the player
            }
            else if (!fTryUseObjectEffect(pOTarget))
            {
                // This is the last fallback. A target whose effect did not apply and whose
                // description is not verbatim produces no message.
                if (pOTarget != null && pOTarget.ShowDescriptionVerbatim) mOInteraction.Log.AddLine(pOTarget.Description);
            }
        }
        // Runs after every path above for non-creature, non-door targets, so an enchanted object
        // can both do its effect and cast its spell.
        if (!lbCreature && pOTarget != null && !pOTarget.IsDoor) fCastThingSpell(pOTarget.ObjectData);
    }

    /// <summary>An enchanted thing used in the world casts its spell on its user.</summary>
    private void fCastThingSpell(UWData.UWObject pOThing)
    {
        if (pOThing == null || fLoader() == null || fLoader().CurrentLevel == null) return;
        UWData.UWObject.ObjectCategoryEnum laCategory = pOThing.GetCategory();
        // Levers and buttons never cast from here.
        if (laCategory == UWData.UWObject.ObjectCategoryEnum.Lever ||
            laCategory == UWData.UWObject.ObjectCategoryEnum.Button) return;
        int liSpellClass, liSpellNumber;
        if (UWData.UWItemSpellRules.TryCastFromWorldObject(pOThing, fLoader().CurrentLevel.Masterlist, true, out liSpellClass, out liSpellNumber))
            UWTriggerSystem.CastSpellFromThing(pOThing, liSpellClass, liSpellNumber, fLoader(), mOInteraction);
    }

    public bool TalkTo(UWEntityInfo pOTarget) { return fTryTalk(pOTarget); }

    /// <summary>Left-clicking a creature: talk, on a canned line, prompt for the chained princess's name, or refuse.</summary>
    public void TalkToThing(UWEntityInfo pOTarget)
    {
        // A missing target or missing data is passed as id -1.
        switch (UWClickRules.TalkToThing(pOTarget != null && pOTarget.ObjectData != null ? pOTarget.ObjectData.ID : -1,
                                         pOTarget != null && pOTarget.IsChainedPrincess))
        {
            case UWClickRules.ThingTalkAnswer.Prompt:
                mOInteraction.Prompts.BeginMantra();    // who is your princess?
                break;
            case UWClickRules.ThingTalkAnswer.Chained:
                mOInteraction.AddGeneralMessage(273);   // It is chained!
                break;
            case UWClickRules.ThingTalkAnswer.Refuse:
                // Index 1 of the same string block used for the no-response line.
                AddConversationBlockMessage(1);
                break;
            default:
                break;
        }
    }

    private bool fTryTalk(UWEntityInfo pOTarget)
    {
        // A missing screen or missing game data means nothing was handled, so UseTarget goes on to
        // object effects.
        if (pOTarget == null || mOInteraction.ConversationScreen == null || fData() == null) return false;
        // Non-NPC object data gives a null NPC, which yields slot 0, no refusal and a false
        // result.
        UWNpc loNpc = pOTarget.ObjectData as UWNpc;
        int liConversationSlot = GetConversationSlot(loNpc);
        // A refusal counts as handled (true), so the caller does not fall through to object
        // effects after the no-response message.
        if (fRefusesTalk(loNpc, liConversationSlot)) return true;
        return liConversationSlot > 0 && mOInteraction.ConversationScreen.Begin(fData(), loNpc, liConversationSlot);
    }

    private bool fRefusesTalk(UWNpc pONpc, int piSlot)
    {
        // Only creatures can refuse. Other objects pass through, and the slot check then decides.
        if (pONpc == null || !UWObjectIds.IsCreature(pONpc.ID)) return false;
        // Talk goes ahead only if there is a slot, the conversation has code, and the creature's
        // whoami, goal, target, attitude and ally state let it answer. Every other case prints the
        // no-response line.
        if (piSlot > 0 && !fHasEmptyConversation(piSlot) && UWClickRules.CreatureAnswers(pONpc.NPCwhoami, pONpc.NPCGoal, pONpc.NPCGTarg, pONpc.NPCAttitude, pONpc.NPCIsAlly, null)) return false;
        fAddNoResponse();
        return true;
    }

    private bool fHasEmptyConversation(int piSlot)
    {
        UWConversations.Conversation loConversation = fData().Conversations.GetConversation(piSlot);
        // A missing conversation, null code or zero-length code all count as empty.
        return loConversation == null || loConversation.Code == null || loConversation.Code.Length == 0;
    }

    private void fAddNoResponse() { AddConversationBlockMessage(NoResponseStringIndex); }

    public void AddConversationBlockMessage(int piIndex)
    {
        try
        {
            // Any failure here is swallowed by the catch, so nothing is printed. That includes
            // null data, a missing block 7 or an index past its strings.
            string lsText = fData().Strings.Blocks[7].Strings[piIndex];
            // Whitespace-only strings are skipped, and trailing CR/LF is trimmed before showing.
            if (!string.IsNullOrWhiteSpace(lsText)) mOInteraction.AddMessage(lsText.TrimEnd('\r', '\n'));
        }
        catch { }
    }

    /// <summary>The conversation slot a person actor talks with: its NPC whoami, or - when the visual record carries none, as
    /// the painted Underworld people do not - its own actor number lands the generic conversations (living, undead, robot).
    /// 0 = nothing to say.</summary>
    public int GetConversationSlot(UWNpc pONpc)
    {
        if (pONpc == null || fData() == null || fData().Conversations == null) return 0;
        // With whoami 0 and actor id 70, the slot is 256 + (70 - 64) = 262.
        int liSlot = pONpc.NPCwhoami != 0 ? pONpc.NPCwhoami : GenericConversationBase + (pONpc.ID - 64);
        // Without a whoami, only ids 64 through 127 map to generic slots; ids outside that range
        // have nothing to say.
        if (pONpc.NPCwhoami == 0 && (pONpc.ID < 64 || pONpc.ID > 127)) return 0;
        // The slot must lie below SlotCount and hold a conversation, otherwise the result is 0.
        return liSlot < fData().Conversations.SlotCount && fData().Conversations.GetConversation(liSlot) != null ? liSlot : 0;
    }

    private void fUseFountain(UWData.UWObject pOObject)
    {
        var loMasterlist = fLoader() != null && fLoader().CurrentLevel != null ? fLoader().CurrentLevel.Masterlist : null;
        // An object with id 457 is replaced by its linked object of id 302. Any other object is
        // read directly.
        UWData.UWObject loWater = pOObject != null && pOObject.ID == 457 ? fLinkedFountain(pOObject, loMasterlist) : pOObject;
        if (loWater != null && UWData.UWObjectMechanics.TryGetEnchantmentClass(loWater, loMasterlist, out int liRuneClass, out int liRuneNumber) && liRuneClass >= 0)
        {
            var loGame = UWScene.GameUi;
            if (loGame != null) loGame.Runes.CastSpellByClass(liRuneClass, liRuneNumber);
            // Class 4 gives message 250, and every other class gives 238. No enchantment, or a
            // negative class, also gives 238 without casting.
            mOInteraction.AddGeneralMessage(liRuneClass == 4 ? 250 : 238);
        }
        else mOInteraction.AddGeneralMessage(238);
    }

    private static UWData.UWObject fLinkedFountain(UWData.UWObject pOWater, System.Collections.Generic.List<UWData.UWObject> pOMaster)
    {
        if (pOMaster == null) return null;
        // Candidates in order are Quantity (only when the object has no quantity, so it acts as a
        // link) and then Link. Zero candidates are skipped.
        foreach (int liLink in new[] { pOWater.HasQuantity ? 0 : pOWater.Quantity, pOWater.Link })
            if (liLink > 0 && liLink < pOMaster.Count && pOMaster[liLink] != null && pOMaster[liLink].ID == 302) return pOMaster[liLink];
        return null;
    }

    private bool fTryUseObjectEffect(UWEntityInfo pOTarget)
    {
        if (pOTarget == null || pOTarget.ObjectData == null || fData() == null) return false;
        // Most effects report true even when they achieve nothing. Gravestone and silver tree
        // return their own success, and the default returns false so UseTarget falls back to the
        // description.
        switch (UWWorldUseRules.Classify(pOTarget.ObjectData.ID, pOTarget.ObjectData.GetCategory()))
        {
            case UWWorldUseRules.Effect.Gravestone:
                return mOInteraction.Look.TryShowGravestone(pOTarget);
            case UWWorldUseRules.Effect.Fountain:
                fUseFountain(pOTarget.ObjectData);
                return true;
            case UWWorldUseRules.Effect.SilverTree:
                return UWSilverTree.TryTakeTree(fLoader(), pOTarget.ObjectData, fInventory(), mOInteraction);
            case UWWorldUseRules.Effect.Cauldron:
                mOInteraction.AddGeneralMessage(275);
                return true;
            case UWWorldUseRules.Effect.Shrine:
                mOInteraction.Prompts.BeginMantra();
                return true;
            case UWWorldUseRules.Effect.UseModeFromWorld:
                fEnterUseModeFromWorld(pOTarget);
                return true;
            case UWWorldUseRules.Effect.Spill:
                SpillWorldContainer(pOTarget);
                return true;
            case UWWorldUseRules.Effect.LightsOnlyEquipped:
                mOInteraction.AddGeneralMessage(124);
                return true;
            case UWWorldUseRules.Effect.GlowingRock:
                // The rock is taken from the world only when gathering succeeds, but the use
                // counts as handled either way.
                if (fInventory() != null && fLoader() != null && UWData.UWGlowingRockRules.TryGather(pOTarget.ObjectData, fInventory().Model, fLoader().CurrentLevel))
                {
                    fLoader().RemoveObjectFromWorld(pOTarget.ObjectData);
                    // The inventory model is told of the change so its views refresh.
                    fInventory().Model.NotifyChanged();
                }
                return true;
            case UWWorldUseRules.Effect.BurningIncense:
                fBurnIncenseInWorld(pOTarget.ObjectData);
                return true;
            default:
                return false;
        }
    }

    private void fBurnIncenseInWorld(UWData.UWObject pOIncense)
    {
        UWItemDrag loDrag = UWScene.ItemDrag;
        if (pOIncense == null || loDrag == null || fLoader() == null) return;
        // Tile and list index are captured before burning and removal, so the incense returns to
        // the same tile and list position.
        int liTileX = pOIncense.TileX, liTileY = pOIncense.TileY;
        int liListIndex = fLoader().WorldEdit != null ? fLoader().WorldEdit.ListIndexOf(pOIncense) : -1;
        UWData.UWItemUse.BurnIncense(pOIncense, fData(), null, loDrag.UseHostForWorldThing());
        // The object is put back only if it was actually removed.
        if (fLoader().RemoveObjectFromWorld(pOIncense))
            fLoader().PlaceRestingObject(pOIncense, liTileX, liTileY, UWData.UWWorldEdit.Arrival.PutDown, liListIndex);
    }

    private void fEnterUseModeFromWorld(UWEntityInfo pOTarget)
    {
        if (fInventory() == null) return;
        UWItemDrag loDrag = UWScene.ItemDrag;
        // The drag controller's world use mode is preferred. The inventory's own use mode is used
        // only when no drag controller exists.
        if (loDrag != null) loDrag.BeginUseModeFromWorld(pOTarget.ObjectData);
        else fInventory().EnterUseMode(pOTarget.ObjectData);
    }

    public static bool IsWorldContainer(UWEntityInfo pOTarget)
    {
        return UWData.UWObjectMechanics.IsWorldContainer(pOTarget != null && pOTarget.ObjectData != null ? pOTarget.ObjectData.ID : -1);
    }

    public void SpillWorldContainer(UWEntityInfo pOTarget, bool pbIgnoreLock = false, bool pbAnnounceEmpty = true, bool pbFromDamage = false)
    {
        if (fLoader() == null || fLoader().CurrentLevel == null) return;
        // Expects a non-null target with object data. Only the loader and level are checked.
        UWData.UWObject loObject = pOTarget.ObjectData;
        // Contents must be loaded from the masterlist before any lock or spill rule inspects them.
        loObject.EnsureContentsLoaded(fLoader().CurrentLevel.Masterlist);
        if (pbFromDamage)
        {
            // When the container is destroyed, its use triggers fire first. For kinds used when
            // destroyed, the first lock is then taken out so the lock check below can pass.
            FireDestroyedUseTriggers(loObject);
            if (UWData.UWObjectDamageRules.IsUsedWhenDestroyed(loObject.ID)) UWData.UWSpillRules.TakeFirstLock(loObject.Contents);
        }
        // A locked lock in the contents blocks the spill unless pbIgnoreLock is set.
        if (!pbIgnoreLock && UWData.UWSpillRules.FindLockedLock(loObject.Contents) != null)
        {
            mOInteraction.AddMessage(UWItemMessages.IsLocked(fData(), loObject.ID));
            return;
        }
        UWTilePos loEntryTile = fLoader().WorldPositionToTile(pOTarget.transform.position);
        // Contents are split by a lock rule that depends on the current game, then spilled at the
        // target's position and tile.
        var loSpill = UWSpill.Apply(fLoader(), loObject, UWData.UWSpillRules.Partition(loObject.Contents, UWData.UWSpillRules.LocksFreedOnSpill(UWData.UWGameSession.Current.Game.Game)), pOTarget.transform.position, loEntryTile, true);
        if (UWData.UWSpillRules.AnnouncesEmpty(loSpill, pbAnnounceEmpty)) mOInteraction.AddMessage(UWItemMessages.IsEmpty(fData(), loObject.ID));
    }

    public void FireDestroyedUseTriggers(UWData.UWObject pOObject)
    {
        if (pOObject == null || fLoader() == null || fLoader().CurrentLevel == null) return;
        pOObject.EnsureContentsLoaded(fLoader().CurrentLevel.Masterlist);
        // Each use trigger in the contents fires its traps with the container as the source
        // object.
        foreach (UWData.UWObject loTrigger in UWData.UWSpillRules.UseTriggers(pOObject.Contents))
            UWTriggerSystem.FireTraps(loTrigger, pOObject, fLoader(), mOInteraction);
    }

    private void fTryUseDoor(UWEntityInfo pOTarget)
    {
        // The door component may sit on the target or on any parent.
        UWDoor loDoor = pOTarget.GetComponentInParent<UWDoor>();
        if (loDoor == null) return;
        // Without automatic keys no key is passed, and the rules see no key present.
        UWObject loKey = KeyUsedAutomatically ? KeyAtHand(loDoor, fInventory(), fLoader()) : null;
        switch (UWData.UWDoorRules.Use(loDoor.IsClosed, loDoor.IsSpiked, loDoor.IsLocked, true, loKey != null))
        {
            case UWData.UWDoorRules.UseOutcome.Locked:
                // Without door data or game data, a generic locked text is used.
                mOInteraction.AddMessage(loDoor.Data != null && fData() != null ? UWItemMessages.IsLocked(fData(), loDoor.Data.ID) : UWData.UWText.T("msg.door.locked"));
                return;
            case UWData.UWDoorRules.UseOutcome.Spiked:
                mOInteraction.ReportSpikedDoor();
                return;
            case UWData.UWDoorRules.UseOutcome.UnlockAndOpen:
                // Unlocks, prints the key message, then falls through to the toggle below.
                loDoor.Unlock();
                if (fData() != null) mOInteraction.AddMessage(UWData.UWText.Sentence(fData(), "msg.door.unlocked_with", new[] { UWData.UWText.TheObject(fData(), loKey.ID, UWData.UWGrammarCase.With) }));
                break;
        }
        // Reached for every outcome except Locked and Spiked, which return before toggling.
        loDoor.Toggle(UWData.UWTrapRules.Setter.Player);
    }

    public bool TryTalkToNpcData(UWData.UWObject pONpcData)
    {
        UWNpc loNpc = pONpcData as UWNpc;
        // Unlike TalkTo, this refuses while any conversation is open.
        if (mOInteraction.ConversationScreen == null || UWConversationController.IsAnyOpen) return false;
        int liConversationSlot = GetConversationSlot(loNpc);
        // Here a refusal returns false, though the no-response line is still printed.
        if (fRefusesTalk(loNpc, liConversationSlot)) return false;
        return liConversationSlot > 0 && mOInteraction.ConversationScreen.Begin(fData(), loNpc, liConversationSlot);
    }

    public bool BeginConversation(int piSlot)
    {
        // Opens a conversation by slot with no NPC attached, and only when no conversation is
        // open.
        return mOInteraction.ConversationScreen != null && fData() != null && !UWConversationController.IsAnyOpen
            && mOInteraction.ConversationScreen.Begin(fData(), null, piSlot);
    }
}
