namespace UWDataImport.UWData {

  /// <summary>
  ///   Which body a paperdoll draws, and how each worn piece looks on it.
  /// </summary>
  public static class UWPaperdollRules {

    /// <summary>The body index used when the computed one is out of range.</summary>
    public const int FallbackBodyIndex = 9;
    /// <summary>
    /// Five body types for each sex: 0 to 4 male, 5 to 9 female.
    /// </summary>
    public const int BodyCount = 10;
    private const int BodyTypes = 5;

    /// <summary>
    ///   The body an avatar using this paperdoll draws with.
    /// </summary>
    /// <remarks>
    ///   A loaded player's body (clamped to 0..4) plus five for a female; otherwise the inspector's
    ///   index. Anything out of range falls back to <see cref="FallbackBodyIndex" />.
    /// </remarks>
    /// <param name="piInspectorIndex">The index used when no player is loaded</param>
    public static int GetBodyIndex(UWPlayerData pOPlayer, int piInspectorIndex) {
      int lnBodyIndex = piInspectorIndex;
      if (pOPlayer != null && pOPlayer.IsLoaded) {
        // Example: Body 7 on a female clamps to 4 and gives 9; Body -2 on a male gives 0.
        lnBodyIndex = (pOPlayer.Body < 0 ? 0 : pOPlayer.Body > 4 ? 4 : pOPlayer.Body) + (pOPlayer.IsFemale ? BodyTypes : 0);
      }
      // Only the inspector index can be out of range here; 12 or -1 both become 9.
      return lnBodyIndex > FallbackBodyIndex || lnBodyIndex < 0 ? FallbackBodyIndex : lnBodyIndex;
    }

    /// <summary>The sex a paperdoll body belongs to (0-4 male, 5-9 female).</summary>
    public static UWWearables.Sex GetSex(int piBodyIndex) {
      // No range check: any index of 5 or more counts as female, and any negative one as male.
      return piBodyIndex < BodyTypes ? UWWearables.Sex.Male : UWWearables.Sex.Female;
    }

    /// <summary>
    /// A raw quality -> armour condition, by its upper bits clamped to the four conditions.
    /// </summary>
    public static UWWearables.ArmorConditions GetArmorCondition(int piQuality) {
      // Arithmetic shift, so quality 0-15 is Damaged, 16-31 Worn, 32-47 Servicable and 48 or more
      // Excellent. 40 gives 2, 200 gives 12 and clamps to 3, and a negative quality clamps to 0.
      int lnRaw = piQuality >> 4;
      switch (lnRaw < 0 ? 0 : lnRaw > 3 ? 3 : lnRaw) {
      case 0:
        return UWWearables.ArmorConditions.Damaged;
      case 1:
        return UWWearables.ArmorConditions.Worn;
      case 2:
        return UWWearables.ArmorConditions.Servicable;
      default:
        return UWWearables.ArmorConditions.Excellent;
      }
    }

    /// <summary>
    /// One worn slot's look, read ONCE.
    /// </summary>
    /// <remarks>
    /// Material, condition and armour type come from the item, and the drop from the body's sex.
    /// An item with no armour entry has no part and no drop.
    /// </remarks>
    public static SlotLook GetSlotLook(UWObject pOItem, UWWearables.Sex peSex) {
      SlotLook loLook = new SlotLook();
      UWArmorItemMap.Entry loArmor;
      // A null item and an id without an armour entry share the defaults below.
      if (pOItem != null && UWArmorItemMap.TryGet(pOItem.ID, out loArmor)) {
        loLook.Material = loArmor.Material;
        loLook.Type = loArmor.RenderType;
        loLook.Condition = GetArmorCondition(pOItem.Quality);
      } else {
        loLook.Type = UWWearables.ArmorTypes.None;
        loLook.Material = UWWearables.ArmorMaterials.Leather;
        loLook.Condition = UWWearables.ArmorConditions.Servicable;
      }
      // Also zero for an armour entry whose render type is None.
      loLook.Drop = loLook.Type == UWWearables.ArmorTypes.None ? 0 : UWWearables.GetArmorDrop(peSex, loLook.Material, loLook.Type);
      return loLook;
    }

    /// <summary>One worn slot's look.</summary>
    public struct SlotLook {
      public UWWearables.ArmorMaterials Material;
      public UWWearables.ArmorConditions Condition;
      public UWWearables.ArmorTypes Type;
      public int Drop;
    }
  }
}
