/*
 * Carries out summoning-type spells by minor class. For a creature caster, Cast sends class 4 to
 * SummonForCreature. For the player it sends classes 1, 2, 3, 5 and 6 to food, flame rune, stasis
 * rune, demon and satellite, the same five classes IsBuilt reports. Each placing helper takes the
 * eye position and view yaw, finds a spot along that heading and checks for room in eighth-of-tile
 * units. When either step fails it shows message 294.
 */
using System;

namespace UWDataImport.UWData {
    public static class UWSummonSpellRulesUw2 {
        public const int NoRoomMessage = 294;

        private const int SummonDemonSpell = 5;
        private const int FlameRuneSpell = 2;
        private const int StasisRuneSpell = 3;
        private const int MagicSatelliteSpell = 6;

        private const int MaxZPos = 127;
        public const int DemonRollRange = 30;
        private const int DemonStep = 12;
        private const int PlayerSource = 1;

        public static void Cast(int piMinorClass, IUWSpellHost pIHost) {
            // With no host or no current level nothing happens, since every helper below needs
            // both.
            if (pIHost == null || UWSpellCasting.LevelOf(pIHost) == null) {
                return;
            }
            // A creature caster gets only class 4, and any other class from a creature does
            // nothing.
            if (pIHost.Cast.ByCreature) {
                if (piMinorClass == 4) {
                    UWSummonSpellRules.SummonForCreature(pIHost, 9);
                }
                return;
            }
            if (!pIHost.HasPlayer) {
                return;
            }
            switch (piMinorClass) {
            case 1:
                UWSummonSpellRules.CreateFood(pIHost, NoRoomMessage);
                break;
            case SummonDemonSpell:
                fSummonDemon(pIHost);
                break;
            case FlameRuneSpell:
                fPlaceRune(414, pIHost);
                break;
            case StasisRuneSpell:
                fPlaceRune(415, pIHost);
                break;
            case MagicSatelliteSpell:
                fLaunchSatellite(pIHost);
                break;
            }
        }

        /// <summary>Send a Magic Satellite off from where the player is looking,
        /// with a random heading and lifetime.</summary>
        private static void fLaunchSatellite(IUWSpellHost pIHost) {
            float lfEyeX, lfEyeY;
            pIHost.World.Player.GetEyePosition(out lfEyeX, out lfEyeY);
            float lfAngle = pIHost.World.Player.ViewYawDegrees
                + UWRandom.Next(-13, 14) * 360f / 256f;
            UWTilePos loStart;
            float lfX, lfY;
            if (!UWSummonSpellRules.SpotAlong(9,
                    lfEyeX, lfEyeY, lfAngle, pIHost, out loStart, out lfX, out lfY)) {
                pIHost.World.Presentation.AddGeneralMessage(NoRoomMessage);
                return;
            }
            UWTile loTile = UWSpellCasting.LevelOf(pIHost).GetTile(loStart.X, loStart.Y);
            // Floor height is cut to its multiple of 16 and halved into a z, so 48 and 50 both
            // give 24; with no tile it is 0.
            int lnFloor = loTile != null ? (loTile.FloorHeight >> 4) << 3 : 0;
            int lnX = UWTileQueries.WorldToEighths(lfX);
            int lnY = UWTileQueries.WorldToEighths(lfY);
            if (!pIHost.World.CanPlace(30, lnX, lnY, lnFloor,
                    true, 8)) {
                pIHost.World.Presentation.AddGeneralMessage(NoRoomMessage);
                return;
            }
            int lnHeading = UWSatelliteRulesUw2.StartHeading(
                UWHeadings.DegreesToHeadingByte(lfAngle), UWRandom.Next(0x8000));
            // Lifetime is 15 plus the roll mod 15, so it runs from 15 to 29 for a non-negative
            // roll.
            int lnLifetime = 15 + UWRandom.Next(0x8000) % 15;
            pIHost.World.LaunchSatellite(lnX, lnY,
                UWSatelliteRulesUw2.StartZ(lnFloor), lnHeading, lnLifetime, PlayerSource);
        }

