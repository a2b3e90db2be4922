using System;
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The engine's side of traps and triggers: finds the trigger a use, a look, a door or a theft
/// sets off, and fires it through the trap rules of the running game (UWTrapRules,
/// UWTrapRulesUw2) over a trap host that turns their asks into the loaded level's changes.
/// </summary>
public static class UWTriggerSystem
{
    /// <summary>The tiles around the player a theft angers the owner's folk in.</summary>
    private const int TheftTilesBack = 7;
    private const int TheftTilesForward = 8;
    /// <summary>The second game's victory theme, and the first's.</summary>
    private const int VictoryThemeUw2 = 6;
    private const int VictoryThemeUw1 = 11;
    /// <summary>Owner numbers up to this are whole races; above it one creature's conversation.</summary>
    private const int LastRaceOwner = 15;
    /// <summary>How long a trap's vision lasts.</summary>
    private const float VisionSeconds = 4f;
    /// <summary>The longest chain walked for a trigger.</summary>
    private const int MaxChain = 64;
    private const int EighthsPerTile = 8;

    // ---- The first game -------------------------------------------------------------------

    /// <summary>
    /// A switch, lever or gate used: a switch shows pressed, then its use triggers fire. True when a
    /// trigger was found and set something off.
    /// </summary>
    public static bool TryFireSwitch(UWObject pOObject, UWLevelLoader pOLoader, Interaction pOInteraction)
    {
        if (pOObject == null || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return false;
        }

        UWObject.ObjectCategoryEnum leCategory = pOObject.GetCategory();
        if (leCategory == UWObject.ObjectCategoryEnum.Switch || leCategory == UWObject.ObjectCategoryEnum.Button
            || leCategory == UWObject.ObjectCategoryEnum.Lever)
        {
            Host lOVisual = new Host(pOLoader, pOInteraction, UWTrapFiring.ByPlayer);
            lOVisual.ToggleSwitchVisual(pOObject);
        }

        return fFireChainTriggers(pOObject, UWTrapRules.UseTriggerId, pOLoader, pOInteraction, UWTrapFiring.ByPlayer, -1);
    }

    /// <summary>The look trigger behind a looked-at thing, after the player's search roll against its height.</summary>
    public static bool TryFireLookTrigger(UWObject pOObject, UWLevelLoader pOLoader, Interaction pOInteraction, int piSearchSkill)
    {
        return fFireChainTriggers(pOObject, UWTrapRules.LookTriggerId, pOLoader, pOInteraction, UWTrapFiring.ByPlayer, piSearchSkill);
    }

    /// <summary>The open trigger of a door that swung open, fired as whoever opened it.</summary>
    public static bool TryFireOpenTrigger(UWObject pODoor, UWLevelLoader pOLoader, Interaction pOInteraction, UWTrapRules.Setter peOpener)
    {
        return fFireChainTriggers(pODoor, UWTrapRules.OpenTriggerId, pOLoader, pOInteraction, fFiring(peOpener), -1);
    }

    /// <summary>The use triggers among a carried container's contents.</summary>
    public static bool TryFireCarriedUseTrigger(UWObject pOContainer, UWLevelLoader pOLoader, Interaction pOInteraction)
    {
        if (pOContainer == null || pOContainer.Contents == null || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return false;
        }

        bool lbFired = false;
        foreach (UWObject lOTrigger in new List<UWObject>(pOContainer.Contents))
        {
            if (lOTrigger != null && lOTrigger.ID == UWTrapRules.UseTriggerId)
            {
                lbFired |= FireTraps(lOTrigger, pOContainer, pOLoader, pOInteraction);
            }
        }

        return lbFired;
    }

    /// <summary>Fires the chain one trigger links to, the object as its switch.</summary>
    public static bool FireTraps(UWObject pOTrigger, UWObject pOObject, UWLevelLoader pOLoader, Interaction pOInteraction)
    {
        if (pOTrigger == null || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return false;
        }

        return UWTrapRules.FireTraps(pOTrigger, pOObject, new Host(pOLoader, pOInteraction, UWTrapFiring.ByPlayer));
    }

