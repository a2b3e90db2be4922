using System;
using static UWDataImport.UWData.UWRulesMagic;

namespace UWDataImport.UWData {
    // Corresponds to: UW2 spell_area_flamewind, spell_area_reveal, spell_area_sheetlightning,
    // spell_area_confusion, spell_area_repel_undead, spell_area_shockwave, spell_area_frost.
    public static class UWAreaSpellRulesUw2 {
        public const int MajorClass = 6;
        public const int RevealMinor = 1;
        public const int SheetLightningMinor = 2;
        public const int ConfusionMinor = 3;
        public const int FlameWindMinor = 4;
        public const int RepelUndeadMinor = 5;
        public const int ShockwaveMinor = 6;
        public const int FrostMinor = 7;

        // Height added to the caster's for a picture on an empty square.
        private const int EmptySquareLift = 20;
        // One empty square in three gets a picture.
        private const int OneInThree = 3;
        private const int FlameWindMostCreatures = 5;
        private const int ShockwaveBase = 15;
        private const int RepelBudgetPerCasting = 10;
        private const int FrostDamage = 10;
        private const int FrostDamageType = 35;
        private const int FleeingGoal = 6;
        private const int CauseFearTargetMinor = 1;

        /// <summary>
        /// Indexed by minor - 1, so the order must stay reveal to frost. Count is the most squares
        /// or objects the walk may handle, Ahead the tiles from caster to centre, Radius the
        /// half-width: frost centres three tiles ahead on a 3 by 3 square.
        /// </summary>
        private static readonly Entry[] mOEntries = {
            new Entry( 100, 1, 2), // area reveal:        100 objects checked
            new Entry(  12, 4, 2), // area sheet:         twelve sheets
            new Entry(  10, 4, 2), // area confusion:     ten creatures
            new Entry(   6, 4, 2), // area flame wind:    six flames
            new Entry(  50, 4, 2), // area repel undead:  fifty points of skill
            new Entry(  50, 0, 1), // area shockwave:     fifty points, at the caster
            new Entry(   5, 3, 1)  // area frost:         five flakes, three steps out
        };

        // A fireball weapon's strike on a square: the burst and a flame wind blow.
        public static void WeaponFireball(IUWWorld pIWorld, UWTile pOTile) {
            if (pIWorld == null || pOTile == null)
                return;

            UWAreaSpellRules.Explosion(pIWorld, pOTile);

            FlameWindRules OFlame = pIWorld.Session.Rules.Magic.FlameWind;

            // The blow is credited to attacker index 1.
            pIWorld.StrikeTile(
                new UWTilePos(pOTile.X, pOTile.Z),
                OFlame.Dice,
                OFlame.Sides,
                (int)UWDamageType.Fire,
                1);
        }

        public static bool TryGetEntry(int piMinor, out Entry pOEntry) {
            pOEntry = default;

            // Minors outside 1..7 find nothing and leave a default entry.
            if (piMinor < RevealMinor || piMinor > FrostMinor)
                return false;

            pOEntry = mOEntries[piMinor - 1];
            return true;
        }

        // Every area spell minor from reveal to frost has an entry.
        public static bool IsBuilt(int piMinor) {
            return TryGetEntry(piMinor, out _);
        }

        public static bool Cast(int piFullMinor, IUWSpellHost pIHost) {
            // The effect minor picks the entry, while the full value gives the target type below.
            int iMinor = UWRunicMagic.GetEffectMinor(piFullMinor);

            if (pIHost == null ||
                (!pIHost.HasPlayer && !pIHost.Cast.ByCreature) ||
                !TryGetEntry(iMinor, out Entry OEntry))
            {
                return false;
            }

            UWLevel OLevel = UWSpellCasting.LevelOf(pIHost);

            if (OLevel == null || OLevel.TileData == null)
                return false;

            // A fresh State per cast, so flame wind's tally and repel undead's budget start at
            // zero.
            State OState = new State(iMinor, pIHost, OLevel);
            // With Ahead 0, shockwave's step is zero and the centre is the caster's own tile.
            UWTilePos OCentre = UWAreaSpellRules.GetCentreTile(pIHost, OEntry.Ahead);

            // Passing true means that, for the Objects type, open squares are first handed over
            // with no object, which is what lets the empty-square branches run.
            UWAreaWalk.Square(
                OLevel,
                OCentre,
                OEntry.Radius,
                OEntry.Count,
                pIHost.Cast.AttackerIndex,
                UWRunicMagic.GetAreaTargetType(piFullMinor),
                OState.Apply,
                true);

            return true;
        }

        public readonly struct Entry {
            public readonly int Count;
            public readonly int Ahead;
            public readonly int Radius;

            public Entry(int piCount, int piAhead, int piRadius) {
                Count  = piCount;
                Ahead  = piAhead;
                Radius = piRadius;
            }
        }

        private sealed class State {
            private readonly int          miMinor;
            private readonly IUWSpellHost mIHost;
            private readonly UWLevel      mOLevel;

