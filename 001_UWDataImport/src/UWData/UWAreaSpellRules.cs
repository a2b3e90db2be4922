using static UWDataImport.UWData.UWRulesMagic;

namespace UWDataImport.UWData {
    // Corresponds to: UW1 0x1ce7 spell_sheet_lightning, 0x1d73 spell_flame_wind, 0x1de9
    // spell_reveal, 0x1e4d spell_confusion, 0x3612 effect_start, 0x36b4 effect_create,
    // 0x1fc8 effect_new, uw/include/effect.h (EFFECTTYPE_EXPLOSION = 4).
    public static class UWAreaSpellRules {
        /// <summary>
        /// Only these four minors are handled here; CastAt turns down every other.
        /// </summary>
        private const int RevealMinor        = 1;
        private const int SheetLightningMinor= 2;
        private const int ConfusionMinor     = 3;
        private const int FlameWindMinor     = 4;

        // effect_start() centres the cast four tiles out from the caster, along the view.
        private const int CentreDistanceTiles = 4;

        /// <summary>
        /// A radius of two covers 5 by 5, 25 squares, around the centre.
        /// </summary>
        public const int TileRadius = 2;
        internal const int HitDiceCount = 3;
        internal const int HitDiceRange = 4;

        // General.dat of both games lists the spell effect animations as objects 448..464,
        // sprites 230..246 (README (14)). 450 is EFFECTTYPE_EXPLOSION's (tables.c).
        private const int AnimationFirstId = 448;

        public const int ExplosionEffectObjectId = 450;
        public const int LightningEffectObjectId = 453;
        public const int FrostEffectObjectId = 458;

        public const int SplashEffectObjectId = 459;
        public const int SpellEffectObjectId = 455;

        public const int SpellEffectEighths = 7;
        public const int WoundSplashEighths = 2;

        private const int TrapMajorClass = 6;

        // The quarter turn turns the view heading, which counts from east, to the coarse
        // sine, which counts from north; the bradian wraps at 256.
        private const int MoveAlongQuarterTurn = 320;

        private const int TargetSpellMaxEffects = 1;

        public const float EffectSeconds = 0.7f;

        private const int MapSize = 64;
        private const int LightningStartFrames = 4;

        // uw/include/effect.h (EFFECT_NEW_FINE == 3).
        public const int NewObjectFine = 3;

        // The top of the height range a strike may be shown at.
        private const int CeilingZPos = 128;

        internal const int FlameDiceCount = 10;
        internal const int FlameDiceRange = 6;

        internal const int LightningDiceCount = 6;
        internal const int LightningDiceRange = 5;

        // A creature's effect height: some eighths of its common-object height above its feet.
        public static int CreatureEffectZPos(int piFeetZPos, int piComObjHeight, int piEighths) {
            // One eighth of the low byte of the height, at least 1. With feet 20, height 64 and 7
            // eighths: 8 * 7 = 56, giving 76.
            int iOneEighth = (piComObjHeight & 0x00FF) >> 3;

            if (iOneEighth == 0) iOneEighth = 1;

            // The whole sum, not just the lift, is masked to 0..127, so feet 100 with the same
            // lift gives 156 & 0x7F = 28.
            return piFeetZPos + (byte)(iOneEighth * piEighths) & 0x7F;
        }

        /// <summary>
        /// A cast by a creature goes ahead without a player.
        /// </summary>
        public static bool Cast(int piMinorClass, int piTargetType, IUWSpellHost pIHost) {
            // An unloaded level would read null tiles; a cast that resolved to none casts no spell.
            if (pIHost == null ||
                (!pIHost.HasPlayer && !pIHost.Cast.ByCreature) ||
                UWSpellCasting.LevelOf(pIHost) == null ||
                UWSpellCasting.LevelOf(pIHost).TileData == null)
            {
                return false;
            }

            return CastAt(piMinorClass, piTargetType, GetCentreTile(pIHost), pIHost);
        }

        // The area spell is cast around the given square.
        public static bool CastAt(int piMinorClass, int piTargetType, UWTilePos pOCentre, IUWSpellHost pIHost) {
            if (pIHost == null || UWSpellCasting.LevelOf(pIHost) == null || UWSpellCasting.LevelOf(pIHost).TileData == null)
                return false;

            // Other minors return false before the hit roll is made.
            if (piMinorClass != RevealMinor && piMinorClass != SheetLightningMinor &&
                piMinorClass != ConfusionMinor && piMinorClass != FlameWindMinor) {
                return false;
            }

            // The effect_start roll: uw/src/effect.c 0x3674 runs it once, whatever the spell.
            AreaHitsRules OHits = pIHost.World.Session.Rules.Magic.AreaHits;
            // The roll is the most squares or objects the walk may handle before it stops.
            int iHitRoll = UWRandom.RollDice(OHits.Dice, OHits.Sides);
            // The attacker index is the walk's source, so under Critters the caster is never a
            // target.
            UWAreaWalk.Square(
                UWSpellCasting.LevelOf(pIHost),
                pOCentre,
                TileRadius,
                iHitRoll,
                pIHost.Cast.AttackerIndex,
                piTargetType,
                (pOTile, pOTarget) => fApply(piMinorClass, pOTile, pOTarget, pIHost));
            // True even when no square was handled.
            return true;
        }

