/*
 * Builds, once, an in-memory lookup from string ids to English texts, together with a list of the
 * ids in the order they first arrived and a list of the ids that arrived again. The static
 * constructor calls fourteen section methods in a fixed sequence. Each of them passes id and text
 * pairs to fAdd, directly or, for the gamepad buttons, through fPadMore, and fAdd is the only code
 * that writes the three collections. fAdd lets a later pair replace an earlier text but keeps the
 * id's first place in Order, so the call sequence decides both the text an id ends with and where
 * the id stands. The texts are plain data: marks such as {0} and {1} are stored exactly as
 * written, and nothing here fills, counts or checks them.
 */
using System;
using System.Collections.Generic;

// The game's own texts, in English, each under an id.
namespace UWDataImport.UWData
{
    /// <summary>
    /// A static class has no instances. All state lives in the three public fields, and the static
    /// constructor fills them before any of them can be reached from outside the type.
    /// </summary>
    public static class UWTextEnglish
    {
        /// <summary>
        /// Keyed with the default string comparer, so ids match only when every character and its
        /// case agree: "setting.Game" and "setting.game" would be two separate entries. The
        /// readonly modifier fixes only the reference. Once the static constructor has run, code
        /// that holds the field can still add, replace or remove entries.
        /// </summary>
        public static readonly Dictionary<string, string> Table =
            new Dictionary<string, string>();

        // The ids in the order they were first added; an id added again
        // is noted in Twice.
        public static readonly List<string> Order = new List<string>();
        /// <summary>
        /// Gets the id once for every fAdd call after the first with that id, so an id passed three
        /// times appears here twice. The list can therefore hold repeats, and it stays empty only
        /// if no id was ever given twice. Its initializer, like those of Table and Order, runs
        /// before the static constructor's body, so fAdd never meets a null list.
        /// </summary>
        public static readonly List<string> Twice = new List<string>();

        /// <summary>
        /// Runs once, just before the first use of any static member. It fills everything by
        /// calling the section methods in this sequence. The sequence matters: it sets each id's
        /// position in Order, and for an id given in two sections it decides which text is kept. If
        /// any call throws, the type fails to initialize, and every later use of it throws a
        /// TypeInitializationException.
        /// </summary>
        static UWTextEnglish()
        {
            // Settings run first, so their ids open Order. This section also adds the
            // layout.preset ids at its end, so those three ids sit among the setting ids rather
            // than near the editor or menu texts.
            fSettings();
            // The setup section adds three msg.mods ids among its own. They therefore come before
            // every msg id that fMessages adds near the end of this sequence.
            fSetup();
            fKeys();
            // fPad reaches fPadMore as its last step, so the binding names, the button names and
            // the short hints form one unbroken run in Order.
            fPad();
            fHelp();
            fEditor();
            // fMenu and fHud run here, ahead of fEffects, even though the class declares them
            // after fMessages. Order follows this call sequence, not the sequence of the method
            // bodies in the file.
            fMenu();
            fHud();
            fEffects();
            fGrid();
            fGrammar();
            fMessages();
            // fPictures is declared between fEditor and fEffects but runs second to last. Its
            // picture ids therefore follow every msg id in Order.
            fPictures();
            // fLizard runs last, so its ids close Order. If one of them matched an id added
            // earlier, its text would replace the earlier one.
            fLizard();
        }

        /// <summary>
        /// Worked case on an empty table: fAdd("a", "x") finds no "a", adds it to Order and stores
        /// "x". A second call, fAdd("a", "y"), finds "a", adds it to Twice and overwrites the text
        /// with "y", while Order stays ["a"]. The last text given for an id wins, and the id keeps
        /// the place of its first arrival. A null id makes ContainsKey throw ArgumentNullException
        /// before anything is written. A null text is stored as it is.
        /// </summary>
        private static void fAdd(string psId, string psText)
        {
            // The check comes before the write. That way it tells whether an earlier call stored
            // the id, not whether this one did.
            if (Table.ContainsKey(psId))
            {
                // Twice is the only trace that a text was replaced. The earlier text itself is not
                // kept anywhere once the indexer below overwrites it.
                Twice.Add(psId);
            }
            else
            {
                // Only an id's first arrival extends Order, so Order never holds an id twice. As
                // long as fAdd is the only writer, Order's count equals Table's count.
                Order.Add(psId);
            }
            // The indexer adds a new entry or replaces the existing text. Unlike Dictionary.Add,
            // it does not throw on a repeated id, which is what lets a repeated id reach this line
            // after the Twice branch.
            Table[psId] = psText;
        }

