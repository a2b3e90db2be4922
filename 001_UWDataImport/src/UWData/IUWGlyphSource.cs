namespace UWDataImport.UWData
{
    /// <summary>
    /// Glyphs for the characters a game font has none of, drawn to fit that font: Height rows of
    /// the glyph's width, 1 for ink. A raster pixel counts as ink from half coverage up.
    /// </summary>
    public interface IUWGlyphSource
    {
        bool TryGetGlyph(UWFont pOFont, int piCode, out UWFont.Glyph pOGlyph);
    }
}
