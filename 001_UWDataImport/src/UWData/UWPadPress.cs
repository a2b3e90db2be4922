using System;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The pad presses of a frame, as flags (UWPadOwners gathers them), and the sets a row of
  /// UWPressOwners.PadRows takes.
  /// </summary>
  [Flags]
  public enum UWPadPress
  {
    None = 0,
    /// <summary>Any pad press: set whenever the pad pressed anything this frame.</summary>
    ClickOrUse = 1 << 0,
    /// <summary>The south button on the click action.</summary>
    TalkPage = 1 << 1,
    /// <summary>The west button on the right-click action.</summary>
    TalkEsc = 1 << 2,
    /// <summary>Either trigger.</summary>
    Split = 1 << 3,

    Click = ClickOrUse,
    /// <summary>A face button: the south or the west.</summary>
    Button = TalkPage | TalkEsc,
    Context = TalkEsc,
    Triggers = Split,
  }

  /// <summary>The prompts holding the pad this frame, as flags, under UWPadOwners' names and the table's.</summary>
  [Flags]
  public enum UWPadPressState
  {
    None = 0,
    Yes = 1 << 0,
    Page = 1 << 1,
    Picture = 1 << 2,
    More = 1 << 3,
    EndTalk = 1 << 4,
    Count = 1 << 5,
    Split = 1 << 6,

    YesNo = Yes,
    Paging = Page,
    WindowPicture = Picture,
    ConversationMore = More,
    ConversationEnd = EndTalk,
    CountPrompt = Count,
    BagSplit = Split,
  }

  /// <summary>Who a frame's pad press belongs to; the pointer when no prompt takes it.</summary>
  public enum UWPadPressOwner
  {
    Pointer,
    YesNo,
    Paging,
    WindowPicture,
    ConversationMore,
    ConversationEnd,
    CountPrompt,
    BagSplit,
  }
}
