using UWDataImport.UWData;
using UnityEngine;

/// <summary>
/// Melee attack context implementation. Maps the data-pure ICreatureWorld
/// seam onto the scene: level loader, attack/defence, door bash, sound.
/// </summary>
public sealed class UWCreatureWorld : UWDataImport.UWData.ICreatureWorld {
  public UWCreatureWorld ( UWWorld pOWorld ) { mOWorld = pOWorld; }

  public UWDataImport.UWData.IUWWorld World => mOWorld;

  UWLevelLoader fLoader
    => mOWorld != null ? mOWorld.Loader : null;

  // ---- motion seam --------------------------------------------------------

  UWMotionHost fMotionHost ( ) {
    UWLevelLoader lOLoad = fLoader;
    // Resolved on each access; every motion getter returns null while no level loader exists.
    return lOLoad != null ? UWMotionHost.Ensure(lOLoad) : null;
  }

  public UWDataImport.UWData.UWCreatureMotion Motion {
    get {
      UWMotionHost lOHost = fMotionHost();
      return lOHost != null ? lOHost.CreatureMotion : null;
    }
  }

  public UWDataImport.UWData.UWTileRoute Route {
    get {
      UWMotionHost lOHost = fMotionHost();
      return lOHost != null ? lOHost.TileRoute : null;
    }
  }

  public UWDataImport.UWData.UWTileTraverse Traverse {
    get {
      UWMotionHost lOHost = fMotionHost();
      return lOHost != null ? lOHost.TileTraverse : null;
    }
  }

  public bool TryGetStaticObject(
      int piIndex, out UWDataImport.UWData.UWObject pOObject ) {
    pOObject = null;
    // A non-static index returns false with a null object; a static index returns true even when
    // nothing is stored.
    if ( !UWMotionHost.IsStaticIndex(piIndex) )
      return false;
    UWMotionHost lOHost = fMotionHost();
    pOObject = lOHost != null ? lOHost.StaticObjectAt(piIndex) : null;
    return true; // a static index resolves even if the slot is empty
  }

  public void MoveObjectData( UWDataImport.UWData.UWNpc pONpc
      , int piTileX, int piTileY ) {
    UWLevelLoader lOLoader = fLoader;
    if ( lOLoader != null && pONpc != null )
      lOLoader.MoveObjectData(pONpc, piTileX, piTileY);
  }

  public UWDataImport.UWData.UWCreatureActor ActorOf(
      UWDataImport.UWData.UWObject pOObject ) {
    UWLevelLoader lOLoader = fLoader;
    if ( lOLoader == null
        || !lOLoader.TryGetEntity(pOObject, out UWEntityInfo lOInfo)
        || lOInfo == null )
      return null;
    UWCritter lOCritter = lOInfo.GetComponentInParent<UWCritter>();
    return lOCritter != null ? lOCritter.Actor : null;
  }

  public bool HasPlayer
    => fCharacter != null || fPlayerUw2 != null;

  /// <summary>
  /// In the second game this is always null, so every player read goes through fPlayerUw2.
  /// </summary>
  static UWCharacter fCharacter
    => UWGameRun.IsSecondGame ? null : UWScene.Character;
  static UWVitalsUw2 fPlayerUw2
    => UWVitalsUw2.Current != null && UWVitalsUw2.Current.Vitals != null
        ? UWVitalsUw2.Current : null;

  static Transform fPlayerTransform {
    get {
      if ( fCharacter != null ) return fCharacter.transform;
      return fPlayerUw2 != null ? fPlayerUw2.EyeTransform : null;
    }
  }

