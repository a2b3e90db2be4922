/*
 * Options panel state: each Show method sets the page, fills the background and seven entry slots
 * with picture numbers, and puts the keyboard highlight on that page's starting entry. Choose
 * works by the current page; it sometimes moves to another page itself and returns an Outcome for
 * the caller to carry out, such as saving, restoring, storing a setting or closing. Music, sound
 * and detail are never stored here; the caller passes them in as Settings on each Choose. The
 * highlight is kept in KeyEntry, and meKeyMenu records which page it was set for.
 */
namespace UWDataImport.UWData {
    // The options panel as a cascade of full-screen pages: which background and entry pictures each
    // page shows, which entry is highlighted, and what choosing an entry does.
    public sealed class UWOptionsMenuModel {
        /// <summary>
        /// Picture numbers; an entry's lit form is the number after it, so neighbouring entry
        /// pictures step by two, as in Save1 plus two.
        /// </summary>
        public const int AllOptionButtons = 0x001;
        public const int AllSaveButtons = 0x002;
        public const int SaveGame = 0x006;
        public const int RestoreGame = 0x008;
        public const int Music = 0x00a;
        public const int Sound = 0x00c;
        public const int Detail = 0x00e;
        public const int DetailButtons = 0x005;
        public const int LowDetail = 0x026;
        public const int QuitBackground = 0x003;
        public const int Yes = 0x039;
        public const int No = 0x03b;
        public const int DetailLabel = 0x035;
        public const int ReturnToGame = 0x010;
        public const int QuitGame = 0x012;
        public const int Cancel = 0x018;
        public const int OnOffBackground = 0x004;
        public const int On = 0x014;
        public const int Off = 0x016;
        public const int OnOffDone = 0x01a;
        public const int MusicIsOn = 0x02f;
        public const int MusicIsOff = 0x030;
        public const int SoundIsOn = 0x031;
        public const int SoundIsOff = 0x032;
        public const int TurnMusic = 0x033;
        public const int TurnSound = 0x034;
        public const int DetailDone = 0x01c;
        public const int Save1 = 0x01e;
        public const int RestoreGameLabel = 0x02e;
        public const int HighlightOffset = 0x001;
        /// <summary>
        /// Marks an empty slot, which the keyboard highlight never lands on.
        /// </summary>
        public const int NoPicture = -1;

        public enum PageEnum { Closed, Top, Restore, Save, Detail, Quit, Music, Sound }

        public enum ActionEnum { None, AskSave, ListSaves, BeginSaveName, Restore, SetMusic, SetSound, SetDetail, SetDetailAndOpenEffects, QuitToMainMenu }

        /// <summary>
        /// Action is for the caller to carry out; Value holds a slot position, a detail level, or
        /// an on-off choice as one or zero; ClosesPanel asks the caller to close the panel.
        /// </summary>
        public readonly struct Outcome {
            public readonly ActionEnum Action;
            public readonly int Value;
            public readonly bool ClosesPanel;

            public Outcome(ActionEnum peAction, int piValue, bool pbClosesPanel) {
                Action = peAction;
                Value = piValue;
                ClosesPanel = pbClosesPanel;
            }

            public static readonly Outcome None = new Outcome(ActionEnum.None, 0, false);
        }

        /// <summary>
        /// A snapshot from the caller, read on the Choose call it is passed to.
        /// </summary>
        public readonly struct Settings {
            public readonly bool MusicOn;
            public readonly bool SoundOn;
            public readonly int DetailLevel;

            public Settings(bool pbMusicOn, bool pbSoundOn, int piDetailLevel) {
                MusicOn = pbMusicOn;
                SoundOn = pbSoundOn;
                DetailLevel = piDetailLevel;
            }
        }

        /// <summary>
        /// Slot positions zero to six, reused on every page: on the Quit page, for example, Yes
        /// sits at position two and No at three.
        /// </summary>
        public const int EntryCount = 7;
        public const int TopSave = 0;
        public const int TopRestore = 1;
        public const int TopMusic = 2;
        public const int TopSound = 3;
        public const int TopDetail = 4;
        public const int TopReturn = 5;
        public const int TopQuit = 6;

