/*
 * Builds the game's input actions with their default bindings and lays the player's saved
 * overrides over them. The constructor makes one action per distinct UWAct number, findable under
 * every alias name, from the matching Defaults entry, then adds the Defaults entries no act names.
 * ApplyBindings overrides binding slots by their position in a Spec's Binds, so that order must
 * match the order fAdd added the bindings. Every live instance sits in a static list, so that text
 * entry and the stick swap reach them all. Enabling goes through fApplyEnabled, which keeps the
 * silenced acts off while text is typed.
 */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UWDataImport.UWData;

/// <summary>
/// The game's input actions: one per act of <see cref="UWAct"/> in its map (Player, Noclip, Debug,
/// as <see cref="UWActionTable"/> says), plus the player's pointer and pad actions, each with its
/// default bindings. The player's own bindings (<see cref="UWKeyBindings"/>) lie over them, and
/// the acts that typing silences stay off while text is typed.
/// </summary>
public sealed class UWControls : IDisposable
{
    /// <summary>One default binding: a control's path, or a composite and its parts; a label makes it a binding the player may change.</summary>
    internal struct Bind
    {
        /// <summary>
        /// A control path such as the keyboard prefix plus "w"; for a composite entry it holds the
        /// composite's kind instead, such as "2DVector".
        /// </summary>
        public string Path;
        /// <summary>
        /// The composite part this entry fills (up, negative, modifier and so on); null for a plain
        /// binding, which fAdd adds on its own even right after a composite, as Move's left stick
        /// is.
        /// </summary>
        public string Part;
        public string LabelId;
        /// <summary>
        /// Set only by fComposite; ApplyBindings skips these header entries, yet they still take an
        /// index, so the parts after them keep their binding positions.
        /// </summary>
        public bool IsComposite;
    }

    /// <summary>One action's defaults.</summary>
    internal sealed class Spec
    {
        /// <summary>
        /// Map and Action together form the "map/name" key the action is stored and looked up
        /// under, and they also begin each override key built by KeyOf.
        /// </summary>
        public string Map;
        public string Action;
        /// <summary>
        /// Index i here is binding index i on the InputAction; HoverHeight, for example, lays out
        /// composite 0, parts 1 and 2, composite 3, parts 4 and 5.
        /// </summary>
        public Bind[] Binds;
        /// <summary>How a pad press goes through (UWInput.Performed): at once, as a tap, or as a hold.</summary>
        public PadRuleEnum PadRule;

        /// <summary>
        /// Both return the same Spec so they chain onto fSpec inside the Defaults initialiser; an
        /// entry with neither keeps Press, the enum's first value and so the field's default.
        /// </summary>
        public Spec Taps() { PadRule = PadRuleEnum.Tap; return this; }
        public Spec Holds() { PadRule = PadRuleEnum.Hold; return this; }
    }

    /// <summary>One pad button may do two things, told apart by how long it is held.</summary>
    public enum PadRuleEnum
    {
        Press,
        Tap,
        Hold,
    }

    /// <summary>How long a pad button is held to count as held.</summary>
    public const float PadHoldSeconds = 0.5f;

    /// <summary>
    /// Prefixes of the input system's control paths; ApplyBindings also uses Pad to tell which
    /// resolved paths go through the stick swap.
    /// </summary>
    private const string Pad = "<Gamepad>/";
    private const string Keys = "<Keyboard>/";
    private const string Mice = "<Mouse>/";

