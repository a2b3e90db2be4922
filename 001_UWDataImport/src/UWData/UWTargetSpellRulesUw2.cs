/*
 * Applies the creature-targeted half of a UW2 spell pair to one object. Cast picks a helper by
 * minor class. Each helper first checks that the target's major class is 1, then reads critter or
 * common properties from the host world's data to decide whether the spell takes. Hits are shown
 * through ShowEffectAtCreature and delivered by fDamage, which turns the target into a mobile
 * index on the caster's current level and sends a blast carrying the cast's attacker index. Goal
 * and attitude changes go through World.SetCreatureGoal or HitCritterGoal. True means the spell
 * was used up, even when the creature resisted; false means it did not apply.
 */
namespace UWDataImport.UWData
{
    /// <summary>
    /// The creature magic effects of the object properties unused[10] pairs of UW2.
    /// </summary>
    public static class UWTargetSpellRulesUw2
    {
        public const int MajorClass = 7;

        public const int Bleeding = 0;
        public const int CauseFear = 1;
        public const int SmiteUndead = 2;
        public const int Charm = 3;
        public const int Poison = 4;
        public const int Paralyze = 5;
        public const int SmiteFoe = 6;
        public const int StudyMonster = 7;

        /// <summary>
        /// The highest usable minor class.
        /// </summary>
        public const int LastCreatureSpell = StudyMonster;

        /// <summary>
        /// string_lookups.ark block 5: string 300, "doesn't not bleed".
        /// </summary>
        public const int DoesNotBleedString = 300;

        /// <summary>
        /// The star effect of the spell, effectsprt image 455.
        /// </summary>
        public const int SpellEffectId = 455;

        /// <summary>
        /// The blood spurt effect of the wound, effectsprt image 448.
        /// </summary>
        public const int WoundEffectId = 448;
        public const int WoundDamageType = 4;
        public const int SmiteUndeadDamage = 255;
        private const int SmiteUndeadDamageType = 3;

        /// <summary>
        /// LichRace of data/objects.dat: its Smite Undead wounds for half its hit points.
        /// </summary>
        public const int LicheRace = 23;

        /// <summary>
        /// The Charm conversation string of katanga.str block 1: string 351, whoami 140.
        /// </summary>
        public const int CharmString = 351;
        public const int CharmSecondWhoami = 140;
        private const int CharmBlock = 1;

        /// <summary>
        /// The old goal of a charmed creature: "same as fleeing in strength".
        /// </summary>
        public const int FleeGoal = 6;

        /// <summary>
        /// The charmed goal the original lookup assigns this target: friendly.
        /// </summary>
        public const int FriendlyGoal = 8;
        public const int FriendlyAttitude = 3;
        public const int UpsetAttitude = 1;

        /// <summary>
        /// GTarg 15 is the held creature ("does not do anything at all").
        /// </summary>
        public const int HeldGoal = 15;
        /// <summary>
        /// Paralyze's new GTarg is a roll of 0 to 15 times the caster's power plus HoldBase;
        /// HoldOtherPower is that power when the host has no player.
        /// </summary>
        public const int HoldBase = 16;
        public const int HoldOtherPower = 8;

        /// <summary>
        /// Duration and the two style values handed to ShowEffectAtCreature: EffectFace goes with
        /// the star effect, EffectGlow with the wound spurt.
        /// </summary>
        private const float EffectSeconds = .7f;
        private const int EffectFace = 7;
        private const int EffectGlow = 2;

        /// <summary>
        /// True for minors 0 to 6; StudyMonster (7) has no case in Cast, which returns false for it
        /// as for any other value.
        /// </summary>
        public static bool IsBuilt(int piMinor)
        {
            return piMinor >= Bleeding && piMinor <= SmiteFoe;
        }

