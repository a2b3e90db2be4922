/*
 * Runs the state machine for the weapon held in the on-screen hand. It handles entering and
 * leaving combat, readying and sheathing the weapon, winding up an attack, releasing or cancelling
 * it, and deferred weapon swaps. Init must run first because it sets the animation set and power
 * gem that later calls read. Tick is then called once per frame with an IUWWeaponHand that
 * supplies combat-mode, attack and charge input. ReleaseAttack only raises a flag, which Tick
 * consumes in the PowerUp or PoweUpComplete states. Each state change picks a texture and offset
 * through fUpdateWeapon and a gem image through fUpdatePowerGemTexture, and raises events at the
 * key moments.
 */
using System;

namespace UWDataImport.UWData
{
    public sealed class UWWeaponSwing
    {
        /// <summary>
        /// Power-up advances the frame index until it reaches this count, then the next tick
        /// switches to PoweUpComplete.
        /// </summary>
        private const int numPowerUpFrames = 4;
        /// <summary>
        /// Sets how many frames a melee release plays in Tick, and is the fallback release length
        /// in fGetConnectFrame when no animation is loaded.
        /// </summary>
        private const int numReleaseFrames = 6;
        public const int DefaultFramesFromEnd = 2;
        /// <summary>
        /// Each attack frame is held for more than 0.125 s; at 60 fps (about 0.0167 s per tick)
        /// that takes 8 ticks.
        /// </summary>
        private const float FrameSeconds = 1f / 8f;

        public AttackTypes AttackType;
        public WeaponTypes WeaponType { get; private set; }

        public bool HasRangedWeapon { get; set; }
        bool mIsCombatModeActive;
        UWWeaponAnimations mOWeapons;
        AttackStatusEnum meAttackStatus;

        /// <summary>
        /// Stays true while sheathing after combat ends, so the lowering animation is still drawn.
        /// </summary>
        public bool DrawWeapon => !HasRangedWeapon && (mIsCombatModeActive || meAttackStatus == AttackStatusEnum.Seathing);

        public AttackStatusEnum State => meAttackStatus;

        /// <summary>
        /// Set by ReleaseAttack and cleared only in PowerUp or PoweUpComplete, so a request made
        /// while Ready cancels the next power-up on the tick it starts.
        /// </summary>
        bool mbReleaseRequested;

        public void ReleaseAttack()
        {
            mbReleaseRequested = true;
        }

        /// <summary>
        /// Counts back from the end of the animation's release frames, e.g. 6 frames with 2 from
        /// the end gives frame 4; 2 frames with 2 from the end gives 0, which is raised to 1.
        /// </summary>
        int fGetConnectFrame()
        {
            int connectFromEnd = ConnectFramesFromEnd;
            int releaseTotal = mCurrentWeaponAnimation!=null ? mCurrentWeaponAnimation.GetReleaseFrameCount(AttackType) : numReleaseFrames;
            int connectFrame = releaseTotal - connectFromEnd;
            return connectFrame < 1 ? 1 : connectFrame;
        }

        // Weapon to apply once the current one has been seathed
        WeaponTypes mePendingWeapon;
        bool mbHasPendingWeapon;

        // Shared weapon state
        public float CurrentReadyWeaponTime;
        int mCurrentWeaponFrameIndex;
        /// <summary>
        /// Time accumulated toward the next frame step; it is reset to 0 on each step, so any
        /// surplus time is dropped.
        /// </summary>
        float mCurrentAttackAnimationDuration;
        UWTexture mCurrentWeaponFrame;
        UWWeaponAnimation mCurrentWeaponAnimation;

        public event Action AttackConnected;
        public event Action Struck, CombatModeEntered, CombatModeLeft;

        public enum AttackStatusEnum
        {
            Seathed,
            Seathing,
            Readying,
            Ready,
            PowerUp,
            PoweUpComplete,
            Release,
            PowerDown
        }
        WeaponCoordinate mCurrentWeaponCoordinate;

