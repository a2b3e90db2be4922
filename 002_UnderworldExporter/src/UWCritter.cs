/*
 * Puts one creature into the scene and keeps it in step with a UWCreatureActor, which Initialise
 * builds from the NPC record and stats. Most members forward to that actor, with fixed fallbacks
 * until it exists. The body position comes from the record's tile and fine coordinates. PlaceBody
 * starts a glide that Update interpolates, and ShowMotion can hold back a picture until the glide
 * ends. Static lists track enabled critters and map actor indices to them. A small ring buffer of
 * trace lines feeds FillDebug. Awake must run before Initialise, and the body methods need the
 * record that Initialise creates.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;
using UnderworldRevisited;

/// <summary>
/// Awake reads UWDamageable with GetComponent and uses it without a null check, so this attribute
/// is what keeps that reference present.
/// </summary>
[RequireComponent(typeof(UWDamageable))]
public class UWCritter : MonoBehaviour, ICreatureView, IUWAttackDefender
{
    private const int HostileAttitude = 0;

    /// <summary>
    /// State compares the record's goal with GoalAttack to split animation 44 into Pursuing or
    /// Wandering.
    /// </summary>
    public const int GoalAttack = 5;
    public const int GoalDistanceAttack = 9;

    private const int PlayerIndex = 1;

    /// <summary>
    /// EyePosition uses this height above the body only when the object has no Collider.
    /// </summary>
    private const float FallbackEyeHeight = 20f;

    /// <summary>
    /// fGetIntervalSeconds divides interval ticks by this rate to get a glide duration.
    /// </summary>
    public const float PitTicksPerSecond = 256f;

    /// <summary>
    /// ShowDrowning spawns this object id as the splash.
    /// </summary>
    private const int SplashEffectObjectId = 454;
    /// <summary>
    /// Sets the lifetime passed to SpawnEffectAt for hit and splash effects.
    /// </summary>
    public const float BlowEffectSeconds = 0.6f;

    /// <summary>
    /// Sets the size of the msTrace ring buffer; the array below is sized with a literal 8 that
    /// must match it.
    /// </summary>
    private const int TraceLength = 8;

    private UWDamageable mODamageable;
    private UWLevelLoader mOLevelLoader;
    private UWCreatureActor mOActor;
    /// <summary>
    /// mOBody is where the record says the body is, and the glide ends there; transform.position
    /// may lag behind it during a glide.
    /// </summary>
    private UnityEngine.Vector3 mOBody;
    private UnityEngine.Vector3 mOPictureFrom;
    /// <summary>
    /// Time.time when the current glide began; it is used with mfPictureSeconds.
    /// </summary>
    private float mfPictureStart;
    /// <summary>
    /// A value above zero means a glide is in progress; every snap sets it back to zero.
    /// </summary>
    private float mfPictureSeconds;
    /// <summary>
    /// Holds the next ring slot to overwrite, which is also the oldest entry once the ring has
    /// wrapped.
    /// </summary>
    private int miTraceNext;
    private int miShownFrame;
    private bool mbHeldMotion;
    /// <summary>
    /// The held animation and frame wait here while mbHeldMotion is set; fShowHeldMotion shows them
    /// when the glide ends.
    /// </summary>
    private int miHeldAnimation;
    private int miHeldFrame;

    /// <summary>
    /// miShownAnimation starts at -1 so the walk-hold test in ShowMotion fails until a picture has
    /// been shown.
    /// </summary>
    private readonly string[] msTrace = new string[8]; private string msLastEvent = ""; private int miShownAnimation = -1;

    /// <summary>
    /// Holds every enabled critter; OnEnable adds a critter and OnDisable or OnDestroy removes it.
    /// </summary>
    private static readonly List<UWCritter> msActive = new List<UWCritter>();
    /// <summary>
    /// Maps an actor index to the critter that currently claims it. Only indices above 1 are
    /// stored.
    /// </summary>
    private static readonly Dictionary<int, UWCritter> msByIndex = new Dictionary<int, UWCritter>();

    public enum StateEnum { Idle, Pursuing, Attacking, Ready, Wandering }

    public static IReadOnlyList<UWCritter> Active
    {
        get { return msActive; }
    }

    /// <summary>
    /// Returns null for index 1 or below and for indices that no enabled critter has registered.
    /// </summary>
    public static UWCritter AtIndex(int piIndex)
    {
        UWCritter lOCritter;
        if (piIndex <= 1 || !msByIndex.TryGetValue(piIndex, out lOCritter))
            return null;
        return lOCritter;
    }

    /// <summary>
    /// Index stays 0 until Initialise creates the actor, so the call from OnEnable may register
    /// nothing; Initialise therefore calls this again.
    /// </summary>
    private void fRegisterIndex()
    {
        if (Index > 1 && isActiveAndEnabled)
            msByIndex[Index] = this;
    }

    /// <summary>
    /// Removes the entry only if it still points at this instance, so a different critter that
    /// registered the same index afterwards keeps its entry.
    /// </summary>
    private void fUnregisterIndex()
    {
        UWCritter lOCritter;
        if (Index > 1 && msByIndex.TryGetValue(Index, out lOCritter) && lOCritter == this)
            msByIndex.Remove(Index);
    }

    public UWCreatureActor Actor
    {
        get { return mOActor; }
    }

    private UWCritterRecord mORecord
    {
        get { return mOActor != null ? mOActor.Record : null; }
    }

    public int Index
    {
        get { return mOActor != null ? mOActor.Index : 0; }
    }

    public UWDamageable Damageable
    {
        get { return mODamageable; }
    }

    /// <summary>
    /// Maps the stored animation to a coarse state. For example, animation 44 with goal 5 gives
    /// Pursuing, while 44 with goal 9 gives Wandering. Animation 0 gives Ready, and 1 to 3, 5 and
    /// 13 give Attacking. Any other value, a missing record or a dead creature gives Idle.
    /// </summary>
    public StateEnum State
    {
        get
        {
            if (mORecord == null || IsDead)
                return StateEnum.Idle;

            switch (mORecord.Animation)
            {
                case 44:
                    return mORecord.Goal != GoalAttack ? StateEnum.Wandering : StateEnum.Pursuing;
                case 7:
                    return StateEnum.Wandering;
                case 0:
                    return StateEnum.Ready;
                case 5:
                case 13:
                    return StateEnum.Attacking;
                default:
                    if (mORecord.Animation < 1 || mORecord.Animation > 3)
                        return StateEnum.Idle;
                    return StateEnum.Attacking;
            }
        }
    }

    public float FacingDegrees
    {
        get { return UWHeadings.EighthToDegrees(mORecord != null ? mORecord.FacingEighth : 0); }
    }

    public int FacingEighth
    {
        get { return mORecord != null ? mORecord.FacingEighth : 0; }
    }

    /// <summary>
    /// Returns false with animation -1 when there is no record yet.
    /// </summary>
    public bool TryGetStoredPicture(out int piAnimation, out int piFrame)
    {
        piAnimation = mORecord != null ? mORecord.Animation : -1;
        piFrame = mORecord != null ? mORecord.Frame : 0;
        return piAnimation >= 0;
    }

    public bool IsAggressive
    {
        get { return mOActor != null && mOActor.IsAggressive; }
    }

    public int Attitude
    {
        get { return mOActor != null ? mOActor.Attitude : 0; }
    }

    public int Goal
    {
        get { return mOActor != null ? mOActor.Goal : 0; }
    }

    public bool HasMoved
    {
        get { return mOActor != null && mOActor.HasMoved; }
    }

    public UnityEngine.Vector3 BodyPosition
    {
        get { return mOBody; }
    }

    public bool IsSwimming
    {
        get { return mOActor != null && mOActor.IsSwimming; }
    }

    /// <summary>
    /// Animation 5 gives Ranged and 13 gives Magic; everything else, including a missing record,
    /// gives Melee.
    /// </summary>
    public AttackKindEnum AttackKind
    {
        get
        {
            if (mORecord == null)
                return AttackKindEnum.Melee;
            if (mORecord.Animation == 5)
                return AttackKindEnum.Ranged;
            return mORecord.Animation == 13 ? AttackKindEnum.Magic : AttackKindEnum.Melee;
        }
    }

    public UWCritterBrain Brain
    {
        get { return mOActor != null ? mOActor.Brain : null; }
    }

    public int Anger()
    {
        return mOActor != null ? mOActor.Anger() : -1;
    }

    public bool IsAttitudeLocked
    {
        get { return mOActor != null && mOActor.IsAttitudeLocked; }
    }

    /// <summary>
    /// Builds the actor from the NPC, its stats, the creature list of the loader's world (or the
    /// scene world when there is no loader), this view and the damageable's health. It then
    /// registers the index and snaps the body with no glide.
    /// </summary>
    public void Initialise(UWNpc pONpc, UWObjectClassProperties.Critter pOStats,
                           bool pbHasStats, UWLevelLoader pOLevelLoader)
    {
        mOLevelLoader = pOLevelLoader;

        UWWorld lOWorld = pOLevelLoader != null ? UWWorld.Of(pOLevelLoader) : UWScene.World;
        mOActor = new UWDataImport.UWData.UWCreatureActor(pONpc, pOStats, pbHasStats,
            lOWorld != null ? lOWorld.Creatures : null, this, mODamageable != null ? mODamageable.Health : null,
            UWGameSession.Current);
        fRegisterIndex();

        // With no NPC the current transform position is kept as the body.
        UnityEngine.Vector3 lOBody = pONpc != null ? fBodyFromRecord() : transform.position;
        transform.position = lOBody;
        mOBody = lOBody;
        mOPictureFrom = lOBody;
        mfPictureSeconds = 0f;
        if (mODamageable != null)
        {
            UWCreatureActor lOActor = mOActor;
            // The delegate captures the local actor, so it keeps asking this actor even if mOActor
            // is replaced later.
            mODamageable.TakesBlowsRule = delegate { return lOActor.TakesBlows; };
        }
        UWCritterRecord lORecord = mOActor.Record;
        Trace("initialised: goal {0} gtarg {1} attitude {2} slot {3} interval {4} anim 0x{5:X2} facing {6} (+{7}) heading {8}",
            lORecord.Goal, lORecord.GTarg, lORecord.Attitude, lORecord.DueSlot, lORecord.Interval,
            lORecord.Animation, lORecord.FacingEighth, lORecord.FacingResidual, lORecord.FineHeading);
    }

    public void RefreshFromData()
    {
        if (mOActor != null) mOActor.RefreshFromData();
    }

    /// <summary>
    /// Subscribes before Initialise can run. Blows that arrive before the actor exists are dropped
    /// in fTakeBlow.
    /// </summary>
    private void Awake()
    {
        mODamageable = GetComponent<UWDamageable>();
        mODamageable.CreatureTakesBlow += fTakeBlow;
    }

    private void OnEnable()
    {
        if (!msActive.Contains(this))
            msActive.Add(this);
        fRegisterIndex();
    }

    private void OnDisable()
    {
        msActive.Remove(this);
        fUnregisterIndex();
    }

    private void OnDestroy()
    {
        msActive.Remove(this);
        fUnregisterIndex();
        if (mODamageable != null)
            mODamageable.CreatureTakesBlow -= fTakeBlow;
    }

    private void fTakeBlow(int piDamage, int piAttacker)
    {
        if (mOActor != null) mOActor.TakeBlow(piDamage, piAttacker);
    }

    /// <summary>
    /// When the record's position is within 0.01 units of the current body, it snaps. Otherwise it
    /// glides from the transform's current position, which may be partway through an earlier glide,
    /// to the new position over the interval's duration.
    /// </summary>
    public void PlaceBody(int piInterval)
    {
        UnityEngine.Vector3 arrival = fBodyFromRecord();
        if ((arrival - mOBody).sqrMagnitude < 0.0001f)
        {
            mOBody = arrival;
            transform.position = mOBody;
            mfPictureSeconds = 0f;
            return;
        }

        mOPictureFrom = transform.position;
        mfPictureStart = UnityEngine.Time.time;
        mfPictureSeconds = fGetIntervalSeconds(piInterval);
        mOBody = arrival;
    }

    /// <summary>
    /// Snaps to the record position, cancels any glide and releases a held picture.
    /// </summary>
    public void SetBodyNow()
    {
        mOBody = fBodyFromRecord();
        transform.position = mOBody;
        mfPictureSeconds = 0f;
        fShowHeldMotion();
    }

    /// <summary>
    /// Reads mORecord directly, so it needs an actor from Initialise. Swimmers are lifted by the
    /// configured offset.
    /// </summary>
    private UnityEngine.Vector3 fBodyFromRecord()
    {
        return new UnityEngine.Vector3(
            UWUnits.SubTileToWorldAxis(mORecord.TileX, mORecord.FineX),
            UWUnits.ZPosToWorld(mORecord.ZPos) + fGetSwimmerOffset(),
            UWUnits.SubTileToWorldAxis(mORecord.TileY, mORecord.FineY));
    }

    /// <summary>
    /// Treats intervals below 1 as 1. For example, interval 4 gives 4*16/256 = 0.25 s. When the
    /// player has speed, the glide takes twice as long, 0.5 s.
    /// </summary>
    private static float fGetIntervalSeconds(int piInterval)
    {
        float lfSeconds = UnityEngine.Mathf.Max(1, piInterval) * 16 / PitTicksPerSecond;
        return UWCritterDriver.PlayerHasSpeed ? lfSeconds * 2f : lfSeconds;
    }

    /// <summary>
    /// Measures the angle from +z toward +x and maps one turn to 65536 steps. For example, (1,0,0)
    /// gives 16384, (0,0,-1) gives 32768, and (-1,0,0) gives -16384 &amp; 65535 = 49152.
    /// </summary>
    public static int DirectionToHeading(UnityEngine.Vector3 pODirection)
    {
        return UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Atan2(pODirection.x, pODirection.z) / 6.2831855f * 65536f) & 65535;
    }

    private float fGetSwimmerOffset()
    {
        if (!IsSwimming)
            return 0f;

        UWSettings lOSettings = UWSettings.Instance;
        return lOSettings != null ? lOSettings.SwimmerHeightOffset : 0f;
    }

    public enum AttackKindEnum { Melee, Ranged, Magic }

    public int AttackIndex
    {
        get { return mOActor != null ? mOActor.AttackIndex : 0; }
    }

    /// <summary>
    /// While a glide runs and time is not frozen, moves the transform a fraction p of the way. At p
    /// &gt;= 1 it snaps to mOBody, ends the glide and shows any held picture.
    /// </summary>
    private void Update() { if (mfPictureSeconds > 0f && !UWCharacter.TimeIsFrozen) { float p = (Time.time - mfPictureStart) / mfPictureSeconds; if (p >= 1f) { transform.position = mOBody; mfPictureSeconds = 0f; fShowHeldMotion(); } else transform.position = UnityEngine.Vector3.Lerp(mOPictureFrom, mOBody, p); } }

    public void RunDueUpdates(UWCritterClock pOClock)
    {
        if (mOActor != null) mOActor.RunDueUpdates(pOClock);
    }

    /// <summary>
    /// While a glide runs and animation 44 is shown, a request for animation 32 or 0 is stored
    /// instead of shown. Frame 44 keeps cycling through 0 to 3 (after 3 comes 0), so the walk keeps
    /// animating until the body arrives.
    /// </summary>
    public void ShowMotion(UWCritterBrain.Motion pOMotion)
    {
        if (pOMotion.Culled) return;
        UWCritterAnimator lOAnimator = GetComponent<UWCritterAnimator>();
        if (lOAnimator == null) return;

        if (mfPictureSeconds > 0f && miShownAnimation == 44
            && (pOMotion.Animation == 32 ||
                pOMotion.Animation == 0))
        {
            mbHeldMotion = true; miHeldAnimation = pOMotion.Animation; miHeldFrame = pOMotion.Frame;
            miShownFrame = (miShownFrame + 1) & 3;
            lOAnimator.ShowMotion(44, miShownFrame);
            return;
        }

        mbHeldMotion = false;
        miShownAnimation = pOMotion.Animation; miShownFrame = pOMotion.Frame;
        lOAnimator.ShowMotion(pOMotion.Animation, pOMotion.Frame);
    }

    private void fShowHeldMotion()
    {
        if (!mbHeldMotion) return;
        mbHeldMotion = false;
        miShownAnimation = miHeldAnimation; miShownFrame = miHeldFrame;
        UWCritterAnimator lOAnimator = GetComponent<UWCritterAnimator>();
        if (lOAnimator != null)
            lOAnimator.ShowMotion(miHeldAnimation, miHeldFrame);
    }

    /// <summary>
    /// Uses the collider's vertical centre at the body's x and z, not at the transform, which may
    /// still be gliding.
    /// </summary>
    public Vector3 EyePosition
    {
        get
        {
            Collider lOCollider = GetComponent<Collider>();
            if (lOCollider == null) return mOBody + Vector3.up * FallbackEyeHeight;
            return new UnityEngine.Vector3(mOBody.x, lOCollider.bounds.center.y, mOBody.z);
        }
    }

    public UWDamageTarget DamageTarget
    {
        get { return UWWorld.TargetOf(this, mODamageable); }
    }

    public UWCreatureRef Ref
    {
        get { return UWWorld.RefOf(this); }
    }

    public void MarkDestroyed()
    {
        if (mODamageable != null) mODamageable.MarkDestroyed();
    }

    public void PlaySound(int piSound)
    {
        UWAudioService.PlayEffectAt(piSound, mOBody, 0, null);
    }

    public void PlayMissSound()
    {
        UWAudioService.PlayEffectAt(10, mOBody, 0, null);
    }

    /// <summary>
    /// On a hit, the sound comes from the combat rules for the player's last weapon kind, at the
    /// outcome's volume. Otherwise the outcome's blocked sound plays.
    /// </summary>
    public void PlayStruckSound(in UWAttackOutcome pOOutcome)
    {
        if (pOOutcome.Hit)
        {
            UWAudioService.PlayEffectAt(UWGameSession.Current.Game.Combat.OtherHitSound(UWAttackUw2.LastPlayerWeaponKind),
                mOBody, pOOutcome.HitVolume, null);
            return;
        }
        UWAudioService.PlayEffectAt(pOOutcome.BlockedSound, mOBody, 0, null);
    }

    /// <summary>
    /// Does nothing without a level loader, an actor, or stats. The effect rises above the body by
    /// GetHitEffectHeight.
    /// </summary>
    public void ShowHitEffect(int piPart, int piDamage, int piMissileZ)
    {
        if (mOLevelLoader == null || mOActor == null || !mOActor.HasStats)
            return;

        float lfHeight = GetHitEffectHeight(piPart, piMissileZ);
        mOLevelLoader.SpawnEffectAt(UWCritterCombat.GetHitEffectObjectId(mOActor.Stats),
            mOBody + Vector3.up * lfHeight, BlowEffectSeconds, 0f, 0);
    }

    /// <summary>
    /// For parts that map to effect part 4 or higher, uses the missile's height above the record's
    /// ZPos, doubled; for example, missile 30 over ZPos 20 gives 20. A missile height of 0 or less
    /// gives 0. Other parts give a share of the creature's height; for example, height 10 with hit
    /// z 4 gives 10*2*4/8 = 10.
    /// </summary>
    public float GetHitEffectHeight(int piPart, int piMissileZ = 0)
    {
        if (mOActor == null || !mOActor.HasStats)
            return 0f;

        int liWidth, liHeight;
        mOActor.GetOwnSize(out liWidth, out liHeight);
        int liEffectPart = UWCritterCombat.GetEffectPart(mOActor.Stats, piPart);
        if (liEffectPart >= 4)
        {
            if (piMissileZ <= 0)
                return 0f;
            return (piMissileZ - mORecord.ZPos) * 2f;
        }
        return liHeight * 2f * UWCritterCombat.GetHitZ(liEffectPart) / 8f;
    }

    public void ShowMissileHitEffect(int piPart, int piDamage, int piMissileZ)
    {
        ShowHitEffect(piPart, piDamage, piMissileZ);
    }

    public void ShowDrowning()
    {
        UWAudioService.PlayEffectAt(0, mOBody, 0, null);
        if (mOLevelLoader != null)
            mOLevelLoader.SpawnEffectAt(SplashEffectObjectId, mOBody, BlowEffectSeconds, 0f, 0);
    }

    /// <summary>
    /// Snaps the transform to the body and stops the glide. A UWCritterRemains component, if
    /// present, takes over; otherwise the GameObject is destroyed.
    /// </summary>
    public void CompleteDeath()
    {
        transform.position = mOBody;
        mfPictureSeconds = 0f;
        UWCritterRemains lORemains = GetComponent<UWCritterRemains>();
        if (lORemains != null) lORemains.CompleteDeath(); else Destroy(gameObject);
    }

    UWDefenderKind IUWAttackDefender.DefenderKind
    {
        get { return UWDefenderKind.Creature; }
    }

    /// <summary>
    /// Without an actor, the damageable's Defence is used, or 0 if there is none.
    /// </summary>
    int IUWAttackDefender.Defence
    {
        get
        {
            if (mOActor == null)
                return mODamageable != null ? mODamageable.Defence : 0;
            return ((IUWAttackDefender)mOActor).Defence;
        }
    }

    int IUWAttackDefender.ProtectionAt(int piPart)
    {
        return 0;
    }

    /// <summary>
    /// Without an actor, only a negative part returns the damageable's Armour; every part 0 or
    /// above gives 0.
    /// </summary>
    int IUWAttackDefender.ArmourAt(int piPart)
    {
        if (mOActor != null)
            return ((IUWAttackDefender)mOActor).ArmourAt(piPart);
        if (piPart >= 0 || mODamageable == null)
            return 0;
        return mODamageable.Armour;
    }

    bool IUWAttackDefender.IsArmourMetalAt(int piPart)
    {
        return false;
    }

    void IUWAttackDefender.OnCriticalHit(int piPart)
    {
    }

    public int PickPartHitBy(int piProbeBottom, int piProbeTop)
    {
        return mOActor != null ? mOActor.PickPartHitBy(piProbeBottom, piProbeTop) : 0;
    }

    public int GetArmourOfPart(int piPart)
    {
        return mOActor != null ? mOActor.GetArmourOfPart(piPart) : 0;
    }

    public int PickMissilePart(int piMissileZ, int piMissileTop)
    {
        return mOActor != null ? mOActor.PickMissilePart(piMissileZ, piMissileTop) : 0;
    }

    public UWTargetSpellRules.Result Confuse()
    {
        return mOActor != null ? mOActor.Confuse() : default(UWTargetSpellRules.Result);
    }

    public UWTargetSpellRules.Result Befriend()
    {
        return mOActor != null ? mOActor.Befriend() : default(UWTargetSpellRules.Result);
    }

    public UWTargetSpellRules.Result Paralyse()
    {
        return mOActor != null ? mOActor.Paralyse() : default(UWTargetSpellRules.Result);
    }

    public UWTargetSpellRules.Result Flee()
    {
        return mOActor != null ? mOActor.Flee() : default(UWTargetSpellRules.Result);
    }

    public bool IsTybal
    {
        get { return mOActor != null && mOActor.IsTybal; }
    }

    public UWCritterRecord Record
    {
        get { return mORecord; }
    }

    /// <summary>
    /// Without an actor, death is read from the damageable's destroyed flag.
    /// </summary>
    public bool IsDead
    {
        get
        {
            if (mOActor == null)
                return mODamageable != null && mODamageable.IsDestroyed;
            return mOActor.IsDead;
        }
    }

    public int TravelRange
    {
        get { return mOActor != null ? mOActor.TravelRange : 0; }
    }

    public bool IsAlly
    {
        get { return mOActor != null && mOActor.IsAlly; }
    }

    public int TableVitality
    {
        get { return mOActor != null ? mOActor.TableVitality : 0; }
    }

    public bool WearsWeaponOnCriticalFailure
    {
        get { return mOActor != null && mOActor.WearsWeaponOnCriticalFailure; }
    }

    /// <summary>
    /// Without an actor, the path is cleared so the caller never reads stale entries.
    /// </summary>
    public bool TryGetPathTo(UWTilePos pOTo, int piToHeight, List<UWTilePos> pOPath)
    {
        if (mOActor != null)
            return mOActor.TryGetPathTo(pOTo, piToHeight, pOPath);
        pOPath.Clear();
        return false;
    }

    public bool PlaceAtSpot(UWTilePos pOTile, int piSubX, int piSubY)
    {
        return mOActor != null && mOActor.PlaceAtSpot(pOTile, piSubX, piSubY);
    }

    public void FollowRecord()
    {
        if (mOActor != null) mOActor.FollowRecord();
    }

    public void WeakenByBrokenOrb()
    {
        if (mOActor != null) mOActor.WeakenByBrokenOrb();
    }

    public bool CanSeeTheftAt(int piX8, int piY8, int piZ)
    {
        return mOActor != null && mOActor.CanSeeTheftAt(piX8, piY8, piZ);
    }

    public void Push(int piHeading, int piSpeed, int piVz)
    {
        if (mOActor != null) mOActor.Push(piHeading, piSpeed, piVz);
    }

    public static void ResetAlarm()
    {
        UWScene.ResetCritterServices();
    }

    /// <summary>
    /// Records nothing unless the settings exist and CritterTrace is on. Formatting happens only
    /// when arguments are given, so braces in a bare message pass through. Each line is stamped
    /// with Time.time and overwrites the oldest slot once eight have been written.
    /// </summary>
    public void Trace(string psFormat, params object[] pOArguments)
    {
        UWSettings lOSettings = UWSettings.Instance;
        if (lOSettings == null || !lOSettings.CritterTrace)
            return;

        string lsLine = pOArguments == null || pOArguments.Length == 0 ? psFormat : string.Format(psFormat, pOArguments);
        msTrace[miTraceNext] = string.Format("{0:F1}s {1}", Time.time, lsLine);
        miTraceNext = (miTraceNext + 1) % TraceLength;
    }

    /// <summary>
    /// Keeps the last event even when tracing is off, and passes the finished text to Trace with no
    /// arguments so it is not formatted twice.
    /// </summary>
    public void Event(string psFormat, params object[] pOArguments)
    {
        msLastEvent = pOArguments == null || pOArguments.Length == 0 ? psFormat : string.Format(psFormat, pOArguments);
        Trace(msLastEvent);
    }

    /// <summary>
    /// Extra view fields are filled only when the view has a record. Trace lines are emitted oldest
    /// first, starting at miTraceNext; for example, after 10 traces the order is slots 2 to 7, then
    /// 0 and 1. Empty slots are skipped.
    /// </summary>
    public void FillDebug(UWDebugCreature pOView)
    {
        UWCritterClock lOClock = UWScene.CritterClock;
        pOView.FillRecord(mORecord, mOActor, UWScene.CritterAlarm,
            lOClock != null ? lOClock.Clock : 0L, lOClock != null ? lOClock.Phase : 0);
        if (pOView.HasRecord)
        {
            UWCritterAnimator lOAnimator = GetComponent<UWCritterAnimator>();
            UWTile lOTile = fGetTileAt(mOBody);
            pOView.Index = Index;
            pOView.BodyY = mOBody.y;
            pOView.TileFloor = lOTile != null ? lOTile.FloorHeight : -1;
            pOView.PictureSlot = lOAnimator == null ? -1 : lOAnimator.CurrentSlot;
            pOView.PictureFrame = lOAnimator == null ? -1 : lOAnimator.CurrentFrameInSegment;
            pOView.LastEvent = msLastEvent;
        }
        for (int i = 0; i < TraceLength; i++)
        {
            string lsLine = msTrace[(miTraceNext + i) % TraceLength];
            if (!string.IsNullOrEmpty(lsLine))
                pOView.Trace.Add(lsLine);
        }
    }

    /// <summary>
    /// Returns null when no level or tile data is loaded; FillDebug then reports a floor of -1.
    /// </summary>
    private UWTile fGetTileAt(UnityEngine.Vector3 pOWorldPosition)
    {
        UWTilePos lOTilePos = UWTileQueries.WorldToTile(pOWorldPosition.x, pOWorldPosition.z);
        if (mOLevelLoader == null || mOLevelLoader.CurrentLevel == null || mOLevelLoader.CurrentLevel.TileData == null)
            return null;
        return mOLevelLoader.CurrentLevel.GetTile(lOTilePos.X, lOTilePos.Y);
    }
}
