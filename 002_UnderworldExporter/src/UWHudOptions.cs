/*
 * Runs the options panel: Build creates the images and a Ticker whose Update calls fUpdate on
 * every frame. While the panel is open, fUpdate either feeds save-name typing or takes one of
 * back, the arrow keys, Enter or a click, then redraws. Choices pass through
 * UWOptionsMenuModel.Choose, whose outcome fChoose carries out before closing or redrawing. Every
 * opening goes through fOpened, which holds the game clock once, and fClose releases it. Naming a
 * save puts the name on the scroll's prompt, and finishing it closes the panel and writes the
 * slot.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The first game's options panel over the command icons: Save game, Restore game, Music, Sound,
/// Detail, Return to game and Quit (UWOptionsMenuModel), drawn from OPTBTNS.GR and worked by the
/// pointer or the keys. Saving names the slot on the scroll; restoring, quitting and the sound and
/// detail choices go through the game's own flows. The game's clock stands while it is open.
/// </summary>
public sealed class UWHudOptions
{
    /// <summary>
    /// The same key is given to Hold and Release, so this panel's hold is released and no other.
    /// </summary>
    private const string ClockHold = "options";
    /// <summary>
    /// The longest save name the line accepts.
    /// </summary>
    private const int SaveNameLength = 30;

    private readonly UWGameUI mOUi;
    private readonly UWOptionsMenuModel mOModel = new UWOptionsMenuModel();
    private readonly UWSaveNameLine mOName = new UWSaveNameLine(SaveNameLength, true);
    private UWTextEntry mOEntry;
    private RawImage mOBackground;
    private readonly RawImage[] mOEntries = new RawImage[UWOptionsMenuModel.EntryCount];
    /// <summary>
    /// Keeps Hold and Release paired: the clock is held once however many times the panel is
    /// reopened, and released only when it was held.
    /// </summary>
    private bool mbHeld;

    /// <summary>The save slot whose name is being typed, 1 to 4; 0 when none.</summary>
    internal int miSaveSlotTyping;

    public UWHudOptions(UWGameUI pOUi)
    {
        mOUi = pOUi;
    }

    public bool IsOpen
    {
        get { return mOModel.IsOpen; }
    }

    public bool IsTypingSaveName
    {
        get { return miSaveSlotTyping > 0; }
    }

    /// <summary>The save name as typed so far.</summary>
    public string SaveNameText
    {
        get { return mOName.Text; }
    }

    public void Build()
    {
        // Hidden until fDraw gives it a picture.
        mOBackground = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "OptionsPanel", UWClassicLayout.Options.PanelLeft, UWClassicLayout.Options.PanelTop);
        mOBackground.enabled = false;
        for (int i = 0; i < mOEntries.Length; i++)
        {
            mOEntries[i] = UWUiKit.CreateRawImageAt(mOUi.mGameFrame, "Option" + i, 0, 0);
            mOEntries[i].enabled = false;
        }
        // The panel reads its keys and clicks every frame it is open.
        Ticker lOTicker = mOUi.mGameFrame.gameObject.AddComponent<Ticker>();
        // The Ticker lives on the game frame, so fUpdate runs while that object is active.
        lOTicker.Options = this;
    }

    /// <summary>Whether the panel may not open now: a thing in hand or a sight running.</summary>
    public bool RefusesToOpen()
    {
        // Not opened while a thing is on the cursor or any roaming sight is running.
        return (mOUi.mOInventory != null && mOUi.mOInventory.CursorItem != null) || UWRoamingSight.IsAnyRunning;
    }

    /// <summary>Whether the game may not be saved now: another input holds the pointer.</summary>
    public bool RefusesToSave()
    {
        return mOUi.Runes.InAnotherInputMode;
    }

    /// <summary>The options key: opens the panel, or shuts it when open.</summary>
    public void OpenByKey()
    {
        // The key toggles the panel; closing this way also clears the scroll.
        if (mOModel.IsOpen)
        {
            fClose(true);
            return;
        }
        if (RefusesToOpen()) return;
        mOModel.Open();
        fOpened();
    }

    /// <summary>A top entry chosen by its shortcut key; the panel opens for it and closes after an
    /// on-off choice.</summary>
    public void ChooseByShortcut(int piEntry)
    {
        if (!mOModel.IsOpen)
        {
            if (RefusesToOpen()) return;
            mOModel.Open();
            // Marked so the model knows the panel was opened by a shortcut.
            mOModel.MarkOpenedByShortcut();
            fOpened();
        }
        // A shortcut always means a top-page entry, so any other page is left first.
        if (mOModel.Page != UWOptionsMenuModel.PageEnum.Top) mOModel.ShowTop();
        fChoose(piEntry);
    }

    /// <summary>Shuts the panel when the interface changes scheme, with nothing said.</summary>
    public void CloseForSchemeChange()
    {
        fClose(false);
    }

    /// <summary>Starts naming a save slot: the line begins with its saved name.</summary>
    public void BeginSaveName(int piSlot)
    {
        // Slots outside 1 to SlotCount are ignored.
        if (piSlot < 1 || piSlot > UWOptionsMenuModel.SlotCount) return;
        // Unlike OpenByKey, this opens the panel without asking RefusesToOpen.
        if (!mOModel.IsOpen)
        {
            mOModel.Open();
            fOpened();
        }
        miSaveSlotTyping = piSlot;
        // An existing slot's name is offered for editing; an unused slot starts empty.
        string lsName = UWSaveFlow.Exists(piSlot) ? UWSaveFlow.SlotName(piSlot) : string.Empty;
        mOName.Begin(lsName);
        // The text entry is made on first use and reused afterwards; each accepted character goes
        // through TypeSaveName.
        if (mOEntry == null) mOEntry = new UWTextEntry(pcChar => TypeSaveName(pcChar), UWTextEntry.IsTypeableAndStorable);
        mOEntry.Begin();
        // The on-screen letter grid gets the same actions as the keys: type, backspace, finish and
        // abort.
        UWLetterGrid.ShowForPad(TypeSaveName, fBackspace, fFinishSaveName, AbortSaveName);
        fShowName();
    }

    public void TypeSaveName(char pcChar)
    {
        if (!IsTypingSaveName) return;
        // The prompt is redrawn only when the line accepted the character.
        if (mOName.Type(pcChar)) fShowName();
    }

    /// <summary>Gives the naming up: nothing is saved and the panel closes.</summary>
    public void AbortSaveName()
    {
        if (!IsTypingSaveName) return;
        // Typing ends before the report so the letter grid is hidden and the slot is cleared
        // first.
        fEndTyping();
        Interaction lOInteraction = mOUi.fFindInteraction();
        if (lOInteraction != null) lOInteraction.DropPromptMessage();
        // A null error with true reports the save as given up.
        UWSaveFlow.ReportSave(lOInteraction, mOUi.mOUWData, null, true);
        fClose(false);
    }

    // ---- each frame --------------------------------------------------------------------------

    private void fUpdate()
    {
        // A closed panel reads no input and draws nothing here.
        if (!mOModel.IsOpen) return;
        if (IsTypingSaveName)
        {
            // While a name is typed, every key and click goes to the name.
            fUpdateTyping();
            return;
        }
        mOModel.ResetKeyEntryIfPageChanged();
        Keyboard lOKeys = Keyboard.current;
        // Back on the top page shuts the panel and clears the scroll; on any other page it returns
        // to the top. The else-if chain handles one input per frame, in this order.
        if (UWBack.Takes(UWBackOwner.OptionsPanel))
        {
            if (mOModel.Page == UWOptionsMenuModel.PageEnum.Top) fClose(true);
            else mOModel.ShowTop();
        }
        else if (lOKeys != null && lOKeys.upArrowKey.wasPressedThisFrame) mOModel.StepKey(-1);
        else if (lOKeys != null && lOKeys.downArrowKey.wasPressedThisFrame) mOModel.StepKey(1);
        else if (UWTextEntry.EnterPressed && mOModel.KeyEntry >= 0) fChoose(mOModel.KeyEntry);
        else if (UWMouseButtons.LeftPressed) fClick();
        // Redrawn on every open frame, so highlight changes from the key steps show at once.
        fDraw();
    }

    private void fClick()
    {
        if (!mOUi.ClassicScreen.TryGetOriginalPoint(UWPointer.Position, out int liX, out int liY)) return;
        // The screen Y is flipped into a row, so it matches the entry positions, which are stored
        // as negative rows.
        int liRow = 199 - liY;
        for (int i = 0; i < mOEntries.Length; i++)
        {
            RawImage lOEntry = mOEntries[i];
            // Hidden, empty or unclickable entries are skipped.
            if (!lOEntry.enabled || lOEntry.texture == null || !mOModel.IsEntryClickable(i)) continue;
            Vector2 lOAt = lOEntry.rectTransform.anchoredPosition;
            // Hit test example: an entry at (10, -50) with a 40 by 12 picture covers X 10 to 49
            // and rows 50 to 61.
            if (liX >= lOAt.x && liX < lOAt.x + lOEntry.texture.width && liRow >= -lOAt.y && liRow < -lOAt.y + lOEntry.texture.height)
            {
                mOModel.HighlightByClick(i);
                fChoose(i);
                return;
            }
        }
    }

    private void fChoose(int piEntry)
    {
        // A snapshot of the current settings for the model; detail levels above 3 are passed as 3.
        UWOptionsMenuModel.Settings lOSettings = new UWOptionsMenuModel.Settings(UWSoundOptions.MusicEnabled,
            UWSoundOptions.SoundEnabled, Mathf.Min((int)UWGraphicsDetail.CurrentLevel, 3));
        UWOptionsMenuModel.Outcome lOOutcome = mOModel.Choose(piEntry, lOSettings);
        Interaction lOInteraction = mOUi.fFindInteraction();
        switch (lOOutcome.Action)
        {
            case UWOptionsMenuModel.ActionEnum.AskSave:
                // A refused save keeps the top page, and the closing check below still applies.
                if (RefusesToSave()) break;
                mOModel.ShowSave();
                fListSaves();
                break;
            case UWOptionsMenuModel.ActionEnum.ListSaves:
                fListSaves();
                break;
            case UWOptionsMenuModel.ActionEnum.BeginSaveName:
                BeginSaveName(lOOutcome.Value);
                break;
            // Restoring and quitting close the panel without clearing the scroll and return before
            // the closing check.
            case UWOptionsMenuModel.ActionEnum.Restore:
                fClose(false);
                UWSaveFlow.Restore(lOInteraction, lOOutcome.Value);
                return;
            case UWOptionsMenuModel.ActionEnum.SetMusic:
                UWSoundOptions.MusicEnabled = lOOutcome.Value != 0;
                break;
            case UWOptionsMenuModel.ActionEnum.SetSound:
                UWSoundOptions.SoundEnabled = lOOutcome.Value != 0;
                break;
            case UWOptionsMenuModel.ActionEnum.SetDetail:
                UWGraphicsDetail.Choose((UWGraphicsDetail.LevelEnum)lOOutcome.Value, null, null);
                break;
            case UWOptionsMenuModel.ActionEnum.SetDetailAndOpenEffects:
                // The effects window is given to Choose along with the level.
                UWGraphicsDetail.Choose((UWGraphicsDetail.LevelEnum)lOOutcome.Value, null, UWSetupMenu.OpenEffectsWindow);
                break;
            case UWOptionsMenuModel.ActionEnum.QuitToMainMenu:
                fClose(false);
                UWSaveFlow.QuitToMainMenu();
                return;
        }
        // Otherwise the panel stays open and redraws the new page.
        if (lOOutcome.ClosesPanel) fClose(true);
        else fDraw();
    }

    // The slots' names on the scroll, under the list's heading.
    private void fListSaves()
    {
        Interaction lOInteraction = mOUi.fFindInteraction();
        if (lOInteraction == null) return;
        // The scroll is emptied first, so it shows the heading and then one line for each slot,
        // such as "1: " and its name.
        lOInteraction.ResetMessages();
        lOInteraction.AddMessage(UWText.T("msg.save.list_heading"));
        for (int liSlot = 1; liSlot <= UWOptionsMenuModel.SlotCount; liSlot++)
        {
            string lsName = UWSaveFlow.Exists(liSlot) ? UWSaveFlow.SlotName(liSlot) : UWText.T("msg.save.unused_slot");
            lOInteraction.AddMessage(liSlot + ": " + lsName);
        }
    }

    private void fUpdateTyping()
    {
        // Back while typing gives the name up.
        if (UWBack.Takes(UWBackOwner.SaveDescription))
        {
            AbortSaveName();
            return;
        }
        // While the letter grid is shown, it handles the input itself.
        if (UWLetterGrid.IsShown) return;
        if (UWTextEntry.EnterPressed)
        {
            fFinishSaveName();
            return;
        }
        // Backspace is applied before the frame's typed keys are read.
        if (UWTextEntry.BackspacePressed) fBackspace();
        mOEntry.ReadKeys();
    }

    private void fBackspace()
    {
        mOName.Backspace();
        fShowName();
    }

    private void fFinishSaveName()
    {
        if (!IsTypingSaveName) return;
        int liSlot = miSaveSlotTyping;
        // An empty name is saved as a single space.
        string lsName = string.IsNullOrEmpty(mOName.Text) ? " " : mOName.Text;
        // The typing ends and the panel closes, releasing the clock, before the slot is written.
        fEndTyping();
        Interaction lOInteraction = mOUi.fFindInteraction();
        if (lOInteraction != null) lOInteraction.EndPromptMessage();
        fClose(false);
        string lsError = UWSaveFlow.Write(liSlot, lsName);
        UWSaveFlow.ReportSave(lOInteraction, mOUi.mOUWData, lsError, false);
    }

    private void fShowName()
    {
        Interaction lOInteraction = mOUi.fFindInteraction();
        // The prompt shows the slot and the name, for example "2: " followed by the typed text.
        if (lOInteraction != null) lOInteraction.SetPromptMessage(miSaveSlotTyping + ": " + mOName.Text);
    }

    private void fEndTyping()
    {
        // Zero means no slot, so IsTypingSaveName turns false.
        miSaveSlotTyping = 0;
        if (mOEntry != null) mOEntry.End();
        UWLetterGrid.Hide();
    }

    // ---- open and shut -----------------------------------------------------------------------

    private void fOpened()
    {
        // A second open while the panel is held does not hold the clock again.
        if (!mbHeld)
        {
            mbHeld = true;
            UWGameClock.Hold(ClockHold);
        }
        fDraw();
    }

    private void fClose(bool pbClearScroll)
    {
        if (IsTypingSaveName) fEndTyping();
        mOModel.Close();
        // Only closes by key or back clear the scroll; the save, restore, quit and scheme-change
        // closes keep its messages.
        if (pbClearScroll)
        {
            Interaction lOInteraction = mOUi.fFindInteraction();
            if (lOInteraction != null) lOInteraction.ResetMessages();
        }
        if (mbHeld)
        {
            mbHeld = false;
            UWGameClock.Release(ClockHold);
        }
        fDraw();
    }

    private void fDraw()
    {
        // Before Build there is nothing to draw.
        if (mOBackground == null) return;
        UWTextures lOTextures = mOUi.mOUWData != null ? mOUi.mOUWData.Textures : null;
        bool lbOpen = mOModel.IsOpen && lOTextures != null;
        // With the panel closed, the data missing or no background page, the background gets no
        // picture.
        UWScreenUi.SetTexture(mOBackground, lbOpen && mOModel.Background >= 0 ? fPicture(lOTextures, mOModel.Background, false) : null);
        if (mOBackground.enabled) mOBackground.transform.SetAsLastSibling();
        for (int i = 0; i < mOEntries.Length; i++)
        {
            // -1 for an empty row or a closed panel, which clears that entry's image.
            int liPicture = lbOpen && mOModel.EntryAt(i) >= 0 ? mOModel.PictureOf(i) : -1;
            UWScreenUi.SetTexture(mOEntries[i], liPicture >= 0 ? fPicture(lOTextures, liPicture, true) : null);
            if (!mOEntries[i].enabled) continue;
            (int X, int Y) lOOffset = mOModel.EntryOffset(i);
            // Rows stack by EntryPitch from EntryTop. For example, with a pitch of 20, entry 2
            // sits 40 below EntryTop plus its own offset.
            UWScreenUi.Place(mOEntries[i], UWClassicLayout.Options.EntryLeft + lOOffset.X,
                UWClassicLayout.Options.EntryTop + i * UWClassicLayout.Options.EntryPitch + lOOffset.Y);
            mOEntries[i].transform.SetAsLastSibling();
        }
    }

    private readonly System.Collections.Generic.Dictionary<int, Texture2D> mOPictures =
        new System.Collections.Generic.Dictionary<int, Texture2D>();

    // Each button picture is built once.
    private Texture2D fPicture(UWTextures pOTextures, int piPicture, bool pbZeroClear)
    {
        // The picture and the zero-clear flag share one key: picture 5 gives 11 with the flag and
        // 10 without.
        int liKey = piPicture * 2 + (pbZeroClear ? 1 : 0);
        if (!mOPictures.TryGetValue(liKey, out Texture2D lOTexture))
        {
            lOTexture = UWScreenUi.BuildTexture(pOTextures, UWTexture.TextureTypes.OPTBTNS, piPicture, mOUi.TextureFilterMode, pbZeroClear);
            mOPictures[liKey] = lOTexture;
        }
        return lOTexture;
    }

    /// <summary>Reads the panel's keys and clicks each frame.</summary>
    private sealed class Ticker : MonoBehaviour
    {
        /// <summary>
        /// Set by Build to the panel it serves.
        /// </summary>
        public UWHudOptions Options;

        /// <summary>
        /// Unity calls this every frame; it passes the frame to the panel.
        /// </summary>
        private void Update()
        {
            if (Options != null) Options.fUpdate();
        }
    }
}
