using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A night's sleep, for both games: refused with enemies near or in the Void, its hours
    /// rolled, an ambusher that wakes the sleeper early, the hunger it costs and the rest it gives.
    /// Also the doors that shut in the night and where a creature stands in a tile.
    /// </summary>
    public static class UWSleepRules
    {
        // The original values; the rules start from these (sleep.*, lights.sleepTicksPerHour).
        public const int SleepTicksPerHour = 180;
        public const int StarvingDamage = 2;
        public const int DoorClosesInTen = 3;
        public const int HostileCheckTileRadius = 2;
        public const int FirstHoursBase = 2;
        public const int FirstHoursRoll = 5;
        public const int TotalHoursBase = 7;
        public const int TotalHoursRoll = 4;
        public const int WoundedBelowHitPoints = 10;
        public const int WoundedExtraHoursBase = 1;
        public const int WoundedExtraHoursRoll = 2;
        public const int RecoveryBase = 2;
        public const int RecoveryMost = 5;
        public const int WellFedHunger = 64;
        public const int NightHungerBase = 24;
        public const int NightHungerRoll = 32;
        public const int InterruptedHungerBase = 12;
        public const int InterruptedHungerRoll = 16;
        public const int InterruptedFatigueRelief = 32;
        public const int AmbushTileRadius = 8;
        public const int AmbushMinSteps = 2;

        // General messages of a night.
        public const int NoSleepHereMessage = 14;
        public const int EnemiesNearMessage = 15;
        public const int AsleepMessage = 16;
        public const int AwakenedMessage = 17;
        public const int RestedMessage = 18;
        public const int StarvingMessage = 20;

        /// <summary>The hostile attitude.</summary>
        private const int HostileAttitude = 0;
        private const int MinutesPerHour = 60;
        /// <summary>The ambusher is set down this many steps before the sleeper.</summary>
        private const int AmbushStepsShort = 2;

        /// <summary>How uncomfortable the last night was: 0 in a bedroll well fed, 1 otherwise (dreams come less).</summary>
        public static int LastComfort { get; private set; }

        /// <summary>Whether a general message is the rested line, which a night in the Void keeps back.</summary>
        public static bool IsRestedLine(int piIndex)
        {
            return piIndex == RestedMessage;
        }

        /// <summary>
        /// The player sleeps on the level (counted from 1): true for a full night's rest. A sleep
        /// refused, or one an ambusher breaks, gives false; passing out sleeps whatever is near.
        /// </summary>
        public static bool Sleep(UWPlayerVitals pOVitals, int piLevelNumber, IUWWorld pIWorld, bool pbPassedOut, bool pbBedroll, bool pbBed)
        {
            if (pOVitals == null || pIWorld == null || pIWorld.Player == null)
            {
                return false;
            }

            UWRules lORules = pIWorld.Session != null ? pIWorld.Session.Rules : new UWRules();
            UWRulesSleep lOSleep = lORules.Sleep;
            IUWPresentation lIPresentation = pIWorld.Presentation;
            UWSpot lOFeet = pIWorld.Player.FeetSpot;
            if (!pbPassedOut && pIWorld.Level != null && !pIWorld.Level.IsUw2 && piLevelNumber - 1 == lORules.Levels.Void)
            {
                lIPresentation.AddGeneralMessage(NoSleepHereMessage);
                return false;
            }

            if (!pbPassedOut && lOFeet.IsOnMap && fHostilesNear(pIWorld, lOFeet.Tile, lOSleep.HostileCheckTileRadius, null) > 0)
            {
                lIPresentation.AddGeneralMessage(EnemiesNearMessage);
                return false;
            }

            lIPresentation.AddGeneralMessage(AsleepMessage);
            bool lbStarving = pOVitals.Hunger == 0;
            LastComfort = (pbBedroll || pbBed) && pOVitals.Hunger > lOSleep.Recovery.WellFedHunger ? 0 : 1;
            int liFirst = lOSleep.Hours.FirstBase + UWRandom.Next(lOSleep.Hours.FirstRoll);
            int liHours = lOSleep.Hours.TotalBase + UWRandom.Next(lOSleep.Hours.TotalRoll);
            if (pOVitals.CurrentHP < lOSleep.Hours.WoundedBelow)
            {
                liHours += lOSleep.Hours.WoundedExtraBase + UWRandom.Next(lOSleep.Hours.WoundedExtraRoll);
            }

            bool lbAmbushed = lOFeet.IsOnMap && liFirst < liHours && fTryAmbush(pIWorld, lOFeet.Tile, lOSleep.Ambush);
            if (lbAmbushed)
            {
                liHours = liFirst;
            }

            // The night's hunger, healing and mana are its own, so the waking minutes are not run.
            pOVitals.TakeClock((int)(uint)((uint)pOVitals.ClockValue + (long)liHours * MinutesPerHour * UWPlayerVitals.MinuteClock));
            if (pIWorld.Player.Inventory != null)
            {
                pIWorld.Player.Inventory.BurnTick(liHours * lORules.Lights.SleepTicksPerHour, pOVitals.TickInCycle);
            }

            if (lbAmbushed)
            {
                pOVitals.ChangeHunger(-(lOSleep.Hunger.InterruptedBase + UWRandom.Next(lOSleep.Hunger.InterruptedRoll)));
                pOVitals.EaseAfterSleep(lOSleep.Relief.InterruptedFatigue, lOSleep.Relief.InterruptedIntoxication);
                lIPresentation.AddGeneralMessage(AwakenedMessage);
                return false;
            }

            pOVitals.ChangeHunger(-(lOSleep.Hunger.NightBase + UWRandom.Next(lOSleep.Hunger.NightRoll)));
            // A whole night takes all the fatigue off.
            pOVitals.EaseAfterSleep(pOVitals.Fatigue, lOSleep.Relief.Intoxication);
            if (lbStarving)
            {
                // An empty stomach heals nothing and hurts.
                pIWorld.Damage(UWDamageTarget.ThePlayer, UWBlow.ToPlayer(UWDamageRequest.Plain(lOSleep.StarvingDamage, 0)));
                lIPresentation.AddGeneralMessage(StarvingMessage);
                return false;
            }

            // Each hour gives the recovery, more for a comfortable night, up to the most.
            int liRecovery = System.Math.Min(lOSleep.Recovery.Most, lOSleep.Recovery.Base + (LastComfort == 0 ? 1 : 0) + liHours / 4);
            pOVitals.Heal(liRecovery * liHours);
            pOVitals.SetMana(System.Math.Min(pOVitals.MaxMana, pOVitals.CurrentMana + lOSleep.Recovery.FlatMana + liRecovery * liHours), pOVitals.MaxMana);
            lIPresentation.AddGeneralMessage(RestedMessage);
            return true;
        }

        /// <summary>The doors of the level that stand open and still may shut in the night, each with the chance in ten.</summary>
        public static int CloseDoorsAtNight(IUWWorld pIWorld, int piChanceInTen)
        {
            if (pIWorld == null || pIWorld.Doors == null || pIWorld.Level == null)
            {
                return 0;
            }

            int liShut = 0;
            foreach (IUWDoor lIDoor in new List<IUWDoor>(pIWorld.Doors.All))
            {
                UWObject lODoor = lIDoor.Data;
                if (lODoor == null)
                {
                    continue;
                }

                if (UWDoorRules.NightCloses(!lIDoor.IsClosed, lIDoor.IsMoving, fTileHasDoorBit(pIWorld.Level, lODoor.TileX, lODoor.TileY),
                    UWRandom.Next(10), piChanceInTen))
                {
                    lIDoor.Toggle(UWTrapRules.Setter.Thing);
                    liShut++;
                }
            }

            return liShut;
        }

        /// <summary>Where in a tile of the type a creature stands, in eighths; false for a solid tile.</summary>
        public static bool TryGetAmbushSpot(UWTile.TileTypeEnum peType, out int piX, out int piY)
        {
            piX = UWObjectFactory.DefaultFinePosition;
            piY = UWObjectFactory.DefaultFinePosition;
            switch (peType)
            {
                case UWTile.TileTypeEnum.solid:
                    return false;
                // A diagonal tile is open on one side; the spot is in that half (x east, y north).
                case UWTile.TileTypeEnum.diagonal_se:
                    piX = 5;
                    piY = 2;
                    return true;
                case UWTile.TileTypeEnum.diagonal_sw:
                    piX = 2;
                    piY = 2;
                    return true;
                case UWTile.TileTypeEnum.diagonal_ne:
                    piX = 5;
                    piY = 5;
                    return true;
                case UWTile.TileTypeEnum.diagonal_nw:
                    piX = 2;
                    piY = 5;
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>A hostile creature near enough with a long enough way to the sleeper is set down short of him.</summary>
        private static bool fTryAmbush(IUWWorld pIWorld, UWTilePos pOSleeper, UWRulesSleep.AmbushRules pORules)
        {
            List<UWCreatureRef> lOHostiles = new List<UWCreatureRef>();
            if (fHostilesNear(pIWorld, pOSleeper, pORules.TileRadius, lOHostiles) == 0)
            {
                return false;
            }

            List<UWTilePos> lOPath = new List<UWTilePos>();
            UWCreatureRef lOAmbusher = lOHostiles[UWRandom.Next(lOHostiles.Count)];
            if (!pIWorld.TryGetCreaturePath(lOAmbusher, pOSleeper, 0, lOPath) || lOPath.Count < pORules.MinSteps)
            {
                return false;
            }

            UWTilePos lOSpot = lOPath[System.Math.Max(0, lOPath.Count - 1 - AmbushStepsShort)];
            UWTile lOTile = pIWorld.Level.GetTile(lOSpot.X, lOSpot.Y);
            int liX, liY;
            return lOTile != null && TryGetAmbushSpot(lOTile.TileType, out liX, out liY) && pIWorld.PlaceCreature(lOAmbusher, lOSpot, liX, liY);
        }

        private static int fHostilesNear(IUWWorld pIWorld, UWTilePos pOTile, int piRadius, List<UWCreatureRef> pOInto)
        {
            List<UWCreatureRef> lOFound = new List<UWCreatureRef>();
            pIWorld.FindCreatures(UWTileArea.Around(pOTile, piRadius, piRadius, UWCreatureTile.Body), UWCreatureFilter.Living, lOFound);
            int liHostile = 0;
            foreach (UWCreatureRef lORef in lOFound)
            {
                if (lORef.Record != null && lORef.Record.Attitude == HostileAttitude)
                {
                    liHostile++;
                    if (pOInto != null)
                    {
                        pOInto.Add(lORef);
                    }
                }
            }

            return liHostile;
        }

        private static bool fTileHasDoorBit(UWLevel pOLevel, int piTileX, int piTileY)
        {
            byte[] lyMap = pOLevel.AutomapTiles;
            int liAt = piTileY * UWTilePos.MapSize + piTileX;
            return lyMap != null && liAt >= 0 && liAt < lyMap.Length && (lyMap[liAt] & UWLevel.MapDisplayMarkerMask) == UWLevel.MapDisplayDoor;
        }
    }
}
