namespace UWDataImport.UWData
{
  /// <summary>
  /// One tile's back stack row.
  /// </summary>
  public sealed class UWBackRow
  {
    /// <summary>
    /// The five fields are plain public data with no checks between them.
    /// </summary>
    public UWBackOwner Owner;
    public UWBackKey  Keys;
    public UWBackState Needs;
    public UWBackState Under;
    public UWBackState Covers;
  }
}