        public UWTexture Frame => mCurrentWeaponFrame;
        /// <summary>
        /// Incremented on every fUpdateWeapon call, so callers can compare it to notice a new frame
        /// or offset.
        /// </summary>
        public int FrameVersion { get; private set; }

        public UWTexture GemPicture { get; private set; }

        public WeaponCoordinate GetWeaponOffset()
        {
            return mCurrentWeaponCoordinate;
        }

        /// <summary>
        /// The weapon type and animation are set before fUpdateWeapon because it reads
        /// mCurrentWeaponAnimation; the Seathed state selects the ready frame.
        /// </summary>
        public void Init(UWWeaponAnimations pOWeapons, UWPowerGem pOGem, WeaponTypes peStartWeapon)
        {
            WeaponType = peStartWeapon;
            mOWeapons = pOWeapons;
            mCurrentWeaponAnimation = mOWeapons.GetWeaponAnimation(WeaponType);
            meAttackStatus = AttackStatusEnum.Seathed;
            fUpdateWeapon();
            mIsCombatModeActive = false;
            mPowerGem = pOGem;
            fUpdatePowerGemTexture(mPowerGem.Inactive);
        }

        /// <summary>
        /// The requested weapon is compared against the pending one if a swap is queued, so
        /// repeated requests for the same weapon do nothing.
        /// </summary>
        public void SetWeaponType(WeaponTypes peWeapon, bool pbNothingVisible = false)
        {
            if (mOWeapons == null) return;
            WeaponTypes current = mbHasPendingWeapon ? mePendingWeapon : WeaponType;
            if (peWeapon == current) return; // nothing to do

            // If not in combat, apply immediately without animations
            if (!mIsCombatModeActive || pbNothingVisible)
            {
                mbHasPendingWeapon = false;
                WeaponType = peWeapon;
                mCurrentWeaponAnimation = mOWeapons.GetWeaponAnimation(peWeapon);
                // A hidden swap during combat restarts readying from 0, so the new weapon is
                // raised from out of view.
                if (pbNothingVisible && mIsCombatModeActive) 
                {

                    meAttackStatus = AttackStatusEnum.Readying;
                    CurrentReadyWeaponTime = 0;
                    mCurrentWeaponFrameIndex = 0;
                }
                fUpdateWeapon();
                return;
            }

            // If in combat and currently seathed/readying/idle, switch immediately
            if (meAttackStatus != AttackStatusEnum.Ready &&
                meAttackStatus != AttackStatusEnum.PowerUp &&
                meAttackStatus != AttackStatusEnum.PoweUpComplete &&
                meAttackStatus != AttackStatusEnum.Release)
            {
                if (meAttackStatus == AttackStatusEnum.Seathing && mbHasPendingWeapon)
                {
                    mePendingWeapon = peWeapon;
                    return;
                }
                WeaponType = peWeapon;
                mCurrentWeaponAnimation = mOWeapons.GetWeaponAnimation(peWeapon);
                fUpdateWeapon();
                return;
            }

            // In combat: request a safe swap after seathing
            mePendingWeapon = peWeapon;
            // A swap during Ready, PowerUp, PoweUpComplete or Release lowers the weapon from time
            // 1; Tick finishes the swap when sheathing reaches 0.
            mbHasPendingWeapon = true;
            meAttackStatus = AttackStatusEnum.Seathing;
            CurrentReadyWeaponTime = 1;
        }

        public bool CanAttack => meAttackStatus == AttackStatusEnum.Ready;
        public bool IsWindupComplete => meAttackStatus == AttackStatusEnum.PoweUpComplete;
        public bool IsChargingAttack => meAttackStatus == AttackStatusEnum.PowerUp || meAttackStatus == AttackStatusEnum.PoweUpComplete;
        /// <summary>
        /// Public and read on every connect check, so changing it affects the next release frame
        /// step.
        /// </summary>
        public int ConnectFramesFromEnd = DefaultFramesFromEnd;