        // The settings' names, hints and choices.
        private static void fSettings()
        {
            // Setting ids follow one pattern: setting.Name holds the label, setting.Name.hint an
            // explanation, and setting.Name.choice.value the text of one choice. The pattern
            // exists only in the ids written here; fAdd neither checks nor enforces it.
            fAdd("setting.GogInstallPath", "Game folder");
            // The second game's folder has an id of its own beside the first game's. They are
            // independent entries, so changing one text leaves the other untouched.
            fAdd("setting.GogInstallPathUw2", "Folder of Ultima Underworld II");
            fAdd("setting.ControlScheme", "Scheme");
            // A choice id ends in a lower-case value word after ".choice.". The text shown can
            // differ from that word in case, as here, or in wording, as with cool and Cooler
            // further down.
            fAdd("setting.ControlScheme.choice.original", "Original");
            fAdd("setting.ControlScheme.choice.modern", "Modern");
            fAdd("setting.ShowOpeningSequence", "Logos and intro at startup");
            fAdd("setting.CutsceneSubtitles", "Subtitles in cutscenes");
            // A long text is joined at compile time from several literals with +. Here every piece
            // but the last ends in a space. Removing that trailing space would run two words
            // together in the stored value.
            fAdd("setting.CutsceneSubtitles.hint",
                "The original shows a cutscene's text only where no "
                + "recording speaks it. On shows it with the recordings "
                + "too; Auto does when the language translates the "
                + "cutscene's texts.");
            // The three CutsceneSubtitles choices enter Order as auto, off, on, in this call
            // order, whatever order the hint uses to name them.
            fAdd("setting.CutsceneSubtitles.choice.auto", "Auto");
            fAdd("setting.CutsceneSubtitles.choice.off", "Off");
            fAdd("setting.CutsceneSubtitles.choice.on", "On");
            fAdd("setting.RunInBackground", "Keep running in the background");
            fAdd("setting.CheckForUpdates", "Check for new versions");
            // Here each continued piece begins with the space instead of ending with one. Either
            // form works as long as exactly one side of every join carries the space.
            fAdd("setting.CheckForUpdates.hint",
                "At most once a day the main menu asks GitHub for the"
                + " newest release and names a newer one beside the"
                + " version, with a click to its page. Nothing but that"
                + " request is sent, and nothing is downloaded.");
            fAdd("setting.ManualAttributes", "Choose attributes at creation");
            fAdd("setting.FixOriginalBugs", "Fix bugs of the original");
            // The hint names several separate cases in one value, separated by colons and commas
            // inside the text rather than by separate ids. It also names a documentation file, a
            // name that exists only inside this string.
            fAdd("setting.FixOriginalBugs.hint",
                "Fixes bugs of the original game that can cost you the"
                + " game: Goldthirst's gifts, Judy pushed into the"
                + " lava, the object a too heavy stack leaves behind in"
                + " a save, sticking to walls on ice under Levitate or"
                + " Fly. Off plays them as the original. Takes effect"
                + " at the next start or load. Docs/DEVIATIONS.md"
                + " lists them.");
            // A label may be split across source lines like a hint. The stored value is the
            // concatenation, so "Show every mantra and spell in the help" is one string.
            fAdd("setting.KnowledgeShowAll",
                "Show every mantra and spell in the help");
            fAdd("setting.KnowledgeShowAll.hint",
                "Off, the help's Mantras and Spells tabs show those the manual"
                + " names and those your character has learned in the game,"
                + " from books, writings, conversations, or by chanting and"
                + " casting. On, they show all of them at once.");
            fAdd("setting.LizardWords", "Lizard words");
            // The hint names the three choices with capitals. It is a separate entry from the
            // choice texts added next, so renaming a choice does not change the hint's wording.
            fAdd("setting.LizardWords.hint",
                "In the lizardmen's conversations, a word's meaning in"
                + " brackets behind it. Off shows the words as the original"
                + " does. Learned does it for the words Murgo has mimed for"
                + " you and lists them in the help's Mantras tab. All does it"
                + " for every word.");
            // The three LizardWords choices are added off, learned, all. Their texts are the
            // capitalised forms of those words.
            fAdd("setting.LizardWords.choice.off", "Off");
            fAdd("setting.LizardWords.choice.learned", "Learned");
            fAdd("setting.LizardWords.choice.all", "All");
            fAdd("setting.SkillRaises", "Skill raises");
            // The numbers and the chance the hint describes are words in a string. This class
            // computes nothing from them, and changing the text changes no rule.
            fAdd("setting.SkillRaises.hint",
                "Chanting a skill's mantra at a shrine raises it by one"
                + " to six points, depending on the governing attribute,"
                + " partly by chance. Off rolls anew each time, as the"
                + " original does. Highest always gives the most the"
                + " attribute allows. Fixed rolls once for each chant, so"
                + " loading again brings the same result. Trainers (UW2)"
                + " work the same way.");
            // SkillRaises uses the same off choice word as other settings, but each setting owns
            // its own "Off" entry. A table for another language can word each one differently
            // under its own id.
            fAdd("setting.SkillRaises.choice.off", "Off");
            fAdd("setting.SkillRaises.choice.highest", "Highest");
            fAdd("setting.SkillRaises.choice.fixed", "Fixed");
            // setting.IceGrip and its hint are added here, but its three choices come only after
            // the two PassPeaceful ids.
            fAdd("setting.IceGrip", "Ice grip");
            fAdd("setting.IceGrip.hint",
                "In Ultima Underworld II you slide on ice and cannot steer at"
                + " speed, as in the original. Half lets the ice follow your"
                + " steering with a delay: you drift on for about two seconds,"
                + " and it still bounces you off walls. Full makes flat ice"
                + " grip like ground, without sliding or bouncing off walls."
                + " Icy slopes always push you down as in the original, since"
                + " puzzles may need it. For every motion mode, at once.");
            // Added between IceGrip's hint and IceGrip's choices. In Order these two ids therefore
            // separate setting.IceGrip from setting.IceGrip.choice.off.
            fAdd("setting.PassPeaceful", "Walk through peaceful people");
            fAdd("setting.PassPeaceful.hint",
                "In Ultima Underworld II's castle you pass through people who"
                + " are not hostile, instead of waiting for them to step aside."
                + " Someone who turns hostile blocks your way again, and you"
                + " can still strike anyone. Off, as in the original.");
            // The choice ids still share the setting.IceGrip prefix. Grouping by id prefix finds
            // them together, but grouping by position in Order does not.
            fAdd("setting.IceGrip.choice.off", "Off");
            fAdd("setting.IceGrip.choice.half", "Half");
            fAdd("setting.IceGrip.choice.full", "Full");
            fAdd("setting.RemoveExploits",
                "Remove exploits of the original");
            // Uses the same two-line closing wording as the FixOriginalBugs hint, about taking
            // effect at the next start or load. The two are separate values.
            fAdd("setting.RemoveExploits.hint",
                "Removes harmless exploits of the original game: the debris of"
                + " a broken potion or scroll that casts its spell for ever."
                + " Off keeps them as in the original. Takes effect at the next"
                + " start or load. Docs/DEVIATIONS.md lists them.");
            fAdd("setting.Language", "Language");
            // The hint names the file name patterns of a language's files. This class reads no
            // files itself; it holds only the English texts built in code.
            fAdd("setting.Language.hint",
                "Takes effect at once; lines already in the message"
                + " scroll stay as they were. A language is two files in"
                + " the Languages folder beside the game: xx.tsv for"
                + " Underworld Revisited's texts, xx.strings.tsv for the"
                + " game's; what a file does not hold stays English.");
            // Holds the language's own name as a value under an ordinary setting id. Nothing in
            // the id or in fAdd sets it apart from the labels around it.
            fAdd("setting.Language.name", "English");
            fAdd("setting.Game", "Game");
            // The setting.Game choices for this label are added further down, after the SaveFolder
            // ids, so the label and its choices are apart in Order.
            fAdd("setting.Game.hint",
                "Which of the games in the installation runs; a switch starts"
                + " it from its main menu, and only the main menu offers it."
                + " Ultima Underworld II is in beta: the whole game can be"
                + " played, and reports of differences to the original are"
                + " welcome.");
            fAdd("setting.SaveFolder", "Save games");
            // The longest hint in this section, joined from many pieces that each end in a space
            // except the last. The name cloud_saves appears here as plain text, and again below as
            // a choice text of its own.
            fAdd("setting.SaveFolder.hint",
                "Where the save games of the GOG, Steam or EA app"
                + " installation are, for both games. Automatic takes the"
                + " folder the original last played from (its working"
                + " copy SAVE0), and without one cloud_saves when GOG's"
                + " DOSBox configuration mounts it. In cloud_saves a"
                + " slot that is empty there shows the installation's"
                + " save beneath, as DOSBox shows it, and every save"
                + " goes to cloud_saves. A DOSBox of your own may write"
                + " to the installation's folder instead.");
            // SaveFolder offers three choices: automatic, cloudsaves and installation. The
            // cloudsaves id drops the underscore that its text "cloud_saves" keeps.
            fAdd("setting.SaveFolder.choice.automatic", "Automatic");
            fAdd("setting.SaveFolder.choice.cloudsaves", "cloud_saves");
            fAdd("setting.SaveFolder.choice.installation",
                "Installation folder");
            // The two Game choices sit here, after the SaveFolder choices, apart from setting.Game
            // and its hint, which came before the SaveFolder label.
            fAdd("setting.Game.choice.uw1", "Ultima Underworld");
            fAdd("setting.Game.choice.uw2", "Ultima Underworld II");
            // ColourMode's label is followed by four choices: off, red, green and blue. Each
            // colour text names its deficiency in brackets.
            fAdd("setting.ColourMode", "Colour help");
            fAdd("setting.ColourMode.choice.off", "Off");
            fAdd("setting.ColourMode.choice.red", "Red (protanopia)");
            fAdd("setting.ColourMode.choice.green", "Green (deuteranopia)");
            fAdd("setting.ColourMode.choice.blue", "Blue (tritanopia)");
            // Strength, Brightness and Contrast are bare labels with no hint of their own.
            // "Strength" is also stored under three more ids further down, one per motion effect.
            fAdd("setting.ColourStrength", "Strength");
            fAdd("setting.ColourBrightness", "Brightness");
            fAdd("setting.ColourContrast", "Contrast");
            // The label and its hint form the only pair in this section about a single interface
            // element's colour; the colour choices themselves belong to ColourMode above.
            fAdd("setting.MarkPoison", "Hatch the health flask while poisoned");
            fAdd("setting.MarkPoison.hint",
                "The flask is red normally and green while poisoned - the one"
                + " pair a red-green deficiency cannot tell apart.");
            fAdd("setting.WindowTheme", "Window theme");
            // WindowTheme's hint names its two choices, Plain and Stone, which follow as choice
            // ids in lower case.
            fAdd("setting.WindowTheme.hint",
                "The look of these windows: Plain as before, or Stone in the"
                + " colours of the game's icon.");
            fAdd("setting.WindowTheme.choice.plain", "Plain");
            fAdd("setting.WindowTheme.choice.stone", "Stone");
            // WindowBackground has a label and two choices, gradient and clouds, but no hint id.
            fAdd("setting.WindowBackground", "Background");
            fAdd("setting.WindowBackground.choice.gradient", "Gradient");
            fAdd("setting.WindowBackground.choice.clouds", "Clouds");
            fAdd("setting.EasyMovementInterval", "Easy movement interval");
            // Labels for options that apply to only one control scheme carry "(modern)" at the end
            // of the text itself. No id segment marks this.
            fAdd("setting.MouseLookSpeed",
                "Mouse look speed (modern)");
            fAdd("setting.MouseInvertY",
                "Invert looking up and down (modern)");
            fAdd("setting.PointerSpeed", "Pointer speed");
            // The hint writes a space between the number and "%"; the same spacing appears in the
            // other percent texts of this table.
            fAdd("setting.PointerSpeed.hint",
                "In the game the mouse moves the game's own pointer: at 100 %"
                + " one step of the mouse is one pixel on the screen, without"
                + " acceleration. The menus use the system's pointer.");
            // A label joined from two literals. The join point has a space at the start of the
            // second piece.
            fAdd("setting.WalkSlowToggle",
                "Slow walk key switches on and off instead of being held"
                + " (modern)");
            fAdd("setting.AutoKey",
                "Automatically use keys (modern)");
            // The key letter in brackets is part of the label's text. Nothing here ties it to the
            // key actually bound.
            fAdd("setting.ModernFont",
                "Game texts in a modern font (key F)");
            fAdd("setting.ModernFont.hint",
                "The scroll, the conversations and the other texts of the"
                + " game in a modern font that is easier to read, instead of"
                + " the original one. The key F switches it in the game as"
                + " well.");
            // ModernPointerHold gets its label and hint here. The hint for AutoKey, whose label
            // came two labels earlier, follows.
            fAdd("setting.ModernPointerHold",
                "Hold the right button to look around (modern)");
            fAdd("setting.ModernPointerHold.hint",
                "Off, the right button switches between looking around and a"
                + " free pointer. On, the pointer is free and the view turns"
                + " only while the right button is held. The gamepad's right"
                + " stick button always switches, as with this option off.");
            // setting.AutoKey's hint is added after the ModernFont and ModernPointerHold ids, so
            // in Order it does not sit next to its label.
            fAdd("setting.AutoKey.hint",
                "On, using a locked door opens it with the fitting key from"
                + " your bags, and the crosshair shows the key beside the"
                + " door. Off, you use the key on the door yourself, as in"
                + " the original.");
            fAdd("setting.FreeOpensCharacter", "Character panel");
            // Of the three FreeOpens labels, only FreeOpensCharacter gets a hint id. The Runes and
            // Bags labels next have none.
            fAdd("setting.FreeOpensCharacter.hint",
                "The windows chosen here are there at once, without sliding"
                + " in, while the pointer is free, and close again when it"
                + " is locked. The bags open with the containers you had"
                + " open last. A window you opened yourself stays open, and"
                + " its key still slides it in as before.");
            fAdd("setting.FreeOpensRunes", "Rune panel");
            fAdd("setting.FreeOpensBags", "Bags");
            fAdd("setting.DebugKeys", "Debug keys on");
            // The hint speaks of debug keys left empty. The setup text that lists them is
            // setup.controls.debug_cleared in fSetup.
            fAdd("setting.DebugKeys.hint",
                "Keys for testing: noclip, the level keys, the debug display"
                + " and its tools. Switched on, a debug key whose key is"
                + " already used above is left empty.");
            // Four GamepadButtonStyle choices follow. Their ids are single lower-case words, and
            // the texts are the platform names as displayed.
            fAdd("setting.GamepadButtonStyle", "Button names");
            fAdd("setting.GamepadButtonStyle.choice.xbox", "Xbox");
            fAdd("setting.GamepadButtonStyle.choice.playstation", "PlayStation");
            fAdd("setting.GamepadButtonStyle.choice.nintendo", "Nintendo");
            fAdd("setting.GamepadButtonStyle.choice.steamdeck", "Steam Deck");
            // The stick options are labels only, with no hints. The two deadzone labels follow a
            // few lines down.
            fAdd("setting.StickLookSpeed", "Stick look speed");
            fAdd("setting.GamepadSwapSticks",
                "Swap the sticks (left-handed)");
            fAdd("setting.StickInvertY",
                "Invert looking up and down");
            fAdd("setting.GamepadButtonHints",
                "Button hints in the game (crosshair, action bar)");
            fAdd("setting.LeftStickDeadzone", "Left stick deadzone");
            fAdd("setting.RightStickDeadzone", "Right stick deadzone");
            // DisplayMode has two choices, window and borderless. The borderless text is joined
            // from one literal on the next line.
            fAdd("setting.DisplayMode", "Mode");
            fAdd("setting.DisplayMode.choice.window", "Window");
            fAdd("setting.DisplayMode.choice.borderless",
                "Borderless fullscreen");
            fAdd("setting.VSync", "Vertical sync");
            fAdd("setting.FrameRateLimit", "Frame limit");
            // The hint explains the frame limit's relation to vertical sync. The setting.VSync
            // label just above has no hint of its own.
            fAdd("setting.FrameRateLimit.hint",
                "Only without vertical sync: at most so many pictures a"
                + " second. With vertical sync the game draws as many as"
                + " the monitor shows, without tearing.");
            // These choice ids end in the number itself and store the same digits as text. Nothing
            // converts one into the other; the id and the value agree only because both are
            // written alike here. "none" is the one word choice.
            fAdd("setting.FrameRateLimit.choice.30", "30");
            fAdd("setting.FrameRateLimit.choice.60", "60");
            fAdd("setting.FrameRateLimit.choice.120", "120");
            fAdd("setting.FrameRateLimit.choice.144", "144");
            fAdd("setting.FrameRateLimit.choice.none", "None");
            // Music and sound each get an on-off label and a volume label, four bare labels in
            // all.
            fAdd("setting.MusicEnabled", "Music");
            fAdd("setting.MusicVolume", "Music volume");
            fAdd("setting.SoundEnabled", "Sound effects");
            fAdd("setting.SoundVolume", "Sound volume");
            fAdd("setting.MusicDevice", "Music played by");
            // The hint carries credit and licence wording for the sound material it describes.
            // This is display text only.
            fAdd("setting.MusicDevice.hint",
                "General MIDI: the game's MT-32 music on a soundfont cut from"
                + " FluidR3 GM (Frank Wen, MIT), its instruments matched to the"
                + " MT-32's by name - close, not the original's sound. MT-32:"
                + " the same music on Munt's emulation of the Roland MT-32, as"
                + " the game was written for it. Its ROMs belong to Roland and"
                + " do not come with the game; put your own control and PCM"
                + " ROM into the folder below.");
            // The three MusicDevice choices are adlib, gm and mt32. The texts spell the names out,
            // with a hyphen in "MT-32".
            fAdd("setting.MusicDevice.choice.adlib", "AdLib");
            fAdd("setting.MusicDevice.choice.gm", "General MIDI");
            fAdd("setting.MusicDevice.choice.mt32", "MT-32");
            fAdd("setting.MusicRecordings", "Music from recordings");
            // The hint maps file name numbers to pieces of music in prose. No table here holds
            // that mapping; it lives only in this sentence.
            fAdd("setting.MusicRecordings.hint",
                "Your own recordings of the music, one file per piece in the"
                + " folder below (UW1/Music), play in place of the device"
                + " above. Name each by the number of the game's piece:"
                + " 01.ogg for the introduction, 02 to 04 the levels, 05 to"
                + " 07 combat, 10 Armed, 11 Victory, 12 Death, 13 Fleeing,"
                + " 15 Maps and Legends (Ogg Vorbis or WAV). A piece without"
                + " a recording plays on the device.");
            // The second game's hint is stored under the first hint's id with ".uw2" appended, not
            // under a new setting name. Both are complete texts of their own, differing in the
            // folder and the piece numbers.
            fAdd("setting.MusicRecordings.hint.uw2",
                "Your own recordings of the music, one file per piece in the"
                + " folder below (UW2/Music), play in place of the device"
                + " above. Name each by the number of the game's piece:"
                + " 01.ogg for the main menu, 02 to 04 combat, 05 Armed,"
                + " 06 Victory, 07 Death, 10 to 17 the worlds' walking"
                + " themes; the cutscenes use further numbers (Ogg Vorbis"
                + " or WAV). A piece without a recording plays on the device.");
            fAdd("setting.ClassicWidescreen", "Classic screen widescreen");
            fAdd("setting.ViewAngle", "View");
            fAdd("setting.ViewGamma", "Gamma");
            // "1.00" in the hint is text only. This class holds no gamma value.
            fAdd("setting.ViewGamma.hint",
                "Lifts the dark tones of the 3D view, in both modes; the"
                + " interface keeps its colours. 1.00 is the picture as drawn.");
            fAdd("setting.TextureLook", "Textures");
            // The hint describes each of the three texture choices that follow: pixels, smooth and
            // xbr.
            fAdd("setting.TextureLook.hint",
                "How the world's pictures are drawn in Remastered - walls,"
                + " floors, ceilings, things, creatures and the weapon alike:"
                + " the original's pixels, smooth (filtered bilinear, as the"
                + " project's 2012 version) or xBR (scaled to four times their"
                + " size by the pixel art scaler). Outlines stay hard. xBR on"
                + " things and creatures from the next load of a game on.");
            fAdd("setting.TextureLook.choice.pixels", "Pixels");
            fAdd("setting.TextureLook.choice.smooth", "Smooth");
            fAdd("setting.TextureLook.choice.xbr", "xBR");
            // Two labels for the original-resolution option: one for the on-off switch and one for
            // its factor. Neither has a hint.
            fAdd("setting.OriginalWorldResolution",
                "World at the original's resolution");
            fAdd("setting.OriginalWorldResolutionFactor",
                "Resolution factor");
            fAdd("setting.PaletteAmbientOcclusion", "Ambient occlusion");
            // From here to PaletteGlow, each palette effect label is mostly followed directly by
            // its own hint, unlike the IceGrip and AutoKey ids above.
            fAdd("setting.PaletteAmbientOcclusion.hint",
                "Corners, joints and the floor along the walls get darker.");
            fAdd("setting.PaletteGrime", "Grime along the walls");
            // The grime hint names the palette's nearest colour. The colour choices themselves are
            // the PaletteGrimeTone ids next.
            fAdd("setting.PaletteGrime.hint",
                "Dirt where a wall or a step meets the floor hides the hard"
                + " edge, in the palette's colour nearest the tone. Grime"
                + " works in the Remastered mode too.");
            fAdd("setting.PaletteGrimeTone", "Grime colour");
            // The same four texts, No colour, Dirt, Moss and Soot, are added again as effects.tone
            // ids in fEffects. They are separate entries, so both sets must be edited to keep them
            // alike.
            fAdd("setting.PaletteGrimeTone.choice.none", "No colour");
            fAdd("setting.PaletteGrimeTone.choice.dirt", "Dirt");
            fAdd("setting.PaletteGrimeTone.choice.moss", "Moss");
            fAdd("setting.PaletteGrimeTone.choice.soot", "Soot");
            fAdd("setting.AmbientLight", "Ambient light");
            // "100 %" and "0 %" appear as words of the hint only. The setting's value range is not
            // held here.
            fAdd("setting.AmbientLight.hint",
                "How bright the world is without a light of your own, in"
                + " Remastered and Palette colours. 100 % is as shipped, 0 %"
                + " dark as in the original.");
            // The "(UW2)" tag is part of the label text. fEffects stores the same label under
            // effects.ice_relief.
            fAdd("setting.IceRelief", "Ice relief (UW2)");
            fAdd("setting.IceRelief.hint",
                "How deep the relief of the second game's ice is in"
                + " Remastered and Palette colours, against the walls'"
                + " relief. 100 % as the walls, 0 % smooth.");
            fAdd("setting.LightTone", "Light colour");
            fAdd("setting.LightTone.hint",
                "The colour of torches, lanterns, fires and spells in"
                + " Remastered. Palette colours keeps the original's colours.");
            // The cool choice reads "Cooler", not "Cool". effects.light.cool in fEffects stores
            // the same word.
            fAdd("setting.LightTone.choice.warm", "Warm");
            fAdd("setting.LightTone.choice.cool", "Cooler");
            fAdd("setting.LightTone.choice.white", "White");
            fAdd("setting.PaletteDepth", "Depth");
            fAdd("setting.PaletteDepth.hint",
                "Stones stand out from their joints and shift against them"
                + " as you move, with their shadow.");
            fAdd("setting.PaletteCavity", "Hollows");
            fAdd("setting.PaletteCavity.hint",
                "Joints and recesses get darker.");
            fAdd("setting.PaletteDitherCell", "Dither grain");
            // "320x200" in the hint is text only. No screen size is defined in this class.
            fAdd("setting.PaletteDitherCell.hint",
                "The size of the checker between two shades, in pixels of"
                + " the picture. Original is one pixel of the 320x200 screen.");
            // This choice id has no ".choice." segment, unlike the choice ids around it. Any
            // lookup must use this exact form.
            fAdd("setting.PaletteDitherCell.original", "Original");
            fAdd("setting.PaletteGroundShadows", "Ground shadows");
            fAdd("setting.PaletteGroundShadows.hint",
                "A dark patch under creatures and things, so they stand on"
                + " the ground.");
            // A label that carries its own explanation after a dash instead of a separate hint id.
            fAdd("setting.PaletteGlow",
                "Glow - lava and flames keep their full colour, in the dark too");
            fAdd("setting.PaletteLightSources", "Light sources");
            // The hint lists the light sources as prose; no list of them is held here.
            fAdd("setting.PaletteLightSources.hint",
                "Torches, candles, lanterns, fires, lava, glowing stones,"
                + " mushrooms and orbs light their surroundings by the"
                + " original's own light table, walls cast shadows, fire"
                + " flickers. The original lights only from you, so lit"
                + " places beyond your light show here, up to its farthest"
                + " drawing distance.");
            fAdd("setting.MotionSmoothing", "Motion");
            // The hint describes the three motion choices that follow: original, smooth and
            // modern.
            fAdd("setting.MotionSmoothing.hint",
                "Original: calculates like the original, including its"
                + " rounding. Smooth: the same rules without the rounding."
                + " Smooth moves the same at every frame rate and may be"
                + " easier on the stomach. Modern: you slide along walls"
                + " and round corners, the view stays where you look,"
                + " sideways and backwards are almost as fast as forwards."
                + " Jumps, steps and ledges stay as in the original.");
            fAdd("setting.MotionSmoothing.choice.original", "Original");
            fAdd("setting.MotionSmoothing.choice.smooth", "Smooth");
            fAdd("setting.MotionSmoothing.choice.modern", "Modern");
            fAdd("setting.SmoothRampTicks", "Response");
            fAdd("setting.SmoothRampTicks.hint",
                "How long it takes to get going and to stop in Smooth. 0.6 s"
                + " is the original on a slow PC, 0.3 s on the PC that DOSBox"
                + " at 30000 cycles stands for. Shorter feels more direct."
                + " Original uses its own frame rate for this.");
            // These choice ids end in a number and their texts give a time: 16 reads 0.6 s, 8
            // reads 0.3 s, 4 reads 0.15 s, so halving the number halves the time shown, and 0
            // reads "At once". Nothing here converts one into the other. The pairs are kept by
            // hand, and again under ModernRampTicks.
            fAdd("setting.SmoothRampTicks.choice.16", "0.6 s");
            fAdd("setting.SmoothRampTicks.choice.8", "0.3 s");
            fAdd("setting.SmoothRampTicks.choice.4", "0.15 s");
            fAdd("setting.SmoothRampTicks.choice.0", "At once");
            // ModernRampTicks repeats the label "Response" and the same four choice texts under
            // its own ids. A change to SmoothRampTicks' texts does not reach them.
            fAdd("setting.ModernRampTicks", "Response");
            fAdd("setting.ModernRampTicks.hint",
                "How long it takes to get going and to stop in Modern, a"
                + " value of its own beside Smooth's.");
            fAdd("setting.ModernRampTicks.choice.16", "0.6 s");
            fAdd("setting.ModernRampTicks.choice.8", "0.3 s");
            fAdd("setting.ModernRampTicks.choice.4", "0.15 s");
            fAdd("setting.ModernRampTicks.choice.0", "At once");
            fAdd("setting.MotionViewStepped", "Picture");
            // MotionViewStepped's hint limits it to one motion mode. The id itself does not say
            // so, only the text.
            fAdd("setting.MotionViewStepped.hint",
                "Only for Original. Even: the picture moves a little with"
                + " every screen refresh. Stepped: the picture only moves"
                + " when the game has calculated, like on an old PC."
                + " Smooth is always even.");
            fAdd("setting.MotionViewStepped.choice.even", "Even");
            fAdd("setting.MotionViewStepped.choice.stepped", "Stepped");
            fAdd("setting.OriginalFrameTicks", "Original fps");
            // The hint states how the numbers 64, 32 and 16 behave. The choice ids that follow,
            // 64, 32, 21 and 16, store the same digits as their texts.
            fAdd("setting.OriginalFrameTicks.hint",
                "How often per second the Original mode calculates. More is"
                + " not faster. The original rounds down after every"
                + " calculation, so with 64 you move a bit slower when"
                + " swimming or walking backwards, and you reach full speed"
                + " sooner. With 16 it is the other way round. 32 is like the"
                + " original in DOSBox at 30000 cycles. Smooth does not use"
                + " this setting.");
            fAdd("setting.OriginalFrameTicks.choice.64", "64");
            fAdd("setting.OriginalFrameTicks.choice.32", "32");
            fAdd("setting.OriginalFrameTicks.choice.21", "21");
            fAdd("setting.OriginalFrameTicks.choice.16", "16");
            // HeadBob, WeaponJitter and SwimView each add a mode label with off, original and
            // smooth choices, then a Strength label. That is twelve ids repeating the same four
            // texts under three names.
            fAdd("setting.HeadBobMode", "Head bob");
            fAdd("setting.HeadBobMode.choice.off", "Off");
            fAdd("setting.HeadBobMode.choice.original", "Original");
            fAdd("setting.HeadBobMode.choice.smooth", "Smooth");
            fAdd("setting.HeadBobStrength", "Strength");
            fAdd("setting.WeaponJitterMode", "Weapon");
            fAdd("setting.WeaponJitterMode.choice.off", "Off");
            fAdd("setting.WeaponJitterMode.choice.original", "Original");
            fAdd("setting.WeaponJitterMode.choice.smooth", "Smooth");
            fAdd("setting.WeaponJitterStrength", "Strength");
            fAdd("setting.SwimViewMode", "Swimming");
            fAdd("setting.SwimViewMode.choice.off", "Off");
            fAdd("setting.SwimViewMode.choice.original", "Original");
            fAdd("setting.SwimViewMode.choice.smooth", "Smooth");
            fAdd("setting.SwimViewStrength", "Strength");
            // "UI size" is the only text under the ModernUiPercent id. The percent appears only in
            // the id.
            fAdd("setting.ModernUiPercent", "UI size");
            fAdd("setting.InterfaceFont", "Font of the modern interface");
            // InterfaceFont's hint names a preset by its displayed name. That name is stored
            // separately under the menu and layout preset ids.
            fAdd("setting.InterfaceFont.hint",
                "The windows and parts of the modern scheme in the modern font"
                + " or in the original's. In the Classic Wide preset the switch"
                + " above decides, as on the classic screen.");
            fAdd("setting.InterfaceFont.choice.modern", "Modern");
            fAdd("setting.InterfaceFont.choice.original", "Original");
            // A part's show options.
            fAdd("setting.MinimapHidden", "Shown");
            // Each part that can be shown or hidden gets its own label and on-off choice pair with
            // the same three texts. The words are stored once per part, not shared.
            fAdd("setting.MinimapHidden.choice.on", "On");
            fAdd("setting.MinimapHidden.choice.off", "Off");
            fAdd("setting.ActionBarHidden", "Shown");
            fAdd("setting.ActionBarHidden.choice.on", "On");
            fAdd("setting.ActionBarHidden.choice.off", "Off");
            // MinimapTurns uses "North" as its label, with choices up and turns.
            fAdd("setting.MinimapTurns", "North");
            fAdd("setting.MinimapTurns.choice.up", "Up");
            fAdd("setting.MinimapTurns.choice.turns", "Turns");
            fAdd("setting.ModernCompass", "Shown");
            fAdd("setting.ModernCompass.choice.on", "On");
            fAdd("setting.ModernCompass.choice.off", "Off");
            fAdd("setting.ModernCompassDisc", "Look");
            fAdd("setting.ModernCompassDisc.choice.cross", "Cross");
            fAdd("setting.ModernCompassDisc.choice.disc", "Disc");
            // Outline settings add their choices off before on, while the Shown settings above add
            // on before off. This affects only the positions in Order.
            fAdd("setting.ModernCompassOutline", "Outline");
            fAdd("setting.ModernCompassOutline.choice.off", "Off");
            fAdd("setting.ModernCompassOutline.choice.on", "On");
            // ModernGemApart has three choices: shelf, apart and compass. The compass choice reads
            // "In compass", the same as editor.stands.in_compass in fEditor.
            fAdd("setting.ModernGemApart", "Power gem");
            fAdd("setting.ModernGemApart.choice.shelf", "Shelf");
            fAdd("setting.ModernGemApart.choice.apart", "Apart");
            fAdd("setting.ModernGemApart.choice.compass", "In compass");
            fAdd("setting.ModernFlasksApart", "Flasks");
            fAdd("setting.ModernFlasksApart.choice.shelf", "Shelf");
            fAdd("setting.ModernFlasksApart.choice.apart", "Apart");
            // The Look label, stored again here, also names the ModernCompassDisc setting above.
            // Each has its own id.
            fAdd("setting.ModernConversationOriginal", "Look");
            fAdd("setting.ModernConversationOriginal.choice.modern", "Modern");
            fAdd("setting.ModernConversationOriginal.choice.original",
                "Original");
            fAdd("setting.ModernConversationNoOutline", "Outline");
            fAdd("setting.ModernConversationNoOutline.choice.on", "On");
            fAdd("setting.ModernConversationNoOutline.choice.off", "Off");
            // "Text" is a label with no choices or hint. Its id ends in Percent, but the text
            // itself gives no unit.
            fAdd("setting.ConversationTextPercent", "Text");
            fAdd("setting.ModernCharacterPage", "Shown");
            fAdd("setting.ModernCharacterPage.choice.on", "On");
            fAdd("setting.ModernCharacterPage.choice.off", "Off");
            fAdd("setting.ModernStatsPanel", "Shown");
            fAdd("setting.ModernStatsPanel.choice.on", "On");
            fAdd("setting.ModernStatsPanel.choice.off", "Off");
            fAdd("setting.ModernRuneTablet", "Shown");
            fAdd("setting.ModernRuneTablet.choice.on", "On");
            fAdd("setting.ModernRuneTablet.choice.off", "Off");
            fAdd("setting.ModernRuneHollow", "Shown");
            fAdd("setting.ModernRuneHollow.choice.on", "On");
            fAdd("setting.ModernRuneHollow.choice.off", "Off");
            fAdd("setting.ModernRuneHollowOutline", "Outline");
            fAdd("setting.ModernRuneHollowOutline.choice.off", "Off");
            fAdd("setting.ModernRuneHollowOutline.choice.on", "On");
            // ModernSpellHollow's choices are row and hollow. The hollow text matches
            // editor.compass.hollow but is a separate entry.
            fAdd("setting.ModernSpellHollow", "Look");
            fAdd("setting.ModernSpellHollow.choice.row", "Row");
            fAdd("setting.ModernSpellHollow.choice.hollow", "Hollow");
            fAdd("setting.ModernStoneShelf", "Shown");
            fAdd("setting.ModernStoneShelf.choice.on", "On");
            fAdd("setting.ModernStoneShelf.choice.off", "Off");
            fAdd("setting.ModernStoneShelfWidth", "Width");
            fAdd("setting.ModernScroll", "Style");
            fAdd("setting.ModernScroll.choice.modern", "Modern");
            fAdd("setting.ModernScroll.choice.scroll", "Scroll");
            // Two labels, ModernScrollLines and ModernMessageLines, both read "Lines", and two,
            // ModernScrollWidth and ModernStoneShelfWidth, both read "Width". Each is its own
            // entry.
            fAdd("setting.ModernScrollLines", "Lines");
            fAdd("setting.ModernScrollWidth", "Width");
            fAdd("setting.ModernMessageLines", "Lines");
            fAdd("setting.ModernMessageFade", "Fade out");
            // Built-in layout presets.
            fAdd("layout.preset.custom", "Custom");
            // layout.preset.modern and layout.preset.classicmodular share their texts with
            // menu.preset.modern and menu.preset.classic_modular in fMenu. The menu ids spell
            // classic_modular with an underscore, these without.
            fAdd("layout.preset.modern", "Modern");
            fAdd("layout.preset.classicmodular", "Classic Modular");
        }