        /// <summary>
        /// Save and restore slots sit at positions one to four, with Cancel at five.
        /// </summary>
        public const int SlotCount = 4;
        public const int SlotCancel = 5;

        public PageEnum Page { get; private set; } = PageEnum.Closed;
        public bool OpenedByShortcut { get; private set; }
        public int Background { get; private set; } = NoPicture;
        /// <summary>
        /// The stored picture, without the lit offset that PictureOf adds; positions outside zero
        /// to six throw.
        /// </summary>
        public int EntryAt(int piEntry) { return miEntries[piEntry]; }
        public int KeyEntry { get; private set; } = NoPicture;

        private PageEnum meKeyMenu;
        private readonly int[] miEntries = new int[EntryCount];

        public UWOptionsMenuModel() {
            // A background and seven entries, all empty.
            fSetEntries(NoPicture, NoPicture, NoPicture, NoPicture, NoPicture, NoPicture, NoPicture, NoPicture);
        }

        public bool IsOpen { get { return Page != PageEnum.Closed; } }

        // The detail page's first entry is drawn one pixel up and to the left.
        public (int X, int Y) EntryOffset(int piEntry) {
            return Page == PageEnum.Detail && piEntry == TopSave ? (-1, -1) : (0, 0);
        }

        public void Open() {
            OpenedByShortcut = false;
            ShowTop();
        }

        // A panel opened by a shortcut closes and returns to play when an on-off choice is made,
        // rather than walking back to the top.
        public void MarkOpenedByShortcut() {
            OpenedByShortcut = true;
        }

        public void Close() {
            Page = PageEnum.Closed;
            OpenedByShortcut = false;
            fSetEntries(NoPicture, NoPicture, NoPicture, NoPicture, NoPicture, NoPicture, NoPicture, NoPicture);
        }

        private void fSetEntries(int piBackground, int pi0, int pi1, int pi2, int pi3, int pi4, int pi5, int pi6) {
            Background = piBackground;
            miEntries[0] = pi0;
            miEntries[1] = pi1;
            miEntries[2] = pi2;
            miEntries[3] = pi3;
            miEntries[4] = pi4;
            miEntries[5] = pi5;
            miEntries[6] = pi6;
        }

        // Each page opens with the highlight on its own starting entry.
        private void fSetKeyHighlight(int piEntry) {
            KeyEntry = piEntry;
            // Each Show method sets Page before calling this, so the recorded page matches and
            // ResetKeyEntryIfPageChanged leaves the highlight alone.
            meKeyMenu = Page;
        }

        public void ShowTop() {
            Page = PageEnum.Top;
            fSetEntries(AllOptionButtons, SaveGame, RestoreGame, Music, Sound, Detail, ReturnToGame, QuitGame);
            fSetKeyHighlight(TopSave);
        }

        public void ShowSave() {
            Page = PageEnum.Save;
            fSetEntries(AllSaveButtons, SaveGame, Save1, Save1 + 2, Save1 + 4, Save1 + 6, Cancel, NoPicture);
            // The save page starts on position one, its first slot.
            fSetKeyHighlight(TopRestore);
        }

        public void ShowRestore() {
            Page = PageEnum.Restore;
            fSetEntries(AllSaveButtons, RestoreGameLabel, Save1, Save1 + 2, Save1 + 4, Save1 + 6, Cancel, NoPicture);
            fSetKeyHighlight(TopRestore);
        }

        public void ShowOnOff(bool pbMusic, bool pbOn) {
            Page = pbMusic ? PageEnum.Music : PageEnum.Sound;
            int viLabel = pbMusic ? (pbOn ? MusicIsOn : MusicIsOff) : (pbOn ? SoundIsOn : SoundIsOff);
            fSetEntries(OnOffBackground, viLabel, pbMusic ? TurnMusic : TurnSound, On, Off, OnOffDone, NoPicture, NoPicture);
            // The highlight starts on On (position two) when the setting is on, and on Off (three)
            // when it is off.
            fSetKeyHighlight(pbOn ? TopMusic : TopSound);
        }