            // Kept between the squares of one cast: flame wind keeps the last tile struck
            // shifted up four bits and the creatures hit in the low nibble; repel undead
            // keeps the hit points it has spent.
            private int miAreaState;

            public State(int piMinor, IUWSpellHost pIHost, UWLevel pOLevel) {
                miMinor = piMinor;
                mIHost = pIHost;
                mOLevel = pOLevel;
            }

            public bool Apply(UWTile pOTile, UWObject pOTarget) {
                switch (miMinor) {
                    case RevealMinor: return fReveal(pOTarget);
                    case SheetLightningMinor: return fSheetLightning(pOTile);
                    case ConfusionMinor: return fConfusion(pOTile, pOTarget);
                    case FlameWindMinor: return fFlameWind(pOTile, pOTarget);
                    case RepelUndeadMinor: return fRepelUndead(pOTile, pOTarget);
                    case ShockwaveMinor: return fShockwave(pOTile, pOTarget);
                    case FrostMinor: return fFrost(pOTile, pOTarget);
                    default: return false;
                }
            }

            private bool fReveal(UWObject pOTarget) {
                // Objects with a quantity, empty ones and traps are skipped.
                if (pOTarget == null ||
                    pOTarget.HasQuantity ||
                    pOTarget.Quantity == 0 ||
                    UWObjectIds.Major(pOTarget.ID) == 6)
                {
                    return false;
                }

                return mIHost.FireLookTrigger(pOTarget, 45);
            }

            private bool fSheetLightning(UWTile pOTile) {
                UWAreaSpellRules.SheetLightning(mIHost.World, pOTile, mIHost.Cast.AttackerIndex);
                return true;
            }

            private bool fConfusion(UWTile pOTile, UWObject pOTarget) {
                if (pOTarget == null) {
                    // An empty square shows the spell's picture one time in three.
                    if (UWRandom.Next(OneInThree) == 0) {
                        // The picture spends nothing from the count.
                        fEmptySquarePicture(pOTile, UWAreaSpellRules.SpellEffectObjectId);
                    }

                    return false;
                }

                if (!fIsCreature(pOTarget))
                    return false;

                if (mIHost.World.ConfuseCreature(pOTarget) == UWTargetSpellRules.Result.NoEffect)
                    return false;

                mIHost.World.ShowEffectAtCreature(pOTarget, UWAreaSpellRules.SpellEffectObjectId, UWAreaSpellRules.EffectSeconds, UWAreaSpellRules.SpellEffectEighths);
                return true;
            }

            private bool fFlameWind(UWTile pOTile, UWObject pOTarget) {
                int iTile = pOTile.X << 6 | pOTile.Z;
                // X and Z are packed as X * 64 + Z: X 10, Z 5 gives 645, kept as 645 << 4 plus the
                // creature tally.
                int iLast = miAreaState >> 4;
                int iCount = miAreaState & 0x0F;
                bool bMonster = pOTarget != null && fIsCreature(pOTarget);

                // A square just struck, or a cast that has hit its most creatures, strikes
                // no more.
                if (iLast == iTile || iCount >= FlameWindMostCreatures) {
                    // Only the previous square is compared, so a square reached again later can be
                    // struck again.
                    return false;
                }

                // An empty square is struck one time in three.
                if (!bMonster && UWRandom.Next(OneInThree) != 0)
                    return false;

                UWAreaSpellRules.Explosion(mIHost.World, pOTile);

                FlameWindRules OFlame = mIHost.World.Session.Rules.Magic.FlameWind;

                mIHost.World.StrikeTile(
                    new UWTilePos(pOTile.X, pOTile.Z),
                    OFlame.Dice,
                    OFlame.Sides,
                    (int)UWDamageType.Fire,
                    mIHost.Cast.AttackerIndex);

                // Only creatures count toward the five.
                if (bMonster)
                    iCount++;

                miAreaState = iTile << 4 | iCount & 0x0F;
                return true;
            }

            private bool fRepelUndead(UWTile pOTile, UWObject pOTarget) {
                // Repel undead acts only for the player; for any other caster the square
                // counts as handled.
                if (!mIHost.HasPlayer || mIHost.Cast.ByCreature) {
                    // A true result here still spends the count.
                    return true;
                }

                if (pOTarget == null) {
                    if (UWRandom.Next(OneInThree) == 0) {
                        fEmptySquarePicture(pOTile, UWAreaSpellRules.SpellEffectObjectId);
                    }

                    return false;
                }

                // The budget is checked before the hit points are added, so the last undead may
                // carry the total past it. With casting 5 the budget is 50.
                if (!fIsCreature(pOTarget) ||
                    !fIsUndead(pOTarget) ||
                    fCasting() * RepelBudgetPerCasting < miAreaState)
                {
                    return false;
                }

                // A fleeing undead takes the wound, the rest are frightened.
                UWCritterRecord OCritter = (pOTarget as UWNpc) != null ? new UWCritterRecord((UWNpc)pOTarget) : null;

                // A creature that is not a UWNpc has no record: it is frightened and spends
                // nothing from the budget.
                bool bStruck;

                if (OCritter != null && OCritter.Goal == FleeingGoal) {
                    bStruck = fWound(pOTile, pOTarget, fCasting(), (int)UWDamageType.Shock);
                } else {
                    bStruck = mIHost.World.CastTargetSpellOnCreature(
                        pOTarget,
                        CauseFearTargetMinor) != UWTargetSpellRules.Result.NoEffect;
                }

                // The undead's hit points are spent from the casting budget.
                miAreaState += OCritter != null ? OCritter.HitPoints : 0;

                // The picture shows even when the spell took no hold.
                mIHost.World.ShowEffectAtCreature(pOTarget, UWAreaSpellRules.SpellEffectObjectId, UWAreaSpellRules.EffectSeconds, UWAreaSpellRules.SpellEffectEighths);
                return bStruck;
            }