        // The setup's tabs, headings and explanations.
        private static void fSetup()
        {
            // The setup.bar ids name the setup tabs. gameplay, interface and mods are added
            // further down among the section texts, so the tab ids do not sit together in Order.
            fAdd("setup.bar.game", "Game");
            fAdd("setup.bar.motion", "Motion");
            fAdd("setup.bar.graphics", "Graphics");
            fAdd("setup.bar.display", "Display");
            fAdd("setup.bar.controls", "Controls");
            fAdd("setup.bar.sound", "Sound");
            fAdd("setup.bar.colours", "Colours");
            fAdd("setup.done", "Done");
            fAdd("setup.format.steps_off", "Off");
            // steps holds a {0} mark for a count, and steps_off is the word for the case with no
            // count. Which of the two applies is decided outside this table.
            fAdd("setup.format.steps", "{0} steps");
            fAdd("setup.game.title", "Game");
            fAdd("setup.bar.gameplay", "Gameplay");
            fAdd("setup.bar.interface", "Interface");
            fAdd("setup.interface.title", "Interface");
            // The interface intro points to the layout editor, whose texts are the editor ids in
            // fEditor.
            fAdd("setup.interface.intro",
                "How the interface looks and behaves, in both schemes. Where"
                + " things stand on the screen is set in the layout editor"
                + " (modern scheme, game menu).");
            fAdd("setup.interface.texts", "Texts");
            fAdd("setup.interface.modern", "Modern scheme");
            // The trailing colon is part of the value, as a lead-in to the FreeOpens labels stored
            // in fSettings.
            fAdd("setup.interface.freeopens",
                "Freeing the pointer opens:");
            fAdd("setup.interface.windows", "Windows");
            fAdd("setup.bar.mods", "Mods");
            fAdd("setup.gameplay.title", "Gameplay");
            // The gameplay intro and the "As the original" heading both speak of the off state of
            // the gameplay settings. Each is its own entry.
            fAdd("setup.gameplay.intro",
                "These options change how the game plays. Off is always as in"
                + " the original.");
            fAdd("setup.gameplay.original", "As the original");
            fAdd("setup.gameplay.aids", "Aids");
            fAdd("setup.game.installation", "Installation");
            fAdd("setup.game.other_folder", "Other folder...");
            // The four store names are short labels. "Own folder" under the store.other id is the
            // only one that is not a store's name.
            fAdd("setup.game.store.gog", "GOG");
            fAdd("setup.game.store.steam", "Steam");
            fAdd("setup.game.store.ea", "EA app");
            fAdd("setup.game.store.other", "Own folder");
            // saves takes one mark and saves_overlay takes two. A caller that fills the overlay
            // text must supply both {0} and {1}, or the second mark stays unresolved.
            fAdd("setup.game.saves", "Saves: {0}");
            fAdd("setup.game.saves_overlay",
                "Saves: {0}, a slot empty there from {1} beneath, as"
                + " in DOSBox");
            // The no-folder case has its own full text, with no mark.
            fAdd("setup.game.saves_none", "Saves: no save folder found");
            fAdd("setup.game.quit", "Quit");
            fAdd("setup.motion.title", "Motion");
            fAdd("setup.motion.hint",
                "How you move. The game uses the movement code of the"
                + " original. Here you choose how often it calculates and how"
                + " the picture follows.");
            // The bob hint covers the three view motions whose settings are in fSettings: HeadBob,
            // WeaponJitter and SwimView.
            fAdd("setup.motion.bob.hint",
                "The bobbing of the view and the weapon while walking, and"
                + " the rocking of the view while swimming: like the original,"
                + " smoothed with your own strength, or off if it makes you"
                + " uneasy.");
            fAdd("setup.graphics.title", "Graphics");
            fAdd("setup.graphics.mode", "Mode");
            // The three graphics mode names, Palette, Palette colours and Remastered, reappear
            // inside several hints in fSettings as plain words. Those words are not linked to
            // these ids.
            fAdd("setup.graphics.mode.palette", "Palette");
            fAdd("setup.graphics.mode.colours", "Palette colours");
            fAdd("setup.graphics.mode.remastered", "Remastered");
            fAdd("setup.graphics.mode.hint",
                "Palette: the original's picture. Palette colours: real"
                + " light and shadows, drawn in the original's colours."
                + " Remastered: the modern look.");
            fAdd("setup.graphics.effects", "Effects");
            fAdd("setup.graphics.effects.open", "Effects...");
            fAdd("setup.graphics.view_original", "Original");
            fAdd("setup.graphics.view_orig", "Orig.");
            // The numbers are part of the text. No size check is made here.
            fAdd("setup.graphics.factor_locked",
                "4x needs a window 1600 pixels tall");
            fAdd("setup.display.title", "Display");
            // The display section has two hints: one with an ".editor" suffix and a plain one.
            // Both are whole texts.
            fAdd("setup.display.hint.editor",
                "In the editor the Game view decides the size - the choice"
                + " is kept and takes effect in the built game.");
            fAdd("setup.display.hint",
                "Takes effect at once and is kept for the next start.");
            fAdd("setup.display.resolution", "Resolution");
            fAdd("setup.display.desktop", "(desktop)");
            fAdd("setup.controls.tab.keyboard", "Keyboard and mouse");
            fAdd("setup.controls.tab.gamepad", "Gamepad");
            // The keyboard hint speaks of the Escape key as plain text. The key's display name is
            // stored separately as help.controls.key.escape.
            fAdd("setup.controls.keyboard.hint",
                "Click an entry to change it, then press the new key or"
                + " mouse button. Escape keeps the old one. The pointer"
                + " movement itself is fixed, and the interface panels"
                + " always use the physical mouse buttons. The"
                + " gamepad has its own tab.");
            fAdd("setup.controls.press_key",
                "Press a key or button...");
            // The quotation marks around {0} are escaped with backslashes in the literal. The
            // stored text holds plain double quotes around the mark.
            fAdd("setup.controls.conflict_key",
                "This key is also used for \"{0}\".");
            fAdd("setup.controls.back_to_default", "Back to default");
            // {0} stands where a list of key names goes. This table stores no separator for that
            // list.
            fAdd("setup.controls.debug_cleared",
                "Left empty, their keys are used above: {0}");
            // The gamepad hint mirrors the keyboard hint's first sentence, adjusted for buttons.
            // The two are separate values.
            fAdd("setup.controls.gamepad.hint",
                "Click an entry to change it, then press the new button on"
                + " the gamepad. Escape on the keyboard keeps the old one."
                + " One stick walks, the other looks (in the classic scheme"
                + " it turns and tilts) - swap them below.");
            fAdd("setup.gamepad.press_button",
                "Press a button...");
            // Written the same way as conflict_key, with escaped quotes round the mark, but under
            // a setup.gamepad id rather than a setup.controls one.
            fAdd("setup.gamepad.conflict_button",
                "This button is also used for \"{0}\".");
            fAdd("setup.gamepad.no_pad", "no pad");
            // One mark followed by a space and a percent sign, matching the percent spacing of the
            // other texts here.
            fAdd("setup.gamepad.stick_now", "now {0} %");
            fAdd("setup.sound.title", "Sound");
            // The longest sound text, joined from seven literals that each end in a space except
            // the last.
            fAdd("setup.sound.hint",
                "Sound comes from the emulated AdLib card, as in 1992; the"
                + " music can also play its MT-32 version on General MIDI."
                + " The original only knew on and off, and the same two"
                + " switches sit in the options panel in the game; the"
                + " volumes are ours. The two switches belong to the save"
                + " game, as in the original - a save loaded here brings"
                + " the state it was saved with, the volumes stay.");
            // The MT-32 status texts each take one {0} mark, except mt32_no_roms, which is a fixed
            // sentence.
            fAdd("setup.sound.mt32_roms", "MT-32 ROMs: {0}");
            fAdd("setup.sound.mt32_problem", "MT-32: {0}");
            fAdd("setup.sound.mt32_no_roms",
                "no MT-32 or CM-32L ROMs in that folder");
            fAdd("setup.sound.mt32_missing",
                "the MT-32 emulation is missing on this system ({0})");
            fAdd("setup.sound.open_folder", "Open folder");
            fAdd("setup.mods.title", "Mods");
            // The bracketed "-mods" is part of the title text. Whether it shows depends on which
            // title id is chosen, which is not decided here.
            fAdd("setup.mods.title_overridden", "Mods (-mods)");
            fAdd("setup.mods.folder", "Folder: {0}");
            // The empty-mods text names the folder and the file types in prose. No list of types
            // is held here.
            fAdd("setup.mods.none",
                "No mods yet. A mod is a folder, a zip or an editor's"
                + " .uwmod in the folder Mods - the button below opens it.");
            fAdd("setup.mods.up", "Up");
            fAdd("setup.mods.down", "Down");
            // The file name order.json appears both here and in write_failed below. Both are plain
            // text.
            fAdd("setup.mods.next_start",
                "Changes take effect at the next start or load. The order"
                + " and the switches are kept in Mods/order.json.");
            // version, by and licence each wrap one {0} mark in a few words.
            fAdd("setup.mods.version", "version {0}");
            fAdd("setup.mods.kind_uwmod", "editor mod (.uwmod)");
            fAdd("setup.mods.by", "By {0}");
            fAdd("setup.mods.licence", "Licence: {0}");
            fAdd("setup.mods.state_loaded", "Loaded");
            fAdd("setup.mods.state_off", "Not loaded: switched off");
            fAdd("setup.mods.state_refused", "Not loaded: {0}");
            // These three msg.mods ids are added in the setup section, so they precede every id
            // from fMessages in Order even though they share its msg prefix.
            fAdd("msg.mods.save_differs",
                "This save game was made with other mods.");
            fAdd("msg.mods.save_missing", "Not in force now: {0}");
            fAdd("msg.mods.save_new", "New since: {0}");
            // Takes two marks in the first sentence, {0} then {1} in brackets. The rest of the
            // text has none.
            fAdd("setup.mods.conflict",
                "Not loaded: changes the same files as {0} ({1}), which"
                + " comes first. Switch one of them off, or move this one"
                + " above it to load it instead.");
            fAdd("setup.mods.no_readme", "This mod has no description.");
            fAdd("setup.mods.write_failed",
                "order.json could not be written: {0}");
            fAdd("setup.mods.other_game",
                "Not loaded: for {0} only");
            fAdd("setup.mods.where",
                "In Mods: {0}");
            // The four fix texts each explain one way loading a mod can fail. Which one applies is
            // decided outside this class.
            fAdd("setup.mods.fix_no_manifest",
                "A zip needs its mod.json at the top or in its one top"
                + " folder. A plain folder without a mod.json is taken"
                + " as a folder of mods and searched one level deeper.");
            fAdd("setup.mods.fix_bad_manifest",
                "The mod.json cannot be read - the line above says"
                + " where. Check the commas, the quotation marks and"
                + " the brackets.");
            // The id rule is stated in prose. Nothing here checks any mod id against it.
            fAdd("setup.mods.fix_no_id",
                "The mod.json needs an id of lower case letters, digits,"
                + " - and ., the same in every version - by custom"
                + " yourname.mod-name.");
            fAdd("setup.mods.fix_bad_zip",
                "The zip cannot be opened: it may be damaged or no zip"
                + " at all. Download or pack it again, or put in the"
                + " unpacked folder instead.");
            fAdd("setup.game.open_log", "Log");
            fAdd("setup.game.open_mods", "Mods");
            fAdd("setup.game.open_userdata", "UserData");
            // Two of the portable texts carry a mark: portable_problem with {0} in brackets, and
            // portable_failed after a colon.
            fAdd("setup.game.portable", "Portable: data in UserData beside the game");
            fAdd("setup.game.portable_problem", "Portable: UserData beside the game cannot be written ({0})");
            fAdd("setup.game.user_folder", "Settings in the user folder");
            fAdd("setup.game.make_portable", "Make portable");
            fAdd("setup.game.portable_restart", "Made portable - restart the game to use it");
            fAdd("setup.game.portable_failed", "Not made portable: {0}");
            // recordings takes one count mark, and recordings_none is the separate text for an
            // empty folder.
            fAdd("setup.sound.recordings", "Recordings: {0} pieces");
            fAdd("setup.sound.recordings_none", "Recordings: none in this folder");
            fAdd("setup.colours.title", "Colours");
            // The colours hint describes the ColourMode setting. Its choice texts are in
            // fSettings.
            fAdd("setup.colours.hint",
                "Pulls apart the colours that are hard to tell apart, for"
                + " the whole game. It is the usual daltonisation: what the"
                + " eye loses is put back into the channels it can see.");
            // The three flask names are labels; the poisoned one pairs with the MarkPoison setting
            // in fSettings.
            fAdd("setup.colours.flask.health", "Health");
            fAdd("setup.colours.flask.poisoned", "Poisoned");
            fAdd("setup.colours.flask.mana", "Mana");
            fAdd("setup.palette.title", "Palette effects");
            fAdd("setup.palette.drag", "drag here to move");
            // Two palette hints follow: the plain one and one with the ".not_low" suffix. Each
            // ends with the same "0 is off." sentence.
            fAdd("setup.palette.hint",
                "Our own effects for the original's palette (mode Palette)."
                + " They only make a surface lighter or darker by the"
                + " original's shade steps, so every pixel keeps a palette"
                + " colour - but turned up they quickly take away the look of"
                + " the original. 0 is off.");
            fAdd("setup.palette.hint.not_low",
                "Our own effects for the original's palette - they show in the"
                + " mode Palette only, which is not chosen at the moment. 0 is off.");
            // The four palette presets are off, subtle, full and own, stored with capitalised
            // texts.
            fAdd("setup.palette.preset", "Preset");
            fAdd("setup.palette.preset.off", "Off");
            fAdd("setup.palette.preset.subtle", "Subtle");
            fAdd("setup.palette.preset.full", "Full");
            fAdd("setup.palette.preset.own", "Own");
            fAdd("setup.folder.title", "Game folder");
            // hint and hint2 name the same files. hint2 adds a sentence about save games.
            fAdd("setup.folder.hint",
                "Choose the folder of your GOG, Steam or EA app installation of Ultima"
                + " Underworld - the one that contains game.gog (GOG) or"
                + " game.bin (Steam, in the EA app's DATA folder).");
            fAdd("setup.folder.hint2",
                "Choose the folder of your GOG, Steam or EA app installation of Ultima"
                + " Underworld II if it lies apart from the first game's - the"
                + " one that contains game.gog or game.bin. The save games of"
                + " that installation are used.");
            // Two spaces stand between the colon and {0}. That spacing is part of the stored
            // value.
            fAdd("setup.folder.found", "Found:  {0}");
            fAdd("setup.folder.drives", "Drives:");
            fAdd("setup.folder.home", "Home");
            fAdd("setup.folder.up", "Up");
            fAdd("setup.folder.none_found",
                "No GOG, Steam or EA app installation was found in the usual folders. Please"
                + " choose it.");
            fAdd("setup.folder.unreadable", "This folder cannot be read: {0}");
            // usable and no_image each take one mark, at the start and in the middle of the
            // sentence.
            fAdd("setup.folder.usable", "{0} found - this folder can be used.");
            fAdd("setup.folder.no_image", "No {0} in this folder.");
            fAdd("setup.folder.choose",
                "Choose the drive and folder of your GOG, Steam or EA app installation.");
            // The last folder texts are status lines and two button labels, none with marks.
            fAdd("setup.folder.preparing", "Preparing the game data...");
            fAdd("setup.folder.no_data",
                "The game data could not be read from this folder.");
            fAdd("setup.folder.use", "Use this folder");
            fAdd("setup.folder.cancel", "Cancel");
        }

