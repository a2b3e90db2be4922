using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Casting a spell: the runes looked up in the game's list, the player's circle, mana and
    /// casting check, the pause after a cast, and the effect handed to the rules of its class.
    /// Both games cast through here; what differs is asked of the game's magic (IUWMagicVariant).
    /// </summary>
    public static class UWSpellCasting
    {
        // The original values; the rules start from these (magic.castingCheck, castDelay, duration).
        public const int CastingCheckBonus = 5;
        public const int CastingCheckPerCircle = 2;
        public const int CastDelayBase = 64;
        public const int CastDelayPerStep = 4;
        public const int LongStabilityDice = 3;
        public const int LongStabilitySides = 20;
        public const int LongStabilityBonus = 24;
        public const int MediumStabilityDice = 2;
        public const int MediumStabilitySides = 8;
        public const int MediumStabilityBonus = 6;
        public const int ShortStabilityDice = 2;
        public const int ShortStabilitySides = 3;

        public const int MaxCircle = 8;

        /// <summary>Why a rune sequence can or cannot be cast now.</summary>
        public enum CastCheckEnum
        {
            CanCast,
            /// <summary>A rune of the sequence is not in the bag.</summary>
            MissingRune,
            /// <summary>No runes to cast with: an empty sequence, or no bag at all.</summary>
            InsufficientRunes,
            NoSuchSpell,
            CircleTooHigh,
            NotEnoughMana
        }

        // The failure messages, after the game's first one (IUWMagicVariant.FailStringBase).
        public const int FizzledFail = 0;
        public const int NotASpellFail = 1;
        public const int NotEnoughManaFail = 2;
        public const int CircleTooHighFail = 3;
        public const int NoMagicHereFail = 4;

        // The lasting classes a cast adds to the player, and the heal class.
        private const int LastLastingClass = 3;
        private const int HealClass = 4;
        private const int GreaterHealMinor = 15;
        private const int HealDieSides = 6;
        private const int ActiveMinorMask = 15;

        private static readonly UWRules msOOriginal = new UWRules();

        /// <summary>The level the caster stands on; null without a world or level.</summary>
        public static UWLevel LevelOf(IUWSpellHost pIHost)
        {
            return pIHost != null && pIHost.World != null ? pIHost.World.Level : null;
        }

        /// <summary>The caster's tile: a creature's own spot, otherwise the player's feet.</summary>
        public static UWTilePos CasterTile(IUWSpellHost pIHost)
        {
            if (pIHost.Cast.ByCreature)
            {
                return pIHost.Cast.CasterSpot.Tile;
            }

            return pIHost.World != null && pIHost.World.Player != null ? pIHost.World.Player.FeetSpot.Tile : pIHost.Cast.CasterSpot.Tile;
        }

        /// <summary>The highest circle a character level casts: half the level, rounded up, at most eight.</summary>
        public static int CircleOf(int piPlayerLevel)
        {
            int liCircle = (piPlayerLevel + 1) / 2;
            return liCircle < 0 ? 0 : liCircle > MaxCircle ? MaxCircle : liCircle;
        }

        /// <summary>The circle of a spell of the list: its place over the circle's length, from 1.</summary>
        public static int CircleOfSpell(UWRunicMagic.Spell pOSpell, IUWMagicVariant pIMagic)
        {
            return pOSpell.Index >= 0 ? pOSpell.Index / pIMagic.SpellsPerCircle + 1 : 1;
        }

        /// <summary>
        /// Whether the runes cast now, for a character of the level with the mana: the runes must
        /// be in the bag (when a bag is given), name a spell, lie in the character's circles and be
        /// paid for.
        /// </summary>
        public static CastCheckEnum CanCast(int piSequence, int piPlayerLevel, int piMana, UWPlayerData pOBag)
        {
            List<int> lORunes = UWRuneShelfModel.RunesOf(piSequence);
            if (lORunes.Count == 0)
            {
                return CastCheckEnum.InsufficientRunes;
            }

            if (pOBag != null && !UWRuneShelfModel.HasRunes(piSequence, pOBag))
            {
                return CastCheckEnum.MissingRune;
            }

            IUWMagicVariant lIMagic = fMagic(null);
            UWRunicMagic.Spell lOSpell;
            if (!UWRunicMagic.TryGetSpell(piSequence, lIMagic.Spells, out lOSpell))
            {
                return CastCheckEnum.NoSuchSpell;
            }

            int liCircle = CircleOfSpell(lOSpell, lIMagic);
            if (liCircle > CircleOf(piPlayerLevel))
            {
                return CastCheckEnum.CircleTooHigh;
            }

            return piMana < liCircle * fRules(null).Magic.ManaPerCircle ? CastCheckEnum.NotEnoughMana : CastCheckEnum.CanCast;
        }

        /// <summary>
        /// The player casts the runes of the shelf: the pause since the last cast, the spell, its
        /// circle and mana, then the casting check. A failed check costs half the mana, a critical
        /// one also backfires. True when the spell took.
        /// </summary>
        public static bool CastRunes(int piFirst, int piSecond, int piThird, IUWSpellHost pIHost)
        {
            if (pIHost == null || pIHost.World == null || !pIHost.HasPlayer)
            {
                return false;
            }

            IUWMagicVariant lIMagic = fMagic(pIHost);
            UWRules lORules = fRules(pIHost);
            if (!lIMagic.MayCast(pIHost))
            {
                return false;
            }

            UWSessionQuirks lOQuirks = pIHost.World.Session != null ? pIHost.World.Session.Quirks : null;
            if (lOQuirks != null && pIHost.GameTicks - lOQuirks.LastCastTicks < lOQuirks.CastDelayTicks)
            {
                lIMagic.TooSoon(pIHost);
                return false;
            }

            UWRunicMagic.Spell lOSpell;
            if (!UWRunicMagic.TryGetSpell(UWRunicMagic.GetSequence(piFirst, piSecond, piThird), lIMagic.Spells, out lOSpell))
            {
                return fFail(pIHost, lIMagic, NotASpellFail);
            }

            int liCircle = CircleOfSpell(lOSpell, lIMagic);
            if (liCircle > CircleOf(pIHost.PlayerLevel))
            {
                return fFail(pIHost, lIMagic, CircleTooHighFail);
            }

            if (!lIMagic.MayCastHere(pIHost, liCircle) || pIHost.IsMagicBlocked)
            {
                return fFail(pIHost, lIMagic, NoMagicHereFail);
            }

            int liCost = liCircle * lORules.Magic.ManaPerCircle;
            if (pIHost.PlayerMana < liCost)
            {
                return fFail(pIHost, lIMagic, NotEnoughManaFail);
            }

            // The pause counts from this cast, whatever the check: a higher level waits less.
            if (lOQuirks != null)
            {
                lOQuirks.LastCastTicks = pIHost.GameTicks;
                int liSteps = 2 * liCircle - pIHost.PlayerLevel;
                lOQuirks.CastDelayTicks = System.Math.Max(0, lORules.Magic.CastDelay.Base + liSteps * lORules.Magic.CastDelay.PerStep);
            }

            UWSkillCheck.ResultEnum leCheck = UWSkillCheck.Check(pIHost.PlayerCastingSkill + lORules.Magic.CastingCheck.Bonus,
                liCircle * lORules.Magic.CastingCheck.PerCircle);
            if (!UWSkillCheck.IsSuccess(leCheck))
            {
                pIHost.SpendMana(liCost / 2);
                if (leCheck == UWSkillCheck.ResultEnum.CriticalFailure)
                {
                    pIHost.World.Damage(UWDamageTarget.ThePlayer, UWBlow.ToPlayer(UWDamageRequest.Backfire(liCircle)));
                }

                return fFail(pIHost, lIMagic, FizzledFail);
            }

            lIMagic.PlayCastSound(pIHost, lOSpell);
            bool lbOnRelease = lIMagic.PaysOnRelease(lOSpell);
            if (!lbOnRelease)
            {
                pIHost.SpendMana(liCost);
            }

            return ApplyEffect(lOSpell, true, pIHost, lbOnRelease ? liCost : 0);
        }

        /// <summary>A creature casts a spell of the game's list, by its place; false where magic does not work.</summary>
        public static bool CastSpell(int piSpellIndex, IUWSpellHost pIHost)
        {
            if (pIHost == null || pIHost.IsMagicBlocked)
            {
                return false;
            }

            IUWMagicVariant lIMagic = fMagic(pIHost);
            UWRunicMagic.Spell lOSpell;
            if (!fTryGetByIndex(piSpellIndex, lIMagic, out lOSpell))
            {
                return false;
            }

            lIMagic.PlayCastSound(pIHost, lOSpell);
            return ApplyEffect(lOSpell, false, pIHost, 0);
        }

        /// <summary>
        /// The spell an object holds (a wand, a scroll, a fountain), by its place in the list or
        /// packed (IUWMagicVariant.TryUnpackSpell); no mana is spent. pbChecked rolls the caster's
        /// casting check first, as a read scroll does.
        /// </summary>
        public static bool CastFromObject(int piSpellIndex, bool pbChecked, IUWSpellHost pIHost)
        {
            if (pIHost == null)
            {
                return false;
            }

            IUWMagicVariant lIMagic = fMagic(pIHost);
            UWRunicMagic.Spell lOSpell;
            if (!lIMagic.TryUnpackSpell(piSpellIndex, out lOSpell) && !fTryGetByIndex(piSpellIndex, lIMagic, out lOSpell))
            {
                return false;
            }

            if (!lIMagic.MayCast(pIHost))
            {
                return false;
            }

            if (pIHost.IsMagicBlocked)
            {
                return fFail(pIHost, lIMagic, NoMagicHereFail);
            }

            if (pbChecked && pIHost.HasPlayer)
            {
                UWRules lORules = fRules(pIHost);
                if (!UWSkillCheck.IsSuccess(UWSkillCheck.Check(pIHost.PlayerCastingSkill + lORules.Magic.CastingCheck.Bonus,
                    CircleOfSpell(lOSpell, lIMagic) * lORules.Magic.CastingCheck.PerCircle)))
                {
                    return fFail(pIHost, lIMagic, FizzledFail);
                }
            }

            lIMagic.PlayCastSound(pIHost, lOSpell);
            return ApplyEffect(lOSpell, false, pIHost, 0);
        }

        /// <summary>An effect named by its classes (a potion, a fountain, a shrine's gift), cast with no runes.</summary>
        public static bool CastByClass(int piMajorClass, int piMinorClass, IUWSpellHost pIHost)
        {
            if (pIHost == null)
            {
                return false;
            }

            IUWMagicVariant lIMagic = fMagic(pIHost);
            if (!lIMagic.MayCast(pIHost))
            {
                return false;
            }

            return ApplyEffect(new UWRunicMagic.Spell(-1, piMajorClass, piMinorClass, 0), false, pIHost, 0);
        }

        /// <summary>
        /// What the spell does, handed to the rules of its class. pbByRunes tells a cast from the
        /// shelf; piManaCost is what a spell paid on release (a missile, a target spell) still owes.
        /// </summary>
        public static bool ApplyEffect(UWRunicMagic.Spell pOSpell, bool pbByRunes, IUWSpellHost pIHost, int piManaCost)
        {
            if (pIHost == null || pIHost.World == null)
            {
                return false;
            }

            IUWMagicVariant lIMagic = fMagic(pIHost);
            if (!lIMagic.IsBuilt(pOSpell))
            {
                return false;
            }

            int liEffect = UWRunicMagic.GetEffectMinor(pOSpell.MinorClass);
            bool lbTook;
            if (lIMagic.TryApplyOwn(pOSpell, liEffect, pIHost, out lbTook))
            {
                return lbTook;
            }

            if (pOSpell.MajorClass >= 0 && pOSpell.MajorClass <= LastLastingClass)
            {
                if (!pIHost.HasPlayer)
                {
                    return false;
                }

                bool lbAdded = pIHost.TryAddActiveSpell(pOSpell.MajorClass, liEffect & ActiveMinorMask,
                    RollStability(UWRunicMagic.GetStabilityClass(pOSpell.MinorClass)));
                pIHost.RefreshSpellIcons();
                return lbAdded;
            }

            switch (pOSpell.MajorClass)
            {
                case HealClass:
                    return fHeal(liEffect, pIHost, lIMagic);
                case UWRunicMagic.MagicClassProjectile:
                    return fProjectile(liEffect, pIHost, lIMagic, piManaCost);
                case UWRunicMagic.MagicClassArea:
                    return UWAreaSpellRules.Cast(liEffect, UWRunicMagic.GetAreaTargetType(pOSpell.MinorClass), pIHost);
                case UWRunicMagic.MagicClassTarget:
                    // The player picks the target; a creature has none to pick here.
                    if (!pIHost.HasPlayer)
                    {
                        return false;
                    }

                    pIHost.BeginTargetSpell(pOSpell.MajorClass, liEffect, piManaCost);
                    return true;
                case UWRunicMagic.MagicClassShield:
                    return UWSummonSpellRules.Cast(liEffect, pIHost);
                case UWRunicMagic.MagicClassWord:
                    return UWMiscSpellRules.Cast(liEffect, pOSpell.MinorClass, pIHost, lIMagic, piManaCost);
                default:
                    return false;
            }
        }

        /// <summary>
        /// A lasting spell's stability by class: 0 short, 1 medium, 2 and up long, rolled from
        /// the running rules.
        /// </summary>
        public static int RollStability(int piStabilityClass)
        {
            UWRulesMagic.DurationRules lORules = fRules(null).Magic.Duration;
            if (piStabilityClass >= 2)
            {
                return UWRandom.RollDice(lORules.LongDice, lORules.LongSides) + lORules.LongBonus;
            }

            if (piStabilityClass == 1)
            {
                return UWRandom.RollDice(lORules.MediumDice, lORules.MediumSides) + lORules.MediumBonus;
            }

            return UWRandom.RollDice(lORules.ShortDice, lORules.ShortSides);
        }

        private static bool fHeal(int piEffect, IUWSpellHost pIHost, IUWMagicVariant pIMagic)
        {
            if (!pIHost.HasPlayer)
            {
                return false;
            }

            if (piEffect >= GreaterHealMinor)
            {
                pIHost.HealFully();
            }
            else
            {
                // The effect is the dice: the lesser heal two, the heal four.
                pIHost.Heal(UWRandom.RollDice(piEffect, HealDieSides));
            }

            if (pIMagic.HealedString >= 0)
            {
                pIHost.World.Presentation.AddGeneralMessage(pIMagic.HealedString);
            }

            return true;
        }

        private static bool fProjectile(int piEffect, IUWSpellHost pIHost, IUWMagicVariant pIMagic, int piManaCost)
        {
            int liProjectile = pIMagic.GetProjectileId(piEffect);
            if (liProjectile < 0)
            {
                return false;
            }

            UWObjectProperties lOProperties = pIHost.Data != null ? pIHost.Data.ObjectProperties : null;
            int liDamage = lOProperties != null ? lOProperties.GetRangedDamage(liProjectile) : 0;
            int liSpeed = lOProperties != null ? lOProperties.GetRangedSpeed(liProjectile) : 0;
            pIHost.BeginProjectileSpell(liProjectile, liDamage, liSpeed, piManaCost);
            // A game that does not aim by click lets the missile fly along the view at once.
            if (pIHost.HasPlayer && !pIMagic.TargetsByClick)
            {
                pIHost.FirePendingSpell();
            }

            return true;
        }

        private static bool fFail(IUWSpellHost pIHost, IUWMagicVariant pIMagic, int piFail)
        {
            pIHost.PlaySpellFailureSound();
            if (pIHost.HasPlayer && pIHost.World.Presentation != null)
            {
                pIHost.World.Presentation.AddGeneralMessage(pIMagic.FailStringBase + piFail);
            }

            return false;
        }

        private static bool fTryGetByIndex(int piSpellIndex, IUWMagicVariant pIMagic, out UWRunicMagic.Spell pOSpell)
        {
            foreach (UWRunicMagic.Spell lOSpell in pIMagic.Spells)
            {
                if (lOSpell.Index == piSpellIndex)
                {
                    pOSpell = lOSpell;
                    return true;
                }
            }

            pOSpell = default(UWRunicMagic.Spell);
            return false;
        }

        /// <summary>The magic of the host's game, else the running session's, else the first game's.</summary>
        private static IUWMagicVariant fMagic(IUWSpellHost pIHost)
        {
            if (pIHost != null && pIHost.World != null && pIHost.World.Session != null && pIHost.World.Session.Game != null)
            {
                return pIHost.World.Session.Game.Magic;
            }

            return UWGameSession.Current != null && UWGameSession.Current.Game != null ? UWGameSession.Current.Game.Magic : UWGameProfiles.Uw1.Magic;
        }

        private static UWRules fRules(IUWSpellHost pIHost)
        {
            if (pIHost != null && pIHost.World != null && pIHost.World.Session != null && pIHost.World.Session.Rules != null)
            {
                return pIHost.World.Session.Rules;
            }

            return UWGameSession.Current != null && UWGameSession.Current.Rules != null ? UWGameSession.Current.Rules : msOOriginal;
        }
    }
}
