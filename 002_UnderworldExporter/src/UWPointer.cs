using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnderworldRevisited;
using UWDataImport.UWData;

/// <summary>
/// One pointer for the game, fed by the system mouse and by a stand-in mouse device the gamepad drives.
/// While a world holds the pointer it is captured: the cursor is locked and the position is carried from
/// the mouse's delta, clamped to whatever area the screens ask for.
/// </summary>
public static class UWPointer {

    const string PadMouseName = "UWPadPointer";

    static readonly UWPointerMotion msOMotion = new UWPointerMotion();
    /// <summary>
    /// A pad mouse alone counts as having a mouse.
    /// </summary>
    public static bool HasMouse { get { return fSystemMouse() != null || msOPadMouse != null; } }
    /// <summary>
    /// The captured position while captured, the pad's while the pad owns it, otherwise the system mouse's.
    /// </summary>
    public static Vector2 Position {
        get {
            // While a warp is pending, the motion's coordinates are reported too.
            if (msOMotion.IsCaptured || msOMotion.IsWarpPending) {
                return new Vector2(msOMotion.X, msOMotion.Y);
            }
            if (PadOwnsPosition) {
                return msOPadPosition;
            }
            Mouse oMouse = fSystemMouse();
            return oMouse != null ? oMouse.position.ReadValue() : Vector2.zero;
        }
    }
    public static Vector2 Delta {
        get {
            Mouse oMouse = fSystemMouse();
            return oMouse != null ? oMouse.delta.ReadValue() : Vector2.zero;
        }
    }
    public static Vector2 Scroll {
        get {
            Mouse oMouse = fSystemMouse();
            Vector2 oSystem = oMouse != null ? oMouse.scroll.ReadValue() : Vector2.zero;
            // The pad mouse's wheel adds to the system mouse's.
            return msOPadMouse == null ? oSystem : oSystem + msOPadMouse.scroll.ReadValue();
        }
    }
    public static bool IsCaptured { get { return msOMotion.IsCaptured; } }
    public static bool IsFree { get { return !msOMotion.IsCaptured; } }
    /// How the captured Position last got to where it is.
    public static UWPointer.SourceEnum Source { get { return mseSource; } }
    /// <summary>
    /// Mouse-look has the mouse. The setter returns the pointer to the middle of the screen when the
    /// claim ends while captured.
    /// </summary>
    public static bool IsLookLocked {
        get { return msbLookLocked; }
        set {
            if (msbLookLocked == value) {
                return;
            }
            msbLookLocked = value;
            // Only a pointer that stays captured is recentred.
            if (!value && msOMotion.IsCaptured) {
                fPlaceInMiddle();
            }
            fApply();
        }
    }
    /// <summary>
    /// Whether the pointer's own picture is drawn.
    /// </summary>
    public static bool IsShown {
        get { return msbShown; }
        set {
            if (msbShown == value) {
                return;
            }
            msbShown = value;
            fApply();
        }
    }
    /// <summary>
    /// Button states across the system mouse and the pad's mouse.
    /// </summary>
    public static bool LeftPressed { get { return fPressed(fSystemMouse()?.leftButton) || fPressed(msOPadMouse?.leftButton); } }
    public static bool LeftHeld { get { return fHeld(fSystemMouse()?.leftButton) || fHeld(msOPadMouse?.leftButton); } }
    public static bool LeftReleased { get { return fReleased(fSystemMouse()?.leftButton) || fReleased(msOPadMouse?.leftButton); } }
    public static bool RightPressed { get { return fPressed(fSystemMouse()?.rightButton) || fPressed(msOPadMouse?.rightButton); } }
    public static bool RightHeld { get { return fHeld(fSystemMouse()?.rightButton) || fHeld(msOPadMouse?.rightButton); } }
    public static bool RightReleased { get { return fReleased(fSystemMouse()?.rightButton) || fReleased(msOPadMouse?.rightButton); } }
    public static bool MiddlePressed { get { return fPressed(fSystemMouse()?.middleButton); } }
    public static bool MiddleHeld { get { return fHeld(fSystemMouse()?.middleButton); } }
    public static bool MiddleReleased { get { return fReleased(fSystemMouse()?.middleButton); } }
    public static bool AnyPressed { get { return LeftPressed || RightPressed || MiddlePressed; } }
    public static bool AnyHeld { get { return LeftHeld || RightHeld || MiddleHeld; } }
    /// <summary>
    /// A specific control's state, together with the same button on the other mouse.
    /// </summary>
    public static bool Pressed(ButtonControl pOControl) { return fPressed(pOControl) || fPressed(fTwin(pOControl)); }
    public static bool Held(ButtonControl pOControl) { return fHeld(pOControl) || fHeld(fTwin(pOControl)); }
    public static bool Released(ButtonControl pOControl) { return fReleased(fTwin(pOControl)) || fReleased(pOControl); }
    /// <summary>
    /// Whether a device is this class's own pad mouse.
    /// </summary>
    public static bool IsPadMouse(InputDevice pODevice) { return pODevice != null && pODevice == msOPadMouse; }
    static bool fPressed(ButtonControl pOControl) { return pOControl != null && pOControl.wasPressedThisFrame; }
    static bool fHeld(ButtonControl pOControl) { return pOControl != null && pOControl.isPressed; }
    static bool fReleased(ButtonControl pOControl) { return pOControl != null && pOControl.wasReleasedThisFrame; }
    /// <summary>
    /// Only the left and right buttons have twins; the pad mouse has no middle button in use.
    /// </summary>
    static ButtonControl fTwin(ButtonControl pOControl) {
        if (pOControl == null || !(pOControl.device is Mouse oMouse)) {
            return null;
        }
        // The twin of a pad mouse button is on the system mouse, and the other way round.
        Mouse oTwin = oMouse == msOPadMouse ? fSystemMouse() : msOPadMouse;
        if (oTwin == null || oTwin == oMouse) {
            return null;
        }
        return pOControl == oMouse.leftButton ? oTwin.leftButton
            : pOControl == oMouse.rightButton ? oTwin.rightButton : null;
    }
    /// <summary>
    /// The device the game follows: the last current Mouse that is not the pad's own, while it is still added.
    /// </summary>
    static Mouse fSystemMouse() {
        // Mouse.current can become the pad mouse once events are queued for it, so the last other
        // current mouse is remembered. It is dropped once that device is removed.
        Mouse oCurrent = Mouse.current;
        if (oCurrent != null && oCurrent != msOPadMouse) {
            msOSystemMouse = oCurrent;
        }
        if (msOSystemMouse != null && !msOSystemMouse.added) {
            msOSystemMouse = null;
        }
        return msOSystemMouse;
    }

