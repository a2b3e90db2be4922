using System;

namespace UWDataImport.UWData {
    /// <summary>
    /// The rules of the UW2 pit fights as far as the saved game goes: a challenge, placing the
    /// fighters, the bounds of the arena, the player running away and an opponent beaten. The level's
    /// object list belongs to the caller; this records the fight and answers what it asks.
    /// </summary>
    public static class UWArenaRulesUw2 {
        /// <summary>
        /// The arena's centre tile on both axes. Placing, MPos and InArena all work from offsets to
        /// it.
        /// </summary>
        public const int Centre = 31;

        /// <summary>
        /// These codes are handed to the conversation. TakeRunningAway gives HackRunningAway when a
        /// run is pending and 0 otherwise.
        /// </summary>
        public const int HackChallenge = 0;
        public const int HackRunningAway = 1;
        public const int HackSetUpFight = 2;

        /// <summary>The whoami every pit fighter is given.</summary>
        public const int PitFighterWhoAmI = 102;
        /// <summary>
        /// Used in two ways: as the player record byte whose bit 4 Arrive sets and PlayerRuns
        /// clears, and as the power SetUpFight hands pfPlace for a fifth fighter.
        /// </summary>
        public const int StrongPower = 99;

        /// <summary>
        /// Whoami ranges for the roll of the opponent: 117 through 119 a human, 120 or 121 an Outcast,
        /// 123 a cavewight or Hargurr, 92 the troll.
        /// </summary>
        public const int HumanFirst = 117;
        public const int Human78 = 120;
        public const int Human7B = 123;
        public const int GreatTroll = 92;

        /// <summary>
        /// Tiles from the arena's centre a fighter may be placed.
        /// </summary>
        public const int PlaceRange = 3;
        public const int PlaceFine = 3;

        /// <summary>
        /// Quest and clock numbers passed to UWPlayerRecordUw2. Running sets both quests back to 0,
        /// while OpponentRuns only ever raises the clock.
        /// </summary>
        public const int JospurDebtQuest = 133;
        public const int PitRecordQuest = 129;
        public const int PitKillsClock = 14;

        /// <summary>
        /// The debt for the number of opponents placed: 8, 12, 20 or 40 for two to five of them,
        /// nothing otherwise.
        /// </summary>
        public static int DebtFor(int piPlaced) {
            // Only fighters that pfPlace really put down are counted, so one failed placement out
            // of five drops the debt from 40 to 20.
            switch (piPlaced) {
                case 2:
                    return 8;
                case 3:
                    return 12;
                case 4:
                    return 20;
                case 5:
                    return 40;
                default:
                    return 0;
            }
        }

        /// <summary>The walls of the arena, each a distance from <see cref="Centre"/>, one for each
        /// quarter as <see cref="MPos"/> gives it, halved.</summary>
        private static readonly int[] miLimits = { 15, 16, 14, 15 };

        // --- a fight waiting for the player ------------------------------------------------------

        /// <summary>Whether a fight waits for the player's arrival.</summary>
        public static bool InArenaOnArrival { get; set; }

        // --- the player ran ----------------------------------------------------------------------

        public static bool RunningAway { get; set; }

        /// <summary>Whether to talk the "run and I'll kill you" speech, and say so.</summary>
        public static int TakeRunningAway() {
            // Clearing the flag makes the speech come once per run.
            if (!RunningAway) return 0;
            RunningAway = false;
            return HackRunningAway;
        }

        // --- a fight brought to their level ------------------------------------------------------

        /// <summary>
        /// Whether there is a fight to set. The player does not have to be in the pits to fight one:
        /// a fighter may be brought to the level they are on and the player fought there.
        /// </summary>
        public static bool Arrive(UWPlayerFile pOFile) {
            // The waiting flag is used up here, so a second call returns false until Challenge or
            // SetUpFight sets it again.
            if (!InArenaOnArrival || pOFile == null) return false;
            InArenaOnArrival = false;
            // Only bit 4 is set; the other bits of the byte are kept.
            pOFile.Record[StrongPower] |= 4;
            return true;
        }

        public static void Challenge(UWPlayerFile pOFile, int piTalkerIndex) {
            if (pOFile == null) return;
            InArenaOnArrival = true;
            // The talker goes into slot 0, which SetUpFight overwrites whenever it places a
            // fighter.
            fSetFighter(pOFile, 0, piTalkerIndex);
        }