        /// <summary>
        /// Combat transitions return early, so state processing starts on the following tick.
        /// Release is driven by ReleaseAttack, not by IsAttacking turning false.
        /// </summary>
        public void Tick(float pfDeltaSeconds, IUWWeaponHand pOHand)
        {
            // Check for combat mode transitions
            if (!mIsCombatModeActive && pOHand.IsCombatModeActive)
            {
                // Entering combat mode
                mIsCombatModeActive = true;
                meAttackStatus = AttackStatusEnum.Readying;
                CurrentReadyWeaponTime = 0;
                mCurrentWeaponFrameIndex = 0;
                fUpdateWeapon();
                fUpdatePowerGemTexture(mPowerGem.Unpowered);
                CombatModeEntered?.Invoke();
                // Returning here means a newly entered combat mode does not advance readying until
                // the next tick.
                return;
            }
            else if (mIsCombatModeActive && !pOHand.IsCombatModeActive)
            {
                // Leaving combat mode
                mIsCombatModeActive = false;
                meAttackStatus = AttackStatusEnum.Seathing;
                CurrentReadyWeaponTime = 1;
                fUpdatePowerGemTexture(mPowerGem.Inactive);
                mCurrentWeaponFrameIndex = 0;
                fUpdateWeapon();
                CombatModeLeft?.Invoke();
                return;
            }

            // State-based processing
            if (mIsCombatModeActive && meAttackStatus == AttackStatusEnum.Readying)
            {
                // Readying weapon animation
                CurrentReadyWeaponTime += pfDeltaSeconds * 2f;
                // The time is raised by twice the delta, so readying from 0 to 1 takes 0.5 s
                // whatever the frame rate.
                if (CurrentReadyWeaponTime >= 1)
                {
                    CurrentReadyWeaponTime = 1;
                    meAttackStatus = AttackStatusEnum.Ready;
                }
            }
            else if (meAttackStatus == AttackStatusEnum.Seathing)
            {
                // Seathing weapon animation
                CurrentReadyWeaponTime -= pfDeltaSeconds * 2f;
                // This branch is not gated on combat mode, so sheathing continues after combat
                // ends until the time reaches 0.
                if (CurrentReadyWeaponTime <= 0)
                {
                    CurrentReadyWeaponTime = 0;
                    // A queued swap is applied only once the weapon is fully lowered, and the new
                    // weapon is then raised again.
                    if (mbHasPendingWeapon)
                    {
                        // Complete the weapon swap and then ready-up new weapon
                        mbHasPendingWeapon = false;
                        WeaponType = mePendingWeapon;
                        mCurrentWeaponAnimation = mOWeapons.GetWeaponAnimation(mePendingWeapon);
                        meAttackStatus = AttackStatusEnum.Readying; // auto re-ready with the new weapon
                        mCurrentWeaponFrameIndex = 0;
                        fUpdateWeapon();
                    }
                    else
                    {
                        meAttackStatus = AttackStatusEnum.Seathed;
                    }
                }
            }
            else if (mIsCombatModeActive)
            {
                // Check for attack input
                if ((meAttackStatus == AttackStatusEnum.Ready || meAttackStatus == AttackStatusEnum.PowerUp))
                {
                    if (pOHand.IsAttacking)
                    {
                        // Only Ready starts a wind-up; holding attack in PowerUp changes nothing
                        // here.
                        if (meAttackStatus == AttackStatusEnum.Ready)
                        {
                            // Start attack powerup
                            meAttackStatus = AttackStatusEnum.PowerUp;
                            mCurrentWeaponFrameIndex = 0;
                            mCurrentAttackAnimationDuration = 0;
                            fUpdateWeapon();
                            fUpdatePowerGemTexture(mPowerGem.Unpowered);
                        }
                    }
                }
            }

            // Process attack animations
            if (!mIsCombatModeActive) return;

            if (meAttackStatus == AttackStatusEnum.PowerUp)
            {
                // A release during wind-up cancels it into PowerDown; since the PowerDown block
                // below is a separate if, it starts counting on this same tick.
                if(mbReleaseRequested)
                {
                    mbReleaseRequested = false;
                    meAttackStatus  = AttackStatusEnum.PowerDown;
                    mCurrentAttackAnimationDuration = 0;
                }
                else if (mCurrentWeaponFrameIndex < numPowerUpFrames)
                {
                    mCurrentAttackAnimationDuration += pfDeltaSeconds;
                    // The check is strictly greater, e.g. exactly 0.125 s accumulated does not yet
                    // advance.
                    if (mCurrentAttackAnimationDuration > FrameSeconds)
                    {
                        mCurrentWeaponFrameIndex++;
                        mCurrentAttackAnimationDuration = 0;

                        fUpdateWeapon();
                    }
                }
                else
                {
                    // The index is reset to 0 here, while fUpdateWeapon draws PoweUpComplete with
                    // powerup frame 3.
                    meAttackStatus = AttackStatusEnum.PoweUpComplete;
                    mCurrentAttackAnimationDuration = 0;
                    mCurrentWeaponFrameIndex = 0;
                }
            }
            else if (meAttackStatus == AttackStatusEnum.PoweUpComplete)
            {
                // Ranged weapons take the gem frame from targeting state; melee weapons take it
                // from the charge, clamped and scaled to 0–100 by GetChargeForGem.
                int powerGemFrame = HasRangedWeapon ? UWPowerGem.GetRangedFrame(pOHand.IsRangedTargeting) : UWPowerGem.GetFrame(GetChargeForGem(pOHand.AttackCharge));
                if (powerGemFrame < 9)
                {

                    int frame = UWPowerGem.GetFrame(GetChargeForGem(pOHand.AttackCharge));
                    if (HasRangedWeapon)
                        frame = UWPowerGem.GetRangedFrame(pOHand.IsRangedTargeting);

                    // Frames 0 and 1 show the unpowered gem, frame 2 maps to Powering[0], and
                    // frames beyond the Powering list fall back to FullyPowered[0].
                    if (frame <= 1)
                    {
                        fUpdatePowerGemTexture(mPowerGem.Unpowered);
                    }
                    else if (frame - 2 < mPowerGem.Powering.Count)
                    {
                        fUpdatePowerGemTexture(mPowerGem.Powering[frame - 2]);
                    }
                    else
                    {
                        fUpdatePowerGemTexture(mPowerGem.FullyPowered[0]);
                    }

                    // Resetting here makes the full-power cycle start at FullyPowered[0] each time
                    // frame 9 or higher is reached again.
                    mMaxAttackPowerAnimationTime = 0;
                }
                else
                {
                    // The time rises by 5 per second and wraps at 5, so indexes 0 through 4 each
                    // show for 0.2 s and FullyPowered needs at least 5 entries.
                    mMaxAttackPowerAnimationTime += pfDeltaSeconds * 5f;
                    if (mMaxAttackPowerAnimationTime >= 5)
                    {
                        mMaxAttackPowerAnimationTime = 0;
                    }

                    fUpdatePowerGemTexture(mPowerGem.FullyPowered[(int)mMaxAttackPowerAnimationTime]);
                }

                if (mbReleaseRequested)
                {
                    // Start release animation
                    mbReleaseRequested = false;
                    // Ranged weapons skip the release animation and return straight to Ready;
                    // Struck fires for both before the frame is refreshed.
                    meAttackStatus = HasRangedWeapon ? AttackStatusEnum.Ready : AttackStatusEnum.Release;
                    mCurrentWeaponFrameIndex = 0;
                    mCurrentAttackAnimationDuration = 0;
                    Struck?.Invoke();
                    fUpdateWeapon();
                    if (HasRangedWeapon)
                    {
                        fUpdatePowerGemTexture(mPowerGem.Unpowered);
                    }
                }
            }

            // The frame index steps back by one every FrameSeconds, replaying the wind-up in
            // reverse, and the state becomes Ready once it is already 0.
            if (meAttackStatus == AttackStatusEnum.PowerDown)
            {
                mCurrentAttackAnimationDuration += pfDeltaSeconds;
                if (mCurrentAttackAnimationDuration > FrameSeconds)
                {
                    mCurrentAttackAnimationDuration = 0;
                    if (mCurrentWeaponFrameIndex > 0)
                    {
                        mCurrentWeaponFrameIndex--;
                        fUpdateWeapon();
                    }
                    else
                    {
                        meAttackStatus = AttackStatusEnum.Ready;
                        fUpdateWeapon();
                        fUpdatePowerGemTexture(mPowerGem.Unpowered);
                    }
                }
            }

            if (meAttackStatus == AttackStatusEnum.Release)
            {
                // The index climbs from 0 to numReleaseFrames; the tick after it reaches 6, the
                // state returns to Ready.
                if (mCurrentWeaponFrameIndex < numReleaseFrames)
                {
                    mCurrentAttackAnimationDuration += pfDeltaSeconds;
                    if (mCurrentAttackAnimationDuration > FrameSeconds)
                    {
                        mCurrentWeaponFrameIndex++;
                        mCurrentAttackAnimationDuration = 0;
                        fUpdateWeapon();
                        int connectFrame =  fGetConnectFrame(); 
                        // AttackConnected fires once per release, on the step that lands on the
                        // connect frame, e.g. frame 4 with 6 release frames and the default of 2
                        // from the end.
                        if (mCurrentWeaponFrameIndex == connectFrame)
                        {
                            AttackConnected?.Invoke();
                        }
                    }
                }
                else
                {
                    meAttackStatus = AttackStatusEnum.Ready;
                    fUpdateWeapon();
                    fUpdatePowerGemTexture(mPowerGem.Unpowered);
                }
            }
        }

