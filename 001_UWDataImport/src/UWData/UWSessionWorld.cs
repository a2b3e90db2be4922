using System.Collections.Generic;

namespace UWDataImport.UWData
{
  /// <summary>
  /// The loaded world: every level and the archive holding it.
  /// </summary>
  public sealed class UWSessionWorld
  {
    /// <summary>
    /// Map notes are kept for levels 0 to 98.
    /// </summary>
    public const int MapNoteLevelCount = 99;

    public UWLevel CurrentLevel { get; set; }

    public List<UWLevel> Levels { get; internal set; }

    /// <summary>The open archive itself.</summary>
    public UWArk Ark { get; internal set; }

    /// <summary>Raw image of LEVELMAP.ARK.</summary>
    public byte[] RawLevelData { get; internal set; }

    public List<uint> BlockOffsets { get; internal set; }

    /// <summary>The <c>SAVE&lt;n&gt;</c> folder this world came from - empty for a fresh start.</summary>
    public string SavegamePath { get; internal set; }

    public bool IsSavegame
    {
      // Null and empty both mean a fresh start.
      get { return !string.IsNullOrEmpty (SavegamePath); }
    }

    /// <summary>The map notes, one list per level.</summary>
    private readonly List<UWLevel.MapNote>[] mOMapNotes = new List<UWLevel.MapNote>[MapNoteLevelCount];

    public List<UWLevel.MapNote> GetMapNotes (int piLevelIndex)
    {
      // Out-of-range indices answer null, as do in-range levels whose notes were never set.
      if (piLevelIndex < 0 || piLevelIndex >= MapNoteLevelCount) return null;
      return mOMapNotes[piLevelIndex];
    }

    internal void SetMapNotes (int piLevelIndex, List<UWLevel.MapNote> pONotes)
    {
      // No range check here; an index outside 0..98 throws IndexOutOfRangeException.
      mOMapNotes[piLevelIndex] = pONotes;
    }

    /// <summary>Every object's own schedule.</summary>
    public UWScheduleBookUw2 Schedules { get; internal set; }
  }
}
