using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// One thing in flight: it moves by its velocity (and falls, when it falls), keeps its mobile
/// record on the tile and place it has reached, and ends on what it strikes - hurting it, showing
/// its impact, and lying down where it is a thing that lies (a thrown item, an arrow, a boulder).
/// </summary>
public sealed class UWMissile : MonoBehaviour
{
    /// <summary>World units a second a falling thing gains each second.</summary>
    public const float Gravity = 256f;

    /// <summary>The longest a thing flies before it falls where it is.</summary>
    public const float LongestFlight = 10f;

    /// <summary>What a falling thing does to what it lands on.</summary>
    public const int FallingDamage = 8;

    /// <summary>How long the impact shows.</summary>
    public const float ImpactSeconds = 0.6f;

    private UWMissiles mOMissiles;
    private UWLevelLoader mOLoader;
    private Vector3 mOVelocity;
    private int miDamage;
    private int miDamageType;
    private int miImpactId;
    private float mfFlown;
    private bool mbEnded;
    // The place kept exactly; the body is shown at the record's eighths (UWProjectileFlight).
    private Vector3 mOPosition;

    public UWMobileRecord Record { get; private set; }

    /// <summary>The player's interaction (or the second game's attack) when the player shot it.</summary>
    public IUWMissileHost Host;

    /// <summary>The creature that shot it, which it never strikes.</summary>
    public UWCritter Launcher;

    /// <summary>Falls as it flies.</summary>
    public bool Falls;

    /// <summary>Lands as the thing it is, wherever it ends.</summary>
    public bool LandsAsItIs;

    internal void Init(UWMissiles pOMissiles, UWLevelLoader pOLoader, UWMobileRecord pORecord, Vector3 pOVelocity, int piDamage, int piDamageType, int piImpactId)
    {
        mOMissiles = pOMissiles;
        mOLoader = pOLoader;
        Record = pORecord;
        mOVelocity = pOVelocity;
        miDamage = piDamage;
        miDamageType = piDamageType;
        miImpactId = piImpactId;
        // A thrown thing and an arrow come to lie where they end; a spell's missile does not.
        UWObject lOThing = pORecord.Object;
        LandsAsItIs = lOThing != null && lOThing.ID < UWObjectIds.SpellObject;
        mOPosition = transform.position;
        Falls = LandsAsItIs && (lOThing.ID < UWMissileHitRules.FirstMissileObjectId || lOThing.ID > UWMissileHitRules.LastMissileObjectId);
        fFollow();
    }

    private void Update()
    {
        if (mbEnded || UWGameClock.IsHeld)
        {
            return;
        }
        if (Record.Object != null && Record.Object.ID == UWHomingDartRules.ItemId)
        {
            UWHomingDartRules.Steer(Record, UWMotionHost.Ensure(mOLoader), mOMissiles);
            mOVelocity = UWViewpoint.HeadingByteToDirection(Record.HeadingByte) * mOVelocity.magnitude;
        }
        else if (Record.Object != null && Record.Object.ID == UWSatelliteRulesUw2.ItemId)
        {
            UWSatelliteRulesUw2.Steer(Record, UWMotionHost.Ensure(mOLoader), mOMissiles);
            mOVelocity = UWViewpoint.HeadingByteToDirection(Record.HeadingByte) * mOVelocity.magnitude;
            if (Record.Hp <= 0)
            {
                End(mOPosition, false);
                return;
            }
        }
        if (Falls)
        {
            mOVelocity += Vector3.down * Gravity * Time.deltaTime;
        }
        Vector3 lOFrom = mOPosition;
        Vector3 lOTo = lOFrom + mOVelocity * Time.deltaTime;
        mfFlown += Time.deltaTime;
        if (fStrike(lOFrom, lOTo) || mbEnded)
        {
            return;
        }
        mOPosition = lOTo;
        transform.position = lOTo;
        fFollow();
        if (mfFlown > LongestFlight)
        {
            End(lOTo, false);
        }
    }

    /// <summary>The record follows the body: its tile, its eighths, its height and heading.</summary>
    private void fFollow()
    {
        Vector3 lOAt = mOPosition;
        UWTilePos lOTile = UWTileQueries.WorldToTile(lOAt.x, lOAt.z);
        Record.TileX = lOTile.X;
        Record.TileY = lOTile.Y;
        Record.XPos = UWTileQueries.WorldToEighthFloor(lOAt.x);
        Record.YPos = UWTileQueries.WorldToEighthFloor(lOAt.z);
        Record.ZPos = UWUnits.WorldToZPos(lOAt.y);
        if (mOVelocity.x != 0f || mOVelocity.z != 0f)
        {
            Record.HeadingByte = UWHeadings.DegreesToHeadingByte(Mathf.Atan2(mOVelocity.x, mOVelocity.z) * Mathf.Rad2Deg);
        }
    }

