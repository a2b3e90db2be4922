using System;

namespace UWDataImport.UWData
{
    /// <summary>
    /// Theme numbers as both directors use them: a theme is written as its music file's two digits,
    /// so theme 11 plays the piece ending in "11". Each digit runs from 0 to 7.
    /// </summary>
    public static class UWMusicSelector
    {
        /// <summary>
        /// The file number that <see cref="UWSoundsDat.MusicName"/> takes: the tens digit times
        /// eight plus the units digit, so theme 11 gives 9 and theme 17 gives 15. -1 for a theme
        /// that names no file (0 or less, or a digit above 7).
        /// </summary>
        public static int GetFileNumber(int piTheme)
        {
            int liTens = piTheme / 10;
            int liUnits = piTheme % 10;
            if (piTheme <= 0 || liTens > 7 || liUnits > 7)
                return -1;
            return liTens << 3 | liUnits;
        }

        /// <summary>The two digits a file number is named by (and a recording of it): 9 gives "11".</summary>
        public static string FileDigits(int piFileNumber)
        {
            return ((piFileNumber >> 3) * 10 + (piFileNumber & 7)).ToString("00");
        }
    }

    /// <summary>
    /// The second game's themes: the main menu, three combat pieces, armed, victory, death, and a
    /// walking theme for each world.
    /// </summary>
    public static class UWMusicSelectorUw2
    {
        public const int MainMenu = 1;
        public const int FirstCombat = 2;
        public const int LastCombat = 4;
        public const int Armed = 5;
        public const int Victory = 6;
        public const int Death = 7;
        public const int FirstWalking = 10;
        public const int LastWalking = 17;
        public const int LevelsPerWorld = 8;

        public static bool IsWalking(int piTheme)
        {
            return piTheme >= FirstWalking && piTheme <= LastWalking;
        }

        public static bool IsCombat(int piTheme)
        {
            return piTheme >= FirstCombat && piTheme <= LastCombat;
        }

        /// <summary>The walking theme of the world the 1-based level lies in (eight levels a
        /// world); the worlds past the eighth start again at the first theme.</summary>
        public static int WalkingTheme(int piLevel)
        {
            int liWorld = (Math.Max(1, piLevel) - 1) / LevelsPerWorld;
            return FirstWalking + liWorld % (LastWalking - FirstWalking + 1);
        }

        /// <summary>The combat piece for the player's health: the first while above two thirds,
        /// the last at a third or below.</summary>
        public static int CombatFor(int piHitPoints, int piMaxHitPoints)
        {
            if (piMaxHitPoints <= 0 || piHitPoints * 3 > piMaxHitPoints * 2)
                return FirstCombat;
            return piHitPoints * 3 > piMaxHitPoints ? FirstCombat + 1 : LastCombat;
        }
    }
}
