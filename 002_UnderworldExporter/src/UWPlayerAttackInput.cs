using UWDataImport.UWData;
using UnityEngine;

// The player's attack input: the press chooses the attack's kind and starts the charge, and
// the release (or the pending blow) resolves it.

public sealed class UWPlayerAttackInput
{
    private readonly Interaction mOInteraction;
    private readonly UWPlayerAttackState mOState;
    private readonly UWPlayerMelee mOMelee;
    private readonly UWPlayerMissiles mOMissiles;
    // A click that was refused (no ammunition) is not answered again until it is released.
    private bool mbRefusedUntilRelease;

    public UWPlayerAttackInput(Interaction pOInteraction, UWPlayerAttackState pOState,
        UWPlayerMelee pOMelee, UWPlayerMissiles pOMissiles)
    {
        mOInteraction = pOInteraction;
        mOState = pOState;
        mOMelee = pOMelee;
        mOMissiles = pOMissiles;
    }

    public UWPlayerAttackState State { get { return mOState; } }

    private UWDataImport.DataImport fData()
    {
        return mOInteraction.GameData;
    }

    private UWCharacter fCharacter()
    {
        return mOInteraction.Character;
    }

    private UWInventory fInventory()
    {
        return mOInteraction.Inventory;
    }

    private UWGameUI fUi()
    {
        return mOInteraction.GameUi;
    }

    // An attack with a ranged weapon whose windup is complete, in combat mode.
    public bool IsRangedTargeting
    {
        get
        {
            UWCharacter oCharacter = fCharacter();
            return mOInteraction.IsCombatModeActive && mOState.IsAttacking
                && oCharacter != null && oCharacter.Weapon.HasRangedWeapon && oCharacter.Weapon.IsWindupComplete;
        }
    }

    // The attack button: the interact button when the right button attacks, the modern
    // attack button otherwise.
    public UnityEngine.InputSystem.InputAction AttackButton()
    {
        return UWControlScheme.Ui.Policy.RightButtonAttacks ? mOInteraction.Input.Interact : mOInteraction.Input.ModernAttack;
    }

    public void UpdatePress()
    {
        UWCharacter oCharacter = mOInteraction.Character;
        UnityEngine.InputSystem.InputAction trigger = AttackButton();

        // Cleared before the press checks below, so once the button is up the next press may begin
        // an attack again.
        if (mbRefusedUntilRelease && !trigger.IsPressed())
        {
            mbRefusedUntilRelease = false;
        }

        // Pad origin and viewport aim are fixed on the press frame and kept for as long as the
        // button is held.
        if (trigger.WasPressedThisFrame())
        {
            // A gamepad press counts as the pad's only while the pad pointer does not take it;
            // a paging press does not aim at the world.
            mOState.FromPad = UWGamepad.IsFromGamepad(trigger) && !UWInput.PadPointerTakes(trigger);
            mOState.PressInViewport = UWControlScheme.Ui.PressAimsAtWorld(mOState.FromPad)
                && !mOInteraction.IsPagingPress;
        }

        // This is checked on every held frame, not only on the press frame, so a button still held
        // once no attack or blow is pending begins a new one.
        if (mOInteraction.IsCombatModeActive && !mOState.IsAttacking && !mOState.BlowPending
            && mOState.PressInViewport
            && oCharacter != null && oCharacter.Weapon.CanAttack
            && trigger.IsPressed() && !UWPlayerInput.ConsumesRightClick())
        {
            UWControlScheme oScheme = mOInteraction.ControlScheme;
            if (oScheme == null || !oScheme.IsWorldInputBlocked)
            {
                if (mOState.FromPad || mOInteraction.MouseInWorld())
                {
                    fBeginAttack();
                }
            }
        }

        if (mOInteraction.IsCombatModeActive)
        {
            fUpdateWeaponType();
        }
    }

    // A right-button press can itself start an attack.
    public void BeginFromRightPress()
    {
        UWCharacter oCharacter = mOInteraction.Character;
        if (mOState.PressInViewport && (oCharacter == null || oCharacter.Weapon.CanAttack))
        {
            fBeginAttack();
        }
    }

