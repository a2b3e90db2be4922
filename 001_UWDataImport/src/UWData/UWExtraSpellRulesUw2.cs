/*
 * Works out what each UW2 spell minor number does when cast, and sends each one to the host, to a
 * private helper here or to the shared spell rules. Cast first checks the host and the player,
 * then switches on the minor number. Several helpers find the current world from the level number,
 * so they can give no effect in the void world. The string constants are message numbers passed to
 * AddGeneralMessage. VoidThing maps four bits of a tile's raw data to a value from a small table.
 */
namespace UWDataImport.UWData {
    /// <summary>
    /// UW2 spell effects over the original spellbook, by minor number:
    ///
    ///   0  Speed          : starts a timed effect.
    ///   1  Portal         : moves the player to the tile ahead when there is room.
    ///   2  Restoration    : frees the player and restores the vitals.
    ///   3  Locate         : turns the automap on.
    ///   6  Cure Poison    : clears any poison now.
    ///   7  Roaming Sight  : a timed effect, or roaming sight without one.
    ///   8  Telekinesis    : a timed effect.
    ///   9  Tremor, 10 Gate Travel, 12 Armageddon : handled by the shared spell rules.
    ///   11 Freeze Time    : a timed effect.
    ///   13 Dispel Hunger  : fills the player's hunger gauge.
    ///
    /// All but Tremor need a player.
    /// </summary>
    public static class UWExtraSpellRulesUw2 {

        /// <summary>
        /// Passed as the class to every TryAddActiveSpell call in Cast. The effect number with it
        /// is 2 for Speed, 3 for Telekinesis, 1 for Roaming Sight and 0 for case 11.
        /// </summary>
        public const int MajorClass        = 11;

        public const int SpeedSpell        = 0;
        public const int PortalSpell       = 1;
        public const int RestorationSpell  = 2;
        public const int LocateSpell       = 3;
        public const int CurePoisonSpell   = 6;
        public const int RoamingSightSpell = 7;
        public const int TelekinesisSpell  = 8;
        public const int TremorSpell  = 9;
        public const int GateTravelSpell  = 10;

        public const int FreezeTimeSpell = 11;
        public const int ArmageddonSpell = 12;
        public const int DispelHungerSpell = 13;
        
        /// <summary>
        /// Returns true for every minor, including numbers that Cast turns away, such as 4, 5 or
        /// 14.
        /// </summary>
        public static bool IsBuilt(int piMinor) {
            return true;
        }