    /// <summary>The spell a used thing casts on its user, through the first game's runes.</summary>
    public static void CastSpellFromThing(UWObject pOThing, int piSpellClass, int piSpellNumber, UWLevelLoader pOLoader, Interaction pOInteraction)
    {
        UWGameUI lOUi = pOInteraction != null ? pOInteraction.GameUi : UWScene.GameUi;
        if (pOThing == null || lOUi == null || lOUi.Runes == null)
        {
            return;
        }

        // A negative class names the spell by its place in the list.
        if (piSpellClass < 0)
        {
            lOUi.Runes.CastSpellFromObject(piSpellNumber, false);
        }
        else
        {
            lOUi.Runes.CastSpellByClass(piSpellClass, piSpellNumber);
        }
    }

    /// <summary>A theft: the owner's folk around that see it turn against the player.</summary>
    public static int AngerRaceAround(int piOwner, UWObject pOItem, UWTilePos pOTile, UWLevelLoader pOLoader, Interaction pOInteraction)
    {
        if (piOwner == 0 || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return 0;
        }

        int liZ = pOItem != null ? pOItem.ZPos : 0;
        int liX8 = (pOTile.X << 3) + (pOItem != null ? pOItem.XPos : 3);
        int liY8 = (pOTile.Y << 3) + (pOItem != null ? pOItem.YPos : 3);
        return fAnger(piOwner, pOTile, TheftTilesBack, TheftTilesForward, pOLoader, critter => critter.Actor.CanSeeTheftAt(liX8, liY8, liZ),
            pOInteraction != null ? (Action<string>)pOInteraction.AddMessage : null);
    }

    /// <summary>A trap a failed disarm set off: through its trigger when it has one, else on its own at the square.</summary>
    public static bool SetOffDisarmableTrap(UWObject pOTrap, UWObject pOTrigger, UWObject pOObject, int piTileX, int piTileY, UWLevelLoader pOLoader, Interaction pOInteraction)
    {
        if (pOTrap == null || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return false;
        }

        Host lOHost = new Host(pOLoader, pOInteraction, UWTrapFiring.ByPlayer);
        return pOTrigger != null
            ? UWTrapRules.FireTraps(pOTrigger, pOObject, lOHost)
            : UWGameSession.Current.Game.Traps.FireTrapInTile(pOTrap, piTileX, piTileY, lOHost);
    }

    /// <summary>
    /// The wandering monsters: every create-object trap that makes a creature makes one at its
    /// template's tile, when that lies far enough from the player (or at any distance). How many
    /// traps went off.
    /// </summary>
    public static int RespawnCreatures(UWLevelLoader pOLoader, bool pbAnyDistance)
    {
        UWLevel lOLevel = pOLoader != null ? pOLoader.CurrentLevel : null;
        UWWorld lOWorld = UWWorld.Of(pOLoader);
        if (lOLevel == null || lOLevel.Masterlist == null || lOWorld == null || UWGameSession.Current == null)
        {
            return 0;
        }

        UWSpot lOPlayer = lOWorld.Player.FeetSpot;
        int liNear = UWGameSession.Current.Rules.Respawn.PlayerNearTiles;
        Host lOHost = new Host(pOLoader, UWScene.Interaction, UWTrapFiring.ByPlayer, pbAnyDistance);
        int liFired = 0;
        foreach (UWObject lOTrap in new List<UWObject>(lOLevel.Masterlist))
        {
            if (lOTrap == null || lOTrap.ID != UWTrapRules.CreateObjectTrapId || lOTrap.HasQuantity || (lOTrap.Flags & 15) != 0
                || lOTrap.Quantity == 0 || lOTrap.Quantity >= UWTrapRulesUw2.FirstQuestBit)
            {
                continue;
            }

            UWObject lOTemplate = UWObjectMechanics.GetLinkedObject(lOTrap, lOLevel.Masterlist);
            if (!(lOTemplate is UWNpc) || !UWObjectIds.IsCreature(lOTemplate.ID))
            {
                continue;
            }

            // A creation near the player would be seen; one axis far enough is enough.
            if (!pbAnyDistance && lOPlayer.IsOnMap && Math.Abs(lOTemplate.TileX - lOPlayer.Tile.X) < liNear
                && Math.Abs(lOTemplate.TileY - lOPlayer.Tile.Y) < liNear)
            {
                continue;
            }

            if (UWGameSession.Current.Game.Traps.FireTrapInTile(lOTrap, lOTemplate.TileX, lOTemplate.TileY, lOHost))
            {
                liFired++;
            }
        }

        return liFired;
    }

