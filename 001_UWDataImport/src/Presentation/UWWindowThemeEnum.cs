namespace UWDataImport.Presentation;

/// <summary>The window themes, in the order UWWindowThemes.All holds them and the setting stores them.</summary>
public enum UWWindowThemeEnum
{
  Plain = 0,
  Stone = 1
}
