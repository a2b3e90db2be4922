using System;
using System.Text;

namespace UWDataImport.UWData;

/// <summary>
/// The plain inside of a line entry field: the caret between two characters,
/// typing, paste and the ways of moving, without keyboard or window.
/// </summary>
public sealed class UWTextArea
{
    /// <summary>
    /// Never null, because Set turns null into the empty string.
    /// </summary>
    public string Text { get; private set; } = String.Empty;

    /// <summary>
    /// Always between 0 and Text.Length, counted in UTF-16 characters.
    /// </summary>
    public int Caret { get; private set; }

    /// <summary>
    /// A character the field can show, control characters and lone surrogates
    /// are refused.
    /// </summary>
    public static bool IsTypeable(char pcChar)
    {
        // Both halves of a surrogate pair are refused, so characters outside the Basic
        // Multilingual Plane never go in through Insert or Paste.
        return !char.IsControl(pcChar) && !char.IsSurrogate(pcChar);
    }

    public void Set(string psText)
    {
        Text = psText ?? String.Empty;
        Caret = Text.Length;
    }

    public bool Insert(char pcChar)
    {
        if (!IsTypeable(pcChar))
        {
            return false;
        }
        fInsert(pcChar.ToString());
        return true;
    }

    /// <summary>
    /// Breaks a line at the caret, for fields with more than one line.
    /// </summary>
    public void NewLine()
    {
        fInsert("\n");
    }

    /// <summary>
    /// Inserts the clipboard text: line ends become `\n', other control
    /// characters are dropped. Returns how many characters went in.
    /// </summary>
    public int Paste(string psText)
    {
        // Line ends are unified before filtering, so CRLF gives one break, not two. Example:
        // "a\r\nb\t" inserts "a\nb" and returns 3.
        String tOFixed = fNormalise(psText);
        StringBuilder tNew = new(tOFixed.Length);
        foreach (char tChar in tOFixed)
        {
            if (tChar == '\n' || IsTypeable(tChar))
            {
                tNew.Append(tChar);
            }
        }
        if (tNew.Length > 0)
        {
            fInsert(tNew.ToString());
        }
        return tNew.Length;
    }

    public bool Backspace()
    {
        if (Caret <= 0)
        {
            return false;
        }
        // This removes the character left of the caret. Delete removes the one to its right and
        // leaves the caret where it is.
        Text = Text.Remove(Caret - 1, 1);
        Caret--;
        return true;
    }

    public bool Delete()
    {
        if (Caret >= Text.Length)
        {
            return false;
        }
        Text = Text.Remove(Caret, 1);
        return true;
    }

    public void Left()
    {
        if (Caret > 0)
        {
            Caret--;
        }
    }

    public void Right()
    {
        if (Caret < Text.Length)
        {
            Caret++;
        }
    }

    public void MoveTo(int piAt)
    {
        // Out-of-range positions are clamped to the text.
        Caret = piAt < 0 ? 0 : piAt > Text.Length ? Text.Length : piAt;
    }

    private void fInsert(string psText)
    {
        Text = Text.Insert(Caret, psText);
        // The caret ends just after the inserted text.
        Caret += psText.Length;
    }

    private static string fNormalise(string psText)
    {
        if (String.IsNullOrEmpty(psText))
        {
            return String.Empty;
        }
        return psText.Replace("\r\n", "\n").Replace('\r', '\n');
    }
}