    // ---- The second game ------------------------------------------------------------------

    /// <summary>The trap check of a used, looked-at, taken or unlocked thing, in the trigger mode given.</summary>
    public static void CheckTrapUw2(UWObject pOObject, int piMode, int piTileX, int piTileY, UWLevelLoader pOLoader,
        UWTrapRules.Setter peSetter = UWTrapRules.Setter.Player, int skillLevel = 0)
    {
        if (pOObject == null || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return;
        }

        UWTrapRulesUw2.CheckTrap(pOObject, piMode, piTileX, piTileY, fScrollHost(pOLoader, fFiring(peSetter)), skillLevel);
    }

    /// <summary>The player's try at a thing's trap; null when it has none.</summary>
    public static UWSkillCheck.ResultEnum? RemoveTrapUw2(UWObject pOThing, int piSkill, UWLevelLoader pOLoader)
    {
        if (pOThing == null || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return null;
        }

        return UWTrapRulesUw2.RemoveTrap(pOThing, piSkill, fScrollHost(pOLoader, UWTrapFiring.ByPlayer));
    }

    /// <summary>One trigger of a thing used in the mode given.</summary>
    public static bool UseTriggerUw2(UWObject pOStart, UWObject pOTrigger, int piMode, UWLevelLoader pOLoader, int piSearchSkill)
    {
        if (pOTrigger == null || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return false;
        }

        return UWTrapRulesUw2.UseTrigger(pOStart, pOTrigger, piMode, fScrollHost(pOLoader, UWTrapFiring.ByPlayer), piSearchSkill);
    }

    /// <summary>The pressure plates of a tile a thing was put on or taken from, at its height.</summary>
    public static bool CheckPlatesUw2(int piTileX, int piTileY, int piZ, int piMode, UWLevelLoader pOLoader)
    {
        UWTile lOTile = pOLoader != null && pOLoader.CurrentLevel != null ? pOLoader.CurrentLevel.GetTile(piTileX, piTileY) : null;
        return lOTile != null && UWTrapRulesUw2.CheckPlates(lOTile, piZ, piMode, fScrollHost(pOLoader, UWTrapFiring.ByPlayer));
    }

    /// <summary>A misdeed against an owner: the owner's folk around the player turn on him.</summary>
    public static int PlayerDidBadUw2(int piOwner, UWLevelLoader pOLoader, Action<string> pfSay)
    {
        UWWorld lOWorld = UWWorld.Of(pOLoader);
        if (piOwner == 0 || lOWorld == null || pOLoader.CurrentLevel == null)
        {
            return 0;
        }

        UWSpot lOFeet = lOWorld.Player.FeetSpot;
        return lOFeet.IsOnMap ? fAnger(piOwner, lOFeet.Tile, TheftTilesBack, TheftTilesForward, pOLoader, null, pfSay) : 0;
    }

    /// <summary>A thing with an owner taken: a misdeed against that owner.</summary>
    public static int PlayerGrabbedUw2(UWObject pOObject, UWLevelLoader pOLoader, Action<string> pfSay)
    {
        DataImport lOData = pOLoader != null ? pOLoader.UWDataImporter : null;
        UWCommonObjectProperties.Entry lOEntry = default;
        if (pOObject == null || pOObject.Owner == 0 || lOData == null || lOData.CommonObjectProperties == null
            || !lOData.CommonObjectProperties.TryGet(pOObject.ID, ref lOEntry) || !lOEntry.CanHaveOwner)
        {
            return 0;
        }

        return PlayerDidBadUw2(pOObject.Owner, pOLoader, pfSay);
    }

