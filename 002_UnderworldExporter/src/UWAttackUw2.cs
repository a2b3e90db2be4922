using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UWDataImport;
using UWDataImport.UWData;

/// <summary>
/// UW2 swing-release/charge/strike, projectile fire and target spell.
/// </summary>
public sealed class UWAttackUw2 : MonoBehaviour, IUWLookHost, IUWMissileHost, IUWMeleeHost
{
    /// <summary>
    /// The active <see cref="UWAttackUw2"/>.
    /// </summary>
    public static UWAttackUw2 Current { get; private set; }
    /// <summary>
    /// The look presentation service.
    /// </summary>
    public UWLookService Look { get; private set; }

    /// <summary>
    /// Binds the active instance and the helper services.
    /// </summary>
    void Awake()
    {
        // The last Awake takes Current. OnDestroy clears it only when it still points here, so a
        // newer instance is not unset.
        Current = this;
        mOFeedback = new UWHitFeedback(this);
        // mOState is created by its field initializer before Awake, so the melee helper and this
        // controller share one state object.
        mOMelee = new UWPlayerMelee(this, mOState, mOFeedback);
        mOMissiles = new UWPlayerMissiles(this);
        Look = new UWLookService(this);
    }

    /// <summary>
    /// Releases the active instance.
    /// </summary>
    void OnDestroy()
    {
        if (Current == this)
        {
            Current = null;
        }
    }

    /// <summary>
    /// This is null while no level loader is present.
    /// </summary>
    public DataImport GameData => UWScene.LevelLoader == null
        ? null : UWScene.LevelLoader.UWDataImporter;

    public UWLevelLoader LevelLoader => UWScene.LevelLoader;

    public CharacterController MeleeController => UWScene.PlayerMovement == null
        ? null : UWScene.PlayerMovement.GetComponentInParent<CharacterController>();

    /// <summary>
    /// Without a viewpoint, facing falls back to this object's transform.
    /// </summary>
    public Transform MeleeFacing => UWViewpoint.Current == null
        ? transform : UWViewpoint.Current.transform;

    public Camera MeleeCamera => UWViewpoint.Current;

    public float AttackRange => Reach;

    public Ray InteractionRay() => new Ray(MeleeFacing.position, MeleeFacing.forward);

    // the modern scheme attacks the object under the pick; legacy uses the hit area
    public bool MeleeByHitArea => !UWGameScreenUw2.IsModernScheme;

    public UWPlayerVitals MeleeVitals => UWVitalsUw2.Current == null ? null : UWVitalsUw2.Current.Vitals;

    public int MeleeFeetZPos => UWVitalsUw2.Current == null ? 0 : UWVitalsUw2.Current.FeetZPos;

    public UWInventoryModel MeleeInventory => UWGameScreenUw2.Current == null
        ? null : UWGameScreenUw2.Current.Inventory;

    public int MeleeAttackBonus => UWVitalsUw2.Current == null ? 0 : UWVitalsUw2.Current.Valor;

    public int PoisonWeaponShare => UWVitalsUw2.Current == null ? 0 : UWVitalsUw2.Current.PoisonWeaponShare;

    public void AddMessage(string psMessage)
    {
        UWGameScreenUw2.Say(psMessage);
    }

    public void EquipmentWorn()
    {
        if (UWVitalsUw2.Current != null)
        {
            UWVitalsUw2.Current.RefreshStatus();
        }
    }

    public bool ShowsFoeCondition => UWGameScreenUw2.Current != null;

    public void WeaponPowerOnHit(int piPower, UWEntityInfo pOTarget, int piDamageDone)
    {
        UWObject lOTarget = pOTarget != null ? pOTarget.ObjectData : null;
        UWLevelLoader lOLoader = UWScene.LevelLoader;
        UWWorld lOWorld = lOLoader == null ? null : UWWorld.Of(lOLoader);
        if (lOTarget == null || lOWorld == null)
        {
            return;
        }

        bool lbCreature = pOTarget.GetComponentInParent<UWCritter>() != null;
        int liTargetX = lOTarget.TileX;
        switch (piPower)
        {
            case 1: // drain life: heal the player by the damage done
                // Healing needs a creature target whose tile X is above zero.
                if (lbCreature && liTargetX > 0 && MeleeVitals != null)
                {
                    MeleeVitals.Heal(piDamageDone);
                }
                break;
            case 2: // slay
            case 4: // snuff
                // With no vitals or sleep component, the host is null and slay or snuff does
                // nothing.
                IUWSpellHost lIHost = lbCreature ? fPowerSpellHost(lOWorld) : null;
                if (lIHost != null)
                {
                    // Power 4 casts minor 5, and power 2 casts minor 2.
                    UWTargetSpellRulesUw2.Cast(piPower == 4 ? 5 : 2, lOTarget, lIHost);
                }
                break;
            case 3: // fireball on the tile beneath the hit
                if (lbCreature && liTargetX > 0 && lOLoader.CurrentLevel != null)
                {
                    UWTile lOTile = lOLoader.CurrentLevel.GetTile(
                        liTargetX, lOTarget.TileY);
                    UWAreaSpellRulesUw2.WeaponFireball(lOWorld, lOTile);
                }
                break;
            case 5: // opening
            case 6:
                // Both powers open only a target flagged as a door that has a UWDoor above it. The
                // weapon-open step runs before the door itself opens.
                UWDoor lODoor = pOTarget.IsDoor
                    ? pOTarget.GetComponentInParent<UWDoor>() : null;
                if (lODoor != null)
                {
                    UWObjectSpellUw2.OpenByWeapon(
                        lOTarget, pOTarget, lOLoader.CurrentLevel, this);
                    lODoor.Open(UWTrapRules.Setter.ProjectileWeapon);
                }
                break;
        }
    }

