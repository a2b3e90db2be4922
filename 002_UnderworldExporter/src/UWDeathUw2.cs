/*
 * Tracks the current player vitals and decides what happens after the player dies. It subscribes
 * to the vitals' Died event and only sets a flag there, so the death is handled in a later Update
 * once no conversation is open. When handled, the jail outcome is checked first, then a death in
 * the Void, and only after that comes experience loss followed by either waking near the gem or
 * the final death scene. The static IsDying stays true from the start of the final death until the
 * component is destroyed, and Update does nothing while it is set.
 */
using System.Collections;
using UWP.Runtime;
using UWDataImport.UWData;
using UnityEngine;

/*
    Player death. Killed by the castle's people, the player wakes in jail. Dying in the Void wakes the player from it.
    Otherwise the player loses experience and is either brought back near the gem or the game ends with the death scene.
*/

public sealed class UWDeathUw2 : MonoBehaviour
{
    private const float FinalPause = 1.5f;

    /// <summary>
    /// The vitals object this component is subscribed to; Update moves the Died subscription
    /// whenever UWVitalsUw2.Current changes.
    /// </summary>
    UWDataImport.UWData.UWPlayerVitals mOVitals = null;
    bool mbPending = false;       // the player died; handled on Update once no conversation is open
    public static bool IsDying { get; private set; }

    private void OnDestroy()
    {
        IsDying = false;
        // Unsubscribing keeps the vitals from calling back into a destroyed component.
        if (mOVitals != null) mOVitals.Died -= fOnDied;
    }

    void fOnDied()
    {
        mbPending = true;     // handled on Update
    }

    private void Update()
    {
        UWDataImport.UWData.UWPlayerVitals lOVitals = (UWVitalsUw2.Current != null) ? UWVitalsUw2.Current.Vitals : null;

        // A change of vitals object, such as after a load, moves the subscription to the new
        // object and replaces any pending flag from the old one.
        if (lOVitals != mOVitals)
        {
            if (mOVitals != null) mOVitals.Died -= fOnDied;
            mOVitals = lOVitals;
            if (mOVitals != null)
            {
                mOVitals.Died += fOnDied;
                mbPending = mOVitals.CurrentHP <= 0;     // died during the load: die once the world is ready
            }
        }

        // The flag is kept while a conversation is open, so the death is handled on the first
        // Update after it closes.
        if (!mbPending || IsDying || mOVitals == null || UWConversationScreenUw2.IsOpen) return;

        mbPending = false;
        // Hit points are checked again because they may have been restored since the event; the
        // flag is cleared either way, so a restored player is not handled until Died fires again.
        if (mOVitals.CurrentHP <= 0) fDie();
    }

    void fDie()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWGameSession lOSession = UWGameSession.Current;
        if (lOLoader == null || lOSession == null) return;

        // One is added to the loader's index, and that number goes to Decide, ChangeExperience and
        // the log.
        int liLevel = lOLoader.CurrentLevelIndex + 1;
        Debug.Log("[Session] The player dies on level " + liLevel + ".");

        UWPlayerFile lOFile = lOSession.PlayerFileUw2;
        UWLevel lOMapLevel = lOLoader.CurrentLevel;

        int liLastHit = UWDeathRulesUw2.PlayerLastHit(lOFile);
        // The killer is looked up only for an index above zero and below the master list count, so
        // a last hit of 0 gives no killer; an entry that is not a UWNpc also gives null.
        UWNpc lOKiller = (lOMapLevel != null && liLastHit > 0 && liLastHit < lOMapLevel.Masterlist.Count) ? lOMapLevel.Masterlist[liLastHit] as UWNpc : null;

        // This check comes first, so the jail outcome wins over the Void and the gem and costs no
        // further steps here.
        if (UWDeathRulesUw2.Decide(liLevel, lOKiller) == UWDeathRulesUw2.OutcomeEnum.Jail)
        {
            fPutInJail(lOLoader, lOSession, liLevel);
            return;
        }

        // Dying in the Void wakes the player from it.

        if (UWPlayerRecordUw2.IsInVoid(lOFile))
        {
            UWSleepUw2.WakeFromVoid();
            // The flag is set again if hit points are still at zero or below, so the next Update
            // retries the death.
            mbPending = mOVitals.CurrentHP <= 0;
            return;
        }

        UWDeathRulesUw2.PitFightersStandDown(lOMapLevel, lOFile);     // whoever was in the pits when the player died comes out

        UWPlayerRecordUw2.ClearPits(lOFile);
        UWAudioService.MusicUw2?.Load(7);

        // Experience is lost on both the gem and the final-death paths, before the second
        // decision.
        mOVitals.ChangeExperience(-UWDeathRulesUw2.ExperienceLoss(mOVitals.Experience), liLevel);

        UWAttackUw2 lOAttack = GetComponent<UWAttackUw2>();
        if (lOAttack != null) lOAttack.ClearFight();

        if (UWWorldViewUw2.Current != null) UWWorldViewUw2.Current.DropCursorItem();