    static bool msbPadPlaced;
    static Vector2 msOPadPosition;

    /// <summary>
    /// Whether the pad has placed the pointer, and therefore whether PadPosition means anything.
    /// </summary>
    public static bool PadPlaced { get { return msbPadPlaced; } }
    public static Vector2 PadPosition { get { return msOPadPosition; } }

    /// <summary>
    /// Whether the pad is the thing driving the pointer: it has placed it, the pad is active, and the
    /// pointer is not captured.
    /// </summary>
    public static bool PadOwnsPosition { get { return msbPadPlaced && UWGamepad.IsActive && !msOMotion.IsCaptured; } }

    /// <summary>
    /// Moves the pointer. A captured pointer is placed and clamped; otherwise the system mouse is warped.
    /// </summary>
    public static void MoveTo(Vector2 pOAt, UWPointer.SourceEnum peSource) {
        mseSource = peSource;
        if (msOMotion.IsCaptured) {
            // Place is given the screen size and keeps the point on screen; the requested area is
            // applied after it.
            msOMotion.Place(pOAt.x, pOAt.y, Screen.width, Screen.height);
            fApplyClamp();
            if (peSource == UWPointer.SourceEnum.Pad) {
                fNotePad();
            }
            return;
        }
        Mouse oMouse = fSystemMouse();
        if (oMouse != null) {
            oMouse.WarpCursorPosition(pOAt);
        }
        if (peSource == UWPointer.SourceEnum.Pad) {
            fNotePad(pOAt);
        }
        UWGamepad.NoteSyntheticMouse();
    }

    static void fNotePad() {
        fNotePad(new Vector2(msOMotion.X, msOMotion.Y));
    }

    static void fNotePad(Vector2 pOAt) {
        msOPadPosition = pOAt;
        msbPadPlaced = true;
    }

