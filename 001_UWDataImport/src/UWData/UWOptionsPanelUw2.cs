using System;

namespace UWDataImport.UWData;

/// <summary>
/// The in-game options screen: which group of buttons is shown and what a press on one of the
/// seven buttons of the column does.
/// </summary>
public sealed class UWOptionsPanelUw2
{
    /// <summary>What one button of a group does.</summary>
    enum KindEnum
    {
        /// <summary>The button has no caption.</summary>
        Nothing,

        Save, Restore,

        Music, Sound,

        OpenDetail, OpenQuit, OpenGame, Close,

        SetDetail, QuitYes,

        Slot,

        On, Off
    }

    /// <summary>What each button of the Game group does.</summary>
    static readonly KindEnum[] msGame = new KindEnum[]
        { KindEnum.Save, KindEnum.Restore, KindEnum.Music, KindEnum.Sound,
          KindEnum.OpenDetail, KindEnum.OpenQuit, KindEnum.Close };

    /// <summary>What the caller has to do after a press.</summary>
    public enum ActionEnum
    {
        /// <summary>Nothing outside this model.</summary>
        None,
        /// <summary>The options screen closes.</summary>
        Close,
        /// <summary>The File group was opened: the save slots are to be listed.</summary>
        ListSaves,
        /// <summary>Save on a slot.</summary>
        Save,
        /// <summary>Restore a slot.</summary>
        Restore,
        SetMusic, SetSound,

        /// <summary>A detail level was chosen.</summary>
        SetDetail,

        /// <summary>Quit the game.</summary>
        Quit
    }

    /// <summary>What one press amounts to: the action and the number it carries.</summary>
    public struct Outcome
    {
        public ActionEnum Action;
        /// <summary>
        /// The number the Action carries: the slot, the detail level or 1 for On and 0 for Off.
        /// </summary>
        public int Value;
    }

    /// <summary>A group of buttons. Music and Sound share one group, on two pages.</summary>
    public enum GroupEnum { Game, Detail, Quit, File, MusicSound }

    /// <summary>Which group is open.</summary>
    public GroupEnum Group { get; private set; }

    /// <summary>The button lit and the message row shown.</summary>
    public int Highlight { get; private set; } = None;
    public int MessageRow { get; private set; } = None;

    /// <summary>The slot marked for the next save or restore.</summary>
    public int LastSlot { get; set; } = 1;

    public int DetailLevel { get; set; }
    public bool MusicOn { get; set; }
    public bool SoundOn { get; set; }

    /// <returns>Whether the button has any caption.</returns>
    public bool IsButton(int piButton)
    {
        // The range check must come first: the Game group indexes msGame by button number, and &&
        // keeps an out-of-range number from reaching it.
        return piButton >= 0 && piButton < ButtonCount && fKind(Group, piButton) != KindEnum.Nothing;
    }

    public void Open(GroupEnum peGroup)
    {
        Group = peGroup;
        Highlight = None;
        MessageRow = None;

        switch (peGroup)
        {
            case GroupEnum.Game:
                Highlight = 0; break;
            case GroupEnum.Detail:
                // Detail buttons 2 to 5 carry levels 0 to 3, so level 1 lights button 3 and shows
                // message row 1.
                Highlight = DetailLevel + 2; MessageRow = DetailLevel; break;
            case GroupEnum.Quit:
                // Button 3 of the Quit group is Close, so the group opens with Close lit rather
                // than QuitYes on button 2.
                Highlight = 3; break;
            case GroupEnum.File:
                // Slots sit on buttons 1 to 4, so the slot last used is lit again. Saving leaves
                // MessageRow at None, and restoring shows row 1.
                Highlight = LastSlot;
                if (Restoring) MessageRow = 1;
                break;
            // On is button 2 and Off is button 3, as in fKind, so "on" lights 2. Rows 0 and 1 are
            // Music off and on, rows 2 and 3 are Sound off and on.
            case GroupEnum.MusicSound:
                // the button of the current setting lit; the message of the current choice on its page.
                Highlight = 3 - ((SoundPage ? SoundOn : MusicOn) ? 1 : 0);
                MessageRow = (SoundPage ? 2 : 0) + ((SoundPage ? SoundOn : MusicOn) ? 1 : 0);
                break;
        }
    }

    public void OpenFile(bool pbRestore)
    {
        Restoring = pbRestore;
        Open(GroupEnum.File);
    }

    public void OpenMusicSound(bool pbSound)
    {
        SoundPage = pbSound;
        Open(GroupEnum.MusicSound);
    }

    /// <summary>
    /// Moves the highlight to the next button with a caption, round the column, in the given
    /// direction.
    /// </summary>
    public void Move(int piDirection)
    {
        // With nothing lit there is no place to move from, so the highlight stays at None.
        if (Highlight == None) return;
        int lbStart = Highlight;
        // At most one lap of seven tries. When no button with a caption is found, Highlight stays
        // as it was.
        for (int lb = 0; lb < ButtonCount; lb++)
        {
            // The double modulo keeps a negative direction in range: from 0 with -1, ((-1 % 7) +
            // 7) % 7 = 6.
            lbStart = ((lbStart + piDirection) % ButtonCount + ButtonCount) % ButtonCount;
            if (IsButton(lbStart))
            {
                Highlight = lbStart;
                return;
            }
        }
    }

