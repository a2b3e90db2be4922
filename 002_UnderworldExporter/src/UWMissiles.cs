using System.Collections.Generic;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// The things in flight on the level: arrows and bolts, thrown things, spells' missiles, a
/// falling boulder, a satellite. Each flies as a mobile record with a body (UWMissile), is
/// steered where its kind steers itself (a homing dart, a satellite), and strikes what it meets:
/// a creature, the player, a door or a thing that breaks, or the level's walls and floors. Sits on
/// the level loader's object.
/// </summary>
public sealed class UWMissiles : MonoBehaviour, IUWMobileObjectHost
{
    /// <summary>World units a second one step of a missile's speed byte flies.</summary>
    public const float WorldPerSpeedByte = 16f;

    /// <summary>How many heading steps make a turn (a heading byte), and a pitch likewise.</summary>
    public const int StepsPerTurn = 256;

    /// <summary>The first free flight index: 0 and 1 are no one and the player.</summary>
    private const int FirstFlightIndex = 2;

    private readonly List<UWMissile> mOFlying = new List<UWMissile>();
    private int miNextIndex = FirstFlightIndex;
    private UWLevelLoader mOLoader;

    /// <summary>The loader's missiles, added on first use; null without a loader.</summary>
    public static UWMissiles Ensure(UWLevelLoader pOLoader)
    {
        if (pOLoader == null)
        {
            return null;
        }
        UWMissiles lOMissiles = pOLoader.GetComponent<UWMissiles>();
        if (lOMissiles == null)
        {
            lOMissiles = pOLoader.gameObject.AddComponent<UWMissiles>();
        }
        lOMissiles.mOLoader = pOLoader;
        return lOMissiles;
    }

    /// <summary>A direction as a heading byte (0 north, clockwise) and a pitch (steps of a turn, up positive).</summary>
    public static void AimFromDirection(Vector3 pODirection, int piSpeedByte, out int piHeading, out int piPitch)
    {
        Vector3 lODirection = pODirection.sqrMagnitude > 0f ? pODirection.normalized : Vector3.forward;
        piHeading = UWHeadings.DegreesToHeadingByte(Mathf.Atan2(lODirection.x, lODirection.z) * Mathf.Rad2Deg);
        float lfLevel = new Vector2(lODirection.x, lODirection.z).magnitude;
        piPitch = Mathf.RoundToInt(Mathf.Atan2(lODirection.y, lfLevel) * Mathf.Rad2Deg * StepsPerTurn / 360f);
    }

    /// <summary>The velocity a heading, a pitch and a speed byte fly with.</summary>
    public static Vector3 VelocityOf(int piHeading, int piPitch, int piSpeedByte)
    {
        float lfPitch = piPitch * 360f / StepsPerTurn * Mathf.Deg2Rad;
        Vector3 lOLevel = UWViewpoint.HeadingByteToDirection(piHeading);
        Vector3 lODirection = lOLevel * Mathf.Cos(lfPitch) + Vector3.up * Mathf.Sin(lfPitch);
        return lODirection * (Mathf.Max(1, piSpeedByte) * WorldPerSpeedByte);
    }

    /// <summary>A missile from the player's eye: the thing given, or a new one of that id.</summary>
    public UWMissile LaunchFromPlayer(UWObject pOThing, int piObjectId, int piHeading, int piPitch, int piSpeedByte,
        int piDamage, int piDamageType, int piImpactId, IUWMissileHost pIHost, int piQuality, int piSound)
    {
        Camera lOEye = UWViewpoint.Current;
        if (lOEye == null)
        {
            return null;
        }
        // The missile leaves a little ahead of the eye, so it starts clear of the player's body.
        Vector3 lOVelocity = VelocityOf(piHeading, piPitch, piSpeedByte);
        Vector3 lOStart = lOEye.transform.position + lOVelocity.normalized * UWUnits.EighthWorldSize * 2f;
        UWMissile lOMissile = fLaunch(pOThing, piObjectId, lOStart, lOVelocity, UWMissileHitRules.PlayerOwner, piDamage, piDamageType, piImpactId, piQuality);
        if (lOMissile != null)
        {
            lOMissile.Host = pIHost;
            if (piSound >= 0) UWAudioService.PlayEffect(piSound);
        }
        return lOMissile;
    }