    /// <summary>
    /// Presses or releases the pad mouse's left or right button.
    /// </summary>
    static ushort msuPadButtons;
    public static void PadButton(bool pbRight, bool pbDown) {
        MouseButton eButton = pbRight ? MouseButton.Right : MouseButton.Left;
        // The bit comes from the button's enum index: Left is 0 and sets bit 1, Right is 1 and
        // sets bit 2.
        ushort wBit = (ushort)(1 << (int)eButton);
        ushort wNext = pbDown ? (ushort)(msuPadButtons | wBit) : (ushort)(msuPadButtons & ~wBit);
        // No event is queued when the press or release changes nothing.
        if (wNext == msuPadButtons) {
            return;
        }
        msuPadButtons = wNext;
        fQueuePad(0f);
    }

    /// <summary>
    /// Scrolls the pad mouse's wheel by whole notches.
    /// </summary>
    const float WheelNotch = 120f;
    public static void PadWheel(int piNotches) {
        if (piNotches != 0) {
            // Each notch becomes 120 units of vertical scroll, so 3 notches queue 360.
            fQueuePad(piNotches * WheelNotch);
        }
    }

    static void fQueuePad(float pfScrollY) {
        if (msOPadMouse == null || !msOPadMouse.added) {
            return;
        }
        // Every queued event carries the full state. Buttons are repeated so that a wheel event
        // does not let go of a held button, and the position follows the shared pointer.
        MouseState oState = new MouseState {
            position = Position,
            buttons = msuPadButtons,
            scroll = new Vector2(0f, pfScrollY)
        };
        InputSystem.QueueStateEvent(msOPadMouse, oState);
    }

    /// <summary>
    /// Keeps the pointer within the given area and returns the clamped position.
    /// </summary>
    public static Vector2 ClampTo(Rect pOArea) {
        msOClamp = pOArea;
        msiClampFrame = Time.frameCount;
        if (msOMotion.IsCaptured) {
            fApplyClamp();
            return Position;
        }
        Vector2 oPosition = Position;
        Vector2 oClamped = new Vector2(
            Mathf.Clamp(oPosition.x, pOArea.xMin, pOArea.xMax),
            Mathf.Clamp(oPosition.y, pOArea.yMin, pOArea.yMax));
        Mouse oMouse = fSystemMouse();
        if (oMouse != null) {
            // The mouse is warped only when the clamp actually moved it, so a pointer already
            // inside is not warped every frame.
            if (!Mathf.Approximately(oClamped.x, oPosition.x) || !Mathf.Approximately(oClamped.y, oPosition.y)) {
                oMouse.WarpCursorPosition(oClamped);
                mseSource = UWPointer.SourceEnum.ClassicWarp;
            }
        }
        return oClamped;
    }

    static readonly UWFocusClick msOFocusClick = new UWFocusClick();
    static SourceEnum mseSource = SourceEnum.Mouse;
    /// <summary>
    /// Which code last moved the captured pointer.
    /// </summary>
    public enum SourceEnum { Mouse, Pad, ClassicWarp }

    internal static Texture2D Picture { get { return msOPicture; } }
    internal static Vector2 Hotspot { get { return msOHotspot; } }

    /// <summary>
    /// Whether the pointer's picture is drawn by the game: captured, shown, not look-locked, and a picture set.
    /// </summary>
    internal static bool IsDrawn {
        get { return msOMotion.IsCaptured && msbShown && !msbLookLocked && msOPicture != null; }
    }

    static Texture2D msOPicture;
    static Vector2 msOHotspot;

    /// <summary>
    /// Sets the pointer's picture; while the pointer is free it is handed to the system cursor too.
    /// </summary>
    public static void SetPicture(Texture2D pOPicture, Vector2 pOHotspot) {
        msOPicture = pOPicture;
        msOHotspot = pOHotspot;
        // The picture goes to the system cursor only while the pointer is free and the system
        // arrow is not wanted.
        if (!msOMotion.IsCaptured && pOPicture != null && !fSystemArrow) {
            fHandToSystem(pOPicture, pOHotspot);
        }
    }

    /// <summary>
    /// The one place the picture is handed to the system cursor, so the exit paths can read what they
    /// last wrote.
    /// </summary>
    static void fHandToSystem(Texture2D pOPicture, Vector2 pOHotspot) {
        Cursor.SetCursor(pOPicture, pOHotspot, PointerCursorMode);
        msOHanded = pOPicture;
    }

