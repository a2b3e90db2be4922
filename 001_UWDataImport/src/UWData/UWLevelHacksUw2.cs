namespace UWDataImport.UWData
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Named constants for the UW2 level-hack magic numbers. Pure data —
    /// the raw values stay at the call sites; these give every literal a name.
    /// </summary>
    public static class UWLevelHacksUw2
    {
        /// <summary>
        /// Levels are packed eight per world, so level numbers 1..8 are world 0, 9..16 world 1, and
        /// so on.
        /// </summary>
        public const int LevelsPerWorld = 8;
        public const int PrisonWorld = 1; // UW2 world index (AWorld) with the goblin alarm + reticulating-spine trigger
        public const int KillornWorld = 2;
        public const int AcademyWorld = 5;
        public const int TombsWorld = 6;
        public const int KeepFallsQuest = 50; // first entry into Prison L1 of the Lost Level ⇒ the keep crashes
        public const int KeepCrashedQuest = 54; // the keep has crashed exactly once
        public const int LothDeadQuest = 7; // Tomb Level 7 cleansed ⇒ the tanar Uw2Wistan is spared
        public const int GoblinRace = 6; // goblin race id (UW1 3-variant 1..3, UW2 6-only) — for the alarm sweep
        public const int GoblinAlarmQuest = 60; // the prison alarm has fired once
        public const int TelekinesisWandId = 155; // Academy Telekinesis wand
        public const int TelekinesisEffect = 39; // SpellIDMonster "Telekinesis 5"
        public const int WandHomeX8 = 251; // original/_ultima ≈ question_levels*8 + {27,27,52,52}
        public const int WandHomeY8 = 235;
        public const int WandHomeZ = 80; // DANDROP z + 5 (UW2)
        public const int DoorHackPickSkill = 45; // MapleShaft|WhiteSwordpolish
        public const int FloatingSkullId = 19; // floating skull — destroyed when its beacon dies (original/_ultima 0x0553)
        public const int FallenSkullId = 195; // its landed remains: same cell as the skull (original/_ultima 0x04C2)
        public const int UndeadRace = 255; // CritterType & 0xF for the code-255 undead archetypes
        /// <summary>The would-be spine spawn cells — original/_ultima's hard-coded (tile X,Y) pairs.
        /// Deliberately dead.</summary>
        public static readonly int[][] PrisonLevel2Triggers = new[]
        {
            new[] {31, 36}, new[] {35, 34},
        };

        /// <summary>Zero-based world (AWorld-1) of the 1-based PLAYER.ARC level <paramref name="piLevel"/>.</summary>
        public static int WorldOf(int piLevel)
        {
            // Level 9 gives world 1 and level 17 gives world 2. A level of 0 also gives world 0,
            // because C# integer division truncates toward zero.
            return (piLevel - 1) / LevelsPerWorld;
        }

        /// <summary>The 1-based level number within its world.</summary>
        public static int LevelInWorld(int piLevel)
        {
            // Level 10 gives 2 and level 16 gives 8. A level of 0 gives 0 rather than a value in
            // 1..8.
            return ((piLevel - 1) % LevelsPerWorld) + 1;
        }

        /// <summary>
        /// True for every level from 9 through 16.
        /// </summary>
        public static bool ChecksPrisonAlarm(int piLevel) => WorldOf(piLevel) == PrisonWorld;
        /// <summary>
        /// True only for level 10.
        /// </summary>
        public static bool FiresPrisonTriggers(int piLevel) =>
            WorldOf(piLevel) == PrisonWorld && LevelInWorld(piLevel) == 2;
        /// <summary>
        /// True for level 17, and only once quest 50 holds any nonzero value.
        /// </summary>
        public static bool KeepCrashes(int piLevel, UWPlayerFile pOFile) =>
            WorldOf(piLevel) == KillornWorld && LevelInWorld(piLevel) == 1
            && UWPlayerRecordUw2.GetQuest(pOFile, KeepFallsQuest) != 0;
        public static bool TakesTelekinesisWand(int piLevel)
        {
            int nW = WorldOf(piLevel), nU = LevelInWorld(piLevel);
            // True only for level 19 (world 2) and level 43 (world 5).
            return (nW == KillornWorld || nW == AcademyWorld) && nU == 3;
        }
        /// <summary>
        /// True for levels 49 through 56, once quest 7 is nonzero.
        /// </summary>
        public static bool TombsCleansed(int piLevel, UWPlayerFile pOFile) =>
            WorldOf(piLevel) == TombsWorld && UWPlayerRecordUw2.GetQuest(pOFile, LothDeadQuest) != 0;

        /// <summary>The goblin alarm (original GOBLINS.C GoblinAlarm). Sweep the level's
        /// critters for goblin-race ones; if quest 60 is not yet set, then for each goblin whose
        /// attitude is 'all enemies' (0) and not locked (PER bit 7), set quest 60 = 1 and increment
        /// SP clock 15. Apply only on actual level arrival. Returns the number of goblins that raised
        /// the alarm.</summary>
        public static int PrisonAlarmCheck(UWLevel pOLevel, UWObjectClassProperties pOProperties,
            UWPlayerFile pOFile)
        {
            // With no player file, or with the quest already exactly 1, nothing is swept and
            // nothing changes.
            if (pOFile == null || UWPlayerRecordUw2.GetQuest(pOFile, GoblinAlarmQuest) == 1)
            {
                return 0;
            }
            int nSet = 0;
            foreach (UWNpc pONpc in UWScheduleRulesUw2.Select(pOLevel,
                UWScheduleRulesUw2.AllCritters, pOProperties))
            {
                var oCritter = new UWCritterRecord(pONpc);
                // A critter raises the alarm only if it passes all three filters: attitude 0,
                // goblin race, and attitude not locked.
                if (oCritter.Attitude != 0)
                {
                    continue;
                }
                if (UWScheduleRulesUw2.RaceOf(pONpc, pOProperties) != GoblinRace)
                {
                    continue;
                }
                if (oCritter.AttitudeLocked)
                {
                    continue; // PER bit 7 protects this one
                }
                // The quest is set inside the loop, so every qualifying goblin bumps clock 15
                // again. Three goblins add 3 to the clock and return 3.
                UWPlayerRecordUw2.SetQuest(pOFile, GoblinAlarmQuest, 1);
                UWPlayerRecordUw2.SetXClock(pOFile, 15, UWPlayerRecordUw2.XClock(pOFile, 15) + 1);
                ++nSet;
            }
            return nSet;
        }

        /// <summary>Mark the keep as crashed — without this the ship crawl-away
        /// cutscene (`_ultima.dxe 44FDF4`) never fires. (The caller queues the cutscene.)</summary>
        public static void KeepCrashed(UWPlayerFile pOFile)
        {
            // Each call adds another tick to clock 15, so call this once per crash.
            UWPlayerRecordUw2.SetQuest(pOFile, KeepCrashedQuest, 1);
            UWPlayerRecordUw2.SetXClock(pOFile, 15, UWPlayerRecordUw2.XClock(pOFile, 15) + 1);
        }

        /// <summary>The LOCK191 test (`09B17C`): is this the Academy's Telekinesis wand? — id 155,
        /// DoorDirection, SpellID decodes to "Telekinesis 5" (effect 39, OfType −1).</summary>
        public static bool IsTelekinesisWand(UWObject pOThing, IList<UWObject> pORecords)
        {
            // These cheap checks come first, so the spell is decoded only for a candidate wand.
            if (pOThing == null || pOThing.ID != TelekinesisWandId || !pOThing.DoorDirection)
            {
                return false;
            }
            bool bPermanent;
            // A failed decode returns false. Both OfType −1 and effect 39 must match.
            return UWObjectMechanics.TryDecodeSpell(pOThing, pORecords, false,
                       out _, out int nOfType, out int nEffect, out bPermanent)
                && nOfType == -1 && nEffect == TelekinesisEffect;
        }

        /// <summary>Recursive object-tree search (inventory-of-an-inventory counts) — the shared shape of
        /// `09B7F8`/`09B874`/`09B90C`.</summary>
        public static UWObject FindIn(IEnumerable<UWObject> pOThings, Func<UWObject, bool> pfMatch,
            Func<UWObject, IEnumerable<UWObject>> pfContents)
        {
            // A null list is treated as empty, which also covers a pfContents that returns null.
            if (pOThings == null)
            {
                return null;
            }
            foreach (UWObject oThing in pOThings)
            {
                if (oThing == null)
                {
                    continue;
                }
                // The search is depth-first. A container that matches is returned before anything
                // inside it, and the first hit wins.
                if (pfMatch(oThing))
                {
                    return oThing;
                }
                UWObject oHit = FindIn(pfContents(oThing), pfMatch, pfContents);
                if (oHit != null)
                {
                    return oHit;
                }
            }
            return null;
        }

        /// <summary>The undead genocide sweep (`09B91C`). Kills every undead creature
        /// among the level's active mobiles — CommonObjProps resistances marking it undead.
        /// Floating skulls are destroyed outright (they become fallen skulls; a fallen skull that cannot be
        /// placed where it lies gets quality 0).
        /// <paramref name="piSkulls"/> = skulls destroyed. Returns the number of undead killed.</summary>
        public static int Genocide(IUWWorld pIWorld, UWObjectClassProperties pOProperties,
            UWCommonObjectProperties pOCommon, out int piSkulls)
        {
            piSkulls = 0;
            UWLevel oLevel = pIWorld?.Level;
            if (oLevel?.ActiveMobiles == null)
            {
                return 0;
            }
            int nKilled = 0;
            foreach (int nMobile in new List<int>(oLevel.ActiveMobiles)) // snapshot — KillCreature removes entries
            {
                // Index 0 and out-of-range entries are skipped rather than thrown on.
                var oThing = (nMobile > 0 && nMobile < oLevel.Masterlist.Count) ? oLevel.Masterlist[nMobile] : null;
                if (oThing == null)
                {
                    continue;
                }
                // Among non-creatures, only floating skulls are acted on.
                if (!UWObjectIds.IsCreature(oThing.ID))
                {
                    if (oThing.ID == FloatingSkullId && fDestroyFloatSkull(oThing, pIWorld))
                    {
                        ++piSkulls;
                    }
                    continue;
                }
                // A kill counts only when KillCreature reports success.
                if (fIsUndead(oThing, pOCommon) && pIWorld.KillCreature(oThing))
                {
                    ++nKilled;
                }
            }
            return nKilled;
        }

        private static bool fIsUndead(UWObject pOObject, UWCommonObjectProperties pOCommon)
        {
            // With no table, or an ID missing from it, the object is treated as not undead.
            return pOCommon != null && pOCommon.TryGet(pOObject.ID, out var oEntry)
                && UWDamageTypes.IsUndead(oEntry.Resistances);
        }

        private static bool fDestroyFloatSkull(UWObject pOSkull, IUWWorld pIWorld)
        {
            // The skull object is changed in place; no new object is created.
            pOSkull.ID = FallenSkullId;
            // Tile 3 with XPos 5 gives 3·8+5 = 29.
            int nX8 = (pOSkull.TileX << 3) + pOSkull.XPos;
            int nY8 = (pOSkull.TileY << 3) + pOSkull.YPos;
            if (!pIWorld.CanPlace(FallenSkullId, nX8, nY8, pOSkull.ZPos, true, 0))
            {
                // Quality 0 marks a fallen skull that cannot be placed where it lies.
                pOSkull.Quality = 0;
            }
            pIWorld.RedrawObject(pOSkull);
            // This always returns true, so every floating skull visited is counted.
            return true;
        }
    }
}
