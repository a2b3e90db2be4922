using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Lays out and draws the subtitle text of a cutscene.
    /// </summary>
    public static class UWCutsceneTextUw2
    {
        /// <summary>A line is at most this many pixels wide, so one that does not fit wraps.</summary>
        public const int LineWidth = 0x140;

        /// <summary>
        /// Caps both the authored lines read and the total of drawn lines.
        /// </summary>
        public const int MaxLines = 6;

        /// <summary>
        /// Splits a line's text into the lines it is drawn as: the authored lines first, at most six
        /// of them, and each of these only as many words as fit from the left with no indent.
        /// </summary>
        public static List<string> Split( UWFont pOFont, string psText )
        {
            List<string> lxLines = new List<string>();
            if (pOFont == null || string.IsNullOrEmpty( psText )) return lxLines;

            string[] lxAuthored = psText.Split( '\n' );
            // Authored lines beyond the sixth are dropped, as are any once six lines are made.
            for (int l = 0; l < lxAuthored.Length && l < MaxLines && lxLines.Count < MaxLines; l++) {
                string[] lxWords = lxAuthored [l].Split( ' ' );
                string lsLine = string.Empty;
                int lnWidth = 0;
                for (int w = 0; w < lxWords.Length; w++) {

                    // Every word but the last takes its space with it
                    string lsWord = (w == lxWords.Length - 1) ? lxWords [w] : lxWords [w] + ' ';
                    int lnWord = pOFont.MeasureText( lsWord, 0, 0 );
                    // A word is only wrapped when the line already holds text. A word wider than
                    // 320 still stands alone, so no line is ever empty.
                    if (lnWidth + lnWord > LineWidth && lsLine.Length > 0) {
                        lxLines.Add( lsLine.TrimEnd( ' ' ) );
                        lsLine = string.Empty;
                        lnWidth = 0;
                        // Once six lines are made, the rest of this authored line's words are
                        // dropped.
                        if (lxLines.Count >= MaxLines) break;
                    }
                    lsLine += lsWord;
                    lnWidth += lnWord;
                }
                if (lsLine.Length > 0 && lxLines.Count < MaxLines) {
                    lxLines.Add( lsLine );
                }
            }
            return lxLines;
        }

        /// <summary>Draws a split line, its lines stacked towards the bottom of the screen and each centred on a 320 wide screen.</summary>
        public static void Draw( UWCutsceneScreenUw2 pOScreen, UWFont pOFont, string psText, int piColour )
        {
            List<string> lxLines = Split( pOFont, psText );
            if (lxLines.Count == 0) return;

            int lnHeight = pOFont.Height;

            // One more than the lines' total height. With height 8 and two lines this is 17, so
            // the tops land at 182 and 190.
            int lnTotal = -1 + lnHeight * lxLines.Count + 2;
            for (int i = 0; i < lxLines.Count; i++) {
                int lnWidth = pOFont.MeasureText( lxLines [i], 0, 0 );
                // A line wider than 320 gets a negative x, and Put drops the pixels left of the
                // screen.
                int lnX = (LineWidth - lnWidth) / 2;
                int lnTop = UWCutsceneScreenUw2.ScreenHeight - 1 - (lnTotal - i * lnHeight);
                fDrawLine( pOScreen, pOFont, lxLines [i], lnX, lnTop, (byte)piColour );
            }
        }

        private static void fDrawLine( UWCutsceneScreenUw2 pOScreen, UWFont pOFont, string psLine, int piX, int piTop, byte pyColour )
        {
            int lnX = piX;
            for (int i = 0; i < psLine.Length; i++) {
                // The code and the character after it take no width.
                if (UWFont.IsColourCode( psLine, i )) {
                    i++;
                    continue;
                }
                char lc = psLine [i];
                if (lc == ' ') {
                    lnX += pOFont.SpaceWidth;
                    continue;
                }
                UWFont.Glyph lxGlyph;
                // Characters without a glyph take no width.
                if (!pOFont.TryGetGlyph( lc, out lxGlyph ) || lxGlyph.Pixels == null) continue;

                for (int y = 0; y < pOFont.Height; y++)
                for (int x = 0; x < lxGlyph.Width; x++) {
                    int lnAt2 = y * lxGlyph.Width + x;
                    // Zero pixels are transparent and leave the screen as it was.
                    if (lnAt2 >= lxGlyph.Pixels.Length || lxGlyph.Pixels [lnAt2] == 0) continue;
                    pOScreen.Put( lnX + x, piTop + y, pyColour );
                }
                lnX += lxGlyph.Width;
            }
        }
    }
}
