/*
 * Describes one conversation screen's geometry and text colours, with three shared instances built
 * once by static factories. UW1 shifts the classic full-screen layout left into a 190-pixel-wide
 * screen. UW2 takes its parchment and header from the UW2 classic layout and sets palette ink
 * indices, and the wide variant rebuilds UW2 with a shorter parchment. The colour getters read
 * either a palette entry or a fixed colour, depending on whether the instance set an ink index. Of
 * returns the Conversation look of whatever layout the game profiles give for the textures.
 */
namespace UWDataImport.UWData
{
  /// <summary>
  /// One conversation screen's geometry and palette, in the screen's own
  /// 320x200 coordinates.
  /// </summary>
  public sealed class UWConversationLook
  {
    /// <summary>
    /// Static initializers run in text order. Each factory creates its own arrays, so the three
    /// shared looks never share an array.
    /// </summary>
    public static readonly UWConversationLook Uw1 = fUw1();
    public static readonly UWConversationLook Uw2 = fUw2();
    /// <summary>
    /// The UW2 layout with a 70-row parchment.
    /// </summary>
    public static readonly UWConversationLook Uw2Wide = fUw2Wide();

    UWColor32 mONameColour;
    UWColor32 mONpcText;
    UWColor32 mOPlayerText;
    UWColor32 mONarratorText;

    public int Width { get; private set; }

    public int HeaderRows { get; private set; }
    public int ParchmentX { get; private set; }
    public int ParchmentTop { get; private set; }
    public int ParchmentRows { get; private set; }

    public int AnswersX { get; private set; }
    public int AnswersTop { get; private set; }
    public int AnswersRows { get; private set; }

    /// <summary>
    /// Where the written answer line draws.
    /// </summary>
    public int AnswerTextTop { get; private set; }

    public int AnswerBottom { get; private set; }

    public int AnswerTextX { get; private set; }
    public int AnswerTextWidth { get; private set; }

    /// <summary>
    /// History text box, in the screen's own coordinates
    /// </summary>
    public int TextX { get; private set; }
    public int TextTop { get; private set; }
    public int TextWidth { get; private set; }
    public int TextRows { get; private set; }

    public int[] NameX { get; private set; }
    public int[] NameTop { get; private set; }
    public int NameWidth { get; private set; }

    public bool[] NameRight { get; private set; }
    public int[] PortraitX { get; private set; }
    public int PortraitTop { get; private set; }
    public int SlotSize { get; private set; }

    /// <summary>
    /// Trade slot boxes in screen coordinates.
    /// </summary>
    public (int X, int Y)[] Slots { get; private set; }

    public UWColor32 NameColour(UWPalettes pOPalettes)
    {
      return fColour(pOPalettes, miNameInk, mONameColour);
    }

    public UWColor32 NpcText(UWPalettes pOPalettes)
    {
      return fColour(pOPalettes, miNpcInk, mONpcText);
    }

    public UWColor32 PlayerText(UWPalettes pOPalettes)
    {
      return fColour(pOPalettes, miPlayerInk, mOPlayerText);
    }

    public UWColor32 NarratorText(UWPalettes pOPalettes)
    {
      return fColour(pOPalettes, miNarratorInk, mONarratorText);
    }

    /// <summary>
    /// An ink below zero, as fUw1 leaves all four, returns the fixed colour untouched. Otherwise
    /// palette 0's entry at that ink is used, falling back to the fixed colour when there are no
    /// palettes or no palette. In both of those cases alpha is forced to 255.
    /// </summary>
    static UWColor32 fColour(UWPalettes pOPalettes, int piInk, UWColor32 pOFixed)
    {
      if (piInk < 0)
      {
        return pOFixed;
      }

      UWPalette aOPalette = pOPalettes != null ? pOPalettes.GetPalette(0) : null;
      UWColor32 aOColour = aOPalette != null ? aOPalette.GetUWColor(piInk) : pOFixed;
      return new UWColor32(aOColour.R, aOColour.G, aOColour.B, 255);
    }

    /// <summary>
    /// The layout for the game on disk.
    /// </summary>
    public static UWConversationLook Of(UWTextures pOTextures)
    {
      // UWGameProfiles decides which layout a game gets from its textures; this only picks that
      // layout's conversation part.
      return UWGameProfiles.LayoutOf(pOTextures).Conversation;
    }