        /// <summary>
        /// Place the challenged fighters around the arena's centre on the given side, a fifth one
        /// strong and apart from the rest, store each in the record, set the debt by how many were
        /// placed and mark the fight as waiting. Returns how many were placed.
        /// </summary>
        public static int SetUpFight(UWPlayerFile pOFile, int piPower, int piSide, int piCount,
            Func<int, int, int, int> pfPlace) {
            if (pOFile == null || pfPlace == null) return 0;

            // The side picks the quarter: 0 is +x +y, 1 is -x +y, 2 is -x -y, and 3 or anything
            // higher is +x -y.
            int xs = (piSide == 1 || piSide == 2) ? -1 : 1;
            int ys = (piSide > 1) ? -1 : 1;

            int placed = 0;
            int count = piCount;

            // The fifth fighter is strong, stands 6 and 4 tiles out, and goes in slot 5. The rest
            // fill slots count-1 down to 0.
            if (count == 5) {
                int index = pfPlace(StrongPower, (xs * 6 + Centre), (ys * 4 + Centre));
                if (index > 0) placed++;
                fSetFighter(pOFile, count, index);
                count--;
            }

            // Each pass n lays a diagonal of x and y offsets from 4 to 6 that sum to n + 8: one
            // spot, then two, then three. With four fighters left the spots are (4,4), (4,5),
            // (5,4) and (4,6), so (6,4) stays free for the strong one.
            for (int n = 0; count > 0 && n < 3; n++) {
                for (int o = 0; o <= n; o++) {
                    int p = (n - o);
                    int index = pfPlace(piPower, (xs * (o + 4) + Centre), (ys * (p + 4) + Centre));
                    // A failed placement still uses up a slot and stores 0 in it, which fFighter
                    // reads as no fighter.
                    if (index > 0) placed++;
                    count--;
                    fSetFighter(pOFile, count, index);
                    if (count == 0) {
                        break;
                    }
                }
            }

            UWPlayerRecordUw2.SetQuest(pOFile, JospurDebtQuest, DebtFor(placed));
            InArenaOnArrival = true;
            return placed;
        }

        private static void fSetFighter(UWPlayerFile pOFile, int piAt, int piIndex) {
            if (piAt < 0 || piAt > 5) return;
            // Slots 0 to 5 are record bytes 864 to 869. Only the low byte of the index is kept.
            pOFile.Record[864 + piAt] = (byte)piIndex;
        }

        /// <summary>Roll the whoami of an opponent from the given random numbers; the higher piPower,
        /// the likelier a strong one, a cavewight or the troll.</summary>
        public static int RollFighter(int piPower, Func<int> pfRand, out bool pbStrong) {
            // pfRand is called three times, or four when the power test passes. The first call
            // sends 15 rolls in 16 to 120 or 121 and the rest to 117 through 119.
            int index = (pfRand() % 16 != 0) ? pfRand() % 2 + Human78 : pfRand() % 3 + HumanFirst;
            pbStrong = false;

            // The test never passes at power 0. It passes one time in three at 1, two in three at
            // 2, and always at 3 or more. After that, one roll in five makes the troll and one
            // makes 123, neither strong; the other three keep the human and make it strong.
            if (pfRand() % 3 < piPower) {
                pbStrong = true;
                int which = pfRand() % 5;
                if (which < 2) {
                    index = (which != 0) ? Human7B : GreatTroll;
                    pbStrong = false;
                }
            }

            return index;
        }

        /// <summary>
        /// Make a critter a pit fighter: the tile they stand on, whoami 102, strong or not, awakened,
        /// with attitude 0, goal wander and the player as target, the attitude locked.
        /// </summary>
        public static void MakePitFighter(UWNpc pONpc, int piX, int piY, bool pbStrong) {
            UWCritterRecord lONpcRecord = new UWCritterRecord(pONpc);

            // The tile goes into the low six bits of quality and owner.
            pONpc.Quality = (UInt16)((pONpc.Quality & ~63) | (piX & 63));
            pONpc.Owner = (UInt16)((pONpc.Owner & ~63) | (piY & 63));

            pONpc.NPCwhoami = PitFighterWhoAmI;
            // The raw bytes get the same whoami, but only when they reach index 18.
            if (pONpc.RawNpcBytes != null && pONpc.RawNpcBytes.Length > 18) pONpc.RawNpcBytes[18] = PitFighterWhoAmI;

            lONpcRecord.IsStrong = pbStrong;
            pONpc.NPCSpawned = true; // awakened

            lONpcRecord.Attitude = 0;
            lONpcRecord.Goal = 5;   // GOAL_WANDER
            lONpcRecord.GTarg = 1;   // TARG_PLAYER
            lONpcRecord.AttitudeLocked = true;
        }