        /// <summary>
        /// Cast the creature half of a pair on its own target.
        /// </summary>
        public static bool Cast(int piMinor, UWObject pOTarget, IUWSpellHost pIHost)
        {
            // The private helpers below dereference pIHost.World without their own check, so this
            // guard covers them when they are reached through Cast.
            if (pIHost == null || pIHost.World == null || pOTarget == null)
            {
                return false;
            }
            switch (piMinor)
            {
                case Bleeding:
                    // Bleeding scales with casting skill: skill 20 gives 20 / 2 + 10 = 20 damage,
                    // and skill 0 gives 10.
                    return fWound(pOTarget, pIHost, fCasting(pIHost) / 2 + 10);
                case CauseFear:
                    if (!fIsCreature(pOTarget))
                    {
                        return false;
                    }
                    // Cause Fear sets the attitude first, with -1 in the goal and GTarg arguments,
                    // then passes FleeGoal through HitCritterGoal, which may show the star effect.
                    pIHost.World.SetCreatureGoal(pOTarget, -1, -1, UpsetAttitude);
                    return HitCritterGoal(pOTarget, pIHost, FleeGoal, -1, UpsetAttitude);
                case SmiteUndead:
                    return fSmiteUndead(pOTarget, pIHost);
                case Charm:
                    return fCharm(pOTarget, pIHost);
                case Poison:
                    if (!fIsCreature(pOTarget))
                    {
                        return false;
                    }
                    // Poison skips the bleed check that fWound makes and always counts as spent on
                    // a creature; its damage is rolled from the current rules' poison dice, not
                    // from the constants of UWTargetSpellRules.
                    pIHost.World.ShowEffectAtCreature(pOTarget, SpellEffectId, EffectSeconds, EffectFace);
                    fDamage(pOTarget, pIHost, UWTargetSpellRules.RollPoisonDamage(), UWTargetSpellRules.PoisonDamageType);
                    return true;
                case Paralyze:
                    return fHold(pOTarget, pIHost);
                case SmiteFoe:
                    // Smite Foe: skill 10 gives 10 * 3 + 110 = 140 damage.
                    return fWound(pOTarget, pIHost, fCasting(pIHost) * 3 + 110);
            }
            return false;
        }

        private static bool fWound(UWObject pOTarget, IUWSpellHost pIHost, int piDamage)
        {
            if (!fIsCreature(pOTarget))
            {
                return false;
            }
            UWObjectClassProperties lOClassProperties = pIHost.World.Data != null
                ? pIHost.World.Data.ObjectClassProperties : null;
            UWObjectClassProperties.Critter lOCritter;
            // No class properties, no critter entry for the ID, or a critter that does not bleed
            // all show string 300 and fail the spell without damage.
            if (lOClassProperties == null || !lOClassProperties.TryGetCritter(pOTarget.ID, out lOCritter)
                || !lOCritter.BleedsOnHit)
            {
                pIHost.World.Presentation.AddGeneralMessage(DoesNotBleedString);
                return false;
            }
            pIHost.World.ShowEffectAtCreature(pOTarget, WoundEffectId, EffectSeconds, EffectGlow);
            fDamage(pOTarget, pIHost, piDamage, WoundDamageType);
            return true;
        }

        private static bool fSmiteUndead(UWObject pOTarget, IUWSpellHost pIHost)
        {
            // Undead is decided from the common-object resistances; a target without that entry
            // counts as not undead, and the spell fails.
            if (!fIsCreature(pOTarget) || !fIsUndead(pOTarget, pIHost))
            {
                return false;
            }
            int lnDamage = SmiteUndeadDamage;
            UWObjectClassProperties lOClassProperties = pIHost.World.Data != null
                ? pIHost.World.Data.ObjectClassProperties : null;
            UWObjectClassProperties.Critter lOCritter;
            if (lOClassProperties != null
                && lOClassProperties.TryGetCritter(pOTarget.ID, out lOCritter)
                && lOCritter.Race == LicheRace)
            {
                // A target of LicheRace takes half its current hit points, rounded down (90 gives
                // 45), instead of the fixed 255.
                lnDamage = pIHost.World.CreatureHitPoints(pOTarget) / 2;
            }
            fDamage(pOTarget, pIHost, lnDamage, SmiteUndeadDamageType);
            return true;
        }

        private static bool fCharm(UWObject pOTarget, IUWSpellHost pIHost)
        {
            if (!fIsCreature(pOTarget))
            {
                return false;
            }
            // On failed resistance no effect is shown, and goal and attitude stay as they were.
            if (!fPassesResistance(pOTarget, pIHost))
            {
                return true; //The spell was spent, the creature resisted.
            }
            pIHost.World.ShowEffectAtCreature(pOTarget, SpellEffectId, EffectSeconds, EffectFace);
            // A creature that is not a UWNpc reads index 0 of the code string.
            int lnWhoami = pOTarget is UWNpc ? ((UWNpc)pOTarget).NPCwhoami : 0;
            int lnLine = CharmString;
            // Whoami values from 140 up read the next string with the index rebased: whoami 145
            // reads string 352 at character 5, while whoami 12 reads string 351 at character 12.
            if (lnWhoami >= CharmSecondWhoami)
            {
                lnWhoami -= CharmSecondWhoami;
                lnLine += 1;
            }
            string lsCode = UWText.Block(pIHost.World.Data, CharmBlock, lnLine, "");
            // Only a '+' at that index befriends the creature; a shorter or missing string (the
            // empty default) leaves it unchanged after the effect was shown.
            if (lnWhoami < lsCode.Length && lsCode[lnWhoami] == '+')
            {
                //Goal 8 and attitude 3: the gamedata.as lookup for code '+'.
                pIHost.World.SetCreatureGoal(pOTarget, FriendlyGoal, 0, FriendlyAttitude);
                // With the player in the pits, a befriended creature is also dropped from the
                // record's pit opponents by its mobile index on the current level.
                IUWSpellHostUw2 lOHostUw2 = pIHost as IUWSpellHostUw2;
                if (lOHostUw2 != null && UWPlayerRecordUw2.IsInPits(lOHostUw2.Record))
                {
                    UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
                    if (lOLevel != null)
                    {
                        UWPlayerRecordUw2.RemovePitOpponent(lOHostUw2.Record,
                            UWAreaWalk.MobileIndexOf(lOLevel, pOTarget));
                    }
                }
            }
            return true;
        }