    /// <summary>The player's spell host on the active world.</summary>
    static IUWSpellHost fPowerSpellHost(UWWorld pOWorld)
    {
        UWVitalsUw2 lOVitals = UWVitalsUw2.Current;
        return lOVitals == null || lOVitals.Vitals == null
            || UWSleepUw2.Current == null ? null
            : new UWSpellHostUw2(
                lOVitals, UWScene.LevelLoader,
                UWSleepUw2.Current.ScrollPresentation(pOWorld));
    }

    public void ShowFoeCondition(int piHitPoints, int piTableHitPoints, string psName)
    {
        // Current is dereferenced without a check, so call this only while ShowsFoeCondition is
        // true.
        UWGameScreenUw2.Current.ShowEyes(piHitPoints, piTableHitPoints, psName);
    }

    public void AimMissile(int piSpeedByte, out int piHeading, out int piPitch)
    {
        UWGameScreenUw2 lOScreen = UWGameScreenUw2.Current;
        Ray lORay;
        // Without a screen, legacy falls through to the ray aim below.
        if (!UWGameScreenUw2.IsModernScheme && lOScreen != null)
        {
            // legacy: the mouse inside the missile window picks the cell
            lOScreen.PointerInMissileWindow(UWPointer.Position, out int liCol, out int liRow);
            // The legacy aim reads Camera.main rather than the viewpoint camera.
            UWPlayerThrow.GetMissileAimUw2(liCol, liRow, Camera.main.transform,
                out piHeading, out piPitch);
        }
        else
        {
            // modern: the crosshair ray through the window centre; a shown
            // cursor means look is released, and the aim is where it points
            lORay = !UWPointer.IsLookLocked && UWPointer.HasMouse
                && MeleeCamera != null ? MeleeCamera.ScreenPointToRay(UWPointer.Position)
                : InteractionRay();
            UWMissiles.AimFromDirection(lORay.direction, piSpeedByte, out piHeading, out piPitch);
        }
    }

    public void AddGeneralMessage(int piIndex)
    {
        // An empty string is the fallback when block 1 has no entry or no data is loaded.
        AddMessage(UWText.Block(GameData, 1, piIndex, string.Empty));
    }

    // ---- spell projectile aim: the mana bolt flies where the crosshair points

    /// <summary>True while a spell projectile awaits its aim click.</summary>
    public bool IsSpellWaiting => mOSpell.ProjectileId >= 0;

    /// <summary>True while this click still belongs to the waiting spell.</summary>
    public bool SpellTookClick => IsSpellWaiting || IsTargetSpellWaiting
        || miSpellClickFrame == Time.frameCount;

    public void TakeDropPress()
    {
        // A drop press stamped on this frame blocks the melee aim for the same click.
        miDropFrame = Time.frameCount;
    }

    /// <summary>True while a target spell awaits its object pick.</summary>
    public bool IsTargetSpellWaiting => miTargetMinor >= 0 || mOUseOnActor != null;

    /// <summary>The item a pending use-on pick is on, null outside one.</summary>
    public UWObject UseOnItem
    {
        // The item is reported only while an actor waits, even if the field still holds an older
        // value.
        get { return mOUseOnActor == null ? null : mOUseOnItem; }
    }

    // use-on is a moded pick the way the aim is: the object under the
    // reticle feeds the actor.
    private int miTargetCost;
    private IUWSpellHost mITargetHost;
    private UWObject mOUseOnItem;
    private Action<UWObject, UWEntityInfo, bool> mOUseOnActor;
    private enum PhaseEnum { None, Raising, Released, Struck }
    public enum UseOnFromEnum { Carried, World, Crosshair }
    private PhaseEnum mePhase = PhaseEnum.None;
    private readonly UWPlayerAttackState mOState = new UWPlayerAttackState();
    // the source the use-on item was acquired from: crosshair sources
    // apply at once, the others ask for a pick
    private UseOnFromEnum meUseOnFrom = UseOnFromEnum.Carried;
    private UWObject mOHandedItem;
    private Action<UWObject, UWEntityInfo, bool> mOHandedActor;

    /// <summary>
    /// Starts a use-on pick: the next target click or carried item is
    /// handed to the actor.
    /// </summary>
    public void BeginUseOn(UWObject pOItem,
        Action<UWObject, UWEntityInfo, bool> pOActor)
    {
        // Any target spell is cleared first, so a use-on and a target spell never wait at the same
        // time through this entry.
        CancelSpellTarget();
        mOUseOnItem = pOItem;
        mOUseOnActor = pOActor;
        // Stamping the begin frame stops the click that opened the pick from also resolving it.
        miSpellBeganFrame = Time.frameCount;
    }

