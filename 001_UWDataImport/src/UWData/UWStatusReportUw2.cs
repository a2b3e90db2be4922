/*
 * Turns fields of a player record into the text of the status report page. The Word methods map
 * hunger, fatigue, the game clock and known-world bits to string indices. ConditionLine and Lines
 * join the strings at those indices into whole lines. Lines always returns five entries: a blank,
 * the condition line, the world line when there is one, the time-of-day line, then one blank, or
 * two blanks when the world line is skipped.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData {
    public static class UWStatusReportUw2 {
        private const int CurrentlyString = 68;
        private const int GuessString = 72;
        private const int InWorldString = 73;
        private const int FirstDaypartString = 84;
        private const int FullStopString = 96;
        private const int AndString = 116;
        private const int FirstHungerString = 117;
        private const int LeastFatigueString = 131;
        private const int AsleepString = 296;
        private const int HungerPerStep = 30;
        private const int FatiguePerStep = 23;
        private const int MostFatigueSteps = 5;
        private const int ClockPerDaypart = 1843200;
        private const int Dayparts = 12;
        private const int LevelsPerWorld = 8;
        private const int KnownWorldsByte = 3;
        private const string BlankLine = " ";

        /// <summary>String index for the hunger state word.</summary>
        public static int HungerWord(int piHunger) {
            // Each 30 points of hunger moves one string on, so hunger 0 gives 118 and hunger 90
            // gives 121.
            return FirstHungerString + piHunger / HungerPerStep + 1;
        }

        public static int FatigueWord(int piFatigue) {
            // Fatigue counts down from 132 in steps of 23, capped at five steps: 0 gives 132, 46
            // gives 130, and anything from 115 up gives 127.
            return LeastFatigueString - Math.Min(MostFatigueSteps, piFatigue / FatiguePerStep) + 1;
        }

        public static int DaypartWord(int piClock) {
            // The uint cast keeps a negative clock from giving a negative index; the clock is cut
            // into twelve dayparts of 1843200 each, so 3686400 gives 84 + 2 + 1 = 87.
            return FirstDaypartString + (int)((uint)piClock / ClockPerDaypart % Dayparts) + 1;
        }

        /// <summary>String index for the world the player is in, or -1 when she
        /// has not yet entered the first world.</summary>
        public static int WorldWord(int piKnownWorlds, int piLevelNumber) {
            if (piKnownWorlds == 0) {
                return -1;
            }
            int lnWorld = (piLevelNumber - 1) / LevelsPerWorld;
            // Shifting the known bits up one and setting bit 0 makes the first world count as
            // known once any bit is set; for later worlds the bit tested is the one below the
            // world number. Level 9 (world 1) with known bits 1 gives 77, and with 2 gives 75.
            int lnKnown = ((((piKnownWorlds << 1) + 1) & (1 << lnWorld)) != 0)
                ? lnWorld + 2 : 1;
            return InWorldString + lnKnown + 1;
        }

        /// <summary>The "Currently at this vitality level" paragraph.</summary>
        public static string ConditionLine(DataImport pOData, UWPlayerFile pOFile) {
            int lnHunger = pOFile.Record[57];
            int lnFatigue = pOFile.Record[58];
            // While the player is in the void, the asleep string replaces the fatigue word.
            int lnFatigueWord = UWPlayerRecordUw2.IsInVoid(pOFile)
                ? AsleepString + 1 : FatigueWord(lnFatigue);
            return fGet(pOData, CurrentlyString + 1) + fGet(pOData, HungerWord(lnHunger))
                + fGet(pOData, FirstHungerString) + fGet(pOData, lnFatigueWord)
                + fGet(pOData, FullStopString + 1);
        }

        /// <summary>The whole StatusReport ReadWindow page, one entry per line.</summary>
        public static List<string> Lines(DataImport pOData, UWPlayerFile pOFile, int piLevelNumber) {
            List<string> loLines = new List<string>();
            loLines.Add(BlankLine);
            loLines.Add(ConditionLine(pOData, pOFile));
            List<string> loReport = loLines;
            int lnWorld = WorldWord(pOFile.Record[233],
                piLevelNumber);
            if (lnWorld >= 0) {
                loReport.Add(fGet(pOData, InWorldString + 1) + fGet(pOData, lnWorld)
                    + fGet(pOData, FullStopString + 1));
            }
            loReport.Add(fGet(pOData, InWorldString)
                + fGet(pOData, DaypartWord(UWPlayerRecordUw2.GameClock(pOFile)))
                + fGet(pOData, FullStopString + 1));
            loReport.Add(BlankLine);
            if (lnWorld < 0) {
                loReport.Add(BlankLine);
            }
            return loReport;
        }

        private static string fGet(DataImport pOData, int piIndex) {
            // Missing strings come back empty, and trailing CR/LF is trimmed so the joined pieces
            // stay on one line.
            return UWText.General(pOData, piIndex, string.Empty)
                .TrimEnd('\r', '\n');
        }
    }
}