        // The names of the bindable keys.
        private static void fKeys()
        {
            // These two ids wrap a {0} mark with the scheme's name in brackets. The text put into
            // the mark is not held by these ids.
            fAdd("keys.scheme.classic", "{0} (classic)");
            fAdd("keys.scheme.modern", "{0} (modern)");
            fAdd("keys.walk_forward", "Walk forward");
            fAdd("keys.walk_backward", "Walk backward");
            // The bracketed scheme note is part of the key name. The label reads the same in both
            // schemes.
            fAdd("keys.left", "Left (modern: strafe)");
            fAdd("keys.right", "Right (modern: strafe)");
            fAdd("keys.turn_left", "Turn left");
            fAdd("keys.turn_right", "Turn right");
            fAdd("keys.strafe_left", "Strafe left");
            fAdd("keys.strafe_right", "Strafe right");
            fAdd("keys.jump", "Jump");
            fAdd("keys.jump_second", "Jump (second key)");
            fAdd("keys.walk_slowly", "Walk slowly");
            // The mark stands before the letter X with a space between. The letter itself is fixed
            // in the text.
            fAdd("keys.easy_movement", "Easy movement with {0} X");
            fAdd("keys.sink", "Sink while flying");
            fAdd("keys.rise", "Rise while flying");
            fAdd("keys.look_down", "Look down");
            fAdd("keys.look_straight", "Look straight");
            fAdd("keys.look_up", "Look up");
            fAdd("keys.character_panel", "Character panel");
            fAdd("keys.bags", "Bags");
            fAdd("keys.look", "Look");
            fAdd("keys.runes", "Runes and spells");
            fAdd("keys.hide_ui", "Hide the interface");
            fAdd("keys.use", "Use, talk, pick up");
            fAdd("keys.ready", "Draw or put away the weapon");
            // One text serves every action bar slot, with the slot's number in the mark.
            fAdd("keys.slot", "Action bar slot {0}");
            fAdd("keys.switch_scheme", "Switch control scheme (with Shift)");
            fAdd("keys.cursor_drag", "Walk, drag, attack");
            fAdd("keys.interact", "Look and use");
            fAdd("keys.map", "Open the map");
            fAdd("keys.font", "Switch the font");
            // The bracket note is text only; nothing here ties it to a modifier check.
            fAdd("keys.help", "Open the help (not with Alt)");
            fAdd("keys.options", "Options");
            fAdd("keys.talk", "Talk mode");
            fAdd("keys.get", "Get mode");
            fAdd("keys.look_mode", "Look mode");
            fAdd("keys.fight", "Fight (draw the weapon)");
            fAdd("keys.use_mode", "Use mode");
            fAdd("keys.panel", "Turn the panel");
            fAdd("keys.cast", "Cast the runes on the shelf");
            fAdd("keys.track", "Track (look for creatures nearby)");
            fAdd("keys.camp", "Make camp");
            // Debug key names that need Shift say so in brackets inside the value. Noclip and Full
            // bright do not.
            fAdd("keys.debug.display",
                "Debug display (with Shift)");
            fAdd("keys.debug.jump",
                "Jump to a level and tile (with Shift)");
            fAdd("keys.debug.spells",
                "Spell list (with Shift)");
            fAdd("keys.debug.noclip", "Noclip");
            fAdd("keys.debug.deeper",
                "A level deeper (in noclip)");
            fAdd("keys.debug.up",
                "A level back up (in noclip)");
            fAdd("keys.debug.bright", "Full bright");
            fAdd("keys.debug.cast",
                "Nearest creature casts (with Shift)");
            fAdd("keys.debug.renderer",
                "Renderer values to a file (with Shift)");
        }

        // The gamepad: its bindings, button names and hints.
        private static void fPad()
        {
            // The bindable gamepad inputs.
            fAdd("pad.binding.use", "Use (held: use directly)");
            // A binding whose held or tapped use differs keeps both meanings in one value, with
            // the held form in brackets. No separate id exists for the held action.
            fAdd("pad.binding.look", "Look");
            fAdd("pad.binding.back", "Close what is open");
            fAdd("pad.binding.jump", "Jump");
            fAdd("pad.binding.character_panel",
                "Character panel (held: every bag)");
            fAdd("pad.binding.attack", "Draw the weapon and strike");
            fAdd("pad.binding.ready", "Draw or put away the weapon");
            fAdd("pad.binding.cast",
                "Cast the runes (held: rune panel)");
            fAdd("pad.binding.slot_previous", "Action bar: previous slot");
            fAdd("pad.binding.slot_next", "Action bar: next slot");
            fAdd("pad.binding.slot_use", "Action bar: use the slot");
            // "(tapped)" marks the short press here and on the menu binding. The held meanings of
            // these buttons appear in the help texts.
            fAdd("pad.binding.map", "Open the map (tapped)");
            fAdd("pad.binding.sink", "Sink while flying");
            fAdd("pad.binding.rise", "Rise while flying");
            fAdd("pad.binding.menu", "Menu (tapped)");
            fAdd("pad.binding.hide_ui", "Hide the interface (held)");
            fAdd("pad.binding.help", "Help (held)");
            fAdd("pad.binding.pointer", "Pointer on the stick, on or off");
            // click and click_second, and context and context_second, are pairs of bindings for
            // the same pointer action. The second text adds ", second button".
            fAdd("pad.binding.click",
                "Pointer: click (held: drag)");
            fAdd("pad.binding.click_second",
                "Pointer: click, second button");
            fAdd("pad.binding.context", "Pointer: right button");
            fAdd("pad.binding.context_second",
                "Pointer: right button, second button");
            // Called last, so fPadMore's button names and hints follow the bindings in Order. It
            // is private and this is its only call, so it runs only during the static constructor.
            fPadMore();
        }

