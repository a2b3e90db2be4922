namespace UWDataImport.UWData
{
    // The game clock in units: 15360 a minute and 921600 an hour. A day has 12 dayparts of two
    // hours each.
    public static class UWGameClock
    {
        // Clock units per minute.
        public const int UnitsPerMinute = 15360;

        // Clock units per minute in conversations.
        public const int ConversationUnitsPerMinute = 15300;
        /// <summary>
        /// 15360 × 60 = 921600 units an hour, and a daypart is 2 hours, or 1843200.
        /// </summary>
        public const int UnitsPerTick = 5376;
        public const int UnitsPerHour = 921600;
        public const int UnitsPerDaypart = 1843200;
        public const int DaypartsPerDay = 12;

        public static int GetDaypart(int piClockValue)
        {
            // A negative clock gives negative results, since C# division truncates toward zero.
            return piClockValue / UnitsPerDaypart % DaypartsPerDay;
        }

        public static int GetDays(int piClockValue)
        {
            int iTime = piClockValue;
            // 22118400 = 24 × 921600, one day of 12 dayparts.
            return iTime / 22118400;
        }

        public static int GetWatchHour(int piClockValue)
        {
            // The hour wraps at 12: a clock of 13 hours shows 1.
            return piClockValue / UnitsPerHour % DaypartsPerDay;
        }

        public static int GetWatchMinute(int piClockValue)
        {
            // 1000000 units is 65 minutes, shown as minute 5.
            return piClockValue / UnitsPerMinute % 60;
        }
    }
}