  public CritterTarget SnapshotPlayer ( ) {
    var lOTarget = new CritterTarget();
    UWCharacter lOCharacter = fCharacter;
    Transform lOPlayer = fPlayerTransform;
    if ( lOPlayer == null )
      return lOTarget;
    // Reaching here with no first-game character means the transform came from fPlayerUw2, so it
    // is non-null.
    UWPlayerVitals lOVitals = lOCharacter != null
        ? lOCharacter.Vitals : fPlayerUw2.Vitals;

    Vector3 lOWorld = lOPlayer.position;
    UWTilePos lOTile = UWTileQueries.WorldToTile(lOWorld.x, lOWorld.z);
    lOTarget.Exists = true;
    lOTarget.Index = 1;
    lOTarget.IsPlayer = true;
    lOTarget.IsCreature = true;
    lOTarget.ItemId = 127;
    lOTarget.X = UWTileQueries.WorldToEighths(lOWorld.x);
    lOTarget.Y = UWTileQueries.WorldToEighths(lOWorld.z);
    // Clamped to the 0-127 height range.
    lOTarget.ZPos = Mathf.Clamp(lOCharacter != null
        ? lOCharacter.GetFeetZPos() : fPlayerUw2.FeetZPos, 0, 127);
    lOTarget.TileX = lOTile.X;
    lOTarget.TileY = lOTile.Y;
    lOTarget.ObjectHeight = lOCharacter != null
        ? lOCharacter.GetBodyHeightZ() : fPlayerUw2.BodyHeightZ;
    // Shifting right by 5 turns a 0-255 heading into 0-7 eighths; 200 gives 6.
    lOTarget.FacingEighth = UWPlayerThrow.GetPlayerHeading(lOPlayer) >> 5;
    lOTarget.Loudness = lOVitals.Quietness;
    lOTarget.Visibility = lOVitals.Visibility;
    lOTarget.HitPoints = lOVitals.CurrentHP;
    lOTarget.Goal = 0;
    lOTarget.IsAlly = false;
    lOTarget.Kind = 0;
    // Only a displayed hand weapon makes the player a defensive attack target.
    Interaction lOInteraction = UWScene.Interaction;
    lOTarget.WeaponDrawn = UWGameRun.IsSecondGame
        ? UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.Fight
        : lOInteraction != null && lOInteraction.IsCombatModeActive;
    return lOTarget;
  }

  public UWTilePos ViewTile {
    get {
      // Remote viewing uses the spectator camera's position.
      UWRemoteCamera lORemote = UWRemoteCamera.Current;
      if ( lORemote != null && lORemote.IsActive
          && lORemote.ViewCamera != null ) {
        Vector3 lOCamera = lORemote.ViewCamera.transform.position;
        return UWTileQueries.WorldToTile(lOCamera.x, lOCamera.z);
      }

      Transform lOPlayer = fPlayerTransform;
      // With no player, a fixed far-negative tile is returned instead of null.
      if ( lOPlayer == null ) return new UWTilePos(-100, -100);
      Vector3 lO = lOPlayer.position;
      return UWTileQueries.WorldToTile(lO.x, lO.z);
    }
  }

  public bool TryGetPlayerAsDefender ( out IUWAttackDefender pIDefender
      , out int piFeetZ, out int piBodyHeightZ ) {
    UWCharacter lOCharacter = fCharacter;
    pIDefender = null;
    piFeetZ = 0;
    piBodyHeightZ = 0;
    if ( lOCharacter == null ) {
      if ( fPlayerUw2 == null )
        return false;
      pIDefender = fPlayerUw2.Combatant;
      piFeetZ = fPlayerUw2.FeetZPos;
      piBodyHeightZ = fPlayerUw2.BodyHeightZ;
      return true;
    }
    // Refreshed before the combatant and heights are read; the second game's path does no refresh.
    lOCharacter.RefreshStatus();
    pIDefender = lOCharacter.Combatant;
    piFeetZ = lOCharacter.GetFeetZPos();
    piBodyHeightZ = lOCharacter.GetBodyHeightZ();
    return true;
  }

  /// <summary>What a blow reaching an object's world body hits.</summary>
  static UWMeleeContact fObjectContact ( UWDamageable pOBody
      , Vector3 pOAt )
    => UWMeleeContact.OfObject(UWWorld.TargetOf(pOBody),
        pOBody != null && pOBody.TakesBlows,
        pOBody != null ? pOBody.name : null, new ObjectPlace(pOBody, pOAt));

