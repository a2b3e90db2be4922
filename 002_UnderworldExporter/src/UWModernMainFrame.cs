/*
 * Declares the contracts through which the modern interface reaches the rest of the game. A
 * session hands out one service per area (character, inventory, magic, messages, world, art,
 * conversation) along with the shared data, filter mode and text interface, and reports which
 * parts and layout presets it offers. The world contract covers targeting, fight mode, spell
 * aiming, map, camping, tracking, menus and save slots; the inventory contract covers item use,
 * the pointer item and pending spells. A scheme contract covers log wrapping, pointer tests and
 * conversation layout.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

public interface IUWModernSession
{
    DataImport Data { get; }
    FilterMode Filter { get; }
    UWGameUI TextUi { get; }
    IUWModernCharacter Character { get; }
    IUWModernInventory Inventory { get; }
    IUWModernMagic Magic { get; }
    IUWModernMessages Messages { get; }
    IUWModernWorld World { get; }
    IUWModernArt Art { get; }
    IUWModernConversationHost Conversation { get; }
    /// <summary>
    /// Has asks whether a given modern part is present and Supports whether a layout preset can be
    /// chosen, so callers test both before building a part or offering a preset.
    /// </summary>
    bool Has(UWModernPartEnum pePart);
    bool Supports(UWModernLayout.PresetEnum pePreset);
}
public interface IUWModernWorld
{
    bool IsMapOpen { get; }
    bool IsConversationOpen { get; }
    string TargetName { get; }
    /// <summary>
    /// Follows the Try pattern: the bool result comes with the key id in the out parameter.
    /// </summary>
    bool TryGetTargetLock(out int piKeyId);
    string TargetPadVerb { get; }
    float UseHoldProgress { get; }
    bool IsFightMode { get; }
    void ToggleFightMode();
    bool IsSpellAiming { get; }
    void CancelSpellAim();
    void UseThing(UWEntityInfo pOTarget, UWEntityInfo pOPickableBehind);
    void LookAt(UWEntityInfo pOTarget);
    /// <summary>
    /// piCount defaults to 0.
    /// </summary>
    bool TakeToPointer(UWEntityInfo pOTarget, int piCount = 0);
    bool CarriesMap { get; }
    bool OpenMap();
    IUWMinimapPictures Automap { get; }
    int CompassStep { get; }
    UWModernFoeEyes FoeEyes { get; }
    void Track();
    void Camp();
    bool RefusesMenu();
    /// <summary>
    /// RefusesMenu and RefusesToSave are queried before opening the menu or saving.
    /// </summary>
    bool RefusesToSave();
    void ShowPointerForBags(bool pbShow);
    bool IsMouseInWorld { get; }
    bool IsPointerFree { get; }
    bool HoldsPanels { get; }
    bool CanCamp { get; }
    bool OffersCamp { get; }
    bool OffersTrack { get; }
    /// <summary>
    /// The save members all address a slot by int number; WriteSave takes the slot and a name and
    /// returns a string.
    /// </summary>
    string SaveSlotName(int piSlot);
    bool HasSave(int piSlot);
    string WriteSave(int piSlot, string psName);
    void ReportSave(string psError);
    void ReportNoSave();
    void LoadSave(int piSlot);
    void QuitToMainMenu();
}
public interface IUWModernInventory
{
    UWInventoryModel Model { get; }
    bool CanUse { get; }
    /// <summary>
    /// Use takes a context value, while UseOn aims at another carried item and UseOnWorld at a
    /// screen point.
    /// </summary>
    bool Use(UWObject pOItem, UWCarriedItemUse.Context peContext);
    bool UseOn(UWObject pOItem, UWObject pOCarriedTarget);
    void UseOnWorld(UWObject pOItem, Vector2 pOScreenPoint);
    void SayUsePrompt(UWObject pOItem);
    void ContainerOpened(UWObject pOContainer);
    bool TryConsumePointerItem();
    bool DropOrThrowPointerItem(Vector2 pOScreenPoint);
    string Describe(UWObject pOItem);
    List<UWObject> ItemRecords { get; }
    bool TryRead(UWObject pOItem, bool pbLooking);
    void SayLook(UWObject pOItem);
    bool IsItemSpellPending { get; }
    /// <summary>
    /// Returns an inventory click outcome, so the caller decides what to do after a pending spell
    /// is cast on the item.
    /// </summary>
    UWPendingSpellState.InventoryClickOutcome CastPendingSpellOn(UWObject pOItem);
}
/// <summary>
/// Repeats Data, Filter and TextUi from IUWModernSession, so a conversation view can be built from
/// this contract alone.
/// </summary>
public interface IUWModernConversationHost
{
    DataImport Data { get; }
    FilterMode Filter { get; }
    UWGameUI TextUi { get; }
    bool IsTalking { get; }
    UWConversationView OpenView { get; }
    int TradeSlots { get; }
    bool HasOriginalLook { get; }
    bool UsesIconPalette { get; }
    float RightEdge { get; }
    int PortraitVersion { get; }
    string PreviewPlayerName { get; }
    string PreviewPartnerName { get; }
    int PreviewPartnerPortrait { get; }
    int PreviewPlayerPortrait { get; }
    /// <summary>
    /// Most view queries take the open UWConversationView, while the Preview members need none.
    /// </summary>
    int HistoryLines(UWConversationView pOView);
    IReadOnlyList<string> ShownChoices(UWConversationView pOView);
    string PartnerName(UWConversationView pOView);
    string PlayerName(UWConversationView pOView);
    /// <summary>
    /// Begin and End bracket a conversation, with IsTalking and OpenView as the state to read
    /// between them.
    /// </summary>
    void Begin();
    void End();
    Texture2D Portrait(UWConversationView pOView, bool pbPlayer);
    Texture2D SpeakerPortrait(int piPicture);
    Texture2D ItemPicture(UWObject pOItem);
    Texture2D Leather(int piWidth, int piHeight, int piVariant);
    Texture2D SlotPicture();
}
public interface IUWUiScheme
{
    UWUiSchemePolicy Policy { get; }
    int ShownLogLines { get; }
    /// <summary>
    /// Both width and wrapping take the classic log width as input and convert it for the current
    /// scheme.
    /// </summary>
    int ShownLogWidth(int piClassicWidth);
    List<string> WrapShownLog(UWFont pOFont, string psText, int piClassicWidth);
    bool IsPointerUnlocked { get; }
    bool IsPointerOverInterface(Vector2 pOAt);
    bool IsPointerOutsideView(Vector2 pOAt);
    bool PressAimsAtWorld(bool pbFromPad);
    UWAttackKindSource AttackKindSource { get; }
    /// <summary>
    /// Fed which mouse buttons were pressed; the bool result says whether a target point was
    /// written to pOAt.
    /// </summary>
    bool TryGetSpellTargetPoint(bool pbRightPressed, bool pbLeftPressed, out Vector2 pOAt);
    IUWConversationChoiceRows ConversationChoiceRows { get; }
    Rect ConversationHistoryRect { get; }
    bool TryBeginUseFromWorld(UWObject pOItem);
}