        /// <summary>
        /// Returns false for a null host, for a missing player on any minor but Tremor, and for an
        /// unknown minor. The private handlers return true even when they only show a no-effect
        /// message, so true means the cast was dealt with, not that anything changed.
        /// </summary>
        public static bool Cast(int piMinor, int piStability, IUWSpellHost pIHost) {
            if (pIHost == null) {
                return false;
            }

            // The player is used only when HasPlayer is set and the host also implements
            // IUWSpellHostUw2. If either fails, lIPlayer stays null.
            IUWSpellHostUw2 lIPlayer = pIHost.HasPlayer ? pIHost as IUWSpellHostUw2 : null;
            // Because of this check, every later case that reads lIPlayer, such as Dispel Hunger,
            // gets a non-null value.
            if (lIPlayer == null && piMinor != TremorSpell) {
                return false;
            }

            switch (piMinor) {
                case SpeedSpell:
                    return pIHost.TryAddActiveSpell(MajorClass, 2, piStability);

                case PortalSpell:
                    return fPortal(pIHost, lIPlayer);

                case RestorationSpell:
                    return fRestore(pIHost, lIPlayer);

                case LocateSpell:
                    return fLocate(pIHost, lIPlayer);

                case CurePoisonSpell:
                    pIHost.CurePoison();
                    return true;

                case RoamingSightSpell:
                    return fRoamingSight(piStability, pIHost);
                    

                case TelekinesisSpell:
                    return pIHost.TryAddActiveSpell(MajorClass, 3, piStability);

                case TremorSpell:
                    return UWMiscSpellRules.Tremor(pIHost, UWGameProfiles.Uw2.Magic);

                case GateTravelSpell:
                    return UWMiscSpellRules.GateTravel(pIHost, UWGameProfiles.Uw2.Magic);
                    
                // SpeedSpell + MajorClass is 0 + 11 = 11, the Freeze Time minor. It adds a timed
                // effect of class 11 with effect number 0.
                case SpeedSpell + MajorClass:
                    return pIHost.TryAddActiveSpell(MajorClass, SpeedSpell, piStability);
                    
                case ArmageddonSpell:
                    return UWMiscSpellRules.Armageddon(pIHost, UWGameProfiles.Uw2.Magic);
                    
                case DispelHungerSpell:
                    // Fills the hunger gauge to WellFedHunger (192), then shows message 309.
                    lIPlayer.Vitals.FeedTo(WellFedHunger);
                    pIHost.World.Presentation.AddGeneralMessage(WellFedString);
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Levels 1 to 8 give world 0 and 9 to 16 give world 1. Levels 65 to 72 give 8, the
        /// VoidWorld. Level 0 gives 0, because integer division truncates -1 / 8 toward zero.
        /// </summary>
        public static int WorldOf(int piDungeonLevel) {
            return (piDungeonLevel - 1) / LevelsPerWorld;
        }

        /// <summary>
        /// Gives -1 when there is no level. That matches no world, so a missing level never counts
        /// as the void.
        /// </summary>
        private static int fWorld(IUWSpellHost pIHost) {
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            if (lOLevel == null) {
                return -1;
            }
            return WorldOf(lOLevel.LevelNumber);
        }


        /// <summary>
        /// PortalDistance is the distance handed to GetCentreTile. PortalMaxRise is the limit that
        /// PortalAllows checks.
        /// </summary>
        public const int VoidWorld = 8;
        public const int LevelsPerWorld = 8;
        public const int NoEffectString = 323;
        public const int PositionRevealedString = 299;
        public const int NoSuitableSpaceString = 307;
        public const int FeelMuchBetterString = 308;
        public const int WellFedString = 309;
        public const int NoMoonstoneString = 290;
        public const int PortalDistance = 2;
        public const int PortalMaxRise = 2;
        public const int WellFedHunger = 192;
        
        /// <summary>
        /// Returns false only when there is no level. Otherwise it returns true, whether the player
        /// moves or the no-room message 307 is shown.
        /// </summary>
        private static bool fPortal(IUWSpellHost pIHost, IUWSpellHostUw2 pIPlayer) {
            UWLevel lOLevel = UWSpellCasting.LevelOf(pIHost);
            if (lOLevel == null) {
                return false;
            }
            UWTilePos target = UWAreaSpellRules.GetCentreTile(pIHost, PortalDistance);
            UWTile lOTile = lOLevel.GetTile(target.X, target.Y);
            // The tile's height is FloorHeight >> 4 and the player's is ZPos >> 3. For example,
            // FloorHeight 48 gives 3 and ZPos 0 gives 0, a rise of 3, which is refused.
            int lfPlayerHeight = pIHost.World.Player.FeetSpot.ZPos >> 3;
            // The checks run in order: the tile exists, the rise is within PortalMaxRise, then
            // PlayerFitsAt. A null tile stops the test before its height is read.
            if (lOTile != null && PortalAllows(lOTile.FloorHeight >> 4, lfPlayerHeight) && pIPlayer.PlayerFitsAt(target)) {
                pIPlayer.MovePlayer(0, target);
                return true;
            }
            pIHost.World.Presentation.AddGeneralMessage(NoSuitableSpaceString);
            return true;
        }
        
        /// <summary>
        /// A tile height of 5 with a player height of 3 is a rise of 2 and is allowed; 6 against 3
        /// is refused. Any drop gives a negative rise and is always allowed.
        /// </summary>
        public static bool PortalAllows(int piTileHeight, int piFineZ) {
            return piTileHeight - piFineZ <= PortalMaxRise;
        }
        
        /// <summary>
        /// In the void world it shows message 323 and adds no spell. Elsewhere, if the timed effect
        /// cannot be added, roaming sight starts without a spell. Both paths return true.
        /// </summary>
        private static bool fRoamingSight(int piStability, IUWSpellHost pIHost) {
            if (fWorld(pIHost) == VoidWorld) {
		pIHost.World.Presentation.AddGeneralMessage(NoEffectString);
                return true;
            }
            if (!pIHost.TryAddActiveSpell(MajorClass, 1, piStability)) {
                pIHost.BeginRoamingSightWithoutSpell();
            }
            return true;
        }
        
        /// <summary>
        /// Sets the paralysis state to Free before restoring the vitals, then shows message 308.
        /// </summary>
        private static bool fRestore(IUWSpellHost pIHost, IUWSpellHostUw2 pIPlayer) {
            UWPlayerRecordUw2.SetParalysis(pIPlayer.Record, UWUw2PlayerParalysis.Free);
            pIPlayer.Vitals.Restore();
            pIHost.World.Presentation.AddGeneralMessage(FeelMuchBetterString);
            return true;
        }
    
        /// <summary>
        /// If the automap is already on, or the level is in the void world, it shows message 323
        /// and leaves the automap as it is. Otherwise message 299 is shown before the automap is
        /// turned on.
        /// </summary>
        private static bool fLocate(IUWSpellHost pIHost, IUWSpellHostUw2 pIPlayer) {
            if (UWAutomapStateUw2.IsOn(pIPlayer.Record) || fWorld(pIHost) == VoidWorld) {
		        pIHost.World.Presentation.AddGeneralMessage(NoEffectString);
                return true;
            }
            pIHost.World.Presentation.AddGeneralMessage(PositionRevealedString);
            UWAutomapStateUw2.TurnOn(pIPlayer.Record);
            return true;
        }
        
        public static int VoidThing(UWTile pOTile) {
            // Shifts the raw tile data right by 10, the value of GateTravelSpell, and keeps 4
            // bits, giving an index from 0 to 15. Only 0 to 4 have table entries; for example,
            // index 2 gives 182. Indexes 5 to 15 give -1.
            int lIVoidIndex = ((int)pOTile.RawTileData >> GateTravelSpell) & 0x0F;
            return lIVoidIndex < miVoidThings.Length ? miVoidThings[lIVoidIndex] : -1;
        }
        
        private static readonly int[] miVoidThings = new int[] {
            194,
            185,
            182,
            297,
            160
        };

    }
}
