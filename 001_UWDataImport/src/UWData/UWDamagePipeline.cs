namespace UWDataImport.UWData {
    /// <summary>
    /// Everything one damaging effect asks for.  `UWDamagePipeline` applies it
    /// in one fixed order: subtract armour at the struck body part, halve on
    /// easy, apply the damage-type proof, then grade the shake.
    ///
    /// This is a value, not an interface a message type has to implement: one
    /// struct, built where each effect knows its own numbers.
    /// </summary>
    public readonly struct UWDamageRequest {
        /// <summary>
        /// FlashColour holds this when the request floods no screen, and every factory without a
        /// flood leaves it here.
        /// </summary>
        public const int NoFlash = -1;
        /// <summary>No body part to take armour from.</summary>
        public const int NoBodyPart = -1;
        /// <summary>Use the host's own damage proof.</summary>
        public const int HostProof = -1;

        /// <summary>0xb8 -- the whole screen, on a critical hit.</summary>
        public const int CriticalFlashColour = 184;
        public const float CriticalFlashSeconds = 0.1f;
        /// <summary>0xa8 -- hexes, leeches, curses.</summary>
        public const int CurseFlashColour = 168;
        public const float CurseFlashSeconds = 0.1f;
        /// <summary>
        /// Leeches hold the curse colour twice as long as a curse or a backfire does.
        /// </summary>
        public const float LeechFlashSeconds = 0.2f;
        /// <summary>0xc6 -- whole-screen cyan.</summary>
        public const int DrownFlashColour = 198;
        public const float DrownFlashSeconds = 0.1f;

        /// <summary>Dice the leeches roll.</summary>
        public const int LeechDice = 2;

        /// <summary>Damage asked for.</summary>
        public readonly int Amount;
        /// <summary>The damage type the effect declared.</summary>
        public readonly int Type;
        /// <summary>
        /// Effects that share a rule differ here. The pipeline itself reads it only to let a
        /// zero-dice curse fire nothing.
        /// </summary>
        public readonly UWDamageSource Source;
        /// <summary>
        /// Picks the path in Apply. Backfire rolls dice, Drain takes the amount as it is, Miss
        /// touches nothing, and anything else is a hit.
        /// </summary>
        public readonly UWDamageRule Rule;
        /// <summary>The body part for the armour subtraction; `NoBodyPart` where
        /// there is none.</summary>
        public readonly int BodyPart;
        /// <summary>
        /// Also gates the proof. With this set, a hit that armour and easy leave at 0 or less never
        /// reaches the proof or the hit points; without it the proof is always consulted.
        /// </summary>
        public readonly bool SubtractArmour;
        /// <summary>Easy difficulty halves what the armour left.</summary>
        public readonly bool HalveOnEasy;
        /// <summary>The combat-hit shake, graded by the damage the armour left.</summary>
        public readonly bool Shakes;
        /// <summary>
        /// Goes on with the request to TellDamaged; the pipeline never reads it.
        /// </summary>
        public readonly UWDamageMusic Music;
        /// <summary>The screen flood, or `NoFlash`.</summary>
        public readonly int FlashColour;
        /// <summary>Seconds the flood holds.</summary>
        public readonly float FlashSeconds;
        /// <summary>The resistance bits to test against; `HostProof` to use the
        /// host's own damage proof.</summary>
        public readonly int Proof;

        public bool TellsMusic { get { return Music != UWDamageMusic.None; } }

        /// <summary>
        /// Private, so requests only come from the factories below. The defaults make a plain hit
        /// with no armour, halving, shake, music or flood, resolved against the host's proof.
        /// </summary>
        private UWDamageRequest(int piAmount, int piType, UWDamageSource peSource,
                UWDamageRule peRule, int piBodyPart = NoBodyPart,
                bool pbSubtractArmour = false, bool pbHalveOnEasy = false, bool pbShakes = false,
                UWDamageMusic peMusic = UWDamageMusic.None, int piFlashColour = NoFlash,
                float pfFlashSeconds = 0f, int piProof = HostProof) {
            Amount = piAmount;
            Type = piType;
            Source = peSource;
            Rule = peRule;
            BodyPart = piBodyPart;
            SubtractArmour = pbSubtractArmour;
            HalveOnEasy = pbHalveOnEasy;
            Shakes = pbShakes;
            Music = peMusic;
            FlashColour = piFlashColour;
            FlashSeconds = pfFlashSeconds;
            Proof = piProof;
        }

        /// <summary>
        /// A copy with only the proof replaced; every other field carries over.
        /// </summary>
        public UWDamageRequest WithProof(int piProof) {
            return new UWDamageRequest(Amount, Type, Source, Rule, BodyPart, SubtractArmour,
                HalveOnEasy, Shakes, Music, FlashColour, FlashSeconds, piProof);
        }

        /// <summary>A melee strike from a creature.</summary>
        public static UWDamageRequest CreatureBlow(int piRolled, int piBodyPart, bool pbCritical) {
            // Only a critical hit floods the screen.
            return new UWDamageRequest(piRolled, UWDamageTypes.Physical, UWDamageSource.CreatureBlow,
                UWDamageRule.Hit, piBodyPart, pbSubtractArmour: true, pbHalveOnEasy: true,
                pbShakes: true, peMusic: UWDamageMusic.Creature,
                piFlashColour: pbCritical ? fCriticalFlashColour() : NoFlash,
                pfFlashSeconds: pbCritical ? CriticalFlashSeconds : 0f);
        }

        /// <summary>The running game's critical-hit flood, or the default one
        /// without a session.</summary>
        private static int fCriticalFlashColour() {
            // Without a running session the constant above is used.
            if (UWGameSession.Current == null) {
                return CriticalFlashColour;
            }
            return UWGameSession.Current.Game.Combat.CriticalFlashColour;
        }

        /// <summary>A miss: nothing is subtracted, nothing is halved and no
        /// shake is graded.</summary>
        public static UWDamageRequest CreatureMiss() {
            // Amount 0 under the Miss rule, so Apply takes nothing and grades no shake, but the
            // creature music still goes out with the request.
            return new UWDamageRequest(0, UWDamageTypes.Physical, UWDamageSource.CreatureBlow,
                UWDamageRule.Miss, peMusic: UWDamageMusic.Creature);
        }

        /// <summary>A missile's strike, through the struck body part.</summary>
        public static UWDamageRequest Missile(int piDamage, int piType, int piBodyPart, int piOwner) {
            // The music follows the missile's owner.
            return new UWDamageRequest(piDamage, piType, UWDamageSource.Missile,
                UWDamageRule.Hit, piBodyPart, pbSubtractArmour: true, pbHalveOnEasy: true,
                pbShakes: true, peMusic: UWMissileHitRules.MusicFor(piOwner));
        }

        /// <summary>
        /// Blasts, lava, falls, traps and the rest take no armour, no easy halving and no shake;
        /// only the proof for their type applies.
        /// </summary>
        public static UWDamageRequest Blast(int piDamage, int piType) {
            return new UWDamageRequest(piDamage, piType, UWDamageSource.Blast, UWDamageRule.Hit);
        }

        /// <summary>
        /// PlainFire (8), not Fire (11), so only the plain fire bit is tested and no magic roll is
        /// made.
        /// </summary>
        public static UWDamageRequest Lava(int piDamage) {
            return new UWDamageRequest(piDamage, UWDamageTypes.PlainFire, UWDamageSource.Lava, UWDamageRule.Hit);
        }

        /// <summary>
        /// Type 0 makes Scale return the amount untouched, so no proof ever reduces drowning.
        /// </summary>
        public static UWDamageRequest Drowning(int piDamage) {
            return new UWDamageRequest(piDamage, 0, UWDamageSource.Drowning, UWDamageRule.Hit,
                piFlashColour: DrownFlashColour, pfFlashSeconds: DrownFlashSeconds);
        }

        public static UWDamageRequest Fall(int piDamage) {
            return new UWDamageRequest(piDamage, UWDamageTypes.Physical, UWDamageSource.Fall, UWDamageRule.Hit);
        }

        public static UWDamageRequest Trap(int piDamage) {
            return new UWDamageRequest(piDamage, UWDamageTypes.Physical, UWDamageSource.Trap, UWDamageRule.Hit);
        }

        public static UWDamageRequest SleepSurface(int piDamage) {
            return new UWDamageRequest(piDamage, UWDamageTypes.None, UWDamageSource.SleepSurface, UWDamageRule.Hit);
        }

        /// <summary>Type 0: no resistance consulted at all.</summary>
        public static UWDamageRequest PotionTrap(int piDamage) {
            return new UWDamageRequest(piDamage, UWDamageTypes.None, UWDamageSource.PotionTrap,
                UWDamageRule.Hit);
        }

        /// <summary>
        /// Amount here is the number of dice the backfire path rolls, not the damage.
        /// </summary>
        public static UWDamageRequest Leeches() {
            return new UWDamageRequest(LeechDice, UWDamageTypes.None, UWDamageSource.Leeches,
                UWDamageRule.Backfire, piFlashColour: CurseFlashColour, pfFlashSeconds: LeechFlashSeconds);
        }

        /// <summary>Poison against the victim's own proof.</summary>
        public static UWDamageRequest SleepPoison(int piDamage, int piProof) {
            return new UWDamageRequest(piDamage, UWDamageTypes.Poison, UWDamageSource.SleepPoison,
                UWDamageRule.Hit, piProof: piProof);
        }

        public static UWDamageRequest Starvation(int piDamage) {
            return new UWDamageRequest(piDamage, UWDamageTypes.None, UWDamageSource.Starvation, UWDamageRule.Hit);
        }

        /// <summary>A poison condition's own hit, against the given proof.</summary>
        public static UWDamageRequest PoisonTick(int piDamage, int piProof) {
            return new UWDamageRequest(piDamage, UWDamageTypes.Poison, UWDamageSource.PoisonTick,
                UWDamageRule.Hit, piProof: piProof);
        }

        /// <summary>
        /// piDice is a dice count; zero or less fires nothing at all.
        /// </summary>
        public static UWDamageRequest Curse(int piDice) {
            return new UWDamageRequest(piDice, UWDamageTypes.None, UWDamageSource.Curse,
                UWDamageRule.Backfire, piFlashColour: CurseFlashColour, pfFlashSeconds: CurseFlashSeconds);
        }

        /// <summary>A backfired spell.</summary>
        public static UWDamageRequest Backfire(int piDice) {
            // Unlike a curse, zero dice here still go on to the roll.
            return new UWDamageRequest(piDice, UWDamageTypes.None, UWDamageSource.Backfire,
                UWDamageRule.Backfire, piFlashColour: CurseFlashColour, pfFlashSeconds: CurseFlashSeconds);
        }

        /// <summary>
        /// A drain skips armour, proof and dice, and an amount of zero or less does nothing.
        /// </summary>
        public static UWDamageRequest VoidDrain(int piAmount) {
            return new UWDamageRequest(piAmount, UWDamageTypes.None, UWDamageSource.VoidDrain, UWDamageRule.Drain);
        }

        /// <summary>Ignores any proof.</summary>
        public static UWDamageRequest ArrivalNowhere(int piDamage) {
            return new UWDamageRequest(piDamage, UWDamageTypes.None, UWDamageSource.ArrivalNowhere, UWDamageRule.Hit);
        }

        public static UWDamageRequest Plain(int piDamage, int piType) {
            return new UWDamageRequest(piDamage, piType, UWDamageSource.Other, UWDamageRule.Hit);
        }

        public override string ToString() {
            return Source + " " + Amount + " type " + Type + " (" + Rule + ")";
        }
    }

    /// <summary>
    /// What the player actually lost, stage by stage, and whether the strike
    /// landed, was resisted, killed, or shook the screen.
    /// </summary>
    public readonly struct UWDamageOutcome {
        public readonly int Requested;
        /// <summary>
        /// On the backfire path this and AfterEasy hold the rolled damage; on a drain they hold the
        /// amount.
        /// </summary>
        public readonly int AfterArmour;
        public readonly int AfterEasy;
        /// <summary>What was left after the damage type's proof.</summary>
        public readonly int Applied;
        /// <summary>
        /// False for a miss, an empty curse, an empty drain and a backfire stopped at the floor.
        /// True on every other hit, even one fully resisted.
        /// </summary>
        public readonly bool Landed;
        /// <summary>
        /// Only the hit path sets this: something survived armour and easy, and the proof left
        /// nothing.
        /// </summary>
        public readonly bool Resisted;
        /// <summary>
        /// Only the hit and drain paths can set this; a backfire never reports it.
        /// </summary>
        public readonly bool Died;
        /// <summary>The shake the strike asks for, or -1 for none.</summary>
        public readonly int ShakeLevel;

        public UWDamageOutcome(int piRequested, int piAfterArmour, int piAfterEasy, int piApplied,
                bool pbLanded, bool pbResisted, bool pbDied, int piShakeLevel) {
            Requested = piRequested;
            AfterArmour = piAfterArmour;
            AfterEasy = piAfterEasy;
            Applied = piApplied;
            Landed = pbLanded;
            Resisted = pbResisted;
            Died = pbDied;
            ShakeLevel = piShakeLevel;
        }

        public override string ToString() {
            return "requested " + Requested + ", armour " + AfterArmour + ", easy " + AfterEasy
                + ", applied " + Applied + (Landed ? ", landed" : "") + (Resisted ? ", resisted" : "")
                + (Died ? ", died" : "") + (ShakeLevel >= 0 ? ", shake " + ShakeLevel : "");
        }
    }

    /// <summary>
    /// The one path every strike on the player goes through.  Stateless: the
    /// vitals carry the player's hit points, and their host the armour and the
    /// damage proof.
    /// </summary>
    public static class UWDamagePipeline {
        /// <summary>
        /// Grades the shake from what armour left, before halving. For example, 10 left gives 10 /
        /// 4 = 2.
        /// </summary>
        private const int ShakeDivisor = 4;
        /// <summary>
        /// 20 left would give 5, which is capped to 3, so levels run 0 to 3.
        /// </summary>
        private const int MaxShakeLevel = 3;

        public const int BackfireFloor = 3;

        internal const int BackfireDieSides = 8;

        /// <summary>
        /// With null vitals nothing is told and the all-zero default comes back, whose ShakeLevel
        /// is 0 rather than -1.
        /// </summary>
        public static UWDamageOutcome Apply(UWPlayerVitals pOVitals, in UWDamageRequest pORequest) {
            if (pOVitals == null) {
                return default(UWDamageOutcome);
            }
            UWDamageOutcome eOutcome;
            switch (pORequest.Rule) {
                case UWDamageRule.Backfire: eOutcome = fBackfire(pOVitals, pORequest); break;
                case UWDamageRule.Drain: eOutcome = fDrain(pOVitals, pORequest); break;
                case UWDamageRule.Miss: eOutcome = new UWDamageOutcome(0, 0, 0, 0, false, false, false, -1); break;
                default: eOutcome = fHit(pOVitals, pORequest); break;
            }
            // Runs for every rule, a miss included, so every request is told along with its
            // outcome.
            pOVitals.TellDamaged(pORequest, eOutcome);
            return eOutcome;
        }

        private static UWDamageOutcome fHit(UWPlayerVitals pOVitals, in UWDamageRequest pORequest) {
            IUWVitalsHost pOHost = pOVitals.Host;
            int iRemaining = pORequest.Amount;
            if (pORequest.SubtractArmour) {
                // Without a host the armour is taken as 0.
                iRemaining = UWCritterCombat.SubtractArmour(pORequest.Amount,
                    pOHost != null ? pOHost.GetArmourAt(pORequest.BodyPart) : 0);
            }

            // Halving works on what armour left, not on the amount asked for.
            int iAfterEasy = pORequest.HalveOnEasy
                ? UWCritterCombat.HalveOnEasy(iRemaining, pOVitals.IsEasyDifficulty) : iRemaining;

            int iApplied = 0;
            bool bResisted = false;
            bool bDied = false;
            // An unarmoured request reaches the proof even at 0; an armoured one stops here once
            // nothing is left.
            if (!pORequest.SubtractArmour || iAfterEasy > 0) {
                // An explicit per-hit proof wins over the host's own.
                int iProof = pORequest.Proof != UWDamageRequest.HostProof ? pORequest.Proof
                    : (pOHost != null ? pOHost.DamageTypeProof : 0);
                iApplied = UWDamageTypes.Scale(iProof, iAfterEasy, pORequest.Type);
                bResisted = iAfterEasy > 0 && iApplied <= 0;
                // Hit points are only touched by positive damage, so a resisted strike cannot
                // kill.
                if (iApplied > 0) {
                    bDied = pOVitals.TakeHit(iApplied, pORequest.Type);
                }
            }

            int iShake = -1;
            // The shake needs damage left after easy, but its size comes from iRemaining before
            // halving. For example, 14 after armour is 7 after easy, and it shakes at 14 / 4 = 3.
            if (pORequest.Shakes && iAfterEasy > 0) {
                iShake = System.Math.Min(System.Math.Max(0, iRemaining) / ShakeDivisor, MaxShakeLevel);
                pOVitals.TellCombatShake(iShake);
            }
            // Landed is true on every hit, resisted or not.
            return new UWDamageOutcome(pORequest.Amount, iRemaining, iAfterEasy, iApplied,
                true, bResisted, bDied, iShake);
        }

        private static UWDamageOutcome fBackfire(UWPlayerVitals pOVitals, in UWDamageRequest pORequest) {
            // A curse that rolled no damage fires nothing at all.
            if (pORequest.Source == UWDamageSource.Curse && pORequest.Amount <= 0) {
                return new UWDamageOutcome(pORequest.Amount, 0, 0, 0, false, false, false, -1);
            }
            // A backfire stops at the HP floor: at or below it nothing lands.
            UWRulesMagic.BackfireRules pORule = UWRules.Current.Magic.Backfire;
            // Amount is the dice count and the sides come from the current rules; a negative roll
            // is clamped to 0.
            int iDamage = System.Math.Max(0, UWRandom.RollDice(pORequest.Amount, pORule.DieSides));
            // At or below the floor the roll is still recorded, but Applied is 0 and Landed is
            // false.
            if (pOVitals.CurrentHP <= pORule.Floor) {
                return new UWDamageOutcome(pORequest.Amount, iDamage, iDamage, 0, false, false, false, -1);
            }
            // The floor goes along so the loss can stop there; Died is always reported false.
            pOVitals.TakeBackfire(iDamage, pORule.Floor);
            return new UWDamageOutcome(pORequest.Amount, iDamage, iDamage, iDamage, true, false, false, -1);
        }

        private static UWDamageOutcome fDrain(UWPlayerVitals pOVitals, in UWDamageRequest pORequest) {
            // At zero or less nothing is taken and Landed is false.
            if (pORequest.Amount <= 0) {
                return new UWDamageOutcome(pORequest.Amount, 0, 0, 0, false, false, false, -1);
            }
            // No armour, proof or dice: the full amount goes to TakeDrain, which alone decides
            // Died.
            bool bDied = pOVitals.TakeDrain(pORequest.Amount);
            return new UWDamageOutcome(pORequest.Amount, pORequest.Amount, pORequest.Amount,
                pORequest.Amount, true, false, bDied, -1);
        }
    }
}
