/*
 * Holds the game's keyboard shortcuts as two tables, blocks (Groups) and rows (Rows), and routes a
 * key event through them for one site by asking an IUWHotkeyHost for the scheme, the modifiers,
 * each gate, whether a row fired, and to run its handler. Route walks the blocks in array order,
 * checking each block's scheme, modifier rule and gates, then walks that block's rows in table
 * order, applying each row's own checks. A first match block ends at the first handler that goes
 * ahead, and a stopping block ends the whole walk once entered. Rows point at their block by array
 * index, so the order of both tables carries meaning. The other methods read the same tables to
 * print them, to find the scheme's Ctrl shortcut block and its acts, and to list rows by site.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UWDataImport.UWData
{
    // A row only looks at the flags it names, so adding a flag never changes what an existing row does.
    [Flags]
    public enum UWHotkeyGate : long
    {
        None = 0,
        /// <summary>
        /// Refused by the font block and by every game screen block, 1 to 7; OtherTyping below is
        /// refused only by the debug tools block.
        /// </summary>
        Typing = 1L << 0,
        OtherTyping = 1L << 1,
        ScreenMenu = 1L << 2,
        Cutscene = 1L << 3,
        /// <summary>
        /// Required by the debug levels block, so Page Up and Page Down act only while it holds.
        /// </summary>
        Noclip = 1L << 4,
        ModernHud = 1L << 5,
        Conversation = 1L << 6,
        Roaming = 1L << 7,
        /// <summary>
        /// Required by the modern map block and refused by the other modern and classic game blocks
        /// except classic map, which splits its two M rows on it instead.
        /// </summary>
        MapVisible = 1L << 8,
        /// <summary>
        /// Gates the modern block's always row and shuts the panel help block.
        /// </summary>
        MenuOpen = 1L << 9,
        /// <summary>
        /// Refused by the classic Ctrl block and required by the classic block's always row.
        /// </summary>
        OptionsOpen = 1L << 10,
        SetupPanel = 1L << 11,
        HelpCovered = 1L << 12,
        HelpKeys = 1L << 13,
        KeysLocked = 1L << 14,
        PanelHoldsHelp = 1L << 15,
        /// <summary>
        /// Refused by every debug block, 11 to 15.
        /// </summary>
        DebugKeysOff = 1L << 16,
        PanningMap = 1L << 17,
        /// <summary>
        /// fGroup adds this to every block's Refuses, so while it holds no block is entered at all.
        /// </summary>
        Rebinding = 1L << 18,
        /// <summary>
        /// Refused by the M rows that run while the map is not visible (the modern block's and the
        /// second classic map row), not by those that run while it is up.
        /// </summary>
        PadPointerTakes = 1L << 19,
        /// <summary>
        /// Required only by the F11 brightness row.
        /// </summary>
        Lighting = 1L << 20,
        Interaction = 1L << 21,
        /// <summary>
        /// Required by both F10 camp rows, modern and classic.
        /// </summary>
        CanCamp = 1L << 22,
        /// <summary>
        /// The highest bit in use; fGatesHold scans bits 0 to 62, so a flag added at any bit up to
        /// 62 is checked with no other change.
        /// </summary>
        RoamingEndedByEscape = 1L << 23,

        // The names the game's hosts answer the same gates by.
        TextEntryActive = Typing,
        ScreenMenuOpen = ScreenMenu,
        IntroHoldsKeys = Cutscene,
        ModernHudPresent = ModernHud,
        ConversationOpen = Conversation,
        SequenceRunning = Roaming,
        SequenceEscaped = RoamingEndedByEscape,
        TargetingActive = Interaction,
        ModernHudOpen = MenuOpen,
        PadPointerModernInput = PadPointerTakes,
        GameKeysBlocked = HelpKeys,
        FrameOpen = PanelHoldsHelp,
        SetupPanelOpen = SetupPanel,
        SceneCovered = HelpCovered,
    }

    /// <summary>
    /// Route takes one site per call and enters only the blocks whose Site equals it; RowsOf lists
    /// rows by their block's site.
    /// </summary>
    public enum UWHotkeySite : int
    {
        /// <summary>
        /// Site of blocks 1 to 7, the scheme-specific game screen blocks.
        /// </summary>
        GameUi,
        /// <summary>
        /// Site of blocks 0 (font) and 8 (scheme switch); neither stops the walk, so both can act
        /// in one call.
        /// </summary>
        Scheme,
        Help,
        ModernPanel,
        /// <summary>
        /// Site of blocks 11 to 13.
        /// </summary>
        DebugKeys,
        DebugOverlay,
        DebugTools,
        // The game screen's keys, as the game's UI routes them.
        Policy = GameUi
    }

    /// <summary>
    /// fSchemeHolds lets Both through for either scheme and otherwise matches Modern to the host's
    /// IsModern and Classic to its negation.
    /// </summary>
    public enum UWHotkeyScheme : int
    {
        Both,
        Classic,
        Modern
    }

    /// <summary>
    /// Read by fModsHold against the host's UWHotkeyMods; a rule is applied at block level with no
    /// row and again at row level with the row.
    /// </summary>
    public enum UWHotkeyModRule : int
    {
        /// <summary>
        /// Falls to the default case in fModsHold and always passes.
        /// </summary>
        Any,
        /// <summary>
        /// Tests only the Ctrl bit; Shift, Alt and the RightCtrl bit may be down.
        /// </summary>
        NoCtrl,
        NoShiftAlt,
        /// <summary>
        /// Ctrl down with Shift and Alt up; for example Ctrl|Shift (5) fails.
        /// </summary>
        Ctrl,
        /// <summary>
        /// Tests the RightCtrl bit (8), not the Ctrl bit, and still wants Shift and Alt up.
        /// </summary>
        RightCtrl,
        /// <summary>
        /// Shift, Alt and Ctrl all up; the RightCtrl bit is not looked at.
        /// </summary>
        Plain,
        Shift,
        /// <summary>
        /// Passes at block level, where no row is given; at row level it passes when Shift is held
        /// or when the host says the row's act did not come from the keyboard.
        /// </summary>
        ShiftOnKeyboard,
        NoShift
    }

    /// <summary>
    /// Route never reads the trigger itself; the host's Fired decides from the row. Describe treats
    /// Pressed and Performed as keyboard triggers, and ShortcutActs collects only Pressed rows.
    /// </summary>
    public enum UWHotkeyTrigger : int
    {
        Pressed,
        Performed,
        Always,
        RawKey,
        /// <summary>
        /// Given by fBack, which also sets BackOwner and the act Menu.
        /// </summary>
        Back,
        // The names the game's hosts read the same triggers by.
        Down = Back,
        Named = Always,
        Raw = RawKey
    }

    /// <summary>
    /// fBack stores one of these on a Back row; the table's back rows use ModernMap, ModernChain
    /// and ModernMenu.
    /// </summary>
    public enum UWBackOwner : int
    {
        None,
        ModernMap,
        ModernMenu,
        ModernChain,
        // The screens and prompts that ask UWBack for a back press (UWBackChain ranks them).
        SetupMenu,
        SetupKeyboard,
        DebugTools,
        KitTextField,
        CharacterName,
        MapNote,
        AutomapNoteUw2,
        SaveDescription,
        ModernGameMenu,
        Dialogue,
        Interaction,
        Script,
        YesNo,
        CountPrompt,
        BagSplit,
        HelpWindow,
        AutomapUw2,
        AutomapClassicUw2,
        GameMenu,
        OptionsPanel,
        CharacterCreation,
        GameScreen
    }

    // What a row does. The engine only names the act.
    public enum UWHotkeyHandler : int
    {
        /// <summary>
        /// Used by the two Always rows; whether it counts as going ahead is decided by the host's
        /// Run.
        /// </summary>
        None,
        ToggleFont,
        ModernMenuSave,
        ModernMenuLoad,
        ModernMenuMain,
        CloseChain,
        ToggleModernMenu,
        HideMap,
        Track,
        Camp,
        ToggleMap,
        ShortcutSave,
        ShortcutRestore,
        ShortcutMusic,
        ShortcutSound,
        ShortcutDetail,
        ShortcutQuit,
        TurnPanel,
        OpenOptions,
        ModeTalk,
        ModeGet,
        ModeLook,
        ModeFight,
        ModeUse,
        CastShelf,
        SwitchScheme,
        ToggleHelp,
        TogglePanelHelp,
        ToggleNoclip,
        NextLevel,
        PreviousLevel,
        ToggleBrightness,
        DumpShaderGlobals,
        ForceCast,
        ToggleOverlay,
        ToggleDebugJump,
        ToggleDebugSearch,
        // The manipulate command, an act of its own: no row of the table runs it.
        CommandManipulate,

        // The names the game's hosts run the same acts by.
        NoOp = None,
        OpenSavePage = ModernMenuSave,
        OpenLoadPage = ModernMenuLoad,
        OpenMainPage = ModernMenuMain,
        CloseNextUi = CloseChain,
        ToggleMenu = ToggleModernMenu,
        ToggleBigMap = ToggleMap,
        // The options panel's shortcuts by its buttons' places: 0 to 4, then 6 (5 is Return).
        OptionLook = ShortcutSave,
        OptionOptions = ShortcutRestore,
        OptionUseInventory = ShortcutMusic,
        OptionGetPickUp = ShortcutSound,
        OptionCastSpell = ShortcutDetail,
        OptionCommunicate = ShortcutQuit,
        TogglePanelSide = TurnPanel,
        OpenModernOptions = OpenOptions,
        CommandPickUp = ModeGet,
        CommandExamine = ModeLook,
        CommandUse = ModeUse,
        CommandTalk = ModeTalk,
        ToggleNearbyContainer = CastShelf,
        HelpToggle = ToggleHelp
    }

    /// <summary>
    /// Bit set read by fModsHold; RightCtrl has its own bit, so Ctrl (1) and RightCtrl (8) are
    /// tested separately and either can be set without the other.
    /// </summary>
    [Flags]
    public enum UWHotkeyMods : int
    {
        None = 0,
        Ctrl = 1,
        Alt = 2,
        Shift = 4,
        RightCtrl = 8
    }

    /// <summary>
    /// A block of rows: its Site, Scheme, Mods and gates must all hold before Route looks at any of
    /// its rows.
    /// </summary>
    public class UWHotkeyGroup
    {
        /// <summary>
        /// Compared for equality with the site Route is called for.
        /// </summary>
        public UWHotkeySite Site;
        /// <summary>
        /// Only printed by Describe; nothing looks a block up by name.
        /// </summary>
        public string Name = "";
        // Which scheme this block is for.
        public UWHotkeyScheme Scheme = UWHotkeyScheme.Both;
        // The modifier keys this block demands. When one block demands more than another the larger set comes first.
        public UWHotkeyModRule Mods = UWHotkeyModRule.Any;
        /// <summary>
        /// Checked by fGatesHold with no row, so the host answers these gates for the block as a
        /// whole.
        /// </summary>
        public UWHotkeyGate Requires = UWHotkeyGate.None;
        /// <summary>
        /// fGroup adds Rebinding here for every block in the table.
        /// </summary>
        public UWHotkeyGate Refuses = UWHotkeyGate.None;
        // The first row of the block that fires and whose handler goes ahead is the whole block.
        public bool FirstMatch;
        /// <summary>
        /// Once the block's own checks pass, Route returns after its rows whether or not any row
        /// fired, so later blocks of the same site are not reached.
        /// </summary>
        public bool StopsWhenEntered;
    }

    /// <summary>
    /// One shortcut inside a block, with a row-level modifier rule and gates that are checked after
    /// the block's own.
    /// </summary>
    public class UWHotkeyRow
    {
        /// <summary>
        /// Index into Groups, not a name: inserting or reordering a block shifts which rows belong
        /// to it, and RowsOf indexes Groups with it directly, so it must stay in range.
        /// </summary>
        public int Group;
        // Human readable.
        public string Keys = "";
        /// <summary>
        /// Passed to the host's FromKeyboard by ShiftOnKeyboard, to UWActionTable and
        /// UWInputContexts by Describe, and collected by ShortcutActs.
        /// </summary>
        public UWAct Act;
        /// <summary>
        /// Read by the host's Fired, not by Route.
        /// </summary>
        public UWHotkeyTrigger Trigger;
        /// <summary>
        /// Set only by fBack; None for every other row.
        /// </summary>
        public UWBackOwner BackOwner;
        public UWHotkeyModRule Mods = UWHotkeyModRule.Any;
        public UWHotkeyGate Requires = UWHotkeyGate.None;
        public UWHotkeyGate Refuses = UWHotkeyGate.None;
        /// <summary>
        /// Handed to the host's Run, whose result decides whether a first match block ends.
        /// </summary>
        public UWHotkeyHandler Handler = UWHotkeyHandler.None;
    }

    // The keyboard shortcuts of the game, as data: which keys move each row, which modifiers and gates it needs, and what it does.
    public static class UWHotkeys
    {
        private const UWHotkeyGate Shut = UWHotkeyGate.Typing | UWHotkeyGate.ScreenMenu | UWHotkeyGate.Cutscene;
        private const UWHotkeyGate ModernOpen = UWHotkeyGate.ModernHud | UWHotkeyGate.Interaction;
        private const UWHotkeyGate ModernShut = UWHotkeyGate.Conversation | UWHotkeyGate.Roaming | UWHotkeyGate.RoamingEndedByEscape;

        /// <summary>
        /// Order is behaviour: Route walks these top to bottom and a stopping block ends the walk.
        /// Example: modern scheme, HUD and interaction on, map hidden, Right Ctrl held: block 1
        /// fails its MapVisible need, block 2 is entered and stops, so block 3's F1 row is never
        /// tried. While roaming in the classic scheme, block 7 refuses Roaming and block 6 is
        /// entered and stops, so F7 is the only classic key left.
        /// </summary>
        public static readonly UWHotkeyGroup[] Groups = new UWHotkeyGroup[]
        {
            fGroup(UWHotkeySite.Scheme, "font", UWHotkeyScheme.Both, UWHotkeyModRule.Any, UWHotkeyGate.None, UWHotkeyGate.Typing | UWHotkeyGate.ScreenMenu | UWHotkeyGate.Cutscene, false, false),
            fGroup(UWHotkeySite.GameUi, "modern, map up", UWHotkeyScheme.Modern, UWHotkeyModRule.Any, UWHotkeyGate.ModernHud | UWHotkeyGate.Interaction | UWHotkeyGate.MapVisible, UWHotkeyGate.Typing | UWHotkeyGate.ScreenMenu | UWHotkeyGate.Cutscene | UWHotkeyGate.Conversation | UWHotkeyGate.Roaming | UWHotkeyGate.RoamingEndedByEscape, true, true),
            fGroup(UWHotkeySite.GameUi, "modern, right Ctrl", UWHotkeyScheme.Modern, UWHotkeyModRule.RightCtrl, UWHotkeyGate.ModernHud | UWHotkeyGate.Interaction, UWHotkeyGate.Typing | UWHotkeyGate.ScreenMenu | UWHotkeyGate.Cutscene | UWHotkeyGate.Conversation | UWHotkeyGate.Roaming | UWHotkeyGate.RoamingEndedByEscape | UWHotkeyGate.MapVisible, true, true),
            fGroup(UWHotkeySite.GameUi, "modern", UWHotkeyScheme.Modern, UWHotkeyModRule.NoShiftAlt, UWHotkeyGate.ModernHud | UWHotkeyGate.Interaction, UWHotkeyGate.Typing | UWHotkeyGate.ScreenMenu | UWHotkeyGate.Cutscene | UWHotkeyGate.Conversation | UWHotkeyGate.Roaming | UWHotkeyGate.RoamingEndedByEscape | UWHotkeyGate.MapVisible, true, true),
            fGroup(UWHotkeySite.GameUi, "classic map", UWHotkeyScheme.Classic, UWHotkeyModRule.NoCtrl, UWHotkeyGate.None, UWHotkeyGate.Typing | UWHotkeyGate.ScreenMenu | UWHotkeyGate.Cutscene | UWHotkeyGate.Conversation, true, false),
            fGroup(UWHotkeySite.GameUi, "classic Ctrl", UWHotkeyScheme.Classic, UWHotkeyModRule.Ctrl, UWHotkeyGate.Interaction, UWHotkeyGate.Typing | UWHotkeyGate.ScreenMenu | UWHotkeyGate.Cutscene | UWHotkeyGate.Conversation | UWHotkeyGate.Roaming | UWHotkeyGate.MapVisible | UWHotkeyGate.OptionsOpen, true, false),
            fGroup(UWHotkeySite.GameUi, "classic, roaming", UWHotkeyScheme.Classic, UWHotkeyModRule.Plain, UWHotkeyGate.Roaming | UWHotkeyGate.Interaction, UWHotkeyGate.Typing | UWHotkeyGate.ScreenMenu | UWHotkeyGate.Cutscene | UWHotkeyGate.Conversation | UWHotkeyGate.MapVisible, true, true),
            fGroup(UWHotkeySite.GameUi, "classic", UWHotkeyScheme.Classic, UWHotkeyModRule.Plain, UWHotkeyGate.Interaction, UWHotkeyGate.Typing | UWHotkeyGate.ScreenMenu | UWHotkeyGate.Cutscene | UWHotkeyGate.Conversation | UWHotkeyGate.Roaming | UWHotkeyGate.MapVisible, true, false),
            fGroup(UWHotkeySite.Scheme, "scheme", UWHotkeyScheme.Both, UWHotkeyModRule.Any, UWHotkeyGate.None, UWHotkeyGate.None, false, false),
            fGroup(UWHotkeySite.Help, "help", UWHotkeyScheme.Both, UWHotkeyModRule.NoShiftAlt, UWHotkeyGate.None, UWHotkeyGate.KeysLocked | UWHotkeyGate.HelpKeys | UWHotkeyGate.PanelHoldsHelp | UWHotkeyGate.SetupPanel | UWHotkeyGate.HelpCovered, false, false),
            fGroup(UWHotkeySite.ModernPanel, "panel help", UWHotkeyScheme.Modern, UWHotkeyModRule.NoShiftAlt, UWHotkeyGate.None, UWHotkeyGate.MapVisible | UWHotkeyGate.MenuOpen | UWHotkeyGate.KeysLocked | UWHotkeyGate.HelpKeys | UWHotkeyGate.SetupPanel, false, false),
            fGroup(UWHotkeySite.DebugKeys, "debug", UWHotkeyScheme.Both, UWHotkeyModRule.Any, UWHotkeyGate.None, UWHotkeyGate.DebugKeysOff, false, false),
            fGroup(UWHotkeySite.DebugKeys, "debug levels", UWHotkeyScheme.Both, UWHotkeyModRule.Any, UWHotkeyGate.Noclip, UWHotkeyGate.DebugKeysOff, true, false),
            fGroup(UWHotkeySite.DebugKeys, "debug more", UWHotkeyScheme.Both, UWHotkeyModRule.Any, UWHotkeyGate.None, UWHotkeyGate.DebugKeysOff, false, false),
            fGroup(UWHotkeySite.DebugOverlay, "overlay", UWHotkeyScheme.Both, UWHotkeyModRule.Any, UWHotkeyGate.None, UWHotkeyGate.DebugKeysOff, false, false),
            fGroup(UWHotkeySite.DebugTools, "debug tools", UWHotkeyScheme.Both, UWHotkeyModRule.Shift, UWHotkeyGate.None, UWHotkeyGate.OtherTyping | UWHotkeyGate.DebugKeysOff, false, false)
        };

        /// <summary>
        /// Rows name their block by index and keep table order within it, which matters in first
        /// match blocks. In block 3, if both back rows fire and the chain handler goes ahead, the
        /// menu toggle row is not run; if the always row's Run goes ahead while the menu is open,
        /// the F9, F10 and M rows below it are cut off. Block 7's always row does the same for F2
        /// to F10 while options are up.
        /// </summary>
        public static readonly UWHotkeyRow[] Rows = new UWHotkeyRow[]
        {
            fRow(0, "F", UWAct.ToggleFont, UWHotkeyTrigger.Pressed, UWHotkeyModRule.NoCtrl, UWHotkeyHandler.ToggleFont),
            fRow(1, "M, View tapped", UWAct.ToggleMap, UWHotkeyTrigger.Performed, UWHotkeyModRule.NoCtrl, UWHotkeyHandler.HideMap),
            fBack(1, "Escape, Start, pad B", UWBackOwner.ModernMap, UWHotkeyModRule.NoCtrl, UWHotkeyHandler.HideMap),
            fRow(2, "Right Ctrl+S", UWAct.OptSave, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModernMenuSave),
            fRow(2, "Right Ctrl+R", UWAct.OptRestore, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModernMenuLoad),
            fRow(2, "Right Ctrl+M", UWAct.OptMusic, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModernMenuMain),
            fRow(2, "Right Ctrl+F", UWAct.OptSound, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModernMenuMain),
            fRow(2, "Right Ctrl+D", UWAct.OptDetail, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModernMenuMain),
            fRow(2, "Right Ctrl+Q", UWAct.OptQuit, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModernMenuMain),
            fBack(3, "Escape, Start, pad B", UWBackOwner.ModernChain, UWHotkeyModRule.Any, UWHotkeyHandler.CloseChain),
            fRow(3, "F1", UWAct.KeyOptions, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleModernMenu),
            fBack(3, "Escape, Start, pad B", UWBackOwner.ModernMenu, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleModernMenu),
            fRow(3, "(menu open)", UWAct.Menu, UWHotkeyTrigger.Always, UWHotkeyModRule.Any, UWHotkeyHandler.None, UWHotkeyGate.MenuOpen),
            fRow(3, "F9", UWAct.KeyTrack, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.Track),
            fRow(3, "F10", UWAct.KeyCamp, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.Camp, UWHotkeyGate.CanCamp),
            fRow(3, "M, View tapped", UWAct.ToggleMap, UWHotkeyTrigger.Performed, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleMap, UWHotkeyGate.None, UWHotkeyGate.PadPointerTakes),
            fRow(4, "M, View tapped", UWAct.ToggleMap, UWHotkeyTrigger.Performed, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleMap, UWHotkeyGate.MapVisible),
            fRow(4, "M, View tapped", UWAct.ToggleMap, UWHotkeyTrigger.Performed, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleMap, UWHotkeyGate.None, UWHotkeyGate.MapVisible | UWHotkeyGate.PadPointerTakes),
            fRow(5, "Ctrl+S", UWAct.OptSave, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ShortcutSave),
            fRow(5, "Ctrl+R", UWAct.OptRestore, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ShortcutRestore),
            fRow(5, "Ctrl+M", UWAct.OptMusic, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ShortcutMusic),
            fRow(5, "Ctrl+F", UWAct.OptSound, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ShortcutSound),
            fRow(5, "Ctrl+D", UWAct.OptDetail, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ShortcutDetail),
            fRow(5, "Ctrl+Q", UWAct.OptQuit, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ShortcutQuit),
            fRow(6, "F7", UWAct.KeyPanel, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.TurnPanel),
            fRow(7, "F1", UWAct.KeyOptions, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.OpenOptions),
            fRow(7, "(options up)", UWAct.KeyOptions, UWHotkeyTrigger.Always, UWHotkeyModRule.Any, UWHotkeyHandler.None, UWHotkeyGate.OptionsOpen),
            fRow(7, "F2", UWAct.KeyTalk, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModeTalk),
            fRow(7, "F3", UWAct.KeyGet, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModeGet),
            fRow(7, "F4", UWAct.KeyLook, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModeLook),
            fRow(7, "F5", UWAct.KeyFight, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModeFight),
            fRow(7, "F6", UWAct.KeyUse, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ModeUse),
            fRow(7, "F7", UWAct.KeyPanel, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.TurnPanel),
            fRow(7, "F8", UWAct.KeyCast, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.CastShelf),
            fRow(7, "F9", UWAct.KeyTrack, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.Track),
            fRow(7, "F10", UWAct.KeyCamp, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.Camp, UWHotkeyGate.CanCamp),
            fRow(8, "Shift+F2, pad View", UWAct.ToggleScheme, UWHotkeyTrigger.Pressed, UWHotkeyModRule.ShiftOnKeyboard, UWHotkeyHandler.SwitchScheme),
            fRow(9, "Tab, View held", UWAct.ToggleHelp, UWHotkeyTrigger.Performed, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleHelp),
            fRow(10, "Tab, View held", UWAct.ToggleHelp, UWHotkeyTrigger.Performed, UWHotkeyModRule.Any, UWHotkeyHandler.TogglePanelHelp),
            fRow(11, "N", UWAct.ToggleSpectator, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleNoclip, UWHotkeyGate.None, UWHotkeyGate.ScreenMenu),
            fRow(12, "Page Down", UWAct.NextLevel, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.NextLevel),
            fRow(12, "Page Up", UWAct.PrevLevel, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.PreviousLevel),
            fRow(13, "F11", UWAct.ToggleBrightness, UWHotkeyTrigger.Pressed, UWHotkeyModRule.NoShift, UWHotkeyHandler.ToggleBrightness, UWHotkeyGate.Lighting, UWHotkeyGate.ScreenMenu),
            fRow(13, "Shift+F12", UWAct.DumpShaderGlobals, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.DumpShaderGlobals),
            fRow(13, "Shift+F11", UWAct.ForceCast, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ForceCast, UWHotkeyGate.None, UWHotkeyGate.ScreenMenu),
            fRow(14, "Shift+F1", UWAct.ToggleOverlay, UWHotkeyTrigger.Pressed, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleOverlay),
            fRow(15, "Shift+F7", UWAct.DebugJump, UWHotkeyTrigger.RawKey, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleDebugJump),
            fRow(15, "Shift+F10", UWAct.DebugSearch, UWHotkeyTrigger.RawKey, UWHotkeyModRule.Any, UWHotkeyHandler.ToggleDebugSearch)
        };

        /// <summary>
        /// Builds one block and ORs Rebinding into its refused gates, so no entry in Groups can be
        /// entered while rebinding holds.
        /// </summary>
        private static UWHotkeyGroup fGroup(UWHotkeySite peSite, string psName, UWHotkeyScheme peScheme, UWHotkeyModRule peMods, UWHotkeyGate peRequires, UWHotkeyGate peRefuses, bool pbFirstMatch, bool pbStops)
        {
            return new UWHotkeyGroup { Site = peSite, Name = psName, Scheme = peScheme, Mods = peMods, Requires = peRequires, Refuses = peRefuses | UWHotkeyGate.Rebinding, FirstMatch = pbFirstMatch, StopsWhenEntered = pbStops };
        }

        /// <summary>
        /// A back row: act Menu, trigger Back, and the owner stored for the host to read.
        /// </summary>
        private static UWHotkeyRow fBack(int piGroup, string psKeys, UWBackOwner peOwner, UWHotkeyModRule peMods, UWHotkeyHandler peHandler)
        {
            UWHotkeyRow oRow = fRow(piGroup, psKeys, UWAct.Menu, UWHotkeyTrigger.Back, peMods, peHandler);
            oRow.BackOwner = peOwner;

            return oRow;
        }

        /// <summary>
        /// Row gates default to None, so such a row adds no gate condition beyond its block's.
        /// </summary>
        private static UWHotkeyRow fRow(int piGroup, string psKeys, UWAct peAct, UWHotkeyTrigger peTrigger, UWHotkeyModRule peMods, UWHotkeyHandler peHandler, UWHotkeyGate peRequires = UWHotkeyGate.None, UWHotkeyGate peRefuses = UWHotkeyGate.None)
        {
            return new UWHotkeyRow { Group = piGroup, Keys = psKeys, Act = peAct, Trigger = peTrigger, Mods = peMods, Requires = peRequires, Refuses = peRefuses, Handler = peHandler };
        }

        /// <summary>
        /// A block is entered when its site matches, fSchemeHolds accepts the host's scheme, and
        /// its modifier rule and gates hold with no row; then each of its rows is tried, needing
        /// the host's Fired plus its own modifiers and gates. Every qualifying row runs in an each
        /// block. Nothing is returned, and all effects go through the host.
        /// </summary>
        public static void Route(UWHotkeySite peSite, IUWHotkeyHost pOHost)
        {
            for ( int iGroup = 0; iGroup < Groups.Length; iGroup++ )
            {
                UWHotkeyGroup oGroup = Groups[iGroup];
                // The checks short-circuit left to right, so the host's modifiers and gates are
                // not consulted for blocks of other sites or schemes.
                if ( oGroup.Site != peSite || !fSchemeHolds(oGroup.Scheme, pOHost.IsModern) || !fModsHold(oGroup.Mods, pOHost, null) || !fGatesHold(oGroup.Requires, oGroup.Refuses, pOHost, null) )
                {
                    continue;
                }

                // Scans the whole Rows table for each entered block, picking rows by their Group
                // index.
                for ( int i = 0; i < Rows.Length; i++ )
                {
                    UWHotkeyRow oRow = Rows[i];
                    // Fired is asked before modifiers and gates, so a row that did not fire costs
                    // no gate queries.
                    if ( oRow.Group != iGroup || !pOHost.Fired(oRow) || !fModsHold(oRow.Mods, pOHost, oRow) || !fGatesHold(oRow.Requires, oRow.Refuses, pOHost, oRow) )
                    {
                        continue;
                    }

                    // In a first match block a row whose handler goes ahead ends the block; a refused handler leaves it open for its next row.
                    if ( pOHost.Run(oRow.Handler) && oGroup.FirstMatch )
                    {
                        // Reached only when Run returned true; Run is called before FirstMatch is
                        // tested, so each blocks still run every qualifying row and ignore the
                        // result.
                        break;
                    }
                }

                // Tested after the row loop, so a stopping block ends the walk once entered, even
                // when none of its rows fired or every handler was refused.
                if ( oGroup.StopsWhenEntered )
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Both always holds; otherwise the comparison reads as (peScheme == Modern) == pbModern,
        /// so Classic with pbModern false gives false == false, which is true.
        /// </summary>
        private static bool fSchemeHolds(UWHotkeyScheme peScheme, bool pbModern)
        {
            if ( peScheme == UWHotkeyScheme.Both )
            {
                return true;
            }

            return peScheme == UWHotkeyScheme.Modern == pbModern;
        }

        /// <summary>
        /// Reads the host's current modifiers once per call; pORow is null at block level and is
        /// used only by ShiftOnKeyboard.
        /// </summary>
        private static bool fModsHold(UWHotkeyModRule peRule, IUWHotkeyHost pOHost, UWHotkeyRow pORow)
        {
            UWHotkeyMods eMods = pOHost.Mods;
            bool bShift = (eMods & UWHotkeyMods.Shift) != 0;
            bool bAlt = (eMods & UWHotkeyMods.Alt) != 0;
            bool bCtrl = (eMods & UWHotkeyMods.Ctrl) != 0;
            switch ( peRule )
            {
                case UWHotkeyModRule.NoCtrl:
                    return !bCtrl;
                case UWHotkeyModRule.NoShiftAlt:
                    return !bShift && !bAlt;
                case UWHotkeyModRule.Ctrl:
                    return bCtrl && !bShift && !bAlt;
                case UWHotkeyModRule.RightCtrl:
                    return (eMods & UWHotkeyMods.RightCtrl) != 0 && !bShift && !bAlt;
                case UWHotkeyModRule.Plain:
                    return !bShift && !bAlt && !bCtrl;
                case UWHotkeyModRule.Shift:
                    return bShift;
                case UWHotkeyModRule.ShiftOnKeyboard:
                    return pORow == null || bShift || !pOHost.FromKeyboard(pORow.Act);
                case UWHotkeyModRule.NoShift:
                    return !bShift;
                // Any, and any value outside the named rules, passes.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Tests bits 0 to 62 in order and stops at the first failure: a required gate the host
        /// says is off, or a refused gate it says is on. Example: Requires ModernHud|Interaction
        /// (bits 5 and 21) with ModernHud off returns false at bit 5 without asking about
        /// Interaction. A gate both required and refused can never hold, and empty sets return true
        /// with no host calls. The row, or null for a block, is passed through so the host can
        /// answer per row.
        /// </summary>
        private static bool fGatesHold(UWHotkeyGate peRequires, UWHotkeyGate peRefuses, IUWHotkeyHost pOHost, UWHotkeyRow pORow)
        {
            for ( int iBit = 0; iBit < 63; iBit++ )
            {
                UWHotkeyGate eGate = (UWHotkeyGate)(1L << iBit);
                if ( (peRequires & eGate) != 0 && !pOHost.Gate(eGate, pORow) )
                {
                    return false;
                }

                if ( (peRefuses & eGate) != 0 && pOHost.Gate(eGate, pORow) )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Prints both tables as text: a header line per block with its index, site, name, scheme,
        /// modifier rule, gates, first match or each, and stops, then its rows indented by four
        /// spaces in table order. Keyboard rows add the act's map and name from UWActionTable and a
        /// silent while typing mark when UWInputContexts reports it, and back rows add their owner.
        /// Refused gates always show Rebinding, added by fGroup.
        /// </summary>
        public static string Describe()
        {
            StringBuilder oText = new StringBuilder();
            for ( int iGroup = 0; iGroup < Groups.Length; iGroup++ )
            {
                UWHotkeyGroup oGroup = Groups[iGroup];
                oText.Append("[").Append(iGroup).Append("] ").Append(oGroup.Site).Append(" / ").Append(oGroup.Name).Append(" | ").Append(oGroup.Scheme).Append(" | mods ").Append(oGroup.Mods).Append(" | needs ").Append(oGroup.Requires).Append(" | not ").Append(oGroup.Refuses).Append(oGroup.FirstMatch ? " | first match" : " | each").Append(oGroup.StopsWhenEntered ? " | stops" : "").Append('\n');
                foreach ( UWHotkeyRow oRow in Rows )
                {
                    if ( oRow.Group != iGroup )
                    {
                        continue;
                    }

                    // Only Pressed and Performed count as keyboard here; Always, RawKey and Back
                    // rows print neither act names nor the typing mark.
                    bool bKeyboard = oRow.Trigger == UWHotkeyTrigger.Pressed || oRow.Trigger == UWHotkeyTrigger.Performed;
                    oText.Append("    ").Append(oRow.Keys).Append(" = ").Append(oRow.Trigger);
                    if ( bKeyboard )
                    {
                        oText.Append(' ').Append(UWActionTable.MapOf(oRow.Act)).Append('|').Append(UWActionTable.NameOf(oRow.Act));
                    }
                    else if ( oRow.Trigger == UWHotkeyTrigger.Back )
                    {
                        oText.Append(" to ").Append(oRow.BackOwner);
                    }

                    oText.Append(" | mods ").Append(oRow.Mods).Append(" | needs ").Append(oRow.Requires).Append(" | not ").Append(oRow.Refuses).Append(bKeyboard && UWInputContexts.SilencedWhileTyping(oRow.Act) ? " | silent while typing" : "").Append(" -> ").Append(oRow.Handler).Append('\n');
                }
            }

            return oText.ToString();
        }

        // The shortcut modifier is the one the scheme's Ctrl block demands: Right Ctrl in the modern scheme, Ctrl in the classic one.
        public static UWHotkeyMods ShortcutModifier(bool pbModern)
        {
            // With the current table, modern finds block 2 and classic finds block 5.
            UWHotkeyGroup oGroup = fShortcutGroup(pbModern);
            // Reached when no GameUi block carries the scheme's Ctrl rule.
            if ( oGroup == null )
            {
                return UWHotkeyMods.None;
            }

            // Any rule other than RightCtrl maps to Ctrl.
            return oGroup.Mods != UWHotkeyModRule.RightCtrl ? UWHotkeyMods.Ctrl : UWHotkeyMods.RightCtrl;
        }

        /// <summary>
        /// True only when every bit of the scheme's modifier is in peMods: modern needs bit 8, so
        /// Ctrl alone (1) gives false and Ctrl|RightCtrl (9) gives true; with no modifier found the
        /// answer is false.
        /// </summary>
        public static bool IsShortcutModifierHeld(bool pbModern, UWHotkeyMods peMods)
        {
            UWHotkeyMods eModifier = ShortcutModifier(pbModern);

            return eModifier != UWHotkeyMods.None && (peMods & eModifier) == eModifier;
        }

        // The pressed acts of the scheme's Ctrl block, each once.
        public static List<UWAct> ShortcutActs(bool pbModern)
        {
            List<UWAct> oActs = new List<UWAct>();
            // Array.IndexOf gives -1 when no block is found, which matches no row, so the list
            // comes back empty.
            int iGroup = Array.IndexOf(Groups, fShortcutGroup(pbModern));
            foreach ( UWHotkeyRow oRow in Rows )
            {
                // Only Pressed rows count, kept in table order with repeats dropped; both schemes
                // yield the six option acts from save to quit.
                if ( oRow.Group == iGroup && oRow.Trigger == UWHotkeyTrigger.Pressed && !oActs.Contains(oRow.Act) )
                {
                    oActs.Add(oRow.Act);
                }
            }

            return oActs;
        }

        /// <summary>
        /// Returns the first GameUi block whose scheme holds and whose rule is RightCtrl for modern
        /// or Ctrl for classic, so table order decides if more than one qualifies.
        /// </summary>
        private static UWHotkeyGroup fShortcutGroup(bool pbModern)
        {
            foreach ( UWHotkeyGroup oGroup in Groups )
            {
                if ( oGroup.Site == UWHotkeySite.GameUi && fSchemeHolds(oGroup.Scheme, pbModern) && oGroup.Mods == (pbModern ? UWHotkeyModRule.RightCtrl : UWHotkeyModRule.Ctrl) )
                {
                    return oGroup;
                }
            }

            return null;
        }

        /// <summary>
        /// Two lines, classic first and then modern, each naming the scheme's modifier and its
        /// shortcut acts joined by commas.
        /// </summary>
        public static string DescribeShortcutModifier()
        {
            StringBuilder oText = new StringBuilder();
            foreach ( bool bModern in new bool[] { false, true } )
            {
                oText.Append(bModern ? "modern" : "classic").Append(": ").Append(ShortcutModifier(bModern)).Append(" silences the other acts on the keys of ").Append(string.Join(", ", ShortcutActs(bModern))).Append('\n');
            }

            return oText.ToString();
        }

        /// <summary>
        /// Every row whose block has the given site, in table order; Policy is the same value as
        /// GameUi, so it yields the rows of blocks 1 to 7.
        /// </summary>
        public static List<UWHotkeyRow> RowsOf(UWHotkeySite peSite)
        {
            List<UWHotkeyRow> oRows = new List<UWHotkeyRow>();
            foreach ( UWHotkeyRow oRow in Rows )
            {
                if ( Groups[oRow.Group].Site == peSite )
                {
                    oRows.Add(oRow);
                }
            }

            return oRows;
        }
    }
}