        /// <summary>
        /// Put one rolled fighter on a tile of the world's level: a record of their own, hit points
        /// from their vitality, the middle of the tile, and the pit fighter's attitude. Returns the
        /// critter's place in the level's list, or 0 when there is no room.
        /// </summary>
        public static int PlacePitFighter(IUWWorld pIWorld, int piPower, int piX, int piY) {
            UWLevel lOLevel = (pIWorld != null) ? pIWorld.Level : null;
            UWTile lOTile = (lOLevel != null) ? lOLevel.GetTile(piX, piY) : null;
            if (lOTile == null || pIWorld.Data == null || pIWorld.Data.ObjectClassProperties == null) return 0;

            bool lbStrong;
            int lNWhoAmI = RollFighter(piPower, () => UWRandom.Next(0x8000), out lbStrong);

            // Room asked for at the centre of the tile.
            int lNZPos = (lOTile.FloorHeight >> 4) << 3;
            // The tile is multiplied by eight and three is added, so tile 31 is asked for at 251
            // on that axis.
            if (!pIWorld.CanPlace(lNWhoAmI, (piX << 3) + 3, (piY << 3) + 3, lNZPos, true, 3)) return 0;

            UWNpc lONpc = UWObjectFactory.Create(lNWhoAmI, pIWorld.Data, -1, -1) as UWNpc;
            if (lONpc == null) return 0;

            int lNVitality;
            UWObjectClassProperties.Critter lOProperties;
            // With no properties for the whoami, the vitality, and so the hit points, is 0.
            lNVitality = pIWorld.Data.ObjectClassProperties.TryGetCritter(lNWhoAmI, out lOProperties) ? lOProperties.Vitality : 0;

            UWCritterRecord lORecord = new UWCritterRecord(lONpc);
            lORecord.InitialiseAsNew(lNVitality, UWRandom.Next(24));

            lORecord.TileX = piX;
            lORecord.TileY = piY;
            // A vitality over 255 is cut to its low byte.
            lONpc.NPC_HP = (byte)lNVitality;
            lONpc.XPos = 3;
            lONpc.YPos = 3;

            // This is called after InitialiseAsNew so the pit fighter's settings are the last ones
            // written.
            MakePitFighter(lONpc, piX, piY, lbStrong);

            // A failed drop returns 0, which SetUpFight counts as not placed.
            if (!pIWorld.DropObjectAt(lONpc, UWUnits.SubTileToWorldAxis(piX, 3), UWUnits.SubTileToWorldAxis(piY, 3))) return 0;

            // Math.Max turns any negative result into 0, the value callers read as no fighter.
            return Math.Max(0, UWAreaWalk.MobileIndexOf(lOLevel, lONpc));
        }

        // --- where a position is, for the trigger to ask -----------------------------------------

        /// <summary>The octant of a step from the centre: 0, 2, 4 and 6 along the axes, the odd ones
        /// between them.</summary>
        public static int MPos(sbyte piX, sbyte piY) {
            int lX = Math.Abs(piX), lY = Math.Abs(piY);
            // Halving is integer: (4,1) is 2, (-4,1) is 6, (1,4) is 0 and (1,-4) is 4. Steps not
            // twice as long on one axis are diagonal: (3,3) is 1, (3,-3) is 3, (-3,-3) is 5,
            // (-3,3) is 7, and (0,0) is 1.
            if (lX / 2 > lY) return piX > 0 ? 2 : 6;
            if (lY / 2 > lX) return piY > 0 ? 0 : 4;
            return piX < 0 ? ((piY > 0 ? 2 : 0) + 5) : ((piY < 0 ? 2 : 0) + 1);
        }

        /// <summary>Whether a tile is in the arena: off the centre rows and within the wall of its
        /// quarter.</summary>
        public static bool InArena(int piX, int piY) {
            int lDx = piX - Centre, lDy = piY - Centre;
            // Shifting the octant right by one pairs 0-1, 2-3, 4-5 and 6-7 into the four quarters
            // of miLimits.
            int lLim = miLimits[MPos((sbyte)lDx, (sbyte)lDy) >> 1];
            lDx = Math.Abs(lDx);
            lDy = Math.Abs(lDy);
            // Tiles within two of the centre on either axis are never in the arena. Tile (40,36)
            // is 9 and 5 out, octant 1, limit 15, so it is inside; (47,35) is octant 2, limit 16,
            // and is also inside.
            if (lDx < 3 || lDy < 3) return false;
            return lLim >= lDx && lDy <= lLim;
        }