        public static UWTilePos GetCentreTile(IUWSpellHost pIHost) {
            return GetCentreTile(pIHost, CentreDistanceTiles);
        }
        // The effect centre: the caster's tile, the distance the cast travels the view.
        public static UWTilePos GetCentreTile(IUWSpellHost pIHost, int piDistanceTiles) {
            UWTilePos OFrom = UWSpellCasting.CasterTile(pIHost);

            int iHeading = pIHost.Cast.ByCreature
                ? pIHost.Cast.CasterHeading
                : UWHeadings.DegreesToHeadingByte(pIHost.World.Player.ViewYawDegrees);

            return MoveAlong(OFrom, iHeading, piDistanceTiles);
        }
        public static UWTilePos MoveAlong(UWTilePos pOFrom, int piHeading, int piDistance) {
            int iSin, iCos;
            // (320 - heading) & 0xFF is 64 minus the heading, wrapped to a byte; heading 0 gives
            // 64, then shifted up to a 16-bit angle.
            UWMotionTables.SinCosCoarse((MoveAlongQuarterTurn - piHeading & 0xFF) << 8, out iSin, out iCos);

            return new UWTilePos(
                pOFrom.X + fMoveAlongStep(iCos, piDistance),
                pOFrom.Y + fMoveAlongStep(iSin, piDistance));
        }

        // (table / 128 * distance / 256), rounded away from zero.
        private static int fMoveAlongStep(int piTable, int piDistance) {
            // Dividing by 128 first drops the table's low bits. A table value of 16384 at distance
            // 4 gives 128 * 4 / 256 = 2, then 3, since a nonzero step always grows by one; zero
            // stays zero, so distance 0 keeps the caster's tile.
            int iStep = (short)(piTable / 128 * piDistance) / 256;

            if (iStep > 0) iStep++;
            else if (iStep < 0) iStep--;

            return iStep;
        }

        // A target spell cast on the first creature in the area.
        public static bool CastTargetSpellInArea(int piMinorClass, IUWSpellHost pIHost) {
            // Player casts only. A count of one stops the walk at the first creature the spell
            // takes, and masterlist index 1 is the source, so that object is never chosen.
            if (pIHost == null || !pIHost.HasPlayer || UWSpellCasting.LevelOf(pIHost) == null || UWSpellCasting.LevelOf(pIHost).TileData == null)
                return false;

            UWAreaWalk.Square(
                UWSpellCasting.LevelOf(pIHost),
                GetCentreTile(pIHost),
                TileRadius,
                TargetSpellMaxEffects,
                1,
                UWAreaWalk.Critters,
                (pOTile, pOTarget) => {
                    var result = pIHost.World.CastTargetSpellOnCreature(pOTarget, piMinorClass);
                    // No effect returns false, so the walk moves on to the next creature without
                    // spending its one pick.
                    if (result == UWTargetSpellRules.Result.NoEffect)
                        return false;

                    if (result == UWTargetSpellRules.Result.Shown) {
                        pIHost.World.ShowEffectAtCreature(pOTarget, SpellEffectObjectId, EffectSeconds, SpellEffectEighths);
                    }

                    return true;
                });

            // True even when no creature took the spell.
            return true;
        }
        private static bool fApply(int piMinorClass, UWTile pOTile, UWObject pOTarget, IUWSpellHost pIHost) {
            switch (piMinorClass) {
                // Sheet lightning counts every square as handled, so each one spends from the hit
                // roll.
                case SheetLightningMinor: SheetLightning(pIHost.World, pOTile, pIHost.Cast.AttackerIndex); return true;
                case FlameWindMinor: return fFlameWind(pOTile, pIHost);
                case ConfusionMinor: return fConfuse(pOTarget, pIHost);
                case RevealMinor: return fReveal(pOTarget, pIHost);
                default: return false;
            }
        }

        // Flame wind's strike is the square's own plus its four neighbours', rolled from
        // its own table.
        private static bool fFlameWind(UWTile pOTile, IUWSpellHost pIHost) {
            int iX = pOTile.X;
            // The tile's Z is the map's second coordinate.
            int iZ = pOTile.Z;

            // Each handled square strikes itself and its four neighbours, so squares that overlap
            // within one cast are struck again.
            Explosion(pIHost.World, pOTile);

            fBurnAt(iX,     iZ, pIHost);
            fBurnAt(iX + 1, iZ, pIHost);
            fBurnAt(iX - 1, iZ, pIHost);
            fBurnAt(iX,     iZ + 1, pIHost);
            fBurnAt(iX,     iZ - 1, pIHost);

            return true;
        }

        private static void fBurnAt(int piX, int piZ, IUWSpellHost pIHost) {
            // A square off the map takes no strike.
            if (piX < 0 || piZ < 0 || piX >= MapSize || piZ >= MapSize)
                return;

            FlameWindRules OFlame = pIHost.World.Session.Rules.Magic.FlameWind;

            fStrikeTile(piX, piZ, OFlame.Dice, OFlame.Sides, (int)UWDamageType.Fire, pIHost);
        }

