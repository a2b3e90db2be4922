/*
 * Holds one window theme's colours as plain public fields, with an optional stone look. A theme
 * counts as carved exactly when that look is set, and each ground kind maps to one of the flat
 * colours.
 */
namespace UWDataImport.Presentation;

/// <summary>The colours of a window theme, and its stone look when carved.</summary>
public sealed class UWWindowTheme
{
  public UWWindowThemeEnum Id;
  public UWThemeColour Background;
  public UWThemeColour Bar;
  public UWThemeColour Panel;
  public UWThemeColour Hover;
  public UWThemeColour ButtonHover;
  public UWThemeColour Separator;
  public UWThemeColour Text;
  public UWThemeColour DimText;
  public UWThemeColour Accent;
  public string AccentHex;
  public UWThemeColour Overlay;
  public UWThemeColour ReadingShade;
  public UWThemeColour Error;
  public UWThemeColour Thumb;
  public UWThemeColour Focus;
  public UWThemeColour FocusGlow;
  public UWThemeColour LetterGridPanel;
  public UWThemeColour LetterGridKey;
  public UWThemeColour LetterGridFocus;
  public UWThemeColour LetterGridHint;
  public UWStoneLook Stone;
  public UWThemeColour EdgeLight;
  public UWThemeColour EdgeShadow;
  public float EdgeWidth;

  /// <summary>
  /// Carved depends on Stone alone, so a null Stone makes the theme flat; the edge fields play no
  /// part in this test.
  /// </summary>
  public bool IsCarved { get { return Stone != null; } }

  /// <summary>The flat colour of a ground.</summary>
  public UWThemeColour GroundColour(UWWindowGroundEnum peGround)
  {
    // Bar, Overlay, Screen and LetterGrid each have their own colour; any other ground value,
    // valid or not, falls to Panel.
    switch (peGround)
    {
      case UWWindowGroundEnum.Bar:
        return Bar;
      case UWWindowGroundEnum.Overlay:
        return Overlay;
      case UWWindowGroundEnum.Screen:
        return Background;
      case UWWindowGroundEnum.LetterGrid:
        return LetterGridPanel;
      default:
        return Panel;
    }
  }
}