    /// <summary>The trap host the schedules fire traps through.</summary>
    public static IUWTrapHost ScheduleTrapHostUw2(UWLevelLoader pOLoader)
    {
        return pOLoader != null ? fScrollHost(pOLoader, UWTrapFiring.ByPlayer) : null;
    }

    /// <summary>A wall switch, lever or switch picture used: true when it was one.</summary>
    public static bool UseWallControlUw2(UWObject pOObject, UWLevelLoader pOLoader)
    {
        if (pOObject == null || pOLoader == null || pOLoader.CurrentLevel == null)
        {
            return false;
        }

        return UWUseRulesUw2.UseWallControl(pOObject, fScrollHost(pOLoader, UWTrapFiring.ByPlayer));
    }

    // ---- Shared ---------------------------------------------------------------------------

    private static Host fScrollHost(UWLevelLoader pOLoader, UWTrapFiring pOFiring)
    {
        UWWorld lOWorld = UWWorld.Of(pOLoader);
        return new Host(pOLoader, null, pOFiring, false, lOWorld != null ? UWSleepUw2.ScrollOf(lOWorld) : null);
    }

    private static UWTrapFiring fFiring(UWTrapRules.Setter peSetter)
    {
        return new UWTrapFiring(peSetter == UWTrapRules.Setter.Creature, peSetter == UWTrapRules.Setter.Thing);
    }

    /// <summary>Fires the triggers of the id in the thing's chain; a search skill of 0 and up rolls against a trigger's height first.</summary>
    private static bool fFireChainTriggers(UWObject pOObject, int piTriggerId, UWLevelLoader pOLoader, Interaction pOInteraction, UWTrapFiring pOFiring, int piSearchSkill)
    {
        UWLevel lOLevel = pOLoader != null ? pOLoader.CurrentLevel : null;
        if (pOObject == null || lOLevel == null || lOLevel.Masterlist == null || pOObject.HasQuantity)
        {
            return false;
        }

        List<UWObject> lOChain = pOObject.Contents != null
            ? new List<UWObject>(pOObject.Contents)
            : new List<UWObject>(UWObjectChain.Walk(pOObject, lOLevel.Masterlist, MaxChain));
        Host lOHost = new Host(pOLoader, pOInteraction, pOFiring);
        bool lbFired = false;
        foreach (UWObject lOTrigger in lOChain)
        {
            if (lOTrigger == null || lOTrigger.ID != piTriggerId)
            {
                continue;
            }

            if (piSearchSkill >= 0 && lOTrigger.ZPos > 0 && !UWSkillCheck.IsSuccess(UWSkillCheck.Check(piSearchSkill, lOTrigger.ZPos)))
            {
                continue;
            }

            lbFired |= UWTrapRules.FireTraps(lOTrigger, pOObject, lOHost);
        }

        return lbFired;
    }

    /// <summary>Angers the owner's folk within the tiles around: each one the test passes loses an attitude step.</summary>
    private static int fAnger(int piOwner, UWTilePos pOTile, int piBack, int piForward, UWLevelLoader pOLoader, Func<UWCritter, bool> pfSees, Action<string> pfSay)
    {
        UWWorld lOWorld = UWWorld.Of(pOLoader);
        DataImport lOData = pOLoader.UWDataImporter;
        UWObjectClassProperties lOProperties = lOData != null ? lOData.ObjectClassProperties : null;
        List<UWCritter> lOCritters = new List<UWCritter>();
        lOWorld.FindCritters(UWTileArea.Around(pOTile, piBack, piForward, UWCreatureTile.Body), UWCreatureFilter.Living, lOCritters);
        int liAngered = 0;
        foreach (UWCritter lOCritter in lOCritters)
        {
            UWNpc lONpc = lOCritter.Record != null ? lOCritter.Record.Npc : null;
            if (lONpc == null || lOCritter.Actor == null)
            {
                continue;
            }

            bool lbOwns = piOwner > LastRaceOwner ? lONpc.NPCwhoami == piOwner : UWScheduleRulesUw2.RaceOf(lONpc, lOProperties) == piOwner;
            if (!lbOwns || (pfSees != null && !pfSees(lOCritter)))
            {
                continue;
            }

            int liAttitude = lOCritter.Actor.Anger();
            if (liAttitude < 0)
            {
                continue;
            }

            liAngered++;
            if (pfSay != null && lOData != null)
            {
                pfSay(UWItemMessages.Angered(lOData, lONpc.ID, liAttitude, lOData.GameData.Profile.Texts.TheftMessageBase));
            }
        }

        return liAngered;
    }

