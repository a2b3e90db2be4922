/// <summary>
/// Whether the second game's start is running.
/// </summary>
public static class UWGameStartUw2
{
  /// <summary>
  /// Whether the second game's start is running.
  /// </summary>
  public static bool IsRunning { get; set; }
}
