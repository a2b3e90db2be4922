/*
 * A diagnostic snapshot of one critter, held in plain public fields. FillRecord fills most of the
 * fields from the critter's record, its actor and an optional alarm, with the game clock and phase
 * passed in by the caller. Name, State, LookedAt, Distance, BodyY, TileFloor, the picture fields,
 * AttackKind, LastEvent and Trace are never written by FillRecord. Fields that FillRecord skips
 * keep whatever values they held before.
 */
namespace UWDataImport.UWData;

/// <summary>
/// Critter debug facts for viewer diagnostics. It stores extracted data, not live object references.
/// </summary>
public sealed class UWDebugCreature
{
    public string Name = string.Empty;
    public string State = string.Empty;
    public bool LookedAt;
    public float Distance;
    public bool HasRecord;
    public int Goal;
    public int GTarg;
    public int BackupGoal;
    public int Attitude;
    public int HitPoints;
    public int Index;
    public bool IsAlly;
    public bool IsPassive;
    public int NoiseRange;
    public int Kind;
    public bool HasAlarm;
    public int AlarmVictim;
    public int AlarmKind;
    public int AlarmTileX;
    public int AlarmTileY;
    public long AlarmAge;
    public bool AlarmFresh;
    public int AlarmManhattan;
    public int DueSlot;
    public int Phase;
    public int Interval;
    public int Animation;
    public int Frame;
    public int Speed;
    public int FineHeading;
    public int FacingEighth;
    public int FacingResidual;
    public bool Confirmed;
    public bool Heard;
    public bool Blocked;
    public bool HasPath;
    public bool Straight;
    public bool Stand;
    public bool Relentless;
    public int Charge;
    public int Pitch;
    public int DestinationX;
    public int DestinationY;
    public int DestinationHeight;
    public int TileX;
    public int TileY;
    public int FineX;
    public int FineY;
    public int ZPos;
    public int Shots;
    public bool HasStats;
    public int Vitality;
    public int Morale;
    public int Initiative;
    public int SightRange;
    public int DoorSkill;
    public bool IsCaster;
    public bool Collided;
    public int HitObjectIndex;
    public int HitObjectItemId;
    public bool HitClosedDoor;
    public float BodyY;
    public int TileFloor;
    public int PictureSlot;
    public int PictureFrame;
    public string AttackKind = string.Empty;
    public string Mover = string.Empty;
    public string LastEvent = string.Empty;
    /// <summary>
    /// The list reference is readonly, but its contents can still change; FillRecord neither clears
    /// nor appends to it.
    /// </summary>
    public readonly System.Collections.Generic.List<string> Trace = new System.Collections.Generic.List<string>();

    /// <summary>Copies one resident critter's persisted records into this debug snapshot.</summary>
    public void FillRecord(UWCritterRecord pORecord, UWCreatureActor pOActor,
        UWCritterAlarm pOAlarm, long piClock, int piPhase)
    {
        // If either argument is null, the method returns at once and leaves every other field at
        // its previous value rather than resetting it.
        HasRecord = pORecord != null && pOActor != null;
        if (!HasRecord) return;
        // Stats are read before the HasStats check, so IsPassive, NoiseRange and Kind are copied
        // even when HasStats turns out false.
        UWObjectClassProperties.Critter aStats = pOActor.Stats;
        Goal = pORecord.Goal;
        GTarg = pORecord.GTarg;
        BackupGoal = pORecord.BackupGoal;
        Attitude = pORecord.Attitude;
        HitPoints = pORecord.HitPoints;
        IsAlly = pORecord.IsAlly;
        IsPassive = aStats.IsPassive;
        NoiseRange = aStats.NoiseRange;
        Kind = aStats.GeneralType;
        // An alarm whose Index is 0 counts as no alarm. The alarm fields are then left as they
        // were, not cleared.
        HasAlarm = pOAlarm != null && pOAlarm.Index != 0;
        if (HasAlarm)
        {
            AlarmVictim = pOAlarm.Index;
            AlarmKind = pOAlarm.Kind;
            AlarmTileX = pOAlarm.TileX;
            AlarmTileY = pOAlarm.TileY;
            // Age is the elapsed clock since the alarm: clock 500 with alarm clock 420 gives 80.
            AlarmAge = piClock - pOAlarm.Clock;
            AlarmFresh = pOAlarm.IsFresh(piClock);
            // Tile distance without diagonals: a critter at (10,4) and an alarm at (7,6) give 3 +
            // 2 = 5.
            AlarmManhattan = System.Math.Abs(pORecord.TileX - pOAlarm.TileX)
                + System.Math.Abs(pORecord.TileY - pOAlarm.TileY);
        }
        DueSlot = pORecord.DueSlot;
        // The phase comes from the caller, not from the record.
        Phase = piPhase;
        Interval = pORecord.Interval;
        Animation = pORecord.Animation;
        Frame = pORecord.Frame;
        Speed = pORecord.Speed;
        FineHeading = pORecord.FineHeading;
        FacingEighth = pORecord.FacingEighth;
        FacingResidual = pORecord.FacingResidual;
        Confirmed = pORecord.TargetConfirmed;
        Heard = pORecord.HeardSomething;
        Blocked = pORecord.Blocked;
        HasPath = pORecord.HasPath;
        Straight = pORecord.StraightLineKnown;
        Stand = pORecord.MadeStand;
        Relentless = pORecord.Relentless;
        Charge = pORecord.ChargeIndex;
        Pitch = pORecord.Pitch;
        DestinationX = pORecord.DestinationX;
        DestinationY = pORecord.DestinationY;
        DestinationHeight = pORecord.DestinationHeight;
        TileX = pORecord.TileX;
        TileY = pORecord.TileY;
        FineX = pORecord.FineX;
        FineY = pORecord.FineY;
        ZPos = pORecord.ZPos;
        // The shot count lives on the actor, not in the persisted record.
        Shots = pOActor.ShotsFired;

        HasStats = pOActor.HasStats;
        if (HasStats)
        {
            Vitality = aStats.Vitality;
            Morale = aStats.Morale;
            Initiative = aStats.Initiative;
            SightRange = aStats.SightRange;
            DoorSkill = aStats.DoorSkill;
            // Flying takes precedence over swimming; a critter that is neither is reported as a
            // walker.
            Mover = pOActor.IsFlying ? "flier" : pOActor.IsSwimming ? "swimmer" : "walker";
            IsCaster = aStats.IsCaster;
        }

        // The last step's collision facts are copied whether or not stats are present.
        StepResult aStep = pOActor.LastStep;
        Collided = aStep.Collided;
        HitObjectIndex = aStep.HitObjectIndex;
        HitObjectItemId = aStep.HitObjectItemId;
        HitClosedDoor = aStep.HitClosedDoor;
    }
}
