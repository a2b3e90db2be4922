using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The ground under the player's feet, polled each frame: whether they swim or stand on lava,
/// the swim counter that sinks a poor swimmer (UWPlayerTerrainRules), the lava's burns, and how
/// far the player sees at the current light.
/// </summary>
public sealed class UWPlayerTerrain : MonoBehaviour
{
    // The sight band without a shade table, in tiles.
    public const int DefaultViewingDistance = 16;

    // Carried tenths of a stone per point of load in the swim check.
    public const int LoadDivisor = 12;

    // The motion ability that walks on water.
    private const int WaterWalkBit = 8;
    private const int DragonSkinBootsId = 47;

    private readonly UWPlayerTerrainRules mORules = new UWPlayerTerrainRules();
    private UWPlayerFile mOFile;

    public bool IsSwimming { get; private set; }

    public bool IsOnLava { get; private set; }

    public int SwimCounter => mORules.SwimCounter;

    /// <summary>Tiles ahead the player sees: the shade table's distance at the current light.</summary>
    public int ViewingDistance
    {
        get
        {
            UWLevelLoader lOLoader = UWScene.LevelLoader;
            DataImport lOData = lOLoader != null ? lOLoader.UWDataImporter : null;
            UWShades.Entry lOShade = default;
            if (UWScene.Lighting != null && lOData != null && lOData.Shades != null
                && lOData.Shades.TryGet(UWScene.Lighting.GameLightLevel, ref lOShade))
            {
                return lOShade.ViewingDistance;
            }
            return DefaultViewingDistance;
        }
    }

    private void Update()
    {
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWLevel lOLevel = lOLoader != null ? lOLoader.CurrentLevel : null;
        UWWorld lOWorld = UWWorld.Of(lOLoader);
        if (lOLevel == null || lOWorld == null || lOWorld.Avatar == null)
        {
            return;
        }
        fFollowSaveCounter();
        UWSpot lOFeet = lOWorld.Avatar.FeetSpot;
        UWTile lOTile = lOLevel.GetTile(lOFeet.Tile.X, lOFeet.Tile.Y);
        int liClass = UWReachMeasure.TerrainClassAt(lOLoader.UWDataImporter != null ? lOLoader.UWDataImporter.Terrain : null, lOTile);
        // Only feet on the floor are in what covers it.
        bool lbOnFloor = lOTile != null && lOFeet.ZPos <= (lOTile.FloorHeight >> 1) + 1;
        UWPlayerMovement lOMovement = UWScene.PlayerMovement;
        bool lbWaterWalk = lOMovement != null && (lOMovement.MagicalMotionAbilities & WaterWalkBit) != 0;
        IsSwimming = lbOnFloor && liClass == UWReachRules.WaterClass && !lbWaterWalk;
        IsOnLava = lbOnFloor && liClass == UWReachRules.LavaClass;
        mORules.UpdateSwimming(IsSwimming);
        fStoreCounter();

        UWRulesVitals.LavaRules lOLava = UWRules.Current.Vitals.Lava;
        int liHits = mORules.TickLava(UWPlayerTerrainRules.SecondsToTicks(Time.deltaTime), IsOnLava,
            fWearsDragonSkinBoots(lOWorld), lOLava.RollTicks, 1.0 / lOLava.ChanceInN);
        for (int liHit = 0; liHit < liHits; liHit++)
        {
            UWDamageRequest lORequest = UWDamageRequest.Lava(lOLava.Damage);
            lOWorld.Damage(UWDamageTarget.ThePlayer, UWBlow.ToPlayer(in lORequest));
        }
    }

    /// <summary>
    /// The swim check of the player tick: a poor swimmer with a load sinks further, and one sunk
    /// deep enough takes drowning damage.
    /// </summary>
    public void RunSwimCheck()
    {
        UWWorld lOWorld = UWWorld.Of(UWScene.LevelLoader);
        UWPlayerVitals lOVitals = UWPlayerAvatar.CurrentVitals;
        if (!IsSwimming || lOWorld == null || lOVitals == null)
        {
            return;
        }
        int liDamage = mORules.SwimCheck(lOVitals.GetSkill(UWPlayerData.Skill.Swimming), fLoad(lOWorld));
        fStoreCounter();
        if (liDamage > 0)
        {
            UWDamageRequest lORequest = UWDamageRequest.Drowning(liDamage);
            lOWorld.Damage(UWDamageTarget.ThePlayer, UWBlow.ToPlayer(in lORequest));
        }
    }

    // The second game keeps the counter in its player record: taken when a file comes in.
    private void fFollowSaveCounter()
    {
        UWPlayerFile lOFile = UWGameSession.Current.PlayerFileUw2;
        if (lOFile != mOFile)
        {
            mOFile = lOFile;
            if (lOFile != null)
            {
                mORules.LoadSwimCounter(UWPlayerRecordUw2.SwimCount(lOFile));
            }
        }
    }

    private void fStoreCounter()
    {
        if (mOFile != null)
        {
            UWPlayerRecordUw2.SetSwimCount(mOFile, mORules.SwimCounter);
        }
    }

    private static int fLoad(UWWorld pOWorld)
    {
        UWInventoryModel lOInventory = pOWorld.Avatar.Inventory;
        DataImport lOData = pOWorld.Data;
        return lOInventory != null && lOData != null && lOData.CommonObjectProperties != null
            ? lOInventory.GetCarriedTenthStones(lOData.CommonObjectProperties) / LoadDivisor : 0;
    }

    private static bool fWearsDragonSkinBoots(UWWorld pOWorld)
    {
        UWInventoryModel lOInventory = pOWorld.Avatar.Inventory;
        UWObject lOBoots = lOInventory != null ? lOInventory.GetEquipped(UWArmorItemMap.BodySlot.Boots) : null;
        return lOBoots != null && lOBoots.ID == DragonSkinBootsId;
    }
}