    /// <summary>
    /// Forgets a picture that is about to be thrown away, withdrawing it from the system cursor if it was handed there.
    /// </summary>
    public static void ReleasePicture(Texture2D pOPicture) {
        // The casts compare references rather than using Unity's overloaded equality, so a picture
        // that is already destroyed still matches what was stored and is withdrawn.
        if ((object)pOPicture == null) {
            return;
        }
        if ((object)msOHanded == pOPicture) {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            msOHanded = null;
        }
        if ((object)msOPicture == pOPicture) {
            msOPicture = null;
        }
    }
    static Texture2D msOHanded;
    /// <summary>
    /// Whether the system arrow has been restored, so it is written once per entry rather than every frame.
    /// </summary>
    static bool msbArrowWritten;
    /// <summary>
    /// Whether the last release came from losing focus, and where the pointer was then.
    /// </summary>
    static bool msbLostToFocus;
    static Vector2 msOKeptAtFocus;
    /// <summary>
    /// What Cursor.lockState and Cursor.visible were last written to, so they are only written on a change.
    /// </summary>
    static bool msbWritten;
    static bool msbWrittenVisible;
    static CursorLockMode meWrittenLock;

    static Mouse msOSystemMouse;
    static Mouse msOPadMouse;
    static bool msbLookLocked;
    static bool msbShown = true;

    /// <summary>
    /// Whether the operating system's own arrow is wanted: the second game with no game screen, no menu
    /// pointer and no cut-scene playing.
    /// </summary>
    static bool fSystemArrow {
        get {
            return UWSettings.Game != null && UWSettings.Game.Game == UWGame.UW2
                && UWGameScreenUw2.Current == null && !UWMenuPointerUw2.IsActive && !fCutscenePlaying;
        }
    }

    static bool fCutscenePlaying {
        get { return UWScene.IntroPlayer != null && UWScene.IntroPlayer.IsPlaying; }
    }

    static CursorMode PointerCursorMode { get { return CursorMode.ForceSoftware; } }

    static void fApply() {
        bool bWanted = fWantsCapture();
        if (bWanted && !msOMotion.IsCaptured) {
            fCapture();
        } else if (!bWanted && msOMotion.IsCaptured) {
            fRelease();
        }
        // A release that did not come from focus loss forgets the kept spot, so the next capture
        // starts from the system mouse.
        if (!bWanted && msbFocused) {
            msbLostToFocus = false;
        }
        fWriteCursor();
    }

    /// <summary>
    /// Whether the pointer should be captured: the window has focus, and either mouse-look holds it or a
    /// world is loaded with no menu or panel open.
    /// </summary>
    static bool fWantsCapture() {
        // Without focus or a control scheme the pointer is never captured.
        if (!msbFocused || UWControlScheme.Shared == null) {
            return false;
        }
        if (msbLookLocked) {
            return true;
        }
        UWLevelLoader oLoader = UWScene.LevelLoader;
        UWGameUI oGameUi = UWScene.GameUi;
        // The second game's world skips the level loader checks below.
        if (UWGameRun.IsSecondGameWorld) {
            if (UWControlScheme.Shared.Current == UWControlScheme.SchemeEnum.Modern
                || UWGameScreenUw2.IsClassicActive) {
                return !UWSetupMenu.HasOpenPanel && !UWSetupMenu.IsEffectsScreenOpen;
            }
            return false;
        }
        if (oLoader == null || !oLoader.HasWorld || oGameUi == null) {
            return false;
        }
        return !UWScreenUi.IsScreenMenuOpen
            && !UWModernUi.IsMenuOpen
            && !oGameUi.Classic.IsOptionsOpen
            && !UWSetupMenu.HasOpenPanel
            && !UWSetupMenu.IsEffectsScreenOpen;
    }

    static void fCapture() {
        // After a release caused by focus loss, capture resumes at the kept spot rather than at
        // the system mouse's position.
        if (msbLostToFocus) {
            msbLostToFocus = false;
            msOMotion.Capture(msOKeptAtFocus.x, msOKeptAtFocus.y, Screen.width, Screen.height);
        } else {
            Vector2 oSystem = Position;
            msOMotion.Capture(oSystem.x, oSystem.y, Screen.width, Screen.height);
            mseSource = UWPointer.SourceEnum.Mouse;
        }
        if (msbLookLocked) {
            fPlaceInMiddle();
        }
    }