  public UWMeleeContact FindMeleeDefender
      ( UWDataImport.UWData.UWCreatureActor pOAttacker ) {
    // An attacker without a UWCritter view can never reach anything.
    var lOCritter = pOAttacker?.View as UWCritter;
    if ( lOCritter == null )
      return UWMeleeContact.Nothing;
    Vector3 lOStart = lOCritter.BodyPosition;

    bool lbScanned = fScanForDefender(lOCritter, pOAttacker
        , out RaycastHit lOHit, out UWCritter lODefender
        , out bool lbPlayer);
    // Stays float.MaxValue when the scan found nothing, so a door in reach still gets chosen.
    float lfScanDist = float.MaxValue;
    if ( lbScanned ) {
      Transform lOPlayer = fPlayerTransform;
      Vector3 lODefPos = lbPlayer && lOPlayer != null
          ? lOPlayer.position
          : (lODefender != null ? lODefender.BodyPosition : lOHit.point);
      lfScanDist = fFlatDistance(lOStart, lODefPos);
    }

    // A door within arm's reach that is closer than anything the scan
    // found beats it: swinging at it bashes the door itself.
    if ( fTryDoorInReach(pOAttacker, lOStart, lfScanDist, out UWDoor lODoor) )
      return fObjectContact(lODoor.Damageable, lODoor.Centre);

    if ( !lbScanned )
      return UWMeleeContact.Nothing;
    if ( lbPlayer )
      return UWMeleeContact.Player();
    if ( lODefender != null )
      return UWMeleeContact.OfCreature(lODefender.Actor);

    // World block (or level geometry): a take-blows body on it is an
    // object, anything else is "the world".
    UWDamageable lOWorldBody = lOHit.collider != null
        ? lOHit.collider.GetComponentInParent<UWDamageable>() : null;
    UWEntityInfo lOInfo = lOHit.collider != null
        ? lOHit.collider.GetComponentInParent<UWEntityInfo>() : null;
    // Falls back to the PartOf owner when the struck collider has no damageable of its own.
    if ( lOWorldBody == null && lOInfo != null
        && lOInfo.PartOf != null )
      lOWorldBody = lOInfo.PartOf.GetComponent<UWDamageable>();
    // A damageable under a critter is not treated as an object here. It falls through to a world
    // contact.
    if ( lOWorldBody != null && lOWorldBody.TakesBlows
        && lOWorldBody.GetComponentInParent<UWCritter>() == null )
      return fObjectContact(lOWorldBody, lOHit.point);
    // Carries the RaycastHit as the place; ShowBlowOnWorld returns without effect for any other
    // place type.
    return UWMeleeContact.OfWorld(lOHit.point.ToString(), lOHit);
  }

  /// <summary>
  /// Picks the best level door within arm's reach of the attacker: in
  /// front, close to the swing axis, and more reachable than any possible
  /// target found along the swing (a creature or block still beats a wall
  /// just beyond the reach).
  /// </summary>
  bool fTryDoorInReach ( UWDataImport.UWData.UWCreatureActor pOAttacker
      , Vector3 pOBody, float pfLimit, out UWDoor pODoor ) {
    UWLevelLoader lOLoader = fLoader;
    Vector3 lODir = UWViewpoint.HeadingByteToDirection(
        pOAttacker.Record.FullFacing);
    const float lfMaxAhead = 40f;
    const float lfMaxLateral = 48f;
    UWDoor lOBest = null;
    // Starting at the scan distance means a door wins only when strictly closer than the scanned
    // target. When the scan found nothing this is float.MaxValue, so any door passing the reach
    // tests qualifies.
    float lfBest = pfLimit;
    foreach ( UWDoor lOD in UWDoor.All ) {
      // Doors whose floor is more than 64 units above or below the attacker's body are on another
      // level and never count.
      if ( lOD == null || lOLoader == null
          || Mathf.Abs(lOLoader.GetFloorHeightAt(lOD.Centre)
          - pOBody.y) > 64f ) {
        continue;
      }
      // Flattened to match fFlatDistance, so door and scan distances compare on the same plane.
      Vector3 lOOffset = lOD.Centre - pOBody;
      lOOffset.y = 0f;
      // The along-blow distance is clamped to the 40-unit reach, so lateral offset is measured
      // from the nearest point on that segment. A door 60 units straight ahead clamps to 40 and
      // sits 20 off it.
      float lfAhead = Vector3.Dot(lOOffset, lODir);
      if ( lfAhead < 0f )
        continue;
      float lfAlongBlow = Mathf.Clamp(lfAhead, 0f, lfMaxAhead);
      float lfLateral = (lOOffset - lODir * lfAlongBlow).magnitude;
      if ( lfLateral > lfMaxLateral )
        continue;
      float lfDist = lOOffset.magnitude;
      if ( lfDist >= lfBest )
        continue;
      lfBest = lfDist;
      lOBest = lOD;
    }
    pODoor = lOBest;
    return pODoor != null;
  }

