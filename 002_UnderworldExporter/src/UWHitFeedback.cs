using System.Collections;
using UnityEngine;
using UnderworldRevisited;
using UnderworldRevisited.Build;
using UWDataImport;
using UWDataImport.UWData;


/// <summary>
/// The hit's report: what lands at the struck spot, and the foe's condition
/// where the host shows it.
/// </summary>
public sealed class UWHitFeedback
{
    private readonly IUWMeleeHost mOHost;

    private const int DoorFlashAbove = 2;
    private const float SpriteFlashDepthBias = 4f;
    private const float ModelFlashClearance = 4f;

    public UWHitFeedback(IUWMeleeHost pOHost)
    {
        mOHost = pOHost;
    }

    private DataImport fData() { return mOHost.GameData; }
    private UWLevelLoader fLoader() { return mOHost.LevelLoader; }


    /// <summary>
    /// A strike on a wall: its sound at the spot, and the struck-object flash after
    /// the delay and for the time the settings give.
    /// </summary>
    public void ShowWallImpact(Vector3 pOAt, int piSound)
    {
        UWAudioService.PlayEffectAt(piSound, pOAt);

        UWSettings lOSettings = UWSettings.Instance;

        // This is the same flash object id that non-critter targets get in ShowHitEffect.
        mOHost.StartCoroutine(fShowHitEffectDelayed(
            459,
            pOAt,
            lOSettings != null ? lOSettings.HitEffectDelaySeconds : 0.2f,
            lOSettings != null ? lOSettings.HitEffectSeconds : 0.6f));
    }


    /// <summary>
    /// Whether a blow to the thing stained the floor beneath it: the critter
    /// is one whose class property names a wound, the test every stained wound is
    /// answered by.
    /// </summary>
    public bool Bleeds(UWEntityInfo pOTarget)
    {
        // Any missing data or unknown critter means no stain.
        return pOTarget != null
            && pOTarget.ObjectData != null
            && fData() != null
            && fData().ObjectClassProperties != null
            && fData().ObjectClassProperties.TryGetCritter(pOTarget.ObjectData.ID, out UWObjectClassProperties.Critter lOCritter)
            && lOCritter.BleedsOnHit;
    }


    /// <summary>
    /// How far from the first landing the second stain falls, in world units:
    /// either a little to one side or further to the other, scaled by the
    /// target's height in eighths (at least one).
    /// </summary>
    /// <param name="pOTarget">The target whose landing it is.</param>
    public float SecondSplatOffset(UWEntityInfo pOTarget)
    {
        int liHeight = 0;

        if (pOTarget != null
            && pOTarget.ObjectData != null
            && fData() != null
            && fData().CommonObjectProperties != null
            && fData().CommonObjectProperties.TryGet(pOTarget.ObjectData.ID, out UWCommonObjectProperties.Entry lrEntry))
        {
            liHeight = lrEntry.Height;
        }

        // Height in eighths, never below 1. Height 40 gives 5; height 5 gives 0, raised to 1.
        int liUnit = Mathf.Max(1, liHeight >> 3);

        // A draw of 0 gives -2 and a draw of 1 gives 3, each times twice the unit. Unit 5 gives
        // -20 or 30.
        return (UWPresentationRandom.Next(0, 2) * 5 - 2) * liUnit * 2f;
    }


    /// <summary>
    /// Shows the impact effect at a hit: a critter's blood, or the struck-object
    /// flash for anything else.
    /// </summary>
    /// <param name="piPart">The body part the blow struck, for a critter with a body,
    /// whose height the effect is then given; -1 where there is none.</param>
    public void ShowHitEffect(UWEntityInfo pOTarget, Vector3 pOHitPoint, float pfExtraHeight = 0f, int piPart = -1)
    {
        if (pOTarget == null || pOTarget.ObjectData == null
            || fLoader() == null
            || fData() == null
            || fData().ObjectClassProperties == null)
        {
            return;
        }

        // A critter entry with zero vitality counts as an object and gets the flash, not blood.
        bool lbCritter = fData().ObjectClassProperties.TryGetCritter(pOTarget.ObjectData.ID, out UWObjectClassProperties.Critter lOCritter)
            && lOCritter.Vitality != 0;

        int liId = lbCritter
            ? UWObjectMechanics.GetHitEffectObjectId(lOCritter.BloodAndRemains)
            : 459;

        UWSettings lOSettings = UWSettings.Instance;

        // The effect's seconds, its delay, and how much blood's height may vary.
        float lfSeconds = lOSettings != null ? lOSettings.HitEffectSeconds : 0.6f;
        float lfDelay = lOSettings != null ? lOSettings.HitEffectDelaySeconds : 0.2f;
        float lfVariation = lOSettings != null ? lOSettings.HitEffectHeightVariation : 8f;
        // Only the object flash sets a depth bias; blood stays at 0.
        float lfDepthBias = 0f;

        // Blood varies its height over the critter; anything else flashes at its
        // own surface.
        Vector3 lOEffectPoint = lbCritter
            ? fVaryHitHeight(pOTarget, pOHitPoint, lfVariation)
            : fGetObjectFlash(pOTarget, fGetDoorFlashPoint(pOTarget, pOHitPoint), out lfDepthBias);

        // Where a body part was struck, the effect stands at that part's height over
        // the critter's body.
        UWCritter lOCritter2 = lbCritter && piPart >= 0
            ? pOTarget.GetComponentInParent<UWCritter>()
            : null;

        // The part's height replaces the varied height entirely.
        if (lOCritter2 != null)
        {
            lOEffectPoint.y = lOCritter2.BodyPosition.y + lOCritter2.GetHitEffectHeight(piPart);
        }

        // The extra height is added last, after every other height rule.
        lOEffectPoint.y += pfExtraHeight;

        mOHost.StartCoroutine(fShowHitEffectDelayed(liId, lOEffectPoint, lfDelay, lfSeconds, lfDepthBias));
    }


