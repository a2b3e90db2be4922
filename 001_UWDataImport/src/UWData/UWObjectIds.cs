/*
 * Names fixed object IDs and classifies an object ID by comparing it against those bounds or by
 * pulling bit fields out of it. Every method is a pure static function of one int, so there is no
 * shared state and no call order to keep. Several tests overlap: IsDoor covers both IsClosedDoor
 * and IsOpenDoor, and IsAnimation and IsAnimated accept the same range, 448 to 463.
 */
namespace UWDataImport.UWData
{
  /// <summary>
  /// Helper constants and functions for UW object/image IDs.
  /// </summary>
  public static class UWObjectIds
  {
    /// <summary>
    /// Matches what Major returns for the creature range: 64 &gt;&gt; 6 and 127 &gt;&gt; 6 both
    /// give 1.
    /// </summary>
    public const int CreatureMajorClass = 1;
    public const int LastMeleeWeapon = 15;
    public const int FirstLauncher = 24;
    public const int LastLauncher = 31;
    /// <summary>
    /// Shares 127 with LastCreature, so IsCreature returns true for it.
    /// </summary>
    public const int Adventurer = 127;
    public const int FirstCreature = 64;
    public const int LastCreature = 127;
    public const int FirstContainer = 128;
    public const int LastContainerWithOpenPicture = 139;
    public const int RuneBag = 143;
    public const int FirstUnlitLight = 144;
    public const int LastUnlitLight = 147;
    /// <summary>
    /// The lit form of a light is its unlit ID plus 4, e.g. Taper 147 + 4 = LitTaper 151.
    /// </summary>
    public const int LitLightOffset = 4;
    public const int Lantern = 144;
    public const int Torch = 145;
    public const int Candle = 146;
    public const int Taper = 147;
    public const int LitTaper = 151;
    public const int CupOfWonder = 174;
    public const int FirstFood = 176;
    public const int FirstBones = 194;
    public const int LastBones = 198;
    public const int FirstDebris = 213;
    public const int KeyOfTruth = 225;
    public const int RotwormStew = 283;
    public const int SpellObject = 288;
    public const int Bedroll = 289;
    public const int SilverSeed = 290;
    public const int Moonstone = 294;
    public const int GlowingRock = 297;
    public const int FirstDoor = 320;
    public const int FirstClosedDoor = 320;
    public const int LastClosedDoor = 327;
    public const int Portcullis = 326;
    public const int SecretDoor = 327;
    public const int FirstOpenDoor = 328;
    public const int LastOpenDoor = 335;
    public const int OpenPortcullis = 334;
    public const int OpenSecretDoor = 335;
    public const int LastDoor = 335;
    /// <summary>
    /// The open form of a closed door is its ID plus 8, e.g. Portcullis 326 + 8 = OpenPortcullis
    /// 334, and SecretDoor 327 + 8 = OpenSecretDoor 335.
    /// </summary>
    public const int OpenDoorOffset = 8;
    public const int FirstBoulder = 339;
    public const int LargeBoulderA = 339;
    public const int LargeBoulderB = 340;
    public const int MediumBoulder = 341;
    public const int SmallBoulder = 342;
    public const int LastBoulder = 342;
    public const int Bridge = 356;
    public const int WallPanel = 366;
    public const int FirstTrap = 384;
    public const int LastTrap = 415;
    public const int FirstTrigger = 416;
    public const int LastTrigger = 447;
    public const int FirstAnimated = 448;
    public const int LastAnimated = 463;
    public const int SilverTree = 458;
    public const int MaxQuality = 63;

    /// <summary>
    /// Takes bits 6 to 8, i.e. the ID divided by 64 and kept to 0 to 7; for 339, 339 &gt;&gt; 6 = 5
    /// and 5 &amp; 7 = 5.
    /// </summary>
    public static int Major(int piObjectId)
    {
      return ((piObjectId >> 6) & 0x7);
    }

    /// <summary>
    /// Takes bits 4 and 5; for 339, 339 &gt;&gt; 4 = 21 and 21 &amp; 3 = 1.
    /// </summary>
    public static int Minor(int piObjectId)
    {
      return ((piObjectId >> 4) & 0x3);
    }

    /// <summary>
    /// Has no lower bound, so any ID at or below 15, negatives included, counts as melee.
    /// </summary>
    public static bool IsMeleeWeapon(int piObjectId)
    {
      return (piObjectId <= LastMeleeWeapon);
    }

    public static bool IsHandWeapon(int piObjectId)
    {
      // IDs 16 to 23 fall between the two ranges and return false.
      return ((IsMeleeWeapon(piObjectId)) || ((piObjectId >= FirstLauncher) && (piObjectId <= LastLauncher)));
    }

    public static bool IsCreature(int piObjectId)
    {
      return (piObjectId >= FirstCreature) 
        && (piObjectId <= LastCreature);
    }

    public static bool HasOpenPicture(int piObjectId)
    {
      return (piObjectId >= FirstContainer) 
        && (piObjectId <= LastContainerWithOpenPicture);
    }

    /// <summary>
    /// Setting bit 0 maps an even container ID to the next odd one and leaves odd IDs as they are:
    /// 128 becomes 129, and 129 stays 129. IDs outside 128 to 139 are returned unchanged.
    /// </summary>
    public static int OpenPicture(int piObjectId)
    {
      // Return converted object if applicable
      if (HasOpenPicture(piObjectId)) {
        return piObjectId | 1;
      }
      
      // Return unconverted object
      return piObjectId;
    }

    public static bool IsLight(int piObjectId)
    {
      // The upper bound is LitTaper rather than LastUnlitLight, so both unlit lights (144 to 147)
      // and their lit forms (148 to 151) count.
      return (piObjectId >= FirstUnlitLight) && (piObjectId <= LitTaper);
    }

    public static bool IsBones(int piObjectId)
    {
      return (piObjectId >= FirstBones) && (piObjectId <= LastBones);
    }

    public static bool IsDoor(int piObjectId)
    {
      return (piObjectId >= FirstDoor) && (piObjectId <= LastOpenDoor);
    }

    public static bool IsAnimation(int piObjectId)
    {
      return (piObjectId >= FirstAnimated) && (piObjectId < 464);
    }

    public static bool IsClosedDoor(int piObjectId)
    {
      return ((piObjectId >= FirstClosedDoor) && (piObjectId <= LastClosedDoor));
    }

    public static bool IsOpenDoor(int piObjectId)
    {
      return ((piObjectId >= FirstOpenDoor) && (piObjectId <= LastOpenDoor));
    }

    public static bool IsSecretDoor(int piObjectId)
    {
      // Accepts both the closed (327) and open (335) form of the secret door.
      return (piObjectId == SecretDoor) || (piObjectId == OpenSecretDoor);
    }

    public static bool IsPortcullis(int piObjectId)
    {
      // Accepts both the closed (326) and open (334) form of the portcullis.
      return (piObjectId == Portcullis) || (piObjectId == OpenPortcullis);
    }

    public static bool IsBoulder(int piObjectId)
    {
      return ((piObjectId >= FirstBoulder) && (piObjectId <= LastBoulder));
    }

    public static bool IsTrap(int piObjectId)
    {
      return ((piObjectId >= FirstTrap) && (piObjectId <= LastTrap));
    }

    public static bool IsTrigger(int piObjectId)
    {
      return ((piObjectId >= FirstTrigger) && (piObjectId <= LastTrigger));
    }

    public static bool IsAnimated(int piObjectId)
    {
      return ((piObjectId >= FirstAnimated) && (piObjectId <= LastAnimated));
    }
  }
}
