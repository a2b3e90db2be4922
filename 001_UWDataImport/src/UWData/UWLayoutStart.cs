namespace UWDataImport.UWData
{
  /// <summary>The layout presets, in the order of UWLayoutPresets.StartIds.</summary>
  public enum UWLayoutStart
  {
    Custom,
    Modern,
    ClassicModular,
  }
}