        public void ShowDetail(int piCurrentLevel) {
            Page = PageEnum.Detail;
            // The label at position zero shows the current level; example: level one gives
            // DetailLabel plus one and starts the highlight on position three.
            fSetEntries(DetailButtons, DetailLabel + piCurrentLevel, NoPicture, LowDetail, LowDetail + 2, LowDetail + 4, LowDetail + 6, DetailDone);
            fSetKeyHighlight(TopMusic + piCurrentLevel);
        }

        public void ShowQuit() {
            Page = PageEnum.Quit;
            fSetEntries(QuitBackground, NoPicture, NoPicture, Yes, No, NoPicture, NoPicture, NoPicture);
            // The quit page starts on No.
            fSetKeyHighlight(TopSound);
        }

        public void ResetKeyEntryIfPageChanged() {
            // Clears the highlight after a page change that did not come through a Show method,
            // for example after Close.
            if (meKeyMenu != Page) {
                meKeyMenu = Page;
                KeyEntry = NoPicture;
            }
        }

        // Moves the keyboard highlight by one step.
        public void StepKey(int piStep) {
            KeyEntry = StepKeyEntry(KeyEntry, piStep);
        }

        // A step away from no entry begins at the near end of the step's direction, so the first
        // press lands on the first usable entry rather than doing nothing.
        public int StepKeyEntry(int piFrom, int piStep) {
            // Example on the Quit page: stepping forward from no entry skips the empty positions
            // zero and one and lands on Yes at two; stepping back from no entry starts at six and
            // lands on No at three.
            if (piFrom < 0) {
                int piStart = piStep > 0 ? 0 : EntryCount - 1;

                for (int i = piStart; i >= 0 && i < EntryCount; i += piStep) {
                    if (IsKeyEntryUsable(i)) {
                        return i;
                    }
                }

                return NoPicture;
            }

            int piNext = piFrom + piStep;
            // From a real entry the move is one step, with no wrap; off either end or onto an
            // unusable slot the highlight stays where it was.
            return piNext < 0 || piNext >= EntryCount || !IsKeyEntryUsable(piNext) ? piFrom : piNext;
        }

        // A position the highlight may move to: not absent, and clickable on the current page.
        public bool IsKeyEntryUsable(int piEntry) {
            return miEntries[piEntry] != NoPicture && IsEntryClickable(piEntry);
        }

        public void HighlightByClick(int piEntry) {
            // A click sets the highlight without checking it; IsLit still needs the entry to be
            // clickable before it shows.
            KeyEntry = piEntry;
        }

        public bool IsLit(int piEntry) { return piEntry == KeyEntry && IsEntryClickable(piEntry); }

        // A lit entry shows the picture after its own.
        public int PictureOf(int piEntry) {
            // Example: on the Top page with the highlight on position zero, this gives SaveGame
            // plus one.
            return miEntries[piEntry] + (IsLit(piEntry) ? HighlightOffset : 0);
        }

        public bool IsEntryClickable(int piEntry) {
            // On the detail page positions zero and one, the level label and an empty slot, cannot
            // be clicked.
            if (Page == PageEnum.Detail) {
                return piEntry >= TopMusic;
            }

            if (Page == PageEnum.Quit) {
                return piEntry == TopMusic || piEntry == TopSound;
            }

            if (Page == PageEnum.Music || Page == PageEnum.Sound) {
                // On the on-off page only On, Off and Done are clickable, not the label or
                // caption.
                return piEntry >= TopMusic && piEntry <= TopDetail;
            }

            // Top, and a closed panel, accept every position; save and restore pages refuse only
            // the title at position zero.
            return (Page != PageEnum.Restore && Page != PageEnum.Save) || piEntry != TopSave;
        }