        /// <summary>
        /// Adds the button names and the short pad hints through fAdd. It depends on the three
        /// collections already holding their empty instances, which holds because it runs only from
        /// fPad inside the static constructor.
        /// </summary>
        private static void fPadMore()
        {
            // The button names cover more than one pad family, such as menu and view beside cross,
            // circle, square and triangle. Which name a pad uses is not chosen here.
            fAdd("pad.button.menu", "Menu");
            fAdd("pad.button.view", "View");
            fAdd("pad.button.cross", "Cross");
            fAdd("pad.button.circle", "Circle");
            fAdd("pad.button.square", "Square");
            fAdd("pad.button.triangle", "Triangle");
            fAdd("pad.button.options", "Options");
            fAdd("pad.button.share", "Share");
            // Stick and d-pad names use short forms such as "L stick" and "D-pad up". The help has
            // its own longer key names under help.controls.key.
            fAdd("pad.button.left_stick", "L stick");
            fAdd("pad.button.right_stick", "R stick");
            fAdd("pad.button.dpad_up", "D-pad up");
            fAdd("pad.button.dpad_down", "D-pad down");
            fAdd("pad.button.dpad_left", "D-pad left");
            fAdd("pad.button.dpad_right", "D-pad right");
            // The pad hints are short lower-case words, unlike the capitalised button names above.
            fAdd("pad.hint.count", "count");
            fAdd("pad.hint.take", "take");
            fAdd("pad.hint.cancel", "cancel");
            fAdd("pad.hint.step", "step");
            fAdd("pad.hint.choose", "choose");
            fAdd("pad.hint.pointer", "pointer");
            fAdd("pad.hint.cast", "cast");
            fAdd("pad.hint.look", "look");
            fAdd("pad.hint.close", "close");
            // The spaces around the slash are part of the value.
            fAdd("pad.hint.take_put", "take / put");
            fAdd("pad.hint.menu", "menu");
        }