    /// <summary>
    /// Asks for the use-on target by the acquisition source: a crosshair
    /// source applies at once, the modern bags take the hand gesture, else
    /// "ON WHAT?" and the pick.
    /// </summary>
    public void AskUseOn(UWObject pOItem, DataImport pOData,
        Action<UWObject, UWEntityInfo, bool> pOActor)
    {
        mOHandedItem = null;
        mOHandedActor = null;
        // A crosshair source resolves at once along the facing ray, with the same reach check as a
        // click.
        if (meUseOnFrom == UseOnFromEnum.Crosshair)
        {
            BeginUseOn(pOItem, pOActor);
            fApplyTargetAt(InteractionRay());
            return;
        }
        if (UWGameScreenUw2.IsModernScheme
            && UWModernUi.Session != null
            && UWModernUi.Session.Has(UWModernPartEnum.Bags)
            && UWModernBags.Instance != null)
        {
            // Only the handed item and actor are stored here, not a use-on, so
            // IsTargetSpellWaiting stays false until fTakeHanded accepts the matching gesture.
            CancelSpellTarget();
            mOHandedItem = pOItem;
            mOHandedActor = pOActor;
            UWModernBags.Instance.BeginUse(
                pOItem, meUseOnFrom == UseOnFromEnum.World);
            return;
        }
        AddMessage(UWItemMessages.UseOnWhat(pOData, (int)pOItem.ID));
        BeginUseOn(pOItem, pOActor);
    }

    /// <summary>
    /// Runs an action with the acquisition source set. Bounded: restores.
    /// </summary>
    public bool UseFrom(UseOnFromEnum peFrom, Func<bool> pOUse)
    {
        UseOnFromEnum leOld = meUseOnFrom;
        meUseOnFrom = peFrom;
        // The finally block restores the previous source even when pOUse throws, and nested
        // UseFrom calls unwind in order.
        try
        {
            return pOUse();
        }
        finally
        {
            meUseOnFrom = leOld;
        }
    }

    /// <summary>Starts the use-on a hand gesture released on this target.</summary>
    public void ApplyHandedOn(UWObject pOItem, UWObject pOTarget)
    {
        if (pOTarget != null && fTakeHanded(pOItem))
        {
            fCastTargetOn(pOTarget, null, true);
        }
    }

    /// <summary>Starts the use-on a hand gesture released on this point.</summary>
    public void ApplyHandedAt(UWObject pOItem, Vector2 pOScreenPoint)
    {
        if (!fTakeHanded(pOItem))
        {
            return;
        }
        Camera lOCamera = MeleeCamera;
        fApplyTargetAt(lOCamera != null ? lOCamera.ScreenPointToRay(pOScreenPoint) : InteractionRay());
    }

    private bool fTakeHanded(UWObject pOItem)
    {
        // The gesture must return the same item that was handed out. Any other item, or no handed
        // actor, is refused.
        if (mOHandedActor == null || pOItem == null || mOHandedItem != pOItem)
        {
            return false;
        }

        // the gesture resolved it: no second palette pick
        Action<UWObject, UWEntityInfo, bool> lOActor = mOHandedActor;
        // Clear the handed slot before BeginUseOn, so a second gesture cannot resolve the same
        // hand-off again.
        mOHandedItem = null;
        mOHandedActor = null;
        BeginUseOn(pOItem, lOActor);
        return true;
    }

    /// <summary>True while either kind of spell click is still pending.</summary>
    public bool IsAnySpellWaiting => IsSpellWaiting || IsTargetSpellWaiting;

    /// <summary>
    /// Requires the NEXT world click as the spell target. The cast click
    /// already happened this frame, so it cannot target itself.
    /// </summary>
    public void BeginSpellTarget(int piMinor, int piManaCost, IUWSpellHost pIHost)
    {
        miTargetMinor = piMinor;
        miTargetCost = piManaCost;
        mITargetHost = pIHost;
        miSpellBeganFrame = Time.frameCount;
        fSayChooseTarget(true);
    }

    /// <summary>
    /// Prompts for the target in the modern scheme when projectiles fly
    /// with a locked pointer.
    /// </summary>
    private void fSayChooseTarget(bool pbTargetSpell)
    {
        // a target spell always asks; a missile asks only when the pointer
        // is out
        if (!UWGameScreenUw2.IsModernScheme
            || !UWControlScheme.Ui.Policy.ProjectileFliesWhenPointerLocked)
        {
            return;
        }
        if (pbTargetSpell || UWControlScheme.Ui.IsPointerUnlocked)
        {
            UWGameScreenUw2.Say(UWText.T("prompt.choose_target"));
        }
    }

    public void CancelSpellTarget()
    {
        // -1 marks that no target spell is waiting.
        miTargetMinor = -1;
        miTargetCost = 0;
        mITargetHost = null;
        mOUseOnItem = null;
        mOUseOnActor = null;
    }