        public Outcome Choose(int piEntry, Settings pOSettings) {
            if (Page == PageEnum.Top) {
                switch (piEntry) {
                    // Save leaves the page unchanged and only reports AskSave; the choices below
                    // that open a page do so before returning.
                    case TopSave: return new Outcome(ActionEnum.AskSave, 0, false);
                    case TopRestore: ShowRestore(); return new Outcome(ActionEnum.ListSaves, 0, false);
                    case TopReturn: return new Outcome(ActionEnum.None, 0, true);
                    case TopQuit: ShowQuit(); return Outcome.None;
                    case TopMusic: ShowOnOff(true, pOSettings.MusicOn); return Outcome.None;
                    case TopSound: ShowOnOff(false, pOSettings.SoundOn); return Outcome.None;
                    case TopDetail: ShowDetail(pOSettings.DetailLevel); return Outcome.None;
                }

                return Outcome.None;
            }

            if (Page == PageEnum.Detail) {
                return fChooseDetailEntry(piEntry);
            }

            if (Page == PageEnum.Music || Page == PageEnum.Sound) {
                return fChooseOnOffEntry(piEntry, pOSettings);
            }

            if (Page == PageEnum.Quit) {
                // Yes is at position two and closes the panel; No at three goes back to the top.
                if (piEntry == TopMusic) return new Outcome(ActionEnum.QuitToMainMenu, 0, true);
                if (piEntry == TopSound) ShowTop();
                return Outcome.None;
            }

            if (Page == PageEnum.Save) {
                if (piEntry == SlotCancel) ShowTop();
                else if (piEntry >= TopRestore && piEntry <= TopDetail) return new Outcome(ActionEnum.BeginSaveName, piEntry, false);
                return Outcome.None;
            }

            if (Page != PageEnum.Restore) {
                return Outcome.None;
            }

            if (piEntry == SlotCancel) { ShowTop(); return Outcome.None; }
            // Every position except Cancel gives Restore with the position as Value; the slots sit
            // at one to four.
            return new Outcome(ActionEnum.Restore, piEntry, false);
        }

        // The three level entries set the detail level, the next one sets level three and opens
        // the effects window, and the last returns to the top menu.
        private Outcome fChooseDetailEntry(int piEntry) {
            if (piEntry == TopMusic || piEntry == TopSound || piEntry == TopDetail) {
                // Positions two, three and four become levels zero, one and two.
                return new Outcome(ActionEnum.SetDetail, piEntry - TopMusic, false);
            }

            if (piEntry == TopReturn) {
                return new Outcome(ActionEnum.SetDetailAndOpenEffects, 3, false);
            }

            // Position six holds the Done picture.
            if (piEntry == TopQuit) { ShowTop(); return Outcome.None; }
            return Outcome.None;
        }

        // On and Off set the value; Done returns to the top menu. A panel opened by shortcut closes
        // on any choice.
        private Outcome fChooseOnOffEntry(int piEntry, Settings pOSettings) {
            bool vbMusic = Page == PageEnum.Music;
            bool vbOn = vbMusic ? pOSettings.MusicOn : pOSettings.SoundOn;
            ActionEnum vePersist = ActionEnum.None;

            // Only On (position two) and Off (three) set a value to store; for Done the Value
            // still reports the current setting, with no action.
            if (piEntry == TopMusic || piEntry == TopSound) {
                vbOn = piEntry == TopMusic;
                vePersist = vbMusic ? ActionEnum.SetMusic : ActionEnum.SetSound;
            }

            if (OpenedByShortcut) {
                // With a shortcut the panel closes even on Done, then with no action.
                return new Outcome(vePersist, vbOn ? 1 : 0, true);
            }

            if (piEntry == TopDetail) {
                ShowTop();
            } else {
                // Redrawing shows the new label and moves the highlight to On or Off to match the
                // new value.
                ShowOnOff(vbMusic, vbOn);
            }

            return new Outcome(vePersist, vbOn ? 1 : 0, false);
        }
    }
}
