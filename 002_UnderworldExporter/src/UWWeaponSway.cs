using UnityEngine;

/// <summary>Weapon jitter. The jitter level follows how fast the body is
/// moving on the ground; a target offset is rolled on its own clock, and in
/// the smoothed mode the offset eases towards it.</summary>
public sealed class UWWeaponSway
{
    private readonly System.Func<bool> mFSwaying;
    private float mfWeaponJitterTarget;
    private float mfWeaponJitter;
    private float mfWeaponJitterRollTimer;

    public UWWeaponSway(UWGameUI pOUi)
        : this(() => pOUi.mCharacter != null && pOUi.mCharacter.Weapon.CanAttack)
    {
    }

    public UWWeaponSway(System.Func<bool> pFSwaying)
    {
        mFSwaying = pFSwaying;
    }

    internal float Offset()
    {
        UWPlayerMovement oMovement = UWScene.PlayerMovement;
        UWDataImport.UWData.UWHeadBobRules.ModeEnum eMode = UWUserSettings.WeaponJitterMode;
        // Everything is reset, so sway starts from rest when it is enabled again.
        if (eMode == UWDataImport.UWData.UWHeadBobRules.ModeEnum.Off || oMovement == null
            || mFSwaying == null || !mFSwaying.Invoke())
        {
            mfWeaponJitterTarget = 0f;
            mfWeaponJitter = 0f;
            mfWeaponJitterRollTimer = 0f;
            return 0f;
        }
        bool bSmoothed = eMode == UWDataImport.UWData.UWHeadBobRules.ModeEnum.Smooth;
        // The target is rolled 6 times a second when smoothed and 20 otherwise.
        float fRate = bSmoothed ? 6f : 20f;
        mfWeaponJitterRollTimer -= Time.deltaTime;
        if (mfWeaponJitterRollTimer <= 0f)
        {
            // Adding the period keeps the cadence steady. Clamping after a long frame stops a
            // backlog of rolls; for example, a 0.2 s frame at rate 20 leaves -0.1, which becomes
            // 0.
            mfWeaponJitterRollTimer += 1f / fRate;
            if (mfWeaponJitterRollTimer < 0f)
                mfWeaponJitterRollTimer = 0f;

            // The level is read off the body's ground speed against its
            // normal forward speed.
            float fForwardVelocityRatio = oMovement.NormalForwardSpeed > 0f
                    && oMovement.IsWalkingOnGround
                ? oMovement.SmoothedHorizontalSpeed / oMovement.NormalForwardSpeed : 0f;
            // Below 2% of forward speed counts as standing still.
            if (fForwardVelocityRatio < 0.02f)
                fForwardVelocityRatio = 0f;

            int iRange = UWDataImport.UWData.UWHeadBobRules.GetWeaponJitterRange(
                UWDataImport.UWData.UWHeadBobRules.GetWeaponJitterLevel(fForwardVelocityRatio));
            if (iRange == 0)
                mfWeaponJitterTarget = 0f;
            else if (iRange > 0)
                mfWeaponJitterTarget = -UWDataImport.UWData.UWPresentationRandom.Next(iRange)
                    * (bSmoothed ? UWUserSettings.WeaponJitterStrength : 1f);
        }
        // Frame-rate-independent easing. At 60 fps it closes about 18% of the gap each frame.
        mfWeaponJitter = bSmoothed
            ? Mathf.Lerp(mfWeaponJitter, mfWeaponJitterTarget,
                1f - Mathf.Exp(-12f * Time.deltaTime))
            : mfWeaponJitterTarget;
        return mfWeaponJitter;
    }
}