    /// <summary>
    /// Resolves the waiting target spell or use-on on the object the ray
    /// picks, after a reach check from the player's feet.
    /// </summary>
    private void fApplyTargetAt(Ray pORay)
    {
        UWEntityInfo lOInfo = UWWorldPicker.Measure(pORay).SpellTarget;
        bool lbUseOn = mOUseOnActor != null;
        // A miss ends a pending use-on, but a target spell stays waiting for another click.
        if (lOInfo == null || lOInfo.ObjectData == null)
        {
            if (lbUseOn)
            {
                fEndUseOnClick();
            }
            return;
        }
        Camera lOCamera = UWViewpoint.Current;
        // With no viewpoint camera, reach is measured from the origin.
        Vector3 lOFeet = lOCamera != null
            ? UWPlayerThrow.GetFeet(lOCamera.transform) : Vector3.zero;
        bool lbTelekinesis = MeleeVitals != null && MeleeVitals.HasTelekinesis;

        // the TARGET's own footprint, for single-tile and wall objects alike
        UWReachMeasure.TargetGrid(lOInfo, out int liDx, out int liDy, out int liRange);
        // item 216 used on a target reaches by the use-on rules
        bool lbUseOnKey = lbUseOn && mOUseOnItem != null
            && mOUseOnItem.ID == 216;
        // The target's grid offsets and range come from the target, and the allowed squared
        // distance depends on the use-on item and on telekinesis.
        bool lbReach = UWReachMeasure.Measure(
            UWScene.LevelLoader, lOFeet, liDx, liDy, liRange,
            UWReachRules.GetDistanceSquared(lbUseOnKey, lbTelekinesis),
            lbUseOnKey, UWReachMeasure.SwimLoweringUw2(), true)
            == UWReachMeasure.Result.Reached;
        if (!lbReach)
        {
            // Out of reach: a use-on ends here, while a target spell keeps waiting.
            AddGeneralMessage(CannotReachString);
            if (lbUseOn)
            {
                fEndUseOnClick();
            }
            return;
        }
        fCastTargetOn(lOInfo.ObjectData, lOInfo, false);
    }

    /// <summary>
    /// Applies the waiting target spell or use-on to a carried item,
    /// without a reach measure.
    /// </summary>
    public bool ApplyTargetToItem(UWObject pOItem)
    {
        if (!IsTargetSpellWaiting || pOItem == null)
        {
            return false;
        }

        // Carried items skip the reach measure entirely.
        fCastTargetOn(pOItem, null, true);
        return true;
    }

    private void fCastTargetOn(UWObject pOTarget, UWEntityInfo pOEntity, bool pbCarried)
    {
        if (mOUseOnActor != null)
        {
            // Copy the actor and end the pick before invoking it, so an actor that starts a new
            // use-on or target spell is not wiped by the cleanup afterwards.
            Action<UWObject, UWEntityInfo, bool> lOActor = mOUseOnActor;
            fEndUseOnClick();
            lOActor(pOTarget, pOEntity, pbCarried);
            return;
        }

        // Read the minor, cost and host before CancelSpellTarget resets them to -1, 0 and null.
        int liMinor = miTargetMinor;
        int liCost = miTargetCost;
        IUWSpellHost lIHost = mITargetHost;
        // Stamping the click frame keeps SpellTookClick true for the rest of this frame, so the
        // same press cannot also start a melee swing.
        miSpellClickFrame = Time.frameCount;
        CancelSpellTarget();
        // minor 7 is Study: a target action, not a spell
        bool lbApplied;
        // Minor 7 studies the target, minors below 7 go to the target spell rules, and minors
        // above 7 go to the object spells.
        if (liMinor == 7)
        {
            lbApplied = fStudyMonster(pOTarget, lIHost);
        }
        else if (liMinor < 7)
        {
            lbApplied = UWTargetSpellRulesUw2.Cast(liMinor, pOTarget, lIHost);
        }
        else
        {
            lbApplied = UWObjectSpellUw2.Cast(
                liMinor, pOTarget, pOEntity, pbCarried, this, lIHost);
        }
        // Mana is charged only when the cast applied, the cost is positive and a host exists.
        if (lbApplied && liCost > 0 && lIHost != null)
        {
            lIHost.SpendMana(liCost);
        }
    }

    /// <summary>
    /// A gamepad use-on released on the world object it was chosen to act
    /// on: the same application the next click would make. False when no
    /// use-on is waiting, or the pick is still its own click.
    /// </summary>
    public bool ApplyWaitingUseOn()
    {
        // This is refused while busy, and on the frame the use-on began, so the opening press does
        // not apply it.
        if (mOUseOnActor == null || fBusy || miSpellBeganFrame == Time.frameCount)
        {
            return false;
        }

        fApplyTargetAt(fSpellRay());
        return true;
    }

    /// <summary>A handled use-on click: no leftover target pick.</summary>
    private void fEndUseOnClick()
    {
        miSpellClickFrame = Time.frameCount;
        CancelSpellTarget();
    }

    /// <summary>
    /// Study a monster: the study lines for the target, false when there
    /// are none.
    /// </summary>
    private bool fStudyMonster(UWObject pOTarget, IUWSpellHost pIHost)
    {
        // Hit points are looked up only when the ID's major class is 1 and the host has a world.
        // Otherwise 0 is passed.
        int liHp = pIHost != null && pIHost.World != null
            && UWObjectIds.Major((int)pOTarget.ID) == 1
            ? pIHost.World.CreatureHitPoints(pOTarget) : 0;
        List<string> lOOut = UWObjectSpellRulesUw2.StudyLines(
            GameData, pOTarget, liHp);
        if (lOOut == null)
        {
            return false;
        }
        foreach (string lsLine in lOOut)
        {
            AddMessage(lsLine);
        }
        return true;
    }

    /// <summary>
    /// The spell pick ray: the crosshair centre or the released pointer,
    /// whichever the look state says this frame.
    /// </summary>
    private Ray fSpellRay()
    {
        Camera lOCamera = MeleeCamera;
        if (lOCamera == null)
        {
            return InteractionRay();
        }
        // Legacy always uses the pointer ray when a camera exists. Modern uses the crosshair
        // unless the pointer is free with a mouse.
        return UWGameScreenUw2.IsModernScheme && (UWPointer.IsLookLocked
            || !UWPointer.HasMouse)
            ? InteractionRay()
            : lOCamera.ScreenPointToRay(UWPointer.Position);
    }