    static void fRelease() {
        bool bWasFocused = msbFocused;
        // The spot is kept so that regaining focus resumes there instead of wherever the system
        // mouse wandered meanwhile.
        msOKeptAtFocus = new Vector2(msOMotion.X, msOMotion.Y);
        msOMotion.Release(bWasFocused);
        msbLostToFocus = !msbFocused;
        // The lock is written off before the hand-back warp below.
        fWriteCursor();
        // a released pointer is handed back to the system mouse where the game left it
        Mouse oMouse = fSystemMouse();
        Vector2 oHandBack = new Vector2(msOMotion.X, msOMotion.Y);
        // The system cursor is warped only if the window still had focus.
        if (bWasFocused && oMouse != null) {
            oMouse.WarpCursorPosition(oHandBack);
        }
        if (msbPadPlaced) {
            msOPadPosition = oHandBack;
        }
        if (msOPicture != null && !fSystemArrow) {
            fHandToSystem(msOPicture, msOHotspot);
        }
    }

    static void fWriteCursor() {
        bool bCaptured = msOMotion.IsCaptured;
        CursorLockMode eLock = bCaptured ? CursorLockMode.Locked : CursorLockMode.None;
        // The cursor is visible only when free, and then only if the pointer is shown or the
        // system arrow is wanted.
        bool bVisible = !bCaptured && (msbShown || fSystemArrow);
        if (fSystemArrow) {
            // The system arrow is written once per entry into that state; leaving the state clears
            // the flag.
            if (!msbArrowWritten) {
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                msOHanded = null;
                msbArrowWritten = true;
            }
        } else {
            msbArrowWritten = false;
        }
        // The first write always happens; after that, only a change is written.
        if (!msbWritten || meWrittenLock != eLock) {
            Cursor.lockState = eLock;
        }
        if (!msbWritten || msbWrittenVisible != bVisible) {
            Cursor.visible = bVisible;
        }
        msbWritten = true;
        meWrittenLock = eLock;
        msbWrittenVisible = bVisible;
    }

    /// <summary>
    /// Writes the cursor visible and then hidden again, unless it was last written visible.
    /// </summary>
    public static void ReassertHidden() {
        // The toggle makes the platform apply hidden again. The written state is not touched,
        // since the end value is hidden either way.
        if (msbWritten && msbWrittenVisible) {
            return;
        }
        Cursor.visible = true;
        Cursor.visible = false;
    }

    static void fPlaceInMiddle() {
        msOMotion.Place(Screen.width * 0.5f, Screen.height * 0.5f, Screen.width, Screen.height);
    }

    /// <summary>
    /// The area ClampTo last asked for.
    /// </summary>
    static Rect msOClamp;
    /// <summary>
    /// Which frame ClampTo was last called; the captured pointer's clamp holds only for that frame and the next.
    /// </summary>
    static int msiClampFrame = -10;
    static bool msbFocused = true;

    /// <summary>
    /// Handlers are removed before being added, so a repeated Start does not subscribe twice.
    /// </summary>
    internal static void Start() {
        msbFocused = Application.isFocused;
        Application.focusChanged -= fOnFocus;
        Application.focusChanged += fOnFocus;
        InputSystem.onEvent -= fOnEvent;
        InputSystem.onEvent += fOnEvent;
        // The current system mouse is recorded before the pad mouse exists and can take
        // Mouse.current.
        fSystemMouse();
        // A pad mouse that is already registered under this name is reused rather than added
        // again.
        msOPadMouse = InputSystem.GetDevice(PadMouseName) as Mouse;
        if (msOPadMouse == null) {
            try {
                msOPadMouse = InputSystem.AddDevice<Mouse>(PadMouseName);
            } catch (Exception oException) {
                // If adding the pad mouse fails, it stays null and every pad button or wheel call
                // does nothing.
                Debug.LogWarning("UWPointer: no mouse for the gamepad's pointer ("
                    + oException.GetType().Name + ": " + oException.Message + ").");
            }
        }
        fRestoreCurrentMouse();
        // While captured the system cursor is hidden, so the game draws the picture itself.
        UWPointerPicture.Ensure();
    }

    internal static void Stop() {
        Application.focusChanged -= fOnFocus;
        InputSystem.onEvent -= fOnEvent;
        if (msOPadMouse != null && msOPadMouse.added) {
            InputSystem.RemoveDevice(msOPadMouse);
        }
        msOPadMouse = null;
        // Button bits are cleared so that a later pad mouse does not start with buttons held.
        msuPadButtons = 0;
    }