    /// <summary>A missile from a spot of the level (a trap, a spell cast from afar), at a heading and pitch.</summary>
    public UWMissile LaunchFromSpot(int piObjectId, int piTileX, int piTileY, int piXPos, int piYPos, int piZPos, int piHeading,
        int piPitch, int piSpeedByte, int piDamage, int piDamageType, int piImpactId)
    {
        Vector3 lOStart = UWWorld.PointOf(new UWSpot(new UWTilePos(piTileX, piTileY), piXPos, piYPos, piZPos));
        return fLaunch(null, piObjectId, lOStart, VelocityOf(piHeading, piPitch, piSpeedByte), 0, piDamage, piDamageType, piImpactId, UWObjectFactory.Unset);
    }

    /// <summary>A creature's missile from its eye, the way it faces, at the player's height when no pitch is asked.</summary>
    public UWMissile LaunchFromCreature(UWCritter pOCritter, int piObjectId, int piPitch, int piDamage, int piDamageType, int piImpactId, int piSound)
    {
        if (pOCritter == null)
        {
            return null;
        }
        DataImport lOData = mOLoader != null ? mOLoader.UWDataImporter : null;
        int liSpeed = lOData != null && lOData.ObjectProperties != null ? lOData.ObjectProperties.GetRangedSpeed(piObjectId) : 8;
        Vector3 lOStart = pOCritter.EyePosition;
        int liHeading = pOCritter.FacingEighth << 5;
        int liPitch = piPitch;
        Camera lOEye = UWViewpoint.Current;
        if (lOEye != null)
        {
            // A creature shoots at the player: the way to the player's eye sets heading and pitch.
            AimFromDirection(lOEye.transform.position - lOStart, liSpeed, out liHeading, out int liAimPitch);
            liPitch = piPitch != 0 ? piPitch : liAimPitch;
        }
        UWMissile lOMissile = fLaunch(null, piObjectId, lOStart + VelocityOf(liHeading, liPitch, liSpeed).normalized * UWUnits.EighthWorldSize * 2f,
            VelocityOf(liHeading, liPitch, liSpeed), pOCritter.Index, piDamage, piDamageType, piImpactId, UWObjectFactory.Unset);
        if (lOMissile != null)
        {
            lOMissile.Launcher = pOCritter;
            UWAudioService.PlayEffectAt(piSound, lOStart, 0, null);
        }
        return lOMissile;
    }

    /// <summary>A boulder falling from the ceiling onto a tile; it lands as a boulder and hurts what it falls on.</summary>
    public UWMissile DropBoulder(int piObjectId, int piTileX, int piTileY)
    {
        UWObject lOBoulder = UWObjectFactory.Create(piObjectId, mOLoader != null ? mOLoader.UWDataImporter : null);
        return DropThing(lOBoulder, piTileX, piTileY);
    }

    /// <summary>A thing falling from near the ceiling onto a tile's middle; it lands there as it is.</summary>
    public UWMissile DropThing(UWObject pOThing, int piTileX, int piTileY)
    {
        if (pOThing == null)
        {
            return null;
        }
        Vector3 lOStart = new Vector3(UWUnits.TileCentreToWorldAxis(piTileX), UWUnits.ZPosToWorld(UWMotionCore.CeilingZ) - UWUnits.EighthWorldSize,
            UWUnits.TileCentreToWorldAxis(piTileY));
        UWMissile lOMissile = fLaunch(pOThing, pOThing.ID, lOStart, Vector3.zero, 0, UWMissile.FallingDamage, 0, -1, UWObjectFactory.Unset);
        if (lOMissile != null)
        {
            lOMissile.Falls = true;
            lOMissile.LandsAsItIs = true;
        }
        return lOMissile;
    }

    /// <summary>A satellite circling its owner (UWSatelliteRulesUw2), from a spot at a heading.</summary>
    public UWMissile LaunchSatellite(int piX8, int piY8, int piZ, int piHeading, int piSpeedByte, int piOwner, UWAttackUw2 pOAttack)
    {
        Vector3 lOStart = UWWorld.PointOf(UWSpot.FromEighths(piX8, piY8, piZ));
        UWMissile lOMissile = fLaunch(null, UWSatelliteRulesUw2.ItemId, lOStart, VelocityOf(piHeading, 0, piSpeedByte), piOwner,
            0, 0, -1, UWObjectFactory.Unset);
        if (lOMissile != null)
        {
            lOMissile.Record.Hp = 1;
        }
        return lOMissile;
    }