    /// <summary>
    /// Stamps the waiting projectile onto the NEXT world click; with a
    /// locked modern look the cast fires it at once.
    /// </summary>
    public void BeginSpellMissile(int piProjectileId, int piBaseDamage, int piSpeedByte,
        int piManaCost)
    {
        mOSpell.BeginProjectile(piProjectileId, piBaseDamage, piSpeedByte, piManaCost);
        miSpellBeganFrame = Time.frameCount;
        // With a locked modern look, the cast press itself fires the bolt. FireSpellMissile stamps
        // the click frame, so no swing starts from it.
        if (UWGameScreenUw2.IsModernScheme && UWPointer.IsLookLocked)
        {
            // hold-to-aim flies it: the click itself releases the bolt
            FireSpellMissile();
            return;
        }
        fSayChooseTarget(false);
    }

    public void CancelSpellMissile()
    {
        mOSpell.Cancel();
    }

    /// <summary>
    /// Flies the waiting bolt along the current aim. The mana cost lands
    /// only on a fired bolt. Shared by the legacy and modern click paths.
    /// </summary>
    public void FireSpellMissile()
    {
        if (!IsSpellWaiting)
        {
            return;
        }
        miSpellClickFrame = Time.frameCount;
        // Read every pending field before Cancel clears them. Cancel runs before the loader check,
        // so a missing loader or data drops the bolt and spends no mana.
        int liProjectileId = mOSpell.ProjectileId;
        int liSpeed = mOSpell.ProjectileSpeedByte;
        int liDamage = mOSpell.ProjectileBaseDamage;
        int liManaCost = mOSpell.TakeManaCost();
        UWLevelLoader lOLoader = LevelLoader;
        DataImport lOData = GameData;
        mOSpell.Cancel();
        if (lOLoader == null || lOData == null)
        {
            return;
        }

        AimMissile(liSpeed, out int liHeading, out int liPitch);
        int liLaunchSound = UWGameSession.Current != null
            ? UWGameSession.Current.Game.Combat.SpellMissileLaunchSound(liProjectileId)
            : SpellLaunchSound;
        UWMissiles lOMissiles = UWMissiles.Ensure(lOLoader);
        if (lOMissiles.LaunchFromPlayer(null, liProjectileId,
            liHeading, liPitch, liSpeed, liDamage,
            UWRunicMagic.GetProjectileDamageType(liProjectileId, lOData.ObjectProperties),
            UWRunicMagic.GetProjectileImpactId(liProjectileId),
            this, 63, liLaunchSound) == null)
        {
            // no room for the bolt: nothing flies and no mana is spent
            AddGeneralMessage(NoRoomForSpellString);
            return;
        }

        // Mana is spent only after LaunchFromPlayer returns a missile, so a bolt that fails to
        // launch costs nothing.
        if (liManaCost > 0 && MeleeVitals != null)
        {
            MeleeVitals.SpendMana(liManaCost);
        }
    }

    private void fUpdateSpellAim(UWGameScreenUw2 pOScreen)
    {
        // the cast click itself must not aim
        if (!IsAnySpellWaiting || fBusy || miSpellBeganFrame == Time.frameCount)
        {
            return;
        }
        if (IsTargetSpellWaiting)
        {
            fUpdateTargetClick(pOScreen);
            return;
        }
        if (UWGameScreenUw2.IsModernScheme)
        {
            bool lbFree = !UWPointer.IsLookLocked && UWPointer.HasMouse;
            // A free pointer fires on the left button. A locked look fires on the mapped attack
            // action.
            if (!(lbFree ? UWMouseButtons.LeftPressed : fModernAttack != null
                && UWMouseButtons.PressedFree(fModernAttack)))
            {
                return;
            }

            // free-look only: a click over a modern window belongs to that
            // window. Locked: the click fires.
            if (lbFree && pOScreen.IsOverModernWindow(UWPointer.Position))
            {
                return;
            }
            FireSpellMissile();
            return;
        }

        // legacy: a waiting projectile fires on the right click in the
        // view, off the same right-button edge as the melee press.
        Mouse lORight = UWMouseButtons.GameMouse;
        // The right-button edge here is the same one fWentDown reads, and the stamped click frame
        // then blocks the swing.
        if (lORight != null && UWPointer.Pressed(lORight.rightButton)
            && pOScreen.IsInView(UWPointer.Position))
        {
            FireSpellMissile();
        }
    }

    /// <summary>A click on the world casts the waiting spell on the object.</summary>
    private void fUpdateTargetClick(UWGameScreenUw2 pOScreen)
    {
        if (UWGameScreenUw2.IsModernScheme)
        {
            bool lbFree = !UWPointer.IsLookLocked && UWPointer.HasMouse;
            if (!(lbFree ? UWMouseButtons.LeftPressed : fModernAttack != null
                && UWMouseButtons.PressedFree(fModernAttack)))
            {
                return;
            }

            // free-look only (see the projectile pick above): a click over
            // a modern window belongs to that window.
            if (lbFree && pOScreen.IsOverModernWindow(UWPointer.Position))
            {
                return;
            }
            fApplyTargetAt(fSpellRay());
            return;
        }

        Mouse lORight = UWMouseButtons.GameMouse;
        if (lORight != null && UWPointer.Pressed(lORight.rightButton)
            && pOScreen.IsInView(UWPointer.Position))
        {
            fApplyTargetAt(fSpellRay());
        }
    }

