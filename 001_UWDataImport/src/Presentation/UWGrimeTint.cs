using UWDataImport.UWData;

namespace UWDataImport.Presentation;

/// <summary>
/// The grime along the walls: for every palette index, the index of the palette colour nearest
/// that colour dimmed and pulled toward the tone. Colours that cycle (water, lava) and index 0
/// are never chosen, so grime holds still.
/// </summary>
public static class UWGrimeTint
{
    /// <summary>The tones, in the order the settings offer them.</summary>
    public enum ToneEnum { None, Dirt, Moss, Soot }

    /// <summary>How far a colour moves toward the tone, and how much it dims.</summary>
    public const float ToneShare = 0.5f;
    public const float Dimming = 0.75f;

    public static UWColor32 ToneColour(ToneEnum peTone)
    {
        switch (peTone)
        {
            case ToneEnum.Dirt: return new UWColor32(96, 72, 48, 255);
            case ToneEnum.Moss: return new UWColor32(64, 88, 40, 255);
            case ToneEnum.Soot: return new UWColor32(32, 30, 28, 255);
            default: return new UWColor32(0, 0, 0, 255);
        }
    }

    /// <summary>256 indices; with no tone the colour is only dimmed.</summary>
    public static byte[] Build(UWPalette pOPalette, UWDataImport.UWData.UWGame peGame, ToneEnum peTone)
    {
        UWColor32[] laPalette = pOPalette.ToArray();
        UWColor32 lOTone = ToneColour(peTone);
        float lfShare = peTone == ToneEnum.None ? 0f : ToneShare;
        byte[] lyRow = new byte[UWPalette.Size];
        for (int liIndex = 0; liIndex < lyRow.Length; liIndex++)
        {
            UWColor32 lOColour = laPalette[liIndex];
            int liRed = (int)((lOColour.R + (lOTone.R - lOColour.R) * lfShare) * Dimming);
            int liGreen = (int)((lOColour.G + (lOTone.G - lOColour.G) * lfShare) * Dimming);
            int liBlue = (int)((lOColour.B + (lOTone.B - lOColour.B) * lfShare) * Dimming);
            lyRow[liIndex] = UWTransparencyTables.Nearest(laPalette, liRed, liGreen, liBlue, 1,
                liSkip => UWPaletteRotation.IsWaterIndex(peGame, liSkip) || UWPaletteRotation.IsLavaIndex(peGame, liSkip));
        }
        return lyRow;
    }
}
