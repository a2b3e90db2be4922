using UWDataImport;
using UWDataImport.UWData;
using UnderworldRevisited;
using UnityEngine;
using System;
using System.Collections.Generic;
using Random = UWDataImport.UWData.UWRandom;
using UWData = UWDataImport.UWData;

/// <summary>
/// Turns a melee swing into a hit or a miss on whatever the probe or view ray reaches, and wears
/// the player's equipment on weapon tests and on critical hits taken. The probe fields below are
/// refilled by every fGetMeleeProbe call, and later steps of the same blow read them.
/// </summary>
public sealed class UWPlayerMelee
{
    private readonly IUWMeleeHost mOHost;
    private readonly UWPlayerAttackState mOState;
    private readonly UWHitFeedback mOFeedback;

    /// <summary>
    /// Radius of the sphere cast, used only after the plain view ray finds nothing.
    /// </summary>
    private const float CloseCombatRadius = 12f;
    private const int AvatarObjectId = 127;
    /// <summary>
    /// Avatar height used when the common properties give none for object 127, or give a height of
    /// zero.
    /// </summary>
    private const int FallbackAvatarHeight = 32;

    private float mfMeleeHitY;
    private int miMeleeProbeOffsetZ;
    private int miMeleeProbeHeightZ;
    private UWData.UWTilePos mOMeleeFrom;
    private UWData.UWTilePos mOMeleeAt;
    private bool mbBlowStruckNothing;

    public UWPlayerMelee(IUWMeleeHost pOHost, UWPlayerAttackState pOState,
            UWHitFeedback pOFeedback)
    {
        mOHost = pOHost;
        mOState = pOState;
        mOFeedback = pOFeedback;
    }

    private DataImport fData()                    { return mOHost.GameData; }
    private UWLevelLoader fLoader()               { return mOHost.LevelLoader; }
    private UWData.UWPlayerVitals fVitals()       { return mOHost.MeleeVitals; }
    private UWData.UWInventoryModel fInventory()  { return mOHost.MeleeInventory; }
    // The one seam for what differs between the games.
    private static IUWCombatVariant fCombat        { get { return UWDataImport.UWData.UWGameSession.Current.Game.Combat; } }

    // The attack swing: find what the blow struck, then either hand the blow to it or play
    // the miss.
    public void Strike()
    {
        bool log = UWSettings.Instance != null && UWSettings.Instance.LogAttacks;
        // Reset on every swing, because the field outlives the swing and the modern path never
        // sets it. A modern miss therefore always goes on to try the wall.
        mbBlowStruckNothing = false;

        // The classic build probes the hit area ahead of the body; the modern build casts the
        // view ray, widened to the close-combat radius when the plain ray misses.
        Collider targetCollider;
        Vector3 targetPoint;
        float targetDistance;
        if (!(mOHost.MeleeByHitArea
                ? fFindClassicMeleeTarget(log, out targetCollider, out targetPoint, out targetDistance)
                : fFindModernMeleeTarget(log, out targetCollider, out targetPoint, out targetDistance)))
        {
            // The wall is tried only when the flag is false, that is, when the classic probe's
            // cell held no object at all.
            fMiss(!mbBlowStruckNothing);
            return;
        }

        // A blow that landed on a part of an object is delivered to the whole it belongs to.
        UWEntityInfo targetEntity = targetCollider.GetComponentInParent<UWEntityInfo>();
        // Only one level of PartOf is followed. If the whole is itself part of something, the blow
        // stops at the whole.
        if (targetEntity != null && targetEntity.PartOf != null)
        {
            targetEntity = targetEntity.PartOf;
            Collider whole = targetEntity.GetComponentInChildren<Collider>();
            if (whole != null)
                targetPoint = whole.bounds.ClosestPoint(targetPoint);
        }

        // The target's health component says whether the blow did anything.
        UWDamageable targetDamageable = targetEntity == null
            ? null
            : targetEntity.GetComponentInParent<UWDamageable>();
        // A collider with no entity counts as a wall candidate. An entity that takes no blows
        // misses without trying the wall.
        if (targetDamageable == null || !targetDamageable.TakesBlows)
        {
            fMiss(targetEntity == null);
            return;
        }

        if (log)
            Debug.Log(string.Format("[Attack] hit: {0} at {1:0.0}, object={2}, damageable={3}.",
                targetCollider.name, targetDistance,
                (targetEntity != null && targetEntity.ObjectData != null)
                ? targetEntity.ObjectData.ID : -1,
                targetDamageable != null));

        fApplyMeleeHit(targetEntity, targetDamageable, targetPoint);
    }
    #region hit targeting and the cone probe

