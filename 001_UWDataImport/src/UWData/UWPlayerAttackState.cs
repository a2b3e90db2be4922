using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The player swing's state machine: direction, blow timing and the click-and-hold charge.
    /// Pure bookkeeping, so it can be tested without a viewport or renderer; the play scene
    /// drives it from the mouse.
    ///
    /// Direction is a 3x3 aim: a row taken from the swing kind (0 stab, 1 slash, 2 other) and a
    /// column taken from the viewport position, left to right.
    /// </summary>
    public sealed class UWPlayerAttackState
    {
        /// <summary>Empties the charge gauge and restarts its step timer.</summary>
        public void ClearCharge()
        {
            PlayPow = 0;
            ChargeElapsed = -1f;
        }

        /// <summary>The centre cell of the 3x3 aim.</summary>
        public const int MiddleNinth = 5;

        /// <summary>The thirds of the viewport used to read a row or column.</summary>
        public const float UpperThirdFraction = 0.66666666f;
        public const float LowerThirdFraction = 0.33333334f;
        public const float DefaultChargeStepSeconds = 0.072f;
        public const int ChargeStepMilliseconds = 72;
        public const int FallbackChargeSpeed = 15;

        /// <summary>
        /// The pitch beyond which the weapon is read as raised or lowered; a smaller pitch reads
        /// as a slash.
        /// </summary>
        public const float ModernSwingPitch = 12f;

        /// <summary>True while a swing is in progress.</summary>
        public bool IsAttacking { get; set; }

        /// <summary>The kind the player is swinging.</summary>
        public AttackTypes Kind { get; private set; } = AttackTypes.Ready;

        /// <summary>
        /// The 1..9 direction: <c><see cref="SwingRow"/> * 3 + column + 1</c>.
        /// </summary>
        public int Ninth { get; private set; } = MiddleNinth;

        /// <summary>The kind committed by the last <see cref="Release"/>.</summary>
        public AttackTypes PendingKind { get; private set; } = AttackTypes.Ready;

        /// <summary>The <see cref="Ninth"/> committed by the last <see cref="Release"/>.</summary>
        public int PendingNinth { get; private set; } = MiddleNinth;

        /// <summary>The committed swing's charge, 0..1.</summary>
        public float PendingCharge { get; private set; }

        /// <summary>The charge the next swing carries, 0..1.</summary>
        public float Charge => PlayPow / 100f;

        /// <summary>True while a released swing has not yet played its blow.</summary>
        public bool BlowPending { get; set; }

        /// <summary>True while the primary button press landed in the viewport.</summary>
        public bool PressInViewport { get; set; }

        /// <summary>True when the swing came from a pad or keyboard rather than the mouse.</summary>
        public bool FromPad { get; set; }

        /// <summary>The charge gauge's level, 0..100.</summary>
        public int PlayPow { get; private set; }

        /// <summary>Units of <see cref="PlayPow"/> added per charge step.</summary>
        public int ChargeSpeed { get; private set; }

        /// <summary>Seconds accumulated toward the next charge step; negative before the first tick.</summary>
        public float ChargeElapsed { get; private set; } = -1f;

        /// <summary>
        /// Starts a swing with an empty gauge that fills by <paramref name="piChargeSpeed"/> per step.
        /// </summary>
        public void Begin(int piChargeSpeed)
        {
            // Begin does not touch BlowPending, so a blow released earlier can still be taken
            // after a new swing starts.
            ClearCharge();
            ChargeSpeed = piChargeSpeed;
            IsAttacking = true;
        }

        /// <summary>The gauge tick: every full step of elapsed seconds adds
        /// <see cref="ChargeSpeed"/> points, to the 100 cap.</summary>
        public void StepCharge(float pfDeltaSeconds, float pfStepSeconds)
        {
            // The first tick after ClearCharge only arms the timer and drops that frame's delta,
            // so the press frame never adds charge.
            if (ChargeElapsed < 0f) { ChargeElapsed = 0f; return; }
            // A zero or negative step falls back to the default, which also keeps the loop below
            // from running forever.
            float lfStep = pfStepSeconds > 0f ? pfStepSeconds : DefaultChargeStepSeconds;
            ChargeElapsed += pfDeltaSeconds;
            // The comparison is strict, so an elapsed time exactly equal to one step waits for the
            // next tick. With speed 15, step 0.072 and a delta of 0.16, two steps fire: PlayPow
            // goes up by 30 and 0.016 carries over.
            while (ChargeElapsed > lfStep)
            {
                // The gauge saturates, and the loop keeps draining steps at the cap. With speed 15
                // it takes seven steps to reach 100, since the seventh would give 105.
                PlayPow = Math.Min(100, PlayPow + ChargeSpeed);
                ChargeElapsed -= lfStep;
            }
        }

        /// <summary>
        /// The button came up: the current charge, kind and direction are committed, and the blow
        /// is marked pending when <paramref name="pbWindupComplete"/> is true.
        /// </summary>
        public void Release(bool pbWindupComplete)
        {
            // Release leaves the gauge and IsAttacking alone, and the committed values stay in
            // place until the next Release.
            PendingCharge = Charge;
            PendingKind = Kind;
            PendingNinth = Ninth;
            // Passing false overwrites an earlier blow that has not yet played, so it will never
            // be taken.
            BlowPending = pbWindupComplete;
        }

        /// <summary>
        /// True once per pending blow, which it then clears.
        /// </summary>
        public bool TakePendingBlow()
        {
            if (!BlowPending) return false;
            BlowPending = false;
            return true;
        }

        /// <summary>Aborts a swing (spell cast, death, level change): charge gone, nothing pending.</summary>
        public void Reset()
        {
            // The Pending values are kept. Only the pending flag is dropped.
            ClearCharge();
            IsAttacking = false;
            BlowPending = false;
        }

        /// <summary>
        /// Sets the swing kind (hack, stab, otherwise slash) and aims at the middle column of its row.
        /// </summary>
        public void SetKind(AttackTypes peKind)
        {
            switch (peKind)
            {
                case AttackTypes.Slash: Kind = AttackTypes.Slash; break;
                case AttackTypes.Hack:  Kind = AttackTypes.Hack;  break;
                case AttackTypes.Stab:  Kind = AttackTypes.Stab;  break;
                // Ready and every other kind map to Slash, so Kind is never Ready after this call.
                default: Kind = AttackTypes.Slash; break;
            }
            // Adding 2 selects the middle column (1) plus the 1-based offset. Hack gives 8, Slash
            // gives 5 (MiddleNinth) and Stab gives 2.
            Ninth = SwingRow * 3 + 2;
        }

        /// <summary>Sets the selected viewport column inside the current Kind's row.</summary>
        public void SetColumn(int piColumn)
        {
            // The column is not clamped, and ColumnOfThird yields 0..2. A Stab aimed at column 2
            // gives 3.
            Ninth = SwingRow * 3 + piColumn + 1;
        }

        /// <summary>The current direction row (0 stab, 1 slash, 2 otherwise), which <see cref="SetColumn"/> measures from.</summary>
        public int SwingRow => Kind switch
        {
            AttackTypes.Slash => 1,
            AttackTypes.Stab => 0,
            _ => 2,
        };

        /// <summary>
        /// Reads a kind from a viewport fraction: the lowest third is a stab, the middle a slash,
        /// the highest a hack.
        /// </summary>
        public static AttackTypes KindOfThird(float pfFraction)
        {
            // Both bounds are inclusive, and the upper check runs first.
            if (pfFraction >= UpperThirdFraction) return AttackTypes.Hack;
            if (pfFraction <= LowerThirdFraction) return AttackTypes.Stab;
            return AttackTypes.Slash;
        }

        /// <summary>
        /// Reads a kind from the view pitch: raised past <see cref="ModernSwingPitch"/> is a hack,
        /// lowered past it is a stab, anything else a slash.
        /// </summary>
        public static AttackTypes KindOfPitch(float pfPitchUp)
        {
            // Exactly ±12 already counts as raised or lowered.
            if (pfPitchUp >= ModernSwingPitch) return AttackTypes.Hack;
            if (pfPitchUp <= -ModernSwingPitch) return AttackTypes.Stab;
            return AttackTypes.Slash;
        }

        /// <summary>
        /// Reads a column from a horizontal viewport fraction: first third 0, middle 1, last third 2.
        /// </summary>
        public static int ColumnOfThird(float pfAcross)
        {
            return pfAcross >= UpperThirdFraction ? 2 : pfAcross <= LowerThirdFraction ? 0 : 1;
        }

        /// <summary>The Kind committed as a display-neutral combat kind.</summary>
        public static UWCombat.AttackKind CombatKindOf(AttackTypes peKind) => peKind switch
        {
            AttackTypes.Slash => UWCombat.AttackKind.Slash,
            AttackTypes.Stab => UWCombat.AttackKind.Stab,
            _ => UWCombat.AttackKind.Bash,
        };
    }
}
