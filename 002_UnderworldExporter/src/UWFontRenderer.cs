/*
 * Passes text cleaning and word wrapping through to UWTextLayout, and holds zero character and
 * line spacing for game-font text.
 */
using System.Collections.Generic;
using UnityEngine;
using UWDataImport.UWData;
using UWDataImport.Presentation;

public static class UWFontRenderer
{
    public const int CharacterSpacing = 0;
    public const int LineSpacing = 0;

    public static string CleanText( string psText )
    {
        return UWTextLayout.CleanText( psText );
    }

    public static List<string> WrapText( UWFont pOFont, string psText, int piMaxWidth )
    {
        return UWTextLayout.WrapText( pOFont, psText, piMaxWidth );
    }
}
