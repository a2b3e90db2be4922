using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnderworldRevisited;
using UWDataImport.UWData;
using UnderworldRevisited.Build;
using static Interaction;

/// <summary>
/// The Uw2 world view: the first-person door and world use, the camping key, the entity sight
/// and the per-tile minimum light.
/// </summary>
[DisallowMultipleComponent]
public class UWWorldViewUw2 : MonoBehaviour
{
    /// <summary>The view in the scene right now - the one the HUD reaches.</summary>
    public static UWWorldViewUw2 Current { get; private set; }

    /// <summary>
    /// What the player is looking at in the world - measured, not last frame's.
    /// </summary>
    public UWEntityInfo PointedEntity()
    {
        return fCentreEntity();
    }

    /// <summary>
    /// The entity the centre of the world view is on, within the sight band. Null without a
    /// frontmost entity.
    /// </summary>
    private UWEntityInfo fCentreEntity()
    {
        Camera lOCamera = UWViewpoint.Current;
        if (lOCamera == null) return null;

        // This measures the viewport centre, not the pointer, so its answer differs from
        // fTalkEntity whenever the pointer is away from the middle.
        UWWorldPicker.Measurement lMeasurement = UWWorldPicker.Measure(
            lOCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0)));
        // The point tested is half a unit off the hit surface along its normal, so the band is
        // measured just in front of the surface rather than on it.
        bool lbFrontmost = lMeasurement.HasFrontmost
            && IsInSightBand(lOCamera.transform, lMeasurement.FrontmostHit.point
                + lMeasurement.FrontmostHit.normal * 0.5f,
                fViewingDistance());
        if (!lbFrontmost || lMeasurement.Frontmost == null || lMeasurement.Frontmost.ObjectData is null) return null;
        return lMeasurement.Frontmost;
    }

    /// <summary>
    /// True when the automatic-key rule is on and the thing at the centre of the view is a
    /// closed, locked door. False when the rule is off, nothing is there, the thing hides from
    /// the crosshair, or the door is open or unlocked.
    /// </summary>
    /// <param name="piKeyId">The held key's object id when one matches; -1 otherwise.</param>
    public bool CrosshairLock(out int piKeyId)
    {
        piKeyId = -1;
        // Without a game screen there is no inventory to search, so no lock is reported at all.
        if (!UWWorldUse.KeyUsedAutomatically || mOScreen == null) return false;

        UWEntityInfo lOEntity = fCentreEntity();
        if (lOEntity == null || lOEntity.ObjectData is null
            || UWModernWorldInput.HidesFromCrosshair(lOEntity.ObjectData.ID)) return false;

        UWDoor lODoor = lOEntity.GetComponentInParent<UWDoor>();
        // From here the answer is true even when no key matches; callers tell the cases apart by
        // piKeyId being -1.
        if (lODoor == null || !lODoor.IsClosed || !lODoor.IsLocked) return false;

        UWDataImport.UWData.UWObject lODoorObject;
        piKeyId = (lODoorObject = UWLockUseUw2.KeyAtHand(
            lODoor, mOScreen.Inventory, mOLoader)) != null ? lODoorObject.ID : -1;
        return true;
    }

    private void Start()
    {
        // Current is set in Start, not Awake, so a reader before this view's Start still sees the
        // previous view or null.
        Current = this;
        gameObject.AddComponent<UWVitalsUw2>();
        gameObject.AddComponent<UWAttackUw2>();
        gameObject.AddComponent<UWDeathUw2>();
        gameObject.AddComponent<UWSleepUw2>();
        // The critter driver may already be on the object, so it is added only when missing.
        if (GetComponent<UWCritterDriver>() == null) gameObject.AddComponent<UWCritterDriver>();
        mOLoader = GetComponent<UWLevelLoader>();
        mOLighting = GetComponent<UWLighting>();
        if (mOLoader != null && mOLoader.UWDataImporter != null)
            UWAudioService.Init(mOLoader.UWDataImporter);

        string lsDataPath = mOLoader != null && mOLoader.UWDataImporter != null ? mOLoader.UWDataImporter.DataPath : null;
        string lsDarkPath = lsDataPath != null ? Path.Combine(lsDataPath, "DL.DAT") : null;
        // Without the darkness table, mODarkness stays null and fFollowLight never sets
        // LevelMinimum for the whole session.
        if (lsDarkPath != null && File.Exists(lsDarkPath))
            mODarkness = new UWDarknessUw2(File.ReadAllBytes(lsDarkPath));
        else
            Debug.LogWarning("[Session] No DL.DAT - the levels have no minimum light.");

        // Without a loader, mOScreen stays null, and the paths that need the inventory, a question
        // or a conversation return early or skip that step.
        if (mOLoader != null)
            mOScreen = UWGameScreenUw2.Attach(Camera.main, mOLoader.UWDataImporter);
        UWAudioService.MusicUw2?.Walking(0, false);
    }

    private void Update()
    {
        // The light follows every frame, even while the input is taken; only the camp key and the
        // world presses check for that.
        fCampByKey();
        fUseDoor();
        fFollowLight();
    }

    /// <summary>True while something other than the world has the input: a menu, a dialog, the night, a cutscene.</summary>
    private bool fIsInputTaken()
    {
        // A missing control set counts as taken. That is what lets fCampByKey index SharedControls
        // without its own null check.
        return UWControlScheme.SharedControls == null
            || UWSetupMenu.IsCapturingInput
            || UWGameScreenUw2.IsOptionsOpen
            || UWMapScreenUw2.IsOpen
            || (UWControlScheme.Shared != null && UWControlScheme.Shared.IsWorldInputBlocked)
            || UWConversationScreenUw2.IsOpen
            || UWGameScreenUw2.IsAskingCount
            || UWGameScreenUw2.IsAskingYesNo
            || UWGameScreenUw2.IsWaitingForPage
            || UWControls.IsTextEntryActive
            || (UWSleepUw2.Current != null && UWSleepUw2.Current.IsNight)
            || UWRoamingSight.IsAnyRunning
            || UWVitalsUw2.PlayerParalysed
            || UWGameScreenUw2.IsCutscenePlaying;
    }

    /// <summary>The camp key: make camp.</summary>
    private void fCampByKey()
    {
        // The camp key counts only with no modifier held. Without a game screen, the camp is given
        // a null inventory.
        if (!fIsInputTaken()
            && UWHotkeyHost.HeldMods == UWHotkeyMods.None
            && UWControlScheme.SharedControls[UWAct.MakeCamp].WasPressedThisFrame()
            && UWSleepUw2.Current != null)
            UWSleepUw2.Current.Camp(mOScreen != null ? mOScreen.Inventory : null);
    }

    /// <summary>Saves the session into save slot <paramref name="piSlot"/>.</summary>
    /// <param name="piSlot">The game-path slot number.</param>
    /// <returns>Null on success, else the problem in words.</returns>
    public static string Save(int piSlot, string psDescription)
    {
        // Without settings, a null root goes to the slot lookup.
        return SaveTo(UWSavegameSlots.GetWriteSlotPath(
            UnderworldRevisited.UWSettings.Instance != null ? UnderworldRevisited.UWSettings.Instance.SavegameRoot : null,
            piSlot), psDescription);
    }

    /// <summary>
    /// Writes the running game to the given save-game folder: the level, the place, the live
    /// objects and the player record.
    /// </summary>
    /// <param name="psSlot">The target save-game folder to write.</param>
    /// <returns>Null on success, else the reason the game could not be saved.</returns>
    public static string SaveTo(string psSlot, string psDescription)
    {
        var lCurrent = UWGameSession.Current;
        UWLevelLoader lLoader = UWScene.LevelLoader;
        UWPlayerMovement lMovement = UWScene.Player != null
            ? UWScene.Player.GetComponent<UWPlayerMovement>() : null;
        string lsSlot = psSlot;
        // Nothing is written when any piece is missing, and the reason comes back as the return
        // value.
        if (lCurrent == null || lMovement == null || lMovement.Motion == null || lsSlot == null || lLoader == null)
            return "no session to save";
        // The whole world is captured before it is written.
        UWWorldSync.Capture(lLoader);

        // The bars are read from the screen into the record first - the file holds what the
        // player is.
        if (UWVitalsUw2.Current != null) UWVitalsUw2.Current.WriteToRecord();

        UWGameScreenUw2 lOScreen = UWGameScreenUw2.Current;
        // A problem writing the inventory stops the save before UWSaveCodec runs. By then the
        // world capture and the vitals have already gone into memory.
        string lsProblem = lOScreen != null ? lOScreen.WriteInventoryInto(lCurrent.PlayerFileUw2) : null;
        if (lsProblem != null) return lsProblem;

        UWMotionParams lParams = lMovement.Motion.Params;
        // The file holds one place on one level: a Modern position the original would not
        // accept is written as the nearest one it does.
        int liX = lParams.X;
        int liY = lParams.Y;
        int liZ = lParams.Z;
        // Outside Modern, OriginalSpot is never called and the live coordinates are written
        // unchanged. In Modern its out values are what is written, whatever it returns. Only the
        // log compares them, against the low 16 bits of the live values.
        if (lMovement.Motion.Modern && lMovement.Motion.OriginalSpot(out liX, out liY, out liZ)
            && (liX != (lParams.X & 0xFFFF) || liY != (lParams.Y & 0xFFFF)))
            Debug.Log("[Savegame] Modern's place moved to the nearest one the original accepts.");
        string lsError = UWSaveCodec.SaveUw2(lCurrent, lsSlot, psDescription,
            lLoader.CurrentLevelIndex, liX, liY, liZ, lMovement.Motion.CameraYaw,
            UWSoundOptions.SoundEnabled, UWSoundOptions.MusicEnabled);
        // The help notes are written into the slot only after the codec succeeded.
        if (lsError == null) UWHelpNotes.SaveTo(lsSlot);
        if (lsError == null)
            Debug.Log($"[Session] Saved into {lsSlot}: level {lLoader.CurrentLevelIndex + 1}, tile {lParams.X >> 8}/{lParams.Y >> 8}.");
        return lsError;
    }

    /// <summary>
    /// The world presses each frame: outside the Modern scheme the right button runs the
    /// command in effect (drop, look, get, use, talk); the Modern scheme has its own actions.
    /// </summary>
    private void fUseDoor()
    {
        UWControls lOControls = UWControlScheme.SharedControls;
        if (lOControls == null || fIsInputTaken()) return;

        // Outside the Modern scheme the right button over the world view is the command press,
        // unless the click is blocked or a waiting spell took it.
        Mouse lMouse = Mouse.current;
        // With no shared scheme at all this is false, so the Modern actions below run.
        bool lbClassic = UWControlScheme.Shared != null
            && UWControlScheme.Shared.Current != UWControlScheme.SchemeEnum.Modern;
        // With no game screen, the whole window counts as world view.
        bool lbOverWorldView = lMouse != null && (mOScreen == null || mOScreen.IsInView(UWPointer.Position));
        bool lbClassicPress = lbClassic && lbOverWorldView
            && !UWMouseButtons.IsBlocked
            && UWPointer.Pressed(lMouse.rightButton)
            && (UWAttackUw2.Current == null || !UWAttackUw2.Current.SpellTookClick);

        UWInventoryModel lOModernInventory = mOScreen != null ? mOScreen.Inventory : null;
        // While a look press is still down it owns the input in both schemes. No new command press
        // or Modern action runs until the press ends.
        if (mbLookPending)
        {
            fFollowLookPress(lMouse, lOModernInventory);
            return;
        }

        if (lbClassicPress)
        {
            UWGameScreenUw2.CommandEnum lCommand = UWGameScreenUw2.Command;

            // A carried item turns any command press into a drop, and the attack side is told
            // before the drop runs.
            if (lOModernInventory != null && lOModernInventory.CursorItem != null)
            {
                if (UWAttackUw2.Current != null) UWAttackUw2.Current.TakeDropPress();
                fDrop(lOModernInventory);
            }
            else if (UWPlayerInput.ConsumesRightClick())
            {
                // When the player input claims the right click, no command runs and the Modern
                // actions are skipped as well.
                return;
            }
            else if (lCommand == UWGameScreenUw2.CommandEnum.None
                || lCommand == UWGameScreenUw2.CommandEnum.Look)
            {
                // None and Look both start a look press; only None keeps following it for a drag.
                fBeginLookPress();
            }
            else if (lCommand == UWGameScreenUw2.CommandEnum.Get)
            {
                fTake(fPickableEntity(pbOrFrontmost: true), lOModernInventory, pbSay: true);
            }
            else if (lCommand == UWGameScreenUw2.CommandEnum.Use)
            {
                fToggleDoor(pbSayOther: true);
            }
            else if (lCommand == UWGameScreenUw2.CommandEnum.Talk && mOScreen != null)
            {
                mOScreen.TalkTo(fTalkEntity());
            }
            return;
        }

        // A Classic frame never reaches the Modern actions, even when no press came.
        if (!lbClassic) fUpdateModernActions(lOControls, lOModernInventory);
    }

    /// <summary>
    /// The Modern-only controls: the look key looks at the world or at the UI under the
    /// pointer, the use key is a tap-or-hold, and the left button on the world picks up by
    /// dragging or opens the world menu on release.
    /// </summary>
    private void fUpdateModernActions(UWControls pOControls, UWInventoryModel pOInventory)
    {
        // A carried item cancels any running use hold and world press, so the press that drops it
        // cannot also count as a use or open the menu.
        if (pOInventory != null && pOInventory.CursorItem != null)
        {
            mOModernUse.Cancel();
            mbWorldPress = false;
            return;
        }

        bool lbOverUi = UWModernPointer.IsFree && UWPointer.HasMouse
            && UWModernUi.IsOverUi(UWPointer.Position);

        InputAction lODefaultAction = pOControls[UWAct.Look];
        // A press the pad pointer takes is not a look. Over the UI, the bags get the first try and
        // the action bar only what the bags refuse.
        if (lODefaultAction.WasPressedThisFrame() && !UWInput.PadPointerTakes(lODefaultAction))
        {
            Vector2 lOLookPointer = UWPointer.Position;
            if (!lbOverUi)
            {
                fLook();
            }
            else if (UWModernBags.Instance == null
                || !UWModernBags.Instance.TryLookAt(lOLookPointer))
            {
                if (UWModernActionBar.Instance != null)
                    UWModernActionBar.Instance.TryLookAt(lOLookPointer);
            }
        }

        fUpdateModernUseKey(pOControls[UWAct.UseItem], lbOverUi);
        fUpdateModernPointerWorld(pOInventory);
    }

    /// <summary>
    /// Progress 0..1 of a held default-use key, as the circular wait bar reads it. -1 is no
    /// bar: before the first 0.1 s, once the hold is done, or when the press began over the UI.
    /// </summary>
    public float UseHoldProgress
    {
        get
        {
            // The comparison is written as a negated >=, so a NaN hold time also reads as no bar.
            // Holding for 0.2 s gives 0.2 / 0.4 = 0.5.
            if (!(mOModernUse.HeldSeconds >= 0.1f)
                || mOModernUse.HoldDone || mbModernUseOnUi)
                return -1f;
            return Mathf.Clamp01(mOModernUse.HeldSeconds / ModernUseHoldSeconds);
        }
    }

    private void fUpdateModernUseKey(InputAction pOKey, bool pbOverUi)
    {
        // A press the pad pointer takes reads as no key at all.
        if (pOKey.WasPressedThisFrame() && UWInput.PadPointerTakes(pOKey))
        {
            mOModernUse.Cancel();
            return;
        }

        // A new press first tries to finish a use that is waiting for its target, but only over
        // the world. Whether the press began over the UI is remembered for the whole hold.
        if (pOKey.WasPressedThisFrame())
        {
            // A use waiting for its target is spent on this press.
            if (!pbOverUi && UWAttackUw2.Current != null
                && UWAttackUw2.Current.ApplyWaitingUseOn())
            {
                mOModernUse.Cancel();
                return;
            }
            mOModernUse.Press(Time.unscaledTime);
            mbModernUseOnUi = pbOverUi;
            return;
        }
        if (!mOModernUse.IsPressed) return;

        // Moving the pointer from the world onto the UI cancels the press.
        if (!mbModernUseOnUi && pbOverUi)
        {
            mOModernUse.Cancel();
            return;
        }

        var lOResult = mOModernUse.Update(
            pOKey.IsPressed(), pOKey.WasReleasedThisFrame(), Time.unscaledTime);
        // A hold that completes uses directly and skips the take. On the UI, a completed hold does
        // nothing.
        if (lOResult == UWHoldTap.ResultEnum.Hold)
        {
            if (mbModernUseOnUi)
            {
                return;
            }
            fModernUse(pbDirect: true);
            return;
        }
        // A release uses the world with the take allowed. A press that began on the UI acts only
        // if the pointer is still over the UI at release, bags before action bar.
        if (lOResult == UWHoldTap.ResultEnum.Tap)
        {
            if (!mbModernUseOnUi)
            {
                fModernUse(pbDirect: false);
                return;
            }
            if (pbOverUi)
            {
                Vector2 lOPointer = UWPointer.Position;
                if (UWModernBags.Instance == null || !UWModernBags.Instance.TryUseAt(lOPointer))
                {
                    if (UWModernActionBar.Instance != null)
                        UWModernActionBar.Instance.TryUseAt(lOPointer);
                }
            }
        }
    }

    /// <summary>
    /// The left button on the world: a drag past the threshold picks the thing up and holds it
    /// on the pointer, a release near the press opens the world menu for the thing under it.
    /// Only with the pointer free and no menu, question or waiting spell in the way.
    /// </summary>
    private void fUpdateModernPointerWorld(UWInventoryModel pOInventory)
    {
        // Any of these ends a press in progress, so a press that spans a menu opening never later
        // turns into a take or a menu. Command None blocks it here, unlike the Classic right
        // button, where None means look.
        if (!UWPointer.HasMouse || !UWModernPointer.IsFree || UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.None
            || UWModernBags.IsMenuOpen || UWModernBags.IsSplitting || UWModernQuestion.IsBlocking
            || (UWModernBags.Instance != null && UWModernBags.Instance.IsUsingOrTookClick)
            || (UWAttackUw2.Current != null && UWAttackUw2.Current.IsAnySpellWaiting)
            || mOScreen == null)
        {
            mbWorldPress = false;
            return;
        }

        Vector2 lOPointer = UWPointer.Position;
        var lOLeft = UWMouseButtons.LeftPressed;
        if (lOLeft)
        {
            // The press is measured now; what happens is decided on drag or release.
            mbWorldPress = !UWModernUi.IsOverUi(lOPointer);
            if (mbWorldPress)
            {
                // What is under the pointer is captured at the press. The later drag or release
                // acts on these captures, not on whatever is under the pointer then.
                mOWorldPressAt = lOPointer;
                mOWorldPressPickable = fPickableEntity(false);
                mOWorldPressThing = fWorldThingNow(out mOWorldPressBehind);
                mOWorldPressUse = fUseTargetNow();
            }
            return;
        }
        if (!mbWorldPress) return;

        // With WorldDragPixels at 6, a pointer 6 or more pixels from the press while the button is
        // held is a drag. A release at 5 pixels still opens the menu.
        bool lbDrag = Vector2.Distance(lOPointer, mOWorldPressAt) >= WorldDragPixels;
        if (UWMouseButtons.LeftHeld && lbDrag)
        {
            // A drag ends the press even when nothing is taken, so its release opens no menu.
            // Talkers are never taken by dragging.
            mbWorldPress = false;
            if (mOWorldPressPickable != null && mOWorldPressPickable.CanBePickedUp
                && !fTalks(mOWorldPressPickable)
                && pOInventory != null)
            {
                fTake(mOWorldPressPickable, pOInventory, pbSay: true);
                // A thing taken by dragging stays on the pointer while the button stays down.
                if (pOInventory.CursorItem != null && UWModernBags.Instance != null)
                    UWModernBags.Instance.BeginWorldDrag(mOWorldPressAt);
            }
            return;
        }
        if (!UWMouseButtons.LeftHeld)
        {
            mbWorldPress = false;
            // A release past the threshold opens nothing. The menu offers a take only for a thing
            // that can be picked up and does not talk.
            if (!lbDrag && mOWorldPressThing != null && mOWorldPressThing.ObjectData != null
                && UWModernBags.Instance != null)
            {
                bool lbTalks = fTalks(mOWorldPressThing);
                UWModernBags.Instance.OpenWorldMenu(
                    mOWorldPressThing, mOWorldPressBehind, lbTalks,
                    mOWorldPressThing.CanBePickedUp && !lbTalks, mOWorldPressAt);
            }
        }
    }

    /// <summary>True for an NPC or a wisp - a thing that talks.</summary>
    private static bool fTalks(UWEntityInfo pOThing)
    {
        // A wisp counts as a talker even though it is not a UWNpc.
        return pOThing != null && pOThing.ObjectData != null
            && (pOThing.ObjectData is UWDataImport.UWData.UWNpc || UWTalkRulesUw2.IsWisp(pOThing.ObjectData));
    }

    /// <summary>
    /// What the pointer is on right now, frontmost wins, for the world-press menu. The
    /// pickable measured behind it is handed back too (<paramref name="pOPickableBehind"/>).
    /// Wall panels and surfaces without object data give null.
    /// </summary>
    private UWEntityInfo fWorldThingNow(out UWEntityInfo pOPickableBehind)
    {
        pOPickableBehind = null;
        Camera lOCamera = UWViewpoint.Current;
        if (lOCamera == null) return null;
        UWWorldPicker.Measurement lMeasurement = fMeasureAtPointer(lOCamera);
        UWEntityInfo lOFront = lMeasurement.Frontmost != null && lMeasurement.Frontmost.ObjectData != null
            ? lMeasurement.Frontmost : null;
        // A hit with no object data is a surface, not a thing - the pickable stands in for it.
        UWEntityInfo lOThing = lOFront ?? lMeasurement.Pickable;
        if (lOThing == null || lOThing.ObjectData is null
            || UWModernWorldInput.IsWallPanel(lOThing.ObjectData.ID)) return null;
        // The pickable behind is handed back only when the front thing itself was chosen and
        // differs from it. When the pickable stood in for the front, there is nothing behind.
        pOPickableBehind = lOThing == lOFront && lMeasurement.Pickable != lOFront
            ? lMeasurement.Pickable : null;
        return lOThing;
    }

    /// <summary>
    /// Runs the use verb on the thing, for the world-press menu's choice: a talker is talked
    /// to, anything else is used through the target measured at the press when it is the same.
    /// </summary>
    public void UseFromMenu(UWEntityInfo pOThing)
    {
        if (pOThing == null || pOThing.ObjectData is null) return;
        if (fTalks(pOThing))
        {
            if (mOScreen != null) mOScreen.TalkTo(pOThing);
            return;
        }
        UseTarget lOTarget = mOWorldPressUse;
        // The use measured at the press is reused only when it is this thing or its door. Any
        // other choice passes an empty target, which only says the nothing-to-use line.
        bool lbTheMeasured = lOTarget.Thing == pOThing || (lOTarget.Door != null
            && pOThing.GetComponentInParent<UWDoor>() == lOTarget.Door);
        fUseAt(lbTheMeasured ? lOTarget : default, pbSayOther: true, pbByHand: true);
    }

    /// <summary>
    /// The world-menu choice that describes the thing pointed at - the same look the look
    /// press runs when it lands on a thing.
    /// </summary>
    public void LookAtThing(UWEntityInfo pOThing)
    {
        if (pOThing != null) fLookAt(pOThing, null);
    }

    /// <summary>
    /// Picks the thing up onto the pointer (the world-menu take); true when it ended on the
    /// cursor item, false when the take refused.
    /// </summary>
    public bool TakeToPointer(UWEntityInfo pOThing, int piCount = 0)
    {
        UWInventoryModel lOInventory = mOScreen != null ? mOScreen.Inventory : null;
        if (pOThing == null || lOInventory == null || lOInventory.CursorItem != null) return false;
        // With no count given, the take may ask for one first; this then returns false until the
        // answer comes.
        fTake(pOThing, lOInventory, pbSay: true, piCount);
        return lOInventory.CursorItem != null;
    }

    /// <summary>
    /// The verb the crosshair offers while the look is locked: talk, take, then use. Null when
    /// the look is not locked, nothing offers a verb, or the use would not reach.
    /// </summary>
    public string CrosshairPadVerb()
    {
        if (!UWPointer.IsLookLocked) return null;
        // Talk is tried before take and take before use, so a pickable talker shows talk.
        if (fModernTalkPartner() != null) return UWText.T("hud.crosshair.talk");
        if (fPickableEntity(false) != null) return UWText.T("hud.crosshair.pick_up");
        UseTarget lOTarget = fUseTargetNow();
        UWObject lOData = lOTarget.Door != null ? lOTarget.Door.Data
            : lOTarget.Thing != null ? lOTarget.Thing.ObjectData : null;
        if (lOData == null || UWModernWorldInput.HidesFromCrosshair(lOData.ID)
            || !fUseReaches(lOTarget, pbSay: false)) return null;
        return UWText.T("hud.crosshair.use");
    }

    /// <summary>Drops the carried item where the pointer is.</summary>
    public void DropHeld(UWInventoryModel pOInventory, Vector2 pOPointer)
    {
        fDropHeld(pOInventory, pOPointer);
    }

    /// <summary>
    /// The Modern default use: a talker in front is talked to; otherwise, unless the use is
    /// direct, a pickable under the pointer is taken and stowed; otherwise the thing or door
    /// under the pointer is used.
    /// </summary>
    private void fModernUse(bool pbDirect)
    {
        UWEntityInfo lOTalk = fModernTalkPartner();
        // A hold (pbDirect) never takes; it goes straight to the talker or the use. A talker wins
        // over a pickable when both are there.
        UWEntityInfo lOPickable = pbDirect ? null : fPickableEntity(false);
        UWInventoryModel lOInventory = mOScreen != null ? mOScreen.Inventory : null;
        if (lOTalk != null && mOScreen != null)
        {
            mOScreen.TalkTo(lOTalk);
            return;
        }
        if (lOPickable != null && lOInventory != null)
        {
            fTake(lOPickable, lOInventory, pbSay: true);
            fStowTaken(lOInventory);
            return;
        }
        fToggleDoor(pbSayOther: true);
    }

    /// <summary>
    /// The NPC or wisp in front: the first entity within arm's reach when there is one,
    /// otherwise the entity in the sight band. Null when that one does not talk.
    /// </summary>
    private UWEntityInfo fModernTalkPartner()
    {
        UWEntityInfo lOHit = fFirstEntity();
        // A non-talking entity within arm's reach hides a talker further off. The sight band is
        // asked only when nothing is within reach.
        if (lOHit != null) return fTalks(lOHit) ? lOHit : null;
        UWEntityInfo lOSeen = fTalkEntity();
        return fTalks(lOSeen) ? lOSeen : null;
    }

    /// <summary>Puts a thing that ended on the cursor into the pack, opening the bags when it does not fit.</summary>
    private void fStowTaken(UWInventoryModel pOInventory)
    {
        if (pOInventory.CursorItem == null) return;
        // The carried light is applied only after a successful stow. On failure the item stays on
        // the cursor and the bags open.
        if (pOInventory.ReturnCursorItem(default, UWInventoryModel.ReturnEnum.ToAnySlot))
        {
            pOInventory.ApplyCarriedLight();
            return;
        }
        if (mOScreen != null) mOScreen.OpenBags();
    }

    /// <summary>
    /// Starts a look press: measures what the press is on (a talker in the sight band when
    /// nothing nearer is), looks, and keeps following the press while no command is active.
    /// </summary>
    private void fBeginLookPress()
    {
        mOLookPressAt = UWPointer.Position;
        mOLookTarget = fPickableEntity(false);
        mOPressTarget = fUseTargetNow();
        mbDragUsePending = false;
        // A talker in the sight band becomes the press target only when no door or thing is under
        // the pointer.
        if (mOPressTarget.Door == null && mOPressTarget.Thing == null)
        {
            UWEntityInfo lOTalker = fTalkEntity();
            if (lOTalker != null
                && (lOTalker.ObjectData is UWNpc || UWTalkRulesUw2.IsWisp(lOTalker.ObjectData)))
                mOPressTarget = new UseTarget { Thing = lOTalker };
        }
        fLook();
        // The look has already run. Only with no command active does the press go on to follow a
        // drag; under Look it ends here.
        mbLookPending = UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.None;
    }

    private void fFollowLookPress(Mouse pOMouse, UWInventoryModel pOInventory)
    {
        // On release, an armed drag-use runs on the target measured at the press, not on what is
        // under the pointer now.
        if (pOMouse == null || !UWPointer.Held(pOMouse.rightButton))
        {
            mbLookPending = false;
            if (mbDragUsePending)
            {
                mbDragUsePending = false;
                fTalkOrUse(mOPressTarget);
            }
            return;
        }

        // Once a use is armed, further pointer movement changes nothing.
        if (mbDragUsePending || !UWDragDistance.Crossed(mOLookPressAt, UWPointer.Position))
            return;
        // After the drag threshold, a door or a thing that cannot be picked up arms a use for the
        // release. Anything else ends the press with a take of the pickable measured at the press.
        if (mOPressTarget.Door != null || (mOPressTarget.Thing != null && !mOPressTarget.Thing.CanBePickedUp))
        {
            mbDragUsePending = true;
            return;
        }

        mbLookPending = false;
        if (mOLookTarget != null && mOLookTarget.CanBePickedUp)
            fTake(mOLookTarget, pOInventory, pbSay: true);
    }

    private void fTalkOrUse(UseTarget pOTarget)
    {
        UWObject lOThing = pOTarget.Door == null && pOTarget.Thing != null
            ? pOTarget.Thing.ObjectData : null;
        // A door target is never talked to. Without a game screen, a talker falls through to a
        // plain use.
        if (lOThing != null && (lOThing is UWNpc || UWTalkRulesUw2.IsWisp(lOThing)))
        {
            if (mOScreen != null)
            {
                mOScreen.TalkTo(pOTarget.Thing);
                return;
            }
        }
        fUseAt(pOTarget, pbSayOther: true, pbByHand: true);
    }

    /// <summary>
    /// The pickable entity the pointer is on, or, when <paramref name="pbOrFrontmost"/> and
    /// there is none, the frontmost one.
    /// </summary>
    private UWEntityInfo fPickableEntity(bool pbOrFrontmost)
    {
        Camera lOCamera = UWViewpoint.Current;
        if (lOCamera == null) return null;
        UWWorldPicker.Measurement lMeasurement = fMeasureAtPointer(lOCamera);
        return lMeasurement.Pickable != null ? lMeasurement.Pickable
            : (pbOrFrontmost ? lMeasurement.Frontmost : null);
    }

    /// <summary>The frontmost entity under the pointer within the sight band - null otherwise.</summary>
    private UWEntityInfo fTalkEntity()
    {
        Camera lOCamera = UWViewpoint.Current;
        if (lOCamera == null) return null;
        UWWorldPicker.Measurement lMeasurement = fMeasureAtPointer(lOCamera);
        bool lbFrontmost = lMeasurement.HasFrontmost
            && IsInSightBand(lOCamera.transform, lMeasurement.FrontmostHit.point
                + lMeasurement.FrontmostHit.normal * 0.5f,
                fViewingDistance());
        if (!lbFrontmost || lMeasurement.Frontmost == null || lMeasurement.Frontmost.ObjectData is null)
            return null;
        return lMeasurement.Frontmost;
    }

    /// <summary>The first entity with object data under the pointer within arm's reach. Null without one.</summary>
    private UWEntityInfo fFirstEntity()
    {
        // DoorReach is the range here too. The first hit with object data wins, and hits without
        // it are passed over.
        foreach (UWWorldPicker.Hit lOHit in fMeasuredHits(DoorReach))
        {
            if (lOHit.Entity != null && lOHit.Entity.ObjectData != null)
                return lOHit.Entity;
        }
        return null;
    }

    /// <summary>The pointer ray's hits, nearest first, out to the given range.</summary>
    private List<UWWorldPicker.Hit> fMeasuredHits(float pfRange)
    {
        Camera lOCamera = UWViewpoint.Current;
        // With no camera the list is empty, never null.
        return lOCamera == null ? new List<UWWorldPicker.Hit>() : fMeasureAtPointer(lOCamera, pfRange).Hits;
    }

    /// <summary>Takes the object into the cursor slot, removing it from the world - asking for a count on a stack.</summary>
    private void fTake(UWEntityInfo pOEntity, UWInventoryModel pOInventory, bool pbSay, int piCount = 0)
    {
        UWDataImport.DataImport lOImporter = mOLoader != null ? mOLoader.UWDataImporter : null;
        Camera lOCamera = UWViewpoint.Current;
        // Any of these stops the take silently; with something already on the cursor, nothing is
        // taken.
        if (pOInventory == null || pOInventory.CursorItem != null || lOImporter == null || lOCamera == null || mOLoader.CurrentLevel == null)
            return;
        // A missing entity and one that cannot be picked up get different lines, and only when
        // pbSay is set.
        if (pOEntity == null || pOEntity.ObjectData is null || !pOEntity.CanBePickedUp)
        {
            if (pbSay)
                UWGameScreenUw2.Say(UWText.Block(lOImporter, 1, ((pOEntity == null ? 169 : CannotPickUpString) + 1), string.Empty));
            return;
        }

        UWObject lOObject = pOEntity.ObjectData;
        Vector3 lOFeet = UWPlayerThrow.GetFeet(lOCamera.transform);
        UWReachMeasure.TargetGrid(lOObject, out int lX, out int lY, out int lZ);
        bool lbTelekinesis = UWVitalsUw2.Current != null && UWVitalsUw2.Current.Vitals != null
            && UWVitalsUw2.Current.Vitals.HasTelekinesis;
        // Reach is measured from the feet to the object's grid cell against the pickup distance,
        // which telekinesis changes.
        var lResult = UWReachMeasure.Measure(mOLoader, lOFeet,
            lX, lY, lZ, UWReachRules.GetPickupDistanceSquared(lbTelekinesis),
            pbUsingPole: false, piSwimLowering: UWReachMeasure.SwimLoweringUw2());

        // A count of 10 on a stack of 4 takes 4. CountAtLeastOne makes a thing that does not stack
        // count as 1.
        if (lResult == UWReachMeasure.Result.Reached)
        {
            // A count given takes that many, at most the whole stack.
            if (piCount > 0)
                fTakeCount(pOEntity, pOInventory, Math.Min(piCount, UWStackRules.CountAtLeastOne(lOObject)));
            // A stack is asked before it moves; a thing that cannot stack goes on unasked.
            else if (mOScreen == null || !mOScreen.AskCount(lOObject, lCount => fTakeCount(pOEntity, pOInventory, lCount)))
                fTakeCount(pOEntity, pOInventory, UWStackRules.CountAtLeastOne(lOObject));
            return;
        }

        // Out of range and every other miss get different lines.
        int liToo = lResult == UWReachMeasure.Result.OutOfRange ? TooFarToTakeString : 107;
        UWGameScreenUw2.Say(UWText.Block(lOImporter, 1, liToo + 1, string.Empty));
    }

    /// <summary>Completes a take with the count the player gave.</summary>
    private void fTakeCount(UWEntityInfo pOEntity, UWInventoryModel pOInventory, int piCount)
    {
        UWObject lOObject = pOEntity.ObjectData;
        // A carry the hand cannot take at all is refused before it happens.
        if (!pOInventory.CanCarry(lOObject, piCount))
        {
            UWGameScreenUw2.Say(UWText.Block(mOLoader.UWDataImporter, 1, CannotPickUpString, string.Empty));
            return;
        }
        // A partial count leaves the rest in the world. When TakeFromStack refuses, the whole
        // object is taken below instead.
        if (piCount < UWStackRules.CountAtLeastOne(lOObject) && pOInventory.TakeFromStack(lOObject, piCount))
            return;
        // Taking the guarded book sets its quest flag and angers its owner.
        if (lOObject.ID == GuardedBookId && lOObject.DoorDirection
            && UWGameSession.Current != null && UWGameSession.Current.PlayerFileUw2 != null)
        {
            UWPlayerRecordUw2.SetQuest(UWGameSession.Current.PlayerFileUw2, GuardedBookQuest, 1);
            UWTriggerSystem.PlayerDidBadUw2(GuardedBookOwner, mOLoader, UWGameScreenUw2.Say);
        }
        // The level goes to the moonstone rules one-based.
        UWMoonstoneRulesUw2.OnTakenFromWorld(
            UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null,
            lOObject, mOLoader.CurrentLevelIndex + 1);
        UWTriggerSystem.PlayerGrabbedUw2(lOObject, mOLoader, UWGameScreenUw2.Say);
        // The trap goes before the removal so it still holds the tile.
        UWTriggerSystem.CheckTrapUw2(lOObject, 2, lOObject.TileX, lOObject.TileY, mOLoader);
        // Contents are loaded before the object leaves the world; moved below
        // RemoveObjectFromWorld, this would read the masterlist after the removal.
        if (lOObject.GetCategory() == UWObject.ObjectCategoryEnum.Container && mOLoader.CurrentLevel.Masterlist != null)
            lOObject.EnsureContentsLoaded(mOLoader.CurrentLevel.Masterlist);
        // Removal comes before the plate check and before the pickup to the cursor, so the plates
        // are checked with the thing already gone.
        mOLoader.RemoveObjectFromWorld(lOObject);
        Destroy(pOEntity.gameObject);
        UWTriggerSystem.CheckPlatesUw2(lOObject.TileX, lOObject.TileY, lOObject.ZPos, 15, mOLoader); //plates under the taken thing release
        pOInventory.PickUpToCursor(lOObject);
    }

    /// <summary>Drops the cursor item where the pointer is.</summary>
    private void fDrop(UWInventoryModel pOInventory)
    {
        fDropHeld(pOInventory, UWPointer.Position);
    }

    /// <summary>Releases the held item where the pointer is.</summary>
    public void DropCursorItem()
    {
        // The inventory is read through UWGameScreenUw2.Current, and nothing happens without a
        // held item.
        UWInventoryModel lOInventory = UWGameScreenUw2.Current != null ? UWGameScreenUw2.Current.Inventory : null;
        if (lOInventory != null && lOInventory.CursorItem != null) fDropHeld(lOInventory, UWPointer.Position);
    }

    /// <summary>Releases the held item: thrown when the pointer is in the missile window, otherwise set down in front; with no room it stays on the cursor.</summary>
    private void fDropHeld(UWInventoryModel pOInventory, Vector2 pOPointer)
    {
        UWDataImport.DataImport lOImporter = mOLoader != null ? mOLoader.UWDataImporter : null;
        Camera lOCamera = UWViewpoint.Current;
        UWObject lOItem = pOInventory.CursorItem;
        // pOInventory must not be null, because it is read before any check.
        if (lOImporter == null || lOCamera == null || lOItem == null)
            return;
        // A throw is tried first; only when it refuses is the item set down in front.
        if (fTryThrow(pOInventory, lOItem, lOCamera.transform, pOPointer))
            return;
        bool lbPlaced = UWPlayerThrow.TryFindDropSpot(lOItem, lOCamera.transform, mOLoader, out Vector3 lOPosition);
        if (lbPlaced)
            UWObjectMechanics.ExtinguishInWorld(lOItem, lOImporter.Textures); //a dropped torch goes out; a refused drop stays lit
        if (!lbPlaced || !mOLoader.SpawnDroppedObject(lOItem, lOPosition, pbSetOwner: true,
                heading: UWLevelLoader.HeadingFromDirection(lOCamera.transform.forward)))
        {
            UWAudioService.PlayEffect(UWGameSession.Current.Game.Combat.NoRoomSound);
            UWGameScreenUw2.Say(UWText.Block(lOImporter, 1, NoSpaceToDropString + 1, string.Empty));
            return;
        }
        // The cursor is emptied only after the world object exists, so a refused drop leaves the
        // item held.
        pOInventory.ReleaseCursorItem();
        // The carried light is recomputed because the released item no longer counts toward it.
        pOInventory.ApplyCarriedLight();
        fNoteMoonstone(lOItem);
        UWTriggerSystem.CheckPlatesUw2(lOItem.TileX, lOItem.TileY, lOItem.ZPos, 6, mOLoader); //a pressure plate the dropped thing lands on fires
    }

    /// <summary>Throws the cursor item out of the view at the pointer when the throw takes it.</summary>
    private bool fTryThrow(UWInventoryModel pOInventory, UWObject pOItem, Transform pOCamera, Vector2 pOPointer)
    {
        if (UWGameScreenUw2.Current == null || UWAttackUw2.Current == null) return false;
        UWGameScreenUw2.Current.PointerInMissileWindow(pOPointer, out int liX, out int liY);
        // Whether the pointer makes a throw is left to TryThrowUw2 with the mapped coordinates. A
        // false keeps the item for the set-down.
        if (!UWPlayerThrow.TryThrowUw2(pOItem, liX, liY, pOCamera, mOLoader, UWAttackUw2.Current))
            return false;
        pOInventory.ReleaseCursorItem();
        pOInventory.ApplyCarriedLight();
        fNoteMoonstone(pOItem);
        return true;
    }

    /// <summary>The world's side of a carried moonstone put into the world.</summary>
    private void fNoteMoonstone(UWObject pOItem)
    {
        UWMoonstoneRulesUw2.OnPutIntoWorld(
            UWGameSession.Current != null ? UWGameSession.Current.PlayerFileUw2 : null,
            pOItem, mOLoader.CurrentLevelIndex + 1);
    }

    /// <summary>
    /// The world pointer's ray: the camera through the pointer, or, outside Classic, dead
    /// ahead when the look is locked or there is no mouse.
    /// </summary>
    private static Ray fPointerRay(Camera pOCamera)
    {
        Mouse lOMouse = Mouse.current;
        if (!UWGameScreenUw2.IsClassicActive)
        {
            // The look lock holds the cursor in the centre, so the ray reads the screen centre.
            if (UWPointer.IsLookLocked || lOMouse == null)
                return pOCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        }
        // Classic always follows the pointer, even under a look lock.
        return pOCamera.ScreenPointToRay(UWPointer.Position);
    }

    /// <summary>
    /// The pointer ray's measurement. In Classic, a hit on something without object data is
    /// retried in a spiral of cells around the pointer, and the first cell that meets a thing
    /// wins. Modern keeps the strict ray.
    /// </summary>
    private static UWWorldPicker.Measurement fMeasureAtPointer(Camera pOCamera, float pfRange = 4000f)
    {
        UWWorldPicker.Measurement lMeasurement = UWWorldPicker.Measure(fPointerRay(pOCamera), pfRange);
        // The spiral runs only in Classic, and only when the ray hit something that carries no
        // entity. A miss, or any frontmost entity, returns the strict ray as it is.
        if (!UWGameScreenUw2.IsClassicActive || !lMeasurement.HasFrontmost || lMeasurement.Frontmost != null)
            return lMeasurement;

        Rect lOViewRect = pOCamera.pixelRect;
        if (lOViewRect.width <= 0f || lOViewRect.height <= 0f) return lMeasurement;
        // One column is the view width over 208 + UWClassicWide.Extra cells, and one row is the
        // view height over DoorReach. With Extra at 0, an 832-pixel-wide view gives 4-pixel
        // columns, and a 512-pixel-high view gives 4-pixel rows.
        float lfStep = lOViewRect.width / (208 + UWClassicWide.Extra);
        float lfRowStep = lOViewRect.height / DoorReach;
        Vector2 lOPointer = UWPointer.Position;
        // A square spiral out from the pointer, one cell at a time; the first cell inside the
        // view that meets a thing wins.
        int liX = 0, liY = 0, liDx = 0, liDy = 1;
        // The spiral starts heading (0,1) and turns (0,1) → (1,0) → (0,-1) → (-1,0), each arm one
        // step longer than the last. The cells visited run (0,1), (1,1), (2,1), (2,0), (2,-1),
        // (2,-2), (1,-2) and so on. Nine arms visit 1+2+…+9 = 45 cells, and a cell outside the
        // view rect is skipped but still used up.
        for (int liArm = 1; liArm <= AroundReach; liArm += 1)
        {
            for (int liStep = 0; liStep < liArm; liStep++)
            {
                liX += liDx;
                liY += liDy;
                // A positive liY moves the cell down the screen, because screen y grows upward.
                Vector2 lOCell = lOPointer + new Vector2(liX * lfStep, -liY * lfRowStep);
                if (lOViewRect.Contains(lOCell))
                {
                    UWWorldPicker.Measurement lOShifted = UWWorldPicker.Measure(
                        pOCamera.ScreenPointToRay(lOCell), pfRange);
                    // A shifted cell wins only when its frontmost entity has object data; a bare
                    // entity there does not stop the search.
                    if (lOShifted.Frontmost != null && lOShifted.Frontmost.ObjectData != null)
                        return lOShifted;
                }
            }
            if (liDx != 0) { liDy = -liDx; liDx = 0; }
            else { liDx = liDy; liDy = 0; }
        }
        return lMeasurement;
    }

    /// <summary>
    /// What the pointer is on in the world, frontmost wins: a door, or a thing with object
    /// data. A level chunk stops the search.
    /// </summary>
    private UseTarget fUseTargetNow()
    {
        // Hits come nearest first, and a door wins through any of its child colliders. A level
        // chunk ends the search, so nothing behind it is used.
        foreach (UWWorldPicker.Hit lOHit in fMeasuredHits(4000f))
        {
            UWDoor lODoor = lOHit.Raw.collider.GetComponentInParent<UWDoor>();
            if (lODoor != null) return new UseTarget { Door = lODoor };
            if (lOHit.Entity != null && lOHit.Entity.ObjectData != null)
                return new UseTarget { Thing = lOHit.Entity };
            if (lOHit.Raw.collider.GetComponent<UWLevelChunk>() != null) break;
        }
        return default;
    }

    /// <summary>
    /// The arm-reach check a use pays. True when the thing is in reach or the check has nothing
    /// to measure; otherwise, when <paramref name="pbSay"/>, says it cannot be used from here
    /// (not for texture map objects).
    /// </summary>
    private bool fUseReaches(UseTarget pOTarget, bool pbSay)
    {
        UWObject lOObject = pOTarget.Door != null ? pOTarget.Door.Data
            : pOTarget.Thing != null ? pOTarget.Thing.ObjectData : null;
        Camera lOCamera = UWViewpoint.Current;
        // With no object, camera or loader there is nothing to measure, and the use goes ahead.
        if (lOObject == null || lOCamera == null || mOLoader == null) return true;
        bool lbTelekinesis = UWVitalsUw2.Current != null && UWVitalsUw2.Current.Vitals != null
            && UWVitalsUw2.Current.Vitals.HasTelekinesis;
        int ldX, ldY, ldZ;
        // A door is measured from its object data, a thing from its entity.
        if (pOTarget.Door != null)
            UWReachMeasure.TargetGrid(lOObject, out ldX, out ldY, out ldZ);
        else
            UWReachMeasure.TargetGrid(pOTarget.Thing, out ldX, out ldY, out ldZ);
        var lDoorResult = UWReachMeasure.Measure(mOLoader, UWPlayerThrow.GetFeet(lOCamera.transform),
            ldX, ldY, ldZ, UWReachRules.GetDistanceSquared(false, lbTelekinesis),
            pbUsingPole: false, piSwimLowering: UWReachMeasure.SwimLoweringUw2());
        if (lDoorResult == UWReachMeasure.Result.Reached) return true;
        UWDataImport.DataImport lOImporter = mOLoader.UWDataImporter;
        // The mask drops the lowest bit, so IDs 366 and 367 both match TextureMapObjectId and stay
        // silent.
        if (pbSay && (lOObject.ID & 0x1FE) != TextureMapObjectId && lOImporter != null)
            UWGameScreenUw2.Say(UWText.Block(lOImporter, 1, UnableToUseFromHereString + 1, string.Empty));
        return false;
    }

    /// <summary>Uses the door or thing the pointer is on.</summary>
    private void fToggleDoor(bool pbSayOther)
    {
        UseTarget lOTarget = fUseTargetNow();
        fUseAt(lOTarget, pbSayOther, pbByHand: true);
    }

    /// <summary>Opens or closes a door through the same use as a press on it: reach and the automatic-key rule included.</summary>
    internal void UseDoor(UWDoor pODoor)
    {
        fUseAt(new UseTarget { Door = pODoor }, true, true);
    }

    /// <summary>
    /// The door or thing a use press meets. By hand, the reach is checked first. A door is
    /// unlocked by a matching held key when the rule allows, then opened or closed unless still
    /// locked; a thing runs its own use (bed, wall control, barrel or chest, rune, tool,
    /// container, fountain, wall picture, light).
    /// </summary>
    private void fUseAt(UseTarget pOTarget, bool pbSayOther, bool pbByHand = true)
    {
        // Only by-hand uses pay the reach; UseThing skips it.
        if (pbByHand && !fUseReaches(pOTarget, pbSay: true)) return;

        UWDoor lODoor = pOTarget.Door;
        if (lODoor != null)
        {
            var loLevelPath = mOLoader != null ? mOLoader.UWDataImporter : null;
            // A matching key in hand unlocks a closed locked door.
            var lOMatchingKey = lODoor.IsClosed && lODoor.IsLocked
                && UWWorldUse.KeyUsedAutomatically && mOScreen != null
                ? UWLockUseUw2.KeyAtHand(lODoor, mOScreen.Inventory, mOLoader) : null;
            // The lock is read again after the unlock, so a key that opens it also lets the same
            // press open the door.
            if (lOMatchingKey != null && UWLockUseUw2.UnlockDoorWithKey(lOMatchingKey, lODoor) && loLevelPath != null)
                UWGameScreenUw2.Say(UWText.Sentence(loLevelPath, "msg.door.unlocked_with",
                    UWText.TheObject(loLevelPath, lOMatchingKey.ID, UWGrammarCase.With)));
            if (lODoor.IsLocked)
            {
                UWGameScreenUw2.Say(lODoor.Data != null && loLevelPath != null
                    ? UWItemMessages.IsLocked(loLevelPath, (int)lODoor.Data.ID) : UWText.T("hud.uw2.door_locked"));
                UWAudioService.PlayEffect(LockedDoorSound); //the locked-door sample
            }
            else
            {
                lODoor.Toggle(UWTrapRules.Setter.Player);
            }
            // The use trap and the world spell run on the door even when it stayed locked.
            if (lODoor.Data != null)
                fAfterUse(lODoor.Data);
            return;
        }

        UWEntityInfo lOThing = pOTarget.Thing;
        UWObject lOObject = lOThing != null ? lOThing.ObjectData : null;
        if (lOObject == null)
        {
            if (pbSayOther)
                UWGameScreenUw2.Say(UWText.Block(mOLoader != null ? mOLoader.UWDataImporter : null, 1, 167, string.Empty));
            return;
        }
        // The bed puts the player to bed.
        if (lOObject.ID == 359 && UWSleepUw2.Current != null)
        {
            UWSleepUw2.Current.InBed();
            fAfterUse(lOObject);
            return;
        }
        // A wall control that answers skips the use trap sweep; only the world spell is checked.
        if (UWTriggerSystem.UseWallControlUw2(lOObject, mOLoader))
        {
            fCheckSpellInWorld(lOObject);
            return;
        }
        // A barrel or chest without a quantity is emptied, and emptying an owned one angers its owner.
        if ((lOObject.ID == BarrelId || lOObject.ID == ChestId) && !lOObject.HasQuantity)
        {
            // A barrel or chest that has a quantity is not emptied here and falls through to the
            // later uses.
            fDumpTheBag(lOThing);
            fAfterUse(lOObject);
            return;
        }
        // A rune ends the use with no trap sweep or spell check. It does nothing without a world
        // or vitals.
        if (UWRuneRulesUw2.IsRune(lOObject.ID))
        {
            UWWorld lOWorld = UWWorld.Of(mOLoader);
            if (lOWorld != null && UWVitalsUw2.Current != null)
                UWRuneRulesUw2.Touch(lOObject, null,
                    new UWSpellHostUw2(UWVitalsUw2.Current, mOLoader, UWSleepUw2.ScrollOf(lOWorld)));
            return;
        }
        // A tool use that takes the thing ends the search here; the container and fountain checks
        // below never see it.
        if (UWToolUseUw2.UseInWorld(lOObject, mOLoader.UWDataImporter, mOScreen != null ? mOScreen.Inventory : null))
        {
            fAfterUse(lOObject);
            return;
        }
        if (lOObject.GetCategory() == UWObject.ObjectCategoryEnum.Container)
        {
            fDumpTheBag(lOThing);
            fAfterUse(lOObject);
            return;
        }
        UWObject lOFountain = fFountainOf(lOObject);
        if (lOFountain != null)
        {
            fUseFountain(lOFountain);
            fAfterUse(lOObject);
            return;
        }
        // The mask keeps bits 4 to 8, so among IDs under 512 this ends IDs 304 to 319 here with no
        // trap sweep.
        if ((lOObject.ID & 0x1F0) == 304) return;
        // With the same mask, WallPictureClass 352 covers IDs 352 to 367. All of them reach the
        // trap sweep below, whether they speak or not.
        if ((lOObject.ID & 0x1F0) == WallPictureClass)
        {
            // The speaking pictures describe themselves.
            int liKind = lOObject.ID & 15;
            // Kinds 4 to 6 are IDs 356 to 358.
            if (liKind >= RectLookFirstSpeaking && liKind <= RectLookLastSpeaking
                && UWAttackUw2.Current != null && UWAttackUw2.Current.Look != null)
                UWAttackUw2.Current.Look.LookAtTarget(lOThing, null);
        }
        else if (UWObjectMechanics.IsAnyLight(lOObject.ID))
        {
            UWGameScreenUw2.Say(UWText.Block(mOLoader.UWDataImporter, 1, LightsEquippedString + 1, string.Empty));
        }
        // Every path that falls out of the checks above, lights and silent things included, runs
        // the use trap sweep.
        fAfterUse(lOObject);
    }

    /// <summary>The checks a use runs on its target: the use trap sweep, then the spell waiting in the world.</summary>
    private void fAfterUse(UWObject pOObject)
    {
        // The trap sweep runs before the spell check.
        UWTriggerSystem.CheckTrapUw2(pOObject, 4, pOObject.TileX, pOObject.TileY, mOLoader);
        fCheckSpellInWorld(pOObject);
    }

    private void fCheckSpellInWorld(UWObject pOObject)
    {
        // With no game screen or no level, no spell check is made.
        if (UWGameScreenUw2.Current != null && mOLoader.CurrentLevel != null)
            UWCarriedSpellRulesUw2.CheckSpellInWorld(pOObject, mOLoader.CurrentLevel.Masterlist,
                UWGameScreenUw2.Current.CastOnPlayer);
    }

    /// <summary>
    /// Uses a world thing without the reach check and without saying anything when there is
    /// nothing to use.
    /// </summary>
    public void UseThing(UWEntityInfo pOThing)
    {
        // With no reach check and pbSayOther false, a thing with no use stays silent.
        if (pOThing != null) fUseAt(new UseTarget { Thing = pOThing }, false, pbByHand: false);
    }

    /// <summary>
    /// Empties a container where it stands, telling the player - unless a locked lock inside
    /// bars it, which is said instead.
    /// </summary>
    private void fDumpTheBag(UWEntityInfo pOEntity)
    {
        UWDataImport.DataImport lOImporter = mOLoader != null ? mOLoader.UWDataImporter : null;
        UWObject lOObject = pOEntity.ObjectData;
        if (lOImporter == null || mOLoader.CurrentLevel == null) return;
        lOObject.EnsureContentsLoaded(mOLoader.CurrentLevel.Masterlist);
        // A locked lock among the contents keeps the whole container shut; only its locked line is
        // said.
        if (UWSpillRules.FindLockedLock(lOObject.Contents) != null)
        {
            UWGameScreenUw2.Say(UWItemMessages.IsLocked(lOImporter, (int)lOObject.ID));
            return;
        }
        DumpTheBag(pOEntity, true);
    }

    /// <summary>Spills a container's contents into the world where it stands.</summary>
    public void DumpTheBag(UWEntityInfo pOEntity, bool pbToPlayer)
    {
        UWDataImport.DataImport lOImporter = mOLoader != null ? mOLoader.UWDataImporter : null;
        UWObject lOObject = pOEntity != null ? pOEntity.ObjectData : null;
        if (lOImporter == null || lOObject == null || mOLoader.CurrentLevel == null) return;
        lOObject.EnsureContentsLoaded(mOLoader.CurrentLevel.Masterlist);
        UWCommonObjectProperties.Entry lOProperties = default;
        // A container that cannot have an owner passes owner 0 on.
        int liDumperOwner = lOImporter.CommonObjectProperties != null
            && lOImporter.CommonObjectProperties.TryGet((int)lOObject.ID, ref lOProperties)
            && lOProperties.CanHaveOwner ? lOObject.Owner : 0;
        // The contents spill at the entity's world position and the tile taken from it, not at the
        // object's stored tile.
        int liSpilled = UWSpill.Apply(mOLoader, lOObject, UWSpillRules.Partition(
            lOObject.Contents, UWSpillRules.LocksFreedOnSpill(UWGame.Uw2)), pOEntity.transform.position,
            mOLoader.WorldPositionToTile(pOEntity.transform.position), true);
        UWTriggerSystem.PlayerDidBadUw2(liDumperOwner, mOLoader, UWGameScreenUw2.Say);
        // With nothing spilled, the empty line is said instead of the emptied one.
        if (pbToPlayer)
            UWGameScreenUw2.Say(liSpilled > 0
                ? UWItemMessages.Emptied(lOImporter, (int)lOObject.ID)
                : UWItemMessages.IsEmpty(lOImporter, (int)lOObject.ID));
    }

    /// <summary>
    /// Spills a destroyed container so its contents do not vanish with it: its use trap fires
    /// first; a door-direction object is not emptied, and a locked lock that survives inside
    /// keeps the contents.
    /// </summary>
    public void SpillDestroyedContainer(UWEntityInfo pOEntity)
    {
        UWDataImport.DataImport lOImporter = mOLoader != null ? mOLoader.UWDataImporter : null;
        UWObject lOObject = pOEntity != null ? pOEntity.ObjectData : null;
        if (lOImporter == null || lOObject == null || mOLoader.CurrentLevel == null) return;
        lOObject.EnsureContentsLoaded(mOLoader.CurrentLevel.Masterlist);
        UWTilePos lOTile = mOLoader.WorldPositionToTile(pOEntity.transform.position);
        // The trap fires first, on the tile the entity stands on, even for a door-direction
        // object.
        UWTriggerSystem.CheckTrapUw2(lOObject, 4, lOTile.X, lOTile.Y, mOLoader);
        if (lOObject.DoorDirection) return;
        // TakeFirstLock runs before the lock check, so the check sees the contents as it leaves
        // them.
        UWSpillRules.TakeFirstLock(lOObject.Contents);
        if (UWSpillRules.FindLockedLock(lOObject.Contents) != null)
        {
            UWGameScreenUw2.Say(UWItemMessages.IsLocked(lOImporter, (int)lOObject.ID));
            return;
        }
        UWCommonObjectProperties.Entry lOProperties = default;
        int liDumperOwner = lOImporter.CommonObjectProperties != null
            && lOImporter.CommonObjectProperties.TryGet((int)lOObject.ID, ref lOProperties) && lOProperties.CanHaveOwner
            ? lOObject.Owner : 0;
        UWSpill.Apply(mOLoader, lOObject, UWSpillRules.Partition(
            lOObject.Contents, UWSpillRules.LocksFreedOnSpill(UWGame.Uw2)),
            pOEntity.transform.position, lOTile, true);
        UWTriggerSystem.PlayerDidBadUw2(liDumperOwner, mOLoader, UWGameScreenUw2.Say);
    }

    /// <summary>Fires the use trap of a thing destroyed outside a use, on the tile it stood on.</summary>
    public void FireDestroyedUseTriggers(UWEntityInfo pOEntity)
    {
        UWObject lOObject = pOEntity != null ? pOEntity.ObjectData : null;
        if (lOObject == null || mOLoader == null) return;
        UWTilePos lOTile = mOLoader.WorldPositionToTile(pOEntity.transform.position);
        UWTriggerSystem.CheckTrapUw2(lOObject, 4, lOTile.X, lOTile.Y, mOLoader);
    }

    /// <summary>The fountain an object is, or the fountain a fountain animation links to. Null otherwise.</summary>
    private UWObject fFountainOf(UWObject pOObject)
    {
        if (pOObject.ID == 302) return pOObject;
        // Link 0 means no link. A link outside the masterlist, or one to anything but ID 302,
        // gives null.
        if (!UWToolRulesUw2.IsFountainAnimation(pOObject.ID) || pOObject.Link == 0 || mOLoader == null
            || mOLoader.CurrentLevel == null) return null;
        List<UWObject> lOMasterlist = mOLoader.CurrentLevel.Masterlist;
        UWObject lOTarget = lOMasterlist != null && pOObject.Link < lOMasterlist.Count
            ? lOMasterlist[pOObject.Link] : null;
        return lOTarget != null && lOTarget.ID == 302 ? lOTarget : null;
    }

    /// <summary>Drinks at a fountain and says its line.</summary>
    private void fUseFountain(UWObject pOFountain)
    {
        UWDataImport.DataImport lOImporter = mOLoader != null ? mOLoader.UWDataImporter : null;
        if (lOImporter == null) return;
        // A fountain's spell is not cast; it is only logged.
        int liTextRow = UWToolRulesUw2.FountainLine(pOFountain, mOLoader.CurrentLevel != null
            ? mOLoader.CurrentLevel.Masterlist : null, out bool lbSpellUnused,
            out int liBase, out int liSpell);
        if (lbSpellUnused)
            Debug.Log($"[Use] a fountain's spell {liBase}/{liSpell} is not cast (no shipped fountain carries one)");
        // The line is said whether or not a spell was found.
        UWGameScreenUw2.Say(UWText.Block(lOImporter, 1, liTextRow, string.Empty));
    }

    /// <summary>
    /// Looks at what the pointer is on within the sight band: the thing, or the description of
    /// the wall or floor hit when there is no thing.
    /// </summary>
    private void fLook()
    {
        Camera lOCamera = UWViewpoint.Current;
        if (lOCamera == null || UWAttackUw2.Current == null) return;

        UWWorldPicker.Measurement lMeasurement = fMeasureAtPointer(lOCamera);
        bool lbInSight = lMeasurement.HasFrontmost
            && IsInSightBand(lOCamera.transform, lMeasurement.FrontmostHit.point
                + lMeasurement.FrontmostHit.normal * 0.5f,
                fViewingDistance());
        UWEntityInfo lOThing = lbInSight ? lMeasurement.Frontmost : null;
        // With no entity at the hit, the wall or floor description is read from the hit instead.
        // Outside the band both are null and the look gets nothing.
        string lsChunk = lbInSight && lOThing == null
            ? ChunkDescriptionAt(mOLoader != null ? mOLoader.UWDataImporter : null, lMeasurement.FrontmostHit)
            : null;
        fLookAt(lOThing, lsChunk);
    }

    private void fLookAt(UWEntityInfo lOThing, string lsChunk)
    {
        if (UWAttackUw2.Current == null) return;
        UWAttackUw2.Current.Look.LookAtTarget(lOThing, lsChunk);

        // A thing looked at is searched for a trap; the look trap sweep runs after the search,
        // or straight away when there is no search.
        if (lOThing == null || lOThing.ObjectData is null) return;
        UWObject lOData = lOThing.ObjectData;
        Action lFireSearch = () =>
        {
            UWTriggerSystem.CheckTrapUw2(lOData, 5, lOData.TileX, lOData.TileY, mOLoader,
                skillLevel: fSearchSkill());
        };
        // The search runs under the Look command, or on any look when the policy does not need
        // look mode. When the question is asked, the trap sweep waits for the answer and runs once
        // either way; otherwise it runs now.
        if (mOScreen != null && (UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.Look
            || !UWControlScheme.Ui.Policy.TrapSearchNeedsLookMode)
            && fSearchForTrap(lOData, lFireSearch)) return;
        lFireSearch();
    }

    /// <summary>The player's trap search skill; 0 without vitals.</summary>
    private static int fSearchSkill()
    {
        if (UWVitalsUw2.Current == null || UWVitalsUw2.Current.Vitals == null) return 0;
        return UWVitalsUw2.Current.Vitals.GetSkill(UWPlayerData.Skill.Trapping);
    }

    /// <summary>
    /// The look's search for a trap: on a successful detection the player is asked whether to
    /// remove it, and a yes tries with the disarming skill. True when the question was asked.
    /// </summary>
    private bool fSearchForTrap(UWObject pOThing, Action pAfter)
    {
        UWPlayerVitals lOVitals = UWVitalsUw2.Current != null ? UWVitalsUw2.Current.Vitals : null;
        UWLevel lOLevel = mOLoader != null ? mOLoader.CurrentLevel : null;
        // While another yes/no question is open no search is made, so the caller runs the sweep at
        // once.
        if (lOVitals == null || lOLevel == null || UWGameScreenUw2.IsAskingYesNo) return false;

        UWSkillCheck.ResultEnum? lOCheck = UWTrapRulesUw2.DetectTrap(pOThing, lOLevel.Masterlist,
            lOVitals.GetSkill(UWPlayerData.Skill.Trapping), mOLoader.CurrentLevelIndex + 1);
        // A missing or failed detection asks nothing.
        if (!lOCheck.HasValue || !UWSkillCheck.IsSuccess(lOCheck.Value)) return false;
        // mOScreen is checked by the only caller before this.
        return mOScreen.AskYesNo(UWText.General(mOLoader.UWDataImporter, 260, ""), bYes =>
        {
            if (bYes && UWVitalsUw2.Current != null && UWVitalsUw2.Current.Vitals != null)
                UWTriggerSystem.RemoveTrapUw2(pOThing, UWVitalsUw2.Current.Vitals.GetSkill(UWPlayerData.Skill.Disarming), mOLoader);
            pAfter?.Invoke();
        });
    }

    /// <summary>The view distance under the current shade - the sight band's argument; 16 without one.</summary>
    private int fViewingDistance()
    {
        UWDataImport.DataImport lOImporter = mOLoader != null ? mOLoader.UWDataImporter : null;
        UWShades.Entry lShade = default;
        if (mOLighting != null && lOImporter != null && lOImporter.Shades != null
            && lOImporter.Shades.TryGet(mOLighting.GameLightLevel, ref lShade))
        {
            return lShade.ViewingDistance;
        }
        // 16 stands when there is no lighting, importer or shade table, or no entry for the
        // current light level.
        return 16;
    }

    /// <summary>Sets the level's minimum light from the darkness table whenever the camera enters another tile or level.</summary>
    private void fFollowLight()
    {
        Camera lOCamera = UWViewpoint.Current;
        UWLevel lOLevel = mOLoader != null ? mOLoader.CurrentLevel : null;
        if (mODarkness == null || mOLighting == null || lOCamera == null || lOLevel == null) return;

        UWTilePos lOTilePos = UWTileQueries.WorldToTile(lOCamera.transform.position.x, lOCamera.transform.position.z);
        UWTile lOTile = lOLevel.GetTile(lOTilePos.X, lOTilePos.Y);
        // Off the map the tile reads as -1, so stepping off and back on still counts as a change.
        int liTile = lOTilePos.IsOnMap ? lOTilePos.Index : -1;
        // The minimum is set only on a change of tile or level, not every frame.
        if (mOLoader.CurrentLevelIndex == miLastLevel && liTile == miLastTile) return;

        miLastLevel = mOLoader.CurrentLevelIndex;
        miLastTile = liTile;
        // A tile that is not found reads as unlit.
        bool lbLit = lOTile != null && UWDarknessUw2.TileLightBit(lOTile.RawTileData);
        mOLighting.LevelMinimum = mODarkness.TileMinimum(mOLoader.CurrentLevelIndex, lbLit);
    }

    private UWDarknessUw2 mODarkness;
    private UWLighting mOLighting;
    private UWLevelLoader mOLoader;
    private UWGameScreenUw2 mOScreen;

    /// <summary>
    /// Both start at -1, so the first frame with a level always sets the minimum.
    /// </summary>
    private int miLastLevel = -1, miLastTile = -1;

    /// <summary>The Modern default-use hold limit.</summary>
    private const float ModernUseHoldSeconds = 0.4f;
    /// <summary>
    /// The hold-tap is built with its own 0.4 s, while the bar divides by ModernUseHoldSeconds.
    /// Changing one without the other makes the bar fill early or late.
    /// </summary>
    private readonly UWDataImport.UWData.UWHoldTap mOModernUse =
        new UWDataImport.UWData.UWHoldTap(0.4f, UWDataImport.UWData.UWHoldTap.UseKey);
    private bool mbModernUseOnUi;

    // Press on the 3D view, release still there: the menu opens at the thing on a release
    // near the press.
    private const float WorldDragPixels = 6f;
    /// <summary>
    /// True only between a left press over the world and its drag or release.
    /// </summary>
    private bool mbWorldPress;
    private Vector2 mOWorldPressAt;
    private UWEntityInfo mOWorldPressPickable, mOWorldPressThing, mOWorldPressBehind;
    private UseTarget mOWorldPressUse;

    /// <summary>Down phase of a look press whose drag may turn into a take or a use.</summary>
    private bool mbLookPending, mbDragUsePending;
    private Vector2 mOLookPressAt;
    private UWEntityInfo mOLookTarget;
    private UseTarget mOPressTarget;

    public const int TooFarToTakeString = 106;
    public const int NoSpaceToDropString = 269;
    private const int GuardedBookId = 312;
    private const int GuardedBookQuest = 106;
    private const int GuardedBookOwner = 28;
    private const int TooHeavyString = 108;
    private const int NothingGet = 3;
    private const int NothingUse = 0;
    private const int CannotPickUpString = 109;
    private const int AroundReach = 9;
    public const int UnableToUseFromHereString = 200;
    private const int TextureMapObjectId = 366;
    private const int WallPictureClass = 352;
    private const int LockedDoorSound = 45;
    private const int RectLookFirstSpeaking = 4;
    private const int RectLookLastSpeaking = 6;
    private const int LightsEquippedString = 137;
    private const int BarrelId = 347;
    private const int ChestId = 349;

    /// <summary>What a use press meets: a door, or another thing.</summary>
    private struct UseTarget
    {
        public UWDoor Door;
        public UWEntityInfo Thing;
    }

    /// <summary>The arm's reach a door and the first entity answer to.</summary>
    public const float DoorReach = 128f;
}
