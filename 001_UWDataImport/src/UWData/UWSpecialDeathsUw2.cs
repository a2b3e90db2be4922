/*
 * Decides, for a UW2 NPC that is dying or being untalked, whether that proceeds or is undone, and
 * applies the side effects its whoami calls for. Check first runs rules shared by every death:
 * hostile-race attitude drops, the level-4 Bloodworm count and pit-fight bookkeeping. It then
 * handles castle people's untalks and a per-whoami switch, and finally raises the pit kills clock
 * to the pit record. StopAndTalk, CallOutTheGuards and Genocide are the larger actions the switch
 * calls. The private helpers read and write quest bytes and extra clocks in the player file held
 * by the host.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// The specials that run in UW2 when an NPC dies or is untalked: quest and clock updates, guard call-outs,
    /// triggers and the talks that follow.
    /// </summary>
    public static class UWSpecialDeathsUw2
    {
        public const int MystellWhoAmI = 44;
        public const int AltaraWhoAmI = 45;
        public const int MokpoWhoAmI = 72;
        public const int BliySkupWhoAmI = 152;
        public const int HordlingGuardWhoAmI = 75;
        public const int FreemisWhoAmI = 11;
        public const int ZariaWhoAmI = 98;
        public const int DorstagWhoAmI = 99;
        public const int BlogWhoAmI = 101;
        public const int BishopWhoAmI = 6;
        public const int RelkWhoAmI = 49;
        public const int UmbriaWhoAmI = 31;
        public const int LothWhoAmI = 32;
        public const int GothaWhoAmI = 47;
        public const int ListenerWhoAmI = 145;
        public const int KrilnerWhoAmI = 100;
        public const int FissifWhoAmI = 128;
        public const int PattersonWhoAmI = 140;
        public const int NelsonWhoAmI = 139;
        public const int ToryWhoAmI = 141;
        public const int CountedWhoAmI = 58;
        public const int PlainWhoAmI = 3;
        public const int CastleGuardWhoAmI = 149;

        /// <summary> The race whose death makes the level's NPCs drop their attitude. </summary>
        public const int HostileRace = 11;

        /// <summary> The race the Loth death wipes out. </summary>
        public const int LichRace = 23;

        public const int BloodwormId = 78;
        public const int HordlingId = 94;
        public const int JewelledDaggerId = 10;
        public const int BrokenDaggerId = 199;

        /// <summary> The level whose Bloodworm deaths are counted. </summary>
        public const int WormLevel = 4;

        /// <summary> The ceiling of the Bloodworm kill count. </summary>
        public const int WormCountLimit = 200;

        /// <summary> The pit record quest byte. </summary>
        public const int PitRecordQuest = 129;

        /// <summary> The count of Bloodworms killed on <see cref="WormLevel"/>, up to <see cref="WormCountLimit"/>. </summary>
        public const int WormsKilledQuest = 135;

        /// <summary> The quest counting the deaths of the counted NPC. </summary>
        public const int CountedQuest = 134;

        /// <summary> The clock raised to the pit record. </summary>
        public const int PitKillsClock = 14;

        /// <summary> The hit points of a guard that turns into a Hordling. </summary>
        public const int HordlingHitPoints = 92;

        /// <summary> The attack goal. </summary>
        public const int AttackGoal = 5;

        /// <summary> The go-home goal. </summary>
        public const int GoHomeGoal = 1;

        /// <summary> The tile holding the guards' triggers. </summary>
        public const int GuardPostX = 15, GuardPostY = 29;

        /// <summary> The home Nelson's death calls the guards to. </summary>
        public const int NelsonCallX = 18, NelsonCallY = 40;

        /// <summary> The world in which an untalked Gotha talks or is removed. </summary>
        public const int KillornWorld = 2;

        /// <summary> Run when the listener is untalked; left null, she drops to one hit point and attacks. </summary>
        public static Action AltarasDaggerStrike;

        /// <summary>
        /// Runs one whoami's death (piMode != 0) or untalk (piMode == 0) special, returning false when the death is to
        /// be undone. A talk started here hands back in pfAfterTalk the action to run once it is over.
        /// </summary>
        public static bool Check(UWCreatureRef pOCreature, int piMode, IUWScheduleHost pIHost, out Action pfAfterTalk)
        {
            // Null unless a branch below starts a talk, so a caller only has an after-talk action
            // to run when one was set.
            pfAfterTalk = null;
            UWCritterRecord lORecord = pOCreature.Record;
            UWNpc lONpc = lORecord != null ? lORecord.Npc : null;
            UWPlayerFile lOFile = pIHost != null ? pIHost.Record : null;
            // Without an NPC, a player file or a world nothing is changed and the death or untalk
            // goes ahead.
            if(lONpc == null || lOFile == null || pIHost.World == null)
                return true;

            bool lbDie = piMode != 0;
            IUWWorld lIWorld = pIHost.World;
            int liWho = lONpc.NPCwhoami;
            UWLevel lOLevel = lIWorld.Level;
            // When a hostile-race NPC dies, every NPC the selector returns for 2817 has its
            // attitude set to 0.
            if(lbDie && UWScheduleRulesUw2.RaceOf(lONpc, pIHost.Properties) == HostileRace)
                foreach(UWNpc lONpc2 in UWScheduleRulesUw2.Select(lOLevel, 2817, pIHost.Properties))
                    UWScheduleRulesUw2.GronkAttitude(lONpc2, 0);
            // Only the first 200 Bloodworm deaths on level 4 count; at 200 the quest byte stays
            // put.
            if(lbDie && lONpc.ID == BloodwormId && pIHost.LevelNumber == WormLevel &&
                    UWPlayerRecordUw2.GetQuest(lOFile, WormsKilledQuest) < WormCountLimit)
                fAddQuestByte(lOFile, WormsKilledQuest, 1); // stop counting at 200
            // Short-circuiting means RemovePitOpponent is only called for a death while the player
            // is in the pits, and lbPit is true only when it found and removed this creature.
            bool lbPit = lbDie && UWPlayerRecordUw2.IsInPits(lOFile) &&
                    UWPlayerRecordUw2.RemovePitOpponent(lOFile, pOCreature.Index);
            if(lbPit)
            {
                fAddQuestByte(lOFile, PitRecordQuest, 1);
                // Every pit kill adds one to the pit record and, except for Krilner, sets quest
                // 24; Krilner's case later takes the point back off.
                if(liWho != KrilnerWhoAmI)
                    UWPlayerRecordUw2.SetQuest(lOFile, 24, 1);
            }
            // Nelson, Patterson and Tory (139 to 141) fall in the castle range, so their untalks
            // end here unless their attitude is locked, and their switch cases then only see
            // deaths.
            if(!lbDie && IsCastlePerson(liWho) && !lORecord.AttitudeLocked)
            {
                // Once the castle clock reaches 8, Tory's untalk is allowed to go ahead.
                if(liWho == ToryWhoAmI && fCastle(lOFile) >= 8)
                    return true;
                // Hit points become a third of the class vitality less one, kept to a byte:
                // vitality 30 gives 9; vitality 0 to 2 gives 255.
                lORecord.HitPoints = fAverageHits(lONpc, pIHost.Properties) / 3 - 1 & 255; // byte wraps exactly at zero
                CallOutTheGuards(lORecord.HomeX, lORecord.HomeY, pIHost);
                return false;
            }
            // Cases that return skip the pit-kills clock update at the end; cases that break still
            // reach it.
            switch(liWho)
            {
                case AltaraWhoAmI: // 45
                    // piMode is stored as given, so an untalk writes 0 and a death writes its
                    // non-zero mode.
                    UWPlayerRecordUw2.SetQuest(lOFile, 69, piMode);
                    break;
                case MokpoWhoAmI: // 72
                    if(lbDie)
                    {
                        UWPlayerRecordUw2.SetQuest(lOFile, 53, 1);
                        fChanged(lOFile);
                    }
                    break;
                case MystellWhoAmI: // 44
                    if(lbDie)
                    {
                        UWPlayerRecordUw2.SetQuest(lOFile, 66, 1);
                        fChanged(lOFile);
                    }
                    break;
                case BliySkupWhoAmI: // 152
                    if(lbDie)
                    {
                        fFireTriggerAt(58, 18, pIHost);
                        fFireTriggerAt(60, 18, pIHost);
                        UWPlayerRecordUw2.SetQuest(lOFile, 122, 1);
                    }
                    break;
                case HordlingGuardWhoAmI: // 75
                    // The first untalk turns the guard into a Hordling that attacks and undoes the
                    // untalk; once its ID is the Hordling's, later untalks go ahead.
                    if(!lbDie && lONpc.ID != HordlingId)
                    {
                        lONpc.ID = HordlingId;
                        lORecord.HitPoints = HordlingHitPoints;
                        fSetGoal(lORecord, AttackGoal);
                        lIWorld.RedrawObject(lONpc);
                        return false;
                    }
                    break;
                case FreemisWhoAmI: // 11
                    UWPlayerRecordUw2.SetQuest(lOFile, 10, 1);
                    break;
                case ZariaWhoAmI: // 98
                    UWPlayerRecordUw2.SetQuest(lOFile, 25, 1);
                    // Runs for an untalk as well; a pit death here adds 3 on top of the 1 already
                    // added, 4 in all.
                    if(lbPit)
                        fAddQuestByte(lOFile, PitRecordQuest, 3);
                    break;
                case DorstagWhoAmI: // 99
                    if(lbDie)
                    {
                        UWPlayerRecordUw2.SetQuest(lOFile, 121, 1);
                        if(UWPlayerRecordUw2.GetQuest(lOFile, 23) == 0)
                            fAddQuestByte(lOFile, PitRecordQuest, 6);
                    }
                    break;
                case BlogWhoAmI: // 101
                    if(lbDie)
                    {
                        UWPlayerRecordUw2.SetQuest(lOFile, 65, 1);
                        fChanged(lOFile);
                        // Quest 22 is cleared only while quest 23 is still zero; with quest 23
                        // set, the pit record gets 6 instead.
                        if(UWPlayerRecordUw2.GetQuest(lOFile, 22) != 0 && UWPlayerRecordUw2.GetQuest(lOFile, 23) == 0)
                            UWPlayerRecordUw2.SetQuest(lOFile, 22, 0);
                        if(UWPlayerRecordUw2.GetQuest(lOFile, 23) != 0)
                            fAddQuestByte(lOFile, PitRecordQuest, 6);
                    }
                    break;
                case BishopWhoAmI: // 6
                    if(lbDie)
                        UWPlayerRecordUw2.SetQuest(lOFile, 4, 1);
                    break;
                case RelkWhoAmI: // 49
                    if(lbDie)
                        UWPlayerRecordUw2.SetQuest(lOFile, 123, 1);
                    break;
                case UmbriaWhoAmI: // 31
                    if(lbDie)
                    {
                        UWPlayerRecordUw2.SetNumbered(lOFile, 243, 1);
                        if(pIHost.Traps != null)
                            pIHost.Traps.AngerRaceNearPlayer(21, 7, 8);
                    }
                    break;
                case LothWhoAmI: // 32
                    if(lbDie)
                    {
                        Genocide(LichRace, pIHost);
                        UWPlayerRecordUw2.SetQuest(lOFile, 7, 1);
                        fFireTriggerAt(1, 2, pIHost);
                    }
                    break;
                case GothaWhoAmI: // 47
                    if(!lbDie)
                    {
                        // Levels 17 to 24 map to world 2, for example (17 - 1) / 8 = 2.
                        if((pIHost.LevelNumber - 1) / 8 == KillornWorld)
                        {
                            // Before quest 54 is set Gotha talks; afterwards she is removed.
                            // Either way the untalk is undone.
                            if(UWPlayerRecordUw2.GetQuest(lOFile, 54) == 0)
                                pfAfterTalk = StopAndTalk(pOCreature, pIHost, null);
                            else
                                lIWorld.Remove(lONpc);
                        }
                        else
                        {
                            // Outside that world the talk starts and the untalk still goes ahead;
                            // quest 64 and the change counter are set only after the talk.
                            pfAfterTalk = StopAndTalk(pOCreature, pIHost, () =>
                                {
                                    UWPlayerRecordUw2.SetQuest(lOFile, 64, 1);
                                    fChanged(lOFile);
                                });
                            return true;
                        }
                        return false;
                    }
                    break;
                case ListenerWhoAmI: // 145
                    if(!lbDie)
                    {
                        // Taken into a local so the null test and the call see the same delegate.
                        System.Action lfStrike = AltarasDaggerStrike;
                        if(lfStrike == null)
                        {
                            lORecord.HitPoints = 1;
                            fSetGoal(lORecord, AttackGoal);
                            return false;
                        }
                        lfStrike();
                        UWPlayerRecordUw2.SetXClock(lOFile, 1, fCastle(lOFile) + 1);
                        UWPlayerRecordUw2.SetQuest(lOFile, 11, 1);
                    }
                    break;
                case KrilnerWhoAmI: // 100
                case FissifWhoAmI: // 128
                    if(liWho == KrilnerWhoAmI)
                    {
                        if(lbPit)
                            fAddQuestByte(lOFile, PitRecordQuest, -1);
                        if(UWPlayerRecordUw2.GetQuest(lOFile, 28) != 0)
                            return true;
                    }
                    if(liWho == FissifWhoAmI && UWPlayerRecordUw2.GetQuest(lOFile, 119) != 0)
                        return true;
                    if(!lbDie)
                    {
                        // TileState marks that the first untalk already happened, so a second
                        // untalk goes ahead with no talk or experience.
                        if(lORecord.TileState != 0)
                            return true;
                        lORecord.TileState = 1;
                        if(lIWorld.Player != null && lIWorld.Player.Vitals != null)
                            lIWorld.Player.Vitals.ChangeExperience(50, pIHost.LevelNumber);
                        pfAfterTalk = StopAndTalk(pOCreature, pIHost, null);
                        return false;
                    }
                    break;
                case PattersonWhoAmI: // 140
                    if(lbDie)
                    {
                        // Read before the talk, so the after-talk action can keep the castle clock
                        // from falling below this value.
                        int liOld = fCastle(lOFile);
                        pfAfterTalk = StopAndTalk(pOCreature, pIHost, () =>
                            {
                                // Patterson returns true in both modes, so the pit-kills clock
                                // update at the end is never reached for him.
                                int liNew = UWPlayerRecordUw2.XClock(lOFile, 3) >= 6 ? PitKillsClock : 13;
                                UWPlayerRecordUw2.SetXClock(lOFile, 1, liNew < liOld ? liOld : liNew); // no going backwards
                            });
                    }
                    return true;
                case NelsonWhoAmI: // 139
                    if(lbDie)
                    {
                        // The guards are called only when the castle clock is at least 11 and
                        // Nelson's home lies in the 3-by-3 block from 20,37 to 22,39.
                        if(fCastle(lOFile) >= 11 && lORecord.HomeX >= 20 && lORecord.HomeY >= 37 &&
                                lORecord.HomeX <= 22 && lORecord.HomeY <= 39)
                            CallOutTheGuards(NelsonCallX, NelsonCallY, pIHost);
                        return true;
                    }
                    break;
                case ToryWhoAmI: // 141
                    // Tory's death is undone until the castle clock reaches 8.
                    return !lbDie || fCastle(lOFile) >= 8;
                case CountedWhoAmI: // 58
                    if(lbDie)
                    {
                        fAddQuestByte(lOFile, CountedQuest, 1);
                        // The first death stores 1 and does nothing more; the second reaches 2,
                        // sets quest 50, shakes the screen and stores 24.
                        if(UWPlayerRecordUw2.GetQuest(lOFile, CountedQuest) >= 2)
                        {
                            UWPlayerRecordUw2.SetQuest(lOFile, 50, 1);
                            if(lIWorld.Presentation != null)
                                lIWorld.Presentation.ShakeScreen(88);
                            UWPlayerRecordUw2.SetQuest(lOFile, CountedQuest, 24);
                        }
                    }
                    return true;
                case PlainWhoAmI: // 3
                    return true;
            }
            // The pit-kills clock only ever rises: a record of 5 over a clock of 3 sets it to 5,
            // while a record of 2 leaves it at 3.
            int liToll = UWPlayerRecordUw2.GetQuest(lOFile, PitRecordQuest);
            if(liToll > UWPlayerRecordUw2.XClock(lOFile, PitKillsClock))
                UWPlayerRecordUw2.SetXClock(lOFile, PitKillsClock, liToll);
            return true;
        }

        /// <summary>
        /// The castle people whose untalk calls out the guards: whoami 129..143, 149 and 168.
        /// </summary>
        public static bool IsCastlePerson(int piWhoAmI)
        {
            // Covers 129 to 143 plus 149 and 168; this includes Nelson, Patterson and Tory.
            return (piWhoAmI >= 129 && piWhoAmI <= 143) || piWhoAmI == 168 || piWhoAmI == CastleGuardWhoAmI;
        }

        /// <summary>
        /// Clears the NPC's attacker, takes the player out of combat, makes the NPC face the player and starts the talk.
        /// Returns pfThen, or an empty action when it is null.
        /// </summary>
        public static System.Action StopAndTalk(UWCreatureRef pOCreature, IUWScheduleHost pIHost, System.Action pfThen)
        {
            UWCritterRecord lORecord = pOCreature.Record;
            IUWWorld lIWorld = pIHost.World;
            // Combat is cleared on both sides before the talk: the NPC forgets its attacker and
            // the player leaves combat mode.
            lORecord.Attacker = 0;
            if(lIWorld.Player != null)
                lIWorld.Player.LeaveCombatMode();
            // The animation sequence and frame are reset, then attitude 2 and goal 8 are set
            // before the talk begins.
            lORecord.RawSequence = 0;
            lORecord.Frame = 0;
            lORecord.Attitude = 2;
            fSetGoal(lORecord, 8);
            lIWorld.TalkTo(pOCreature);
            // Cleared only after TalkTo has been called.
            lORecord.NoLevelExitHealing = false;
            // Never returns null, so a caller can invoke the result without testing it.
            return pfThen != null ? pfThen : () => { };
        }

        /// <summary>
        /// Finds the first guard trigger on the guard post tile, then for it and every object after it sends the NPC
        /// two links on to the given home as a strengthened go-home job and fires each trigger. Returns the triggers fired.
        /// </summary>
        public static int CallOutTheGuards(int piHomeX, int piHomeY, IUWScheduleHost pIHost)
        {
            // Returns 0, firing nothing, when there is no level, no guard post tile, no tile
            // object list or no trap host.
            UWLevel lOLevel = pIHost.World != null ? pIHost.World.Level : null;
            UWTile lOPost = lOLevel != null ? lOLevel.GetTile(GuardPostX, GuardPostY) : null;
            if(lOPost == null || lOPost.ObjectsInTile == null || pIHost.Traps == null)
                return 0;

            // A copy of the tile's objects, so the loop walks the list as it stood before any
            // trigger fired.
            List<UWObject> lPosts = new List<UWObject>(lOPost.ObjectsInTile);
            // The first trigger whose ID has 12 in its low four bits starts the run; objects
            // before it are never touched.
            int liGuard = lPosts.FindIndex(o => o != null && UWTrapRulesUw2.IsTrigger(o.ID) && (o.ID & 0x0F) == 12);
            int liFired = 0;
            if(liGuard < 0)
                return 0;
            for(int i = liGuard; i < lPosts.Count; ++i)
            {
                UWObject lOPost2 = lPosts[i];
                if(lOPost2 == null)
                    continue;

                UWObject lOLinked = UWObjectMechanics.GetLinkedObject(lOPost2, lOLevel.Masterlist);
                if(lOLinked != null)
                {
                    // The NPC sits two links away: the post links to an object, and that object
                    // links to the NPC.
                    UWNpc lONpc = UWObjectMechanics.GetLinkedObject(lOLinked, lOLevel.Masterlist) as UWNpc;
                    if(lONpc != null)
                    {
                        UWCritterRecord lORecord = new UWCritterRecord(lONpc);
                        // Home X and Y replace the low six bits of Quality and Owner, with the
                        // high bits kept: Quality 0x1234 with home X 18 becomes 0x1212.
                        lONpc.Quality = (ushort) (lONpc.Quality & 0xFFC0 | piHomeX & 0x3F);
                        lONpc.Owner = (ushort) (lONpc.Owner & 0xFFC0 | piHomeY & 0x3F);
                        fSetGoal(lORecord, 1); // go home
                        lONpc.NPCSpawned = true;
                        lORecord.IsStrong = true;
                    }
                }

                // Every non-null object from the start index on has its links followed, but only
                // triggers are fired and counted.
                if(UWTrapRulesUw2.IsTrigger(lOPost2.ID))
                {
                    UWTrapRulesUw2.UseTrigger(null, lOPost2, -1, pIHost.Traps, 0);
                    ++liFired;
                }
            }
            return liFired;
        }

        /// <summary>
        /// Kills the selected NPCs of the given race. Returns the count.
        /// </summary>
        public static int Genocide(int piRace, IUWScheduleHost pIHost)
        {
            UWLevel lOLevel = pIHost.World != null ? pIHost.World.Level : null;
            int liKilled = 0;
            // Only NPCs that the selector returns for 3 and that are of the given race are killed;
            // the count includes only kills that KillCreature reports as done.
            foreach(UWNpc lONpc in UWScheduleRulesUw2.Select(lOLevel, 3, pIHost.Properties))
            {
                if(UWScheduleRulesUw2.RaceOf(lONpc, pIHost.Properties) == piRace && pIHost.World.KillCreature(lONpc))
                    ++liKilled;
            }
            return liKilled;
        }

        private static void fFireTriggerAt(int piX, int piY, IUWScheduleHost pIHost)
        {
            // Does nothing when the host has no trap handler.
            if(pIHost.Traps != null)
                UWTrapRulesUw2.FireTriggerAt(piX, piY, pIHost.Traps);
        }

        private static void fSetGoal(UWCritterRecord pORecord, int piGoal)
        {
            // Only the low four bits are kept, so goal 17 would be stored as 1.
            pORecord.Goal = piGoal & 0x0F;
        }

        private static int fCastle(UWPlayerFile pOFile)
        {
            // Extra clock 1 is the castle clock that Tory, Nelson, Patterson and the listener test
            // or advance.
            return UWPlayerRecordUw2.XClock(pOFile, 1);
        }

        private static void fChanged(UWPlayerFile pOFile)
        {
            // Adds one to extra clock 15 each time a quest change is recorded.
            UWPlayerRecordUw2.SetXClock(pOFile, 0x0F, UWPlayerRecordUw2.XClock(pOFile, 0x0F) + 1);
        }

        private static void fAddQuestByte(UWPlayerFile pOFile, int piQuest, int piBy)
        {
            // The sum is kept to a byte: 255 + 1 stores 0, and 0 - 1 stores 255.
            UWPlayerRecordUw2.SetQuest(pOFile, piQuest, UWPlayerRecordUw2.GetQuest(pOFile, piQuest) + piBy & 0xFF);
        }

        /// <summary>
        /// The vitality of the NPC's critter class, 0 when it is unknown.
        /// </summary>
        private static int fAverageHits(UWNpc pONpc, UWObjectClassProperties pOProperties)
        {
            UWObjectClassProperties.Critter lOCritter;
            // Returns 0 when there are no class properties or no critter entry for the NPC's ID.
            if(pOProperties == null || !pOProperties.TryGetCritter(pONpc.ID, out lOCritter))
                return 0;
            return lOCritter.Vitality;
        }
    }
}
