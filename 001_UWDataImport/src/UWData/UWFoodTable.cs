using System.Collections.Generic;

namespace UWDataImport.UWData;

/// <summary>
/// The object ids of the things the player can eat or drink, and the message a use of
/// theirs is answered with.
/// </summary>
public static class UWFoodTable {

  public const int MushroomObjectId = 184;
  public const int ToadstoolObjectId = 185;
  public const int AleObjectId = 186;
  public const int WaterObjectId = 189;
  public const int PortObjectId = 190;
  public const int WineObjectId = 191;
  public const int ThornyPlantObjectId = 206;
  public const int PlainPlantObjectId = 207;
  public const int DeadRotwormObjectId = 217;
  public const int WormyStewObjectId = 283;

  /// <summary>
  /// The string numbers the replies are printed with.
  /// </summary>
  public const int WineBottleMessage = 128;
  public const int MushroomMessage = 233;
  public const int EatenLeechesMessage = 230;
  public const int EatenCandleMessage = 231;
  public const int ToadstoolMessage = 232;
  public const int PlainPlantMessage = 234;
  public const int RotwormMessage = 235;
  public const int WormyStewMessage = 236;
  public const int ThornyPlantMessage = 237;
  public const int WaterMessage = 238;
  public const int PortMessage = 239;
  public const int AleMessage = 240;

  /// <summary>
  /// What eating the object feeds the player.
  /// </summary>
  public const int ThornyPlantNutrition = 4;
  public const int PlainPlantNutrition = 23;
  public const int RotwormNutrition = 4;
  public const int WormyStewNutrition = 64;

  /// <summary>
  /// A special effect of using the object beyond the reply and the nutrition.
  /// </summary>
  public enum Effect {
    None = 0,
    SealedBottle = 1,
    Mushroom = 2,
    Toadstool = 3
  }

  public readonly struct Row {

    public readonly int Id;
    public readonly int Message;
    /// <summary>
    /// This flag separates a nutrition of 0 from having no value at all.
    /// </summary>
    public readonly bool HasOwnNutrition;

    /// <summary>What eating the object feeds the player.</summary>
    public readonly int Nutrition;
    public readonly Effect Effect;

    /// <summary>An object without a nutrition value of its own.</summary>
    public Row(int piId, int piMessage, Effect peEffect = Effect.None) {
      Id = piId;
      Message = piMessage;
      HasOwnNutrition = false;
      Nutrition = 0;
      Effect = peEffect;
    }

    /// <summary>An object with a nutrition value of its own.</summary>
    public Row(int piId, int piMessage, int piNutrition) {
      Id = piId;
      Message = piMessage;
      HasOwnNutrition = true;
      Nutrition = piNutrition;
      Effect = Effect.None;
    }
  }

  /// <summary>
  /// Add throws on a duplicate id, so repeating an id makes the class's static initialisation fail.
  /// </summary>
  private static Dictionary<int, Row> fBuildRows(params Row[] pORows) {

    Dictionary<int, Row> loRows = new();
    foreach (Row loRow in pORows)
      loRows.Add(loRow.Id, loRow);

    return loRows;
  }

  /// <summary>
  /// The literal 0x11b equals WormyStewObjectId (283). The ids 146 and 0x125 (293) have no named
  /// constant.
  /// </summary>
  private static readonly Dictionary<int, Row> mORows = fBuildRows(
    new Row(WineObjectId, WineBottleMessage, Effect.SealedBottle),
    new Row(MushroomObjectId, MushroomMessage, Effect.Mushroom),
    new Row(ToadstoolObjectId, ToadstoolMessage, Effect.Toadstool),
    new Row(146, EatenCandleMessage),
    new Row(0x125, EatenLeechesMessage),
    new Row(ThornyPlantObjectId, ThornyPlantMessage, ThornyPlantNutrition),
    new Row(PlainPlantObjectId, PlainPlantMessage, PlainPlantNutrition),
    new Row(DeadRotwormObjectId, RotwormMessage, RotwormNutrition),
    new Row(0x11b, WormyStewMessage, WormyStewNutrition),
    new Row(WaterObjectId, WaterMessage),
    new Row(PortObjectId, PortMessage),
    new Row(AleObjectId, AleMessage));

  public static bool TryGet(int piObjectId, out Row pORow) {
    // An unknown id returns false with a default Row.
    return mORows.TryGetValue(piObjectId, out pORow);
  }

  /// <summary>
  /// The rows come in Dictionary value order, which is not guaranteed to match the order of the
  /// list above.
  /// </summary>
  public static System.Collections.Generic.IEnumerable<Row> Rows => mORows.Values;

  /// <summary>
  /// Whether the object is listed with a nutrition value of its own.
  /// </summary>
  public static bool IsEatenOnUse(int piObjectId) {
    // This returns false for unlisted ids and for the rows built without a nutrition value, such
    // as the drinks and the effect objects.
    return mORows.TryGetValue(piObjectId, out Row loRow) && loRow.HasOwnNutrition;
  }
}