    // A blow that found no target: a wall in reach takes the swing; the miss sound plays when
    // there was none, or always where the game sounds misses at walls too.
    private void fMiss(bool pbWall)
    {
        // fTryWallImpact runs only when pbWall is set. A wall impact suppresses the miss sound
        // unless the game sounds misses at walls too.
        if (!(pbWall && fTryWallImpact()) || fCombat.MissSoundsAtWall)
            UWAudioService.PlayEffect(10);
    }

    // The kind of the held weapon; an empty hand counts as object 15.
    private int fWeaponKind()
    {
        UWData.UWObject lOWeapon = fInventory() == null
            ? null : fInventory().GetEquipped(fInventory().MainHandSlot);
        return fCombat.PlayerWeaponKind(lOWeapon == null ? 15 : lOWeapon.ID);
    }

    // The modern targeting: the view ray within attack range, then a sphere of the close-combat
    // radius along the same ray.
    private bool fFindModernMeleeTarget(bool pbLog, out Collider pOCollider, out Vector3 pOPoint,
            out float pfDistance)
    {
        pOCollider  = null;
        pOPoint     = Vector3.zero;
        pfDistance  = 0f;

        RaycastHit lOHit;
        bool lbHit = Physics.Raycast(mOHost.InteractionRay(), out lOHit, mOHost.AttackRange);
        if (!lbHit)
            lbHit = Physics.SphereCast(mOHost.InteractionRay(), CloseCombatRadius, out lOHit, mOHost.AttackRange);

        if (!lbHit)
        {
            if (pbLog)
            {
                RaycastHit lONearest;
                // The 4000 reach serves only the log line and never selects a target.
                if (Physics.Raycast(mOHost.InteractionRay(), out lONearest, 4000f))
                    Debug.Log(string.Format("[Attack] nothing within range {0}. Nearest target: {1} at {2:0.0}.",
                        mOHost.AttackRange, lONearest.collider.name, lONearest.distance));
                else
                    Debug.Log("[Attack] nothing hit, not even in the distance.");
            }
            return false;
        }

        pOCollider = lOHit.collider;
        pOPoint    = lOHit.point;
        pfDistance = lOHit.distance;
        return true;
    }

