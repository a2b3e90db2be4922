namespace UWDataImport.UWData
{
  /// <summary>What a setting holds, and so which control edits it.</summary>
  public enum UWSettingKind
  {
    Bool,
    /// <summary>An int-backed on/off row.</summary>
    Switch,
    Choice,
    Int,
    Float,
    Text,
    List
  }

  /// <summary>Which file a setting is kept for: the player's own, or the layout of the game in use.</summary>
  public enum UWSettingStore
  {
    /// <summary>First, so a row built without a store is the player's.</summary>
    User,
    /// <summary>Kept per game: switching games swaps these (UWUserSettings.UseLayoutOf).</summary>
    Layout
  }

  /// <summary>How a slider's stored value is shown.</summary>
  public enum UWSettingFormat
  {
    None,
    Percent,
    WholePercent,
    TwoDecimals,
    Milliseconds,
    Degrees,
    Factor,
    ShadeSteps,
    Number
  }

  /// <summary>The clamp a definition applies at each read-through.</summary>
  public enum UWSettingNormalize
  {
    None,
    Clamp,
    NotPositiveIsFallback,
    OneOfOrFallback,
    InRangeOrFallback,
    UnsetIsComputed,
    NonZeroIsOn,
    NullIsEmpty,
    NullIsNewList
  }
}