        private static void fStrikeTile(int piX, int piZ, int piDiceCount, int piDiceRange, int piDamageType, IUWSpellHost pIHost) {
            pIHost.World.StrikeTile(
                new UWTilePos(piX, piZ),
                piDiceCount,
                piDiceRange,
                piDamageType,
                pIHost.Cast.AttackerIndex);
        }

        private static void fShowEffect(int piTileX, int piTileY, int piFineX, int piFineY, int piZPos, int piEffectObjectId, IUWSpellHost pIHost,
            float pfSeconds = -1f, int piStartFrame = 0)
        {
            // A length of zero or less falls back to EffectSeconds.
            pIHost.World.Presentation.ShowEffect(
                piEffectObjectId,
                new UWSpot(new UWTilePos(piTileX, piTileY), piFineX, piFineY, piZPos),
                pfSeconds > 0f ? pfSeconds : EffectSeconds,
                piStartFrame);
        }

        // A strike's picture in the square, at a random height above half the floor height.
        public static int StrikePicture(IUWWorld pIWorld, UWTile pOTile, int piEffectObjectId, int piStartFrame) {
            // Half the floor height is the lowest the picture can show at.
            int iZPos = RollStrikeZPos(pOTile.FloorHeight >> 1);

            pIWorld.Presentation.ShowEffect(
                piEffectObjectId,
                new UWSpot(new UWTilePos(pOTile.X, pOTile.Z), NewObjectFine, NewObjectFine, iZPos),
                EffectSeconds,
                piStartFrame);

            return iZPos;
        }

        // uw/src/effect.c::effect_sheet_lightning: one bolt in the square and its picture,
        // starting at a random frame.
        public static void SheetLightning(IUWWorld pIWorld, UWTile pOTile, int piAttacker) {
            int iZPos = RollStrikeZPos(pOTile.FloorHeight >> 1);

            SheetLightningRules OLightning = pIWorld.Session.Rules.Magic.SheetLightning;

            pIWorld.StrikeTile(
                new UWTilePos(pOTile.X, pOTile.Z),
                OLightning.Dice,
                OLightning.Sides,
                (int)UWDamageType.Shock,
                piAttacker);

            // The bolt's picture starts at one of its four frames at random.
            pIWorld.Presentation.ShowEffect(
                LightningEffectObjectId,
                new UWSpot(new UWTilePos(pOTile.X, pOTile.Z), NewObjectFine, NewObjectFine, iZPos),
                EffectSeconds,
                UWRandom.Next(LightningStartFrames));
        }

        // The burst's picture, then the flames scattered around it.
        public static int Explosion(IUWWorld pIWorld, UWTile pOTile) {
            int iZPos = StrikePicture(pIWorld, pOTile, ExplosionEffectObjectId, 0);

            ScatterFlames(pIWorld, pOTile.X, pOTile.Z, iZPos);

            return iZPos;
        }
        public static int RollStrikeZPos(int piFloorZPos) {
            // A floor at or above the ceiling height leaves no range to roll and is kept as is; a
            // floor of 32 adds a roll over 96.
            if (piFloorZPos >= CeilingZPos)
                return piFloorZPos;

            return piFloorZPos + UWRandom.Next(CeilingZPos - piFloorZPos);
        }

        // uw/src/effect.c::effect_explosion, the scatter of flames that follows the burst.
        public static void ScatterFlames(IUWWorld pIWorld, int piTileX, int piTileY, int piZPos) {
            foreach (UWExplosionRules.Flame OFlame in
                     UWExplosionRules.ScatterFlames(ExplosionEffectObjectId, NewObjectFine, NewObjectFine, piZPos))
            {
                pIWorld.Presentation.ShowEffect(
                    OFlame.ObjectId,
                    new UWSpot(
                        new UWTilePos(piTileX, piTileY),
                        OFlame.FineX,
                        OFlame.FineY,
                        OFlame.ZPos),
                    UWExplosionRules.LengthToSeconds(OFlame.LengthTicks),
                    OFlame.StartFrame);
            }
        }

        private static bool fConfuse(UWObject pOCreature, IUWSpellHost pIHost) {
            // An empty square is not counted as handled and spends nothing.
            if (pOCreature == null)
                return false;

            var result = pIHost.World.ConfuseCreature(pOCreature);
            if (result == UWTargetSpellRules.Result.NoEffect)
                return false;

            if (result == UWTargetSpellRules.Result.Shown) {
                pIHost.World.ShowEffectAtCreature(pOCreature, SpellEffectObjectId, EffectSeconds, SpellEffectEighths);
            }

            return true;
        }

        // A reveal handled means the object's look trigger has fired.
        private static bool fReveal(UWObject pOObject, IUWSpellHost pIHost) {
            // Traps are skipped, and a false result spends nothing from the count.
            if (pOObject == null || UWObjectIds.Major(pOObject.ID) == TrapMajorClass)
                return false;

            return pIHost.FireLookTrigger(pOObject, 45);
        }
    }
}