    // The blow's probe: the strike cell ahead of the body, sized by the held weapon's radius,
    // and a height window taken from the avatar's height, the pending swing and the view pitch.
    private void fGetMeleeProbe(out Transform pOBody, out Vector3 pOForward, out Vector3 pOCentre,
            out Vector3 pOHalfExtents, out Quaternion pORotation, out int piRadius)
    {
        CharacterController lOController = mOHost.MeleeController;
        Transform lOBody = lOController != null ? lOController.transform : mOHost.MeleeFacing;
        pOBody = lOBody;

        UWData.UWObject lODagger = fInventory() == null ? null
            : fInventory().GetEquipped(fInventory().MainHandSlot);
        // Only ids up to 15 size the probe. Any other held object, launchers included, uses the
        // empty hand's radius.
        int liProbeObjectId = lODagger != null && lODagger.ID <= 15 ? lODagger.ID : 15;
        int   liRadius = 0;
        int   liHeight = FallbackAvatarHeight;
        if (fData().CommonObjectProperties != null)
        {
            UWData.UWCommonObjectProperties.Entry lCommon = default;
            if (fData().CommonObjectProperties.TryGet(liProbeObjectId, ref lCommon))
                liRadius = lCommon.Radius;
            if (fData().CommonObjectProperties.TryGet(AvatarObjectId, ref lCommon)
                    && lCommon.Height > 0)
                liHeight = lCommon.Height;
        }

        int liLevel = mOState.PendingNinth;
        // The lowest point of the controller's capsule. Without a controller, the body's own
        // position is used.
        float lfTopY = lOController != null ? lOBody.position.y + lOController.center.y - lOController.height * 0.5f : lOBody.position.y;
        float lfPitch = 0f;
        if (mOHost.MeleeCamera != null)
        {
            lfPitch = mOHost.MeleeCamera.transform.localEulerAngles.x;
            // Euler angles come in the range 0..360. Folding them into -180..180 makes looking up
            // a negative pitch.
            if (lfPitch > 180f) lfPitch -= 360f;
        }
        // Degrees become 65536-per-turn units, negated so that looking up raises the probe. For
        // example, a pitch of -10 gives about 1820, and 1820 / 512 is about 3.56.
        float lfPitchZ = -lfPitch * (65536f / 360f);
        // Integer division throughout. With height 32 and pending level 7: 7 / 3 = 2, then 32 * 2
        // / 3 = 21. Adding the pitch term 3.56 gives 24.56.
        float lfFoot        = liHeight * (liLevel / 3) / 3 + lfPitchZ / 512f;
        float lfHeightShift = (liRadius * 2 + 1) * 4;
        // The same offset as the probe's foot, but the pitch part is truncated on its own: 21 + 3
        // = 24 in the example above.
        miMeleeProbeOffsetZ  = liHeight * (liLevel / 3) / 3 + (int)(lfPitchZ / 512f);
        // Height window (radius * 2 + 1) * 4. Radius 0 gives 4, and radius 1 gives 12.
        miMeleeProbeHeightZ = (int)lfHeightShift;

        Vector3 lOForward = new Vector3(lOBody.forward.x, 0f, lOBody.forward.z);
        if (lOForward.sqrMagnitude < 0.0001f) lOForward = Vector3.forward;
        else lOForward.Normalize();

        float lfCentreY = lfTopY + lfFoot * 2f;
        float lfSize    = lfHeightShift * 2f;
        float lfReach   = (liRadius + 1.5f) * 8f;
        // The effect height uses integer division of the avatar height: 32 / 6 = 5, so it sits 10
        // above the probe centre.
        mfMeleeHitY     = lfCentreY + liHeight / 6 * 2f;

        // A heading-based estimate. When a loader exists, only its height survives and the tile
        // cell below sets x and z.
        Vector3 lOCentre = new Vector3(lOBody.position.x, lfCentreY + lfSize * 0.5f, lOBody.position.z)
            + lOForward * ((liRadius + 3) * 8f);
        // The strike cell lies radius + 3 eighths ahead of the body's own eighth along its
        // heading.
        if (fLoader() != null)
        {
            UWDataImport.UWData.UWTilePos lOTile = fLoader().WorldPositionToTile(lOBody.position);
            // Each tile spans 8 eighths, so the tile index shifted left by 3 plus the eighth gives
            // the body's eighth on the map.
            UWDataImport.UWData.UWTilePos lOFrom = new UWDataImport.UWData.UWTilePos(
                (lOTile.X << 3) + UWDataImport.UWData.UWTileQueries.WorldToEighthFloor(lOBody.position.x),
                (lOTile.Y << 3) + UWDataImport.UWData.UWTileQueries.WorldToEighthFloor(lOBody.position.z));
            UWDataImport.UWData.UWTilePos lOAt = UWDataImport.UWData.UWAreaSpellRules.MoveAlong(
                lOFrom, UWPlayerThrow.GetPlayerHeading(lOBody), liRadius + 3);
            // Kept for fFindClassicMeleeTarget, which passes both cells to the motion host.
            mOMeleeFrom = lOFrom;
            mOMeleeAt   = lOAt;
            lOCentre = new Vector3(UWDataImport.UWData.UWUnits.EighthsToWorldAxis(lOAt.X),
                lOCentre.y,
                UWDataImport.UWData.UWUnits.EighthsToWorldAxis(lOAt.Y));
        }
        pOForward     = lOForward;
        pOCentre      = lOCentre;
        // Axis-aligned box. The rotation is always identity.
        pOHalfExtents = new Vector3(lfReach, lfSize * 0.5f, lfReach);
        pORotation    = Quaternion.identity;
        piRadius      = liRadius;
    }

    // A blow that struck no object may still hit a wall in reach, which shows the impact and
    // plays the weapon's wall sound.
    private bool fTryWallImpact()
    {
        Vector3 lOAt;
        if (!fTryFindWallInReach(out lOAt))
            return false;

        mOFeedback.ShowWallImpact(lOAt, fCombat.WallSound(fWeaponKind()));
        return true;
    }