        // The help: its tabs, the stats, the map, the spells, the mantras,
        // the teachers, the manual and the controls.
        private static void fHelp()
        {
            // The help.tab ids name the help's tabs. The Teachers tab id is added much later,
            // among the mantra and teacher texts.
            fAdd("help.tab.stats", "Stats");
            fAdd("help.tab.map", "Map");
            fAdd("help.tab.notes", "Notes");
            fAdd("help.tab.spells", "Spells");
            fAdd("help.tab.mantras", "Mantras");
            fAdd("help.tab.manual", "Manual");
            fAdd("help.tab.controls", "Controls");
            fAdd("help.stats.title", "Stats");
            fAdd("help.stats.no_character", "No character is loaded.");
            fAdd("help.stats.attributes", "Attributes");
            fAdd("help.stats.can_carry", "Can still carry");
            // stones wraps one {0} mark. load_value further down takes two marks for the same
            // unit.
            fAdd("help.stats.stones", "{0} stones");
            fAdd("help.stats.skills", "Skills");
            fAdd("help.stats.hide_hidden", "Hide the hidden values");
            fAdd("help.stats.show_hidden", "Show the hidden values");
            // The hidden values' texts follow: food, fatigue, poison, hallucination and skill
            // points, each a label and, for most, a note.
            fAdd("help.stats.hidden_intro",
                "The game keeps these, but shows them only as words or not"
                + " at all.");
            fAdd("help.stats.food", "Food");
            // The numbers in the food and fatigue notes are part of the sentences. No value is
            // computed from them here.
            fAdd("help.stats.food_note",
                "255 is full; the status line changes every 30.");
            fAdd("help.stats.fatigue", "Fatigue");
            fAdd("help.stats.fatigue_note",
                "0 is rested; the status line changes every 23.");
            fAdd("help.stats.poison", "Poison");
            fAdd("help.stats.hallucination", "Hallucination");
            // Three hallucination texts; only the palette one takes a {0} mark.
            fAdd("help.stats.hallucination.scrambled", "scrambled textures");
            fAdd("help.stats.hallucination.palette", "palette {0}");
            fAdd("help.stats.hallucination.light_table", "dark light table");
            fAdd("help.stats.hallucination_note",
                "A mushroom adds one, the potion sets three; one wears off"
                + " every 21 seconds.");
            fAdd("help.stats.skill_points", "Unspent skill points");
            // The plain note and the one with the "_uw2" suffix each take one {0} mark for the
            // experience step.
            fAdd("help.stats.skill_points_note",
                "A mantra at a shrine spends them. One more every {0}"
                + " experience and every level.");
            fAdd("help.stats.skill_points_note_uw2",
                "A trainer spends them in conversation. One more every {0}"
                + " experience and every level.");
            fAdd("help.stats.experience", "Exact experience");
            fAdd("help.stats.next_level", "Next level");
            // Four next_level texts: next_level_none and next_level_at take no mark,
            // next_level_capped takes one, and next_level_value takes two, the second inside
            // brackets.
            fAdd("help.stats.next_level_none", "none, this is the highest");
            fAdd("help.stats.next_level_capped",
                "none, no levels past {0} experience");
            fAdd("help.stats.next_level_at", "Next level at");
            fAdd("help.stats.next_level_value", "{0} ({1} to go)");
            fAdd("help.stats.load", "Load");
            fAdd("help.stats.load_value", "{0} of {1} stones");
            fAdd("help.stats.worn_magic", "Worn magic");
            fAdd("help.stats.no_inventory", "No inventory.");
            fAdd("help.stats.curse", "Curse");
            // when_striking and not_in_effect wrap one mark with a bracketed note, and curse_value
            // below wraps one mark with a phrase.
            fAdd("help.stats.when_striking", "{0} (when striking)");
            fAdd("help.stats.not_in_effect", "{0} (not in effect here)");
            fAdd("help.stats.nothing_enchanted", "Nothing worn is enchanted.");
            fAdd("help.stats.together",
                "Together, without cast spells:");
            fAdd("help.stats.protection", "Protection");
            // This value takes four marks in a fixed sequence, {0} to {3}, named head, body, hands
            // and legs. A caller must supply all four in that order.
            fAdd("help.stats.protection_value",
                "head {0}, body {1}, hands {2}, legs {3}");
            fAdd("help.stats.resistance", "Resistance");
            fAdd("help.stats.light", "Light");
            fAdd("help.stats.movement", "Movement");
            fAdd("help.stats.stealth", "Stealth");
            fAdd("help.stats.immunity", "Immunity");
            fAdd("help.stats.regeneration", "Regeneration");
            fAdd("help.stats.curse_value", "{0} dice of eight, now and then");
            fAdd("help.stats.maze", "Maze navigation");
            // maze_value and dragon_boots_value are fixed phrases with no marks, each paired with
            // its label on the line above.
            fAdd("help.stats.maze_value", "shows the way in Tybal's maze");
            fAdd("help.stats.dragon_boots", "Dragon skin boots");
            fAdd("help.stats.dragon_boots_value", "no harm from lava");
            // Nine slot names follow, from weapon hand to boots.
            fAdd("help.stats.slot.weapon_hand", "Weapon hand");
            fAdd("help.stats.slot.shield_hand", "Shield hand");
            fAdd("help.stats.slot.left_ring", "Left ring");
            fAdd("help.stats.slot.right_ring", "Right ring");
            fAdd("help.stats.slot.helmet", "Helmet");
            fAdd("help.stats.slot.chest", "Chest");
            fAdd("help.stats.slot.gloves", "Gloves");
            fAdd("help.stats.slot.legs", "Legs");
            fAdd("help.stats.slot.boots", "Boots");
            fAdd("help.map.title", "Map");
            fAdd("help.map.no_level", "No level is loaded.");
            // no_map and no_map_uw2 are separate sentences for the two games' cases.
            fAdd("help.map.no_map",
                "You carry no map. Pick it up again to see it here.");
            fAdd("help.map.no_map_uw2", "This level has no map.");
            // The level text takes one {0} mark at its start and then two fixed sentences.
            fAdd("help.map.level",
                "Level {0}. The wheel zooms; notes are written on the map"
                + " itself.");
            fAdd("help.notes.intro", "Your own notes, kept with the save game.");
            fAdd("help.spells.title", "Spells");
            // The spells intro states the casting rule as text. This table holds no circle or mana
            // numbers apart from what the texts say.
            fAdd("help.spells.intro",
                "Put the runes on the shelf from the rune bag, then click"
                + " the shelf to cast. A spell costs three mana per circle,"
                + " and your level halved (rounded up) must reach its circle."
                + " Click a spell here to lay its runes into the hollow; grey"
                + " runes are not in your bag yet.");
            // hide_more and show_more form a pair of opposite labels, like the mantras pair
            // further down.
            fAdd("help.spells.hide_more",
                "Hide the spells the manual does not name");
            fAdd("help.spells.show_more",
                "Show the spells the manual does not name");
            // Two spaces stand on each side of the dash. hud.runes.circle in fHud stores the same
            // value under its own id.
            fAdd("help.spells.circle", "Circle {0}  -  {1} mana");
            fAdd("help.spells.in_hollow", "(in the hollow)");
            // What each spell does.
            fAdd("help.spells.note.0", "Lights up the surroundings for a while.");
            // The help.spells.note ids carry a number from 0 to 46. This section adds 40 of them
            // and none for 5, 6, 17, 18, 25, 31 or 38.
            fAdd("help.spells.note.1",
                "Protects against blows like a full suit of armour, for a"
                + " while.");
            fAdd("help.spells.note.2", "Shoots a magic missile at a target.");
            fAdd("help.spells.note.3", "Conjures a meal.");
            fAdd("help.spells.note.4",
                "Muffles your steps for a short time, so creatures notice you"
                + " less.");
            // note.7 follows note.4 directly, with no ids for 5 and 6 between them.
            fAdd("help.spells.note.7",
                "Lets you drift down gently for a short time.");
            fAdd("help.spells.note.8", "Heals light wounds.");
            fAdd("help.spells.note.9",
                "Tells you of creatures nearby that you cannot see.");
            fAdd("help.spells.note.10",
                "May make a foe lose heart and run.");
            fAdd("help.spells.note.11",
                "Lays a ward that tells you when something disturbs it.");
            fAdd("help.spells.note.12",
                "You move faster than your foes, for a while.");
            fAdd("help.spells.note.13",
                "Makes you harder to see for a short time.");
            fAdd("help.spells.note.14", "Lets you see in the dark, for a while.");
            fAdd("help.spells.note.15", "Hurls a lightning bolt at a target.");
            fAdd("help.spells.note.16", "Spikes a door shut.");
            // note.19 follows note.16, with no ids for 17 and 18 between them.
            fAdd("help.spells.note.19", "Heals serious wounds.");
            fAdd("help.spells.note.20",
                "Lifts you straight up into the air for a short time.");
            fAdd("help.spells.note.21", "Poisons a foe.");
            fAdd("help.spells.note.22",
                "Gives some protection from fire for a short time.");
            fAdd("help.spells.note.23", "Disarms a trap you aim at.");
            fAdd("help.spells.note.24", "Hurls a fireball at a target.");
            // note.26 follows note.24, with no id for 25.
            fAdd("help.spells.note.26",
                "Tells you what magic an object holds.");
            fAdd("help.spells.note.27",
                "Makes you proof against missiles, for a while.");
            fAdd("help.spells.note.28", "Unlocks a locked door or chest.");
            fAdd("help.spells.note.29", "Cures poison.");
            fAdd("help.spells.note.30", "Heals you completely.");
            // note.32 follows note.30, with no id for 31.
            fAdd("help.spells.note.32",
                "Takes you to your moonstone at once.");
            fAdd("help.spells.note.33", "Holds a foe in place.");
            fAdd("help.spells.note.34",
                "Bright light for a long time.");
            fAdd("help.spells.note.35",
                "Lets you take and use a single object from afar, for a"
                + " while.");
            fAdd("help.spells.note.36",
                "Lets you fly for a while, then glide to the ground.");
            fAdd("help.spells.note.37",
                "Turns a creature to fight on your side.");
            // note.39 follows note.37, with no id for 38.
            fAdd("help.spells.note.39",
                "Makes you nearly invisible, for a while.");
            fAdd("help.spells.note.40",
                "Makes the foes around you stagger as if drunk.");
            fAdd("help.spells.note.41",
                "Reveals hidden objects and secret ways around you.");
            fAdd("help.spells.note.42",
                "Greatly hardens you against damage, for a while.");
            fAdd("help.spells.note.43",
                "Makes the ground quake and the rocks burst.");
            fAdd("help.spells.note.44",
                "Lets you see the world from above, for a while.");
            fAdd("help.spells.note.45",
                "Rains flaming missiles on the area.");
            fAdd("help.spells.note.46",
                "Stops time for everyone but you, for a while.");
            fAdd("help.mantras.title", "Mantras");
            // The mantras intro names shrines and skill points as text. The shrine messages
            // themselves are in fMessages.
            fAdd("help.mantras.intro",
                "Talk to an ankh shrine and type a mantra. It raises your"
                + " skills only when you have earned a skill point.");
            // group takes two marks, the second in brackets.
            fAdd("help.mantras.group", "{0} ({1})");
            // Three group notes for combat, magic and other, then two quest notes. All are fixed
            // sentences.
            fAdd("help.mantras.note.combat",
                "Improves some of your combat skills.");
            fAdd("help.mantras.note.magic",
                "Improves some of your magic skills.");
            fAdd("help.mantras.note.other",
                "Improves some of your other skills.");
            fAdd("help.mantras.note.cup_of_wonder",
                "Tells you where the Cup of Wonder lies.");
            fAdd("help.mantras.note.key_of_truth",
                "Gives you the Key of Truth.");
            // These help.knowledge ids sit among the mantra texts. The remaining help.knowledge
            // ids follow further down, after the world names.
            fAdd("help.knowledge.insahn", "A word pieced together from dreams.");
            fAdd("help.knowledge.fanlo", "Gurstang was searching for something.");
            fAdd("help.mantras.hide_more",
                "Hide the mantras the manual does not name");
            fAdd("help.mantras.show_more",
                "Show the mantras the manual does not name");
            fAdd("help.mantras.single", "One skill each, raised greatly");
            fAdd("help.mantras.quests", "Quests");
            fAdd("help.knowledge.learned", "Learned in the game");
            fAdd("help.knowledge.none_yet", "Nothing yet.");
            // help.tab.teachers joins the help.tab ids by prefix, but in Order it stands here, far
            // from the other tabs at the start of fHelp.
            fAdd("help.tab.teachers", "Teachers");
            fAdd("help.teachers.title", "Teachers");
            fAdd("help.teachers.intro",
                "Teachers train your skills. A lesson costs a skill point,"
                + " and some teachers want something from you first.");
            // points, met, level and to_find each take one mark, and place takes two, a name and
            // then a level number.
            fAdd("help.teachers.points", "Skill points to spend: {0}");
            fAdd("help.teachers.met", "Met in {0}.");
            fAdd("help.teachers.place", "{0}, level {1}");
            fAdd("help.teachers.level", "level {0}");
            // unknown_place and unknown are texts for a teacher whose place or name is not known.
            // Which one applies is decided elsewhere.
            fAdd("help.teachers.unknown_place", "an unknown place");
            fAdd("help.teachers.not_met", "Not met yet.");
            fAdd("help.teachers.unknown", "Someone");
            fAdd("help.teachers.to_find", "Teachers still to meet: {0}");
            // The worlds' names.
            fAdd("help.world.0", "Britannia");
            // The world names run from help.world.0 to help.world.8 without a gap, nine ids. Each
            // keeps its own article where it has one, so only help.world.0 has none.
            fAdd("help.world.1", "the Prison Tower");
            fAdd("help.world.2", "Killorn Keep");
            fAdd("help.world.3", "the Ice Caverns");
            fAdd("help.world.4", "Talorus");
            fAdd("help.world.5", "the Scintillus Academy");
            fAdd("help.world.6", "the Tomb of Praecor Loth");
            fAdd("help.world.7", "the Pits of Carnage");
            fAdd("help.world.8", "the Ethereal Void");
            fAdd("help.knowledge.to_find", "Still to find: {0}");
            // Seven from_ texts name where something was learned. Only from_named takes a mark.
            fAdd("help.knowledge.from_book", "From a book or scroll.");
            fAdd("help.knowledge.from_writing", "From a writing.");
            fAdd("help.knowledge.from_talk", "From a conversation.");
            fAdd("help.knowledge.from_named", "Told by {0}.");
            fAdd("help.knowledge.from_door",
                "Told by a brilliant mage who happens to be a door.");
            fAdd("help.knowledge.from_chant", "Chanted at a shrine.");
            fAdd("help.knowledge.from_cast", "Found by casting it.");
            // pieces and the three lizard help texts after it are fixed sentences with no marks.
            fAdd("help.mantras.pieces",
                "Seen in the incense visions.");
            fAdd("help.lizard.title", "Lizard words");
            fAdd("help.lizard.learned_from", "Mimed by Murgo.");
            fAdd("help.lizard.none_yet", "None yet.");
            fAdd("help.spells.half",
                "You know of this spell, but not yet all of its runes.");
            fAdd("help.manual.title", "Manual");
            fAdd("help.manual.cannot_show", "The manual cannot be shown.");
            // not_found takes one mark, placed inside the sentence before "in the folder".
            fAdd("help.manual.not_found",
                "The manual was not found. The GOG version brings it as"
                + " {0} in the folder of game.gog, the Steam version in"
                + " its Extras folder.");
            fAdd("help.manual.not_opened",
                "The manual could not be opened: {0}");
            fAdd("help.manual.unavailable",
                "Showing the manual is not available on this system yet.");
            // page takes two marks and pages takes three, {0} and {1} as the two page numbers and
            // {2} as the total.
            fAdd("help.manual.page", "Page {0} of {1}");
            fAdd("help.manual.pages", "Pages {0} and {1} of {2}");
            fAdd("help.manual.click_to_read",
                "Click the page to read it large.");
            fAdd("help.manual.reading_keys",
                "Arrow keys or the wheel turn the pages, Esc or a click on"
                + " the page closes");
            // The documents' titles.
            fAdd("help.manual.doc.manual", "Manual");
            // The documents' titles are short labels. The map title repeats the text of
            // help.tab.map under its own id.
            fAdd("help.manual.doc.reference", "Reference card");
            fAdd("help.manual.doc.map", "Map");
            fAdd("help.manual.doc.memoirs", "Memoirs of Cabirus");
            fAdd("help.manual.doc.passage", "Safe Passage");
            fAdd("help.manual.doc.cluebook", "Cluebook");
            // The spoiler question is followed by its two button texts.
            fAdd("help.manual.spoiler",
                "The cluebook holds the solutions of the game's puzzles"
                + " and quests. Open it?");
            fAdd("help.manual.spoiler_open", "Open the cluebook");
            fAdd("help.manual.spoiler_cancel", "Not now");
            // The help's key names are display names, such as "Left Shift". shift_plus wraps
            // another key name in its {0} mark.
            fAdd("help.controls.key.left_stick", "Left stick");
            fAdd("help.controls.key.right_stick", "Right stick");
            fAdd("help.controls.key.dpad", "D-pad");
            fAdd("help.controls.key.left_button", "Left button");
            fAdd("help.controls.key.right_button", "Right button");
            fAdd("help.controls.key.left_shift", "Left Shift");
            fAdd("help.controls.key.left_alt", "Left Alt");
            fAdd("help.controls.key.left_ctrl", "Left Ctrl");
            fAdd("help.controls.key.space", "Space");
            fAdd("help.controls.key.mouse", "Mouse");
            fAdd("help.controls.key.escape", "Escape");
            fAdd("help.controls.key.shift_plus", "Shift + {0}");
            fAdd("help.controls.pad.title", "Gamepad");
            // The pad help intro points to the Controls dialog. The texts that follow describe
            // each pad action in a sentence.
            fAdd("help.controls.pad.intro",
                "Changeable in the Controls dialog of the menu bar, its"
                + " Gamepad tab - the button names too.");
            fAdd("help.controls.pad.walk", "Walk and step sideways.");
            fAdd("help.controls.pad.look_around", "Look around.");
            // Texts with "held:" put the held meaning after a semicolon in the same value, as the
            // binding names do with brackets.
            fAdd("help.controls.pad.use",
                "Use what you aim at; held: use it directly.");
            fAdd("help.controls.pad.look", "Look at it.");
            fAdd("help.controls.pad.jump", "Jump.");
            fAdd("help.controls.pad.back", "Close what is open.");
            fAdd("help.controls.pad.attack",
                "Draw the weapon; held: charge, let go to strike.");
            fAdd("help.controls.pad.ready", "Put the weapon away.");
            fAdd("help.controls.pad.cast",
                "Cast the runes in the hollow; held: the rune panel.");
            fAdd("help.controls.pad.slot_pick", "Pick a slot of the action bar.");
            fAdd("help.controls.pad.slot_use", "Use the slot.");
            fAdd("help.controls.pad.character_panel",
                "The character panel; held: every bag.");
            fAdd("help.controls.pad.sink_rise",
                "Sink and rise while flying.");
            fAdd("help.controls.pad.map",
                "The map; held: this help.");
            fAdd("help.controls.pad.menu",
                "The game menu; held: hide the interface, again to show it.");
            fAdd("help.controls.pad.pointer",
                "Free the pointer (onto the backpack) or lock it again.");
            fAdd("help.controls.pad.right_button",
                "The right mouse button.");
            fAdd("help.controls.pad_pointer.title",
                "Gamepad: the free pointer");
            // The free-pointer intro is joined with dashes around a list of window kinds. The
            // dashes are plain hyphens with spaces.
            fAdd("help.controls.pad_pointer.intro",
                "With the pointer free the pad is the mouse. Under a window"
                + " that holds the game - the menu, a conversation, the map"
                + " - the pointer is free by itself.");
            fAdd("help.controls.pad_pointer.move", "Move the pointer.");
            fAdd("help.controls.pad_pointer.click",
                "The left mouse button; held: drag.");
            fAdd("help.controls.pad_pointer.scroll",
                "Over a window: scroll. In a menu: the next entry.");
            fAdd("help.controls.pad_pointer.dpad",
                "In a menu: the next entry.");
            // The classic pad texts describe the same pad in the classic scheme. They are separate
            // ids from the modern pad texts above.
            fAdd("help.controls.classic_pad.intro",
                "The pad's buttons are the mouse's buttons, where the pointer"
                + " is. Changeable in the Controls dialog of the menu bar,"
                + " its Gamepad tab.");
            fAdd("help.controls.classic_pad.walk",
                "Walk; pushed well sideways: step sideways.");
            fAdd("help.controls.classic_pad.turn",
                "Turn; up and down tilt the view a step.");
            fAdd("help.controls.classic_pad.left_button",
                "The left mouse button.");
            fAdd("help.controls.classic_pad.pointer",
                "The stick moves the pointer instead, or turns again.");
            fAdd("help.controls.classic_pad.scroll",
                "With the pointer on the stick, over the frame: scroll.");
            fAdd("help.controls.modern.title", "Modern controls");
            fAdd("help.controls.modern.pointer.title", "The pointer");
            // The modern pointer intro and its two states, locked and free, follow as a title, an
            // intro and title-text pairs.
            fAdd("help.controls.modern.pointer.intro",
                "The mouse either turns the view (pointer locked, a crosshair"
                + " in the middle) or moves a free pointer over the windows"
                + " and the world. Only the right button switches between the"
                + " two.");
            fAdd("help.controls.modern.pointer.right",
                "Free the pointer, or lock it again to look around. The game"
                + " menu has the other way round as an option: the pointer"
                + " stays free and the view turns while the button is held.");
            fAdd("help.controls.modern.pointer.locked", "Locked");
            // locked_text takes two marks, {0} and {1}, each once.
            fAdd("help.controls.modern.pointer.locked_text",
                "The crosshair aims: {0}, {1} and the left button act on what"
                + " it is on.");
            fAdd("help.controls.modern.pointer.free", "Free");
            // free_text uses {0} twice and {1} once. Wherever the mark is filled, both {0} places
            // get the same text.
            fAdd("help.controls.modern.pointer.free_text",
                "The windows take the clicks; {0} and {1} act on what is under"
                + " the pointer, in the world as in the bags, the character"
                + " panel and the action bar (holding {0} does nothing over a"
                + " window).");
            fAdd("help.controls.modern.moving.title", "Moving");
            fAdd("help.controls.modern.moving.walk",
                "Walk forward and back, step sideways.");
            fAdd("help.controls.modern.moving.walk_slow",
                "Held: walk slowly instead of running. The Controls dialog"
                + " can make it switch on and off.");
            // The easy-movement text mentions the letter X as plain text, matching the fixed X in
            // keys.easy_movement.
            fAdd("help.controls.modern.moving.easy",
                "Easy movement: one step forward or back, or a turn of 45"
                + " degrees; held, it repeats. X steps forward without"
                + " stepping off a ledge.");
            fAdd("help.controls.modern.moving.mouse",
                "Turn and look up and down (pointer locked).");
            fAdd("help.controls.modern.moving.jump", "Jump.");
            fAdd("help.controls.modern.moving.hover",
                "While flying or levitating: rise and sink.");
            fAdd("help.controls.modern.acting.title", "Acting");
            // tap, hold, free_pointer and held each wrap one {0} mark with a bracketed note, as
            // titles for the text ids beside them.
            fAdd("help.controls.modern.acting.tap", "{0} (tap)");
            fAdd("help.controls.modern.acting.tap_text",
                "The usual thing for what you aim at: pick it up, talk, open"
                + " a door, pull a lever, use it.");
            fAdd("help.controls.modern.acting.hold", "{0} (hold)");
            fAdd("help.controls.modern.acting.hold_text",
                "Use it directly, even what could be picked up - a sack is"
                + " emptied instead of taken.");
            fAdd("help.controls.modern.acting.look", "Look at it.");
            fAdd("help.controls.modern.acting.free_pointer",
                "{0} (free pointer)");
            fAdd("help.controls.modern.acting.free_pointer_text",
                "On a thing in the world: its menu - Talk, Use, Look, Pick"
                + " up. Held and dragged: take it onto the pointer.");
            fAdd("help.controls.modern.combat.title", "Combat");
            fAdd("help.controls.modern.combat.ready",
                "Draw or put away the weapon in your hand.");
            fAdd("help.controls.modern.combat.held", "{0} (held)");
            fAdd("help.controls.modern.combat.held_text",
                "Charge the weapon; let go to strike. The power gem shows the"
                + " charge.");
            fAdd("help.controls.modern.combat.strike", "The strike");
            // The strike text describes the screen thirds in prose; no thresholds are held here.
            fAdd("help.controls.modern.combat.strike_text",
                "Pointer locked: look up for an overhead bash, down for a"
                + " thrust, straight ahead for a slash. Pointer free: the"
                + " upper third of the screen bashes, the lower third thrusts,"
                + " the middle slashes.");
            fAdd("help.controls.modern.combat.bow", "Bow, sling");
            fAdd("help.controls.modern.combat.bow_text",
                "Charge as above; the red target circle shows when the charge"
                + " is enough. The shot flies to the free pointer, else to the"
                + " crosshair.");
            fAdd("help.controls.modern.magic.title", "Magic");
            fAdd("help.controls.modern.magic.runes",
                "The rune panel. Its handle at the left edge opens it as"
                + " well, and its pin keeps it out.");
            fAdd("help.controls.modern.magic.runes_tab", "Runes tab");
            // runes_tab_text explains the hollow's limit of three runes in words. The number is
            // not held anywhere in this class.
            fAdd("help.controls.modern.magic.runes_tab_text",
                "Click a rune to lay it in the hollow (the fourth pushes out"
                + " the first), right click to look at it, the strip below"
                + " the hollow clears it. Click the hollow to cast, or drag"
                + " it onto the action bar.");
            fAdd("help.controls.modern.magic.spells_tab", "Spells tab");
            fAdd("help.controls.modern.magic.spells_tab_text",
                "Every spell by circle, grey what you cannot cast now. Click"
                + " one to lay its runes, drag it onto the action bar.");
            fAdd("help.controls.modern.magic.targets", "Targets");
            fAdd("help.controls.modern.magic.targets_text",
                "A spell that needs a target flies at once at the crosshair"
                + " with the pointer locked. With the pointer free the target"
                + " cursor waits for a left click; Escape lets the spell go.");
            fAdd("help.controls.modern.magic.active", "Active spells");
            // The active-spells text packs both clicks into one value, separated by a semicolon.
            fAdd("help.controls.modern.magic.active_text",
                "Top right. Left click: what it does; right click: end it.");
            fAdd("help.controls.modern.bags.title", "The bags and the character");
            fAdd("help.controls.modern.bags.bags",
                "Open or close the bags. The backpack always shows at the"
                + " bottom right.");
            fAdd("help.controls.modern.bags.panel",
                "The character panel: the paperdoll, your attributes and"
                + " skills. Its pin keeps it out.");
            // The bags texts describe dragging and clicking as prose. split and head are short
            // entries among them.
            fAdd("help.controls.modern.bags.left",
                "Take a thing and put it down - drag it, or click and click."
                + " On a container it goes inside; outside the windows it is"
                + " dropped (low on the screen) or thrown (higher).");
            fAdd("help.controls.modern.bags.split", "Split a stack.");
            fAdd("help.controls.modern.bags.right",
                "A thing's menu: Use, Equip, Look, Pick up, Split. A"
                + " container opens or closes at once (Shift for its menu)."
                + " What is used on something else - a key, the oil flask -"
                + " then waits for a left click on its target.");
            fAdd("help.controls.modern.bags.head", "The head");
            fAdd("help.controls.modern.bags.head_text",
                "Food and drink put down on the paperdoll's head are eaten.");
            fAdd("help.controls.modern.bags.action_bar",
                "The action bar. Drop a thing or drag a spell onto a slot;"
                + " the key or a click uses it, a weapon goes into your hand."
                + " Drag a slot off the bar to empty it.");
            fAdd("help.controls.modern.bags.sleep_track", "Sleep, Track");
            // sleep_track_text takes two marks, {0} and {1}, at its end.
            fAdd("help.controls.modern.bags.sleep_track_text",
                "The bedroll and the boots beside the paperdoll's feet - or"
                + " {0} and {1}.");
            fAdd("help.controls.modern.conversation.title", "Conversation");
            fAdd("help.controls.modern.conversation.answer",
                "Choose an answer - or click it. The mouse wheel scrolls the"
                + " conversation.");
            fAdd("help.controls.modern.conversation.trading", "Trading");
            // The escaped quotes around "Your offer" store plain double quotes. The quoted words
            // repeat the text of hud.trade.your_offer, but the two are not linked.
            fAdd("help.controls.modern.conversation.trading_text",
                "Drag your things from the bags onto \"Your offer\". A left"
                + " click on a trade slot marks it for the deal (a gold ring),"
                + " a right click looks at it; drag your offer back out when"
                + " you change your mind.");
            fAdd("help.controls.modern.rest.title", "Map, menu and the rest");
            fAdd("help.controls.modern.rest.map",
                "The big map, with the map in your pack. The minimap"
                + " top right: + and - or the mouse wheel zoom it, a click"
                + " opens the big map.");
            fAdd("help.controls.modern.rest.help",
                "This help, in the character panel.");
            // escape takes one mark, inside brackets near the end.
            fAdd("help.controls.modern.rest.escape",
                "Closes what is open - a waiting spell, the bags, the panels"
                + " - then the game menu ({0} as well).");
            // "Right Ctrl + S / R" is a fixed key text with no mark, unlike shift_plus above.
            fAdd("help.controls.modern.rest.save_keys", "Right Ctrl + S / R");
            fAdd("help.controls.modern.rest.save", "Save, restore.");
            fAdd("help.controls.modern.rest.scheme",
                "Switch to the classic controls.");
            fAdd("help.controls.modern.rest.hide_ui",
                "Hide the interface and the weapon for a clear view, and"
                + " show them again. A window, the menu or a conversation"
                + " brings them back. Not in Classic Wide.");
            fAdd("help.controls.classic.title", "Classic controls");
            fAdd("help.controls.classic.mouse.title", "The mouse");
            // The classic mouse texts describe left and right buttons as prose, after a short
            // intro.
            fAdd("help.controls.classic.mouse.intro",
                "The controls of the original: the pointer stays free, the"
                + " view lies in the frame.");
            fAdd("help.controls.classic.mouse.left",
                "In the view: walk towards the pointer, held. On the frame:"
                + " the icons, the runes, the compass, and taking and putting"
                + " down things.");
            fAdd("help.controls.classic.mouse.right",
                "Do what the lit icon says - look by default; talk, get, use"
                + " after its icon. With the weapon drawn: held to charge, let"
                + " go to strike; the third of the view the pointer is in"
                + " chooses the strike.");
            fAdd("help.controls.classic.mouse.scheme",
                "Switch to the modern controls.");
            fAdd("help.controls.classic.keys.title", "Keys");
            // The classic keys intro ends fHelp. The key list itself is built elsewhere from the
            // keys ids in fKeys.
            fAdd("help.controls.classic.keys.intro",
                "Changeable under Controls in the menu bar at the top edge.");
        }

