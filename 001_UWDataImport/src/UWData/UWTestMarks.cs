/*
 * Loads a list of test marks from JSON and answers which marks sit on a given game, level and
 * tile, plus a plain-text direction from a position to a mark. Parse builds marks numbered by
 * their order in the file, Collect matches them against a tile, and Mark.IsOn decides game and
 * level.
 */
using System;
using System.Collections.Generic;

namespace UWDataImport.UWData
{
    /// <summary>
    /// A manual test sheet: a JSON file beside saveconfig.dat giving edit-and-go marks.
    /// </summary>
    public sealed class UWTestMarks
    {
        public const string FileName = "test-focus.json";

        /// <summary>
        /// A shared instance; Parse does not assign it.
        /// </summary>
        public static UWTestMarks Current;

        public string Test = string.Empty;
        public string Title = string.Empty;
        public readonly List<Mark> Marks = new List<Mark>();

        public static UWTestMarks Parse(string psText, out string psError)
        {
            Dictionary<string, object> lORoot = UWJsonReader.TryParseObject(psText, out psError);
            // Malformed JSON returns null, with the reader's error left in psError.
            if (lORoot == null)
            {
                return null;
            }
            UWTestMarks lOMarks = new UWTestMarks();
            lOMarks.Test = UWJsonReader.GetString(lORoot, "test") ?? string.Empty;
            lOMarks.Title = UWJsonReader.GetString(lORoot, "title") ?? string.Empty;
            List<object> lOMarkList = UWJsonReader.GetList(lORoot, "marks");
            if (lOMarkList == null)
            {
                // A missing marks list, or any entry that is not an object, fails the whole parse;
                // no partial result is returned.
                psError = "no \"marks\" list";
                return null;
            }
            foreach (object lOMarkValue in lOMarkList)
            {
                Dictionary<string, object> lOMark = lOMarkValue as Dictionary<string, object>;
                if (lOMark == null)
                {
                    psError = "a mark is not an object";
                    return null;
                }
                string lsGame = UWJsonReader.GetString(lOMark, "game");
                // Numbers start at 1 in file order. A game given in any case is lowercased so that
                // IsOn can compare it, and an empty or missing game means both games.
                lOMarks.Marks.Add(new Mark
                {
                    Number = lOMarks.Marks.Count + 1,
                    Game = string.IsNullOrEmpty(lsGame) ? null : lsGame.ToLowerInvariant(),
                    Level = (int)UWJsonReader.GetNumber(lOMark, "level", 0d),
                    X = (int)UWJsonReader.GetNumber(lOMark, "x", -1d),
                    Y = (int)UWJsonReader.GetNumber(lOMark, "y", -1d),
                    Label = UWJsonReader.GetString(lOMark, "label") ?? string.Empty,
                    Expect = UWJsonReader.GetString(lOMark, "expect") ?? string.Empty
                });
            }
            psError = null;
            return lOMarks;
        }

        public void Collect(bool pbUw2, int piLevel, int piTileX, int piTileY, List<int> pONumbers)
        {
            // Appends to pONumbers without clearing it and skips numbers already there, so calls
            // for several tiles can share one list.
            foreach (Mark lOMark in Marks)
            {
                if (lOMark.IsOn(pbUw2, piLevel) && lOMark.X == piTileX && lOMark.Y == piTileY
                    && !pONumbers.Contains(lOMark.Number))
                {
                    pONumbers.Add(lOMark.Number);
                }
            }
        }

        /// <summary>
        /// The way from here to the mark (x runs east, y runs north, 8 steps a tile).
        /// </summary>
        public static string Direction(int piFromX, int piFromY, int piToX, int piToY, int piHeightSteps)
        {
            List<string> lOWays = new List<string>();
            // From (10, 10) to (13, 8) with height -2 this gives 2 south, 3 east, 2 down; equal
            // positions with height 0 give here.
            int lnNorth = piToY - piFromY;
            int lnEast = piToX - piFromX;
            if (lnNorth != 0)
            {
                lOWays.Add(Math.Abs(lnNorth) + (lnNorth > 0 ? " north" : " south"));
            }
            if (lnEast != 0)
            {
                lOWays.Add(Math.Abs(lnEast) + (lnEast > 0 ? " east" : " west"));
            }
            string lsWay = lOWays.Count == 0 ? "here" : string.Join(", ", lOWays.ToArray());
            if (piHeightSteps != 0)
            {
                lsWay += piHeightSteps > 0 ? ", " + piHeightSteps + " up" : ", " + -piHeightSteps + " down";
            }
            return lsWay;
        }

        public sealed class Mark
        {
            public int Number;
            public string Game; //null marks both games.
            public int Level;
            public int X;
            public int Y;
            public string Label = string.Empty;
            public string Expect = string.Empty;

            public bool IsOn(bool pbUw2, int piLevel)
            {
                // Game is compared in lowercase, as Parse leaves it.
                return piLevel == Level && (Game == null || Game == (pbUw2 ? "uw2" : "uw1"));
            }
        }
    }
}