    /// <summary>
    /// The trap host over the loaded level: the world of the loader, the setter of the chain, and
    /// the interaction's or the scroll's messages.
    /// </summary>
    private sealed class Host : IUWTrapHost, IUWTrapHosts
    {
        private readonly UWLevelLoader mOLoader;
        private readonly Interaction mOInteraction;
        private readonly IUWWorld mIWorld;

        public Host(UWLevelLoader pOLoader, Interaction pOInteraction, UWTrapFiring pOFiring, bool pbAlwaysCreate = false, IUWPresentation pIPresentation = null)
        {
            mOLoader = pOLoader;
            mOInteraction = pOInteraction;
            Firing = pOFiring;
            AlwaysFireCreateObjectTraps = pbAlwaysCreate;
            UWWorld lOWorld = UWWorld.Of(pOLoader);
            IUWPresentation lIPresentation = pIPresentation ?? (pOInteraction != null && lOWorld != null ? UWPresentation.For(lOWorld, pOInteraction) : null);
            mIWorld = lIPresentation != null && lOWorld != null ? UWScopedWorld.With(lOWorld, lIPresentation) : lOWorld;
        }

        public IUWWorld World
        {
            get { return mIWorld; }
        }

        public UWTrapFiring Firing { get; }

        public bool AlwaysFireCreateObjectTraps { get; }

        public IUWScheduleHost Schedules
        {
            get { return UWScheduleHostUw2.ForTraps(mOLoader); }
        }

        public IUWTrapHost IntoScroll(UWTrapRules.Setter peSetter)
        {
            UWWorld lOWorld = UWWorld.Of(mOLoader);
            return lOWorld != null ? new Host(mOLoader, null, fFiring(peSetter), false, UWSleepUw2.ScrollOf(lOWorld)) : null;
        }

        public IUWTrapHost ThroughInteraction()
        {
            return new Host(mOLoader, mOInteraction ?? UWScene.Interaction, Firing);
        }

        public void AdvanceLever(UWObject pOSwitchObject)
        {
            UWSwitchVisual lOVisual = fVisualOf(pOSwitchObject);
            if (lOVisual != null)
            {
                lOVisual.Advance((pOSwitchObject.Flags + 1) & 7);
            }
        }

        public void ToggleSwitchVisual(UWObject pOSwitchObject)
        {
            UWSwitchVisual lOVisual = fVisualOf(pOSwitchObject);
            if (lOVisual != null)
            {
                lOVisual.Toggle();
            }
        }

        public void RebuildGeometry()
        {
            mOLoader.RebuildGeometry();
        }

        public void OnObjectHeightChanged(UWObject pOObject, int piOldZPos)
        {
            mOLoader.RedrawObject(pOObject);
        }

        public void MoveCreaturesWithFloor(int piTileX, int piTileY, int piOldZPos, int piNewZPos)
        {
            foreach (UWCritter lOCritter in new List<UWCritter>(UWCritter.Active))
            {
                UWCritterRecord lORecord = lOCritter != null ? lOCritter.Record : null;
                // Only a creature standing on the old floor rides it.
                if (lORecord != null && !lOCritter.IsDead && lORecord.TileX == piTileX && lORecord.TileY == piTileY && lORecord.ZPos == piOldZPos)
                {
                    lORecord.ZPos = piNewZPos;
                    lOCritter.SetBodyNow();
                }
            }
        }

        public void SpawnPendingObjectsInTile(int piTileX, int piTileY)
        {
            mOLoader.SpawnPendingObjectsInTile(piTileX, piTileY);
        }

        public void StrikeTriggeringThing(int piDamage)
        {
            if (Firing.ByThing && mIWorld != null)
            {
                mIWorld.Damage(UWDamageTarget.ObjectOf(fSetter(), null), UWBlow.Trap(piDamage, 0));
            }
        }