    // The nearest collider along the heading within radius + 4 eighths that is not part of the
    // body. An entity or a floor-like surface there means no wall is struck.
    private bool fTryFindWallInReach(out Vector3 pOAt)
    {
        pOAt = Vector3.zero;
        Transform lOBody;
        Vector3 lOForward, lOCentre, lOHalfExtents;
        Quaternion lORotation;
        int liRadius;
        fGetMeleeProbe(out lOBody, out lOForward, out lOCentre, out lOHalfExtents, out lORotation, out liRadius);

        Vector3 lOOrigin = new Vector3(lOBody.position.x, lOCentre.y, lOBody.position.z);
        // All layers are tested and triggers are ignored. The reach is one eighth past the strike
        // cell's radius + 3.
        RaycastHit[] lOHits = Physics.RaycastAll(lOOrigin, lOForward,
            (liRadius + 4) * 8f, ~0, QueryTriggerInteraction.Ignore);
        // RaycastAll returns hits in no set order. Sorting by distance makes the loop see the
        // nearest collider first.
        Array.Sort(lOHits, (lOLeft, lORight) => lOLeft.distance.CompareTo(lORight.distance));

        foreach (RaycastHit lOHit in lOHits)
        {
            if (lOHit.collider == null || lOHit.collider.transform.IsChildOf(lOBody))
                continue;

            // Only the nearest collider beyond the body decides. A normal with a vertical part
            // over 0.5 is a floor or ceiling, and it ends the search just as an entity does.
            if (lOHit.collider.GetComponentInParent<UWEntityInfo>() != null || Mathf.Abs(lOHit.normal.y) > 0.5f)
                return false;

            // The impact point is pulled half an eighth (4 units) back toward the player, so the
            // effect shows in front of the wall surface.
            pOAt = lOHit.point - lOForward * 8f * 0.5f;
            return true;
        }

        return false;
    }

    // The classic targeting: ask the motion host for the object the blow reaches in the strike
    // cell within the probe's height window, then take the nearest point of its collider.
    private bool fFindClassicMeleeTarget(bool pbLog, out Collider pOCollider, out Vector3 pOPoint,
            out float pfDistance)
    {
        pOCollider  = null;
        pOPoint     = Vector3.zero;
        pfDistance  = 0f;

        Transform lOBody;
        Vector3   lOForward, lOCentre, lOHalfExtents;
        Quaternion lORotation;
        int liRadius;
        fGetMeleeProbe(out lOBody, out lOForward, out lOCentre, out lOHalfExtents, out lORotation, out liRadius);
        UWMotionHost lOMotion = UWMotionHost.Ensure(fLoader());
        // The classic path needs both the motion host and the vitals. Without either, the blow is
        // a miss.
        if (lOMotion == null || fVitals() == null)
            return false;

        // The probe's bottom is the body's feet shifted by the probe offset.
        int playerFeetZPos = mOHost.MeleeFeetZPos;
        int lZBottom = playerFeetZPos + miMeleeProbeOffsetZ;
        int liHitId = lOMotion.FindBlowTarget(mOMeleeAt.X, mOMeleeAt.Y, lZBottom, liRadius + 1, miMeleeProbeHeightZ,
            mOMeleeFrom.X, mOMeleeFrom.Y, out UWData.UWObject lOStruck, out UWCritter lOCritter);
        // -2 means the cell held no object at all.
        mbBlowStruckNothing = liHitId != -2;

        UWEntityInfo lOEntity = null;
        // A struck critter takes precedence over the struck object record.
        if (lOCritter != null)
            lOEntity = lOCritter.GetComponentInParent<UWEntityInfo>();
        else if (lOStruck != null && fLoader() != null)
            fLoader().TryGetEntity(lOStruck, out lOEntity);

        Collider lOCollider = lOCritter != null
            ? lOCritter.GetComponentInChildren<Collider>()
            : lOEntity != null ? lOEntity.GetComponentInChildren<Collider>() : null;

        if (pbLog)
            Debug.Log(string.Format(
                "[Attack] probe at eighths {0}/{1}, z {2}, radius {3}, height {4}: {5}.",
                mOMeleeAt.X, mOMeleeAt.Y, lZBottom, liRadius + 1, miMeleeProbeHeightZ,
                liHitId == -2 ? "no object" : liHitId == -1 ? "objects, none in the blow's height"
                : lOCollider != null ? "target " + lOCollider.name
                : "a target without a body"));

        // A struck object with no entity or collider ends as a miss. The wall is tried only if the
        // cell was empty.
        if (lOCollider == null)
            return false;

        Vector3 lOClosest = lOCollider.bounds.ClosestPoint(lOCentre);
        Vector3 lODelta   = lOClosest - lOBody.position;
        // The distance is horizontal only, measured from the body to the bounds point nearest the
        // probe centre.
        lODelta.y = 0f;

        pOCollider = lOCollider;
        pOPoint    = lOClosest;
        pfDistance = lODelta.magnitude;
        return true;
    }
    #endregion
    #region damage and effect

