using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The part of the conversation screen's behaviour that is not UI: where a
  /// typed reply is rejected, how long a timed reply waits, which slot and
  /// portrait a speaker belongs to, and the colour a line is drawn in.
  /// </summary>
  public static class UWConversationLayout
  {
    public enum RoleEnum
    {
      Npc,
      Player,
      Narrator,
      Ui
    }

    public const int HistoryLeft = 59;
    public const int HistoryTop = 53;
    public const int HistoryWidth = 159;
    public const int HistoryHeight = 78;

    public const int ChoicesLeft = 15;
    public const int ChoicesTop = 169;
    public const int ChoicesWidth = 291;
    public const int ChoicesHeight = 30;

    public const int PartnerHoldTicks = 200;

    /// <summary>
    /// How long a timed reply waits.
    /// </summary>
    public const int TimedPauseTicks = 600;

    public const int TypedAnswerMaxLength = 50;

    public const int TypedAnswerMargin = 20;
    public const string TypedAnswerPrompt = ">";

    public const int LastNamedPortrait = 28;

    public const int FemalePortraitOffset = 5;

    public static readonly string[] PageBreaks = { "\\m", "\\p" };

    /// <summary>
    /// Room from a left edge to the right edge of the 320-wide screen. For example, a left edge of
    /// 48 leaves 272.
    /// </summary>
    public static int NameRoom(int piLeft)
    {
      return 320 - piLeft;
    }

    /// <summary>
    /// One entry for each \m or \p break in the text, true for a \p.
    /// </summary>
    public static List<bool> TimedBreaks(string psText)
    {
      List<bool> aOBreaks = new List<bool>();
      // A break needs two characters, so the loop stops one short of the end. A null text gives an
      // empty list. For example, "a\mb\p" gives [false, true].
      for (int i = 0; psText != null && i + 1 < psText.Length; i++)
      {
        if (psText[i] == '\\' && (psText[i + 1] == 'm' || psText[i + 1] == 'p'))
        {
          aOBreaks.Add(psText[i + 1] == 'p');
          // Skips the break letter so it is not read again as the start of another break.
          i++;
        }
      }

      return aOBreaks;
    }

    public static string WithoutPageBreaks(string psText)
    {
      string asText = psText ?? string.Empty;
      foreach (string asBreak in PageBreaks)
      {
        asText = asText.Replace(asBreak, string.Empty);
      }

      // Carriage returns are removed too, then the ends are trimmed. A null text gives an empty
      // string.
      return asText.Replace("\r", string.Empty).Trim();
    }

    public static List<string> WrapWithBreaks(UWFont pOFont, string psText, int piWidth)
    {
      List<string> aOLines = new List<string>();
      if (string.IsNullOrEmpty(psText))
      {
        return aOLines;
      }

      foreach (string asLine in psText.Split(msLineBreaks, StringSplitOptions.None))
      {
        // An empty segment is kept as a blank line, so blank lines in the text survive wrapping.
        if (asLine.Length == 0)
        {
          aOLines.Add(string.Empty);
        }
        else
        {
          aOLines.AddRange(UWTextLayout.WrapText(pOFont, asLine, piWidth));
        }
      }

      return aOLines;
    }

    public static int HistoryCapacity(UWFont pOFont)
    {
      int aiLineHeight = pOFont.Height;
      // At least two rows are always reported. With an 8-pixel font, 78 / 8 gives 9.
      return Math.Max(2, HistoryHeight / aiLineHeight);
    }

    /// <summary>
    /// Choice lines are numbered from 1.
    /// </summary>
    public static string FormatChoice(int piIndex, string psChoice)
    {
      return (piIndex + 1) + ". " + psChoice;
    }

    /// <summary>
    /// Every choice's line, and the line each one starts at.
    /// </summary>
    public static void WrapChoices(UWFont pOFont, IReadOnlyList<string> pOChoices,
      List<string> pOLines, List<int> pOFirstLines)
    {
      pOLines.Clear();
      pOFirstLines.Clear();
      for (int i = 0; i < pOChoices.Count; i++)
      {
        // Recorded before the choice's wrapped lines are added, so it indexes that choice's first
        // line.
        pOFirstLines.Add(pOLines.Count);
        pOLines.AddRange(UWTextLayout.WrapText(pOFont, FormatChoice(i, pOChoices[i]), ChoicesWidth));
      }
    }

    /// <summary>
    /// One choice's rows in the band.
    /// </summary>
    public static void ChoiceRows(IReadOnlyList<int> pOFirstLines, int piIndex,
      out int piTopLine, out int piLineCount)
    {
      int aiFirstLine = pOFirstLines[piIndex];
      // A choice spans up to the next choice's first line. The last choice has no next start, so
      // it gets one row. For example, first lines [0, 2, 3] give choice 0 rows 0 to 1.
      int aiEndLine = piIndex + 1 < pOFirstLines.Count ? pOFirstLines[piIndex + 1] : aiFirstLine + 1;
      piTopLine = aiFirstLine;
      piLineCount = aiEndLine - aiFirstLine;
    }

    /// <summary>
    /// A character stops being accepted once the reply reaches its maximum
    /// length, or once the typed text passes a margin short of the replies'
    /// right edge.
    /// </summary>
    public static bool CanTypeMore(UWFont pOFont, string psTyped)
    {
      // The length limit applies even when no font is given.
      if (psTyped.Length >= TypedAnswerMaxLength)
      {
        return false;
      }

      return pOFont == null ||
        pOFont.MeasureText(psTyped, 0, 0) < ChoicesWidth - pOFont.MeasureText(TypedAnswerPrompt, 0, 0) - TypedAnswerMargin;
    }

    /// <summary>
    /// The drawn line of a typed reply: the prompt, what has been typed, and
    /// the caret.
    /// </summary>
    public static string TypedAnswerLine(string psTyped)
    {
      return TypedAnswerPrompt + psTyped + "_";
    }

    /// <summary>
    /// Which trade slot a click falls in, or -1 for none.
    /// </summary>
    public static int TradeSlotAt(bool pbNpc, float pfX, float pfY)
    {
      System.ValueTuple<int, int>[] aOSlots =
        pbNpc ? UWClassicLayout.Conversation.NpcTradeSlots : UWClassicLayout.Conversation.PlayerTradeSlots;
      for (int i = 0; i < aOSlots.Length; i++)
      {
        // Hit boxes are 17 pixels on a side, from x up to but not including x + 17.
        if (pfX >= aOSlots[i].Item1 && pfX < aOSlots[i].Item1 + 17 &&
            pfY >= aOSlots[i].Item2 && pfY < aOSlots[i].Item2 + 17)
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Where a traded thing draws, centred in its 16x16 slot.
    /// </summary>
    public static System.ValueTuple<int, int> TradeItemPlace(System.ValueTuple<int, int> pySlot,
      int piWidth, int piHeight)
    {
      // Integer division rounds toward zero. A 10-wide thing gets an offset of 3, and one wider
      // than 16 gets a negative offset.
      return (pySlot.Item1 + (16 - piWidth) / 2, pySlot.Item2 + (16 - piHeight) / 2);
    }

    /// <summary>
    /// The portrait a speaker is drawn with - a named NPC's slot head, or
    /// the anonymous GENHEAD for an unnamed one.
    /// </summary>
    public static void PartnerPortrait(int piSlot, UWNpc pONpc,
      out UWTexture.TextureTypes peType, out int piIndex)
    {
      // Slots 1 to 28 map to CHARHEAD 0 to 27. Slot 0 or anything above 28 uses GENHEAD.
      if (piSlot > 0 && piSlot <= LastNamedPortrait)
      {
        peType = UWTexture.TextureTypes.CHARHEAD;
        piIndex = piSlot - 1;
      }
      else
      {
        peType = UWTexture.TextureTypes.GENHEAD;
        // Only the low six bits of the ID are used, giving 0 to 63. With no NPC, 0 is used.
        piIndex = pONpc != null ? (pONpc.ID & 63) : 0;
      }
    }

    /// <summary>
    /// The player's portrait: the body's head, offset for a female player.
    /// </summary>
    public static int PlayerPortrait(UWPlayerData pOPlayer)
    {
      if (pOPlayer == null)
      {
        return 0;
      }

      // For example, body 2 on a female player gives portrait 7.
      return pOPlayer.Body + (pOPlayer.IsFemale ? FemalePortraitOffset : 0);
    }

    public static RoleEnum RoleOf(UWConversationSession.Line pOLine)
    {
      // IsNpc is checked first, so it wins if both flags are set. A line with neither flag is the
      // narrator's.
      if (pOLine.IsNpc)
      {
        return RoleEnum.Npc;
      }

      return pOLine.IsPlayer ? RoleEnum.Player : RoleEnum.Narrator;
    }

    /// <summary>
    /// The colour a line is drawn in.
    /// </summary>
    public static UWColor32 ClassicColour(RoleEnum peRole)
    {
      switch (peRole)
      {
        case RoleEnum.Player: return UWClassicLayout.Conversation.PlayerText;
        case RoleEnum.Narrator: return UWClassicLayout.Conversation.NarratorText;
        case RoleEnum.Ui: return UWClassicLayout.Conversation.UiText;
        // Npc, and any value outside the enum, fall through to the NPC colour.
        default: return UWClassicLayout.Conversation.NpcText;
      }
    }

    static readonly string[] msLineBreaks = { "\r\n", "\n" };
  }
}