  static float fFlatDistance ( Vector3 pOA, Vector3 pOB )
    => new Vector2(pOA.x - pOB.x, pOA.z - pOB.z).magnitude;

  /// <summary>
  /// What a swing from <paramref name="pOAttacker"/>'s heading would
  /// reach. Used by FindMeleeDefender (defender scan).
  ///
  /// Targets are found by overlap first; only when nothing overlaps is the
  /// capsule cast along the heading used.
  /// </summary>
  bool fScanForDefender ( UWCritter pOAttacker
      , UWDataImport.UWData.UWCreatureActor pOActor
      , out RaycastHit pOHit, out UWCritter pODefender, out bool pbPlayer ) {
    pOHit = default;
    pODefender = null;
    pbPlayer = false;

    int liOwnSize = 0, liOwnHeight = 0;
    pOActor.GetOwnSize(out liOwnSize, out liOwnHeight);
    float lfRadius = 24f;
    Vector3 lOStart = pOAttacker.BodyPosition;
    // At least twice the radius, so the capsule never inverts. Height 10 gives 48 and a single
    // sphere at 24; height 40 gives 80 with its top centre at 56.
    float lfTopY = Mathf.Max(liOwnHeight * 2f, 2f * lfRadius);
    Vector3 lODir = UWViewpoint.HeadingByteToDirection(
        pOActor.Record.FullFacing);

    Vector3 lOP0 = lOStart + Vector3.up * lfRadius;
    Vector3 lOP1 = lOStart + Vector3.up * (lfTopY - lfRadius);

    // Nearest overlapping defender (target), excluding the attacker.
    Collider[] lOOverlaps = Physics.OverlapCapsule(lOP0, lOP1, lfRadius
        , ~0, QueryTriggerInteraction.Ignore);
    float lfOverlapDist = float.MaxValue;
    bool lbHaveOverlap = false;
    foreach ( Collider lOCol in lOOverlaps ) {
      if ( !fIsDefenderCollider(pOAttacker, lOCol, out UWCritter lOCrit
          , out bool lbIsPlayer) ) {
        continue;
      }
      // Overlaps are ranked by distance to the collider's bounds centre, not to its surface.
      float lfD = Vector3.Distance(lOStart, lOCol.bounds.center);
      if ( !lbHaveOverlap || lfD < lfOverlapDist ) {
        lfOverlapDist = lfD;
        pODefender = lOCrit;
        pbPlayer = lbIsPlayer;
        lbHaveOverlap = true;
      }
    }

    // Any overlapping defender wins outright; the cast below runs only when nothing touches the
    // attacker.
    if ( lbHaveOverlap ) {
      // pOHit stays default: close contact has no raycast point.
      return true;
    }

    // Ranged cast: nearest collider entry, preferring a defender over the
    // world at the same distance. The cast hugs the attacker's own height
    // so blocks far below or above the body do not pass for "ahead".
    RaycastHit[] lOCastHits = Physics.CapsuleCastAll(lOP0, lOP1, lfRadius
        , lODir, 40f
        , ~0, QueryTriggerInteraction.Ignore);
    bool lbHaveCast = false;
    bool lbCastDefender = false;
    float lfCastDist = float.MaxValue;
    foreach ( RaycastHit lOHitIter in lOCastHits ) {
      if ( lOHitIter.collider == null )
        continue;
      // Hits beyond the best so far are skipped. Ties are settled at the equal-distance check
      // below.
      if ( lOHitIter.distance > lfCastDist )
        continue;
      if ( lOHitIter.collider.GetComponentInParent<UWProjectileFlight>() != null )
        continue;
      UWCritter lOCritHit;
      bool lbIsPlayer;
      bool lbIsDef = fIsDefenderCollider(pOAttacker, lOHitIter.collider
          , out lOCritHit
          , out lbIsPlayer);
      // A critter that is not a valid defender (the attacker itself, or one that takes no blows)
      // is ignored rather than blocking the swing.
      if ( lOCritHit != null && !lbIsDef )
        continue;
      if ( !lbIsDef
          && lOHitIter.collider.gameObject.layer == SpriteLayer )
        continue;
      // A cast reports distance 0 for colliders already overlapping its start; such geometry is
      // ignored, but a defender there still counts.
      if ( !lbIsDef && lOHitIter.distance <= 0f )
        continue;
      // Faces with a steep vertical normal (floors, ceilings, slopes) never stop the swing; only
      // wall-like faces do.
      if ( !lbIsDef && Mathf.Abs(lOHitIter.normal.y) > 0.5f )
        continue;
      // At equal distance a defender replaces a world hit, never the reverse, and the first
      // defender found is kept.
      if ( lOHitIter.distance == lfCastDist
          && (lbCastDefender || !lbIsDef) )
        continue;
      lfCastDist = lOHitIter.distance;
      pOHit = lOHitIter;
      pODefender = lOCritHit;
      pbPlayer = lbIsPlayer;
      lbHaveCast = true;
      lbCastDefender = lbIsDef;
    }

    return lbHaveCast;
  }