    /// <summary>
    /// A struck door's flash stands over the door's own tile, no lower than a
    /// little above its base.
    /// </summary>
    private static Vector3 fGetDoorFlashPoint(UWEntityInfo pOTarget, Vector3 pOHitPoint)
    {
        if (pOTarget == null || !pOTarget.IsDoor || pOTarget.ObjectData == null)
        {
            return pOHitPoint;
        }

        UWObject lOTile = pOTarget.ObjectData;
        Vector3 lOTileBase = UWViewpoint.SubTileToWorld(lOTile.TileX, lOTile.TileY, lOTile);
        float lfEssence = lOTileBase.y + 4f;

        // The flash stays at the hit height unless that is below the base plus 4.
        return new Vector3(lOTileBase.x, Mathf.Max(pOHitPoint.y, lfEssence), lOTileBase.z);
    }


    /// <summary>
    /// Where a struck object's flash is given: a sprite's at its place in the world,
    /// a 3-D model's (and a door's) at its collider's middle, pushed towards the
    /// camera past the collider's edge. Both keep the hit's own height.
    /// </summary>
    /// <param name="pfDepthBias">How far towards the camera the flash is drawn, so it
    /// is read as in front of what was struck.</param>
    private UnityEngine.Vector3 fGetObjectFlash(UWEntityInfo pOTarget, UnityEngine.Vector3 pOHitPoint, out float pfDepthBias)
    {
        // This is the bias for sprites and for every fallback path.
        pfDepthBias = SpriteFlashDepthBias;

        if (pOTarget == null || pOTarget.ObjectData == null)
        {
            return pOHitPoint;
        }

        UWCommonObjectProperties.Entry lOEntry = default;

        // Doors, 3-D models and objects without a common entry all take the collider path below.
        if (!pOTarget.IsDoor
            && fData() != null
            && fData().CommonObjectProperties != null
            && fData().CommonObjectProperties.TryGet(pOTarget.ObjectData.ID, out lOEntry)
            && !lOEntry.Is3DModel)
        {
            // The object's own place, kept at the hit's level so it lands on the surface.
            UWObject lOObject = pOTarget.ObjectData;
            Vector3 lOGround = UWObjectSpawner.GetObjectWorldPosition(lOObject.TileX, lOObject.TileY, lOObject);

            return new Vector3(lOGround.x, pOHitPoint.y, lOGround.z);
        }

        // The flash goes out from the collider's middle along the horizontal way to the
        // camera, while the height stays the hit's own so the flash lands at what was
        // struck rather than at the model's middle.
        Collider lOCollider = pOTarget.GetComponentInChildren<Collider>();

        if (lOCollider == null)
        {
            return pOHitPoint;
        }

        Bounds  lOBounds = lOCollider.bounds;
        // Without a main camera, the flash is pushed along world forward.
        Vector3 lOToCamera = Camera.main != null ? Camera.main.transform.position - lOBounds.center : Vector3.forward;

        lOToCamera.y = 0f;

        // With the camera straight above, the horizontal way is near zero and cannot be
        // normalised.
        if (lOToCamera.sqrMagnitude < 0.0001f)
        {
            lOToCamera = Vector3.forward;
        }

        lOToCamera.Normalize();

        // The distance along the way to each side of the box; the nearer side is where the way
        // leaves it. Extents (2, 1) with a way of (0.6, 0.8) give 3.33 and 1.25, so the bias is
        // 1.25 + 4 = 5.25.
        float lfAcrossX = Mathf.Abs(lOToCamera.x) > 0.0001f ? lOBounds.extents.x / Mathf.Abs(lOToCamera.x) : float.MaxValue;
        float lfAcrossZ = Mathf.Abs(lOToCamera.z) > 0.0001f ? lOBounds.extents.z / Mathf.Abs(lOToCamera.z) : float.MaxValue;

        pfDepthBias = Mathf.Min(lfAcrossX, lfAcrossZ) + ModelFlashClearance;

        return new Vector3(lOBounds.center.x, pOHitPoint.y, lOBounds.center.z);
    }


