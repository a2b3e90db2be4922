using System;

namespace UWDataImport.UWData
{
  /// <summary>The input layers open this frame, as flags; UWInputContexts.Order ranks them.</summary>
  [Flags]
  public enum UWInputContext
  {
    None = 0,
    Cutscene = 1 << 0,
    ScreenMenu = 1 << 1,
    TextEntry = 1 << 2,
    UiModal = 1 << 3,
    Conversation = 1 << 4,
    World = 1 << 5,
    /// <summary>The pad drives the pointer; outside Order.</summary>
    PadPointer = 1 << 6,
  }

  /// <summary>Who is typing this frame, as flags; UWInputContexts groups them.</summary>
  [Flags]
  public enum UWTypingSource
  {
    None = 0,
    MapNote = 1 << 0,
    ClassicSaveName = 1 << 1,
    ModernSaveName = 1 << 2,
    ConversationAnswer = 1 << 3,
    CharacterName = 1 << 4,
    KitField = 1 << 5,
    Instrument = 1 << 6,
    HelpKeys = 1 << 7,
    BagSplit = 1 << 8,
    BagMenu = 1 << 9,
    Mantra = 1 << 10,
    /// <summary>A prompt is open.</summary>
    Prompt = 1 << 11,
    /// <summary>A prompt is open and has been typed into.</summary>
    PromptTyped = 1 << 12,
    DebugTools = 1 << 13,

    //  The same flags under the names the engine side gathers them by (UWTextEntryState).
    NoteEditing = MapNote,
    SaveNaming = ClassicSaveName,
    MenuNameField = ModernSaveName,
    SayPopupTyping = ConversationAnswer,
    TileCodeEditing = KitField,
    DialogueOpen = HelpKeys,
    IgnoreKeysBag = BagSplit,
    IgnoreKeysBagOpen = BagMenu,
    ChantTyping = Mantra,
    ResponseTyping = Prompt,
    PromptTextCursor = PromptTyped,
    DebugConsole = DebugTools,
  }
}