    // Resolves a blow on a target that takes blows: hit check, damage through the world, and
    // the hit's sound and effects.
    private void fApplyMeleeHit(UWEntityInfo lOTarget, UWDamageable lODamageable,
            Vector3 pOHitPoint)
    {
        bool log = UWSettings.Instance != null && UWSettings.Instance.LogAttacks;
        {
            if (lODamageable == null || !lODamageable.TakesBlows)
                return;

            UWData.UWObject lOWeapon = fInventory() == null ? null
                : fInventory().GetEquipped(fInventory().MainHandSlot);
            int liWeapon = lOWeapon != null ? lOWeapon.ID : 15;           // unarmed counts as object 15
            UWCritter lOActor = lOTarget != null
                ? lOTarget.GetComponentInParent<UWCritter>() : null;

            // A critter defends itself; anything else uses the object defender.
            UWData.IUWAttackDefender lODefender = lOActor != null
                ? (UWData.IUWAttackDefender) lOActor
                : UWData.UWAttackResolution.ObjectDefender;
            int flankingPositionBonus = 0;

            Transform lOBody;
            Vector3 lOForward, lOCentre, lOHalfExtents;
            Quaternion lORotation;
            int liRadius;
            // The probe is recomputed here because it refills the probe offsets and mfMeleeHitY
            // that the steps below read.
            fGetMeleeProbe(out lOBody, out lOForward, out lOCentre, out lOHalfExtents, out lORotation, out liRadius);

            // The struck body part follows from the probe's height window; the flank bonus from
            // the player's heading against the target's facing.
            int liProtection = -1;
            if (lOActor != null && fVitals() != null)
            {
                int liProbeLow = mOHost.MeleeFeetZPos + miMeleeProbeOffsetZ;
                int liProbeHigh = liProbeLow + miMeleeProbeHeightZ;
                liProtection = lOActor.PickPartHitBy(liProbeLow, liProbeHigh);
                flankingPositionBonus = UWData.UWCritterRules.GetFlankingBonus(
                    UWPlayerThrow.GetPlayerHeading(mOHost.MeleeFacing) >> 5, lOActor.FacingEighth);
            }
            else if (fVitals() != null && lOTarget != null && lOTarget.ObjectData != null)
            {
                // A non-critter is compared by its object heading as stored, without the shift
                // applied to the player's heading.
                flankingPositionBonus = UWData.UWCritterRules.GetFlankingBonus(
                    UWPlayerThrow.GetPlayerHeading(mOHost.MeleeFacing) >> 5,
                    lOTarget.ObjectData.Heading);
            }

            IList<UWData.UWObject> lORecords = fData() != null && fData().InitialPlayer != null
                ? fData().InitialPlayer.InventoryRecords : null;
            UWData.UWPlayerAttack.GetWeaponEnchantment(lOWeapon, lORecords,
                out int weaponAccuracyBonus, out int weaponDamageBonus);
            int weaponSpecialPower = UWData.UWPlayerAttack.GetSpecialWeapon(lOWeapon, lORecords);
            // The attacked object's id; -1 when it has no object data.
            int attackedEntityId = lOTarget != null && lOTarget.ObjectData != null
                ? lOTarget.ObjectData.ID : -1;

            int attackKind = fWeaponKind();
            // The poison share applies only to a bleeding critter struck with weapon kind 2.
            int poisonShare = lOActor != null && attackKind == 2
                    && mOFeedback.Bleeds(lOTarget)
                ? mOHost.PoisonWeaponShare : 0;
            // Every player statistic falls back to 0 when vitals are missing. fWearWeapon is
            // passed so the resolution can wear-test the held weapon.
            UWData.UWPlayerAttack.MeleeResult lOAttack = UWData.UWPlayerAttack.ResolveMelee(fData(), liWeapon,
                UWData.UWPlayerAttackState.CombatKindOf(mOState.PendingKind),
                mOState.PendingCharge,
                fVitals() != null ? fVitals().Strength : 0,
                fVitals() != null ? fVitals().Attack : 0,
                fVitals() != null ? fVitals().Dexterity : 0,
                fVitals() != null ? fVitals().GetSkill(UWData.UWPlayerData.Skill.Melee) : 0,
                fVitals() != null ? new Func<UWData.UWPlayerData.Skill, int>(fVitals().GetSkill) : null,
                lODefender, liProtection,
                fVitals() != null && fVitals().IsEasyDifficulty, flankingPositionBonus,
                weaponAccuracyBonus + mOHost.MeleeAttackBonus, weaponDamageBonus,
                attackedEntityId,
                lOActor != null && lOActor.WearsWeaponOnCriticalFailure,
                fWearWeapon,
                attackKind, poisonShare);

            // No sound and no damage when the resolution reports no weapon.
            if (lOAttack.NoWeapon)
                return;

            if (log)
                Debug.Log(string.Format(
                    "[Attack] hit check {0} + flank {3} against {1}: {2}, damage {4} ({5} before armour {6}).",
                    lOAttack.Accuracy, lODefender.Defence, lOAttack.Check,
                    lOAttack.Flank, lOAttack.Damage, lOAttack.DamageBeforeArmour, lOActor != null
                        ? lODefender.ArmourAt(liProtection) : 0));

            if (!lOAttack.Hit)
            {
                // A blocked blow on a non-critter ends after the blocked sound.
                UWAudioService.PlayEffectAt(lOAttack.Outcome.BlockedSound, pOHitPoint);
                UWCritter lOBlockedCritter = lOTarget != null
                    ? lOTarget.GetComponentInParent<UWCritter>() : null;
                // A blocked blow is still delivered to a critter.
                UWWorld lOBlockedWorld = fLoader() != null ? UWWorld.Of(fLoader()) : UWScene.World;
                if (lOBlockedCritter != null && lOBlockedWorld != null)
                    lOBlockedWorld.Damage(UWWorld.TargetOf(lOBlockedCritter, lOBlockedCritter.Damageable),
                                          lOAttack.Outcome.Blow);
                return;
            }

            int lDamage = lOAttack.Damage;
            // Effects use the probe's height, not the struck collider's height.
            Vector3 lOHitPos = new Vector3(pOHitPoint.x, mfMeleeHitY, pOHitPoint.z);

            // Apply through the world's damage path.
            UWWorld lOWorld = fLoader() != null ? UWWorld.Of(fLoader()) : UWScene.World;
            // In the second game, a strike with object 10 may break that dagger during the
            // damage.
            UWDataImport.UWData.UWSpecialDeathsUw2.AltarasDaggerStrike = UWGameRun.IsSecondGame
                && lOWeapon != null && lOWeapon.ID == 10
                ? () => fBreakAltarasDagger(lOWeapon, lOWorld) : (Action) null;
            try
            {
                if (lOWorld != null)
                    lOWorld.Damage(lOActor != null ? UWWorld.TargetOf(lOActor, lODamageable)
                                                   : UWWorld.TargetOf(lODamageable), lOAttack.Outcome.Blow);
            }
            finally { UWDataImport.UWData.UWSpecialDeathsUw2.AltarasDaggerStrike = null; }
            // The hit sound plays even when the blow deals no damage.
            UWAudioService.PlayEffectAt(fCombat.MeleeHitSound(attackKind), pOHitPoint,
                lOAttack.Outcome.HitVolume);

            // A blow without damage shows nothing.
            if (lDamage != 0)
            {
                mOFeedback.ShowHitEffect(lOTarget, lOHitPos, 0f, liProtection);
                if (lOAttack.Check == UWData.UWSkillCheck.ResultEnum.CriticalHit && mOFeedback.Bleeds(lOTarget))
                    mOFeedback.ShowHitEffect(lOTarget, lOHitPos,
                        mOFeedback.SecondSplatOffset(lOTarget), liProtection);
                if (mOHost.ShowsFoeCondition
                        && Interaction.IsCreatureEntity(lOTarget))
                    mOFeedback.ShowEyes(lOTarget, lODamageable);
            }

            // The weapon's special power, when it fires on this hit.
            if (UWDataImport.UWData.UWCombatVariantUw2.PowerFires(weaponSpecialPower,
                    UWDataImport.UWData.UWAttackResolution.LastCritical))
                mOHost.WeaponPowerOnHit(weaponSpecialPower, lOTarget, lDamage);
        }
    }

