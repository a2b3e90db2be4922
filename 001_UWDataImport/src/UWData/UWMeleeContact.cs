/*
 * Describes what a melee blow met: the player, a creature, an object, a world surface or nothing.
 * Each factory fills only the fields its kind uses and leaves the rest null, false or default, so
 * readers should check Kind first.
 */
namespace UWDataImport.UWData;

public readonly struct UWMeleeContact
{
  public readonly UWMeleeContactKind Kind;
  /// <summary>
  /// Set only by OfCreature.
  /// </summary>
  public readonly UWCreatureActor Creature;
  /// <summary>
  /// Set only by OfObject; every other kind carries default.
  /// </summary>
  public readonly UWDamageTarget Target;
  /// <summary>
  /// Only OfObject can set this; every other factory passes false.
  /// </summary>
  public readonly bool TakesBlows;
  public readonly string Name;
  /// <summary>
  /// Passed through untyped; Player and Nothing carry null.
  /// </summary>
  public readonly object Place;

  public UWMeleeContact(UWMeleeContactKind peKind,
                        UWCreatureActor pOCreature,
                        UWDamageTarget pOTarget,
                        bool pbTakesBlows,
                        string psName,
                        object pOPlace)
  {
    Kind = peKind;
    Creature = pOCreature;
    Target = pOTarget;
    TakesBlows = pbTakesBlows;
    Name = psName;
    Place = pOPlace;
  }

  public static UWMeleeContact Player()
  {
    return new UWMeleeContact(UWMeleeContactKind.Player, null, default(UWDamageTarget), false, null, null);
  }

  public static UWMeleeContact OfCreature(UWCreatureActor pODefender, object pOPlace = null)
  {
    return new UWMeleeContact(UWMeleeContactKind.Creature, pODefender, default(UWDamageTarget), false, null, pOPlace);
  }

  public static UWMeleeContact OfObject(UWDamageTarget pOTarget, bool pbTakesBlows, string psName, object pOPlace)
  {
    return new UWMeleeContact(UWMeleeContactKind.Object, null, pOTarget, pbTakesBlows, psName, pOPlace);
  }

  public static UWMeleeContact OfWorld(string psName, object pOPlace)
  {
    return new UWMeleeContact(UWMeleeContactKind.World, null, default(UWDamageTarget), false, psName, pOPlace);
  }

  /// <summary>
  /// Shared value; as a readonly struct it is copied on each use.
  /// </summary>
  public static readonly UWMeleeContact Nothing = new UWMeleeContact(UWMeleeContactKind.Nothing, null, default(UWDamageTarget), false, null, null);
}
