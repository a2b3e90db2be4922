using System.Globalization;
using System.Text;

/// <summary>
/// A typed character the screen cannot take, written with the letters it can: accents dropped
/// (é as e), and the joined letters spelt out (ß as ss, æ as ae).
/// </summary>
public static class UWBaseLetters
{
    /// <summary>
    /// The characters to enter for a typed one: itself when pFAllowed takes it, else its base
    /// letters when pFAllowed takes every one of them, else null for nothing.
    /// </summary>
    public static string Typed(char pcChar, System.Func<char, bool> pFAllowed)
    {
        if (pFAllowed == null || pFAllowed(pcChar)) return pcChar.ToString();
        string lsBase = fBase(pcChar);
        if (string.IsNullOrEmpty(lsBase)) return null;
        foreach (char lcChar in lsBase)
        {
            if (!pFAllowed(lcChar)) return null;
        }
        return lsBase;
    }

    private static string fBase(char pcChar)
    {
        switch (pcChar)
        {
            case 'ß': return "ss";
            case 'æ': return "ae";
            case 'Æ': return "AE";
            case 'œ': return "oe";
            case 'Œ': return "OE";
            case 'ø': return "o";
            case 'Ø': return "O";
            case 'ł': return "l";
            case 'Ł': return "L";
            case 'đ': return "d";
            case 'Đ': return "D";
        }
        StringBuilder lOBase = new StringBuilder();
        foreach (char lcPart in pcChar.ToString().Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(lcPart) != UnicodeCategory.NonSpacingMark) lOBase.Append(lcPart);
        }
        string lsBase = lOBase.ToString();
        // A character without marks has no other base.
        return lsBase == pcChar.ToString() ? null : lsBase;
    }
}
