using UnityEngine;
using UWDataImport.UWData;

/// <summary>
/// A spell casting in progress, waiting for the player to fire its projectile
/// or pick its target.
/// </summary>
public sealed class UWPendingSpell
{
    public UWPendingSpell(Interaction pOInteraction) { mOInteraction = pOInteraction; }

    private readonly Interaction mOInteraction;
    private const int NoRoomForSpellMessage = 256;
    private const int NothingHappensMessage = 272;

    private readonly UWPendingSpellState mOState = new UWPendingSpellState();

    public bool IsTargeting => mOState.IsTargeting;

    /// <summary>
    /// A caster-aimed spell, waiting for the world the cursor can reach.
    /// </summary>
    public bool IsTargetSpellPending => mOState.IsTargetSpellPending;

    /// <summary>
    /// The cursor while aiming.
    /// </summary>
    public int Cursor => IsTargetSpellPending ? 10 : 9;

    /// <summary>
    /// Launches the pending spell's projectile from the player's eye.
    /// </summary>
    public void Fire()
    {
        if (!IsTargeting)
        {
            return;
        }
        fLaunchSpellProjectile();
        // The casting is dropped even when nothing flew. Mana is spent only when a missile was
        // made.
        mOState.ForgetProjectile();
    }

    /// <summary>
    /// Launches the pending projectile spell from a given spot: the tile and
    /// coordinates are the origin. Consumes the pending casting and reports
    /// whether a missile was launched.
    /// </summary>
    public bool LaunchFromSpot(int piTileX, int piTileY,
                               int piXPos, int piYPos, int piZPos, int piHeading)
    {
        UWLevelLoader OLv = mOInteraction.LevelLoader;
        // A negative id means no projectile spell is pending.
        if (mOState.ProjectileId < 0 || OLv == null)
        {
            return false;
        }
        // Copied first, because the casting is consumed whether or not the launch succeeds. No
        // mana is spent on this path.
        int id = mOState.ProjectileId;
        mOState.ForgetProjectile();

        return UWMissiles.Ensure(OLv).LaunchFromSpot(
            id, piTileX, piTileY, piXPos, piYPos, piZPos, piHeading,
            0,                                   // horizontal
            mOState.ProjectileSpeedByte, mOState.ProjectileBaseDamage,
            UWRunicMagic.GetProjectileDamageType(id, fObjectProperties),
            UWRunicMagic.GetProjectileImpactId(id)) != null;
    }

    /// <summary>
    /// Null when there is no game data; it is passed on as it is to the damage-type lookup.
    /// </summary>
    private UWObjectProperties fObjectProperties
    {
        get
        {
            if (mOInteraction.GameData == null)
            {
                return null;
            }
            return mOInteraction.GameData.ObjectProperties;
        }
    }

    /// <summary>
    /// If the control scheme's policy says the pending projectile spell flies
    /// when the pointer is locked, fires it; while a target spell is pending or
    /// the pointer is unlocked, asks the player to choose a target instead.
    /// Does nothing for other schemes.
    /// </summary>
    public void AfterModernCast()
    {
        if (!UWControlScheme.Ui.Policy.ProjectileFliesWhenPointerLocked || !IsTargeting)
        {
            return;
        }
        if (IsTargetSpellPending || UWControlScheme.Ui.IsPointerUnlocked)
        {
            mOInteraction.AddMessage(UWText.T("prompt.choose_target"));
            return;
        }
        Fire();
    }

    public void Cancel()
    {
        mOState.Cancel();
    }

    public void CancelProjectile()
    {
        mOState.ForgetProjectile();
    }

    // Holds on to a projectile spell until the player launches it
    // (UpdateTargeting).
    public void BeginProjectile(int piProjectileId, int piDamage, int piSpeed, int piManaCost)
    {
        // The mana cost is held here and spent only once a missile exists.
        mOState.BeginProjectile(piProjectileId, piDamage, piSpeed, piManaCost);
    }

    /// <summary>
    /// Hold a caster-aimed spell until the player picks its world target.
    /// </summary>
    public void BeginTarget(int piMajorClass, int piMinorClass)
    {
        mOState.BeginTarget(piMajorClass, piMinorClass);
    }

    private void fApplyTargetSpell(Vector2 pOAt)
    {
        Ray OAim = Camera.main != null
            ? Camera.main.ScreenPointToRay(pOAt)
            : default;
        UWEntityInfo OTarget = Camera.main != null
            ? UWWorldPicker.Measure(OAim).SpellTarget
            : null;

        // With no camera or nothing under the point, the target spell stays pending for another
        // click.
        if (OTarget == null)
        {
            return;
        }

        if (!mOInteraction.CanReach(OTarget,
             UWReachRules.GetDistanceSquared(false, mOInteraction.HasTelekinesis), false))
        {
            // Out of reach: the target spell stays pending, since TakeTarget has not run.
            mOInteraction.AddGeneralMessage(95);
            return;
        }

        // From here on the target spell is consumed, whichever branch casts it.
        mOState.TakeTarget(out int iMajor, out int iMinor);
        // Minor class 11 goes to UWMiscSpell; any other goes to UWTargetSpell.
        if (iMinor == 11)
        {
            UWMiscSpell.CastOnTarget(
                iMajor, OTarget, mOInteraction, mOInteraction.LevelLoader);
            return;
        }
        if (UWTargetSpell.Cast(iMajor, OTarget)
            == UWTargetSpellRules.Result.NothingHappens)
        {
            mOInteraction.AddGeneralMessage(NothingHappensMessage);
        }
    }