        /// <summary>
        /// The charge is clamped to 0..1 and scaled to a percentage before UWRounding.HalfToEven,
        /// e.g. -0.3 gives 0 and 1.7 gives 100.
        /// </summary>
        public static int GetChargeForGem(float pfCharge)
        {
            return UWRounding.HalfToEven((pfCharge < 0 ? 0 : pfCharge > 1 ? 1 : pfCharge)*100);
        }

        /// <summary>
        /// PowerDown shares the powerup frames because it replays them backwards; Seathed,
        /// Seathing, Readying and Ready all use the single ready frame and offset.
        /// </summary>
        private void fUpdateWeapon()
        {
            switch (meAttackStatus)
            {
                case AttackStatusEnum.PowerUp:
                case AttackStatusEnum.PowerDown:
                    mCurrentWeaponFrame = mCurrentWeaponAnimation.GetPowerupFrame(AttackType, mCurrentWeaponFrameIndex);
                    mCurrentWeaponCoordinate = mCurrentWeaponAnimation.GetPowerupCoord(AttackType,mCurrentWeaponFrameIndex);
                    break;
                case AttackStatusEnum.PoweUpComplete:
                    mCurrentWeaponFrame = mCurrentWeaponAnimation.GetPowerupFrame(AttackType,3);
                    mCurrentWeaponCoordinate = mCurrentWeaponAnimation.GetPowerupCoord(AttackType,3);
                    break;
                case AttackStatusEnum.Release:
                    mCurrentWeaponFrame = mCurrentWeaponAnimation.GetReleaseFrame(AttackType, mCurrentWeaponFrameIndex);
                    mCurrentWeaponCoordinate = mCurrentWeaponAnimation.GetReleaseCoord(AttackType, mCurrentWeaponFrameIndex);
                    break;
                default:
                    mCurrentWeaponFrame = mCurrentWeaponAnimation.GetReadyFrame();
                    mCurrentWeaponCoordinate = mCurrentWeaponAnimation.GetReadyCoord();
                    break;
            }
            FrameVersion++;
        }

        UWPowerGem mPowerGem;
        /// <summary>
        /// Drives the cycling full-power gem image; it is only advanced while the gem frame is 9 or
        /// higher.
        /// </summary>
        float mMaxAttackPowerAnimationTime;

        private void fUpdatePowerGemTexture( UWTexture pTexture)
        {
            // A null texture keeps the previous gem picture rather than clearing it.
            if (pTexture == null) return;
            GemPicture = pTexture;
        }
    }
}