    /// <summary>
    /// Reports a spell hit through the hit feedback.
    /// </summary>
    public void ReportSpellHit(UWEntityInfo pOTarget, UWDamageable pODamageable, Vector3 pOPoint)
    {
        mOFeedback.ReportSpellHit(pOTarget, pODamageable, pOPoint);
    }

    /// <summary>
    /// The melee attack range.
    /// </summary>
    private const float Reach = 48f;
    /// <summary>"Not enough room!"</summary>
    private const int NoRoomForSpellString = 272;
    /// <summary>"Can't reach that far."</summary>
    private const int CannotReachString = 108;
    private const int SpellLaunchSound = 40;
    private UWPlayerMelee mOMelee;
    private UWPlayerMissiles mOMissiles;
    private UWHitFeedback mOFeedback;
    private readonly UWPendingSpellState mOSpell = new UWPendingSpellState();
    private int miSpellClickFrame = -1;
    private int miSpellBeganFrame = -1;
    private int miDropFrame = -1;
    private int miTargetMinor = -1;
    private bool mbAimed, mbFireMode, mbRefused;

    /// <summary>
    /// True while a fire-mode swing is aimed.
    /// </summary>
    public bool IsAiming { get; private set; }

    private static bool fModal => UWGameScreenUw2.IsModalOpen;

    private static bool fBusy
    {
        get
        {
            // conversation and map screens are their own modes: the swing
            // pose would hide the screen's page slices over the world
            return UWConversationScreenUw2.IsOpen
                || UWMapScreenUw2.IsOpen
                || UWGameScreenUw2.IsOptionsOpen
                || UWGameScreenUw2.IsAskingCount
                // the options panel suspends world input
                || UWControlScheme.Shared != null
                && UWControlScheme.Shared.IsWorldInputBlocked
                || UWGameScreenUw2.IsAskingYesNo
                || UWGameScreenUw2.IsWaitingForPage
                // roamer dialogue holds the shot too
                || UWRoamingSight.IsAnyRunning
                || UWVitalsUw2.PlayerParalysed
                || UWVitalsUw2.PlayerAsleepInVoid;
        }
    }

    /// <summary>
    /// Plays the swing per frame and lands the blow on the strike frame.
    /// </summary>
    private void Update()
    {
        UWGameScreenUw2 lOScreen = UWGameScreenUw2.Current;
        UWVitalsUw2 lOVitals = UWVitalsUw2.Current;
        if (lOScreen == null || lOVitals == null || lOVitals.Vitals == null)
        {
            return;
        }

        // modal state (options/paging/conversation/count) = attack is a no-op
        if (fModal)
        {
            return;
        }

        // Spell aim runs before the press check below, so a click that resolves or fires a spell
        // has already stamped miSpellClickFrame when mbAimed is computed.
        fUpdateSpellAim(lOScreen);

        if (fWentDown())
        {
            // mbAimed is recomputed only on a press frame and otherwise keeps its value until the
            // next press or ClearFight.
            mbAimed = !SpellTookClick && miDropFrame != Time.frameCount
                // a pending spell or a drop press owns the click: no melee
                // swing under it
                && fCanAim(lOScreen) && fPressed(lOScreen);
        }
        // A refusal lasts until the button is let go, so holding the attack with no ammunition
        // does not retry every frame.
        if (mbRefused && !fHeld())
        {
            mbRefused = false;
        }

        // idle: an aimed, held press begins a new swing
        if (mePhase == PhaseEnum.None)
        {
            if (fCanBegin(lOScreen) && mbAimed && fHeld() && !mbRefused)
            {
                fBegin(lOScreen);
            }
            return;
        }

        if (!lOScreen.IsSwinging)
        {
            fFinish(lOScreen);
            return;
        }

        int liFlag = lOScreen.SwingFlag;
        // a busy state counts as a release
        bool lbHeld = !fBusy && fHeld();

        if (mbFireMode)
        {
            fUpdateShot(lOScreen, liFlag, lbHeld);
            return;
        }

        if (mePhase == PhaseEnum.Raising)
        {
            // SwingFlag below 64 is the raise, exactly 64 is the hold point, and 128 is the
            // strike.
            if (liFlag < 64)
            {
                // released before its turn: back to idle, no swing
                if (!lbHeld)
                {
                    lOScreen.CancelSwing();
                    fFinish(lOScreen);
                }
                return;
            }
            if (liFlag == 64)
            {
                // at its turn: hold on the release frame while it stays
                // down, charging at the rules' charge step
                if (lbHeld)
                {
                    lOVitals.Vitals.MakeNoise(10);
                    // The rules give the step in milliseconds. For example, 100 ms becomes a 0.1 s
                    // step.
                    mOState.StepCharge(Time.deltaTime,
                        UWRules.Current.Combat.Player.ChargeStepMilliseconds / 1000f);
                    // Integer division: PlayPow 0 to 11 shows 1, 12 to 23 shows 2, and 24 shows 3.
                    lOScreen.ShowPower(mOState.PlayPow / 12 + 1);
                }
                else
                {
                    mOState.Release(true);
                    mePhase = PhaseEnum.Released;
                    lOScreen.ResumeSwing();
                }
                return;
            }
        }

        // The Struck phase guards this block, so the strike frame is handled exactly once per
        // swing even if flag 128 lasts several frames.
        if (liFlag == 128 && mePhase != PhaseEnum.Struck)
        {
            // the strike frame, exactly once per swing
            if (mePhase == PhaseEnum.Raising)
            {
                // A swing that reaches 128 while still Raising is released here, so its blow is
                // still pending when it lands.
                mOState.Release(true);
            }
            mePhase = PhaseEnum.Struck;
            lOScreen.ShowPower(0);
            lOVitals.Vitals.MakeNoise(15);
            // The blow lands only when the state still holds a pending one, which it hands out
            // once.
            if (mOState.TakePendingBlow())
            {
                fStrike(lOVitals);
            }
        }
    }

