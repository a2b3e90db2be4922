/*
 * Carries out object-targeted spells chosen by minor number (8 to 15): destroying certain objects,
 * mending, removing or detecting traps, identifying, unlocking, enchanting and moonstone teleport.
 * Cast reads the current level and a one-based dungeon depth from the scene's level loader once,
 * then hands them to private helpers. The helpers report through the attack object's message queue
 * and change the world through the spell host. Trap detection and removal run the same skill check
 * with value 45 against the level's master list, a successful unlock is followed by a trap check,
 * and a failed enchantment goes through fBlast.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>Casts the object-targeted minor spells 8-15 on a target object.</summary>
public static class UWObjectSpellUw2
{
    public static bool Cast(int piMinor, UWObject pOTarget, UWEntityInfo pOEntity, bool pbCarried,
                                UWAttackUw2 pOAttack, IUWSpellHost pIHost)
    {
        // A null target, attack or host rejects the cast before any change; pOEntity may be null
        // and is handled by the helpers.
        if (pOTarget == null || pOAttack == null || pIHost == null) return false;
        DataImport      data  = pIHost.Data;
        UWLevelLoader   loader = UWScene.LevelLoader;
        UWLevel         level  = loader != null ? loader.CurrentLevel : null;
        // CurrentLevelIndex is zero-based, so index 0 gives depth 1; with no loader the depth is
        // assumed to be 1 and the level is null.
        int             depth  = loader != null ? loader.CurrentLevelIndex + 1 : 1;
        switch (piMinor)
        {
            case 8: // destroys only objects 414 and 415
                // Any other ID gets message 303 and returns false with the target untouched.
                if (pOTarget.ID != 414 && pOTarget.ID != 415)
                {
                    pOAttack.AddGeneralMessage(303);
                    return false;
                }
                pIHost.World.Remove(pOTarget);
                return true;
            case 9: // Mend - only mendable objects
                // Unmendable IDs get message 323 and false; mendable ones get a message built from
                // two general strings around the nominative object name.
                if (!UWObjectSpellRulesUw2.Mendable(pOTarget.ID))
                {
                    pOAttack.AddGeneralMessage(323);
                    return false;
                }
                pOAttack.AddMessage(UWText.General(data, 304, "") + UWText.ObjectName(data, pOTarget.ID, false, false, "", UWGrammarCase.Nominative) + UWText.General(data, 97, "."));
                // Quality is set to 63 whatever its previous value was.
                pOTarget.Quality = 63;
                // Only one display is refreshed: the game screen if one exists, otherwise the
                // vitals panel.
                if (UWGameScreenUw2.Current != null) UWGameScreenUw2.Current.InventoryChanged();
                else if (UWVitalsUw2.Current != null) UWVitalsUw2.Current.RefreshStatus();
                return true;
            case 10: // Trap Removal
                // Returns true even when the removal check fails, so the spell counts as cast.
                fRemoveTrap(pOTarget, level, depth, pOAttack, data);
                return true;
            case 11: // identify and describe the target
                fNameEnchantment(pOTarget, pOEntity, pOAttack);
                return true;
            case 12: // open a lock
                fOpen(pOTarget, pOEntity, pbCarried, level, pOAttack);
                return true;
            case 13: // Trap Detection
                // Message 306 covers both a failed check and the case with no loaded level.
                pOAttack.AddGeneralMessage(fDetectTrap(pOTarget, level, depth) ? 305 : 306);
                return true;
            case 14: // Enchantment, which may end in a blast
                fEnchant(pOTarget, pbCarried, level, pOAttack, pIHost);
                return true;
            case 15: // Teleport by moonstone
                // This is the only case that passes its helper's result through.
                return fGateTravel(pOTarget, pbCarried, level, depth, pOAttack, pIHost);
            default:
                return false;
        }
    }

    private static bool fDetectTrap(UWObject pOTarget, UWLevel pOLevel, int piDungeonLevel)
    {
        // With no level the result stays null, and HasValue below turns that into failure.
        UWSkillCheck.ResultEnum? result = pOLevel != null
            ? UWTrapRulesUw2.DetectTrap(pOTarget, pOLevel.Masterlist, 45, piDungeonLevel) : null;
        return result.HasValue && UWSkillCheck.IsSuccess(result.Value);
    }

    // removal does not require detecting the trap first
    private static void fRemoveTrap(UWObject pOTarget, UWLevel pOLevel, int piDungeonLevel, UWAttackUw2 pOAttack, DataImport pOData)
    {
        UWSkillCheck.ResultEnum? result = pOLevel != null
            ? UWTrapRulesUw2.DetectTrap(pOTarget, pOLevel.Masterlist, 45, piDungeonLevel) : null;
        // Unlike fDetectTrap, every result except Fail proceeds, so a partial success still
        // removes the trap; no message is added either way.
        if (!result.HasValue || result.Value == UWSkillCheck.ResultEnum.Fail) return;
        UWTriggerSystem.RemoveTrapUw2(pOTarget, 45, UWScene.LevelLoader);
    }

    private static void fNameEnchantment(UWObject pOTarget, UWEntityInfo pOEntity, UWAttackUw2 pOAttack)
    {
        UWLookService look = pOAttack.Look;
        // Nothing is added when there is no look service or when IdentifyItem returns true.
        if (look == null || look.IdentifyItem(pOTarget)) return;
        // Without a scene entity the item's own look messages are used; otherwise the entity's
        // description and special line are added, each only if non-empty.
        if (pOEntity == null)
        {
            look.AddItemLookMessages(pOTarget);
            return;
        }
        string description = look.GetLookDescription(pOEntity);
        if (!string.IsNullOrEmpty(description)) pOAttack.AddMessage(description);
        string special = look.GetSpecialLookLine(pOEntity);
        if (!string.IsNullOrEmpty(special)) pOAttack.AddMessage(special);
    }

    /// <summary>Opens the target's lock as the open spell does.</summary>
    public static void OpenByWeapon(UWObject pOTarget, UWEntityInfo pOEntity, UWLevel pOLevel, UWAttackUw2 pOAttack)
    {
        if (pOTarget == null || pOAttack == null) return;
        // pbCarried is false, so the lock is resolved through the entity unless pOEntity is null.
        fOpen(pOTarget, pOEntity, false, pOLevel, pOAttack);
    }

    // unlocks and opens the target; on success its traps are checked
    private static void fOpen(UWObject pOTarget, UWEntityInfo pOEntity, bool pbCarried, UWLevel pOLevel, UWAttackUw2 pOAttack)
    {
        UWLockState state = null;
        UWObject holder;
        // Carried objects and those with no entity look for a loaded lock through the object
        // itself, leaving state null; others resolve both state and holder through the door logic.
        if (pbCarried || pOEntity == null)
        {
            holder = UWLockRules.FindLoadedLock(pOTarget);
        }
        else
        {
            UWDoor.ResolveLockTarget(pOEntity, pOLevel, out state, out holder);
        }
        // The target is passed only when a holder was found; only Outcome.Opened counts as
        // success, and every other outcome leads to message 288.
        bool opened = UWLockRules.Unlock(state, holder != null ? pOTarget : null, holder, false, -45, null)
                      == UWLockRules.Outcome.Opened;
        if (opened)
        {
            // The trap check runs only after a successful open, at the target's tile and with the
            // player as setter.
            UWTriggerSystem.CheckTrapUw2(pOTarget, 11,
                                         pOTarget.TileX, pOTarget.TileY,
                                         UWScene.LevelLoader, UWTrapRules.Setter.Player, 0);
        }
        pOAttack.AddGeneralMessage(opened ? 287 : 288);
    }

    /// <summary>Moonstone teleport: to the altar's moonstone on its level, or to another
    /// moonstone on this level, else to the clicked moonstone's own tile.</summary>
    private static bool fGateTravel(UWObject pOTarget, bool pbCarried, UWLevel pOLevel, int piDungeonLevel,
                                    UWAttackUw2 pOAttack, IUWSpellHost pIHost)
    {
        // Only ID 294 is accepted; anything else gets message 324 and false.
        if (pOTarget.ID != 294)
        {
            pOAttack.AddGeneralMessage(324);
            return false;
        }
        var host = pIHost as IUWSpellHostUw2;
        // Without a second-version host or a player record the spell still returns true, but
        // nothing moves and no message is added.
        if (host == null || host.Record == null) return true; // no player state to move
        // DecideGate gets the record's two moonstone entries and the current depth; uwLevel is
        // read only in the OtherLevel branch.
        UWObjectSpellRulesUw2.GateEnum gate = UWObjectSpellRulesUw2.DecideGate(
            UWPlayerRecordUw2.Moonstone(host.Record, 0),
            UWPlayerRecordUw2.Moonstone(host.Record, 1),
            piDungeonLevel, out int uwLevel);
        if (gate == UWObjectSpellRulesUw2.GateEnum.NotAvailable)
        {
            pOAttack.AddGeneralMessage(290);
            return true;
        }
        if (gate == UWObjectSpellRulesUw2.GateEnum.OtherLevel)
        {
            // uwLevel is one-based, so uwLevel 3 reads Levels[2]; a level out of range or with
            // missing data yields null and message 290.
            UWObject altarMoonstone = pIHost.Data != null && pIHost.Data.Levels != null
                       && uwLevel >= 1 && uwLevel <= pIHost.Data.Levels.Count && pIHost.Data.Levels[uwLevel - 1] != null
                ? UWMoonstoneRules.FindHolderInLevel(pIHost.Data.Levels[uwLevel - 1]) : null;
            if (altarMoonstone == null) pOAttack.AddGeneralMessage(290);
            else host.MovePlayer(uwLevel, new UWTilePos(altarMoonstone.TileX, altarMoonstone.TileY));
            return true;
        }
        // tiles are searched in order: the first other moonstone found wins
        UWObject other = fOtherMoonstoneInTiles(pOLevel, pOTarget);
        // With no other moonstone, an uncarried one moves the player to its own tile on the
        // current level.
        if (other != null) host.MovePlayer(piDungeonLevel, new UWTilePos(other.TileX, other.TileY));
        else if (!pbCarried) host.MovePlayer(piDungeonLevel, new UWTilePos(pOTarget.TileX, pOTarget.TileY));
        // a carried lone moonstone falls through with no message
        return true;
    }

    // enchants the target; a failure blasts the spot and may reveal a trap or destroy the item
    private static void fEnchant(UWObject pOTarget, bool pbCarried, UWLevel pOLevel,
                                 UWAttackUw2 pOAttack, IUWSpellHost pIHost)
    {
        DataImport objectData = pIHost.Data;
        UWObjectClassProperties properties = objectData != null ? objectData.ObjectClassProperties : null;
        string itemName = UWText.ObjectName(objectData, pOTarget.ID, false, false, "", UWGrammarCase.Nominative);
        // Carried items, or the case with no level, pass a null master list to Enchant.
        UWEnchantSpellRulesUw2.OutcomeEnum outcome = UWEnchantSpellRulesUw2.Enchant(
            pOTarget, pbCarried || pOLevel == null ? null : pOLevel.Masterlist,
            pIHost.PlayerLevel, pIHost.PlayerCastingSkill, properties, out UWObject visibleTrap);
        UWGameScreenUw2 screen = UWGameScreenUw2.Current;
        // CannotEnchant and Enchanted return before any blast. Every other outcome explodes.
        if (outcome == UWEnchantSpellRulesUw2.OutcomeEnum.CannotEnchant)
        {
            pOAttack.AddGeneralMessage(301);
            return;
        }
        if (outcome == UWEnchantSpellRulesUw2.OutcomeEnum.Enchanted)
        {
            pOAttack.AddMessage(UWText.General(objectData, 302, "") + UWText.ObjectName(objectData, pOTarget.ID, false, false, "", UWGrammarCase.Nominative) + UWText.General(objectData, 97, "."));
            // Only carried items refresh the inventory here.
            if (pbCarried && screen != null) screen.InventoryChanged();
            return;
        }

        pOAttack.AddMessage(UWText.General(objectData, 319, "") + itemName + UWText.General(objectData, 320, ""));
        // blast at the player's feet for carried items, else at the target's tile
        UWTilePos blastSquare;
        int blastZ;
        if (pbCarried || pOLevel == null)
        {
            Camera viewpoint = UWViewpoint.Current;
            // With no camera the feet fall back to the world origin.
            Vector3 feet = viewpoint != null ? UWPlayerThrow.GetFeet(viewpoint.transform) : Vector3.zero;
            // WorldToEighths yields eighths of a tile, and shifting right by 3 divides by 8, so 27
            // eighths gives tile 3.
            blastSquare = new UWTilePos(UWTileQueries.WorldToEighths(feet.x) >> 3, UWTileQueries.WorldToEighths(feet.z) >> 3);
            blastZ = UWUnits.WorldToZPos(feet.y);
        }
        else
        {
            blastSquare = new UWTilePos(pOTarget.TileX, pOTarget.TileY);
            blastZ = pOTarget.ZPos;
        }
        fBlast(blastSquare, blastZ, pIHost);
        // Blown keeps the item, apart from its visible trap: a carried item only refreshes the
        // inventory, and an uncarried one is removed and respawned with the same ID on the blast
        // tile.
        if (outcome == UWEnchantSpellRulesUw2.OutcomeEnum.Blown)
        {
            if (visibleTrap != null)
            {
                // The trap is taken from the target's contents list when there is one, otherwise
                // it is unlinked from the target's trap chain on the level.
                if (pOTarget.Contents != null) pOTarget.Contents.Remove(visibleTrap);
                else UWTrapChainRemoval.RemoveTrapFromChain(pOTarget, visibleTrap, pOLevel);
            }
            if (pbCarried)
            {
                if (screen != null) screen.InventoryChanged();
                return;
            }
            // The ID is saved before Remove so the respawned object matches it.
            int destroyedId = pOTarget.ID;
            pIHost.World.Remove(pOTarget);
            pIHost.World.SpawnNewObject(destroyedId, blastSquare, 1, UWWorldEdit.Arrival.Created);
            return;
        }
        // Outcomes that reach this point destroy the item: a carried one leaves the inventory and
        // spawns its class's debris on the tile at the player's feet.
        if (pbCarried)
        {
            if (screen != null && screen.Inventory != null) screen.Inventory.RemoveItem(pOTarget);
            // Names ending in "s" take "were", for example "boots were destroyed".
            pOAttack.AddMessage("Your " + itemName + (itemName.EndsWith("s") ? " were" : " was") + " destroyed.");
            pIHost.World.SpawnNewObject(
                UWEnchantSpellRulesUw2.DebrisOf(pOTarget.ID, objectData != null ? objectData.ObjectClassProperties : null),
                blastSquare, 1, UWWorldEdit.Arrival.Created);
            if (screen != null) screen.InventoryChanged();
            return;
        }
        UWLevelLoader loaderDestroy = UWScene.LevelLoader;
        // An uncarried target with a scene entity is replaced by debris at its tile and entity
        // position; otherwise it is only removed from the world.
        if (loaderDestroy != null && loaderDestroy.TryGetEntity(pOTarget, out UWEntityInfo destroyEntity))
        {
            UWDebris.ReplaceWithDebris(loaderDestroy, destroyEntity, pOTarget, new UWTilePos(pOTarget.TileX, pOTarget.TileY), destroyEntity.transform.position);
        }
        else
        {
            pIHost.World.Remove(pOTarget);
        }
    }

    // shows the explosion with its scattered flames and strikes the tile
    private static void fBlast(UWTilePos pOSquare, int piZPos, IUWSpellHost pIHost)
    {
        IUWPresentation presentation = pIHost.World.Presentation;
        // The central effect sits at fine position (3,3) in the tile and lasts 4 ticks, converted
        // to seconds.
        presentation.ShowEffect(450, new UWSpot(pOSquare, 3, 3, piZPos), UWExplosionRules.LengthToSeconds(4), 0);
        // Each scattered flame is shown around the same point, with its own object, offset, length
        // and start frame.
        foreach (UWExplosionRules.Flame flame in UWExplosionRules.ScatterFlames(450, 3, 3, piZPos))
        {
            presentation.ShowEffect(flame.ObjectId, new UWSpot(pOSquare, flame.FineX, flame.FineY, flame.ZPos),
                                    UWExplosionRules.LengthToSeconds(flame.LengthTicks), flame.StartFrame);
        }
        // The tile is struck only after all effects are queued, and the hit is credited to the
        // cast's attacker index.
        pIHost.World.StrikeTile(pOSquare, 10, 6, 11, pIHost.Cast.AttackerIndex);
    }

    // first moonstone in tile order other than the clicked one
    private static UWObject fOtherMoonstoneInTiles(UWLevel pOLevel, UWObject pOClicked)
    {
        // Tiles are scanned in TileData's enumeration order, skipping null tiles and tiles with no
        // object list.
        if (pOLevel == null || pOLevel.TileData == null) return null;
        foreach (UWTile tile in pOLevel.TileData)
        {
            if (tile == null || tile.ObjectsInTile == null) continue;
            foreach (UWObject candidate in tile.ObjectsInTile)
            {
                // The clicked moonstone is excluded by reference, not by ID, so any other object
                // with ID 294 qualifies.
                if (candidate != null && !ReferenceEquals(candidate, pOClicked) && candidate.ID == 294) return candidate;
            }
        }
        return null;
    }
}