    /// <summary>
    /// Keeps the struck object's own feet down while varying the effect
    /// below the exact contact point.
    /// </summary>
    private static Vector3 fVaryHitHeight(UWEntityInfo pOTarget, Vector3 pOHitPoint, float pfVariation)
    {
        Vector3 lOPoint = pOHitPoint;

        if (pOTarget != null)
        {
            // The effect stands over the target's own place, not the exact contact point.
            lOPoint.x = pOTarget.transform.position.x;
            lOPoint.z = pOTarget.transform.position.z;
        }

        UWSettings lOSettings = UWSettings.Instance;
        Collider lOBoundsCollider = pOTarget == null
            ? null : pOTarget.GetComponentInChildren<Collider>();

        // Without a collider, y starts at the hit height and is never clamped.
        if (lOBoundsCollider != null)
        {
            lOPoint.y = lOBoundsCollider.bounds.center.y;
        }

        lOPoint.y += lOSettings != null
            ? lOSettings.HitEffectHeightOffset : 0f;

        if (pfVariation > 0f)
        {
            lOPoint.y += Random.Range(-pfVariation, pfVariation);
        }

        if (lOBoundsCollider != null)
        {
            // The clamp keeps the middle 70% of the collider's height. Bounds from 0 to 10 allow
            // 1.5 to 8.5.
            float lfKeepInsideHit = lOBoundsCollider.bounds.size.y * 0.15f;

            lOPoint.y = Mathf.Clamp(
                lOPoint.y,
                lOBoundsCollider.bounds.min.y + lfKeepInsideHit,
                lOBoundsCollider.bounds.max.y - lfKeepInsideHit);
        }

        return lOPoint;
    }


    /// <summary>
    /// Spawns the impact sprite after its short delay, so it appears shortly
    /// after the blow lands rather than on top of it.
    /// </summary>
    private IEnumerator fShowHitEffectDelayed(
        int piObjectId, Vector3 pOHitPoint, float pfDelay, float pfSeconds, float pfDepthBias = 0f)
    {
        // With no delay, the effect spawns inside the StartCoroutine call itself.
        if (pfDelay > 0f)
        {
            yield return new WaitForSeconds(pfDelay);
        }

        // The loader is asked again after the wait, since it may be gone by then.
        if (fLoader() != null)
        {
            fLoader().SpawnEffectAt(piObjectId, pOHitPoint, pfSeconds, pfDepthBias);
        }
    }


    /// <summary>
    /// The one call a spell's host makes after the hit has landed: the hit effect on
    /// anything that is not a creature, and the foe's condition for a creature where
    /// the host shows it.
    /// </summary>
    public void ReportSpellHit(UWEntityInfo pOTarget, UWDamageable pODamageable, Vector3 pOPoint)
    {
        // A creature gets no hit effect from this call, only the condition readout.
        if (pOTarget != null && !Interaction.IsCreatureEntity(pOTarget))
        {
            ShowHitEffect(pOTarget, pOPoint);
        }

        // ShowEyes reads the damageable without checking it, so its null test is here.
        if (mOHost.ShowsFoeCondition && pODamageable != null && Interaction.IsCreatureEntity(pOTarget))
        {
            ShowEyes(pOTarget, pODamageable);
        }
    }


    /// <summary>
    /// Reports a hit on a creature in the foe condition row: its current health out
    /// of its top, under its name.
    /// </summary>
    public void ShowEyes(UWEntityInfo pOTarget, UWDamageable pODamageable)
    {
        UWCritter lOCritter = pOTarget != null ? pOTarget.GetComponentInParent<UWCritter>() : null;

        // The critter's table vitality is the top where there is a critter; otherwise
        // the damageable's own maximum.
        mOHost.ShowFoeCondition(pODamageable.CurrentHealth,
            lOCritter != null ? lOCritter.TableVitality : pODamageable.MaxHealth,
            fFoeName(pOTarget));
    }


    private string fFoeName(UWEntityInfo pOTarget)
    {
        if (pOTarget == null || pOTarget.ObjectData == null)
        {
            return null;
        }

        // A target with no object data gets a null name.
        return UWText.Capitalised(UWText.ObjectName(fData(), pOTarget.ObjectData.ID));
    }
}
