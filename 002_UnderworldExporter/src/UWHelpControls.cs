/*
 * Builds the help's Controls tab as plain data: a list of sections, each with a localised title,
 * an optional intro and rows that pair a key label with what it does. Build takes the modern or
 * the classic keyboard and mouse sections, then adds the gamepad section for that scheme and, for
 * the modern scheme only, a section on the pad pointer. Key labels are read from the current
 * bindings through fKey and fPadKey, so a call after rebinding shows the new keys. Nothing is
 * cached: each call builds new sections and lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// The controls reference the help's Controls tab shows: for the modern or the classic control
/// scheme, sections of rows, each row the keys (as they are bound now) and what they do.
/// </summary>
public static class UWHelpControls
{
    /// <summary>
    /// One line of the reference: Keys fills the label column and Text the description. Rows made
    /// by fRow set only Keys and Text, so Glyphs stays null for them.
    /// </summary>
    public sealed class Row
    {
        public string Keys;
        public string Text;
        /// <summary>The pad's button pictures, when the row shows them instead of its keys.</summary>
        public IReadOnlyList<Texture2D> Glyphs;
    }

    /// <summary>
    /// Title and Intro hold text that is already localised. Intro is null when a section has no
    /// intro, so a screen should skip it then. Rows keep the order they were added in, which is the
    /// order they are shown in.
    /// </summary>
    public sealed class Section
    {
        public string Title;
        public string Intro;
        public readonly List<Row> Rows = new List<Row>();
    }

    /// <summary>
    /// Put before the section title and intro keys and most row text keys. The classic key table
    /// and its easy movement row look up their keys without it.
    /// </summary>
    private const string Prefix = "help.controls.";

    /// <summary>
    /// Returns the scheme's own sections, then the pad section, then, on the modern scheme only,
    /// the pad pointer section.
    /// </summary>
    public static List<Section> Build(bool pbModern)
    {
        // Both builders return a new list, so adding the pad sections to it changes nothing
        // shared.
        List<Section> lOSections = pbModern ? fModern() : fClassic();
        lOSections.Add(fPad(pbModern));
        // The classic pad section has its own PadPointer row, so only the modern scheme gets a
        // separate pointer section.
        if (pbModern)
        {
            lOSections.Add(fPadPointer());
        }
        return lOSections;
    }

    private static List<Section> fModern()
    {
        // Use and Look are resolved once and passed into several formatted texts, so every row
        // names the same binding.
        string lsUse = fKey("ModernUse", "E");
        string lsLook = fKey("ModernLook", "L");
        string lsLeft = UWText.T(Prefix + "key.left_button");
        string lsRight = UWText.T(Prefix + "key.right_button");
        List<Section> lOSections = new List<Section>();

        Section lOPointer = fSection("modern.pointer.title", "modern.pointer.intro");
        fRow(lOPointer, lsRight, UWText.T(Prefix + "modern.pointer.right"));
        fRow(lOPointer, UWText.T(Prefix + "modern.pointer.locked"), UWText.F(Prefix + "modern.pointer.locked_text", lsUse, lsLook));
        fRow(lOPointer, UWText.T(Prefix + "modern.pointer.free"), UWText.F(Prefix + "modern.pointer.free_text", lsUse, lsLook));
        lOSections.Add(lOPointer);

        Section lOMoving = fSection("modern.moving.title", null);
        // The Move bindings are read by index 1, 3, 2 and 4 so the row comes out in W A S D order.
        // Each index has its own fallback letter for when that part is unbound.
        fRow(lOMoving, fKey("Move", "W", 1) + " " + fKey("Move", "A", 3) + " " + fKey("Move", "S", 2) + " " + fKey("Move", "D", 4),
            UWText.T(Prefix + "modern.moving.walk"));
        fRow(lOMoving, fKey("WalkSlow", UWText.T(Prefix + "key.left_shift")), UWText.T(Prefix + "modern.moving.walk_slow"));
        fRow(lOMoving, UWBindingInfo.EasyStepKeyNames(true), UWText.T(Prefix + "modern.moving.easy"));
        fRow(lOMoving, UWText.T(Prefix + "key.mouse"), UWText.T(Prefix + "modern.moving.mouse"));
        fRow(lOMoving, fKey("Jump", UWText.T(Prefix + "key.space")), UWText.T(Prefix + "modern.moving.jump"));
        // HoverHeight is read at binding indices 1 and 2, with fallbacks "-" and "=".
        fRow(lOMoving, fKey("HoverHeight", "-", 1) + " " + fKey("HoverHeight", "=", 2), UWText.T(Prefix + "modern.moving.hover"));
        lOSections.Add(lOMoving);

        Section lOActing = fSection("modern.acting.title", null);
        fRow(lOActing, UWText.F(Prefix + "modern.acting.tap", lsUse), UWText.T(Prefix + "modern.acting.tap_text"));
        fRow(lOActing, UWText.F(Prefix + "modern.acting.hold", lsUse), UWText.T(Prefix + "modern.acting.hold_text"));
        fRow(lOActing, lsLook, UWText.T(Prefix + "modern.acting.look"));
        fRow(lOActing, UWText.F(Prefix + "modern.acting.free_pointer", lsLeft), UWText.T(Prefix + "modern.acting.free_pointer_text"));
        lOSections.Add(lOActing);

        Section lOCombat = fSection("modern.combat.title", null);
        fRow(lOCombat, fKey("ModernReady", "Q"), UWText.T(Prefix + "modern.combat.ready"));
        fRow(lOCombat, UWText.F(Prefix + "modern.combat.held", lsLeft), UWText.T(Prefix + "modern.combat.held_text"));
        fRow(lOCombat, UWText.T(Prefix + "modern.combat.strike"), UWText.T(Prefix + "modern.combat.strike_text"));
        fRow(lOCombat, UWText.T(Prefix + "modern.combat.bow"), UWText.T(Prefix + "modern.combat.bow_text"));
        lOSections.Add(lOCombat);

        Section lOMagic = fSection("modern.magic.title", null);
        fRow(lOMagic, fKey("ModernRunes", "R"), UWText.T(Prefix + "modern.magic.runes"));
        fRow(lOMagic, UWText.T(Prefix + "modern.magic.runes_tab"), UWText.T(Prefix + "modern.magic.runes_tab_text"));
        fRow(lOMagic, UWText.T(Prefix + "modern.magic.spells_tab"), UWText.T(Prefix + "modern.magic.spells_tab_text"));
        fRow(lOMagic, UWText.T(Prefix + "modern.magic.targets"), UWText.T(Prefix + "modern.magic.targets_text"));
        fRow(lOMagic, UWText.T(Prefix + "modern.magic.active"), UWText.T(Prefix + "modern.magic.active_text"));
        lOSections.Add(lOMagic);

        Section lOBags = fSection("modern.bags.title", null);
        fRow(lOBags, fKey("ModernBags", "B"), UWText.T(Prefix + "modern.bags.bags"));
        fRow(lOBags, fKey("ToggleInventory", "I"), UWText.T(Prefix + "modern.bags.panel"));
        fRow(lOBags, lsLeft, UWText.T(Prefix + "modern.bags.left"));
        fRow(lOBags, UWText.F(Prefix + "key.shift_plus", lsLeft), UWText.T(Prefix + "modern.bags.split"));
        fRow(lOBags, lsRight, UWText.T(Prefix + "modern.bags.right"));
        fRow(lOBags, UWText.T(Prefix + "modern.bags.head"), UWText.T(Prefix + "modern.bags.head_text"));
        // A fixed label that is not read from the bindings, as is "1 - 9" in the conversation
        // section.
        fRow(lOBags, "1 - 0", UWText.T(Prefix + "modern.bags.action_bar"));
        fRow(lOBags, UWText.T(Prefix + "modern.bags.sleep_track"),
            UWText.F(Prefix + "modern.bags.sleep_track_text", fKey("KeyCamp", "F10"), fKey("KeyTrack", "F9")));
        lOSections.Add(lOBags);

        Section lOTalk = fSection("modern.conversation.title", null);
        fRow(lOTalk, "1 - 9", UWText.T(Prefix + "modern.conversation.answer"));
        fRow(lOTalk, UWText.T(Prefix + "modern.conversation.trading"), UWText.T(Prefix + "modern.conversation.trading_text"));
        lOSections.Add(lOTalk);

        Section lORest = fSection("modern.rest.title", null);
        fRow(lORest, fKey("ToggleMap", "M"), UWText.T(Prefix + "modern.rest.map"));
        fRow(lORest, fKey("ToggleHelp", "Tab"), UWText.T(Prefix + "modern.rest.help"));
        // The Escape row puts the name of the Menu action's first pad binding into its text, so
        // one row covers both keyboard and pad.
        fRow(lORest, UWText.T(Prefix + "key.escape"), UWText.F(Prefix + "modern.rest.escape", UWBindingInfo.PadName("Menu", 0)));
        fRow(lORest, UWText.T(Prefix + "modern.rest.save_keys"), UWText.T(Prefix + "modern.rest.save"));
        // The scheme switch is shown as Shift plus the ToggleScheme key. The same label appears in
        // the classic mouse section.
        fRow(lORest, UWText.F(Prefix + "key.shift_plus", fKey("ToggleScheme", "F2")), UWText.T(Prefix + "modern.rest.scheme"));
        fRow(lORest, fKey("ModernHideUi", "H"), UWText.T(Prefix + "modern.rest.hide_ui"));
        lOSections.Add(lORest);
        return lOSections;
    }

    private static List<Section> fClassic()
    {
        List<Section> lOSections = new List<Section>();
        Section lOMouse = fSection("classic.mouse.title", "classic.mouse.intro");
        fRow(lOMouse, UWText.T(Prefix + "key.left_button"), UWText.T(Prefix + "classic.mouse.left"));
        fRow(lOMouse, UWText.T(Prefix + "key.right_button"), UWText.T(Prefix + "classic.mouse.right"));
        fRow(lOMouse, UWText.F(Prefix + "key.shift_plus", fKey("ToggleScheme", "F2")), UWText.T(Prefix + "classic.mouse.scheme"));
        lOSections.Add(lOMouse);

        // The keys with their own names, as the Controls dialog lists them.
        Section lOKeys = fSection("classic.keys.title", "classic.keys.intro");
        // Each entry is an action name, the fallback key shown while it is unbound, and a text key
        // that is looked up without Prefix. The loop reads the three columns by index 0, 1 and 2.
        string[,] lsKeys =
        {
            { "KeyOptions", "F1", "keys.options" }, { "KeyTalk", "F2", "keys.talk" }, { "KeyGet", "F3", "keys.get" },
            { "KeyLook", "F4", "keys.look_mode" }, { "KeyFight", "F5", "keys.fight" }, { "KeyUse", "F6", "keys.use_mode" },
            { "KeyPanel", "F7", "keys.panel" }, { "KeyCast", "F8", "keys.cast" }, { "KeyTrack", "F9", "keys.track" },
            { "KeyCamp", "F10", "keys.camp" }, { "ToggleMap", "M", "keys.map" }, { "ToggleHelp", "Tab", "keys.help" },
            { "Jump", "Space", "keys.jump" }, { "LookUp", "Up", "keys.look_up" }, { "LookDown", "Down", "keys.look_down" },
            { "LookReset", "End", "keys.look_straight" }, { "ToggleFont", "F", "keys.font" },
        };
        for (int i = 0; i < lsKeys.GetLength(0); i++)
        {
            fRow(lOKeys, fKey(lsKeys[i, 0], lsKeys[i, 1]), UWText.T(lsKeys[i, 2]));
        }
        // The easy step key names fill the key column and are also passed into the description
        // text.
        fRow(lOKeys, UWBindingInfo.EasyStepKeyNames(false), UWText.F("keys.easy_movement", UWBindingInfo.EasyStepKeyNames(false)));
        lOSections.Add(lOKeys);
        return lOSections;
    }

    private static Section fPad(bool pbModern)
    {
        // Both schemes share one title key, but each has its own intro.
        Section lOPad = fSection("pad.title", pbModern ? "pad.intro" : "classic_pad.intro");
        // The classic pad rows end with an early return, so the modern rows below never run for
        // the classic scheme.
        if (!pbModern)
        {
            fRow(lOPad, UWText.T(Prefix + "key.left_stick"), UWText.T(Prefix + "classic_pad.walk"));
            fRow(lOPad, UWText.T(Prefix + "key.right_stick"), UWText.T(Prefix + "classic_pad.turn"));
            fRow(lOPad, fPadKey("Click"), UWText.T(Prefix + "classic_pad.left_button"));
            fRow(lOPad, fPadKey("PadPointer"), UWText.T(Prefix + "classic_pad.pointer"));
            fRow(lOPad, UWText.T(Prefix + "key.dpad"), UWText.T(Prefix + "classic_pad.scroll"));
            return lOPad;
        }
        fRow(lOPad, UWText.T(Prefix + "key.left_stick"), UWText.T(Prefix + "pad.walk"));
        fRow(lOPad, UWText.T(Prefix + "key.right_stick"), UWText.T(Prefix + "pad.look_around"));
        fRow(lOPad, fPadKey("ModernUse"), UWText.T(Prefix + "pad.use"));
        fRow(lOPad, fPadKey("ModernLook"), UWText.T(Prefix + "pad.look"));
        fRow(lOPad, fPadKey("Jump"), UWText.T(Prefix + "pad.jump"));
        fRow(lOPad, fPadKey("Back"), UWText.T(Prefix + "pad.back"));
        fRow(lOPad, fPadKey("ModernAttack"), UWText.T(Prefix + "pad.attack"));
        fRow(lOPad, fPadKey("ModernReady"), UWText.T(Prefix + "pad.ready"));
        fRow(lOPad, fPadKey("KeyCast"), UWText.T(Prefix + "pad.cast"));
        // Previous and next slot share one row, with their two pad labels joined by a space.
        fRow(lOPad, fPadKey("SlotPrevious") + " " + fPadKey("SlotNext"), UWText.T(Prefix + "pad.slot_pick"));
        fRow(lOPad, fPadKey("SlotUse"), UWText.T(Prefix + "pad.slot_use"));
        fRow(lOPad, fPadKey("ToggleInventory"), UWText.T(Prefix + "pad.character_panel"));
        fRow(lOPad, fPadKey("HoverHeight"), UWText.T(Prefix + "pad.sink_rise"));
        fRow(lOPad, fPadKey("ToggleMap"), UWText.T(Prefix + "pad.map"));
        fRow(lOPad, fPadKey("Menu"), UWText.T(Prefix + "pad.menu"));
        fRow(lOPad, fPadKey("PadPointer"), UWText.T(Prefix + "pad.pointer"));
        fRow(lOPad, fPadKey("RightClick"), UWText.T(Prefix + "pad.right_button"));
        return lOPad;
    }

    private static Section fPadPointer()
    {
        Section lOSection = fSection("pad_pointer.title", "pad_pointer.intro");
        fRow(lOSection, UWText.T(Prefix + "key.left_stick"), UWText.T(Prefix + "pad_pointer.move"));
        fRow(lOSection, fPadKey("Click"), UWText.T(Prefix + "pad_pointer.click"));
        fRow(lOSection, UWText.T(Prefix + "key.right_stick"), UWText.T(Prefix + "pad_pointer.scroll"));
        fRow(lOSection, UWText.T(Prefix + "key.dpad"), UWText.T(Prefix + "pad_pointer.dpad"));
        return lOSection;
    }

    /// <summary>
    /// A null psIntro gives a null Intro rather than a lookup of the bare prefix.
    /// </summary>
    private static Section fSection(string psTitle, string psIntro)
    {
        return new Section
        {
            Title = UWText.T(Prefix + psTitle),
            Intro = psIntro != null ? UWText.T(Prefix + psIntro) : null,
        };
    }

    /// <summary>
    /// Appends to the end of the section's rows, so the order of calls is the order on screen.
    /// </summary>
    private static void fRow(Section pOSection, string psKeys, string psText)
    {
        pOSection.Rows.Add(new Row { Keys = psKeys, Text = psText });
    }

    // The key an action is bound to now; the fallback while it is unbound.
    private static string fKey(string psAction, string psFallback, int piBinding = 0)
    {
        // piBinding defaults to 0, the action's first binding. Composite parts such as the Move
        // directions pass their own index.
        return UWBindingInfo.KeyName(psAction, piBinding, psFallback);
    }

    private static string fPadKey(string psAction)
    {
        // Always reads binding 0 and passes no fallback, so the label for an unbound pad action is
        // whatever PadName returns.
        return UWBindingInfo.PadName(psAction, 0);
    }
}