    public void UpdateReleaseOrCharge(bool pbRightClickFree)
    {
        UWCharacter oCharacter = mOInteraction.Character;
        UnityEngine.InputSystem.InputAction trigger = AttackButton();

        if (pbRightClickFree && trigger.WasReleasedThisFrame()
            && mOInteraction.IsCombatModeActive && mOState.IsAttacking)
        {
            // Without a character the windup counts as complete.
            mOState.Release(oCharacter == null || oCharacter.Weapon.IsWindupComplete);

            if (mOMissiles.HoldsLauncher())
            {
                // Read before IsAttacking is cleared below, because IsRangedTargeting needs it
                // true.
                bool bWasTargeting = IsRangedTargeting;

                // A launcher resolves its shot here, so no blow is left pending for
                // OnAttackConnected.
                mOState.BlowPending = false;
                // A projectile only leaves for a release that completed the windup and aims at
                // the world.
                if (bWasTargeting && (mOState.FromPad || UWControlScheme.Ui.PressAimsAtWorld(false)))
                {
                    fResolveAttack();
                }
            }

            if (oCharacter != null)
            {
                oCharacter.Weapon.ReleaseAttack();
            }

            mOState.IsAttacking = false;
            mOState.ClearCharge();
            mOInteraction.CancelWorldPointer();
            return;
        }

        if (trigger.IsPressed())
        {
            fUpdateCharge(Time.deltaTime);
        }
        else if (!trigger.IsPressed() && mOState.IsAttacking)
        {
            mOState.ClearCharge();
            mOState.IsAttacking = false;
        }
    }

    // The charge advances by time, in steps of the rules' charge-step length.
    private void fUpdateCharge(float pfDeltaSeconds)
    {
        UWCharacter oCharacter = mOInteraction.Character;
        // Only a melee attack past its windup charges; a ranged weapon never does. Without a
        // character the charge runs.
        if (!mOState.IsAttacking || (oCharacter != null
            && (!oCharacter.Weapon.IsWindupComplete || oCharacter.Weapon.HasRangedWeapon)))
        {
            return;
        }

        // The rule is in milliseconds and is turned into seconds here: a 250 ms step becomes 0.25.
        float fMsPerStep = UWDataImport.UWData.UWRules.Current.Combat.Player.ChargeStepMilliseconds / 1000f;
        mOState.StepCharge(pfDeltaSeconds, fMsPerStep);
    }

    // Called when the blocked blow's windup freeze ends.
    public void OnAttackConnected()
    {
        if (!mOState.TakePendingBlow())
        {
            return;
        }
        fResolveAttack();
    }

    // What the swing does: an equipped launcher with ammunition fires a projectile; anything
    // else is a melee strike.
    private void fResolveAttack()
    {
        // A pending kind of Blow resolves nothing here.
        if (mOInteraction.GameData == null || mOState.PendingKind == AttackTypes.Blow)
        {
            return;
        }
        if (mOMissiles.TryShoot())
        {
            return;
        }
        mOMelee.Strike();
    }

    private void fBeginAttack()
    {
        if (mbRefusedUntilRelease)
        {
            return;
        }
        // Refusing marks the click, so a held button does not retry every frame.
        if (!mOMissiles.CheckAmmunitionToBegin())
        {
            mbRefusedUntilRelease = true;
            return;
        }

        fChooseAttackKind();
        mOState.Begin(fGetChargeSpeed());
    }

    // The attack speed of the equipped main-hand weapon sets the charge rate; without a weapon
    // (or past the weapons' IDs) the fists' entry is read.
    private int fGetChargeSpeed()
    {
        UWInventory oInventory = mOInteraction.Inventory;
        UWDataImport.DataImport oGameData = mOInteraction.GameData;
        UWObject oWeapon = oInventory == null ? null : oInventory.GetEquipped(oInventory.MainHandSlot);
        // No weapon, or an ID above 15, reads entry 15: an ID of 20 reads entry 15.
        int iWeaponId = oWeapon == null ? 15 : (oWeapon.ID <= 15 ? oWeapon.ID : 15);

        UWObjectClassProperties.MeleeWeapon oProperties = default(UWObjectClassProperties.MeleeWeapon);
        // A missing entry, or a speed of zero or less, falls back to 15.
        return oGameData != null && oGameData.ObjectClassProperties != null
            && oGameData.ObjectClassProperties.TryGetMeleeWeapon(iWeaponId, out oProperties)
            && oProperties.AttackSpeed > 0
            ? oProperties.AttackSpeed : 15;
    }

