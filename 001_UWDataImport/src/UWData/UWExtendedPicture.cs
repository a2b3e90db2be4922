namespace UWDataImport.UWData {

  /// <summary>
  ///   The layer a composed picture occupies: an actual picture, and where it goes in that
  ///   frame's own coordinate space (0,0 is the picture's top left).
  /// </summary>
  public sealed class UWExtendedPicture {

    /// <summary>The picture as it stands in its own file, its palette not yet applied</summary>
    public UWTexture Picture = null;

    /// <summary>
    /// Offset of the picture's top-left corner, counted from the frame's own top left.
    /// </summary>
    public int Left = 0;
    public int Top = 0;

    /// <summary>The bitmap whose palette tints the overlay</summary>
    public string ModId;

    public bool Mirrored = false;
  }
}