    /// <summary>
    /// Fire-mode swing: at its turn the aim shows and holds while the
    /// button stays down, then the shot flies on release.
    /// </summary>
    private void fUpdateShot(UWGameScreenUw2 pOScreen, int piFlag, bool pbHeld)
    {
        if (piFlag < 64)
        {
            // released before its turn: back to idle, nothing thrown
            if (!pbHeld)
            {
                pOScreen.CancelSwing();
                fFinish(pOScreen);
            }
            return;
        }
        // The first frame at the turn only raises the aim, showing power 9. Release is checked
        // from the next frame on.
        if (!IsAiming)
        {
            IsAiming = true;
            pOScreen.ShowPower(9);
            return;
        }
        if (pbHeld)
        {
            return;
        }

        // window check: a click on the status panel is not a throw
        if (!fBusy)
        {
            if (UWGameScreenUw2.IsModernScheme || pOScreen.IsInView(UWPointer.Position))
            {
                mOMissiles.TryShoot();
            }
        }
        pOScreen.StopSwing();
        fFinish(pOScreen);
    }

    /// <summary>
    /// Drops any swing in progress at once.
    /// </summary>
    public void ClearFight()
    {
        // mbAimed clears even when no swing is running, so a stale aim cannot start one later.
        mbAimed = false;
        if (mePhase == PhaseEnum.None || UWGameScreenUw2.Current == null)
        {
            return;
        }
        UWGameScreenUw2.Current.StopSwing();
        fFinish(UWGameScreenUw2.Current);
    }

    /// <summary>Idles the attack state and restores the icon.</summary>
    private void fFinish(UWGameScreenUw2 pOScreen)
    {
        // Every swing exit comes through here, which resets fire mode, aim, charge and the power
        // icon together.
        mePhase = PhaseEnum.None;
        mbFireMode = false;
        IsAiming = false;
        mOState.IsAttacking = false;
        mOState.ClearCharge();
        pOScreen.ShowPower(0);
    }

    /// <summary>Aim is allowed: no modal, no cursor item in hand.</summary>
    private static bool fCanAim(UWGameScreenUw2 pOScreen)
    {
        return !fBusy
            && pOScreen.Inventory != null && pOScreen.Inventory.CursorItem == null;
    }

    /// <summary>Only a ready weapon may start a swing; releases finish anyway.</summary>
    private static bool fCanBegin(UWGameScreenUw2 pOScreen)
    {
        return fCanAim(pOScreen) && pOScreen.IsWeaponReady;
    }

    /// <summary>The mapped slot, null before the settings load.</summary>
    private static InputAction fModernAttack
    {
        get
        {
            return UWControlScheme.SharedControls == null ? null
                : UWControlScheme.SharedControls[UWAct.Attack];
        }
    }

    private static bool fWentDown()
    {
        // the modern scheme uses the mapped attack action
        if (UWGameScreenUw2.IsModernScheme)
        {
            return fModernAttack != null && UWMouseButtons.PressedFree(fModernAttack);
        }
        return UWMouseButtons.GameMouse != null
            && UWPointer.Pressed(UWMouseButtons.GameMouse.rightButton);
    }

    /// <summary>
    /// A fresh attack press that may start a swing: modern, the mapped
    /// action from a gamepad or over the world; legacy, the right button
    /// in the view under the fight command (with no command it looks).
    /// </summary>
    private static bool fPressed(UWGameScreenUw2 pOScreen)
    {
        if (UWGameScreenUw2.IsModernScheme)
        {
            // a gamepad press counts anywhere; a mouse press only over the world
            return fModernAttack != null
                && UWMouseButtons.PressedFree(fModernAttack)
                && (UWGamepad.IsFromGamepad(fModernAttack)
                || UWModernUi.Session == null || UWModernUi.Session.World.IsMouseInWorld);
        }
        Mouse lORight = UWMouseButtons.GameMouse;
        return UWGameScreenUw2.Command == UWGameScreenUw2.CommandEnum.Fight
            && lORight != null && UWPointer.Pressed(lORight.rightButton)
            && pOScreen.IsInView(UWPointer.Position);
    }

    private static bool fHeld()
    {
        if (UWGameScreenUw2.IsModernScheme)
        {
            return fModernAttack != null && fModernAttack.IsPressed();
        }
        return Mouse.current != null && UWPointer.Held(Mouse.current.rightButton);
    }

    /// <summary>
    /// The last swing's weapon kind: 3 missile fire mode, 4 the no-ammo
    /// refusal, else the combat rules' kind for the weapon in hand.
    /// </summary>
    public static int LastPlayerWeaponKind { get; private set; }

