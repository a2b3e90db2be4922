using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The interface texts that take the language's typeface (UWInterfaceFont.ModernOrInterface):
/// given it when made, and again whenever ApplyNow is asked for before a text is measured.
/// </summary>
public static class UWUiFonts
{
    public static void Register(Text pOText)
    {
        ApplyNow(pOText);
    }

    /// <summary>Gives the text the language's face at once.</summary>
    public static void ApplyNow(Text pOText)
    {
        if (pOText == null) return;
        Font lOFont = UWInterfaceFont.ModernOrInterface;
        if (pOText.font != lOFont) pOText.font = lOFont;
    }
}
