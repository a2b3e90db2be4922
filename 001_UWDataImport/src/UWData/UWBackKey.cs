using System;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The back and cancel presses of a frame, as flags. The single keys are what UWBack reads; the
  /// combined names are the sets an owner asks for.
  /// </summary>
  [Flags]
  public enum UWBackKey
  {
    None = 0,
    /// <summary>The keyboard's Escape, whatever the bindings say.</summary>
    Escape = 1,
    /// <summary>The Back action.</summary>
    Back = 2,
    /// <summary>The Jump action, which also steps back out of a screen.</summary>
    Jump = 4,
    /// <summary>The pad's east button.</summary>
    Cancel = 8,
    /// <summary>Jump pressed on the pad's east button.</summary>
    PadCancel = 16,

    /// <summary>Any pad press that means back.</summary>
    GamepadButton = Cancel | PadCancel,
    PadBack = Cancel | PadCancel,
    /// <summary>What says no to a yes/no question from the keyboard.</summary>
    YesNoDecline = Escape | Back,
    /// <summary>What says no from the pad, once the question has begun.</summary>
    YesNoBegan = Cancel | PadCancel,
    /// <summary>What leaves the classic automap.</summary>
    AutomapReturn = Escape | Back | Cancel | PadCancel,
  }

  /// <summary>The open screens and typing states that decide who a back press goes to, as flags.</summary>
  [Flags]
  public enum UWBackState
  {
    None = 0,
    FullScreenPlayer = 1 << 0,
    RoamingSight = 1 << 1,
    DebugTyping = 1 << 2,
    EffectsScreen = 1 << 3,
    InputCapture = 1 << 4,
    OpenPlayerGroup = 1 << 5,
    KitTyping = 1 << 6,
    Help = 1 << 7,
    LetterGrid = 1 << 8,
    CharacterTyping = 1 << 9,
    MapWriting = 1 << 10,
    SaveSlotNaming = 1 << 11,
    Scroll = 1 << 12,
    ConversationTyping = 1 << 13,
    InteractionPrompt = 1 << 14,
    Chant = 1 << 15,
    ModernBags = 1 << 16,
    ModernBagsSplit = 1 << 17,
    CharacterSheetTyping = 1 << 18,
    ModernScreenMenu = 1 << 19,
    ConversationOpen = 1 << 20,
    MapOpen = 1 << 21,
    ModernInventoryOpen = 1 << 22,
    ModernInventoryClosable = 1 << 23,
    Binding = 1 << 24,
    AnyNavigator = 1 << 25,
    DirtyLayout = 1 << 26,
    PagingScroll = 1 << 27,
    PictureScreen = 1 << 28,
    /// <summary>The debug display's Tools page, whose hint says Esc closes it.</summary>
    DebugTools = 1 << 29,
  }
}
