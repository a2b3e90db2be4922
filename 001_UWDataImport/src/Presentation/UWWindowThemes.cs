/*
 * Defines the built-in themes as static instances and looks them up by enum value. Get casts the
 * id to an int and indexes All, so All's order must match the enum's numeric values. An id outside
 * that range falls back to Plain.
 */
namespace UWDataImport.Presentation;

/// <summary>The built-in window themes.</summary>
public static class UWWindowThemes
{
  /// <summary>The theme for an id, or <see cref="Plain"/> for an unknown one.</summary>
  public static UWWindowTheme Get(UWWindowThemeEnum peTheme)
  {
    // An enum cast can yield any int, including negatives, so both bounds are checked before
    // indexing.
    int liIndex = (int)peTheme;
    if (liIndex < 0 || liIndex >= All.Length)
    {
      return Plain;
    }

    return All[liIndex];
  }

  /// <summary>
  /// Flat theme: Stone is null, so IsCarved is false, and FocusGlow, EdgeLight and EdgeShadow are
  /// fully transparent with EdgeWidth 0. AccentHex matches Accent: 0.8, 0.64 and 0.34 of 255 round
  /// to 0xCC, 0xA3 and 0x57.
  /// </summary>
  public static readonly UWWindowTheme Plain = new UWWindowTheme
  {
    Id = UWWindowThemeEnum.Plain,
    Background = new UWThemeColour(0.05f, 0.05f, 0.06f, 1f),
    Bar = new UWThemeColour(0.11f, 0.11f, 0.13f, 1f),
    Panel = new UWThemeColour(0.14f, 0.14f, 0.16f, 1f),
    Hover = new UWThemeColour(0.22f, 0.22f, 0.26f, 1f),
    ButtonHover = new UWThemeColour(0.3f, 0.3f, 0.35f, 1f),
    Separator = new UWThemeColour(0.3f, 0.3f, 0.34f, 1f),
    Text = new UWThemeColour(0.86f, 0.86f, 0.84f, 1f),
    DimText = new UWThemeColour(0.55f, 0.55f, 0.55f, 1f),
    Accent = new UWThemeColour(0.8f, 0.64f, 0.34f, 1f),
    AccentHex = "CCA357",
    Overlay = new UWThemeColour(0.08f, 0.08f, 0.09f, 0.96f),
    ReadingShade = new UWThemeColour(0.03f, 0.03f, 0.04f, 0.94f),
    Error = new UWThemeColour(0.9f, 0.4f, 0.35f, 1f),
    Thumb = new UWThemeColour(0.62f, 0.62f, 0.66f, 1f),
    Focus = new UWThemeColour(1f, 0.82f, 0.3f, 1f),
    FocusGlow = new UWThemeColour(0f, 0f, 0f, 0f),
    LetterGridPanel = new UWThemeColour(0.11f, 0.08f, 0.05f, 0.94f),
    LetterGridKey = new UWThemeColour(0.25f, 0.19f, 0.12f, 1f),
    LetterGridFocus = new UWThemeColour(0.925f, 0.77f, 0.44f, 1f),
    LetterGridHint = new UWThemeColour(0.85f, 0.8f, 0.7f, 1f),
    Stone = null,
    EdgeLight = new UWThemeColour(0f, 0f, 0f, 0f),
    EdgeShadow = new UWThemeColour(0f, 0f, 0f, 0f),
    EdgeWidth = 0f
  };

  /// <summary>
  /// Colours come from 0xRRGGBB through Hex with an explicit alpha; AccentHex repeats Accent's
  /// value as text, so the two must be changed together. The stone look's positions, radii and
  /// strengths are in thousandths, e.g. Shade 420 scales each channel by 0.42 and MiddleAt 550 puts
  /// the middle stop at 0.55 of the radius.
  /// </summary>
  public static readonly UWWindowTheme Stone = new UWWindowTheme
  {
    Id = UWWindowThemeEnum.Stone,
    Background = UWThemeColour.Hex(0x1C1814, 1f),
    Bar = UWThemeColour.Hex(0x221D18, 1f),
    Panel = UWThemeColour.Hex(0x2A251F, 1f),
    Hover = UWThemeColour.Hex(0x7A3010, 0.35f),
    ButtonHover = UWThemeColour.Hex(0x7A3412, 0.55f),
    Separator = UWThemeColour.Hex(0xB3A68F, 0.5f),
    Text = UWThemeColour.Hex(0xF3E7D3, 1f),
    DimText = UWThemeColour.Hex(0xCDBFA6, 1f),
    Accent = UWThemeColour.Hex(0xFFA53A, 1f),
    AccentHex = "FFA53A",
    Overlay = UWThemeColour.Hex(0x29241F, 0.96f),
    ReadingShade = UWThemeColour.Hex(0x120F0C, 0.94f),
    Error = UWThemeColour.Hex(0xFF9C9C, 1f),
    Thumb = UWThemeColour.Hex(0xB3A68F, 1f),
    Focus = UWThemeColour.Hex(0xFFE29A, 1f),
    FocusGlow = UWThemeColour.Hex(0xFFA53A, 0.35f),
    LetterGridPanel = UWThemeColour.Hex(0x2A241E, 0.94f),
    LetterGridKey = UWThemeColour.Hex(0x4A4036, 1f),
    LetterGridFocus = UWThemeColour.Hex(0xFFB347, 1f),
    LetterGridHint = UWThemeColour.Hex(0xE6D6B8, 1f),
    Stone = new UWStoneLook
    {
      Light = 0x8A7F70,
      Middle = 0x5E564C,
      Dark = 0x2F2A25,
      MiddleAt = 550,
      CentreX = 300,
      CentreY = 250,
      Radius = 900,
      Shade = 420,
      TorchInner = 0xFFB347,
      TorchInnerAlpha = 450,
      TorchOuter = 0xFF8C1A,
      TorchOuterAlpha = 80,
      TorchOuterAt = 600,
      TorchX = 220,
      TorchY = 180,
      TorchRadius = 750,
      TorchStrength = 160,
      CloudSeed = 7,
      CloudCells = 4,
      CloudOctaves = 5,
      CloudContrast = 1300,
      CloudShadow = 300,
      GrainSeed = 7,
      GrainAlpha = 10
    },
    EdgeLight = UWThemeColour.Hex(0xB3A68F, 0.7f),
    EdgeShadow = UWThemeColour.Hex(0x000000, 0.6f),
    EdgeWidth = 2f
  };

  /// <summary>
  /// Must stay declared after Plain and Stone: static field initialisers run in textual order, so
  /// an earlier All would hold nulls. Position 0 is Plain and 1 is Stone, matching Get's index.
  /// </summary>
  public static readonly UWWindowTheme[] All = new UWWindowTheme[] { Plain, Stone };
}
