/*
 * Handles the second game's screen input for the conversation, map, inventory drag, statistics
 * page and flasks. Each frame, fModernKeys routes the back action, spell keys and pointer updates.
 * TalkTo and fOpenMap open their screens and set holds on the game clock and input under fixed
 * keys. fHoldForConversation and fMapInput later release those same holds once the screens close.
 * The statistics and flask code caches the values it last drew, so fFollowExperience and
 * fFollowFlasks redraw only on change. Sprites built from textures are cached in dictionaries, and
 * a null result is cached too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UWDataImport;
using UWDataImport.Localization;
using UWDataImport.Presentation;
using UWDataImport.UWData;
using UWEngine;

public sealed partial class UWGameScreenUw2 : MonoBehaviour {

    // The menu has already learned who should close beneath it; the action only claims the chance.
    private void fModernKeys()
    {
        UWControls loControls = UWControlScheme.SharedControls;
        // Menu keys count only when no setup field is capturing keys, no setup panel is open and
        // no stack split is in progress.
        bool lbOpen = !UWSetupMenu.IsCapturingInput
            && !UWSetupMenu.HasOpenPanel
            && !UWModernBags.IsSplitting;
        bool lbCarrying = mOInventory != null && mOInventory.CursorItem != null;

        fEnsureModernHud();
        // Keeps the shared UI session pointed at this screen's session, which fEnsureModernHud has
        // just created if it was missing.
        if (!object.ReferenceEquals(UWModernUi.Session, mOModernSession)) UWModernUi.Session = mOModernSession;
        // While a roaming sight runs, or one ended by escape this frame, only the pointer is
        // updated, so that escape press cannot also reach the menu below.
        if (UWRoamingSight.IsAnyRunning || UWRoamingSight.EndedByEscapeThisFrame)
        {
            if (UWModernPointer.IsFree || !UWPointer.IsLookLocked) fUpdatePointer();
            return;
        }

        // The game menu's claim on the back action is tested first; the game screen only gets the
        // press when the menu did not take it.
        bool lbAboveMenu = lbOpen && UWBack.Takes(UWBackOwner.GameMenu);
        bool lbNoMenu = lbOpen && !lbAboveMenu && UWBack.Takes(UWBackOwner.GameScreen);

        if (lbAboveMenu || lbNoMenu)
        {
            // For a press the menu took, the next closable window closes first; only when nothing
            // closed, or the screen took the press, is the game menu toggled.
            if (!lbAboveMenu || !UWModernUi.CloseNext())
            {
                // Without a game menu part, options open instead, but not while an item is on the
                // pointer.
                if (UWModernUi.Menu != null && UWModernUi.Has(UWModernPartEnum.GameMenu)) UWModernUi.Menu.ToggleMenu();
                else if (!lbCarrying) fBeginOptions();
            }
        }

        if (loControls != null && lbOpen && !UWConversationScreenUw2.IsOpen
            && UWControlScheme.SharedControls[UWAct.UW2_CastShelf].WasPressedThisFrame()) fCastShelf();

        if (loControls != null && lbOpen && !UWConversationScreenUw2.IsOpen)
        {
            InputAction loFight = loControls[UWAct.CombatFocus];
            // A gamepad press of combat focus also chooses Fight, but only while some command is
            // active and the pad pointer is not using that press.
            bool lbFallback = Command != CommandEnum.None
                && loFight.WasPressedThisFrame()
                && UWGamepad.IsFromGamepad(loFight)
                && !UWInput.PadPointerTakes(loFight);
            if (loControls[UWAct.UW2_SpellFight].WasPressedThisFrame() || lbFallback) fChoose(CommandEnum.Fight);
        }

        fFollowInventoryPress();
        // The pointer is updated only when it is free or not locked to looking.
        if (UWModernPointer.IsFree || !UWPointer.IsLookLocked) fUpdatePointer();
    }

    private void fEnsureModernHud()
    {
        // Runs its setup once per screen: a non-null session means the conversation host has
        // already been attached.
        if (mOModernSession != null) return;
        mOModernSession = new UWModernSessionUw2(this);
        UWModernConversation loModern = GetComponent<UWModernConversation>();
        // Reuses an existing conversation component on this object rather than adding a second
        // one.
        if (loModern == null) loModern = gameObject.AddComponent<UWModernConversation>();
        loModern.SetHost(new UWModernConversationHostUw2(this));
    }

    /// <summary>Whether the roaming bag's window is up.</summary>
    public bool IsBagsOpen { get { return UWModernBags.Instance != null && UWModernBags.Instance.IsOpen; } }
    public bool IsOverModernWindow(Vector2 pOPointer) { return UWModernUi.IsOverUi(pOPointer); }
    /// <summary>
    /// Opening the bags also frees the pointer so the window can be used with it.
    /// </summary>
    public void OpenBags() { if (UWModernBags.Instance != null) UWModernBags.Instance.Open(); if (!UWModernPointer.IsFree) UWModernPointer.Free(false); }
    public void CloseBags() { if (UWModernBags.Instance != null) UWModernBags.Instance.Close(); }

    /// <summary>Open the conversation for a talk-command hit.</summary>
    public void TalkTo(UWEntityInfo pOEntity) {
        // A hit with no entity or no object data gets entry 171 of text block 1 and never reaches
        // the talk rules.
        if (pOEntity == null || pOEntity.ObjectData == null) {
            Say(UWText.Block(mOData, 1, 171, string.Empty));
            return;
        }
        UWObject loTalk = pOEntity.ObjectData;
        // A wisp is swapped for the speaker the rules supply, so the answer below is computed for
        // that speaker.
        if (UWTalkRulesUw2.IsWisp(loTalk))
            loTalk = UWTalkRulesUw2.WispSpeaker();
        UWTalkRulesUw2.AnswerEnum leAnswer =
            UWTalkRulesUw2.Answer(loTalk, mOData.Conversations, UWCharacter.TimeIsFrozen, UWGameProfiles.Uw2.Conversation, out int liHandRole);
        if (leAnswer == UWTalkRulesUw2.AnswerEnum.NotACreature || leAnswer == UWTalkRulesUw2.AnswerEnum.NoResponse) {
            // NotACreature picks entry 1 of block 7 (0 + 1) and NoResponse picks entry 2 (1 + 1).
            Say(UWText.Block(mOData, 7, (leAnswer == UWTalkRulesUw2.AnswerEnum.NotACreature ? 0 : 1) + 1, string.Empty));
            return;
        }
        if (mOConversation == null)
            mOConversation = gameObject.AddComponent<UWConversationScreenUw2>();
        // The clock and input hold are taken only if Open reports success; a failed open leaves
        // the game running.
        if (mOConversation.Open(mOData, mOFrame, (UWNpc)loTalk, liHandRole))
            fHoldForConversation(true);
    }

    private void fHoldForConversation(bool pbHeld) {
        // Repeated calls with the same value do nothing, so the per-frame release in
        // fConversationInput neither releases twice nor moves the page twice.
        if (mbConversationHeld == pbHeld)
            return;
        mbConversationHeld = pbHeld;
        if (pbHeld) {
            mOSlide.HoldForConversation();
            // While talking, the panel is set at once to the inventory side so items can be handed
            // over.
            fSetPageAtOnce(UWPanelTurn.SideEnum.Inventory);
        } else if (mOSlide.SideBeforeConversation != null) {
            mOSlide.ReleaseAfterConversation();
            fSetPageAtOnce(mOSlide.Side);
        }
        if (pbHeld) {
            // The clock hold uses the key "conversation", which must match the Release call below.
            UWGameClock.Hold("conversation");
            if (UWControlScheme.Shared != null)
                UWControlScheme.Shared.HoldInput(OptionsInputHold);
        } else {
            UWGameClock.Release("conversation");
            if (UWControlScheme.Shared != null)
                UWControlScheme.Shared.ReleaseInput(OptionsInputHold);
        }
    }

    /// <summary>Input while a conversation is open. Stack and drag keep working so an object can be carried over.</summary>
    private bool fConversationInput() {
        // Once the conversation is gone, the hold is dropped and false lets the caller go on with
        // normal input.
        if (!UWConversationScreenUw2.IsOpen) { fHoldForConversation(false); return false; }
        mOConversation.Tick();
        // During the closing phase a pending inventory press is cleared, so it cannot act after
        // the window goes.
        if (UWConversationScreenUw2.IsClosing) {
            mbInventoryPress = false;
            fUpdatePointer();
            return true;
        }
        fFollowInventoryPress();
        // The classic scheme keeps panel clicks and sliding working while talking; the other
        // scheme only makes sure the modern HUD exists.
        if (IsClassicScheme) {  // the classic character panel turns the old way in both profiles.
            fClickPanel();
            fSlide();
        } else fEnsureModernHud();
        fUpdatePointer();
        return true;
    }

    /// <summary>Whether the map label is in hand. The host folds it into its hide predicate.</summary>
    public bool ModernCarriesMap {
        // True only with an inventory, the automap state on for the shown player and a carried
        // item of ID 314.
        get { return mOInventory != null && UWAutomapStateUw2.IsOn(mOShownPlayer)
            && mOInventory.FindCarried(lOItem => lOItem.ID == 314) != null; }
    }

    /// <summary>Open the map. False when it is not carried, a conversation is open or the map did not open.</summary>
    public bool ModernOpenMap() {
        if (!ModernCarriesMap || UWConversationScreenUw2.IsOpen) return false;
        // The result reflects whether the map screen really opened, not only that it was asked to
        // open.
        fOpenMap(); return UWMapScreenUw2.IsOpen;
    }

    private void fOpenMap() {
        if (mOMap == null) mOMap = gameObject.AddComponent<UWMapScreenUw2>();
        mOMap.Open(mOData);
        // The hold is taken once, under the key "options", and mbMapHeld records it so fMapInput
        // releases it exactly once.
        if (UWMapScreenUw2.IsOpen && !mbMapHeld) {
            mbMapHeld = true; UWGameClock.Hold("options");
            if (UWControlScheme.Shared != null) UWControlScheme.Shared.HoldInput(OptionsInputHold);
        }
    }

    /// <summary>Restore the level's map scrap, or say why not.</summary>
    private void fUseMapScrap(UWObject pOScrap) {
        // Without a carried item of ID 314 the scrap cannot be used, and entry 11 of block 1
        // explains why.
        if (mOInventory.FindCarried(lOItem => lOItem.ID == 314) == null)
        { Say(UWText.Block(mOData, 1, 11, string.Empty)); return; }

        UWGameSession loSession = UWGameSession.Current;
        // The low byte of Quantity selects the chunks to copy; zero means the scrap only opens the
        // map on the scrap's owner level.
        int liChunk = pOScrap.Quantity & 0xFF;
        if (liChunk == 0) {
            UWAutomapStateUw2.OpenOnScrap(loSession.PlayerFileUw2, pOScrap.Owner);
            fOpenMap(); return;
        }

        UWSessionWorld loWorld = loSession.World;
        // The page is Quality + 70; for example, Quality 3 reads page 73, and the warning below
        // prints it one-based as 74.
        int liPage = pOScrap.Quality + 71 - 1;
        // Owner is one-based, so Owner 1 is level index 0; an index outside the world's levels
        // leaves loLevel null.
        int liLevel = pOScrap.Owner - 1;
        UWLevel loLevel = liLevel >= 0 && liLevel < loWorld.Levels.Count ? loWorld.Levels[liLevel] : null;
        byte[] loSheet = loWorld.Ark.ReadBlock(UWLevArkFile.Uw2.AutomapBlock(liPage));

        // Quantity becomes 512 and the message is said before the sheet is checked, so a warning
        // return below still leaves the scrap changed.
        pOScrap.Quantity = 512;
        Say(UWText.Block(mOData, 1, 10, string.Empty));
        if (loLevel != null) loLevel.EnsureAutomap();
        // The copy needs a sheet exactly as long as the level's automap tiles; otherwise only a
        // warning is logged.
        if (loLevel == null || loLevel.AutomapTiles == null || loSheet.Length != loLevel.AutomapTiles.Length)
        { Debug.LogWarning("[Map] A bit of a map for level " + pOScrap.Owner + " with page " + (liPage + 1) + ", which holds no map."); return; }

        // CopyScrap returns the experience granted, which is then passed with the one-based level
        // number.
        int liExperience = UWAutomapStateUw2.CopyScrap(loSheet, loWorld.GetMapNotes(liPage), liChunk, pOScrap.Owner,
            loLevel.AutomapTiles, loWorld.GetMapNotes(liLevel));

        if (UWVitalsUw2.Current != null && UWVitalsUw2.Current.Vitals != null)
            UWVitalsUw2.Current.Vitals.ChangeExperience(liExperience, liLevel + 1);
    }

    private bool fMapInput() {
        UWControls loControls = UWControlScheme.SharedControls;
        // The open-map key is ignored while the setup menu or the map is capturing text, or while
        // a shortcut modifier is held.
        bool lbStone = loControls != null && !UWSetupMenu.IsCapturingInput && !UWMapScreenUw2.IsWriting && !UWControls.IsShortcutModifierHeld
            && loControls[UWAct.UW2_OpenMap].WasPerformedThisFrame();
        // The same key closes an open map and opens a closed one.
        if (UWMapScreenUw2.IsOpen) { if (lbStone) mOMap.Close(); }
        else if (lbStone) fOpenMap();
        // While the map is open, it owns the pointer and true tells the caller to skip other
        // input.
        if (UWMapScreenUw2.IsOpen) { fMapPointer(); return true; }
        // After the map closes, the "options" hold taken in fOpenMap is released once.
        if (mbMapHeld) {
            mbMapHeld = false; UWGameClock.Release("options");
            if (UWControlScheme.Shared != null) UWControlScheme.Shared.ReleaseInput(OptionsInputHold);
        }
        return false;
    }

    private void fMapPointer() {
        // The pointer art is asked for at the UI scale rounded down, never below 1.
        Texture2D loTexture = mOMap.PointerTexture(Mathf.Max(1, Mathf.FloorToInt(UWUiFit.Scale)));
        if (loTexture != null)
            UWPointer.SetPicture(loTexture, mOMap.IsErasing ? new Vector2(loTexture.width * 0.5f, loTexture.height * 0.5f) : new Vector2(0f, loTexture.height));
    }

    /// <summary>
    /// Takes what is there: the count question if it is a stack, straight onto the pointer otherwise.
    /// </summary>
    private void fTakeFrom(int piHit, UWObject pOItem) {
        // An open container is not picked up.
        if (mOInventory.IsContainerOpen(pOItem)) return;
        // When AskCount shows no count question, the take goes straight ahead with
        // CountAtLeastOne.
        if (!AskCount(pOItem, piCount => fTakeCountFrom(piHit, pOItem, piCount))) fTakeCountFrom(piHit, pOItem, UWStackRules.CountAtLeastOne(pOItem));
    }

    private void fTakeCountFrom(int piHit, UWObject pOItem, int piCount) {
        // A count below the full stack splits it off; if that split fails, the drag of the whole
        // item goes ahead.
        if (piCount < UWStackRules.CountAtLeastOne(pOItem) && mOInventory.TakeFromStack(pOItem, piCount)) return;
        int liSlot = UWClassicLayoutUw2.Inventory.DisplayToSlot[piHit];
        // Slots below 11 are equipment; from 11 up they are pack positions, so slot 14 gives
        // position 3.
        int liPack = liSlot - 11;

        if (liSlot < 11) mOInventory.BeginDragFromEquip(UWInventoryModel.FromSavegameSlot(liSlot));
        else if (mOInventory.OpenContainer != null) mOInventory.BeginDragFromContainer(liPack);
        else if (liPack < mOInventory.Backpack.Length) mOInventory.BeginDragFromBackpack(liPack);
    }

    /// <summary>Lays the held item where the pointer is.</summary>
    private void fPutInto(int piHit, UWObject pOThere) {
        mOInventory.ForgetContainerRejection();
        // Hit 20 puts the held item one container level up, and only while a container is open.
        if (piHit == 20) {
            if (mOInventory.OpenContainer == null) return;
            switch (UWInventoryView.PutOneLevelUp(mOInventory)) {
                case UWInventoryView.PutOutcomeEnum.ContainerRejected: fSayContainerRejection(); break;
                case UWInventoryView.PutOutcomeEnum.DidNotFit: Say(UWText.General(mOData, mOData.GameData.Profile.Texts.GeneralMessage(259), "")); break;
            }
            return;
        }
        // Hits past the layout table are ignored instead of indexing out of range.
        if (piHit >= UWClassicLayoutUw2.Inventory.DisplayToSlot.Length) return;

        int liSlot = UWClassicLayoutUw2.Inventory.DisplayToSlot[piHit];
        int liPack = liSlot - 11;
        // The target counts as openable only if it is a container that is not already the open
        // one.
        bool lbThereIsOpenable = pOThere != null && pOThere.GetCategory() == UWObject.ObjectCategoryEnum.Containers
            && !mOInventory.IsContainerOpen(pOThere);

        // Slot 0 first offers the held item to fEatFromPointer, and if that takes it nothing is
        // dropped.
        if (liSlot == 0 && fEatFromPointer()) return;

        // Starts true so a branch that does nothing is not reported as a rejection.
        bool lbDropped = true;
        if (liSlot < 11) lbDropped = mOInventory.DropCursorItemInEquip(UWInventoryModel.FromSavegameSlot(liSlot), true);
        else if (lbThereIsOpenable) lbDropped = mOInventory.DropCursorItemIntoContainerItem(pOThere, mOInventory.OpenContainer != null);
        else if (mOInventory.OpenContainer != null) lbDropped = mOInventory.DropCursorItemInContainer(liPack);
        else if (liPack < mOInventory.Backpack.Length) lbDropped = mOInventory.DropCursorItemInBackpack(liPack);
        // Any failed drop reports the container rejection recorded by the inventory.
        if (!lbDropped) fSayContainerRejection();
    }

    /// <summary>
    /// Reads the reason that the inventory recorded last; ForgetContainerRejection at the start of
    /// fPutInto clears it before each put.
    /// </summary>
    private void fSayContainerRejection() {
        string lsMessage = UWItemMessages.ContainerRejection(mOInventory.LastContainerRejection,
            mOInventory.LastContainerRejectionContainer, mOData);
        // An empty message means there is nothing to say.
        if (!string.IsNullOrEmpty(lsMessage)) Say(lsMessage);
    }

    // ---------------------------------------------------------------- Statistics

    private int fStatsVitals { get { return UWPlayerRecordUw2.Vitality(mOShownPlayer) | UWPlayerRecordUw2.Mana(mOShownPlayer) << 8; } }

    /// <summary>
    /// Redraws only while the statistics page is visible and experience or the packed vitals differ
    /// from the values drawn last.
    /// </summary>
    private void fFollowExperience() {
        if (mOShownPlayer != null && mOStatisticsPage.gameObject.activeSelf
         && (UWPlayerRecordUw2.Experience(mOShownPlayer) != mlStatsExperience || fStatsVitals != miStatsVitals))
             fUpdateStatistics();
    }

    private void fUpdateStatistics() {
        UWPlayerFile loPlayer = mOShownPlayer;
        // The palette index for the page's ink.
        const int liBlack = 196;
        const float lfPageCentre = 309f;
        UWFonts.FontType lePageFont = UWFonts.FontType.Tiny;
        // Without a player, every text image on the page is hidden, including inactive ones.
        if (loPlayer == null) {    // no player: the blank page.
            foreach (RawImage loGenerated in mOStatisticsPage.GetComponentsInChildren<RawImage>(true)) UWTextLabel.Hide(loGenerated);
            return;
        }
        string lsName = loPlayer.Name ?? string.Empty; // At most fifteen glyphs fit the name field.

        // Longer names are cut to 15 characters before being put in capitals.
        if (lsName.Length > 15) lsName = lsName.Substring(0, 15);
        fSetText(mOStatName, lePageFont, UWText.AllCaps(lsName), liBlack, AlignEnum.Centre, 276f);
        fSetText(mOStatClass, lePageFont, fChargenString(23 + UWPlayerRecordUw2.CharacterClass(loPlayer)), liBlack, AlignEnum.Left, 240f);
        int liLevel = UWPlayerRecordUw2.CharacterLevel(loPlayer);
        // Levels 1, 2 and 3 have their own text keys; every other level uses the shared "n" key.
        string lsLevelKey = liLevel == 1 ? "hud.uw2.level_1" : liLevel == 2 ? "hud.uw2.level_2" : liLevel == 3 ? "hud.uw2.level_3" : "hud.uw2.level_n";
        string lsLevelLine = UWText.F(lsLevelKey, liLevel);
        fSetText(mOStatLevel, lePageFont, lsLevelLine, liBlack, AlignEnum.Right, lfPageCentre);
        fSetText(mOStatAttributes[0], lePageFont, UWPlayerRecordUw2.Strength(loPlayer).ToString(), liBlack, AlignEnum.Right, lfPageCentre);
        fSetText(mOStatAttributes[1], lePageFont, UWPlayerRecordUw2.Dexterity(loPlayer).ToString(), liBlack, AlignEnum.Right, lfPageCentre);
        fSetText(mOStatAttributes[2], lePageFont, UWPlayerRecordUw2.Intelligence(loPlayer).ToString(), liBlack, AlignEnum.Right, lfPageCentre);
        fSetText(mOStatVitality, lePageFont, UWPlayerRecordUw2.Vitality(loPlayer) + "/" + UWPlayerRecordUw2.MaxVitality(loPlayer), liBlack, AlignEnum.Right, lfPageCentre);
        fSetText(mOStatMana, lePageFont, UWPlayerRecordUw2.Mana(loPlayer) + "/" + UWPlayerRecordUw2.MaxMana(loPlayer), liBlack, AlignEnum.Right, lfPageCentre);
        // These stored values are what fFollowExperience compares against.
        mlStatsExperience = UWPlayerRecordUw2.Experience(loPlayer);
        miStatsVitals = fStatsVitals;
        // Experience is shown divided by ten with integer division, so 1234 shows as 123.
        fSetText(mOStatExperience, lePageFont, (mlStatsExperience / 10).ToString(), liBlack, AlignEnum.Right, lfPageCentre);
        fUpdateSkillRows();
    }

    /// <summary>
    /// The skill rows from `miSkillTop` down. When `miSkillTop` is zero the first row shows
    /// the skill points instead of a skill.
    /// </summary>
    private void fUpdateSkillRows() {
        // Row i shows skill i + miSkillTop - 1.
        if (mOShownPlayer == null) return;
        for (int i = 0; i < mOSkillNames.Length; i++) {
            int liSkill = i + miSkillTop - 1;
            bool lbSkillPoints = i + miSkillTop == 0;
            int liLine = 31 + (lbSkillPoints ? 100 : liSkill);
            int liValue = lbSkillPoints ? UWPlayerRecordUw2.SkillPoints(mOShownPlayer) : UWPlayerRecordUw2.Skill(mOShownPlayer, liSkill);
            fSetText(mOSkillNames[i], UWFonts.FontType.Tiny, fChargenString(liLine), 201, AlignEnum.Left, 240f);
            fSetText(mOSkillValues[i], UWFonts.FontType.Tiny, liValue.ToString(), 201, AlignEnum.Right, 309f);
        }
    }

    /// <summary>
    /// Entries in text block 2 are read one-based, so the index passed in is raised by one.
    /// </summary>
    private string fChargenString(int piOriginalIndex) { return UWText.AllCaps(UWText.Block(mOData, 2, piOriginalIndex + 1, string.Empty)); }

    // ---------------------------------------------------------------- Flasks

    /// <summary>
    /// The bars follow the vitals through the gauge, and are redrawn whenever the gauge moves
    /// or the vitals, their maxima or the poison state change.
    /// </summary>
    private void fFollowFlasks() {
        UWPlayerFile loPlayer = mOShownPlayer;
        // Advance runs first and reports whether the gauge moved; without a player only the packed
        // state is compared.
        if (loPlayer != null && mOFlaskGauge.Advance(Time.deltaTime,
                UWPlayerRecordUw2.Vitality(loPlayer), UWPlayerRecordUw2.MaxVitality(loPlayer),
                UWPlayerRecordUw2.Mana(loPlayer), UWPlayerRecordUw2.MaxMana(loPlayer), false) || fFlaskState() != mlFlasksShown)
            fShowFlasks();
    }

    internal UWFlaskGauge FlaskGauge { get { return mOFlaskGauge; } }

    /// <summary>
    /// Packs the vitals, their maxima, the poison state and the MarkPoison setting into one long,
    /// so a change to any of them compares unequal to mlFlasksShown.
    /// </summary>
    private long fFlaskState() {
        UWPlayerFile loPlayer = mOShownPlayer;
        if (loPlayer == null) return 0;
        return UWPlayerRecordUw2.Vitality(loPlayer) | (long)UWPlayerRecordUw2.MaxVitality(loPlayer) << 8
             | (long)UWPlayerRecordUw2.Mana(loPlayer) << ClearPointerSize | (long)UWPlayerRecordUw2.MaxMana(loPlayer) << 24
             | (UWPlayerRecordUw2.IsPoisoned(loPlayer) ? 1L : 0L) << 32 | (UWUserSettings.MarkPoison ? 1L : 0L) << 33;
    }

    /// <summary>
    /// Redraws both flasks from the gauge; a poisoned vitality flask takes its slices from the
    /// poison frames.
    /// </summary>
    private void fShowFlasks() {
        UWPlayerFile loPlayer = mOShownPlayer;
        // The state is stored before drawing so fFollowFlasks compares against what is on screen.
        mlFlasksShown = fFlaskState();
        // A negative shown level means the gauge has not been run yet; a zero-time Advance sets it
        // before drawing.
        if (loPlayer != null && mOFlaskGauge.ShownHealthLevel < 0)
            mOFlaskGauge.Advance(0f, UWPlayerRecordUw2.Vitality(loPlayer), UWPlayerRecordUw2.MaxVitality(loPlayer),
                UWPlayerRecordUw2.Mana(loPlayer), UWPlayerRecordUw2.MaxMana(loPlayer), false);

        // A poisoned vitality flask takes its frames from 50, a healthy one from 0, and mana from
        // 25; without a player both are drawn empty with no bubble.
        fShowFlask(0, loPlayer != null ? mOFlaskGauge.ShownHealthLevel : 0, loPlayer != null ? mOFlaskGauge.HealthBubbleFrame : -1, loPlayer != null && UWPlayerRecordUw2.IsPoisoned(loPlayer) ? 50 : 0);
        fShowFlask(1, loPlayer != null ? mOFlaskGauge.ShownManaLevel : 0, loPlayer != null ? mOFlaskGauge.ManaBubbleFrame : -1, 25);
    }

    private void fShowFlask(int piFlask, int piLevel, int piBubble, int piFirst) {
        // Levels are clamped to the 12 slices, so 15 draws all 12 and -2 draws none.
        int liLevel = Mathf.Clamp(piLevel, 0, 12);
        int liX = piFlask == 0 ? 248 : 288;
        mOFlaskEmpty[piFlask].enabled = mOFlaskEmpty[piFlask].sprite != null && mOShownPlayer != null;
        for (int liSlice = 0; liSlice < 12; liSlice++) {
            bool lbNoxious = piFirst == 50 && UWUserSettings.MarkPoison;
            // Slices below the level are filled; the rest get null. The hatched art applies only
            // for the poison frames with MarkPoison on.
            Sprite loSlice = liSlice < liLevel ? (lbNoxious ? fHatchedSlice(liSlice) : fCachedPicture(UWTexture.TextureTypes.UserInterface, piFirst + liSlice)) : null;
            // Each slice's vertical position is 199 minus the next entry of the liquid table.
            fPlace(mOFlaskSlices[piFlask][liSlice], loSlice, liX, 199f - UWClassicLayoutUw2.Flasks.LiquidY[liSlice + 1]);
        }

        // With no bubble frame, an empty flask or no bubble image, the bubble and its glass are
        // hidden.
        if (piBubble <= 0 || liLevel <= 0 || mOBubbles[piFlask] == null) {
            if (mOBubbles[piFlask] != null) { mOBubbles[piFlask].enabled = false; mOBubbleGlass[piFlask].enabled = false; }
            return;
        }
        float lfSurfaceY = 199f - UWClassicLayoutUw2.Flasks.LiquidY[liLevel];
        // The bubble frame is piFirst + 13 + piBubble; for example, mana with bubble 2 uses frame
        // 40.
        fPlace(mOBubbles[piFlask], fCachedPicture(UWTexture.TextureTypes.UserInterface, piFirst + 13 + piBubble), liX, lfSurfaceY);
        // Over the bubble at the same bounds: the part above the surface is glass again.
        fPlace(mOBubbleGlass[piFlask], fBubbleGlass(UWFlasksUw2.SliceTop(liLevel - 1)), liX, lfSurfaceY);
    }

    /// <summary>The glass over the bubble, clipped to the surface's row: glass stops where the liquid begins.</summary>
    private Sprite fBubbleGlass(int piRow) {
        // Cached per row, including null, so the texture is cut at most once per row.
        if (!mOBubbleGlassRows.TryGetValue(piRow, out Sprite loSprite)) {
            Texture2D loOver = fPicture(UWTexture.TextureTypes.UserInterface, 76, true);
            // Cuts a strip at most 24 wide and 4 high from the given row, smaller near the
            // picture's edge; a row outside the picture gives null.
            loSprite = loOver != null && piRow >= 0 && piRow < loOver.height
                ? fSprite(loOver, 0, piRow, Mathf.Min(24, loOver.width), Mathf.Min(4, loOver.height - piRow)) : null;
            mOBubbleGlassRows[piRow] = loSprite;
        }
        return loSprite;
    }

    /// <summary>One spell symbol by its icon index, cached.</summary>
    private Sprite fSpellIcon(int piIndex) {
        if (!mOSpellIcons.TryGetValue(piIndex, out Sprite loSprite)) {
            UWTexture loIcon = mOData.Textures != null ? mOData.Textures.GetTextureByType(UWTexture.TextureTypes.Icon, piIndex) : null;
            // A texture with zero width or height caches null instead of uploading.
            loSprite = loIcon != null && loIcon.Width > 0 && loIcon.Height > 0
                ? fWholeSprite(fOwn(UWTextureFactory.Upload(UWUploadPixels.IconIndicesZeroClear(loIcon),
                    loIcon.Width, loIcon.Height, FilterMode.Point, TextureWrapMode.Clamp, $"UW2 spell icon {piIndex}", true))) : null;
            mOSpellIcons[piIndex] = loSprite;
        }
        return loSprite;
    }

    /// <summary>The noxious bar: one hatched slice.</summary>
    private Sprite fHatchedSlice(int piSlice) {
        if (!mOHatchedSlices.TryGetValue(piSlice, out Sprite loSprite)) {
            // Hatched slices are built from frame 50, which is the poison frames' base in
            // fShowFlask.
            UWTexture loHatch = mOData.Textures != null
                ? UWFlasksUw2.HatchedSlice(mOData.Textures, 50, piSlice) : null;
            loSprite = loHatch != null ? fWholeSprite(fPictureOf(loHatch, false, $"UW2 hatched slice {piSlice}")) : null;
            mOHatchedSlices[piSlice] = loSprite;
        }
        return loSprite;
    }

    private Sprite fCachedPicture(UWTexture.TextureTypes peType, int piIndex) {
        // The type sits above bit 16 and the index in the low 16 bits; for example, type value 2
        // with index 7 gives key 131079.
        int liKey = ((int)peType << 16) | (piIndex & 0xFFFF);
        if (!mOObjectPictures.TryGetValue(liKey, out Sprite loSprite)) {
            // Interface and font-puzzle pictures are loaded with the flag false, the other types
            // with it true.
            bool lbPartialAlpha = peType == UWTexture.TextureTypes.UserInterface || peType == UWTexture.TextureTypes.FontPuzzleObjects;
            loSprite = fWholeSprite(fPicture(peType, piIndex, !lbPartialAlpha));
            mOObjectPictures[liKey] = loSprite;
        }
        return loSprite;
    }

    private void fSetText(RawImage pOImage, UWFonts.FontType peFont, string psText, int piColour, AlignEnum peAlign, float pfAt) {
        UWFont loFont = mOData.Fonts != null ? mOData.Fonts.Get(peFont) : null;
        // Looking up the font comes first, but a null image still returns before anything is
        // drawn.
        if (pOImage == null) return;
        // An empty text or a missing font hides the label instead of drawing it.
        if (loFont == null || string.IsNullOrEmpty(psText)) { UWTextLabel.Hide(pOImage); return; }
        UWPalette loPalette = mOData.Palettes != null ? mOData.Palettes.GetPalette(0) : null;
        // Without palette 0 the text is drawn white.
        UWColor32 loColour = loPalette != null ? loPalette.GetUWColor(piColour) : new UWColor32(255, 255, 255, 255);
        int liWidth = UWTextRaster.TightWidth(loFont, psText);
        RectTransform loRect = (RectTransform)pOImage.transform;
        // Right alignment ends the text at pfAt, and centring uses integer halving: at 276 with
        // width 41 the left edge is 256.
        float lfLeft = peAlign == AlignEnum.Right ? pfAt - liWidth : peAlign == AlignEnum.Centre ? pfAt - liWidth / 2 : pfAt;
        loRect.anchoredPosition = new Vector2(lfLeft, loRect.anchoredPosition.y);
        // The colour's alpha is forced to 255 whatever the palette entry holds.
        UWTextLabel.Get(pOImage).SetLine(loFont, psText, liWidth, new Color32(loColour.R, loColour.G, loColour.B, 255), false, FilterMode.Point, FontStyle.Normal, -0.5f, 0f);
        UWTextLabel.Get(pOImage).Show();
    }
}