        public void DamageTriggeringCreature(int piDamage)
        {
            if (Firing.ByCreature && mIWorld != null)
            {
                mIWorld.Damage(UWDamageTarget.Creature(Firing.SetterIndex, null), UWBlow.Trap(piDamage, 0));
            }
        }

        public void ApplyWardDamage(int piDamage, int piWardMessage, int piFirstDirectionMessage)
        {
            if (Firing.ByCreature)
            {
                DamageTriggeringCreature(piDamage);
            }
            else if (Firing.ByThing)
            {
                StrikeTriggeringThing(piDamage);
            }

            // The player is told the ward was crossed and from which side of him.
            UWSpot lOFeet = mIWorld.Player.FeetSpot;
            UWSpot lOSetter = Firing.SetterSpot;
            mIWorld.Presentation.AddGeneralMessage(piWardMessage);
            if (lOFeet.IsOnMap && lOSetter.IsOnMap)
            {
                int liDx = lOSetter.Tile.X - lOFeet.Tile.X;
                int liDy = lOSetter.Tile.Y - lOFeet.Tile.Y;
                float lfDegrees = Mathf.Atan2(liDx, liDy) * Mathf.Rad2Deg;
                mIWorld.Presentation.AddGeneralMessage(piFirstDirectionMessage + UWHeadings.DegreesToEighth(lfDegrees));
            }
        }

        public bool FireArrowTrap(UWObject pOTrap, int piTileX, int piTileY)
        {
            DataImport lOData = mOLoader.UWDataImporter;
            UWObjectProperties lOProperties = lOData != null ? lOData.ObjectProperties : null;
            // The trap's quality names its missile among the ranged objects.
            int liMissile = UWObjectProperties.FirstRangedId + (pOTrap.Quality & (UWObjectProperties.RangedCount - 1));
            return fLaunch(liMissile, pOTrap, piTileX, piTileY,
                lOProperties != null ? lOProperties.GetRangedSpeed(liMissile) : 0,
                lOProperties != null ? lOProperties.GetRangedDamage(liMissile) : 0, lOProperties);
        }

        public bool FireSpellTrap(UWObject pOTrap, int piTileX, int piTileY, int piMajorClass, int piMinorClass)
        {
            UWSpot lOSpot = new UWSpot(new UWTilePos(piTileX, piTileY), pOTrap.XPos, pOTrap.YPos, pOTrap.ZPos);
            DataImport lOData = mOLoader.UWDataImporter;
            UWObjectProperties lOProperties = lOData != null ? lOData.ObjectProperties : null;
            UWCreatureSpellHost lOCaster = new UWCreatureSpellHost(mIWorld, UWCastContext.Creature(0, lOSpot, pOTrap.Heading << 5),
                piProjectile => fLaunch(piProjectile, pOTrap, piTileX, piTileY,
                    lOProperties != null ? lOProperties.GetRangedSpeed(piProjectile) : 0,
                    lOProperties != null ? lOProperties.GetRangedDamage(piProjectile) : 0, lOProperties));
            return UWSpellCasting.CastByClass(piMajorClass, piMinorClass, lOCaster);
        }

        public bool FireCameraTrap(UWObject pOTrap, int piTileX, int piTileY)
        {
            UWSpot lOSpot = new UWSpot(new UWTilePos(piTileX, piTileY), pOTrap.XPos, pOTrap.YPos, pOTrap.ZPos);
            return UWRemoteCamera.Show(UWWorld.PointOf(lOSpot), UWHeadings.EighthToDegrees(pOTrap.Heading & 7), VisionSeconds);
        }

        public int AngerRaceNearPlayer(int piOwner, int piTilesBack, int piTilesForward)
        {
            UWSpot lOFeet = mIWorld.Player.FeetSpot;
            return lOFeet.IsOnMap
                ? fAnger(piOwner, lOFeet.Tile, piTilesBack, piTilesForward, mOLoader, null, mIWorld.Presentation.AddMessage)
                : 0;
        }