  /// <summary>A valid melee defender: a take-blows critter (not the
  /// attacker) or, when no critter owns the collider, the player.</summary>
  static bool fIsDefenderCollider ( UWCritter pOAttacker
      , Collider pOCollider, out UWCritter pOCritter, out bool pbPlayer ) {
    pOCritter = pOCollider != null
        ? pOCollider.GetComponentInParent<UWCritter>() : null;
    pbPlayer = false;
    if ( pOCollider == null || pOCritter == pOAttacker )
      return false;
    if ( pOCollider.GetComponentInParent<UWProjectileFlight>() != null )
      return false;
    if ( pOCritter != null ) {
      return pOCritter.Damageable != null && pOCritter.Damageable.TakesBlows;
    }
    // Only a collider with no critter above it is tested for the player's CharacterController.
    pbPlayer = fIsPlayerCollider(pOCollider);
    return pbPlayer;
  }

  static bool fIsPlayerCollider ( Collider pOCollider )
    => pOCollider != null && pOCollider.GetComponent<CharacterController>() != null;

  public UWMeleeContact DoorContact ( UWDataImport.UWData.UWObject pODoorData ) {
    UWLevelLoader lOLoader = fLoader;
    if ( pODoorData == null || lOLoader == null
        || !lOLoader.TryGetEntity(pODoorData, out UWEntityInfo lOInfo)
        || lOInfo == null ) {
      return UWMeleeContact.Nothing;
    }
    UWDoor lODoor = lOInfo.GetComponentInParent<UWDoor>();
    UWDamageable lOBody = lODoor != null ? lODoor.Damageable : null;
    if ( lOBody == null )
      return UWMeleeContact.Nothing;
    // The place here is a plain Vector3, which is what ShowDoorBashed reads; ShowBlowOnObject
    // ignores such contacts.
    return UWMeleeContact.OfObject(UWWorld.TargetOf(lOBody),
        lOBody.TakesBlows, lOBody.name, lOInfo.transform.position);
  }

