namespace UWDataImport.UWData
{
  /// <summary>How the playfield takes its input (UWUiSchemePolicy.WorldInput).</summary>
  public enum UWWorldInputKind
  {
    /// <summary>The original's: the right button's gestures over the view.</summary>
    RightButtonGesture,
    /// <summary>The modern one: keys move and look, the pointer is free.</summary>
    KeysAndFreePointer,

    Classic = RightButtonGesture,
    Modern = KeysAndFreePointer,
  }
}
