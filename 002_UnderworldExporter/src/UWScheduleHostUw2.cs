/*
 * Connects the running level, session and player to the UW2 schedule rules. Each static entry
 * point first checks that the second game is running with a loaded level, a session player file
 * and a world. It then builds a host over the current loader and passes it to UWScheduleRulesUw2.
 * RunAll sets all clocks and logs any nonzero stop value, StepDay applies the day step, and
 * ForTraps returns a host for trap use or null. A host reads the level, world, properties and
 * player position from the loader on every access; only the trap host is cached.
 */
using UnityEngine;
using UWDataImport;
using UWDataImport.UWData;
using UnderworldRevisited;

/// <summary>
/// Hosts UW2's daily schedules in-game (UWData.UWScheduleRulesUw2), over the running
/// world/player/traps/properties/dialog.
/// </summary>
public sealed class UWScheduleHostUw2 : IUWScheduleHost
{
    /// <summary>A host for trap use on the current level; null when schedules cannot run.</summary>
    public static UWScheduleHostUw2 ForTraps(UWLevelLoader pOLoader)
    {
        // Callers must handle null, because fCanRun fails outside UW2 or without a current level,
        // session player file or world.
        if (!fCanRun(pOLoader))
        {
            return null;
        }
        return new UWScheduleHostUw2(pOLoader, null);
    }

    /// <summary>Run every slot of every NPC's schedule for the current level.
    /// `pOTalkingTo` is the player's current dialogue target, during a conversation.</summary>
    public static void RunAll(UWObject pOTalkingTo = null)
    {
        UWLevelLoader oLoader = UWScene.LevelLoader;
        UWScheduleBookUw2 oSchedules = UWScheduleBookUw2.Of(UWGameSession.Current);
        if (oSchedules == null || !fCanRun(oLoader))
        {
            return;
        }
        // A nonzero result is only logged; the method does nothing else with it.
        int iStoppedAt = UWScheduleRulesUw2.SetAllClocks(oSchedules,
            new UWScheduleHostUw2(oLoader, pOTalkingTo), true);
        if (iStoppedAt != 0)
        {
            Debug.Log("[Session] The schedules stopped with " + iStoppedAt + ".");
        }
    }

    /// <summary>Apply the schedules' day step (UWScheduleRulesUw2.StepDay).</summary>
    public static void StepDay()
    {
        UWLevelLoader oLoader = UWScene.LevelLoader;
        UWScheduleBookUw2 oSchedules = UWScheduleBookUw2.Of(UWGameSession.Current);
        if (oSchedules != null && fCanRun(oLoader))
        {
            UWScheduleRulesUw2.StepDay(oSchedules, new UWScheduleHostUw2(oLoader, null));
        }
    }

    private UWScheduleHostUw2(UWLevelLoader pOLoader, UWObject pOTalkingTo)
    {
        mOLoader = pOLoader;
        mOTalkingTo = pOTalkingTo;
    }

    private static bool fCanRun(UWLevelLoader pOLoader)
    {
        return UWGameRun.IsSecondGame && pOLoader != null && pOLoader.CurrentLevel != null
            && UWGameSession.Current != null && UWGameSession.Current.PlayerFileUw2 != null
            && UWWorld.Of(pOLoader) != null;
    }

    public UWPlayerFile Record
    {
        get
        {
            UWGameSession oSession = UWGameSession.Current;
            return oSession != null ? oSession.PlayerFileUw2 : null;
        }
    }

    /// <summary>
    /// Adds one to CurrentLevelIndex, so index 0 reports level 1.
    /// </summary>
    public int LevelNumber { get { return mOLoader.CurrentLevelIndex + 1; } }

    public IUWWorld World { get { return UWWorld.Of(mOLoader); } }

    /// <summary>
    /// The trap host is created on first access and then reused for this host's lifetime.
    /// </summary>
    public IUWTrapHost Traps { get { return mITraps ?? (mITraps = UWTriggerSystem.ScheduleTrapHostUw2(mOLoader)); } }

    public UWObjectClassProperties Properties
    {
        get { return mOLoader.UWDataImporter != null ? mOLoader.UWDataImporter.ObjectClassProperties : null; }
    }

    public UWObject TalkingTo { get { return mOTalkingTo; } }

    public int PlayerX8
    {
        // Position in eighths of a tile: tile X shifted left by 3 plus the fine offset, so tile 10
        // with FineX 3 gives 83.
        get { UWSpot oSpot = World.Player.FeetSpot; return (oSpot.Tile.X << 3) + oSpot.FineX; }
    }

    public int PlayerY8
    {
        get { UWSpot oSpot = World.Player.FeetSpot; return (oSpot.Tile.Y << 3) + oSpot.FineY; }
    }

    public int PlayerFacingEighth
    {
        // Shifting the heading byte right by 5 keeps its top three bits, one of eight sectors from
        // 0 to 7; heading 100 gives 3.
        get { return (UWHeadings.DegreesToHeadingByte(World.Player.ViewYawDegrees) >> 5) & 7; }
    }

    //--------------------------------------------------------------------------------------

    private readonly UWLevelLoader mOLoader;
    private readonly UWObject mOTalkingTo;
    private IUWTrapHost mITraps;
}