    // A critical hit on the player wears a piece of equipment chosen by the struck part.
    public void WearOnCriticalHit(int piPart)
    {
        if (fInventory() == null)
            return;

        // The right hand is the main hand unless the player is left-handed.
        int liDescriptor = UWData.UWCritterCombat.GetCriticalEquipmentSlot(
            piPart, !fInventory().IsLeftHanded, Random.Next(0, 5));
        fWearEquipment(UWData.UWInventoryModel.FromSavegameSlot(liDescriptor),
            Random.RollDice(2, 4), pbWeaponTest: false);
    }

    // Wear-tests the weapon in the main hand with the given dice.
    private void fWearWeapon(int piDiceCount, int piDiceRange)
    {
        if (fInventory() == null)
            return;

        fWearEquipment(fInventory().MainHandSlot,
            Random.RollDice(piDiceCount, piDiceRange), pbWeaponTest: true);
    }

    // Wears the item equipped in a slot: a weapon test asks whether it is a wearable weapon,
    // an armour test whether it is wearable armour for that slot.
    private void fWearEquipment(UWData.UWArmorItemMap.BodySlot peSlot, int piDamage,
            bool pbWeaponTest)
    {
        if (fInventory() == null || fData() == null)
            return;

        UWData.UWObject lOItem = fInventory().GetEquipped(peSlot);
        if (pbWeaponTest ? !UWData.UWEquipmentWear.IsWearableWeapon(lOItem)
                : !UWData.UWEquipmentWear.IsWearableArmour(lOItem, peSlot))
            return;

        string lsMessage = null;
        UWData.UWEquipmentWear.Outcome lOutcome = UWData.UWEquipmentWear.Wear(
            lOItem, piDamage, fData(), ref lsMessage);
        // An item still healthy gets no message and raises no change notification.
        if (lOutcome == UWData.UWEquipmentWear.Outcome.Healthy)
            return;

        mOHost.AddMessage(lsMessage);
        if (lOutcome == UWData.UWEquipmentWear.Outcome.Destroyed)
        {
            // A destroyed item leaves the inventory and its debris is dropped at the player's
            // feet.
            fInventory().RemoveItem(lOItem);
            // Debris lands on the floor of the player's tile, at world height 0. Without a loader
            // or facing, the item is only removed.
            if (fLoader() != null && mOHost.MeleeFacing != null)
            {
                Vector3 lOAt = mOHost.MeleeFacing.position;
                UWData.UWTilePos lOFeetTile = UWData.UWTileQueries.WorldToTile(lOAt.x, lOAt.z);
                fLoader().SpawnObjectById(fCombat.DebrisOf((int)lOItem.ID, 4, fData()),
                    lOFeetTile.X, lOFeetTile.Y, 0, -1,
                    new Vector3(lOAt.x, 0f, lOAt.z), UWData.UWWorldEdit.Arrival.Created, null);
            }
        }

        // Raised both for a worn item and for a destroyed one.
        fInventory().NotifyChanged();
        mOHost.EquipmentWorn();
    }

    // The dagger breaks: it leaves the inventory as object 199, takes its new appearance and
    // is dropped around the player.
    private void fBreakAltarasDagger(UWData.UWObject pODagger, UWWorld pOWorld)
    {
        UWInventoryModel lOModel = fInventory();
        if (lOModel == null || pODagger == null) return;
        lOModel.RemoveItem(pODagger);
        // The id changes before the appearance is applied, so the dropped item looks like object
        // 199.
        pODagger.ID = 199;
        UWLevelLoader lOLoader = fLoader();
        if (lOLoader != null && lOLoader.UWDataImporter != null)
            UWDataImport.UWData.UWObjectAppearance.Apply(pODagger, lOLoader.UWDataImporter.Textures,
                lOLoader.CurrentLevel != null ? lOLoader.CurrentLevel.TextureInfos : null);
        if (pOWorld != null)
            pOWorld.DropAroundPlayer(pODagger);
        lOModel.NotifyChanged();
    }
    #endregion
}