  public void ShowBlowOnPlayer ( in UWDataImport.UWData.UWAttackOutcome pOOutcome ) {
    if ( pOOutcome.Hit ) {
      // A hit plays a non-positional effect at the outcome's volume; a miss plays the blocked
      // sound at the player's position.
      UWAudioService.PlayEffect(3, pOOutcome.HitVolume);
      return;
    }
    Transform lOPlayer = fPlayerTransform;
    if ( lOPlayer != null )
      UWAudioService.PlayEffectAt(pOOutcome.BlockedSound, lOPlayer.position
          , 0, null);
  }

  public void ShowBlowOnObject ( UWDataImport.UWData.UWCreatureActor pOAttacker
      , in UWDataImport.UWData.UWMeleeContact pOContact, int piVolume ) {
    if ( !(pOContact.Place is ObjectPlace lOAt) )
      return;

    var lOCritter = pOAttacker?.View as UWCritter;
    if ( lOCritter == null )
      return;

    UWLevelLoader lOLoader = fLoader;
    // Impact point: the eye/weapon height, level with the struck body
    // (EffectDuration 0.6: impacts fade like the projectile impacts).
    Vector3 lOEye = lOCritter.EyePosition;
    Vector3 lOImpact = new Vector3(lOAt.At.x, lOEye.y, lOAt.At.z);
    var lODoor = lOAt.Body != null ? lOAt.Body.GetComponent<UWDoor>() : null;
    if ( lODoor != null && lOLoader != null ) {
      // The height is doubled into world units: a closed door gives 2 × 2 = 4 above the floor, an
      // open one (24 + 2) × 2 = 52.
      int liImpactZ = (lODoor.IsClosed ? 0 : OpenDoorRaiseZ)
          + DoorImpactAboveZ;
      lOImpact.y = Mathf.Max(lOImpact.y
          , lOLoader.GetFloorHeightAt(lOAt.At) + liImpactZ * 2f);
    }

    // Nudge back toward the camera so the burst is never inside a polygon.
    Camera lOCam = Camera.main;
    Vector3 lOCamPos = lOCam != null ? lOCam.transform.position : lOEye;
    Vector3 lOBack = new Vector3(lOCamPos.x - lOImpact.x, 0f
        , lOCamPos.z - lOImpact.z);
    // Skipped when the camera is almost directly above the impact, avoiding normalising a
    // near-zero vector.
    if ( lOBack.sqrMagnitude > 0.01f ) {
      // Capped at the horizontal distance to the camera so the nudge never passes it.
      lOImpact += lOBack.normalized * Mathf.Min(ObjectImpactSetback, lOBack.magnitude);
    }

    if ( lOLoader != null )
      lOLoader.SpawnEffectAt(459, lOImpact, 0.6f, 0f);
    UWAudioService.PlayEffectAt(UWGameSession.Current.Game.Combat.OtherHitSound(
        UWAttackUw2.LastPlayerWeaponKind), lOImpact, piVolume, null);
  }

  public void ShowBlowOnWorld ( UWDataImport.UWData.UWCreatureActor pOAttacker
      , in UWDataImport.UWData.UWMeleeContact pOContact ) {
    UWLevelLoader lOLoader = fLoader;
    var lOCritter = pOAttacker?.View as UWCritter;
    if ( lOLoader == null || lOCritter == null
        || !(pOContact.Place is RaycastHit lOHit) ) {
      return;
    }
    // Nudge the impact off the struck face, back along the reach, so the
    // burst never sits inside the polygon (a reach clear of the far wall
    // has no hit point at all: the spot is then captured in open air).
    Vector3 lOImpact = lOHit.distance > 0f
        ? lOHit.point + lOHit.normal * BlowEffectSetback
        : lOCritter.EyePosition + UWViewpoint.HeadingByteToDirection(
            pOAttacker.Record.FullFacing)
      * 24f;
    lOLoader.SpawnEffectAt(459, lOImpact, 0.6f, 0f);
  }

  public void ShowDoorBashed ( in UWDataImport.UWData.UWMeleeContact pOContact, int piVolume ) {
    if ( !(pOContact.Place is Vector3 lOAt) ) {
      return;
    }
    UWAudioService.PlayEffectAt(UWGameSession.Current.Game.Combat.OtherHitSound(
        UWAttackUw2.LastPlayerWeaponKind), lOAt, piVolume, null);
  }