        // This second decision is made without the killer and picks between the gem and the final
        // death.
        if (UWDeathRulesUw2.Decide(liLevel) == UWDeathRulesUw2.OutcomeEnum.Gem)
        {
            if (UWSleepUw2.Current == null || !UWSleepUw2.Current.Blink(() => fWakeAtGem(lOLoader, lOSession)))
                fWakeAtGem(lOLoader, lOSession);      // no blink: wake straight away
        }
        else
            StartCoroutine(fFinalDeath());
    }

    void fWakeAtGem(UWLevelLoader pOLoader, UWGameSession pOSession)
    {
        UWTilePos lOTo = UWAreaSpellRules.MoveAlong(new UWTilePos(28, 40), UWRandom.Next(0x8000), 8);     // a random spot near the gem

        int liX = lOTo.X, liY = lOTo.Y;
        pOLoader.Uw2Teleport(new UWTeleportUw2.Target { Level = 5, TileX = liX, TileY = liY });

        // Hit points and mana are reset from their maxima and hunger is kept; the fourth value,
        // which the jail path passes as Poison, is set to 0 here.
        mOVitals.ApplyConversationValues(mOVitals.Hunger, UWDeathRules.ResurrectionHitPoints(mOVitals.MaxHP), UWDeathRules.ResurrectionMana(mOVitals.MaxMana), 0);
        mOVitals.EndAllSpells();

        UWLevel lOLevel = pOLoader.CurrentLevel;
        UWTile lOTile = (lOLevel != null) ? lOLevel.GetTile(liX, liY) : null;

        // The object is spawned only on an open tile, at the tile centre raised to the floor
        // height.
        if (lOTile != null && lOTile.TileType == UWTile.TileTypeEnum.Open)
        {
            Vector3 lOAnkhSpot = new Vector3(UWUnits.TileCentreToWorldAxis(liX), 0f, UWUnits.TileCentreToWorldAxis(liY));
            lOAnkhSpot.y = pOLoader.GetFloorHeightAt(lOAnkhSpot);
            pOLoader.SpawnObjectById(223, liX, liY, 0, -1, lOAnkhSpot, UWWorldEdit.Arrival.Created);
        }

        UWAutomapStateUw2.TurnOn(pOSession.PlayerFileUw2);
        UWAudioService.MusicUw2?.Request(10);
        UWGameScreenUw2.ClearScroll();
        UWGameScreenUw2.Say(UWText.Block(pOLoader.UWDataImporter, 1, 362));
    }

    void fPutInJail(UWLevelLoader pOLoader, UWGameSession pOSession, int piLevel)
    {
        UWPlayerFile lOFile = pOSession.PlayerFileUw2;
        UWWorld lOWorld = UWWorld.Of(pOLoader);

        Debug.Log("[Session] Killed by the castle's people: the player wakes in jail.");

        mOVitals.ApplyConversationValues(mOVitals.Hunger, mOVitals.Strength, mOVitals.CurrentMana, mOVitals.Poison);

        mOVitals.ChangeExperience(-UWDeathRulesUw2.ExperienceLoss(mOVitals.Experience), piLevel);

        // Vitals are written to the record after the experience loss and before time is passed on
        // that record.
        if (UWVitalsUw2.Current != null) UWVitalsUw2.Current.WriteToRecord();

        UWDeathRulesUw2.PassTime(lOFile, UWDeathRulesUw2.JailSeconds(UWPlayerRecordUw2.GameClock(lOFile), UWRandom.Next(0x8000)));
        // The vitals take the advanced clock so they agree with the record before schedules run.
        mOVitals.TakeClock(UWPlayerRecordUw2.GameClock(lOFile));

        UWScheduleHostUw2.RunAll();

        if (UWWorldViewUw2.Current != null) UWWorldViewUw2.Current.DropCursorItem();

        pOLoader.Uw2Teleport(new UWTeleportUw2.Target { Level = 1, TileX = 42, TileY = 38 });       // the cell

        UWLevel lOLevel = pOLoader.CurrentLevel;
        UWObjectClassProperties lOProps = (pOLoader.UWDataImporter != null) ? pOLoader.UWDataImporter.ObjectClassProperties : null;

        // The current level is read after the teleport, so the guards on the jail level are the
        // ones calmed.
        UWDeathRulesUw2.CalmTheGuards(lOLevel, lOProps, lOFile);

        if (lOWorld != null) lOWorld.LetTimePassForCreatures();

        UWNpc lOBritish = UWDeathRulesUw2.FindBritish(lOLevel);
        if (lOBritish != null && lOWorld != null)
        {
            // The flag is false when there are no properties or no critter entry for this ID.
            bool bFlier = lOProps != null && lOProps.TryGetCritter((int)lOBritish.ID, out UWObjectClassProperties.Critter lOProp) && lOProp.IsFlier;
            UWConversationRulesUw2.TeleportCritter(lOWorld, lOBritish, 42, 34, bFlier);
            UWDeathRulesUw2.SendBritishHome(lOBritish);
        }

        IUWScheduleHost lOPress = UWScheduleHostUw2.ForTraps(pOLoader);
        // The trigger at tile 39,37 fires only when a trap host and its trap list both exist.
        if (lOPress != null && lOPress.Traps != null) UWTrapRulesUw2.FireTriggerAt(39, 37, lOPress.Traps);

        UWAttackUw2 lOAttack = GetComponent<UWAttackUw2>();
        if (lOAttack != null) lOAttack.ClearFight();
        UWAudioService.MusicUw2?.Request(10);
    }

    System.Collections.IEnumerator fFinalDeath()
    {
        // The game clock is held under "death" and is not released here, since the coroutine ends
        // by leaving to the main menu.
        IsDying = true;
        UWGameClock.Hold("death");

        UWIntroPlayer lOPlayer = UWScene.IntroPlayer;
        bool lbDone = false;

        if (lOPlayer != null) lOPlayer.PlayCutscene(259, () => lbDone = true);

        // If there is no player, or the scene did not start playing, a fixed pause is waited
        // instead; WaitForSecondsRealtime is unaffected by Time.timeScale.
        if (lOPlayer != null && lOPlayer.IsPlaying)
        {
            while (!lbDone && lOPlayer.IsPlaying) yield return null;      // the scene still plays while the game is paused
        }
        else
            yield return new WaitForSecondsRealtime(FinalPause);

        UWGameStart.LeaveToMainMenu();
    }
}
