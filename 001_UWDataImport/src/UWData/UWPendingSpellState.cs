namespace UWDataImport.UWData {

  /// <summary>
  ///   The two ways a spell waits for a player's click before anything happens, and the rules for
  ///   ending that wait.
  /// </summary>
  public sealed class UWPendingSpellState {

    /// <summary>The value that means nothing is pending.</summary>
    public const int None = -1;

    /// <summary>
    /// Any negative id reads as nothing pending, since the tests compare against zero.
    /// </summary>
    public int ProjectileId { get; private set; } = None;
    public int ProjectileBaseDamage { get; private set; }
    public int ProjectileSpeedByte { get; private set; }
    /// <summary>Mana the pending cast still owes.</summary>
    public int ManaCost { get; private set; }
    public int TargetMinor { get; private set; } = None;
    public int TargetMajor { get; private set; } = None;

    /// <summary>True while anything here is pending - the casting entry points' shared refusal test.</summary>
    public bool IsTargeting {
      // Either kind of wait blocks a new cast.
      get { return ProjectileId >= 0 || TargetMinor >= 0; }
    }

    /// <summary>True while a target spell waits.</summary>
    public bool IsTargetSpellPending {
      get { return TargetMinor >= 0; }
    }

    /// <summary>Holds a projectile cast until its target is chosen.</summary>
    /// <param name="piManaCost">The spell's mana cost, kept until it is taken</param>
    public void BeginProjectile(int piProjectileId, int piBaseDamage, int piSpeedByte, int piManaCost) {
      // Overwrites an earlier projectile and its owed mana, and leaves a waiting target spell in
      // place.
      ProjectileId = piProjectileId;
      ManaCost = piManaCost;
      ProjectileBaseDamage = piBaseDamage;
      ProjectileSpeedByte = piSpeedByte;
    }

    /// <summary>Holds a target spell until the player clicks its target.</summary>
    public void BeginTarget(int piMajorClass, int piMinorClass) {
      // Leaves any pending projectile and its mana untouched. A negative minor class leaves
      // nothing pending.
      TargetMajor = piMajorClass;
      TargetMinor = piMinorClass;
    }

    public void ForgetProjectile() {
      // The owed mana, damage and speed stay; TakeManaCost or Cancel clears the mana.
      ProjectileId = None;
    }

    /// <summary>Takes the pending mana cost, leaving 0 behind.</summary>
    public int TakeManaCost() {
      // A second call returns 0.
      int lnManaCost = ManaCost;
      ManaCost = 0;
      return lnManaCost;
    }

    /// <summary>Drops whatever is pending, projectile and target spell alike.</summary>
    public void Cancel() {
      // Base damage and speed byte keep their old values, so read them only while ProjectileId is
      // not None.
      ProjectileId = None;
      ManaCost = 0;
      TargetMinor = None;
      TargetMajor = None;
    }

    /// <summary>
    ///   Consumes the target spell's wait, handing back its classes.
    /// </summary>
    /// <returns><c>false</c> when no target spell was pending.</returns>
    public bool TakeTarget(out int piMinor, out int piMajor) {
      // The outs are filled before the test, so on false piMinor is negative.
      piMinor = TargetMinor;
      piMajor = TargetMajor;
      if (TargetMinor < 0) {
        return false;
      }
      TargetMinor = None;
      TargetMajor = None;
      return true;
    }

    /// <summary>
    ///   What an inventory click does to a spell that is waiting for a target.
    /// </summary>
    /// <returns><c>NotWaiting</c> when no target is pending, <c>CastOnItem</c> when an item was clicked while one is, otherwise the policy decides.</returns>
    public InventoryClickOutcome ResolveInventoryClick(InventoryPolicy pePolicy, bool pbItemClicked, out int piMinor, out int piMajor) {
      InventoryClickOutcome loOutcome = DecideInventoryClick(pePolicy, IsTargetSpellPending, pbItemClicked);
      // Reset first, so KeepsWaiting and NotWaiting hand back -1 and the wait stays as it was.
      piMinor = None;
      piMajor = None;
      // Lost also consumes the wait and returns its classes, though nothing is cast; the outcome
      // tells the two apart.
      if (loOutcome == InventoryClickOutcome.CastOnItem || loOutcome == InventoryClickOutcome.Lost) {
        TakeTarget(out piMinor, out piMajor);
      }
      return loOutcome;
    }

    /// <summary>
    ///   The decision alone, for the two inputs of it that are not here - the mod's policy and
    ///   whether an item was actually clicked on.
    /// </summary>
    /// <param name="pbItemClicked">Whether the click landed on an item</param>
    public static InventoryClickOutcome DecideInventoryClick(InventoryPolicy pePolicy, bool pbTargetSpellWaits, bool pbItemClicked) {
      // Order matters: no waiting spell outranks everything, and a clicked item outranks the
      // policy.
      if (!pbTargetSpellWaits) {
        return InventoryClickOutcome.NotWaiting;
      }
      if (pbItemClicked) {
        return InventoryClickOutcome.CastOnItem;
      }
      // Any value other than Classic keeps the spell waiting.
      return pePolicy == InventoryPolicy.Classic ? InventoryClickOutcome.Lost : InventoryClickOutcome.KeepsWaiting;
    }

    /// <summary>What an inventory click does to a pending target spell.</summary>
    public enum InventoryClickOutcome {
      /// <summary>No target spell is pending - the click behaves normally</summary>
      NotWaiting,

      /// <summary>An item was clicked while a spell waits - the spell is cast on it</summary>
      CastOnItem,

      /// <summary>The spell is forgotten - an empty-handed click under the classic policy</summary>
      Lost,

      /// <summary>The spell keeps waiting - an empty-handed click under the modern policy</summary>
      KeepsWaiting,

      // The names the engine's click handlers read the outcomes by. A cast takes the click; a
      // lost spell leaves it to the inventory, which stays open for it.
      Unhandled = NotWaiting,
      AppliedToTarget = CastOnItem,
      Consumed = CastOnItem,
      DoneKeepInventoryOpen = Lost,
      FailedBackToWorld = KeepsWaiting
    }

    /// <summary>The mod setting that decides an inventory click on a waiting target spell.</summary>
    public enum InventoryPolicy {
      /// <summary>An empty-handed click drops the waiting spell</summary>
      Classic,

      /// <summary>The spell keeps waiting</summary>
      Modern,

      PickItemOrCancel = Classic,
      Resolve = Modern
    }
  }
}
