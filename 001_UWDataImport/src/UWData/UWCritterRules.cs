using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The creatures' behaviour constants as the original has them: the anchors of the critter
    /// rules (UWRulesCritter), which the brain reads from the rules in force. Distances are
    /// squared, in eighths of a tile or in tiles as their names say.
    /// </summary>
    public static class UWCritterRules
    {
        // A swing's damage multiplier over 128 by its charge step; each failed start roll raises
        // the step by one.
        public static readonly int[] ChargeTable = { 128, 136, 144, 152, 160, 168, 176, 184, 192, 200, 208, 216, 224, 232, 240, 248 };

        public const int StrongToHitBase = 7;
        public const int StrongToHitRoll = 6;
        public const int StrongDamageBase = 4;
        public const int StrongDamageRoll = 12;
        public const int StrongArmourNumerator = 5;
        public const int StrongArmourDenominator = 3;
        public const int StrongExperienceBase = 24;
        public const int StrongExperienceRoll = 24;
        public const int StrongExperienceDivisor = 16;

        // A kill's experience: this times the creature's value, plus two dice of it.
        public const int ExperienceFactor = 4;

        public const int CorpseChance = 7;
        public const int CorpseRoll = 16;

        public const int MeleeDistanceSquared = 100;
        public const int MeleeHeightLevels = 4;
        public const int MeleeStartChance = 4;
        public const int MeleeBackOffDistanceSquared = 49;
        public const int SideStepChance = 4;
        public const int MeleeCircleDistanceSquared = 81;
        public const int StandMeleeReachSquared = 144;
        public const int HoldGroundTilesSquared = 4;

        public const int HearingDivisor = 4;
        public const int LostMultiplier = 4;
        public const int FarTileDistanceSquared = 100;
        public const int ReactToPlayerDistanceSquared = 144;
        public const int ReSearchChance = 8;
        public const int UnchangedCoin = 2;
        public const int InitiativeRoll = 16;
        public const int MoraleRoll = 4;

        public const int RestlessnessRoll = 16;
        public const int WanderDeflectRoll = 64;
        public const int WanderDeflectBonus = 8;
        public const int IdleTurnRoll = 128;
        public const int WanderAvoidPlayerEighths = 10;
        public const int HostileStandChance = 2;
        public const int BlockedClearChance = 8;

        public const int DoorTryChance = 4;
        public const int LockpickChance = 2;
        public const int BashChance = 4;

        public const int WithdrawNearTilesSquared = 3;
        public const int WithdrawNearHeight = 16;
        public const int StandRoll = 256;
        public const int CorneredTilesSquared = 9;
        public const int FleeFastTilesSquared = 64;
        public const int WithdrawAvoidPlayerEighths = 24;

        public const int LeashTargetDistanceSquared = 256;
        public const int LeashRangeFactor = 4;
        public const int HomeRangeFactor = 1;

        public const int FollowNearTilesSquared = 2;
        public const int FollowTeleportTilesSquared = 64;
        public const int FollowTeleportShortTiles = 4;

        public const int TurnToTargetDistanceSquared = 400;
        public const int TalkDistanceSquared = 144;

        public const int CasterStandTiles = 4;
        public const int OrbMageStandTiles = 1;
        public const int Spell3Roll = 256;
        public const int CasterSpellTilesSquared = 64;
        public const int Spell12Roll = 128;
        public const int PrimarySpellRoll = 16;
        public const int PrimarySpellChance = 11;

        public const int MissileTilesSquared = 16;
        public const int MissileRoll = 192;
        public const int MissileCharge = 128;

        public const int PlayerNoiseBase = 13;
        public const int PlayerNoiseSneakDivisor = 3;
        public const int PlayerVisibilityBase = 15;
        public const int PlayerVisibilitySneakDivisor = 5;
        public const int PlayerNoiseSpeedFactor = 10;
        public const int PlayerNoiseMovingOffset = 5;
        public const int PlayerNoiseWater = 4;
        public const int PlayerNoiseEasyMove = 4;

        // A theft is seen within the creature's sight range, in tiles; eight eighths to a tile.
        private const int EighthsPerTile = 8;

        // The owner numbers 1..15 are whole races; above them an owner names one creature, whose
        // claim ends with the theft.
        private const int LastRaceOwner = 15;

        /// <summary>
        /// The bonus to hit from where the attacker stands against the way the defender faces,
        /// both in eighths of a turn: from behind 4, from a back corner 2, from the side or front
        /// nothing.
        /// </summary>
        public static int GetFlankingBonus(int piAttackerEighth, int piDefenderEighth)
        {
            // Facing the same way as the defender means striking at its back.
            int liTurn = (piAttackerEighth - piDefenderEighth) & 7;
            if (liTurn == 0)
            {
                return 4;
            }
            return liTurn == 1 || liTurn == 7 ? 2 : 0;
        }

        /// <summary>A theft lowers the attitude one step, down to hostile (0).</summary>
        public static int LowerAttitudeForTheft(int piAttitude)
        {
            return Math.Max(0, piAttitude - 1);
        }

        /// <summary>Whether an offset in eighths lies within a sight range of tiles (a circle).</summary>
        public static bool IsWithinTheftSight(int piDeltaX8, int piDeltaY8, int piSightRange)
        {
            long llRange = (long)piSightRange * EighthsPerTile;
            return (long)piDeltaX8 * piDeltaX8 + (long)piDeltaY8 * piDeltaY8 <= llRange * llRange;
        }

        /// <summary>Whether a theft clears the item's owner: only a single creature's claim ends.</summary>
        public static bool ClearsOwnerAfterTheft(int piOwner)
        {
            return piOwner > LastRaceOwner;
        }
    }
}