    /// <summary>
    /// Resolves a click on an item in the player's inventory while a spell is
    /// pending.
    /// </summary>
    public UWPendingSpellState.InventoryClickOutcome ResolveInInventory(
        UWObject pOItem,
        UWPendingSpellState.InventoryPolicy pePolicy)
    {
        UWPendingSpellState.InventoryClickOutcome eOutcome;
        eOutcome = mOState.ResolveInventoryClick(
            pePolicy,
            pOItem != null,
            out int iMinor,
            out int iMajor);
        // Only an outcome of AppliedToTarget casts here; other outcomes are left to the caller.
        if (eOutcome == UWPendingSpellState.InventoryClickOutcome.AppliedToTarget
            && iMajor == 11)
        {
            UWMiscSpell.CastOnItem(iMinor, pOItem, mOInteraction);
        }
        return eOutcome;
    }

    /// <summary>
    /// False only when nothing is pending; true means a spell was pending this frame, whether or
    /// not it resolved.
    /// </summary>
    public bool UpdateTargeting()
    {
        if (!IsTargeting)
        {
            return false;
        }

        bool bPrimary = UWMouseButtons.PressedFree(
            mOInteraction.Input.Interact);
        bool bSecondary = UWMouseButtons.LeftPressed;
        if (!bPrimary && !bSecondary)
        {
            // No confirm this frame; the spell keeps waiting.
            return true;
        }

        // The scheme owns where the shot starts — the pointer or the crosshair —
        // and whether each confirm may release it.
        if (!UWControlScheme.Ui.TryGetSpellTargetPoint(
                bPrimary, bSecondary, out Vector2 OAt))
        {
            // The scheme gave no point, so the spell stays pending.
            return true;
        }

        // A caster-aimed spell takes what the cursor reaches instead of flying.
        if (mOState.IsTargetSpellPending)
        {
            fApplyTargetSpell(OAt);
            return true;
        }

        // Without a camera the launch returns early, yet the projectile below is still forgotten.
        Ray? OCrosshair = Camera.main != null
            ? Camera.main.ScreenPointToRay(OAt)
            : (Ray?)null;
        fLaunchSpellProjectile(OCrosshair);
        mOState.ForgetProjectile();
        return true;
    }

    private void fLaunchSpellProjectile(Ray? pOAim = null)
    {
        UWLevelLoader OLv   = mOInteraction.LevelLoader;
        UWGameUI      UI    = mOInteraction.GameUi;

        // Returns with no message and no mana spent.
        if (OLv == null || Camera.main == null)
        {
            return;
        }

        Transform OCam = Camera.main.transform;
        int iYawByte, iPitchByte;

        // With the interface pointer as the aim source the shot leaves from the
        // pointer's place in the view; otherwise it rides the given ray, or the
        // interaction ray without one.
        if (UWControlScheme.Ui.Policy.AimSource == UWAimSource.InterfacePointer
            && UI != null)
        {
            UWPlayerThrow.GetPointerInView(UI, UWPointer.Position,
                out int iScreenX, out int iScreenY);
            UWPlayerThrow.GetMissileAim(
                iScreenX, iScreenY, OCam, out iYawByte, out iPitchByte);
        }
        else
        {
            Ray ORay = pOAim ?? mOInteraction.InteractionRay();
            UWMissiles.AimFromDirection(
                ORay.direction, mOState.ProjectileSpeedByte,
                out iYawByte, out iPitchByte);
        }

        int iBase = mOState.ProjectileId;
        UWMissile OSpell = UWMissiles.Ensure(OLv).LaunchFromPlayer(
            null, iBase, iYawByte, iPitchByte,
            mOState.ProjectileSpeedByte, mOState.ProjectileBaseDamage,
            UWRunicMagic.GetProjectileDamageType(iBase, fObjectProperties),
            UWRunicMagic.GetProjectileImpactId(iBase), mOInteraction,
            63, 10);
        // No missile was made: the player is told, and no mana is taken.
        if (OSpell == null)
        {
            mOInteraction.AddGeneralMessage(
                NoRoomForSpellMessage);
            return;
        }

        int iManaCost = mOState.TakeManaCost();
        UWCharacter OWearer = mOInteraction.Character;
        // A zero cost or no character spends nothing.
        if (iManaCost > 0 && OWearer != null)
        {
            OWearer.Vitals.SpendMana(iManaCost);
        }
    }
}