    /// <summary>Lights a button with a caption.</summary>
    public void Light(int piButton) { if (IsButton(piButton)) Highlight = piButton; }

    public Outcome Press(int piButton)
    {
        Outcome lrOut = new Outcome { Action = ActionEnum.None };
        if (!IsButton(piButton)) return lrOut;

        // This is set before the switch. A press that opens a group has it overwritten by that
        // group's own starting highlight in Open.
        Highlight = piButton;
        switch (fKind(Group, piButton))
        {
            // Save and Restore serve the same group, in both directions.
            case KindEnum.Save:
                Restoring = false;
                OpenFile(false);
                lrOut.Action = ActionEnum.ListSaves;
                break;
            case KindEnum.Restore:
                OpenFile(true);
                lrOut.Action = ActionEnum.ListSaves;
                break;
            // and Music and Sound serve the same group, on its two pages.
            case KindEnum.Music:
                OpenMusicSound(false);
                break;
            case KindEnum.Sound:
                OpenMusicSound(true);
                break;
            case KindEnum.OpenDetail:
                Open(GroupEnum.Detail);
                break;
            case KindEnum.OpenQuit:
                Open(GroupEnum.Quit);
                break;
            case KindEnum.OpenGame:
                Open(GroupEnum.Game);
                break;
            case KindEnum.Close:
                lrOut.Action = ActionEnum.Close;
                break;
            case KindEnum.SetDetail:
                // Button 5 gives level 3, the inverse of the Highlight = DetailLevel + 2 in Open.
                DetailLevel = piButton - 2;
                MessageRow = DetailLevel;
                lrOut = new Outcome { Action = ActionEnum.SetDetail, Value = DetailLevel };
                break;
            case KindEnum.QuitYes:
                lrOut.Action = ActionEnum.Quit;
                break;
            case KindEnum.Slot:
                LastSlot = piButton;
                // Restoring was fixed by the Save or Restore press that opened this group, so the
                // same slot press saves or restores depending on that press.
                lrOut = new Outcome { Action = Restoring ? ActionEnum.Restore : ActionEnum.Save, Value = piButton };
                break;
            case KindEnum.On:
            case KindEnum.Off:
                bool lbOn = fKind(Group, piButton) == KindEnum.On;
                if (SoundPage) SoundOn = lbOn; else MusicOn = lbOn;
                // These are the same message rows that Open shows for the current setting.
                MessageRow = (SoundPage ? 2 : 0) + (lbOn ? 1 : 0);
                lrOut = new Outcome { Action = SoundPage ? ActionEnum.SetSound : ActionEnum.SetMusic, Value = lbOn ? 1 : 0 };
                break;
        }
        return lrOut;
    }

    /// <summary>Whether the MusicSound group shows the Sound page.</summary>
    public bool SoundPage { get; private set; }

    /// <summary>Whether the File group restores rather than saves.</summary>
    public bool Restoring { get; private set; }

    /// <returns>The button behind a position in the picture, or None.</returns>
    public static int ButtonAt(int piX, int piY)
    {
        // rows of sixteen pixels from the top of the panel, numbered from the bottom
        int lbButton = (ButtonCount - 1) - (piY / 16);
        // Rows are sixteen pixels, counted from the bottom. y 0 to 15 is button 6, y 96 to 111 is
        // button 0, and y from 112 gives a negative number. The piY >= 0 test is needed because
        // integer division truncates toward zero: y = -5 would give row 0 and button 6. The x
        // bound includes 80.
        if (piY >= 0 && lbButton >= 0 && lbButton < ButtonCount && piX >= 0 && piX <= 80)
            return lbButton;
        return None;
    }

    static KindEnum fKind(GroupEnum peGroup, int piButton)
    {
        switch (peGroup)
        {
            // msGame has exactly seven entries, one per button, so piButton must be 0 to 6 here.
            case GroupEnum.Game: return msGame[piButton];
            case GroupEnum.Detail:
                if (piButton >= 2 && piButton <= 5) return KindEnum.SetDetail;
                if (piButton == 6) return KindEnum.OpenGame;
                return KindEnum.Nothing;
            case GroupEnum.Quit:
                if (piButton == 3) return KindEnum.Close;
                if (piButton == 2) return KindEnum.QuitYes;
                return KindEnum.Nothing;
            case GroupEnum.File:
                if (piButton >= 1 && piButton <= 4) return KindEnum.Slot;
                if (piButton == 5) return KindEnum.Close;
                return KindEnum.Nothing;
            case GroupEnum.MusicSound:
                switch (piButton)
                {
                    case 4: return KindEnum.OpenGame;
                    case 3: return KindEnum.Off;
                    case 2: return KindEnum.On;
                    default: return KindEnum.Nothing;
                }
            default: return KindEnum.Nothing;
        }
    }

    public const int ButtonCount = 7;
    /// <summary>
    /// -1 lies outside 0 to ButtonCount - 1, so it never names a button.
    /// </summary>
    public const int None = -1;
}