        /// <summary>Whether a move in the pits counts as running: to another level, out of the
        /// arena, or into another quarter of it.</summary>
        public static bool TeleportRuns(UWPlayerFile pOFile, int piDestLevel, int piCurrentLevel,
            int piX, int piY, int piOldX, int piOldY) {
            // Outside the pits no move counts as running.
            if (!UWPlayerRecordUw2.IsInPits(pOFile)) return false;
            // Quarters are compared the same way InArena picks its limit, so a move between two
            // octants of one quarter is not a run.
            return piDestLevel != piCurrentLevel
                || !InArena(piX, piY)
                || (MPos((sbyte)(piX - Centre), (sbyte)(piY - Centre)) >> 1)
                   != (MPos((sbyte)(piOldX - Centre), (sbyte)(piOldY - Centre)) >> 1);
        }

        // --- the player has run -------------------------------------------------------------------

        /// <summary>
        /// The player has run from the fight: every fighter is calmed and taken off the record, the
        /// first of them is handed to <paramref name="pfTalk"/>, the strong bit and the pit quests are
        /// reset. Returns the index of the fighter handed over, or 0.
        /// </summary>
        public static int PlayerRuns(UWPlayerFile pOFile, UWLevel pOLevel, Action<UWNpc> pfTalk) {
            if (!UWPlayerRecordUw2.IsInPits(pOFile)) return 0;
            RunningAway = true;

            int first = -1;
            for (int i = 0; i < 5; i++) {
                UWNpc f = fFighter(pOFile, pOLevel, i);
                if (f != null) {
                    UWCritterRecord lONpcRecord = new UWCritterRecord(f);
                    lONpcRecord.Attitude = 1;
                    lONpcRecord.Attacker = 0;
                    lONpcRecord.Goal = 1;
                    // The first fighter found keeps its slot so it can be read and handed over
                    // below. Every other fighter's slot is cleared now.
                    if (first == -1) first = i; else fSetFighter(pOFile, i, 0);
                }
            }

            int fights = 0;
            if (first > -1) {
                // The return value is the first fighter's list index, read before its slot is
                // cleared.
                fights = UWPlayerRecordUw2.PitFighter(pOFile, first);
                pfTalk?.Invoke(fFighter(pOFile, pOLevel, first));
                fSetFighter(pOFile, first, 0);
            }
            // Subtracting 4 from 255 gives a mask that clears bit 4 only.
            pOFile.Record[StrongPower] &= 255 - 4;

            // Running takes the pit record and the debt back off the record.
            UWPlayerRecordUw2.SetQuest(pOFile, PitRecordQuest, 0);
            UWPlayerRecordUw2.SetQuest(pOFile, JospurDebtQuest, 0);
            return fights;
        }

        /// <summary>
        /// One of the fighters has been beaten: the pit record counts up and the clock keeps the
        /// best count, the critter is given goal 6, and the opponent is taken off the record.
        /// </summary>
        public static void OpponentRuns(UWPlayerFile pOFile, UWNpc pONpc, int piIndex) {
            if (pOFile == null || pONpc == null) return;

            // The count wraps at a byte, so after 255 beaten it becomes 0, which the clock check
            // then never records.
            int night = (UWPlayerRecordUw2.GetQuest(pOFile, PitRecordQuest) + 1) & 255;
            UWPlayerRecordUw2.SetQuest(pOFile, PitRecordQuest, night);
            if (night > UWPlayerRecordUw2.XClock(pOFile, PitKillsClock))
                UWPlayerRecordUw2.SetXClock(pOFile, PitKillsClock, night);

            new UWCritterRecord(pONpc).Goal = 6;

            UWPlayerRecordUw2.RemovePitOpponent(pOFile, piIndex);
        }

        private static UWNpc fFighter(UWPlayerFile pOFile, UWLevel pOLevel, int piAt) {
            int lNIndex = UWPlayerRecordUw2.PitFighter(pOFile, piAt);
            // A 0 marks an empty slot. An index past the end of the list, or an entry that is not
            // an NPC, also gives null.
            if (pOLevel == null || lNIndex <= 0 || lNIndex >= pOLevel.Masterlist.Count) return null;
            return pOLevel.Masterlist[lNIndex] as UWNpc;
        }
    }
}