  public bool LaunchMissile ( UWDataImport.UWData.UWCreatureActor pOLauncher
      , int piObjectId, int piPitch, int piBaseDamage, int piDamageType
      , int piImpactId, int piLaunchSound = 10 ) {
    UWLevelLoader lOLoader = fLoader;
    var lOCritter = pOLauncher?.View as UWCritter;
    if ( lOLoader == null || lOCritter == null )
      return false;
    // True only when the missile system actually returned a launched missile.
    return UWMissiles.Ensure(lOLoader).LaunchFromCreature(lOCritter
        , piObjectId, piPitch, piBaseDamage, piDamageType, piImpactId
        , piLaunchSound) != null;
  }

  public bool CanTalk {
    get {
      // Talking is refused while a conversation screen is already open.
      if ( UWGameRun.IsSecondGame )
        return !UWConversationScreenUw2.IsOpen && UWGameScreenUw2.Current != null;
      return !UWConversationController.IsAnyOpen
        && UWScene.Interaction != null;
    }
  }

  public void Talk( UWDataImport.UWData.UWNpc pONpc ) {
    if ( UWGameRun.IsSecondGame ) {
      UWLevelLoader lOLoader = fLoader;
      // An NPC with no scene entity is silently not talked to.
      if ( UWGameScreenUw2.Current != null && lOLoader != null
          && lOLoader.TryGetEntity(pONpc, out UWEntityInfo lOInfo) ) {
        UWGameScreenUw2.Current.TalkTo(lOInfo);
      }
      return;
    }
    Interaction lOInteraction = UWScene.Interaction;
    if ( lOInteraction != null )
      lOInteraction.TryTalkToNpcData(pONpc);
  }

  public int MusicTheme => UWAudioService.CurrentTheme;

  public void MarkCombatMusic ( ) => UWAudioService.Music.MarkCombat();

  // Explicit interface mappings, forwarded to the public members.
  void UWDataImport.UWData.ICreatureWorld.ShowBlowOnPlayer(
      in UWDataImport.UWData.UWAttackOutcome pOOutcome )
    => ShowBlowOnPlayer(pOOutcome);

  void UWDataImport.UWData.ICreatureWorld.ShowBlowOnObject(
      UWDataImport.UWData.UWCreatureActor pOAttacker
      , in UWDataImport.UWData.UWMeleeContact pOContact, int piVolume )
    => ShowBlowOnObject(pOAttacker, pOContact, piVolume);

  void UWDataImport.UWData.ICreatureWorld.ShowBlowOnWorld(
      UWDataImport.UWData.UWCreatureActor pOAttacker
      , in UWDataImport.UWData.UWMeleeContact pOContact )
    => ShowBlowOnWorld(pOAttacker, pOContact);

  void UWDataImport.UWData.ICreatureWorld.ShowDoorBashed(
      in UWDataImport.UWData.UWMeleeContact pOContact, int piVolume )
    => ShowDoorBashed(pOContact, piVolume);


  private const int SpriteLayer = 8;
  private const int SweepLayerMask = ~0; // walls, entities and sprites alike
  private readonly UWWorld mOWorld;

  /// <summary>
  /// Pulls a contact effect/impact a little off the hit face, back along
  /// the attack, so the burst never sits inside the struck polygon.
  /// </summary>
  const float BlowEffectSetback = 4f;

  // An open door is raised: the impact spot clears it.
  const int DoorRadiusEighths = 3;
  const int OpenDoorRaiseZ = 24;
  const int DoorImpactAboveZ = 2;

  const float ObjectImpactSetback = 2f;

  /// <summary>
  /// Where a blow that hit an object's world body left its impact: the
  /// struck body and the point the burst should spawn at.
  /// </summary>
  sealed class ObjectPlace {
    public readonly UWDamageable Body;
    public readonly Vector3 At;

    public ObjectPlace ( UWDamageable pOBody, Vector3 pOAt ) {
      Body = pOBody;
      At = pOAt;
    }
  }
}
