using UWDataImport.Presentation;

namespace UWDataImport.UWData {

  /// <summary>
  ///   The pure checks that decide whether a pickup may go ahead, free of the world, the
  ///   dispatcher and the sockets.
  /// </summary>
  /// <remarks>
  ///   The message INDEX is kept, so a caller can show the game's own message for a refusal.
  /// </remarks>
  public static class UWPickupRules {

    /// <summary>The result of a pickup check.</summary>
    public enum Outcome {
      /// <summary>The object may be taken</summary>
      Take,
      /// <summary>Creatures and missing objects</summary>
      NotPickable,
      /// <summary>No, that's too far away.</summary>
      TooFar,
      /// <summary>Carrying it would exceed the carry weight</summary>
      TooHeavy
    }

    public readonly struct Result {
      public readonly Outcome Outcome;
      /// <summary>The game's own message-strings index, or -1</summary>
      public readonly int MessageIndex;
      public Result(Outcome peOutcome, int piMessageIndex) { Outcome = peOutcome; MessageIndex = piMessageIndex; }
      public bool CanTake { get { return Outcome == Outcome.Take; } }
    }

    /// <summary>
    /// A pickup that needs the reach test ahead of the carry weight one.
    /// </summary>
    /// <remarks>
    /// <c>piReachRefusal</c> is the message shown when the object is out of reach; it differs per call path.
    /// </remarks>
    public static Result Check(UWObject pOItem, int piCount, bool pbReachOk, UWInventoryModel pOInventory, int piReachRefusal = 94) {
      // Tests run pickability, then reach, then weight, so an unreachable creature reports
      // NotPickable with no message.
      if (pOItem == null || UWObjectIds.IsCreature(pOItem.ID)) {
        return new Result(Outcome.NotPickable, -1);
      }
      if (!pbReachOk) {
        // 94 unless the caller passes its own refusal.
        return new Result(Outcome.TooFar, piReachRefusal);
      }
      // Without an inventory the weight check is skipped and the take is allowed.
      if (pOInventory != null && !pOInventory.CanCarry(pOItem, piCount)) {
        // Message index 96 here; the trade path uses 253 for the same refusal.
        return new Result(Outcome.TooHeavy, 96);
      }
      return new Result(Outcome.Take, -1);
    }

    /// <summary>
    /// From a trade container: no reach test, carry weight only.
    /// </summary>
    public static Result CheckFromTrade(UWObject pOItem, int piCount, UWInventoryModel pOInventory) {
      // Creature ids are not refused on this path, only a null item.
      if (pOItem == null) {
        return new Result(Outcome.NotPickable, -1);
      }
      if (pOInventory != null && !pOInventory.CanCarry(pOItem, piCount)) {
        return new Result(Outcome.TooHeavy, 253);
      }
      return new Result(Outcome.Take, -1);
    }
  }
}
