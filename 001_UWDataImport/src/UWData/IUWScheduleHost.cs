namespace UWDataImport.UWData
{
    /// <summary>
    /// What the daily schedules reach on the running level (UWScheduleRulesUw2): the player record
    /// and the player's place, the level's creatures, the trap host and the one being talked to.
    /// </summary>
    public interface IUWScheduleHost
    {
        UWPlayerFile Record { get; }
        /// <summary>Counts from 1.</summary>
        int LevelNumber { get; }
        IUWWorld World { get; }
        IUWTrapHost Traps { get; }
        UWObjectClassProperties Properties { get; }
        /// <summary>Null outside a conversation.</summary>
        UWObject TalkingTo { get; }
        /// <summary>The player's place in eighths of a tile.</summary>
        int PlayerX8 { get; }
        int PlayerY8 { get; }
        /// <summary>0..7.</summary>
        int PlayerFacingEighth { get; }
    }
}
