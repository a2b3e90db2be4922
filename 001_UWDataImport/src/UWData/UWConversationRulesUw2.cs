/*
 * Applies the UW2-only effects that conversation script functions ask for. These are classifying a
 * skill call's value, checking for a worn ring by object id, locking an NPC's attitude, setting
 * its animation, moving it to a tile, and changing what creature it is. NPCs looked up by whoami
 * come from UWTrapRules.FindActiveByWhoAmI, and changes go through a UWCritterRecord over the NPC.
 * The NPC-changing methods that return bool report false when the NPC, level or target spot can't
 * be used.
 */
namespace UWDataImport.UWData
{
  /// <summary>
  /// UW2-only simulated effects from conversation scripts.
  /// </summary>
  public static class UWConversationRulesUw2
  {
    public const int SkillPointAbove = 10000;
    public const int SkillRaiseWithoutPoint = 10000;
    public const int MaxSetSkill = 30;
    public const int GuardianSignetRing = 53;
    public const int HackWandCharges = 7;
    public const int HackSignetRing = 10;
    public const int HackLoner = 5;
    public const int FirstCreature = 64;
    public const int PlaceRange = 8;
    public const int FlierCeiling = 128;
    public const int FrameMask = 7;

    public enum SkillCallEnum
    {
      AdvanceByPoint,
      RaiseWithoutPoint,
      Set,
      Read
    }

    /// <summary>
    /// The greater-than test must come before the equality test because both use 10000. So 10001
    /// advances by a point, 10000 raises without one, 0 to 30 sets the skill, and anything else,
    /// whether negative or 31 to 9999, only reads.
    /// </summary>
    public static SkillCallEnum SkillCall(int piValue)
    {
      if (piValue > SkillPointAbove)
      {
        return SkillCallEnum.AdvanceByPoint;
      }

      if (piValue == SkillRaiseWithoutPoint)
      {
        return SkillCallEnum.RaiseWithoutPoint;
      }

      return piValue >= 0 && piValue <= MaxSetSkill ? SkillCallEnum.Set : SkillCallEnum.Read;
    }

    public static bool WearsSignetRing(UWObject pORightRing, UWObject pOLeftRing)
    {
      return (pORightRing != null && pORightRing.ID == GuardianSignetRing) ||
        (pOLeftRing != null && pOLeftRing.ID == GuardianSignetRing);
    }

    /// <summary>
    /// Returns false when no active NPC in the level has that whoami.
    /// </summary>
    public static bool MakeLoner(UWLevel pOLevel, int piWhoAmI)
    {
      UWNpc aONpc = UWTrapRules.FindActiveByWhoAmI(pOLevel, piWhoAmI);
      if (aONpc == null)
      {
        return false;
      }

      new UWCritterRecord(aONpc).AttitudeLocked = true;
      return true;
    }

    public static bool SetSequence(UWLevel pOLevel, int piWhoAmI, int piSequence, int piFrame)
    {
      UWNpc aONpc = UWTrapRules.FindActiveByWhoAmI(pOLevel, piWhoAmI);
      if (aONpc == null)
      {
        return false;
      }

      // Packing and then unpacking keeps only the frame's low three bits. Sequence 2 with frame 9
      // packs to 17, which gives RawSequence 2 and Frame 1.
      int ai_packed = ((piSequence << 3) | (piFrame & FrameMask));
      UWCritterRecord aORecord = new UWCritterRecord(aONpc);
      aORecord.RawSequence = ai_packed >> 3;
      aORecord.Frame = ai_packed & FrameMask;
      return true;
    }

    public static bool TeleportCritter(IUWWorld pIWorld, UWNpc pONpc, int piTileX, int piTileY, bool pbFlier)
    {
      if (pIWorld == null || pONpc == null || pIWorld.Level == null)
      {
        return false;
      }

      UWCritterRecord aORecord = new UWCritterRecord(pONpc);
      // Already standing on the target tile counts as success, with nothing moved.
      if (aORecord.TileX == piTileX && aORecord.TileY == piTileY)
      {
        return true;
      }

      UWTile aOTile = pIWorld.Level.GetTile(piTileX, piTileY);
      if (aOTile == null || !UWSleepRules.TryGetAmbushSpot(aOTile.TileType, out int ai_x, out int ai_y))
      {
        return false;
      }

      // The floor height's top bits become a z: a FloorHeight of 48 gives 3, then 24. A flier goes
      // halfway up to 128, so (24 + 128) >> 1 = 76.
      int ai_floor = (aOTile.FloorHeight >> 4) << 3;
      int ai_z = pbFlier ? (ai_floor + FlierCeiling) >> 1 : ai_floor;
      // Placement is checked at fine coordinates, eight per tile, plus the ambush spot's offset
      // within the tile.
      if (!pIWorld.CanPlace(pONpc.ID, (piTileX << 3) + ai_x, (piTileY << 3) + ai_y, ai_z, pbFlier, PlaceRange))
      {
        return false;
      }

      return pIWorld.TeleportCreature(pONpc, new UWTilePos(piTileX, piTileY), ai_x, ai_y, ai_z);
    }

    public static void TransformCreature(UWNpc pONpc, int piItem, int piWhoAmI, int piPowerful,
      int piTerrain, UWObjectClassProperties pOProperties, IUWWorld pIWorld)
    {
      if (pONpc == null)
      {
        return;
      }

      // The tile and its floor are read before the ID changes. A missing world or tile leaves the
      // floor at 0.
      UWCritterRecord aORecord = new UWCritterRecord(pONpc);
      int ai_tile_x = aORecord.TileX;
      int ai_tile_y = aORecord.TileY;
      UWTile aOTile = pIWorld != null && pIWorld.Level != null ? pIWorld.Level.GetTile(ai_tile_x, ai_tile_y) : null;
      int ai_floor = aOTile != null ? (aOTile.FloorHeight >> 4) << 3 : 0;

      // Each argument of -1 leaves that property unchanged. An item keeps its low six bits, added
      // to 64, so item 5 becomes ID 69.
      if (piItem != -1)
      {
        pONpc.ID = (ushort)(FirstCreature + (piItem & 63));
      }

      if (piWhoAmI != -1)
      {
        pONpc.NPCwhoami = (byte)piWhoAmI;
        // The whoami is also copied into the raw bytes, when they reach index 18.
        if (pONpc.RawNpcBytes != null && pONpc.RawNpcBytes.Length > 18)
        {
          pONpc.RawNpcBytes[18] = (byte)piWhoAmI;
        }
      }

      if (piPowerful != -1)
      {
        aORecord.IsStrong = (piPowerful & 1) != 0;
      }

      if (piTerrain != -1)
      {
        aORecord.TileState = piTerrain & FrameMask;
      }

      // Z drops to the floor only for a creature the properties don't mark as a flier, and only
      // where the world allows it. With no properties, the creature is treated as not flying.
      if (!(pOProperties != null && pOProperties.TryGetCritter(pONpc.ID, out UWObjectClassProperties.Critter aOCritter) &&
            aOCritter.IsFlier) &&
          pIWorld != null && pIWorld.CanPlace(pONpc.ID, ai_tile_x, ai_tile_y, ai_floor, false, PlaceRange))
      {
        aORecord.ZPos = ai_floor;
      }
    }

    /// <summary>
    /// Passes null as the second argument and leaves the charge change to
    /// UWCarriedSpellRulesUw2.UseCharges.
    /// </summary>
    public static int ChangeCharges(UWObject pOThing, int piCount)
    {
      return UWCarriedSpellRulesUw2.UseCharges(pOThing, null, piCount);
    }
  }
}