            private bool fShockwave(UWTile pOTile, UWObject pOTarget) {
                if (pOTarget == null) {
                    // The splash effect in the square alone.
                    fEmptySquarePicture(pOTile, UWAreaSpellRules.SplashEffectObjectId);
                    return false;
                }

                // The caster doesn't wound themselves.
                if (UWAreaWalk.MobileIndexOf(mOLevel, pOTarget) == mIHost.Cast.AttackerIndex) {
                    // The walk hands the Objects and All types every object, caster included, so
                    // the caster is kept out here.
                    return false;
                }

                // Casting 10 gives 10 / 2 + 15 = 20 damage.
                return fWound(pOTile, pOTarget, fCasting() / 2 + ShockwaveBase, (int)UWDamageType.Shock);
            }


            private bool fFrost(UWTile pOTile, UWObject pOTarget) {
                if (pOTarget == null) {
                    // The frost picture, starting at one of three frames at random.
                    int iStart = UWRandom.Next(3);
                    UWAreaSpellRules.StrikePicture(mIHost.World, pOTile, UWAreaSpellRules.FrostEffectObjectId, iStart);
                    return false;
                }

                if (fIsCreature(pOTarget)) {
                    return fWound(pOTile, pOTarget, FrostDamage, FrostDamageType);
                }

                // Other objects take the blow too, but count as missed.
                mIHost.World.Damage(
                    UWDamageTarget.ObjectOf(pOTarget),
                    UWBlow.Blast(FrostDamage, FrostDamageType, mIHost.Cast.AttackerIndex));
                return false;
            }

            // A creature's wound: the splash picture on it and the blow.
            private bool fWound(UWTile pOTile, UWObject pOTarget, int piDamage, int piType) {
                if (!fIsCreature(pOTarget))
                    return false;

                mIHost.World.ShowEffectAtCreature(pOTarget, UWAreaSpellRules.SplashEffectObjectId, UWAreaSpellRules.EffectSeconds, UWAreaSpellRules.WoundSplashEighths);

                mIHost.World.Damage(
                    UWDamageTarget.Creature(UWAreaWalk.MobileIndexOf(mOLevel, pOTarget)),
                    UWBlow.Blast(piDamage, piType, mIHost.Cast.AttackerIndex));
                return true;
            }

            // A picture where the square held nothing: the spell's sprite a little above the
            // caster's height.
            private void fEmptySquarePicture(UWTile pOTile, int piObjectId) {
                mIHost.World.Presentation.ShowEffect(
                    piObjectId,
                    new UWSpot(
                        new UWTilePos(pOTile.X, pOTile.Z),
                        UWAreaSpellRules.NewObjectFine,
                        UWAreaSpellRules.NewObjectFine,
                        fCasterZPos() + EmptySquareLift),
                    UWAreaSpellRules.EffectSeconds,
                    0);
            }

            private int fCasterZPos() {
                // A creature's cast is measured from its own height.
                if (mIHost.Cast.ByCreature)
                    return mIHost.Cast.CasterSpot.ZPos;

                return mIHost.World.Player == null ? 0 : mIHost.World.Player.FeetSpot.ZPos;
            }

            private int fCasting() {
                // Without a player host, the world player's casting skill is used, or 0 when there
                // is none.
                if (mIHost.HasPlayer)
                    return mIHost.PlayerCastingSkill;

                return mIHost.World.Player == null || mIHost.World.Player.Vitals == null ? 0 : mIHost.World.Player.Vitals.GetSkill(UWPlayerData.Skill.Casting);
            }

            private static bool fIsCreature(UWObject pOObject) {
                // Major class 1 is what this code counts as a creature.
                return pOObject != null && UWObjectIds.Major(pOObject.ID) == 1;
            }

            private bool fIsUndead(UWObject pOObject) {
                // An ID missing from the properties counts as not undead.
                UWCommonObjectProperties OProps = mIHost.World.Data != null ? mIHost.World.Data.CommonObjectProperties : null;
                return OProps != null &&
                       OProps.TryGet(pOObject.ID, out var OEntry) &&
                       UWDamageTypes.IsUndead(OEntry.Resistances);
            }
        }
    }
}