    // Chooses the attack's kind from the source the control scheme names.
    private void fChooseAttackKind()
    {
        UWAttackKindSource eSource = UWControlScheme.Ui.AttackKindSource;
        if (eSource == UWAttackKindSource.StickDirection)
        {
            // Pointer height over screen height; Max keeps a zero height from dividing by zero. At
            // y 540 of 1080 this is 0.5.
            float fStickUp = UWPointer.Position.y / Mathf.Max(1f, Screen.height);
            fSetAttackKind(UWPlayerAttackState.KindOfThird(fStickUp));
        }
        else if (eSource == UWAttackKindSource.CameraPitch)
        {
            fSetAttackKind(UWPlayerAttackState.KindOfPitch(fGetViewPitchUp()));
        }
        else
        {
            UWGameUI oGameUi = mOInteraction.GameUi;
            // Without the game UI the pointer counts as being in the middle, 0.5.
            float fScreenFraction = oGameUi != null ? oGameUi.ClassicScreen.GetVerticalFractionInGameArea(UWPointer.Position) : 0.5f;
            fSetAttackKind(UWPlayerAttackState.KindOfThird(fScreenFraction));
            float fColumnFraction = oGameUi != null ? oGameUi.ClassicScreen.GetHorizontalFractionInGameArea(UWPointer.Position) : 0.5f;
            mOState.SetColumn(UWPlayerAttackState.ColumnOfThird(fColumnFraction));
        }
    }

    private void fSetAttackKind(AttackTypes peKind)
    {
        mOState.SetKind(peKind);
        UWCharacter oCharacter = mOInteraction.Character;
        if (oCharacter != null) oCharacter.Weapon.AttackType = peKind;
    }

    // Looking up is positive; the camera's own euler pitch is negative for looking up, so it
    // is negated here.
    private float fGetViewPitchUp()
    {
        Camera oMainCamera = Camera.main;
        // DeltaAngle turns euler 350 into -10, which the negation makes 10, looking up.
        return oMainCamera != null ? -Mathf.DeltaAngle(0f, oMainCamera.transform.eulerAngles.x) : 0f;
    }

    // A weapon with ammunition is a ranged weapon; otherwise the swing is chosen by the
    // weapon's class properties.
    private void fUpdateWeaponType()
    {
        UWCharacter oCharacter = mOInteraction.Character;
        UWInventory oInventory = mOInteraction.Inventory;
        UWDataImport.DataImport oGameData = mOInteraction.GameData;
        if (oCharacter == null || oGameData == null)
        {
            return;
        }

        UWObject oWeapon = oInventory == null ? null : oInventory.GetEquipped(oInventory.MainHandSlot);
        // Here the ID is not capped at 15; only a missing weapon maps to it.
        int iWeaponId = oWeapon != null ? oWeapon.ID : 15;

        // Taken before HasRangedWeapon is overwritten, so SetWeaponType gets the state from before
        // this update.
        bool bPreviouslyRanged = oCharacter.Weapon.HasRangedWeapon;
        // Only whether ammunition exists matters; the ID itself is discarded.
        oCharacter.Weapon.HasRangedWeapon = mOMissiles.TryGetAmmunitionId(iWeaponId, out _);
        if (oCharacter.Weapon.HasRangedWeapon)
        {
            return;
        }

        // Without a melee entry a left-handed player keeps the left fist.
        UWObjectClassProperties.MeleeWeapon oProperties = default(UWObjectClassProperties.MeleeWeapon);
        // With no melee entry a right-handed player gets NotAWeapon.
        WeaponTypes eWeaponType = WeaponTypes.NotAWeapon;
        if (oGameData.ObjectClassProperties.TryGetMeleeWeapon(iWeaponId, out oProperties))
        {
            eWeaponType = UWCombat.GetWeaponTypeForWeapon(oProperties, oInventory != null && oInventory.IsLeftHanded);
        }
        else if (oInventory != null && oInventory.IsLeftHanded)
        {
            eWeaponType = WeaponTypes.LeftFist;
        }
        oCharacter.Weapon.SetWeaponType(eWeaponType, bPreviouslyRanged);
    }
}
