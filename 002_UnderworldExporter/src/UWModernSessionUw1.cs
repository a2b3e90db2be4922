/*
 * Presents one UW1 game to the modern skin by wrapping three objects: the game UI (which holds the
 * loaded data tables, the runes, the map, the compass and the pictures), the character (vitals,
 * paperdoll, flasks, weapon) and the interaction object (messages, targeting, pending spells). One
 * instance implements all seven modern interfaces and hands itself back from each facet property,
 * so the skin always talks to the same object. Nearly every member forwards to one of the three
 * wrapped objects or to static scene helpers such as the item drag, the level loader and the save
 * flow. The constructor must receive all three objects before any member is read. Rune and spell
 * members check for missing runes, because the scene builds them after the session exists.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

// The UW1 game session: the modern skin's view of the character, the inventory, the magic,
// the messages, the world and the art of a UW1 game.
public sealed class UWModernSessionUw1 : IUWModernSession, IUWModernCharacter, IUWModernInventory, IUWModernMagic, IUWModernMessages, IUWModernWorld, IUWModernArt
{
    /// <summary>
    /// The UI is the route to the data tables, the runes, the map, the compass and the pointer
    /// cursor; most members read through it.
    /// </summary>
    private readonly UWGameUI mOUi;
    private readonly UWCharacter mOCharacter;
    private readonly Interaction mOInteraction;
    /// <summary>
    /// Left null by the constructor and filled the first time Conversation is read.
    /// </summary>
    private IUWModernConversationHost mOConversation;

    /// <summary>
    /// Only stores the three references; nothing is checked or built here, so a null argument only
    /// shows up later when a member uses it.
    /// </summary>
    public UWModernSessionUw1(UWGameUI pOUi, UWCharacter pOCharacter, Interaction pOInteraction)
    {
        mOUi = pOUi;
        mOCharacter = pOCharacter;
        mOInteraction = pOInteraction;
    }

    public DataImport Data { get { return mOUi.mOUWData; } }

    public FilterMode Filter { get { return mOUi.TextureFilterMode; } }

    public UWGameUI TextUi { get { return mOUi; } }

    /// <summary>
    /// Each facet returns this same instance, so state reached through Character and Inventory is
    /// shared rather than copied.
    /// </summary>
    public IUWModernCharacter Character { get { return this; } }
    public IUWModernInventory Inventory { get { return this; } }
    public IUWModernMagic Magic { get { return this; } }
    public IUWModernMessages Messages { get { return this; } }
    public IUWModernWorld World { get { return this; } }
    public IUWModernArt Art { get { return this; } }

    // Built on the first ask.
    public IUWModernConversationHost Conversation
    {
        // The null-coalescing assignment keeps the first host it builds, so every later read
        // returns that same host instead of a new one.
        get { return mOConversation ?? (mOConversation = new UWModernConversationHostUw1(mOUi)); }
    }

    public bool Has(UWModernPartEnum pePart)
    {
        // Every part other than SpellHollow reports as present, including values added to the enum
        // later.
        switch (pePart)
        {
            // UW1 has no spell hollow.
            case UWModernPartEnum.SpellHollow:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Accepts every layout preset without checking it.
    /// </summary>
    public bool Supports(UWModernLayout.PresetEnum pePreset) { return true; }

    // The four numbers the gauges show, out of the session's own character.
    public int HitPoints { get { return mOCharacter.Vitals.CurrentHP; } }
    /// <summary>
    /// Each read goes back to the live vitals, so the values change as soon as the character's
    /// values do.
    /// </summary>
    public int MaxHitPoints { get { return mOCharacter.Vitals.MaxHP; } }
    public int Mana { get { return mOCharacter.Vitals.CurrentMana; } }
    public int MaxMana { get { return mOCharacter.Vitals.MaxMana; } }

    public void DescribeFlask(UWClickRules.FlaskPart pePart)
    {
        // Describing a flask does nothing until the runes exist.
        if (mOUi.Runes != null) mOUi.Runes.DescribeFlask(pePart);
    }

    public void ReportStatus() { mOUi.Actions.ReportStatus(); }

    // The loaded tables and the carry weight out of the initial player record.
    public bool IsLoaded { get { return mOUi.mOUWData != null && mOUi.mOUWData.InitialPlayer != null; } }

    public int MaxLoad
    {
        // Gives 0 instead of reading the record when either the data or the initial player record
        // is missing.
        get { return IsLoaded ? mOUi.mOUWData.InitialPlayer.MaxWeight : 0; }
    }

    // The modern sheet binds to this session's UW1 record.
    public UWCharacterSheet BindSheet(UWCharacterSheet pOSheet)
    {
        // Reads the string table and the initial player record with no null check, so the data
        // must already be loaded (see IsLoaded). The live vitals are passed along with them, and
        // the return value is whatever the sheet's Bind returns.
        return pOSheet.Bind
        (
            mOUi.mOUWData.Strings,
            mOUi.mOUWData.InitialPlayer,
            mOCharacter.Vitals,
            UWGame.Uw1
        );
    }

    // _________________________ INVENTORY ______________________________

    public UWInventoryModel Model
    {
        // Returns null while the UI has no inventory, so callers must handle a missing model.
        get { return mOUi.mOInventory != null ? mOUi.mOInventory.Model : null; }
    }

    /// <summary>
    /// Item use depends on the scene's item drag, which this session does not own; whether it
    /// exists decides whether use is possible.
    /// </summary>
    public bool CanUse { get { return UWScene.ItemDrag != null; } }

    public void ContainerOpened(UWObject pOContainer)
    {
        var aDrag = UWScene.ItemDrag;
        // With no item drag, the container notice is dropped without any effect.
        if (aDrag != null) aDrag.AfterContainerUse(pOContainer);
    }

    public bool Use(UWObject pOItem, UWCarriedItemUse.Context peContext)
    {
        // Passes the scene's item drag on as it is, even when it is null; how that case is handled
        // is left to UWCarriedItemUse.
        return UWCarriedItemUse.Use(UWScene.ItemDrag, pOItem, peContext);
    }

    public bool UseOn(UWObject pOItem, UWObject pOCarriedTarget)
    {
        // UseOn and UseOnWorld call the same Apply. This one passes the carried target and no
        // screen point, and UseOnWorld passes a screen point and no target.
        return UWItemTargetUse.Apply(mOInteraction, pOItem, pOCarriedTarget, null);
    }

    public void UseOnWorld(UWObject pOItem, Vector2 pOScreenPoint)
    {
        // Apply's result is discarded here, so a world use gives the caller no success flag.
        UWItemTargetUse.Apply(mOInteraction, pOItem, null, pOScreenPoint);
    }

    public void SayUsePrompt(UWObject pOItem)
    {
        var aDrag = UWScene.ItemDrag;
        if (aDrag != null) aDrag.ReportUsePrompt(pOItem);
    }

    public bool TryConsumePointerItem()
    {
        var aDrag = UWScene.ItemDrag;
        // Returns false with no item drag; otherwise the drag decides whether the cursor item is
        // consumed on the head.
        return aDrag != null && aDrag.TryConsumeCursorItemOnHead();
    }

    // This session's viewport is the full screen, so the screen point is the view point.
    public bool DropOrThrowPointerItem(Vector2 pOScreenPoint)
    {
        int aiX, aiY;
        // Converts the screen point to view coordinates before the camera check, so that
        // conversion happens even when the method later returns false.
        UWPlayerThrow.GetPointerInFullScreenView(pOScreenPoint, out aiX, out aiY);
        var aCamera = Camera.main;
        // With no main camera, the drop or throw is never attempted and the method returns false.
        return aCamera != null
            && UWPlayerThrow.TryDropOrThrowAtView(aiX, aiY, aCamera.transform, mOUi.mOInventory, UWScene.LevelLoader, mOInteraction);
    }

    /// <summary>
    /// The -1 is passed through unchanged to the interaction's description call.
    /// </summary>
    public string Describe(UWObject pOItem) { return mOInteraction.DescribeInventoryItem(pOItem, -1); }

    // Building the list reads whole tables, so its caller asks once rather than every frame.
    public List<UWObject> ItemRecords
    {
        // Uses the current level when a level loader exists and passes null when there is none.
        get { return UWItemDescriptions.ItemObjectList(Data, UWScene.LevelLoader != null ? UWScene.LevelLoader.CurrentLevel : null); }
    }

    public bool TryRead(UWObject pOItem, bool pbLooking) { return mOInteraction.TryReadBook(pOItem, pbLooking); }

    public void SayLook(UWObject pOItem) { mOInteraction.AddItemLookMessages(pOItem); }

    // _________________________ SPELLS ________________________________

    public bool IsItemSpellPending { get { return mOInteraction.IsItemTargetSpellPending; } }

    /// <summary>
    /// Resolves the pending target spell on the clicked item using the Resolve policy, and returns
    /// the outcome the interaction reports.
    /// </summary>
    public UWPendingSpellState.InventoryClickOutcome CastPendingSpellOn(UWObject pOItem)
    {
        return mOInteraction.ResolveTargetSpellInInventory
            (pOItem, UWPendingSpellState.InventoryPolicy.Resolve);
    }

    // A counter that moves only when the list moves, so the bar icons rebuild only then.
    public int ActiveSpellVersion { get { return mOCharacter.Vitals.ActiveSpellVersion; } }

    /// <summary>
    /// Counts the live active spell list; slots for the three methods below run from 0 to this
    /// count minus 1.
    /// </summary>
    public int ActiveSpellCount { get { return mOCharacter.Vitals.ActiveSpells.Count; } }

    public int ActiveSpellPicture(int piSlot)
    {
        var aSpells = mOCharacter.Vitals.ActiveSpells;
        // A slot outside the list returns -1 rather than throwing, for example slot 3 when only 3
        // spells are active.
        if (piSlot < 0 || piSlot >= aSpells.Count) return -1;
        var aoSpell = aSpells[piSlot];
        var aiIcon = UWRunicMagic.GetIconIndex(aoSpell.MajorClass, aoSpell.MinorClass);
        // An icon index of 128 or more is reported as -1, the same value as an empty slot.
        return aiIcon < 128 ? aiIcon : -1;
    }

    public string ActiveSpellText(int piSlot)
    {
        // Returns an empty string, not null, while the runes are missing.
        return mOUi.Runes != null ? mOUi.Runes.ActiveSpellText(piSlot) : string.Empty;
    }

    public void DescribeActiveSpell(int piSlot)
    {
        if (mOUi.Runes != null) mOUi.Runes.DescribeActiveSpell(piSlot);
    }

    public void CancelActiveSpell(int piSlot)
    {
        if (mOUi.Runes != null) mOUi.Runes.CancelActiveSpell(piSlot);
    }

    // The runes are part of the scene, so the session is unusable until the scene has built them.
    public bool IsReady { get { return mOUi.Runes != null; } }

    /// <summary>
    /// Reports false, rather than failing, when the runes are missing.
    /// </summary>
    public bool IsHeldByAnotherInput { get { return mOUi.Runes != null && mOUi.Runes.InAnotherInputMode; } }

    /// <summary>
    /// Fixed at 24 runes, so rune numbers run from 0 to 23.
    /// </summary>
    public int RuneCount { get { return 24; } }
    /// <summary>
    /// Adds a fixed base to the rune number: rune 0 gives 232 and rune 23 gives 255.
    /// </summary>
    public int RuneObject(int piRune) { return 232 + piRune; }

    /// <summary>
    /// The rune bag is the initial player record; it is null when no data is loaded, and the rune
    /// checks below handle that.
    /// </summary>
    private UWPlayerData fBag()
    {
        return mOUi.mOUWData != null ? mOUi.mOUWData.InitialPlayer : null;
    }

    public bool HasRune(int piRune)
    {
        var aBag = fBag();
        // Casts the rune number directly to the record's rune enum, with no range check here.
        return aBag != null && aBag.HasRune((UWPlayerData.Rune)piRune);
    }

    /// <summary>
    /// The bag may be null here; HasRunes receives it as it is.
    /// </summary>
    public bool HasRunes(int piSequence) { return UWRuneShelfModel.HasRunes(piSequence, fBag()); }

    /// <summary>
    /// The circle comes only from the character level.
    /// </summary>
    public int Circle { get { return UWSpellCasting.CircleOf(mOCharacter.Vitals.Level); } }

    public UWSpellCasting.CastCheckEnum CastCheck(int piSequence)
    {
        var aBag = fBag();
        // With no player record, the answer is InsufficientRunes and CanCast is not called.
        // Otherwise the level, current mana and bag are all checked together.
        return aBag == null
            ? UWSpellCasting.CastCheckEnum.InsufficientRunes
            : UWSpellCasting.CanCast(piSequence, mOCharacter.Vitals.Level, mOCharacter.Vitals.CurrentMana, aBag);
    }

    public IReadOnlyList<int> Shelf
    {
        // Null while the runes are missing, so callers must check before iterating.
        get { return mOUi.Runes != null ? mOUi.Runes.Shelf.Selected : null; }
    }

    public void AddToShelf(int piRune) { if (mOUi.Runes != null) mOUi.Runes.AddToShelf(piRune); }
    public void PutOnShelf(IReadOnlyList<int> pORunes) { if (mOUi.Runes != null) mOUi.Runes.PutOnShelf(pORunes); }
    /// <summary>
    /// Each shelf edit does nothing until the runes exist.
    /// </summary>
    public void ClearShelf() { if (mOUi.Runes != null) mOUi.Runes.ClearRuneShelf(); }

    public void LookAtRune(int piRune) { if (mOUi.Runes != null) mOUi.Runes.LookAtRune(piRune); }

    /// <summary>
    /// Casting goes through the UI actions, which are not guarded the way the rune calls are.
    /// </summary>
    public void CastShelf() { mOUi.Actions.CastShelf(); }
    public void CastSequence(int piSequence) { mOUi.Actions.CastSequence(piSequence); }

    // A projectile spell shows its projectile image; every other spell indexes the spell icons.
    public UWTexture SpellPicture(int piSequence)
    {
        // Returns null when no data is loaded or the sequence names no known spell.
        var aoData = mOUi.mOUWData;
        UWRunicMagic.Spell aoSpell;
        if (aoData == null || !UWRunicMagic.TryGetSpell(piSequence, out aoSpell)) return null;

        // Major class 5 uses a projectile image. A negative projectile id yields null instead of a
        // texture lookup.
        if (aoSpell.MajorClass == 5)
        {
            var aiProjectile = UWRunicMagic.GetProjectileId(UWRunicMagic.GetEffectMinor(aoSpell.MinorClass));
            return aiProjectile < 0 ? null : aoData.Textures.GetTextureByType(UWTexture.TextureTypes.ProjectileImages, aiProjectile);
        }

        // For every other class, the minor number is first remapped through fEffectMinor before
        // the icon lookup.
        var aiIndex = UWRunicMagic.GetIconIndex(aoSpell.MajorClass, fEffectMinor(aoSpell));
        var aList = aoData.Textures.GetTexturesByType(UWTexture.TextureTypes.SpellIcons);
        // The index must be below 128 and inside the spell icon list; otherwise the result is
        // null, which also covers a missing list.
        return aiIndex < 128 && aList != null && aiIndex >= 0 && aiIndex < aList.Count ? aList[aiIndex] : null;
    }

    // UW1's mundane effects map onto their icon numbers; every other class keeps its effect number.
    private static int fEffectMinor(UWRunicMagic.Spell pOSpell)
    {
        // Only major class 11 is remapped; every other class returns the effect minor unchanged.
        var aiConversation = UWRunicMagic.GetEffectMinor(pOSpell.MinorClass);
        if (pOSpell.MajorClass != 11) return aiConversation;

        // For example, effect 7 becomes icon minor 1 and effect 11 becomes 0. An unlisted effect
        // gives 128, and SpellPicture's check below 128 turns that into null.
        switch (aiConversation)
        {
            case 0:  return 2;
            case 7:  return 1;
            case 8:  return 3;
            case 11: return 0;
            default: return 128;
        }
    }

    // One bit per hidden spell: all of them when the setting shows everything or the game is
    // not UW1, otherwise only the known ones.
    public int ShownHiddenSpells
    {
        // A set bit i means roster entry i is shown.
        get
        {
            var adRosters = UWKnowledgeSources.HiddenSpells;
            // Builds a mask with one bit per roster: 3 rosters give binary 111, which is 7. An
            // empty roster list gives 0.
            var iAll = (1 << adRosters.Length) - 1;

            // Any of these three conditions returns the full mask, and no player record is
            // consulted.
            if (UWUserSettings.KnowledgeShowAll
                || UWGameSession.Current == null
                || UWGameSession.Current.Game.Game != UWGame.Uw1)
                return iAll;

            // The bag may be null here; SpellState receives it as it is.
            var aoBag = fBag();
            var iShown = 0;
            UWKnowledge.Entry aoEntry;
            // Only entries whose state is exactly Known set their bit. With 3 rosters where only
            // the second is known, the result is binary 010, which is 2.
            for (var i = 0; i < adRosters.Length; i++)
                if (UWKnowledge.Current.SpellState(adRosters[i], aoBag, out aoEntry) == UWKnowledge.SpellStateEnum.Known)
                    iShown |= 1 << i;
            return iShown;
        }
    }

    // _________________________ MESSAGES ______________________________

    public IReadOnlyList<string> Lines { get { return mOInteraction.ActiveStrings; } }
    /// <summary>
    /// Both message lists and the counters that follow are read live from the interaction; the
    /// session keeps no copy.
    /// </summary>
    public IReadOnlyList<float> LineTimes { get { return mOInteraction.ActiveStringTimes; } }
    public long LinesSaid { get { return mOInteraction.ActiveStringsSaid; } }
    public long LinesCleared { get { return mOInteraction.ActiveStringsCleared; } }
    public bool IsWaitingForPage { get { return mOInteraction.IsWaitingForPage; } }
    public int PromptLine { get { return mOInteraction.PromptLineIndex; } }
    public bool ShowsPromptCursor { get { return mOInteraction.ShowsPromptTextCursor; } }
    public bool IsAskingYesNo { get { return mOInteraction.IsAskingYesNo; } }
    public string YesNoQuestion { get { return mOInteraction.YesNoQuestion; } }
    public void AnswerYesNo(bool pbYes) { mOInteraction.AnswerYesNo(pbYes); }
    public bool IsChanting { get { return mOInteraction.IsChanting; } }
    /// <summary>
    /// The mantra prompt comes from the shrine, not from the interaction like the mantra text
    /// beside it.
    /// </summary>
    public string MantraPrompt { get { return UWShrine.Prompt; } }
    public string MantraText { get { return mOInteraction.MantraText; } }
    public void FinishMantra(bool pbCancel) { mOInteraction.FinishMantra(pbCancel); }
    public bool IsPromptActive { get { return mOInteraction.IsPromptActive; } }

    public void Say(string psMessage) { mOInteraction.AddMessage(psMessage); }
    /// <summary>
    /// SayGeneral adds the indexed general message to the message lines, while General only returns
    /// its text.
    /// </summary>
    public void SayGeneral(int piIndex) { mOInteraction.AddGeneralMessage(piIndex); }
    public string General(int piIndex) { return mOInteraction.GetGeneralMessage(piIndex); }

    // _________________________ TARGET LOCK ___________________________

    public bool IsMapOpen { get { return mOUi.Map.IsMapVisible; } }

    /// <summary>
    /// Asks whether any conversation is open at all, not only one started through this session's
    /// host.
    /// </summary>
    public bool IsConversationOpen { get { return UWConversationController.IsAnyOpen; } }

    public string TargetName { get { return mOInteraction.GetCrosshairTargetName(); } }

    public bool TryGetTargetLock(out int piKeyId)
    {
        // The key id is filled by the interaction's crosshair lock; the returned bool says whether
        // a lock exists.
        return mOInteraction.GetCrosshairLock(out piKeyId);
    }

    public string TargetPadVerb { get { return mOInteraction.GetCrosshairPadVerb(); } }

    // The progress of the use hold, for the hand-cursor fill.
    public float UseHoldProgress { get { return mOInteraction.ModernUseHoldProgress; } }

    public bool IsFightMode
    {
        // Fight mode is the interaction's combat mode; the toggle below flips that same state.
        get { return mOInteraction.IsCombatModeActive; }
    }

    public void ToggleFightMode() { mOInteraction.ToggleCombatMode(); }

    public bool IsSpellAiming
    {
        get { return mOInteraction.IsSpellTargeting; }
    }

    /// <summary>
    /// Cancelling the aim cancels the interaction's pending spell.
    /// </summary>
    public void CancelSpellAim() { mOInteraction.CancelPendingSpell(); }

    public void UseThing(UWEntityInfo pOTarget, UWEntityInfo pOPickableBehind)
    {
        mOInteraction.ModernUseThing(pOTarget, pOPickableBehind);
    }

    /// <summary>
    /// Passes null as the second argument, so only the target itself is looked at.
    /// </summary>
    public void LookAt(UWEntityInfo pOTarget) { mOInteraction.LookAtTarget(pOTarget, null); }

    public bool TakeToPointer(UWEntityInfo pOTarget, int piCount = 0)
    {
        // A count of 0 is passed on unchanged. The item always goes to the pointer, and the final
        // argument is false.
        return UWWorldPickup.Take(mOInteraction, pOTarget, piCount, UWWorldPickup.Destination.Pointer, false);
    }

    // _________________________ AUTOMAP _______________________________

    public bool CarriesMap { get { return mOUi.IsCarryingMap; } }
    /// <summary>
    /// The return value is the UI's answer on whether the big map opened.
    /// </summary>
    public bool OpenMap() { return mOUi.OpenBigMap(); }

    public IUWMinimapPictures Automap { get { return mOUi.AutomapPictures; } }

    public int CompassStep { get { return mOUi.Compass.CurrentStep; } }

    public UWModernFoeEyes FoeEyes
    {
        get
        {
            // A missing interaction or a missing eyes object both give an all-default value.
            var aoEyes = mOInteraction != null ? mOInteraction.Eyes : null;
            if (aoEyes == null) return default(UWModernFoeEyes);
            // Group is clamped into 0 to 2, so 5 becomes 2 and -1 becomes 0. TopInHead is set to
            // the constant 3.
            return new UWModernFoeEyes
            {
                IsLit = aoEyes.IsLit,
                Picture = aoEyes.CurrentFrame,
                Alpha = aoEyes.Alpha,
                Name = aoEyes.TargetName,
                Group = Mathf.Clamp(aoEyes.Group, 0, 2),
                TopInHead = 3
            };
        }
    }

    // _________________________ ACTIONS _______________________________

    public void Track() { mOUi.Actions.Track(); }

    /// <summary>
    /// Camping runs through the UI actions; CanCamp below reads a separate static flag.
    /// </summary>
    public void Camp() { mOUi.Actions.Camp(); }

    public bool RefusesMenu()
    {
        // With no options object, the menu is never refused.
        return mOUi.Options != null && mOUi.Options.RefusesToOpen();
    }

    public bool RefusesToSave()
    {
        return mOUi.Options != null && mOUi.Options.RefusesToSave();
    }

    public void ShowPointerForBags(bool pbShow)
    {
        // Shows or hides the system pointer over the bags through the UI's pointer cursor.
        mOUi.PointerCursor.ShowSystemPointerForBags(pbShow);
    }

    public bool IsMouseInWorld { get { return mOInteraction.MouseInWorld(); } }
    public bool IsPointerFree { get { return mOInteraction.IsPointerFree(); } }

    /// <summary>
    /// These three flags are constants for this session. Only CanCamp varies, and it is read from
    /// the game actions.
    /// </summary>
    public bool HoldsPanels { get { return false; } }

    public bool CanCamp { get { return UWGameActions.CanCamp; } }

    public bool OffersCamp { get { return true; } }

    public bool OffersTrack { get { return true; } }

    // _________________________ SAVEGAMES _____________________________

    public string SaveSlotName(int piSlot) { return UWSaveFlow.SlotName(piSlot); }
    /// <summary>
    /// Slot checks, writes and restores go through the static save flow. WriteSave returns whatever
    /// string the flow's Write returns.
    /// </summary>
    public bool HasSave(int piSlot) { return UWSaveFlow.Exists(piSlot); }
    public string WriteSave(int piSlot, string psName) { return UWSaveFlow.Write(piSlot, psName); }
    /// <summary>
    /// The save result is reported through the interaction with the loaded data, passing false as
    /// the last flag.
    /// </summary>
    public void ReportSave(string psError) { UWSaveFlow.ReportSave(mOInteraction, mOUi.mOUWData, psError, false); }
    public void ReportNoSave() { UWSaveFlow.ReportNoSaveGame(mOInteraction); }

    public void LoadSave(int piSlot) { UWSaveFlow.Restore(mOInteraction, piSlot); }

    public void QuitToMainMenu() { UWSaveFlow.QuitToMainMenu(); }

    // _________________________ VITALS ART ____________________________

    public UWModernVitalsArt BuildVitalsArt(bool pbGemApart)
    {
        // Reads the textures, flasks and power gem from the data with no null check, so the data
        // must be loaded first.
        var aoData = mOUi.mOUWData;
        return new UWModernVitalsArt
        {
            Shelf = UWModernHudArt.BuildShelf(aoData.Textures, mOUi.TextureFilterMode, out var aoLayout, pbGemApart),
            Layout = aoLayout,
            GemStand = UWModernHudArt.BuildGemStand(aoData.Textures, mOUi.TextureFilterMode, out var aoGem),
            GemOnStand = aoGem,
            FlaskMask = UWModernHudArt.BuildFlaskMask(aoData.Flasks),
            FreeFlaskMask = UWModernHudArt.BuildFreeFlaskMask(aoData.Flasks),
            GemMask = UWModernHudArt.BuildGemMask(aoData.PowerGem)
        };
    }

    public Texture2D Crosshair(bool pbLocked)
    {
        return mOUi.PointerCursor.CrosshairPicture(mOInteraction, pbLocked);
    }

    public Texture2D Compass(int piStep, bool pbFreed)
    {
        return mOUi.Compass.BuildComposite(piStep, mOUi.TextureFilterMode, pbFreed);
    }

    // ___________________ VIEW AND CHARACTER ___________________________

    public Sprite ViewPicture { get { return mOUi.Pictures.CurrentWindowPicture; } }

    /// <summary>
    /// The index goes straight to the UI's classic sprites, with no range check here.
    /// </summary>
    public Sprite DragonSprite(int piIndex) { return mOUi.Classic.GetDragonSprite(piIndex); }

    // ___________ the paperdoll ___________

    public int FigureBody { get { return mOCharacter.CharIndex; } }
    /// <summary>
    /// The version comes from the paperdoll's look version; a change there tells the skin to
    /// rebuild the figure.
    /// </summary>
    public int FigureVersion { get { return mOCharacter.Paperdoll.LookVersion; } }
    public int FigureLegsDrop { get { return mOCharacter.Paperdoll.LegsDrop; } }

    public UWTexture FigureSource(UWModernFigurePiece pePiece)
    {
        // Body has no case here, unlike FigureTexture, so asking for the Body's source returns
        // null.
        var aoDoll = mOCharacter.Paperdoll;
        switch (pePiece)
        {
            case UWModernFigurePiece.Helmet: return aoDoll.HelmetSource;
            case UWModernFigurePiece.Gloves: return aoDoll.GlovesSource;
            case UWModernFigurePiece.Legs: return aoDoll.LegsSource;
            case UWModernFigurePiece.Chest: return aoDoll.ChestSource;
            case UWModernFigurePiece.Boots: return aoDoll.BootsSource;
            default: return null;
        }
    }

    public Texture2D FigureTexture(UWModernFigurePiece pePiece)
    {
        var aoDoll = mOCharacter.Paperdoll;
        switch (pePiece)
        {
            case UWModernFigurePiece.Body: return aoDoll.CharTexture;
            case UWModernFigurePiece.Helmet: return aoDoll.HelmetTexture;
            case UWModernFigurePiece.Gloves: return aoDoll.GlovesTexture;
            case UWModernFigurePiece.Legs: return aoDoll.LegsArmorTexture;
            case UWModernFigurePiece.Chest: return aoDoll.ChestArmorTexture;
            case UWModernFigurePiece.Boots: return aoDoll.BootsTexture;
            default: return null;
        }
    }

    public Texture2D HealthFlask { get { return mOCharacter.Flasks.HealthFlaskTexture; } }
    public Texture2D ManaFlask { get { return mOCharacter.Flasks.ManaFlaskTexture; } }

    // ___________ weapons ___________
    public Texture2D PowerGem
    {
        // The weapon's power gem texture, read live from the character.
        get { return mOCharacter.Weapon.PowerGemTexture; }
    }

    public bool TryGetWeapon(out UWModernWeaponFrame pOFrame)
    {
        // The frame is cleared first, so a false return still leaves every field at its default.
        pOFrame = default(UWModernWeaponFrame);
        var aoWeapon = mOCharacter.Weapon;
        var aTexture = aoWeapon.CurrentWeaponTexture;
        // Returns false when the weapon is not drawn or has no texture, even if the other state is
        // set.
        if (!aoWeapon.DrawWeapon || aTexture == null)
            return false;

        // Where the graphic sits in the 172x112 view, and how far the attack has moved it.
        WeaponCoordinate aoOffset = aoWeapon.GetWeaponOffset();
        // The view size is fixed at 172 by 112. The offset, size, ready time and extended fields
        // are copied from the weapon state, and the sway comes from the UI.
        pOFrame.Texture = aTexture;
        pOFrame.ViewWidth = 172f;
        pOFrame.ViewHeight = 112f;
        pOFrame.Size = aoWeapon.CurrentWeaponSize;
        pOFrame.OffsetX = aoOffset.X;
        pOFrame.OffsetY = aoOffset.Y;
        pOFrame.Sway = mOUi.WeaponSway.Offset();
        pOFrame.Ready = aoWeapon.CurrentReadyWeaponTime;
        pOFrame.Extended = aoWeapon.CurrentWeaponExtended;
        pOFrame.ExtendedLeft = aoWeapon.CurrentWeaponExtendedLeft;
        pOFrame.ExtendedTop = aoWeapon.CurrentWeaponExtendedTop;
        pOFrame.ExtendedSize = aoWeapon.CurrentWeaponExtendedSize;
        return true;
    }
}
