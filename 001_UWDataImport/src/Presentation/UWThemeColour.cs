namespace UWDataImport.Presentation;

/// <summary>A theme colour as floats from 0 to 1.</summary>
public readonly struct UWThemeColour
{
  public readonly float R;
  public readonly float G;
  public readonly float B;
  public readonly float A;

  public UWThemeColour(float pfR, float pfG, float pfB, float pfA = 1f)
  {
    R = pfR;
    G = pfG;
    B = pfB;
    A = pfA;
  }

  /// <summary>A colour from 0xRRGGBB and an alpha.</summary>
  public static UWThemeColour Hex(int piRgb, float pfAlpha = 1f)
  {
    // 0xFFA53A gives 1, 165/255 ≈ 0.647 and 58/255 ≈ 0.227. The alpha is taken as given.
    return new UWThemeColour((piRgb >> 16 & 0xff) / 255f,
                             (piRgb >>  8 & 0xff) / 255f,
                             (piRgb       & 0xff) / 255f,
                             pfAlpha);
  }
}