    internal static void Tick() {
        // The focus click is updated first, before this frame's capture decision.
        msOFocusClick.Tick(Time.realtimeSinceStartupAsDouble);
        // The system mouse is made current again before anything reads it this frame.
        fRestoreCurrentMouse();
        fApply();
        if (!msOMotion.IsCaptured) {
            Mouse oMouse = fSystemMouse();
            if (oMouse != null) {
                Vector2 oSystem = oMouse.position.ReadValue();
                msOMotion.FollowSystem(oSystem.x, oSystem.y);
            }
            // A free pointer keeps the motion in step with the system mouse, so a later capture or
            // a pad move starts from where the mouse really is.
            return;
        }
        if (msbLookLocked) {
            fPlaceInMiddle();
            return;
        }
        Vector2 oDelta = Delta;
        if (oDelta.x != 0 || oDelta.y != 0) {
            msOMotion.Move(oDelta.x, oDelta.y, UWUserSettings.PointerSpeed, Screen.width, Screen.height);
            mseSource = UWPointer.SourceEnum.Mouse;
        } else {
            // Placing at the current spot re-applies the screen bounds with no movement, so a
            // shrunk window still pulls the pointer inside.
            msOMotion.Place(msOMotion.X, msOMotion.Y, Screen.width, Screen.height);
        }
        fApplyClamp();
    }

    static void fApplyClamp() {
        // The area from ClampTo holds for its own frame and the next one only. For example, a call
        // on frame 100 clamps on frames 100 and 101 but not on 102. The start value of -10 keeps
        // any clamp off before the first call.
        if (Time.frameCount - msiClampFrame > 1) {
            return;
        }
        if (msOMotion.Clamp(msOClamp.xMin, msOClamp.yMin, msOClamp.xMax, msOClamp.yMax)) {
            mseSource = UWPointer.SourceEnum.ClassicWarp;
        }
    }

    /// <summary>
    /// Makes a system mouse current again when the pad's mouse has become Mouse.current.
    /// </summary>
    static void fRestoreCurrentMouse() {
        if (msOPadMouse == null || Mouse.current != msOPadMouse) {
            return;
        }
        // If the remembered mouse is gone, the first other mouse in the device list is used. With
        // none, Mouse.current stays the pad mouse.
        if (msOSystemMouse == null || !msOSystemMouse.added) {
            msOSystemMouse = null;
            foreach (InputDevice oDevice in InputSystem.devices) {
                if (oDevice is Mouse oMouse && oMouse != msOPadMouse) {
                    msOSystemMouse = oMouse;
                    break;
                }
            }
        }
        if (msOSystemMouse != null) {
            msOSystemMouse.MakeCurrent();
        }
    }

    static void fOnFocus(bool pbFocused) {
        msbFocused = pbFocused;
        // The click that regains focus is watched only when focus brings capture back; otherwise
        // it reaches the game as usual.
        if (pbFocused && fWantsCapture()) {
            msOFocusClick.FocusGained();
        } else {
            msOFocusClick.FocusLost();
        }
        fApply();
    }

    /// <summary>
    /// Clears the buttons of a system mouse event that the focus click swallows.
    /// </summary>
    static void fOnEvent(InputEventPtr pOEvent, InputDevice pODevice) {
        // Only system mice are filtered; the pad mouse's own queued clicks always pass.
        if (!msOFocusClick.IsWatching || !(pODevice is Mouse oMouse) || oMouse == msOPadMouse) {
            return;
        }
        // Only state and delta-state events carry button values that can be read or overwritten.
        if (!pOEvent.IsA<StateEvent>() && !pOEvent.IsA<DeltaStateEvent>()) {
            return;
        }
        try {
            bool bDown = fDownIn(oMouse.leftButton, pOEvent) || fDownIn(oMouse.rightButton, pOEvent) || fDownIn(oMouse.middleButton, pOEvent);
            if (!msOFocusClick.Swallows(bDown, Time.realtimeSinceStartupAsDouble)) {
                return;
            }
            // The buttons are zeroed inside the event itself, so the Input System never records
            // the press. Position and delta in the same event are left as they are.
            oMouse.leftButton.WriteValueIntoEvent(0f, pOEvent);
            oMouse.rightButton.WriteValueIntoEvent(0f, pOEvent);
            oMouse.middleButton.WriteValueIntoEvent(0f, pOEvent);
        } catch (Exception) {
        }
    }

    static bool fDownIn(ButtonControl pOButton, InputEventPtr pOEvent) {
        float fValue;
        // A button counts as down at half its range or more.
        return pOButton.ReadValueFromEvent(pOEvent, out fValue) && fValue >= 0.5f;
    }

}