        // The layout editor.
        private static void fEditor()
        {
            // "Edit layout" is also the text of menu.edit_layout in fMenu, a separate entry.
            fAdd("editor.title", "Edit layout");
            // The editor hint names the drag, wheel and right-click actions in one value.
            fAdd("editor.hint",
                "Click a part for its settings. Drag it to move, wheel to"
                + " size, right click to reset. Drag this title to move the"
                + " window.");
            fAdd("editor.preset", "Preset");
            fAdd("editor.panels_out", "Panels out");
            fAdd("editor.dialog", "Dialog");
            fAdd("editor.snap", "Snap");
            fAdd("editor.reset_all", "Reset all");
            fAdd("editor.done", "Done");
            fAdd("editor.no_selection", "No part selected");
            // The ask title, text and three buttons make up the save question.
            fAdd("editor.ask.title", "Save the layout?");
            fAdd("editor.ask.text",
                "The layout was changed. Save it as your own layout, or"
                + " discard the changes?");
            fAdd("editor.ask.save", "Save");
            fAdd("editor.ask.discard", "Discard");
            fAdd("editor.ask.back", "Back");
            fAdd("editor.overview_hint", "Click a part to see its settings.");
            fAdd("editor.show", "Show");
            fAdd("editor.size", "Size");
            fAdd("editor.stands", "Stands");
            // stands has three choices: apart, on_shelf and in_compass. Their texts partly match
            // the ModernGemApart choices in fSettings.
            fAdd("editor.stands.apart", "Apart");
            fAdd("editor.stands.on_shelf", "On shelf");
            fAdd("editor.stands.in_compass", "In compass");
            fAdd("editor.direction", "Direction");
            fAdd("editor.direction.text", "Text");
            fAdd("editor.direction.compass", "Compass");
            fAdd("editor.compass.hollow", "Hollow");
            fAdd("editor.window", "Window");
            fAdd("editor.window.dock", "Dock");
            fAdd("editor.window.docked", "Docked");
            // fade.never is a word, and fade.seconds takes one {0} mark before the unit "s".
            fAdd("editor.fade.never", "Never");
            fAdd("editor.fade.seconds", "{0} s");
            // Background options: default, custom, none, oval and rect, then colour, pattern and
            // border, each a short label.
            fAdd("editor.back", "Background");
            fAdd("editor.back.default", "Default");
            fAdd("editor.back.custom", "Custom");
            fAdd("editor.back.none", "None");
            fAdd("editor.back.oval", "Oval");
            fAdd("editor.back.rect", "Rect");
            fAdd("editor.back.colour", "Colour");
            fAdd("editor.back.pattern", "Pattern");
            fAdd("editor.back.border", "Border");
            fAdd("editor.back.border.on", "On");
            fAdd("editor.back.border.off", "Off");
            fAdd("editor.reset_part", "Reset part");
            // part.docked wraps a part's name in one mark and adds "(docked)".
            fAdd("editor.part.docked", "{0} (docked)");
            // Twenty editor.part names follow, from action bar to character page. Several repeat
            // the texts of labels stored elsewhere under other ids.
            fAdd("editor.part.action_bar", "Action bar");
            fAdd("editor.part.minimap", "Minimap");
            fAdd("editor.part.heading", "Heading");
            fAdd("editor.part.active_spells", "Active spells");
            fAdd("editor.part.messages", "Messages");
            fAdd("editor.part.vitals", "Vitality and mana");
            fAdd("editor.part.bags", "Bags");
            fAdd("editor.part.character_panel", "Character panel");
            fAdd("editor.part.rune_panel", "Rune panel");
            fAdd("editor.part.conversation", "Conversation");
            fAdd("editor.part.compass", "Compass");
            fAdd("editor.part.power_gem", "Power gem");
            fAdd("editor.part.stone_shelf", "Stone shelf");
            fAdd("editor.part.movement_arrows", "Movement arrows");
            fAdd("editor.part.vitality_flask", "Vitality flask");
            fAdd("editor.part.mana_flask", "Mana flask");
            fAdd("editor.part.rune_hollow", "Rune hollow");
            fAdd("editor.part.rune_tablet", "Rune tablet");
            fAdd("editor.part.stats_panel", "Stats panel");
            fAdd("editor.part.character_page", "Character page");
        }

        // The texts on the game's own pictures: the options panel, the
        // stats page, the map and the main menu.
        private static void fPictures()
        {
            // The texts on the game's drawn screens are stored in capitals, as written here. fAdd
            // applies no case change.
            fAdd("picture.options.save_game", "SAVE GAME");
            fAdd("picture.options.restore_game", "RESTORE GAME");
            fAdd("picture.options.music", "MUSIC");
            fAdd("picture.options.sound", "SOUND");
            fAdd("picture.options.detail", "DETAIL");
            fAdd("picture.options.return_to_game", "RETURN TO GAME");
            fAdd("picture.options.quit_game", "QUIT GAME");
            fAdd("picture.options.on", "ON");
            fAdd("picture.options.off", "OFF");
            fAdd("picture.options.cancel", "CANCEL");
            fAdd("picture.options.done", "DONE");
            fAdd("picture.options.low", "LOW");
            fAdd("picture.options.medium", "MEDIUM");
            fAdd("picture.options.high", "HIGH");
            fAdd("picture.options.very_high", "VERY HIGH");
            fAdd("picture.options.yes", "YES");
            fAdd("picture.options.no", "NO");
            // The three titles end in a colon that is part of the value.
            fAdd("picture.options.save_title", "SAVE GAME:");
            fAdd("picture.options.restore_title", "RESTORE GAME:");
            fAdd("picture.options.quit_title", "QUIT GAME:");
            fAdd("picture.options.are_you_sure", "ARE YOU SURE?");
            // Each music and sound line is a whole sentence, stored under its own id for the on
            // and off cases, rather than built from a mark.
            fAdd("picture.options.music_is_on", "MUSIC IS ON.");
            fAdd("picture.options.music_is_off", "MUSIC IS OFF.");
            fAdd("picture.options.sound_is_on", "SOUND IS ON.");
            fAdd("picture.options.sound_is_off", "SOUND IS OFF");
            fAdd("picture.options.turn_music", "TURN MUSIC:");
            fAdd("picture.options.turn_sound", "TURN SOUND:");
            // Four detail lines, one per level, each a whole sentence with no mark.
            fAdd("picture.options.detail_is_low", "DETAIL LEVEL IS: LOW");
            fAdd("picture.options.detail_is_medium", "DETAIL LEVEL IS: MEDIUM");
            fAdd("picture.options.detail_is_high", "DETAIL LEVEL IS: HIGH");
            fAdd("picture.options.detail_is_very_high",
                "DETAIL LEVEL IS: VERY HIGH");
            // Ends in a colon, like the titles above.
            fAdd("picture.options.set_new_level", "SET NEW LEVEL TO:");
            // Six short stat captions in capitals.
            fAdd("picture.stats.str", "STR");
            fAdd("picture.stats.dex", "DEX");
            fAdd("picture.stats.int", "INT");
            fAdd("picture.stats.vit", "VIT");
            fAdd("picture.stats.mana", "MANA");
            fAdd("picture.stats.exp", "EXP");
            // picture.map.level reads "Level" in mixed case, unlike the capitals of the map
            // buttons next to it.
            fAdd("picture.map.level", "Level");
            fAdd("picture.map.erase", "ERASE");
            fAdd("picture.map.close", "CLOSE");
            // The four main menu entries are stored in title case.
            fAdd("picture.menu.introduction", "Introduction");
            fAdd("picture.menu.create_character", "Create Character");
            fAdd("picture.menu.acknowledgements", "Acknowledgements");
            fAdd("picture.menu.journey_onward", "Journey Onward");
        }

        // The effects window.
        private static void fEffects()
        {
            // Two titles for the effects window, one for each of the two modes that use it.
            fAdd("effects.title", "Remastered effects");
            fAdd("effects.title.colours", "Palette colours effects");
            // The trailing colon is part of the value.
            fAdd("effects.all", "All:");
            fAdd("effects.torch_and_fire_lights", "Torch and fire lights");
            fAdd("effects.torch_shadows", "Torch shadows");
            fAdd("effects.shadow_brightness", "Shadow brightness");
            fAdd("effects.shadows_at_once", "Shadows at once");
            fAdd("effects.lava_lights", "Lava lights");
            fAdd("effects.light_brightness", "Light brightness");
            fAdd("effects.relief", "Relief");
            fAdd("effects.shine", "Shine");
            fAdd("effects.wall_depth", "Wall depth");
            fAdd("effects.relief_shadows", "Relief shadows");
            fAdd("effects.dark_joints", "Dark joints");
            fAdd("effects.lava_glow", "Lava glow");
            fAdd("effects.bloom", "Bloom");
            fAdd("effects.ambient_occlusion", "Ambient occlusion");
            fAdd("effects.tonemapping", "Tonemapping");
            fAdd("effects.sprite_glow", "Sprite glow");
            fAdd("effects.fire_flicker", "Fire flicker");
            fAdd("effects.sparks", "Sparks");
            fAdd("effects.smoke", "Smoke");
            fAdd("effects.dust", "Dust");
            fAdd("effects.ground_shadows", "Ground shadows");
            fAdd("effects.grime_along_the_walls", "Grime along the walls");
            fAdd("effects.grime_colour", "Grime colour");
            fAdd("effects.ambient_light", "Ambient light");
            fAdd("effects.ice_relief", "Ice relief (UW2)");
            // The bracketed note about xBR is part of the label, as in the TextureLook hint in
            // fSettings.
            fAdd("effects.textures", "Textures (xBR on things: next load)");
            fAdd("effects.textures.pixels", "Pixels");
            fAdd("effects.textures.smooth", "Smooth");
            fAdd("effects.textures.xbr", "xBR");
            fAdd("effects.light_colour", "Light colour");
            // The three light colour texts repeat the LightTone choice texts of fSettings,
            // including "Cooler" for the cool id.
            fAdd("effects.light.warm", "Warm");
            fAdd("effects.light.cool", "Cooler");
            fAdd("effects.light.white", "White");
            // The switches' values.
            fAdd("effects.on", "On");
            // effects.on and effects.off are general on and off words for this window, apart from
            // the tonemapping values next.
            fAdd("effects.off", "Off");
            // Tonemapping has its own off word and a "Neutral" value.
            fAdd("effects.tonemapping.off", "Off");
            fAdd("effects.tonemapping.neutral", "Neutral");
            // The same four texts are stored under setting.PaletteGrimeTone.choice ids in
            // fSettings. Both sets are independent entries.
            fAdd("effects.tone.none", "No colour");
            fAdd("effects.tone.dirt", "Dirt");
            fAdd("effects.tone.moss", "Moss");
            fAdd("effects.tone.soot", "Soot");
        }

        // The letter grid's keys and hints.
        private static void fGrid()
        {
            // grid.key.case and grid.hint.case both store "Aa".
            fAdd("grid.key.case", "Aa");
            fAdd("grid.key.space", "Space");
            fAdd("grid.key.delete", "Delete");
            fAdd("grid.key.cancel", "Cancel");
            fAdd("grid.key.done", "Done");
            // The grid hints are lower-case words, except the case hint, which repeats "Aa".
            fAdd("grid.hint.type", "type");
            fAdd("grid.hint.delete", "delete");
            fAdd("grid.hint.space", "space");
            fAdd("grid.hint.case", "Aa");
            fAdd("grid.hint.done", "done");
        }

