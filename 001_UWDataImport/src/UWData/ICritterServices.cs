namespace UWDataImport.UWData
{
    /// <summary>
    /// What every critter brain shares: the game's roll, the critter clock, the alarm, the hunters'
    /// path slots, the rules in force and the game played. The game session provides them.
    /// </summary>
    public interface ICritterServices
    {
        IUWRandom Random { get; }
        long Clock { get; }
        UWCritterAlarm Alarm { get; }
        UWCritterPathSlots PathSlots { get; }
        UWRules Rules { get; }
        IUWGameProfile Game { get; }
    }
}