        public void SleepByTrap(int piHow)
        {
            // How 0 knocks the player out; any other puts him to sleep where he stands.
            if (UWGameRun.IsSecondGame)
            {
                if (UWSleepUw2.Current != null)
                {
                    if (piHow == 0)
                    {
                        UWSleepUw2.Current.PassOut();
                    }
                    else
                    {
                        UWSleepUw2.Current.OnTheGround();
                    }
                }

                return;
            }

            Interaction lOInteraction = mOInteraction ?? UWScene.Interaction;
            UWSleep.Sleep(mOLoader.UWDataImporter, UWScene.Character, lOInteraction, mOLoader, piHow == 0, false);
        }

        public bool BeginConversation(int piSlot)
        {
            Interaction lOInteraction = mOInteraction ?? UWScene.Interaction;
            return lOInteraction != null && lOInteraction.BeginConversation(piSlot);
        }

        public bool TalkTo(UWObject pONpcData)
        {
            UWEntityInfo lOInfo;
            UWCritter lOCritter = pONpcData != null && mOLoader.TryGetEntity(pONpcData, out lOInfo) && lOInfo != null
                ? lOInfo.GetComponentInParent<UWCritter>()
                : null;
            if (lOCritter != null)
            {
                mIWorld.TalkTo(UWWorld.RefOf(lOCritter));
                return true;
            }

            Interaction lOInteraction = mOInteraction ?? UWScene.Interaction;
            return lOInteraction != null && lOInteraction.TryTalkToNpcData(pONpcData);
        }

        public bool PlayVictory()
        {
            if (UWAudioService.MusicUw2 != null)
            {
                UWAudioService.MusicUw2.Request(VictoryThemeUw2);
                return true;
            }

            if (UWAudioService.MusicUw1 != null)
            {
                UWAudioService.MusicUw1.Request(VictoryThemeUw1);
                return true;
            }

            return false;
        }

        /// <summary>The thing that set the chain off, by its index in the level.</summary>
        private UWObject fSetter()
        {
            List<UWObject> lOMaster = mOLoader.CurrentLevel != null ? mOLoader.CurrentLevel.Masterlist : null;
            return lOMaster != null && Firing.SetterIndex > 0 && Firing.SetterIndex < lOMaster.Count ? lOMaster[Firing.SetterIndex] : null;
        }

        private UWSwitchVisual fVisualOf(UWObject pOSwitchObject)
        {
            UWEntityInfo lOInfo;
            if (pOSwitchObject == null || !mOLoader.TryGetEntity(pOSwitchObject, out lOInfo) || lOInfo == null)
            {
                return null;
            }

            UWSwitchVisual lOVisual = lOInfo.GetComponent<UWSwitchVisual>();
            return lOVisual != null ? lOVisual : lOInfo.gameObject.AddComponent<UWSwitchVisual>();
        }

        /// <summary>A missile from the trap's own spot towards the target square.</summary>
        private bool fLaunch(int piMissile, UWObject pOTrap, int piTileX, int piTileY, int piSpeed, int piDamage, UWObjectProperties pOProperties)
        {
            int liFromX8 = (pOTrap.TileX << 3) + pOTrap.XPos;
            int liFromY8 = (pOTrap.TileY << 3) + pOTrap.YPos;
            int liToX8 = (piTileX << 3) + EighthsPerTile / 2;
            int liToY8 = (piTileY << 3) + EighthsPerTile / 2;
            // A trap aiming at its own square fires the way it faces.
            int liHeading = liFromX8 == liToX8 && liFromY8 == liToY8
                ? (pOTrap.Heading & 7) << 5
                : UWHeadings.DegreesToHeadingByte(Mathf.Atan2(liToX8 - liFromX8, liToY8 - liFromY8) * Mathf.Rad2Deg);
            return UWMissiles.Ensure(mOLoader).LaunchFromSpot(piMissile, pOTrap.TileX, pOTrap.TileY, pOTrap.XPos, pOTrap.YPos, pOTrap.ZPos,
                liHeading, 0, piSpeed, piDamage, UWRunicMagic.GetProjectileDamageType(piMissile, pOProperties),
                UWRunicMagic.GetProjectileImpactId(piMissile)) != null;
        }
    }
}
