/*
 * Turns keyboard, gamepad and mouse input into player motion commands each frame. The constructor
 * stores the movement host and scheme, and Bind must supply the action map before ReadEasyMovement
 * or BuildCommand run, because both read mInput without a null check. BuildCommand presses jump on
 * the stepper, then fills UWPlayerMotion from hover, modern stick, pointer-drag or classic key
 * input. ReadEasyMovement drives shift travel through a shared repeat timer. A static instance and
 * a per-frame latch let the static ConsumesRightClick see the cursor-walk state that
 * fBuildOriginalCoreCommand records.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;
using UWDataImport;
using UWDataImport.UWData;


/// <summary>Player keyboard/gamepad (Unity New Input System) and on screen button events.</summary>
public sealed class UWPlayerInput
{
    /// <summary>
    /// Publishes this object as msInstance so the static ConsumesRightClick can ask about cursor
    /// walking; a later construction replaces it.
    /// </summary>
    public UWPlayerInput(UWPlayerMovement pOHost, UWControlScheme pOScheme)
    {
        mOHost   = pOHost;
        mScheme  = pOScheme;
        msInstance = this;
    }


    /// <summary>Binds the HUD UI and input actions once they exist.</summary>
    public void Bind(UWGameUI pOGameUi, UWControls.PlayerActions pOInput)
    {
        // mGameUi may stay null; the classic HUD then counts as not ready unless the second game
        // world is running.
        mGameUi = pOGameUi;
        mInput  = pOInput;
    }


    /// <summary>True while the left button drag is steering the avatar.</summary>
    public bool IsCursorMovementInProgress { get; private set; }


    /// <summary>Cancels cursor walk because the pointer left the viewport.</summary>
    public void EndCursorWalk()
    {
        // Clearing the start flag as well means walking resumes only after a new left press inside
        // the viewport, because that flag is set only on the press frame.
        IsCursorMovementInProgress   = false;
        mbCursorDragStartedInViewport = false;
    }


    /// <summary>True if the right click is claimed for a dismount right now.</summary>
    public static bool ConsumesRightClick()
    {
        if (!UWPointer.HasMouse) return false;

        // The latch is worked out once per frame, so repeated calls in one frame agree. It is set
        // on the right-press frame only if cursor walking is active and fight mode is off. It
        // keeps its value while the button is held or released this frame, and clears once the
        // button is idle.
        if (miJumpClickFrame != Time.frameCount)
        {
            miJumpClickFrame = Time.frameCount;

            if (UWMouseButtons.RightPressed)
            {
                mbJumpClickLatched = msInstance != null
                    && msInstance.fIsCursorMoving()
                    && !fIsFightMode();
            }
            else if (!UWMouseButtons.RightHeld && !UWMouseButtons.RightReleased)
            {
                mbJumpClickLatched = false;
            }
        }

        return mbJumpClickLatched;
    }


    /// <summary>True when the active port is in fight mode.</summary>
    static bool fIsFightMode()
    {
        if (UWGameRun.IsSecondGameWorld)
        {
            return UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.Fight;
        }

        Interaction lOInteraction = UWScene.Interaction;
        return lOInteraction != null && lOInteraction.IsCombatModeActive;
    }


    /// <summary>True while the screen is waiting for a page press.</summary>
    static bool fPressPages()
    {
        if (UWGameRun.IsSecondGameWorld)
        {
            return UWGameScreenUw2.IsWaitingForPage;
        }

        Interaction lOInteraction = UWScene.Interaction;
        return lOInteraction != null && lOInteraction.IsPagingPress;
    }


    /// <summary>True while the pointer drag drives the avatar.</summary>
    bool fIsCursorMoving()
    {
        // A null scheme or the modern scheme never counts as cursor moving; the drag must also
        // have started inside the viewport.
        if (mScheme == null || UWControlScheme.IsModern) return false;

        bool lbHudReady = mGameUi != null || UWGameRun.IsSecondGameWorld;
        return lbHudReady && UWMouseButtons.LeftHeld && mbCursorDragStartedInViewport;
    }


    /// <summary>Reads the held shift modifier along with the easy travel keys; true while the modifier is held.</summary>
    public bool ReadEasyMovement()
    {
        Keyboard lOKeyboard = Keyboard.current;
        // In the modern scheme the modifier comes from the action map, otherwise from the shift
        // key; a missing keyboard still returns false in both.
        bool     lbModified = UWControlScheme.IsModern
            ? mInput.EasyModifier.IsPressed()
            : lOKeyboard != null && lOKeyboard.shiftKey.isPressed;
        if (lOKeyboard == null || !lbModified)
        {
            fReleaseEasyMovementIfIdle();
            return false;
        }

        // The first pressed key in this order wins and maps to a command from -2 to +2. True is
        // returned whenever the modifier is held, even with no travel key down.
        if (mInput.EasyTurnLeft.IsPressed())        HoldEasyMovement(-1);
        else if (mInput.EasyTurnRight.IsPressed())  HoldEasyMovement(+1);
        else if (mInput.EasyForward.IsPressed())    HoldEasyMovement(+2);
        else if (mInput.EasyWalkForward.IsPressed()) HoldEasyMovement(0);
        else if (mInput.EasyBack.IsPressed())       HoldEasyMovement(-2);
        else                                        fReleaseEasyMovementIfIdle();
        return true;
    }


    /// <summary>Holds one shift travel command with key repeat.</summary>
    public void HoldEasyMovement(int piCommand)
    {
        // Recording the frame keeps fReleaseEasyMovementIfIdle from resetting the repeat while a
        // key is still being held.
        miEasyHoldFrame = Time.frameCount;

        // Delay and repeat interval are read from settings on every call, so a changed setting
        // applies to the next hold.
        float lfEasyInterval = UWUserSettings.EasyMovementInterval;
        mOEasyRepeat.Delay = lfEasyInterval;
        mOEasyRepeat.Every = lfEasyInterval;
        // The shift moves commands -2..+2 to 8..12, so no command maps to zero, the value Held has
        // when nothing is held; for example -2 + 10 = 8.
        if (mOEasyRepeat.Hold(piCommand + EASY_COMMAND_SHIFT, Time.time))
        {
            mOHost.TryEasyMovement(piCommand);
        }
    }


    /// <summary>Drops the shift repeat once no travel key is still held.</summary>
    void fReleaseEasyMovementIfIdle()
    {
        const int EASY_KEEPALIVE_FRAMES = 1;
        // Resets only if no hold was recorded this frame or the previous one. With the last hold
        // on frame 100, frame 101 keeps it (100 < 100 is false) and frame 102 resets it.
        if (mOEasyRepeat.Held != 0 && miEasyHoldFrame < Time.frameCount - EASY_KEEPALIVE_FRAMES)
            mOEasyRepeat.Reset();
    }


    /// <summary>Maps keys and pointer input into a motion command.</summary>
    public void BuildCommand(UWPlayerMotion pOMotion, bool pbEasyHeld, UWMotionStepper pOStepper)
    {
        bool lbEditing = mGameUi != null && mGameUi.TextEntry.IsTextEntryActive;
        // Runs before any early return so WalkSlow press and release edges are seen on every
        // frame.
        fReadWalkSlowToggle();

        // The latch is only consulted on the right-press frame; during text entry neither the
        // keyboard jump nor a click jump fires.
        bool lbJumpClicked = UWMouseButtons.RightPressed && ConsumesRightClick();
        if (!lbEditing && (mInput.Jump.WasPressedThisFrame() || lbJumpClicked || fPadJumps()))
        {
            bool lbJumpWithShift = Keyboard.current != null && Keyboard.current.shiftKey.isPressed;
            // Shift normally turns the jump into JumpAcross, but not in the modern scheme while
            // move input has magnitude 0.1 or more.
            if (lbJumpWithShift && mScheme != null && UWControlScheme.IsModern
                && fMoveInput().sqrMagnitude >= 0.01f)
                lbJumpWithShift = false;
            pOStepper.PressJump(lbJumpWithShift ? UWPlayerMotion.Command.JumpAcross : UWPlayerMotion.Command.Jump);
        }
        // While easy movement is held, only the jump above is handled.
        if (pbEasyHeld) return;

        bool lbModern = mScheme != null && UWControlScheme.IsModern;

        // Hover is read only when the levitate (0x04) or fly (0x10) bit is set; values within 0.01
        // of zero fall through to ground motion.
        if ((mOHost.MagicalMotionAbilities
                & (LevitateBit | FlyBit)) != 0)
        {
            float lfHover = lbModern ? mInput.ModernHover.ReadValue<float>()
                                     : mInput.HoverHeight.ReadValue<float>();
            if (lfHover > 0.01f)
            {
                pOMotion.MotionCommand = UWPlayerMotion.Command.FlyUp;
                return;
            }
            if (lfHover < -0.01f)
            {
                pOMotion.MotionCommand = UWPlayerMotion.Command.FlyDown;
                return;
            }
        }

        if (lbModern)
        {
            fBuildModernCoreCommand(pOMotion);
            return;
        }

        fBuildOriginalCoreCommand(pOMotion);
    }


    float fClassicTurn()
    {
        // The look stick's x is added to turn unless the gamepad pointer is driving; the sum is
        // clamped to -1..1.
        float lfLook = UWGamepadPointer.IsDriving
            ? 0f
            : mInput.LookStick.ReadValue<Vector2>().x;
        return Mathf.Clamp(mInput.Turn.ReadValue<float>() + lfLook, -1f, 1f);
    }
    float fClassicStrafe()
    {
        // Gamepad move x adds a full ±1 strafe once its size reaches 0.5: x = 0.6 gives +1, x =
        // 0.3 gives nothing. Keyboard move x is ignored here.
        const float STRAFE_THRESHOLD = 0.5f;

        float lfMoveX = UWGamepad.IsFromGamepad(mInput.Move) ? fMoveInput().x : 0f;
        return Mathf.Clamp(mInput.Strafe.ReadValue<float>()
            + (Mathf.Abs(lfMoveX) >= STRAFE_THRESHOLD ? Mathf.Sign(lfMoveX) : 0f), -1f, 1f);
    }
    Vector2 fMoveInput()
    {
        // Returns zero when the stick is scrolling and Move came from the gamepad, so scrolling
        // never also walks.
        if (UWGamepadPointer.StickScrolls && UWGamepad.IsFromGamepad(mInput.Move))
            return Vector2.zero;
        return mInput.Move.ReadValue<Vector2>();
    }


    bool fPadJumps()
    {
        return !UWControls.IsTextEntryActive && mInput.PadJump.WasPressedThisFrame();
    }

    int fStickWalk(Vector2 pODirection)
    {
        // Scales magnitude to 0..112, never below 1, and slow walk caps it at 50. For example
        // magnitude 0.5 gives 56, or 50 when slow; zero gives 1.
        const int WALK_RUN = 112;
        int liWalk = Mathf.Max(1,
                               Mathf.RoundToInt(WALK_RUN * Mathf.Clamp01(pODirection.magnitude)));
        return fIsWalkingSlow() ? Mathf.Min(liWalk, 50) : liWalk;
    }

    void fReadWalkSlowToggle()
    {
        // Outside the modern toggle mode the toggle is kept only while the setting is on, so
        // turning the setting off clears it.
        if (!UWUserSettings.WalkSlowToggle || mScheme == null || !UWControlScheme.IsModern)
        {
            mbWalkSlowOn = UWUserSettings.WalkSlowToggle && mbWalkSlowOn;
            return;
        }
        // A tap toggles slow walk. It is marked a chord, and its release ignored, if it started
        // with the pointer over a window or another input was pressed while it was held. A release
        // over a window is also ignored.
        if (mInput.WalkSlow.WasPressedThisFrame())
            mbWalkSlowChord = fPointerOnWindow();
        else if (mInput.WalkSlow.IsPressed() && !mbWalkSlowChord)
            mbWalkSlowChord = fOtherInputPressed();
        if (mInput.WalkSlow.WasReleasedThisFrame() && !mbWalkSlowChord && !fPointerOnWindow())
            mbWalkSlowOn = !mbWalkSlowOn;
    }

    /// <summary>True if any key or mouse button was pressed this frame.</summary>
    static bool fOtherInputPressed()
    {
        if (UWPointer.HasMouse && (UWPointer.LeftPressed || UWPointer.RightPressed
                                   || UWPointer.MiddlePressed))
            return true;

        Keyboard lOKeyboard = Keyboard.current;
        if (lOKeyboard != null)
        {
            // Scans every key on each frame it is called. The WalkSlow press frame takes the
            // earlier branch, so the key's own press is not counted here.
            foreach (KeyControl lOKey in lOKeyboard.allKeys)
                if (lOKey != null && lOKey.wasPressedThisFrame)
                    return true;
        }
        return false;
    }

    /// <summary>True while the free-look hand rests on a window.</summary>
    static bool fPointerOnWindow()
    {
        return UWModernPointer.IsFree && UWPointer.HasMouse && UWModernUi.IsOverUi(UWPointer.Position);
    }

    bool fIsWalkingSlow()
    {
        if (mScheme == null || !UWControlScheme.IsModern) return false;
        // Without the toggle setting, slow walk lasts only while the button is held.
        if (!UWUserSettings.WalkSlowToggle) return mInput.WalkSlow.IsPressed();
        return mbWalkSlowOn;
    }

    void fBuildModernCoreCommand(UWPlayerMotion pOMotion)
    {
        Vector2 lODirection = fMoveInput();
        // sqrMagnitude 0.01 is a 0.1 deadzone on the stick; each axis then uses 0.01.
        if (lODirection.sqrMagnitude < 0.01f) return;

        bool lbMoveX = Mathf.Abs(lODirection.x) > 0.01f;
        bool lbMoveY = Mathf.Abs(lODirection.y) > 0.01f;

        if (lbMoveY && !lbMoveX)
        {
            pOMotion.MotionCommand = lODirection.y > 0f
                ? UWPlayerMotion.Command.MoveForward
                : UWPlayerMotion.Command.MoveBackward;
            pOMotion.Walk = fStickWalk(lODirection);
            return;
        }

        if (lbMoveX && !lbMoveY)
        {
            pOMotion.MotionCommand = lODirection.x > 0f
                ? UWPlayerMotion.Command.SlideRight
                : UWPlayerMotion.Command.SlideLeft;
            pOMotion.Walk = fStickWalk(lODirection);
            return;
        }

        pOMotion.MotionCommand = UWPlayerMotion.Command.MoveFree;
        pOMotion.Walk = fStickWalk(lODirection);

        // Diagonal input becomes a free angle with 0° ahead and +90° right; (1, 1) gives 45°.
        // Masking to 16 bits wraps negative results such as -45°.
        float lfFreeAngle = Mathf.Atan2(lODirection.x, lODirection.y) * Mathf.Rad2Deg;
        pOMotion.FreeOffset = UWViewpoint.DegreesToAngle(lfFreeAngle) & 0xFFFF;
    }

    void fBuildOriginalCoreCommand(UWPlayerMotion pOMotion)
    {
        // The drag component is looked up once and cached; a failed lookup is retried on later
        // calls.
        if (mItemDrag == null)
            mItemDrag = mOHost.GetComponentInChildren<UWItemDrag>();
        bool lbHeldDrag = mItemDrag != null && mItemDrag.IsHeldDrag;

        UWGameScreenUw2 lOUw2Game = UWGameRun.IsSecondGameWorld ? UWGameScreenUw2.Current : null;
        // Waiting for a page press drops any drag, so cursor walking needs a fresh press
        // afterwards.
        if (fPressPages())
        {
            mbCursorDragStartedInViewport = false;
        }

        if (!lbHeldDrag && (mGameUi != null || lOUw2Game != null)
            && UWMouseButtons.LeftPressed && UWPointer.HasMouse)
        {
            // The start is judged only on the press frame: the second world's view window, or the
            // classic game area when no page press is awaited.
            mbCursorDragStartedInViewport = lOUw2Game != null
                ? lOUw2Game.IsInViewWindow(UWPointer.Position)
                : mGameUi.ClassicScreen.IsScreenPositionInGameArea(UWPointer.Position) && !fPressPages();
        }
        IsCursorMovementInProgress = !lbHeldDrag && (mGameUi != null || lOUw2Game != null)
            && UWMouseButtons.LeftHeld && mbCursorDragStartedInViewport;

        if (IsCursorMovementInProgress)
        {
            const int MOUSE_MOVE_BIT = 0x01;
            const int RIGHT_BUTTON_BIT = 0x02;
            // The mask passed has the mouse-move bit always set and the right-button bit only
            // while right is held.
            bool lbDrivesMotion = UWPlayerMotion.PointerDrives(
                MOUSE_MOVE_BIT | (UWMouseButtons.RightHeld ? RIGHT_BUTTON_BIT : 0), fIsFightMode());
            if (lbDrivesMotion)
            {
                UWPlayerMotion.Command lOPointerCommand;
                if (lOUw2Game != null)
                {
                    // Each world passes its own cursor coordinates and area size: 208 by 128 here,
                    // 172 by 113 on the classic screen.
                    UWPlayerMotion.PointerCommand(lOUw2Game.CursorAreaX, lOUw2Game.CursorAreaY,
                        208, 128,
                        out lOPointerCommand, out miPointerWalk, out miPointerTurn);
                }
                else
                {
                    UWPlayerMotion.PointerCommand(mGameUi.PointerZones.CursorAreaX, mGameUi.PointerZones.CursorAreaY,
                        172, 113,
                        out lOPointerCommand, out miPointerWalk, out miPointerTurn);
                }
                pOMotion.MotionCommand = lOPointerCommand;
                pOMotion.Walk = miPointerWalk;
                pOMotion.TurnInput = miPointerTurn;
            }
            else
            {
                // When the pointer does not drive, the motion's PointerJumpCommand is used with
                // the walk and turn kept from the last driving frame.
                pOMotion.MotionCommand = pOMotion.PointerJumpCommand;
                pOMotion.Walk = miPointerWalk;
                pOMotion.TurnInput = miPointerTurn;
            }
            return;
        }

        const float CLASSIC_INPUT_DEADZONE = 0.01f;

        float lfTurn   = fClassicTurn();
        float lfMove   = fMoveInput().y;
        float lfStrafe = fClassicStrafe();

        // Priority is strafe, then backward, then forward or turn. Backward ignores turn, and turn
        // alone gives MoveForward with Walk 0.
        if (Mathf.Abs(lfStrafe) > CLASSIC_INPUT_DEADZONE)
        {
            pOMotion.MotionCommand = lfStrafe > 0f
                ? UWPlayerMotion.Command.SlideRight
                : UWPlayerMotion.Command.SlideLeft;
        }
        else if (lfMove < -CLASSIC_INPUT_DEADZONE)
        {
            pOMotion.MotionCommand = UWPlayerMotion.Command.MoveBackward;
        }
        else if (lfMove > CLASSIC_INPUT_DEADZONE || Mathf.Abs(lfTurn) > CLASSIC_INPUT_DEADZONE)
        {
            pOMotion.MotionCommand = UWPlayerMotion.Command.MoveForward;

            // Add turn walk
            pOMotion.Walk = lfMove > CLASSIC_INPUT_DEADZONE
                ? fStickWalk(new Vector2(0f, lfMove))
                : 0;
            // Turn is scaled to ±90, so 0.5 becomes 45.
            int liTurnInput = Mathf.RoundToInt(Mathf.Clamp(lfTurn, -1f, 1f) * 90f);
            pOMotion.TurnInput = liTurnInput;
        }
    }


    UWGameUI           mGameUi;
    UWItemDrag         mItemDrag;
    UWControls.PlayerActions mInput;
    bool                    mbCursorDragStartedInViewport;

    static UWPlayerInput    msInstance;            // jump latch is process-wide like Keyboard
    /// <summary>
    /// Starts at -1 so the first frame always evaluates the latch.
    /// </summary>
    static int              miJumpClickFrame = -1;
    static bool             mbJumpClickLatched;

    const int EASY_COMMAND_SHIFT = 0x0A;
    readonly UWRepeat mOEasyRepeat = new UWRepeat(
        0.25f, 0.25f, UWRepeat.RuleEnum.AccumulateOrNow);
    /// <summary>
    /// Starts at -2 so no hold counts as recent before the first HoldEasyMovement.
    /// </summary>
    int               miEasyHoldFrame             = -2;

    const int LevitateBit = 0x04;
    const int FlyBit      = 0x10;

    /// <summary>
    /// Slow-walk toggle state, and whether the current WalkSlow hold counts as a chord that must
    /// not toggle.
    /// </summary>
    bool mbWalkSlowOn;
    bool mbWalkSlowChord;

    readonly UWPlayerMovement mOHost;
    readonly UWControlScheme  mScheme;
    /// <summary>
    /// Kept between frames so a non-driving pointer frame can reuse the last pointer walk and turn.
    /// </summary>
    int                      miPointerWalk;
    int                      miPointerTurn;
}