    /// <summary>What the way from one place to the next meets, struck; true when the flight ended.</summary>
    private bool fStrike(Vector3 pOFrom, Vector3 pOTo)
    {
        Vector3 lOWay = pOTo - pOFrom;
        float lfLength = lOWay.magnitude;
        if (lfLength <= 0f)
        {
            return false;
        }
        RaycastHit[] laHits = Physics.RaycastAll(new Ray(pOFrom, lOWay / lfLength), lfLength);
        System.Array.Sort(laHits, (lOA, lOB) => lOA.distance.CompareTo(lOB.distance));
        foreach (RaycastHit lOHit in laHits)
        {
            Collider lOCollider = lOHit.collider;
            if (lOCollider == null || lOCollider.transform.IsChildOf(transform))
            {
                continue;
            }
            bool lbPlayer = lOCollider is CharacterController || lOCollider.GetComponentInParent<UWPlayerMovement>() != null;
            if (lbPlayer)
            {
                if (UWMissileHitRules.IsPlayersOwn(Record.Owner)) continue;
                fHitPlayer(lOHit.point);
                return true;
            }
            UWCritter lOCritter = lOCollider.GetComponentInParent<UWCritter>();
            if (lOCritter != null && lOCritter == Launcher)
            {
                continue;
            }
            UWEntityInfo lOInfo = lOCollider.GetComponentInParent<UWEntityInfo>();
            // Things lying about and effects are flown over.
            if (lOCollider.isTrigger && lOCritter == null)
            {
                continue;
            }
            UWDamageable lOBody = lOCollider.GetComponentInParent<UWDamageable>();
            if (lOCritter != null || (lOBody != null && lOBody.TakesBlows))
            {
                fHitBody(lOCritter, lOBody, lOInfo, lOHit.point);
            }
            End(lOHit.point - lOWay / lfLength * UWUnits.EighthWorldSize * 0.5f, true);
            return true;
        }
        // A wall's tile or beyond the floor or the ceiling ends it too.
        UWLevel lOLevel = mOLoader != null ? mOLoader.CurrentLevel : null;
        UWTilePos lOTile = UWTileQueries.WorldToTile(pOTo.x, pOTo.z);
        UWTile lOTileTo = lOLevel != null ? lOLevel.GetTile(lOTile.X, lOTile.Y) : null;
        if (lOTileTo == null || !UWTileQueries.IsSubTileInOpenHalf(lOTileTo.TileType, UWTileQueries.WorldToEighthFloor(pOTo.x), UWTileQueries.WorldToEighthFloor(pOTo.z)))
        {
            End(pOFrom, true);
            return true;
        }
        float lfFloor = UWTileQueries.FloorHeightAt(lOTileTo, pOTo.x, pOTo.z, lOTile.X, lOTile.Y);
        if (pOTo.y <= lfFloor || pOTo.y >= UWUnits.ZPosToWorld(UWMotionCore.CeilingZ))
        {
            End(new Vector3(pOTo.x, Mathf.Max(lfFloor, Mathf.Min(pOTo.y, UWUnits.ZPosToWorld(UWMotionCore.CeilingZ) - 1f)), pOTo.z), true);
            return true;
        }
        return false;
    }

    private void fHitPlayer(Vector3 pOAt)
    {
        UWWorld lOWorld = UWWorld.Of(mOLoader);
        if (lOWorld != null && miDamage > 0)
        {
            UWDamageRequest lORequest = UWDamageRequest.Missile(miDamage, miDamageType, -1, Record.Owner);
            lOWorld.Damage(UWDamageTarget.ThePlayer, UWBlow.ToPlayer(in lORequest, UWMissileHitRules.AttackerOf(Record.Owner)));
        }
        End(pOAt, true);
    }

    private void fHitBody(UWCritter pOCritter, UWDamageable pOBody, UWEntityInfo pOInfo, Vector3 pOAt)
    {
        UWWorld lOWorld = UWWorld.Of(mOLoader);
        if (lOWorld == null || miDamage <= 0)
        {
            return;
        }
        UWDamageTarget lOTarget = pOCritter != null ? UWWorld.TargetOf(pOCritter, pOBody) : UWWorld.TargetOf(pOBody);
        lOWorld.Damage(lOTarget, UWBlow.Missile(miDamage, miDamageType, UWMissileHitRules.AttackerOf(Record.Owner)));
        if (Host != null)
        {
            Host.ReportSpellHit(pOInfo, pOBody, pOAt);
        }
    }

    /// <summary>The flight ends at a place: its impact shows, and a thing that lies comes to lie there.</summary>
    public void End(Vector3 pOAt, bool pbStruck)
    {
        if (mbEnded)
        {
            return;
        }
        mbEnded = true;
        mOMissiles.Forget(this);
        if (pbStruck && miImpactId > 0 && mOLoader != null)
        {
            mOLoader.SpawnEffectAt(miImpactId, pOAt, ImpactSeconds);
        }
        if (LandsAsItIs && Record.Object != null && mOLoader != null)
        {
            mOLoader.SpawnDroppedObject(Record.Object, new Vector3(pOAt.x, 0f, pOAt.z));
        }
        Destroy(gameObject);
    }
}