    /// <summary>The defaults. Easy movement's step actions get their keys from the keys they follow (UWEasyMovement.FollowedKeys).</summary>
    internal static readonly Spec[] Defaults =
    {
        fSpec(UWActionTable.PlayerMap, "Move", fComposite("2DVector"),
            fPart("up", Keys + "w", "keys.walk_forward"), fPart("down", Keys + "s", "keys.walk_backward"),
            fPart("left", Keys + "a", "keys.left"), fPart("right", Keys + "d", "keys.right"), fKey(Pad + "leftStick")),
        fSpec(UWActionTable.PlayerMap, "Turn", fComposite("1DAxis"),
            fPart("negative", Keys + "leftArrow", "keys.turn_left"), fPart("positive", Keys + "rightArrow", "keys.turn_right")),
        fSpec(UWActionTable.PlayerMap, "Strafe", fComposite("1DAxis"),
            fPart("negative", Keys + "z", "keys.strafe_left"), fPart("positive", Keys + "c", "keys.strafe_right")),
        fSpec(UWActionTable.PlayerMap, "Jump", fKey(Keys + "space", "keys.jump"), fKey(Keys + "j", "keys.jump_second")),
        fSpec(UWActionTable.PlayerMap, "PadJump", fKey(Pad + "buttonEast", "pad.binding.jump")),
        fSpec(UWActionTable.PlayerMap, "WalkSlow", fKey(Keys + "leftAlt", "keys.walk_slowly")),
        fSpec(UWActionTable.PlayerMap, "EasyModifier", fKey(Keys + "leftShift")),
        fSpec(UWActionTable.PlayerMap, "EasyWalkForward", fKey(Keys + "x", "keys.easy_movement")),
        fSpec(UWActionTable.PlayerMap, "EasyForward", fKey(Keys + "w")),
        fSpec(UWActionTable.PlayerMap, "EasyBack", fKey(Keys + "s")),
        fSpec(UWActionTable.PlayerMap, "EasyTurnLeft", fKey(Keys + "a")),
        fSpec(UWActionTable.PlayerMap, "EasyTurnRight", fKey(Keys + "d")),
        fSpec(UWActionTable.PlayerMap, "HoverHeight", fComposite("1DAxis"),
            fPart("negative", Keys + "minus", "keys.sink"), fPart("positive", Keys + "equals", "keys.rise"),
            fComposite("1DAxis"), fPart("negative", Pad + "dpad/down", "pad.binding.sink"), fPart("positive", Pad + "dpad/up", "pad.binding.rise")),
        fSpec(UWActionTable.PlayerMap, "LookDown", fKey(Keys + "downArrow", "keys.look_down")),
        fSpec(UWActionTable.PlayerMap, "LookReset", fKey(Keys + "end", "keys.look_straight")),
        fSpec(UWActionTable.PlayerMap, "LookUp", fKey(Keys + "upArrow", "keys.look_up")),
        fSpec(UWActionTable.PlayerMap, "LookStick", fKey(Pad + "rightStick")),
        fSpec(UWActionTable.PlayerMap, "ToggleInventory", fKey(Keys + "i", "keys.character_panel"), fKey(Pad + "buttonNorth", "pad.binding.character_panel")),
        fSpec(UWActionTable.PlayerMap, "ModernBags", fKey(Keys + "b", "keys.bags")),
        fSpec(UWActionTable.PlayerMap, "ModernLook", fKey(Keys + "l", "keys.look"), fKey(Pad + "buttonWest", "pad.binding.look")),
        fSpec(UWActionTable.PlayerMap, "ModernRunes", fKey(Keys + "r", "keys.runes")),
        fSpec(UWActionTable.PlayerMap, "ModernHideUi", fKey(Keys + "h", "keys.hide_ui"), fKey(Pad + "start", "pad.binding.hide_ui")).Holds(),
        fSpec(UWActionTable.PlayerMap, "ModernUse", fKey(Keys + "e", "keys.use"), fKey(Pad + "buttonSouth", "pad.binding.use")),
        fSpec(UWActionTable.PlayerMap, "ModernReady", fKey(Keys + "q", "keys.ready"), fKey(Pad + "rightShoulder", "pad.binding.ready")),
        fSpec(UWActionTable.PlayerMap, "ModernHover", fKey(Keys + "v")),
        fSpec(UWActionTable.PlayerMap, "ModernAttack", fKey(Mice + "leftButton"), fKey(Pad + "rightTrigger", "pad.binding.attack")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot1", fKey(Keys + "1", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot2", fKey(Keys + "2", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot3", fKey(Keys + "3", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot4", fKey(Keys + "4", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot5", fKey(Keys + "5", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot6", fKey(Keys + "6", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot7", fKey(Keys + "7", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot8", fKey(Keys + "8", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot9", fKey(Keys + "9", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "ModernSlot10", fKey(Keys + "0", "keys.slot")),
        fSpec(UWActionTable.PlayerMap, "SlotPrevious", fKey(Pad + "dpad/left", "pad.binding.slot_previous")),
        fSpec(UWActionTable.PlayerMap, "SlotNext", fKey(Pad + "dpad/right", "pad.binding.slot_next")),
        fSpec(UWActionTable.PlayerMap, "SlotUse", fKey(Pad + "leftStickPress", "pad.binding.slot_use")),
        fSpec(UWActionTable.PlayerMap, "ToggleScheme", fKey(Keys + "f2", "keys.switch_scheme"), fKey(Pad + "select")),
        fSpec(UWActionTable.PlayerMap, "CursorDrag", fKey(Mice + "leftButton", "keys.cursor_drag")),
        fSpec(UWActionTable.PlayerMap, "Interact", fKey(Mice + "rightButton", "keys.interact")),
        fSpec(UWActionTable.PlayerMap, "Click", fKey(Pad + "buttonSouth", "pad.binding.click"), fKey(Pad + "rightTrigger", "pad.binding.click_second")),
        fSpec(UWActionTable.PlayerMap, "RightClick", fKey(Pad + "buttonWest", "pad.binding.context"), fKey(Pad + "leftTrigger", "pad.binding.context_second")),
        fSpec(UWActionTable.PlayerMap, "PadPointer", fKey(Pad + "rightStickPress", "pad.binding.pointer")),
        fSpec(UWActionTable.PlayerMap, "ToggleMap", fKey(Keys + "m", "keys.map"), fKey(Pad + "select", "pad.binding.map")).Taps(),
        fSpec(UWActionTable.PlayerMap, "ToggleFont", fKey(Keys + "f", "keys.font")),
        fSpec(UWActionTable.PlayerMap, "ToggleHelp", fKey(Keys + "tab", "keys.help"), fKey(Pad + "select", "pad.binding.help")).Holds(),
        fSpec(UWActionTable.PlayerMap, "Menu", fKey(Keys + "escape"), fKey(Pad + "start", "pad.binding.menu")).Taps(),
        fSpec(UWActionTable.PlayerMap, "Back", fKey(Pad + "buttonEast", "pad.binding.back")),
        fSpec(UWActionTable.PlayerMap, "KeyOptions", fKey(Keys + "f1", "keys.options")),
        fSpec(UWActionTable.PlayerMap, "KeyTalk", fKey(Keys + "f2", "keys.talk")),
        fSpec(UWActionTable.PlayerMap, "KeyGet", fKey(Keys + "f3", "keys.get")),
        fSpec(UWActionTable.PlayerMap, "KeyLook", fKey(Keys + "f4", "keys.look_mode")),
        fSpec(UWActionTable.PlayerMap, "KeyFight", fKey(Keys + "f5", "keys.fight")),
        fSpec(UWActionTable.PlayerMap, "KeyUse", fKey(Keys + "f6", "keys.use_mode")),
        fSpec(UWActionTable.PlayerMap, "KeyPanel", fKey(Keys + "f7", "keys.panel")),
        fSpec(UWActionTable.PlayerMap, "KeyCast", fKey(Keys + "f8", "keys.cast"), fKey(Pad + "leftShoulder", "pad.binding.cast")),
        fSpec(UWActionTable.PlayerMap, "KeyTrack", fKey(Keys + "f9", "keys.track")),
        fSpec(UWActionTable.PlayerMap, "KeyCamp", fKey(Keys + "f10", "keys.camp")),
        // The shortcuts with Ctrl (UWHotkeys' groups ask for the modifier).
        fSpec(UWActionTable.PlayerMap, "OptSave", fKey(Keys + "s")),
        fSpec(UWActionTable.PlayerMap, "OptRestore", fKey(Keys + "r")),
        fSpec(UWActionTable.PlayerMap, "OptMusic", fKey(Keys + "m")),
        fSpec(UWActionTable.PlayerMap, "OptSound", fKey(Keys + "f")),
        fSpec(UWActionTable.PlayerMap, "OptDetail", fKey(Keys + "d")),
        fSpec(UWActionTable.PlayerMap, "OptQuit", fKey(Keys + "q")),
        //  The second game's screen reads these under its own names.
        fSpec(UWActionTable.PlayerMap, "Attack", fKey(Mice + "leftButton"), fKey(Pad + "rightTrigger")),
        fSpec(UWActionTable.PlayerMap, "Look", fKey(Mice + "rightButton")),
        fSpec(UWActionTable.PlayerMap, "UseItem", fKey(Keys + "e"), fKey(Pad + "buttonSouth")),
        fSpec(UWActionTable.PlayerMap, "CombatFocus", fKey(Pad + "rightTrigger")),
        fSpec(UWActionTable.PlayerMap, "CastChosenSpell", fKey(Keys + "f8"), fKey(Pad + "leftShoulder")),
        fSpec(UWActionTable.PlayerMap, "SlideTurning", fKey(Keys + "f7")),
        fSpec(UWActionTable.PlayerMap, "ShowOptionsPanel", fKey(Keys + "f1")),
        fSpec(UWActionTable.PlayerMap, "CommandTalk", fKey(Keys + "f2")),
        fSpec(UWActionTable.PlayerMap, "CommandGet", fKey(Keys + "f3")),
        fSpec(UWActionTable.PlayerMap, "CommandLook", fKey(Keys + "f4")),
        fSpec(UWActionTable.PlayerMap, "CommandFight", fKey(Keys + "f5")),
        fSpec(UWActionTable.PlayerMap, "CommandUse", fKey(Keys + "f6")),
        fSpec(UWActionTable.PlayerMap, "UW2_SpellFight", fKey(Keys + "f5")),
        fSpec(UWActionTable.PlayerMap, "UW2_CastShelf", fKey(Keys + "f8")),
        fSpec(UWActionTable.PlayerMap, "UW2_OpenMap", fKey(Keys + "m"), fKey(Pad + "select")),
        fSpec(UWActionTable.PlayerMap, "MakeCamp", fKey(Keys + "f10")),
        fSpec(UWActionTable.PlayerMap, "GameMenu", fKey(Keys + "escape"), fKey(Pad + "start")),
        fSpec(UWActionTable.PlayerMap, "SaveGame", fKey(Keys + "s")),
        fSpec(UWActionTable.PlayerMap, "RestoreGame", fKey(Keys + "r")),
        fSpec(UWActionTable.PlayerMap, "MusicToggle", fKey(Keys + "m")),
        fSpec(UWActionTable.PlayerMap, "SoundToggle", fKey(Keys + "f")),
        fSpec(UWActionTable.PlayerMap, "DetailLevel", fKey(Keys + "d")),
        fSpec(UWActionTable.PlayerMap, "QuitGame", fKey(Keys + "q")),
        fSpec(UWActionTable.PlayerMap, "OptionsOpenSaveMenu", fKey(Keys + "s")),
        fSpec(UWActionTable.PlayerMap, "OptionsOpenLoadMenu", fKey(Keys + "r")),
        fSpec(UWActionTable.PlayerMap, "OptionsOpenMusicMenu", fKey(Keys + "m")),
        fSpec(UWActionTable.PlayerMap, "OptionsOpenSoundMenu", fKey(Keys + "f")),
        fSpec(UWActionTable.PlayerMap, "OptionsOpenDetailMenu", fKey(Keys + "d")),
        fSpec(UWActionTable.PlayerMap, "OptionsOpenVisionMenu", fKey(Keys + "v")),
        fSpec(UWActionTable.PlayerMap, "HideInterface", fKey(Keys + "h"), fKey(Pad + "start")).Holds(),
        fSpec(UWActionTable.PlayerMap, "YesNo", fKey(Keys + "y"), fKey(Pad + "buttonSouth")),
        fSpec(UWActionTable.PlayerMap, "Accept", fKey(Keys + "enter"), fKey(Pad + "buttonSouth"), fKey(Pad + "rightTrigger")),
        fSpec(UWActionTable.PlayerMap, "InputFast", fKey(Pad + "buttonWest"), fKey(Pad + "leftTrigger")),
        //  Noclip flight.
        fSpec(UWActionTable.NoclipMap, "Move", fComposite("2DVector"),
            fPart("up", Keys + "w"), fPart("down", Keys + "s"), fPart("left", Keys + "a"), fPart("right", Keys + "d"), fKey(Pad + "leftStick")),
        fSpec(UWActionTable.NoclipMap, "Up", fKey(Keys + "space"), fKey(Pad + "rightShoulder")),
        fSpec(UWActionTable.NoclipMap, "Down", fKey(Keys + "leftCtrl"), fKey(Pad + "leftShoulder")),
        fSpec(UWActionTable.NoclipMap, "Sprint", fKey(Keys + "leftShift"), fKey(Pad + "leftStickPress")),
        //  The debug keys, each asked for with Shift where UWHotkeys says so.
        fSpec(UWActionTable.DebugMap, "ToggleOverlay", fShifted(Keys + "f1", "keys.debug.display")),
        fSpec(UWActionTable.DebugMap, "DebugJump", fShifted(Keys + "f7", "keys.debug.jump")),
        fSpec(UWActionTable.DebugMap, "DebugSearch", fShifted(Keys + "f10", "keys.debug.spells")),
        fSpec(UWActionTable.DebugMap, "ToggleSpectator", fKey(Keys + "n", "keys.debug.noclip")),
        fSpec(UWActionTable.DebugMap, "NextLevel", fKey(Keys + "pageDown", "keys.debug.deeper")),
        fSpec(UWActionTable.DebugMap, "PrevLevel", fKey(Keys + "pageUp", "keys.debug.up")),
        fSpec(UWActionTable.DebugMap, "ToggleBrightness", fKey(Keys + "f11", "keys.debug.bright")),
        fSpec(UWActionTable.DebugMap, "ForceCast", fShifted(Keys + "f11", "keys.debug.cast")),
        fSpec(UWActionTable.DebugMap, "DumpShaderGlobals", fShifted(Keys + "f12", "keys.debug.renderer")),
    };

    /// <summary>The instances alive, the latest last.</summary>
    private static readonly List<UWControls> msOLive = new List<UWControls>();

    /// <summary>
    /// Shared by every instance: while true, fApplyEnabled keeps the acts in each instance's
    /// mOSilenced list disabled.
    /// </summary>
    private static bool msbTextEntryActive;

    /// <summary>The actions by "map/name", every name of an act counted.</summary>
    private readonly Dictionary<string, InputAction> mOActions = new Dictionary<string, InputAction>(StringComparer.Ordinal);
    /// <summary>
    /// Keyed by the act's number, so aliases that share a value share one action; the indexer reads
    /// it.
    /// </summary>
    private readonly Dictionary<int, InputAction> mOByAct = new Dictionary<int, InputAction>();
    /// <summary>Each action's default bindings, by the same key.</summary>
    private readonly Dictionary<InputAction, Spec> mOSpecs = new Dictionary<InputAction, Spec>();
    /// <summary>The acts typing silences.</summary>
    private readonly List<InputAction> mOSilenced = new List<InputAction>();
    /// <summary>
    /// Filled on demand by HoldTapOf, one state per action, each made with PadHoldSeconds.
    /// </summary>
    private readonly Dictionary<InputAction, UWHoldTap> mOHoldTaps = new Dictionary<InputAction, UWHoldTap>();
    /// <summary>The acts that went through this frame, so every reader of the frame hears the same.</summary>
    internal readonly UWPressHold Performed = new UWPressHold();
    /// <summary>The acts asked about this frame.</summary>
    internal readonly UWPressHold Asked = new UWPressHold();
    /// <summary>
    /// Whether Enable was called last rather than Disable; a new instance starts false, with its
    /// actions disabled until Enable.
    /// </summary>
    private bool mbEnabled;
    /// <summary>
    /// mbEasyModern records which scheme the easy step keys were last copied for, and
    /// mbEasyFollowed whether that copy still stands; ApplyBindings clears the latter because it
    /// may remove the override the copy put on binding 0.
    /// </summary>
    private bool mbEasyModern;
    private bool mbEasyFollowed;

    /// <summary>
    /// Runs once before the type is first used; assigning OnChange routes later changes of the
    /// stick swap through ApplyAllBindings and so to every instance alive then.
    /// </summary>
    static UWControls()
    {
        // The sticks' roles follow the switch at once.
        UWUserSettingsTable.GamepadSwapSticks.OnChange = pOData => ApplyAllBindings();
    }

    /// <summary>
    /// The order matters: act actions first, so a Defaults entry with the same map and name becomes
    /// that act's spec and is not added twice; then the leftover Defaults; then ApplyBindings,
    /// which needs mOSpecs filled.
    /// </summary>
    public UWControls()
    {
        // Enum.GetValues yields an aliased value once per name, so the ContainsKey check keeps one
        // action per number and skips the later names.
        foreach (UWAct leAct in Enum.GetValues(typeof(UWAct)))
        {
            if (mOByAct.ContainsKey((int)leAct)) continue;
            string lsMap = UWActionTable.MapOf(leAct);
            Spec lOSpec = fSpecOf(lsMap, leAct);
            // With a spec, its Map and Action name the action, which matters when the fallback
            // found it in the Player map; without one the action takes the table's name and has no
            // bindings.
            InputAction lOAction = fAdd(lOSpec != null ? lOSpec.Map : lsMap, lOSpec != null ? lOSpec.Action : UWActionTable.NameOf(leAct), lOSpec);
            mOByAct[(int)leAct] = lOAction;
            // Every name of the act finds it, aliases too.
            foreach (string lsName in Enum.GetNames(typeof(UWAct)))
            {
                // Every enum name whose value equals this act's is stored under the act's map with
                // fBare applied, so a lookup by any alias finds the same action; after the
                // Player-map fallback these alias keys still use the act's own map.
                if ((int)Enum.Parse(typeof(UWAct), lsName) == (int)leAct) mOActions[lsMap + "/" + fBare(lsMap, lsName)] = lOAction;
            }
            // Silencing is decided per act, once, here; the pointer and pad actions added below
            // never enter mOSilenced, so typing never disables them.
            if (UWInputContexts.SilencedWhileTyping(leAct)) mOSilenced.Add(lOAction);
        }
        // The pointer and pad actions no act names.
        foreach (Spec lOSpec in Defaults)
        {
            // The check uses the spec's own map and name, so a Defaults entry already taken by an
            // act is not added a second time.
            if (!mOActions.ContainsKey(lOSpec.Map + "/" + lOSpec.Action)) fAdd(lOSpec.Map, lOSpec.Action, lOSpec);
        }
        Player = new PlayerActions(this);
        // A new instance starts with the saved overrides and pad swap in place, while its actions
        // stay disabled until Enable.
        ApplyBindings();
        // Added last, so AnyInstance now returns this one and later text-entry or stick-swap
        // changes reach it.
        msOLive.Add(this);
    }

    /// <summary>The latest instance alive; null before any.</summary>
    public static UWControls AnyInstance
    {
        // Dispose removes an instance, so this falls back to the one made before it, or null once
        // all are disposed.
        get { return msOLive.Count > 0 ? msOLive[msOLive.Count - 1] : null; }
    }

    /// <summary>Whether text is being typed somewhere, so the acts typing silences are off.</summary>
    public static bool IsTextEntryActive
    {
        get { return msbTextEntryActive; }
    }

    /// <summary>
    /// Does nothing when the value is unchanged; otherwise every live instance re-runs
    /// fApplyEnabled, turning its silenced acts off or back on as each instance's enabled flag
    /// allows.
    /// </summary>
    public static void SetTextEntryActive(bool pbActive)
    {
        if (msbTextEntryActive == pbActive) return;
        msbTextEntryActive = pbActive;
        foreach (UWControls lOControls in msOLive) lOControls.fApplyEnabled();
    }

    /// <summary>
    /// The modifier checks read the current keyboard device directly, not through an action, so
    /// rebinding does not change them; each is false when no keyboard is present.
    /// </summary>
    public static bool IsShiftHeld
    {
        get { return Keyboard.current != null && Keyboard.current.shiftKey.isPressed; }
    }

    public static bool IsAltHeld
    {
        get { return Keyboard.current != null && Keyboard.current.altKey.isPressed; }
    }

    public static bool IsCtrlHeld
    {
        get { return Keyboard.current != null && Keyboard.current.ctrlKey.isPressed; }
    }

    /// <summary>
    /// Only the right Ctrl key; IsCtrlHeld counts either one.
    /// </summary>
    public static bool IsRightCtrlHeld
    {
        get { return Keyboard.current != null && Keyboard.current.rightCtrlKey.isPressed; }
    }

    /// <summary>A modifier that makes a plain key a shortcut (Ctrl or Alt), so the plain key's own act must not run.</summary>
    public static bool IsShortcutModifierHeld
    {
        get { return IsCtrlHeld || IsAltHeld; }
    }

    public PlayerActions Player { get; }

    /// <summary>The act's action.</summary>
    public InputAction this[UWAct peAct]
    {
        // Null for a number no action was made for; aliases resolve to the same action because the
        // key is the act's number.
        get { return mOByAct.TryGetValue((int)peAct, out InputAction lOAction) ? lOAction : null; }
    }

    /// <summary>An action by its map and name; null when there is none.</summary>
    public InputAction FindAction(string psMap, string psAction)
    {
        // The key joins map and name with a slash, as fAdd and the constructor store it; a noclip
        // act's name must be given without the prefix fBare strips.
        return mOActions.TryGetValue(psMap + "/" + psAction, out InputAction lOAction) ? lOAction : null;
    }

    public void Enable()
    {
        // The flag is kept so a later text-entry change restores the right state; enabling alone
        // does not turn silenced acts on while text is typed.
        mbEnabled = true;
        fApplyEnabled();
    }

    public void Disable()
    {
        mbEnabled = false;
        fApplyEnabled();
    }

    public void Dispose()
    {
        // Disable first so none of its actions keep firing, then leave the live list so the static
        // updates skip this instance.
        Disable();
        msOLive.Remove(this);
    }

    /// <summary>Lays the player's bindings over the defaults; the pad's bindings as the swapped sticks say.</summary>
    public void ApplyBindings()
    {
        // Only actions built from a Spec are visited; an act without defaults has no bindings to
        // override.
        foreach (KeyValuePair<InputAction, Spec> lOPair in mOSpecs)
        {
            InputAction lOAction = lOPair.Key;
            // i walks the Binds array and doubles as the InputAction binding index, which holds
            // because fAdd adds one binding per Bind, in order.
            for (int i = 0; i < lOPair.Value.Binds.Length; i++)
            {
                Bind lOBind = lOPair.Value.Binds[i];
                if (lOBind.IsComposite) continue;
                // A saved override under KeyOf(map, action, i) wins, otherwise the default path is
                // used; Jump's second slot, i = 1, reads the key ending in /Jump/1 and falls back
                // to the j key.
                string lsPath = UWKeyBindings.FindOverride(KeyOf(lOPair.Value.Map, lOPair.Value.Action, i)) ?? lOBind.Path;
                // Any pad path, saved or default, goes through SwappedPress, so the stick swap
                // applies over the player's own choice as well.
                if (lsPath.StartsWith(Pad, StringComparison.Ordinal)) lsPath = UWKeyBindings.SwappedPress(lsPath);
                // Coming back to the default removes the override instead of applying an identical
                // one.
                if (lsPath == lOBind.Path) lOAction.RemoveBindingOverride(i);
                else lOAction.ApplyBindingOverride(i, lsPath);
            }
        }
        // An override fFollowEasy put on an easy action's binding 0 may have just been removed, so
        // the next easy read copies the followed keys again.
        mbEasyFollowed = false;
    }

    /// <summary>The pad rule of an action's defaults; Press for an action without defaults.</summary>
    internal PadRuleEnum PadRuleOf(InputAction pOAction)
    {
        // A null action, or one with no Spec, gives Press.
        return pOAction != null && mOSpecs.TryGetValue(pOAction, out Spec lOSpec) ? lOSpec.PadRule : PadRuleEnum.Press;
    }

    /// <summary>The action's tap-or-hold state, made on first use.</summary>
    internal UWHoldTap HoldTapOf(InputAction pOAction)
    {
        // The same action always gets the same state object, so a tap or hold in progress carries
        // across frames.
        if (!mOHoldTaps.TryGetValue(pOAction, out UWHoldTap lOHoldTap))
        {
            lOHoldTap = new UWHoldTap(PadHoldSeconds, UWHoldTap.PadButton);
            mOHoldTaps[pOAction] = lOHoldTap;
        }
        return lOHoldTap;
    }

    /// <summary>Every instance alive takes the player's bindings again.</summary>
    public static void ApplyAllBindings()
    {
        // Each instance also resets its easy-step copy, so the easy steps follow the new keys on
        // their next read.
        foreach (UWControls lOControls in msOLive) lOControls.ApplyBindings();
    }

    /// <summary>The key an entry's override is kept under.</summary>
    internal static string KeyOf(string psMap, string psAction, int piBinding)
    {
        // Map, action Jump and binding 1 give map/Jump/1; the index is the Binds position with
        // composite headers counted, so reordering a Defaults entry moves its saved overrides onto
        // other bindings.
        return psMap + "/" + psAction + "/" + piBinding;
    }

    /// <summary>The actions of the Player map, by the names the game reads them by.</summary>
    public sealed class PlayerActions
    {
        private readonly UWControls mOOwner;

        internal PlayerActions(UWControls pOOwner)
        {
            mOOwner = pOOwner;
        }

        /// <summary>
        /// Each property looks its action up afresh on every read and gives null if that name was
        /// never stored.
        /// </summary>
        public InputAction Move => fGet("Move");
        public InputAction Turn => fGet("Turn");
        public InputAction Strafe => fGet("Strafe");
        public InputAction Jump => fGet("Jump");
        public InputAction PadJump => fGet("PadJump");
        public InputAction WalkSlow => fGet("WalkSlow");
        public InputAction HoverHeight => fGet("HoverHeight");
        public InputAction LookStick => fGet("LookStick");
        public InputAction Interact => fGet("Interact");
        public InputAction CursorDrag => fGet("CursorDrag");
        public InputAction ModernAttack => fGet("ModernAttack");
        public InputAction ModernLook => fGet("ModernLook");
        public InputAction ModernHover => fGet("ModernHover");
        public InputAction ModernReady => fGet("ModernReady");
        public InputAction ModernUse => fGet("ModernUse");
        public InputAction EasyModifier => fGet("EasyModifier");
        public InputAction EasyWalkForward => fGet("EasyWalkForward");
        /// <summary>
        /// The easy step actions go through fEasy, so their keys are brought in line with the
        /// followed keys before the action is returned.
        /// </summary>
        public InputAction EasyForward => fEasy("EasyForward");
        public InputAction EasyBack => fEasy("EasyBack");
        public InputAction EasyTurnLeft => fEasy("EasyTurnLeft");
        public InputAction EasyTurnRight => fEasy("EasyTurnRight");

        private InputAction fGet(string psName)
        {
            return mOOwner.FindAction(UWActionTable.PlayerMap, psName);
        }

        private InputAction fEasy(string psName)
        {
            mOOwner.fFollowEasy();
            return fGet(psName);
        }
    }

    /// <summary>Easy movement's steps take the keys they follow, the classic or the modern ones as the scheme chosen says.</summary>
    private void fFollowEasy()
    {
        // The raw setting is compared with 1, the value of UWControlScheme.SchemeEnum.Modern; any
        // other stored value counts as classic here.
        bool lbModern = UWUserSettings.ControlScheme == 1;
        // Copying happens on the first read, after any ApplyBindings, and when the scheme flips;
        // otherwise the earlier copy stands.
        if (mbEasyFollowed && lbModern == mbEasyModern) return;
        mbEasyFollowed = true;
        mbEasyModern = lbModern;
        foreach (UWEasyMovement.FollowedKey lOFollowed in UWEasyMovement.FollowedKeys)
        {
            InputAction lOEasy = FindAction(UWActionTable.PlayerMap, lOFollowed.EasyAction);
            InputAction lOSource = FindAction(UWActionTable.PlayerMap, lbModern ? lOFollowed.ModernAction : lOFollowed.ClassicAction);
            int liBinding = lbModern ? lOFollowed.ModernBinding : lOFollowed.ClassicBinding;
            // A missing easy or source action, or a binding index past the source's bindings,
            // leaves that easy step as it is.
            if (lOEasy == null || lOSource == null || liBinding >= lOSource.bindings.Count) continue;
            // effectivePath includes the source's override, so a followed key the player rebound
            // carries over; only binding 0 of the easy action is overridden.
            lOEasy.ApplyBindingOverride(0, lOSource.bindings[liBinding].effectivePath);
        }
    }

    private InputAction fAdd(string psMap, string psName, Spec pOSpec)
    {
        // Every action is made a Button, composites included; no map object is built, and the map
        // name only forms the dictionary key.
        InputAction lOAction = new InputAction(psName, InputActionType.Button);
        if (pOSpec != null)
        {
            // With returns the syntax to chain on, so each part joins the composite started before
            // it.
            InputAction.CompositeSyntax lOComposite = default;
            foreach (Bind lOBind in pOSpec.Binds)
            {
                if (lOBind.IsComposite) lOComposite = lOAction.AddCompositeBinding(lOBind.Path);
                else if (lOBind.Part != null) lOComposite = lOComposite.With(lOBind.Part, lOBind.Path);
                else lOAction.AddBinding(lOBind.Path);
            }
            // Only actions with defaults get a Spec entry, which ApplyBindings and PadRuleOf rely
            // on.
            mOSpecs[lOAction] = pOSpec;
        }
        // A later add under the same map and name would replace the stored action; the
        // constructor's checks avoid that.
        mOActions[psMap + "/" + psName] = lOAction;
        return lOAction;
    }

    private void fApplyEnabled()
    {
        // An action stored under several names is visited once per name, with the same result each
        // time.
        foreach (InputAction lOAction in mOActions.Values)
        {
            // On only when enabled and not a silenced act during typing; while text entry is
            // active a silenced act stays off even after Enable.
            bool lbOn = mbEnabled && !(msbTextEntryActive && mOSilenced.Contains(lOAction));
            if (lbOn) lOAction.Enable();
            else lOAction.Disable();
        }
    }

    /// <summary>The defaults of the act: under any of its names.</summary>
    private static Spec fSpecOf(string psMap, UWAct peAct)
    {
        // First pass: any name of the act, noclip prefix stripped, is looked for in the act's own
        // map.
        foreach (string lsName in Enum.GetNames(typeof(UWAct)))
        {
            if ((int)Enum.Parse(typeof(UWAct), lsName) != (int)peAct) continue;
            string lsBare = fBare(psMap, lsName);
            foreach (Spec lOSpec in Defaults)
            {
                if (lOSpec.Map == psMap && lOSpec.Action == lsBare) return lOSpec;
            }
        }
        // An act numbered past the table's maps (the second game's) takes the Player map's defaults.
        foreach (string lsName in Enum.GetNames(typeof(UWAct)))
        {
            // Second pass, for acts with no entry in their own map: the Player map, under the
            // unstripped name.
            if ((int)Enum.Parse(typeof(UWAct), lsName) != (int)peAct) continue;
            foreach (Spec lOSpec in Defaults)
            {
                if (lOSpec.Map == UWActionTable.PlayerMap && lOSpec.Action == lsName) return lOSpec;
            }
        }
        // Found in neither place: fAdd then gives the action no bindings and no Spec.
        return null;
    }

    /// <summary>A noclip act's name without its "Noclip" (UWActionTable.NameOf does the same).</summary>
    private static string fBare(string psMap, string psName)
    {
        // Only names in the noclip map that begin with that map's name are shortened; names in
        // other maps come back unchanged.
        return psMap == UWActionTable.NoclipMap && psName.StartsWith(UWActionTable.NoclipMap, StringComparison.Ordinal)
            ? psName.Substring(UWActionTable.NoclipMap.Length) : psName;
    }

    private static Spec fSpec(string psMap, string psAction, params Bind[] paBinds)
    {
        // The params array becomes Binds as given, so a Bind[] from fShifted is taken directly as
        // the whole list.
        return new Spec { Map = psMap, Action = psAction, Binds = paBinds };
    }

    private static Bind fKey(string psPath, string psLabelId = null)
    {
        return new Bind { Path = psPath, LabelId = psLabelId };
    }

    /// <summary>A key with Shift: the key is the composite's "binding" part, the player's to change; Shift stays.</summary>
    private static Bind[] fShifted(string psPath, string psLabelId)
    {
        // Three entries: the composite header at index 0, the Shift modifier at 1 and the
        // changeable key at 2, so that key's override key ends in /2.
        return new[] { fComposite("OneModifier"), fPart("modifier", Keys + "shift"), fPart("binding", psPath, psLabelId) };
    }

    private static Bind fComposite(string psKind)
    {
        // For a composite the Path field carries its kind, which fAdd passes to
        // AddCompositeBinding.
        return new Bind { Path = psKind, IsComposite = true };
    }

    private static Bind fPart(string psPart, string psPath, string psLabelId = null)
    {
        return new Bind { Path = psPath, Part = psPart, LabelId = psLabelId };
    }
}