    static UWConversationLook fUw1()
    {
      // Shifting every x by 43 moves the classic 320-wide coordinates into this 190-wide screen,
      // so the parchment and the answers start at 42 - 43 = -1.
      int ai_dx = 43;
      int ai_half = 42 - ai_dx;
      int ai_answers_top = 134;
      (int X, int Y)[] aOSlots = new (int, int)[UWClassicLayout.Conversation.NpcTradeSlots.Length + UWClassicLayout.Conversation.PlayerTradeSlots.Length];
      int i_slot = 0;
      foreach (var aOSlot in UWClassicLayout.Conversation.NpcTradeSlots) { aOSlots[i_slot++] = (aOSlot.Item1 - ai_dx, aOSlot.Item2); }
      foreach (var aOSlot in UWClassicLayout.Conversation.PlayerTradeSlots) { aOSlots[i_slot++] = (aOSlot.Item1 - ai_dx, aOSlot.Item2); }
      return new UWConversationLook
      {
        Width = 190,
        HeaderRows = 47,
        ParchmentX = ai_half,
        ParchmentTop = 47,
        ParchmentRows = 89,
        AnswersX = ai_half,
        AnswersTop = ai_answers_top,
        AnswersRows = AnswersRowsFixed,
        AnswerTextTop = ai_answers_top + 7,
        AnswerBottom = 8,
        AnswerTextX = 59 - ai_dx,
        AnswerTextWidth = 159,
        TextX = 59 - ai_dx,
        TextTop = 53,
        TextWidth = 159,
        TextRows = 78,
        NameX = new[] { 48 - ai_dx, 144 - ai_dx },
        NameTop = new[] { 1, 1 },
        NameWidth = 88,
        NameRight = new bool[2],
        PortraitX = new[] { 45 - ai_dx, 197 - ai_dx },
        PortraitTop = 11,
        Slots = aOSlots,
        SlotSize = 16,
        mONameColour = UWClassicLayout.Conversation.NameColour,
        mONpcText = UWClassicLayout.Conversation.NpcText,
        mOPlayerText = UWClassicLayout.Conversation.PlayerText,
        mONarratorText = UWClassicLayout.Conversation.NarratorText
      };
    }

    /// <summary>
    /// Field initializers run before an object initializer's assignments. UW1 never sets this
    /// property, so it keeps -1, while UW2 sets it to the header width.
    /// </summary>
    public int AnswersWidth { get; private set; } = -1;

    // Live header ink (-1 = fixed palette colour).
    int miNameInk = -1;
    int miNpcInk = -1;
    int miPlayerInk = -1;
    int miNarratorInk = -1;

    static UWConversationLook fUw2()
    {
      UWRectInt aOParchment = UWClassicLayoutUw2.Conversation.Parchment;
      int ai_width = UWClassicLayoutUw2.Conversation.Header.Width;
      // The answers start right under the parchment, at its top plus its height.
      int ai_answers_top = aOParchment.Y + aOParchment.Height;
      // Six slots a side, two to a row, rows 18 pixels apart.
      int ai_rows = 6;
      (int X, int Y)[] aOSlots = new (int, int)[2 * ai_rows];
      int ai_top_delta = 13;
      // Slot i of six sits in column i % 2, 19 pixels apart, and in row i / 2. For i = 3 that
      // gives an x offset of 19 and a y of 13 + 18 = 31, so the NPC slot is at (94, 31) and the
      // player slot at (143, 31). The NPC slots fill indices 0 to 5 and the player's fill 6 to 11.
      for (int col_delta = 0; col_delta < ai_rows; col_delta++)
      {
        int ai_item_x = (col_delta % 2) * 19;
        int ai_item_y = ai_top_delta + (col_delta / 2) * 18;
        aOSlots[col_delta] = (75 + ai_item_x, ai_item_y);
        aOSlots[ai_rows + col_delta] = (124 + ai_item_x, ai_item_y);
      }

      // An AnswerTextX of 16 and a width 32 less than the full width leave a 16-pixel margin on
      // each side of the answer text. The four ink indices make the colour getters read palette 0
      // instead of the fixed colours.
      return new UWConversationLook
      {
        Width = ai_width,
        HeaderRows = UWClassicLayoutUw2.Conversation.Header.Height,
        ParchmentX = aOParchment.X,
        ParchmentTop = aOParchment.Y,
        ParchmentRows = aOParchment.Height,
        AnswersX = 0,
        AnswersTop = ai_answers_top,
        AnswersRows = AnswersRowsFixed,
        AnswersWidth = ai_width,
        AnswerTextTop = ai_answers_top + 3,
        AnswerBottom = 4,
        AnswerTextX = 16,
        AnswerTextWidth = ai_width - 32,
        TextX = 24,
        TextTop = 81,
        TextWidth = 193,
        TextRows = 78,
        NameX = new[] { 71, 72 },
        NameTop = new[] { 69, 1 },
        NameWidth = NameWidthUw2,
        NameRight = new[] { false, true },
        PortraitX = new[] { 2, 168 },
        PortraitTop = 3,
        Slots = aOSlots,
        SlotSize = 16,
        miNameInk = 199,
        miNpcInk = 117,
        miPlayerInk = 104,
        miNarratorInk = 1
      };
    }

    public const int NameWidthUw2 = 92;

    public const int AnswersRowsFixed = 52;

    public const int WideParchmentRows = 70;

    /// <summary>
    /// The UW2 layout with its parchment cut to 70 rows, the text and the
    /// answers moved up by the rows lost.
    /// </summary>
    static UWConversationLook fUw2Wide()
    {
      // fUw2 returns a fresh instance on each call, so these changes leave the shared Uw2 as it
      // was. Every row cut from the parchment comes off TextRows and off both answer tops, while
      // TextTop, AnswersRows and AnswerBottom stay the same. A UW2 parchment shorter than 70 rows
      // would make ai_lost negative and shift everything the other way.
      UWConversationLook aOWide = fUw2();
      int ai_lost = aOWide.ParchmentRows - WideParchmentRows;
      aOWide.ParchmentRows = WideParchmentRows;
      aOWide.TextRows -= ai_lost;
      aOWide.AnswersTop -= ai_lost;
      aOWide.AnswerTextTop -= ai_lost;
      return aOWide;
    }

    public UWConversationLook()
    {
    }
  }
}
