namespace UWDataImport.Presentation;

/// <summary>What a stretch of a window is laid on; each takes one of the theme's colours.</summary>
public enum UWWindowGroundEnum
{
  Window,
  Bar,
  Overlay,
  Screen,
  LetterGrid,
  Help,
  Classic,
  // The whole screen behind the windows, the same ground as Screen.
  Background = Screen
}