    /// <summary>
    /// Starts a swing: fire mode when a launcher is held with ammunition,
    /// the attack kind by pitch or pointer, then the charge at the
    /// weapon's attack speed.
    /// </summary>
    private void fBegin(UWGameScreenUw2 pOScreen)
    {
        mbFireMode = mOMissiles.HoldsLauncher();
        // fire mode needs ammunition; dry, the swing is refused
        if (mbFireMode && !mOMissiles.CheckAmmunitionToBegin())
        {
            mbFireMode = false;
            mbRefused = true;
            // A refused swing still records kind 4 but leaves the phase at None.
            LastPlayerWeaponKind = 4;
            return;
        }
        UWObject lOWeapon = fWeapon(pOScreen);
        // With no weapon, ID 15 is used for the kind lookup.
        LastPlayerWeaponKind = mbFireMode
            ? 3 : UWGameSession.Current.Game.Combat.PlayerWeaponKind(
                lOWeapon == null ? 15 : lOWeapon.ID);
        // modern picks the attack kind by camera pitch, legacy by the
        // pointer's height in the view
        Camera lOCamera = UWViewpoint.Current;
        UWDataImport.UWData.AttackTypes lePitch = UWGameScreenUw2.IsModernScheme
            && lOCamera != null
            ? UWPlayerAttackState.KindOfPitch(-Mathf.DeltaAngle(
                0f, lOCamera.transform.eulerAngles.x))
            : UWPlayerAttackState.KindOfThird(pOScreen.ViewHeightOf(UWPointer.Position));
        mOState.SetKind(lePitch);
        // legacy also picks the column from the pointer
        if (!UWGameScreenUw2.IsModernScheme)
        {
            mOState.SetColumn(
                UWPlayerAttackState.ColumnOfThird(pOScreen.ViewAcrossOf(UWPointer.Position)));
        }

        mOState.Begin(fChargeSpeed(pOScreen));
        mePhase = PhaseEnum.Raising;
        pOScreen.BeginSwing(lePitch);
        pOScreen.ShowPower(1);
    }

    /// <summary>
    /// The weapon's attack speed from the class properties; fists and
    /// unknown weapons use 15.
    /// </summary>
    private static int fChargeSpeed(UWGameScreenUw2 pOScreen)
    {
        DataImport lIData = UWScene.LevelLoader != null
            ? UWScene.LevelLoader.UWDataImporter : null;
        UWObjectClassProperties.MeleeWeapon lOWeapon;
        if (lIData == null || lIData.ObjectClassProperties == null
            || !lIData.ObjectClassProperties.TryGetMeleeWeapon(fWeaponId(pOScreen), out lOWeapon)
            || lOWeapon.AttackSpeed <= 0)
        {
            // Speed 15 also applies when the data is missing or the table gives a speed of zero or
            // less.
            return 15;
        }
        return lOWeapon.AttackSpeed;
    }

    /// <summary>The item in the active hand slot, null for a fist.</summary>
    private static UWObject fWeapon(UWGameScreenUw2 pOScreen)
    {
        return pOScreen.Inventory == null ? null
            : pOScreen.Inventory.GetEquipped(
                UWInventoryModel.FromSavegameSlot(pOScreen.WeaponHandSlot));
    }

    /// <summary>The weapon id for the melee table, 15 for a fist or a non-weapon.</summary>
    private static int fWeaponId(UWGameScreenUw2 pOScreen)
    {
        UWObject lOWeapon = fWeapon(pOScreen);
        // Any ID above 15 falls back to 15. For example, ID 20 measures as 15.
        return lOWeapon != null && lOWeapon.ID <= 15 ? lOWeapon.ID : 15;
    }

    private void fStrike(UWVitalsUw2 pOPlayer)
    {
        // armor hit-point state reflects the struck phase
        pOPlayer.RefreshStatus();
        mOMelee.Strike();
    }

    /// <summary>
    /// The thrown missile's base damage.
    /// </summary>
    public int GetThrownMissileBaseDamage(int piObjectId)
    {
        return mOMissiles.GetThrownMissileBaseDamage(piObjectId);
    }

    public int GetThrownMissileDamageType(int piObjectId)
    {
        return mOMissiles.GetThrownMissileDamageType(piObjectId);
    }

    /// <summary>Look lines go to the message scroll.</summary>
    public void AddLookLine(string psLine)
    {
        AddMessage(psLine);
    }

    /// <summary>
    /// One general-message string from block 1.
    /// </summary>
    public string GetGeneralMessage(int piIndex)
    {
        return UWText.Block(GameData, 1, piIndex, string.Empty);
    }

    /// <summary>
    /// Shows every non-empty leading line, then the text.
    /// </summary>
    public void ShowPagedText(string psText, params string[] psLeading)
    {
        // Null or empty leading lines are skipped, but the text itself is always added.
        foreach (string lsLine in psLeading)
        {
            if (!string.IsNullOrEmpty(lsLine))
            {
                AddMessage(lsLine);
            }
        }
        AddMessage(psText);
    }

    /// <summary>Worn armor pieces degrade on a critical hit.</summary>
    public void WearOnCriticalHit(int piPart)
    {
        mOMelee.WearOnCriticalHit(piPart);
    }

    /// <summary>
    /// Entity melee lands through UWPlayerMelee, a plain helper: the loop
    /// coroutine runs here.
    /// </summary>
    Coroutine IUWMeleeHost.StartCoroutine(IEnumerator pOWork)
    {
        // The coroutine runs on this component, so it stops when this object is destroyed or
        // deactivated.
        return StartCoroutine(pOWork);
    }
}
