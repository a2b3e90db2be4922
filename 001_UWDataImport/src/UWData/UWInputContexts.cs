/*
 * Decides which input context wins and which actions are muted while text is being entered.
 * Contexts are flag sets: `Top` walks `Order` and returns the first flag present. Typing sources
 * are flag sets too: `FromTyping` maps any text-entry or debug-tool source to the TextEntry
 * context. `Silences` then mutes an action when TextEntry is set and the action is either listed
 * in `TypingSilenced` or numbered at or above the debug cut-off.
 */
using System;

namespace UWDataImport.UWData;

public static class UWInputContexts
{
  /// <summary>
  /// Every act whose numeric value is 73 or more is muted while typing without being listed.
  /// </summary>
  private const int FirstDebugAct = 73;

  /// <summary>
  /// Sources that count as text entry for key locking; besides typed text, this includes menus,
  /// prompts and fields.
  /// </summary>
  public const UWTypingSource TextEntrySources = UWTypingSource.MapNote
                                                 | UWTypingSource.ClassicSaveName
                                                 | UWTypingSource.ModernSaveName
                                                 | UWTypingSource.ConversationAnswer
                                                 | UWTypingSource.CharacterName
                                                 | UWTypingSource.KitField
                                                 | UWTypingSource.Instrument
                                                 | UWTypingSource.HelpKeys
                                                 | UWTypingSource.BagSplit
                                                 | UWTypingSource.BagMenu
                                                 | UWTypingSource.Mantra
                                                 | UWTypingSource.Prompt;

  /// <summary>
  /// Narrower set for actual character typing; it holds PromptTyped instead of Prompt and none of
  /// the menus.
  /// </summary>
  public const UWTypingSource TypedTextSources = UWTypingSource.MapNote
                                                 | UWTypingSource.ClassicSaveName
                                                 | UWTypingSource.ModernSaveName
                                                 | UWTypingSource.ConversationAnswer
                                                 | UWTypingSource.Mantra
                                                 | UWTypingSource.PromptTyped;

  /// <summary>
  /// Priority from highest to lowest, so a cutscene outranks every other context present in the
  /// set.
  /// </summary>
  public static readonly UWInputContext[] Order =
  {
    UWInputContext.Cutscene,
    UWInputContext.ScreenMenu,
    UWInputContext.TextEntry,
    UWInputContext.UiModal,
    UWInputContext.Conversation,
    UWInputContext.World,
  };

  /// <summary>
  /// For Conversation with World set, this returns Conversation; an empty set falls through and
  /// returns World.
  /// </summary>
  public static UWInputContext Top(UWInputContext peSet)
  {
    foreach (UWInputContext lpeContext in Order)
    {
      if ((peSet & lpeContext) != UWInputContext.None)
      {
        return lpeContext;
      }
    }
    return UWInputContext.World;
  }

  /// <summary>
  /// TextEntry alone does not block world input; typing mutes actions one by one through `Silences`
  /// instead.
  /// </summary>
  public static bool BlocksWorld(UWInputContext peSet) =>
    (peSet & (UWInputContext.Conversation | UWInputContext.UiModal)) != UWInputContext.None;

  /// <summary>
  /// Only a modal UI blocks the inventory; an open conversation does not.
  /// </summary>
  public static bool BlocksInventory(UWInputContext peSet) =>
    (peSet & UWInputContext.UiModal) != UWInputContext.None;

  /// <summary>
  /// Searched linearly by `SilencedWhileTyping`.
  /// </summary>
  public static readonly UWAct[] TypingSilenced =
  {
    UWAct.Move, UWAct.ToggleScheme, UWAct.ToggleInventory,
    UWAct.HoverHeight, UWAct.Turn, UWAct.Strafe, UWAct.Jump,
    UWAct.LookDown, UWAct.LookReset, UWAct.LookUp,
    UWAct.ToggleMap, UWAct.ToggleFont,
    UWAct.KeyOptions, UWAct.KeyTalk, UWAct.KeyGet, UWAct.KeyLook, UWAct.KeyFight,
    UWAct.KeyUse, UWAct.KeyPanel, UWAct.KeyCast, UWAct.KeyTrack, UWAct.KeyCamp,
    UWAct.OptSave, UWAct.OptRestore, UWAct.OptMusic, UWAct.OptSound,
    UWAct.OptDetail, UWAct.OptQuit,
    UWAct.EasyForward, UWAct.EasyWalkForward, UWAct.EasyBack,
    UWAct.EasyTurnLeft, UWAct.EasyTurnRight, UWAct.ModernUse, UWAct.ModernReady,
    UWAct.WalkSlow, UWAct.EasyModifier, UWAct.ModernHover, UWAct.Menu,
    UWAct.ModernBags, UWAct.ModernLook, UWAct.ModernRunes, UWAct.ModernHideUi,
    UWAct.ModernSlot1, UWAct.ModernSlot2, UWAct.ModernSlot3, UWAct.ModernSlot4, UWAct.ModernSlot5,
    UWAct.ModernSlot6, UWAct.ModernSlot7, UWAct.ModernSlot8, UWAct.ModernSlot9, UWAct.ModernSlot10,
    UWAct.NoclipMove, UWAct.NoclipUp, UWAct.NoclipDown,
    UWAct.NoclipSprint,
  };

  public static bool SilencedWhileTyping(UWAct peAct)
  {
    // The numeric cut-off is checked first, so acts beyond it need no entry in the list.
    if ((int)peAct >= FirstDebugAct)
    {
      return true;
    }
    return Array.IndexOf(TypingSilenced, peAct) >= 0;
  }

  public static bool Silences(UWInputContext peSet, UWAct peAct) =>
    (peSet & UWInputContext.TextEntry) != UWInputContext.None && SilencedWhileTyping(peAct);

  public static bool IsTextEntry(UWTypingSource peSources) =>
    (peSources & TextEntrySources) != UWTypingSource.None;

  /// <summary>
  /// Debug tools lock keys without counting as text entry, so for them `IsTextEntry` is false but
  /// this is true.
  /// </summary>
  public static bool LocksKeys(UWTypingSource peSources) =>
    IsTextEntry(peSources) || (peSources & UWTypingSource.DebugTools) != UWTypingSource.None;

  /// <summary>
  /// Matches the same flags as `TypedTextSources`, so Prompt without PromptTyped does not count as
  /// typing.
  /// </summary>
  public static bool IsTypingText(UWTypingSource peSources) =>
    (peSources & (UWTypingSource.MapNote
                  | UWTypingSource.ClassicSaveName
                  | UWTypingSource.ModernSaveName
                  | UWTypingSource.ConversationAnswer
                  | UWTypingSource.Mantra
                  | UWTypingSource.PromptTyped)) != UWTypingSource.None;

  public static UWInputContext FromTyping(UWTypingSource peSources)
    => LocksKeys(peSources) ? UWInputContext.TextEntry : UWInputContext.None;

  /// <summary>
  /// All three must hold: PadPointer is in the set, the input came from a pad, and it is a pointer
  /// button.
  /// </summary>
  public static bool PadPointerTakes(UWInputContext peSet, bool pbFromPad,
                                     bool pbPointerButton) =>
    (peSet & UWInputContext.PadPointer) != UWInputContext.None && pbFromPad && pbPointerButton;
}