        /// <summary>Put down a rune where the caster is pointing, a step above
        /// the player's feet.</summary>
        private static void fPlaceRune(int piRuneId, IUWSpellHost pIHost) {
            float lfEyeX, lfEyeY;
            pIHost.World.Player.GetEyePosition(out lfEyeX, out lfEyeY);
            UWTilePos loSpot;
            float lfX, lfY;
            if (!UWSummonSpellRules.FindSpotFrom(9,
                    lfEyeX, lfEyeY, pIHost.World.Player.ViewYawDegrees, pIHost,
                    out loSpot, out lfX, out lfY)) {
                pIHost.World.Presentation.AddGeneralMessage(NoRoomMessage);
                return;
            }
            int lnX = UWTileQueries.WorldToEighths(lfX);
            int lnY = UWTileQueries.WorldToEighths(lfY);
            // The rune sits 12 above the player's feet but no higher than 127, so feet at 120 give
            // 127.
            int lnZ = Math.Min(MaxZPos, pIHost.World.Player.FeetSpot.ZPos + DemonStep);
            if (!pIHost.World.CanPlace(piRuneId, lnX, lnY,
                    lnZ, true, 8)) {
                pIHost.World.Presentation.AddGeneralMessage(NoRoomMessage);
                return;
            }
            UWObject loRune = UWObjectFactory.Create(piRuneId, pIHost.Data, -1, 63);
            // A failed create ends silently, with no message.
            if (loRune == null) {
                return;
            }
            // Only the low three bits, the eighth within the tile, go into XPos and YPos; the tile
            // itself comes from loSpot at spawn.
            loRune.XPos = (ushort)(lnX & 7);
            loRune.YPos = (ushort)(lnY & 7);
            loRune.ZPos = lnZ;
            pIHost.World.Spawn(loRune, loSpot);
        }

        /// <summary>Whether the minor class is one this file knows a result for.</summary>
        public static bool IsBuilt(int piMinorClass) {
            return piMinorClass == 1
                || piMinorClass == SummonDemonSpell
                || piMinorClass == FlameRuneSpell
                || piMinorClass == StasisRuneSpell
                || piMinorClass == MagicSatelliteSpell;
        }

        // ---- Demon table --------------------------------------------------
        private static readonly int[] miDemons =
            { 75, 75, 94, 100, 104 };

        /// <summary>The creature class summoned for a Casting skill plus roll;
        /// totals past the end of the table get its last entry.</summary>
        public static int DemonOf(int piCasting, int piRoll) {
            // Casting plus roll is divided into bands of 12 and clamped to the table. Casting 20
            // with roll 29 gives band 4, class 104; 10 with 5 gives band 1, class 75; a negative
            // sum gives 75.
            int lnClass = Math.Max(0, (piCasting + piRoll) / DemonStep);
            return miDemons[Math.Min(lnClass, miDemons.Length - 1)];
        }

        private static void fSummonDemon(IUWSpellHost pIHost) {
            float lfEyeX, lfEyeY;
            pIHost.World.Player.GetEyePosition(out lfEyeX, out lfEyeY);
            int lnClass = DemonOf(pIHost.PlayerCastingSkill,
                UWRandom.Next(DemonRollRange));
            UWTilePos loStart;
            float lfX, lfY;
            // The checks short-circuit in order: the spot search runs only when class data is
            // present, and the floor check only on a found spot. Any failure shows the no-room
            // message.
            if (pIHost.Data == null || pIHost.Data.ObjectClassProperties == null
                    || !UWSummonSpellRules.FindSpotFrom(9,
                        lfEyeX, lfEyeY, pIHost.World.Player.ViewYawDegrees, pIHost,
                        out loStart, out lfX, out lfY)
                    || !UWSummonSpellRules.CanPlaceOnFloor(loStart, lfX, lfY, lnClass,
                        pIHost)) {
                pIHost.World.Presentation.AddGeneralMessage(NoRoomMessage);
                return;
            }
            UWNpc loNpc;
            UWCritterRecord loT2 = UWSummonSpellRules.CreateNewCreature(lnClass, loStart, lfX,
                lfY, pIHost, out loNpc);
            // A null record ends with no message and no drop.
            if (loT2 == null) {
                return;
            }
            //Hostile from the outset, heading for the player's tile.
            UWSpot loPlayerSpot = pIHost.World.Player.FloorSpot;
            // When the player is off the map, the demon heads for its own start tile instead.
            UWTilePos loTarget = loPlayerSpot.IsOnMap ? loPlayerSpot.Tile : loStart;
            loT2.Attitude = 0;
            loT2.TargetConfirmed = true;
            loT2.DestinationX = loTarget.X;
            loT2.DestinationY = loTarget.Y;
            // The creature goes into the world only after its attitude and destination are set.
            pIHost.World.DropObjectAt(loNpc, lfX, lfY);
        }
    }
}
