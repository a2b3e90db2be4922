// The engine's stand-in: input devices, controls and actions.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        readonly TValue[] maItems;

        public ReadOnlyArray(TValue[] array) { maItems = array ?? new TValue[0]; }

        public int Count => maItems?.Length ?? 0;
        public TValue this[int index] => maItems[index];
        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(maItems ?? new TValue[0])).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>Keyboard keys, numbered as the input system numbers them.</summary>
    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public enum InputDeviceChange { Added = 0, Removed = 1 }
    public enum InputActionType { Value = 0, Button = 1, PassThrough = 2 }

    /// <summary>One control of a device: a button, an axis or a two-axis value.</summary>
    public abstract class InputControl
    {
        internal string msName;
        internal InputDevice mODevice;
        internal InputControl mOParent;

        public string name => msName;
        public InputDevice device => mODevice;
        internal string path => mOParent == null ? "/" + msName : mOParent.path + "/" + msName;
        public abstract float magnitude { get; }

        internal virtual IEnumerable<InputControl> fChildren() { yield break; }

        /// <summary>The value of the last frame becomes the previous one.</summary>
        internal virtual void fNextFrame() { }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
    }

    public abstract class InputDevice : InputControl
    {
        internal bool mbAdded;
        internal readonly List<InputControl> mOControls = new List<InputControl>();

        protected InputDevice() { mODevice = this; }

        public bool added => mbAdded;
        public override float magnitude => 0f;

        internal T fControl<T>(T pOControl, string psName, InputControl pOParent = null) where T : InputControl
        {
            pOControl.msName = psName;
            pOControl.mODevice = this;
            pOControl.mOParent = pOParent ?? this;
            mOControls.Add(pOControl);
            foreach (InputControl lOChild in pOControl.fChildren())
            {
                lOChild.mODevice = this;
                lOChild.mOParent = pOControl;
                mOControls.Add(lOChild);
            }
            return pOControl;
        }

        internal override void fNextFrame()
        {
            foreach (InputControl lO in mOControls) lO.fNextFrame();
        }

        internal InputControl fFind(string psPath)
        {
            string lsPath = psPath.Trim('/');
            foreach (InputControl lO in mOControls)
            {
                string lsOwn = lO.path.Substring(msName.Length + 2);
                if (string.Equals(lsOwn, lsPath, StringComparison.OrdinalIgnoreCase)) return lO;
            }
            return null;
        }

        public virtual void MakeCurrent() { }
    }

    public sealed class Keyboard : InputDevice
    {
        static Keyboard msOCurrent;
        readonly KeyControl[] maKeys;

        public static Keyboard current
        {
            // Reading this creates the stub's keyboard and mouse on first use. The input system
            // instead adds devices as the platform reports them, and reading current never creates
            // one.
            get { InputSystem.fEnsure(); return msOCurrent; }
        }

        public event Action<char> onTextInput;

        internal Keyboard()
        {
            msName = "Keyboard";
            Array laValues = Enum.GetValues(typeof(Key));
            maKeys = new KeyControl[laValues.Length];
            foreach (Key leKey in laValues)
            {
                if (leKey == Key.None) continue;
                maKeys[(int)leKey] = fControl(new KeyControl { mkKey = leKey }, fKeyName(leKey));
            }
            anyKey = fControl(new ButtonControl(), "anyKey");
            shiftKey = fControl(new ButtonControl(), "shift");
            ctrlKey = fControl(new ButtonControl(), "ctrl");
            altKey = fControl(new ButtonControl(), "alt");
        }

        internal static string fKeyName(Key peKey)
        {
            string lsName = peKey.ToString();
            if (lsName.StartsWith("Digit", StringComparison.Ordinal)) return lsName.Substring(5);
            return char.ToLowerInvariant(lsName[0]) + lsName.Substring(1);
        }

        public override void MakeCurrent() { msOCurrent = this; }

        public KeyControl this[Key key] => maKeys[(int)key];
        public ReadOnlyArray<KeyControl> allKeys
        {
            get
            {
                List<KeyControl> lO = new List<KeyControl>();
                foreach (KeyControl lOKey in maKeys) if (lOKey != null) lO.Add(lOKey);
                return new ReadOnlyArray<KeyControl>(lO.ToArray());
            }
        }

        public ButtonControl anyKey { get; }
        public ButtonControl shiftKey { get; }
        public ButtonControl ctrlKey { get; }
        public ButtonControl altKey { get; }

        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl digit4Key => this[Key.Digit4];
        public KeyControl tabKey => this[Key.Tab];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl backspaceKey => this[Key.Backspace];
        public KeyControl deleteKey => this[Key.Delete];
        public KeyControl insertKey => this[Key.Insert];
        public KeyControl homeKey => this[Key.Home];
        public KeyControl endKey => this[Key.End];
        public KeyControl pageUpKey => this[Key.PageUp];
        public KeyControl pageDownKey => this[Key.PageDown];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter];
        public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl f6Key => this[Key.F6];
        public KeyControl f10Key => this[Key.F10];
        public KeyControl fKey => this[Key.F];
        public KeyControl jKey => this[Key.J];
        public KeyControl nKey => this[Key.N];
        public KeyControl oKey => this[Key.O];
        public KeyControl vKey => this[Key.V];
        public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y];

        /// <summary>There is no input method editor.</summary>
        public void SetIMEEnabled(bool enabled) { }

        internal void fKeys(HashSet<Key> pOHeld)
        {
            bool lbAny = false;
            foreach (KeyControl lO in maKeys)
            {
                if (lO == null) continue;
                lO.fSet(pOHeld.Contains(lO.mkKey));
                lbAny |= lO.isPressed;
            }
            anyKey.fSet(lbAny);
            shiftKey.fSet(this[Key.LeftShift].isPressed || this[Key.RightShift].isPressed);
            ctrlKey.fSet(this[Key.LeftCtrl].isPressed || this[Key.RightCtrl].isPressed);
            altKey.fSet(this[Key.LeftAlt].isPressed || this[Key.RightAlt].isPressed);
        }

        internal void fText(char pc) { onTextInput?.Invoke(pc); }
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Vector2Control delta { get; }

        internal Pointer()
        {
            position = fControl(new Vector2Control(), "position");
            delta = fControl(new Vector2Control(), "delta");
        }

        /// <summary>The motion is counted afresh each frame.</summary>
        internal override void fNextFrame()
        {
            base.fNextFrame();
            delta.fSet(Vector2.zero);
        }
    }

    public sealed class Mouse : Pointer
    {
        static Mouse msOCurrent;

        public static Mouse current
        {
            get { InputSystem.fEnsure(); return msOCurrent; }
        }

        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }

        internal Mouse()
        {
            msName = "Mouse";
            leftButton = fControl(new ButtonControl(), "leftButton");
            rightButton = fControl(new ButtonControl(), "rightButton");
            middleButton = fControl(new ButtonControl(), "middleButton");
            scroll = fControl(new Vector2Control(), "scroll");
        }

        public override void MakeCurrent() { msOCurrent = this; }
        internal static void fForget(Mouse pO) { if (msOCurrent == pO) msOCurrent = null; }

        internal override void fNextFrame()
        {
            base.fNextFrame();
            scroll.fSet(Vector2.zero);
        }

        /// <summary>Moves the pointer without a delta.</summary>
        public void WarpCursorPosition(Vector2 position)
        {
            this.position.fSet(position);
            if (this == InputSystem.msOSystemMouse) InputSystem.msOMouseAt = position;
        }

        internal void fApply(MouseState pOState, bool pbMoves)
        {
            Vector2 lOOld = position.ReadValue();
            if (pbMoves)
            {
                position.fSet(pOState.position);
                delta.fSet(delta.ReadValue() + pOState.position - lOOld);
            }
            scroll.fSet(scroll.ReadValue() + pOState.scroll);
            leftButton.fSet((pOState.buttons & 1) != 0);
            rightButton.fSet((pOState.buttons & 2) != 0);
            middleButton.fSet((pOState.buttons & 4) != 0);
        }
    }

    public sealed class Gamepad : InputDevice
    {
        static Gamepad msOCurrent;

        public static Gamepad current => msOCurrent;

        public ButtonControl buttonEast { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl buttonNorth { get; }
        public ButtonControl startButton { get; }
        public DpadControl dpad { get; }
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }

        internal Gamepad()
        {
            msName = "Gamepad";
            buttonEast = fControl(new ButtonControl(), "buttonEast");
            buttonSouth = fControl(new ButtonControl(), "buttonSouth");
            buttonWest = fControl(new ButtonControl(), "buttonWest");
            buttonNorth = fControl(new ButtonControl(), "buttonNorth");
            startButton = fControl(new ButtonControl(), "start");
            // The other controls a binding path can name.
            foreach (string lsName in new[] { "leftShoulder", "rightShoulder",
                "leftTrigger", "rightTrigger", "leftStickPress", "rightStickPress", "select" })
                fControl(new ButtonControl(), lsName);
            dpad = fControl(new DpadControl(), "dpad");
            leftStick = fControl(new StickControl(), "leftStick");
            rightStick = fControl(new StickControl(), "rightStick");
        }

        public override void MakeCurrent() { msOCurrent = this; }
        internal static void fForget(Gamepad pO) { if (msOCurrent == pO) msOCurrent = null; }
    }

    public static class InputSystem
    {
        static bool msbReady;
        static readonly List<InputDevice> msODevices = new List<InputDevice>();
        static readonly List<(InputDevice Device, object State)> msOQueued = new List<(InputDevice, object)>();
        internal static Keyboard msOKeyboard;
        internal static Mouse msOSystemMouse;

        // What the player set, applied at the start of the next frame.
        internal static readonly HashSet<Key> msOHeldKeys = new HashSet<Key>();
        internal static Vector2 msOMouseAt;
        internal static ushort msuMouseButtons;
        internal static Vector2 msOScroll;
        internal static readonly Queue<char> msOTyped = new Queue<char>();

        public static event Action<InputEventPtr, InputDevice> onEvent;
        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        internal static void fEnsure()
        {
            if (msbReady) return;
            msbReady = true;
            msOKeyboard = new Keyboard();
            msOSystemMouse = new Mouse();
            fAdd(msOKeyboard);
            fAdd(msOSystemMouse);
            msOMouseAt = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            msOSystemMouse.position.fSet(msOMouseAt);
        }

        static void fAdd(InputDevice pO)
        {
            pO.mbAdded = true;
            msODevices.Add(pO);
            pO.MakeCurrent();
            onDeviceChange?.Invoke(pO, InputDeviceChange.Added);
        }

        public static ReadOnlyArray<InputDevice> devices
        {
            get { fEnsure(); return new ReadOnlyArray<InputDevice>(msODevices.ToArray()); }
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice
        {
            fEnsure();
            TDevice lO = (TDevice)Activator.CreateInstance(typeof(TDevice), true);
            if (!string.IsNullOrEmpty(name)) lO.msName = name;
            fAdd(lO);
            return lO;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null || !msODevices.Remove(device)) return;
            device.mbAdded = false;
            if (device is Mouse lOMouse)
            {
                Mouse.fForget(lOMouse);
                foreach (InputDevice lO in msODevices) if (lO is Mouse lOOther) { lOOther.MakeCurrent(); break; }
            }
            if (device is Gamepad lOPad) Gamepad.fForget(lOPad);
            onDeviceChange?.Invoke(device, InputDeviceChange.Removed);
        }

        public static InputDevice GetDevice(string nameOrLayout)
        {
            fEnsure();
            foreach (InputDevice lO in msODevices)
                if (string.Equals(lO.name, nameOrLayout, StringComparison.OrdinalIgnoreCase)) return lO;
            foreach (InputDevice lO in msODevices)
                if (string.Equals(lO.GetType().Name, nameOrLayout, StringComparison.OrdinalIgnoreCase)) return lO;
            return null;
        }

        /// <summary>A control by path, such as "&lt;Keyboard&gt;/space" or "&lt;Mouse&gt;/leftButton".</summary>
        public static InputControl FindControl(string path)
        {
            fEnsure();
            if (string.IsNullOrEmpty(path)) return null;
            string lsDevice, lsRest;
            if (path.StartsWith("<", StringComparison.Ordinal))
            {
                int liClose = path.IndexOf('>');
                if (liClose < 0) return null;
                lsDevice = path.Substring(1, liClose - 1);
                lsRest = path.Substring(liClose + 1);
            }
            else
            {
                string lsTrimmed = path.TrimStart('/');
                int liSlash = lsTrimmed.IndexOf('/');
                if (liSlash < 0) return null;
                lsDevice = lsTrimmed.Substring(0, liSlash);
                lsRest = lsTrimmed.Substring(liSlash);
            }
            foreach (InputDevice lO in msODevices)
            {
                bool lbMatch = string.Equals(lO.name, lsDevice, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(lsDevice, "Pointer", StringComparison.OrdinalIgnoreCase) && lO is Pointer;
                for (Type lT = lO.GetType(); !lbMatch && lT != null && lT != typeof(object); lT = lT.BaseType)
                    lbMatch = string.Equals(lT.Name, lsDevice, StringComparison.OrdinalIgnoreCase);
                if (!lbMatch) continue;
                InputControl lOControl = lO.fFind(lsRest);
                if (lOControl != null) return lOControl;
            }
            return null;
        }

        /// <summary>The state reaches the device at the start of the next frame.</summary>
        public static void QueueStateEvent<TState>(InputDevice device, TState state, double time = -1) where TState : struct
        {
            // The time argument is ignored, unlike the input system, which stamps the event with
            // it. In this stub, only a MouseState queued for a Mouse changes the device when the
            // next frame applies it. Any other state still reaches onEvent but leaves the device's
            // controls as they were, whereas the input system writes every queued state into the
            // device.
            if (device == null || !device.added) return;
            msOQueued.Add((device, state));
        }

        /// <summary>Called by the frame: the last frame's values become the previous ones, then the player's and the queued states arrive.</summary>
        internal static void fUpdate()
        {
            fEnsure();
            foreach (InputDevice lO in msODevices) lO.fNextFrame();
            msOKeyboard.fKeys(msOHeldKeys);
            MouseState lOSystem = new MouseState { position = msOMouseAt, buttons = msuMouseButtons, scroll = msOScroll };
            msOScroll = Vector2.zero;
            bool lbMouseChanged = lOSystem.position != msOSystemMouse.position.ReadValue() || lOSystem.scroll != Vector2.zero
                || msuMouseButtons != fButtons(msOSystemMouse);
            if (lbMouseChanged)
            {
                InputEventPtr lOEvent = new InputEventPtr(new InputEventPtr.Event { State = lOSystem });
                onEvent?.Invoke(lOEvent, msOSystemMouse);
                msOSystemMouse.fApply((MouseState)lOEvent.mOEvent.State, true);
                msOSystemMouse.MakeCurrent();
            }
            List<(InputDevice Device, object State)> lOQueued = new List<(InputDevice, object)>(msOQueued);
            msOQueued.Clear();
            foreach ((InputDevice lODevice, object lOState) in lOQueued)
            {
                if (!lODevice.added) continue;
                InputEventPtr lOEvent = new InputEventPtr(new InputEventPtr.Event { State = lOState });
                onEvent?.Invoke(lOEvent, lODevice);
                if (lODevice is Mouse lOMouse && lOEvent.mOEvent.State is MouseState lOMouseState)
                {
                    lOMouse.fApply(lOMouseState, true);
                    lOMouse.MakeCurrent();
                }
            }
            while (msOTyped.Count > 0) msOKeyboard.fText(msOTyped.Dequeue());
        }

        static ushort fButtons(Mouse pO) =>
            (ushort)((pO.leftButton.isPressed ? 1 : 0) | (pO.rightButton.isPressed ? 2 : 0) | (pO.middleButton.isPressed ? 4 : 0));
    }

    public struct InputBinding
    {
        public string name;
        public string path;
        public string overridePath;
        public bool isComposite;
        public bool isPartOfComposite;

        public string effectivePath => overridePath ?? path;
    }

    /// <summary>An action that follows the controls its bindings name; off until enabled.</summary>
    public sealed class InputAction
    {
        readonly List<InputBinding> mOBindings = new List<InputBinding>();
        bool mbEnabled;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null)
        {
            // The name and type arguments are ignored. The input system keeps the name on the
            // action, and the type decides how the action is processed; this stub treats every
            // type alike.
            if (!string.IsNullOrEmpty(binding)) AddBinding(binding);
        }

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(mOBindings.ToArray());

        public void Enable() { mbEnabled = true; }
        public void Disable() { mbEnabled = false; }

        /// <summary>Adds a binding to one control's path.</summary>
        public void AddBinding(string path) { mOBindings.Add(new InputBinding { path = path }); }

        internal void fOverride(int piIndex, string psPath)
        {
            if (piIndex < 0 || piIndex >= mOBindings.Count) return;
            InputBinding lO = mOBindings[piIndex];
            lO.overridePath = psPath;
            mOBindings[piIndex] = lO;
        }

        /// <summary>Adds a composite ("2DVector", "1DAxis", "OneModifier"); its parts follow with With.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            mOBindings.Add(new InputBinding { path = composite, name = composite, isComposite = true });
            return new CompositeSyntax(this);
        }

        public readonly struct CompositeSyntax
        {
            readonly InputAction mOAction;

            internal CompositeSyntax(InputAction pOAction) { mOAction = pOAction; }

            public CompositeSyntax With(string name, string binding)
            {
                mOAction.mOBindings.Add(new InputBinding { name = name, path = binding, isPartOfComposite = true });
                return this;
            }
        }

        /// <summary>The groups of controls: a plain binding alone, a composite with its named parts.</summary>
        List<(string Composite, List<(string Part, InputControl Control)> Parts)> fGroups()
        {
            var lOGroups = new List<(string, List<(string, InputControl)>)>();
            foreach (InputBinding lO in mOBindings)
            {
                if (lO.isComposite)
                {
                    lOGroups.Add((lO.path ?? string.Empty, new List<(string, InputControl)>()));
                    continue;
                }
                InputControl lOControl = InputSystem.FindControl(lO.effectivePath);
                if (lO.isPartOfComposite && lOGroups.Count > 0 && lOGroups[lOGroups.Count - 1].Item1.Length > 0)
                {
                    lOGroups[lOGroups.Count - 1].Item2.Add(((lO.name ?? string.Empty).ToLowerInvariant(), lOControl));
                    continue;
                }
                lOGroups.Add((string.Empty, new List<(string, InputControl)> { (string.Empty, lOControl) }));
            }
            return lOGroups;
        }

        static float fValue(InputControl pO, bool pbPrevious)
        {
            if (pO is ButtonControl lOButton) return pbPrevious ? (lOButton.mbPrevious ? 1f : 0f) : lOButton.ReadValue();
            if (pO is AxisControl lOAxis) return lOAxis.ReadValue();
            return pO?.magnitude ?? 0f;
        }

        static Vector2 fVector(List<(string Part, InputControl Control)> pOParts, bool pbPrevious)
        {
            float up = 0f, down = 0f, left = 0f, right = 0f;
            foreach ((string lsPart, InputControl lOControl) in pOParts)
            {
                float lf = fValue(lOControl, pbPrevious);
                switch (lsPart)
                {
                    case "up": up = Math.Max(up, lf); break;
                    case "down": down = Math.Max(down, lf); break;
                    case "left": case "negative": left = Math.Max(left, lf); break;
                    case "right": case "positive": right = Math.Max(right, lf); break;
                }
            }
            return new Vector2(right - left, up - down);
        }

        /// <summary>How far each group is actuated, and by which control.</summary>
        float fActuation(bool pbPrevious, out InputControl pOControl, out Vector2 pOVector)
        {
            pOControl = null;
            pOVector = Vector2.zero;
            float lfBest = 0f;
            foreach ((string lsComposite, List<(string Part, InputControl Control)> lOParts) in fGroups())
            {
                float lf;
                InputControl lOControl = null;
                Vector2 lOVector = Vector2.zero;
                string lsKind = lsComposite.ToLowerInvariant();
                if (lsKind.Length == 0)
                {
                    lOControl = lOParts[0].Control;
                    if (lOControl is Vector2Control lOStick) lOVector = lOStick.ReadValue();
                    lf = lOControl is Vector2Control ? lOVector.magnitude : fValue(lOControl, pbPrevious);
                }
                else if (lsKind.Contains("modifier"))
                {
                    // Every modifier held, then the binding's value.
                    bool lbHeld = true;
                    lf = 0f;
                    foreach ((string lsPart, InputControl lOPart) in lOParts)
                    {
                        if (lsPart.StartsWith("modifier", StringComparison.Ordinal)) lbHeld &= fValue(lOPart, pbPrevious) >= 0.5f;
                        else { lf = fValue(lOPart, pbPrevious); lOControl = lOPart; }
                    }
                    if (!lbHeld) lf = 0f;
                }
                else
                {
                    lOVector = fVector(lOParts, pbPrevious);
                    lf = lOVector.magnitude;
                    foreach ((string _, InputControl lOPart) in lOParts)
                        if (fValue(lOPart, pbPrevious) > 0f) { lOControl = lOPart; break; }
                }
                if (lf > lfBest)
                {
                    lfBest = lf;
                    pOControl = lOControl;
                    pOVector = lsKind.Length == 0 && !(lOControl is Vector2Control) ? new Vector2(lf, 0f) : lOVector;
                }
            }
            return lfBest;
        }

        /// <summary>Binds the binding to another control's path for now; the binding's own path is kept.</summary>
        public void ApplyBindingOverride(int bindingIndex, string path)
        {
            InputBinding lO = mOBindings[bindingIndex];
            lO.overridePath = path;
            mOBindings[bindingIndex] = lO;
        }

        public void RemoveBindingOverride(int bindingIndex) { ApplyBindingOverride(bindingIndex, null); }

        public bool IsPressed() => mbEnabled && fActuation(false, out _, out _) >= 0.5f;
        /// <summary>No interactions are modelled: an action goes through when it is pressed.</summary>
        public bool WasPerformedThisFrame() => WasPressedThisFrame();
        public bool WasPressedThisFrame() => mbEnabled && fActuation(false, out _, out _) >= 0.5f && fActuation(true, out _, out _) < 0.5f;
        public bool WasReleasedThisFrame() => mbEnabled && fActuation(false, out _, out _) < 0.5f && fActuation(true, out _, out _) >= 0.5f;

        public InputControl activeControl
        {
            get
            {
                if (!mbEnabled) return null;
                return fActuation(false, out InputControl lOControl, out _) > 0f ? lOControl : null;
            }
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // Any value type other than Vector2 or float gives default here. The input system
            // throws when asked for a type the bound control cannot supply.
            if (!mbEnabled) return default;
            float lf = fActuation(false, out _, out Vector2 lOVector);
            object lOValue;
            if (typeof(TValue) == typeof(Vector2)) lOValue = lOVector;
            else if (typeof(TValue) == typeof(float)) lOValue = Math.Abs(lOVector.y) > Math.Abs(lOVector.x) ? lOVector.y : (lOVector.x != 0f ? lOVector.x : lf);
            else return default;
            return (TValue)lOValue;
        }
    }

    public static class InputActionRebindingExtensions
    {
        /// <summary>The binding follows another path until the override is removed.</summary>
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path) { action.fOverride(bindingIndex, path); }
        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) { action.fOverride(bindingIndex, null); }
    }

    public static class InputControlPath
    {
        [Flags]
        public enum HumanReadableStringOptions { None = 0, OmitDevice = 2, UseShortNames = 4 }

        /// <summary>The control's name in words: "W", "Space", "Left Button" (short: "LMB").</summary>
        public static string ToHumanReadableString(string path, HumanReadableStringOptions options = HumanReadableStringOptions.None)
        {
            // The device part of the path is always dropped, and only UseShortNames is honoured.
            // With OmitDevice unset, the input system would name the device too, as in "Space
            // [Keyboard]".
            if (string.IsNullOrEmpty(path)) return string.Empty;
            int liSlash = path.LastIndexOf('/');
            string lsControl = liSlash >= 0 ? path.Substring(liSlash + 1) : path;
            if (lsControl.Length == 0) return string.Empty;
            bool lbShort = (options & HumanReadableStringOptions.UseShortNames) != 0;
            if (lbShort)
            {
                switch (lsControl.ToLowerInvariant())
                {
                    case "leftbutton": return "LMB";
                    case "rightbutton": return "RMB";
                    case "middlebutton": return "MMB";
                }
            }
            if (lsControl.Length == 1) return lsControl.ToUpperInvariant();
            System.Text.StringBuilder lO = new System.Text.StringBuilder();
            for (int i = 0; i < lsControl.Length; i++)
            {
                char lc = lsControl[i];
                if (i == 0) { lO.Append(char.ToUpperInvariant(lc)); continue; }
                if (char.IsUpper(lc) || char.IsDigit(lc) && !char.IsDigit(lsControl[i - 1])) lO.Append(' ');
                lO.Append(lc);
            }
            return lO.ToString();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float mfValue;

        public override float ReadValue() => mfValue;
        public override float magnitude => Math.Abs(mfValue);
        internal void fSetValue(float pf) { mfValue = pf; }
    }

    public class ButtonControl : AxisControl
    {
        internal bool mbNow;
        internal bool mbPrevious;

        public bool isPressed => mbNow;
        public bool wasPressedThisFrame => mbNow && !mbPrevious;
        public bool wasReleasedThisFrame => !mbNow && mbPrevious;
        public override float ReadValue() => mbNow ? 1f : 0f;
        public override float magnitude => mbNow ? 1f : 0f;

        internal override void fNextFrame() { mbPrevious = mbNow; }
        internal void fSet(bool pb) { mbNow = pb; mfValue = pb ? 1f : 0f; }

        /// <summary>The button's value in a mouse state event.</summary>
        public bool ReadValueFromEvent(InputEventPtr inputEvent, out float value)
        {
            // Only the three mouse buttons can be read from an event here; any other button, key
            // included, gives false. The input system reads any control whose device's state the
            // event carries.
            value = 0f;
            int liBit = fMouseBit();
            if (liBit < 0 || !(inputEvent.mOEvent?.State is MouseState lOState)) return false;
            value = (lOState.buttons & (1 << liBit)) != 0 ? 1f : 0f;
            return true;
        }

        public void WriteValueIntoEvent(float value, InputEventPtr eventPtr)
        {
            int liBit = fMouseBit();
            if (liBit < 0 || !(eventPtr.mOEvent?.State is MouseState lOState)) return;
            lOState.buttons = value >= 0.5f ? (ushort)(lOState.buttons | (1 << liBit)) : (ushort)(lOState.buttons & ~(1 << liBit));
            eventPtr.mOEvent.State = lOState;
        }

        int fMouseBit()
        {
            if (!(device is Mouse lOMouse)) return -1;
            return this == lOMouse.leftButton ? 0 : this == lOMouse.rightButton ? 1 : this == lOMouse.middleButton ? 2 : -1;
        }
    }

    public sealed class KeyControl : ButtonControl
    {
        internal Key mkKey;
        public Key keyCode => mkKey;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 mOValue;

        public AxisControl x { get; } = new AxisControl { msName = "x" };
        public AxisControl y { get; } = new AxisControl { msName = "y" };

        public override Vector2 ReadValue() => mOValue;
        public override float magnitude => mOValue.magnitude;

        internal override IEnumerable<InputControl> fChildren() { yield return x; yield return y; }
        internal virtual void fSet(Vector2 pO)
        {
            mOValue = pO;
            x.fSetValue(pO.x);
            y.fSetValue(pO.y);
        }
    }

    /// <summary>
    /// Only the x and y children exist in this stub. The input system's stick also has up, down,
    /// left and right buttons, so a path such as "&lt;Gamepad&gt;/leftStick/up" finds nothing here.
    /// </summary>
    public class StickControl : Vector2Control { }

    public sealed class DpadControl : Vector2Control
    {
        public ButtonControl up { get; } = new ButtonControl { msName = "up" };
        public ButtonControl down { get; } = new ButtonControl { msName = "down" };
        public ButtonControl left { get; } = new ButtonControl { msName = "left" };
        public ButtonControl right { get; } = new ButtonControl { msName = "right" };

        internal override IEnumerable<InputControl> fChildren()
        {
            yield return x; yield return y; yield return up; yield return down; yield return left; yield return right;
        }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public enum MouseButton { Left = 0, Right = 1, Middle = 2, Forward = 3, Back = 4 }

    public struct MouseState
    {
        public Vector2 position;
        public Vector2 scroll;
        public ushort buttons;
    }

    public struct StateEvent { }
    public struct DeltaStateEvent { }

    /// <summary>An event on its way to a device; the state in it can still be changed.</summary>
    public struct InputEventPtr
    {
        internal sealed class Event
        {
            public object State;
        }

        internal readonly Event mOEvent;

        internal InputEventPtr(Event pOEvent) { mOEvent = pOEvent; }

        /// <summary>Every event the stand-in makes carries a whole state.</summary>
        public bool IsA<TOtherEvent>() where TOtherEvent : struct => typeof(TOtherEvent) == typeof(StateEvent) && mOEvent != null;
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>The module that feeds UI events; nothing reads it.</summary>
    public sealed class InputSystemUIInputModule : MonoBehaviour { }
}

namespace UnityEngine.Host
{
    using UnityEngine.InputSystem;

    /// <summary>What the player sets: the held keys, the mouse, typed text; applied at the start of the next frame.</summary>
    public static class HostInput
    {
        public static void SetKey(Key key, bool down)
        {
            InputSystem.fEnsure();
            if (down) InputSystem.msOHeldKeys.Add(key); else InputSystem.msOHeldKeys.Remove(key);
        }

        /// <summary>0 left, 1 right, 2 middle.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            InputSystem.fEnsure();
            ushort luBit = (ushort)(1 << button);
            InputSystem.msuMouseButtons = down ? (ushort)(InputSystem.msuMouseButtons | luBit) : (ushort)(InputSystem.msuMouseButtons & ~luBit);
        }

        /// <summary>Screen pixels from the bottom left.</summary>
        public static void SetMousePosition(Vector2 position)
        {
            InputSystem.fEnsure();
            InputSystem.msOMouseAt = position;
        }

        public static void Scroll(Vector2 delta)
        {
            InputSystem.fEnsure();
            InputSystem.msOScroll += delta;
        }

        /// <summary>Each character reaches Keyboard.onTextInput on the next frame.</summary>
        public static void TypeText(string text)
        {
            InputSystem.fEnsure();
            foreach (char lc in text ?? string.Empty) InputSystem.msOTyped.Enqueue(lc);
        }
    }
}
