using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
	// Rules for the day schedule and the world schedules.
	public static class UWScheduleRulesUw2
	{
		// Block numbers.
		public const int DayBlock = 0;
		public const int WorldRulesBlock = 15;

		// Clock steps in a day.
		public const int DaySteps = 72;

		// Eight levels per world.
		public const int LevelsPerWorld = 8;

		// Results of running a row.
		public const int Ran = 0;
		public const int Deleted = 4;
		public const int NotHere = 5;
		public const int UnknownEvent = 6;

		// Rows with an event at or past this are unknown.
		public const int EventCount = 12;

		// The event codes.
		public const int EventGoal = 1;
		public const int EventTeleport = 2;
		public const int EventKill = 3;
		public const int EventQuestBit = 4;
		public const int EventTrigger = 5;
		public const int EventHack = 7;
		public const int EventAttitude = 8;
		public const int EventVariable = 9;
		public const int EventTest = 10;
		public const int EventRemove = 11;

		// Level hack codes.
		public const int HackGarg = 1;
		public const int HackSoldier = 2;
		public const int HackFreeze = 3;
		public const int HackDoors = 4;
		public const int HackNystul = 6;
		public const int HackGotha = 7;

		// Critter selection switch codes.
		public const int ByWhoAmI = 0;
		public const int ByRace = 1;
		public const int ByObject = 2;
		public const int AllCritters = 3;

		// Trigger class fired by a scheduled event.
		public const int ScheduledTriggerInClass = 12;

		public const int ChangedClock = 15;

		public const int AlertRange = 8;
		public const int DoorChanceInTen = 3;

		// Terrain change arguments.
		private const int KeepWall = 0x3f;
		private const int FreezeType = 16;

		// Returned when a schedule is already running.
		public const int WorkspaceBusy = 3;

		public const int CastleQuest = 109;
		public const int BritishJailedQuest = 112;

		public const int CastleClock = 1;
		public const int CastleClockEnd = 16;

		public const int FirstCastleWhoAmI = 129;
		public const int LastCastleWhoAmI = 143;
		public const int SyriaWhoAmI = 168;
		public const int BritishWhoAmI = 142;
		public const int ToryWhoAmI = 141;
		public const int NelsonWhoAmI = 139;
		public const int PattersonWhoAmI = 140;
		public const int MirandaWhoAmI = 136;
		public const int NystulWhoAmI = 130;

		public const int ClockPerHour = 921600;

		// Clock next row.

		// Move every clock to its current time.
		//
		// A schedule started while a schedule is running returns WorkspaceBusy.
		public static int SetAllClocks(UWScheduleBookUw2 pOBook, IUWScheduleHost pIHost, bool pbRun = true)
		{
			// A missing book, host or save record runs nothing and reports 0, the same as a clean
			// run.
			if (pOBook == null || pIHost == null || pIHost.Record == null) return 0;
			if (pOBook.IsRunning) return WorkspaceBusy;

			// The flag is cleared in finally, so an exception from a row action does not leave the
			// book marked busy for good.
			pOBook.IsRunning = true;
			try { return fSetAllClocks(pOBook, pIHost, pbRun); }
			finally { pOBook.IsRunning = false; }
		}

		/// <summary>
		/// Blocks are visited in number order, and the first nonzero result ends the walk. Later
		/// blocks keep their old clocks.
		/// </summary>
		private static int fSetAllClocks(UWScheduleBookUw2 pOBook, IUWScheduleHost pIHost, bool pbRun)
		{
			int liStop = 0;

			for (int liBlock = 0; liBlock < UWScheduleUw2.ScheduleCount && liStop == 0; liBlock++)
			{
				// A block missing from the book is skipped and does not count as a stop.
				if (pOBook.Blocks[liBlock] == null) continue;

				// Each block is driven by the save clock of the same number.
				int liTime = UWPlayerRecordUw2.XClock(pIHost.Record, liBlock);
				// Only the day block wraps, at 72 steps. The others are set directly, so a smaller
				// time there replays from row 0.
				liStop = liBlock == DayBlock
					? WrapTime(pOBook, liBlock, liTime, DaySteps, pbRun, pIHost)
					: SetTime(pOBook, liBlock, liTime, pbRun, pIHost);
				// The migrations run after every clock set.
				DoMigrations(pOBook);
			}
			return liStop;
		}

		// Advance the day clock to its recorded time and run the day's rows.
		public static int StepDay(UWScheduleBookUw2 pOBook, IUWScheduleHost pIHost)
		{
			// Unlike SetAllClocks, this also returns 0 when there is no day block.
			if (pOBook == null || pIHost == null || pIHost.Record == null || pOBook.Blocks[DayBlock] == null) return 0;
			if (pOBook.IsRunning) return WorkspaceBusy;

			pOBook.IsRunning = true;
			try
			{
				int liStop = WrapTime(pOBook, DayBlock, UWPlayerRecordUw2.XClock(pIHost.Record, DayBlock), DaySteps, true, pIHost);
				// Migrations queued by rows of this run are inserted even when the run stopped
				// early.
				DoMigrations(pOBook);
				return liStop;
			}
			finally { pOBook.IsRunning = false; }
		}

		// Set the block's clock for the current level and run the rows that fall
		// due. A clock set back without running only moves the next row back.
		public static int SetTime(UWScheduleBookUw2 pOBook, int piBlock, int piTime, bool pbRun, IUWScheduleHost pIHost)
		{
			UWScheduleUw2 loOBlock = pOBook.Blocks[piBlock];
			int liLevel = pIHost.LevelNumber;
			// There is one clock per level number, 0 to 79. A level outside that range changes
			// nothing.
			if (loOBlock == null || liLevel < 0 || liLevel >= UWScheduleUw2.ClockCount) return 0;

			int liOld = loOBlock.ClockTime[liLevel];
			// The new time is stored before the comparison, so every path below keeps it,
			// including the early returns.
			loOBlock.ClockTime[liLevel] = piTime;

			// At the same time nothing falls due, and the next row is kept.
			if (liOld == piTime) return 0;
			if (liOld > piTime)
			{
				// With running off, only the next row is pulled back, so rows past the new time
				// fall due again when the clock moves forward.
				if (!pbRun) { fMoveNextBack(loOBlock, liLevel); return 0; }
				// Going back with running on replays every row from the start up to the new time.
				loOBlock.ClockNextRow[liLevel] = 0;
			}
			return fRunDueRows(pOBook, piBlock, pbRun, pIHost);
		}

		// Set the clock, but when it would go back, first run it to the end of
		// the span and start over from 0.
		//
		// piTime - wrapped to the span
		// piSpan - the size of the span
		// pbRun  - true to run the events, false to just move the clock
		public static int WrapTime(UWScheduleBookUw2 pOBook,
			int piBlock,
			int piTime,
			int piSpan,
			bool pbRun,
			IUWScheduleHost pIHost)
		{
			UWScheduleUw2 loOBlock = pOBook.Blocks[piBlock];
			int liLevel = pIHost.LevelNumber;
			if (loOBlock == null || liLevel < 0 || liLevel >= UWScheduleUw2.ClockCount) return 0;

			// Example with span 72: a clock at 70 and a time of 75 become 3. Since 70 > 3, the
			// clock first runs to 71, restarts at 0, then runs to 3.
			piTime %= piSpan;
			if (loOBlock.ClockTime[liLevel] > piTime)
			{
				int liStop = SetTime(pOBook, piBlock, piSpan - 1, pbRun, pIHost);
				// A stop in the first pass returns before the reset, so the clock stays at the
				// span's last step.
				if (liStop != 0) return liStop;
				loOBlock.ClockTime[liLevel] = 0;
				// Row 0 is the next row after the restart, so the whole day is due again from the
				// start.
				loOBlock.ClockNextRow[liLevel] = 0;
			}
			return SetTime(pOBook, piBlock, piTime, pbRun, pIHost);
		}

		// Run rows that fall due.
		//
		// The world rules block always starts at its first row. Otherwise the
		// run starts at the clock's next row and stops at the first row whose
		// time is past the clock.
		private static int fRunDueRows(UWScheduleBookUw2 pOBook,
			int piBlock,
			bool pbRun,
			IUWScheduleHost pIHost)
		{
			UWScheduleUw2 loOBlock = pOBook.Blocks[piBlock];
			int liLevel = pIHost.LevelNumber;
			// Starting the world rules block at row 0 means its rows at or before the clock run on
			// every set, not once.
			int liRow = (piBlock == WorldRulesBlock) ? 0 : loOBlock.ClockNextRow[liLevel];

			while (liRow < loOBlock.Rows.Count)
			{
				// Rows are kept in time order, so the first row past the clock ends the run.
				if (loOBlock.Rows[liRow].Time > loOBlock.ClockTime[liLevel]) break;

				if (pbRun)
				{
					// Any result other than Ran, NotHere or Deleted is saved as the next row, so
					// the following set resumes at that row.
					int liStop = DoEvent(pOBook, piBlock, liRow, pIHost);
					// The row is gone, so the step back plus the increment below leaves the index
					// on the row that moved into its place.
					if (liStop == Deleted) { liRow--; }
					else if (liStop == Ran || liStop == NotHere) { liRow++; continue; }
					else { loOBlock.ClockNextRow[liLevel] = liRow; return liStop; }
				}
				// With running off, rows are only passed over to advance the next row.
				liRow++;
			}
			// The next row ends up just past the last row at or before the clock.
			loOBlock.ClockNextRow[liLevel] = liRow;
			return 0;
		}

		// Move the next row back to just after the last row at or before the
		// clock.
		private static void fMoveNextBack(UWScheduleUw2 pOBlock, int piLevel)
		{
			int liRow = pOBlock.ClockNextRow[piLevel];
			// Example with rows at times 2, 5 and 9, next row 3 and the clock set back to 6: index
			// 3 is past the end and row 2 (time 9) is later, but row 1 (time 5) fits, so the next
			// row becomes 2. With no row at or before the clock, it reaches 0.
			while (liRow > 0)
			{
				if (liRow - 1 < pOBlock.Rows.Count
					&& pOBlock.Rows[liRow - 1].Time <= pOBlock.ClockTime[piLevel]) break;
				liRow--;
			}
			pOBlock.ClockNextRow[piLevel] = liRow;
		}

		// Add a row in time order, move the clocks' next rows past it, and run
		// it now if asked and the current level's clock is already past it.
		public static int Insert(UWScheduleBookUw2 pOBook,
			int piBlock,
			UWScheduleUw2.Row pORow,
			bool pbRun,
			IUWScheduleHost pIHost)
		{
			UWScheduleUw2 loOBlock = pOBook.Blocks[piBlock];
			// Without a host, level 0's clock decides whether the row runs.
			int liLevel = pIHost != null ? pIHost.LevelNumber : 0;
			if (loOBlock == null) return 0;

			// Put the row in time order.
			int liAt = loOBlock.Rows.Count;
			while (liAt > 0 && pORow.Time < loOBlock.Rows[liAt - 1].Time) liAt--;
			// The scan stops behind rows with the same time, so a new row goes after its equals.
			loOBlock.Rows.Insert(liAt, pORow);

			bool lbBetween = liLevel >= 0 && liLevel < UWScheduleUw2.ClockCount;
			for (int liLevelIndex = 0; lbBetween && liLevelIndex < UWScheduleUw2.ClockCount; liLevelIndex++)
			{
				// A clock already past the new row had its next row at or after the insert point,
				// so it moves up by one and keeps pointing at the same row.
				if (loOBlock.ClockTime[liLevelIndex] > pORow.Time) loOBlock.ClockNextRow[liLevelIndex]++;
			}

			int liStop;
			// The row runs only for a clock strictly past its time. A row exactly on the clock is
			// not run here.
			if (pbRun && lbBetween && loOBlock.ClockTime[liLevel] > pORow.Time)
			{
				liStop = DoEvent(pOBook, piBlock, liAt, pIHost);
				// NotHere and UnknownEvent are passed back here, unlike in a clock run.
				if (liStop != Ran && liStop != Deleted) return liStop;
			}
			return 0;
		}

		// Delete the row and fix every clock's next row for the shift.
		public static void Delete(UWScheduleUw2 pOBlock, int piRow)
		{
			pOBlock.Rows.RemoveAt(piRow);
			for (int liSlot = 0; liSlot < UWScheduleUw2.ClockCount; liSlot++)
			{
				// A next row past the removed index slides down with its row. One equal to it now
				// points at the row that followed.
				if (pOBlock.ClockNextRow[liSlot] > piRow) pOBlock.ClockNextRow[liSlot]--;
			}
		}

		// Remember a copy of a row to insert into the day block after the next
		// clock set. The list holds at most 16 rows.
		public static bool Migrate(UWScheduleBookUw2 pOBook, UWScheduleUw2.Row pORow)
		{
			// At 16 queued rows the row is refused and the caller gets false.
			if (pOBook.Migrations.Count >= 16) return false;
			pOBook.Migrations.Add(UWScheduleBookUw2.Copy(pORow));
			return true;
		}

		// Perform the migrations, called after every clock set.
		public static void DoMigrations(UWScheduleBookUw2 pOBook)
		{
			// With no day block the queue is kept until a day block exists.
			if (pOBook.Migrations.Count == 0 || pOBook.Blocks[DayBlock] == null) return;

			foreach (UWScheduleUw2.Row loRow in pOBook.Migrations)
				Insert(pOBook, DayBlock, loRow, false, null);
			// The queue is cleared only after every row is inserted. Insert with running off adds
			// nothing to it.
			pOBook.Migrations.Clear();
		}

		// Row level matching.

		// A row takes a level if it names it, is for any level (255), or names
		// the world (246 and up) the level is in.
		public static bool RowTakesLevel(int piRowLevel, int piLevelNumber)
		{
			// Worlds hold 8 levels: levels 1 to 8 match row level 246, and 9 to 16 match 247.
			// Level 0 also gives 0, because integer division truncates toward zero, so it matches
			// 246.
			return (piRowLevel == piLevelNumber)
				|| (piRowLevel == UWScheduleUw2.AnyLevel)
				|| (((piLevelNumber - 1) / LevelsPerWorld) == (piRowLevel - UWScheduleUw2.FirstWorld));
		}

		// Script actions.

		// Run one row. A row run once is deleted afterwards.
		public static int DoEvent(UWScheduleBookUw2 pOBook,
			int piBlock,
			int piRow,
			IUWScheduleHost pIHost)
		{
			UWScheduleUw2 loOBlock = pOBook.Blocks[piBlock];
			UWScheduleUw2.Row loORow = loOBlock.Rows[piRow];

			// Negative events wait for a test row, so a plain run passes them as NotHere.
			if (!RowTakesLevel(loORow.Level, pIHost.LevelNumber) || loORow.Event < 0) return NotHere;
			// An unknown code is neither run nor deleted, and it stops a clock run at this row.
			if (loORow.Event >= EventCount) return UnknownEvent;

			int liStop = fRun(pOBook, piBlock, piRow, loORow, pIHost);
			// A once row is removed whatever its action did.
			if (loORow.Once != 0)
			{
				// The row is looked up by reference, so the one removed is this row even if the
				// list changed during the action.
				int liFound = loOBlock.Rows.IndexOf(loORow);
				if (liFound >= 0) Delete(loOBlock, liFound);
				return Deleted;
			}
			return liStop;
		}

		/// <summary>
		/// Every action returns Ran. A code with no case here does nothing.
		/// </summary>
		private static int fRun(UWScheduleBookUw2 pOBook,
			int piBlock,
			int piRow,
			UWScheduleUw2.Row pORow,
			IUWScheduleHost pIHost)
		{
			byte[] lyP = pORow.Parameters;
			switch (pORow.Event)
			{
				case EventGoal:
					// p0..p1 critter, p2 goal, p3 target
					fGronk(fWord(lyP, 0), pIHost,
						lONpc => GronkChangeGoal(lONpc, lyP[2], lyP[3]));
					break;
				case EventTeleport:
					// p0 x, p1 y, p2..p3 critter, p5 force, p6 set home,
					// p7 try again.
					fGronk(fWord(lyP, 2), pIHost,
						lONpc => fTeleport(pOBook, pORow, lONpc, pIHost));
					break;
				case EventKill:
					// p0..p1 critter, p2, p3.
					fGronk(fWord(lyP, 0), pIHost,
						lONpc => fKill(pOBook, pORow, lONpc, pIHost));
					break;
				case EventQuestBit:
					// p0 quest number, p1 value.
					UWPlayerRecordUw2.SetQuest(pIHost.Record, lyP[0], lyP[1]);
					break;
				case EventTrigger:
					// p0 x, p1 y, signed.
					FireScheduledTriggers((sbyte)lyP[0], (sbyte)lyP[1], pIHost);
					break;
				case EventHack:
					fHack(pORow, pIHost);
					break;
				case EventAttitude:
					// p0..p1 critter, p2 attitude.
					fGronk(fWord(lyP, 0), pIHost,
						lONpc => GronkAttitude(lONpc, lyP[2]));
					break;
				case EventVariable:
					// p0..p1 number, p2 operation, p3..p4 amount.
					UWTrapRulesUw2.SetNumbered(pIHost.Record, fWord(lyP, 0), lyP[2], fWord(lyP, 3));
					break;
				case EventTest:
					fTest(pOBook, piBlock, piRow, pIHost);
					break;
				case EventRemove:
					// p0..p1 critter.
					fGronk(fWord(lyP, 0), pIHost,
						lONpc => pIHost.World != null && pIHost.World.Remove(lONpc));
					break;
			}
			return Ran;
		}

		/// <summary>
		/// Little endian: bytes 0x34, 0x12 give 0x1234. In a critter word, the first byte is the
		/// switch and the second is its data.
		/// </summary>
		private static int fWord(byte[] pyData, int piAt) { return pyData[piAt] | (pyData[piAt + 1] << 8); }

		// The test row: p0..p1 variable number, p2 count, p3 operation, p4 flag,
		// p5..p6 compare. When the test passes, every following row with a
		// negative event runs with its event made positive.
		private static void fTest(UWScheduleBookUw2 pOBook, int piBlock, int piRow, IUWScheduleHost pIHost)
		{
			UWScheduleUw2 loOBlock = pOBook.Blocks[piBlock];
			byte[] lyP = loOBlock.Rows[piRow].Parameters;
			int liNumber = fWord(lyP, 0);
			// This is the last variable read. Number 10 with count 3 reads 10, 11 and 12, folded
			// left to right with the operation. A count of 0 or 1 reads only the first.
			int liOperand = liNumber + lyP[2] - 1;
			int liOp = lyP[3];
			bool lbAnd = lyP[4] != 0;
			// The compare is signed 16-bit, so 0xFFFF is -1.
			int liCompare = (short)fWord(lyP, 5);

			int liValue = UWPlayerRecordUw2.GetNumbered(pIHost.Record, liNumber);
			while (liNumber++ < liOperand)
				liValue = UWTrapRulesUw2.DoMathOp(liValue, liOp, UWPlayerRecordUw2.GetNumbered(pIHost.Record, liNumber));

			// With p4 zero the test passes when the value equals the compare. With p4 nonzero it
			// passes when they differ.
			if ((liValue != liCompare) == !lbAnd) return;

			for (int liNext = piRow + 1; liNext < loOBlock.Rows.Count; liNext++)
			{
				UWScheduleUw2.Row loRow = loOBlock.Rows[liNext];
				// Followers end at the first row with a nonnegative event.
				if (loRow.Event >= 0) break;
				// Rows not marked once get their sign back after running, so the next pass of the
				// test can run them again. Once rows are deleted by DoEvent instead.
				bool lbOnce = loRow.Once == 0;
				loRow.Event = -loRow.Event;
				// A deleted follower pulls the index back, so the loop's increment lands on the
				// row after it.
				if (DoEvent(pOBook, piBlock, liNext, pIHost) == Deleted) liNext--;
				if (lbOnce) loRow.Event = -loRow.Event;
				// A follower that is itself a test has handled its own followers, so the loop
				// stops after it.
				if (liNext < 0 || loOBlock.Rows[liNext].Event == -EventTest) break;
			}
		}

		// Run one action on every selected critter.
		private static void fGronk(int piCritters, IUWScheduleHost pIHost, Func<UWNpc, bool> pfDo)
		{
			// Select builds a new list, so kills and removals during the actions do not disturb
			// the walk.
			foreach (UWNpc loONpc in Select(pIHost.World != null ? pIHost.World.Level : null,
				piCritters, pIHost.Properties)) pfDo(loONpc);
		}

		// Select critters. The low byte is the switch, the high byte its data.
		// By object is one entry of the masterlist, the others look through the
		// active mobiles.
		public static List<UWNpc> Select(UWLevel pOLevel, int piCritters, UWObjectClassProperties pOProperties)
		{
			List<UWNpc> loONpcs = new List<UWNpc>();
			if (pOLevel == null || pOLevel.Masterlist == null) return loONpcs;

			// Example: 0x0203 selects switch 3 with data 2.
			int liSwitch = piCritters & 0xff;
			int liData = (piCritters >> 8) & 0xff;
			if (liSwitch == ByObject)
			{
				// Data is a masterlist index from 0 to 255. An entry there that is not an NPC
				// selects no one.
				if (liData < pOLevel.Masterlist.Count && pOLevel.Masterlist[liData] is UWNpc loONpc) loONpcs.Add(loONpc);
				return loONpcs;
			}
			if (pOLevel.ActiveMobiles == null) return loONpcs;

			foreach (int liMasterIndex in pOLevel.ActiveMobiles)
			{
				// Masterlist index 0 is never taken from the active mobiles.
				UWNpc loONpc = (liMasterIndex > 0 && liMasterIndex < pOLevel.Masterlist.Count)
					? pOLevel.Masterlist[liMasterIndex] as UWNpc : null;
				if (loONpc == null) continue;
				switch (liSwitch)
				{
					// By WhoAmI takes any NPC, creature or not. By race skips critters whose
					// attitude is locked. An unknown switch selects no one.
					case ByWhoAmI: if (loONpc.NPCwhoami == liData) loONpcs.Add(loONpc); break;
					case ByRace: if (UWObjectIds.IsCreature(loONpc.ID) && RaceOf(loONpc, pOProperties) == liData && !new UWCritterRecord(loONpc).AttitudeLocked) loONpcs.Add(loONpc); break;
					case AllCritters: if (UWObjectIds.IsCreature(loONpc.ID)) loONpcs.Add(loONpc); break;
				}
			}
			return loONpcs;
		}

		// General type of a critter, -1 if unknown.
		public static int RaceOf(UWNpc pONpc, UWObjectClassProperties pOProperties)
		{
			UWObjectClassProperties.Critter loCritter;
			return (pOProperties != null && pOProperties.TryGetCritter(pONpc.ID, out loCritter))
				? loCritter.GeneralType : -1;
		}

		private static bool fIsFlier(UWNpc pONpc, UWObjectClassProperties pOProperties)
		{
			UWObjectClassProperties.Critter loCritter;
			return pOProperties != null && pOProperties.TryGetCritter(pONpc.ID, out loCritter) && loCritter.IsFlier;
		}

		// Change a critter's goal and target, keeping goal 4 as its backup goal.
		public static bool GronkChangeGoal(UWNpc pONpc, int piGoal, int piTarget)
		{
			UWCritterRecord loOMonster = new UWCritterRecord(pONpc);
			// The backup goal is written only when the current goal is 4.
			if (loOMonster.Goal == 4) loOMonster.BackupGoal = loOMonster.Goal;
			// The goal keeps four bits, 0 to 15.
			loOMonster.Goal = piGoal & 15;
			loOMonster.GTarg = piTarget;
			return false;
		}

		// Change a critter's attitude. A nonzero attitude forgets the attacker.
		public static bool GronkAttitude(UWNpc pONpc, int piAttitude)
		{
			UWCritterRecord loOMonster = new UWCritterRecord(pONpc);
			// Two bits are kept, so 5 becomes 1. The attacker check uses the value as passed, so 4
			// clears the attacker while setting attitude 0.
			loOMonster.Attitude = piAttitude & 3;
			if (piAttitude != 0) loOMonster.Attacker = 0;
			return false;
		}

		// Teleport a critter unless the player can see the target spot or the
		// critter (p5 forces it). When that fails and p7 is positive, a one-time
		// copy of the row is migrated p7 steps later in the day.
		private static bool fTeleport(UWScheduleBookUw2 pOBook, UWScheduleUw2.Row pORow, UWNpc pONpc, IUWScheduleHost pIHost)
		{
			byte[] lyP = pORow.Parameters;
			int liX = lyP[0];
			int liY = lyP[1];
			UWCritterRecord loOMonster = new UWCritterRecord(pONpc);

			// Positions are compared in eighths of a tile: the target by its tile's corner, the
			// critter by its exact spot.
			if ((lyP[5] != 0)
				|| (!PlayerLooking(liX << 3, liY << 3, pIHost) && !PlayerLooking(loOMonster.TileX * 8 + loOMonster.FineX, loOMonster.TileY * 8 + loOMonster.FineY, pIHost)))
			{
				if (UWConversationRulesUw2.TeleportCritter(pIHost.World, pONpc, liX, liY, fIsFlier(pONpc, pIHost.Properties)))
				{
					if (lyP[6] != 0) fSetHome(pONpc, liX, liY);
					return false;
				}
			}
			// p7 is signed, so values 128 to 255 never retry.
			if ((sbyte)lyP[7] > 0)
			{
				UWScheduleUw2.Row loOCopy = UWScheduleBookUw2.Copy(pORow);
				// Example: a day clock of 70 and a p7 of 5 give step 3 of the next day.
				loOCopy.Time = (UWPlayerRecordUw2.XClock(pIHost.Record, DayBlock) + lyP[7]) % DaySteps;
				loOCopy.Once = 1;
				// A full queue drops the retry. The copy is once, but a retry that fails again
				// queues another.
				Migrate(pOBook, loOCopy);
			}
			return false;
		}

		// Kill a critter, but not the one being talked to unless p2 is set.
		private static bool fKill(UWScheduleBookUw2 pOBook, UWScheduleUw2.Row pORow, UWNpc pONpc, IUWScheduleHost pIHost)
		{
			byte[] lyP = pORow.Parameters;
			// The critter being talked to is spared unless p2 is set. Clock 15 then advances by
			// one only when p3 is positive, the first queued migration has event 15 and this row
			// is not once.
			if (lyP[2] == 0 && pONpc == pIHost.TalkingTo)
			{
				if (lyP[3] > 0 && pOBook.Migrations.Count > 0
					&& pOBook.Migrations[0].Event == 15 && pORow.Once == 0)
					UWPlayerRecordUw2.SetXClock(pIHost.Record, 15,
						UWPlayerRecordUw2.XClock(pIHost.Record, 15) + 1);
				return false;
			}
			return pIHost.World != null && pIHost.World.KillCreature(pONpc);
		}

		// Set a critter's home tile.
		private static void fSetHome(UWNpc pONpc, int piX, int piY)
		{
			// The low six bits of Quality hold X and of Owner hold Y; the other
			// bits are kept.
			pONpc.Quality = (ushort)((pONpc.Quality & ~0x3f) | (piX & 0x3f));
			pONpc.Owner = (ushort)((pONpc.Owner & ~0x3f) | (piY & 0x3f));
		}

		// Whether the player looks at a spot: within 8 tiles on each axis and in
		// the eighth the player faces or one either side.
		public static bool PlayerLooking(int piX8, int piY8, IUWScheduleHost pIHost)
		{
			int liPlayerX = pIHost.PlayerX8;
			int liPlayerY = pIHost.PlayerY8;
			// Being eight tiles or more apart on either axis means out of sight, before any angle
			// is worked out.
			if (Math.Abs((liPlayerX >> 3) - (piX8 >> 3)) >= 8 || Math.Abs((liPlayerY >> 3) - (piY8 >> 3)) >= 8) return false;

			// The sbyte casts keep only the low bytes, but after the range check the true delta
			// lies within -63 to 63, so the wrapped difference equals it.
			int liTheta = DeltaToTheta((sbyte)((sbyte)piX8 - (sbyte)liPlayerX), (sbyte)((sbyte)piY8 - (sbyte)liPlayerY));
			// Eighths run 0 to 7, so a distance of 7 is the wrap-around neighbour: facing 0 with
			// direction 7 counts as looking.
			int liDistance = Math.Abs(liTheta - pIHost.PlayerFacingEighth);
			// +/- 1 eighth each way.
			return liDistance < 2 || liDistance > 6;
		}

		// Which eighth a delta points to.
		public static int DeltaToTheta(sbyte piX, sbyte piY)
		{
			// Doubling fits in a sbyte for deltas within -63 to 63. Examples: (0, 5) gives 0, (5,
			// 5) gives 1 and (5, 0) gives 2.
			sbyte lcX2 = (sbyte)(piX << 1);
			sbyte lcY2 = (sbyte)(piY << 1);
			if (piY > lcX2)
			{
				if (piX > -lcY2) return (piY <= -lcX2) ? 7 : 0;
				return (piX <= lcY2) ? 6 : 5;
			}
			if (piX > -lcY2) return (piX <= lcY2) ? 1 : 2;
			return (piY <= -lcX2) ? 4 : 3;
		}

		// Use every scheduled trigger on one tile. Returns how many were used.
		public static int FireScheduledTriggers(int piX, int piY, IUWScheduleHost pIHost)
		{
			UWLevel loOLevel = pIHost.World != null ? pIHost.World.Level : null;
			// Negative coordinates, possible from the signed event parameters, find no tile.
			UWTile loOTile = (loOLevel != null && piX >= 0 && piY >= 0) ? loOLevel.GetTile(piX, piY) : null;
			if (loOTile == null || loOTile.ObjectsInTile == null || pIHost.Traps == null) return 0;

			int liCount = 0;
			// This walks a snapshot of the tile's objects, so triggers that change the tile do not
			// break the walk.
			foreach (UWObject loOObject in new List<UWObject>(loOTile.ObjectsInTile))
			{
				if (loOObject == null || !UWTrapRulesUw2.IsTrigger(loOObject.ID)) continue;
				// Only triggers whose low four bits are 12 fire. The count includes each one used.
				if ((loOObject.ID & 0x0F) != ScheduledTriggerInClass) continue;
				UWTrapRulesUw2.UseTrigger(null, loOObject, ScheduledTriggerInClass, pIHost.Traps, 0);
				liCount++;
			}
			return liCount;
		}

		// Do something to the level, chosen by p0.
		private static void fHack(UWScheduleUw2.Row pORow, IUWScheduleHost pIHost)
		{
			byte[] lyP = pORow.Parameters;
			switch (lyP[0])
			{
				case HackGarg:
					// p1 to p2 are the critter, p3 to p4 the tile it must stand on, p5 to p6 the
					// variable, p7 the operation and p8 to p9 the amount.
					fGronk(fWord(lyP, 1), pIHost,
						lONpc =>
						{
							UWCritterRecord loOMonster = new UWCritterRecord(lONpc);
							if (loOMonster.TileX == lyP[3] && loOMonster.TileY == lyP[4])
								UWTrapRulesUw2.SetNumbered(pIHost.Record, fWord(lyP, 5), lyP[7], fWord(lyP, 8));
							return false;
						});
					break;
				case HackSoldier:
					// p3 to p4 are the critter.
					fGronk(fWord(lyP, 3), pIHost, lONpc => fSoldier(lONpc, lyP, pIHost));
					break;
				case HackFreeze:
					// p1 is the tile type changed from, p2 the type changed to, and p3 to p4 the
					// raise.
					fFreeze(lyP[1], lyP[2], fWord(lyP, 3), pIHost);
					break;
				case HackDoors:
					if (pIHost.World != null) UWSleepRules.CloseDoorsAtNight(pIHost.World, DoorChanceInTen);
					break;
				case HackNystul:
					fGronk(fWord(lyP, 1), pIHost,
						lONpc =>
						{
							UWCritterRecord loOMonster = new UWCritterRecord(lONpc);
							int liFacing = lyP[3] & 7;
							// The heading is the eighth times 32, so 3 gives 96.
							loOMonster.FineHeading = liFacing << 5;
							loOMonster.SetFacing(liFacing);
							return false;
						});
					break;
				case HackGotha:
					// p1 to p2 are the critter and p3 to p6 the area.
					fGronk(fWord(lyP, 1), pIHost, lONpc => fGotha(lONpc, lyP[3], lyP[4], lyP[5], lyP[6], pIHost));
					break;
			}
		}

		// Move a soldier standing on p1, p2 (or any soldier when both are 0) to
		// a random spot in the area p5..p8 and make it its home.
		private static bool fSoldier(UWNpc pONpc, byte[] pyP, IUWScheduleHost pIHost)
		{
			UWCritterRecord loOMonster = new UWCritterRecord(pONpc);
			int liX = pyP[1];
			int liY = pyP[2];
			if ((liX != 0 || liY != 0) && (loOMonster.TileX != liX || loOMonster.TileY != liY)) return false;

			int liX1 = pyP[5];
			int liY1 = pyP[6];
			int liX2 = pyP[7];
			int liY2 = pyP[8];
			// Tries equal the area's size: x 5 to 7 with y 10 to 11 gives 6. Picks may repeat, so
			// not every spot is tried. A reversed area gives no tries.
			int liTries = (liX2 - liX1 + 1) * (liY2 - liY1 + 1);

			bool lbFlier = fIsFlier(pONpc, pIHost.Properties);
			for (int liTry = 0; liTry < liTries; liTry++)
			{
				// Example: a draw of 16384 across 3 columns gives 16384 * 3 / 32768 = 1, the
				// middle column.
				int liNewX = liX1 + (UWRandom.Next(32768) * (liX2 - liX1 + 1) / 32768);
				int liNewY = liY1 + (UWRandom.Next(32768) * (liY2 - liY1 + 1) / 32768);
				if (UWConversationRulesUw2.TeleportCritter(pIHost.World, pONpc, liNewX, liNewY, lbFlier))
				{
					fSetHome(pONpc, liNewX, liNewY);
					break;
				}
			}
			return false;
		}

		// Move a critter to the first free spot of an area, row by row, and make
		// that spot its home.
		private static bool fGotha(UWNpc pONpc, int piX1, int piY1, int piX2, int piY2, IUWScheduleHost pIHost)
		{
			bool lbFlier = fIsFlier(pONpc, pIHost.Properties);

			int liOkX = piX1;
			int liOkY = piY1;
			bool lbMoved = false;
			for (; liOkY <= piY2; liOkY++)
			{
				for (liOkX = piX1; liOkX <= piX2; liOkX++)
				{
					if (UWConversationRulesUw2.TeleportCritter(pIHost.World, pONpc, liOkX, liOkY, lbFlier)) { lbMoved = true; break; }
				}
				if (lbMoved) break;
			}
			// Home is set even when no spot took the critter. A nonempty area then leaves (piX2 +
			// 1, piY2 + 1).
			fSetHome(pONpc, liOkX, liOkY);
			return false;
		}

		// Change about half of the tiles of one type into another type, raising
		// their floor.
		private static void fFreeze(int piFrom, int piTo, int piRaise, IUWScheduleHost pIHost)
		{
			UWLevel loOLevel = pIHost.World != null ? pIHost.World.Level : null;
			if (loOLevel == null || pIHost.Traps == null) return;
			// The level is walked as 64 by 64 tiles.
			for (int liX = 0; liX < 64; liX++)
			{
				for (int liY = 0; liY < 64; liY++)
				{
					UWTile loOTile = loOLevel.GetTile(liX, liY);
					if (loOTile == null) continue;

					// The tile type is bits 10 to 13 of the raw tile data, and an odd draw picks
					// about half. The new height is the floor height shifted down 4, plus the
					// raise.
					if (((loOTile.RawTileData >> 10) & 0xF) == piFrom
						&& UWRandom.Next(32768) % 2 == 1)
						UWTrapRulesUw2.ChangeTerrain(liX, liY, KeepWall, piTo,
							(loOTile.FloorHeight >> 4) + (short)piRaise, FreezeType, 0, 0,
							pIHost.Traps, 0);
				}
			}
		}

		// Move the castle's people to where they hang out.
		//
		// Returns the number moved. Nothing happens before the castle quest is
		// set or once the castle clock reaches its end.
		public static int MoveFolksAround(IUWScheduleHost pIHost)
		{
			UWPlayerFile loOPlayer = pIHost.Record;
			int liClock = UWPlayerRecordUw2.XClock(loOPlayer, CastleClock);
			UWLevel loOLevel = pIHost.World != null ? pIHost.World.Level : null;
			if (UWPlayerRecordUw2.GetQuest(loOPlayer, CastleQuest) == 0 || liClock >= CastleClockEnd || loOLevel == null) return 0;

			int liMoved = 0;
			for (int liWhoAmI = FirstCastleWhoAmI; liWhoAmI <= LastCastleWhoAmI; liWhoAmI++)
			{
				// British is skipped once quest 112 is set, Tory from castle clock 8, and Nelson
				// and Patterson from 11.
				if (liWhoAmI == BritishWhoAmI && UWPlayerRecordUw2.GetQuest(loOPlayer, BritishJailedQuest) != 0) continue;
				if (liWhoAmI == ToryWhoAmI && liClock >= 8) continue;
				if ((liWhoAmI == NelsonWhoAmI || liWhoAmI == PattersonWhoAmI) && liClock >= 11) continue;

				UWNpc loONpc = UWTrapRules.FindActiveByWhoAmI(loOLevel, liWhoAmI);
				// fGoHangOut always returns true, so the count is the number of people found
				// active.
				if (loONpc != null && fGoHangOut(loONpc, pIHost)) liMoved++;
			}

			// Syria is outside the 129 to 143 range and handled on their own.
			UWNpc loOSyria = UWTrapRules.FindActiveByWhoAmI(loOLevel, SyriaWhoAmI);
			if (loOSyria != null && fGoHangOut(loOSyria, pIHost)) liMoved++;
			return liMoved;
		}

		// Give one person their hangout as home and goal 1, and teleport them
		// there when the player sees neither them nor the spot.
		private static bool fGoHangOut(UWNpc pONpc, IUWScheduleHost pIHost)
		{
			int liX, liY;
			WhereToHangOut(pONpc, pIHost.Record, out liX, out liY);

			UWCritterRecord loOMonster = new UWCritterRecord(pONpc);
			// Home and goal are set even when the teleport is held back.
			fSetHome(pONpc, liX, liY);
			loOMonster.Goal = 1;
			// The hangout spot is judged by a point 3 eighths into its tile on each axis.
			if (!PlayerLooking(loOMonster.TileX * 8 + loOMonster.FineX, loOMonster.TileY * 8 + loOMonster.FineY, pIHost)
				&& !PlayerLooking(liX * 8 + 3, liY * 8 + 3, pIHost))
				UWConversationRulesUw2.TeleportCritter(pIHost.World, pONpc, liX, liY, fIsFlier(pONpc, pIHost.Properties));
			return true;
		}

	// Where a person hangs out, from the hour of the game clock, chance and
	// the castle clock.
		public static void WhereToHangOut(UWNpc pONpc, UWPlayerFile pOFile, out int piX, out int piY) {
			// This is the hour of the game clock, taken unsigned and mod 24, plus one and halved:
			// hour 0 gives 0, hours 1 and 2 give 1, hour 23 gives 12.
			int liHalfHours = (int)((uint)UWPlayerRecordUw2.GameClock(pOFile) / (uint)ClockPerHour % 24u + 1u) >> 1;
			// Example: hours 23 and 0 land in area 11, hours 1 and 2 in area 0.
			int liArea = (liHalfHours + 11) % 12;
			int liPath = UWRandom.Next(32768) % 6;
			// One time in three, and always in areas 0 to 2, the area overrides the random path.
			// Areas 4 and 10 keep it.
			if (UWRandom.Next(32768) % 3 == 0 || liArea <= 2)
			{
				switch (liArea)
				{
					case 3: case 5: case 9: liPath = 4; break;
					case 0: case 1: case 2: case 11: liPath = 0; break;
					case 6: case 7: case 8: liPath = 1; break;
				}
			}
			int liMorning = UWPlayerRecordUw2.XClock(pOFile, CastleClock);
			// Path 0 goes to Miranda, to everyone while the castle clock is 0, to British once
			// quest 115 is set, and to Nystul from castle clock 12.
			if (pONpc.NPCwhoami == MirandaWhoAmI
				|| liMorning == 0)
			{
				liPath = 0;
			}
			else if (pONpc.NPCwhoami == BritishWhoAmI
				&& UWPlayerRecordUw2.GetQuest(pOFile, 115) != 0)
			{
				liPath = 0;
			}
			else if (pONpc.NPCwhoami == NystulWhoAmI && liMorning >= 12)
			{
				liPath = 0;
			}
			UWCritterRecord loOMonster = new UWCritterRecord(pONpc);
			if (liPath == 5)
			{
				// Stay at home.
				piX = pONpc.Quality & KeepWall;
				piY = pONpc.Owner & KeepWall;
				return;
			}
			if (liPath == 0)
			{
				// The person's own place.
				if (pONpc.NPCwhoami == SyriaWhoAmI) { piX = 42; piY = 36; return; }
				// The own-place tables start at Nystul's WhoAmI, 130.
				int liIndex = pONpc.NPCwhoami - NystulWhoAmI;
				piX = (liIndex >= 0 && liIndex < miOwnX.Length) ? miOwnX[liIndex] : miOwnY[miOwnY.Length - 1];
				piY = (liIndex >= 0 && liIndex < miOwnY.Length) ? miOwnY[liIndex] : 0;
				return;
			}
			// Path 4, and anything else outside 1 to 3, keeps the current tile.
			if (liPath < 1 || liPath > 3)
			{
				piX = loOMonster.TileX;
				piY = loOMonster.TileY;
				return;
			}
			int liILeft = miPlaces[liPath, 0];
			int liIUp = miPlaces[liPath, 1];
			int liIRight = miPlaces[liPath, 2];
			int liIDown = miPlaces[liPath, 3];
			// A random spot in the area, edges included.
			piX = liILeft + UWRandom.Next(32768) % (liIRight - liILeft + 1);
			piY = liIUp + UWRandom.Next(32768) % (liIDown - liIUp + 1);
			// In area 2, tile 31, 41 is never chosen; it becomes 32, 41.
			if (liPath == 2 && piX == 31 && piY == 41) piX++;
		}

		// Each person's own place, from Nystul on.
		private static readonly int[] miOwnX = { 42, 36, 21, 37, 22, 25, 27, 44, 43, 22, 21, 24, 26, 25 };
		private static readonly int[] miOwnY = { 43, 51, 42, 35, 51, 43, 36, 48, 49, 37, 34, 39, 48, 34 };

		// Hangout areas: left, top, right, bottom.
		private static readonly int[,] miPlaces = {
			{ 0, 0, 0, 0 },
			{ 27, 34, 35, 37 },
			{ 30, 39, 32, 43 },
			{ 29, 45, 33, 51 },
			{ 35, 47, 47, 52 }
		};
	}
}