        // The pieces the look texts and noun phrases are built from, and
        // the language's grammar rules.
        private static void fGrammar()
        {
            // you_see wraps one mark in a sentence with a full stop.
            fAdd("grammar.look.you_see", "You see {0}.");
            // named takes two marks joined by "named".
            fAdd("grammar.look.named", "{0} named {1}");
            // The value begins with a space and has none between "to" and {0}. Any space before
            // the filled-in text must therefore come from that text.
            fAdd("grammar.look.owner", " belonging to{0}");
            // Begins with a space before "of". Trimming the value would change any text built by
            // appending it.
            fAdd("grammar.look.of", " of {0}");
            // Three charge texts for none, one and many, each beginning with a space. The hud.item
            // charge texts in fHud store the same phrases without the leading space.
            fAdd("grammar.look.charges.none", " with no full charges");
            fAdd("grammar.look.charges.one", " with 1 full charge");
            fAdd("grammar.look.charges.many", " with {0} full charges");
            // magical and cursed are single lower-case words. The cursed word appears again,
            // capitalised, in hud.item.cursed.
            fAdd("grammar.word.magical", "magical");
            fAdd("grammar.word.cursed", "cursed");
            // Stored with its own article, "an".
            fAdd("grammar.bones.adventurer", "an adventurer");
            // The language's grammar rules.
            fAdd("grammar.rule.plural", "auto");
            // The grammar.rule values are keywords rather than display prose, for example "auto",
            // "none", "no" and space-separated lists.
            fAdd("grammar.rule.genders", "none");
            // A space-separated list of three case names. Each of the four case.* ids below names
            // one of these three words.
            fAdd("grammar.rule.cases", "nom acc dat");
            // Subject uses nom, object acc, place dat, and look acc again, so two uses share one
            // case name.
            fAdd("grammar.rule.case.subject", "nom");
            fAdd("grammar.rule.case.object", "acc");
            fAdd("grammar.rule.case.place", "dat");
            fAdd("grammar.rule.case.look", "acc");
            // "no" is the same keyword form used by the ime and bold rules below.
            fAdd("grammar.rule.capital", "no");
            // How the language's letters are written and drawn.
            fAdd("grammar.rule.letters", "none");
            // The 26 letters A to Z in upper case. The lower-case rule below is "auto" rather than
            // a second list.
            fAdd("grammar.rule.alphabet", "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            fAdd("grammar.rule.alphabet.lower", "auto");
            // The font, ime, classic font, bold, allcaps and tags rules each hold one keyword.
            fAdd("grammar.rule.font", "none");
            fAdd("grammar.rule.ime", "no");
            fAdd("grammar.rule.classic.font", "original");
            fAdd("grammar.rule.classic.bold", "no");
            fAdd("grammar.rule.allcaps", "none");
            fAdd("grammar.rule.tags", "none");
            // The articles: 'a/an', 'the' and 'your'.
            fAdd("grammar.article.indefinite", "{0}");
            // The definite and your articles, like the indefinite one, store only the bare {0}
            // mark, with no word around it.
            fAdd("grammar.article.definite", "{0}");
            fAdd("grammar.article.your", "{0}");
            // Two marks separated by one space.
            fAdd("grammar.phrase.words", "{0} {1}");
            // A count and its noun.
            fAdd("grammar.phrase.count", "{0} {1}");
        }

        // The game's messages and small questions.
        private static void fMessages()
        {
            // The word "The" is in the text before {0}, so the mark holds only the noun. Several
            // messages below follow the same form.
            fAdd("msg.item.cannot_use_on", "The {0} cannot be used on that.");
            fAdd("msg.item.too_full", "The {0} is too full.");
            fAdd("msg.item.locked", "The {0} is locked.");
            fAdd("msg.door.unlocked_with", "You unlock the door with the {0}.");
            fAdd("msg.item.empty", "The {0} is empty.");
            fAdd("msg.item.emptied", "You empty the {0}.");
            // "item" is a bare lower-case noun. read_unnamed below is in capitals.
            fAdd("msg.item.unnamed", "item");
            fAdd("msg.item.read", "You read the {0}...");
            fAdd("msg.item.read_unnamed", "UNNAMED");
            // taste and angered place their marks side by side with no space between. Any spacing
            // must come from the filled-in texts.
            fAdd("msg.item.taste", "That {0}{1}");
            fAdd("msg.item.no_ammunition", "Sorry, you have no {0}.");
            fAdd("msg.item.angered", "{0}{1}");
            // damaged and destroyed each come in a singular and a plural form, differing only in
            // "was" and "were".
            fAdd("msg.wear.damaged", "Your {0} was damaged.");
            fAdd("msg.wear.damaged_plural", "Your {0} were damaged.");
            fAdd("msg.wear.destroyed", "Your {0} was destroyed.");
            fAdd("msg.wear.destroyed_plural", "Your {0} were destroyed.");
            // Takes two marks, {0} for the trap and {1} for the object in this text's wording.
            fAdd("msg.trap.disarmed",
                "The {0} on the {1} was successfully dearmed.");
            fAdd("msg.trap.set_off",
                "Your bumbling attempts have set off the {0}");
            fAdd("msg.trap.failed", "Unable to defuse trap.");
            // Five marks and no words: the whole message is assembled from what fills {0} to {4}.
            fAdd("msg.repair.estimate", "{0}{1}{2}{3}{4}");
            // result and level_up hold only marks, with a full stop after them for result.
            fAdd("msg.repair.result", "{0}{1}.");
            fAdd("msg.level_up", "{0}{1}");
            // The fallback ends in a space, so a number appended to it stays apart from the last
            // word.
            fAdd("msg.level_up.fallback", "You have attained experience level ");
            // Chanting a mantra: the prompt, the raise and the shrine list.
            fAdd("msg.shrine.prompt", "Chant the mantra: ");
            // advanced_greatly and advanced store the same value, two marks and a full stop, under
            // separate ids.
            fAdd("msg.shrine.advanced_greatly", "{0}{1}.");
            fAdd("msg.shrine.advanced", "{0}{1}.");
            // The list separators keep their spaces inside the value: ", " and " and ".
            fAdd("msg.shrine.list_comma", ", ");
            fAdd("msg.shrine.list_and", " and ");
            fAdd("msg.shrine.cup_and", " and ");
            fAdd("msg.shrine.cup_very_near", "very near");
            // cup_end holds only a full stop.
            fAdd("msg.shrine.cup_end", ".");
            fAdd("msg.book.explodes", "The book explodes in your face!");
            fAdd("msg.spell.not_a_spell", "Not a spell");
            // rune_missing is a full sentence. spell.not_a_spell has no full stop and matches
            // hud.runes.not_a_spell.
            fAdd("msg.spell.rune_missing",
                "A rune of that spell is not in your bag.");
            fAdd("msg.door.locked", "The door is locked");
            fAdd("msg.flask.out_of", " out of ");
            // The doubled backslash in the literal stores one backslash character followed by the
            // digit. It must stay doubled in source to keep that value, and the run of spaces
            // after it is part of the text.
            fAdd("msg.save.list_heading", "\\6     Save Game Descriptions");
            // A slot with no game in it yet.
            fAdd("msg.save.unused_slot", "<not used yet>");
            // The count question over a stack.
            fAdd("msg.count.question", "Move how many? ");
            // Yes and No are the question's answers, separate from the capitalised
            // picture.options.yes and picture.options.no.
            fAdd("msg.question.yes", "Yes");
            fAdd("msg.question.no", "No");
            // Ends in a space after the colon, like the shrine prompt above.
            fAdd("msg.creation.points_left", "Points left: ");
            fAdd("msg.creation.done", "Done");
            // The brackets are part of the text.
            fAdd("msg.scroll.more", "[MORE]");
        }

        // The game menu and its save panel.
        private static void fMenu()
        {
            fAdd("menu.title", "Game menu");
            fAdd("menu.work_in_progress", "Beta");
            // The "\n" escapes store real line feeds, and "\n\n" leaves one empty line. The value
            // is a single string of seven lines.
            fAdd("menu.uw2_alpha_info",
                "Beta\n"
                + "- Classic interface: checked\n"
                + "- Rules compared with the original\n"
                + "- Played through to the end\n"
                + "- Modern interface: as in the first game\n"
                + "\n"
                + "Bug reports are welcome.");
            // update_available wraps one {0} mark after "New: ".
            fAdd("menu.update_available", "New: {0}");
            fAdd("menu.resume", "Resume");
            fAdd("menu.save_game", "Save game");
            fAdd("menu.restore_game", "Restore game");
            fAdd("menu.edit_layout", "Edit layout");
            // Five preset names, then "Customize". Classic Modular and Modern repeat the
            // layout.preset texts in fSettings.
            fAdd("menu.preset.classic", "Classic");
            fAdd("menu.preset.wide", "Wide");
            // "4:3" is text only; no ratio is computed here.
            fAdd("menu.preset.4by3", "4:3");
            fAdd("menu.preset.classic_modular", "Classic Modular");
            fAdd("menu.preset.modern", "Modern");
            fAdd("menu.preset.customize", "Customize");
            fAdd("menu.quit", "Quit to the main menu");
            fAdd("menu.back", "Back");
            // save_slot_title takes one mark. save_name ends in a colon as a field label.
            fAdd("menu.save_slot_title", "Save game {0}");
            fAdd("menu.save_name", "Name of the save game:");
            fAdd("menu.save", "Save");
            fAdd("menu.cancel", "Cancel");
            fAdd("menu.detail.title", "Detail");
            // Detail levels low, medium and high, plus custom, in mixed case, apart from the
            // capitals of the picture.options detail texts.
            fAdd("menu.detail.low", "Low");
            fAdd("menu.detail.medium", "Medium");
            fAdd("menu.detail.high", "High");
            fAdd("menu.detail.custom", "Custom");
        }

        // The interface's menus, panels and labels.
        private static void fHud()
        {
            // The hud.menu texts are the entries of a thing's menu. use, look and pick_up each
            // appear again under a world_ id with the same text.
            fAdd("hud.menu.use", "Use");
            fAdd("hud.menu.open", "Open");
            fAdd("hud.menu.close", "Close");
            // open_runes stores "Open", the same text as hud.menu.open, under its own id.
            fAdd("hud.menu.open_runes", "Open");
            fAdd("hud.menu.equip", "Equip");
            fAdd("hud.menu.take_off", "Take off");
            fAdd("hud.menu.look", "Look");
            fAdd("hud.menu.pick_up", "Pick up");
            fAdd("hud.menu.split", "Split");
            fAdd("hud.menu.cancel", "Cancel");
            fAdd("hud.menu.talk", "Talk");
            fAdd("hud.menu.world_use", "Use");
            fAdd("hud.menu.world_look", "Look");
            fAdd("hud.menu.world_pick_up", "Pick up");
            // The rune bag's two panels.
            fAdd("hud.runes.tab.runes", "Runes");
            // Two tab names follow, and the handle repeats the tab's word "Runes".
            fAdd("hud.runes.tab.spells", "Spells");
            fAdd("hud.runes.handle", "Runes");
            fAdd("hud.runes.title", "Rune bag");
            // owned takes two marks, {0} of {1}.
            fAdd("hud.runes.owned", "{0} of {1}");
            // Same value as help.spells.circle, with two spaces on each side of the dash.
            fAdd("hud.runes.circle", "Circle {0}  -  {1} mana");
            fAdd("hud.runes.above_circle", "above your circle");
            fAdd("hud.runes.drag_or_cast", "drag onto the bar, click to cast");
            // The same text as msg.spell.not_a_spell, under a hud id.
            fAdd("hud.runes.not_a_spell", "Not a spell");
            fAdd("hud.runes.try_cast", "click to try casting");
            fAdd("hud.runes.none_chosen", "No runes chosen");
            fAdd("hud.runes.click_runes", "click runes on the shelf");
            fAdd("hud.spells.title", "Spells");
            // One mark for the circle number.
            fAdd("hud.spells.up_to_circle", "up to circle {0}");
            // The panel's tab and handle texts repeat "Character". Sleep and Track are short
            // button labels.
            fAdd("hud.panel.tab.character", "Character");
            fAdd("hud.panel.tab.help", "Help");
            fAdd("hud.panel.handle", "Character");
            fAdd("hud.panel.skills", "Skills");
            fAdd("hud.panel.sleep", "Sleep");
            fAdd("hud.panel.track", "Track");
            // The trade panel's window and columns.
            fAdd("hud.trade.partner_goods", "{0}'s goods");
            // The goods column has a plain title, and partner_goods adds a possessive "'s" after
            // its mark.
            fAdd("hud.trade.goods", "Goods");
            fAdd("hud.trade.your_offer", "Your offer");
            // The minimap.
            fAdd("hud.minimap.level", "Level {0}");
            // no_map is the minimap's own short text, apart from the help's longer no_map
            // sentences.
            fAdd("hud.minimap.no_map", "No map");
            // The crosshair labels.
            fAdd("hud.crosshair.pick_up", "Pick up");
            // The four crosshair labels share their texts with hud.menu entries but are separate
            // ids.
            fAdd("hud.crosshair.talk", "Talk");
            fAdd("hud.crosshair.use", "Use");
            fAdd("hud.crosshair.look", "Look");
            // A creature's condition words.
            fAdd("hud.foe.healthy", "Healthy");
            // Three condition words, from Healthy to Critical.
            fAdd("hud.foe.wounded", "Wounded");
            fAdd("hud.foe.critical", "Critical");
            // The compass's sixteen points.
            fAdd("hud.heading.n", "N");
            // From N the ids go clockwise round the sixteen compass points, each 22.5 degrees from
            // the next, and end at NNW. Each id is the lower-case form of its text.
            fAdd("hud.heading.nne", "NNE");
            fAdd("hud.heading.ne", "NE");
            fAdd("hud.heading.ene", "ENE");
            fAdd("hud.heading.e", "E");
            fAdd("hud.heading.ese", "ESE");
            fAdd("hud.heading.se", "SE");
            fAdd("hud.heading.sse", "SSE");
            fAdd("hud.heading.s", "S");
            fAdd("hud.heading.ssw", "SSW");
            fAdd("hud.heading.sw", "SW");
            fAdd("hud.heading.wsw", "WSW");
            fAdd("hud.heading.w", "W");
            fAdd("hud.heading.wnw", "WNW");
            fAdd("hud.heading.nw", "NW");
            fAdd("hud.heading.nnw", "NNW");
            // The question and split dialogs' buttons.
            fAdd("hud.question.ok", "OK");
            // hud.question.cancel and hud.split.ok are separate from hud.question.ok, though
            // split.ok repeats its text.
            fAdd("hud.question.cancel", "Cancel");
            fAdd("hud.split.ok", "OK");
            // The backpack's frame.
            fAdd("hud.bag.backpack", "Backpack");
            // weight wraps one mark with the unit "st", and weight_of takes two marks around a
            // slash.
            fAdd("hud.bag.weight", "{0} st");
            fAdd("hud.bag.weight_of", "{0} / {1} st");
            // An item's name line.
            fAdd("hud.item.cursed", "Cursed {0}");
            // These name-line texts carry no leading space, unlike the grammar.look pieces with
            // the same words in fGrammar.
            fAdd("hud.item.of", "of {0}");
            // no_charges, one_charge and charges cover zero, one and more. Only the last takes a
            // mark.
            fAdd("hud.item.no_charges", "with no full charges");
            fAdd("hud.item.one_charge", "with 1 full charge");
            fAdd("hud.item.charges", "with {0} full charges");
            // The prompt ids sit in the hud section by position but carry their own prefix.
            fAdd("prompt.use_on_what", "Use {0} on what?");
            fAdd("prompt.not_on_action_bar", "That does not go on the action bar.");
            fAdd("prompt.choose_target", "Choose the target with the left button.");
            // The character sheet.
            fAdd("hud.sheet.strength", "Strength");
            // Six attribute names spelled out in full, where the picture.stats captions use
            // capital abbreviations.
            fAdd("hud.sheet.dexterity", "Dexterity");
            fAdd("hud.sheet.intelligence", "Intelligence");
            fAdd("hud.sheet.vitality", "Vitality");
            fAdd("hud.sheet.mana", "Mana");
            fAdd("hud.sheet.experience", "Experience");
            // class_level and level_class hold the same two marks in opposite places: "{0}, level
            // {1}" against "Level {0} {1}". Each caller must fill the marks in its own id's order.
            fAdd("hud.sheet.class_level", "{0}, level {1}");
            fAdd("hud.sheet.level_class", "Level {0} {1}");
            // A singular text with the number 1 written out, and a plural text with a {0} mark.
            fAdd("hud.sheet.point_to_spend", "1 point to spend");
            fAdd("hud.sheet.points_to_spend", "{0} points to spend");
            // The second game's own lines.
            fAdd("hud.uw2.door_locked", "The door is locked.");
            // The ordinal texts put the mark directly before an upper-case suffix, with no space.
            // Choosing which of the four applies is done outside this table.
            fAdd("hud.uw2.level_1", "{0}ST");
            fAdd("hud.uw2.level_2", "{0}ND");
            fAdd("hud.uw2.level_3", "{0}RD");
            fAdd("hud.uw2.level_n", "{0}TH");
            // flask_value takes three marks: {0} and {1} separated by a space, then " out of {2}".
            fAdd("hud.uw2.flask_value", "{0} {1} out of {2}");
            fAdd("hud.uw2.save_slot_1", "I- {0}");
            fAdd("hud.uw2.save_slot_2", "II- {0}");
            fAdd("hud.uw2.save_slot_3", "III- {0}");
            fAdd("hud.uw2.save_slot_4", "IV- {0}");
        }

        // The lizardmen's words and their meanings.
        private static void fLizard()
        {
            // Each lizard value is a short English meaning in lower case, except proper names,
            // which keep their capitals.
            fAdd("lizard.sseth", "yes");
            fAdd("lizard.click", "no");
            fAdd("lizard.sor_click", "stranger");
            fAdd("lizard.sstresh", "help");
            fAdd("lizard.sorr", "enemy");
            fAdd("lizard.yeshor_click", "friend");
            fAdd("lizard.zekka", "food");
            fAdd("lizard.thesh", "like");
            // The value is a proper name with a title, so it keeps its capitals.
            fAdd("lizard.click_iriass", "Sir Cabirus");
            fAdd("lizard.thes_click", "hate");
            fAdd("lizard.sorra", "steal");
            fAdd("lizard.yethe", "kill");
            fAdd("lizard.isili", "I");
            fAdd("lizard.tosa", "you");
            // The value is a proper name, capitalised.
            fAdd("lizard.urgo", "Murgo");
            fAdd("lizard.thepa", "lizardmen");
            // One value holds two meanings separated by a comma, rather than two ids.
            fAdd("lizard.bica", "hello, goodbye");
            fAdd("lizard.thit", "need");
            fAdd("lizard.ossli", "enough");
            fAdd("lizard.eppa", "visit");
            fAdd("lizard.sel_a", "give");
            // The last id added, so it closes Order.
            fAdd("lizard.kri_kla", "lurker");
        }
    }
}