        private static bool fHold(UWObject pOTarget, IUWSpellHost pIHost)
        {
            // The power and the roll are computed before the target checks, so UWRandom advances
            // even when the spell is rejected. With a player of casting skill 12 the power is 4,
            // and a roll whose low four bits are 5 gives GTarg 5 * 4 + 16 = 36; without a player
            // the range is 16 to 136.
            int lnOtherPower = pIHost.HasPlayer ? fCasting(pIHost) / 3 : HoldOtherPower;
            int lnGTarg = (UWRandom.Next(1 << 15) & HeldGoal) * lnOtherPower + HoldBase;
            // Undead cannot be held.
            if (!fIsCreature(pOTarget) || fIsUndead(pOTarget, pIHost))
            {
                return false;
            }
            return HitCritterGoal(pOTarget, pIHost, HeldGoal, 1, lnGTarg);
        }

        /// <summary>
        /// The gamedata.as hitcritter tail: attitude always, the goal only when given.
        /// </summary>
        public static bool HitCritterGoal(UWObject pOTarget, IUWSpellHost pIHost, int piGoal,
            int piAttitude, int piGTarg)
        {
            // World.HitCreatureGoal receives goal, GTarg and attitude in that order, unlike this
            // method's parameters. The star effect appears only when it reports Shown, yet the
            // result is always true.
            if (pIHost.World.HitCreatureGoal(pOTarget, piGoal, piGTarg, piAttitude)
                == UWTargetSpellRules.Result.Shown)
            {
                pIHost.World.ShowEffectAtCreature(pOTarget, SpellEffectId, EffectSeconds, EffectFace);
            }
            return true;
        }

        private static bool fPassesResistance(UWObject pOTarget, IUWSpellHost pIHost)
        {
            UWCommonObjectProperties lOCommon = pIHost.World.Data != null
                ? pIHost.World.Data.CommonObjectProperties : null;
            UWCommonObjectProperties.Entry lOEntry;
            // With no common properties or no entry for the ID, the target is treated as not
            // resisting; otherwise it passes when UWDamageTypes.Scale of its resistances with 1
            // and 3 is non-zero.
            if (lOCommon == null || !lOCommon.TryGet(pOTarget.ID, out lOEntry))
            {
                return true;
            }
            return UWDamageTypes.Scale(lOEntry.Resistances, 1, 3) != 0;
        }

        private static bool fIsUndead(UWObject pOTarget, IUWSpellHost pIHost)
        {
            UWCommonObjectProperties lOCommon = pIHost.World.Data != null
                ? pIHost.World.Data.CommonObjectProperties : null;
            UWCommonObjectProperties.Entry lOEntry;
            return lOCommon != null && lOCommon.TryGet(pOTarget.ID, out lOEntry)
                && UWDamageTypes.IsUndead(lOEntry.Resistances);
        }

        private static bool fIsCreature(UWObject pOObject)
        {
            // Only major class 1 counts as a creature, and null is not one.
            return pOObject != null && UWObjectIds.Major(pOObject.ID) == 1;
        }

        private static void fDamage(UWObject pOTarget, IUWSpellHost pIHost, int piDamage, int piType)
        {
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            // When no level is found, no damage is applied; callers still return true.
            if (lOLevel == null)
            {
                return;
            }
            pIHost.World.Damage(UWDamageTarget.Creature(UWAreaWalk.MobileIndexOf(lOLevel, pOTarget), null),
                UWBlow.Blast(piDamage, piType, pIHost.Cast.AttackerIndex));
        }

        private static int fCasting(IUWSpellHost pIHost)
        {
            // A host with a player supplies its own casting skill; otherwise the world player's
            // Casting skill is used, or 0 when there is no player or vitals.
            if (pIHost.HasPlayer)
            {
                return pIHost.PlayerCastingSkill;
            }
            return pIHost.World.Player != null && pIHost.World.Player.Vitals != null
                ? pIHost.World.Player.Vitals.GetSkill(UWPlayerData.Skill.Casting) : 0;
        }
    }
}