    /// <summary>A blow on a thing in flight: it falls apart when its hit points are gone.</summary>
    public void StrikeThing(int piFlightIndex, int piDamage, int piDamageType)
    {
        UWMissile lOMissile = mOFlying.Find(pO => pO != null && pO.Record.Index == piFlightIndex);
        if (lOMissile == null)
        {
            return;
        }
        lOMissile.Record.Hp -= piDamage;
        if (lOMissile.Record.Hp <= 0)
        {
            lOMissile.End(lOMissile.transform.position, false);
        }
    }

    private UWMissile fLaunch(UWObject pOThing, int piObjectId, Vector3 pOStart, Vector3 pOVelocity, int piOwner,
        int piDamage, int piDamageType, int piImpactId, int piQuality)
    {
        DataImport lOData = mOLoader != null ? mOLoader.UWDataImporter : null;
        UWLevel lOLevel = mOLoader != null ? mOLoader.CurrentLevel : null;
        UWObject lOThing = pOThing ?? UWObjectFactory.Create(piObjectId, lOData, UWObjectFactory.Unset, piQuality);
        UWTilePos lOTile = UWTileQueries.WorldToTile(pOStart.x, pOStart.z);
        UWTile lOStartTile = lOLevel != null ? lOLevel.GetTile(lOTile.X, lOTile.Y) : null;
        // No thing, no level, or a start inside a wall: there is no room to fire.
        if (lOThing == null || lOStartTile == null || lOStartTile.TileType == UWTile.TileTypeEnum.solid)
        {
            return null;
        }
        UWMobileRecord lORecord = new UWMobileRecord
        {
            Object = lOThing,
            Owner = piOwner,
            Hp = 1,
            Slot = miNextIndex++,
        };
        GameObject lOBody = new GameObject("Missile " + lOThing.ID);
        lOBody.transform.SetParent(transform, false);
        lOBody.transform.position = pOStart;
        UWMissile lOMissile = lOBody.AddComponent<UWMissile>();
        lOMissile.Init(this, mOLoader, lORecord, pOVelocity, piDamage, piDamageType, piImpactId);
        lOBody.AddComponent<UWEntityInfo>().ObjectData = lOThing;
        lOBody.AddComponent<UWProjectileFlight>().Record = lORecord;
        mOFlying.Add(lOMissile);
        return lOMissile;
    }

    /// <summary>A missile has ended (struck, landed, fallen apart).</summary>
    internal void Forget(UWMissile pOMissile)
    {
        mOFlying.Remove(pOMissile);
    }

    // ---- IUWMobileObjectHost ----

    public void ShowEffectAtObject(int piEffectId, UWMobileRecord pORecord, int piFrames)
    {
        if (mOLoader != null && pORecord != null)
        {
            mOLoader.SpawnEffectAt(piEffectId, UWWorld.PointOf(new UWSpot(new UWTilePos(pORecord.TileX, pORecord.TileY), pORecord.XPos, pORecord.YPos, pORecord.ZPos)),
                piFrames / (float)UWCritterClock.TicksPerSecond);
        }
    }

    public bool TryGetSourceSpot(int piIndex, out int piX8, out int piY8, out int piZ)
    {
        Vector3 lOAt;
        if (piIndex == UWMissileHitRules.PlayerOwner && UWScene.World != null && UWScene.World.Avatar.TryGetFeetPoint(out lOAt))
        {
        }
        else
        {
            UWCritter lOCritter = UWCritter.AtIndex(piIndex);
            if (lOCritter == null)
            {
                piX8 = piY8 = piZ = 0;
                return false;
            }
            lOAt = lOCritter.BodyPosition;
        }
        piX8 = UWTileQueries.WorldToEighths(lOAt.x);
        piY8 = UWTileQueries.WorldToEighths(lOAt.z);
        piZ = UWUnits.WorldToZPos(lOAt.y);
        return true;
    }
}
