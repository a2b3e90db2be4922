/*
 * Routes the use of inventory tools by object ID. Handles tells callers whether an ID belongs
 * here, and Use sends each ID to its handler. Tools that need a target go through fBeginUseOn,
 * which hands a callback to the current UWAttackUw2, so the handler runs later with the chosen
 * object, its world entity and whether it is carried. Handlers speak through fSay, which reads a
 * line from string block StringFile. They spend tools through UseUp, which takes one from a stack
 * or removes the item, then notifies the inventory. The anvil and pole can also start from the
 * world through UseInWorld, which wraps Use in a world-sourced use.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

// Using tools from the inventory: leeches, instruments, fishing, oil, the
// rock hammer, key gems, bones, the mana stone, the horn, the anvil and
// the pole.
public static class UWToolUseUw2
{
    /// <summary>
    /// Object IDs compared against UWObject.ID. Handles and Use must agree on them, so a new tool
    /// needs its ID in Handles and a case in Use.
    /// </summary>
    private const int AnvilObject = 215;
    private const int PoleObject = 216;
    private const int HornObject = 273;
    private const int ManaStoneObject = 278;
    private const int LuteObject = 291;
    private const int HarpObject = 292;
    private const int LeechesObject = 293;
    private const int RockHammerObject = 296;
    private const int FishObject = 299;
    private const int OilFlaskObject = 301;

    /// <summary>
    /// Line numbers within string block StringFile, passed to fSay; the horn lines are passed the
    /// same way.
    /// </summary>
    private const int StringFile = 1;
    private const int FishSuccessfulLine = 113;
    private const int FishUnsuccessfulLine = 114;
    private const int FishUndoneLine = 115;
    private const int FishCannotLine = 116;
    private const int ManaStoneLine = 142;
    private const int PoleGoneLine = 147;
    private const int RockBreaksLine = 150;
    private const int PoleWorksLine = 172;
    private const int PoleFailsLine = 173;
    private const int LeechesPoisonLine = 240;
    private const int HornCeases = 354;
    private const int HornDecline = 355;

    /// <summary>
    /// Arguments for the instrument player, UWAudioService.PlayEffect, MakeNoise and the rock
    /// scattering.
    /// </summary>
    private const int HornSong = 2;
    private const int UseObjectSound = 18;
    private const int UseObjectVolume = 40;
    private const int KeyBreaksPartlySound = 42;
    private const int KeyBreaksSound = 44;
    private const int KeyBreaksVolume = 20;
    private const int RepairNoise = 15;
    private const int RockDropRadius = 6;

    public static bool Handles(int piId)
    {
        // Key gems and bones are decided by UWToolRulesUw2 predicates rather than single IDs; Use
        // reaches both through its default branch.
        return piId == LeechesObject
            || piId == LuteObject
            || piId == HarpObject
            || piId == FishObject
            || piId == OilFlaskObject
            || piId == RockHammerObject
            || piId == ManaStoneObject
            || piId == HornObject
            || UWToolRulesUw2.IsKeyGem(piId)
            || UWToolRulesUw2.IsBones(piId)
            || piId == AnvilObject
            || piId == PoleObject;
    }

    // The anvil and the pole can be used from the world as well.
    public static bool UseInWorld(UWObject pOItem, DataImport pOData, UWInventoryModel pOInventory)
    {
        // Anything but the anvil or pole returns false, so the caller can treat the object in its
        // usual way.
        if (pOItem == null || (pOItem.ID != AnvilObject && pOItem.ID != PoleObject))
        {
            return false;
        }
        UWAttackUw2 aAttack = UWAttackUw2.Current;
        // With no current attack handler, true is still returned: the object counts as handled and
        // nothing runs.
        if (aAttack != null)
        {
            // The callback passes a null host; the anvil and pole branches of Use go to
            // fBeginUseOn, which takes no host.
            aAttack.UseFrom(UWAttackUw2.UseOnFromEnum.World, () =>
            {
                Use(pOItem, pOData, pOInventory, null);
                return true;
            });
        }
        return true;
    }

    public static void Use(UWObject pOItem, DataImport pOData, UWInventoryModel pOInventory, GameObject pOHost)
    {
        // Leeches, instruments, fish, the mana stone and the horn act at once. The other tools
        // register a target callback through fBeginUseOn and act only when a target is picked. An
        // ID with no case that is neither a key gem nor bones falls through and nothing happens.
        switch (pOItem.ID)
        {
            case LeechesObject:
                fLeeches(pOItem, pOData, pOInventory);
                break;
            case LuteObject:
            case HarpObject:
                UWInstrumentPlayer.BeginSecondGame(pOHost, pOItem, (int piLine) => fSay(pOData, piLine));
                break;
            case FishObject:
                fFish(pOData, pOInventory);
                break;
            case OilFlaskObject:
                fBeginUseOn(pOItem, pOData, (pOTarget, psEntity, pbCarried) =>
                    fOil(pOItem, pOTarget, pbCarried, pOData, pOInventory));
                break;
            case RockHammerObject:
                fBeginUseOn(pOItem, pOData, (pOTarget, psEntity, pbCarried) =>
                    fRockHammer(pOTarget, psEntity, pbCarried, pOData));
                break;
            case ManaStoneObject:
                fSay(pOData, ManaStoneLine);
                break;
            case HornObject:
                // Whether the horn sounds is read from the player file; with no session the rule
                // is given null.
                if (UWToolRulesUw2.HornSounds(
                        UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null))
                {
                    // The horn passes a song number and HornDecline to the instrument player in
                    // place of an object.
                    UWInstrumentPlayer.BeginSecondGame(pOHost, HornSong,
                        (int piLine) => fSay(pOData, piLine), HornDecline);
                }
                else
                {
                    fSay(pOData, HornCeases);
                }
                break;
            case AnvilObject:
                fBeginUseOn(pOItem, pOData, (pOTarget, pOEntity, pbCarried) =>
                    fAnvil(pOTarget, pbCarried, pOData, pOInventory));
                break;
            case PoleObject:
                fBeginUseOn(pOItem, pOData, (pOTarget, pOEntity, pbCarried) =>
                    fPole(pOTarget, pOEntity, pOData));
                break;
            default:
                if (UWToolRulesUw2.IsKeyGem(pOItem.ID))
                {
                    fBeginUseOn(pOItem, pOData, (pOTarget, pOEntity, pbCarried) =>
                        fKeyGem(pOItem, pOTarget, pbCarried, pOData, pOInventory));
                }
                else if (UWToolRulesUw2.IsBones(pOItem.ID))
                {
                    fBeginUseOn(pOItem, pOData, (pOTarget, pOEntity, pbCarried) =>
                        fBones(pOItem, pOTarget, pOData, pOInventory));
                }
                break;
        }
    }

    /// <summary>
    /// Every spoken line comes from string block StringFile, so the line constants are indices in
    /// that block.
    /// </summary>
    private static void fSay(DataImport pOData, int piLine)
    {
        UWGameScreenUw2.Say(UWText.Block(pOData, StringFile, piLine, string.Empty));
    }

    private static void fBeginUseOn(UWObject pOItem, DataImport pOData,
        System.Action<UWObject, UWEntityInfo, bool> pOActor)
    {
        UWAttackUw2 aAttack = UWAttackUw2.Current;
        // Without a current attack handler the request is dropped and the actor is not called.
        if (aAttack == null)
        {
            return;
        }
        aAttack.AskUseOn(pOItem, pOData, pOActor);
    }

    // Whether the current object browse is a tool aimed at the world that
    // the invoker should wait on.
    public static bool TargetsWorld(UWObject pOItem)
    {
        // The oil flask and anvil also pick targets through fBeginUseOn but are not listed here,
        // so callers do not wait on them.
        return pOItem != null
            && (UWLockUseUw2.IsKeyOrLockpick(pOItem) || pOItem.ID == RockHammerObject
                || pOItem.ID == PoleObject || UWToolRulesUw2.IsBones(pOItem.ID));
    }

    // A used object: a stack gives up one, otherwise it is removed.
    public static void UseUp(UWObject pOItem, UWInventoryModel pOInventory)
    {
        // Without an inventory nothing is taken, and the tool stays whole.
        if (pOInventory == null)
        {
            return;
        }
        // When TryTakeOne reports nothing taken, the item itself is removed instead.
        if (!UWStackRules.TryTakeOne(pOItem))
        {
            pOInventory.RemoveItem(pOItem);
        }
        pOInventory.NotifyChanged();
    }

    // Leeches cure poison at a cost of blood.
    private static void fLeeches(UWObject pOItem, DataImport pOData, UWInventoryModel pOInventory)
    {
        UWVitalsUw2 vitals = UWVitalsUw2.Current;
        if (vitals == null || vitals.Vitals == null)
        {
            return;
        }
        // Only the message depends on poison being present; the cure, the blood cost and the
        // spending of the leeches happen in every case that gets past the vitals check.
        if (vitals.Vitals.Poison > 0)
        {
            fSay(pOData, LeechesPoisonLine);
        }
        vitals.Vitals.CurePoison();
        UWDamageRequest aRequest = UWDamageRequest.Leeches();
        // The request is passed by reference, so Apply may adjust it while applying the leech
        // cost.
        UWDamagePipeline.Apply(vitals.Vitals, ref aRequest);
        // Vitals are written back after both the cure and the cost, so the record holds both.
        vitals.WriteToRecord();
        UseUp(pOItem, pOInventory);
    }

    // Fishing needs water ahead; whether a fish bites depends on skill.
    private static void fFish(DataImport pOData, UWInventoryModel pOInventory)
    {
        UWLevelLoader aLevel = UWScene.LevelLoader;
        UWVitalsUw2 vitals = UWVitalsUw2.Current;
        Transform aCamera = Camera.main != null ? Camera.main.transform : null;
        if (aLevel == null || vitals == null || vitals.Vitals == null || pOInventory == null)
        {
            return;
        }
        // Checks run in order: water ahead, then the bite roll, then the catch. Each failure says
        // its own line and stops.
        if (!UWFishing.CanFishAhead(aLevel, aCamera))
        {
            fSay(pOData, FishUndoneLine);
            return;
        }
        // The bite roll uses the JourneymanSkill0A skill value.
        if (!UWGameSession.Current.Game.Traps.Bites(vitals.Vitals.GetSkill(
            UWPlayerData.Skill.JourneymanSkill0A)))
        {
            fSay(pOData, FishUnsuccessfulLine);
            return;
        }
        UWObject aCatch = UWFishing.CreateFish(aLevel);
        // The carry check, and with the cursor busy the storing in the pack, come before the
        // success line, so success is never said for a fish that cannot be taken.
        if (aCatch == null || !pOInventory.CanCarry(aCatch)
            || (pOInventory.CursorItem != null && !pOInventory.TryStoreAnywhere(aCatch)))
        {
            fSay(pOData, FishCannotLine);
            return;
        }
        fSay(pOData, FishSuccessfulLine);
        // With an empty cursor the fish goes to the cursor; otherwise TryStoreAnywhere above has
        // already placed it in the pack.
        if (pOInventory.CursorItem == null)
        {
            pOInventory.PickUpToCursor(aCatch);
        }
    }

    // Oil on a carried object: the rules decide what it becomes.
    private static void fOil(UWObject pOFlask, UWObject pOTarget, bool pbCarried,
        DataImport pOData, UWInventoryModel pOInventory)
    {
        // Oil acts only on carried objects; world targets and missing targets end without a
        // message.
        if (pOTarget == null || !pbCarried || pOInventory == null)
        {
            return;
        }
        UWToolRulesUw2.OilResult result = UWToolRulesUw2.Oil(pOTarget.ID, pOTarget.Quality);
        UWObject aDone = pOTarget;
        // A stack is split only for a changing result and only with a free cursor. With the cursor
        // busy, the whole stack changes in place.
        if (result.Changes && UWStackRules.IsStack(pOTarget) && pOInventory.CursorItem == null)
        {
            // Oil one of a stack: it is split off onto the cursor.
            aDone = pOTarget.CloneWithQuantity(1);
            UWStackRules.TryTakeOne(pOTarget);
            pOInventory.PickUpToCursor(aDone);
        }
        // The message and the spending of the flask do not depend on whether the object changes.
        fSay(pOData, result.Message);
        if (result.FlaskUsed)
        {
            UseUp(pOFlask, pOInventory);
        }
        if (!result.Changes)
        {
            return;
        }
        // The changed object takes its new appearance.
        aDone.ID = (ushort)result.NewId;
        aDone.Quality = (ushort)result.NewQuality;
        UWObjectAppearance.Apply(aDone, pOData.Textures);
        pOInventory.NotifyChanged();
    }

    private static void fBones(UWObject pOBones, UWObject pOTarget, DataImport pOData,
        UWInventoryModel pOInventory)
    {
        // A missing target is passed as ID 0. The return value is the line to say, and discovered
        // decides whether the bones are spent.
        int liResult = UWToolRulesUw2.BonesOn(pOTarget != null ? pOTarget.ID : 0, out bool discovered);
        fSay(pOData, liResult);
        if (discovered)
        {
            UseUp(pOBones, pOInventory);
        }
    }

    // The pole works a switch in the world.
    private static void fPole(UWObject pOTarget, UWEntityInfo pOEntity, DataImport pOData)
    {
        // A target that is not a switch, or one with no entity or no world view, gets only the
        // failure line.
        if (pOTarget == null || pOEntity == null || !UWToolRulesUw2.IsSwitch(pOTarget.ID)
            || UWWorldViewUw2.Current == null)
        {
            fSay(pOData, PoleFailsLine);
            return;
        }
        fSay(pOData, PoleWorksLine);
        // The switch's entity is used as if the player had used it directly.
        UWWorldViewUw2.Current.UseThing(pOEntity);
    }

    // The anvil asks whether to try repairing a carried object.
    private static void fAnvil(UWObject pOTarget, bool pbCarried, DataImport pOData,
        UWInventoryModel pOInventory)
    {
        UWVitalsUw2 vitals = UWVitalsUw2.Current;
        if (pOTarget == null || !pbCarried || vitals == null || vitals.Vitals == null
            || UWGameScreenUw2.Current == null)
        {
            return;
        }
        // The skill is read once here. The same value serves the question and the later attempt,
        // though the answer arrives afterwards.
        int liSkill = vitals.Vitals.GetSkill(UWPlayerData.Skill.JourneymanSkill0C);
        string lsQuestion;
        // When no question can be formed, the profile's cannot-repair text is said instead.
        if (!UWRepairRules.TryGetQuestion(pOTarget, pOData, liSkill, UWGame.Uw2, out lsQuestion))
        {
            fSay(pOData, pOData.GameData.Profile.Texts.CannotRepairMessage);
            return;
        }
        // The repair runs only on a yes; a no changes nothing.
        UWGameScreenUw2.Current.AskYesNo(lsQuestion, (bool pbYes) =>
        {
            if (pbYes)
            {
                fRepair(pOTarget, pOData, pOInventory, liSkill);
            }
        });
    }

    private static void fRepair(UWObject pOTarget, DataImport pOData, UWInventoryModel pOInventory,
        int piSkill)
    {
        UWVitalsUw2 vitals = UWVitalsUw2.Current;
        UWPlayerFile aPlayer = UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null;
        if (vitals == null || vitals.Vitals == null)
        {
            return;
        }
        // The attempt and the noise happen even without a player file; only the passing of time is
        // skipped.
        UWRepairRules.Result result = UWRepairRules.Attempt(pOTarget, pOData, piSkill, UWGame.Uw2);
        vitals.Vitals.MakeNoise(RepairNoise);
        if (aPlayer != null && result.Minutes > 0)
        {
            // The repair takes time: the clock moves on and the schedules run.
            vitals.WriteToRecord();
            // Minutes become seconds for PassTime, e.g. 3 minutes passes 180. Vitals are written
            // first and the clock is read back after, so the vitals and the record stay in step.
            UWDeathRulesUw2.PassTime(aPlayer, result.Minutes * 60);
            vitals.Vitals.TakeClock(UWPlayerRecordUw2.GameClock(aPlayer));
            // Schedules run, with a null argument, only after the clock has moved.
            UWScheduleHostUw2.RunAll(null);
        }
        if (!string.IsNullOrEmpty(result.Message))
        {
            UWGameScreenUw2.Say(result.Message);
        }
        // A destroyed object is removed only when an inventory is given; its message has already
        // been said.
        if (result.Destroyed && pOInventory != null)
        {
            pOInventory.RemoveItem(pOTarget);
        }
        if (pOInventory != null)
        {
            pOInventory.NotifyChanged();
        }
    }

    // A key gem used on a target: when it fuses, the screen shakes and the
    // gem is spent.
    private static void fKeyGem(UWObject pOKeyGem, UWObject pOTarget, bool pbCarried,
        DataImport pOData, UWInventoryModel pOInventory)
    {
        // A missing target becomes ID 0, and a missing session passes no player file.
        UWToolRulesUw2.KeyGemResult result = UWToolRulesUw2.UseKeyGem(pOKeyGem, pOTarget != null ? pOTarget.ID : 0,
            pbCarried, UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null);
        if (result.Fused)
        {
            UWScreenShake aShake = UWScreenShake.Ensure();
            if (aShake != null)
            {
                // The shake strength is fixed at 1 and its rounds come from the rule; it starts
                // before the lines are said.
                aShake.Shake(1, result.ShakeRounds);
            }
        }
        foreach (int liLine in result.Lines)
        {
            fSay(pOData, liLine);
        }
        // A failed fusion still says its lines, but plays no sound and keeps the gem.
        if (!result.Fused)
        {
            return;
        }
        UWAudioService.PlayEffect(UseObjectSound, UseObjectVolume);
        // AllUsed picks the full break sound over the partial one; both play at KeyBreaksVolume.
        UWAudioService.PlayEffect(result.AllUsed
            ? KeyBreaksSound
            : KeyBreaksPartlySound, KeyBreaksVolume);
        UseUp(pOKeyGem, pOInventory);
    }

    // Breaking a rock in the world: it is removed and its pieces are
    // scattered around where it stood.
    private static void fRockHammer(UWObject pOTarget, UWEntityInfo pOEntity, bool pbCarried,
        DataImport pOData)
    {
        UWLevelLoader aLevel = UWScene.LevelLoader;
        // Only rocks in the world break; a carried target ends without a message.
        if (pOTarget == null || pbCarried || pOEntity == null || aLevel == null)
        {
            return;
        }
        List<UWToolRulesUw2.RockPiece> aPieces = UWToolRulesUw2.BreakRock(pOTarget.ID, out bool broke);
        if (!broke)
        {
            fSay(pOData, PoleGoneLine);
            return;
        }
        fSay(pOData, RockBreaksLine);
        // Tile, position and height are read before RemoveObjectFromWorld, so the pieces can still
        // be placed where the rock stood.
        UWTilePos aPos = new UWTilePos(pOTarget.TileX, pOTarget.TileY);
        Vector3 aPoint = pOEntity.transform.position;
        int liZ = pOTarget.ZPos;
        aLevel.RemoveObjectFromWorld(pOTarget);
        // A piece with no quantity takes the default amount.
        foreach (UWToolRulesUw2.RockPiece aPiece in aPieces)
        {
            UWObject aDone = UWObjectFactory.Create(aPiece.ObjectId, pOData,
                aPiece.Quantity > 0 ? aPiece.Quantity : -1, -1);
            if (aDone == null)
            {
                return;
            }
            aDone.WasSpawned = true;
            // Each piece is marked as spawned and scattered within RockDropRadius of the rock
            // entity's position, at its tile and height.
            aLevel.SpawnScatteredAround(aDone, aPoint, RockDropRadius, aPos,
                false, false, false, true, liZ);
        }
    }
}
